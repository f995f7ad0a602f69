using System.Collections.Generic;

namespace Common
{
	/// <summary>
	/// Values keyed by field name, as handed to a validator. Reading a name that is not present
	/// throws KeyNotFoundException, as for any Dictionary.
	/// </summary>
	public class NameValueDictionary : Dictionary<string, object>
	{
	}
}
