using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A name with a text. The display name is the name and can be set directly, so a bare
	/// NamedText also serves as a labelled placeholder entry in lists.
	/// </summary>
	[SerializableAttribute]
	public class NamedText : NamedEntity
	{
		private string _text;

		/// <summary>
		/// Same value as the base DisplayName, which is the Name; setting it sets the Name.
		/// </summary>
		public new string DisplayName
		{
			get { return Name; }
			set { Name = value; }
		}

		public virtual string Text
		{
			get
			{
				// With the string cache on, the text comes from the cache keyed "Text".
				if (PersistentRepository.UseStringCache)
					return GetFileText("Text");
				else
					return _text;
			}
			set { _text = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_text, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			if (!PersistentRepository.UseStringCache)
				_text = PersistEntitySerializer.ReadString(stream);
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
				SaveFileText(ref _text, "Text");
		}
	}
}
