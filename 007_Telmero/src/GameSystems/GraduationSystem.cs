/*
 * Starts the player's court story once, on or after June 20 of game time, with a chance that rises
 * each day after that date. Whether it has fired and the start day are saved with the system.
 */
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    public class GraduationSystem : BaseSystem
    {
        /// <summary>
        /// Set to true once the court story starts. After that the check never passes again, and
        /// the flag is saved with the game.
        /// </summary>
        private bool _isExecuted;
        private int _startDay;

        public override void Initialize()
        {
            // Day index of June 20. LoadFromStream later replaces it with the saved value.
            _startDay = DateAndTimeHelper.GetDayIndex(DateAndTimeHelper.GetGeneralTime(DateAndTimeHelper.GetDate(MonthAM.June, DaysAM.Day20)));
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // LoadFromStream reads the values back in this same order: flag first, then day.
            PersistEntitySerializer.WriteBoolean(_isExecuted, stream);
            PersistEntitySerializer.WriteInt32(_startDay, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _isExecuted = PersistEntitySerializer.ReadBoolean(stream);
            _startDay = PersistEntitySerializer.ReadInt32(stream);
        }

        public void InitiateCeremonyOfInvestiture()
        {
            var currentDay = DateAndTimeHelper.GetDayIndex(Repository.Game.NowDateTime);

            // The chance argument grows by 10 per day: on the start day it is (0+1)*10 = 10, and
            // three days later it is (3+1)*10 = 40.
            if (!_isExecuted && currentDay >= _startDay && ChanceGenerator.ChanceLessOrEqualRealized((currentDay-_startDay+1)*10))
            {
                Repository.Game.StorySystem.StartCourtStory(Repository.Game.SystemObjects.Player);
                _isExecuted = true;
            }
        }
    }
}
