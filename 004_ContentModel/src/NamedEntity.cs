using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An entity with a name, which is also its display name once it is set.
	/// </summary>
	[SerializableAttribute]
	public class NamedEntity : PersistEntity
	{
		private string _name;

		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		protected override string GetDisplayName()
		{
			return Name ?? base.GetDisplayName();
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteString(_name, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_name = PersistEntitySerializer.ReadString(stream);
		}
	}
}
