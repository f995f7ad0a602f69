using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A named story passage: its text, its location, the prerequisite for offering it and the
	/// actors and lore its text links to. Familiar stories are played by the player's familiar.
	/// </summary>
	[SerializableAttribute]
	public class Story : NamedEntity
	{
		private string						_text;
		private Location					_location;
		private Prerequisite				_prerequisite;
		private bool						_familiarStory;
		private IList<StoryActor>			_allActors;
		// The actor links and lore links of Text; a lore link is a selection that resolves to a
		// Lore.
		private IList<StoryActorLink>		_actorLinks;
		private IList<SelectionItem>		_loreLinks;

		/// <summary>
		/// With the string cache on, a text not set on this object comes from the cache keyed
		/// "Text"; a text set at run time, as for stories the game builds itself, is kept.
		/// </summary>
		public virtual string Text
		{
			get
			{
				if (PersistentRepository.UseStringCache && _text == null)
					return GetFileText("Text");
				else
					return _text;
			}
			set { _text = value; }
		}

		public virtual Location Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual bool FamiliarStory
		{
			get { return _familiarStory; }
			set { _familiarStory = value; }
		}

		/// <summary>
		/// Every actor of the story, masters and slaves; all are resolved when the story starts.
		/// Exits and investigations use the actors of their adventure.
		/// </summary>
		public virtual IList<StoryActor> AllActors
		{
			get
			{
				if (_allActors == null)
				{
					_allActors = new List<StoryActor>();
				}
				return _allActors;
			}
			set { _allActors = value; }
		}

		/// <summary>
		/// The actor link of Text whose Guid has the given text form, or null.
		/// </summary>
		public StoryActorLink GetActorLink(string linkId)
		{
			return FindLink(_actorLinks, linkId);
		}

		/// <summary>
		/// A story with no outcome texts uses the links of Text; exits and investigations use the
		/// links of their success text.
		/// </summary>
		public virtual StoryActorLink GetSuccessActorLink(string linkId)
		{
			return GetActorLink(linkId);
		}

		public virtual StoryActorLink GetFailureActorLink(string linkId)
		{
			return GetActorLink(linkId);
		}

		public SelectionItem GetLoreLink(string linkId)
		{
			return FindLink(_loreLinks, linkId);
		}

		public virtual SelectionItem GetSuccessLoreLink(string linkId)
		{
			return GetLoreLink(linkId);
		}

		public virtual SelectionItem GetFailureLoreLink(string linkId)
		{
			return GetLoreLink(linkId);
		}

		/// <summary>
		/// The first link whose Guid is the one linkId spells; null when there are no links,
		/// linkId is not a Guid or nothing matches.
		/// </summary>
		protected static T FindLink<T>(IEnumerable<T> links, string linkId) where T : PersistEntity
		{
			Guid guid;
			if (links == null || string.IsNullOrEmpty(linkId) || !Guid.TryParse(linkId, out guid))
			{
				return null;
			}

			foreach (T link in links)
			{
				if (link != null && link.Guid == guid)
				{
					return link;
				}
			}

			return null;
		}

		/// <summary>
		/// The text is in the stream only when the string cache is off; the load order must match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_location, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WriteBoolean(_familiarStory, stream);
			PersistEntitySerializer.WritePersistEntityList<StoryActor>(_allActors, stream);
			PersistEntitySerializer.WritePersistEntityList<StoryActorLink>(_actorLinks, stream);
			PersistEntitySerializer.WritePersistEntityList<SelectionItem>(_loreLinks, stream);

			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_text, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_location		= PersistEntitySerializer.ReadPersistEntity<Location>(stream);
			_prerequisite	= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_familiarStory	= PersistEntitySerializer.ReadBoolean(stream);
			_allActors		= PersistEntitySerializer.ReadPersistEntityList<StoryActor>(stream);
			_actorLinks		= PersistEntitySerializer.ReadPersistEntityList<StoryActorLink>(stream);
			_loreLinks		= PersistEntitySerializer.ReadPersistEntityList<SelectionItem>(stream);

			if (!PersistentRepository.UseStringCache)
				_text = PersistEntitySerializer.ReadString(stream);
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
				SaveFileText(ref _text, "Text");
		}
	}
}
