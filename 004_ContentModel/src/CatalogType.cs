using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of a catalog: how its items are sold or bought. Stored as one byte.
	/// </summary>
	public enum CatalogType
	{
		Catalog,
		Merchant,
		Mail,
		Buy,
		SELL
	}
}
