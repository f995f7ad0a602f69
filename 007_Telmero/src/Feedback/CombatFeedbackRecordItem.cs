/*
 * Stores the outcome of a combat effect as a feedback record and turns it into battle sentences.
 * CreateExtandedInfo copies the winner's Guid from the combat effect, and the stream methods
 * persist it after the base record's data. The text methods read the two combatants from the
 * record's two-entity target info: the first entity is the initiator and the second is the rival,
 * unless the player is the second entity. An empty winner Guid means no winner, which is worded as
 * inconclusive.
 */
using System;
using Storage;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.Feedback
{
    public class CombatFeedbackRecordItem: EffectFeedbackRecordItem
    {
        private Guid _winner = Guid.Empty;

        public Guid WinnerGuid
        {
            get { return _winner; }
            set { _winner = value; }
        }

        /// <summary>
        /// The winner is looked up in the Repository on each read; only the Guid is stored.
        /// </summary>
        public PersistEntity Winner
        {
            get { return Repository.GetObject(WinnerGuid); }
        }
        
        /// <summary>
        /// The winner Guid is written after the base data, and LoadFromStream reads it back in that
        /// same order, so the two must stay in step.
        /// </summary>
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteGuid(_winner, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _winner = PersistEntitySerializer.ReadGuid(stream);
        }
        
        public override void CreateExtandedInfo(ICollectionFeedbackRecord record, EffectEx effectEx)
        {
            // If the combat effect has no winner, WinnerGuid stays Guid.Empty, and GetCombatResult
            // reports that as "but it was inconclusive".
            var combatEffect = effectEx as CombatEffectEx;
            if (combatEffect.Winner != null)
            {
                WinnerGuid = combatEffect.Winner.Guid;
            }   
        }

        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string section = base.GetFirstSectionEffectFeedbackText(wrapType);

            // When the player is a target the sentence is in the second person ("You met ...");
            // otherwise it names both combatants.
            if (IsPlayerTarget)
            {
                section += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                    "You met {0} in battle, {1}.",
                    GetCombatRival(wrapType), GetCombatResult());
            }
            else
            {
                section += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                   "{0} met {1} in battle, {2}.",
                   GetCombatInitiator(wrapType), GetCombatRival(wrapType), GetCombatResult());
            }
            return section;
        }

        /// <summary>
        /// The second section is always worded in the third person, whoever the player is.
        /// </summary>
        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string section = base.GetSecondSectionEffectFeedbackText(wrapType);

            section += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType,
                        "{0} met {1} in battle, {2}",
                        GetCombatInitiator(wrapType), GetCombatRival(wrapType),
                        GetCombatResult());
            
            return section;
        }

        private string GetCombatResult()
        {

            if (WinnerGuid == Guid.Empty)
            {
                return "but it was inconclusive";
            }

            // If the player is a target, the result is worded from the player's side. Otherwise it
            // is worded from the first target entity.
            if (TargetInfo.GetEntities().Contains(Repository.Game.SystemObjects.Player))
            {
                if (WinnerGuid == Repository.Game.SystemObjects.Player.Guid)
                    return "and have triumphed";
                else
                    return "but were defeated";
            }
            else
            {
                // This cast assumes the target was built as a two-entity section. Any other
                // section type throws InvalidCastException here.
                if (WinnerGuid == ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid)
                    return "and have triumphed";
                else
                    return "but were defeated";
            }
        }

        /// <summary>
        /// This uses the same two-entity cast as GetCombatResult. When the player is the second
        /// entity the rival shown is the first entity, so the player never sees themself named as
        /// the rival.
        /// </summary>
        private string GetCombatRival(FeedbackWrapTextType wrapType)
        {
            if(((TwoEntitiesEffectSectionInfo)TargetInfo).SecondEntityGuid==Repository.Game.SystemObjects.Player.Guid)
                return FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid);
            else
                return FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).SecondEntityGuid);
        }

        /// <summary>
        /// The initiator is always the first entity of the two-entity target info.
        /// </summary>
        private string GetCombatInitiator(FeedbackWrapTextType wrapType)
        {
            return FeedbackXmlHelper.WrapEntity(wrapType, ((TwoEntitiesEffectSectionInfo)TargetInfo).FirstEntityGuid);
        }
    }
}
