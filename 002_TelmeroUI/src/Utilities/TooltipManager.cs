/*
 * Builds FlowDocument tooltips for the UI: skill-level and attribute details, the actions in a
 * schedule slot's three phases, and an adventure with its earlier adventures. GetSkillLevelInfo
 * and GetAttributeInfo first store in _conditions the additive-modifier and establish effect
 * conditions for a statistic. AddSpells, AddAbilities and AddActions then filter those conditions
 * by source entity type into tables. Because of this, _conditions must be set before those helpers
 * run, and each call replaces it. Cell text is styled through a resource dictionary that is loaded
 * once and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Telmero.Common.View;
using Telmero.Effects;
using Telmero.Rimbal;
using Telmero.Scheduler;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using System.Windows.Controls;
using System.Windows;

namespace Telmero.UI.Utilities
{
    using Ability = ContentModel.Ability;
    using EffectCondition = Telmero.Effects.EffectCondition;
    public class TooltipManager
    {
        /// <summary>
        /// Row data for one spell, ability or action: the entity that carries an effect, the
        /// effect's magnitude, and the entity's duration.
        /// </summary>
        private class EntityInfo
        {
            public string GameDisplayName
            {
                get 
                {
                    if (Entity != null)
                        return Entity.GameDisplayName;
                    // Fallback text when no entity is set, so a row still gets a name.
                    return "Something thing";
                }
            }
            public PersistEntity Entity { get; set; }
            public int Magnitude { get; set; }
            public int Duration { get; set; }
        }

        /// <summary>
        /// Deferred query of the effect conditions for the statistic requested last. GetEntities
        /// enumerates it again each time the tables are built.
        /// </summary>
        private IEnumerable<EffectCondition> _conditions;
        /// <summary>
        /// Static, so FindResource loads the dictionary once and all instances share it.
        /// </summary>
        private static ResourceDictionary _resources;
        
        public FlowDocument GetSkillLevelInfo(ActorSkill actorSkill)
        {
            // The player is used only to look up the ActorSkills of child skills below.
            var player = Repository.Game.SystemObjects.Player;
            var helper = new StatisticEffectsHelper();

            _conditions = helper.EnumerateEffectsConditions(actorSkill, StatisticKey.SkillLevel, EffectType.AdditiveModifier)
                .Concat(helper.EnumerateEffectsConditions(actorSkill, StatisticKey.SkillLevel, EffectType.Establish));
            // For a parent skill, any condition that also appears among the player's child-skill
            // conditions is removed. The parent tooltip then lists only the remaining effects.
            IEnumerable<EffectCondition> playerConditions = new List<EffectCondition>();
            if (actorSkill.Skill.IsParent)
            {
                ActorSkill childActorSkill;
                foreach (var childSkill in actorSkill.Skill.ChildSkills)
                {
                    // Child skills the player has no ActorSkill for return null and are skipped.
                    childActorSkill = Repository.Game.SkillSystem.GetActorSkill(player, childSkill);
                    if (childActorSkill != null)
                    {
                        playerConditions = playerConditions.Concat(
                            helper.EnumerateEffectsConditions(childActorSkill, StatisticKey.SkillLevel, EffectType.AdditiveModifier)
                            .Concat(helper.EnumerateEffectsConditions(childActorSkill, StatisticKey.SkillLevel, EffectType.Establish)));
                    }
                }
                // Except uses the conditions' default equality and also removes duplicates from
                // the result.
                _conditions = _conditions.Except(playerConditions);
            }
            var documentHelper = new FlowDocumentHelper(new FlowDocument(), null);

            var maximum = Repository.Game.StatisticSystem.GetEntityStatistic(actorSkill).
                GetValue(StatisticKey.SkillLevelMaximum);
            // A parent skill shows CalculateParentMaximum instead of the SkillLevelMaximum value
            // read just above.
            if (actorSkill.Skill.IsParent)
                maximum = actorSkill.CalculateParentMaximum();
            documentHelper.AddBodyText(String.Format("Skill Maximum: {0}.", maximum));
            if (!actorSkill.Skill.IsParent)
            {
                var level = Repository.Game.SkillSystem.GetActorSkillBaseLevel(actorSkill);
                // Level 10 counts as capped even when the statistic maximum is higher. For
                // example, level 10 with maximum 12 shows "Skill Level at Maximum", while level 7
                // with maximum 12 shows the step count toward the next level.
                if (level == 10 || level == maximum)
                    documentHelper.AddBodyText("Skill Level at Maximum");
                else
                {
                    var points = Repository.Game.StatisticSystem.GetEntityValue(actorSkill, StatisticKey.SkillStep);
                    var total = Repository.Game.SkillSystem.GetNextLevelStepNumber(actorSkill);
                    documentHelper.AddBodyText(String.Format("Needed for next level: {0} of {1}", points, total));
                }
            }
            AddEmotions(actorSkill, documentHelper);
            // Sections follow in the order spells, abilities, actions, and each one is omitted
            // when it has no rows.
            AddSpells(documentHelper);
            AddAbilities(documentHelper);
            AddActions(documentHelper);

            return documentHelper.Document;
        }

        public FlowDocument GetAttributeInfo(StatisticKey key)
        {
            var player = Repository.Game.SystemObjects.Player;
            var helper = new StatisticEffectsHelper();

            // Unlike the skill tooltip, these conditions are read from the player entity itself,
            // for the given statistic key.
            _conditions = helper.EnumerateEffectsConditions(player, key, EffectType.AdditiveModifier)
                .Concat(helper.EnumerateEffectsConditions(player, key, EffectType.Establish));

            var documentHelper = new FlowDocumentHelper(new FlowDocument(), null);

            // Only vitality gets an extra summary line with its current and maximum values.
            if(key == StatisticKey.VitalityLevel)
            {
                var statistic = Repository.Game.StatisticSystem.GetEntityStatistic(player);
                var maximum = statistic.GetValue(StatisticKey.VitalityMaximum);
                var vitality = statistic.GetValue(StatisticKey.VitalityLevel);
                documentHelper.AddBodyText(String.Format("Your current Vitality is {0}. Your Vitality Maximum is {1}.", vitality, maximum));
            }
            AddSpells(documentHelper);
            AddAbilities(documentHelper);
            AddActions(documentHelper);

            return documentHelper.Document;
        }

        /// <summary>
        /// Three columns: the name column with a default GridLength, then 40 for magnitude and 80
        /// for duration, in the same order in which AddRow adds its cells.
        /// </summary>
        private Table CreateTable(TableRowGroup tblRowGrp)
        {
            return new Table
            {
                Columns = 
                {
                    new TableColumn{Width = new GridLength()},
                    new TableColumn {Width = new GridLength(40)},
                    new TableColumn {Width = new GridLength(80)},
                },
                RowGroups = { tblRowGrp }
            };
        }

        private void AddActions(FlowDocumentHelper documentHelper)
        {
            var entites = GetEntities<ContentModel.Action>();

            // Count() runs the deferred filter once here, and the loop below runs it again,
            // including CreateEntityInfo.
            if (entites.Count() == 0)
                return;
 
            documentHelper.AddHeader("Actions:").TextAlignment = System.Windows.TextAlignment.Left;
            var tblRowGrp = new TableRowGroup();
            foreach (var p in entites)
            {
                AddRow(tblRowGrp, p.GameDisplayName, p.Magnitude, p.Duration);
            }
            documentHelper.Document.Blocks.Add(CreateTable(tblRowGrp));
        }
        
        private IEnumerable<EntityInfo> GetEntities<T>()
            where T: ContentModel.ActionEntityBase
        {
            // Keeps only conditions whose originating entity, reached through the condition's
            // context chain, is of type T.
            var conditions = _conditions.Where(p => p.ParentCondition.Context.ParentContext.CompiledContext.Entity is T);
            // Durations of 1 or 2 are dropped. A duration of 0 or one of 3 and above is kept; for
            // example, 3 is listed and 2 is not.
            var infos = conditions.Select(p => CreateEntityInfo(p)).Where(p => p.Duration == 0 || p.Duration > 2);
            return infos;
        }

        private EntityInfo CreateEntityInfo(EffectCondition condition)
        {
            var result = new EntityInfo
            {
                Magnitude = condition.Effect.Effect.Magnitude,
                Entity = condition.ParentCondition.Context.ParentContext.CompiledContext.Entity,
            };
            // Only ActionEntityBase entities carry a duration; for any other entity, Duration
            // stays 0.
            if (result.Entity is ActionEntityBase)
                result.Duration = ((ActionEntityBase)(result.Entity)).Duration;

            return result;
        }

        private void AddRow(TableRowGroup tblRowGrp, string entityName, int magnitude, int duration)
        {
            TableCell cell = new TableCell();
            TableCell cellDur = new TableCell();
            TableCell cellMag = new TableCell();
            string magStr = string.Empty;
            // A zero magnitude leaves the cell blank; otherwise the sign is written out, so 3
            // gives "+3" and -2 gives "-2".
            if (magnitude != 0)
                magStr = String.Format("{0}{1}", magnitude > 0 ? "+" : "-", Math.Abs(magnitude));
            cellMag.Blocks.Add(CreateParagraph(magStr));
            cell.Blocks.Add(CreateParagraph(entityName));
            // A duration of 0 or less leaves the duration cell empty, but the cell is still added
            // so the columns stay aligned.
            if (duration > 0)
                cellDur.Blocks.Add(CreateParagraph(ConvertToDurationString(duration)));
            var row = new TableRow();
            row.Cells.Add(cell);
            row.Cells.Add(cellMag);
            row.Cells.Add(cellDur);

            tblRowGrp.Rows.Add(row);
        }

        private string ConvertToDurationString(int duration)
        {
            if (duration == 0)
                return string.Empty;

            // Converts a duration into days: 1 to 3 gives 1 Day, and each further 6 adds a day.
            // For example, 10 passes 3 (prev 9, days 2) and then 9 (prev 15, days 3), giving "3
            // Days".
            int prev = 3;
            int days = 1;
            while(duration > prev)
            {
                prev += 6;
                days++;
            }
            return String.Format("{0} {1}", days, days == 1 ? "Day" : "Days");
        }

        private Block CreateParagraph(string text)
        {
            var paragraph = new Paragraph();
            // The label style comes from the shared dictionary, and the top margin of -2 pulls the
            // text up inside each paragraph.
            var block = new TextBlock
                            {
                                Style = ((Style)FindResource("TooltipControlLabelStyle")),
                                Text = text,
                                Margin = new Thickness() { Top = -2 }
                            };
            paragraph.Inlines.Add(block);
                        
            return paragraph;
        }

        private void AddEmotions(ActorSkill actorSkill, FlowDocumentHelper documentHelper)
        {
        }

        private void AddSpells(FlowDocumentHelper documentHelper)
        {
            var entites = GetEntities<Spell>();

            if (entites.Count() == 0)
                return;

            documentHelper.AddHeader("Spells:").TextAlignment = System.Windows.TextAlignment.Left;
            var tblRowGrp = new TableRowGroup();
            foreach (var p in entites)
            {
                AddRow(tblRowGrp, p.GameDisplayName, p.Magnitude, p.Duration);
            }
            documentHelper.Document.Blocks.Add(CreateTable(tblRowGrp));
        }

        private void AddAbilities(FlowDocumentHelper documentHelper)
        {
            var entites = GetEntities<Ability>();

            if (entites.Count() == 0)
                return;

            documentHelper.AddHeader("Abilities:").TextAlignment = System.Windows.TextAlignment.Left;

            var tblRowGrp = new TableRowGroup();
            foreach (var p in entites)
            {
                AddRow(tblRowGrp, p.GameDisplayName, p.Magnitude, p.Duration);
            }
            documentHelper.Document.Blocks.Add(CreateTable(tblRowGrp));
        }

        /// <summary>
        /// Loads RightPanel.xaml from the Telmero.UI assembly on first use. The ResourceDictionary
        /// indexer returns null for an unknown key, so an unknown key gives CreateParagraph a null
        /// Style.
        /// </summary>
        private object FindResource(object resourceKey)
        {
            if (_resources == null)
                _resources = new ResourceDictionary
                {
                    Source = new Uri("Telmero.UI;component/Dictionaries/RightPanel.xaml", UriKind.Relative)
                };
            return _resources[resourceKey];
        }

        public FlowDocument GetSlotInfo(Slot slot)
        {
            // A null slot yields no document at all rather than an empty one.
            if (slot == null) 
                return null;
            
            var result = new FlowDocumentHelper(new FlowDocument(), null);

            // Morning, afternoon and evening are always listed in that order, each under its own
            // header.
            result.AddHeader("Morning:").TextAlignment = System.Windows.TextAlignment.Left;
            result.Document.Blocks.Add(CreatePhaseInfo(slot.MorningPhaseSlotItem));
            result.AddHeader("Afternoon:").TextAlignment = System.Windows.TextAlignment.Left;
            result.Document.Blocks.Add(CreatePhaseInfo(slot.AfternoonPhaseSlotItem));
            result.AddHeader("Evening:").TextAlignment = System.Windows.TextAlignment.Left;
            result.Document.Blocks.Add(CreatePhaseInfo(slot.EveningPhaseSlotItem));

            return result.Document;
        }

        private Block CreatePhaseInfo(PhaseSlotItem phaseSlotItem)
        {
            // A phase with no item, or an item with no action, shows "None:".
            if (phaseSlotItem == null || phaseSlotItem.Action == null)
                return CreateParagraph("None:");
            
            // When a use-ability-or-spell action targets a spell, the tooltip shows the spell's
            // name; otherwise it shows the action's own name.
            var action = phaseSlotItem.Action as Wrappers.ActionEx;
            var uesAbilitySpell = action as Wrappers.SpecialActionUseAbilitySpellEx;
            if (uesAbilitySpell != null && uesAbilitySpell.UseEntityWrapper is Wrappers.SpellEx)
            {
                var spell = uesAbilitySpell.UseEntityWrapper as Wrappers.SpellEx;
                return CreateParagraph(spell.ActionEntity.GameDisplayName);
            }
            return CreateParagraph(action.Action.GameDisplayName);
        }

        public FlowDocument GetAdventureStack(Adventure adventure)
        {
            var result = new FlowDocumentHelper(new FlowDocument(), null);

            result.AddHeader("Current Adventure:").TextAlignment = System.Windows.TextAlignment.Left;
            result.Document.Blocks.Add(CreateParagraph(adventure.GameDisplayName));
            
            List<Adventure> adventures;
            // AdventureStack maps an adventure to its earlier adventures. The "Past Adventures"
            // section appears only when an entry exists and holds at least one adventure.
            if(Repository.Game.StorySystem.AdventureStack.TryGetValue(adventure, out adventures))
            {
                if (adventures.Count > 0)
                {
                    result.AddHeader("Past Adventures:").TextAlignment = System.Windows.TextAlignment.Left;
                    var tblRowGrp = new TableRowGroup();
                    foreach (var p in adventures)
                    {
                        AddAdventureRow(tblRowGrp, p.GameDisplayName);
                    }
                    result.Document.Blocks.Add(CreateAdventureTableTable(tblRowGrp));
                }
            }
            return result.Document;
        }

        /// <summary>
        /// Two columns: a 10-wide first column, which AddAdventureRow leaves empty, and the name
        /// column.
        /// </summary>
        private Block CreateAdventureTableTable(TableRowGroup tblRowGrp)
        {
            return new Table
            {
                Columns = 
                {
                    new TableColumn {Width = new GridLength(10)},
                    new TableColumn{Width = new GridLength()}
                },
                RowGroups = { tblRowGrp }
            };
        }

        private void AddAdventureRow(TableRowGroup tblRowGrp, string entityName)
        {
            TableCell cell = new TableCell();
            TableCell cell2 = new TableCell();
 
            var row = new TableRow();
            row.Cells.Add(cell);
            row.Cells.Add(cell2);
            cell2.Blocks.Add(CreateParagraph(entityName));
            tblRowGrp.Rows.Add(row);
        }
    }
}
