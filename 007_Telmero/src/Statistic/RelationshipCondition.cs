/*
 * A condition that holds only while both linked actors exist and are not destroyed, and otherwise
 * defers to the base existence check; it asks to be checked at every time point.
 */
using System;
using System.IO;
using Telmero.Wrappers;
using Telmero.Storage;
using Telmero.DateAndTime;
using ContentModel;

namespace Telmero.Statistic
{
    [Serializable]
    public class RelationshipCondition : ExistenceCondition
    {
        #region Поля и свойства



        private Actor _firstActor;
        private Actor _secondActor;

        public Actor FirstActor
        {
            get { return _firstActor; }
            set { _firstActor = value; }
        }

        public Actor SecondActor
        {
            get { return _secondActor; }
            set { _secondActor = value; }
        }

        #endregion
        #region Методы

        // Наследованные


        public override bool Check()
        {
            // A missing or destroyed actor fails the condition before the base check runs.
            if (_firstActor == null || _secondActor == null || _firstActor.IsDestroyed || _secondActor.IsDestroyed)
                return false;

            return base.Check();
        }

        public override bool NeedCheck(Telmero.DateAndTime.TimeBasePointer checkHour)
        {
            // The hour is ignored, so this condition is checked every time it is asked.
            return true;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Actor order must match LoadFromStream: first actor, then second.
            PersistEntitySerializer.WritePersistEntity(_firstActor, stream);
            PersistEntitySerializer.WritePersistEntity(_secondActor, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _firstActor = PersistEntitySerializer.ReadPersistEntity<Actor>(stream);
            _secondActor = PersistEntitySerializer.ReadPersistEntity<Actor>(stream);
        }


        #endregion
    }
}
