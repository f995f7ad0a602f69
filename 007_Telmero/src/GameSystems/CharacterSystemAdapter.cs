/*
 * Binds one character to a CharacterSystem so callers can ask about its statistics, contexts and
 * possessions without passing the character each time. Most members forward to the system with the
 * stored character, and list-membership checks go through CheckInList. Rivals, IsInformed and
 * HasAbility also consult the vendetta, information and ability systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero.Ability;
using Telmero.Storage;
using Telmero.Wrappers;
using Telmero.GameSystems;
using Telmero.Vendetta;
using Telmero.Statistic;
using Telmero.Objects;
using System.Collections;

namespace Telmero.GameSystems
{
    [Serializable]
    public class CharacterSystemAdapter
    {
        Character _character;
        CharacterSystem _system;

        public CharacterSystemAdapter(Character character, CharacterSystem characterSystem)
        {
            this._character = character;
            this._system = characterSystem;
        }

        public int GetValue(StatisticKey key)
        {
            return _system.GetValue(_character, key);
        }

        public List<PersistEntity> GetValues(StatisticKey key)
        {
            return _system.GetValues(_character, key);
        }

        public PersistEntity GetSingleValue(StatisticKey key)
        {
            return _system.GetSingleValue(_character, key);
        }

        #region CommonContextSymbols Impl

        public bool IsCombatContext
        {
            get { return _system.IsCombatContext(_character); }
        }

        public bool IsVendettaContext
        {
            get { return _system.IsVendettaContext(_character); }
        }

        public IList<PersistEntity> Rivals
        {
            get
            {
                // A new list is built on every read, so changes to it don't reach the vendetta
                // system, and it is empty when the character has no vendettas.
                IList<PersistEntity> persisEntityList = new List<PersistEntity>();

                foreach (VendettaDescription description in
                        Repository.Game.VendettaSystem.GetVendettaList(_character))
                {
                    persisEntityList.Add(description.Rival);
                }

                return persisEntityList;
            }
        }

        public bool IsStoryContext
        {
            get { return _system.IsStoryContext(_character); }
        }

        #endregion

        public List<PersistEntity> GetActionList()
        {
            return _system.GetValues(_character, StatisticKey.Actions);
        }

        public List<PersistEntity> GetAIOptions()
        {
            return _system.GetValues(_character, StatisticKey.AIOptions);
        }

        public List<PersistEntity> GetVisitationRights()
        {
            return _system.GetValues(_character, StatisticKey.VisitationRights);
        }

        #region CharacterContextSymbols Impl

        public bool IsInformed(PersistEntity entity)
        {
            // Only Full counts; any lesser information level gives false.
            return Repository.Game.InformationSystem.GetInformationLevel(_character, entity) == InformationLevel.Full;
        }

        public bool HasMemory(PersistEntity entity)
        {
            // Each Has* check looks the entity up in one statistic list of the character, costing
            // one GetValues call plus a linear scan.
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Memories), entity);
        }

        public bool HasNickname(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Nicknames), entity);
        }

        public bool HasPheme(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Phemes), entity);
        }

        public bool HasSkill(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Skills), entity);
        }

        public bool HasSpell(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Spells), entity);
        }

        public bool HasAbility(PersistEntity entity)
        {
            // Backgrounds are answered from the system player's Background list rather than from
            // this character's statistics.
            if (entity is Background)
            {
                return Repository.Game.SystemObjects.Player.Backgrounds.Contains((Background)entity);}

            // An ability counts as held while a started ability context exists that this character
            // initiated, whose existence condition is not paused and whose compiled AbilityEx
            // refers to the entity; failing that, the Abilities statistic list decides.
            List<ExecutionContext> contextList = Repository.Game.AbilitySystem.GetContextList(ContextState.Started);
            foreach (ExecutionContext eachContext in contextList)
            {
                if (eachContext.Initiator == this._character
                    && eachContext is AbilityExecutionContext
                    && eachContext.Condition is AbilityExistenceCondition
                    && !((AbilityExistenceCondition)eachContext.Condition).Pause
                    && eachContext.CompiledContext is AbilityEx
                    && ((AbilityEx)eachContext.CompiledContext).Ability == entity)
                {
                    return true;
                }
            }
            
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Abilities), entity);
        }

        public bool HasAction(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Actions), entity);
        }

        public bool HasEmotion(PersistEntity entity)
        {
            return CheckInList((IEnumerable)_system.GetValues(_character, StatisticKey.Emotions), entity);
        }

        #endregion

        /// <summary>
        /// Returns true when any item is the entity by ==; a null entity, a null list or an empty
        /// list gives false. The foreach casts each item to PersistEntity, so a list holding any
        /// other type throws InvalidCastException.
        /// </summary>
        private bool CheckInList(IEnumerable values, PersistEntity entity)
        {
            if (entity == null)
            {
                return false;
            }

            if (values != null)
            {
                foreach (PersistEntity value in values)
                {
                    if (value == entity)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
