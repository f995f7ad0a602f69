/*
 * Lazily builds a single Calendar that loads the DateAM list through DataManager, wraps it in
 * InnerDateStorage, and passes every date, month and day query on to that storage. It has no logic
 * of its own beyond creating that storage once.
 */
using ContentModel;
using System.Security.Cryptography;

namespace Storage
{
    public class Calendar
    {
        private static Calendar _instance;

        InnerDateStorage _innerDataStorage;

        /// <summary>
        /// The constructor is private by default, so the only way to get a Calendar is through
        /// Instance.
        /// </summary>
        Calendar()
        {
            _innerDataStorage = new InnerDateStorage(DataManager.GetDataAccessor<DateAM>().GetList());
            
        }

        public static Calendar Instance
        {
            get
            {
                // The first read of Instance builds the Calendar and loads the dates, and later
                // reads return that same object.
                if (_instance == null)
                {
                    _instance = new Calendar();     
                }
                return _instance;
            }
        }

        public DateAM[] Dates
        {
            get { return _innerDataStorage.Dates; }
        }

        public MonthAM[] GetMonthList()
        {
           return _innerDataStorage.GetMonthList();
        }

        public DateAM[] GetDays(MonthAM month)
        {
            return _innerDataStorage.GetDays(month);
        }

        public DateAM GetDate(MonthAM month, DaysAM day)
        {
            return _innerDataStorage.GetDate(month, day);
        }
    }
}
