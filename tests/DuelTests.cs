using System.Linq;
using ContentModel;
using Storage;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    public class DuelTests
    {
        private static RootObject StartGame()
        {
            RootObject game = NewGame.Create();
            game.CharacterCreationSystem.Initialize();
            game.SystemObjects.Player.Name = "Ann";
            game.CharacterCreationSystem.StartGame();
            GameController.AISyncEvent.WaitOne();
            return game;
        }

        private static Student Student(int number)
        {
            return Repository.GetList<Student>().First(p => p.Name == "Rimbal South Student " + number);
        }

        private static ISelectionTerminalNode Node(long id)
        {
            return (ISelectionTerminalNode)SelectionTreeProvider.Instance.GetSelectionNode(id);
        }

        /// <summary>
        /// The duel as StartDuel builds it, then its type and hour from the Initiate-Duel-Target
        /// tree: Immediately, then Random Day and Morning.
        /// </summary>
        private static Duel SetUpDuel(RootObject game, Student challenger, Student challenged)
        {
            Duel duel = Duel.Create(challenger, challenged);
            Assert.Equal(DuelStatus.Success, duel.SetDuelType(Node(44010)));
            Assert.True(duel.DuelType.IsCorrect);
            Assert.Equal(CombatExitType.Quietus, duel.DuelType.Exit);
            GeneralTime now = game.NowDateTime;
            Assert.Equal(DuelStatus.Success, duel.SetCombatHour(Node(44012)));
            Assert.Equal(PhaseAM.Morning, duel.CombatTime.Phase);
            Assert.Equal(DuelStatus.Success, duel.SetCombatHour(Node(44010)));
            Assert.Equal(now, duel.CombatTime);
            return duel;
        }

        [Fact]
        public void ADuelsTypeAndHourAreSetFromTheSelectionTree()
        {
            RootObject game = StartGame();
            SetUpDuel(game, Student(1), Student(2));
        }

        [Fact]
        public void ADuelIsFoughtAndEndsWithAWinner()
        {
            RootObject game = StartGame();
            Student challenger = Student(1);
            Student challenged = Student(2);
            Duel duel = SetUpDuel(game, challenger, challenged);

            Assert.Equal(CombatStatus.Success, game.CombatSystem.CreateCombat(duel));
            Assert.Same(game.DateAndTimeSystem.DuelTimer, game.DateAndTimeSystem.CurrentTimer);
            game.CombatSystem.StartRound();
            // A first round in which nobody is down goes on.
            Assert.Equal(CombatStatus.Success, game.CombatSystem.ProcessRound());

            // The challenged is cut down to nothing: the next round ends the duel (Quietus).
            game.StatisticSystem.GetEntityStatistic(challenged).ChangeValue(StatisticKey.VitalityLevel,
                game.RootDB.CreateAndSaveObject<PermanentDurationCondition>(), -100);
            game.CombatSystem.StartRound();
            Assert.Equal(CombatStatus.End, game.CombatSystem.ProcessRound());
            Assert.Same(challenger, game.CombatSystem.CurrentCombat.Winner.Actor);

            Assert.Equal(CombatStatus.Success, game.CombatSystem.EndCombat());
            Assert.False(game.CombatSystem.IsCombat);
            Assert.Same(game.DateAndTimeSystem.GeneralTimer, game.DateAndTimeSystem.CurrentTimer);
        }

        [Fact]
        public void ASetupCallOutsideADuelIsRefused()
        {
            RootObject game = StartGame();
            var info = Telmero.Resolving.SelectionRelationItemResolveInfo.Create(Student(3), null, Student(4), null, Node(44010), "Initiate-Duel-Target");

            Assert.Equal(SystemExecutionResult.DefaultFailure, game.DuelSystem.SetDuelType(Node(44010), info));
            Assert.Equal(SystemExecutionResult.DefaultFailure, game.DuelSystem.SetCombatHour(Node(44010), info));
            Assert.Equal(CombatStatus.NoCombat, game.CombatSystem.ProcessRound());

            // A duelist cannot be their own second, and a second must be a friend of their duelist
            // or close to them (relationship level 6).
            Duel duel = Duel.Create(Student(3), Student(4));
            Assert.Equal(DuelStatus.IsNotChallenger, duel.SetChallengerSecond(Student(3)));
            Assert.Equal(DuelStatus.NoFriendshipBetweenChallengerAndSecond, duel.SetChallengerSecond(Student(5)));
            Assert.Null(duel.ChallengerSecond);
        }
    }
}
