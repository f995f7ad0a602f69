/*
 * Wraps a roll-effect relation and turns its effects into effect wrappers when resolved. Resolve
 * walks the relation's effects in order. Modify effects become ModifyEffect records added to the
 * owner, and Incite and Encourage are skipped. The effect already held by the base target reuses
 * that wrapper. Any other effect is wrapped anew and, if it resolves only partly, may take over
 * the base target's resolved target through SetEffectTarget. SetDefaultEffectEx installs the base
 * target and must be called before Resolve for it to take part. Target reports the roll target of
 * the first successful effect, searching here and then on the owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Roll;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;


namespace Telmero.Wrappers
{
    [Serializable]
    public class RollEffectRelationEx : WrapperBase
    {
        private PrerequisiteWrapperBase _owner;
        private List<EffectEx> _effects = new List<EffectEx>();
        private RollResult _rollResult;
        /// <summary>
        /// SetDefaultEffectEx replaces this value; Resolve and SetEffectTarget compare against its
        /// EffectEx and status.
        /// </summary>
        private DefaultTarget _baseTarget = new DefaultTarget();

        public PrerequisiteWrapperBase Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public RollEffectRelation RollEffectRelation
        {
            get { return Entity as RollEffectRelation; }
        }

        public ContentModel.Roll Roll
        {
            get { return RollEffectRelation.Roll; }
        }

        public PersistEntity Target
        {
            get
            {
                // Own effects are searched first, then the owner's. The first one with
                // ResolveStatus Success supplies the roll target, and null means none succeeded.
                for (int i = 0; i < Effects.Count; i++)
                {
                    if (Effects[i].ResolveStatus == ResolveStatus.Success)
                    {
                        return Effects[i].ResolvingInfo.Target.GetRollTarget(Initiator);
                    }
                }


                if (Owner != null)
                {
                    for (int i = 0; i < Owner.Effects.Count; i++)
                    {
                        if (Owner.Effects[i].ResolveStatus == ResolveStatus.Success)
                        {
                            return Owner.Effects[i].ResolvingInfo.Target.GetRollTarget(Initiator);
                        }
                    }   
                }
                
                return null;
            }
        }

        public List<EffectEx> Effects
        {
            get { return _effects; }
        }

        public RollResult RollResult
        {
            get { return _rollResult; }
            set { _rollResult = value; }
        }

        public override void Resolve()
        {
            for (int i = 0; i < RollEffectRelation.Effects.Count; i++)
            {
                var effect = RollEffectRelation.Effects[i];
                if (IsModifyEffect(effect))
                {
                    var mEffect = Repository.Game.RootDB.CreateAndSaveObject<ModifyEffect>();
                    mEffect.Effect = effect;
                    mEffect.Magnitude = effect.Magnitude;
                    // Owner must be set before Resolve whenever the relation holds a modify
                    // effect, because the new record goes into the owner's list; such effects add
                    // no wrapper to Effects.
                    Owner.ModifyEffects.Add(mEffect);
                    continue;
                }

                if (IsAIEffectType(effect.EffectType))
                    continue;

                var effectEx = _baseTarget.EffectEx;

                // Reusing the base target's wrapper keeps the already resolved instance instead of
                // wrapping the same effect a second time.
                if (effect != _baseTarget.EffectEx.Effect)
                {
                    effectEx = WrapperProvider.WrapEffect(Initiator, effect, Owner);

                    // Only a partly resolved wrapper can take over the base target, and only when
                    // the base target itself succeeded.
                    if (effectEx.ResolveStatus == ResolveStatus.Partially && _baseTarget.EffectEx.ResolveStatus == ResolveStatus.Success)
                    {
                        SetEffectTarget(effectEx, _baseTarget);
                    }
                }

                _effects.Add(effectEx);
            }

            // The status is set to Success whatever the individual effect wrappers resolved to.
            ResolveStatus = ResolveStatus.Success;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Owner, effects and roll result are written in this order, and LoadFromStream reads
            // them in the same order.
            PersistEntitySerializer.WritePersistEntity(_owner, stream);
            PersistEntitySerializer.WritePersistEntityList(_effects, stream);
            PersistEntitySerializer.WritePersistEntity(_rollResult, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
  
            _owner = PersistEntitySerializer.ReadPersistEntity<PrerequisiteWrapperBase>(stream);
            _effects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);

            _rollResult = PersistEntitySerializer.ReadPersistEntity<RollResult>(stream);
        }

        private void SetEffectTarget(EffectEx effectEx, DefaultTarget target)
        {
            // Each early return before the Failure assignment leaves the wrapper's status
            // unchanged, so it stays Partially. This happens for a choice-of target, existing
            // targets, the same effect as the base target, or a dual selection missing either
            // entity.
            if (ResolvingSystem.IsChoiceOfSection(effectEx.Effect.Target))
            {
                return ;
            }

            if (effectEx.Targets.Count > 0)
            {
                return ;
            }

            if (effectEx.Effect == target.EffectEx.Effect)
            {
                return ;
            }

            var selectInfo = target.ResolveInfo as SelectionRelationItemResolveInfo;

            if (selectInfo != null)
            {
                    
                if (selectInfo.Entity == null || selectInfo.SecondEntity == null)
                {
                    return ;
                }
            }
            

            // From here the wrapper fails unless three things hold: the base target succeeded, it
            // is not a picker, and one of the effect subject's target tree names is valid for the
            // base target's tree key.
            effectEx.ResolveStatus = ResolveStatus.Failure;

            // This checks _baseTarget itself. Resolve passes _baseTarget as target, so in that
            // call both refer to the same object.
            if (_baseTarget.ResolveStatus != ResolveStatus.Success || target.TargetType == DefaultTarget.DefaultTargetType.Picker)
                return ;

            var treeNames = SelectionItemHelper.GetTargetTreeNames(effectEx.Effect.Subject, effectEx.ResolvingInfo.MetaInfo);
            if (treeNames == null || treeNames.Count == 0 || !ValidTargetHelper.IsValidTarget(treeNames, target.ResolveInfo.TreeKey))
            {
                effectEx.ResolveStatus = ResolveStatus.Failure;
                return ;
            }

            effectEx.ResolveStatus = ResolveStatus.Success;

            // The base target's resolve info is copied in the form that matches its target type:
            // single, dual relation or presence. The casts require ResolveInfo to be of the
            // matching subtype.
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

        protected bool IsModifyEffect(Effect effect)
        {
            return Repository.Game.EffectSystem.IsModifyEffect(effect);
        }
        
        private bool IsAIEffectType(EffectType type)
        {
            // Incite and Encourage are the only effect types that Resolve skips.
            if (type == EffectType.Incite || type == EffectType.Encourage)
            {
                return true;
            }

            return false;
        }

        public void SetDefaultEffectEx(DefaultTarget defaultTarget)
        {
            _baseTarget = defaultTarget;
        }
    }

}
