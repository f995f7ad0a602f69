/*
 * Persistent record of a vendetta against a rival character. It holds when the vendetta began and
 * reports how many days it has lasted by the current game date.
 */
using System;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Vendetta
{
    [Serializable]
    public class VendettaDescription : PersistEntity
    {
        private Character _rival;
        private GeneralTime _startDate;

        public VendettaDescription()
        {
        }

        public VendettaDescription(Character rival, GeneralTime startDate)
        {
            _rival = rival;
            _startDate = startDate;
        }

        public Character Rival
        {
            get
            {
                return _rival;
            }
            set
            {
                _rival = value;
            }
        }

        public GeneralTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public int Length
        {
            get
            {
                // Without a start date the length is 0. Otherwise it is the day count from the
                // start to the game's current date, as computed by DateAndTimeHelper.
                if (_startDate != null)
                {
                    return DateAndTimeHelper.DayCountBetweenDates(_startDate,
                            Repository.Game.DateAndTimeSystem.CurrentDateTime);
                }
                else
                {
                    return 0;
                }
            }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The rival goes first and the start date second, matching the read order in
            // LoadFromStream.
            PersistEntitySerializer.WritePersistEntity(_rival, stream);
            _startDate.SaveToStream(stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _rival = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
            // A fresh GeneralTime is created before reading, so a loaded vendetta always has a
            // start date.
            _startDate = new GeneralTime();
            _startDate.LoadFromStream(stream);
        }   
    }
}
