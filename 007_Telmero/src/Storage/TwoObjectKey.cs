/*
 * A key of two PersistEntity parts, compared part by part in order and hashed by the first
 * non-null part's Guid. When saved, the base data is written first, then each part prefixed by a
 * tag byte: 0 for GeneralTime, which saves itself, and 1 for any other entity, written through
 * PersistEntitySerializer. LoadFromStream reads the parts in the same order SaveToStream wrote
 * them.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using ContentModel;

namespace Telmero.Storage
{
	[Serializable]
	public class TwoObjectKey : BaseTwoObjectKey
	{
        public TwoObjectKey() { }

		public TwoObjectKey(PersistEntity firstObject, PersistEntity secondObject)
		{
			FirstObject = firstObject;
			SecondObject = secondObject;
		}

		public PersistEntity FirstObject;
		public PersistEntity SecondObject;

		public override bool Equals(object obj)
		{
		    // Order matters: (A,B) does not equal (B,A). Any subclass instance can match.
		    return obj is TwoObjectKey && (ComparePart(FirstObject, ((TwoObjectKey) obj).FirstObject) && ComparePart(SecondObject, ((TwoObjectKey) obj).SecondObject));
		}

	    protected bool ComparePart(object firstPart, object secondPart)
	    {
            // Two nulls are equal; null and non-null are not.
            return firstPart == null ? firstPart == secondPart : firstPart.Equals(secondPart);
        }

	    public override int GetHashCode()
	    {
	        // Keys sharing a first part share a hash. The base hash is used only when both parts
	        // are null.
	        if (FirstObject != null)
	        {
	            return FirstObject.Guid.GetHashCode();
	        }

	        return SecondObject != null ? SecondObject.Guid.GetHashCode() : base.GetHashCode();
	    }

	    public override void SaveToStream(Stream stream)
	    {
	        base.SaveToStream(stream);
	        WriteKeyData(FirstObject, stream);
	        WriteKeyData(SecondObject, stream);
	    }

	    public override void LoadFromStream(Stream stream)
	    {
	        base.LoadFromStream(stream);
	        FirstObject = ReadKeyData(stream);
	        SecondObject = ReadKeyData(stream);
	    }

	    private void WriteKeyData(PersistEntity serialisibleObject, Stream stream)
	    {
	        // The tag lets ReadKeyData rebuild a GeneralTime as a new instance.
	        if (serialisibleObject is GeneralTime)
	        {
	            PersistEntitySerializer.WriteByte(0, stream);
                ((GeneralTime)serialisibleObject).SaveToStream(stream);
	        }
	        else
	        {
	            PersistEntitySerializer.WriteByte(1, stream);
	            PersistEntitySerializer.WritePersistEntity(
					serialisibleObject
					, stream);
	        }
	    }

	    private PersistEntity ReadKeyData(Stream stream)
        {
            var keyType = PersistEntitySerializer.ReadByte(stream);

            // Any tag other than 0 is read as a generally serialised entity.
            if (keyType == 0)
            {
                var generalTime = new GeneralTime();
                generalTime.LoadFromStream(stream);
                return generalTime;
            }

	        return PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
	    }
	}
}
