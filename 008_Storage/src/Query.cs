using System;
using System.Xml;

using ContentModel;

namespace Storage
{
	/// <summary>
	/// The query of a selection node: which entities the node lists (type, optional key) and the
	/// condition each listed entity must meet.
	/// </summary>
	[SerializableAttribute]
	public class Query
	{
		private QueryResolveType _queryResolveType;

		/// <summary>
		/// Reads a &lt;query&gt; element: "type" names the content type (short names get the
		/// ContentModel prefix; a missing or unknown one throws FormatException), "key" is optional
		/// and stays an empty string when missing, and an optional &lt;condition&gt; child gives the
		/// condition with its "type" (a ConditionType name), "type-name", "property" and "value"
		/// attributes.
		/// </summary>
		public Query(XmlElement element)
		{
			QueryCondition condition = null;
			XmlElement conditionElement = element["condition"];
			if (conditionElement != null)
			{
				condition = new QueryCondition();
				condition.ConditionType = (ConditionType)Enum.Parse(typeof(ConditionType), conditionElement.GetAttribute("type"));
				condition.TypeFullName = conditionElement.GetAttribute("type-name");
				condition.PropertyName = conditionElement.GetAttribute("property");
				condition.Value = conditionElement.GetAttribute("value");
			}

			_queryResolveType = new QueryResolveType();
			_queryResolveType.Type = SelectionTree.GetRequiredEntityType(element.GetAttribute("type"));
			_queryResolveType.Key = element.GetAttribute("key");
			_queryResolveType.Condition = condition;
		}

		public virtual QueryResolveType QueryResolveType
		{
			get { return _queryResolveType; }
		}
	}
}
