/*
 * Records an opposed power roll between an initiator and a target. IsSuccess is recomputed
 * whenever initiator power, target power or the penetrate flag changes, and again after loading.
 * Power is the margin of a success, or zero.
 */
using System.IO;
using ContentModel;

namespace Telmero.Roll
{
    [System.Serializable()]
    public class RollResult : ContentModel.PersistEntity
    {
        #region fields

        private int _initiatorPower = 0;
        private int _targetPower = 0;
        private bool _hasPenetrate = false;
        /// <summary>
        /// Not saved; LoadFromStream rebuilds it from the three stored inputs.
        /// </summary>
        private bool _isSuccess = false;

        #endregion

        #region Properties

        public int InitiatorPower
        {
            get { return _initiatorPower; }
            set
            {
                _initiatorPower = value;
                TestPower();
            }
        }

        public int TargetPower
        {
            get { return _targetPower; }
            set
            {
                _targetPower = value;
                TestPower();
            }
        }

        public bool HasPenetrate
        {
            get { return _hasPenetrate; }
            set
            {
                _hasPenetrate = value;
                TestPower();
            }
        }
        /// <summary>
        /// A value set here lasts only until the next change to an input, which recomputes it.
        /// </summary>
        public bool IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; }
        }

        public int Power
        {
            get
            {
                if (IsSuccess == false)
                {
                    return 0;
                }

                // For example initiator 7 against target 4 succeeds with Power 3; with penetrate,
                // 5 against 5 succeeds with Power 0.
                return _initiatorPower - _targetPower;
            }
        }

        #endregion

        #region IPersistable
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_initiatorPower, stream);
            PersistEntitySerializer.WriteInt32(_targetPower, stream);
            PersistEntitySerializer.WriteBoolean(_hasPenetrate, stream);
        }

        /// <summary>
        /// Reads the three inputs in the order SaveToStream writes them, then derives IsSuccess,
        /// since it is not stored.
        /// </summary>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _initiatorPower = PersistEntitySerializer.ReadInt32(stream);
            _targetPower = PersistEntitySerializer.ReadInt32(stream);
            _hasPenetrate = PersistEntitySerializer.ReadBoolean(stream);
            TestPower();
        }

        #endregion

        private void TestPower()
        {
            // Penetrate lets a tie count as a success; without it the initiator must be strictly
            // stronger.
            _isSuccess = _hasPenetrate ? _initiatorPower >= _targetPower : _initiatorPower > _targetPower;
        }
    }
}
