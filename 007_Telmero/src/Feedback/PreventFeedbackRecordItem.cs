/*
 * Builds prevent-effect feedback. The first section is a first-person sentence for the one who did
 * the preventing. The second section names the initiator for the target that was prevented. Both
 * take their from-clause from GetPreventSubject, which turns the subject section's title and first
 * entity into a phrase, mostly shaped by WrapUsingYour.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Telmero.Inventory;
using Telmero.Resolving;
using Telmero.Storage;

namespace Telmero.Feedback
{
    public class PreventFeedbackRecordItem : EffectFeedbackRecordItem
    {
        public override string GetFirstSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetFirstSectionEffectFeedbackText(wrapType);

            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "You prevented {0} from {1}."
                , GetMandatoryTargetSectionText(wrapType)
                , GetPreventSubject(wrapType));

            return text;
        }

        public override string GetSecondSectionEffectFeedbackText(FeedbackWrapTextType wrapType)
        {
            string text = base.GetSecondSectionEffectFeedbackText(wrapType);

            text += FeedbackXmlHelper.GetWrappedTextWithArgs(wrapType, "{0} have been prevented from {1} by {2}!",
                        GetMandatoryTargetSectionText(wrapType),
                        GetPreventSubject(wrapType),
                        Owner.GetInitiator(wrapType));

            return text;
        }

        private string GetPreventSubject(FeedbackWrapTextType wrapType)
        {
            // Only the first subject entity is used. With none, entity stays null and every type
            // test below fails, leaving only the cases that depend on the title alone.
            PersistEntity entity = null;
            List<PersistEntity> entityList = SubjectInfo.GetEntities();
            if (entityList.Count > 0)
                entity = entityList[0];

            if (!String.IsNullOrEmpty(SubjectInfo.Title))
            {
                // Effect terminal titles are handled before the switch: a title T gives " using
                // your T Effect".
                if (TerminalNodeHelper.IsEffectTerminalNode(SubjectInfo.Title))
                {
                    return WrapUsingYour(String.Format("{0} Effect", SubjectInfo.Title));
                }

                // Most titles accept either a single entity, which is wrapped as a link by its
                // Guid, or a category entity, which is shown by display name with a plural noun.
                // For example, title Spell with a SpellType named Fire gives " using your Fire
                // Spells". A title whose entity matches neither breaks out to the empty string.
                switch (SubjectInfo.Title)
                {
                    case "Ability":
                        if (entity is ContentModel.Ability)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        else if (entity is ContentModel.ActionType)
                            return WrapUsingYour(String.Format("{0} Abilities", entity.DisplayName));
                        break;
                    case "Action":
                        if (entity is ContentModel.Action)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        else if (entity is ContentModel.ActionType)
                            return WrapUsingYour(String.Format("{0} Actions", entity.DisplayName));
                        break;
                    case "Clique":
                    case "Familiar":
                        if (entity is ContentModel.Clique)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        break;
                    case "Control":
                        // Control, Movement and Stress need no entity. Control is the only one of
                        // them not phrased with "using your".
                        return String.Format("being Controlled");
                    case "Item":
                        if (entity is ContentModel.Item || entity is ContentModel.ItemInstance)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        else if (entity is ContentModel.ItemType)
                            return WrapUsingYour(String.Format("{0} Items", entity.DisplayName));
                        break;
                    case "Location":
                        // A location reads as visiting the place rather than using it.
                        if (entity is ContentModel.Location)
                            return String.Format("visiting {0}", FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        break;
                    case "Movement":
                        return WrapUsingYour("Movement");
                    case "Pheme":
                        if (entity is ContentModel.Pheme)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        else if (entity is ContentModel.SpellType)
                            return WrapUsingYour(String.Format("{0} Phemes", entity.DisplayName));
                        break;
                    case "Spell":
                        if (entity is ContentModel.Spell)
                            return WrapUsingYour(FeedbackXmlHelper.WrapEntity(wrapType, entity.Guid));
                        else if (entity is ContentModel.SpellType)
                            return WrapUsingYour(String.Format("{0} Spells", entity.DisplayName));
                        break;
                    case "Stress":
                        return WrapUsingYour("Stress");
                }
            }

            // Unknown, empty or null titles, and titles whose entity did not match, produce an
            // empty phrase.
            return String.Empty;
        }

        private string WrapUsingYour(string str)
        {
            // The leading space lets the phrase follow other text without a separator being added.
            return string.Format(" using your {0}", str);
        }
    }
}
