/*
 * Adds a range check to the base validation for a single numeric field, named "Chance" for
 * WeatherTypeChance and "Value" for every other type. PersonalityPreference allows -100 to 100,
 * and all other types allow 0 to 100, both inclusive.
 */
using System;

using Common;

using ContentModel;


namespace Storage
{
	public class ValueValidator:ObjectValidator
	{
		#region Validation messages

		private const string Value = "Value";
		private const string Chance = "Chance";
		#endregion

		#region Constructor

		public ValueValidator(Type type) : base(type)
		{
		}
		#endregion

		#region Public methods

		public override System.Collections.Specialized.StringDictionary Validate(Common.NameValueDictionary values)
		{
			string valueName = Value;
			
			// Types are matched by simple Name, not by full Type identity.
			if (ObjectType.Name == typeof(WeatherTypeChance).Name)
			{
				valueName = Chance;
			}
			
			System.Collections.Specialized.StringDictionary errors = base.Validate(values);
			
			// The range check runs only when the base validator reported no error for this field.
			if (String.IsNullOrEmpty(errors[valueName]))
			{
				// The stored value must be a boxed int for this cast to succeed.
				int currentValue = (int)values[valueName];
				
				if (ObjectType.Name == typeof(PersonalityPreference).Name)
				{
					if (currentValue > 100 || currentValue < -100)
					{
						errors[valueName] = valueName + " must be in interval from -100 to 100.";
					}
				}
				else
				{
					// For example, 150 or -5 fails here, while -100 fails only for non-preference
					// types.
					if (currentValue > 100 || currentValue < 0)
					{
						errors[valueName] = valueName +" must be in interval from 0% to 100%."; 
					}
				}
			}
			
			return errors;
		}
		#endregion
	}
}
