using Telmero.GameSystems;
using Telmero.Rimbal;
using Telmero.Wrappers;
using ContentModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Telmero.Roll
{
    /// <summary>
    /// Правило броска 2d6 для Перебросов аннулирует все минусовые ефекты расчетов
    /// </summary>
    [Serializable]
    public class ReRollRollRule : BaseRollRule {

        #region Поля и свойства
        private int _magnitude;
        private ReRollType _reRollType;
        private BaseRollRule _rollRule;

        /// <summary>
        /// Объект владелец данного правила перебросов
        /// </summary>
        public override PersistEntity RollOwner {
            // Every shared property passes through to the wrapped rule, so setting it on the
            // reroll changes the wrapped rule as well; all of them throw when RollRule is null.
            get { return RollRule.RollOwner; }
            set { RollRule.RollOwner = value; }
        }

        /// <summary>
        /// Навык броска 
        /// </summary>
        public override Skill Skill {
            get { return RollRule.Skill; }
            set { RollRule.Skill = value; }
        }

        /// <summary>
        /// Аттрибут по которому производится бросок
        /// </summary>
        public override AttributeType Attribute {
            get { return RollRule.Attribute; }
            set { RollRule.Attribute = value; }
        }
        public override List<ModifyEffect> MaximizeEffects {
            get { return RollRule.MaximizeEffects; }
            set { RollRule.MaximizeEffects = value; }
        }
        public override List<ModifyEffect> MinimizeEffects {
            get { return RollRule.MinimizeEffects; }
            set { RollRule.MinimizeEffects = value; }
        }

        /// <summary>
        /// Величина перебросов
        /// </summary>
        public int Magnitude {
            get { return _magnitude; }
            set { _magnitude = value; }
        }

        /// <summary>
        /// Тип переброса  
        /// </summary>
        /// <example>Лучший из всех бросков или худший</example>
        public ReRollType ReRollType {
            get { return _reRollType; }
            set { _reRollType = value; }
        }

        /// <summary>
        /// Базовое правило броска 2d6 
        /// </summary>
        public BaseRollRule RollRule {
            get { return _rollRule; }
            set { _rollRule = value; }
        }
        #endregion

        #region Обработка броска
        /// <summary>
        /// Расчитывает бросок с заданными правилами расчета
        /// </summary>
        /// <returns>Число полученное после броска</returns>
        public override int Calculate(GetSkillLevel pfGetSkillLevel) {
            // Without a wrapped rule there is nothing to repeat, so this fails at once instead of
            // rolling.
            if (RollRule == null)
                throw new NullReferenceException("Roll Rule for Re-Roll isn't defined.");
            // The first roll sets both extremes, so Magnitude counts extra rolls; a magnitude of 2
            // gives three rolls in total.
            int bestScore = RollRule.Calculate(pfGetSkillLevel);
            int worstScore = bestScore;
            for (int i = 0; i < _magnitude; i++) {
                int score = RollRule.Calculate(pfGetSkillLevel);
                // The else keeps a score out of the worst check once it sets a new best; that is
                // harmless because a score above the best cannot be below the worst.
                if (score > bestScore) {
                    bestScore = score;
                } else if (score < worstScore) {
                    worstScore = score;
                }
            }
            // Any type other than Worst returns the best score.
            if (_reRollType == ReRollType.Worst) {
                return worstScore;
            } else
                return bestScore;
        } 
        #endregion

        #region Сериализация и десериализация
        /// <summary>
        /// Сохраняет состояние объекта в поток.
        /// </summary>
        /// <param name="stream">Поток сохранения</param>
        public override void SaveToStream(Stream stream) {
            // The wrapped rule is written after this rule's own fields, and the load order must
            // match.
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_magnitude, stream);
            PersistEntitySerializer.WriteByte((byte)_reRollType, stream);
            PersistEntitySerializer.WritePersistEntity(_rollRule, stream);
        }

        /// <summary>
        /// Загружает состояние сохранения из потока.
        /// </summary>
        /// <param name="stream">Поток чтения</param>
        public override void LoadFromStream(Stream stream) {
            base.LoadFromStream(stream);
            _magnitude = PersistEntitySerializer.ReadInt32(stream);
            _reRollType = (ReRollType)PersistEntitySerializer.ReadByte(stream);
            _rollRule = PersistEntitySerializer.ReadPersistEntity<BaseRollRule>(stream);
        }
        #endregion
    }
}
