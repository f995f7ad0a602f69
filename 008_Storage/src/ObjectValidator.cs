using System;
using System.Collections.Specialized;
using System.Reflection;

using Common;

namespace Storage
{
	/// <summary>
	/// Checks field values meant for an object of one type against that type's own properties:
	/// each required value must be present and of the property's type.
	/// </summary>
	[SerializableAttribute]
	public class ObjectValidator
	{
		private Type _objectType;

		public ObjectValidator(Type type)
		{
			_objectType = type;
		}

		public virtual Type ObjectType
		{
			get { return _objectType; }
		}

		/// <summary>
		/// Returns one message per failing field, keyed by the field name; an empty dictionary
		/// means every value passed. Only the public writable properties the type declares itself
		/// are checked: a value-type property needs a value of exactly its type, and any other
		/// property accepts null or an instance of its type. Subclasses add range checks for
		/// fields this leaves without an error, so such a field can be read and cast safely.
		/// </summary>
		public virtual StringDictionary Validate(NameValueDictionary values)
		{
			StringDictionary errors = new StringDictionary();

			foreach (PropertyInfo property in _objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				if (!property.CanWrite)
				{
					continue;
				}

				object value;
				if (values == null || !values.TryGetValue(property.Name, out value) || value == null)
				{
					if (property.PropertyType.IsValueType)
					{
						errors[property.Name] = property.Name + " is required.";
					}
					continue;
				}

				if (!property.PropertyType.IsInstanceOfType(value))
				{
					errors[property.Name] = property.Name + " must be of type " + property.PropertyType.Name + ".";
				}
			}

			return errors;
		}
	}
}
