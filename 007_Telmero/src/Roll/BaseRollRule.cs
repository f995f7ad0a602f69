/*
 * Computes a randomised roll for an owner from one attribute and one skill, and persists the
 * owner, the skill and the attribute. Calculate doubles the owner's attribute value to set the top
 * of a random range that starts at 1, and the last maximize and minimize effects can narrow that
 * range. It then adds a skill level, raised to half of the best research skill when that is
 * higher. Team owners are read from the team itself; other attributed actors go through the
 * statistic and skill systems or a caller-supplied skill lookup. The effect lists are created
 * lazily and are not saved.
 */
using Telmero.GameSystems;
using Telmero.Rimbal;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Telmero.Roll
{
    /// <summary>
    /// Базовое правило перебросов
    /// </summary>
    [Serializable]
    public class BaseRollRule : PersistEntity {
        #region Поля и свойства
        private PersistEntity _rollOwner;
        private Skill _skill;
        private AttributeType _attribute;
        /// <summary>
        /// Only the last entry of each list affects a roll.
        /// </summary>
        private List<ModifyEffect> _maximizeEffects;
        private List<ModifyEffect> _minimizeEffects;

        /// <summary>
        /// Объект владелец данного правила перебросов
        /// </summary>
        public virtual PersistEntity RollOwner {
            get { return _rollOwner; }
            set { _rollOwner = value; }
        }
        /// <summary>
        /// Навык броска 
        /// </summary>
        public virtual Skill Skill {
            get { return _skill; }
            set { _skill = value; }
        }
        /// <summary>
        /// Аттрибут по которому производится бросок
        /// </summary>
        public virtual AttributeType Attribute {
            get { return _attribute; }
            set { _attribute = value; }
        }
        /// <summary>
        /// Эффекты повышающие верхний порог
        /// </summary>
        public virtual List<ModifyEffect> MaximizeEffects {
            // Created lazily so callers can add to it without a null check; setting null causes a
            // fresh list on the next read.
            get {
                if (_maximizeEffects == null)
                    _maximizeEffects = new List<ModifyEffect>();
                return _maximizeEffects;
            }
            set { _maximizeEffects = value; }
        }
        /// <summary>
        /// Эффекты понижающие нижний порог
        /// </summary>
        public virtual List<ModifyEffect> MinimizeEffects {
            get {
                if (_minimizeEffects == null)
                    _minimizeEffects = new List<ModifyEffect>();
                return _minimizeEffects;
            }
            set { _minimizeEffects = value; }
        }
        #endregion

        #region Сериализация и десериализация
        /// <summary>
        /// Сохраняет состояние объекта в поток.
        /// </summary>
        /// <param name="stream">Поток сохранения</param>
        public override void SaveToStream(Stream stream) {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_rollOwner, stream);
            PersistEntitySerializer.WritePersistEntity(_skill, stream);
            // Stored as a single byte, so the enum's values must fit in 0–255 to survive a save
            // and load.
            PersistEntitySerializer.WriteByte((byte)_attribute, stream);
        }

        /// <summary>
        /// Загружает состояние сохранения из потока.
        /// </summary>
        /// <param name="stream">Поток чтения</param>
        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);
            _rollOwner = PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _skill = PersistEntitySerializer.ReadPersistEntity<Skill>(stream);
            _attribute = (AttributeType)PersistEntitySerializer.ReadByte(stream);
        } 
        #endregion

        #region Обработка броска
        /// <summary>
        /// Расчитывает бросок с заданными правилами расчета
        /// </summary>
        /// <returns>Число полученное после броска</returns>
        public virtual int Calculate(GetSkillLevel pfGetSkillLevel) {
            // With no owner, or with the DeusExMachina owner, the roll is always exactly 1 and no
            // skill is added.
            if (RollOwner == null || RollOwner == Repository.Game.SystemObjects.DeusExMachina)
                return 1;
            int minBorder = 1;
            int maxBorder = 1;
            int attributeValue = 1;
            int skillLevel = 0;
            if (RollOwner is RimbalTeam) {
                // The team's attribute is read through an AttributedActor cast, and its skill
                // comes from the team itself; pfGetSkillLevel is not used for teams.
                attributeValue = ((AttributedActor)(RimbalTeam)RollOwner).GetAttributeValue(Attribute) * 2;
                skillLevel = ((RimbalTeam)RollOwner).GetSkillLevel(Skill);
            } else if (RollOwner is AttributedActor) {
                attributeValue = Repository.Game.StatisticSystem.GetEntityValue(RollOwner, StatisticKeyHelper.GetAttributeStatisticKey(Attribute)) * 2;
                // A null delegate falls back to the skill system.
                skillLevel = pfGetSkillLevel == null ? Repository.Game.SkillSystem.GetActorSkillLevel((AttributedActor)RollOwner, Skill) : pfGetSkillLevel((AttributedActor)RollOwner, Skill);
            }
            // A doubled attribute of 0 or 1 leaves the range at 1..1; attribute 4 gives a
            // maxBorder of 8.
            if (attributeValue > 1) {
                maxBorder = attributeValue;
            }
            // With range 1..8, magnitude 10 lifts minBorder to 8 and fixes the roll at 8, and
            // magnitude 5 gives 5..8. Magnitude 1 or 8 leaves the range unchanged because both
            // comparisons are strict.
            if (MaximizeEffects.Count > 0) {
                ModifyEffect maximizeEffect = MaximizeEffects[MaximizeEffects.Count - 1];
                if (maximizeEffect.Magnitude > maxBorder) {
                    minBorder = maxBorder;
                } else if (maximizeEffect.Magnitude > minBorder && maximizeEffect.Magnitude < maxBorder) {
                    minBorder = maximizeEffect.Magnitude;
                }
            }
            // Applied after the maximize effect, against a minBorder it may have raised. With
            // range 5..8, magnitude 3 collapses maxBorder to 5 and magnitude 6 gives 5..6;
            // magnitude 5 or 8 changes nothing.
            if (MinimizeEffects.Count > 0) {
                ModifyEffect minimizeEffect = MinimizeEffects[MinimizeEffects.Count - 1];
                if (minimizeEffect.Magnitude < minBorder) {
                    maxBorder = minBorder;
                } else if (minimizeEffect.Magnitude > minBorder && minimizeEffect.Magnitude < maxBorder) {
                    maxBorder = minimizeEffect.Magnitude;
                }
            }
            skillLevel = MakeResearchSubstitution(RollOwner, Skill, skillLevel);
            // The skill level is added to the value RandomGenerator.Next draws with minBorder and
            // maxBorder + 1 as its bounds.
            return RandomGenerator.Next(minBorder, maxBorder + 1) + skillLevel;
        }

        /// <summary>
        /// Делает замену скилла владельца существа, если у него возможна подмена
        /// </summary>
        /// <param name="rollOwner">Владелец навыка</param>
        /// <param name="associatedSkill">Навык ассоциированный для броска</param>
        /// <param name="oldSkillLevel">Оставшийся навык</param>
        /// <returns>Возвращает модифицированный допустимей край величины навыка</returns>
        private int MakeResearchSubstitution(Object rollOwner, Skill associatedSkill, int oldSkillLevel) {
            // Starts from the caller's level and can only raise it.
            int newSkillLevel = oldSkillLevel;
            if (rollOwner is RimbalTeam) {
                // For teams every skill in the team's list is considered, not only the associated
                // skill.
                foreach (Skill skill in ((RimbalTeam)rollOwner).GetSkillList()) {
                    newSkillLevel = TestResearchLevel(newSkillLevel, ((RimbalTeam)rollOwner).GetSkillLevel(skill));
                }
            } else if (rollOwner is AttributedActor) {
                // For actors only the research skills that the skill system links to the
                // associated skill are considered, each read as its SkillLevel statistic.
                IList<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetResearchActorSkills((AttributedActor)rollOwner, associatedSkill);
                foreach (ActorSkill actorSkill in actorSkills) {
                    newSkillLevel = TestResearchLevel(newSkillLevel, Repository.Game.StatisticSystem.GetEntityValue(actorSkill, StatisticKey.SkillLevel));
                }
            }
            return newSkillLevel;
        }

        /// <summary>
        /// Проверяет уровень навыка по исследованиям
        /// </summary>
        /// <param name="oldSkillLevel">Базовый навык </param>
        /// <param name="researchSkillLevel">Навык из исследовнаий</param>
        /// <returns>Возвращает новый умноженный подходящий навык или предыдущий</returns>
        private int TestResearchLevel(int oldSkillLevel, int researchSkillLevel) {
            // Integer halving rounds down: research level 7 replaces a base of 2 with 3, while a
            // base of 3 is kept.
            if (oldSkillLevel < (researchSkillLevel / 2))
                return (researchSkillLevel / 2);
            else
                return oldSkillLevel;
        }
        #endregion
    }
}
