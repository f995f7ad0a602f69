/*
 * One left-panel row for an actor skill. It shows the skill name as a link, an optional study
 * level and the skill level, each number split into a tens text block and a ones text block.
 * SetSkill fills the row and looks up the player's study class for the skill when asked to. A
 * child row is narrower, shifted left and has no study column. SetSkill reads IsChild, so IsChild
 * is meant to be set first. The tooltip is built each time it opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Resources;
using Telmero.Common.View;
using ContentModel;
using Telmero.Storage;
using Telmero.Core;

namespace Telmero.UI.Views.LeftPanel
{
    /// <summary>
    /// Interaction logic for LeftPanelSkillItem.xaml
    /// </summary>
    public partial class LeftPanelSkillItem : UserControl
    {
        /// <summary>
        /// False means a top-level row.
        /// </summary>
        private bool _isChild = false;
        private ActorSkill _actorSkill;

        public LeftPanelSkillItem()
        {
            InitializeComponent();
        }

        public IView ViewSource {get; set;}

        public bool IsChild
        {
            get
            {
                return _isChild;
            }

            set
            {
                _isChild = value;

                // Child rows are 9 pixels narrower (114 against 123) and shifted 10 pixels left.
                Width = _isChild ? 114 : 123;
                Margin = _isChild ? new Thickness(-10, 0, 0, 0) : new Thickness(0);

                // Если это депендент, убираем поинты изучения
                if (_isChild)
                {
                    // Column 1 holds the study points; zero width hides it.
                    _grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }
            
        }

        public ActorSkill Skill
        {
            get
            {
                return _actorSkill;
            }
        }

        public void SetSkill(ActorSkill actorSkill, bool foundLevel)
        {
            _actorSkill = actorSkill;

            // Отображаем имя скилла
            _skillName.Text = actorSkill.Skill.Name;
            // The Tag lets the click handler get the skill back from the sender.
            _skillName.Tag = actorSkill;

            // Отображаем поинты изучения
            bool canStudy = false;
            int level = 0;

            // With foundLevel false, the lookup is skipped and the skill counts as not studiable.
            if (foundLevel)
            {
                foreach (Clazz clazz in Repository.Game.SystemObjects.Player.StudyClasses)
                {
                    // The first study class whose skill matches wins.
                    if (clazz.ClassSkill == actorSkill.Skill)
                    {
                        level = Repository.Game.ExamSystem.StudySystem.GetStudyLevel(Repository.Game.SystemObjects.Player, clazz);
                        canStudy = true;
                        break;
                    }
                }
            }

            // Top-level rows with nothing to study lose the study column; child rows already lost
            // it in the IsChild setter.
            if (!IsChild && !canStudy)
            {
                _grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
            }

            if (!IsChild)
            {
                if (canStudy)
                {
                    // Level 27 shows "7" with a visible "2"; level 5 hides the tens slot; level
                    // 123 puts "12" in the tens slot.
                    _bookPoints0.Text = (level % 10).ToString();
                    if (level > 9)
                    {
                        _bookPoints1.Text = (level / 10).ToString();
                        _bookPoints1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _bookPoints1.Visibility = Visibility.Hidden;
                    }
                }
            }

            // Отображаем поинты навыка
            int points = Repository.Game.SkillSystem.GetActorSkillLevel(actorSkill);

            // Level -3 shows "-" in the tens slot and "3" in the ones slot; -12 would put the
            // whole "12" in the ones slot.
            if (points < 0)
            {
                _blockPoints1.Text = "-";
                _blockPoints1.Visibility = Visibility.Visible;
                
                _blockPoints0.Text = (points * -1).ToString();
            }
            else
            {
                _blockPoints0.Text = (points % 10).ToString();

                if (points > 9)
                {
                    _blockPoints1.Text = (points / 10).ToString();
                    _blockPoints1.Visibility = Visibility.Visible;
                }
                else
                {
                    _blockPoints1.Visibility = Visibility.Hidden;
                }
            }
        }

        private void _skillName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A right click is swallowed; any other press sends a link command for the skill.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
            else
            {
                ActorSkill skill = (sender as TextBlock).Tag as ActorSkill;
                Utilities.CommandHelper.SendLinkCommand(ViewSource, skill);
            }
        }

        #region TooltipHelper

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            LeftPanelSkillItem itemInfo = e.Source as LeftPanelSkillItem;

            if (itemInfo != null)
            {
                System.Windows.Documents.FlowDocument doc =
                    new Utilities.TooltipManager().GetSkillLevelInfo(itemInfo.Skill);

                // Handling ToolTipOpening keeps an empty tooltip from showing; the document is
                // still assigned.
                if (doc.Blocks.Count == 0)
                {
                    e.Handled = true;    
                }

                itemInfo._skillTooltipContent.Document = doc;
            }
        }

        private void UserControl_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
        }

        #endregion
    }
}
