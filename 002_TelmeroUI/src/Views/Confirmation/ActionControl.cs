/*
 * Confirmation row for one action. It shows an EffectControl per relevant effect and lets the
 * player pick a location, use blackmail and spend a stress bonus. The constructor stores its
 * arguments before InitializeComponent, then defaults Location to the player's owner location,
 * which also writes it into the action. It builds the effect list and, for ability spells, may
 * replace and lock the location. Effect controls report back through Changed, which re-checks
 * blackmail and can lock the location before the event is re-raised. WayChanged is passed straight
 * through.
 */
namespace Telmero.UI.Views.Confirmation
{
	using Telmero.Scheduler;
	using Telmero.UI.Views.Common;
	using Telmero.Wrappers;
	using ContentModel;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public partial class ActionControl : UserControl
	{
		/// <summary>
		/// The constructor always overwrites this default with its argument.
		/// </summary>
		private readonly GridLength _centralWidth = new GridLength(100);
		private readonly ActionEx _action;
		private List<Telmero.Resolving.PlayerStepChoice> _confirmations;
		private Location _location;
		private readonly ActionSchedulerItem _schedulerItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionControl"/> class. 
		/// At the constructor layout initialize
		/// </summary>
		/// <param name="centralWidth">Width of the central.</param>
		/// <param name="action">The action.</param>
		/// <param name="confirmations">The confirmations.</param>
		public ActionControl(GridLength centralWidth, ActionEx action, 
			List<Telmero.Resolving.PlayerStepChoice> confirmations, ActionSchedulerItem schedulerItem)
		{
			this._centralWidth = centralWidth;
			this._action = action;
			this._confirmations = confirmations;
			this._schedulerItem = schedulerItem;

			// The Location setter below writes _locationName and _action. So _action must already
			// be assigned and the components created before it runs.
			this.InitializeComponent();
			this.Location = Telmero.Storage.Repository.Game.VisitSystem.GetOwnerLocation(Telmero.Storage.Repository.Game.SystemObjects.Player);

			this.InitializeEffectsList(action, confirmations);
			this._actionName.Text = this._action.GameDisplayName;
			// The stress bonus label is greyed when the action has no rolls.
			this._stressBonusLabel.Style = this._action.Rolls.Count > 0
												? (Style)FindResource("LabelStyle")
												: (Style)FindResource("GrayedLabelStyle");

			// For an ability spell, the location becomes the first known location offering that
			// ability. That location is then locked so the player cannot change it.
			if (action is SpecialActionUseAbilitySpellEx)
				if (((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper is AbilityEx)
				{
					Ability ability = ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper.ActionEntity as Ability;
					if(ability != null)
					{
						Location location = GetLocation(ability, Telmero.Storage.Repository.Game.SystemObjects.Player);
						if(location != null)
						{
							this.Location = location;
							this._locationName.IsEnabled = false;
							this._locationButton.IsEnabled = false;
						}
					}
				}
		}

		private Location GetLocation(Ability ability, Player player)
		{
			// Returns the first location, in list order, whose Abilities contain the ability. It
			// gives null when the list is empty or nothing matches.
			var locationList = Telmero.Storage.Repository.Game.InformationSystem.GetFullInformationLevelEntities<Location>(player);
			if (locationList.Count > 0)
			{
				foreach (var location in locationList)
					if (location.Abilities.Contains(ability))
						return location;
			}
			return null;
		}

		#region Public Prop

		/// <summary>
		/// Gets or sets a value indicating whether [is additional options enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [is additional options enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool IsAdditionalOptionsEnabled
		{
			get
			{
				// Only Visible counts as enabled. The setter hides the grid with Collapsed, so it
				// gives up its layout space.
				return this._additionalOptionsGrid.Visibility == Visibility.Visible;
			}
			set
			{
				this._additionalOptionsGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		public Location Location
		{
			get 
			{
				return this._location;
			}
			set 
			{
				// A null value is stored, but the label and the action keep their previous
				// location.
				this._location = value;
				if (this._location != null)
				{
					this._locationName.Text = this._location.GameDisplayName;
					this._action.Location = this._location;
				}
			}
		}

		#endregion

		#region Public Event

		/// <summary>
		/// Occurs when [changed].
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Occurs when [way changed].
		/// </summary>
		public event WayChangedEventHandler WayChanged;

		#endregion

		#region Private Method

		/// <summary>
		/// Initializes the effects list.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="confirmations">The confirmations.</param>
		private void InitializeEffectsList(ActionEx action, List<Telmero.Resolving.PlayerStepChoice> confirmations)
		{
			this._effects.Children.Clear();
			List<EffectEx> scope = null;
			// For ability-spell actions, the effects come from the used entity's wrapper rather
			// than from the action itself.
			if (action is SpecialActionUseAbilitySpellEx)
				scope = ((SpecialActionUseAbilitySpellEx)action).UseEntityWrapper.FullResolvedEffectListForConfirmation;
			else
				scope = action.FullResolvedEffectListForConfirmation;

			foreach (EffectEx effect in scope)
			{
				// A Burglary or Search effect anywhere in the list locks the location selector.
				if (effect.Effect.EffectType == EffectType.Burglary ||
					effect.Effect.EffectType == EffectType.Search)
				{
					this._locationName.IsEnabled = false;
					this._locationButton.IsEnabled = false;
				}

				// A player choice is matched to its effect by Guid. The first match wins, and null
				// means the effect has no choice.
				var controlResult = confirmations.Find(confirmation => confirmation.EffectEx.Guid == effect.Guid);
				// Effects of hidden types still get a control when a player choice exists for
				// them.
				if (this.IsEffectInfoVisible(effect.Effect.EffectType) || controlResult != null)
				{
					var exitBrush = Telmero.UI.Utilities.DifficultForegroundConverter
						.GetExitBrush(Telmero.Storage.Repository.Game.ActionSystem.GetExecutionDifficult(action, effect, this._schedulerItem));

					var ctrl = new EffectControl(this._schedulerItem)
					               	{
					               		CentralColumnWidth = this._centralWidth,
					               		DifficultyBrush = exitBrush,
					               		ActionEx = action,
					               	};
					ctrl.WayChanged += new WayChangedEventHandler(ctrl_WayChanged);

					// Only choice-backed controls subscribe to Changed. Info-only controls never
					// trigger blackmail or location updates.
					if (controlResult != null)
					{
						ctrl.Changed += new EventHandler(ctrl_Changed);
						ctrl.SetPlayerChoice(controlResult, action);
					}
					else
						ctrl.SetEffectInformation(effect);

					this._effects.Children.Add(ctrl);
				}
			}

			// Blackmail visibility is computed once all controls exist, because it scans
			// _effects.Children.
			this.UpdateBlackmail();
		}

		private bool IsEffectInfoVisible(EffectType type)
		{
			switch (type)
			{
				// These types are shown only when a player choice exists for the effect.
				case EffectType.Free:
				case EffectType.Vision:
				case EffectType.Clairvoyance:
				case EffectType.Telepathy:
				case EffectType.Shapeshift:
				case EffectType.Transmutation:
				case EffectType.Disguise:
				case EffectType.Invisibility:
				case EffectType.Illusion:
				case EffectType.Society:
				case EffectType.Gender:
				case EffectType.Age:
					return false;

				default:
					return true;
			}
		}

		/// <summary>
		/// Handles the Changed event of the ctrl control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ctrl_Changed(object sender, EventArgs e)
		{
			// Blackmail is recalculated first, then the location may be locked to the effect's
			// required location. Changed is raised last, so listeners already see the new
			// Location.
			this.UpdateBlackmail();

			if (sender is EffectControl)
			{
				EffectControl ctrl = (EffectControl)sender;
				if (ctrl.RequiredLocation != null)
				{
					this.Location = ctrl.RequiredLocation;
					this._locationName.IsEnabled = false;
					this._locationButton.IsEnabled = false;
				}
			}

			if (this.Changed != null)
				this.Changed(this, EventArgs.Empty);
		}

		private void UpdateBlackmail()
		{
			// Becomes true at the first character target the player holds blackmail on, scanning
			// controls in order. The search stops there.
			bool isBlackmailPoint = false;
			foreach (var obj in this._effects.Children)
			{
				if (obj is EffectControl)
				{
					var playerChoice = ((EffectControl)obj).GetPlayerChoice();
					if(playerChoice != null)
					{
						// Targets come from the player choice's Target section when there is one,
						// otherwise from the effect information.
						var targets = playerChoice.GetSectionTargetEx(Telmero.Resolving.ResolveSection.Target);
						if(targets != null)
						{
							foreach (var target in targets)
							{
								if (target is Character &&
								    Telmero.Storage.Repository.Game.InformationSystem.BlackmailSystem.GetBlackmailCount(
								    	Telmero.Storage.Repository.Game.SystemObjects.Player, (Character) target) > 0)
								{
									isBlackmailPoint = true;
									break;
								}
							}
						}
					}
					else
					{
						var effectInformation = ((EffectControl) obj).GetEffectInformation();
						if (effectInformation != null)
						{
							foreach (PersistEntity target in effectInformation.Targets)
							{
								if (target is Character &&
								    Telmero.Storage.Repository.Game.InformationSystem.BlackmailSystem.GetBlackmailCount(
								    	Telmero.Storage.Repository.Game.SystemObjects.Player, (Character) target) > 0)
								{
									isBlackmailPoint = true;
									break;
								}
							}
						}
					}

					// The inner break only leaves the target loop. This check leaves the loop over
					// controls.
					if (isBlackmailPoint)
						break;
				}
			}

			// Hidden rather than Collapsed, so the checkbox and text keep their layout space.
			this._blackmailCheckBox.Visibility = isBlackmailPoint ? Visibility.Visible : Visibility.Hidden;
			this._blackmailText.Visibility = isBlackmailPoint ? Visibility.Visible : Visibility.Hidden;
		}

		private void ctrl_WayChanged(object sender, WayChangedEventArgs args)
		{
			if (this.WayChanged != null)
				this.WayChanged(this, args);
		}

		private void _locationButton_Click(object sender, RoutedEventArgs e)
		{
			this.SelectLocation(sender as Button);
		}

		private void _locationName_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.SelectLocation(this._locationButton);
		}

		private void SelectLocation(Button button)
		{
			// Disabling either the name or the button blocks the dialog.
			if (!this._locationName.IsEnabled || !this._locationButton.IsEnabled)
				return;

			// The dialog is placed at fixed offsets up and to the left of the button's top-left
			// corner on screen.
			Point point = button.PointToScreen(new Point(0, 0));
			Telmero.UI.Views.Common.SelectionLocationWindow locationSelector = new Telmero.UI.Views.Common.SelectionLocationWindow();
			var player = Telmero.Storage.Repository.Game.SystemObjects.Player;
			var preventor = Telmero.Storage.Repository.Game.PreventSystem;
			var accessLocations = Telmero.Storage.Repository.Game.InformationSystem.GetFullInformationLevelEntities<Location>(player) as List<Location>;
			// Walks backwards so RemoveAt does not shift entries not yet visited.
			for (int i = accessLocations.Count - 1; i >= 0; i-- )
				if (preventor.IsPrevented(player, accessLocations[i]))
					accessLocations.RemoveAt(i);

			// Drops locations named "Character's room" and keeps only those with at least one
			// automatic ability.
			accessLocations = new List<Location>(accessLocations.Where(p => p.Name != "Character's room" && p.Abilities.Count > 0 && p.Abilities.Where(a=>a.IsAutomatic).Count() > 0));
			// Sorted by name with culture-sensitive string comparison. The owner location is then
			// put first, or is the only entry when nothing passed the filter.
			accessLocations.Sort((x, y) => x.Name.CompareTo(y.Name));
			if (accessLocations.Count == 0)
				accessLocations.Add(Telmero.Storage.Repository.Game.VisitSystem.GetOwnerLocation(player));
			else
				accessLocations.Insert(0, Telmero.Storage.Repository.Game.VisitSystem.GetOwnerLocation(player));

			locationSelector.SelectionSource = accessLocations;
			locationSelector.SelectedObject = this.Location;
			locationSelector.Left = point.X - 750;
			locationSelector.Top = point.Y - 334;
			locationSelector.Owner = Application.Current.MainWindow;
			locationSelector.ShowDialog();

			// If the dialog leaves something that is not a Location, the setter receives null and
			// the previous location stays shown.
			this.Location = locationSelector.SelectedObject as Location;
		}
		#endregion

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// An indeterminate (null) check state counts as false.
			this._action.UseBlackmail = this._blackmailCheckBox.IsChecked ?? false;
		}

		private void _stressBonusTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			// The previous bonus is refunded first, so it counts as available again. Example: old
			// bonus 2 and 3 points available after the refund, with 6 typed. The new bonus is
			// min(3, 6) = 3, and spent points rise by 3.
			Telmero.Storage.Repository.Game.StressSystem.SpendedStressPoints -= this._action.StressBonus;
			var availableStresses = Telmero.Storage.Repository.Game.StressSystem.GetAvailableStressPoints();
			// Negative input becomes 0. Convert.ToInt32 rounds a decimal to the nearest integer
			// with ties to even, so 2.5 gives 2.
			var inputStresses = Math.Max(Convert.ToInt32(this._stressBonusTextBox.Value), 0);
			var addedStresses = Math.Min(availableStresses, inputStresses);
			Telmero.Storage.Repository.Game.StressSystem.SpendedStressPoints += addedStresses;
			this._action.StressBonus = addedStresses;
			
			// Writes back the clamped value. A second run with that value refunds and re-charges
			// the same amount, so the totals stay the same.
			this._stressBonusTextBox.Value = addedStresses;
		}
	}
}
