/*
 * Turns a clicked content-model object into a UI command sent through the shared
 * CommandDispatcher, with viewSource passed as the sender. Some objects open a dedicated view
 * (information, skill information, relations, familiar, clique) through a built command. The rest
 * show a short header-and-text popup through ShowShortInfo. Type tests run in a fixed order and
 * the first match wins, so NamedEntity, tested last, only gets objects that matched none of the
 * earlier tests. Unmatched types and null input send nothing.
 */
using System;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Attribute = ContentModel.Attribute;
using Telmero.Storage;

namespace Telmero.UI.Utilities
{
    public static class CommandHelper
    {
        public static void SendLinkCommand(IView viewSource, object dataObject)
        {
            // Stays null in every branch that shows a short popup or finds nothing to show, so the
            // final send is skipped for those.
            Command command = null;
            // A null object is ignored before any type test runs.
            if (dataObject == null) return;
            if (dataObject is ContentModel.AttributeType)
            {
                // The enum value's text serves both as the popup header and as the key for the
                // lore text lookup.
                var atype = (ContentModel.AttributeType)dataObject;
                ShowShortInfo(viewSource, atype.ToString(), Repository.Game.InformationSystem.GetNamedLoreText(atype.ToString()));
                return;
            }
            if (dataObject is Attribute)
            {
                // An attribute is shown by its Type, through a recursive call with the same source
                // view.
                var attrType = ((Attribute)dataObject).Type;
                SendLinkCommand(viewSource, attrType);
                return;
            }
            // These eight entity kinds all open the full information view, with the object itself
            // as the entity.
            if (dataObject is ContentModel.Ability ||
                dataObject is ContentModel.Pheme  ||
                dataObject is ContentModel.Spell || 
                dataObject is ContentModel.Action || 
                dataObject is ContentModel.ItemInstance ||
                dataObject is ContentModel.Character ||
                dataObject is ContentModel.Location ||
                dataObject is ContentModel.Instructor)
                command = new Command
                      {
                          CommandKey = CommandEnum.ShowInformation,
                          Param = new Views.Information.InformationParam
                                      {
                                          Entity = dataObject as ContentModel.PersistEntity
                                      }
                      };
            else if (dataObject is ContentModel.ItemAbility ||
                dataObject is ContentModel.ItemType)
            {
                // Item abilities and item types use their display name both as the header and as
                // the lore lookup key.
                var instance = dataObject as ContentModel.PersistEntity;
                ShowShortInfo(viewSource, instance.GameDisplayName,
                              Repository.Game.InformationSystem.GetNamedLoreText(instance.GameDisplayName));
                return;
            }
            else if (dataObject is ContentModel.MonsterType)
            {
                var monsterType = dataObject as ContentModel.MonsterType;
                // Monster types, and the spell types below, follow the same display-name lore
                // lookup as item types.
                ShowShortInfo(viewSource, monsterType.GameDisplayName, Repository.Game.InformationSystem.GetNamedLoreText(monsterType.GameDisplayName));
                return;
            }
            else if (dataObject is ContentModel.PhemeSpellType)
            {
                var phemeSpellType = dataObject as ContentModel.PhemeSpellType;
                ShowShortInfo(viewSource, phemeSpellType.GameDisplayName, Repository.Game.InformationSystem.GetNamedLoreText(phemeSpellType.GameDisplayName));
                return;
            }
            else if (dataObject is ContentModel.Relationship)
            {
                // A relationship opens the relations view for its first actor only.
                var rel = dataObject as ContentModel.Relationship;
                command = new Command
                {
                    CommandKey = CommandEnum.ShowRelations,
                    Param = new Views.Relations.RelationsParam
                    {
                        Actor = rel.FirstActor
                    }
                };
            }
            else if (dataObject is ContentModel.Familiar)
            {
                var familiar = dataObject as ContentModel.Familiar;
                // The familiar object itself is handed to the familiar view.
                command = new Command
                {
                    CommandKey = CommandEnum.ShowFamilar,
                    Param = new Views.Familar.FamilarParam
                    {
                        Familiar = familiar
                    }
                };
            }
            else if (dataObject is ContentModel.ActorSkill)
            {
                var actorSkill = dataObject as ContentModel.ActorSkill;
                // A skill entry with no underlying Skill produces no command, so the click does
                // nothing.
                if (actorSkill != null && actorSkill.Skill != null)
                    command = new Command
                                  {
                                      CommandKey = CommandEnum.ShowSkillInformation,
                                      Param = new Views.Information.InformationParam
                                                  {
                                                      Entity = actorSkill.Skill
                                                  }
                                  };
            }
            else if (dataObject is ContentModel.Skill)
            {
                var skill = dataObject as ContentModel.Skill;
                if (skill != null)
                    command = new Command
                                  {
                                      CommandKey = CommandEnum.ShowSkillInformation,
                                      Param = new Views.Information.InformationParam
                                                  {
                                                      Entity = skill
                                                  }
                                  };
            }
            else if (dataObject is ContentModel.Clique)
                command = new Command(CommandEnum.ShowClique, new Views.Clique.CliqueParam { Clique = (ContentModel.Clique) dataObject });
            else if(dataObject is ContentModel.Adventure)
            {
                var adventure = dataObject as ContentModel.Adventure;
                // Adventures show their Title as the popup body instead of a description or lore
                // text.
                ShowShortInfo(viewSource,adventure.GameDisplayName, adventure.Title);
                return;
            }
            else if (dataObject is ContentModel.Exit)
            {
                // Exits and investigations show their own Description rather than looking up lore
                // text.
                var exit = dataObject as ContentModel.Exit;
                ShowShortInfo(viewSource, exit.GameDisplayName, exit.Description);
                return;
            }
            else if (dataObject is ContentModel.Investigation)
            {
                var investigation = dataObject as ContentModel.Investigation;
                ShowShortInfo(viewSource, investigation.GameDisplayName, investigation.Description);
                return;
            }
            else if (dataObject is ContentModel.Clazz)
            {
                // This branch and the four after it have no return, but they leave command null,
                // so nothing more is sent.
                var clazz = (ContentModel.Clazz)dataObject;
                ShowShortInfo(viewSource, clazz.GameDisplayName, clazz.Description);
            }
            else if (dataObject is ContentModel .College)
            {
                var college = (ContentModel.College)dataObject;
                ShowShortInfo(viewSource, college.GameDisplayName, college.Description);
            }
            else if (dataObject is ContentModel .Constellation)
            {
                var constellation = (ContentModel.Constellation)dataObject;
                ShowShortInfo(viewSource, constellation.GameDisplayName, constellation.Description);

            }
            else if (dataObject is ContentModel.Emotion)
            {
                var emotion = (ContentModel.Emotion)dataObject;
                ShowShortInfo(viewSource, emotion.GameDisplayName, emotion.Description);
            }
            else if (dataObject is ContentModel.Catalog)
            {
                var catalog = (ContentModel.Catalog)dataObject;
                ShowShortInfo(viewSource, catalog.GameDisplayName, catalog.Description);

            } 
            else if (dataObject is ContentModel.NamedEntity)
            {
                // Unlike the earlier lore lookups, the key here is Name while the header is
                // GameDisplayName.
                var namedEntity = dataObject as ContentModel.NamedEntity;
                ShowShortInfo(viewSource, namedEntity.GameDisplayName,
                              Repository.Game.InformationSystem.GetNamedLoreText(namedEntity.Name));
                return;
            }
            
            
            // Only the dedicated-view branches leave a command here.
            if (command != null)
                (CommandDispatcher.Instance).SendCommand(viewSource, command);
        }

        /// <summary>
        /// Every short popup goes out as a ShowInformation command, the same key the full view
        /// uses. It differs only by carrying EntityInfoParam rather than InformationParam.
        /// </summary>
        private static void ShowShortInfo(IView viewSource, string header, string info)
        {
            var cmd = new Command
                          {
                              CommandKey = CommandEnum.ShowInformation,
                              Param = new Views.EntityInformation.EntityInfoParam
                                          {
                                              Header = header,
                                              Info = info
                                          }
                          };
            // The popup is sent with the caller's view as the source, just as the dedicated views
            // are.
            CommandDispatcher.Instance.SendCommand(viewSource, cmd);
        }
    }
    
}
