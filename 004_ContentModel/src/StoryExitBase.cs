using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// What an exit and an investigation of an adventure share: the adventure they belong to,
	/// the rolls that decide them, the benefits of success and the drawbacks of failure, and the
	/// texts and links of each outcome.
	/// </summary>
	[SerializableAttribute]
	public abstract class StoryExitBase : Story, IStoryExit
	{
		private Adventure					_adventure;
		private string						_description;
		private IList<Roll>					_rolls;
		private IList<Benefit>				_benefits;
		private IList<Effect>				_drawbacks;
		private string						_successText;
		private string						_failureText;
		// The actor links and lore links of the success text and of the failure text.
		private IList<StoryActorLink>		_successActorLinks;
		private IList<StoryActorLink>		_failureActorLinks;
		private IList<SelectionItem>		_successLoreLinks;
		private IList<SelectionItem>		_failureLoreLinks;

		public virtual Adventure Adventure
		{
			get { return _adventure; }
			set { _adventure = value; }
		}

		public virtual string Description
		{
			get
			{
				// With the string cache on, the text comes from the cache keyed "Description".
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		/// <summary>
		/// One successful roll is enough; with no rolls the exit or investigation always succeeds.
		/// </summary>
		public virtual IList<Roll> Rolls
		{
			get
			{
				if (_rolls == null)
				{
					_rolls = new List<Roll>();
				}
				return _rolls;
			}
			set { _rolls = value; }
		}

		/// <summary>
		/// Granted on success, each by the best roll power against its threshold.
		/// </summary>
		public virtual IList<Benefit> Benefits
		{
			get
			{
				if (_benefits == null)
				{
					_benefits = new List<Benefit>();
				}
				return _benefits;
			}
			set { _benefits = value; }
		}

		/// <summary>
		/// Applied on failure.
		/// </summary>
		public virtual IList<Effect> Drawbacks
		{
			get
			{
				if (_drawbacks == null)
				{
					_drawbacks = new List<Effect>();
				}
				return _drawbacks;
			}
			set { _drawbacks = value; }
		}

		public string GetSuccessText()
		{
			// With the string cache on, the text comes from the cache keyed "SuccessText".
			if (PersistentRepository.UseStringCache)
				return GetFileText("SuccessText");
			else
				return _successText;
		}

		public string GetFailureText()
		{
			// With the string cache on, the text comes from the cache keyed "FailureText".
			if (PersistentRepository.UseStringCache)
				return GetFileText("FailureText");
			else
				return _failureText;
		}

		public override StoryActorLink GetSuccessActorLink(string linkId)
		{
			return FindLink(_successActorLinks, linkId);
		}

		public override StoryActorLink GetFailureActorLink(string linkId)
		{
			return FindLink(_failureActorLinks, linkId);
		}

		public override SelectionItem GetSuccessLoreLink(string linkId)
		{
			return FindLink(_successLoreLinks, linkId);
		}

		public override SelectionItem GetFailureLoreLink(string linkId)
		{
			return FindLink(_failureLoreLinks, linkId);
		}

		/// <summary>
		/// The description and the outcome texts are in the stream only when the string cache is
		/// off; the load order must match.
		/// </summary>
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_adventure, stream);
			PersistEntitySerializer.WritePersistEntityList<Roll>(_rolls, stream);
			PersistEntitySerializer.WritePersistEntityList<Benefit>(_benefits, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_drawbacks, stream);
			PersistEntitySerializer.WritePersistEntityList<StoryActorLink>(_successActorLinks, stream);
			PersistEntitySerializer.WritePersistEntityList<StoryActorLink>(_failureActorLinks, stream);
			PersistEntitySerializer.WritePersistEntityList<SelectionItem>(_successLoreLinks, stream);
			PersistEntitySerializer.WritePersistEntityList<SelectionItem>(_failureLoreLinks, stream);

			if (!PersistentRepository.UseStringCache)
			{
				PersistEntitySerializer.WriteString(_description, stream);
				PersistEntitySerializer.WriteString(_successText, stream);
				PersistEntitySerializer.WriteString(_failureText, stream);
			}
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_adventure				= PersistEntitySerializer.ReadPersistEntity<Adventure>(stream);
			_rolls					= PersistEntitySerializer.ReadPersistEntityList<Roll>(stream);
			_benefits				= PersistEntitySerializer.ReadPersistEntityList<Benefit>(stream);
			_drawbacks				= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
			_successActorLinks		= PersistEntitySerializer.ReadPersistEntityList<StoryActorLink>(stream);
			_failureActorLinks		= PersistEntitySerializer.ReadPersistEntityList<StoryActorLink>(stream);
			_successLoreLinks		= PersistEntitySerializer.ReadPersistEntityList<SelectionItem>(stream);
			_failureLoreLinks		= PersistEntitySerializer.ReadPersistEntityList<SelectionItem>(stream);

			if (!PersistentRepository.UseStringCache)
			{
				_description	= PersistEntitySerializer.ReadString(stream);
				_successText	= PersistEntitySerializer.ReadString(stream);
				_failureText	= PersistEntitySerializer.ReadString(stream);
			}
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
			{
				SaveFileText(ref _description, "Description");
				SaveFileText(ref _successText, "SuccessText");
				SaveFileText(ref _failureText, "FailureText");
			}
		}
	}
}
