/*
 * The game screen's central control: it takes commands from the dispatcher and sends each one to
 * the right place. That can be its right panel, left panel, clock, a central area
 * (_mainControlPlace), a top area (_topControlPlace) or a modal window. Process switches on the
 * command key. ReloadPanel swaps the central content, and AllowButtons shows or hides the three
 * navigation buttons and records the toggled one in _selectedButtonIndex. The click handlers and
 * keyboard shortcuts read that index so they don't resend the active view. On load, images and the
 * portrait come from ArtChache and a Refresh is sent. A one-shot timer then uses the flag set in
 * Initialize to start the opening story and sends DisplayProject.
 */
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core;
using Telmero.Core.Interfaces;
using Telmero.DateAndTime;
using Telmero.Effects.Param;
using Telmero.Resolving;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Artificing;
using Telmero.UI.Views.Common;
using Telmero.UI.Views.Display;
using Telmero.UI.Views.Enchant;
using Telmero.UI.Views.Menu;
using Telmero.UI.Views.Rimbal;
using Telmero.UI.Views.Storyline;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telmero.UI.Views.Confirmation;
using ContentModel;
using System.Windows.Threading;
using Telmero.Storage;

namespace Telmero.UI.Views {
    public partial class MainContainer : UserControl, IMainContainerView {
        /// <summary>
        /// Set by Initialize from StartParam.IsNewGame and read once in _timer_Tick to decide
        /// whether the opening story is started.
        /// </summary>
        private bool _isNewGameStart = false;
        /// <summary>
        /// Created in UserControl_Loaded; its tick handler stops it and unsubscribes, so the
        /// deferred start-up work runs once per load.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Last index stored by AllowButtons while showing the buttons; hiding them leaves it
        /// unchanged. Starts at 0, so until AllowButtons stores another value a project button
        /// click sends nothing.
        /// </summary>
        private int _selectedButtonIndex;
        /// <summary>
        /// Time sent with the last Refresh by SendUpdateCommand; it starts null, so the first call
        /// always sends.
        /// </summary>
        private GeneralTime _shownTime = null;

        public MainContainer() {
            // Builds the XAML elements (_rightPanel, _mainControlPlace, the buttons and so on)
            // that every other member uses.
            InitializeComponent();
        }

        #region IMainContainerView Members

        /// <summary>
        /// Always reports MainContainer, whatever view is shown in the central area.
        /// </summary>
        public Telmero.Common.View.ViewIdentity ViewIdentity {
            get { return Telmero.Common.View.ViewIdentity.MainContainer; }
        }

