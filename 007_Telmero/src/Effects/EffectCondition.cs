/*
 * An existence condition that can hand its lifetime over to a parent condition. When a parent is
 * set, Initialized, StartDate and Initialize all go to the parent, and the condition counts as
 * destroyed if either it or its parent is. NeedCheck and Check combine the parent with the
 * ForceStop flag. The parent, the effect and the flag are persisted after the base state, in an
 * order that LoadFromStream reads back.
 */
using System;
using ContentModel;
using Telmero.Statistic;
using Telmero.DateAndTime;
using System.IO;
using Telmero.Wrappers;

namespace Telmero.Effects
{
    [Serializable]
    public class EffectCondition : ExistenceCondition
    {
        #region Fields & Properties

        private ExistenceCondition _parentCondition;

        public ExistenceCondition ParentCondition
        {
            get
            {
                return _parentCondition;
            }
            set
            {
                _parentCondition = value;
            }
        }

        private EffectImpl _effect;
        public EffectImpl Effect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        private bool _forceStop;
        public bool ForceStop
        {
            get { return _forceStop; }
            set { _forceStop = value; }
        }
        #endregion

        public override bool IsDestroyed
        {
            get
            {
                // The getter also reflects the parent's state, but the setter only changes this
                // condition's own flag and never touches the parent.
                return base.IsDestroyed || (ParentCondition != null && ParentCondition.IsDestroyed);
            }
            set
            {
                base.IsDestroyed = value;
            }
        }

        public override bool Initialized
        {
            get
            {
                if (ParentCondition != null)
                    return ParentCondition.Initialized;

                return base.Initialized;
            }
        }

        public override TimeBasePointer StartDate
        {
            get
            {
                if (ParentCondition != null)
                    return ParentCondition.StartDate;

                return base.StartDate;
            }
        }

        /// <summary>
        /// When a parent is set, the base is not initialized. That stays consistent because
        /// Initialized and StartDate are read from the parent too.
        /// </summary>
        public override void Initialize(TimeBasePointer startDate)
        {
            if (ParentCondition != null)
                ParentCondition.Initialize(startDate);
            else
                base.Initialize(startDate);
        }

        /// <summary>
        /// With no parent, or once ForceStop is set, a check is requested on every pass and Check
        /// returns false. Otherwise both calls defer to the parent.
        /// </summary>
        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            if (ParentCondition == null || ForceStop)
                return true;

            bool result = ParentCondition.NeedCheck(checkHour);

            return result;
        }

        public override bool Check()
        {
            if (ParentCondition == null || ForceStop)
                return false;

            return ParentCondition.Check();
        }

        /// <summary>
        /// The write order must match LoadFromStream exactly: base state, parent, effect, then the
        /// flag.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntity(_parentCondition, stream);
            PersistEntitySerializer.WritePersistEntity(_effect, stream);
            PersistEntitySerializer.WriteBoolean(_forceStop, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _parentCondition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
            _effect = PersistEntitySerializer.ReadPersistEntity<EffectImpl>(stream);
            _forceStop = PersistEntitySerializer.ReadBoolean(stream);
        }
    }
}
