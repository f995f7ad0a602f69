/*
 * Links familiars to characters and drives their Bond skill. Initialize looks up the Bond skill
 * once in the root database and keeps it in _bond, which is also saved and loaded. AddFamiliar
 * uses _bond to reveal Bond and its child skills to a new owner, strips the familiar's existing
 * bond skill entries, then hands the familiar to SkillSystem for set-up. The Bond level and
 * maximum methods find the Bond ActorSkill of a character's familiar and forward to SkillSystem.
 * GetAIOptions lists the familiar's actions and abilities that are not currently in use.
 */
using System;
using System.Collections.Generic;
using Telmero.Storage;
using Common;
using ContentModel;
using Telmero.Objects;
using Telmero.Common.Commands;
using Action = ContentModel.Action;

namespace Telmero.GameSystems
{
    using Ability = ContentModel.Ability;
    [Serializable]
    public class FamiliarSystem : BaseSystem
    {
        private Skill _bond;

        public Skill Bond
        {
            get { return _bond; }
        }

        public override void Initialize()
        {
            // Takes the first Skill whose SkillType is Bond; AddFamiliar and RemoveBondSkills read
            // its ChildSkills, so they rely on such a skill existing in the content.
            _bond = Repository.Game.RootDB.FindObject<Skill>(entity => ((Skill)entity).SkillType == SkillType.Bond);
        }

        public void InitializeFamiliar(Familiar familiar)
        {
            Repository.Game.StatisticSystem.InitializeVitality(familiar);
            Repository.Game.SkillSystem.InitializeFamiliar(familiar);
        }

        public ActorSkill GetBondSkill(Familiar familiar)
        {
            return Repository.Game.SkillSystem.GetActorSkill(familiar, Bond);
        }

        public int GetBondSkillLevel(Familiar familiar)
        {
            return Repository.Game.SkillSystem.GetActorSkillLevel(familiar, Bond);
        }

        public void IllnessRecovery()
        {
            // Clears illness on every Familiar in the repository at once, whatever its owner.
            foreach (Familiar familiar in Repository.GetList(typeof(Familiar)))
            {
                IllnessRecovery(familiar);
            }
        }

        public void IllnessRecovery(Familiar familiar)
        {
            familiar.IsIll = false;
        }

        public void AddFamiliar(Familiar familiar, Character character)
        {
            AddFamiliar(familiar, character, true);
        }
        
        public void AddFamiliar(Familiar familiar, Character character, bool needRename)
        {
            // A null familiar or character makes the call a no-op, leaving every existing link
            // untouched.
            if (familiar == null || character == null)
            {
                return;
            }

            // The old owner is unlinked before the new owner's familiar is checked. If the
            // familiar is being re-added to its current owner, this sets character.Familiar to
            // null, so the destroy step below does not destroy the familiar being added.
            if (familiar.Character != null)
            {
                familiar.Character.Familiar = null;
            }

            familiar.Character = character;

            // A character keeps one familiar: a different one already assigned is destroyed in
            // RootDB and its back-reference to the character is cleared.
            if (character.Familiar != null)
            {
                Repository.Game.RootDB.DestroyObject(character.Familiar);
                character.Familiar.Character = null;
            }

            if (needRename)
            {
                character.Familiar = familiar;
                // The player names the familiar in the familiar name confirmation, which writes
                // the name back into the same param.
                if (character == Repository.Game.SystemObjects.Player)
                {
                    var inOutParam = new CommandParam();
                    inOutParam.SetValue(CommandParam.FamilarNameKey, familiar.Name);
                    CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ShowFamilarNameConfirmation, inOutParam));
                    // The name is read back right after SendCommand returns, so it reflects the
                    // confirmation only if the command is handled before that call returns.
                    familiar.Name = inOutParam.GetStringValue(CommandParam.FamilarNameKey);
                }
            }
            else
            {
                character.SetFamiliarWithoutRename(familiar);
            }

            // Reveals the familiar, the Bond skill and each child bond skill to the new owner;
            // existing non-None levels are left alone.
            InformationSystem informationSystem = Repository.Game.InformationSystem;
            informationSystem.SetInformationLevel(character, familiar);
            if (informationSystem.GetInformationLevel(character, _bond) == InformationLevel.None)
            {
                informationSystem.SetInformationLevel(character, _bond);
            }
            foreach (Skill bondSkill in _bond.ChildSkills)
            {
                if (informationSystem.GetInformationLevel(character, bondSkill) == InformationLevel.None)
                {
                    informationSystem.SetInformationLevel(character, bondSkill);
                }
            }
            
