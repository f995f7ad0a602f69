/*
 * Action wrapper for attending a scheduled duel, holding a reference to that duel. Its description
 * is fixed text. Persistence appends the duel reference after the base data, so loading must read
 * the base data first and then the duel.
 */
using ContentModel;
using System;
using System.IO;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionAttendDuelEx : SpecialActionBaseEx
    {
        private Telmero.CombatAndDuel.Duel _duel;

        #region ActionEx

        public override string Description
        {
            get { return "This Action allows you to attend a scheduled Duel. The date is set, your seconds have been chosen...all that remains to do is to face your rival at last. Good luck!"; }
        }

        #endregion

        public Telmero.CombatAndDuel.Duel Duel
        {
            get { return _duel; }
            set { _duel = value; }
        }

        #region PersistEntity

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Written last, so LoadFromStream must read it after the base fields.
            PersistEntitySerializer.WritePersistEntity(_duel, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _duel = PersistEntitySerializer.ReadPersistEntity<Telmero.CombatAndDuel.Duel>(stream);
        }

        #endregion
    }
}
