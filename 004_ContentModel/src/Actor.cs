using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named being of the game world with a gender and a description; base of characters,
	/// familiars and monsters.
	/// </summary>
	[SerializableAttribute]
	public class Actor : NamedEntity, IGender
	{
		private GenderType							_gender;
		private string								_description;

		public virtual GenderType Gender
		{
			get { return _gender; }
			set { _gender = value; }
		}

		public virtual string Description
		{
			get
			{
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		/// <summary>
		/// Name shown where space is short, such as Rimbal team lists; the display name unless a
		/// subclass has a shorter one.
		/// </summary>
		public virtual string ShortDisplayName
		{
			get { return DisplayName; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteByte((byte)_gender, stream);
			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_gender = (GenderType)PersistEntitySerializer.ReadByte(stream);
			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		/// <summary>
		/// With the cache on, long texts are saved to the cache here instead of into the stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
			{
				SaveFileText(ref _description, "Description");
			}
		}
	}
}
