using System;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A role in a story, filled by an entity when the story starts. A master is found by its
	/// selection; a slave is read, along its Path, from the entity filling its Parent.
	/// </summary>
	[SerializableAttribute]
	public class StoryActor : SelectionItem
	{
		private StoryActorType				_actorType;
		private StoryActor					_parent;
		private StoryActorSelectionMode		_selectionMode;

		public virtual StoryActorType ActorType
		{
			get { return _actorType; }
			set { _actorType = value; }
		}

		/// <summary>
		/// The actor a slave is read from; a master has none.
		/// </summary>
		public virtual StoryActor Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public virtual StoryActorSelectionMode SelectionMode
		{
			get { return _selectionMode; }
			set { _selectionMode = value; }
		}

		/// <summary>
		/// The actor type and selection mode are stored as single bytes; the load order must
		/// match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteByte((byte)_actorType, stream);
			PersistEntitySerializer.WritePersistEntity(_parent, stream);
			PersistEntitySerializer.WriteByte((byte)_selectionMode, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_actorType		= (StoryActorType)PersistEntitySerializer.ReadByte(stream);
			_parent			= PersistEntitySerializer.ReadPersistEntity<StoryActor>(stream);
			_selectionMode	= (StoryActorSelectionMode)PersistEntitySerializer.ReadByte(stream);
		}
	}
}
