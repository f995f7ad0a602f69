using System;
using System.IO;

using ContentModel;
using Telmero.DateAndTime;

namespace Telmero.Statistic
{
    /// <summary>
    /// Attaches a bonus to a wrapped condition. Initialized, Check, NeedCheck and Initialize all
    /// defer to that condition, so it must be set before any of them is called; Check also fails
    /// once this wrapper is destroyed.
    /// </summary>
    [Serializable]
    public class BonusCondition : ExistenceCondition
    {
        private int _bonus;
        private ExistenceCondition _condition;

        public int Bonus
        {
            get
            {
                return _bonus;
            }

            set
            {
                _bonus = value;
            }
        }        

        public ExistenceCondition ExistenceCondition
        {
            get
            {
                return _condition;
            }

            set
            {
                _condition = value;
            }
        }

        public override bool Initialized
        {
            get
            {
                return _condition.Initialized;
            }
        }

        public override bool Check()
        {
            return base.Check() && _condition.Check();
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            return _condition.NeedCheck(checkHour);
        }

        public override void Initialize(TimeBasePointer startDate)
        {
            _condition.Initialize(startDate);
        }

        /// <summary>
        /// Writes the base fields, then the bonus, then the wrapped condition. LoadFromStream reads
        /// them in the same order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteInt32(_bonus, stream);
            PersistEntitySerializer.WritePersistEntity(_condition, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _bonus = PersistEntitySerializer.ReadInt32(stream);
            _condition = PersistEntitySerializer.ReadPersistEntity<ExistenceCondition>(stream);
        }
    }
}
