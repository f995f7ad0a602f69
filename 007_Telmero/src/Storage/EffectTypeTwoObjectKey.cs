/*
 * A serializable key that pairs an entity with an EffectType. Equals compares both parts, while
 * the hash uses only the entity's Guid, so keys that differ only in effect type share a hash and
 * are told apart by Equals. The entity is saved with a one-byte tag: 0 for a
 * DateAndTime.GeneralTime, which writes itself inline, and 1 for any other entity, which
 * PersistEntitySerializer writes.
 */
using System;
using System.IO;
using ContentModel;

namespace Telmero.Storage
{
	[Serializable]
	public class EffectTypeTwoObjectKey : BaseTwoObjectKey
	{
		public PersistEntity FirstObject;
		public EffectType SecondObject;

		public EffectTypeTwoObjectKey()
		{
		}

		public EffectTypeTwoObjectKey(PersistEntity firstObject, EffectType secondObject)
		{
			FirstObject = firstObject;
			SecondObject = secondObject;
		}

		public override bool Equals(object obj)
		{
			return (obj is EffectTypeTwoObjectKey) &&
				(ComparePart(FirstObject, ((EffectTypeTwoObjectKey)obj).FirstObject)
				&& ComparePart(SecondObject, ((EffectTypeTwoObjectKey)obj).SecondObject));
		}

		protected bool ComparePart(object firstPart, object secondPart)
		{
			// A null first part equals only a null second part.
			if (firstPart != null)
			{
				return (firstPart.Equals(secondPart));
			}

			return (firstPart == secondPart);
		}

		public override int GetHashCode()
		{
			if (FirstObject == null)
			{
				return base.GetHashCode();
			}
			else
			{
				return FirstObject.Guid.GetHashCode();
			}
		}

		#region SerialisationSupportOperations

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			WriteKeyData(FirstObject, stream);

			// The effect type is stored as one byte, so only the low 8 bits of its numeric value
			// are kept.
			PersistEntitySerializer.WriteByte((byte)SecondObject, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			FirstObject = ReadKeyData(stream);

			SecondObject = (EffectType)PersistEntitySerializer.ReadByte(stream);
		}

		private void WriteKeyData(PersistEntity serialisibleObject, Stream stream)  
		{  
			if (serialisibleObject is DateAndTime.GeneralTime)  
			{  
				PersistEntitySerializer.WriteByte(0, stream);  
				serialisibleObject.SaveToStream(stream);  
			}  
			else  
			{  
				PersistEntitySerializer.WriteByte(1, stream);  

                PersistEntitySerializer.WritePersistEntity(serialisibleObject, stream);
            }  
		}

		private PersistEntity ReadKeyData(Stream stream)  
		{  
			byte serialisibleObjectType = PersistEntitySerializer.ReadByte(stream);  

			// Any tag other than 0 is read as a persisted entity.
			if (serialisibleObjectType == 0)  
			{  
				DateAndTime.GeneralTime generalTime = new DateAndTime.GeneralTime();  
				generalTime.LoadFromStream(stream);  
				return generalTime;  
			}  
			else  
			{  
				return PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);  
			}  
		}

		#endregion
	}
}
