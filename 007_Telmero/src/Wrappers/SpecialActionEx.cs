/*
 * Wraps two special actions. One is a detention that carries the Instructor running it plus a list
 * of perk effects. The other is a duel pace action that adds no members and inherits everything
 * from SpecialActionBaseEx.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Storage;
using Telmero.GameSystems;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.CombatAndDuel;
using System.IO;
using Telmero.Rimbal;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionDetentionEx : SpecialActionBaseEx, IPerksEffectsWrapper
    {
        private Instructor _instructor;

        private List<EffectEx> _perkEffects;

        public List<EffectEx> PerkEffects
        {
            get
            {
                // Created lazily, so a get never returns null, even after the setter was given
                // null.
                if (this._perkEffects == null)
                {
                    this._perkEffects = new List<EffectEx>();
                }
                return this._perkEffects;
            }
            set
            {
                this._perkEffects = value;
            }
        }

        #region SpecialActionEx Members

        public override string Description
        {
            get
            {
                return "This Action allows you to attend a scheduled Detention. Justly or unjustly, you've been given Detention. The only way to get out of it is to prove to the Instructor that you already know what they want to teach you- sometimes being a know-it-all is useful. You probably don't want to skip out on these sessions...";
            }
        }

        public Instructor Instructor
        {
            get
            {
                return _instructor;
            }
            set
            {
                _instructor = value;
            }
        }

        #endregion

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The instructor is written after the base fields, and LoadFromStream reads it back in
            // the same position; reordering either side would misalign the stream.
            PersistEntitySerializer.WritePersistEntity(_instructor, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // The read is typed to Instructor, so the restored value fits the Instructor property
            // directly.
            _instructor = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
        }
    }

    /// <summary>
    /// An wrapper class for Special Action defined to be duel pace
    /// </summary>
    [Serializable]
    public class SpecialActionDuelPaceEx : SpecialActionBaseEx
    {
    }
}
