/*
 * An ExistenceCondition tied to a clique, an affected character and an ability owner. It holds
 * while both characters belong to the clique, and NeedCheck reports false while the character is
 * prevented for the clique or the clique has infighting. The three references are persisted after
 * the base data, in a fixed order.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
    [Serializable]
    public class PersistentCliqueAbilityCondition : ExistenceCondition
    {
        private Character _character;
        private Character _abilityOwner;
        private Clique _clique;

        public override bool Initialized
        {
            get { return true; }
        }

        public Character Character
        {
            get { return _character; }
            set { _character = value; }
        }

        public Character AbilityOwner
        {
            get { return _abilityOwner; }
            set { _abilityOwner = value; }
        }

        public Clique Clique
        {
            get { return _clique; }
            set { _clique = value; }
        }

        /// <summary>
        /// Holds only if the base check passes, the clique is set, and both the ability owner and
        /// the character are among its Characters.
        /// </summary>
        public override bool Check()
        {
            return base.Check() && _clique != null && _clique.Characters.Contains(_abilityOwner) &&
                   _clique.Characters.Contains(_character);
        }

        public override bool NeedCheck(TimeBasePointer checkHour)
        {
            // && binds tighter than ||, so a null clique returns true. Otherwise the result is
            // true only when the character is not prevented for the clique and the clique has no
            // infighting.
            return _clique == null || !Repository.Game.PreventSystem.IsPrevented(_character, _clique) && !_clique.HasInfighting;
        }

        /// <summary>
        /// Writes the clique, then the character, then the ability owner after the base data;
        /// LoadFromStream must read them in that same order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(_clique, stream);
            PersistEntitySerializer.WritePersistEntity(_character, stream);
            PersistEntitySerializer.WritePersistEntity(_abilityOwner, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _clique = PersistEntitySerializer.ReadPersistEntity<Clique>(stream);
            _character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            _abilityOwner = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }
    }
}
