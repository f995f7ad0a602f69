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

		private readonly Dictionary<Type, short> _typeIds = new Dictionary<Type, short>();
		private int _typesCount = -1;

		/// <summary>
		/// How many numbers name a type, abstract ones included.
		/// </summary>
		public int PersistEntityTypesCount
		{
			get
			{
				if (_typesCount < 0)
				{
					ScanTypes(null);
				}
				return _typesCount;
			}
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
			if (!_typeIds.TryGetValue(typeof(T), out id))
			{
				ScanTypes(typeof(T));
				if (!_typeIds.TryGetValue(typeof(T), out id))
				{
					throw new ArgumentException("The type " + typeof(T) + " has no persisted type number.");
				}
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
		/// Asks GetObjectEx for every number and notes the type of each entity it makes, the lowest
		/// number of a type winning. A number whose type cannot be made (an abstract type, or one
		/// whose constructor needs a running game) still counts; its type is noted by a later scan,
		/// made when a type is asked for that no scan has seen.
		/// </summary>
		private void ScanTypes(Type wanted)
		{
			int count = 0;
			for (int id = 0; id < ContentTypeIdBase + ContentTypes.Length; id++)
			{
				PersistEntity entity;
				try
				{
					entity = GetObjectEx((short)id);
				}
				catch (Exception)
				{
					count++;
					continue;
				}
				if (entity == null)
				{
					continue;
				}
				count++;
				if (!_typeIds.ContainsKey(entity.GetType()))
				{
					_typeIds.Add(entity.GetType(), (short)id);
				}
				if (entity.GetType() == wanted)
				{
					break;
				}
			}
			if (wanted == null)
			{
				_typesCount = count;
			}
		}
	}
}
