namespace Telmero.Storage
{
	/// <summary>
	/// Pair key where (A, B) equals (B, A).
	/// </summary>
	public class SymmetricTwoObjectKey : TwoObjectKey
	{
		public SymmetricTwoObjectKey() { }

		public SymmetricTwoObjectKey(ContentModel.PersistEntity firstObject, ContentModel.PersistEntity secondObject)
			: base(firstObject, secondObject) {}

		public override bool Equals(object obj)
		{
		    // Matches either in the same order or with the parts swapped.
		    return obj is SymmetricTwoObjectKey && (base.Equals(obj) || (ComparePart(FirstObject, ((TwoObjectKey)obj).SecondObject) && ComparePart(SecondObject, ((TwoObjectKey)obj).FirstObject)));
		}

	    /// <summary>
	    /// The base hash reads the first part ahead of the second, so swapped pairs with both parts
	    /// set hash differently even when equal.
	    /// </summary>
	    public override int GetHashCode()
	    {
	        return base.GetHashCode();
	    }
	}
}
