namespace Storage
{
	/// <summary>
	/// Sub-type of a list node, read from its "sub-type" attribute. A list without the attribute
	/// keeps the default 0, which is deliberately not Enum.
	/// </summary>
	public enum SelectionListNodeType : byte
	{
		Enum = 1
	}
}
