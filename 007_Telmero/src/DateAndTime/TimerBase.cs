using ContentModel;

namespace Telmero.DateAndTime
{
    /// <summary>
    /// Describes base class for timer.
    /// </summary>
    public class TimerBase : PersistEntity
    {
        /// <summary>
        /// May be null; a null time is what the save format's presence flag records.
        /// </summary>
        private TimeBasePointer _currentTime;
        
		/// <summary>Gets or sets current time pointer</summary>
        public TimeBasePointer CurrentTime
        {
            get { return _currentTime; }
            set { _currentTime = value; }
        }
    }
}
