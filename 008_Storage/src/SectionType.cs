namespace Storage
{
	/// <summary>
	/// Kind of an effect section, given to the Section constructors. No code names a value yet,
	/// so the enum declares none.
	/// </summary>
	public enum SectionType : byte
	{
	}
}
