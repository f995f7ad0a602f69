/*
 * Shows one effect of a scheduled action for confirmation. It shows the effect's name, coloured by
 * execution difficulty, and up to three sections (subject, object, target), each with two rows
 * that hold a text block and a picker button. A caller fills it through SetPlayerChoice, which
 * works from a player's pending choice, or through SetEffectInformation, which shows the effect's
 * resolved description. Both set _effect and then run ShowSection for each section; ShowSection
 * sizes the rows, resets the picker buttons and writes the texts. Clicking a visible button or its
 * text opens a modal selection window, stores the pick in the player choice and in
 * TargetAutoComplete, redraws that section, recolours the name and raises Changed. For favor
 * effects, a way picker and a character picker raise WayChanged instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Telmero.Resolving;
using Telmero.Wrappers;
using ContentModel;
using Telmero.Storage;
using System.Windows;
using System.Collections;
using Common.Logger;
using System.Windows.Input;
using Telmero.UI.Controls;
using TextBlock = System.Windows.Controls.TextBlock;
using Telmero.UI.Views.Common;
using Telmero.GameSystems;
using System.Windows.Media;
using Telmero.Scheduler;
using Telmero.UI.Utilities;
using Telmero.Favor;

namespace Telmero.UI.Views.Confirmation
{
    using Clique = ContentModel.Clique;
    using Ability = ContentModel.Ability;
    public partial class EffectControl : UserControl
    {
        /// <summary>
        /// Used only in ShowConfirmation to recompute difficulty after a pick; SetPlayerChoice does
        /// not store its actionEx argument here, so callers set the ActionEx property for that.
        /// </summary>
        private ActionEx _actionEx = null;
        /// <summary>
        /// Effect currently shown. Both entry points set it before any section is drawn, because
        /// ShowText, ShowSelectionWindow and the favor handlers read it.
        /// </summary>
        private EffectEx _effect = null;
        /// <summary>
        /// Null until SetPlayerChoice runs; while null, sections show descriptive text and no
        /// picker button is made visible.
        /// </summary>
        private PlayerStepChoice _playerChoice = null;
        /// <summary>
        /// Passed unchanged to every difficulty calculation.
        /// </summary>
        private ActionSchedulerItem _schedulerItem;
        /// <summary>
        /// Filled only when a Topic is shown or picked for a Study effect, taken from that topic's
        /// Location.
        /// </summary>
        private Location _requiredLocation;
        private FavorWay _way = FavorWay.ObtainRewards;
        /// <summary>
        /// Name colour applied by SetEffectInformation and recomputed after each pick in
        /// ShowConfirmation.
        /// </summary>
        private Brush _difficultyBrush = Brushes.Black;

        public EffectControl(ActionSchedulerItem schedulerItem)
        {
            this.InitializeComponent();
            _schedulerItem = schedulerItem;
            // Goes through the setter so the way text box shows the default way's name;
            // _wayTextBox is assigned by InitializeComponent, so this has to come after that call.
            this.Way = FavorWay.ObtainRewards;
        }

        /// <summary>
        /// Setting this does not repaint the name; SetEffectInformation and ShowConfirmation copy
        /// it to _actionName themselves.
        /// </summary>
        public Brush DifficultyBrush
        {
            get { return _difficultyBrush; }
            set { _difficultyBrush = value; }

        }

        public ActionEx ActionEx
        {
            get { return _actionEx; }
            set { _actionEx = value; }
        }

        /// <summary>
        /// The setter also writes the way's GameDisplayName into _wayTextBox, so the value must not
        /// be null.
        /// </summary>
        public FavorWay Way
        {
            get { return _way; }
            set 
            { 
                _way = value;
                _wayTextBox.Text = _way.GameDisplayName;
            }
        }

        /// <summary>
        /// Location of the Topic chosen for a Study effect, or null if none was chosen; only this
        /// class sets it.
        /// </summary>
        public Location RequiredLocation
        {
            get { return _requiredLocation; }
            private set { _requiredLocation = value; }
        }
        
        public GridLength CentralColumnWidth
        {
            get { return _centralColumn.Width; }
            set { _centralColumn.Width = value; }
        }

        /// <summary>
        /// Raised after each pick in ShowConfirmation, and whenever ShowText finds a chosen entity
        /// for a section's first row.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised by the favor pickers; the args carry the way and whether a favor target character
        /// is set.
        /// </summary>
        public event WayChangedEventHandler WayChanged;

        /// <summary>
        /// Returns the choice last passed to SetPlayerChoice, or null if none was.
        /// </summary>
        public PlayerStepChoice GetPlayerChoice()
        {
            return _playerChoice;
        }

        /// <summary>
        /// playerChoice must not be null and must carry an EffectEx. actionEx only affects the name
        /// colour and is not stored in _actionEx.
        /// </summary>
        public void SetPlayerChoice(PlayerStepChoice playerChoice, ActionEx actionEx)
        {
            // Without an actionEx the name stays black.
            Brush difficultyBrush = Brushes.Black;
            _playerChoice = playerChoice;
            if (actionEx != null)
            {
                // Difficulty is computed from the given action and the choice's effect alone;
                // after a pick, ShowConfirmation recomputes it from the whole choice instead.
                var diff = Repository.Game.ActionSystem.GetExecutionDifficult(actionEx, _playerChoice.EffectEx, _schedulerItem);
                difficultyBrush = DifficultForegroundConverter.GetExitBrush(diff);
            }
            _actionName.Text = _playerChoice.EffectEx.GameDisplayName;
            _actionName.Foreground = difficultyBrush;
            // _effect must be set before ShowSection, since ShowText checks its EffectType for
            // Study topics.
            _effect = _playerChoice.EffectEx;
            // Non-favor effects hide the way and character pickers; this method leaves the grid
            // unchanged for favor effects.
            if (_playerChoice.EffectEx.Effect.EffectType != EffectType.Favor)
            {
                _favorGrid.Visibility = Visibility.Collapsed;
            }
            // Sections are drawn in a fixed order. The final visibility of root is set by the last
            // of these calls to get past its early return, so a failure while drawing Subject or
            // Object is undone when a later section draws without error.
            ShowSection(ResolveSection.Subject,_playerChoice.EffectEx);
            ShowSection(ResolveSection.Object,_playerChoice.EffectEx);
            ShowSection(ResolveSection.Target, _playerChoice.EffectEx);
        }

        /// <summary>
        /// Picks the two rows and the metadata section for resolveSection. An enabled section keeps
        /// its first row, loses its second when the selection path is a single tree, gets its
        /// buttons reset and has its text written. A missing or disabled section has both rows
        /// shrunk to zero height. Any exception, such as the one IsSingleTree throws for a bad path
        /// or a missing style resource in SetRequired, collapses root and is logged instead of
        /// reaching the caller.
        /// </summary>
        private void ShowSection(ResolveSection resolveSection, EffectEx effect)
        {
            RowDefinition section1Row = null;
            RowDefinition section2Row = null;

            global::Storage.Section section = null;
            switch (resolveSection)
            {
                case ResolveSection.Subject:
                    section1Row = _subjectRow;
                    section2Row = _subjectRow_1;
                    section = effect.ResolvingInfo.MetaInfo.SubjectSection;
                    break;
                case ResolveSection.Object:
                    section1Row = _objectRow;
                    section2Row = _objectRow_1;
                    section = effect.ResolvingInfo.MetaInfo.ObjectSection;
                    break;
                case ResolveSection.Target:
                    section1Row = _targetRow;
                    section2Row = _targetRow_1;
                    section = effect.ResolvingInfo.MetaInfo.TargetSection;
                    break;
            }

            try
            {
                if (section != null && section.Enable)
                {
                    bool singleTree = IsSingleTree(resolveSection, effect);
                    if (singleTree)
                    {
                        // A single tree needs only one pick, so the second row is hidden;
                        // otherwise its height is left as it is.
                        section2Row.Height = new GridLength(0);
                    }
                    // HideButton runs before ShowText, so whatever TargetAutoComplete loads into
                    // the choice is already there when the text is read.
                    HideButton(resolveSection);
                    ShowText(resolveSection, effect, singleTree);
                }
                else
                {
                    // Only reached for a ResolveSection value outside the three cases; it returns
                    // before root is touched.
                    if (section1Row == null)
                        return;
                    section1Row.Height = new GridLength(0);
                    section2Row.Height = new GridLength(0);
                }

                // Reached only when the section drew without throwing.
                root.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Hides the whole control rather than leaving half-filled rows on screen.
                root.Visibility = Visibility.Collapsed;
                Logger.Append(ex);
            }
        }

        /// <summary>
        /// Writes the row texts for one section. textBlock2 stays null for a single tree, so only
        /// the first row is written. Without a player choice, both rows get GetFriendlyText
        /// descriptions. With one, each row that still needs resolving shows the chosen entity's
        /// name, or is blanked and given the required style until something is picked; rows that
        /// need no choice show the description.
        /// </summary>
        private void ShowText(ResolveSection resolveSection, EffectEx effect,bool singleTree)
        {
            TextBlock textBlock1 = null;
            TextBlock textBlock2 = null;
            switch (resolveSection)
            {
                case ResolveSection.Subject:
                    textBlock1 = _subject;
                    if (!singleTree)
                    {
                        textBlock2 = _subject_1;
                    }
                    break;
                case ResolveSection.Object:
                    textBlock1 = _object;
                    if (!singleTree)
                    {
                        textBlock2 = _object_1;
                    }
                    break;
                case ResolveSection.Target:
                    textBlock1 = _target;
                    if (!singleTree)
                    {
                        textBlock2 = _target_1;
                    }
                    break;
            }
            if (textBlock1 == null)
                return;
            // The SetEffectInformation path: no choice has been set, so rows show descriptions
            // only.
            if (_playerChoice == null)
            {
                textBlock1.Text = GetFriendlyText(effect, 0, resolveSection);
                if (textBlock2!= null)
                {
                    textBlock2.Text =GetFriendlyText(effect, 1,resolveSection);
                }
            }
            else
            {
                // Row 0 is handled first; row 1 follows only when the section has two trees.
                if (_playerChoice.NeedSectionToResolveEx(0,  resolveSection))
                {
                    PersistEntity persistEntity = _playerChoice.GetSectionTargetEx(0, resolveSection);
                    if (persistEntity == null)
                    {
                        textBlock1.Text = string.Empty;
                        SetRequired(textBlock1, true);
                    }
                    else
                    {
                        textBlock1.Text = persistEntity.GameDisplayName;
                        // For Study effects, a picked Topic fixes where the action must take
                        // place, exposed through RequiredLocation.
                        if (persistEntity is Topic && _effect.Effect.EffectType == EffectType.Study)
                        {
                                _requiredLocation = ((Topic)persistEntity).Location;
                        }
                            
                        SetRequired(textBlock1, false);
                        // Only the first row raises Changed here; a resolved second row updates
                        // its text silently.
                        OnChanged();
                    }
                }
                else
                {
                    textBlock1.Text =GetFriendlyText(effect, 0, resolveSection);
                    SetRequired(textBlock1, false);
                }

                // textBlock2 is non-null exactly when singleTree is false, so this guard also
                // protects the dereferences below.
                if (!singleTree)
                {
                    if (_playerChoice.NeedSectionToResolveEx(1, resolveSection))
                    {
                        PersistEntity persistEntity = _playerChoice.GetSectionTargetEx(1, resolveSection);
                        if (persistEntity == null)
                        {
                            textBlock2.Text = string.Empty;
                            SetRequired(textBlock2, true);
                        }
                        else
                        {
                            textBlock2.Text = persistEntity.GameDisplayName;
                            SetRequired(textBlock2, false);
                        }
                    }
                    else
                    {
                        textBlock2.Text =GetFriendlyText(effect, 1,resolveSection);
                        SetRequired(textBlock2, false);
                    }
                }
            }

        }

        /// <summary>
        /// Switches between the ReqSubjectHeader and SubjectHeader styles. FindResource throws if
        /// the key cannot be found from this control, and ShowSection catches that.
        /// </summary>
        private void SetRequired(TextBlock textBlock, bool required)
        {
            if (required)
            {
                textBlock.Style =(System.Windows.Style)FindResource("ReqSubjectHeader");
            }
            else
            {
                textBlock.Style = (System.Windows.Style)FindResource("SubjectHeader");
            }
        }

        /// <summary>
        /// Picks the resolve info and selection item for the section. In Rimbal mode the target
        /// text is always the player team's name, for both rows.
        /// </summary>
        private string GetFriendlyText(EffectEx effectEx,int index, ResolveSection section)
        {
            switch (section)
            {
                case ResolveSection.Subject:
                    return GetFriendlyText(index, effectEx.ResolvingInfo.Subject, effectEx.Effect.Subject);
                case ResolveSection.Object:
                    return GetFriendlyText(index, effectEx.ResolvingInfo.Object, effectEx.Effect.Object);
                case ResolveSection.Target:
                    if (Repository.Game.RimbalSystem.IsRimbal)
                    {
                        return Repository.Game.RimbalSystem.CurrentGame.PlayerTeam.GameDisplayName;
                    }
                    return GetFriendlyText(index, effectEx.ResolvingInfo.Target, effectEx.Effect.Target);

            }
            // Any section value outside the three cases gives an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Builds a readable description from resolve info of three kinds. Presence info describes
        /// a whole group and ignores index. Relation info returns its first entity for index 0 and
        /// SecondEntity for any other index. Other info returns its entity's name or its terminal
        /// node's text. When the selection item is random within its section, "Random" replaces a
        /// name, but only if there is an entity or node to replace. Null info, an empty presence
        /// list or an unmatched kind returns an empty string.
        /// </summary>
        private string GetFriendlyText(int index,SelectionItemResolveInfo sectionInfo,SelectionItem selectionItem)
        {
            if (sectionInfo ==  null)
            {
                return string.Empty;
            }
            if (sectionInfo is SelectionPresenceItemResolveInfo)
            {
                SelectionPresenceItemResolveInfo info = (SelectionPresenceItemResolveInfo)sectionInfo;
                PersistEntity persisEntity = null;
                // The owner that narrows the group is the last entry of OwnerEntityList; with no
                // owner, the generic wording is used.
                if (info.OwnerEntityList.Count > 0)
                {
                    persisEntity = info.OwnerEntityList[info.OwnerEntityList.Count - 1];
                }
                // The kind of the first presence entry decides the wording. The checks are is
                // tests, so subclasses match too, and the first kind that matches wins.
                if (info.PresenceSelectionList.Count > 0)
                {
                    PersistEntity p = info.PresenceSelectionList[0];
                    if (p is Character)
                    {
                        // FeedbackType, when set, replaces the default group name.
                        string typeName = "Students";
                        if (!String.IsNullOrEmpty(info.FeedbackType))
                        {
                            typeName = info.FeedbackType; 
                        }


                        string res;
                        if (persisEntity is College || persisEntity is Clazz)
                        {
                            res = String.Format("{0} of {1}", typeName, persisEntity.GameDisplayName);
                        }
                        else if(persisEntity is Clique)
                        {
                            res = String.Format("{0} in {1}", typeName, persisEntity.GameDisplayName);
                        }
                        else 
                        {
                            res = String.Format("{0}", typeName);
                        }

                        // For example, FeedbackType "Rival Students" with a College named X gives
                        // "Rival Students of X", then "Students of X", then "Rivals of X". That is
                        // returned as "All Rivals of X". A result without "Rival" is left as it
                        // is.
                        if (res.Contains("Rival"))
                        {
                            res =res.Replace("Rival ", string.Empty);
                            res =res.Replace("Students", "Rivals"); 
                        }

                        return string.Format("All {0}", res);
                    }

                    if (p is Familiar)
                    {
                        if (persisEntity is College)
                        {
                            return String.Format("All Familiars of {0}", persisEntity.GameDisplayName); 
                        }
                        if (persisEntity is FamiliarType || persisEntity is BreedType)
                        {
                            return String.Format("All {0} Familiars", persisEntity.GameDisplayName);
                        }
                        return "All Familiars";
                    }

                    if (p is Monster)
                    {

                        if (persisEntity is MonsterType)
                        {
                            return String.Format("{0} Monsters", persisEntity.GameDisplayName);

                        }
                        return "All Monsters";
                    }

                    // Item types get their type name. Otherwise a set FeedbackType is returned as
                    // is, without the "All" prefix.
                    if (p is Item || p is ItemInstance)
                    {
                        if (persisEntity is ItemType)
                        {
                            return String.Format("{0} Items", persisEntity.GameDisplayName); ;

                        }
                        if (!String.IsNullOrEmpty(info.FeedbackType))
                        {
                            return info.FeedbackType;
                        }
                        return "All Items";
                    }

                    // Spells and skills are narrowed by any owner entity, whatever its type.
                    if (p is Spell)
                    {
                        if (persisEntity == null)
                        {
                            return "All Spells";
                        }
                        return String.Format("All Spells of {0}", persisEntity.GameDisplayName);
                    }

                    if (p is Skill)
                    {
                        if (persisEntity == null)
                        {
                            return "All Skills";
                        }
                        return String.Format("All Skills of {0}", persisEntity.GameDisplayName);
                    }

                    if(p is Emotion)
                    {
                        return string.Format("All Emotions");
                    }

                    // A Location in the presence list is worded as visitation rights, optionally
                    // limited to a Region.
                    if (p is Location)
                    {
                        if (persisEntity is Region)
                        {
                            return String.Format("All Visitation Rights of {0}", persisEntity.GameDisplayName);
                        }
                        return "All Visitation Rights";
                    }

                    if (p is Ability)
                    {
                        if (persisEntity is ActionType)
                        {
                            return String.Format("All {0} Abilities", persisEntity.GameDisplayName);
                        }
                        return "All Abilities";
                    }

                    if(p is ContentModel.Action)
                    {
                        if (persisEntity is ActionType)
                        {
                            return String.Format("All {0} Actions", persisEntity.GameDisplayName);
                        }
                        return "All Actions";
                    }
                }
            }
            else if (sectionInfo is SelectionRelationItemResolveInfo)
            {
                // isRandom depends only on the selection item, not on the index.
                bool isRandom = selectionItem != null && selectionItem.IsRandomOfSection();

                PersistEntity source = sectionInfo.Entity;
                PersistEntity target = ((SelectionRelationItemResolveInfo)sectionInfo).SecondEntity;
                // Index 0 reads the relation's first entity; any other index reads its
                // SecondEntity.
                if (index == 0)
                {
                    if (source != null)
                    {
                        if (isRandom)
                        {
                            return "Random";
                        }
                        return source.GameDisplayName;
                    }
                    return string.Empty; 
                }
                else
                {
                    if (target != null)
                    {
                        if (isRandom)
                        {
                            return "Random";
                        }
                        return target.GameDisplayName;
                    }
                    return string.Empty; 
                }



            }
            else
            { 
                bool isRandom = selectionItem != null && selectionItem.IsRandomOfSection();
                // With no entity, the terminal node's text is used; with neither, the method falls
                // through to an empty string.
                if (sectionInfo.Entity == null)
                {
                    if (sectionInfo.TerminalNode != null)
                    {
                        if (!isRandom)
                        {
                            return sectionInfo.TerminalNode.Text;
                        }
                        return "Random";
                    }
                }
                else
                {
                    if (!isRandom)
                    {
                        return sectionInfo.Entity.GameDisplayName;
                    }
                    return "Random";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports whether the section's selection path parses to a single tree, meaning only one
        /// row is needed. A section with no selection item counts as single. Any failure, from
        /// parsing the path or from a null effect, is rethrown as a plain Exception with the
        /// message "Invalid tree path " and no inner exception, which ShowSection logs.
        /// </summary>
        private bool IsSingleTree(ResolveSection section,EffectEx effect)
        {
            SelectionItem item = null;
            try
            {
                switch (section)
                {
                    case ResolveSection.Subject:
                        item = effect.Effect.Subject;
                        break;
                    case ResolveSection.Object:
                        item = effect.Effect.Object;
                        break;
                    case ResolveSection.Target:
                        item = effect.Effect.Target;
                        break;
                }
                if (item == null)
                {
                    return true; 
                } 
                return item.ParsePath().Tree.IsSingleTree();
            }
            catch
            {
                throw new Exception("Invalid tree path "); 
            }
        }

        /// <summary>
        /// Hides both picker buttons of the section, then lets VisibilityAutoComplete show each one
        /// that has something to pick, but only when a player choice exists. Row 1 is processed
        /// even for a single tree, whose second row then has zero height.
        /// </summary>
        private void HideButton(ResolveSection resolveSection)
        {
            System.Windows.Controls.Button button1 = null;
            System.Windows.Controls.Button button2 = null;
            switch (resolveSection)
            {
                case ResolveSection.Subject:
                    button1 = _subjectButton;
                    button2 = _subjectButton_1;
                    break;
                case ResolveSection.Object:
                    button1 = _objectButton;
                    button2 = _objectButton_1;
                    break;
                case ResolveSection.Target:
                    button1 = _targetButton;
                    button2 = _targetButton_1;
                    break;
            }
            if (button1 == null)
                return;
            button1.Visibility =Visibility.Hidden;
            button2.Visibility =Visibility.Hidden;

            // Without a choice both buttons stay hidden, and the text click handlers check button
            // visibility, so clicks on the texts do nothing either.
            if (_playerChoice !=  null)
            {
                VisibilityAutoComplete(0, resolveSection, button1);
                VisibilityAutoComplete(1,resolveSection, button2);
            }
        }

        /// <summary>
        /// A button is shown only when its row still needs resolving and the choice offers at least
        /// one candidate entity; TargetAutoComplete is then asked to load a target for that section
        /// and row. Hidden rather than Collapsed keeps the button's space in the layout.
        /// </summary>
        private void VisibilityAutoComplete(int index,ResolveSection resolveSection,System.Windows.Controls.Button button)
        {
            if (_playerChoice.NeedSectionToResolveEx(index, resolveSection))
            {
                List<PersistEntity> entities = _playerChoice.GetSectionEx(index, resolveSection).Entities;
                if (entities == null || entities.Count == 0)
                {
                    button.Visibility = Visibility.Hidden;
                    return;
                }
                button.Visibility = Visibility.Visible;
                TargetAutoComplete.Instance.LoadTarget(resolveSection, index, _playerChoice);
                return;
            }
            button.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs one pick for a section row. It gathers candidates, shows the selection window with
        /// the current target preselected and stores the result in the choice and in
        /// TargetAutoComplete. It then redraws the section and recolours the name by the new
        /// difficulty. A null section context gives an empty candidate list.
        /// </summary>
        private void ShowConfirmation(TransparentButton transparentButton, ResolveSection section, int index)
        {
            ChoiceOfContext sectionEx = _playerChoice.GetSectionEx(index, section);
            List<PersistEntity> source = sectionEx == null ? new List<PersistEntity>() : sectionEx.Entities;

            PersistEntity selectedTarget = null;
            // Two-row targets must not pick the same entity twice. The list is copied so the
            // choice's own list is untouched, and the other row's entity is removed. That entity
            // comes from the choice when the other button is visible, or from EffectEx.Targets at
            // the other row's position otherwise. It is also passed on so the tree window can show
            // it.
            if (transparentButton == _targetButton_1 || transparentButton == _targetButton)
            {
                if (!IsSingleTree(section, sectionEx.Effect))
                {
                    source  = new List<PersistEntity>(source);
                    if (transparentButton == _targetButton_1)
                    {
                        selectedTarget = _targetButton.Visibility ==
                        Visibility.Visible
                            ? _playerChoice.GetSectionTargetEx(0, section)
                            : _playerChoice.EffectEx.Targets[0];
                    }
                    else if (transparentButton == _targetButton)
                    {
                        selectedTarget = 
                            _targetButton_1.Visibility == Visibility.Visible
                            ? _playerChoice.GetSectionTargetEx(1, section)
                            : _playerChoice.EffectEx.Targets[1];
                    }

                    source.Remove(selectedTarget);
                }
            }
            PersistEntity value = ShowSelectionWindow(transparentButton, _playerChoice.GetSectionTargetEx(index, section), source, selectedTarget) as PersistEntity;
            // Picking a Topic for a Study effect updates RequiredLocation, as ShowText does when
            // it shows one.
            if (value is Topic && _effect.Effect.EffectType == EffectType.Study)
            {
                _requiredLocation = ((Topic)value).Location; 
            }
            // The result is stored even when the window returns null.
            _playerChoice.SetSectionTargetEx(section, index, value);
            TargetAutoComplete.Instance.SaveTarget(section, index,  _playerChoice, value);
            ShowSection(section, _playerChoice.EffectEx);
            // Difficulty now uses _actionEx, which SetPlayerChoice does not set, together with the
            // whole updated choice.
            DifficultyBrush =DifficultForegroundConverter.GetExitBrush(
                Repository.Game.ActionSystem.GetExecutionDifficult(_actionEx,_playerChoice,_schedulerItem));
            _actionName.Foreground = DifficultyBrush;
            OnChanged();
        }


        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }

        private void OnWayChanged(WayChangedEventArgs args)
        {
            if (WayChanged != null)
            {
                WayChanged(this, args);
            }
        }

        /// <summary>
        /// Each button handler opens the picker for its section and row. The sender is used as the
        /// TransparentButton, because ShowSelectionWindow positions the window from it.
        /// </summary>
        private void _subjectButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Subject, 0);
        }

        /// <summary>
        /// Each text click goes through its matching button and acts only while that button is
        /// visible, so rows without candidates or without a player choice ignore clicks.
        /// </summary>
        private void _subject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_subjectButton.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_subjectButton, ResolveSection.Subject, 0);
            }
        }

        private void _subjectButton_1_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Subject, 1);
        }

        private void _subject_1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_subjectButton_1.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_subjectButton_1, ResolveSection.Subject, 1);
            }
        }

        private void _objectButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Object, 0);
        }

        private void _object_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_objectButton.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_objectButton, ResolveSection.Object, 0);
            }
        }

        private void _objectButton_1_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Object, 1);
        }

        private void _object_1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_objectButton_1.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_objectButton_1, ResolveSection.Object, 1);
            }
        }

        private void _targetButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Target, 0);
        }

        private void _target_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_targetButton.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_targetButton, ResolveSection.Target, 0);
            }
        }

        private void _targetButton_1_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmation(sender as TransparentButton, ResolveSection.Target, 1);
        }

        private void _target_1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_targetButton_1.Visibility == Visibility.Visible)
            {
                ShowConfirmation(_targetButton_1, ResolveSection.Target, 1);
            }
        }

        /// <summary>
        /// Returns the effect last set through either entry point, or null.
        /// </summary>
        public EffectEx GetEffectInformation()
        {
            return _effect;
        }

        /// <summary>
        /// Shows an effect without computing difficulty: the name takes the current
        /// DifficultyBrush, so set that first if a colour other than black is wanted. A player
        /// choice set earlier is still read by ShowText and HideButton.
        /// </summary>
        public void SetEffectInformation(EffectEx effect)
        {
            _actionName.Text = effect.GameDisplayName;
            _actionName.Foreground = DifficultyBrush;
            _effect = effect;
            if (effect.Effect.EffectType != EffectType.Favor)
            {
                _favorGrid.Visibility = Visibility.Collapsed;
            } 
            ShowSection(ResolveSection.Subject, effect);
            ShowSection(ResolveSection.Object, effect);
            ShowSection(ResolveSection.Target, effect);
        }

        /// <summary>
        /// Opens a modal picker placed relative to the button's screen position and returns its
        /// SelectedObject once it closes. The element type comes from the first candidate. Types
        /// derived from Character, and Skill or its subclasses, get the tree window, which also
        /// receives the effect's target and the other row's entity. Character itself, other types
        /// and an empty list get the flat window.
        /// </summary>
        private object ShowSelectionWindow(TransparentButton transparentButton, object selectedObject, IList selectionSource,PersistEntity selectedTarget)
        {
            System.Windows.Point point = transparentButton.PointToScreen(new System.Windows.Point(0, 0));

            // An empty source gives a null type, which skips the tree window.
            Type cType = selectionSource.Cast<object>().Select(obj => obj.GetType()).FirstOrDefault();
            PersistEntity targetEntity = GetEffectTarget( _effect.ResolvingInfo); 
            
            if (cType != null)
            {
                if (cType.IsSubclassOf(typeof(Character)) || cType == typeof(Skill) || cType.IsSubclassOf(typeof(Skill)))
                {
                    SelectionTreeWindow selectionTreeWindow = new SelectionTreeWindow
                        {
                            SourceType = cType,
                            SelectionSource = selectionSource,
                            SelectedObject = selectedObject,
                            Left = point.X - 327,
                            Top = point.Y - 275,
                            Owner = Application.Current.MainWindow,
                            Target = targetEntity,
                            SecondSelectedObject = selectedTarget
                        };
                    // ShowDialog blocks until the window closes, so SelectedObject holds the final
                    // pick.
                    selectionTreeWindow.ShowDialog();
                    return selectionTreeWindow.SelectedObject;
                }
            }
            SelectionWindow selectionWindow = new SelectionWindow
                    {
                        SelectionSource = selectionSource, 
                        SelectedObject = selectedObject,
                        Left = point.X - 327,
                        Top = point.Y - 275,
                        Owner = Application.Current.MainWindow,
                    };
            selectionWindow.ShowDialog();
            return selectionWindow.SelectedObject;

        }

        /// <summary>
        /// Returns the resolved target entity only for plain target info. Presence and relation
        /// info, which describe groups or pairs, and missing info give null.
        /// </summary>
        private PersistEntity GetEffectTarget(EffectResolvingInfo resolvingInfo)
        {
            if (resolvingInfo == null || resolvingInfo.Target == null)
            {
                return null;
            }
            if (resolvingInfo.Target is SelectionPresenceItemResolveInfo || resolvingInfo.Target is SelectionRelationItemResolveInfo)
            {
                return null;
            }
            return resolvingInfo.Target.Entity;
        }

        /// <summary>
        /// Picks the favor target among characters with a negative relationship to the player,
        /// preselecting the current one. The result, null included, is stored in the favor system.
        /// The event always reports InflictReprimand as the way, whatever Way holds, and whether a
        /// character is now chosen.
        /// </summary>
        private void CharacterSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            Character character = ShowSelectionWindow(sender as TransparentButton, Repository.Game.FavorSystem.GetTargetForPlayer(_effect), Repository.Game.RelationshipSystem.GetNegativeRelationshipCharacters(Repository.Game.SystemObjects.Player), null) as Character;
            Repository.Game.FavorSystem.SetTargetForPlayer(_effect, character);
            _characterName.Text =character == null ? string.Empty : character.GameDisplayName;
            WayChangedEventArgs args = new WayChangedEventArgs();
            args.IsCharacterSelected = character != null;
            args.Way = FavorWay.InflictReprimand;
            OnWayChanged(args);
        }

        private void _waySelectButton_Click(object sender, RoutedEventArgs e)
        {
            SelectWay(sender as TransparentButton);
        }

        /// <summary>
        /// The way text opens the picker only while the favor grid is visible, and SetPlayerChoice
        /// and SetEffectInformation collapse that grid for non-favor effects.
        /// </summary>
        private void _wayTextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_favorGrid.Visibility == Visibility.Visible)
            {
                SelectWay(_waySelectButton);
            }
        }

        /// <summary>
        /// Lets the player pick a favor way and copies it to the effect when the effect is a
        /// FavorEffectEx. The reprimand row is shown only for InflictReprimand. The event reports
        /// the new way and whether a favor target character is already set.
        /// </summary>
        private void SelectWay(TransparentButton button)
        {
            Way = ShowSelectionWindow(button, Way, Repository.Game.FavorSystem.GetWays(), null) as FavorWay;
            if (_effect is FavorEffectEx)
            {
                ((FavorEffectEx)_effect).Way = this.Way; 
            }
            WayChangedEventArgs args = new WayChangedEventArgs();
            args.Way = Way;
            args.IsCharacterSelected = Repository.Game.FavorSystem.GetTargetForPlayer(_effect) != null;
            _reprimandRow.Height =Way == FavorWay.InflictReprimand ? GridLength.Auto : new GridLength(0);
            OnWayChanged(args);
        }
    }
}
