/*
 * Builds the XML and plain text that feedback screens show, and wraps text and entity references
 * in the tags those screens read. The public entry points each make a short-lived adapter around a
 * GeneralFeedbackInfo and ask it for a general report, a duel report or a spell sentence. The
 * adapter adds a root Feedback element and then appends sections in a fixed order. Each feedback
 * record writes its own sentences into the element it is given, through its first, second or third
 * section method. The static wrap helpers are what those records call to format their sentences
 * and entity links.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Storage;
using Telmero.Storage;
using Telmero.Wrappers;
using System.Linq;

namespace Telmero.Feedback
{
    public static class FeedbackXmlHelper
    {
        /// <summary>
        /// Holds one GeneralFeedbackInfo so that the section-building methods can share it during a
        /// single document build; the spell path uses only the record it is given.
        /// </summary>
        private class FeedbackXmlHelperAdapter
        {
            private readonly GeneralFeedbackInfo _info;

            public FeedbackXmlHelperAdapter(GeneralFeedbackInfo info)
            {
                _info = info;
            }
            /// <summary>
            /// Sections are appended in a fixed order: special, player, targeted, informed. The
            /// order of calls sets the order of the child elements under Feedback.
            /// </summary>
            public XmlDocument GetGeneralFeedbackXmlDocument()
            {
                XmlDocument resultDocument = new XmlDocument();

                XmlElement feedback = resultDocument.CreateElement("Feedback");
                resultDocument.AppendChild(feedback);
                
                AppendSpecialSection(resultDocument);

                AppendPlayerSection(resultDocument);

                AppendTargetedSection(resultDocument);
               
                AppendInformedSection(resultDocument);

                return resultDocument;
            }

            public XmlDocument GetDuelFeedbackXmlDocument()
            {
                XmlDocument resultDocument = new XmlDocument();

                XmlElement feedback = resultDocument.CreateElement("Feedback");
                resultDocument.AppendChild(feedback);

                AppendDuelPlayerSection(resultDocument);

                AppendDuelRivalSection(resultDocument);

                return resultDocument;
            }

            public string GetSpellFeedbackText(UseSpellFeedbackRecord record)
            {
                XmlDocument resultDocument = new XmlDocument();
                XmlElement spell = resultDocument.CreateElement("Spell");
                resultDocument.AppendChild(spell);
                // Sentences are worded from the player's side when the player cast the spell, and
                // from an observer's side otherwise.
                if (record.Initiator == Repository.Game.SystemObjects.Player)
                {
                    record.AppendFirstSectionFeedbackXml(FeedbackWrapTextType.Text, spell, false);
                }
                else
                {
                    record.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.Text, spell, false);
                }
                // InnerText returns the text content with any element markup left out, so the
                // caller gets plain text.
                return resultDocument.InnerText;
            }

            private void AppendPlayerSection(XmlDocument doc)
            {
                XmlElement player = doc.CreateElement("Player");
                doc.DocumentElement.AppendChild(player);
                var illnessActs = _info.PlayerActionsSection.OfType<IllnessFeedbackRecord>().ToList();

                // If every player action is an illness record and there is at least one, only the
                // first illness record is written, and the phase elements are left out. For
                // example, three illness records give one illness sentence. Adding one non-illness
                // record switches to the per-phase layout.
                if (illnessActs.Count == _info.PlayerActionsSection.Count && illnessActs.Count > 0)
                {
                    var record = illnessActs[0];
                    record.AppendFirstSectionFeedbackXml(FeedbackWrapTextType.TextTag, player, true);
                }
                else
                {
                    AppendPhase(doc, player, ContentModel.PhaseAM.Morning);
                    AppendPhase(doc, player, ContentModel.PhaseAM.Afternoon);
                    AppendPhase(doc, player, ContentModel.PhaseAM.Evening);
                }
            }

            private void AppendPhase(XmlDocument doc, XmlElement parentElement, ContentModel.PhaseAM phase)
            {
                // The element name is the phase's enum name, such as Morning, so renaming an enum
                // member changes the XML tag.
                XmlElement element = doc.CreateElement(phase.ToString());

                parentElement.AppendChild(element);

                foreach (FeedbackRecord record in _info.GetPlayerAction(phase))
                {
                    record.AppendFirstSectionFeedbackXml(FeedbackWrapTextType.TextTag, element, true);
                }
            }

            /// <summary>
            /// Suspension and reprimands get their own elements ahead of the player section.
            /// AppendTargetedSection leaves these same records out so that each one appears only
            /// once.
            /// </summary>
            private void AppendSpecialSection(XmlDocument doc)
            {
                // Only the first suspend record is shown, in a Suspended element; each reprimand
                // gets its own Reprimanded element.
                SuspendFeedbackRecord suspend = _info.TargetedActionsSection.OfType<SuspendFeedbackRecord>().FirstOrDefault();
                if (suspend != null)
                {
                    XmlElement suspended = doc.CreateElement("Suspended");
                    doc.DocumentElement.AppendChild(suspended);

                    suspend.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.Text, suspended, false);
                }

                var reprimands = _info.TargetedActionsSection.OfType<ReprimandFeedbackRecord>();
                foreach (var r in reprimands)
                {
                    XmlElement rep = doc.CreateElement("Reprimanded");
                    doc.DocumentElement.AppendChild(rep);
                    r.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.Text, rep, false);    
                }
            } 
            
            private void AppendTargetedSection(XmlDocument doc)
            {
                XmlElement targeted = doc.CreateElement("Targeted");
                doc.DocumentElement.AppendChild(targeted);
                var other = _info.TargetedActionsSection as IEnumerable<FeedbackRecord>;
                var suspend = _info.TargetedActionsSection.OfType<SuspendFeedbackRecord>().FirstOrDefault();
                if (suspend != null)
                {
                    // Only the first suspend record is excluded here, matching the single one
                    // shown in the special section. Except also returns each remaining record only
                    // once.
                    other = _info.TargetedActionsSection.Except(new[] { suspend });
                }
                IEnumerable<ReprimandFeedbackRecord> temp;
                if ((temp=_info.TargetedActionsSection.OfType<ReprimandFeedbackRecord>()).Count() > 0)
                {
                    other = other.Except(temp.OfType<FeedbackRecord>());
                }

                foreach (FeedbackRecord record in other)
                {
                        record.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.TextTag, targeted, true);
                }
            }

            private void AppendInformedSection(XmlDocument doc)
            {
                XmlElement informed = doc.CreateElement("Informed");
                doc.DocumentElement.AppendChild(informed);

                foreach (ContentModel.Character character in _info.InformedSectionMemebers)
                {
                    XmlElement characterElement = doc.CreateElement("Character");
                    XmlAttribute nameAtr = doc.CreateAttribute("Name");
                    // The Name attribute holds the character's Guid string, not a display name.
                    nameAtr.Value = character.Guid.ToString();
                    characterElement.Attributes.Append(nameAtr);

                    informed.AppendChild(characterElement);

                    List<FeedbackRecord> informedActs = _info.GetInformedAction(character.Guid);
                    List<IllnessFeedbackRecord> illnessActs = informedActs.OfType<IllnessFeedbackRecord>().ToList();

                    // This uses the same illness-only rule as the player section, applied to each
                    // informed character's actions through the third section.
                    if (illnessActs.Count == informedActs.Count && illnessActs.Count > 0)
                    {
                        var record = illnessActs[0];
                        record.AppendThirdSectionFeedbackXml(FeedbackWrapTextType.TextTag, characterElement, true);
                    }
                    else
                    {
                        foreach (FeedbackRecord record in informedActs)
                        {
                            record.AppendThirdSectionFeedbackXml(FeedbackWrapTextType.TextTag, characterElement, true);
                        }
                    }
                }
            }

            private void AppendDuelPlayerSection(XmlDocument doc)
            {
                XmlElement player = doc.CreateElement("Player");
                doc.DocumentElement.AppendChild(player);

                // A foreach with ActionEntityBaseFeedbackRecord as its element type casts each
                // record, so every record in these sections must be of that type or the loop
                // throws InvalidCastException.
                foreach (ActionEntityBaseFeedbackRecord record in _info.PlayerActionsSection)
                {
                    if (record.Initiator == Repository.Game.SystemObjects.Player)
                    {
                        record.AppendFirstSectionFeedbackXml(FeedbackWrapTextType.TextTag, player, false);
                    }
                    else
                    {
                        record.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.TextTag, player, false);
                    }
                }
            }

            private void AppendDuelRivalSection(XmlDocument doc)
            {
                XmlElement rival = doc.CreateElement("Rival");
                doc.DocumentElement.AppendChild(rival);

                foreach (ActionEntityBaseFeedbackRecord record in _info.InformedActionsSection)
                {
                    record.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.TextTag, rival, false);
                }

                // Targeted records that are also informed records are skipped, because the loop
                // above has already written them into Rival.
                List<FeedbackRecord> targetedRecords = _info.TargetedActionsSection.Except(_info.InformedActionsSection).ToList();

                foreach (ActionEntityBaseFeedbackRecord record in targetedRecords)
                {
                    record.AppendSecondSectionFeedbackXml(FeedbackWrapTextType.TextTag, rival, false);
                }
            }
        }

        public static XmlDocument GetGeneralFeedbackXmlDocument(GeneralFeedbackInfo info)
        {
            return new FeedbackXmlHelperAdapter(info).GetGeneralFeedbackXmlDocument();
        }

        public static XmlDocument GetDuelFeedbackXmlDocument(GeneralFeedbackInfo info)
        {
            return new FeedbackXmlHelperAdapter(info).GetDuelFeedbackXmlDocument();
        }

        public static string GetSpellFeedbackText(UseSpellFeedbackRecord record)
        {
            // The spell path does not read the adapter's info, so a null info is enough here.
            return new FeedbackXmlHelperAdapter(null).GetSpellFeedbackText(record);
        }

        public static string GetWrappedTextWithArgs(FeedbackWrapTextType wrapType, string formatString, params string[] args)
        {
            // The arguments are formatted into the string first, and then the whole sentence is
            // wrapped once with the chosen wrap type.
            return WrapText(wrapType,string.Format(formatString, args));
        }
        
        public static string WrapText(FeedbackWrapTextType wrapType, string text)
        {
            // Tag types wrap the text in an XML element for markup consumers. Plain types add a
            // line break and indentation instead: one space for Subtext and two for SubSubtext. An
            // unlisted type throws ArgumentOutOfRangeException.
            switch (wrapType)
            {
                case FeedbackWrapTextType.RedText:
                    return string.Format("<RedText>{0}</RedText>", text);
                case FeedbackWrapTextType.TextTag:
                    return string.Format("<Text>{0}</Text>", text);
                case FeedbackWrapTextType.SubtextTag:
                    return string.Format("<Subtext>{0}</Subtext>", text);
                case FeedbackWrapTextType.SubSubtextTag:
                    return string.Format("<SubSubtext>{0}</SubSubtext>", text);
                case FeedbackWrapTextType.Text:
                    return string.Format("{0}", text);
                case FeedbackWrapTextType.Subtext:
                    return string.Format("\n {0}", text);
                case FeedbackWrapTextType.SubSubtext:
                    return string.Format("\n  {0}", text);
                default:
                    throw new ArgumentOutOfRangeException("wrapType");
            }
        }

        public static string WrapEntity(FeedbackWrapTextType wrapType, Guid guid)
        {
            // An empty Guid gives an empty string for every wrap type.
            if (guid == Guid.Empty)
            {
                return string.Empty;
            }

            // The tag wrap types produce a Link element that carries the raw Guid. The plain types
            // resolve the Guid through the Repository to its display name, and give an empty
            // string if nothing is found.
            if (wrapType == FeedbackWrapTextType.TextTag ||
                wrapType == FeedbackWrapTextType.SubtextTag ||
                wrapType == FeedbackWrapTextType.SubSubtextTag)
            {
                return string.Format("<Link>{0}</Link>", guid);
            }
            else
            {
                var e = Repository.GetObject(guid); 
                if(e != null)
                    return e.GameDisplayName;
                
                return string.Empty;
            }
        }

        public static string WrapEntities(FeedbackWrapTextType wrapType, List<Guid> guidList)
        {
            string result = string.Empty;
            foreach (Guid g in guidList)
            {
                result += string.Format("{0}, ", WrapEntity(wrapType, g));
            }
            if (guidList.Count > 0)
            {
                // Each entity is followed by ", ", and the last separator is cut off. Two entities
                // A and B give "A, B, ", which becomes "A, B". An empty list returns the empty
                // string as it is.
                return result.Remove(result.LastIndexOf(", "));
            }
            return result;
        }

        public static string WrapVisualization(Guid guid)
        {
            // An empty Guid gives an empty Image element, so the markup keeps the same shape
            // either way.
            if (guid != Guid.Empty)
                return string.Format("<Image>{0}</Image>", guid);
            else
                return string.Format("<Image/>");
        }
    }
}
