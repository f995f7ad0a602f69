using System;

namespace ContentModel
{
	/// <summary>
	/// Effect whose type is fixed to Gambit when constructed. It runs a random effect from the
	/// skill's reference table, in the column of the skill level when UseSkillLevel is set and
	/// of the magnitude otherwise.
	/// </summary>
	[SerializableAttribute]
	public class GambitEffect : Effect
	{
		public GambitEffect()
		{
			EffectType = ContentModel.EffectType.Gambit;
		}

		private bool	_useSkillLevel;

		public		virtual bool UseSkillLevel
		{
			get { return _useSkillLevel; }
			set { _useSkillLevel = value;}
		}

		/// <summary>
		/// The flag comes after every base Effect field, so the order must match LoadFromStream.
		/// </summary>
		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteBoolean(_useSkillLevel, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_useSkillLevel = PersistEntitySerializer.ReadBoolean(stream);
		}
	}
}
