/*
 * Stores one typed value of an actor, a back-reference to that actor and its rumor texts.
 * SaveToStream writes them in a fixed order after the base data, and LoadFromStream reads them
 * back field by field in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// One attribute value of an actor: its type (Fitness, Charm, ...), the value and the actor
	/// that owns it, with rumor texts about it.
	/// </summary>
	[SerializableAttribute]
	public class Attribute : PersistEntity
	{
		private AttributeType					_type;
		private int								_value;
		/// <summary>
		/// Back-reference to the owning actor. AttributedActor.GetAttribute does not use it: that
		/// lookup scans the actor's own list by Type and skips destroyed attributes.
		/// </summary>
		private AttributedActor					_actor;
		private IList<RumorDescription>			_rumorDescriptions;

		public virtual AttributeType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public virtual int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public virtual AttributedActor Actor
		{
			get { return _actor; }
			set { _actor = value; }
		}

		public virtual IList<RumorDescription> RumorDescriptions
		{
			get
			{
				if (_rumorDescriptions == null)
				{
					_rumorDescriptions = new List<RumorDescription>();
				}
				return _rumorDescriptions;
			}
			set { _rumorDescriptions = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// AttributeType has byte as its underlying type, so this cast loses nothing, and the
			// read below casts the byte straight back.
			PersistEntitySerializer.WriteByte((byte)_type, stream);
			PersistEntitySerializer.WriteInt32(_value, stream);
			PersistEntitySerializer.WritePersistEntity(_actor, stream);
			PersistEntitySerializer.WritePersistEntityList<RumorDescription>(_rumorDescriptions, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_type				= (AttributeType)PersistEntitySerializer.ReadByte(stream);
			_value				= PersistEntitySerializer.ReadInt32(stream);
			_actor				= PersistEntitySerializer.ReadPersistEntity<AttributedActor>(stream);
			_rumorDescriptions	= PersistEntitySerializer.ReadPersistEntityList<RumorDescription>(stream);
		}
	}
}