            // Bond skill entries are removed before SkillSystem.InitializeFamiliar runs, so any
            // Bond skill values the familiar already held are gone when that set-up starts.
            RemoveBondSkills(familiar);

            Repository.Game.SkillSystem.InitializeFamiliar(familiar);
        }

        public SystemExecutionResult ExpandBondSkillMaximum(PersistEntity initiator, Character character, int levels)
        {
            // This method and the four after it act on the Bond ActorSkill of character.Familiar,
            // as found by GetBondSkill, and return SkillSystem's result unchanged.
            return Repository.Game.SkillSystem.ExpandMaximum(initiator, GetBondSkill(character.Familiar), levels);
        }

        public SystemExecutionResult IncreaseBondSkillLevel(PersistEntity initiator, Character character, int levels, Statistic.ExistenceCondition condition, Wrappers.IPerksEffectsWrapper perksEffectsWrapper)
        {
            return Repository.Game.SkillSystem.IncreaseLevel(initiator, GetBondSkill(character.Familiar), levels, condition, perksEffectsWrapper);
        }

        public SystemExecutionResult IncreaseBondSkillMaximum(PersistEntity initiator, Character character, int levels, Statistic.ExistenceCondition condition)
        {
            return Repository.Game.SkillSystem.IncreaseMaximum(initiator, GetBondSkill(character.Familiar), levels, condition);
        }

        public SystemExecutionResult SetBondSkillLevel(PersistEntity initiator, Character character, int level, Statistic.ExistenceCondition condition, Wrappers.IPerksEffectsWrapper perksEffectsWrapper)
        {
            return Repository.Game.SkillSystem.SetLevel(initiator, GetBondSkill(character.Familiar), level, condition, perksEffectsWrapper);
        }

        public SystemExecutionResult SetBondSkillMaximum(PersistEntity initiator, Character character, int level, Statistic.ExistenceCondition condition)
        {
            return Repository.Game.SkillSystem.SetMaximum(initiator, GetBondSkill(character.Familiar), level, condition);
        }

        public List<PersistEntity> GetAIOptions(Familiar familiar)
        {
            var options = new List<PersistEntity>();

            var actions = Repository.Game.StatisticSystem.GetEntityStatistic(familiar).GetValues(Statistic.StatisticKey.Actions);
            // Walks backward so RemoveAt does not shift the next unvisited entry; a forward loop
            // would skip the element after each removal. Values are cast to Action, so every entry
            // under Actions must be one.
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                if (Repository.Game.ActionSystem.IsActionInUse(familiar, (Action)actions[i]))
                {
                    actions.RemoveAt(i);
                }
            }
            // The result lists remaining actions first, then remaining abilities.
            options.AddRange(actions);

            var abilities = Repository.Game.StatisticSystem.GetEntityStatistic(familiar).GetValues(Statistic.StatisticKey.Abilities);
            for (int i = abilities.Count - 1; i >= 0; i--)
            {
                if (Repository.Game.AbilitySystem.IsAbilityInUse(familiar, (Ability)abilities[i]))
                {
                    abilities.RemoveAt(i);
                }
            }
            options.AddRange(abilities);

            return options;
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            // _bond is written after the base data, and LoadFromStream reads it back from the same
            // position.
            PersistEntitySerializer.WritePersistEntity(_bond, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _bond = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
        }

        private void RemoveBondSkills(Familiar familiar)
        {
            if (familiar == null)
            {
                return;
            }

            Statistic.EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic(familiar);
            ActorSkill skill = GetBondSkill(familiar);

            // Child Bond skills are removed only when the familiar has the parent Bond ActorSkill;
            // without it, no Skills entry is touched.
            if (skill != null)
            {
                statistic.RemoveValue(Statistic.StatisticKey.Skills, skill);
                foreach (var bondSkill in Repository.Game.FamiliarSystem.Bond.ChildSkills)
                {
                    skill = Repository.Game.SkillSystem.GetActorSkill(familiar, bondSkill);
                    if (skill != null)
                    {
                        statistic.RemoveValue(Statistic.StatisticKey.Skills, skill);
                    }
                }
            }
        }
    }
}
