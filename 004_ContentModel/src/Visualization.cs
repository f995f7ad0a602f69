using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A picture. Its bytes are a large object: with SerializeLargeObjects they go into the data
	/// stream, otherwise, with UseFileForLargeObjects, into a file named by the Guid in
	/// LargeObjectFolderName, from which they are read when first asked for.
	/// </summary>
	[SerializableAttribute]
	public class Visualization : PersistEntity
	{
		private byte[] _content1024768;
		private bool _contentLoaded;

		public virtual byte[] Content1024768
		{
			get
			{
				if (!_contentLoaded)
				{
					_content1024768 = LargeObject.ReadFile(Guid);
					_contentLoaded = true;
				}
				return _content1024768;
			}
			set
			{
				_content1024768 = value;
				_contentLoaded = true;
			}
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			LargeObject.Write(Guid, Content1024768, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_contentLoaded = LargeObject.Read(stream, out _content1024768);
		}
	}
}
