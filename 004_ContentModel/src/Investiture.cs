/*
 * Named entity with a prerequisite and a description. The description is handled like Catalog's:
 * with UseStringCache on, Serialize keeps the text through SaveFileText and the getter reads it
 * with GetFileText, so the binary stream carries only the prerequisite.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class Investiture : NamedEntity
	{
		private Prerequisite			_prerequisite;
		private string					_description;

        public virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual string Description
		{
			get
			{
				if(PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public override void Serialize(System.IO.Stream stream)
		{
			base.Serialize(stream);

			if(PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);

			// Save and load must run under the same UseStringCache setting; otherwise the reader
			// expects a string that is not there, or skips one that is.
			if(!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_prerequisite			= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);

			if(!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}
	}
}
