/*
 * Builds a lore view as a FlowDocument listing the player's fully known locations and then lore
 * entries. Each list is sorted by display name under its own header through a new
 * FlowDocumentHelper. The document is rebuilt on initialization, on a content change and on a font
 * size change. The first two use the configured font size, and the last uses the size passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.UI.Utilities;
using Telmero.Storage;
using ContentModel;
using Common;
using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero.UI.Views.Lore
{
	/// <summary>
	/// Interaction logic for Lore.xaml
	/// </summary>
	public partial class Lore : UserControl, IContentView, IFontFormatter
	{
		#region IView Members
		public ViewIdentity ViewIdentity { get { return ViewIdentity.Lore; } }

		public IViewState ViewState
		{
			get { return null; } set { }
		}
		/// <summary>
		/// Reads and writes the inner viewer's scroll position directly.
		/// </summary>
		public double VerticalOffset
		{
			get { return _viewer.VerticalOffset; }
			set { _viewer.VerticalOffset = value; }
		}
		#endregion

		public Lore()
		{
			InitializeComponent();
		}

		#region IView Members
		public void Process(IView source, ICommand command)
		{
			switch (command.CommandKey)
			{
				case CommandEnum.ContentChanged:
					Update();
					break;
			}
		}

		public void Initialize(ICommandParam param)
		{
			Update();
		}
		#endregion

		private void Update()
		{
			// Uses the font size from the application configuration.
			Update(SystemVariables.AppConfiguration.FontFormat.FontSize);
		}

		private void Update(int size)
		{
			// A new helper and document are built on each call, and the whole document replaces
			// the old one.
			FlowDocumentHelper documentHelper = new FlowDocumentHelper(this, size);

			AddLocationsInfo(documentHelper);
			AddLoreInfo(documentHelper);
			AddStoriesInfo(documentHelper);

			_viewer.Document = documentHelper.Document;
		}

		private void AddLoreInfo(FlowDocumentHelper documentHelper)
		{

			// If the result is not a List<Lore>, the cast yields null and the Lore section, header
			// included, is left out.
			List<ContentModel.Lore> entities = Repository.Game.InformationSystem.GetFullInformationLevelEntities<ContentModel.Lore>(Repository.Game.SystemObjects.Player) as List<ContentModel.Lore>;
			if (entities != null)
			{
				// A Comparison<PersistEntity> is accepted for List<Lore>.Sort because
				// Comparison<T> is contravariant.
				entities.Sort(new Comparison<PersistEntity>(CompareEntities));
				CreateEntityList(documentHelper, "Lore", entities);
			}
		}

		private void AddLocationsInfo(FlowDocumentHelper documentHelper)
		{

			List<Location> entities = Repository.Game.InformationSystem.GetFullInformationLevelEntities<Location>(Repository.Game.SystemObjects.Player) as List<Location>;
			if (entities != null)
			{
				entities.Sort(new Comparison<PersistEntity>(CompareEntities));
				CreateEntityList(documentHelper, "Locations", entities);
			}
		}

		private void AddStoriesInfo(FlowDocumentHelper documentHelper)
		{
		}

		private int CompareEntities(PersistEntity x, PersistEntity y)
		{
			return string.Compare(x.GameDisplayName, y.GameDisplayName);
		}

		private void CreateEntityList<T>(FlowDocumentHelper documentHelper, string headerText, List<T> entities) where T : PersistEntity
		{
			documentHelper.AddHeader(headerText);
			documentHelper.AddList(entities, true);
		}

		#region IFontFormatter Members

		/// <summary>
		/// Rebuilds using the given size directly instead of the configured one.
		/// </summary>
		public void ChangeFontSize(int size)
		{
			Update(size);
		}

		#endregion
	}
}
