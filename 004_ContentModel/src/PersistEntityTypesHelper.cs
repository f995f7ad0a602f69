using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentModel
{
	/// <summary>
	/// Gives each persisted type a number and makes an empty entity of a number. The content
	/// model's own types take the numbers from ContentTypeIdBase on, in order of their full names;
	/// a derived helper adds the game's types below that in GetObjectEx. Numbers stay the same for
	/// as long as the set of types does.
	/// </summary>
	public class PersistEntityTypesHelper
	{
		private const short ContentTypeIdBase = 1000;

		protected static PersistEntityTypesHelper _instance;

		private static readonly Type[] ContentTypes = typeof(PersistEntity).Assembly.GetTypes()
			.Where(p => p.Namespace == typeof(PersistEntity).Namespace && !p.IsAbstract
				&& typeof(PersistEntity).IsAssignableFrom(p) && p.GetConstructor(Type.EmptyTypes) != null)
			.OrderBy(p => p.FullName, StringComparer.Ordinal)
			.ToArray();

		private Dictionary<Type, short> _typeIds;

		public int PersistEntityTypesCount
		{
			get { return TypeIds.Count; }
		}

		public PersistEntity GetObject(short id)
		{
			PersistEntity entity = GetObjectEx(id);
			if (entity == null)
			{
				throw new ArgumentOutOfRangeException("id", id, "No persisted type has this number.");
			}
			entity.ObjectTypeId = id;
			return entity;
		}

		public T GetObject<T>() where T : PersistEntity
		{
			return (T)GetObject(GetObjectTypeId<T>());
		}

		public short GetObjectTypeId<T>() where T : PersistEntity
		{
			short id;
			if (!TypeIds.TryGetValue(typeof(T), out id))
			{
				throw new ArgumentException("The type " + typeof(T) + " has no persisted type number.");
			}
			return id;
		}

		protected virtual PersistEntity GetObjectEx(short id)
		{
			int index = id - ContentTypeIdBase;
			if (index < 0 || index >= ContentTypes.Length)
			{
				return null;
			}
			return (PersistEntity)Activator.CreateInstance(ContentTypes[index]);
		}

		/// <summary>
		/// Built once by asking GetObjectEx for every number; numbers of abstract types, which
		/// throw, are left out.
		/// </summary>
		private Dictionary<Type, short> TypeIds
		{
			get
			{
				if (_typeIds == null)
				{
					Dictionary<Type, short> typeIds = new Dictionary<Type, short>();
					for (int id = 0; id < ContentTypeIdBase + ContentTypes.Length; id++)
					{
						PersistEntity entity;
						try
						{
							entity = GetObjectEx((short)id);
						}
						catch (MemberAccessException)
						{
							continue;
						}
						if (entity != null && !typeIds.ContainsKey(entity.GetType()))
						{
							typeIds.Add(entity.GetType(), (short)id);
						}
					}
					_typeIds = typeIds;
				}
				return _typeIds;
			}
		}
	}
}
