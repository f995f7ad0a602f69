/*
 * Fills the left panel with the player's emotions, abilities and actions, built as a FlowDocument
 * of name blocks in _viewer. Update rebuilds on TimeChanged only when the game time differs from
 * the time last shown. Clicking a name sends a ShowInformationObject command carrying that entity.
 * The Up and Down buttons scroll the ScrollViewer taken from _viewer's template, and their
 * visibility and enabled state follow its extent and offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Diagnostics;
using System.Linq;
using Telmero.Common.View;
using Telmero.Common.Commands;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Documents.Serialization;

using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ContentModel;
using Telmero.UI.Views.Information;
using Telmero.GameSystems;
using Telmero.Storage;
using Telmero.DateAndTime;
using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero.UI.Views.LeftPanel
{
	using Ability = ContentModel.Ability;
	/// <summary>
	/// Interaction logic for LeftPanelContentAbilities.xaml
	/// </summary>
	public partial class LeftPanelContentAbilities : UserControl, Telmero.Core.Interfaces.IContextView
	{
		/// <summary>
		/// Cached by InitViewer after load; while it is null, UpdateButtons hides both buttons.
		/// </summary>
		ScrollViewer _scrollViewer = null;
		GeneralTime _shownTime;
		/// <summary>
		/// Makes the first Update build no matter what _shownTime compares equal to.
		/// </summary>
		bool _isUpdated;

		public LeftPanelContentAbilities()
		{
			InitializeComponent();
		}

		#region Implementation of IView interface

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.AgendaView; }
		}


		public IViewState ViewState
		{
			get { return null; }
			set { }
		}

		#endregion

		/// <summary>
		/// Always 0 and ignores writes, so no scroll position is kept through this property.
		/// </summary>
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

		private ScrollViewer Viewer
		{
			get
			{
				return _scrollViewer;
			}
		}

		#region Implementation of IView

		/// <summary>
		/// Initializes the view.
		/// </summary>
		/// <param name="param"></param>
		public void Initialize(ICommandParam param)
		{
		}

		/// <summary>
		/// Process command
		/// </summary>
		/// <param name="source"></param>
		/// <param name="command"></param>
		public void Process(IView source, ICommand command)
		{
			// TimeChanged is the only command acted on; all others are ignored.
			switch (command.CommandKey)
			{
				case CommandEnum.TimeChanged:
					Update();
					break;
			}
		}

		#endregion

		private int CompareEntities(PersistEntity x, PersistEntity y)
		{
			return string.Compare(x.GameDisplayName, y.GameDisplayName);
		}

		public void Update()
		{
			GeneralTime time = Repository.Game.DateAndTimeSystem.CurrentDateTime;
			// Rebuilding is skipped when the time matches the last build; for example, two updates
			// at the same game time build once.
			if (_shownTime == time && _isUpdated)
			{
				return;
			}

			_shownTime = time;
			_isUpdated = true;

			FlowDocument agendaDocument = new FlowDocument()
			{
				PagePadding = new Thickness(10, 0, 10, 0)
			};

			Player player = Repository.Game.SystemObjects.Player;
			CharacterSystem characterSystem = Repository.Game.CharacterSystem;

			List<PersistEntity> emotions = characterSystem.GetValues(player, Statistic.StatisticKey.Emotions);
			emotions.Sort(CompareEntities);
			CreateList(agendaDocument, "EMOTIONS", emotions);

			List<PersistEntity> abilities = characterSystem.GetValues(player, Statistic.StatisticKey.Abilities);
			// Persistent abilities are merged in before sorting, so they appear alphabetically
			// among the others; duplicates are not removed.
			abilities.AddRange(characterSystem.GetPersistentAbilities(player).OfType<PersistEntity>());
			abilities.Sort(CompareEntities);
			CreateList(agendaDocument, "ABILITIES", abilities);

			List<PersistEntity> actions = characterSystem.GetValues(player, Statistic.StatisticKey.Actions);
			actions.Sort(CompareEntities);
			CreateList(agendaDocument, "ACTIONS", actions);

			_viewer.Document = agendaDocument;
		}

		private void CreateList(FlowDocument document, string headerText, List<PersistEntity> entities)
		{
			// Each section is a right-aligned header paragraph followed by one paragraph holding
			// every name, each name ending in a LineBreak.
			Paragraph headerParagraph = new Paragraph
			{
				TextAlignment = TextAlignment.Right
			};

			TextBlock textBlock = new TextBlock
			{
				Style = (Style)FindResource("LeftControlHeaderStyle"),
				Text = headerText
			};

			headerParagraph.Inlines.Add(textBlock);

			document.Blocks.Add(headerParagraph);

			Paragraph titlesParagraph = new Paragraph();

			foreach (PersistEntity entity in entities)
			{
				TextBlock block = new TextBlock();
				block.Text = entity.GameDisplayName;
				block.MouseDown += new MouseButtonEventHandler(block_MouseDown);

				// Automatic abilities get the gray style; all other entities get the normal label
				// style.
				if (entity is Ability && ((Ability)entity).IsAutomatic)
				{
					block.Style = (Style)FindResource("LeftControlGrayLabelOuterStyle");
				}
				else
				{
					block.Style = (Style)FindResource("LeftControlLabelOuterStyle");
				}

				// The click handler reads the entity back from Tag.
				block.Tag = entity;
				titlesParagraph.Inlines.Add(block);
				titlesParagraph.Inlines.Add(new LineBreak());
			}

			document.Blocks.Add(titlesParagraph);
		}

		void block_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A press with the right button down is marked handled and sends nothing.
			if (e.RightButton == MouseButtonState.Pressed)
			{
				e.Handled = true;
				return;
			}

			PersistEntity entity = ((TextBlock)sender).Tag as PersistEntity;
			CommandDispatcher.Instance.SendCommand(this, new Command
			{
				CommandKey = CommandEnum.ShowInformationObject,
				Param = new InformationParam { Entity = entity }
			});
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			// PART_ContentHost is looked up again on each click; if the template has none, the
			// click does nothing.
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

		private void _viewer_Loaded(object sender, RoutedEventArgs e)
		{
			InitViewer();
		}

		private void InitViewer()
		{
			// The handler is attached only once across repeated Loaded events; if the lookup
			// fails, a later load tries again.
			if (_scrollViewer == null)
			{
				_scrollViewer = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
				if (_scrollViewer != null)
				{
					_scrollViewer.ScrollChanged += new ScrollChangedEventHandler(_scrollViewer_ScrollChanged);
				}
			}

			// Visibility of the buttons is decided here and again on each scroll change, so a
			// list that grows past the viewport shows them.
			UpdateButtons();
		}

		void _scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			// The buttons show only when the content is taller than the viewport, for example an
			// extent of 500 in a viewport of 300.
			if (Viewer != null && Viewer.ExtentHeight > Viewer.ViewportHeight)
			{
				Up.Visibility = Visibility.Visible;
				Down.Visibility = Visibility.Visible;
				UpdateEnabled();
			}
			else
			{
				Up.Visibility = Visibility.Hidden;
				Down.Visibility = Visibility.Hidden;
			}
		}

		private void UpdateEnabled()
		{
			if (Up != null)
			{
				// Up is disabled at offset 0 and Down at ScrollableHeight, which is 200 for an
				// extent of 500 in a viewport of 300.
				Up.IsEnabled = Viewer != null && Viewer.VerticalOffset > 0;
			}
			if (Down != null)
			{
				Down.IsEnabled = Viewer != null && Viewer.VerticalOffset < Viewer.ScrollableHeight;
			}
		}
	}
}
