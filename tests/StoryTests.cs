using System.Linq;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Scheduler;
using Telmero.Storage;
using Telmero.Wrappers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Stories as StorySystem tells them to the Storyline view, from the shipped content. The view
    /// answers each StoryStep through the window (IMainWindow, a WPF type), which does not exist
    /// here: a step that asks for an exit gets none.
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

        /// <summary>
        /// A new game starts with its initiate adventure (MainContainer calls StartInitiateStory);
        /// "Arrival" has nothing to choose, so it ends, leaves the pool and is not told again.
        /// </summary>
        [Fact]
        public void TheInitiateAdventureEndsAndLeavesThePool()
        {
            RootObject game = DayTests.StartedGame();
            Player player = game.SystemObjects.Player;
            Adventure arrival = Adventure("Arrival");
            Assert.Contains(arrival, game.StorySystem.GetPossibleAdventuresForCurrentDate(player));

            Assert.Equal(SystemExecutionResult.Success, game.StorySystem.StartInitiateStory(player));

            Assert.DoesNotContain(arrival, game.StorySystem.GetPossibleAdventuresForCurrentDate(player));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.StorySystem.StartInitiateStory(player));
            Assert.False(game.StorySystem.IsStory);
        }

        /// <summary>
        /// The player's "Explore the well", played in the evening, initiates "The Old Well". With
        /// no exit chosen the adventure fails: neither exit's benefit is applied and the adventure
        /// stays to be told again. Either exit, once taken, has no roll and so succeeds: StorySystem
        /// then applies each of its benefits of threshold 0 through DeusExMachina. Only the player's
        /// familiar tells familiar stories, and only the player or the familiar tells any.
        /// </summary>
        [Fact]
        public void AnAdventureWhoseExitIsNotChosenFailsAndStays()
        {
            RootObject game = DayTests.StartedGame();
            Player player = game.SystemObjects.Player;
            Adventure well = Adventure("The Old Well");
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            day.EveningAction.Action = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Explore the well");
            int stress = Stress(game, player);

            GameController.ResolveNextDay();
            GameController.NextDay();
            DayTests.WaitForAI();

            EffectEx initiate = day.EveningAction.Action.Effects.Single();
            Assert.Same(well, initiate.ResolvingInfo.Subject.Entity);
            Assert.Equal(ExecutionStatus.Failure, initiate.ExecutionStatus);
            Assert.Equal(stress, Stress(game, player));
            Assert.Contains(well, game.StorySystem.GetPossibleAdventuresForCurrentDate(player));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.StorySystem.StartStory(null, well));

            foreach (Exit exit in well.Exits)
            {
                Assert.Empty(exit.Rolls);
                Assert.Equal(0, exit.Benefits.Single().Threshold);
                game.DeusExMachinaSystem.Execute(player, exit.Benefits.Single().Effect);
            }
            Assert.Equal(stress + 4, Stress(game, player));
        }
    }
}
