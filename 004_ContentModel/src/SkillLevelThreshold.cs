/*
 * Pairs a skill with a level and the threshold for that level. It persists threshold, level and
 * then the skill after the base entity data.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class SkillLevelThreshold : PersistEntity
	{
		/// <summary>
		/// Backing field of the Skill property despite its name.
		/// </summary>
		private Skill				_parent;
		
		private int					_threshold;
		private int					_level;

		public virtual Skill Skill
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public	virtual int Level
		{
			get { return _level; }
			set { _level = value;}
		}
		
		public	virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value;}
		}

		protected override string GetDisplayName()
		{
			// Level 3 with threshold 40 displays as "3 (Threshold:40)".
			return string.Format("{0} (Threshold:{1})", Level.ToString(), Threshold.ToString());
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WriteInt32(_level, stream);

			PersistEntitySerializer.WritePersistEntity(_parent, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			// Read in the same order SaveToStream writes them: threshold before level.
			_threshold			= PersistEntitySerializer.ReadInt32(stream);
			_level				= PersistEntitySerializer.ReadInt32(stream);

			_parent				= PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
		}
	}
}
