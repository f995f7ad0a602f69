using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Common data of the things an actor can use: actions, abilities and spells. It holds the
	/// effects, the rolls with their own effects, the duel cost and the duration.
	/// </summary>
	[SerializableAttribute]
	public abstract class ActionEntityBase : NamedEntity
	{
		private string							_description;
		private string							_method;
		private string							_practice;
		private string							_storyActionDescription;
		private string							_storyAnecdotalDescription;

		private int								_duration;
		private DurationType					_durationType;
		private int								_charge;
		private bool							_duelUse;
		private int								_duelCost;
		private bool							_successChance;
		private int								_successChanceMagnitude;
		private bool							_failureChance;
		private int								_failureChanceMagnitude;

		private Prerequisite					_prerequisite;
		private IList<ActionType>				_actionTypes;
		private IList<RumorDescription>			_rumorDescriptions;
		private IList<Effect>					_effects;
		private IList<RollEffectRelation>		_rolls;

		public	virtual string Description
		{
			get
			{
				if(PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public	virtual string Method
		{
			get { return _method; }
			set { _method = value; }
		}

		public	virtual string Practice
		{
			get { return _practice; }
			set { _practice = value; }
		}

		public	virtual string StoryActionDescription
		{
			get
			{
				if(PersistentRepository.UseStringCache)
					return GetFileText("StoryActionDescription");
				else
					return _storyActionDescription;
			}
			set { _storyActionDescription = value; }
		}

		public	virtual string StoryAnecdotalDescription
		{
			get
			{
				if(PersistentRepository.UseStringCache)
					return GetFileText("StoryAnecdotalDescription");
				else
					return _storyAnecdotalDescription;
			}
			set { _storyAnecdotalDescription = value; }
		}

		/// <summary>
		/// Counted in combat ticks when DurationType is Cast, on the game timer otherwise.
		/// </summary>
		public	virtual int Duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public	virtual DurationType DurationType
		{
			get { return _durationType; }
			set { _durationType = value; }
		}

		/// <summary>
		/// Number of uses an owner gets; 0 means the entity is not limited by charges.
		/// </summary>
		public	virtual int Charge
		{
			get { return _charge; }
			set { _charge = value; }
		}

		/// <summary>
		/// Whether the entity can be used in a duel, where it costs DuelCost points.
		/// </summary>
		public	virtual bool DuelUse
		{
			get { return _duelUse; }
			set { _duelUse = value; }
		}

		public	virtual int DuelCost
		{
			get { return _duelCost; }
			set { _duelCost = value; }
		}

		public	virtual bool SuccessChance
		{
			get { return _successChance; }
			set { _successChance = value; }
		}

		public	virtual int SuccessChanceMagnitude
		{
			get { return _successChanceMagnitude; }
			set { _successChanceMagnitude = value; }
		}

		public	virtual bool FailureChance
		{
			get { return _failureChance; }
			set { _failureChance = value; }
		}

		public	virtual int FailureChanceMagnitude
		{
			get { return _failureChanceMagnitude; }
			set { _failureChanceMagnitude = value; }
		}

		public	virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual IList<ActionType> ActionTypes
		{
			get
			{
				if (_actionTypes == null)
				{
					_actionTypes = new List<ActionType>();
				}
				return _actionTypes;
			}
			set { _actionTypes = value; }
		}

		public virtual IList<RumorDescription> RumorDescriptions
		{
			get
			{
				if (_rumorDescriptions == null)
				{
					_rumorDescriptions = new List<RumorDescription>();
				}
				return _rumorDescriptions;
			}
			set { _rumorDescriptions = value; }
		}

		/// <summary>
		/// Effects applied without a roll.
		/// </summary>
		public virtual IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		/// <summary>
		/// Rolls, each with the effects that follow from it.
		/// </summary>
		public virtual IList<RollEffectRelation> Rolls
		{
			get
			{
				if (_rolls == null)
				{
					_rolls = new List<RollEffectRelation>();
				}
				return _rolls;
			}
			set { _rolls = value; }
		}

		/// <summary>
		/// The effect that binds the target: the first effect of the first roll that has effects,
		/// else the first main effect, else null.
		/// </summary>
		public virtual Effect FirstEffect
		{
			get
			{
				foreach (RollEffectRelation roll in Rolls)
				{
					if (roll != null && roll.Effects.Count > 0)
					{
						return roll.Effects[0];
					}
				}
				if (Effects.Count > 0)
				{
					return Effects[0];
				}
				return null;
			}
		}

		/// <summary>
		/// The roll whose effects contain the given effect, or null for a main effect.
		/// </summary>
		public virtual RollEffectRelation GetRoll(Effect effect)
		{
			foreach (RollEffectRelation roll in Rolls)
			{
				if (roll != null && roll.Effects.Contains(effect))
				{
					return roll;
				}
			}
			return null;
		}

		/// <summary>
		/// True when one of the action types is of the hostile kind.
		/// </summary>
		public virtual bool IsHostileType()
		{
			return HasActionTypeType(ActionTypeType.Hostile);
		}

		/// <summary>
		/// True when one of the action types is of the beneficiary kind.
		/// </summary>
		public virtual bool IsBeneficialType()
		{
			return HasActionTypeType(ActionTypeType.Beneficiary);
		}

		/// <summary>
		/// False for entities whose duration is counted in combat ticks, which only make sense in
		/// a duel.
		/// </summary>
		public virtual bool CanUseInNormal()
		{
			return DurationType != DurationType.Cast;
		}

		private bool HasActionTypeType(ActionTypeType actionTypeType)
		{
			foreach (ActionType actionType in ActionTypes)
			{
				if (actionType != null && actionType.ActionTypeType == actionTypeType)
				{
					return true;
				}
			}
			return false;
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteString(_method, stream);
			PersistEntitySerializer.WriteString(_practice, stream);

			PersistEntitySerializer.WriteInt32(_duration, stream);
			PersistEntitySerializer.WriteByte((byte)_durationType, stream);
			PersistEntitySerializer.WriteInt32(_charge, stream);
			PersistEntitySerializer.WriteBoolean(_duelUse, stream);
			PersistEntitySerializer.WriteInt32(_duelCost, stream);
			PersistEntitySerializer.WriteBoolean(_successChance, stream);
			PersistEntitySerializer.WriteInt32(_successChanceMagnitude, stream);
			PersistEntitySerializer.WriteBoolean(_failureChance, stream);
			PersistEntitySerializer.WriteInt32(_failureChanceMagnitude, stream);

			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WritePersistEntityList<ActionType>(_actionTypes, stream);
			PersistEntitySerializer.WritePersistEntityList<RumorDescription>(_rumorDescriptions, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
			PersistEntitySerializer.WritePersistEntityList<RollEffectRelation>(_rolls, stream);

			if(!PersistentRepository.UseStringCache)
			{
				PersistEntitySerializer.WriteString(_description, stream);
				PersistEntitySerializer.WriteString(_storyActionDescription, stream);
				PersistEntitySerializer.WriteString(_storyAnecdotalDescription, stream);
			}
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);

			_method						= PersistEntitySerializer.ReadString(stream);
			_practice					= PersistEntitySerializer.ReadString(stream);

			_duration					= PersistEntitySerializer.ReadInt32(stream);
			_durationType				= (DurationType)PersistEntitySerializer.ReadByte(stream);
			_charge						= PersistEntitySerializer.ReadInt32(stream);
			_duelUse					= PersistEntitySerializer.ReadBoolean(stream);
			_duelCost					= PersistEntitySerializer.ReadInt32(stream);
			_successChance				= PersistEntitySerializer.ReadBoolean(stream);
			_successChanceMagnitude		= PersistEntitySerializer.ReadInt32(stream);
			_failureChance				= PersistEntitySerializer.ReadBoolean(stream);
			_failureChanceMagnitude		= PersistEntitySerializer.ReadInt32(stream);

			_prerequisite				= PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_actionTypes				= PersistEntitySerializer.ReadPersistEntityList<ActionType>(stream);
			_rumorDescriptions			= PersistEntitySerializer.ReadPersistEntityList<RumorDescription>(stream);
			_effects					= PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
			_rolls						= PersistEntitySerializer.ReadPersistEntityList<RollEffectRelation>(stream);

			if(!PersistentRepository.UseStringCache)
			{
				_description				= PersistEntitySerializer.ReadString(stream);
				_storyActionDescription		= PersistEntitySerializer.ReadString(stream);
				_storyAnecdotalDescription	= PersistEntitySerializer.ReadString(stream);
			}
		}

		/// <summary>
		/// With the cache on, the texts are saved to the cache here instead of into the stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if(PersistentRepository.UseStringCache)
			{
				SaveFileText(ref _description, "Description");
				SaveFileText(ref _storyActionDescription, "StoryActionDescription");
				SaveFileText(ref _storyAnecdotalDescription, "StoryAnecdotalDescription");
			}
		}
	}
}
