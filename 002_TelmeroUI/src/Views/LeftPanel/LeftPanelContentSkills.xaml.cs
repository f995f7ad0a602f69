/*
 * Shows the player's skills and research as a FlowDocument in the left panel, rebuilt when the
 * content changes. Update skips the rebuild while the game time is unchanged. Otherwise it records
 * which top-level skill nodes were open and builds a two-level tree of skills, then a flat
 * research list. Each new tree is kept in _tree so the next rebuild can read its open nodes again.
 * Up/down buttons scroll the viewer's inner ScrollViewer and appear only when the content
 * overflows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Telmero.Storage;
using ContentModel;
using Telmero.Core.Interfaces;
using System.Windows.Documents;
using Telmero.DateAndTime;
using Telmero.Common.View;
using Telmero.Common.Commands;
using System.Windows.Media;
using System.Windows.Input;
using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero.UI.Views.LeftPanel
{
	/// <summary>
	/// Interaction logic for LeftPanelContentSKills.xaml
	/// </summary>
	public partial class LeftPanelContentSkills : UserControl, IContextView
	{
		#region IView Members
		public ViewIdentity ViewIdentity { get { return ViewIdentity.LeftPanelContentSkills; } }

		/// <summary>
		/// Keeps no view state: the getter yields null and the setter discards the value.
		/// </summary>
		public IViewState ViewState
		{
			get { return null; }
			set { }
		}

		public double VerticalOffset { get { return 0; } set { } }

		private ScrollViewer Viewer
		{
			get { return _scrollViewer; }
		}
		#endregion

		#region Binding
		/// <summary>
		/// The ScrollViewer inside _viewer's template, cached on load; it stays null until then, so
		/// every use through Viewer checks for null.
		/// </summary>
		private ScrollViewer _scrollViewer;
		#endregion

		// for storing skill's Expanded state
		// if true, then node was Expanded before, else - no
		private TreeView _tree;
		/// <summary>
		/// Holds only true values; membership alone is tested when restoring, and the dictionary is
		/// refilled on each rebuild.
		/// </summary>
		private Dictionary<ActorSkill, bool> _expanded = new Dictionary<ActorSkill, bool>();
		/// <summary>
		/// The game time of the last built document; together with _isUpdated it lets Update skip a
		/// rebuild.
		/// </summary>
		private GeneralTime _shownTime;
		/// <summary>
		/// Makes the very first Update rebuild even if _shownTime already matches the current time.
		/// </summary>
		private bool _isUpdated;

		public LeftPanelContentSkills()
		{
			InitializeComponent();
		}

		#region IView Members

		public void Initialize(ICommandParam param)
		{
		}

		public void Process(IView source, ICommand command)
		{
			switch (command.CommandKey)
			{
				case CommandEnum.ContentChanged:
					Update();
					break;
				case CommandEnum.NewGameStarted:
					NewGameStarted();
					break;
			}
		}

		private void NewGameStarted()
		{
			// Dropping the tree means the next rebuild finds no old nodes, so open nodes from the
			// previous game are not restored.
			_tree = null;
		}

		#endregion

		public void Update()
		{
			GeneralTime dateTime = Repository.Game.DateAndTimeSystem.CurrentDateTime;

			// Several ContentChanged commands at the same game moment cause only one rebuild.
			if (_shownTime == dateTime && _isUpdated)
				return;

			_shownTime = dateTime;
			_isUpdated = true;
			_expanded.Clear();

			// store expanded state
			if (_tree != null)
				foreach (TreeViewItem item in _tree.Items)
				{
					// Only top-level items are inspected, which are the only nodes that can have
					// children here.
					if (item.IsExpanded && item.Header is LeftPanelSkillItem)
						_expanded[((LeftPanelSkillItem)item.Header).Skill] = true;
				}

			FlowDocument document = new FlowDocument()
				{
					PagePadding = new Thickness(10, 0, 10, 0)
				};
			Player player = Repository.Game.SystemObjects.Player;
			List<ActorSkill> skills = Repository.Game.SkillSystem.GetActorSkills(player);
			// The list is sorted in place by display name before nodes are created, so tree order
			// follows the names.
			skills.Sort(new Comparison<ActorSkill>(CompareActorSkills));
			CreateSkillList(document, skills);
			List<ActorSkill> researchs = Repository.Game.SkillSystem.GetResearchActorSkills(player);
			researchs.Sort(new Comparison<ActorSkill>(CompareActorSkills));
			CreateResearchsList(document, researchs);

			// Replacing the document discards the old tree; _tree already points at the new one
			// built by CreateSkillList.
			_viewer.Document = document;
		}

		private int CompareActorSkills(ActorSkill x, ActorSkill y)
		{
			// Uses string.Compare without options, so ordering is culture-sensitive.
			return string.Compare(x.Skill.GameDisplayName, y.Skill.GameDisplayName);
		}

		private void CreateSkillList(FlowDocument document, IEnumerable<ActorSkill> actorSkills)
		{
			CreateHeader(document, "SKILLS");
			
			BlockUIContainer container = new BlockUIContainer()
				{
					Padding = new Thickness(0),
					Focusable = false
				};

			// A fresh tree each rebuild; its width is wider than the 135 used for research items.
			_tree = new TreeView()
			{
				Margin = new Thickness(-5, 0, 0, 0),
				IsTabStop = false,
				Focusable = false,
				BorderBrush = Brushes.Transparent,
				BorderThickness = new Thickness(0),
				Background = Brushes.Transparent,
				Width = 165
			};
			// Keeps Tab and Ctrl+Tab from stepping into the tree, matching its non-focusable
			// setup.
			KeyboardNavigation.SetControlTabNavigation(_tree, KeyboardNavigationMode.None);
			KeyboardNavigation.SetTabNavigation(_tree, KeyboardNavigationMode.None);

			foreach (ActorSkill actorSkill in actorSkills)
			{
				// Only root, non-research skills become top-level nodes; their children are added
				// one level deep, and deeper descendants are not shown.
				if (Repository.Game.SkillSystem.GetParentActorSkill(actorSkill) == null && !actorSkill.Skill.IsResearch)
				{
					TreeViewItem node = AddSkillNode(_tree.Items, actorSkill, false);
					// Restores the open state recorded from the previous tree for the same skill.
					if (_expanded.ContainsKey(actorSkill))
						node.IsExpanded = true;

					List<ActorSkill> children = Repository.Game.SkillSystem.GetChildActorSkills(actorSkill);
					children.Sort(new Comparison<ActorSkill>(CompareActorSkills));
					if (children.Count > 0)
						foreach (ActorSkill childActorSkill in children)
						{
							AddSkillNode(node.Items, childActorSkill, true);
						}
				}
			}
			container.Child = _tree;

			document.Blocks.Add(container);
		}

		private void _viewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Each wheel notch scrolls exactly one line, whatever the Delta magnitude; a positive
			// Delta scrolls up.
			ScrollViewer viewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
			if (viewer != null)
			{
				if (e.Delta > 0)
					viewer.LineUp();
				else
					viewer.LineDown();
			}
		}

		private TreeViewItem AddSkillNode(ItemCollection itemCollection, ActorSkill actorSkill, bool isChild)
		{
			TreeViewItem parent = new TreeViewItem()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Style = (Style) FindResource("SkillTreeViewItemStyle")
			};

			LeftPanelSkillItem info = new LeftPanelSkillItem() { IsChild = isChild, ViewSource = this };
			// The second argument is true only for top-level nodes.
			info.SetSkill(actorSkill, !isChild);
			parent.Header = info;

			itemCollection.Add(parent);
			return parent;
		}

		private void CreateResearchsList(FlowDocument document, IEnumerable<ActorSkill> actorSkills)
		{
			CreateHeader(document, "RESEARCH");
			foreach (ActorSkill actorSkill in actorSkills)
			{
				LeftPanelSkillItem info = new LeftPanelSkillItem()
				{
					IsChild = true,
					Margin = new Thickness(0),
					Width = 135,
					ViewSource = this
				};
				info.SetSkill(actorSkill, false);
				// Each research entry is its own block outside the tree, so it cannot expand or
				// keep an open state.
				document.Blocks.Add(new BlockUIContainer(info));
			}
		}

		private void CreateHeader(FlowDocument document, string text)
		{
			Paragraph paragraph = new Paragraph();

			paragraph.TextAlignment = TextAlignment.Right;
			TextBlock textBlock = new TextBlock()
				{
					Style = (Style)FindResource("LeftControlHeaderStyle"),
					Text = text
				};

			paragraph.Inlines.Add(textBlock);
			document.Blocks.Add(paragraph);
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			ScrollViewer viewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
			if (viewer != null)
			{
				viewer.LineUp();
			}
		}

		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			ScrollViewer viewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
			if (viewer != null)
			{
				viewer.LineDown();
			}
		}

		private void InitViewer()
		{
			if (_scrollViewer == null)
			{
				// The template part exists only after the template is applied, which is why this
				// runs from the Loaded handler.
				_scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
				if (_scrollViewer != null)
					_scrollViewer.ScrollChanged += new ScrollChangedEventHandler(_scrollViewer_ScrollChanged);
			}

			UpdateButtons();
		}

		private void _scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			// Example: an extent of 400 and a viewport of 300 show both buttons; an extent of 300
			// or less hides them.
			if (Viewer != null && Viewer.ExtentHeight > Viewer.ViewportHeight)
			{
				Up.Visibility = Visibility.Visible;
				Down.Visibility = Visibility.Visible;
				UpdateEnabled();
			}
			else
			{
				Up.Visibility = Visibility.Collapsed;
				Down.Visibility = Visibility.Collapsed;
			}
		}

		private void UpdateEnabled()
		{
			if (Up != null)
				Up.IsEnabled = (Viewer != null && Viewer.VerticalOffset > 0);
			if (Down != null)
				Down.IsEnabled = (Viewer != null && Viewer.VerticalOffset < Viewer.ScrollableHeight);
		}

		private void _viewer_Loaded(object sender, RoutedEventArgs e)
		{
			InitViewer();
		}
	}
}