        /// <summary>
        /// The container keeps no view state: reads give null and assignments are discarded.
        /// </summary>
        public Telmero.Common.View.IViewState ViewState {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Reads always give 0 and assignments are discarded.
        /// </summary>
        public double VerticalOffset {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Command keys with no case here fall out of the switch and are ignored.
        /// </summary>
        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command) {
            switch (command.CommandKey) {
                case CommandEnum.DisplayArtificeDetails:
                case CommandEnum.DisplayEnchantDetails:
                case CommandEnum.DisplayPromote:
                case CommandEnum.DisplayRimbalDetails:
                case CommandEnum.DisplayCraftman:
                case CommandEnum.DisplayHaunt:
                case CommandEnum.Feedback:
                case CommandEnum.ShowInformation:
                case CommandEnum.ShowInformationObject:
                case CommandEnum.ShowInformationForItem:
                case CommandEnum.MainLeftViewInformation:
                case CommandEnum.Information:
                case CommandEnum.Inspect:
                case CommandEnum.ShowContext:
                case CommandEnum.DisplayMagistralInfo:
                case CommandEnum.ShowSkillInformation:
                case CommandEnum.ShowLore:
                case CommandEnum.ShowRelations:
                case CommandEnum.ShowClique:
                case CommandEnum.ShowFamilar:
                case CommandEnum.ShowTelmeroMenu:
                case CommandEnum.OpenAnswerBook: {
                    // Information-style commands go to the right panel unchanged; the central view
                    // stays as it is.
                    _rightPanel.Process(source, command);
                }
                break;

                case CommandEnum.ConfirmDialogShow:
                case CommandEnum.ResolvePlayerStep:
                case CommandEnum.CH_PlayerMakeStepForResolve:
                case CommandEnum.Confirm: {
                    var confirmationParam = command.Param as ConfirmationParam;
                    // The dialog opens only when the parameter holds at least one confirmation or
                    // one action; with both empty or null, the command does nothing.
                    if ((confirmationParam.Confirmations != null && confirmationParam.Confirmations.Count > 0)
                        || (confirmationParam.Actions != null && confirmationParam.Actions.Count > 0)) {
                        // The right panel is emptied first, so the dialog, placed over the panel,
                        // covers no stale content.
                        _rightPanel.ClearContent();
                        // The panel's top-left corner in screen coordinates, so the dialog follows
                        // the panel wherever the main window is.
                        Point location = _rightPanel.PointToScreen(new Point(0, 0));
                        var dialog = new ConfirmationWindow {
                            Owner = Application.Current.MainWindow,
                            Left = location.X + 006 - 20,
                            Top = location.Y + 018,
                            Confirmations = (command.Param as ConfirmationParam).Confirmations,
                            Actions = (command.Param as ConfirmationParam).Actions,
                            IsAdditionalOptionsEnabled = (command.Param as ConfirmationParam).IsAdditionalOptionsEnabled,
                            ConfirmationExecutor = (command.Param as ConfirmationParam).Executor,
                        };
                        // Modal: Process returns only after the dialog closes.
                        dialog.ShowDialog();
                    }
                    break;
                }

                case CommandEnum.LoadGame:
                case CommandEnum.Load: {
                    // An Embed command with an empty EmbedParam is dispatched before the load
                    // window opens; if it reaches this container, the Embed case below hands it to
                    // the right panel.
                    CommandDispatcher.Instance.SendCommand(source, new Command {
                        CommandKey = CommandEnum.Embed,
                        Param = new EmbedParam(null),
                    });
                    Point location = _rightPanel.PointToScreen(new Point(0, 0));
                    var dialog = new LoadWindow {
                        Owner = Application.Current.MainWindow,
                        Left = location.X + 006,
                        Top = location.Y + 018
                    };
                    // Modal, placed from the right panel's screen origin like the confirmation
                    // dialog, but without its horizontal shift.
                    dialog.ShowDialog();
                }
                break;

                case CommandEnum.SaveGame:
                case CommandEnum.Save: {
                    // Same sequence as loading: an empty Embed goes out first, then the modal save
                    // window opens at the right panel's origin.
                    CommandDispatcher.Instance.SendCommand(source, new Command {
                        CommandKey = CommandEnum.Embed,
                        Param = new EmbedParam(null),
                    });
                    Point location = _rightPanel.PointToScreen(new Point(0, 0));
                    var dialog = new SaveWindow {
                        Owner = Application.Current.MainWindow,
                        Left = location.X + 006,
                        Top = location.Y + 018
                    };
                    dialog.ShowDialog();
                }
                break;

                case CommandEnum.UpdateCommand:
                case CommandEnum.SlotLoaded:
                case CommandEnum.ChoiceStorylineResult: {
                    // These commands go to whatever view sits in the central area, not to the side
                    // panels; see OnContextCommand.
                    OnContextCommand(command);
                }
                break;

                //PROJECT:
                case CommandEnum.CLOSE_FEEDBACK_VIEW:
                case CommandEnum.NextStep:
                case CommandEnum.DuelFeedbackLeaveDuel:
                case CommandEnum.DisplayProject: {
                    // The Project view replaces the central content and the buttons are shown with
                    // the project button toggled.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Project, command);
                    AllowButtons(0, true);
                }
                break;

                case CommandEnum.DisplayConsoleProject: {
                    // Handled exactly like DisplayProject.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Project, command);
                    AllowButtons(0, true);
                }
                break;

                //MAP
                case CommandEnum.DisplayMap: {
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Map, command);
                    // Map view in the centre, buttons shown with the map button toggled.
                    AllowButtons(1, true);
                }
                break;

                //INVENTORY
                case CommandEnum.Purchase:
                case CommandEnum.DisplayInventory: {
                    // Purchase reuses the Inventory view and toggles the inventory button.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Inventory, command);
                    AllowButtons(2, true);
                }
                break;

                //CHARGEN
                case CommandEnum.DisplayCharGen: {
                    // Hiding the buttons also makes OnKeyPressed ignore shortcuts while character
                    // generation is shown.
                    AllowButtons(-1, false);
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.CharGen, command);
                }
                break;

                //Scenario
                case CommandEnum.DisplayScenario: {
                    AllowButtons(-1, false);
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Scenario, command);
                }
                break;

