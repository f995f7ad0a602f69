using System;
using System.IO;
using ContentModel;

namespace Telmero.DateAndTime
{
    /// <summary>
    /// Describes timer for Rimbal calendar.
    /// </summary>
    [Serializable]
    public class RimbalTimer: TimerBase
    {
        /// <summary>
        /// Initializes all instance fields in native storage.
        /// </summary>
        /// <param name="stream">Stream object.</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // A presence flag precedes the time so a timer saved without a current time loads back
            // with none.
            Boolean hasCurrentTime = PersistEntitySerializer.ReadBoolean(stream);
            if (hasCurrentTime)
            {
                // A saved time is always read back as a RimbalTime, whatever time type was saved.
                CurrentTime = new RimbalTime();
                CurrentTime.LoadFromStream(stream);
            }            
        }

        /// <summary>
        /// Saves all instance fields to native storage.
        /// </summary>
        /// <param name="stream">Stream object.</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The flag must be written before the time and in the same order as the load reads it,
            // or later fields are misread.
            PersistEntitySerializer.WriteBoolean(CurrentTime != null, stream);
            if (CurrentTime != null)
            {
                CurrentTime.SaveToStream(stream);
            }
        }
    }
}
