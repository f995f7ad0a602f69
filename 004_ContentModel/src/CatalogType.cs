using System;

namespace ContentModel
{
	/// <summary>
	/// Kind of a catalog: how its items are sold or bought. Stored as one byte. A merchant sells on
	/// the spot and buys from the player (the screens read it as Buy and SELL); a catalog sells by
	/// mail and does not buy back (the purchase feedback reads it as Mail).
	/// </summary>
	public enum CatalogType
	{
		Catalog,
		Merchant,
		Mail = Catalog,
		Buy = Merchant,
		SELL = Merchant
	}
}
