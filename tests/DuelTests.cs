using System.Linq;
using System.Xml;
using ContentModel;
using Storage;
using Telmero.CombatAndDuel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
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

        /// <summary>A terminal node of the given type, as a selection tree reads it.</summary>
        private static ISelectionTerminalNode Terminal(string terminalType)
        {
            XmlElement element = new XmlDocument().CreateElement("node");
            element.SetAttribute("id", "1");
            element.SetAttribute("terminal-type", terminalType);
            return new SelectionTerminalNode(SelectionNodeType.TerminalNodePred, null, null, element);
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

        /// <summary>
        /// An Initiate effect with the Duel subject, as InitiateImpl hands it on, registers the
        /// rivals' duel with the one who initiates as challenger; set for the present hour,
        /// everyone attends and the AI fight it out.
        /// </summary>
        [Fact]
        public void AnInitiateEffectStartsADuelThatIsFoughtAtItsHour()
        {
            RootObject game = StartGame();
            Student rival = Student(1);
            Student initiator = Student(2);
            game.VendettaSystem.EnterToVendetta(rival, initiator);
            Effect initiate = game.RootDB.CreateAndSaveObject<Effect>();
            initiate.EffectType = EffectType.Initiate;
            EffectEx effectEx = WrapperProvider.WrapEffect(initiator, initiate, null);
            var target = Telmero.Resolving.SelectionRelationItemResolveInfo.Create(rival, null, initiator, null, Node(44010), "Initiate-Duel-Target");
            effectEx.ResolvingInfo.Target = target;
            effectEx.ResolvingInfo.Subject = Telmero.Resolving.SelectionItemResolveInfo.Create(null, Node(470003), null, "Initiate");
            effectEx.ResolveStatus = Telmero.Resolving.ResolveStatus.Success;

            Assert.Equal(SystemExecutionResult.Success, game.EffectSystem.Execute(
                ExecutionContext.Create<EffectExecutionContext>(initiator, effectEx, Rules.For(game, 0))));
            Duel duel = game.DuelSystem.GetDuelForDuelist(rival);
            Assert.Same(initiator, duel.Challenger);

            Assert.Equal(SystemExecutionResult.Success, game.DuelSystem.SetDuelType(Node(44010), target));
            Assert.Equal(SystemExecutionResult.Success, game.DuelSystem.SetCombatHour(Node(44010), target));
            Assert.True(duel.ChallengerAttendance && duel.ChallengedSecondAttendance);
            Assert.Equal(SystemExecutionResult.Success, game.DuelSystem.StartCombat(duel));
            Assert.Equal(DuelState.Combat, duel.CombatState);
            Assert.False(game.CombatSystem.IsCombat);
        }

        /// <summary>
        /// A ritual duel offers each side the cycle's next step: Pace first in a demi-tour.
        /// </summary>
        [Fact]
        public void ARitualDuelOffersItsNextStep()
        {
            RootObject game = StartGame();
            Duel duel = Duel.Create(Student(1), Student(2));
            Assert.Equal(DuelStatus.Success, duel.SetDuelType(Terminal("DemiTourShort")));
            Assert.Equal(CombatStatus.Success, game.CombatSystem.CreateCombat(duel));
            game.CombatSystem.StartRound();

            CombatRound round = game.CombatSystem.GetCombatRound(game.CombatSystem.CurrentCombat.GetCombatant(Student(1)));
            Assert.Contains(round.GetActions(null), p => p is SpecialActionDuelPaceEx);
            game.CombatSystem.EndCombat();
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
