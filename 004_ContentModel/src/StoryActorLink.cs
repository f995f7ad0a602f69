using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A link in a story text to one of the story's actors. Its Guid is the link_guid written in
	/// the text; the shown text is made from the actor's properties, between Prefix and Postfix.
	/// </summary>
	[SerializableAttribute]
	public class StoryActorLink : PersistEntity
	{
		private StoryActor				_actor;
		private StoryActorLinkType		_linkType;
		private IList<string>			_displayPropertyList;
		private string					_prefix;
		private string					_postfix;

		public virtual StoryActor Actor
		{
			get { return _actor; }
			set { _actor = value; }
		}

		public virtual StoryActorLinkType LinkType
		{
			get { return _linkType; }
			set { _linkType = value; }
		}

		/// <summary>
		/// Names of the actor's properties whose values a Manual link joins into its text.
		/// </summary>
		public virtual IList<string> DisplayPropertyList
		{
			get
			{
				if (_displayPropertyList == null)
				{
					_displayPropertyList = new List<string>();
				}
				return _displayPropertyList;
			}
			set { _displayPropertyList = value; }
		}

		public virtual string Prefix
		{
			get { return _prefix; }
			set { _prefix = value; }
		}

		public virtual string Postfix
		{
			get { return _postfix; }
			set { _postfix = value; }
		}

		/// <summary>
		/// The property names are written as a count (-1 for no list) followed by the names.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_actor, stream);
			PersistEntitySerializer.WriteByte((byte)_linkType, stream);

			if (_displayPropertyList == null)
			{
				PersistEntitySerializer.WriteInt32(-1, stream);
			}
			else
			{
				PersistEntitySerializer.WriteInt32(_displayPropertyList.Count, stream);
				foreach (string propertyName in _displayPropertyList)
				{
					PersistEntitySerializer.WriteString(propertyName, stream);
				}
			}

			PersistEntitySerializer.WriteString(_prefix, stream);
			PersistEntitySerializer.WriteString(_postfix, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_actor		= PersistEntitySerializer.ReadPersistEntity<StoryActor>(stream);
			_linkType	= (StoryActorLinkType)PersistEntitySerializer.ReadByte(stream);

			int count = PersistEntitySerializer.ReadInt32(stream);
			if (count < 0)
			{
				_displayPropertyList = null;
			}
			else
			{
				_displayPropertyList = new List<string>(count);
				for (int i = 0; i < count; i++)
				{
					_displayPropertyList.Add(PersistEntitySerializer.ReadString(stream));
				}
			}

			_prefix		= PersistEntitySerializer.ReadString(stream);
			_postfix	= PersistEntitySerializer.ReadString(stream);
		}
	}
}
