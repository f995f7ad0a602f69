using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A perk of a skill: an effect applied once to an actor when the skill reaches the level in
	/// Magnitude.
	/// </summary>
	[SerializableAttribute]
	public class SkillPerk : PersistEntity
	{
		private int					_magnitude;
		private Effect				_effect;

		public	virtual int Magnitude
		{
			get { return _magnitude; }
			set { _magnitude = value; }
		}

		public virtual Effect Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteInt32(_magnitude, stream);
			PersistEntitySerializer.WritePersistEntity(_effect, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_magnitude		= PersistEntitySerializer.ReadInt32(stream);
			_effect			= PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
		}
	}
}
