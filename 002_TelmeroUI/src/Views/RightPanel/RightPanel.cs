/*
 * Drives a right-hand panel that shows one content view at a time and switches it in response to
 * dispatched commands. Process sends each command down one of three paths. ReloadInformation picks
 * a view from the type of the entity in the command, ReloadPanel loads a fixed view for the
 * command, and OnEmbedRight puts a ready-made element in place. Views loaded through ReloadPanel
 * are recorded in a RightHistory, and the back and forward buttons replay its entries, restoring
 * each view's saved scroll offset. The history is reset whenever the game controller reports a day
 * change.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Telmero.UI.Views.EntityInformation;
using Telmero.UI.Views.Information;
using Telmero.UI.Views.Common;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core;
using Telmero.Core.Interfaces;
using Telmero.GameSystems;

namespace Telmero.UI.Views.RightPanel
{
    /// <summary>
    /// Логика взаимодействия для RightPanel.xaml
    /// </summary>
    public partial class RightPanel : UserControl, IContextView
    {
        /// <summary>
        /// Created with the panel and never replaced; the History property exposes this same
        /// instance.
        /// </summary>
        private RightHistory _history;

        public RightPanel()
        {
            _history = new RightHistory();
            // This subscribes to a static event in the constructor, so every RightPanel instance
            // resets its own history on each day change.
            GameController.DayChanged += new EventHandler(GameController_DayChanged);   
            
            InitializeComponent();
        }

        #region IContextView Member

        /// <summary>
        /// Each path that sets content clears _contentPanel first, so the hosted view is its first
        /// child. This member and the ones below read that child and return null or None when the
        /// panel is empty or the child lacks the interface.
        /// </summary>
        public IContentView InternalControl
        {
            get
            {
                if (_contentPanel.Children.Count > 0)
                    return _contentPanel.Children[0] as IContentView;
                else
                    return null;
            }
        }

        #endregion

        #region IView Members

        public ViewIdentity ViewIdentity
        {
            // Reports the identity of the hosted view rather than a fixed one, so callers can see
            // which right-panel view is currently shown.
            get 
            {
                if (_contentPanel.Children.Count > 0)
                {
                    IView view = _contentPanel.Children[0] as IView;

                    if (view != null)
                        return view.ViewIdentity;
                }

                return ViewIdentity.None;
            }
        }

        public IViewState ViewState
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public double VerticalOffset
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        #endregion

        public RightHistory History
        {
            get
            { 
                return _history;
            }
        }

        public IView CurrentView
        {
            get
            {
                if (_contentPanel.Children.Count == 0)
                    return null;
                return _contentPanel.Children[0] as IView;
            }
        }

        #region IView Members

        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                // Each of these information commands goes through the entity-type lookup in
                // ReloadInformation.
                case CommandEnum.RELOAD_INFORMATION:
                case CommandEnum.ShowInformationObject:
                case CommandEnum.ShowInformationForItem:
                case CommandEnum.MainLeftViewInformation:
                case CommandEnum.Information:
                case CommandEnum.Inspect:
                case CommandEnum.ShowContext:
                case CommandEnum.DisplayMagistralInfo:
                case CommandEnum.ShowInformation:
                    ReloadInformation(command);
                    break;
                case CommandEnum.ShowSkillInformation:
                    ReloadPanel(ViewIdentity.SkillInformation, command);
                    break;
                case CommandEnum.ShowLore:
                    ReloadPanel(ViewIdentity.Lore, command);
                    break;
                case CommandEnum.ShowRelations:
                    ReloadPanel(ViewIdentity.Relations, command);
                    break;
                case CommandEnum.ShowClique:
                    ReloadPanel(ViewIdentity.Clique, command);
                    break;
                case CommandEnum.ShowFamilar:
                    ReloadPanel(ViewIdentity.Familar, command);
                    break;
                case CommandEnum.ShowTelmeroMenu:
                    ReloadPanel(ViewIdentity.Menu, command);
                    break;
                case CommandEnum.SHOW_CHARACTER_PROFILE:
                    ReloadPanel(ViewIdentity.RightPanel_CharacterProfile, command);
                    break;
                case CommandEnum.SHOW_LOCATION_PROFILE:
                    ReloadPanel(ViewIdentity.RightPanel_LocationProfile, command);
                    break;
                case CommandEnum.SHOW_PHEME:
                    ReloadPanel(ViewIdentity.RightPanel_Pheme, command);
                    break;
                case CommandEnum.SHOW_INSTRUCTOR:
                    ReloadPanel(ViewIdentity.RightPanel_EntityInformation, command);
                    break;
                case CommandEnum.SHOW_INVENTORY:
                    ReloadPanel(ViewIdentity.RightPanel_Inventory, command);
                    break;
                case CommandEnum.SHOW_MONSTERS:
                    ReloadPanel(ViewIdentity.RightPanel_MonsterList, command);
                    break;
                case CommandEnum.SHOW_REFERENCES:
                    ReloadPanel(ViewIdentity.RightPanel_Reference, command);
                    break;
                case CommandEnum.SHOW_SKILLS:
                    ReloadPanel(ViewIdentity.RightPanel_Skills, command);
                    break;
                // Embedding commands replace the content with the element carried in an
                // EmbedParam. These paths never touch the history.
                case CommandEnum.ClearEmbed:
                case CommandEnum.ShowEmbedView:
                case CommandEnum.ShowPopup:
                case CommandEnum.ViewClosed:
                case CommandEnum.LoadContentViewCommand:
                case CommandEnum.Embed:
                case CommandEnum.EMBED_RIGHT:
                    OnEmbedRight(command);
                    break;

                // OK is forwarded unchanged to the hosted content view, if there is one.
                case CommandEnum.OK:
                    if (InternalControl != null)
                        InternalControl.Process(source, command);
                    break;

                // These commands are accepted but change nothing, like any key that is not listed
                // here.
                case CommandEnum.PREVIOUS:
                    break;
                case CommandEnum.NEXT:
                    break;
                case CommandEnum.SHOW_MENU:
                    break;
                case CommandEnum.HIDE:
                    break;
                case CommandEnum.SHOW:
                    break;
                case CommandEnum.FORMULAR:
                    break;
                case CommandEnum.SHOW_CHECKS:
                    break;
                case CommandEnum.EMBED_LEFT:
                    break;

            }
        }

        #endregion

        #region IView Members


        public void Initialize(ICommandParam param)
        {
        }

        #endregion

        public void ClearContent()
        {
            _contentPanel.Children.Clear();
        }

        private void GameController_DayChanged(object sender, EventArgs e)
        {
            _history.Reset(); 
        }

        private void ReloadPanel(ViewIdentity viewIdentity, ICommand command)
        {
            // The history entry is recorded with this view instance itself.
            // SaveCurrentHistoryPosition later matches the displayed child against it by
            // reference.
            IView view = AmEnvironment.ViewDispatcher.GetView(viewIdentity);

            History.AddToHistory(viewIdentity, command, view);

            // The view receives the command's parameter before it is placed in the panel.
            view.Initialize(command.Param);

	        _contentPanel.Children.Clear();
            _contentPanel.Children.Add(view as UserControl);
        }

        private void ReloadInformation(ICommand command)
        {
            if (command.Param is InformationParam)
            {
                ViewIdentity view = ViewIdentity.None;
                InformationParam info = (InformationParam)command.Param;

                // The types are tested in order and the first match wins, so Action and Ability
                // share the action view. An entity of none of these types leaves the view as None
                // and the panel unchanged.
                if (info.Entity is ContentModel.Action || info.Entity is ContentModel.Ability)
                    view = ViewIdentity.RightPanel_Action;
                else if (info.Entity is ContentModel.Location)
                    view = ViewIdentity.RightPanel_Location;
                else if (info.Entity is ContentModel.Spell)
                    view = ViewIdentity.RightPanel_Spell;
                else if (info.Entity is ContentModel.Character)
                    view = ViewIdentity.RightPanel_Characters;
                else if (info.Entity is ContentModel.Instructor)
                    view = ViewIdentity.RightPanel_Instructors;
                else if (info.Entity is ContentModel.ItemInstance)
                    view = ViewIdentity.RightPanel_Inventories;
                else if (info.Entity is ContentModel.Monster)
                    view = ViewIdentity.RightPanel_Monsters;
                else if (info.Entity is ContentModel.Pheme)
                    view = ViewIdentity.RightPanel_Information;
                else if (info.Entity is ContentModel.Emotion)
                    view = ViewIdentity.RightPanel_Emotion;

                if (view != ViewIdentity.None)
                    ReloadPanel(view, command);
            }
            else if (command.Param is EntityInfoParam)
            {
                // An EntityInfoParam opens the entity information view; a parameter of any other
                // type is ignored.
                ReloadPanel(ViewIdentity.RightPanel_EntityInformation, command);
            }
        }

        private void OnEmbedRight(ICommand command)
        {
            if (command.Param is EmbedParam)
            {
                EmbedParam param = command.Param as EmbedParam;
                // The panel is cleared before the null check, so an EmbedParam with no element
                // empties the panel. A parameter that is not an EmbedParam leaves the panel
                // untouched.
                _contentPanel.Children.Clear();

                if (param.EmbedElement != null)
                    _contentPanel.Children.Add(param.EmbedElement);
            }
        }

        #region Initialize

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cached blazon image is shown only if present. Hit testing is turned off so
                // the image does not take mouse input. Any exception while setting it is ignored
                // and leaves the image unset.
                if (ArtChache.CollegeBlazonRightPanel != null)
                {
                    _blasonImage.IsHitTestVisible = false;
                    _blasonImage.Source = ArtChache.CollegeBlazonRightPanel;
                }
            }
            catch
            {
            }
            
        }

        #endregion

        #region Local History Navigation


        private void _prevHistory_Click(object sender, RoutedEventArgs e)
        {
            // The scroll offset of the view being left is saved before moving, so returning to it
            // later restores its position.
            SaveCurrentHistoryPosition();
            // When Previous yields no entry, the panel is left as is.
            RightHistoryItem item = History.Previous();

            if (item != null)
                ReloadPanelByHistory(item.ViewIdentity, item.Command, item.VerticalOffset);
        }

        private void _nextHistory_Click(object sender, RoutedEventArgs e)
        {
            SaveCurrentHistoryPosition();
            RightHistoryItem item = History.Next();

            if (item != null)
                ReloadPanelByHistory(item.ViewIdentity, item.Command, item.VerticalOffset);
        }

        private bool ReloadPanelByHistory(ViewIdentity viewIdentity, ICommand command, double offset)
        {
            // Unlike ReloadPanel, this adds no history entry, so stepping through history never
            // changes the history. It returns false and keeps the current content when the
            // dispatcher gives no view.
            IView view = AmEnvironment.ViewDispatcher.GetView(viewIdentity);
            
            if (view != null)
            {
                view.Initialize(command.Param);
                _contentPanel.Children.Clear();
                _contentPanel.Children.Add(view as UserControl);
                // The offset is applied only after the view has been added to the panel.
                view.VerticalOffset = offset;
                return true;
            }

            return false;
        }

        private void SaveCurrentHistoryPosition()
        {
            // The offset is saved only if the shown child is the exact view stored in the current
            // history entry. This keeps embedded elements and other views from overwriting that
            // entry's offset.
            if (_contentPanel.Children.Count > 0 && 
                History.CurrentItem != null && 
                _contentPanel.Children[0] is IView && 
                _contentPanel.Children[0] == History.CurrentItem.View)
                History.CurrentItem.VerticalOffset = (_contentPanel.Children[0] as IView).VerticalOffset;
        }

        #endregion
    }
}
