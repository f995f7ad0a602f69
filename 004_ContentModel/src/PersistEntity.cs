using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Base of every persisted object. It is identified by its Guid; the header of a content or
	/// save file holds the type and the Guid, and SaveToStream writes the fields in order, each
	/// subclass after its base.
	/// </summary>
	[SerializableAttribute]
	public class PersistEntity : global::Common.IPersistEntity, IDisposable
	{
		private long			_id;
		private Guid			_guid;
		private short			_objectTypeId;
		private bool			_isDestroyed;
		private Visualization	_visualization;
		private string			_displayName;

		public virtual long Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public virtual Guid Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

		/// <summary>
		/// The number PersistEntityTypesHelper gives the type; save files store it in the header.
		/// </summary>
		public virtual short ObjectTypeId
		{
			get { return _objectTypeId; }
			set { _objectTypeId = value; }
		}

		/// <summary>
		/// A destroyed entity stays in every store; FilterDestroyed hides it from lists.
		/// </summary>
		public virtual bool IsDestroyed
		{
			get { return _isDestroyed; }
			set { _isDestroyed = value; }
		}

		public virtual Visualization Visualization
		{
			get { return _visualization; }
			set { _visualization = value; }
		}

		public string ObjectType
		{
			get { return GetType().FullName; }
		}

		/// <summary>
		/// A name set here is what GetDisplayName gives where a subclass has no name of its own.
		/// </summary>
		public string DisplayName
		{
			get { return GetDisplayName(); }
			set { _displayName = value; }
		}

		public string GameDisplayName
		{
			get { return GetDisplayName(); }
		}

		public virtual string DebuggerDisplayName
		{
			get { return DisplayName; }
		}

		protected virtual string GetDisplayName()
		{
			return _displayName ?? GetType().Name;
		}

		public static List<T> FilterDestroyed<T>(IEnumerable<T> entities) where T : PersistEntity
		{
			List<T> result = new List<T>();
			foreach (T entity in entities)
			{
				if (entity != null && !entity.IsDestroyed)
				{
					result.Add(entity);
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the entity's body; subclasses that keep text in the string cache add it here.
		/// </summary>
		public virtual void Serialize(Stream stream)
		{
			SaveToStream(stream);
		}

		public virtual void Deserialize(Stream stream)
		{
			LoadFromStream(stream);
		}

		public virtual void SaveToStream(Stream stream)
		{
			PersistEntitySerializer.WriteInt64(_id, stream);
			PersistEntitySerializer.WriteBoolean(_isDestroyed, stream);
			PersistEntitySerializer.WritePersistEntity(_visualization, stream);
		}

		public virtual void LoadFromStream(Stream stream)
		{
			_id				= PersistEntitySerializer.ReadInt64(stream);
			_isDestroyed	= PersistEntitySerializer.ReadBoolean(stream);
			_visualization	= PersistEntitySerializer.ReadPersistEntity<Visualization>(stream);
		}

		/// <summary>
		/// An additional load hook for data a subclass keeps after its own fields.
		/// </summary>
		public virtual void LoadFromStreamMore(Stream stream)
		{
		}

		public virtual void Dispose()
		{
			_visualization = null;
		}

		/// <summary>
		/// Text of this entity kept in the string cache under the given field name.
		/// </summary>
		protected string GetFileText(string fieldName)
		{
			if (PersistentRepository.StringCache == null)
			{
				return null;
			}
			return PersistentRepository.StringCache[GetFileTextKey(fieldName)];
		}

		/// <summary>
		/// Moves the text into the string cache while the cache is being written; the field is
		/// cleared then, as the text is read back through GetFileText.
		/// </summary>
		protected void SaveFileText(ref string text, string fieldName)
		{
			if (!PersistentRepository.SaveStringCache || PersistentRepository.StringCache == null)
			{
				return;
			}
			// A null text is not stored: the cache cannot write it, and a key never stored reads
			// back as null.
			if (text != null)
			{
				PersistentRepository.StringCache[GetFileTextKey(fieldName)] = text;
			}
			text = null;
		}

		private string GetFileTextKey(string fieldName)
		{
			return _guid.ToString("N") + "." + fieldName;
		}
	}
}
