/*
 * Shows the game calendar as images: the moon phase, year and month, tiles for the previous,
 * current and next day, and the weather. Its buttons send commands through CommandDispatcher to
 * open the menu, lore, context, relations, clique and familiar views. Process calls Update on
 * Refresh, ResetClock and WizardSetParams. Update reads the current time from Repository.Game and
 * rebuilds every image only when that time differs from the one last drawn. _shownTime is the only
 * state kept between calls.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Telmero.Astrology;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core;
using Telmero.Core.Interfaces;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;
using Telmero.UI.Views.Clique;
using Telmero.UI.Views.Familar;
using Telmero.UI.Views.Relations;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Clock
{
	public partial class Clock
		: IContentView
	{
		/// <summary>
		/// Time last drawn by Update; Update compares against it so that an unchanged in-game time
		/// causes no redraw.
		/// </summary>
		private GeneralTime _shownTime;

		public Clock ()
		{
			InitializeComponent();
		}

		#region IContentView Members

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.Clock; }
		}

		public Telmero.Common.View.IViewState ViewState
		{
			// The view keeps no state to save or restore, so assigned values are discarded.
			get { return null; }
			set
			{
			}
		}

		public double VerticalOffset
		{
			// The view does not scroll; the offset reads as 0 and assignments are ignored.
			get { return 0; }
			set
			{
			}
		}

		/// <summary>
		/// The display refreshes when a Refresh, ResetClock or WizardSetParams command reaches this view.
		/// </summary>
		public void Process (Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
		{
			// Commands with any other key are ignored.
			switch (command.CommandKey)
			{
				case CommandEnum.Refresh:
				case CommandEnum.ResetClock:
				case CommandEnum.WizardSetParams:
					Update();
					break;
			}
		}

		public void Initialize (Telmero.Common.Commands.ICommandParam param)
		{
		}

		#endregion

		private void _menuButton_Click (object sender, RoutedEventArgs e)
		{
			// While a story, rimbal, combat or shop mode is active, the click does nothing and no
			// menu command is sent.
			if (Repository.Game.StorySystem.IsStory
			    || Repository.Game.RimbalSystem.IsRimbal
			    || Repository.Game.CombatSystem.IsCombat
			    || Repository.Game.PurchaseSystem.IsShop)
			{
				return;
			}

			CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowTelmeroMenu));
		}

		private void _loreButton_Click (object sender, RoutedEventArgs e)
		{
			CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowLore));
		}

		private void _contextButton_Click (object sender, RoutedEventArgs e)
		{
			CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.ShowContext));
		}

		private void _relationsButton_Click (object sender, RoutedEventArgs e)
		{
			var cmd = new Command();

			// The relations view is opened with the player as the actor.
			var param = new RelationsParam{Actor = Repository.Game.SystemObjects.Player};

			cmd.Param = param;

			cmd.CommandKey = CommandEnum.ShowRelations;

			CommandDispatcher.Instance.SendCommand(this, cmd);
		}

		private void _cliqueButton_Click (object sender, RoutedEventArgs e)
		{
			var cmd = new Command();

			// The clique view receives the player's own clique.
			var param = new CliqueParam{Clique = Repository.Game.SystemObjects.Player.Clique};

			cmd.Param = param;

			cmd.CommandKey = CommandEnum.ShowClique;

			CommandDispatcher.Instance.SendCommand(this, cmd);
		}

		private void _familliarButton_Click (object sender, RoutedEventArgs e)
		{
			var cmd = new Command();

			// The familiar view receives the player's own familiar.
			var param = new FamilarParam{Familiar = Repository.Game.SystemObjects.Player.Familiar};

			cmd.Param = param;

			cmd.CommandKey = CommandEnum.ShowFamilar;

			CommandDispatcher.Instance.SendCommand(this, cmd);
		}

		private void Update ()
		{
			GeneralTime currentTime = Repository.Game.DateAndTimeSystem.CurrentDateTime;

			// If the time equals the one already shown, the images are left as they are, so
			// repeated Refresh commands do not reload them.
			if (_shownTime == currentTime)
			{
				return;
			}

			_shownTime = currentTime;

			MoonPhase moonPhase = Repository.Game.AstrologySystem.GetMoonPhase(currentTime);
			string _moonSource = "";
			// Each of the nine phases maps to one image in the Telmero.UI assembly: rising phases
			// use the Left images, waning phases the Right images, and the two new-moon phases use
			// Right_None and Left_None.
			switch (moonPhase)
			{
				case MoonPhase.NewFirst:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Right_None.png";
					break;
				case MoonPhase.NewSecond:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Left_None.png";
					break;
				case MoonPhase.RiseFirstQuarter:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Left_OneQuarter.png";
					break;
				case MoonPhase.RiseHalf:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_left_Half.png";
					break;
				case MoonPhase.RiseSecondQuarter:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_left_Three_Quarter.png";
					break;
				case MoonPhase.Full:
					_moonSource = "/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Full.png";
					break;
				case MoonPhase.WaneFirstQuarter:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Right_Three_Quarter.png";
					break;
				case MoonPhase.WaneHalf:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Right_Half.png";
					break;
				case MoonPhase.WaneSecondQuarter:
					_moonSource =
						"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Moon/Clock_Icones_Right_OneQuarter.png";
					break;
			}

			_moonImage.Source = new BitmapImage(new Uri(_moonSource, UriKind.Relative));
			_moonImage.Visibility = Visibility.Visible;
			// The year number goes straight into the file name; for example, year 3 gives
			// Clock_Icones_Year_3.png.
			_yearImage.Source =
				new BitmapImage(
					new Uri(
						string.Format("/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Year/Clock_Icones_Year_{0}.png",
						              currentTime.Year), UriKind.Relative));
			_yearImage.Visibility = Visibility.Visible;
			// The month's ShortMonth text forms the image name.
			_monthImage.Source =
				new BitmapImage(
					new Uri(
						string.Format("/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Monthes/Clock_Icones_{0}.png",
						              currentTime.Date.ShortMonth), UriKind.Relative));
			_monthImage.Visibility = Visibility.Visible;
			// The previous day comes from AddDays with -1 and is named by GetDateName, so a day
			// with no weekday uses the "H" image.
			_prevDateImage.Source =
				new BitmapImage(
					new Uri(
						string.Format(
							"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Date/Clock_Icones_Date_Up_{0}.png",
							GetDateName(DateAndTimeHelper.AddDays(currentTime, -1).Date)), UriKind.Relative));
			_prevDateImage.Visibility = Visibility.Visible;
			_dateImage.Source =
				new BitmapImage(
					new Uri(
						string.Format(
							"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Date/Clock_Icones_Date_Current_{0}.png",
							GetDateName(currentTime.Date)), UriKind.Relative));
			_dateImage.Visibility = Visibility.Visible;
			// The next day comes from AddDays with +1 and uses the Down image set.
			_nextDateImage.Source =
				new BitmapImage(
					new Uri(
						string.Format(
							"/Telmero.UI;component/Images/Base-Clock/Clock_Icones_Date/Clock_Icones_Date_Down_{0}.png",
							GetDateName(DateAndTimeHelper.AddDays(currentTime, 1).Date)), UriKind.Relative));
			_nextDateImage.Visibility = Visibility.Visible;

			WeatherType weatherType =
				Repository.Game.WeatherSystem.GetWeatherType();

			// Weather is drawn only when both the weather type and its visualization exist;
			// otherwise the image is collapsed so an earlier picture does not stay on screen.
			if (weatherType != null && weatherType.Visualization != null)
			{
				_weatherImage.Source =
					ImageConvertor.ImageFromBuffer(
						weatherType.Visualization.Content1024768);
				_weatherImage.Visibility = Visibility.Visible;
			}
			else
				_weatherImage.Visibility = Visibility.Collapsed;

			// The context button is enabled only when a central view exists and it is neither
			// Schedule nor StudyOrder.
			_contextButton.IsEnabled = AmEnvironment.ViewDispatcher.CentralView != null
			                           && !IsScheduler(AmEnvironment.ViewDispatcher.CentralView.ViewIdentity);
		}

		private bool IsScheduler (ViewIdentity identity)
		{
			return identity == ViewIdentity.Schedule || identity == ViewIdentity.StudyOrder;
		}

		private string GetDateName (DateAM date)
		{
			// Days whose DayOfWeek is none map to the "H" suffix; other days give a two-digit
			// number, for example day 7 gives "07".
			if (date.DayOfWeek == DayOfWeekAM.none)
			{
				return "H";
			}

			return ((int) date.Day).ToString("00");
		}
	}
}
