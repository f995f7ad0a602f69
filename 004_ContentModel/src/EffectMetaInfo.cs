using System;
using System.Collections.Generic;

using Storage;

namespace ContentModel
{
	/// <summary>
	/// What an effect type resolves: its subject, object and target sections, each with the
	/// selection trees it may use. Target trees are grouped by the subject's tree.
	/// </summary>
	[SerializableAttribute]
	public class EffectMetaInfo
	{
		private EffectType		_effectType;
		private SubjectSection	_subjectSection;
		private ObjectSection	_objectSection;
		private Section			_targetSection;

		public	virtual EffectType EffectType
		{
			get { return _effectType; }
			set { _effectType = value; }
		}

		public	virtual SubjectSection SubjectSection
		{
			get { return _subjectSection; }
			set { _subjectSection = value; }
		}

		public	virtual ObjectSection ObjectSection
		{
			get { return _objectSection; }
			set { _objectSection = value; }
		}

		public	virtual Section TargetSection
		{
			get { return _targetSection; }
			set { _targetSection = value; }
		}

		/// <summary>
		/// Names of the trees a target may come from when the subject was picked along the given
		/// path: the target section's group named after the key of the subject's tree. Returns
		/// null for an empty path.
		/// </summary>
		public virtual List<String> GetTargetTreeNames(IList<SelectionTreeHelper.PathItem> subjectPath)
		{
			if (subjectPath == null || subjectPath.Count == 0 || subjectPath[0].Node == null)
			{
				return null;
			}

			return _targetSection.GetTreeNamesByGroupId(subjectPath[0].Node.SelectionTree.Key) as List<String>;
		}
	}
}
