using System.Linq;
using ContentModel;
using Storage;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Scheduler;
using Telmero.Storage;
using Telmero.Wrappers;
using Xunit;

namespace Tests
{
    public class DuelTests
    {
        private static Student Student(int number)
        {
            return Repository.GetList<Student>().First(p => p.Name == "Rimbal South Student " + number);
        }

        private static ISelectionTerminalNode Node(long id)
        {
            return (ISelectionTerminalNode)SelectionTreeProvider.Instance.GetSelectionNode(id);
        }

        /// <summary>
        /// The duel from the shipped content: the player took Boarding School, which leaves a rival
        /// (Rimbal South Student 1) and teaches "Challenge" and "Strike". Challenge, played in the
        /// evening, registers the duel with the type and hour it sets from the Initiate-Duel-Target
        /// tree: a long demi-tour to first blood, at once. The day starts the combat at that
        /// hour; the Duel view, which plays the player's rounds meanwhile, does not run here, so
        /// the test makes its calls: three paces each (every second pace widens the range), then
        /// the player's Strike draws first blood and wins.
        /// </summary>
        [Fact]
        public void AChallengeRegistersADuelThatIsFoughtToFirstBlood()
        {
            RootObject game = DayTests.StartedGame();
            Player player = game.SystemObjects.Player;
            Student rival = Student(1);
            Assert.True(game.VendettaSystem.IsCharacterRival(player, rival));
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            day.EveningAction.Action = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Challenge");

            GameController.ResolveNextDay();
            Assert.Empty(GameController.GetChoicesForResolve());
            GameController.NextDay();
            DayTests.WaitForAI();

            Duel duel = game.DuelSystem.GetDuelForDuelist(player);
            Assert.Same(player, duel.Challenger);
            Assert.Same(rival, duel.Challenged);
            Assert.Equal(CombatPreliminaryType.DemiTourLong, duel.DuelType.Preliminary);
            Assert.Equal(CombatExitType.FirstBlood, duel.DuelType.Exit);
            Assert.Equal(DuelState.Combat, duel.CombatState);

            Assert.Equal(CombatStatus.Success, game.CombatSystem.CreateCombat(duel));
            game.CombatSystem.StartRound();
            CombatStatus status = CombatStatus.Success;
            int rounds = 0;
            while (status == CombatStatus.Success && rounds < 10)
            {
                CombatRound round = game.CombatSystem.GetCombatRound(game.CombatSystem.CurrentCombat.GetCombatant(player));
                ActionEx action = round.GetActions(null).FirstOrDefault(p => p.Action.Name == "Strike") ?? round.GetActions(null).Single(p => p is SpecialActionDuelPaceEx);
                round.SetSchedulerItem(new CombatSchedulerItem(action));
                game.CombatSystem.SetAIActions();
                game.CombatSystem.PreProcessRound();
                status = game.CombatSystem.ProcessRound();
                rounds++;
                if (rounds == 3)
                {
                    Assert.Equal(Range.Distant, game.CombatSystem.CurrentCombat.Range);
                }
            }

            Assert.Equal(CombatStatus.End, status);
            Assert.Equal(4, rounds);
            Assert.Same(player, game.CombatSystem.CurrentCombat.Winner.Actor);
            // Defend, the familiar's own combat action, reaches its branch and succeeds.
            Familiar mittens = Repository.GetList<Familiar>().Single(p => p.Name == "Mittens");
            game.FamiliarSystem.AddFamiliar(mittens, player);
            var defend = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelDefendEx>(mittens, game.ActionSystem.SpecialDuelDefend, false);
            Assert.Equal(SystemExecutionResult.Success, game.ActionSystem.Execute(ExecutionContext.Create(mittens, defend, Rules.For(game, 0))));
            game.CombatSystem.EndCombat();
            Assert.Null(game.DuelSystem.GetDuelForDuelist(player));
            Assert.False(game.VendettaSystem.IsCharacterRival(player, rival));
            Assert.Same(game.DateAndTimeSystem.GeneralTimer, game.DateAndTimeSystem.CurrentTimer);
        }

        /// <summary>
        /// An Initiate effect with the Duel subject, as InitiateImpl hands it on, registers a duel
        /// only between rivals, and the one who initiates is the challenger even where the target
        /// names them second.
        /// </summary>
        [Fact]
        public void OnlyRivalsDuelAndTheInitiatorChallenges()
        {
            RootObject game = DayTests.StartedGame();
            Student rival = Student(2);
            Student initiator = Student(3);
            Effect initiate = game.RootDB.CreateAndSaveObject<Effect>();
            initiate.EffectType = EffectType.Initiate;
            EffectEx effectEx = WrapperProvider.WrapEffect(initiator, initiate, null);
            var target = SelectionRelationItemResolveInfo.Create(rival, null, initiator, null, Node(44010), "Initiate-Duel-Target");
            effectEx.ResolvingInfo.Target = target;
            effectEx.ResolvingInfo.Subject = SelectionItemResolveInfo.Create(null, Node(470003), null, "Initiate");
            effectEx.ResolveStatus = ResolveStatus.Success;
            var context = ExecutionContext.Create<EffectExecutionContext>(initiator, effectEx, Rules.For(game, 0));

            Assert.Equal(SystemExecutionResult.DefaultFailure, game.EffectSystem.Execute(context));
            Assert.Null(game.DuelSystem.GetDuelForDuelist(rival));
            game.VendettaSystem.EnterToVendetta(rival, initiator);
            // A rivalry is the same pair in either order.
            Assert.True(game.VendettaSystem.IsCharacterRival(initiator, rival));
            Assert.Equal(SystemExecutionResult.Success, game.EffectSystem.Execute(context));
            Assert.Same(initiator, game.DuelSystem.GetDuelForDuelist(rival).Challenger);
            // A vendetta set back in process names no winner on the other side either.
            game.VendettaSystem.SetVendettaStatus(initiator, rival, RivalVendettaStatus.Process);
            Assert.Empty(game.VendettaSystem.Observer.GetWinners(rival));
        }

        [Fact]
        public void ASetupCallOutsideADuelIsRefused()
        {
            RootObject game = DayTests.StartedGame();
            var info = Telmero.Resolving.SelectionRelationItemResolveInfo.Create(Student(3), null, Student(4), null, Node(44010), "Initiate-Duel-Target");

            Assert.Equal(SystemExecutionResult.DefaultFailure, game.DuelSystem.SetDuelType(Node(44010), info));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.DuelSystem.SetCombatHour(Node(44010), info));
            Assert.Equal(CombatStatus.NoCombat, game.CombatSystem.ProcessRound());
            var escape = WrapperProvider.WrapActionBaseEntity<SpecialActionDuelEscapeEx>(Student(3), game.ActionSystem.SpecialDuelEscape, false);
            game.ActionSystem.Execute(ExecutionContext.Create(Student(3), escape, Rules.For(game, 0)));
            Assert.Equal(ExecutionStatus.Failure, escape.ExecutionStatus);

            // A duelist cannot be their own second, and a second must be a friend of their duelist
            // or close to them (relationship level 6).
            Duel duel = Duel.Create(Student(3), Student(4));
            Assert.Equal(DuelStatus.IsNotChallenger, duel.SetChallengerSecond(Student(3)));
            Assert.Equal(DuelStatus.NoFriendshipBetweenChallengerAndSecond, duel.SetChallengerSecond(Student(5)));
            Assert.Null(duel.ChallengerSecond);
        }
    }
}
