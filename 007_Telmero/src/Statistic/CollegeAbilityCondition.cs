using System;
using Telmero.DateAndTime;
using ContentModel;
using System.IO;

namespace Telmero.Statistic
{
    /// <summary>
    /// Условие умения факультетом
    /// </summary>
    [Serializable]
    public class CollegeAbilityCondition : ExistenceCondition
    {
        #region private fields

        private College _college;
        private Character _character;

        #endregion

        #region public properties

        /// <summary>
        /// В состоянии ли объект для определения длительности существования
        /// </summary>
        public override bool Initialized
        {
            get
            {
                // Always reports itself as initialized, so Add never starts a timer for it.
                return true;
            }
        }

        /// <summary>
        /// Факультет
        /// </summary>
        public College College
        {
            get
            {
                return _college;
            }
            set
            {
                _college = value;
            }
        }

        /// <summary>
        /// Персонаж
        /// </summary>
        public Character Character
        {
            get
            {
                return _character;
            }
            set
            {
                _character = value;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Надо ли проверять существование объекта сейчас
        /// </summary>
        /// <param name="checkHour"></param>
        /// <returns></returns>
        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            // Checked on every update, whatever the time, so the condition ends as soon as the
            // character leaves the college.
            return true;
        }

        /// <summary>
        /// Проверка на прекращение существования
        /// </summary>
        /// <returns></returns>
        public override bool Check()
        {
            // Holds only if the base check passes, both references are set, and the character is
            // still among the college's students.
            return base.Check() && _college != null && _character != null && _college.Students.Contains(_character);
        }

        /// <summary>
        /// Записываем в поток данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_college, stream);
            PersistEntitySerializer.WritePersistEntity(_character, stream);
        }

        /// <summary>
        /// Читаем из потока данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _college = PersistEntitySerializer.ReadPersistEntity<College>(stream);
            _character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }

        #endregion
    }
}
