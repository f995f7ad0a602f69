/*
 * Wraps a favour effect with the way the favour is used, an optional target character and a
 * selected effect. Resolve runs the base resolution and then, for initiators that aren't Player,
 * lets the favour system pick the way from the effect's magnitude and, for a reprimand, the
 * target. The three fields are saved after the base data and read back in the same order.
 */
using System;
using Telmero.Storage;
using Telmero.Favor;
using Telmero.GameSystems;
using ContentModel;
using Telmero.Statistic;
using Telmero.Resolving;

namespace Telmero.Wrappers
{
    /// <summary>
    /// FavorEffect wrapper
    /// </summary>
    [Serializable]
    public class FavorEffectEx : EffectEx
    {
        /// <summary>
        /// Defaults to ObtainRewards until it is set or picked by Resolve.
        /// </summary>
        private FavorWay _way = FavorWay.ObtainRewards;
        private Character _target;
        private EffectEx _effect;
        /// <summary>
        /// Favor way
        /// </summary>
        public FavorWay Way
        {
            get { return _way; }
            set { _way = value; }
        }
        /// <summary>
        /// Target character
        /// </summary>
        public Character Target
        {
            get { return _target; }
            set { _target = value; }
        }
        public EffectEx SelectedEffect
        {
            get { return _effect; }
            set { _effect = value; }
        }
        /// <summary>
        /// <see cref="ExecutionResolveContext.Resolve"/>
        /// </summary>
        public override void Resolve()
        {
            base.Resolve();

            // Pickup a way if it's AI faction task
            if (!(Initiator is Player))
            {
                // Initiator as Character is null for initiators that aren't characters. When the
                // chosen way isn't InflictReprimand, _target keeps whatever it held before.
                _way = Repository.Game.FavorSystem.GetWayForAI(Initiator as Character, Magnitude);
                if (_way == FavorWay.InflictReprimand)
                    _target = Repository.Game.FavorSystem.GetTargetForAI(Initiator as Character);
            }
        }

        /// <summary>
        /// <see cref="ISaveLoad.SaveToStream"/>
        /// </summary>
        public override void SaveToStream(System.IO.Stream stream) 
        {
            base.SaveToStream(stream);

            // Written after the base data as way, target, effect; LoadFromStream must read them in
            // this order.
            PersistEntitySerializer.WritePersistEntity(_way, stream);
            PersistEntitySerializer.WritePersistEntity(_target, stream);
            PersistEntitySerializer.WritePersistEntity(_effect, stream);
        }

        /// <summary>
        /// <see cref="ISaveLoad.LoadFromStream"/>
        /// </summary>
        public override void LoadFromStream(System.IO.Stream stream) 
        {
            base.LoadFromStream(stream);

            _way = PersistEntitySerializer.ReadPersistEntity<FavorWay>(stream);
            _target = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            _effect = PersistEntitySerializer.ReadPersistEntity<EffectEx>(stream);
        }
    }
}
