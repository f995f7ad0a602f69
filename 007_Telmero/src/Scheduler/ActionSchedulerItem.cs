/*
 * Holds one phase slot of a schedule day: the action placed there and a list of extra phemes
 * attached to spell-casting actions. Assigning Action reports the old and new action to the owning
 * schedule day, so that day must be set first. It can be set through the two-argument constructor
 * or the ScheduleDay property. The pheme methods act only when the given action is a spell-use
 * action. GetAdditionalPhemes also drops phemes that the prevent system blocks for the initiating
 * character.
 */
using System;
using System.Collections.Generic;
using Telmero.Wrappers;
using ContentModel;
using System.IO;
using Telmero.Storage;

namespace Telmero.Scheduler
{
    [Serializable]
    public class ActionSchedulerItem : PersistEntity
    {
        #region Поля и свойства

        private ActionEx _action;
        private PhaseAM _phase;
        private ActionScheduleDay _scheduleDay;

        private List<PhemeEx> _phemes = new List<PhemeEx>();

        #endregion

        #region Методы

        /// <summary>
        /// Leaves ScheduleDay unset, so it must be assigned before Action is.
        /// </summary>
        public ActionSchedulerItem()
        {
        }       

        public ActionSchedulerItem(ActionScheduleDay scheduleDay, PhaseAM phase)
        {
            _scheduleDay = scheduleDay;
            _phase = phase;
        }

        // Свойства

        public ActionScheduleDay ScheduleDay
        {
            get { return _scheduleDay; }
            set { _scheduleDay = value; }
        }

        public PhaseAM Phase
        {
            get { return _phase; }
            set { _phase = value; }
        }

        public ActionEx Action 
        {
            get { return _action; }
            set
            {
                ActionEx oldAction = _action;
                _action = value;
                // The old value is captured first so ChangeAction sees both; LoadFromStream writes
                // the field directly and sends no such notification.
                ScheduleDay.ChangeAction(Phase, oldAction, value);   
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_action, stream);
            // Phase is stored as one byte, so PhaseAM values must stay within 0 to 255 to
            // round-trip.
            PersistEntitySerializer.WriteByte((byte)_phase, stream);
            PersistEntitySerializer.WritePersistEntity(_scheduleDay, stream);
            PersistEntitySerializer.WritePersistEntityList(_phemes, stream);
        }


        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _action = PersistEntitySerializer.ReadPersistEntity<ActionEx>(stream);
            _phase = (PhaseAM)PersistEntitySerializer.ReadByte(stream);
            _scheduleDay = PersistEntitySerializer.ReadPersistEntity<ActionScheduleDay>(stream);
            _phemes = PersistEntitySerializer.ReadPersistEntityList<PhemeEx>(stream);
        }

        public List<Pheme> GetAdditionalPhemes(ActionEx actionEx)
        {
            // Null when the initiator is not a Character; it is passed as is to the prevent check.
            Character character = actionEx.Initiator as Character;

            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                SpellEx spell = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
                if (spell != null)
                {
                    List<Pheme> validPhemes = new List<Pheme>();

                    foreach (PhemeEx ph in _phemes)
                    {
                        if (!Repository.Game.PreventSystem.IsPhemePrevented(character, ph.Pheme))
                        {
                            validPhemes.Add(ph.Pheme);
                        }
                    }

                    return validPhemes;
                }
            }

            // Non-spell actions, and spell actions without a SpellEx, always get a new empty list.
            return new List<Pheme>();
        }

        public IEnumerable<PhemeEx> AdditionalPhemes
        {
            get { return _phemes; }
        }

        public void AddAdditionalPheme(ActionEx actionEx, Pheme pheme)
        {
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                SpellEx spell = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;
                if (spell != null)
                {
                    // Wrapped with the spell's initiator; the same pheme can be added more than
                    // once.
                    _phemes.Add(WrapperProvider.WrapOtherEntity<PhemeEx>(spell.Initiator, pheme));
                }
            }
        }

        public void RemoveAdditionalPheme(ActionEx actionEx, Pheme pheme)
        {
            if (actionEx is SpecialActionUseAbilitySpellEx)
            {
                int i = 0;
                // Only the first matching entry is removed; an absent pheme leaves the list
                // unchanged.
                while (i < _phemes.Count && _phemes[i].Pheme != pheme) { i++; }
                if (i < _phemes.Count) _phemes.RemoveAt(i);
            }
        }

        public void ClearAllPhemes(ActionEx actionEx)
        {
            // Clears the list whatever action is passed in.
            _phemes.Clear();
        }

        #endregion
    }
}
