/*
 * Holds one phase slot item each for morning, afternoon and evening, and persists them after the
 * base entity data. SaveToStream and LoadFromStream handle the three items in the same fixed
 * order, so the two methods must stay matched.
 */
using System.IO;
using ContentModel;

namespace Telmero.Scheduler
{
	public class Slot : PersistEntity
	{
		#region data

		private PhaseSlotItem _morningPhaseSlotItem;
		private PhaseSlotItem _afternoonPhaseSlotItem;
		private PhaseSlotItem _eveningPhaseSlotItem;
		
		#endregion

		#region properties

		public PhaseSlotItem MorningPhaseSlotItem
		{
			get { return _morningPhaseSlotItem; }
			set { _morningPhaseSlotItem = value; }
		}

		public PhaseSlotItem AfternoonPhaseSlotItem
		{
			get { return _afternoonPhaseSlotItem; }
			set { _afternoonPhaseSlotItem = value; }
		}

		public PhaseSlotItem EveningPhaseSlotItem
		{
			get { return _eveningPhaseSlotItem; }
			set { _eveningPhaseSlotItem = value; }
		}
		
		#endregion
		
		#region iplementation IPersistable
		
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			
			PersistEntitySerializer.WritePersistEntity(_morningPhaseSlotItem, stream);
			PersistEntitySerializer.WritePersistEntity(_afternoonPhaseSlotItem, stream);
			PersistEntitySerializer.WritePersistEntity(_eveningPhaseSlotItem, stream);
		}
		
		public override void LoadFromStream(Stream stream)
		{
			// Base data is read first, mirroring SaveToStream; reading the items before it would
			// misalign the stream.
			base.LoadFromStream(stream);
			
			_morningPhaseSlotItem = PersistEntitySerializer.ReadPersistEntity<PhaseSlotItem>(stream);
			_afternoonPhaseSlotItem = PersistEntitySerializer.ReadPersistEntity<PhaseSlotItem>(stream);
			_eveningPhaseSlotItem = PersistEntitySerializer.ReadPersistEntity<PhaseSlotItem>(stream);
		}
		
		#endregion
	}
}
