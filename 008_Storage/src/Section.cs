using System;
using System.Collections.Generic;

namespace Storage
{
	/// <summary>
	/// One section (subject, object or target) of an effect's meta information: whether the
	/// effect uses it and, for each group id, the names of the selection trees it may take.
	/// </summary>
	[SerializableAttribute]
	public class Section
	{
		private SectionType							_sectionType;
		private bool								_enable;
		private Dictionary<string, List<string>>	_treeNames;

		public Section(SectionType sectionType, bool isEnable)
		{
			_sectionType = sectionType;
			_enable = isEnable;
		}

		/// <summary>
		/// A section built without the flag starts disabled.
		/// </summary>
		public Section(SectionType sectionType)
			: this(sectionType, false)
		{
		}

		public virtual SectionType SectionType
		{
			get { return _sectionType; }
		}

		public virtual bool Enable
		{
			get { return _enable; }
		}

		/// <summary>
		/// Tree names per group id. The group "default" is the one read when the section stands
		/// alone.
		/// </summary>
		public virtual Dictionary<string, List<string>> TreeNames
		{
			get
			{
				if (_treeNames == null)
				{
					_treeNames = new Dictionary<string, List<string>>();
				}
				return _treeNames;
			}
		}

		/// <summary>
		/// The list held for the group; a group with no names gives an empty list, never null.
		/// The result is a List&lt;string&gt;, which callers read through "as List&lt;String&gt;".
		/// </summary>
		public virtual IList<string> GetTreeNamesByGroupId(string groupId)
		{
			List<string> names;
			if (groupId != null && TreeNames.TryGetValue(groupId, out names))
			{
				return names;
			}
			return new List<string>();
		}
	}
}
