/*
 * Extends the base timer's persisted state with an optional current time. A boolean flag is
 * written first, and the GeneralTime data follows only when the flag is true, so saving and
 * loading must keep this order.
 */
using System.IO;
using ContentModel;
using Telmero.Storage;

namespace Telmero.DateAndTime
{
    public class GeneralTimer : TimerBase
    {
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            bool isCurrentTime = PersistEntitySerializer.ReadBoolean(stream);
            if(isCurrentTime)
            {
                CurrentTime = new GeneralTime();
                CurrentTime.LoadFromStream(stream);
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteBoolean(CurrentTime != null, stream);
            if (CurrentTime != null)
            {
                CurrentTime.SaveToStream(stream);
            }
        }
    }
}
