/*
 * Turns an effect into the handler object that carries it out, chosen by the effect's type, and
 * marks the effect with the game context it runs in. The public overload reads the type from the
 * effect's resolving metadata and passes it to the private overload. The private overload maps
 * each listed type to one concrete implementation class and obtains a new instance from the root
 * database. The public overload then attaches the effect and sets its time context from the combat
 * and Rimbal systems' state at the moment of the call, so the same effect gets a different context
 * depending on when it is resolved.
 */
using Telmero.Storage;
using Telmero.Wrappers;

using ContentModel;

namespace Telmero.Effects
{
    /// <summary>
    /// Класс, поставляющий экземпляры класса, уточняющего эффект.
    /// </summary>
    [System.Serializable]
    public static class EffectImplProvider
    {
        /// <summary>
        ///     Получает уточнение эффекта по образцу.
        /// </summary>
        /// <param name="effect">
        ///     Образец.
        /// </param>
        /// <returns>
        ///     Уточнение эффекта.
        /// </returns>
        public static EffectImpl GetEffectImpl(EffectEx effect)
        {
            // The type comes from ResolvingInfo.MetaInfo, so the effect's resolving information
            // and its metadata must already be filled in before this is called.
            EffectImpl impl = GetEffectImpl(effect.ResolvingInfo.MetaInfo.EffectType);
            impl.Effect = effect;
            // Order decides precedence: combat is checked first, then a running Rimbal game, then
            // the general case. If a combat is active while CurrentGame is also non-null, the
            // effect is still stamped Combat.
            if (Repository.Game.CombatSystem.IsCombat)
            {
                impl.Effect.EffectTime = EffectTime.Combat;
            }
            else if (Repository.Game.RimbalSystem.CurrentGame != null)
            {
                impl.Effect.EffectTime = EffectTime.Rimbal;
            }
            else
            {
                impl.Effect.EffectTime = EffectTime.General;
            }
            return impl;
        }

        /// <summary>
        ///     Получает уточнение эффекта соответствующее типу эффекта.
        /// </summary>
        /// <param name="effectType">
        ///     Тип эффекта.
        /// </param>
        /// <returns>
        ///     Уточнение эффекта.
        /// </returns>
        private static EffectImpl GetEffectImpl(EffectType effectType)
        {
            // Each case maps one EffectType value to one implementation class; two types never
            // share a class here.
            switch (effectType)
            {
                case EffectType.Absorption:
                    // Every branch gets its instance from the root database's CreateAndSaveObject
                    // factory rather than a plain constructor.
                    return Repository.Game.RootDB.CreateAndSaveObject<AbsorbImpl>();

                case EffectType.Addition:
                    return Repository.Game.RootDB.CreateAndSaveObject<AddImpl>();

                case EffectType.Artifice:
                    return Repository.Game.RootDB.CreateAndSaveObject<ArtificeImpl>();

                case EffectType.Astrology:
                    return Repository.Game.RootDB.CreateAndSaveObject<AstrologyImpl>();

                case EffectType.Combat:
                    return Repository.Game.RootDB.CreateAndSaveObject<CombatImpl>();

                case EffectType.Control:
                    return Repository.Game.RootDB.CreateAndSaveObject<ControlImpl>();

                case EffectType.Compete:
                    return Repository.Game.RootDB.CreateAndSaveObject<CompeteImpl>();

                case EffectType.Damage:
                    return Repository.Game.RootDB.CreateAndSaveObject<DamageImpl>();

                case EffectType.Deflect:
                    return Repository.Game.RootDB.CreateAndSaveObject<DeflectImpl>();

                case EffectType.Delay:
                    return Repository.Game.RootDB.CreateAndSaveObject<DelayImpl>();

                case EffectType.Dispel:
                    return Repository.Game.RootDB.CreateAndSaveObject<DispelImpl>();

                case EffectType.Display:
                    return Repository.Game.RootDB.CreateAndSaveObject<DisplayImpl>();

                case EffectType.Enchant:
                    return Repository.Game.RootDB.CreateAndSaveObject<EnchantImpl>();

                case EffectType.End:
                    return Repository.Game.RootDB.CreateAndSaveObject<EndImpl>();

                case EffectType.Equip:
                    return Repository.Game.RootDB.CreateAndSaveObject<EquipImpl>();

                case EffectType.Evaluate:
                    return Repository.Game.RootDB.CreateAndSaveObject<EvaluateImpl>();

                case EffectType.Explore:
                    return Repository.Game.RootDB.CreateAndSaveObject<ExploreImpl>();

                case EffectType.Favor:
                    return Repository.Game.RootDB.CreateAndSaveObject<FavorImpl>();

                case EffectType.Gambit:
                    return Repository.Game.RootDB.CreateAndSaveObject<GambitImpl>();

                case EffectType.Give:
                    return Repository.Game.RootDB.CreateAndSaveObject<GiveImpl>();

                case EffectType.Increase:
                    return Repository.Game.RootDB.CreateAndSaveObject<IncreaseImpl>();

                case EffectType.Inform:
                    return Repository.Game.RootDB.CreateAndSaveObject<InformImpl>();

                case EffectType.Initiate:
                    return Repository.Game.RootDB.CreateAndSaveObject<InitiateImpl>();

                case EffectType.Music:
                    return Repository.Game.RootDB.CreateAndSaveObject<MusicImpl>();

                case EffectType.Prevent:
                    return Repository.Game.RootDB.CreateAndSaveObject<PreventImpl>();

                case EffectType.Purchase:
                    return Repository.Game.RootDB.CreateAndSaveObject<PurchaseImpl>();

                case EffectType.Reference:
                    return Repository.Game.RootDB.CreateAndSaveObject<ReferenceImpl>();

                case EffectType.Remove:
                    return Repository.Game.RootDB.CreateAndSaveObject<RemoveImpl>();

                case EffectType.Reprimand:
                    return Repository.Game.RootDB.CreateAndSaveObject<ReprimandImpl>();

                case EffectType.ReRoll:
                    return Repository.Game.RootDB.CreateAndSaveObject<ReRollImpl>();

                case EffectType.Research:
                    return Repository.Game.RootDB.CreateAndSaveObject<ResearchImpl>();

                case EffectType.Rimbal:
                    return Repository.Game.RootDB.CreateAndSaveObject<RimbalImpl>();

                case EffectType.Substitution:
                    return Repository.Game.RootDB.CreateAndSaveObject<SubstitutionImpl>();

                case EffectType.Set:
                    return Repository.Game.RootDB.CreateAndSaveObject<SetImpl>();

                case EffectType.Transfer:
                    return Repository.Game.RootDB.CreateAndSaveObject<TransferImpl>();
                
                case EffectType.Expand:
                    return Repository.Game.RootDB.CreateAndSaveObject<ExpandImpl>();
            }
            // A type with no case falls through to null, so a new EffectType value needs a
            // matching case here for the public overload to work.
            return null;
        }
    }
}