                //Rimbal, Enchant, Artifice
                case CommandEnum.DisplayRimbal:
                case CommandEnum.DisplayEnchant:
                case CommandEnum.AdvanceHour:
                case CommandEnum.SelectForEnchant:
                case CommandEnum.ShowArtificeItemList:
                case CommandEnum.DisplayArtifice: {
                    AllowButtons(-1, false);
                    // ViewIdentity.None is enough here, because ReloadPanel chooses the rimbal,
                    // enchant and artifice handling from the command key, not from the identity.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.None, command);
                }
                break;

                //Story: StorySystem waits until the Storyline view answers the step
                case CommandEnum.StoryStep: {
                    AllowButtons(-1, false);
                    // Buttons are hidden, so the navigation shortcuts are inactive while the story
                    // view is shown.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Story, command);
                }
                break;

                //Feedback of a day: the calendar's feedback button and the today marker
                case CommandEnum.ShowDayFeedback:
                case CommandEnum.ShowInfo: {
                    AllowButtons(-1, false);
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Feedback, command);
                }
                break;

                //Duel: CombatSystem waits until the Duel view validates the round
                case CommandEnum.ExecuteCombatRound:
                case CommandEnum.ReopenCombatButtons: {
                    AllowButtons(-1, false);
                    // Both keys load the Duel view with the buttons hidden.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.Duel, command);
                }
                break;

                case CommandEnum.Endless:
                case CommandEnum.ResultsForKeyword: {
                    AllowButtons(-1, false);
                    // Endless and keyword results share the DuelFeedback view.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.DuelFeedback, command);
                }
                break;

