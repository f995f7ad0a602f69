using ContentModel;
using Telmero.GameSystems;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stories as StorySystem tells them to the Storyline view. The view answers each StoryStep
    /// through the window (IMainWindow, a WPF type), which does not exist here: a step that asks
    /// for an exit gets none.
    /// </summary>
    public class StoryTests
    {
        private static Adventure Adventure(string name)
        {
            return Repository.FindObject<Adventure>(p => ((Adventure)p).Name == name);
        }

        internal static int Stress(RootObject game, Character character)
        {
            return game.StatisticSystem.GetEntityStatistic(game.StressSystem.GetStress(character)).GetValue(Telmero.Statistic.StatisticKey.StressLevel);
        }

        [Fact]
        public void AnAdventureWithNothingToChooseEndsAndLeavesThePool()
        {
            RootObject game = DayTests.StartedGame();
            Adventure evening = Adventure("A Quiet Evening");
            Assert.Contains(evening, game.StorySystem.GetPossibleAdventuresForCurrentDate(game.SystemObjects.Player));

            Assert.Equal(SystemExecutionResult.Success, game.StorySystem.StartStory(game.SystemObjects.Player, evening));

            Assert.DoesNotContain(evening, game.StorySystem.GetPossibleAdventuresForCurrentDate(game.SystemObjects.Player));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.StorySystem.StartStory(game.SystemObjects.Player, evening));
            Assert.False(game.StorySystem.IsStory);
        }

        /// <summary>
        /// With no exit chosen the adventure fails: neither exit's benefit nor drawback is applied
        /// and the adventure stays to be told again. Only the player's familiar tells familiar
        /// stories, and only the player or the familiar tells any.
        /// </summary>
        [Fact]
        public void AnAdventureWhoseExitIsNotChosenFailsAndStays()
        {
            RootObject game = DayTests.StartedGame();
            Adventure well = Adventure("The Old Well");
            int stress = Stress(game, game.SystemObjects.Player);

            Assert.Equal(SystemExecutionResult.DefaultFailure, game.StorySystem.StartStory(game.SystemObjects.Player, well));

            Assert.Equal(stress, Stress(game, game.SystemObjects.Player));
            Assert.Contains(well, game.StorySystem.GetPossibleAdventuresForCurrentDate(game.SystemObjects.Player));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.StorySystem.StartStory(null, well));
        }
    }
}
