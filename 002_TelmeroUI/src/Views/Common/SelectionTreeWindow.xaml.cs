/*
 * Lists either characters or skills from SelectionSource in a tree and records the clicked entry
 * in SelectedObject before closing itself. Window_Loaded picks the loader from SourceType:
 * Character subclasses are grouped under the player and each College, while Skill types are
 * grouped under parent skills; any other type closes the window. Callers set SourceType,
 * SelectionSource and, optionally, Target, SecondSelectedObject and a preselected SelectedObject
 * before the window loads, then read SelectedObject afterwards. Only entries contained in
 * SelectionSource get the click handler and hover glow, so other nodes, such as college headers,
 * are shown but cannot be picked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Telmero.Storage;
using Telmero.UI.Utilities;
using ContentModel;
using Telmero.Objects;
using System.Windows.Controls;

namespace Telmero.UI.Views.Common
{
    public partial class SelectionTreeWindow : Window
    {
        /// <summary>
        /// SelectedObject is cleared here. A caller can still assign one after construction to have
        /// it highlighted on load.
        /// </summary>
        public SelectionTreeWindow()
        {
            InitializeComponent();
            this.SelectedObject = null;
        }

        /// <summary>
        /// Must be set before the window loads, because Window_Loaded dereferences it to choose the
        /// loader.
        /// </summary>
        public Type SourceType { get; set; }
        /// <summary>
        /// Entries the user may pick. It also decides which nodes are clickable and which child
        /// skills are listed.
        /// </summary>
        public IList SelectionSource { get; set; }
        public object SelectedObject { get; set; }
        /// <summary>
        /// Optional. When it is a PersistEntity, character rows get a value column showing its
        /// relationship level toward each character.
        /// </summary>
        public object SecondSelectedObject { get; set; }
        /// <summary>
        /// Supplies the skill levels in the value column of skill rows. Unless it is a Familiar,
        /// familiar bond child skills are removed before parents are gathered.
        /// </summary>
        public PersistEntity Target { get; set; }

        /// <summary>
        /// A close attempted while Alt and F4 are held is cancelled, so the user cannot dismiss the
        /// dialog that way. Picking an entry closes it through Close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F4) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                e.Cancel = true;
            }
        } 
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Type characterType = typeof(Character);
            if (SourceType.IsSubclassOf(characterType))
            {
                LoadCharacters();
                _tree.Focus();
            }
            else if (SourceType == typeof(Skill) || SourceType.IsSubclassOf(typeof(Skill)))
            {
                LoadSkills();
                _tree.Focus();
            }
            else
            {
                this.Close();
            }
            // Preselection runs after the tree is filled because it searches the generated nodes.
            if (this.SelectedObject != null)
                SelectItem();
        }

        /// <summary>
        /// Checks only the children of each top-level node, so a top-level entry such as the player
        /// or a parent skill is not matched here. The first match stops the search.
        /// </summary>
        private void SelectItem()
        {
            foreach (TreeViewItem item in _tree.Items)
            {
                TreeViewItem selectedItem = SelectChildItem(item.Items);
                if (selectedItem != null)
                {
                    item.BringIntoView();
                    selectedItem.BringIntoView();
                    break;
                }
            }
        }

        private TreeViewItem SelectChildItem(ItemCollection itemCollection)
        {
            foreach (TreeViewItem item in itemCollection)
            {
                // Tag and SelectedObject are both typed object, so == compares references: the
                // preselected instance must be the same object that was placed in the tree.
                if (item.Tag == this.SelectedObject)
                {
                    item.IsSelected = true;
                    return item;
                }
            }
            return null;
        }

        private void LoadSkills()
        {
            // Collects the top-level nodes: each skill's parent, or the skill itself when it has
            // no parent, each added once.
            List<Skill> parents = new List<Skill>();

            List<Skill> skills = SelectionSource.Cast<Skill>().ToList();
            if (!(Target is Familiar))
            {
                skills = skills.Except(Repository.Game.FamiliarSystem.Bond.ChildSkills).ToList();
            }

            foreach (Skill skill in skills)
            {
                if (skill.Parent != null)
                {
                    if (!parents.Contains(skill.Parent))
                    parents.Add(skill.Parent);
                }
                else
                {
                    if (!parents.Contains(skill))
                    parents.Add(skill);
                }
            }

            // Both tree levels are ordered by GameDisplayName through CompareSkills.
            parents.Sort(CompareSkills);

            foreach (Skill skill in parents)
            {
                // Parent nodes are added even when the parent itself is not in SelectionSource;
                // AddSkillNode then leaves them unclickable.
                TreeViewItem skillNode = AddSkillNode(_tree.Items, skill, false);
                List<Skill> childSkills = new List<Skill>(skill.ChildSkills);
                childSkills.Sort(CompareSkills);
                if (childSkills.Count > 0)
                {
                    foreach (Skill childSkill in childSkills)
                    {
                        // Children come from the parent's full ChildSkills list, so each is
                        // checked again against SelectionSource. Names beginning with AI_ are
                        // hidden.
                        if(SelectionSource.Contains(childSkill) && !childSkill.Name.StartsWith("AI_"))
                            AddSkillNode(skillNode.Items, childSkill, true);
                    }
                }
            }
        }

        private int CompareSkills(Skill x, Skill y)
        {
            // Culture-sensitive comparison of display names. string.Compare orders a null name
            // before any non-null one.
            return string.Compare(x.GameDisplayName, y.GameDisplayName);
        }

        /// <summary>
        /// Builds one character row inside the supplied grid: the name goes in column 1, and, when
        /// SecondSelectedObject is a PersistEntity, a relationship value goes in column 2.
        /// </summary>
        private void AddCharacterNode(ItemCollection itemCollection, Character character, Grid grid)
        {
            TreeViewItem node = new TreeViewItem { Style = (Style)FindResource("SelectionTreeViewItemStyle"), HorizontalAlignment = HorizontalAlignment.Stretch, Tag = character };
            TextBlock block = new TextBlock() { Text = character.GameDisplayName, Tag = character, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindName("SelectionTreeViewItemTextBlockStyle") };
            Grid.SetColumn(block, 1);

            TextBlock valueBlock=null;
            PersistEntity secondSelectedObject = this.SecondSelectedObject as PersistEntity;
            if (secondSelectedObject != null)
            {
                // The number is shown for the player, or for an entity the player holds Full
                // information on. Otherwise the value cell is still added but left empty.
                bool ValueIsVisible = false;
                if (secondSelectedObject is Player)
                    ValueIsVisible = true;
                else
                {
                    if (Repository.Game.InformationSystem.GetInformationLevel(Repository.Game.SystemObjects.Player, secondSelectedObject) == InformationLevel.Full)
                    {
                        ValueIsVisible = true;
                    }
                }

                // The level is read with SecondSelectedObject cast to Actor as one party and the
                // row's character as the other.
                valueBlock = new TextBlock() { Text = ValueIsVisible ? Repository.Game.RelationshipSystem.GetRelationshipLevel(secondSelectedObject as Actor, character).ToString() : "", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindName("SelectionTreeViewItemTextBlockStyle") };
                Grid.SetColumn(valueBlock, 2);
            }
            
            // Characters outside SelectionSource are still listed but get no click or hover
            // handlers.
            if (SelectionSource.Contains(character))
            {
                block.MouseDown += new MouseButtonEventHandler(block_MouseDown);

                grid.MouseEnter += new MouseEventHandler(grid_MouseEnter);
                grid.MouseLeave += new MouseEventHandler(grid_MouseLeave);
            }
            grid.Children.Add(block);
            if (valueBlock != null)
            {
                grid.Children.Add(valueBlock);
            }
            node.Header = grid;
            itemCollection.Add(node);
        }

        /// <summary>
        /// Layout for character rows nested under a college. The -38 left margin shifts the grid
        /// back over its 38-pixel first column. With the fixed width of 295, the name column gets
        /// 295 - 38 - 22 = 235 pixels beside the 22-pixel value column.
        /// </summary>
        private Grid GetCharactersGrid()
        {
            Grid grid = new Grid()
            {
                Height = 16,
                Width = 295,
                Margin = new Thickness(-38, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (ImageBrush)FindResource("SelectionTreeViewItemBrush")
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(38, GridUnitType.Pixel) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Pixel) });
            return grid;
        }

        /// <summary>
        /// Skill rows use the same three-column grid as character rows. The indent column is 38
        /// pixels for children and 19 for top-level skills, matched by an equal negative left
        /// margin; a top-level row's name column is 295 - 19 - 22 = 254 pixels.
        /// </summary>
        private TreeViewItem AddSkillNode(ItemCollection itemCollection, Skill skill, bool isChild)
        {
            TreeViewItem node = new TreeViewItem { Style = (Style)FindResource("SelectionTreeViewItemStyle"), HorizontalAlignment = HorizontalAlignment.Stretch, Tag = skill };
            Grid grid = new Grid()
            {
                Height = 16,
                Width = 295,
                Margin = isChild ? new Thickness(-38, 0, 0, 0) : new Thickness(-19, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (ImageBrush)FindResource("SelectionTreeViewItemBrush")
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(isChild ? 38 : 19, GridUnitType.Pixel) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Pixel) });
            TextBlock block = new TextBlock() { Text = skill.Name, Tag = skill, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindName("SelectionTreeViewItemTextBlockStyle") };
            Grid.SetColumn(block, 1);
            // A level is shown only when Target is a Character or Familiar, passed on as an
            // AttributedActor; otherwise the cell is empty.
            TextBlock valueBlock = new TextBlock() { Text = IsSkilledTarget() ? Repository.Game.SkillSystem.GetActorSkillLevel(Target as AttributedActor, skill).ToString() : "", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindName("SelectionTreeViewItemTextBlockStyle") };
            Grid.SetColumn(valueBlock, 2);
            if (SelectionSource.Contains(skill))
            {
                block.MouseDown += new MouseButtonEventHandler(block_MouseDown);
                grid.MouseEnter += new MouseEventHandler(grid_MouseEnter);
                grid.MouseLeave += new MouseEventHandler(grid_MouseLeave);
            }
            grid.Children.Add(block);
            grid.Children.Add(valueBlock);
            node.Header = grid;
            itemCollection.Add(node);
            return node;
        }

        private bool IsSkilledTarget()
        {
            if (Target is Character || Target is Familiar)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The player comes first at top level if it is in SelectionSource. After that, every
        /// College in the repository gets a node, even one with no matching students.
        /// </summary>
        private void LoadCharacters()
        {
            if(SelectionSource.Contains(Repository.Game.SystemObjects.Player))
            AddCharacterNode(_tree.Items, Repository.Game.SystemObjects.Player, GetPlayerGrid());
            foreach (College college in Repository.GetList<College>())
            {
                TreeViewItem collegeNode = AddCollegeNode(_tree.Items, college);
                // Characters appear only under colleges whose Students contain them, in
                // SelectionSource order. A character in no college's Students is not listed, and
                // one in several colleges appears under each.
                foreach (var item in SelectionSource)
                {
                    Character character = item as Character;
                    if (character != null)
                        if (college.Students.Contains(character))
                        {
                            AddCharacterNode(collegeNode.Items, character, GetCharactersGrid());
                        }

                }
            }
        }

        /// <summary>
        /// Top-level row layout with a 19-pixel indent column, the same shape as a top-level skill
        /// row.
        /// </summary>
        private Grid GetPlayerGrid()
        {
            Grid grid = new Grid()
            {
                Height = 16,
                Width = 295,
                Margin = new Thickness(-19, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (ImageBrush)FindResource("SelectionTreeViewItemBrush")
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(19, GridUnitType.Pixel) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Pixel) });
            return grid;
        }

        /// <summary>
        /// College headers have only two columns and no Tag on the node. They show no value and,
        /// lacking a click handler, cannot be picked.
        /// </summary>
        private TreeViewItem AddCollegeNode(ItemCollection itemCollection, College college)
        {
            TreeViewItem node = new TreeViewItem { Style = (Style)FindResource("SelectionTreeViewItemStyle"), HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid grid = new Grid()
            {
                Height = 16,
                Width = 295,
                Margin = new Thickness(-19, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (ImageBrush)FindResource("SelectionTreeViewItemBrush")
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(19, GridUnitType.Pixel) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            TextBlock block = new TextBlock() { Text = college.GameDisplayName, Tag = college, VerticalAlignment = System.Windows.VerticalAlignment.Center, Style = (Style)this.FindName("SelectionTreeViewItemTextBlockStyle") };
            Grid.SetColumn(block, 1);
            grid.Children.Add(block);
            node.Header = grid;
            itemCollection.Add(node);
            return node;
        }

        /// <summary>
        /// Removes the glow from every child of the row when the pointer leaves it.
        /// </summary>
        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                foreach (var item in grid.Children)
                {
                    if (item is UIElement)
                    {
                        ((UIElement)item).BitmapEffect = null;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the shared GlowEffect resource to each child of the row under the pointer. It is
        /// attached only to selectable rows.
        /// </summary>
        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                foreach (var item in grid.Children)
                {
                    if (item is UIElement)
                    {
                        ((UIElement)item).BitmapEffect = (OuterGlowBitmapEffect)FindResource("GlowEffect");
                    }
                }
            }
        }

        /// <summary>
        /// Moves one line per wheel event in the wheel's direction, whatever the size of Delta. If
        /// _viewer's template has no PART_ContentHost ScrollViewer, nothing happens.
        /// </summary>
        private void _viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = this._viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
            if (scroll != null)
            {
                if (e.Delta > 0)
                    scroll.LineUp();
                else
                    scroll.LineDown();
            }
        }

        /// <summary>
        /// The arrow buttons scroll the same template ScrollViewer one line per click.
        /// </summary>
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scroll = this._viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
            if (scroll != null)
            {
                scroll.LineUp();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scroll = this._viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
            if (scroll != null)
            {
                scroll.LineDown();
            }
        }

        

        /// <summary>
        /// A press with the right button held is swallowed. Otherwise the clicked text's Tag
        /// becomes SelectedObject and the window closes, so the caller can read the choice.
        /// </summary>
        private void block_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }
            this.SelectedObject = ((TextBlock)sender).Tag;
            this.Close();
        }
    }
}
