namespace ContentModel
{
	/// <summary>
	/// Test applied to each stored entity when a list is filtered; true keeps the entity.
	/// </summary>
	public delegate bool FilterCollectionDelegate(PersistEntity entity);
}
