/*
 * Keeps an AI table's kind and its weighted effect entries, and writes them to and reads them from
 * a stream after the base named-entity data.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// AI table of weighted AI effects; the studies, personal, interests and vendetta tables are
	/// kinds of it.
	/// </summary>
	[SerializableAttribute]
	public class AITable : NamedEntity, IAITable
	{
		private AITableType			_tableType;
		private IList<AIEffect>		_effects;

		public	virtual AITableType TableType
		{
			get { return _tableType; }
			set { _tableType = value; }
		}

		public	virtual IList<AIEffect> Effects
		{
			get
			{
				// Created on first read, so callers can add entries at once.
				if (_effects == null)
				{
					_effects = new List<AIEffect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// The kind is written as one byte, then the list; LoadFromStream reads them back in
			// this same order, so both methods must change together.
			PersistEntitySerializer.WriteByte((byte)_tableType, stream);
			PersistEntitySerializer.WritePersistEntityList<AIEffect>(_effects, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_tableType	= (AITableType)PersistEntitySerializer.ReadByte(stream);
			_effects	= PersistEntitySerializer.ReadPersistEntityList<AIEffect>(stream);
		}
	}
}
