/*
 * A timed spell effect that Dispell can end early and that can be chained to a parent existence
 * condition. Each condition query combines the base duration result with the parent's answer. A
 * missing parent imposes nothing, and a present one must agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    [Serializable]
    public class SpellCondition: DurationCondition
    {
        private bool _dispelled = false;
        private List<Pheme> _phemes = new List<Pheme>();
        private ExistenceCondition _parentCondition;

        public override void SaveToStream(Stream stream)
        {
            // Fields are written as phemes, then the dispelled flag, then the parent, and must be
            // read back in that same order.
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList(_phemes, stream);
            PersistEntitySerializer.WriteBoolean(_dispelled, stream);
            PersistEntitySerializer.WritePersistEntity(_parentCondition, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _phemes = PersistEntitySerializer.ReadPersistEntityList<Pheme>(stream);
            _dispelled = PersistEntitySerializer.ReadBoolean(stream);
            _parentCondition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
        }

        public IList<Pheme> Phemes
        {
            get
            {
                return _phemes;
            }
            // The setter copies the given items into the existing list and ignores null. The
            // getter hands out that live list.
            set
            {
                if(value != null)
                {
                    _phemes.Clear();
                    _phemes.AddRange(value);
                }
            }
        }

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

        public override TimeBasePointer EndHour
        {
            get
            {
                return StartDate.AddTicks(Ticks);
            }
        }

        public void Dispell()
        {
            // This is one-way: no method here clears the flag again, and only loading a saved
            // state sets it.
            _dispelled = true;
        }

        #region Condition implementation

        public override bool Initialized
        {
            get
            {
                return base.Initialized && (_parentCondition == null || _parentCondition.Initialized);
            }
        }

        public override void Initialize(TimeBasePointer startDate)
        {
            base.Initialize(startDate);

            // The parent is started with the same date, and only if it has not been initialized
            // already.
            if (_parentCondition != null && !_parentCondition.Initialized)
            {
                _parentCondition.Initialize(startDate);
            }
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            return base.NeedCheck(checkHour) && (_parentCondition == null || _parentCondition.NeedCheck(checkHour));
        }

        public override bool Check()
        {
            // A dispelled spell fails the check at once, before the duration or the parent is
            // consulted.
            return !_dispelled && base.Check() && (_parentCondition == null || _parentCondition.Check());
        }

        #endregion
    }
}
