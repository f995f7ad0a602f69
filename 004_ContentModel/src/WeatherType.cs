using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Named kind of weather, shown by its picture. At most one type should be the default.
	/// </summary>
	[SerializableAttribute]
	public class WeatherType : NamedEntity
	{
		private bool	_isDefault;

		/// <summary>
		/// The weather a Default calendar entry gives, when exactly one type has it set.
		/// </summary>
		public	virtual bool IsDefault
		{
			get { return _isDefault; }
			set { _isDefault = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteBoolean(_isDefault, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_isDefault = PersistEntitySerializer.ReadBoolean(stream);
		}
	}
}
