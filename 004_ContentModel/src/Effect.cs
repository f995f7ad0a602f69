/*
 * Effect entity linking subject, target and object selections and a condition to a type, two
 * numbers and two flags. These are persisted after the base named-entity data. LoadFromStream
 * reads the fields in exactly the order SaveToStream writes them, so a new field must go at the
 * same spot in both methods.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class Effect : NamedEntity
	{
		private EffectType		_effectType;
		private SelectionItem	_subject;
		private SelectionItem	_target;
		private SelectionItem	_object;
		private EffectCondition	_condition;

		private int				_magnitude;
		private int				_value;

		private bool			_everyday;
		private bool			_default;
		
		public		virtual EffectType EffectType
		{
			get { return _effectType; }
			set { _effectType = value;}
		}

		public	virtual SelectionItem Subject
		{
			get { return _subject; }
			set { _subject = value;}
		}

		public	virtual SelectionItem Target
		{
			get { return _target; }
			set { _target = value;}
		}

		public	virtual SelectionItem Object
		{
			get { return _object; }
			set { _object = value;}
		}

		public	virtual EffectCondition Condition
		{
			get { return _condition; }
			set { _condition = value;}
		}

		public		virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value;}
		}

		public		virtual int Value
		{
			get { return _value; }
			set { _value = value;}
		}

		public		virtual bool Everyday
		{
			get { return _everyday; }
			set { _everyday = value;}
		}

		public		virtual bool Default
		{
			get { return _default; }
			set { _default = value;}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			// Magnitude and value are cast to 16-bit shorts, so only values in -32768..32767 read
			// back unchanged.
			PersistEntitySerializer.WriteInt16((short)_magnitude, stream);
			PersistEntitySerializer.WriteInt16((short)_value, stream);
			// The effect type takes one byte, so only its values 0..255 survive the round trip.
			PersistEntitySerializer.WriteByte((byte)_effectType, stream);

			PersistEntitySerializer.WritePersistEntity(_subject, stream);
			PersistEntitySerializer.WritePersistEntity(_target, stream);
			PersistEntitySerializer.WritePersistEntity(_object, stream);
			PersistEntitySerializer.WritePersistEntity(_condition, stream);

			// Both flags share one byte: everyday fills the low four bits (15) and default the
			// high four (240). Both set gives 255, and only default gives 240.
			byte persist = 0;

			if (_everyday)
				persist = 15;

			if(_default)
				persist |= 240;
			
			PersistEntitySerializer.WriteByte(persist, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_magnitude		= PersistEntitySerializer.ReadInt16(stream);
			_value			= PersistEntitySerializer.ReadInt16(stream);
			_effectType		= (EffectType)PersistEntitySerializer.ReadByte(stream);
	
			_subject		= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_target			= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_object			= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_condition		= PersistEntitySerializer.ReadPersistEntity<EffectCondition>(stream);

			byte persist	= PersistEntitySerializer.ReadByte(stream);
			_everyday		= (persist & 15) == 15;
			// Any value above 15 means a high bit is set, so default is recovered from the high
			// nibble, while everyday needs all four low bits.
			_default		= persist > 15;
		}
	}
}
