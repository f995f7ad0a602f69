using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A skill actors learn and roll with. Skills form a tree: a parent skill has child skills,
	/// and an actor's level in it comes from theirs.
	/// </summary>
	[SerializableAttribute]
	public class Skill : NamedEntity
	{
		private string							_description;
		private Skill							_parent;
		private IList<Skill>					_childSkills;
		private IList<Skill>					_associatedSkills;
		private AttributeType					_dominantAttribute;
		private SkillType						_skillType;
		private bool							_isResearch;
		private decimal							_trainModifier;
		private Prerequisite					_prerequisite;
		private IList<SkillLevelThreshold>		_levelThresholds;
		private IList<SkillPerk>				_skillPerks;

		public	virtual string Description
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

		/// <summary>
		/// The parent skill, or null for a skill at the top of the tree.
		/// </summary>
		public	virtual Skill Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual IList<Skill> ChildSkills
		{
			get
			{
				if (_childSkills == null)
				{
					_childSkills = new List<Skill>();
				}
				return _childSkills;
			}
			set { _childSkills = value; }
		}

		/// <summary>
		/// True for a skill that has child skills.
		/// </summary>
		public	virtual bool IsParent
		{
			get { return ChildSkills.Count > 0; }
		}

		/// <summary>
		/// For a research skill, the skills it is associated with.
		/// </summary>
		public virtual IList<Skill> AssociatedSkills
		{
			get
			{
				if (_associatedSkills == null)
				{
					_associatedSkills = new List<Skill>();
				}
				return _associatedSkills;
			}
			set { _associatedSkills = value; }
		}

		/// <summary>
		/// The attribute rolled together with the skill.
		/// </summary>
		public	virtual AttributeType DominantAttribute
		{
			get { return _dominantAttribute; }
			set { _dominantAttribute = value; }
		}

		public	virtual SkillType SkillType
		{
			get { return _skillType; }
			set { _skillType = value; }
		}

		/// <summary>
		/// A research skill is raised by research rather than by training.
		/// </summary>
		public	virtual bool IsResearch
		{
			get { return _isResearch; }
			set { _isResearch = value; }
		}

		/// <summary>
		/// Factor on training; statistics show it as a percentage.
		/// </summary>
		public	virtual decimal TrainModifier
		{
			get { return _trainModifier; }
			set { _trainModifier = value; }
		}

		public	virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual IList<SkillLevelThreshold> LevelThresholds
		{
			get
			{
				if (_levelThresholds == null)
				{
					_levelThresholds = new List<SkillLevelThreshold>();
				}
				return _levelThresholds;
			}
			set { _levelThresholds = value; }
		}

		public virtual IList<SkillPerk> SkillPerks
		{
			get
			{
				if (_skillPerks == null)
				{
					_skillPerks = new List<SkillPerk>();
				}
				return _skillPerks;
			}
			set { _skillPerks = value; }
		}

		/// <summary>
		/// TrainModifier is written as a double.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_dominantAttribute, stream);
			PersistEntitySerializer.WriteByte((byte)_skillType, stream);
			PersistEntitySerializer.WriteBoolean(_isResearch, stream);
			PersistEntitySerializer.WriteDouble((double)_trainModifier, stream);

			PersistEntitySerializer.WritePersistEntity(_parent, stream);
			PersistEntitySerializer.WritePersistEntityList<Skill>(_childSkills, stream);
			PersistEntitySerializer.WritePersistEntityList<Skill>(_associatedSkills, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WritePersistEntityList<SkillLevelThreshold>(_levelThresholds, stream);
			PersistEntitySerializer.WritePersistEntityList<SkillPerk>(_skillPerks, stream);

			if(!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_dominantAttribute	= (AttributeType)PersistEntitySerializer.ReadByte(stream);
			_skillType			= (SkillType)PersistEntitySerializer.ReadByte(stream);
			_isResearch			= PersistEntitySerializer.ReadBoolean(stream);
			_trainModifier		= (decimal)PersistEntitySerializer.ReadDouble(stream);

			_parent				= PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_childSkills		= PersistEntitySerializer.ReadPersistEntityList<Skill>(stream);
			_associatedSkills	= PersistEntitySerializer.ReadPersistEntityList<Skill>(stream);
			_prerequisite		= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_levelThresholds	= PersistEntitySerializer.ReadPersistEntityList<SkillLevelThreshold>(stream);
			_skillPerks			= PersistEntitySerializer.ReadPersistEntityList<SkillPerk>(stream);

			if(!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
		}

		/// <summary>
		/// With the cache on, the description is saved to the cache here instead of into the
		/// stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if(PersistentRepository.UseStringCache)
				SaveFileText(ref _description, "Description");
		}
	}
}
