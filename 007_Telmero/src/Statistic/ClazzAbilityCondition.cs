/*
 * A condition that holds while a given character belongs to a given class, in addition to whatever
 * the base existence check requires. It always reports itself initialized and always asks to be
 * checked, whatever hour is passed.
 */
using System;
using System.Linq;

using ContentModel;

using Telmero.DateAndTime;

namespace Telmero.Statistic
{
    [Serializable]
    public class ClazzAbilityCondition : ExistenceCondition
    {
        private Clazz _clazz;
        private Character _character;

        public override bool Initialized
        {
            get
            {
                return true;
            }
        }

        public Clazz Clazz
        {
            get { return _clazz; }
            set { _clazz = value; }
        }

        public Character Character
        {
            get { return _character; }
            set { _character = value; }
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            return true;
        }

        /// <summary>
        /// Fails instead of throwing when the class or the character is unset; membership is tested
        /// against the class's Characters collection.
        /// </summary>
        public override bool Check()
        {
            return 
                base.Check() &&
                _clazz != null && _character != null &&
                _clazz.Characters.Contains(_character);
        }

        /// <summary>
        /// Writes the base state, then the class, then the character; LoadFromStream reads in that
        /// same order, so the two methods must change together.
        /// </summary>
        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_clazz, stream);
            PersistEntitySerializer.WritePersistEntity(_character, stream);
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            _clazz = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
            _character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }
    }
}
