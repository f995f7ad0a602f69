using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// An effect of a pheme, with a threshold that is added to the roll bonus when the pheme is
	/// added to a cast.
	/// </summary>
	[SerializableAttribute]
	public class PhemeEffect : PersistEntity
	{
		private Effect				_effect;
		private int					_threshold;

		public virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public	virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value; }
		}

		/// <summary>
		/// Shown under the name of its effect.
		/// </summary>
		protected override string GetDisplayName()
		{
			if (_effect == null)
			{
				return base.GetDisplayName();
			}
			return _effect.DisplayName;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WritePersistEntity(_effect, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_threshold		= PersistEntitySerializer.ReadInt32(stream);
			_effect			= PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
		}
	}
}
