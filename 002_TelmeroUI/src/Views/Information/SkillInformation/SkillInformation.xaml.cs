/*
 * Shows a Skill with its display name as the header, followed by a link to its parent skill and
 * the current skill level. Next come the progress toward the next level and the description. When
 * the skill is the class skill of one of the player's study classes, a tree of that class's
 * members, sorted by name, closes the document. Level and progress are read from the player's
 * actor skill, or from the familiar's when the skill or its direct parent has SkillType.Bond.
 * Initialize stores the entity, and Initialize, an UpdateCommand or a font-size change rebuilds
 * the whole document.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Common;
using ContentModel;
using Telmero.Common.Commands;
using ICommand = Telmero.Common.Commands.ICommand;
using Telmero.Common;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Information.SkillInformation
{
    /// <summary>
    /// Interaktionslogik für SkillInformation.xaml
    /// </summary>
    public partial class SkillInformation : UserControl, IContextView, IFontFormatter
    {
        private Skill _skill;

        public SkillInformation()
        {
            InitializeComponent();
        }

        #region IContextView Member

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.SkillInformation; }
        }

        public IViewState ViewState { get; set; }

        public double VerticalOffset
        {
            get
            {
                return documentViewer.VerticalOffset;
            }
            set
            {
                documentViewer.VerticalOffset = value;
            }
        }

        public void Initialize(ICommandParam param)
        {
            // A parameter without a Skill entity leaves _skill null, and Update then blanks the
            // view.
            _skill = null;
            if(param is InformationParam)
            {
                _skill = (param as InformationParam).Entity as Skill;
            }
            Update();
        }

        public void Process(IView source, ICommand command)
        {
            CommandEnum key = command.CommandKey;

            if(key == CommandEnum.UpdateCommand)
            {
                Update();
            }
        }
       
        #endregion

        private void Update()
        {
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            if(_skill == null)
            {
                this.documentViewer.Document = null;
                this.headerRun.Text = string.Empty;
                return;
            }

            this.headerRun.Text = _skill.GameDisplayName;
            FlowDocumentHelper helper = new FlowDocumentHelper(this, size);
            helper.Clear();

            // Only skills with a parent get the link line; a parent whose GameDisplayName is X
            // gives the link text "X Skill.".
            if(_skill.Parent != null)
            {
                helper.AddHeaderLink(string.Format("{0} Skill.", _skill.Parent.GameDisplayName), _skill.Parent);
            }

            // The order of these calls sets the document order: level line, progress line, then
            // the description.
            AddSkillLevelInfo(helper);
            AddSkillStepInfo(helper);
            
            helper.AddBodyText(_skill.Description);

            // Despite its name, IsClassSkill returns the matching class or null, and null skips
            // the member tree.
            var ownClass = IsClassSkill();
            if(ownClass != null)
            {
                AddClassMembers(helper, ownClass);
            }

            helper.AddText(" ");
            this.documentViewer.Document = helper.Document;
        }

        /// <summary>
        /// Walks player.StudyClasses in order and returns the first class whose ClassSkill compares
        /// equal to _skill with ==.
        /// </summary>
        private Clazz IsClassSkill()
        {
            var player = Repository.Game.SystemObjects.Player;
            foreach(var clazz in player.StudyClasses)
            {
                if(clazz.ClassSkill == _skill)
                {
                    return clazz;
                }
            }
            return null;
        }

        private void AddClassMembers(FlowDocumentHelper documentHelper, Clazz clazz)
        {
            // The tree is built in code with no border, a transparent background, no keyboard
            // focus and a -5 left margin, then embedded in the document as a UI element.
            TreeView treeView = new TreeView()
            {
                Margin = new Thickness(-5, 0, 0, 0),
                IsTabStop = false,
                Focusable = false,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent
            };

            var parentObj = new TreeViewItem()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Style = this.FindResource("SkillTreeViewItemStyle") as Style,
                FontSize = 11,
                Header = "Class Members:"
                
            };

            // Members are sorted by GameDisplayName; each item keeps its Character in Tag, which
            // OnCharacterMouseDown reads back.
            foreach(var member in clazz.Characters.OrderBy(p => p.GameDisplayName))
            { 
                var memberItem = new ClassMemberItem() 
                { 
                    ViewSource = this,
                    Character = member
                };
                
                var obj = new TreeViewItem()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Style = this.FindResource("SkillTreeViewItemStyle") as Style,
                    FontSize = 11,
                    Tag = member,
                    Header = memberItem
                };

                parentObj.Items.Add(obj);
            }
            // The single "Class Members:" node is expanded when built, so members are listed
            // without a click.
            parentObj.IsExpanded = true;

            treeView.Items.Add(parentObj);
            documentHelper.AddUIElement(treeView);
        }

        private void OnCharacterMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right-button press is swallowed and sends nothing; any other press sends a link
            // command for the character stored in the item's Tag.
            if(e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            Character member = (sender as TreeViewItem).Tag as Character;
            // Items whose Tag is not a Character send no command.
            if(member != null)
            {
                CommandHelper.SendLinkCommand(this, member);
            }
        }

        /// <summary>
        /// Reads the player's own actor skill, or the familiar's for Bond skills, like
        /// AddSkillStepInfo.
        /// </summary>
        private void AddSkillLevelInfo(FlowDocumentHelper documentHelper)
        {
            var player = Repository.Game.SystemObjects.Player;
            var skillSystem = Repository.Game.SkillSystem;
            var actorSkill = skillSystem.GetActorSkill(player, _skill);
            if(IsBondSkil(_skill))
            {
                actorSkill = skillSystem.GetActorSkill(player.Familiar, _skill);
            }
            // The displayed level comes from GetActorSkillLevel, while AddSkillStepInfo uses
            // GetActorSkillBaseLevel for its maximum test, so the two lines read different values.
            int skillLevel = Repository.Game.SkillSystem.GetActorSkillLevel(actorSkill);

            documentHelper.AddBodyText(string.Format("Skill Level: {0}", skillLevel));
        }

        private void _viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Chooses the actor skill the same way as AddSkillLevelInfo and writes exactly one of
        /// three lines: not learned, at maximum, or step progress.
        /// </summary>
        private void AddSkillStepInfo(FlowDocumentHelper documentHelper)
        {
            var player = Repository.Game.SystemObjects.Player;
            var skillSystem = Repository.Game.SkillSystem;
            var actorSkill = skillSystem.GetActorSkill(player, _skill);

            if(IsBondSkil(_skill))
            {
                actorSkill = skillSystem.GetActorSkill(player.Familiar, _skill);
            }

            // A null actor skill means the chosen actor has no entry for this skill, so no
            // statistic is queried.
            if(actorSkill == null)
            {
                documentHelper.AddBodyText("You have not learned about this Skill yet.");
                return;
            }

            // A base level of 10 is treated as the cap, and no progress line is written.
            if(skillSystem.GetActorSkillBaseLevel(actorSkill) == 10)
            {
                documentHelper.AddBodyText("Skill level at maximum.");
                return;
            }

            // For example, a SkillStep statistic of 4 and a next-level step number of 12 give
            // "Needed for next level: 4 of 12".
            int neededSteps = Repository.Game.StatisticSystem.GetEntityValue(actorSkill, Telmero.Statistic.StatisticKey.SkillStep);
            int levelSteps = skillSystem.GetNextLevelStepNumber(actorSkill);

            documentHelper.AddBodyText(string.Format("Needed for next level: {0} of {1}", neededSteps, levelSteps));
        }

        /// <summary>
        /// Looks one level up only: a top-level skill is tested itself, a sub-skill is tested
        /// through its direct parent, and a grandparent's type is never examined.
        /// </summary>
        private bool IsBondSkil(Skill skill)
        {
            Skill root = skill;
            if(root.Parent != null)
            {
                root = root.Parent;
            }

            return root.SkillType == SkillType.Bond;
        }

        /// <summary>
        /// Rebuilds at the given size until the next Update() reads the configured size again.
        /// </summary>
        public void ChangeFontSize(int size)
        {
            Update(size);
        }

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
        }
    }
}
