using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of a query condition: the entity's type, a property value, not the initiator, or a
	/// named filter.
	/// </summary>
	public enum ConditionType
	{
		TYPE_EQUALS,
		PROPERTY_VALUE,
		NOT_INITIATOR,
		NAMED_FILTER
	}
}
