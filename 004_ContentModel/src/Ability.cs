using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An ability an actor has, on its own or through an item. An automatic ability works by
	/// itself once gained instead of being used as an action.
	/// </summary>
	[SerializableAttribute]
	public class Ability : ActionEntityBase
	{
		private bool				_isAutomatic;

		public	virtual bool IsAutomatic
		{
			get { return _isAutomatic; }
			set { _isAutomatic = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteBoolean(_isAutomatic, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_isAutomatic = PersistEntitySerializer.ReadBoolean(stream);
		}
	}
}
