using Telmero.DateAndTime;
using ContentModel;
using System.IO;

namespace Telmero.Statistic
{
    /// <summary>
    /// Представляет клас, описывающий условие на существование способности в зависимости от принадлежности ученика к клике.
    /// </summary>
    [System.Serializable]
    public class CliqueAbilityCondition : ExistenceCondition
    {
        private Clique _clique;
        private Character _character;

        /// <summary>
        /// Возвращает true, если условие укомплектовано всей необходимой информацией, false в обратном случае.
        /// </summary>
        public override bool Initialized
        {
            get { return true; }
        }

        /// <summary>
        /// Возвращает или задает клику учеников.
        /// </summary>
        public Clique Clique
        {
            get { return _clique; }
            set { _clique = value; }
        }

        /// <summary>
        /// Возвращает или задает ученика, принадлежность которого к <seealso cref="Clique"/> проверяется.
        /// </summary>
        public Character Character
        {
            get { return _character; }
            set { _character = value; }
        }

        /// <summary>
        /// Проверяет необходимость проверки состояния условия в текущий момент.
        /// </summary>
        /// <param name="checkHour">Текущее время.</param>
        /// <returns>true, если условие необходимо проверить, false в обратном случае.</returns>
        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            // Membership can change at any time, so the condition is checked on every pass.
            return true;
        }

        /// <summary>
        /// Проверяет условие на существование способности в зависимости от принадлежности ученика к клике.
        /// </summary>
        /// <returns>Состояние условия.</returns>
        public override bool Check()
        {
            // With no clique or no character the condition fails rather than throwing.
            return base.Check() && _clique != null && _character != null && _clique.Characters.Contains(_character);
        }

        /// <summary>
        /// Сохраняет данные об условии в байтовый поток.
        /// </summary>
        /// <param name="stream">Байтовый поток для записи.</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The write order must match the read order in LoadFromStream: base data, clique, then
            // character.
            PersistEntitySerializer.WritePersistEntity(_clique, stream);
            PersistEntitySerializer.WritePersistEntity(_character, stream);
        }

        /// <summary>
        /// Загружает данные об условии из потока.
        /// </summary>
        /// <param name="stream">Байтовый поток для чтения.</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // Fields are read in the order SaveToStream wrote them.
            _clique = PersistEntitySerializer.ReadPersistEntity<Clique>(stream);
            _character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }
    }
}
