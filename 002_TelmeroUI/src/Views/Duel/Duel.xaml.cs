/*
 * Shows one combat round between the player's side and an opponent, lets the player schedule
 * actions for themselves and their familiar through popup windows, and then resolves the round. On
 * load it starts a round and puts whichever combatant is a CombatantPlayer into challenger and the
 * other into challenged. It then fills the vitality, familiar and palette panels, and for a
 * monster opponent it may first offer a gift that can end the duel at once. Add and change clicks
 * on the two action list boxes open a popup, and the nested PopupDataProvider edits the round's
 * scheduler from it. The validate button resolves the round and sends an Endless command carrying
 * the outcome. The dispatcher Mode is set to Duel on load and back to Options on unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Telmero.Common;
using Telmero.Common.Commands;
using Telmero.Common.View;
using ContentModel;
using Telmero.CombatAndDuel;
using Telmero.Core.Interfaces;
using Telmero.GameSystems;
using Telmero.Inventory;
using Telmero.Objects;
using Telmero.Storage;
using Telmero.UI.Views.Common;
using Telmero.UI.Views.Information;
using Telmero.UI.Views.Portrait;
using Telmero.Wrappers;


namespace Telmero.UI.Views.Duel
{
	public partial class Duel : IContentView
	{
		#region Fields

		/// <summary>
		/// Player side of the duel, assigned in UserControl_Loaded through SetChallenger; later
		/// handlers read its combat round, palette and duel description.
		/// </summary>
		private Combatant challenger;
		private Combatant challenged;

		/// <summary>
		/// View that last sent a command other than Context through Process; on load it prevents
		/// the gift offer from reopening when the view is returning from the DuelGift view.
		/// </summary>
		private IView _source;

		#endregion

		#region Constructors

		public Duel()
		{
			InitializeComponent();

			// The player and familiar list boxes share ShowWindow; the four handlers differ only
			// in popup window type and in the add/change flag.
			playerActionsSpellsBox.AddClick += OnListBox_AddClick;
			playerFamiliarActions.AddClick += OnListBoxFamiliar_AddClick;

			playerActionsSpellsBox.ChangeClick += OnListBox_ChangeClick;
			playerFamiliarActions.ChangeClick += OnListBoxFamiliar_ChangeClick;
		}

		#endregion

		#region Public Properties

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.Duel; }
		}

		/// <summary>
		/// Keeps no state: the getter returns null and the setter discards its value.
		/// </summary>
		public IViewState ViewState
		{
			get
			{
				return null;
			}
			set
			{ }
		}

		/// <summary>
		/// Keeps no scroll state: the getter returns 0 and the setter discards its value.
		/// </summary>
		public double VerticalOffset
		{
			get
			{
				return 0;
			}
			set
			{ }
		}

		#endregion

		#region Public Methods

		public void Initialize(ICommandParam param)
		{
		}

		/// <summary>
		/// A Context command opens inspection of the opponent and returns before _source is
		/// recorded; any other command only stores its source.
		/// </summary>
		public void Process(IView source, ICommand command)
		{

			switch (command.CommandKey)
			{
				case CommandEnum.Context:
					OnContextCommand();
					return;

			}

			_source = source;
		}
		#endregion

		#region Public Static Methods

		/// <summary>
		/// Returns "Your" when the actor is the game player, so SetVitality writes "Your Vitality
		/// is 12"; for any other actor it uses the display name.
		/// </summary>
		public static string GetCombatantName(Combatant combatant)
		{
			return Repository.Game.SystemObjects.Player != combatant.Actor ? combatant.Actor.GameDisplayName : "Your";
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Sends an Inspect command for the opponent's actor; challenged is only set once
		/// UserControl_Loaded has run.
		/// </summary>
		private void OnContextCommand()
		{
			var commandDispatcher = CommandDispatcher.Instance;
			var command = new Command();
			command.CommandKey = CommandEnum.Inspect;
			var param = new InformationParam();
			param.Entity = challenged.Actor;
			command.Param = param;
			commandDispatcher.SendCommand(null, command);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Without an ongoing combat the view stays unpopulated and the dispatcher mode is left
			// unchanged.
			if (!Repository.Game.CombatSystem.IsCombat)
			{
				return;
			}

			var location = Repository.Game.VisitSystem.GetCurrentLocation(Repository.Game.SystemObjects.Player);

			if (location != null)
			{
				locationName.Text = location.GameDisplayName;
			}

			// The round must be started before GetCombatRound is read below for the action
			// counters.
			Repository.Game.CombatSystem.StartRound();

			// These two checks orient the pair so the player's combatant always lands in
			// challenger, whichever role the combat system gave it.
			if (Repository.Game.CombatSystem.Challenger is CombatantPlayer)
			{
				SetChallenger(Repository.Game.CombatSystem.Challenger);
				SetChallenged(Repository.Game.CombatSystem.Challenged);
			}

			if (Repository.Game.CombatSystem.Challenged is CombatantPlayer)
			{
				SetChallenger(Repository.Game.CombatSystem.Challenged);
				SetChallenged(Repository.Game.CombatSystem.Challenger);
			}

			// SetFamiliar already set the familiar panel; this block also reveals the player's
			// familiar action list and its counter.
			if (challenger.GetFamiliar() != null)
			{
				playerFamiliar.Visibility = Visibility.Visible;
				playerFamiliarActions.Visibility = Visibility.Visible;
				_familiarActionsRemain.Visibility = Visibility.Visible;
			}

			if (challenged.GetFamiliar() != null)
			{
				anyFamiliar.Visibility = Visibility.Visible;
				anyFamiliarActions.Visibility = Visibility.Visible;
			}

			if (challenged is CombatantStudent)
			{
				anyPalette.Visibility = Visibility.Visible;
			}

			if (challenged.Actor is Monster)
			{
				// say you can give a gift
				if (_source == null || _source.ViewIdentity != ViewIdentity.DuelGift)
				{
					// Lists gift candidates from the player's inventory, narrowed to the monster's
					// preferences only when the player has Full information on it.
					var items = GetItemsForGift(challenged.Actor as Monster);

					// sometimes we doesnt have any objects for gift
					if (items.Count != 0)
					{
						// The duel view is hidden while the gift view is shown and made visible
						// again after the send.
						Visibility = Visibility.Hidden;

						var param = new CommandParam();
						param.SetValue("DuelCharacter", challenged.Actor);
						param.SetValue("ItemsList", items);

						CommandDispatcher.Instance.SendCommand(this, new Command(CommandEnum.DisplayDuelGift, param));

						// The choice is read back from the same param object right after the send;
						// a missing value or one that is not an ItemInstance means no gift.
						var gift = param.GetValue("DuelGift") as ItemInstance;
						Visibility = Visibility.Visible;

						// An accepted gift stops combat and ends the duel with the player as
						// winner, skipping the round counters and the Duel mode below.
						if (gift != null && Repository.Game.GiftSystem.GiveToMonster(Repository.Game.SystemObjects.Player, (Monster)challenged.Actor, gift) == SystemExecutionResult.Success)
						{
							Repository.Game.CombatSystem.StopCombat(Repository.Game.SystemObjects.Player);

							var p = new CommandParam();
							p.SetValue("EndDuel", true);
							p.SetValue("Duel", challenger.CombatDescription.Duel);
							p.SetValue("WinnerDuel", Repository.Game.SystemObjects.Player);

							var command = new Command(CommandEnum.Endless, p);
							CommandDispatcher.Instance.SendCommand(this, command, true);
							return;
						}
					}
				}
			}


			// Counters come from the player's round, e.g. "You have 3 actions remaining";
			// ShowPopUp refreshes them after each popup.
			var round = Repository.Game.CombatSystem.GetCombatRound(challenger);
			_actionsRemain.Text = $"You have {round.GetRemainedPoint()} actions remaining";
			_familiarActionsRemain.Text = $"Your Familiar have {round.GetFamiliarRemainedPoint()} actions remaining";
			_range.Text = $"Combat Range is {Repository.Game.CombatSystem.CurrentCombat.Range}";
			CommandDispatcher.Instance.Mode = CommandEnum.Duel;
		}


		/// <summary>
		/// With Full information, an ItemType preference matches items whose template has that type
		/// and an Item preference matches the template itself. The Contains checks stop one
		/// instance being listed twice, e.g. when it matches both a type and an item preference.
		/// Otherwise the whole inventory is offered.
		/// </summary>
		private List<ItemInstance> GetItemsForGift(Monster monster)
		{
			Telmero.Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(Repository.Game.SystemObjects.Player);
			var choices = new List<ItemInstance>();

			// Only Full information narrows the choices to the monster's preferences
			if (Repository.Game.InformationSystem.GetInformationLevel(Repository.Game.SystemObjects.Player, monster) == InformationLevel.Full)
			{
				foreach (GiftPreference preference in monster.GiftPreferences)
				{
					object entity = GetSelectedObject(preference);

					if (entity is ItemType)
					{
						var itemType = entity as ItemType;

						foreach (ItemInstance item in inventory.InventoryItems)
						{
							if (item.Template.ItemType != null)
							{
								if (item.Template.ItemType == itemType && !choices.Contains(item))
								{
									choices.Add(item);
								}
							}
						}
					}

					if (entity is Item)
					{
						var itemObj = entity as Item;

						foreach (ItemInstance item in inventory.InventoryItems)
						{
							if (item.Template == itemObj && !choices.Contains(item))
							{
								choices.Add(item);
							}
						}
					}
				}
			}
			else
			{
				choices.AddRange(inventory.InventoryItems);
			}
			return choices;
		}

		/// <summary>
		/// Uses only the last Guid of the preference's gift; an empty list gives null, which
		/// matches neither branch of GetItemsForGift, so that preference is skipped.
		/// </summary>
		private object GetSelectedObject(GiftPreference giftPreference)
		{
			List<Guid> guids = giftPreference.Gift.Guids;
			if (guids.Count == 0)
			{
				return null;
			}

			return Repository.GetObject(guids[guids.Count - 1]);
		}

		/// <summary>
		/// Runs AI scheduling, pre-processing and processing in that order, then closes the window
		/// and sends Endless. A Success status keeps the duel going with null Duel and winner; any
		/// other status ends it with the winner's actor, or null when the combat has no winner.
		/// </summary>
		private void ValidateButton_Click(object sender, RoutedEventArgs e)
		{
			Repository.Game.CombatSystem.SetAIActions();
			Repository.Game.CombatSystem.PreProcessRound();
			CombatStatus combatStatus = Repository.Game.CombatSystem.ProcessRound();
			CommandDispatcher.Instance.SendCommand(this, new Command { CommandKey = CommandEnum.CloseWindow });

			CommandDispatcher.Instance.IsSynchro = false;
			CommandParam parameters = new CommandParam();
			if (combatStatus == CombatStatus.Success)
			{
				parameters.SetValue("EndDuel", false);
				parameters.SetValue("Duel", null);
				parameters.SetValue("WinnerDuel", null);
			}
			else
			{
				parameters.SetValue("EndDuel", true);
				parameters.SetValue("Duel", challenger.CombatDescription.Duel);
				parameters.SetValue("WinnerDuel",
					Repository.Game.CombatSystem.CurrentCombat.Winner == null
							? null
							: Repository.Game.CombatSystem.CurrentCombat.Winner.Actor);
			}

			var command = new Command(CommandEnum.Endless, parameters);
			CommandDispatcher.Instance.SendCommand(this, command, true);
		}


		/// <summary>
		/// Builds a provider on the player's round. In change mode it selects the clicked row's
		/// item, and that setter pulls the item out of the scheduler while the popup is open. After
		/// the modal popup a null selection removes the row in change mode, and a new selection
		/// appends a row in add mode.
		/// </summary>
		private void ShowWindow(object sender, RoutedEventArgs e, Window window, bool change)
		{
			// Only the player's spell box counts as the combatant; any other sender, i.e. the
			// familiar list, edits the familiar's scheduler.
			var actionsOwner = sender == playerActionsSpellsBox ? ActionsOwner.Combatant : ActionsOwner.Familiar;

			var dataProvider = new PopupDataProvider(actionsOwner, Repository.Game.CombatSystem.GetCombatRound(challenger));
			if (change)
			{
				dataProvider.SelectedCombatItem = (sender as DuelListBox).ClickedListBoxRow.DataContext as CombatSchedulerItem;
				// A row whose DataContext is not a CombatSchedulerItem leaves the selection null,
				// so the popup opens with nothing preselected.
				if (dataProvider.SelectedCombatItem != null)
				{
					(window as IPopupWindow).SelectedObject = dataProvider.SelectedCombatItem.Action;
				}
			}
			else
			{
				(window as IPopupWindow).SelectedObject = dataProvider.SelectedCombatItem = null;
			}

			if (window is IPopupWindow)
			{
				(window as IPopupWindow).LoadData(dataProvider);
			}
			// ShowDialog inside ShowPopUp blocks, so the checks below see the provider's state
			// after the popup closed.
			ShowPopUp(window, e.OriginalSource as UIElement);

			if (change)
			{
				if (dataProvider.SelectedCombatItem == null)
				{
					(sender as DuelListBox).RemoveClickedRow();
				}
			}
			else
			{
				if (dataProvider.SelectedCombatItem != null)
				{
					var duelListBox = sender as DuelListBox;
					duelListBox.AddItem(dataProvider.SelectedCombatItem);
				}
			}
		}

		private void OnListBox_AddClick(object sender, RoutedEventArgs e)
		{
			var window = CreatePlayerPopupWindow();

			ShowWindow(sender, e, window, false);
		}

		private void OnListBoxFamiliar_AddClick(object sender, RoutedEventArgs e)
		{
			var window = CreateFamiliarPopupWindow();

			ShowWindow(sender, e, window, false);
		}

		private void OnListBox_ChangeClick(object sender, RoutedEventArgs e)
		{
			var window = CreatePlayerPopupWindow();

			ShowWindow(sender, e, window, true);
		}

		private void OnListBoxFamiliar_ChangeClick(object sender, RoutedEventArgs e)
		{
			var window = CreateFamiliarPopupWindow();

			ShowWindow(sender, e, window, true);
		}

		/// <summary>
		/// The player and familiar factories differ only in the window class, left-top or
		/// left-bottom; both load the same three orb images.
		/// </summary>
		private static PopupLeftTopWindow CreatePlayerPopupWindow()
		{
			var window = new PopupLeftTopWindow();

			window.OrbOffImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-Off.png", UriKind.Relative));
			window.OrbOnImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-Off.png", UriKind.Relative));
			window.OrbHoverImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-On.png", UriKind.Relative));

			return window;
		}

		private static PopupLeftBottomWindow CreateFamiliarPopupWindow()
		{
			var window = new PopupLeftBottomWindow();

			window.OrbOffImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-Off.png", UriKind.Relative));
			window.OrbOnImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-Off.png", UriKind.Relative));
			window.OrbHoverImageSource = new BitmapImage(new Uri("/Telmero.UI;component/Images/UI-Duel/UI-Duel-Popup-Orbe-On.png", UriKind.Relative));

			return window;
		}

		/// <summary>
		/// Places the window so its ButtonPosition lies on the clicked element's screen origin,
		/// e.g. element at (400, 300) with ButtonPosition (20, 15) gives Left 380, Top 285. Manual
		/// startup is needed for WPF to honour Left and Top.
		/// </summary>
		private void ShowPopUp(Window window, UIElement clickedButton)
		{
			var pos = clickedButton.PointToScreen(new Point(0, 0));

			if (window is IPopupWindow)
			{
				window.Left = pos.X - (window as IPopupWindow).ButtonPosition.X;
				window.Top = pos.Y - (window as IPopupWindow).ButtonPosition.Y;
			}

			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Owner = Application.Current.MainWindow;
			window.ShowDialog();

			// The popup may have spent action points or palette phemes, so the counters and the
			// player's palette are refreshed after it closes.
			var round = Repository.Game.CombatSystem.GetCombatRound(challenger);
			_actionsRemain.Text = $"You have {round.GetRemainedPoint()} actions remaining";
			_familiarActionsRemain.Text = $"Your Familiar have {round.GetFamiliarRemainedPoint()} actions remaining";
			playerPalette.SetItems(challenger.Palette.Phemes);
		}

		/// <summary>
		/// Empties both player action lists and fills the vitality, familiar and palette panels for
		/// this combatant.
		/// </summary>
		private void SetChallenger(Combatant сhallenger)
		{
			challenger = сhallenger;
			playerActionsSpellsBox.SetItems(null);
			playerFamiliarActions.SetItems(null);
			SetVitality(сhallenger, playerVitalityTextBlock);
			SetFamiliar(сhallenger, true);
			SetPallete(сhallenger, playerPalette);
		}

		/// <summary>
		/// Also points the opponent portrait at the combatant's actor.
		/// </summary>
		private void SetChallenged(Combatant сhallenged)
		{
			challenged = сhallenged;
			anyPortrait.Actor = сhallenged.Actor;
			SetVitality(сhallenged, anyVitalityTextBlock);
			SetFamiliar(сhallenged, false);
			SetPallete(сhallenged, anyPalette);
		}

		private void SetVitality(Combatant combatant, TextBlock textBlock)
		{
			textBlock.Text = $"{GetCombatantName(combatant)} Vitality is {combatant.Vitality}";
		}

		// combatant is the owner of the Familiar
		private void SetFamiliar(Combatant combatant, bool isChallengerFamiliar)
		{
			// Only Character actors yield a familiar; otherwise the matching panel is hidden.
			Familiar familiar = GetFamiliar(combatant);
			DuelFamiliar duelFamiliar = isChallengerFamiliar ? playerFamiliar : anyFamiliar;

			if (familiar == null)
			{
				duelFamiliar.Visibility = Visibility.Hidden;
			}
			else
			{
				duelFamiliar.SetFamiliar(combatant, familiar);
				duelFamiliar.Visibility = Visibility.Visible;
				// The player's familiar caption is left as it is; only the opponent's is renamed.
				if (!isChallengerFamiliar)
				{
					anyFamiliarActions.Caption = $"{GetCombatantName(combatant)} Familiar Actions:";
				}
			}
		}

		/// <summary>
		/// A null palette leaves the list's items unchanged; only a non-player combatant gets a
		/// "&lt;name&gt;'s Palette:" caption.
		/// </summary>
		private void SetPallete(Combatant combatant, DuelListBox listBox)
		{
			if (combatant.Palette != null)
			{
				listBox.SetItems(combatant.Palette.Phemes);
			}

			if (!(combatant is CombatantPlayer))
			{
				listBox.Caption = $"{combatant.Actor.GameDisplayName}'s Palette:";
			}
		}
		#endregion

		#region Private Static Methods

		private static Familiar GetFamiliar(Combatant combatant)
		{
			Familiar familiar = null;
			if (combatant.Actor is Character)
			{
				familiar = (combatant.Actor as Character).Familiar;
			}
			return familiar;
		}

		#endregion

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			//Clear the command dispatcher workspace
			CommandDispatcher.Instance.Mode = CommandEnum.Options;
		}

		/// <summary>
		/// Selects which of the round's two schedulers, combatant or familiar, a popup edits.
		/// </summary>
		private enum ActionsOwner
		{
			Combatant,
			Familiar
		}

		/// <summary>
		/// Bridges one popup and one CombatRound. The popup reads MenuItems, then
		/// GetRightCollection for a menu entry and GetDescription or GetDetails for a hovered
		/// object, and ends with OnConfirmClick, OnRemoveClick or OnLeaveAsIs.
		/// </summary>
		private class PopupDataProvider : IDataProvider
		{
			#region Private Fields

			/// <summary>
			/// These strings are both the menu labels and the switch keys in GetRightCollection.
			/// </summary>
			private const string ChooseAction_Item = "Choose Action";
			private const string CastSpell_Item = "Cast Spell";
			private const string UseItem_Item = "Use Item";
			private const string UseAbility_Item = "Use Ability";

			private readonly ActionsOwner actionsOwner;
			private readonly CombatRound round;
			private CombatSchedulerItem selectedCombatItem;
			/// <summary>
			/// Pheme picker built by the latest GetDetails call for a spell with rolls; it is reset
			/// on every call, so AddAdditionalPhemes works from the last shown details.
			/// </summary>
			private PhemesControl _phemesControl;

			#endregion

			public PopupDataProvider(ActionsOwner actionsOwner, CombatRound round)
			{
				this.round = round;
				this.actionsOwner = actionsOwner;
			}

			#region Public Properties

			/// <summary>
			/// Assigning a non-null item removes it from the owner's scheduler; SetSchedulerItem
			/// puts it back. Assigning null only clears the field.
			/// </summary>
			public CombatSchedulerItem SelectedCombatItem
			{
				get
				{
					return selectedCombatItem;
				}
				set
				{
					selectedCombatItem = value;

					if (selectedCombatItem != null)
					{
						if (actionsOwner == ActionsOwner.Combatant)
						{
							round.RemoveSchedulerItem(selectedCombatItem);
						}
						else
						{
							round.RemoveFamiliarSchedulerItem(selectedCombatItem);
						}
					}
				}
			}

			public string MenuDisplayMemberPath
			{
				get { return ""; }
			}

			public string RightDisplayMemberPath
			{
				get { return "GameDisplayName"; }
			}

			#endregion

			#region IDataProvider Members

			/// <summary>
			/// A new array on each read, always in this fixed menu order.
			/// </summary>
			public ICollection MenuItems
			{
				get
				{
					return new[]
                    {
                        ChooseAction_Item,
                        CastSpell_Item,
                        UseItem_Item,
                        UseAbility_Item,
                    };
				}
			}


			/// <summary>
			/// Only spell uses with a live picker are affected: the spell's existing additional
			/// phemes are cleared, then each selected pheme is added through the round.
			/// </summary>
			private void AddAdditionalPhemes(object rightObject)
			{
				if (rightObject is SpecialActionUseAbilitySpellEx)
				{
					if (((SpecialActionUseAbilitySpellEx)rightObject).UseEntityWrapper is SpellEx && _phemesControl != null)
					{
						var phemes = _phemesControl.SelectedPhemes;
						// Components of an earlier plan went back to the palette when it was removed.
						_phemesControl.SpellEx.AdditionalPhemes.Clear();
						foreach (var pheme in phemes)
						{
							_phemesControl.Round.AddAdditionalPheme(_phemesControl.SpellEx, pheme);
						}
					}
				}
			}

			/// <summary>
			/// Returns the phemes attached to a spell action, leaving out those the prevent system
			/// blocks for its initiator; non-spell actions or a null Action give an empty list.
			/// </summary>
			private List<Pheme> GetAdditionalPhemes(ActionEx actionEx)
			{
				var character = actionEx.Initiator as Character;
				var result = new List<Pheme>();

				if (actionEx.Action != null && actionEx is SpecialActionUseAbilitySpellEx)
				{
					if (((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper is SpellEx)
					{
						var spellEx = ((SpecialActionUseAbilitySpellEx)actionEx).UseEntityWrapper as SpellEx;

						result.AddRange(
							from phemeEx in spellEx.AdditionalPhemes
							where !Repository.Game.PreventSystem.IsPhemePrevented(character, phemeEx.Pheme)
							select phemeEx.Pheme);
					}
				}

				return result;
			}

			/// <summary>
			/// Re-registers the selected item with the scheduler that matches the owner; does
			/// nothing when no item is selected.
			/// </summary>
			private void SetSchedulerItem()
			{
				if (SelectedCombatItem != null)
				{
					if (actionsOwner == ActionsOwner.Combatant)
					{
						round.SetSchedulerItem(SelectedCombatItem);
					}
					else
					{
						round.SetFamiliarSchedulerItem(SelectedCombatItem);
					}
				}
			}

			/// <summary>
			/// Each query receives the item being changed, or null when adding. Familiars get empty
			/// lists for spells and items. An unknown or null menu entry gives null.
			/// </summary>
			public ICollection GetRightCollection(object menuItem)
			{
				var item = menuItem as string;
				var selectedItem = SelectedCombatItem;

				ICollection items = null;

				if (actionsOwner == ActionsOwner.Combatant)
				{
					switch (item)
					{
						case ChooseAction_Item:
							items = round.GetActions(selectedItem);
							break;
						case CastSpell_Item:
							items = round.GetSpells(selectedItem);
							break;
						case UseItem_Item:
							items = round.GetItems(selectedItem);
							break;
						case UseAbility_Item:
							items = round.GetAbilities(selectedItem);
							break;
						default:
							break;
					}
				}
				else if (actionsOwner == ActionsOwner.Familiar && item != null)
				{
					switch (item)
					{
						case ChooseAction_Item:
							items = round.GetFamiliarActions(selectedItem);
							break;
						case CastSpell_Item:
							items = new List<ActionEx>();
							break;
						case UseItem_Item:
							items = new List<ActionEx>();
							break;
						case UseAbility_Item:
							items = round.GetFamiliarAbilities(selectedItem);
							break;
						default:
							break;
					}
				}

				return items;
			}

			/// <summary>
			/// Checks in order: pheme wrappers, bare phemes, spell or ability uses through the
			/// wrapped entity, special actions' own text, then the plain action; anything else
			/// gives null.
			/// </summary>
			public string GetDescription(object rightObject)
			{
				if (rightObject is PhemeEx)
				{
					return ((PhemeEx)rightObject).Pheme.Description;
				}

				if (rightObject is Pheme)
				{
					return ((Pheme)rightObject).Description;
				}

				var action = rightObject as ActionEx;

				if (action != null)
				{
					if (action is SpecialActionUseAbilitySpellEx)
					{
						var ex = (SpecialActionUseAbilitySpellEx)action;

						return ex.UseEntityWrapper.ActionEntity.Description;
					}

					if (action is SpecialActionBaseEx)
					{
						return ((SpecialActionBaseEx)rightObject).Description;
					}

					return action.Action.Description;
				}

				return null;
			}

			/// <summary>
			/// Only a spell use whose spell has at least one roll gets a PhemesControl; if it is
			/// the action being changed, matched by RealActionEntity, its current phemes start
			/// marked. A null Action gives an empty descriptor.
			/// </summary>
			public ObjectDescriptor GetDetails(object rightObject)
			{
				var descriptor = new ObjectDescriptor();
				_phemesControl = null;

				if (rightObject is ActionEx)
				{
					var actionEx = rightObject as ActionEx;
					if (actionEx.Action != null)
					{
						if (rightObject is SpecialActionUseAbilitySpellEx)
						{
							// construct phemes panel and put him on the details place
							var described = (SpecialActionUseAbilitySpellEx)rightObject;
							var useWrapper = described.UseEntityWrapper;
							var wrapper = useWrapper as SpellEx;

							if (wrapper != null && wrapper.Spell.Rolls.Count > 0)
							{
								_phemesControl = new PhemesControl(round, (rightObject as SpecialActionUseAbilitySpellEx).UseEntityWrapper as SpellEx);
								if (SelectedCombatItem != null && actionEx.RealActionEntity == SelectedCombatItem.Action.RealActionEntity)
								{
									_phemesControl.MarkSelectedPhemes(GetAdditionalPhemes(SelectedCombatItem.Action));
								}

								descriptor.UIElement = _phemesControl;
							}

							descriptor.Description = ((SpecialActionUseAbilitySpellEx)rightObject).UseEntityWrapper.ActionEntity.Description;
						}
						else if (rightObject is SpecialActionBaseEx)
						{
							descriptor.Description = ((SpecialActionBaseEx)rightObject).Description;
						}
						else
						{
							descriptor.Description = actionEx.Action.Description;
						}
					}
				}

				return descriptor;
			}

			/// <summary>
			/// Keeps the item being changed: its additional phemes are taken from the combatant's
			/// palette and it is re-registered, undoing the removal made when it was selected. In
			/// add mode nothing happens.
			/// </summary>
			public void OnLeaveAsIs()
			{
				if (SelectedCombatItem != null)
				{
					var action = SelectedCombatItem.Action;
					var phemes = GetAdditionalPhemes(action);

					foreach (var pheme in phemes)
					{
						round.Combatant.Palette.RemovePheme(pheme);
					}

					SetSchedulerItem();
				}
			}

			/// <summary>
			/// A null choice is ignored. Phemes are applied first, then the existing item gets the
			/// new action, or a new item wraps a clone of the choice; either way it is registered,
			/// and ShowWindow appends a row for the new one.
			/// </summary>
			public void OnConfirmClick(object rightObject)
			{
				if (rightObject == null)
				{
					return;
				}

				AddAdditionalPhemes(rightObject);

				if (SelectedCombatItem != null)
				{
					SelectedCombatItem.Action = rightObject as ActionEx;
				}
				else
				{
					SelectedCombatItem = new CombatSchedulerItem(ActionHelper.CloneActionEx(rightObject as ActionEx));
				}
				SetSchedulerItem();
			}

			/// <summary>
			/// The item was already removed from the scheduler when selected; clearing the
			/// selection makes ShowWindow drop its row.
			/// </summary>
			public void OnRemoveClick(object rightObject)
			{
				SelectedCombatItem = null;
			}

			#endregion
		}
	}
}
