/*
 * Wraps an action-like content entity and, at resolve time, expands it into wrapped effects,
 * modify-effect records and wrapped rolls, all aimed through one shared DefaultTarget. Resolve
 * first wraps the prerequisite. It then picks a target effect whose resolving info seeds the
 * DefaultTarget, and wraps the entity's main effects and rolls against that target.
 * SetPostponedDefaultTarget can later push the target onto effects that still lack one. The effect
 * lists and rolls feed the aggregate views and the derived ExecutionStatus, and save and load
 * stream the same fields in the same order on top of WrapperBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Wrappers
{
    /// <summary>
    /// Wrapper with Prerequisite.
    /// Only prerequisite wrapper actions can participate in replace action.
    /// </summary>
    [Serializable]
    public abstract class PrerequisiteWrapperBase : WrapperBase, IPrerequisitedWrapper
    {
        /// <summary>
        /// Shared target that Resolve seeds from the chosen target effect and that SetEffectTarget
        /// copies onto effects lacking their own target. It is not among the fields SaveToStream
        /// writes.
        /// </summary>
        private DefaultTarget _baseTarget = new DefaultTarget();
        /// <summary>
        /// Raw stored status. The ExecutionStatus getter returns it unchanged only when it is not
        /// Failure.
        /// </summary>
        private ExecutionStatus _executionStatus;
        /// <summary>
        /// Wrapped main effects of the entity. Modify effects and the two persona view-model effect
        /// types are filtered out in Resolve.
        /// </summary>
        private List<EffectEx> _effects = new List<EffectEx>();
        /// <summary>
        /// Records created in Resolve for main effects that the effect system classifies as modify
        /// effects. GetModifyEffect looks them up by effect type.
        /// </summary>
        private List<ModifyEffect> _modifyEffects = new List<ModifyEffect>();
        private Location _location;
        private PrerequisiteEx _prerequisite;
        /// <summary>
        /// One wrapped roll per roll relation of the entity, in entity order. Roll effects take
        /// priority in FirstResolvedEffect.
        /// </summary>
        private List<RollEffectRelationEx> _rolls = new List<RollEffectRelationEx>();
        private int _stressBonus;
        private bool _useBlackmail;

        public ActionEntityBase ActionEntity
        {
            get { return Entity as ActionEntityBase; }
        }

        public DefaultTarget DefaultTarget
        {
            get { return _baseTarget; }
        }

        /// <summary>
        /// Virtual so subclasses can report a different underlying entity; here it is simply
        /// ActionEntity.
        /// </summary>
        public virtual ActionEntityBase RealActionEntity
        {
            get { return ActionEntity; }
        }

        public PrerequisiteEx Prerequisite
        {
            get { return _prerequisite; }
        }

        public List<EffectEx> Effects
        {
            get { return _effects; }
        }

        public List<ModifyEffect> ModifyEffects
        {
            get { return _modifyEffects; }
        }

        public int StressBonus
        {
            get { return _stressBonus; }
            set { _stressBonus = value; }
        }

        public bool UseBlackmail
        {
            get { return _useBlackmail; }
            set { _useBlackmail = value; }
        }

        public Location Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public bool IsAbsorbed { get; set; }
        public bool IsDeflected { get; set; }

        public bool IsDelayed { get; set; }

        public int AbsorbedPhemesCount { get; set; }

        public int DelayDuration { get; set; }

        public ExecutionStatus ExecutionStatus
        {
            get
            {
                // A stored Failure is reinterpreted as Success if any main effect, or any effect
                // of a roll whose result succeeded, ended as Success or Shelved. Example: with a
                // stored Failure, all main effects failed and one successful roll holding a
                // Shelved effect, the getter returns Success. Any other stored status is returned
                // unchanged.
                if (_executionStatus == ExecutionStatus.Failure)
                {
                    var tempExec = ExecutionStatus.Failure;
                    foreach (EffectEx e in Effects)
                    {
                        if (e.ExecutionStatus == ExecutionStatus.Success || e.ExecutionStatus == ExecutionStatus.Shelved) tempExec = ExecutionStatus.Success;
                    }
                    if (tempExec == ExecutionStatus.Failure)
                    {
                        // Rolls with no result or a failed result are skipped, so their effects
                        // cannot lift the status.
                        foreach (RollEffectRelationEx roll in Rolls.Where(roll => roll.RollResult != null && roll.RollResult.IsSuccess))
                        {
                            foreach (EffectEx e in roll.Effects)
                            {
                                if (e.ExecutionStatus == ExecutionStatus.Success || e.ExecutionStatus == ExecutionStatus.Shelved) tempExec = ExecutionStatus.Success; 

                            }
                        }
                    }
                    return tempExec;
                }
                return _executionStatus;
            }
            set
            {
                _executionStatus = value;
            }
        }

        public List<PersistEntity> FirstEffectTargets
        {
            // Never null. It gives an empty list when no effect is resolved, otherwise the first
            // resolved effect's own Targets list.
            get { if (FirstResolvedEffect != null) return FirstResolvedEffect.Targets; else return new List<PersistEntity>(); }
        }

        /// <summary>
        /// Возвращает первый неразрешенный еффект для связывания
        /// </summary>
        public Effect FirstEffect
        {
            get { return this.ActionEntity.FirstEffect; }
        }

        public EffectEx FirstResolvedEffect
        {
            get
            {
                // Only the first roll that has any effects is examined. If that roll's first
                // effect resolved Success it is returned; otherwise the loop breaks and the main
                // effects are checked instead.
                if (_rolls.Count > 0) // смотрим есть ли броска на предмет еффектов, сначала броски имеют более высокий приоритет
                {
                    for (int i = 0; i < _rolls.Count; i++)
                    {
                        if (_rolls[i].Effects.Count > 0)
                        {
                            var effect = _rolls[i].Effects[0];
                            if (effect.ResolveStatus != ResolveStatus.Success)
                                break;
                            return effect;
                        }
                    }
                }
                // Falls back to the first main effect, but only when it resolved Success. The
                // result is null when neither source qualifies.
                if (_effects.Count > 0) // если еффктов броска нет в действии проверяем основные еффекты
                {
                    var effect = Effects[0];
                    if (effect.ResolveStatus == ResolveStatus.Success)
                        return effect;
                }
                return null;
            }
        }

        public virtual List<PersistEntity> FullTargets
        {
            get
            {
                // Concatenates the targets of every effect in FullResolvedEffectList into a new
                // list, keeping duplicates.
                var targets = new List<PersistEntity>();
                foreach (EffectEx effect in FullResolvedEffectList)
                {
                    targets.AddRange(effect.Targets);
                }
                return targets;
            }
        }

        public List<EffectEx> FullResolvedEffectListForConfirmation
        {
            get
            {
                // FullResolvedEffectList builds a fresh list on each call, so appending a
                // SpellEx's extra pheme effects (added without the ResolveStatus filter) does not
                // alter _effects or the rolls.
                var fullEffect = FullResolvedEffectList;
                var spell = this as SpellEx;
                if (spell != null)
                {
                    foreach (var pheme in spell.AdditionalPhemes)
                    {
                        fullEffect.AddRange(pheme.Effects);
                    }
                }
                return fullEffect;
            }
        }

        public List<EffectEx> FullResolvedEffectList
        {
            get
            {
                // Keeps every effect whose status is anything other than Failure, so Partially
                // resolved ones are included. Main effects come first, then roll effects in roll
                // order.
                var fullEffect = new List<EffectEx>();
                foreach (var effect in _effects)
                {
                    if (effect.ResolveStatus != ResolveStatus.Failure)
                        fullEffect.Add(effect);
                }
                foreach (var roll in _rolls)
                {
                    foreach (var effect in roll.Effects)
                    {
                        if (effect.ResolveStatus != ResolveStatus.Failure)
                            fullEffect.Add(effect);
                    }
                }
                return fullEffect;
            }
        }

        public List<RollEffectRelationEx> Rolls
        {
            get { return _rolls; }
        }

        public void ResolvePrerequisite()
        {
            // Replaces any earlier prerequisite wrapper with a fresh one built from the entity's
            // Prerequisite and the current Initiator.
            _prerequisite = WrapperProvider.WrapPrerequisite(Initiator, ActionEntity.Prerequisite);
        }

        /// <summary>
        /// Picks the effect that seeds the default target. It takes the first effect flagged
        /// Default, scanning roll effects before main effects. Failing that it takes the first
        /// non-null main effect, then the first effect of the first roll that has any, and
        /// otherwise returns null.
        /// </summary>
        private Effect GetTargetEffect(ActionEntityBase actionEntity)
        {
            var defaultEffect = new List<Effect>();

            foreach (var r in actionEntity.Rolls) // look for default effect
            {
                foreach (Effect e in r.Effects)
                {
                    if (e.Default)
                    {
                        defaultEffect.Add(e);
                    }
                }
            }
            foreach (Effect e in ActionEntity.Effects) // look for default effect
            {
                if (e != null && e.Default)
                {
                    defaultEffect.Add(e);
                }
            }
            if (defaultEffect.Count > 0)
            {
                return defaultEffect[0]; // use default effect
            }
            var firstMainEffect = actionEntity.Effects.FirstOrDefault(p => p != null);
            if (firstMainEffect != null)
            {
                return firstMainEffect;
            }
           
            foreach (var r in actionEntity.Rolls)
            {
                foreach (Effect e in r.Effects)
                {
                    return e;
                }
            }
            return null;
        }

        public void SetPostponedDefaultTarget()
        {
            // Pushes the shared default target onto every roll effect and main effect.
            // SetEffectTarget skips effects with a complete target, choice-of-section targets and
            // the effect that seeded the target.
            foreach (var roll in _rolls)
            {
                foreach (var effectEx in roll.Effects)
                {
                    SetEffectTarget(effectEx, _baseTarget);
                }
            }
            foreach (var effectEx in _effects)
            {
                SetEffectTarget(effectEx, _baseTarget);
            }
        }

        public override void Resolve()
        {
            ResolvePrerequisite();
            Effect effect = GetTargetEffect(ActionEntity);
            // Without a target effect nothing is wrapped, and ResolveStatus keeps its previous
            // value.
            if (effect == null) return;

            // The target effect is wrapped once and its resolving info becomes the DefaultTarget.
            // If it is also a main effect, this same wrapper is reused in _effects below.
            EffectEx resultEffect = WrapperProvider.WrapEffect(Initiator, effect, this);
            _baseTarget.SetResolvingInfo(resultEffect);
            if (ActionEntity.Effects.Count > 0)
            {
                foreach (var baseEffect in ActionEntity.Effects.Where(p => p != null))
                {
                    if (IsModifyEffect(baseEffect))
                    {
                        // Modify effects are not wrapped as EffectEx. Instead a ModifyEffect is
                        // created and saved in the game database, carrying the effect and its
                        // magnitude.
                        var newModify = Repository.Game.RootDB.CreateAndSaveObject<ModifyEffect>();
                        newModify.Effect = baseEffect;
                        newModify.Magnitude = baseEffect.Magnitude;
                        _modifyEffects.Add(newModify);
                    }
                    else if (!IsAIEffectType(baseEffect.EffectType))
                    {
                        EffectEx wrapEffect = resultEffect;
                        
                        // Every other main effect gets its own wrapper, and a partially resolved
                        // one receives the default target right away.
                        if (baseEffect != effect)
                            {
                            
                            wrapEffect = WrapperProvider.WrapEffect(Initiator, baseEffect, this);
                            if (wrapEffect.ResolveStatus == ResolveStatus.Partially) 
                                SetEffectTarget(wrapEffect, _baseTarget);
                        }
                        _effects.Add(wrapEffect);
                    }
                }
            }
            foreach (RollEffectRelation r in ActionEntity.Rolls)
            {
                // Each roll relation is wrapped with the same default target, so roll effects can
                // be aimed through it.
                _rolls.Add(WrapperProvider.WrapRoll(Initiator, r, this, _baseTarget));
            }
            // Reached only when a target effect was found; Resolve never sets Failure itself.
            ResolveStatus = ResolveStatus.Success;
        }

        /// <summary>
        /// True only for the mental and body persona view-model effect types, which Resolve leaves
        /// out of _effects.
        /// </summary>
        private bool IsAIEffectType(EffectType type)
        {
            if (type == EffectType.MentalPersonaViewModel || type == EffectType.BodyPersonaViewModel)
                return true;
            return false;
        }

        public override void SaveToStream(Stream stream)
        {
            // The field order after the base data is the stream format, and LoadFromStream reads
            // it in the same order. IsAbsorbed, DelayDuration and the other auto-properties are
            // not part of it.
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
            PersistEntitySerializer.WritePersistEntityList(_effects, stream);
            PersistEntitySerializer.WritePersistEntityList(_modifyEffects, stream);
            PersistEntitySerializer.WritePersistEntityList(_rolls, stream);
            PersistEntitySerializer.WriteInt32(_stressBonus, stream);
            PersistEntitySerializer.WriteBoolean(_useBlackmail, stream);

            // The raw field is written, not the derived getter value. A stored Failure therefore
            // stays Failure after a reload and is reinterpreted again on read.
            PersistEntitySerializer.WriteByte((byte)_executionStatus, stream);
            PersistEntitySerializer.WritePersistEntity(_location, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            // Must mirror SaveToStream step for step; reordering either side misreads every later
            // field.
            base.LoadFromStream(stream);
            _prerequisite = PersistEntitySerializer.ReadPersistEntity<PrerequisiteEx>(stream);
            _effects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);
            _modifyEffects = PersistEntitySerializer.ReadPersistEntityList<ModifyEffect>(stream);
            _rolls = PersistEntitySerializer.ReadPersistEntityList<RollEffectRelationEx>(stream);
            _stressBonus = PersistEntitySerializer.ReadInt32(stream);
            _useBlackmail = PersistEntitySerializer.ReadBoolean(stream);
            _executionStatus = (ExecutionStatus)PersistEntitySerializer.ReadByte(stream);
            _location = PersistEntitySerializer.ReadPersistEntity<Location>(stream);
        }

        private void SetEffectTarget(EffectEx effectEx, DefaultTarget target)
        {
            // Effects whose target is a choice of section are never overwritten.
            if (ResolvingSystem.IsChoiceOfSection(effectEx.Effect.Target))
                return;
            // The effect that seeded the default target already carries it.
            if (effectEx.Effect == target.EffectEx.Effect) return;
            // Effects that already carry a complete target are left as they are.
            if (!NeedSetTarget(effectEx)) return;
            // A dual default target missing either entity cannot be copied, so the effect is
            // marked failed.
            var tempTarget = target.ResolveInfo as SelectionRelationItemResolveInfo;
            if (tempTarget != null)
            {
                if (tempTarget.Entity == null || tempTarget.SecondEntity == null)
                {
                    effectEx.ResolveStatus = ResolveStatus.Failure;
                    return;
                }
            }
            // Status is set to Failure before the remaining checks, so any early return leaves the
            // effect failed, including the None target type. Only passing every check sets
            // Success.
            effectEx.ResolveStatus = ResolveStatus.Failure;
            if (target.TargetType == DefaultTarget.DefaultTargetType.None) return;
            // The effect's subject must yield at least one target tree name, and the default
            // target's tree key must be valid among them.
            var targets = SelectionItemHelper.GetTargetTreeNames(effectEx.Effect.Subject, effectEx.ResolvingInfo.MetaInfo);
            if (targets == null || targets.Count == 0)
            {
                effectEx.ResolveStatus = ResolveStatus.Failure;
                return;
            }
            if (!ValidTargetHelper.IsValidTarget(targets, target.ResolveInfo.TreeKey))
            {
                effectEx.ResolveStatus = ResolveStatus.Failure;
                return;
            }
            effectEx.ResolveStatus = ResolveStatus.Success;
            // The copy follows the target type: Single, Dual, or otherwise Presence. The casts
            // expect the resolve info to have the matching class.
            if (target.TargetType == DefaultTarget.DefaultTargetType.Single)
            {
                effectEx.ResolvingInfo.Target = SelectionItemResolveInfo.CreateSingle(target.ResolveInfo);
            }
            else if (target.TargetType == DefaultTarget.DefaultTargetType.Dual)
            {
                effectEx.ResolvingInfo.Target = SelectionRelationItemResolveInfo.CreateDual((SelectionRelationItemResolveInfo)target.ResolveInfo);
            }
            else
            {
                effectEx.ResolvingInfo.Target = SelectionPresenceItemResolveInfo.CreatePresence((SelectionPresenceItemResolveInfo)target.ResolveInfo);
            }
        }

        private bool NeedSetTarget(EffectEx effectEx)
        {
            // A target needs setting when there is none, when a relation target lacks either
            // entity, when a presence target has no entities, or when a plain target has no
            // entity. Example: a relation target with only its first entity set returns true.
            var target = effectEx.ResolvingInfo.Target;
            if (target == null) return true;
            var relationInfo = target as SelectionRelationItemResolveInfo;
            if (relationInfo != null)
            {
                return (relationInfo.Entity == null || relationInfo.SecondEntity == null);
            }
            var presenceInfo = target as SelectionPresenceItemResolveInfo;
            if (presenceInfo != null)
            {
                return (presenceInfo.GetEntities().Count == 0);
            }
            else
            {
                return target.Entity == null;
            }
        }

        protected bool IsModifyEffect(Effect effect)
        {
            return Repository.Game.EffectSystem.IsModifyEffect(effect);
        }

        public bool HasModifyEffect(EffectType type)
        {
            return GetModifyEffect(type) != null;
        }

        public ModifyEffect GetModifyEffect(EffectType type)
        {
            // Linear scan that returns the first record whose effect has the given type. It
            // returns null when none matches, which HasModifyEffect turns into false.
            for (int i = 0; i < ModifyEffects.Count; i++)
            {
                if (ModifyEffects[i].Effect.EffectType == type)
                {
                    return ModifyEffects[i];
                }
            }
            return null;
        }
    }
}
