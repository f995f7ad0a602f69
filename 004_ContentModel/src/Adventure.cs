using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A story the player takes part in, offered when its prerequisite holds. It ends through one
	/// of its exits; its investigations can be tried on the way.
	/// </summary>
	[SerializableAttribute]
	public class Adventure : Story
	{
		private string					_title;
		private AdventureType			_adventureType;
		private bool					_isContinuance;
		private IList<Investigation>	_investigations;
		private IList<Exit>				_exits;

		/// <summary>
		/// Short text shown for the adventure in an information popup.
		/// </summary>
		public virtual string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public virtual AdventureType AdventureType
		{
			get { return _adventureType; }
			set { _adventureType = value; }
		}

		/// <summary>
		/// Set when some continuance leads to this adventure; such adventures are kept out of the
		/// general pool and start only when scheduled.
		/// </summary>
		public virtual bool IsContinuance
		{
			get { return _isContinuance; }
			set { _isContinuance = value; }
		}

		public virtual IList<Investigation> Investigations
		{
			get
			{
				if (_investigations == null)
				{
					_investigations = new List<Investigation>();
				}
				return _investigations;
			}
			set { _investigations = value; }
		}

		public virtual IList<Exit> Exits
		{
			get
			{
				if (_exits == null)
				{
					_exits = new List<Exit>();
				}
				return _exits;
			}
			set { _exits = value; }
		}

		/// <summary>
		/// The type is stored as a single byte; the load order must match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteString(_title, stream);
			PersistEntitySerializer.WriteByte((byte)_adventureType, stream);
			PersistEntitySerializer.WriteBoolean(_isContinuance, stream);
			PersistEntitySerializer.WritePersistEntityList<Investigation>(_investigations, stream);
			PersistEntitySerializer.WritePersistEntityList<Exit>(_exits, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_title				= PersistEntitySerializer.ReadString(stream);
			_adventureType		= (AdventureType)PersistEntitySerializer.ReadByte(stream);
			_isContinuance		= PersistEntitySerializer.ReadBoolean(stream);
			_investigations		= PersistEntitySerializer.ReadPersistEntityList<Investigation>(stream);
			_exits				= PersistEntitySerializer.ReadPersistEntityList<Exit>(stream);
		}
	}
}
