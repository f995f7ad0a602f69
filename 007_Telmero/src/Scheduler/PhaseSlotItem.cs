/*
 * Schedule entry that ties a PhaseAM phase to an action wrapper and persists them after the base
 * entity data, first the phase as one byte and then the nested action entity, so LoadFromStream
 * must read them in exactly the order SaveToStream writes them.
 */
using System;
using System.IO;
using ContentModel;
using Telmero;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Scheduler
{
	/// <summary>
	/// Representa un item en el schedule
	/// </summary>
	public class PhaseSlotItem : PersistEntity
	{
		/// <summary>
		/// Stays Morning until it is set or loaded.
		/// </summary>
		PhaseAM _phase = PhaseAM.Morning; 
		PrerequisiteWrapperBase _action;

		public PhaseAM Phase
		{
			get { return _phase; }
			set { _phase = value; }
		}

		public PrerequisiteWrapperBase Action
		{
			get { return _action; }
			set { _action = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// guardar los attr
			PersistEntitySerializer.WriteByte((byte)_phase, stream);
			PersistEntitySerializer.WritePersistEntity(_action, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			// The phase is stored as a single byte, so only enum values 0 to 255 survive a save
			// and load.
			_phase = (PhaseAM)PersistEntitySerializer.ReadByte(stream);
			_action = PersistEntitySerializer.ReadPersistEntity<PrerequisiteWrapperBase>(stream);
		}
		
		public static PhaseSlotItem CreateInstance(PhaseAM phase, ActionEx action)
		{
			// The item is created through the game's root database, and its phase and action are
			// assigned only afterwards.
			PhaseSlotItem item = Repository.Game.RootDB.CreateAndSaveObject<PhaseSlotItem>();
			item._phase = phase;
			item._action = action;
			return item;
		}

		public static readonly Version MinimumVersion = new Version(1, 0, 9);
	}
}
