/*
 * Wraps another existence condition and adds a pause switch. While paused it never asks for a
 * check. Otherwise it leaves the timing to the child and requires both the base check and the
 * child's check to pass. Initialize and the stream methods also forward to the child, so the child
 * must be set before Initialize, NeedCheck or Check runs.
 */
namespace Telmero.Ability
{
    using Telmero.DateAndTime;
    using Telmero.Statistic;
    using ContentModel;
    using System;
    using System.IO;

    [Serializable]
    public class AbilityExistenceCondition : ExistenceCondition
    {
        private bool _pause;
        private ExistenceCondition _child;

        public bool Pause
        {
            get
            {
                return this._pause;
            }
            set
            {
                this._pause = value;
            }
        }

        public ExistenceCondition ChildCondition
        {
            get
            {
                return this._child;
            }
            set
            {
                this._child = value;
            }
        }

        public override void Initialize(TimeBasePointer startDate)
        {
            base.Initialize(startDate);
            // A child that is already initialized keeps its existing start state instead of being
            // reset to this start date.
            if (!this._child.Initialized)
            {
                this._child.Initialize(startDate);
            }
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            // Pause short-circuits, so the child's NeedCheck is not called while paused.
            return (!this.Pause && this._child.NeedCheck(checkHour));
        }

        public override bool Check()
        {
            // If the base check fails, the child is not checked at all.
            return (base.Check() && this._child.Check());
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteBoolean(this._pause, stream);
            PersistEntitySerializer.WritePersistEntity(this._child, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            this._pause = PersistEntitySerializer.ReadBoolean(stream);
            this._child = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
        }
    }
}