                //Sake Team
                case CommandEnum.DisplayParty: {
                    AllowButtons(-1, false);
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.PlayerTeam, command);
                }
                break;

                //Rimbal
                case CommandEnum.DisplayRimbalTutorial: {
                    AllowButtons(-1, false);
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.RimbalTutorial, command);
                }
                break;

                case CommandEnum.CloseWindow:
                case CommandEnum.EmbedCentral: {
                    AllowButtons(-1, false);
                    // ReloadPanel puts the EmbedParam's element, if any, into the central area;
                    // otherwise the area is left empty.
                    ReloadPanel(source, Telmero.Common.View.ViewIdentity.None, command);
                }
                break;

                case CommandEnum.ClearEmbed:
                case CommandEnum.ShowEmbedView:
                case CommandEnum.ShowPopup:
                case CommandEnum.ViewClosed:
                case CommandEnum.LoadContentViewCommand:
                case CommandEnum.Embed: {
                    // Embedding, popups and view-closed notices belong to the right panel.
                    _rightPanel.Process(source, command);
                }
                break;

                //DISPLAY TEXT
                case CommandEnum.DisplayText:
                case CommandEnum.MESSAGE:
                case CommandEnum.DisplayConfirmMessage:
                case CommandEnum.ProposeDuel:
                case CommandEnum.DisplayDuelGift:
                case CommandEnum.CliqueFactionSelection:
                case CommandEnum.DisplaySidesConfirmation: {
                    // These open a modal DisplayWindow; any answer is written back into the
                    // command's CommandParam.
                    ShowDisplayWindow(command);
                }
                break;

                case CommandEnum.ShowActionMenu: {
                    var currView = _mainControlPlace.Children[0] as IView;
                    // The action menu reaches the central view only when it is the Scenario view;
                    // in every other case it is dropped. ReloadPanel sends this command after
                    // placing an IStoryView.
                    if (currView == null || currView.ViewIdentity != Telmero.Common.View.ViewIdentity.Scenario) {
                        break;
                    }

                    currView.Process(source, command);
                }
                break;

                case CommandEnum.ResetClock:
                case CommandEnum.RefreshCommand:
                case CommandEnum.Refresh: {
                    // The images and portrait are reloaded first, then the clock, left panel and
                    // right panel each receive the same command, in that order.
                    LoadMainContainer();
                    _clock.Process(source, command);
                    _leftPanel.Process(source, command);
                    _rightPanel.Process(source, command);
                }
                break;

                case CommandEnum.ClearAutoSuggestions: {
                    // The shared auto-complete list is emptied before the panels are told.
                    TargetAutoComplete.Instance.Clear();
                    _clock.Process(source, command);
                    _leftPanel.Process(source, command);
                    _rightPanel.Process(source, command);
                }
                break;

                case CommandEnum.ChangeNodeFontFormatting:
                case CommandEnum.FontFormatterResizing: {
                    // Collects the central view and the right panel's current view when they
                    // implement IFontFormatter; with neither, the command is dropped.
                    var listOfFontFormatter = GetFontFormatterImplementator();
                    if (listOfFontFormatter.Count == 0) {
                        break;
                    }

                    // The new size is computed once from the parameter and applied to every
                    // collected formatter.
                    int fontSize = FontFormatterHelper.UpdateFontSize(command.Param as FontFormaterParam);
                    foreach (IFontFormatter fontFormatter in listOfFontFormatter) {
                        fontFormatter.ChangeFontSize(fontSize);
                    }
                }
                break;

                case CommandEnum.OnKeyPressed: {
                    // Shortcuts are ignored while AllowButtons has hidden the buttons, so key
                    // presses can't switch views during those screens.
                    if (_buttonsPanel.Visibility != System.Windows.Visibility.Visible) {
                        break;
                    }

                    ProcessShortcut(command.Param as ShortCutParams);
                }
                break;

                case CommandEnum.SaveSlot: {
                    // A missing parameter, or one of another type, is ignored.
                    var param = command.Param as SlotParams;
                    if (param == null) {
                        break;
                    }

                    switch (param.SlotAction) {
                        case SlotParams.SlotActionEnum.Store: {
                            // Store saves and Restore loads the slot given by GetSlotIndex; any
                            // other SlotAction does nothing.
                            Repository.Game.ActionScheduler.SaveSlot(param.GetSlotIndex());
                        }
                        break;

                        case SlotParams.SlotActionEnum.Restore: {
                            Repository.Game.ActionScheduler.LoadSlot(param.GetSlotIndex());
                        }
                        break;
                    }
                }
                break;
            }
        }

        private void ProcessShortcut(ShortCutParams shortCutParams) {
            if (shortCutParams == null) {
                return;
            }

            // inventory
            if (shortCutParams.Key == System.Windows.Input.Key.I) {
                // Handlers don't read sender or e, so nulls are enough.
                inventoryButton_Click(null, null);
                return;
            }

            // map
            if (shortCutParams.Key == System.Windows.Input.Key.O) {
                characterControlSchedulerButton_Click(null, null);
                return;
            }

            // project
            if (shortCutParams.Key == System.Windows.Input.Key.C) {
                schedulerButton_Click(null, null);
                return;
            }
        }

        /// <summary>
        /// Returns zero, one or two formatters: the first child of the central area and the right
        /// panel's CurrentView, each only if it implements IFontFormatter.
        /// </summary>
        private List<IFontFormatter> GetFontFormatterImplementator() {
            var listOfFontFormatter = new List<IFontFormatter>();

            IFontFormatter temp = null;

            if (_mainControlPlace.Children.Count > 0) {
                temp = _mainControlPlace.Children[0] as IFontFormatter;
                if (temp != null) {
                    listOfFontFormatter.Add(temp);
                }
            }


            temp = _rightPanel.CurrentView as IFontFormatter;
            if (temp != null) {
                listOfFontFormatter.Add(temp);
            }

            return listOfFontFormatter;
        }

        //Toggle: 0 - Project; 1 - Map; 2 - Inventory; other values do not toggle !
        private void AllowButtons(int toggleButton, bool p) {
            if (p) {
                _schedulerButton.SetValue(Panel.ZIndexProperty, 0);
                _controlButton.SetValue(Panel.ZIndexProperty, 0);
                _inventoryButton.SetValue(Panel.ZIndexProperty, 0);

                if (toggleButton == 0) {
                    _schedulerButton.Style = (Style)FindResource("ToggleSchedulerButton");
                    _controlButton.Style = (Style)FindResource("DefaultControlButton");
                    _inventoryButton.Style = (Style)FindResource("DefaultInventoryButton");

                    _schedulerButton.SetValue(Panel.ZIndexProperty, 100);
                    // In the project case the inventory button is also pushed below the others.
                    _inventoryButton.SetValue(Panel.ZIndexProperty, -1);
                }
                else if (toggleButton == 1) {
                    _schedulerButton.Style = (Style)FindResource("DefaultSchedulerButton");
                    _controlButton.Style = (Style)FindResource("ToggleControlButton");
                    _inventoryButton.Style = (Style)FindResource("DefaultInventoryButton");

                    _controlButton.SetValue(Panel.ZIndexProperty, 100);
                }
                else if (toggleButton == 2) {
                    _schedulerButton.Style = (Style)FindResource("DefaultSchedulerButton");
                    _controlButton.Style = (Style)FindResource("DefaultControlButton");
                    _inventoryButton.Style = (Style)FindResource("ToggleInventoryButton");

                    _inventoryButton.SetValue(Panel.ZIndexProperty, 100);
                }

                // Shown even when no button was toggled, so a value outside 0–2 still enables the
                // buttons and shortcuts.
                _buttonsPanel.Visibility = System.Windows.Visibility.Visible;
                _selectedButtonIndex = toggleButton;
            }
            else {
                // Hidden rather than collapsed, so the buttons keep their layout space.
                _buttonsPanel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// ArtChache is cleared and rebuilt for the current player. The flag drops back to false
        /// unless the parameter is a StartParam, so any other parameter never starts the opening
        /// story.
        /// </summary>
        public void Initialize(ICommandParam param) {
            ArtChache.Clear();

            _isNewGameStart = false;
            var p = param as StartParam;
            if (p != null) {
                _isNewGameStart = p.IsNewGame;
            }

            ArtChache.Initialize(Repository.Game.SystemObjects.Player);
        }
        #endregion

        /// <summary>
        /// Fills the images first, then sends a Refresh if the time changed, then arms the timer.
        /// The 1 ms timer runs its tick on the dispatcher after this handler returns, so the story
        /// start and DisplayProject happen once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            LoadMainContainer();

            SendUpdateCommand();

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(1);
            _timer.Tick += new EventHandler(_timer_Tick);
            _timer.Start();
        }

        private void LoadMainContainer() {
            try {
                // An image is replaced only when the cache has one, so a null entry keeps the
                // previous image.
                if (ArtChache.CollegeBlazonColor != null) {
                    _collegeBlasonImage.Source = ArtChache.CollegeBlazonColor;
                }

                if (ArtChache.CollegeDecoration != null) {
                    _collegeDecorationImage.Source = ArtChache.CollegeDecoration;
                }

                //Portrait
                portraitControl.Actor = ArtChache.Player;
            }
            catch {
            }
        }

        void _timer_Tick(object sender, EventArgs e) {
            // Stopped and unsubscribed before any other work, so the tick can't fire again while
            // the modal windows opened by the commands below run their own message loops.
            _timer.Stop();
            _timer.Tick -= new EventHandler(_timer_Tick);

            //Set up story for new game
            if (_isNewGameStart) {
                Repository.Game.StorySystem.StartInitiateStory(Repository.Game.SystemObjects.Player);
            }

            CommandParam param = new CommandParam();
            // The current game time travels under the "GeneralTime" key, which is also used as the
            // parameter's Identity.
            param.SetValue("GeneralTime", Telmero.Storage.Repository.Game.NowDateTime);
            param.Identity = "GeneralTime";
            CommandDispatcher.Instance.SendCommand(this,
                                                   new Command(CommandEnum.DisplayProject, param));
        }

        /// <summary>
        /// Sends Refresh only when the current time differs from the one last sent. For example,
        /// two view reloads at the same game time send one Refresh; the second call returns early.
        /// The Refresh case in Process then reloads the art and forwards the command to the clock
        /// and both panels.
        /// </summary>
        private void SendUpdateCommand() {
            GeneralTime time = Repository.Game.DateAndTimeSystem.CurrentDateTime;
            if (_shownTime == time) {
                return;
            }
            _shownTime = time;

            CommandDispatcher.Instance.SendCommand(
                this,
                new Command(CommandEnum.Refresh));
        }

        private void ReloadPanel(IView source, Telmero.Common.View.ViewIdentity viewIdentity, ICommand command) {
            // Cases are chosen by command key; viewIdentity is used only by the default branch.
            switch (command.CommandKey) {
                case CommandEnum.AdvanceHour:
                case CommandEnum.DisplayRimbal:
                    // The rimbal bottom control fills the central area and RimbalControl the top
                    // area. This branch neither sets CentralView nor sends a Refresh.
                    var rimbalView = new RimbalBottomControl();
                    _mainControlPlace.Children.Clear();
                    _mainControlPlace.Children.Add(rimbalView);

                    var topView = new RimbalControl();
                    _topControlPlace.Children.Clear();
                    _topControlPlace.Children.Add(topView);
                    break;

                case CommandEnum.SelectForEnchant:
                case CommandEnum.DisplayEnchant: {
                    _mainControlPlace.Children.Clear();
                    _topControlPlace.Children.Clear();
                    // Both areas and the right panel are emptied and stay empty after the modal
                    // window closes.
                    _rightPanel.ClearContent();

                    var dialog = new EnchantWindow {
                        EnchantParam = command.Param as CommandParam,
                        Owner = Application.Current.MainWindow,
                    };

                    // Placed relative to this control's screen origin, not the right panel's.
                    Point location = PointToScreen(new Point(0, 0));
                    dialog.Left = location.X + 300;
                    dialog.Top = location.Y + 460;

                    dialog.ShowDialog();
                }
                break;

                case CommandEnum.ShowArtificeItemList:
                case CommandEnum.DisplayArtifice: {
                    // Same pattern as enchanting: areas cleared, then a modal ArtificingWindow at
                    // its own offset from this control's origin.
                    _mainControlPlace.Children.Clear();
                    _topControlPlace.Children.Clear();
                    _rightPanel.ClearContent();

                    var dialog = new ArtificingWindow {
                        ArtificeParam = command.Param as CommandParam,
                        Owner = Application.Current.MainWindow
                    };

                    Point location = PointToScreen(new Point(0, 0));
                    dialog.Left = location.X + 355;
                    dialog.Top = location.Y + 460;

                    dialog.ShowDialog();
                }
                break;

                case CommandEnum.CloseWindow:
                case CommandEnum.EmbedCentral: {
                    // The old central content is always removed. A new element is added only when
                    // the parameter is an EmbedParam with a non-null element; CentralView then
                    // gets that element if it is an IView, or null.
                    _mainControlPlace.Children.Clear();

                    var embedParam = command.Param as EmbedParam;
                    if (command.Param is EmbedParam && embedParam.EmbedElement != null) {
                        _mainControlPlace.Children.Add(embedParam.EmbedElement);
                        AmEnvironment.ViewDispatcher.CentralView = embedParam.EmbedElement as IView;
                    }

                    SendUpdateCommand();
                }
                break;

                default: {
                    _topControlPlace.Children.Clear();

                    //Create main view
                    var view = AmEnvironment.ViewDispatcher.GetView(viewIdentity);
                    // The view is initialized and handed the command before it enters the visual
                    // tree.
                    view.Initialize(command.Param);
                    view.Process(source, command);

                    _mainControlPlace.Children.Clear();
                    _mainControlPlace.Children.Add(view as UserControl);
                    // CentralView is set to the newly placed view.
                    AmEnvironment.ViewDispatcher.CentralView = view;

                    //Check parametles for special views
                    //SCENARIO VIEW
                    if (view is IStoryView) {
                        // Dispatched with a null source; Process forwards it to the central view
                        // only when that view's identity is Scenario.
                        CommandDispatcher.Instance.SendCommand(null, new Command(CommandEnum.ShowActionMenu));
                    }

                    // Refreshes the panels at most once per game time value.
                    SendUpdateCommand();
                }
                break;
            }
        }

        private void ShowDisplayWindow(ICommand command) {
            // The window is created and positioned before the switch, and it is only shown for the
            // keys handled below.
            var window = new DisplayWindow {
                Owner = Application.Current.MainWindow
            };
            Point location = PointToScreen(new Point(0, 0));
            window.Left = location.X + 370;
            window.Top = location.Y + 460;

            switch (command.CommandKey) {
                case CommandEnum.DisplayText:
                case CommandEnum.MESSAGE:
                    // Plain text is read from the parameter's "Text" value.
                    window.Context = ((CommandParam)command.Param).GetStringValue("Text");
                    window.ShowDialog();
                    break;
                case CommandEnum.DisplayDuelGift: {
                    var param = command.Param as CommandParam;
                    var content = new DuelGiftConfirmation(param.GetValue("DuelCharacter") as Monster) {
                        Items = param.GetValue("ItemsList") as List<ItemInstance>,
                    };

                    window.Context = content;
                    window.ShowDialog();

                    // The chosen item is stored only when the player confirmed; otherwise
                    // "DuelGift" is set to null.
                    param.SetValue("DuelGift", content.IsConfirm ? content.SelectedItem : null);
                }
                break;

                case CommandEnum.CliqueFactionSelection:
                case CommandEnum.DisplaySidesConfirmation: {
                    var param = command.Param as CommandParam;

                    var content = new PlayerSideConfirmation(param.GetValue("FirstCharacter") as Character,
                                                             param.GetValue("SecondCharacter") as Character,
                                                             param.GetValue("FirstCharacterSide") as List<Character>,
                                                             param.GetValue("SecondCharacterSide") as List<Character>,
                                                             param.GetValue("NeutralCharacters") as List<Character>
                                                             );

                    window.Context = content;
                    window.ShowDialog();
                    // Stored whenever the dialog closes, whatever side was selected.
                    param.SetValue("SelectedSide", content.SelectedSide);
                }
                break;

                case CommandEnum.ProposeDuel:
                case CommandEnum.DisplayConfirmMessage: {
                    var param = command.Param as CommandParam;

                    var content = new DuelSecondConfirmation(param.GetValue("DuelCharacter") as Character);

                    window.Context = content;
                    window.ShowDialog();
                    // The confirmation result travels back in the same parameter object under
                    // "ConfirmSecond".
                    param.SetValue("ConfirmSecond", content.IsConfirm);
                }
                break;
            }
        }

        /// <summary>
        /// The central view receives the command with itself as source; with an empty central area
        /// the command is dropped.
        /// </summary>
        private void OnContextCommand(ICommand command) {
            IView view = null;
            if (_mainControlPlace.Children.Count > 0) {
                view = _mainControlPlace.Children[0] as IView;
            }

            if (view != null) {
                view.Process(view, command);
            }
        }

        private void schedulerButton_Click(object sender, RoutedEventArgs e) {
            // Does nothing when this button is the one stored as toggled. Otherwise it empties the
            // right panel and requests the view; the Process case then calls AllowButtons, which
            // updates the index.
            if (_selectedButtonIndex != 0) {
                ResetState();
                CommandDispatcher.Instance.SendCommand(this,
                                                       new Command(CommandEnum.DisplayProject));
            }
        }

        private void characterControlSchedulerButton_Click(object sender, RoutedEventArgs e) {
            // Same pattern for the map button, index 1.
            if (_selectedButtonIndex != 1) {
                ResetState();
                CommandDispatcher.Instance.SendCommand(this,
                                                       new Command(CommandEnum.DisplayMap));
            }
        }

        private void inventoryButton_Click(object sender, RoutedEventArgs e) {
            if (_selectedButtonIndex != 2) {
                ResetState();
                var p = new CommandParam();
                // The inventory opens in SetInventory mode, passed under the "Mode" key.
                p.SetValue("Mode", InventoryMode.SetInventory);
                CommandDispatcher.Instance.SendCommand(this,
                                                       new Command(CommandEnum.DisplayInventory, p));
            }
        }

        private void ResetState() {
            // Only the right panel is cleared; the central area is replaced by the following
            // display command.
            _rightPanel.ClearContent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Empties both areas and the right panel when the control leaves the tree.
            _mainControlPlace.Children.Clear();
            _topControlPlace.Children.Clear();
            _rightPanel.ClearContent();
        }

        public IStoryView StoryView {
            get {
                // Null when the central area is empty or its first child isn't an IStoryView.
                if (_mainControlPlace.Children.Count == 0) {
                    return null;
                }
                return _mainControlPlace.Children[0] as IStoryView;
            }
        }
    }
}
