/*
 * Persists a duel timer as its base timer state, then a flag, then the current duel time only when
 * one is set; loading reads the same items in the same order.
 */
using System;
using System.Security.Permissions;
using ContentModel;
using Storage;

namespace Telmero.DateAndTime
{
    [Serializable]
    public class DuelTimer :TimerBase
    {
        #region Methods

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            // The flag lets a null CurrentTime survive a save and load, and must be read right
            // after the base state, matching SaveToStream.
            bool hasCurrentTime = PersistEntitySerializer.ReadBoolean(stream);
            if (hasCurrentTime)
            {
                // The stream holds only the time's fields, so a new DuelTime is built before
                // filling it.
                CurrentTime = new DuelTime();
                CurrentTime.LoadFromStream(stream);
            }
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteBoolean(CurrentTime != null, stream);
            if (CurrentTime != null)
            {
                CurrentTime.SaveToStream(stream);
            }
        }

        #endregion
    }
}
