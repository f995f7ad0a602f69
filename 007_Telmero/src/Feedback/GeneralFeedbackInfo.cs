/*
 * Collects a player's feedback into three lists of records: the player's own actions, actions
 * aimed at the player or their college, and actions by characters the player is kept informed
 * about. It also holds the morning, afternoon and evening locations. SetFeedback is the entry
 * point for each executed action: it classifies the initiator and the action, builds records
 * through FeedbackRecordFactory and lets EffectFeedbackRecordItemFactory fill items for collection
 * records. The set of informed characters is computed once and cached for later checks.
 * SaveToStream and LoadFromStream write and read the base data, the three lists and the three
 * location Guids in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Collections;

using Common;

using ContentModel;

using Telmero.DateAndTime;
using Telmero.Wrappers;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class GeneralFeedbackInfo : FeedbackInfo
    {
        #region fields

            /// <summary>
            /// Cache filled by GetInformedActionsCharacters on first use; SaveToStream does not
            /// write it.
            /// </summary>
            private List<Character> _informedActionsCharacters;

            private List<FeedbackRecord> _playerActionsSection;

            private List<FeedbackRecord> _targetedActionsSection;

            private List<FeedbackRecord> _informedActionsSection;

            private Guid _morningLocation; 

            private Guid _afternoonLocation;

            private Guid _eveningLocation;

        #endregion fields

        #region properties

            /// <summary>
            /// Creates an empty list on first read, so this getter never returns null, even after
            /// the list has been set to null; the other two sections behave the same way.
            /// </summary>
            public List<FeedbackRecord> PlayerActionsSection
            {
                get
                {
                    if (_playerActionsSection == null)
                        _playerActionsSection = new List<FeedbackRecord>();
                    return _playerActionsSection;
                }
                set
                {
                    _playerActionsSection = value;
                }
            }

            public List<FeedbackRecord> TargetedActionsSection
            {
                get
                {
                    if (_targetedActionsSection == null)
                        _targetedActionsSection = new List<FeedbackRecord>();
                    return _targetedActionsSection;
                }
                set
                {
                    _targetedActionsSection = value;
                }
            }

            public List<FeedbackRecord> InformedActionsSection
            {
                get
                {
                    if (_informedActionsSection == null)
                        _informedActionsSection = new List<FeedbackRecord>();
                    return _informedActionsSection;
                }
                set
                {
                    _informedActionsSection = value;
                }
            }

            public Guid MorningLocationGuid
            {
                get
                {
                    return _morningLocation;
                }
                set
                {
                    _morningLocation = value;
                }
            }

            public Location MorningLocation
            {
                get
                {
                    return Repository.GetObject(MorningLocationGuid) as Location;
                }
            }

            public Guid AfternoonLocationGuid
            {
                get
                {
                    return _afternoonLocation;
                }
                set
                {
                    _afternoonLocation = value;
                }
            }

            public Location AfternoonLocation
            {
                get
                {
                    return Repository.GetObject(AfternoonLocationGuid) as Location;
                }
            }

            public Guid EveningLocationGuid
            {
                get
                {
                    return _eveningLocation;
                }
                set
                {
                    _eveningLocation = value;
                }
            }

            public Location EveningLocation
            {
                get
                {
                    return Repository.GetObject(EveningLocationGuid) as Location;
                }
            }

            /// <summary>
            /// Distinct initiator Guids in the order their first record appears; for example,
            /// records from A, B, A give [A, B].
            /// </summary>
            public List<Guid> InformedSectionMemebersGuids
            {
                get
                {
                    List<Guid> result = new List<Guid>();
                    foreach (FeedbackRecord infActionFeedbackRecord in InformedActionsSection)
                    {
                        if(!result.Contains(infActionFeedbackRecord.InitiatorGuid))
                            result.Add(infActionFeedbackRecord.InitiatorGuid);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Initiators whose Guid does not resolve to a Character are left out, so this list can
            /// be shorter than InformedSectionMemebersGuids.
            /// </summary>
            public List<Character> InformedSectionMemebers
            {
                get
                {
                    List<Character> result = new List<Character>();
                    foreach (Guid memberGuid in InformedSectionMemebersGuids)
                    {
                        Character member = Repository.GetObject(memberGuid) as Character;
                        if(member != null)
                            result.Add(member);
                    }
                    return result;
                }
            }


        #endregion properties

        #region FeedbackInfo memebers

            /// <summary>
            /// The order here (base, player, targeted, informed, then the morning, afternoon and
            /// evening Guids) must match LoadFromStream exactly.
            /// </summary>
            public override void SaveToStream(Stream stream)
            {
                base.SaveToStream(stream);
                WriteFeedbackRecordList(PlayerActionsSection, stream);
                WriteFeedbackRecordList(TargetedActionsSection, stream);
                WriteFeedbackRecordList(InformedActionsSection, stream);
                PersistEntitySerializer.WriteGuid(_morningLocation, stream);
                PersistEntitySerializer.WriteGuid(_afternoonLocation, stream);
                PersistEntitySerializer.WriteGuid(_eveningLocation, stream);
            }

            /// <summary>
            /// Each list is an Int32 count followed, for each record, by a byte naming its
            /// FeedbackRecordType and then the record's own data. For example, two records give a
            /// count of 2, then a type byte and data, then another type byte and data. A null list
            /// is written as count 0 and reads back as an empty list.
            /// </summary>
            private void WriteFeedbackRecordList(IList<FeedbackRecord> value, Stream stream)
            {
                if (value != null)
                {
                    PersistEntitySerializer.WriteInt32(value.Count, stream);
                    for (int i = 0; i < value.Count; i++)
                    {
                        // The type is narrowed to a byte, so only FeedbackRecordType values from 0
                        // to 255 survive the round trip.
                        PersistEntitySerializer.WriteByte((byte)FeedbackRecordFactory.GetFeedbackRecordType(value[i]), stream);
                        value[i].SaveToStream(stream);
                    }
                }
                else
                    PersistEntitySerializer.WriteInt32(0, stream);
            }

            public override void LoadFromStream(Stream stream)
            {
                base.LoadFromStream(stream);
                // Each section is replaced by a freshly read list, so any records held before
                // loading are discarded.
                PlayerActionsSection = ReadActionFeedbackRecordList(stream);
                TargetedActionsSection = ReadActionFeedbackRecordList(stream);
                InformedActionsSection = ReadActionFeedbackRecordList(stream);
                _morningLocation = PersistEntitySerializer.ReadGuid(stream);
                _afternoonLocation = PersistEntitySerializer.ReadGuid(stream);
                _eveningLocation = PersistEntitySerializer.ReadGuid(stream);
            }

            private List<FeedbackRecord> ReadActionFeedbackRecordList(Stream stream)
            {
                int count = PersistEntitySerializer.ReadInt32(stream);
                List<FeedbackRecord> result = new List<FeedbackRecord>();
                for (int i = 0; i < count; i++)
                {
                    // The type byte is read first so the factory can create the right record
                    // subclass before that record reads its own fields.
                    FeedbackRecordType recType = (FeedbackRecordType)PersistEntitySerializer.ReadByte(stream);
                    FeedbackRecord rec = FeedbackRecordFactory.GetFeedbackRecord(recType);
                    rec.LoadFromStream(stream);
                    result.Add(rec);
                }
                return result;
            }

        #endregion FeedbackInfo memebers

        #region public methods

            /// <summary>
            /// Returns every informed record from the given initiator, in section order, or an
            /// empty list when none match.
            /// </summary>
            public List<FeedbackRecord> GetInformedAction(Guid initiatorGuid)
            {
                List<FeedbackRecord> result = new List<FeedbackRecord>();
                foreach (FeedbackRecord infActionFeedbackRecord in InformedActionsSection)
                {
                    if (initiatorGuid == infActionFeedbackRecord.InitiatorGuid)
                        result.Add(infActionFeedbackRecord);
                }
                return result;
            }

            /// <summary>
            /// Searches only the player section, matching records by phase.
            /// </summary>
            public List<FeedbackRecord> GetPlayerAction(PhaseAM phase)
            {
                List<FeedbackRecord> result = new List<FeedbackRecord>();
                foreach (FeedbackRecord playerActionFeedbackRecord in PlayerActionsSection)
                {
                    if (playerActionFeedbackRecord.Phase == phase)
                        result.Add(playerActionFeedbackRecord);
                }
                return result;
            }

            /// <summary>
            /// Routing order matters because early returns skip the later checks. A Player's
            /// special emotion action goes only to the targeted section. A DeusExMachina special
            /// action becomes a system record when it targets the player or college and is
            /// otherwise dropped. Actions by the Player or the player's Familiar go to the player
            /// section. Any other action may land in both the targeted and informed sections, as
            /// two separate records.
            /// </summary>
            public void SetFeedback(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, PhaseAM phase)
            {
                if (initiator is Player && wrapperAction is SpecialEmotionActionEx)
                {
                    SetTargetedActions(initiator, wrapperAction, phase);
                    return;
                }

                if (wrapperAction is DeusExMachinaSpecialActionEx)
                {
                    if (IsTargetedAction(wrapperAction))
                    {
                        SetSystemActions(wrapperAction);
                        return;
                    }
                    return;
                }

                if (initiator is Player || initiator == Repository.Game.SystemObjects.Player.Familiar)
                    SetPlayerActions(initiator, wrapperAction, phase);
                else
                {
                    // A Student's actions, other than attending class or resting, are logged to
                    // the AI system as hostile together with their execution status, before any
                    // feedback is recorded.
                    if (initiator is Student)
                        if (!(wrapperAction is SpecialActionAttendClassEx) && !(wrapperAction is SpecialActionRestEx))
                        {
                            Repository.Game.AISystem.LogHostileAction(initiator as Student, wrapperAction);
                            Repository.Game.AISystem.LogExecutionResult(initiator as Student, wrapperAction.ActionEntity, wrapperAction.ExecutionStatus);
                        }

                    // Checked independently of the informed test below, so one action can yield
                    // both a targeted and an informed record.
                    if (IsTargetedAction(wrapperAction))
                        SetTargetedActions(initiator, wrapperAction, phase);

                    // && binds tighter than ||, so under a DuelTimer every remaining action is
                    // recorded as informed whatever its initiator, while under a GeneralTimer only
                    // actions by characters in the informed set are.
                    if (Repository.Game.DateAndTimeSystem.CurrentTimer is GeneralTimer && initiator is Character && IsInformedAction((Character)initiator) ||
                        Repository.Game.DateAndTimeSystem.CurrentTimer is DuelTimer)
                        SetInformedActions(initiator, wrapperAction, phase);
                }
            }

            /// <summary>
            /// Reports an effect applied outside an action as a DeusExMachina-type record, carrying
            /// the initiator's Guid and Success, placed in the targeted section before the item
            /// factory builds the effect's item for it.
            /// </summary>
            public void SetShelvedEffectFeedback(PersistEntity initiator, EffectEx effectEx)
            {
                var record = FeedbackRecordFactory.GetDeusExMachinaFeedbackRecord(initiator.Guid, ExecutionStatus.Success);
                TargetedActionsSection.Add(record);
                EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem(record, effectEx);
            }

            /// <summary>
            /// Only the player and informed characters get a record; for anyone else the method
            /// returns with nothing stored. The record joins its list before its fields are set,
            /// and because the list holds that same object the later assignments still apply. The
            /// phase comes from the game's current time, not from a parameter.
            /// </summary>
            public void SetDuelConclusionFeedback(PersistEntity initiator, bool isWinner, PersistEntity rival)
            {
                DuelConclusionFeedbackRecord record = (DuelConclusionFeedbackRecord)FeedbackRecordFactory.GetFeedbackRecord(FeedbackRecordType.DuelConclusion);
                if (initiator is Player)
                    PlayerActionsSection.Add(record);
                else
                {
                    if(initiator is Character && IsInformedAction((Character)initiator))
                        InformedActionsSection.Add(record);
                    else
                        return;
                }
                record.InitiatorGuid = initiator.Guid;
                record.ExecutionStatus = ExecutionStatus.Success;
                record.Phase = Repository.Game.NowDateTime.Phase;
                record.IsWinner = isWinner;
                record.RivalGuid = rival.Guid;
            }

        #endregion public methods

        #region  private methods

            //fill System action section of feedback record
            private void SetSystemActions(PrerequisiteWrapperBase wrapperAction)
            {
                // The record's initiator Guid is that of the system DeusExMachina or Player
                // object, not the action's own initiator instance; initiators of any other type
                // add no record.
                if (wrapperAction.Initiator is DeusExMachina)
                {
                    var record = FeedbackRecordFactory.GetDeusExMachinaFeedbackRecord(Repository.Game.SystemObjects.DeusExMachina.Guid, ExecutionStatus.Success);
                    TargetedActionsSection.Add(record);
                    EffectFeedbackRecordItemFactory.FillFeedbackRecordItems(record, wrapperAction);
                }
                else
                    if (wrapperAction.Initiator is Player)
                    {
                        var record = FeedbackRecordFactory.GetDeusExMachinaFeedbackRecord(Repository.Game.SystemObjects.Player.Guid, ExecutionStatus.Success);
                        TargetedActionsSection.Add(record);
                        EffectFeedbackRecordItemFactory.FillFeedbackRecordItems(record, wrapperAction);
                    }
                        
            }

            // fill player actions section of feedback record 
            private void SetPlayerActions(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, PhaseAM phase)
            {
                FeedbackRecord feedbackRecord = FeedbackRecordFactory.GetFeedbackRecord(initiator, wrapperAction, phase);
                // The factory may return null, in which case nothing is added; only records
                // implementing ICollectionFeedbackRecord get effect items. The two methods below
                // follow the same pattern for their sections.
                if (feedbackRecord != null)
                {
                    PlayerActionsSection.Add(feedbackRecord);
                    if(feedbackRecord is ICollectionFeedbackRecord)
                        EffectFeedbackRecordItemFactory.FillFeedbackRecordItems((ICollectionFeedbackRecord)feedbackRecord, wrapperAction);
                }
            }

            // fill targeted actions section 
            private void SetTargetedActions(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, PhaseAM phase)
            {
                FeedbackRecord feedbackRecord = FeedbackRecordFactory.GetFeedbackRecord(initiator, wrapperAction, phase);
                if (feedbackRecord != null)
                {
                    TargetedActionsSection.Add(feedbackRecord);
                    if (feedbackRecord is ICollectionFeedbackRecord)
                        EffectFeedbackRecordItemFactory.FillFeedbackRecordItems((ICollectionFeedbackRecord)feedbackRecord, wrapperAction);
                }
            }

            // fill informed actions section
            private void SetInformedActions(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, PhaseAM phase)
            {
                FeedbackRecord feedbackRecord = FeedbackRecordFactory.GetFeedbackRecord(initiator, wrapperAction, phase);
                if (feedbackRecord != null)
                {
                    InformedActionsSection.Add(feedbackRecord);
                    if (feedbackRecord is ICollectionFeedbackRecord)
                        EffectFeedbackRecordItemFactory.FillFeedbackRecordItems((ICollectionFeedbackRecord)feedbackRecord, wrapperAction);
                }
            }

            /// <summary>
            /// Uses the cached set, so membership reflects the clique, control and information
            /// state at the time of this instance's first check.
            /// </summary>
            private bool IsInformedAction(Character initiator)
            {
                return GetInformedActionsCharacters().Contains(initiator);
            }

            /// <summary>
            /// Exams always count as targeted. Otherwise an action counts when its first resolved
            /// effect has the player's College among its targets or subjects, or when the player is
            /// among the first effect's targets.
            /// </summary>
            private bool IsTargetedAction(PrerequisiteWrapperBase wrapperAction)
            {
                if (wrapperAction is SpecialActionExamEx)
                    return true;

                EffectEx effect = wrapperAction.FirstResolvedEffect;
                if (effect != null && 
                    (effect.Targets.Contains(Repository.Game.SystemObjects.Player.College) ||
                    effect.Subjects.Contains(Repository.Game.SystemObjects.Player.College)))
                    return true;
                
                return wrapperAction.FirstEffectTargets.Contains(Repository.Game.SystemObjects.Player);
            }

            private List<Character> GetInformedActionsCharacters()
            {
                // Once built, the list is reused for the rest of this object's life, and later
                // changes to clique, control or information are not reflected.
                if (_informedActionsCharacters != null)
                    return _informedActionsCharacters;
                // Merges three sources (clique members, controlled characters and characters the
                // player has full information on), skipping the player and duplicates, so each
                // character appears once, in the order first found.
                List<Character> result = new List<Character>();
                
                //CLQ People
                if (Repository.Game.SystemObjects.Player.Clique != null)
                {
                    // Reached only when the player has a Clique; the player is excluded from their
                    // own clique's list.
                    foreach (Character chr in Repository.Game.SystemObjects.Player.Clique.Characters)
                        if (chr != Repository.Game.SystemObjects.Player && !result.Contains(chr))
                            result.Add(chr);
                }

                // CTRL People
                foreach (PersonalizedActor slave in Repository.Game.CharacterSystem.ControlSystem.GetSlaveList(Repository.Game.SystemObjects.Player))
                    if (slave is Character && slave != Repository.Game.SystemObjects.Player && !result.Contains((Character)slave))
                        result.Add((Character)slave);
                
                //full levelInformationEntity
                foreach (Character character in Repository.Game.InformationSystem.GetFullInformationLevelEntities<Character>(Repository.Game.SystemObjects.Player))
                    if (character != Repository.Game.SystemObjects.Player && !result.Contains(character))
                        result.Add(character);

                _informedActionsCharacters = result;
                return result;
            }

        #endregion  private methods
    }
}
