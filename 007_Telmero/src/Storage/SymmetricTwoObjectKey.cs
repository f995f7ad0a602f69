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
	    /// The Guid hashes of both parts are combined without regard to order, so equal keys hash
	    /// alike in either order.
	    /// </summary>
	    public override int GetHashCode()
	    {
	        int first = FirstObject != null ? FirstObject.Guid.GetHashCode() : 0;
	        int second = SecondObject != null ? SecondObject.Guid.GetHashCode() : 0;
	        return first ^ second;
	    }
	}
}
