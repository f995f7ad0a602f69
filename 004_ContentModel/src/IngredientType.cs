using System;

namespace ContentModel
{
	/// <summary>
	/// What an ingredient asks for: one given item, or any item of a given item type.
	/// </summary>
	public enum IngredientType
	{
		Item,
		ItemType
	}
}
