/*
 * A roll rule that swaps one attribute and one skill for others. When the base rule's attribute or
 * skill equals the stored old one, the new one is reported instead. Setters write straight to the
 * base rule, and the four substitution fields are saved after the base data, with attributes as
 * single bytes.
 */
using System;
using System.IO;

using Telmero.Effects;
using Telmero.Resolving;
using Telmero.Storage;

using ContentModel;

namespace Telmero.Roll
{
	[Serializable]
	public class SubstitutionRollRule:BaseRollRule
	{
		private AttributeType _newAttributeType;
		private AttributeType _oldAttributeType;
		private Skill _newSkill;
		private Skill _oldSkill;

		public override AttributeType Attribute
		{
			get
			{
				// For example, with old attribute A and new B, a base attribute of A reads as B,
				// while any other base value reads unchanged.
				if (_oldAttributeType != base.Attribute)
				{
					return base.Attribute;
				}
				return _newAttributeType;
			}
			set
			{
				base.Attribute = value;
			}
		}
		public override Skill Skill
		{
			get
			{
				// Skills are compared by reference equality unless Skill defines its own operator,
				// and a match returns the new skill.
				if (_oldSkill != base.Skill)
				{
					return base.Skill;
				}
				return _newSkill;
			}
			set
			{
				base.Skill = value;
			}
		}

		public AttributeType NewAttributeType
		{
			get { return _newAttributeType; }
			set { _newAttributeType = value; }
		}
		public AttributeType OldAttributeType
		{
			get { return _oldAttributeType; }
			set { _oldAttributeType = value; }
		}
		public Skill NewSkill
		{
			get { return _newSkill; }
			set { _newSkill = value; }
		}
		public Skill OldSkill
		{
			get { return _oldSkill; }
			set { _oldSkill = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// The cast to byte keeps only the low 8 bits of each attribute value in the stream.
			PersistEntitySerializer.WriteByte((byte) _newAttributeType, stream);
			PersistEntitySerializer.WriteByte((byte) _oldAttributeType, stream);
			PersistEntitySerializer.WritePersistEntity(_newSkill, stream);
			PersistEntitySerializer.WritePersistEntity(_oldSkill, stream);
		}
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_newAttributeType = (AttributeType)PersistEntitySerializer.ReadByte(stream);
			_oldAttributeType = (AttributeType)PersistEntitySerializer.ReadByte(stream);
			_newSkill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
			_oldSkill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
		}
	}
}
