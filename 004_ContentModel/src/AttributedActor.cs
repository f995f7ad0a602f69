using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Actor with attribute values (Fitness, Charm and the like), vitality and money. Characters,
	/// familiars and monsters derive from it.
	/// </summary>
	[SerializableAttribute]
	public class AttributedActor : Actor
	{
		private IList<Attribute>			_attributes;
		private int							_vitalityLevel;
		private int							_vitalityMaximum;
		private int							_money;

		public virtual IList<Attribute> Attributes
		{
			get
			{
				if (_attributes == null)
				{
					_attributes = new List<Attribute>();
				}
				return _attributes;
			}
			set { _attributes = value; }
		}

		public virtual int VitalityLevel
		{
			get { return _vitalityLevel; }
			set { _vitalityLevel = value; }
		}

		public virtual int VitalityMaximum
		{
			get { return _vitalityMaximum; }
			set { _vitalityMaximum = value; }
		}

		public virtual int Money
		{
			get { return _money; }
			set { _money = value; }
		}

		/// <summary>
		/// The first attribute of the given type that is not destroyed, or null when the actor has
		/// none.
		/// </summary>
		public virtual Attribute GetAttribute(AttributeType type)
		{
			foreach (Attribute attribute in Attributes)
			{
				if (attribute != null && !attribute.IsDestroyed && attribute.Type == type)
				{
					return attribute;
				}
			}
			return null;
		}

		/// <summary>
		/// Value of the attribute of the given type; 0 when the actor has no such attribute.
		/// </summary>
		public virtual int GetAttributeValue(AttributeType type)
		{
			Attribute attribute = GetAttribute(type);
			return attribute == null ? 0 : attribute.Value;
		}

		/// <summary>
		/// Sets the value of the attribute of the given type. An actor without that attribute is
		/// left unchanged: attributes are created and saved by the game systems.
		/// </summary>
		public virtual void SetAttributeValue(AttributeType type, int value)
		{
			Attribute attribute = GetAttribute(type);
			if (attribute != null)
			{
				attribute.Value = value;
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<Attribute>(_attributes, stream);
			PersistEntitySerializer.WriteInt32(_vitalityLevel, stream);
			PersistEntitySerializer.WriteInt32(_vitalityMaximum, stream);
			PersistEntitySerializer.WriteInt32(_money, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_attributes			= PersistEntitySerializer.ReadPersistEntityList<Attribute>(stream);
			_vitalityLevel		= PersistEntitySerializer.ReadInt32(stream);
			_vitalityMaximum	= PersistEntitySerializer.ReadInt32(stream);
			_money				= PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
