/*
 * Records what a Set effect changed and turns that record into feedback sentences, one from the
 * affected player's side and one from the initiator's side. CreateExtandedInfo takes a snapshot
 * when the effect is applied: each target character's familiar, the rival, duel type and days
 * until combat for a target in a duel, and a target college's merit total. SaveToStream and
 * LoadFromStream write and read that snapshot in one fixed order after the base data, so it
 * survives a save and reload. The two section getters join the base text, a Set-specific sentence
 * and the perks and effects text. The Set-specific sentence is chosen first by the type of the
 * first subject entity, then by the subject's Title and the statistic key it maps to, and falls
 * back to an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using ContentModel;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    /// <summary>
    /// Provides feedback that informs the player of changes due to the Set effect.
    /// </summary>
    public class SetFeedbackRecordItem : CollectionFeedbackRecordItem
    {
        /// <summary>
        /// Maps a target character's Guid to the Guid of that character's familiar as it was when
        /// the effect was recorded. AddFamiliar fills it during CreateExtandedInfo, the stream
        /// methods persist it as key/value pairs, and the Bond branches of both text builders look
        /// up the first target character here.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _familiars = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Rival snapshot taken by CreateExtandedInfo and saved with the item. It stays Guid.Empty
        /// when no target character was in a duel, and every duel sentence wraps whatever value it
        /// holds.
        /// </summary>
        private Guid _rival = Guid.Empty;
        /// <summary>
        /// Starts empty and stays empty unless a dueling target is found. An empty value is
        /// inserted as it is into the DuelCombatType sentence.
        /// </summary>
        private string _duelType = string.Empty;
        /// <summary>
        /// Whole days from the game's current date to the duel's combat time, measured when the
        /// effect was recorded. GetSetDuelHourFeedbackText reads it, so the wording reflects the
        /// effect's moment and not the moment the feedback is read.
        /// </summary>
        private int _dayOffset;
        /// <summary>
        /// Merit total of a target college, captured after the Set was applied. It stays zero when
        /// no target is a college.
        /// </summary>
        private int _collegeTotal;

        #region * Properties *

        /// <summary>
        /// The Guid of the Character's rival.
        /// </summary>
        public Guid RivalGuid
        {
            get { return _rival; }
            set { _rival = value; }
        }

        /// <summary>
        /// The Character's rival.
        /// </summary>
        public Character Rival
        {
            // Resolves the rival from the repository on every read, using the stored Guid. The as
            // cast yields null when the object found is not a Character. Both duel-second branches
            // pass this value to GetDuelForDuelist.
            get { return Repository.GetObject(RivalGuid) as Character; }
        }

        /// <summary>
        /// The type of the duel.
        /// </summary>
        /// <remarks>
        /// Empty when the Set's target isn't a character or if the character isn't in an actual duel.
        /// </remarks>
        public string DuelType
        {
            get { return _duelType; }
            set { _duelType = value; }
        }

        /// <summary>
        /// The amount of days from now until the duel's hour.
        /// </summary>
        /// <remarks>
        /// Zero when the Set's target isn't a character or if the character isn't in an actual duel.
        /// </remarks>
        public int DayOffset
        {
            get { return _dayOffset; }
            set { _dayOffset = value; }
        }

        /// <summary>
        /// The total for the target college.
        /// </summary>
        /// <remarks>
        /// Zero when the Set's target isn't a college.
        /// </remarks>
        public int CollegeTotal
        {
            get { return _collegeTotal; }
            set { _collegeTotal = value; }
        }

        #endregion

        #region * Methods *

        /// <summary>
        /// Saves the <see cref="SetFeedbackRecordItem"/> to the given stream.
        /// </summary>
        /// <param name="stream">The stream to save to.</param>
        public override void SaveToStream(Stream stream)
        {
            // The base class writes its data first. LoadFromStream reads back in exactly this
            // order: base, rival, duel type, day offset, college total, familiar count, then the
            // pairs. Changing the order on one side without the other misaligns every read that
            // follows.
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteGuid(_rival, stream);
            PersistEntitySerializer.WriteString(_duelType, stream);
            PersistEntitySerializer.WriteInt32(_dayOffset, stream);
            PersistEntitySerializer.WriteInt32(_collegeTotal, stream);
            // The count prefix tells LoadFromStream how many Guid pairs follow. With no familiars,
            // only a zero count is written and the loop writes nothing.
            PersistEntitySerializer.WriteInt32(_familiars.Count, stream);
            foreach (KeyValuePair<Guid, Guid> item in _familiars)
            {
                // Each pair is written key first, then value, and LoadFromStream expects that same
                // pairing.
                PersistEntitySerializer.WriteGuid(item.Key, stream);
                PersistEntitySerializer.WriteGuid(item.Value, stream);
            }
        }

        /// <summary>
        /// Loads the <see cref="SetFeedbackRecordItem"/> from the given stream.
        /// </summary>
        /// <param name="stream">The stream to load from.</param>
        public override void LoadFromStream(Stream stream)
        {
            // Base data must be read before the fields below, because SaveToStream wrote it first.
            base.LoadFromStream(stream);
            _rival = PersistEntitySerializer.ReadGuid(stream);
            _duelType = PersistEntitySerializer.ReadString(stream);
            _dayOffset = PersistEntitySerializer.ReadInt32(stream);
            _collegeTotal = PersistEntitySerializer.ReadInt32(stream);
            // Clearing first means that loading into an item that already holds entries replaces
            // them instead of merging with them.
            _familiars.Clear();
            // The count written by SaveToStream controls how many pairs are read. A zero count
            // leaves the dictionary empty.
            int familiarCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < familiarCount; i++)
            {
                Guid familiarTemplateGuid = PersistEntitySerializer.ReadGuid(stream);
                Guid familiarGuid = PersistEntitySerializer.ReadGuid(stream);
                // The indexer assignment makes a repeated key keep its last value, where Add would
                // throw.
                _familiars[familiarTemplateGuid] = familiarGuid;
            }
        }

        /// <summary>
        /// Creates additional extended informationof the <see cref="SetFeedbackRecordItem"/> which may be needed for further serialization/feedback.
        /// </summary>
        /// <param name="record">The <see cref="ICollectionFeedbackRecord"/> of which this <see cref="SetFeedbackRecordItem"/> belongs.</param>
        /// <param name="effectEx">The <see cref="Wrappers.EffectEx"/> containing information about the targets that the <see cref="SetFeedbackRecordItem"/> affects.</param>
        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            // Base information is built first, then the Set-specific snapshot is added for each
            // target.
            base.CreateExtandedInfo(record, effectEx);
            // Every target is visited. The duel and college values are single fields, so when
            // several targets qualify, the last one visited wins. For example, with two characters
            // who are both dueling, RivalGuid ends up holding the second character's opponent.
            foreach (PersistEntity persistEntity in effectEx.Targets)
            {
                if (persistEntity is Character)
                {
                    // A character whose Familiar is null gets no entry, because AddFamiliar
                    // ignores null. Only characters that have a familiar appear in the map.
                    AddFamiliar((Character)persistEntity, ((Character)persistEntity).Familiar);
                    // Duel details are captured only for a character currently in a duel.
                    // Otherwise the duel fields keep whatever they already held: the defaults, an
                    // earlier target's values, or loaded values.
                    if (Repository.Game.DuelSystem.InDuel((Character)persistEntity))
                    {
                        Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist((Character)persistEntity);
                        // The rival is found relative to this character, so RivalGuid names the
                        // target's opponent and not the target.
                        RivalGuid = duel.GetRival((Character)persistEntity).Guid;
                        // A duel without a type stores an empty string rather than null, so later
                        // formatting never receives null from this field.
                        DuelType = duel.DuelType == null ? string.Empty : duel.DuelType.DisplayName;
                        // Counts the days from the game's current date to the duel's combat time.
                        // For example, a duel on the current day gives zero, which the hour
                        // sentence renders as "immediately".
                        DayOffset = DateAndTimeHelper.DayCountBetweenDates(Repository.Game.NowDateTime, duel.CombatTime);
                    }
                }
                if (persistEntity is College)
                {
                    // Reads the college's MeritTotal statistic at recording time. The MeritTotal
                    // sentence shows it next to Magnitude as the resulting total.
                    CollegeTotal = Repository.Game.StatisticSystem.GetEntityValue(persistEntity, StatisticKey.MeritTotal);
                }
            }
        }

        /// <summary>
        /// Returns feedback describing the <see cref="SetFeedbackRecordItem"/>'s effect on its target from the player's perspective or context.
        /// </summary>
        /// <param name="wrapType">The context in which to wrap entities in.</param>
        /// <returns>Feedback describing the <see cref="SetFeedbackRecordItem"/>'s effect on its target from the player's perspective or context.</returns>
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            // Joins three parts in fixed order: the base text, the Set sentence, then perks and
            // effects. Any part may be empty, so the result can be empty.
            string text = string.Empty;
            text += base.GetFirstSectionEffectFeedbackText(wrapType);
            text += GetFirstSectionSetFeedbackText(wrapType);
            text += GetFirstSectionPerksEffectsFeedbackText(wrapType);
            return text;
        }

        /// <summary>
        /// Returns feedback describing the <see cref="SetFeedbackRecordItem"/>'s effect on its target from the initiator's perspective or context.
        /// </summary>
        /// <param name="wrapType">The context in which to wrap entities in.</param>
        /// <returns>Feedback describing the <see cref="SetFeedbackRecordItem"/>'s effect on its target from the initiator's perspective or context.</returns>
        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            // Same composition as the first section, but each part is worded for the initiator.
            string text = string.Empty;
            text += base.GetSecondSectionEffectFeedbackText(wrapType);
            text += GetSecondSectionSetFeedbackText(wrapType);
            text += GetSecondSectionPerksEffectsFeedbackText(wrapType);
            return text;
        }

        /// <summary>
        /// Adds the given <paramref name="familiar"/> to the list of familiars.
        /// </summary>
        /// <param name="character">The character whose familiar it is.</param>
        /// <param name="familiar">The familiar of the character.</param>
        public void AddFamiliar(Character character, Familiar familiar)
        {
            // A null familiar adds nothing. The Bond branches rely on this: a character without an
            // entry falls back to the generic familiar wording.
            if (familiar == null)
            {
                return;
            }
            // Keyed by the character's Guid, so a second call for the same character overwrites
            // its earlier familiar.
            _familiars[character.Guid] = familiar.Guid;
        }

        /// <summary>
        /// Returns the Guid of the familiar of the given <paramref name="character"/>.
        /// </summary>
        /// <param name="character">The character whose familiar is to be returned.</param>
        /// <returns>The Guid of the familiar of the given <paramref name="character"/>.</returns>
        public string GetFamiliar(Character character)
        {
            // The dictionary indexer throws KeyNotFoundException when the character has no
            // recorded familiar, so callers must be sure an entry exists. The Guid is returned in
            // its default string form.
            return _familiars[character.Guid].ToString();
        }

        /// <summary>
        /// Builds the player-perspective Set sentence. The order of checks is: the subject entity
        /// type (action, weather, Attribute), then whether the Title is an attribute terminal node,
        /// then the statistic key mapped from the Title. Anything unmatched returns an empty
        /// string.
        /// </summary>
        private string GetFirstSectionSetFeedbackText(FeedbackWrapTextType wrapType)
        {
            PersistEntity subjectEntity = null;
            PersistEntity targetEntity = null;
            // Only the first subject and first target entities are examined. When a list is empty,
            // its entity stays null and every type test against it fails.
            List<PersistEntity> subjectEntities = SubjectInfo.GetEntities();
            List<PersistEntity> targetEntities = TargetInfo.GetEntities();
            if (subjectEntities.Count > 0)
            {
                subjectEntity = subjectEntities[0];
            }
            if (targetEntities.Count > 0)
            {
                targetEntity = targetEntities[0];
            }

            // The subject-type checks come before the Title checks, so an action, weather or
            // Attribute subject never reaches the statistic switch, whatever its Title.
            if (subjectEntity is ActionEntityBase)
            {
                return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have caused {0} to {1}.",
                                                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                GetMandatoryTargetSectionText(wrapType));
            }

            if (subjectEntity is WeatherType)
            {
                return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set the weather to {0} on {1}.",
                                                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                GetMandatoryTargetSectionText(wrapType));
            }

            // Written out in full because both System and ContentModel are imported, and a bare
            // Attribute would be ambiguous between them.
            if (subjectEntity is ContentModel.Attribute)
            {
                return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set {0} {1} to {2}.",
                                                                GetMandatoryTargetsSectionText(wrapType),
                                                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                Magnitude.ToString());
            }

            // Without a Title there is no statistic key to map, so the method skips straight to
            // the empty result.
            if (!string.IsNullOrEmpty(SubjectInfo.Title))
            {
                // An attribute identified by its Title gets the same wording as an Attribute
                // subject entity.
                if (TerminalNodeHelper.IsAttributeTerminalNode(SubjectInfo.Title))
                {
                    return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set {0} {1} to {2}.",
                                                                    GetMandatoryTargetsSectionText(wrapType),
                                                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                    Magnitude.ToString());
                }

                // Keys that are not listed in the switch fall out of it and produce an empty
                // string.
                StatisticKey statisticKey = TerminalNodeHelper.GetStatisticKey(SubjectInfo.Title);
                switch (statisticKey)
                {
                    case StatisticKey.Bond:
                    case StatisticKey.BondMaximum:
                        {
                            // When the target is not a character with a stored familiar, the
                            // target's own text names the subject. Otherwise the text uses the
                            // familiar stored for the target character.
                            if (!(targetEntity is Character) || !_familiars.ContainsKey(((Character)targetEntity).Guid))
                            {
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "You have set Familiar’s {0} of {1} to {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    TargetInfo.GetEffectSectionInfoText(wrapType),
                                    Magnitude.ToString());
                            }

                            // This point is reached only when targetEntity is a character with a
                            // stored familiar.
                            var familiarTemplate = targetEntity as Character;
                            // Wraps the familiar Guid stored in the snapshot, so the name shown is
                            // the familiar recorded when the effect was created, even if the
                            // character's familiar changed later.
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "You have set {0}’s {1} to {2}.",
                                FeedbackXmlHelper.WrapEntity(wrapType, _familiars[familiarTemplate.Guid]),
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                Magnitude.ToString());
                        }
                    case StatisticKey.DuelChallengerSecond:
                        {
                            // Finds the duel through the recorded rival. This branch depends on
                            // CreateExtandedInfo having captured a rival for a target in a duel.
                            Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist(Rival);
                            // If the rival is not the challenger, then the target is the
                            // challenger, so setting the challenger's second made the subject the
                            // target's own second.
                            if (duel.Challenger != Rival)
                            {
                                // The player-target wording says "your". Other targets are named
                                // through the targets section text.
                                if (IsPlayerTarget)
                                {
                                    return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                        wrapType,
                                        "{0} has agreed to be your second in the Duel against {1}.",
                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                                }
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "{0} has agreed to be {1} second in the Duel against {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    GetMandatoryTargetsSectionText(wrapType),
                                    FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                            }

                            // Reached when the rival is the challenger. The challenger's second is
                            // therefore the rival's second.
                            if (IsPlayerTarget)
                            {
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "{0} is now your Rival’s second.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType));
                            }
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "{0} is now {1} Rival’s second.",
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                GetMandatoryTargetSectionText(wrapType));
                        }
                    case StatisticKey.DuelChallengedSecond:
                        {
                            // Same lookup as the challenger case, this time for the challenged
                            // side of the duel.
                            Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist(Rival);
                            // If the rival is not the challenged duelist, the target is, so the
                            // subject became the target's second. Otherwise the subject now
                            // seconds the rival.
                            if (duel.Challenged != Rival)
                            {
                                if (IsPlayerTarget)
                                {
                                    return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                        wrapType,
                                        "{0} has agreed to be your second in the Duel against {1}.",
                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                        FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                                }
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "{0} has agreed to be {1} second in the Duel against {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    GetMandatoryTargetsSectionText(wrapType),
                                    FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                            }

                            if (IsPlayerTarget)
                            {
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                     wrapType, "{0} is now your Rival’s second.",
                                     SubjectInfo.GetEffectSectionInfoText(wrapType));
                            }
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "{0} is now {1} Rival’s second.",
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                GetMandatoryTargetSectionText(wrapType));
                        }
                    case StatisticKey.DuelCombatType:
                        // DuelType is the display name captured when the effect was recorded, or
                        // an empty string when the duel had no type.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "The Duel against {0} will be a {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            DuelType);
                    case StatisticKey.DuelHour:
                        // The timing phrase comes from GetSetDuelHourFeedbackText and uses the
                        // recorded DayOffset.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "The Duel against {0} will begin {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            GetSetDuelHourFeedbackText());
                    case StatisticKey.DuelLocation:
                        // The location is named by the subject's section text, not by any field
                        // stored on this item.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "The Duel against {0} will be held at {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            SubjectInfo.GetEffectSectionInfoText(wrapType));
                    case StatisticKey.Gender:
                        // The new gender is named by the subject's section text, and the changed
                        // character by the target section text.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "You have changed the body of {0}. They are now {1}!",
                            GetMandatoryTargetSectionText(wrapType),
                            SubjectInfo.GetEffectSectionInfoText(wrapType));
                    case StatisticKey.Range:
                        // Outside combat this case breaks out of the switch, so the method returns
                        // an empty string and no range sentence appears.
                        if (Repository.Game.CombatSystem.IsCombat)
                        {
                            // The combat system converts Magnitude before it is shown, so the
                            // sentence displays the converted range value and not the raw
                            // magnitude.
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set the Range to {0}.",
                                                                            Repository.Game.CombatSystem.ConvertToRange(
                                                                                Magnitude).ToString());
                        }
                        break;
                    case StatisticKey.RelationshipLevel:
                    case StatisticKey.RelationshipMaximum:
                    case StatisticKey.RelationshipMinimum:
                        // Relationship keys name the relationship statistic from the subject and
                        // the pair of entities from the target.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "You have set the {0} {1} to {2}.",
                            SubjectInfo.GetEffectSectionInfoText(wrapType),
                            TargetInfo.GetEffectSectionInfoText(wrapType),
                            Magnitude.ToString());
                    case StatisticKey.MeritTotal:
                        // Shows both the value that was set and the CollegeTotal captured by
                        // CreateExtandedInfo. The second value is zero when no college target was
                        // seen.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "You have set the College Total for {0} to {1}. The College Total are now: {2}.",
                            TargetInfo.GetEffectSectionInfoText(wrapType),
                            Magnitude.ToString(),
                            CollegeTotal.ToString());
                    case StatisticKey.SkillLevel:
                    case StatisticKey.SkillLevelMaximum:
                    case StatisticKey.SkillLevelMinimum:
                    case StatisticKey.StudyLevel:
                        // Without a subject entity this case breaks and yields an empty string.
                        // With one, the Title is placed after the subject text in the sentence.
                        if (subjectEntity != null)
                        {
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set {0} {1} {2} to {3}.",
                                                                            GetMandatoryTargetsSectionText(wrapType),
                                                                            SubjectInfo.GetEffectSectionInfoText(
                                                                                wrapType), SubjectInfo.Title,
                                                                            Magnitude.ToString());
                        }
                        break;
                    case StatisticKey.StressLevel:
                    case StatisticKey.StressMaximum:
                    case StatisticKey.StressMinimum:
                    case StatisticKey.Money:
                    case StatisticKey.ParentalApproval:
                        // Stress, money and parental approval share one sentence shape: the
                        // targets text, then the statistic, then Magnitude.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set {0} {1} to {2}.",
                                                                        GetMandatoryTargetsSectionText(wrapType),
                                                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                        Magnitude.ToString());
                    case StatisticKey.Size:
                    case StatisticKey.Concealability:
                    case StatisticKey.Durability:
                    case StatisticKey.DurabilityMaximum:
                    case StatisticKey.Worth:
                    case StatisticKey.Duration:
                    case StatisticKey.VitalityLevel:
                    case StatisticKey.VitalityMaximum:
                        // These item and vitality keys use the same sentence shape as the group
                        // above.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You have set {0} {1} to {2}.",
                                                                        GetMandatoryTargetsSectionText(wrapType),
                                                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                        Magnitude.ToString());
                    case StatisticKey.Target:
                        // A Target key without a subject entity breaks and yields an empty string.
                        if (subjectEntity != null)
                        {
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                                                                            "You have set a target of {0} for {1}.",
                                                                            SubjectInfo.GetEffectSectionInfoText(
                                                                                wrapType),
                                                                            GetMandatoryTargetSectionText(wrapType));
                        }
                        break;
                }
            }

            // Reached when no branch matched, including the Range, skill and Target cases that
            // broke out of the switch.
            return string.Empty;
        }

        /// <summary>
        /// Builds the initiator-perspective Set sentence with the same precedence as the player
        /// version, except there is no weather check. A WeatherType subject therefore goes on to
        /// the Title-based selection.
        /// </summary>
        private string GetSecondSectionSetFeedbackText(FeedbackWrapTextType wrapType)
        {
            PersistEntity subjectEntity = null;
            PersistEntity targetEntity = null;
            // As in the player version, only the first subject and first target entities are used,
            // and empty lists leave them null.
            List<PersistEntity> subjectEntities = SubjectInfo.GetEntities();
            List<PersistEntity> targetEntities = TargetInfo.GetEntities();
            if (subjectEntities.Count > 0)
            {
                subjectEntity = subjectEntities[0];
            }
            if (targetEntities.Count > 0)
            {
                targetEntity = targetEntities[0];
            }

            if (subjectEntity is ActionEntityBase)
            {
                // The argument order differs from the player version. Here the target text fills
                // the second slot and the subject text the third.
                return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has caused {1} to {2}.",
                                                                Owner.GetInitiator(wrapType),
                                                                GetMandatoryTargetSectionText(wrapType),
                                                                SubjectInfo.GetEffectSectionInfoText(wrapType));
            }

            if (subjectEntity is ContentModel.Attribute)
            {
                // The initiator's wrapped name leads the sentence, ahead of the targets, the
                // attribute and Magnitude.
                return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has set {1} {2} to {3}.",
                                                                Owner.GetInitiator(wrapType),
                                                                GetMandatoryTargetsSectionText(wrapType),
                                                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                Magnitude.ToString());
            }

            if (!string.IsNullOrEmpty(SubjectInfo.Title))
            {
                if (TerminalNodeHelper.IsAttributeTerminalNode(SubjectInfo.Title))
                {
                    // Same wording as an Attribute subject entity, chosen when the Title names an
                    // attribute terminal node.
                    return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} has set {1} {2} to {3}.",
                                                                    Owner.GetInitiator(wrapType),
                                                                    GetMandatoryTargetsSectionText(wrapType),
                                                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                    Magnitude.ToString());
                }

                StatisticKey statisticKey = TerminalNodeHelper.GetStatisticKey(SubjectInfo.Title);
                switch (statisticKey)
                {
                    case StatisticKey.Bond:
                    case StatisticKey.BondMaximum:
                        {
                            // Same fallback as the player version: a target that is not a
                            // character, or a character with no stored familiar, gets the generic
                            // familiar wording.
                            if (!(targetEntity is Character) || !_familiars.ContainsKey(((Character)targetEntity).Guid))
                            {
                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "Familiar’s {0} of {1} has been set to {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    TargetInfo.GetEffectSectionInfoText(wrapType),
                                    Magnitude.ToString());
                            }

                            var familiarTemplate = targetEntity as Character;
                            // Uses the familiar Guid from the snapshot, as the player version
                            // does.
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "{0}’s {1} has been set to {2}.",
                                FeedbackXmlHelper.WrapEntity(wrapType, _familiars[familiarTemplate.Guid]),
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                Magnitude.ToString());
                        }
                    case StatisticKey.DuelChallengerSecond:
                        {
                            // Unlike the player version there is no player-target split, so this
                            // always uses third-person wording.
                            Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist(Rival);
                            // If the rival is not the challenger, the subject now seconds the
                            // target. Otherwise the subject now seconds the rival.
                            if (duel.Challenger != Rival)
                            {

                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "{0} has agreed to be {1} second in the Duel against {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    GetMandatoryTargetsSectionText(wrapType),
                                    FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                            }

                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "{0} is now {1} Rival’s second.",
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                GetMandatoryTargetSectionText(wrapType));
                        }
                    case StatisticKey.DuelChallengedSecond:
                        {
                            // Same lookup for the challenged side, again without a player-target
                            // split.
                            Duel duel = Repository.Game.DuelSystem.GetDuelForDuelist(Rival);
                            // If the rival is not the challenged duelist, the subject seconds the
                            // target. Otherwise the subject seconds the rival.
                            if (duel.Challenged != Rival)
                            {

                                return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                    wrapType,
                                    "{0} has agreed to be {1} second in the Duel against {2}.",
                                    SubjectInfo.GetEffectSectionInfoText(wrapType),
                                    GetMandatoryTargetsSectionText(wrapType),
                                    FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid));
                            }

                            return FeedbackXmlHelper.GetWrappedTextWithArgs(
                                wrapType,
                                "{0} is now {1} Rival’s second.",
                                SubjectInfo.GetEffectSectionInfoText(wrapType),
                                GetMandatoryTargetSectionText(wrapType));
                        }
                    case StatisticKey.DuelCombatType:
                        // Uses the same stored duel type as the player version, so both sections
                        // report the same value.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "The Duel against {0} will be a {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            DuelType);
                    case StatisticKey.DuelHour:
                        // Uses the same recorded day offset as the player version.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "The Duel against {0} will begin {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            GetSetDuelHourFeedbackText());
                    case StatisticKey.DuelLocation:
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "The Duel against {0} will be held at {1}.",
                            FeedbackXmlHelper.WrapEntity(wrapType, RivalGuid),
                            SubjectInfo.GetEffectSectionInfoText(wrapType));
                    case StatisticKey.Gender:
                        // Fills the first slot with the targets section text and the second with
                        // the target section text. The new gender comes from the subject.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                            "{0} body has changed! {1} are now {2}!",
                            GetMandatoryTargetsSectionText(wrapType),
                            GetMandatoryTargetSectionText(wrapType),
                            SubjectInfo.GetEffectSectionInfoText(wrapType));
                    case StatisticKey.Range:
                        // As in the player version, Range outside combat breaks out of the switch
                        // and yields an empty string.
                        if (Repository.Game.CombatSystem.IsCombat)
                        {
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "The Range was set to {0}.",
                                                                            Repository.Game.CombatSystem.ConvertToRange(
                                                                                Magnitude).ToString());
                        }
                        break;
                    case StatisticKey.RelationshipLevel:
                    case StatisticKey.RelationshipMaximum:
                    case StatisticKey.RelationshipMinimum:
                        // TargetInfo must be a TwoEntitiesEffectSectionInfo here. The as cast
                        // yields null otherwise, and reading FirstEntity would then throw. When
                        // the pair's first entity is the player, the first entity's Guid is
                        // wrapped; otherwise the second entity's Guid is wrapped.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(
                            wrapType,
                            "{0} {1} with {2} has been set to {3}.",
                            GetMandatoryTargetsSectionText(wrapType),
                            SubjectInfo.GetEffectSectionInfoText(wrapType),
                            (TargetInfo as TwoEntitiesEffectSectionInfo).FirstEntity ==
                            Repository.Game.SystemObjects.Player
                                ? FeedbackXmlHelper.WrapEntity(
                                      wrapType,
                                      ((TwoEntitiesEffectSectionInfo) TargetInfo).FirstEntityGuid)
                                : FeedbackXmlHelper.WrapEntity(
                                      wrapType,
                                      ((TwoEntitiesEffectSectionInfo) TargetInfo).SecondEntityGuid),
                            Magnitude.ToString());
                    case StatisticKey.SkillLevel:
                    case StatisticKey.SkillLevelMaximum:
                    case StatisticKey.SkillLevelMinimum:
                    case StatisticKey.StudyLevel:
                        // Without a subject entity this case breaks and yields an empty string.
                        if (subjectEntity != null)
                        {
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} {1}{2} was set to {3}.",
                                                                            GetMandatoryTargetsSectionText(wrapType),
                                                                            SubjectInfo.GetEffectSectionInfoText(
                                                                                wrapType), SubjectInfo.Title, Magnitude.ToString());
                        }
                        break;
                    case StatisticKey.StressLevel:
                    case StatisticKey.StressMaximum:
                    case StatisticKey.StressMinimum:
                    case StatisticKey.Money:
                    case StatisticKey.ParentalApproval:
                        // Same key group as the player version, worded in the passive voice.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} {1} was set to {2}.",
                                                                        GetMandatoryTargetsSectionText(wrapType),
                                                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                        Magnitude.ToString());
                    case StatisticKey.Size:
                    case StatisticKey.Concealability:
                    case StatisticKey.Durability:
                    case StatisticKey.DurabilityMaximum:
                    case StatisticKey.Worth:
                    case StatisticKey.Duration:
                    case StatisticKey.VitalityLevel:
                    case StatisticKey.VitalityMaximum:
                        // Item and vitality keys share the passive sentence used by the group
                        // above.
                        return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} {1} was set to {2}.",
                                                                        GetMandatoryTargetsSectionText(wrapType),
                                                                        SubjectInfo.GetEffectSectionInfoText(wrapType),
                                                                        Magnitude.ToString());
                    case StatisticKey.Target:
                        // A Target key without a subject entity breaks and yields an empty string.
                        if (subjectEntity != null)
                        {
                            return FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                                                                            "{0} target has been set to {1}!",
                                                                            GetMandatoryTargetsSectionText(wrapType),
                                                                            SubjectInfo.GetEffectSectionInfoText(
                                                                                wrapType));
                        }
                        break;
                }
            }

            // Fallback when no subject type or statistic key produced a sentence.
            return string.Empty;
        }

        /// <summary>
        /// Turns the recorded DayOffset into the duel-hour phrase. For example, zero gives
        /// "immediately" and 3 gives "in 3 days".
        /// </summary>
        private string GetSetDuelHourFeedbackText()
        {
            // Only an offset of exactly zero gets the "immediately" wording. Every other value is
            // formatted as a day count.
            if (DayOffset == 0)
            {
                return "immediately";
            }
            return string.Format("in {0} days", DayOffset);
        }

        #endregion
    }
}
