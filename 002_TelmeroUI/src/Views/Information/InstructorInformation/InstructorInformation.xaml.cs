/*
 * Shows one instructor's details as a flow document in a document viewer, with the instructor's
 * name in the header. Initialize takes the instructor from an InformationParam. Update then
 * rebuilds the whole document from the game systems, and it runs again on each TimeChanged
 * command. ChangeFontSize rebuilds with a given size, while the other rebuilds use the configured
 * font size. Sections go into one FlowDocumentHelper in a fixed order, and several are added only
 * when the information system allows that property or level for this instructor.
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
using System.Diagnostics;
using System.Windows.Threading;

using Telmero.Common.View;
using Telmero.Common.Commands;
using Telmero.Core.Interfaces;
using System.Windows.Markup;
using System.ComponentModel;

using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Documents.Serialization;

using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Threading;

using ContentModel;
using Telmero.Storage;

using Telmero.Common;
using Telmero.Inventory;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Media.Effects;
using System.Windows.Automation.Peers;
using Telmero.Statistic;
using Telmero.Objects;
using Common;
using Telmero.UI.Utilities;
using Telmero.UI.Controls;
using ICommand = Telmero.Common.Commands.ICommand;

namespace Telmero.UI.Views.Information.InstructorInformation
{
	/// <summary>
	/// Логика взаимодействия для InstructorInformation.xaml
	/// </summary>
	public partial class InstructorInformation : UserControl, Telmero.Core.Interfaces.IContextView, IFontFormatter
	{
		/// <summary>
		/// Null whenever the last Initialize param was not an InformationParam holding an
		/// Instructor; Update then empties the view instead of building.
		/// </summary>
		Instructor _instructor = null;

		public InstructorInformation()
		{
			InitializeComponent();
		}

		#region Implementation of IView interface

		public ViewIdentity ViewIdentity
		{
			get { return ViewIdentity.InstructorInformation; }
		}


		public IViewState ViewState { get; set; }

		#endregion

		/// <summary>
		/// Reads and writes the document viewer's own scroll offset, so the position can be kept
		/// from outside this control.
		/// </summary>
		public double VerticalOffset
		{
			get
			{
				return this.documentViewer.VerticalOffset;
			}
			set
			{
				this.documentViewer.VerticalOffset = value;
			}
		}
		
		#region Implementation of IView

		/// <summary>
		/// Initializes the view.
		/// </summary>
		/// <param name="param"></param>
		public void Initialize(ICommandParam param)
		{
			// Any other param, including null, resets _instructor instead of keeping the previous
			// one.
			if (param is InformationParam && ((InformationParam)param).Entity is Instructor)
			{
				_instructor = ((InformationParam)param).Entity as Instructor;
			}
			else
			{
				_instructor = null;
			}

			// Runs even when _instructor is null, so the previous instructor's content is removed.
			Update();
		}

		/// <summary>
		/// Process command
		/// </summary>
		/// <param name="source"></param>
		/// <param name="command"></param>
		public void Process(IView source, ICommand command)
		{
			switch (command.CommandKey)
			{
				// The relationship level and available information are read from the game systems
				// only while building, so the document is rebuilt to pick up changes after time
				// moves on.
				case CommandEnum.TimeChanged:
					Update();
					break;
			}
		}

		#endregion

		private void Update()
		{
			// A later TimeChanged comes through here, so a size set by ChangeFontSize lasts only
			// until the next time change.
			Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
		}

		private void Update(int size)
		{
			if (_instructor == null)
			{
				documentViewer.Document = null;
				headerRun.Text = string.Empty;
				return;
			}

			headerRun.Text = _instructor.GameDisplayName;
			// Each call builds a new helper and document; the viewer's document is replaced only
			// after every section has been added.
			FlowDocumentHelper documentHelper = new FlowDocumentHelper(this, size);
			documentHelper.Clear();

			// The order of these calls is the order of sections in the document.
			AddPortraitInfo(documentHelper);
			AddPlayerRelationshipInfo(documentHelper);
			AddCollegeInfo(documentHelper);
			documentHelper.AddDescription(_instructor.Description);
			AddClazzesInfo(documentHelper);
			AddSkillsInfo(documentHelper);
			AddGiftPreferencesInfo(documentHelper);
			documentHelper.AddText(" ");

			documentViewer.Document = documentHelper.Document;
		}

		private void AddPlayerRelationshipInfo(FlowDocumentHelper documentHelper)
		{
			// Both the relationship object and its level are read for the player towards this
			// instructor and shown together in one entry.
			Relationship relationship = Repository.Game.RelationshipSystem.GetRelationship(Repository.Game.SystemObjects.Player, _instructor);
			int relationshipLevel = Repository.Game.RelationshipSystem.GetRelationshipLevel(Repository.Game.SystemObjects.Player, _instructor);
			documentHelper.AddParameter("Relationship with player:", relationshipLevel, relationship);
		}

		private void AddGiftPreferencesInfo(FlowDocumentHelper documentHelper)
		{
			if (this.IsPropertyAvailable("GiftPreferences"))
			{
				// The cast returns the same reference, so the sort reorders the instructor's own
				// collection in place.
				List<GiftPreference> giftPreferences = _instructor.GiftPreferences as List<GiftPreference>;
				giftPreferences.Sort(CompareEntities);
				CreateEntityList<GiftPreference>(documentHelper, "Gift Preferences", giftPreferences, false);
			}
		}

		private void AddCollegeInfo(FlowDocumentHelper documentHelper)
		{
			if (this.IsPropertyAvailable("College")
				&& _instructor != null
				&& _instructor.College != null)
			{
				// The college appears as its display name, with the College object passed as the
				// last argument.
				documentHelper.AddParameter("College:", _instructor.College.GameDisplayName,
					null, (_instructor.College as College));
			}
		}

		private void AddClazzesInfo(FlowDocumentHelper documentHelper)
		{
			// Classes are listed only when the instructor's information level is Full, not when a
			// single property is available.
			if (Repository.Game.InformationSystem.GetInformationLevel(_instructor) == InformationLevel.Full)
			{
				List<PersistEntity> clazzes = Repository.Game.CharacterSystem.GetValues(_instructor, StatisticKey.Classes);
				clazzes.Sort(CompareEntities);
				CreateEntityList<PersistEntity>(documentHelper, "Classes", clazzes, true);
			}
		}

		private void AddPortraitInfo(FlowDocumentHelper documentHelper)
		{
			// The portrait is added only when a visualization exists; its Content1024768 bytes are
			// turned into an image.
			if ((_instructor != null) && (_instructor.Visualization != null))
			{
				documentHelper.AddHeader("Portrait");
				documentHelper.AddImage(ImageConvertor.ImageFromBuffer(_instructor.Visualization.Content1024768));
			}
		}

		/// <summary>
		/// Skills sort by the name of the underlying Skill, not by the CompeteSkill's own name.
		/// </summary>
		private int CompareCompeteSkills(CompeteSkill x, CompeteSkill y)
		{
			return string.Compare(x.Skill.GameDisplayName, y.Skill.GameDisplayName);
		}

		private void AddSkillsInfo(FlowDocumentHelper documentHelper)
		{
			if (this.IsPropertyAvailable("CompeteSkills"))
			{
				List<CompeteSkill> skills = _instructor.CompeteSkills as List<CompeteSkill>;
				skills.Sort(CompareCompeteSkills);
				CreateEntityList<CompeteSkill>(documentHelper, "Compete skills", skills, true);
			}
		}

		/// <summary>
		/// string.Compare is culture-sensitive, and a null name sorts before any other.
		/// </summary>
		private int CompareEntities(PersistEntity x, PersistEntity y)
		{
			return string.Compare(x.GameDisplayName, y.GameDisplayName);
		}

		/// <summary>
		/// isClickable is passed straight to the list: it is false for gift preferences and true
		/// for classes and skills.
		/// </summary>
		private void CreateEntityList<T>(FlowDocumentHelper documentHelper, string headerText, List<T> entities,
			bool isClickable) where T : PersistEntity
		{
			documentHelper.AddHeader(headerText);
			documentHelper.AddList(entities, isClickable);
		}

		/// <summary>
		/// Returns false when no instructor is set, so callers need no separate null check.
		/// </summary>
		private bool IsPropertyAvailable(string propertyName)
		{
			return _instructor != null
				&& Repository.Game.InformationSystem.IsPropertyAvailable(_instructor, propertyName);
		}

		#region IFontFormatter Members

		public void ChangeFontSize(int size)
		{
			Update(size);
		}

		#endregion
	}
}
