/*
 * Holds one filter term made of a property name, a comparison operation and a value. All three are
 * set in the constructor and exposed read-only.
 */
namespace Telmero.Storage
{
	public class Condition
	{
		string propertyName = string.Empty;
		ConditionOperation operation = ConditionOperation.Equal;
		object value;

		public Condition(string objectPropertyName, ConditionOperation operation, object value)
		{
			this.propertyName = objectPropertyName;
			this.operation = operation;
			this.value = value;
		}		
		
		public string PropertyName
		{
			get { return propertyName; }
		}
		
		public ConditionOperation Operation
		{
			get { return operation; }
		}		
		
		public object Value
		{
			get { return this.value; }
		}
	}
}
