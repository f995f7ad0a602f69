using System;
using System.Collections.Generic;

namespace Storage
{
	/// <summary>
	/// One "property=value" test of a list node, parsed from the node's "condition" attribute.
	/// </summary>
	[SerializableAttribute]
	public class ListCondition
	{
		private string _property;
		private string _value;

		public ListCondition(string property, string value)
		{
			_property = property;
			_value = value;
		}

		/// <summary>
		/// Reads tests separated by ';', each "property=value" with spaces around either part
		/// trimmed: "IsResearch=True; SkillType=Bond" gives two conditions. Empty parts are
		/// skipped; a part without '=' throws FormatException.
		/// </summary>
		public static ListCondition[] Parse(string text)
		{
			List<ListCondition> conditions = new List<ListCondition>();
			if (String.IsNullOrEmpty(text))
			{
				return conditions.ToArray();
			}

			foreach (string part in text.Split(';'))
			{
				if (part.Trim().Length == 0)
				{
					continue;
				}

				int separator = part.IndexOf('=');
				if (separator < 0)
				{
					throw new FormatException("List condition '" + part + "' is not of the form property=value.");
				}

				conditions.Add(new ListCondition(part.Substring(0, separator).Trim(), part.Substring(separator + 1).Trim()));
			}

			return conditions.ToArray();
		}

		/// <summary>
		/// A new array of new conditions with the same texts; null gives null.
		/// </summary>
		public static ListCondition[] Clone(ListCondition[] conditions)
		{
			if (conditions == null)
			{
				return null;
			}

			ListCondition[] result = new ListCondition[conditions.Length];
			for (int i = 0; i < conditions.Length; i++)
			{
				result[i] = conditions[i] == null ? null : new ListCondition(conditions[i]._property, conditions[i]._value);
			}
			return result;
		}
	}
}
