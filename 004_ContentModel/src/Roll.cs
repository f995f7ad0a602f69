/*
 * Roll entity describing a contest through its roll type, power, threshold, an initiator and a
 * target, persisted after the PersistEntityRef base data. GetDisplayName builds a different
 * summary for each of the four roll types. Any other roll type value falls back to the base
 * display name.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class Roll : PersistEntityRef
	{
		private RollType		_rollType;
		private int				_power;
		private int				_threshold;
		private RollInitiator	_initiator;
		private RollTarget		_target;
		
		public		virtual RollType RollType
		{
			get { return _rollType; }
			set { _rollType = value;}
		}

		public		virtual int Power
		{
			get { return _power; }
			set { _power = value;}
		}

		public		virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value;}
		}

		public	virtual RollInitiator Initiator
		{
			get { return _initiator; }
			set { _initiator = value;}
		}

		public	virtual RollTarget Target
		{
			get { return _target; }
			set { _target = value;}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			// The roll type takes one byte, and power and threshold are cast to 16-bit shorts, so
			// only values in -32768..32767 read back unchanged. LoadFromStream uses the same
			// order.
			PersistEntitySerializer.WriteByte((byte)_rollType, stream);

			PersistEntitySerializer.WriteInt16((short)_power, stream);
			PersistEntitySerializer.WriteInt16((short)_threshold, stream);
			
			PersistEntitySerializer.WritePersistEntity(_initiator, stream);
			PersistEntitySerializer.WritePersistEntity(_target, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_rollType			= (RollType)PersistEntitySerializer.ReadByte(stream);

			_power				= PersistEntitySerializer.ReadInt16(stream);
			_threshold			= PersistEntitySerializer.ReadInt16(stream);
	
			_initiator			= PersistEntitySerializer.ReadPersistEntity<RollInitiator>(stream);
			_target				= PersistEntitySerializer.ReadPersistEntity<RollTarget>(stream);
		}

		protected override string GetDisplayName()
		{
			if (RollType == RollType.Type1)
				return String.Format("Power = {0} vs. Threshold = {1}", Power, Threshold);
			// Type2 needs Target and its Skill to be set. With power 7, the text starts "Power = 7
			// vs. Attribute = " and continues with the target's attribute and skill name.
			if (RollType == RollType.Type2)
				return String.Format("Power = {0} vs. Attribute = {1} + Skill = {2}", Power, Target.Attribute, Target.Skill.DisplayName);
			// Type3 and Type4 also need Initiator and its Skill, because their values are read
			// into the text.
			if (RollType == RollType.Type3)
				return String.Format("Attribute = {0} + Skill = {1} vs. Attribute = {2} + Skill = {3}", Initiator.Attribute, Initiator.Skill.DisplayName, Target.Attribute, Target.Skill.DisplayName);
			if (RollType == RollType.Type4)
				return String.Format("Attribute = {0} + Skill = {1} vs. Threshold = {2}", Initiator.Attribute, Initiator.Skill.DisplayName, Threshold);
			
			return base.GetDisplayName();
		}
	}
}
