using System.Linq;
using System.Threading;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.Feedback;
using Telmero.Resolving;
using Telmero.GameSystems;
using Telmero.Scheduler;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A day as the Scheduler view plays it: the player's plan for tomorrow, ResolveNextDay and
    /// the confirmation's choices, NextDay, then the day's feedback that FeedbackControl reads.
    /// It runs from the shipped content: the player learns the day's actions from a background.
    /// </summary>
    public class DayTests
    {
        /// <summary>
        /// A new game as StartGame leaves it, with a player who took the Boarding School background
        /// in the wizard and so knows the content's "Study", "Tease", "Explore the well", "Play Rimbal",
        /// "Challenge", "Strike", "Visit the merchant", "Artifice" and "Enchant", and has Rimbal South
        /// Student 1 for a rival.
        /// </summary>
        internal static RootObject StartedGame()
        {
            RootObject game = NewGame.Create();
            game.CharacterCreationSystem.Initialize();
            game.SystemObjects.Player.Name = "Ann";
            game.CharacterCreationSystem.SelectBackground(Repository.FindObject<Background>(p => ((Background)p).Name == "Boarding School"));
            game.CharacterCreationSystem.StartGame();
            WaitForAI();
            return game;
        }

        internal static void WaitForAI()
        {
            while (GameController.IsScheduleAIActionsRunning)
            {
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void ADayIsScheduledResolvedAndItsFeedbackWritten()
        {
            RootObject game = StartedGame();
            Player player = game.SystemObjects.Player;
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            day.EveningAction.Action = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Study");
            int stress = StoryTests.Stress(game, player);

            GameController.ResolveNextDay();
            Assert.Empty(GameController.GetChoicesForResolve());
            Assert.Equal("Study", GameController.GetActions()[2].Action.Name);
            GameController.NextDay();
            WaitForAI();

            Assert.Equal(day.Date.Date, game.NowDateTime.Date);
            Assert.Equal(PhaseAM.Night, game.NowDateTime.Phase);
            Assert.Equal(stress + 2, StoryTests.Stress(game, player));
            GeneralFeedbackInfo feedback = game.FeedbackSystem.GetGeneralFeedbackInfo(day.Date);
            Assert.Contains(feedback.GetPlayerAction(PhaseAM.Evening), p => p is ActionEntityBaseFeedbackRecord && ((ActionEntityBaseFeedbackRecord)p).ActionEntityBase.Name == "Study");
            string xml = FeedbackXmlHelper.GetGeneralFeedbackXmlDocument(feedback).OuterXml;
            Assert.Contains(day.EveningAction.Action.Action.Guid.ToString(), xml);
            // The action ran its effect, so the player reads it as a success.
            Assert.Contains("You succeeded at using", xml);
        }

        /// <summary>
        /// A target left to the player: ResolveNextDay lists it for the confirmation with the
        /// characters to choose from, and NextDay applies the effect to the one chosen. (Whether
        /// Cole's own rest comes before or after it this evening is left to initiative, so his
        /// stress at the end of the day is not asserted.)
        /// </summary>
        [Fact]
        public void TheConfirmationsChoiceDecidesWhomTheEffectFallsOn()
        {
            RootObject game = StartedGame();
            Player player = game.SystemObjects.Player;
            Character cole = Repository.FindObject<Character>(p => ((Character)p).Name == "Cole");
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            day.EveningAction.Action = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Tease");
            int playerStress = StoryTests.Stress(game, player);

            GameController.ResolveNextDay();
            PlayerStepChoice choice = Assert.Single(GameController.GetChoicesForResolve());
            Assert.False(GameController.IsFullyResolved(GameController.GetChoicesForResolve()));
            ChoiceOfContext section = choice.GetSectionEx(0, ResolveSection.Target);
            Assert.Contains(cole, section.Entities);
            Assert.DoesNotContain(player, section.Entities);
            choice.SetSectionTargetEx(ResolveSection.Target, 0, cole);
            Assert.True(GameController.IsFullyResolved(GameController.GetChoicesForResolve()));
            GameController.NextDay();
            WaitForAI();

            Assert.Same(cole, choice.EffectEx.ResolvingInfo.Target.Entity);
            Assert.Equal(Telmero.Wrappers.ExecutionStatus.Success, choice.EffectEx.ExecutionStatus);
            Assert.Equal(playerStress, StoryTests.Stress(game, player));
        }

        /// <summary>
        /// Ctrl+F1..F5 store tomorrow's plan in a slot and F1..F5 put it back; an empty slot
        /// changes nothing.
        /// </summary>
        [Fact]
        public void ASlotStoresTomorrowsPlanAndPutsItBack()
        {
            RootObject game = StartedGame();
            Player player = game.SystemObjects.Player;
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            Telmero.Wrappers.ActionEx rest = day.EveningAction.Action;
            day.EveningAction.Action = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Study");

            game.ActionScheduler.SaveSlot(1);
            day.EveningAction.Action = rest;
            game.ActionScheduler.LoadSlot(0);
            Assert.Same(rest, day.EveningAction.Action);
            game.ActionScheduler.LoadSlot(1);

            Assert.Equal("Study", game.ActionScheduler.GetScheduleItem(PhaseAM.Evening).Action.Action.Name);
        }

        /// <summary>
        /// The effect of "Study" through the selection trees: the target Character/Self is the one
        /// who acts and the subject ends on the Increase tree's Stress node. Without a target the
        /// effect waits (Partially); a subject path the tree does not have fails it.
        /// </summary>
        [Fact]
        public void AnEffectResolvesItsTargetAndSubjectThroughTheTrees()
        {
            RootObject game = StartedGame();
            Player player = game.SystemObjects.Player;
            Effect study = Repository.FindObject<Effect>(p => ((Effect)p).Name == "Study stress");

            Telmero.Resolving.EffectResolvingInfo info = game.ResolvingSystem.Resolve(player, study, null);
            Assert.Equal(Telmero.Resolving.ResolveStatus.Success, info.Status);
            Assert.Same(player, info.Target.Entity);
            Assert.Equal("Stress", info.Subject.TerminalNode.TerminalType);

            Effect untargeted = game.RootDB.CreateAndSaveObject<Effect>();
            untargeted.EffectType = EffectType.Increase;
            untargeted.Subject = study.Subject;
            Assert.Equal(Telmero.Resolving.ResolveStatus.Partially, game.ResolvingSystem.Resolve(player, untargeted, null).Status);

            Effect unknown = game.RootDB.CreateAndSaveObject<Effect>();
            unknown.EffectType = EffectType.Increase;
            unknown.Target = study.Target;
            unknown.Subject = game.RootDB.CreateAndSaveObject<SelectionItem>();
            unknown.Subject.SelectionPath = "580001/580002/580999";
            Assert.Equal(Telmero.Resolving.ResolveStatus.Failure, game.ResolvingSystem.Resolve(player, unknown, null).Status);

            // A path is rewritten only where the searched run stands.
            Assert.Equal(new[] { 1, 9 }, new Telmero.Resolving.SelectionPath("1/2/3").Replace(new[] { 2, 3 }, new[] { 9 }).Path);
            Assert.Equal(new[] { 1, 2 }, new Telmero.Resolving.SelectionPath("1/2").Replace(new[] { 5, 6, 7 }, new[] { 9 }).Path);
        }

        /// <summary>
        /// A day has four phases: Night rolls over to the next day's Morning, and back again; a
        /// day added past the year's end lands in the next year.
        /// </summary>
        [Fact]
        public void PhasesAndDaysRollOver()
        {
            RootObject game = NewGame.Create();
            GeneralTime start = game.NowDateTime;
            Assert.Equal(PhaseAM.Night, start.Phase);

            GeneralTime morning = DateAndTimeHelper.AddPhases(start, 1);
            Assert.Equal(PhaseAM.Morning, morning.Phase);
            Assert.Equal(DateAndTimeHelper.AddDays(start, 1).Date, morning.Date);
            GeneralTime back = DateAndTimeHelper.AddPhases(morning, -1);
            Assert.Equal(start.Date, back.Date);
            Assert.Equal(PhaseAM.Night, back.Phase);
            Assert.Equal(DateAndTimeHelper.AddDays(start, 2).Date, DateAndTimeHelper.AddPhases(start, 8).Date);

            GeneralTime lastDay = new GeneralTime(1657, DateAndTimeHelper.GetDate((MonthAM)12, (DaysAM)30), PhaseAM.Morning);
            GeneralTime next = DateAndTimeHelper.AddDays(lastDay, 1);
            Assert.Equal(1658, next.Year);
            Assert.Equal(DateAndTimeHelper.GetDate((MonthAM)1, (DaysAM)1), next.Date);
        }
    }
}
