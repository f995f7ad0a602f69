/*
 * Turns a resolved game action, or a standalone event, into a FeedbackRecord for later reporting.
 * The three-argument GetFeedbackRecord relies on the one-argument overload to choose the concrete
 * record class from the wrapper's runtime type. It then stamps the shared fields onto that record:
 * status, initiator, phase and, for action records, the absorb, deflect, delay and modify-effect
 * details. GetFeedbackRecord(FeedbackRecordType) and GetFeedbackRecordType map between the enum
 * and record classes in both directions, so they have to be edited together. The remaining helpers
 * build records for events that have no wrapper, often fixing the phase to Evening or the
 * initiator to the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    using Ability = ContentModel.Ability;
    /// <summary>
    /// Stateless static factory; every call returns a new record object and nothing is cached
    /// between calls.
    /// </summary>
    public static class FeedbackRecordFactory
    {
        /// <summary>
        /// Null wrappers are not handled here, and a null initiator throws once a record has been
        /// chosen. A null result from the type-based overload is passed straight back, with none of
        /// the fields below set.
        /// </summary>
        public static FeedbackRecord GetFeedbackRecord(PersistEntity initiator, PrerequisiteWrapperBase wrapperAction, PhaseAM phase)
        {
            // A null result here comes from two cases: a wrapper type with no matching branch, or
            // a train action with no usable subject.
            var result = GetFeedbackRecord(wrapperAction);
            if (result != null)
            {
                // These three shared fields are set here and not inside the type-based overload,
                // so that overload's records carry only their type-specific data.
                result.ExecutionStatus = wrapperAction.ExecutionStatus;
                result.InitiatorGuid = initiator.Guid;
                result.Phase = phase;

                // Only records derived from ActionEntityBaseFeedbackRecord receive the
                // action-level flags; for other record classes the cast yields null and this block
                // is skipped.
                var actionFeedbackRecord = result as ActionEntityBaseFeedbackRecord;
                if (actionFeedbackRecord != null)
                {
                    actionFeedbackRecord.ActionEntityBaseGuid = wrapperAction.ActionEntity.Guid;
                    actionFeedbackRecord.IsAbsorbed = wrapperAction.IsAbsorbed;
                    actionFeedbackRecord.IsDeflected = wrapperAction.IsDeflected;
                    actionFeedbackRecord.IsDelayed = wrapperAction.IsDelayed;
                    // The wrapper property is named AbsorbedPhemesCount while the record property
                    // is AbsorbedPhemeCount; the names differ but the value is copied straight
                    // across.
                    actionFeedbackRecord.AbsorbedPhemeCount = wrapperAction.AbsorbedPhemesCount;
                    actionFeedbackRecord.DelayDuration = wrapperAction.DelayDuration;

                    // These four only record whether the modify effect is present; unlike
                    // obscurity and spellcloak below, no magnitude or chance result is stored for
                    // them.
                    actionFeedbackRecord.HasAreaEffect = wrapperAction.HasModifyEffect(EffectType.ModifyArea);
                    actionFeedbackRecord.HasDemesneEffect = wrapperAction.HasModifyEffect(EffectType.ModifyDemesne);
                    actionFeedbackRecord.HasMaximizeEffect = wrapperAction.HasModifyEffect(EffectType.ModifyMaximize);
                    actionFeedbackRecord.HasMinimizeEffect = wrapperAction.HasModifyEffect(EffectType.ModifyMinimize);
                    // Obscurity and spellcloak store the effect's magnitude together with a chance
                    // outcome. If the effect is absent, all three record fields keep their
                    // defaults.
                    var modifyEffect = wrapperAction.GetModifyEffect(EffectType.ModifyObscurity);
                    if (modifyEffect != null)
                    {
                        actionFeedbackRecord.HasObscurityEffect = true;
                        actionFeedbackRecord.ObscurityMagnitude = modifyEffect.Magnitude;
                        // The chance outcome is worked out once, when the record is built, and
                        // then stored. Anything that reads the record later sees that fixed result
                        // and does not recompute it.
                        actionFeedbackRecord.HasObscurityResult = ChanceGenerator.ChanceLessOrEqualRealized(modifyEffect.Magnitude);
                    }

                    // The modifyEffect variable is reused for the spellcloak lookup, so the
                    // obscurity result above is already copied into the record before it is
                    // overwritten here.
                    modifyEffect = wrapperAction.GetModifyEffect(EffectType.ModifySpellcloak);
                    if (modifyEffect != null)
                    {
                        actionFeedbackRecord.HasSpellcloakEffect = true;
                        actionFeedbackRecord.SpellcloakMagnitude = modifyEffect.Magnitude;
                        actionFeedbackRecord.HasSpellcloakResult = ChanceGenerator.ChanceLessOrEqualRealized(modifyEffect.Magnitude);
                    }

                    // Set target
                    if (wrapperAction.FirstResolvedEffect != null && wrapperAction.FirstResolvedEffect.ExecutionStatus == ExecutionStatus.Success)
                    {
                        // A target is recorded only when the first resolved effect finished with
                        // Success. In every other case Target keeps its default, which includes a
                        // missing effect or a failed or partial status.
                        actionFeedbackRecord.Target = EffectSectionInfoFactory.GetEffectSectionInfo(wrapperAction.FirstResolvedEffect.ResolvingInfo.Target);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the record class by testing the wrapper's runtime type in a fixed order, and the
        /// first branch that matches wins. Because `is` also matches derived types, a new wrapper
        /// subclass must be tested before any base class it shares with an existing branch.
        /// </summary>
        public static FeedbackRecord GetFeedbackRecord(PrerequisiteWrapperBase wrapperAction)
        {
            FeedbackRecord result = null;
            // The two illness checks run before Rest, so an ill character gets an
            // IllnessFeedbackRecord in place of a RestFeedbackRecord.
            if (wrapperAction is SpecialActionRestEx)
            {
                // Damage is checked before stress. A character ill for both reasons therefore
                // reports IsDamaged = true.
                if (Repository.Game.StressSystem.IsCharacterIllDueDamage(wrapperAction.Initiator as Character))
                {
                    result = new IllnessFeedbackRecord() { IsDamaged = true };
                }
                else if (Repository.Game.StressSystem.IsCharacterIllDueStress(wrapperAction.Initiator as Character))
                {
                    result = new IllnessFeedbackRecord();
                }
                else
                {
                    result = new RestFeedbackRecord();
                }
            }
            else if (wrapperAction is SpecialActionAttendClassEx)
            {
                result = new AttendClassFeedbackRecord();
                // Each entry of ClazzPerksEffects is passed to the record as its key and value, so
                // the record builds one set of items per entry.
                foreach (var clazzPerkEffects in ((SpecialActionAttendClassEx)wrapperAction).ClazzPerksEffects)
                {
                    ((AttendClassFeedbackRecord)result).FillClazzPerksEffectFeedbackItems(clazzPerkEffects.Key, clazzPerkEffects.Value);
                }
            }
            else if (wrapperAction is SpecialActionAttendDuelEx)
            {
                result = new AttendDuelFeedbackRecord();
                ((AttendDuelFeedbackRecord)result).LocationGuid = ((SpecialActionAttendDuelEx)wrapperAction).Duel.Location.Guid;
                // RivalGuid is always the opposing principal. Challenger or ChallengerSecond get
                // Challenged as rival, and Challenged or ChallengedSecond get Challenger. An
                // initiator that matches none of the four gets no rival.
                if (wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenger || 
                    wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.ChallengerSecond)
	            {
		             ((AttendDuelFeedbackRecord)result).RivalGuid = ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenged.Guid;
	            }
                else if (wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenged ||
                         wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.ChallengedSecond)
                {
                    ((AttendDuelFeedbackRecord)result).RivalGuid = ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenger.Guid;
                }
                // DuelistGuid is set only for seconds and points to the principal they support:
                // ChallengerSecond maps to Challenger, ChallengedSecond maps to Challenged. A
                // principal acting for themselves leaves DuelistGuid at its default.
                if (wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.ChallengerSecond)
	            {
		             ((AttendDuelFeedbackRecord)result).DuelistGuid = ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenger.Guid;
	            }
                else if (wrapperAction.Initiator == ((SpecialActionAttendDuelEx)wrapperAction).Duel.ChallengedSecond)
                {
                    ((AttendDuelFeedbackRecord)result).DuelistGuid = ((SpecialActionAttendDuelEx)wrapperAction).Duel.Challenged.Guid;
                }
            }
            else if (wrapperAction is SpecialActionDetentionEx)
            {
                result = new DetentionFeedbackRecord();
                // The instructor is optional; with no instructor, InstructorGuid stays at its
                // default value.
                if (((SpecialActionDetentionEx)wrapperAction).Instructor != null)
                {
                    ((DetentionFeedbackRecord)result).InstructorGuid = ((SpecialActionDetentionEx)wrapperAction).Instructor.Guid;
                }
                // Each perk effect is handed to EffectFeedbackRecordItemFactory together with the
                // record, and the items are added to the record through that call.
                foreach (var perk in ((SpecialActionDetentionEx)wrapperAction).PerkEffects)
                {
                    EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem((DetentionFeedbackRecord)result, perk);
                }
            }
            else if (wrapperAction is SpecialActionExamEx)
            {
                result = new ExamFeedbackRecord();
                ((ExamFeedbackRecord)result).AddScores(((SpecialActionExamEx)wrapperAction).Scores);
            }
            else if(wrapperAction is SpecialActionHallSessionsEx)
            {
                result = new HallSessionsFeedbackRecord();
                foreach (var perk in ((SpecialActionHallSessionsEx)wrapperAction).PerkEffects)
                {
                    EffectFeedbackRecordItemFactory.GetEffectFeedbackRecordItem((HallSessionsFeedbackRecord)result, perk);
                }
            }
            else if (wrapperAction is SpecialActionPraetextaCourtEx)
            {
                result = new PraetextaCourtFeedbackRecord();
            }
            else if (wrapperAction is AbilityEx)
            {
                // An AbilityEx that carries an item instance is reported as item use and keeps the
                // item's Guid. Without an instance, it is reported as a plain ability use.
                if (((AbilityEx)wrapperAction).ItemInstance != null)
                {
                    result = new UseItemFeedbackRecord();
                    ((UseItemFeedbackRecord)result).ItemInstanceGuid = ((AbilityEx)wrapperAction).ItemInstance.Guid;
                }
                else
                {
                    result = new UseAbilityFeedbackRecord();
                }
            }
            else if (wrapperAction is SpellEx)
            {
                result = new UseSpellFeedbackRecord();
                ((UseSpellFeedbackRecord)result).HasAllRequiredPhemes = ((SpellEx)wrapperAction).HasAllRequiredPhemes;
            }
            else if (wrapperAction is SpecialActionTrainEx)
            {
                // This is the only branch that can leave result null for a matching type. With no
                // resolved effect, or an effect with zero subjects, no train record is produced.
                EffectEx resolvedEffect = wrapperAction.FirstResolvedEffect;
                if (resolvedEffect != null && resolvedEffect.Subjects.Count > 0)
                {
                    // The skill is taken from the first subject of the first resolved effect, and
                    // any further subjects are ignored.
                    result = new TrainFeedbackRecord();
                    ((TrainFeedbackRecord)result).SkillGuid = resolvedEffect.Subjects[0].Guid;
                }
            }
            else if (wrapperAction is SpecialEmotionActionEx)
            {
                result = new EmotionFeedbackRecord();
                ((EmotionFeedbackRecord)result).EmotionGuid = ((SpecialEmotionActionEx)wrapperAction).Emotion.Guid;
            }
            else if (wrapperAction is ActionEx)
            {
                result = new UseActionFeedbackRecord();
            }

            return result;
        }

        /// <summary>
        /// This is the reverse of GetFeedbackRecordType and returns an empty record with no fields
        /// set. Unknown and any unlisted value fall to default and return null.
        /// </summary>
        public static FeedbackRecord GetFeedbackRecord(FeedbackRecordType type)
        {
            switch (type)
            {
                case FeedbackRecordType.AttendClass:
                    return new AttendClassFeedbackRecord();
                case FeedbackRecordType.AttendDuel:
                    return new AttendDuelFeedbackRecord();
                case FeedbackRecordType.Detention:
                    return new DetentionFeedbackRecord();
                case FeedbackRecordType.DeusExMachina:
                    return new DeusExMachinaFeedbackRecord();
                case FeedbackRecordType.DuelConclusion:
                    return new DuelConclusionFeedbackRecord();
                case FeedbackRecordType.Exam:
                    return new ExamFeedbackRecord();
                case FeedbackRecordType.HallSessions:
                    return new HallSessionsFeedbackRecord();
                case FeedbackRecordType.GainedLostEntities:
                    return new GainedLostEntitiesFeedbackRecord();
                case FeedbackRecordType.Illness:
                    return new IllnessFeedbackRecord();
                // The enum member is spelled PraetextraCourt while the record class is
                // PraetextaCourtFeedbackRecord; the two are paired deliberately and must stay
                // paired.
                case FeedbackRecordType.PraetextraCourt:
                    return new PraetextaCourtFeedbackRecord();
                case FeedbackRecordType.Merit:
                    return new MeritFeedbackRecord();
                case FeedbackRecordType.Rest:
                    return new RestFeedbackRecord();
                case FeedbackRecordType.UseAction:
                    return new UseActionFeedbackRecord();
                case FeedbackRecordType.UseAbility:
                    return new UseAbilityFeedbackRecord();
                case FeedbackRecordType.UseItem:
                    return new UseItemFeedbackRecord();
                case FeedbackRecordType.UseSpell:
                    return new UseSpellFeedbackRecord();
                case FeedbackRecordType.Reprimand:
                    return new ReprimandFeedbackRecord();
                case FeedbackRecordType.Emotion:
                    return new EmotionFeedbackRecord();
                case FeedbackRecordType.Train:
                    return new TrainFeedbackRecord();
                case FeedbackRecordType.Clique:
                    return new CliqueFeedbackRecord();

                case FeedbackRecordType.Suspended:
                    return new SuspendFeedbackRecord();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a record back to its enum value. The first `is` test that matches wins, so if one
        /// record class derived from another listed earlier, it would report the earlier type. A
        /// null record, or an unlisted class, returns Unknown.
        /// </summary>
        public static FeedbackRecordType GetFeedbackRecordType(FeedbackRecord record)
        {
            if (record is AttendClassFeedbackRecord)
            {
                return FeedbackRecordType.AttendClass;
            }
            else if (record is AttendDuelFeedbackRecord)
            {
                return FeedbackRecordType.AttendDuel;
            }
            else if (record is DetentionFeedbackRecord)
            {
                return FeedbackRecordType.Detention;
            }
            else if (record is DeusExMachinaFeedbackRecord)
            {
                return FeedbackRecordType.DeusExMachina;
            }
            else if (record is DuelConclusionFeedbackRecord)
            {
                return FeedbackRecordType.DuelConclusion;
            }
            else if (record is ExamFeedbackRecord)
            {
                return FeedbackRecordType.Exam;
            }
            else if (record is HallSessionsFeedbackRecord)
            {
                return FeedbackRecordType.HallSessions;
            }
            else if (record is GainedLostEntitiesFeedbackRecord)
            {
                return FeedbackRecordType.GainedLostEntities;
            }
            else if (record is IllnessFeedbackRecord)
            {
                return FeedbackRecordType.Illness;
            }
            else if (record is PraetextaCourtFeedbackRecord)
            {
                return FeedbackRecordType.PraetextraCourt;
            }
            else if (record is MeritFeedbackRecord)
            {
                return FeedbackRecordType.Merit;
            }
            else if (record is RestFeedbackRecord)
            {
                return FeedbackRecordType.Rest;
            }
            else if (record is UseActionFeedbackRecord)
            {
                return FeedbackRecordType.UseAction;
            }
            else if (record is UseAbilityFeedbackRecord)
            {
                return FeedbackRecordType.UseAbility;
            }
            else if (record is UseItemFeedbackRecord)
            {
                return FeedbackRecordType.UseItem;
            }
            else if (record is UseSpellFeedbackRecord)
            {
                return FeedbackRecordType.UseSpell;
            }
            else if (record is ReprimandFeedbackRecord)
            {
                return FeedbackRecordType.Reprimand;
            }
            else if (record is EmotionFeedbackRecord)
            {
                return FeedbackRecordType.Emotion;
            }
            else if (record is TrainFeedbackRecord)
            {
                return FeedbackRecordType.Train;
            }
            else if (record is CliqueFeedbackRecord)
            {
                return FeedbackRecordType.Clique;
            }
            else if (record is SuspendFeedbackRecord)
            {
                return FeedbackRecordType.Suspended;
            }

            return FeedbackRecordType.Unknown;
        }

        /// <summary>
        /// No phase is set here, so Phase keeps its default value.
        /// </summary>
        public static DeusExMachinaFeedbackRecord GetDeusExMachinaFeedbackRecord(Guid initiatorGuid, ExecutionStatus status)
        {
            return new DeusExMachinaFeedbackRecord
            {
                ExecutionStatus = status,
                InitiatorGuid = initiatorGuid
            };
        }

        /// <summary>
        /// The initiator is always the current player and the status is always Success. The two
        /// list references are stored as given, so later changes to the caller's lists show up in
        /// the record.
        /// </summary>
        public static FeedbackRecord GetGainedLostFeedbackRecord(List<Guid> gainedEntities, List<Guid> lostEntities)
        {
            return new GainedLostEntitiesFeedbackRecord
            {
                ExecutionStatus = ExecutionStatus.Success,
                InitiatorGuid = Repository.Game.SystemObjects.Player.Guid,
                GainedEntitiesGuids = gainedEntities,
                LostEntitiesGuids = lostEntities
            };
        }

        /// <summary>
        /// Returns a bare record, exactly like GetFeedbackRecord(FeedbackRecordType.Suspended).
        /// </summary>
        public static SuspendFeedbackRecord GetSuspendedFeedbackRecord()
        {
            return new SuspendFeedbackRecord();
        }

        /// <summary>
        /// Status and phase are fixed at Success and Evening; no initiator is set, so InitiatorGuid
        /// keeps its default.
        /// </summary>
        public static ReprimandFeedbackRecord GetReprimandFeedbackRecord(ReprimandFeedbackType reprimandType)
        {
            return new ReprimandFeedbackRecord
            {
                ExecutionStatus = ExecutionStatus.Success,
                Phase = PhaseAM.Evening,
                ReprimandType = reprimandType
            };
        }

        /// <summary>
        /// Same fixed status and phase as the reprimand record, again with no initiator and no
        /// type-specific data.
        /// </summary>
        public static CliqueFeedbackRecord GetCliqueFeedbackRecord()
        {
            return new CliqueFeedbackRecord
            {
                ExecutionStatus = ExecutionStatus.Success,
                Phase = PhaseAM.Evening
            };
        }

        /// <summary>
        /// College and abilities must not be null: college.Guid would throw, and Select on a null
        /// list throws ArgumentNullException. A null legate is allowed and is stored as Guid.Empty.
        /// The ability Guids are projected into a new list, so the record does not share the
        /// caller's list.
        /// </summary>
        public static FeedbackRecord GetMeritFeedbackRecord(College college, Instructor legate, List<Ability> abilities)
        {
            return new MeritFeedbackRecord
            {
                ExecutionStatus = ExecutionStatus.Success,
                Phase = PhaseAM.Evening,
                InitiatorGuid = Repository.Game.SystemObjects.Player.Guid, 
                CollegeGuid = college.Guid,
                LegateGuid = legate != null ? legate.Guid : Guid.Empty,
                AbilitiesGuids = abilities.Select(ability => ability.Guid).ToList()
            };
        }

        /// <summary>
        /// Used outside the rest path, with IsDamaged supplied by the caller instead of taken from
        /// StressSystem. The phase is fixed to Evening.
        /// </summary>
        public static FeedbackRecord GetIllnessFeedbackRecord(Character initiator, bool isDamaged)
        {
            return new IllnessFeedbackRecord
            {
                ExecutionStatus = ExecutionStatus.Success,
                Phase = PhaseAM.Evening,
                InitiatorGuid = initiator.Guid,
                IsDamaged = isDamaged
            };
        }

        /// <summary>
        /// Builds a spell-use record directly from Guids, setting ActionEntityBaseGuid itself. No
        /// phase, modify-effect flags or HasAllRequiredPhemes are set, so all of those keep their
        /// defaults.
        /// </summary>
        public static UseSpellFeedbackRecord GetRimbalSpellFeedbackRecord(Guid initiatorGuid, Guid spellGuid, ExecutionStatus status)
        {
            return new UseSpellFeedbackRecord
            {
                ExecutionStatus = status,
                InitiatorGuid = initiatorGuid,
                ActionEntityBaseGuid = spellGuid
            };
        }

    }
}
