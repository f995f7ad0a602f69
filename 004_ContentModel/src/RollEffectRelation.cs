using System;
using System.Collections.Generic;

namespace ContentModel
{
	/// <summary>
	/// A roll of an action, ability or spell together with the effects that follow from it.
	/// </summary>
	[SerializableAttribute]
	public class RollEffectRelation : PersistEntity
	{
		private ActionEntityBase	_actionBase;
		private Roll				_roll;
		private IList<Effect>		_effects;

		/// <summary>
		/// The action, ability or spell the roll belongs to.
		/// </summary>
		public	virtual ActionEntityBase ActionBase
		{
			get { return _actionBase; }
			set { _actionBase = value; }
		}

		public	virtual Roll Roll
		{
			get { return _roll; }
			set { _roll = value; }
		}

		public	virtual IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				// Destroyed effects are hidden from callers but stay in the stored list.
				return PersistEntity.FilterDestroyed<Effect>(_effects);
			}
			set { _effects = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_actionBase, stream);
			PersistEntitySerializer.WritePersistEntity(_roll, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_actionBase		= PersistEntitySerializer.ReadPersistEntity<ActionEntityBase>(stream);
			_roll			= PersistEntitySerializer.ReadPersistEntity<Roll>(stream);
			_effects		= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}
	}
}
