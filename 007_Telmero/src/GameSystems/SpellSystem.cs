/*
 * Casts spells: it checks charge, how well the caster knows each pheme and whether enough phemes
 * are present, then lets active delay or absorb effects intercept the cast before it runs under a
 * new SpellCondition. Execute is the entry point. Started effect contexts from the effect system
 * go through InfluenceRealized, which either parks the cast in the Waiting state, keyed by its
 * delay condition, or consumes phemes through AbsorbContext. When a delay condition is destroyed,
 * DelayConditionDestroyed runs the parked context through ExecuteContext, the same path a normal
 * cast takes. Update expires started contexts, and the stream methods persist the delay state and
 * re-attach its event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.Effects;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.GameSystems
{
    using EffectCondition = Telmero.Effects.EffectCondition;
	[Serializable]
	public class SpellSystem : FirstLevelSystem
	{
		/// <summary>
		/// Maps each delay effect's condition to the spell context it holds back;
		/// DelayConditionDestroyed reads it to run that context once the condition goes away.
		/// </summary>
		private readonly Dictionary<ExistenceCondition, ExecutionContext> _delayContexts = new Dictionary<ExistenceCondition, ExecutionContext>();
		
		//контексты задерживаемых эффектов
		private List<Guid> _eventContexts = new List<Guid>();

		public override SystemExecutionResult Execute(ExecutionContext context)
		{
			var spellEx = context.CompiledContext as SpellEx;
			if (spellEx == null && !(context.Initiator is Actor))
			{
				return SystemExecutionResult.DefaultFailure;
			}

			// The charge is only checked here; it is spent by DecrementCharge near the end, so
			// casts that are delayed or absorbed keep their charge.
			if (!CanExecuteByCharge(context.Initiator as Actor, spellEx.Spell))
			{
				return SystemExecutionResult.DefaultFailure;
			}

			if (!IsValidInformationLevelOfPhemes(context.Initiator as Character, spellEx.Spell.Phemes))
			{
				return SystemExecutionResult.DefaultFailure;
			}

			if (context is SpellExecutionContext)
			{
				// The threshold increase and the removal of opposite phemes both happen before the
				// pheme check, so a cast can fail once additional phemes have cancelled some of
				// its own.
				IncreaseSpellThreshold((SpellExecutionContext)context);
				RemoveOppositePhemes(((SpellExecutionContext)context).PhemesEx, spellEx.AdditionalPhemes);
				if (!IsValidPhemesForCast(spellEx.Spell, ((SpellExecutionContext)context).Phemes))
				{
					spellEx.HasAllRequiredPhemes = false;
					return SystemExecutionResult.DefaultFailure;
				}
			}

			var effectContextList = new List<ExecutionContext>();
			effectContextList.AddRange(Repository.Game.EffectSystem.GetContextList(ContextState.Started));

			// Any stops at the first effect context that delays or absorbs this cast, so at most
			// one such effect acts on it. A true result ends the cast as a success without
			// creating a condition or running effects.
			if (effectContextList.Cast<EffectExecutionContext>().Any(effectContext => InfluenceRealized(effectContext, context)))
			{
				return SystemExecutionResult.Success;
			}

			var spellCondition = Repository.Game.RootDB.CreateAndSaveObject<SpellCondition>();
			spellCondition.Ticks = spellEx.Spell.Duration;

			// The new SpellCondition wraps whatever condition the context already had, which keeps
			// that condition reachable as its parent.
			spellCondition.ParentCondition = context.Condition;
			context.Condition = spellCondition;

			if (context is SpellExecutionContext)
			{
				// Effects of additional phemes are added only when at least one roll has a
				// successful result.
				if (spellEx.Rolls.Any(rollEffectRelationEx => rollEffectRelationEx.RollResult != null && rollEffectRelationEx.RollResult.IsSuccess))
				{
					CreateAditionalEffects((SpellExecutionContext)context);
				}
				spellCondition.Phemes = ((SpellExecutionContext)context).Phemes;
			}
			else
			{
				spellCondition.Phemes = spellEx.Spell.Phemes;
			}

			// The reprimand chance is rolled for every Character initiator, but feedback is shown
			// only when that initiator is a Player.
			if (context.Initiator is Character && Repository.Game.ReprimandSystem.ReprimandByChance((Character)context.Initiator, spellEx.Spell) && context.Initiator is Player)
			{
				var system = Telmero.Feedback.FeedbackRecordFactory.GetReprimandFeedbackRecord(Telmero.Feedback.ReprimandFeedbackType.AbilityReprimand);
				Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(system);
			}

			DecrementCharge(context.Initiator as Actor, spellEx.Spell);
			DeflectContext(context.Initiator, context);

			ExecuteContext(context);

			return SystemExecutionResult.Success;
		}
	
		public bool IsSpellInUse(PersistEntity initiator, Spell spell)
		{
			var contexts = GetContextList(ContextState.Started);
			// A spell counts as in use only while a started context has both the same initiator
			// and this spell as its compiled entity.
			return contexts.Any(context => context.Initiator == initiator && context.CompiledContext.Entity == spell);
		}

		public virtual void Update()
		{
			foreach (var context in GetContextList(ContextState.Started))
			{
				// A context is dropped only when its condition is due for a check at the current
				// game time and that check fails; it is then removed from Started and destroyed.
				if (context.Condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime) && !context.Condition.Check())
				{
					RemoveContext(context, ContextState.Started);
					context.Destroy();
				}
			}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);
			// Save and load must read and write the dictionary and then the guid list, in the same
			// order.
			PersistEntitySerializer.WriteDictionary(_delayContexts, stream);
			PersistEntitySerializer.WriteGuidList(_eventContexts, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);
			PersistEntitySerializer.ReadDictionary(_delayContexts, stream);
			_eventContexts = PersistEntitySerializer.ReadGuidList(stream);
			// Event subscriptions are not part of the stream, so the handler is attached again to
			// each stored guid that still resolves to an ExistenceCondition. This lets a delayed
			// cast restored from a save still run when its delay ends.
			foreach (var condition in _eventContexts.Select(guid => PersistentRepository.GetObject(guid)).OfType<ExistenceCondition>())
			{
				condition.Destroyed += DelayConditionDestroyed;
			}
		}

		private void IncreaseSpellThreshold(SpellExecutionContext context)
		{
			var spellEx = (SpellEx)context.CompiledContext;
			// Example: two additional phemes whose effects have thresholds 2 and 3 raise the
			// TargetPower of every roll that has a result by 5.
			var totalIncrease = spellEx.AdditionalPhemes.SelectMany(additionalPheme => additionalPheme.PhemeEffects).Sum(phemeEffectEx => phemeEffectEx.PhemeEffect.Threshold);
			//увеличиваем пороги бросков оппонента на сумму порогов доп фем (доп фемы влияют при удачных бросках)
			foreach (var rollEffectRelationEx in spellEx.Rolls.Where(rollEffectRelationEx => rollEffectRelationEx.RollResult != null))
			{
				rollEffectRelationEx.RollResult.TargetPower += totalIncrease;
			}
		}

		private void CreateAditionalEffects(SpellExecutionContext context)
		{
			var spellEx = (SpellEx)context.CompiledContext;
			//Включаем эффекты доп фем в эффекты спелла (они уже подсчитаны как сработавшие, так что волнений нет)
			foreach (var additionalPheme in spellEx.AdditionalPhemes)
			{
				spellEx.Effects.AddRange(additionalPheme.Effects);
			}
		}

		private void ExecuteContext(ExecutionContext context)
		{
			// The condition is started from the current time before the context is marked active
			// and added to Started. This makes it visible to Update and IsSpellInUse before its
			// effects run.
			context.Condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
			context.IsActive = true;
			AddContext(context, ContextState.Started);
			ExecutionHelper.Execute(context);
		}

		private bool InfluenceRealized(EffectExecutionContext effectContext, ExecutionContext context)
		{
			//Проверяем, есть ли у эффекта условие задержки и наш ли спелл задерживается
			if (!effectContext.IsActive && ((EffectCondition)effectContext.Condition).Effect is DelayImpl && Repository.Game.EffectSystem.GetContextState(effectContext) == ContextState.Started &&
				effectContext.Effect.Targets.Contains(context.Initiator))
			{
				if (DelayContextBySpellOrPheme(effectContext, context))
				{
					//нашелся контекст
					AddContext(context, ContextState.Waiting);
					// The effect becomes active here, so it cannot delay a second cast.
					_delayContexts[effectContext.Condition] = context;
					effectContext.IsActive = true;
					effectContext.Condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
					effectContext.Condition.Destroyed += DelayConditionDestroyed;

					_eventContexts.Add(effectContext.Condition.Guid);
					((PrerequisiteWrapperBase)context.CompiledContext).IsDelayed = true;
					if (effectContext.Condition is DelayEffectCondition)
					{
						var condition = (DelayEffectCondition)effectContext.Condition;
						//Высчитываем задержку эффекта
						var procTime = condition.EffectDuration.Ticks % 6;
						((PrerequisiteWrapperBase)context.CompiledContext).DelayDuration = condition.EffectDuration.Ticks / 6 * 4 + (procTime < 4 ? procTime : 4);
					}
					return true;
				}
			}
			//Проверяем, есть ли у эффекта условие поглощения и используется ли спелл
			else if (((EffectCondition)effectContext.Condition).Effect is AbsorbImpl && Repository.Game.EffectSystem.GetContextState(effectContext) == ContextState.Started)
			{
				//Получим фемы спелла
				var phemes = new List<Pheme>();

				if (context is SpellExecutionContext)
				{
					// A live cast uses the phemes actually cast; otherwise the spell's own pheme
					// list is used.
					phemes = ((SpellExecutionContext)context).Phemes;
				}
				else
				{
					phemes.AddRange(((SpellEx)context.CompiledContext).Spell.Phemes);
				}

				if (AbsorbContext(effectContext, context, phemes))
				{
					if (context is SpellExecutionContext)
					{
						// Once absorption has removed phemes, the cast is checked again; a cast
						// left without enough phemes, or with phemes the caster does not fully
						// know, is not treated as absorbed.
						if (!IsValidPhemesForCast(((SpellEx)context.CompiledContext).Spell, phemes))
						{
							((SpellEx)context.CompiledContext).HasAllRequiredPhemes = false;
							return false;
						}
						if (!IsValidInformationLevelOfPhemes((context.Initiator as Character), phemes))
						{
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}

		private bool AbsorbContext(EffectExecutionContext effectContext, ExecutionContext context, List<Pheme> phemes)
		{
			// Absorption needs an effect at least as strong as the cast, with magnitude left, and
			// at least one shared target.
			if (effectContext.ActionBasePower < context.ActionBasePower || effectContext.Effect.Magnitude <= 0)
			{
				return false;
			}

			var anyTarget = ((SpellEx)context.CompiledContext).FullTargets.Any(target => effectContext.Effect.Targets.Contains(target));
			if (!anyTarget)
			{
				return false;
			}

			var any = false;
			var phemesCount = 0;

			foreach (var subject in effectContext.Effect.Subjects)
			{
				// Each matched pheme or spell uses up one point of the effect's Magnitude. The
				// change persists on the effect, so one absorb can be spent across several casts.
				if (effectContext.Effect.Magnitude <= 0)
				{
					break;
				}
				if (subject is Pheme)
				{
					if (context is SpellExecutionContext)
					{
						// The loop walks backwards so that RemoveAt does not shift items it has
						// yet to visit. Each removed pheme goes to the palette of every Character
						// target while combat is on.
						for (var i = ((SpellExecutionContext)context).PhemesEx.Count - 1; i >= 0; i--)
						{
							if (((SpellExecutionContext)context).PhemesEx[i].Pheme == subject)
							{
								effectContext.Effect.Magnitude--;
								any = true;
								if (Repository.Game.CombatSystem.IsCombat)
								{
									foreach (var target in effectContext.Effect.Targets)
									{
										if (target is Character)
										{
											Repository.Game.CombatSystem.AddPhemeToPalette((Character)target, ((SpellExecutionContext)context).PhemesEx[i]);
										}
									}
								}
								((SpellExecutionContext)context).PhemesEx.RemoveAt(i);
								phemesCount++;
								if (effectContext.Effect.Magnitude <= 0)
								{
									break;
								}
							}
						}
					}
					else
					{
						foreach (var pheme in ((SpellEx)context.CompiledContext).Spell.Phemes)
						{
							if (pheme == subject)
							{
								effectContext.Effect.Magnitude--;
								any = true;
								phemesCount++;
								if (effectContext.Effect.Magnitude <= 0)
								{
									break;
								}
							}
						}
					}
				}
				else
				{
					// A subject that is the whole spell costs one point of magnitude, and in
					// combat all cast phemes go to the targets' palettes, but no phemes are
					// removed from the cast.
					if (subject == ((SpellEx)context.CompiledContext).Spell)
					{
						effectContext.Effect.Magnitude--;
						any = true;
						if (Repository.Game.CombatSystem.IsCombat && context is SpellExecutionContext)
						{
							foreach (var target in effectContext.Effect.Targets)
							{
								if (target is Character)
								{
									Repository.Game.CombatSystem.AddPhemesToPalette((Character)target, ((SpellExecutionContext)context).PhemesEx);
								}
							}
						}
					}
				}
			}
			((PrerequisiteWrapperBase)context.CompiledContext).IsAbsorbed = true;
			((PrerequisiteWrapperBase)context.CompiledContext).AbsorbedPhemesCount = phemesCount;
			return any;
		}


		private bool DelayContextBySpellOrPheme(EffectExecutionContext effectContext, ExecutionContext context)
		{
			// A delay applies only when the effect is at least as strong as the cast and its
			// compiled context is an EffectEx. Any subject that is the spell itself, or one of its
			// phemes, is enough.
			if (effectContext.ActionBasePower < context.ActionBasePower)
			{
				return false;
			}
			if (effectContext.CompiledContext is EffectEx)
			{
				var contextSpell = ((SpellEx)context.CompiledContext).Spell;
				return effectContext.Effect.Subjects.Any(possibleSpellOrPheme => IsDealyedBySpellOrPheme(contextSpell, possibleSpellOrPheme));
			}
			return false;
		}

		private bool IsDealyedBySpellOrPheme(Spell spell, PersistEntity possibleSpellOrPheme)
		{
			if (spell == possibleSpellOrPheme)
			{
				return true;
			}
			if (possibleSpellOrPheme is Pheme && spell.Phemes.Contains((Pheme)possibleSpellOrPheme))
			{
				return true;
			}
			return false;
		}

		private void DelayConditionDestroyed(object sender, EventArgs e)
		{
			// A condition that was destroyed with a cast still waiting on it runs that cast
			// through the normal execution path. Either way, the handler detaches itself and its
			// guid leaves the persisted list.
			if (_delayContexts.ContainsKey((ExistenceCondition)sender))
			{
				ExecuteContext(_delayContexts[(ExistenceCondition)sender]);
				_delayContexts.Remove((ExistenceCondition)sender);
			}
			((ExistenceCondition)sender).Destroyed -= DelayConditionDestroyed;
			_eventContexts.Remove(((ExistenceCondition)sender).Guid);
		}

		private bool IsValidPhemesForCast(Spell spell, IEnumerable<Pheme> phemes)
		{
			var requiredPhemes = ParsePhemesCount(spell.Phemes);
			var calculatedPhemes = ParsePhemesCount(phemes);

			// Required phemes are compared as counts. Example: a spell needing A, A, B cast with
			// A, B, B fails, because only one A is present against two required. Extra phemes
			// beyond those required do not matter.
			return requiredPhemes.Keys.All(requiredPheme => calculatedPhemes.ContainsKey(requiredPheme) && !(requiredPhemes[requiredPheme] > calculatedPhemes[requiredPheme]));
		}

		private bool IsValidInformationLevelOfPhemes(Character actor, IEnumerable<Pheme> phemes)
		{
			// Initiators that are not characters skip this check, and an empty pheme list passes.
			if (actor == null)
			{
				return true;
			}
			return phemes.All(pheme => Repository.Game.InformationSystem.GetInformationLevel(actor, pheme) == Telmero.Objects.InformationLevel.Full);
		}

		private Dictionary<Pheme, int> ParsePhemesCount(IEnumerable<Pheme> phemes)
		{
			var result = new Dictionary<Pheme, int>();
			foreach (var pheme in phemes)
			{
				if (result.ContainsKey(pheme))
				{
					result[pheme]++;
				}
				else
				{
					result[pheme] = 1;
				}
			}
			return result;
		}

		private void RemoveOppositePhemes(List<PhemeEx> list, IEnumerable<PhemeEx> additionalPhemes)
		{
			// The work is done on a copy, and the caller's list is then refilled in place, so any
			// other holder of that list sees the result.
			if (additionalPhemes.Count() == 0)
			{
				return;
			}
			var resultList = new List<PhemeEx>();
			resultList.AddRange(list);
			foreach (var phemeEx in additionalPhemes)
			{
				foreach (var phemeSpellType in phemeEx.Pheme.SpellTypes)
				{
				 CompressPhemeList(resultList, phemeSpellType);	
				}
			}
			list.Clear();
			list.AddRange(resultList);
		}

		private void CompressPhemeList(List<PhemeEx> phemes, PhemeSpellType phemeSpellType)
		{
			// Only opposition spell types remove phemes. Each one removes up to Magnitude phemes,
			// scanning from the end of the list, that carry a non-opposition type with the same
			// SpellType. A magnitude of zero or less removes nothing.
			if (!phemeSpellType.Opposition)
			{
				return;
			}
			var magnitude = phemeSpellType.Magnitude;
			if (magnitude > 0)
			{
				for (int i = phemes.Count - 1; i >= 0; i--)
				{
					if (magnitude <= 0)
					{ 
						return;
					}
					var except = phemes[i].Pheme.SpellTypes.Where(resultPhemeSpellType => !resultPhemeSpellType.Opposition);
					if (except.Any(resultPhemeSpellType => resultPhemeSpellType.SpellType == phemeSpellType.SpellType))
					{
						phemes.RemoveAt(i); 
						magnitude--; 
					}
				}
			}
		}
	}
}
