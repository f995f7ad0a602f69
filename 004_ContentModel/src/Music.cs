using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A piece of music, played from the playlist or by a Music effect. Its bytes (an Ogg Vorbis
	/// stream) are a large object, kept like a Visualization's picture.
	/// </summary>
	[SerializableAttribute]
	public class Music : NamedEntity
	{
		private byte[] _content;
		private bool _contentLoaded;

		public virtual byte[] Content
		{
			get
			{
				if (!_contentLoaded)
				{
					_content = LargeObject.ReadFile(Guid);
					_contentLoaded = true;
				}
				return _content;
			}
			set
			{
				_content = value;
				_contentLoaded = true;
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			LargeObject.Write(Guid, Content, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_contentLoaded = LargeObject.Read(stream, out _content);
		}
	}
}
