/*
 * Pairs an effect condition with a duration condition so that both must agree. A check passes only
 * when the base and the duration both pass, and the condition counts as destroyed when either one
 * is. Initialization and persistence are passed to the base first and then to the duration.
 */
using Telmero.DateAndTime;
using Telmero.Statistic;
using ContentModel;
using System.IO;

using System;

namespace Telmero.Effects
{
	[Serializable]
	public class DelayEffectCondition : EffectCondition
	{
		/// <summary>
		/// Must be set, through EffectDuration or LoadFromStream, before Initialize, IsDestroyed,
		/// NeedCheck or Check runs, because all of them dereference it.
		/// </summary>
		private DurationCondition _effectDuration;

        #region Properties

		public DurationCondition EffectDuration
		{
			get { return _effectDuration; }
			set { _effectDuration = value; }
		}

        public override bool IsDestroyed
        {
            get
            {
                return base.IsDestroyed || _effectDuration.IsDestroyed;
            }
            set
            {
                base.IsDestroyed = value;

                _effectDuration.IsDestroyed = true;
            }
        }


        #endregion

        #region Behaviour overrides

        public override void Initialize(TimeBasePointer startDate)
        {
            base.Initialize(startDate);
            _effectDuration.Initialize(startDate);
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            // Because && short-circuits, the duration's NeedCheck is not called once the base
            // returns false. The same holds for Check below.
            return base.NeedCheck(checkHour) && _effectDuration.NeedCheck(checkHour);
        }

        public override bool Check()
        {
            return base.Check() && _effectDuration.Check();  
        }

        #endregion

        #region Write / Read

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Written after the base data. LoadFromStream reads back in the same order, so the two
            // methods must change together.
            PersistEntitySerializer.WritePersistEntity(_effectDuration, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _effectDuration = PersistEntitySerializer.ReadPersistEntity<DurationCondition>(stream);
        }

        #endregion
    }
}
