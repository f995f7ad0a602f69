/*
 * Shows a running Rimbal match: ball, scores, game clock and the two team panels, all read from
 * Repository.Game.RimbalSystem.CurrentGame. The constructor subscribes to the game's
 * choice-selection events, so both team panels close while a selection runs and reopen after it.
 * The Go and Forfeit buttons play a round, refresh the display, send UpdateCommand and show the
 * round result in a modal window. When a round ends the match, the control turns off dispatcher
 * synchronisation and hides itself. While loaded, the dispatcher Mode is RimbalMenu, and it is set
 * back to ShowInfo on unload.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using ContentModel;

using Telmero.Common.View;
using Telmero.Common.Commands;
using Telmero.Storage;
using Telmero.Rimbal;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Feedback;

namespace Telmero.UI.Views.Rimbal
{
    public partial class RimbalControl : UserControl
    {
        /// <summary>
        /// Ball position last drawn. The ball is only moved when the game's position differs from
        /// this value.
        /// </summary>
        private RimbalBallPosition _ballPosition;

        public RimbalControl()
        {
            InitializeComponent();
            // Both handlers are attached to the game that is current when the control is created.
            Repository.Game.RimbalSystem.CurrentGame.ChoiceSelectionStarted += new EventHandler(CurrentGame_ChoiceSelectionStarted);
            Repository.Game.RimbalSystem.CurrentGame.ChoiceSelectionCompleted += new EventHandler(CurrentGame_ChoiceSelectionCompleted);
        }

        private void CurrentGame_ChoiceSelectionCompleted(object sender, EventArgs e)
        {
            _playerTeam.Open();
            _aiTeam.Open();
        }

        private void CurrentGame_ChoiceSelectionStarted(object sender, EventArgs e)
        {
            _playerTeam.Close();
            _aiTeam.Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
            UpdateTime();

            CommandDispatcher.Instance.Mode = CommandEnum.RimbalMenu;
        }

        private void Update()
        {
            UpdateBall();
            UpdateScore();
            _playerTeam.Update();
            _aiTeam.Update();
        }

        /// <summary>
        /// The ball colour shows possession: white when neutral, yellow when the player's team has
        /// it, red otherwise. Several positions pick a random spot, so comparing against
        /// _ballPosition keeps the ball still while its position is unchanged. Without that check,
        /// every refresh would pick a new spot.
        /// </summary>
        private void UpdateBall()
        {
            if (Repository.Game.RimbalSystem.CurrentGame != null)
            {
                string imageUri = "";
                if(Repository.Game.RimbalSystem.CurrentGame.BallPossession.PossessionType == RimbalPossessionType.Neutral)
                {
                    imageUri = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Ball-White.png";
                }
                else if (Repository.Game.RimbalSystem.CurrentGame.BallPossession.Team == Repository.Game.RimbalSystem.CurrentGame.PlayerTeam)
                {
                    imageUri = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Ball-Yellow.png";
                }
                else 
                {
                    imageUri = "/Telmero.UI;component/Images/UI-Rimbal/UI-Rimbal-Ball-Red.png";
                }

                _ball.Source = new BitmapImage(new Uri(imageUri, UriKind.Relative));

                RimbalBallPosition newPosition = Repository.Game.RimbalSystem.CurrentGame.BallPosition;

                if(newPosition != _ballPosition)
                {
                    Point p = GetBallPosition(Repository.Game.RimbalSystem.CurrentGame.BallPosition);
                    Canvas.SetLeft(_ball, p.X);
                    Canvas.SetTop(_ball, p.Y);

                    _ballPosition = newPosition;
                }
            }
            else
            {
                // With no current game, the ball is hidden instead of drawn.
                _ball.Visibility = Visibility.Collapsed;
            }
            UpdateLayout();
        }

        private void UpdateTime()
        {
            _time.Update();
        }

        private void UpdateScore()
        {
            _playerScore.Score = Repository.Game.RimbalSystem.CurrentGame.PlayerTeamScore;
            _aiScore.Score = Repository.Game.RimbalSystem.CurrentGame.AITeamScore;
        }

        /// <summary>
        /// Converts a logical position to canvas coordinates. Center positions are fixed. Left1_2
        /// and Left2_2 choose between two spots at the same height, and Middle2_2 makes two
        /// ChanceLessRealized(50) calls to choose one of four spots, so repeated calls for the same
        /// position can return different points.
        /// </summary>
        private Point GetBallPosition(RimbalBallPosition position)
        {
            switch (position)
            {
                case RimbalBallPosition.Center: return new Point(434.8, 545.2);
                case RimbalBallPosition.Center1_2: return new Point(436.5, 652.0);
                case RimbalBallPosition.Center2_2: return new Point(436.5, 435.0);
                case RimbalBallPosition.Left1_2: return ChanceGenerator.ChanceLessRealized(50) ? new Point(330.6, 573.2) : new Point(534.8, 573.2);
                case RimbalBallPosition.Left2_2: return ChanceGenerator.ChanceLessRealized(50) ? new Point(535.6, 514.2) : new Point(330.6, 514.2);
                case RimbalBallPosition.Middle2_2:
                    {
                        if (ChanceGenerator.ChanceLessRealized(50))
                        {
                            return ChanceGenerator.ChanceLessRealized(50) ? new Point(363.7, 472.0) : new Point(501.7, 472.0);
                        }
                        else
                        {
                            return ChanceGenerator.ChanceLessRealized(50) ? new Point(362.6, 613.2) : new Point(503.2, 613.2);
                        }
                    }
                // Any other position is placed at the canvas origin.
                default: return new Point(0.0, 0.0); // Must never happend
            }
        }

        /// <summary>
        /// Gives each field player of the team a value from RandomGenerator.Next(20) for the given
        /// attribute.
        /// </summary>
        private void ChangeAttribute(RimbalTeam team, AttributeType attributeType)
        {
            foreach(Character player in team.FieldPlayers)
            {
                player.SetAttributeValue(attributeType, RandomGenerator.Next(20));
            }
        }

        /// <summary>
        /// Shows the document in a modal rules window owned by the main window. The window is
        /// centred across the primary screen width plus one pixel; with a 1920 screen and a
        /// 600-wide window, Left is 661. Top is fixed at 500. ShowDialog blocks the caller until
        /// the window is closed.
        /// </summary>
        private static void ShowWindow(FlowDocument document)
        {
            RimbalRulesWindow rimbalRulesWindow = new RimbalRulesWindow();
            rimbalRulesWindow.Document = document;
            rimbalRulesWindow.Left = (System.Windows.SystemParameters.FullPrimaryScreenWidth - rimbalRulesWindow.Width) / 2 + 1;
            rimbalRulesWindow.Top = 500;
            rimbalRulesWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            rimbalRulesWindow.Owner = Application.Current.MainWindow;
            rimbalRulesWindow.ShowDialog();
        }

        private void _rulesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlowDocument doc = new FlowDocument();
            Paragraph para = new Paragraph();

            // The body style comes from this control's resources, so the RimbalBodyText key must
            // exist there.
            para.Style = (Style)this.Resources["RimbalBodyText"];
            para.Inlines.Add(Repository.Game.RimbalSystem.GetRules());

            doc.Blocks.Add(para);
            ShowWindow(doc);
        }

        private void _forfeitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The clock is copied before the round is played so the feedback lookup can use the
            // time at which the round started.
            RimbalTime timeBeforeRound = new RimbalTime(Repository.Game.RimbalSystem.CurrentGame.Time);
            RimbalGameResult result = Repository.Game.RimbalSystem.CurrentGame.NextPlay(new RimbalRoundPlay() { Forfeiture = true });
            ShowFeedBack(result, timeBeforeRound);

            // UpdateCommand is broadcast with no sender.
            CommandDispatcher.Instance.SendCommand(null, new Command { CommandKey = CommandEnum.UpdateCommand });

            EndRimbal();
            
        }

        /// <summary>
        /// Turns off the dispatcher's synchronous mode and collapses the control; the game data
        /// itself is not touched.
        /// </summary>
        private void EndRimbal()
        {
            CommandDispatcher.Instance.IsSynchro = false;
            this.Visibility = Visibility.Collapsed;
        }

        private void _goButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RimbalTime timeBeforeRound = new RimbalTime(Repository.Game.RimbalSystem.CurrentGame.Time);
            // The player team panel plays the round and returns its result.
            RimbalGameResult result = _playerTeam.Go();

            // The board is redrawn only while the match continues.
            if(result.Result == RimbalResult.NextRound)
            {
                UpdateBall();
                UpdateScore();
                _playerTeam.UpdatePart();
                _aiTeam.Update();
            }

            CommandDispatcher.Instance.SendCommand(null, new Command { CommandKey = CommandEnum.UpdateCommand });
            // The result window is modal, so the control ends or continues only after the player
            // closes it.
            ShowFeedBack(result, timeBeforeRound);

            if (result.Result != RimbalResult.NextRound)
            {
                EndRimbal();
                return;
            }

            // These run only when the match continues.
            UpdateTime();
            _playerTeam.Update();
        }

        /// <summary>
        /// Builds a document with a "Round Result" header and the feedback system's display text
        /// for the round that started at timeBeforeRound, then shows it through ShowWindow.
        /// </summary>
        private void ShowFeedBack(RimbalGameResult result, RimbalTime timeBeforeRound)
        {
            FlowDocument doc = new FlowDocument();

            Paragraph headerPara = new Paragraph();
            headerPara.Style = (Style)this.Resources["RimbalHeaderText"];
            headerPara.Inlines.Add("Round Result");
            doc.Blocks.Add(headerPara);

            Paragraph para = new Paragraph();
            para.Style = (Style)this.Resources["RimbalBodyText"];
            doc.Blocks.Add(para);

            RimbalFeedbackInfo feedbackInfo = Repository.Game.FeedbackSystem.GetRimbalFeedbackInfo(timeBeforeRound);
            para.Inlines.Add(feedbackInfo.DisplayName);

            ShowWindow(doc);
        }

        /// <summary>
        /// Choosing a player on the player team closes the AI team panel.
        /// </summary>
        private void _playerTeam_PlayerClick(object sender, EventArgs e)
        {
            _aiTeam.Close();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandDispatcher.Instance.Mode = CommandEnum.ShowInfo;
        }
    }
}
