using System;

namespace ContentModel
{
	/// <summary>
	/// What a selection query resolves to: the entity Type to list, an optional Key naming a
	/// special list or statistic, and the Condition each candidate must meet.
	/// </summary>
	[SerializableAttribute]
	public class QueryResolveType
	{
		private Type			_type;
		private string			_key;
		private QueryCondition	_condition;

		public	virtual Type Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public	virtual string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public	virtual QueryCondition Condition
		{
			get { return _condition; }
			set { _condition = value; }
		}
	}
}
