using System;

namespace ContentModel
{
	/// <summary>
	/// Filter a selection query applies to each candidate entity: its type (TypeFullName), a
	/// property value (PropertyName and Value), not the initiator, or a named filter (Value).
	/// </summary>
	[SerializableAttribute]
	public class QueryCondition
	{
		private ConditionType	_conditionType;
		private string			_typeFullName;
		private string			_propertyName;
		private string			_value;

		public	virtual ConditionType ConditionType
		{
			get { return _conditionType; }
			set { _conditionType = value; }
		}

		public	virtual string TypeFullName
		{
			get { return _typeFullName; }
			set { _typeFullName = value; }
		}

		public	virtual string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		public	virtual string Value
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
