using System.Linq;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Resolving;
using Telmero.Rimbal;
using Telmero.Scheduler;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rimbal from the shipped content: a player who chose Rimbal North and the Boarding School
    /// background in the wizard plays its "Play Rimbal" against Rimbal South.
    /// </summary>
    public class RimbalTests
    {
        private static RootObject StartPlayerIn(string collegeName)
        {
            RootObject game = NewGame.Create();
            game.CharacterCreationSystem.Initialize();
            game.SystemObjects.Player.Name = "Ann";
            game.SystemObjects.Player.College = College(collegeName);
            game.CharacterCreationSystem.SelectBackground(Repository.FindObject<Background>(p => ((Background)p).Name == "Boarding School"));
            game.CharacterCreationSystem.StartGame();
            DayTests.WaitForAI();
            return game;
        }

        /// <summary>
        /// Each of a college's eight students attends with a 95% chance and a team needs six, so
        /// the attendance roll is pinned: everyone comes.
        /// </summary>
        private static RimbalGameResult StartGame(RootObject game, College first, College second)
        {
            using (PinnedRandom.Bottom())
            {
                return game.RimbalSystem.StartGame(first, second);
            }
        }

        private static College College(string name)
        {
            return Repository.GetList<College>().First(p => p.Name == name);
        }

        [Fact]
        public void AGameIsPlayedRoundByRoundToItsResult()
        {
            RootObject game = StartPlayerIn("Rimbal North");
            Player player = game.SystemObjects.Player;

            // The Scheduler lists the player's "Play Rimbal"; its Rimbal effect (RimbalImpl)
            // starts the game between the colleges it resolves to: the player's own and the rival.
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            ContentModel.Action playRimbal = game.ActionScheduler.GetAvaliableActions(player, day, PhaseAM.Evening).Single(p => p.Action.Name == "Play Rimbal").Action;
            EffectResolvingInfo colleges = game.ResolvingSystem.Resolve(player, playRimbal.Effects.Single(), null);
            Assert.Same(College("Rimbal North"), colleges.Subject.Entity);
            Assert.Same(College("Rimbal South"), colleges.Target.Entity);
            RimbalGameResult result = StartGame(game, (College)colleges.Subject.Entity, (College)colleges.Target.Entity);
            Assert.Equal(RimbalResult.NextRound, result.Result);
            RimbalGame match = game.RimbalSystem.CurrentGame;
            Assert.Same(game.SystemObjects.Player, match.PlayerTeam.Captain);
            Assert.Equal(6, match.PlayerTeam.FieldPlayers.Count);
            Assert.Equal(6, match.AITeam.FieldPlayers.Count);

            // As PlayerRimbalControl.Go sends them to the current game: the first team play
            // offered, Move while the ball is short of the rival port, then Score there.
            int rounds = 0;
            RimbalTime start = new RimbalTime(match.Time);
            while (result.Result == RimbalResult.NextRound && rounds < 1000)
            {
                var plays = match.GetPossiblePlayerTeamPlayList();
                var play = new RimbalRoundPlay { Forfeiture = false, Team = match.PlayerTeam, TeamPlay = plays[0] };
                result = match.NextPlay(play);
                rounds++;
            }

            Assert.True(result.Result == RimbalResult.Victory || result.Result == RimbalResult.Draw, result.Result + " after " + rounds + " rounds");
            Assert.Matches("^\"Rimbal (North|South) Rimbal Team ", game.FeedbackSystem.GetRimbalFeedbackInfo(start).DisplayName);
            if (result.Result == RimbalResult.Victory)
            {
                Assert.Contains(result.Winner, new[] { match.PlayerTeam, match.AITeam });
            }
            Assert.Same(result, match.LastGameResult);
            Assert.Same(game.DateAndTimeSystem.GeneralTimer, game.DateAndTimeSystem.CurrentTimer);

            // RimbalImpl reads the result, then ends the game.
            game.RimbalSystem.End();
            Assert.Null(game.RimbalSystem.CurrentGame);
        }

        /// <summary>
        /// Level scores when order 12 begins: the match goes on into the overtime orders, on the
        /// rimbal clock.
        /// </summary>
        [Fact]
        public void ATieAtOrderTwelveGoesOnIntoOvertime()
        {
            RootObject game = StartPlayerIn("Rimbal North");
            StartGame(game, College("Rimbal North"), College("Rimbal South"));
            RimbalGame match = game.RimbalSystem.CurrentGame;
            game.DateAndTimeSystem.RimbalTimer.CurrentTime = new Telmero.DateAndTime.RimbalTime(11, 6);

            var play = new RimbalRoundPlay { Forfeiture = false, Team = match.PlayerTeam, TeamPlay = match.GetPossiblePlayerTeamPlayList()[0] };
            RimbalGameResult result = match.NextPlay(play);

            Assert.Equal(match.PlayerTeamScore, match.AITeamScore);
            Assert.Equal(RimbalResult.NextRound, result.Result);
            Assert.Equal(12, match.Time.Order);
            Assert.Same(game.DateAndTimeSystem.RimbalTimer, game.DateAndTimeSystem.CurrentTimer);
        }

        [Fact]
        public void StartGameIsRefusedForOneCollegeTwiceAndWhileAGameRuns()
        {
            RootObject game = StartPlayerIn("Rimbal North");

            Assert.Equal(RimbalResult.Error, game.RimbalSystem.StartGame(College("Rimbal North"), College("Rimbal North")).Result);
            Assert.Null(game.RimbalSystem.CurrentGame);

            Assert.Equal(RimbalResult.NextRound, StartGame(game, College("Rimbal North"), College("Rimbal South")).Result);
            Assert.Equal(RimbalResult.Error, game.RimbalSystem.StartGame(College("Rimbal South"), College("Rimbal North")).Result);
        }

        [Fact]
        public void AForfeitEndsTheGameForTheOtherTeam()
        {
            RootObject game = StartPlayerIn("Rimbal North");
            StartGame(game, College("Rimbal North"), College("Rimbal South"));
            RimbalTeam ai = game.RimbalSystem.CurrentGame.AITeam;

            // As the view's forfeit button sends it.
            RimbalGameResult result = game.RimbalSystem.CurrentGame.NextPlay(new RimbalRoundPlay { Forfeiture = true });

            Assert.Equal(RimbalResult.Victory, result.Result);
            Assert.Same(ai, result.Winner);
            Assert.Equal(0, game.RimbalSystem.CurrentGame.PlayerTeamScore);
            game.RimbalSystem.End();
            Assert.Null(game.RimbalSystem.CurrentGame);
        }
    }
}
