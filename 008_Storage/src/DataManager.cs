using System;
using System.Collections.Generic;
using ContentModel;

namespace Storage
{
	/// <summary>
	/// Reads the loaded content by type, from the objects that PersistentRepository holds after
	/// MemoryDB has read the content.
	/// </summary>
	public static class DataManager
	{
		public static DataAccessor<T> GetDataAccessor<T>() where T : PersistEntity
		{
			return new DataAccessor<T>();
		}

		/// <summary>
		/// Gives the loaded objects of type T, its subclasses included.
		/// </summary>
		public class DataAccessor<T> where T : PersistEntity
		{
			/// <summary>
			/// Empty when no content is loaded. The order is that of PersistentRepository.Objects.
			/// </summary>
			public List<T> GetList()
			{
				List<T> result = new List<T>();
				if (PersistentRepository.Objects == null)
				{
					return result;
				}
				foreach (PersistEntity entity in PersistentRepository.Objects.Values)
				{
					T item = entity as T;
					if (item != null)
					{
						result.Add(item);
					}
				}
				return result;
			}
		}
	}
}
