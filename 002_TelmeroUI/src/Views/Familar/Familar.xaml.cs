/*
 * Shows a familiar's details as a flow document. Initialize takes the familiar from a
 * FamilarParam. Update then rebuilds the whole document, either at the configured font size or at
 * the size passed in by ChangeFontSize. A FlowDocumentHelper is cleared and given sections in a
 * fixed order: portrait, bond, type, breed, attributes, skills, abilities, spells, phemes. Each
 * section is gated by the game's information system, either per named property or by the player
 * having the Full information level on the familiar. With no familiar, the header is hidden and
 * one line of body text is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Telmero.Core.Interfaces;
using Telmero.Common.View;
using Telmero.UI.Controls;
using Telmero.Common.Commands;
using Telmero.UI.Utilities;
using Telmero.Objects;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.UI.Views.Familar
{
    public partial class Familar : UserControl, IContentView, IFontFormatter
    {
        /// <summary>
        /// Familiar on display; it stays null until Initialize gets a non-null parameter, and while
        /// null, Update renders the no-familiar text.
        /// </summary>
        Familiar _familiar;

        public Familar()
        {
            InitializeComponent();
        }

        #region IView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Familiar; }
        }

        public IViewState ViewState
        {
            get
            {
                // This view keeps no state, so the getter returns null and the setter ignores its
                // value.
                return null;
            }
            set
            {
                
            }
        }

        public double VerticalOffset
        {
            // Scroll position is read from and written to the document viewer.
            get { return this._viewer.VerticalOffset; }
            set { this._viewer.VerticalOffset = value; }
        }

        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                // Only EmphasizeUpdate is handled; every other command key falls through and
                // changes nothing.
                case CommandEnum.EmphasizeUpdate:
                    this.Update();
                    break;
            }
        }

        #endregion

        #region IView Members


        public void Initialize(ICommandParam param)
        {
            // A null parameter leaves any familiar set earlier in place, so the Update below
            // redraws it.
            if (param != null)
            {
                _familiar = (param as FamilarParam).Familiar;
                this.Update();
            }
            this.Update();
        }

        #endregion

        private void Update()
        {
            // Takes the font size from the application configuration; ChangeFontSize passes its
            // own size instead.
            this.Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            // A fresh helper is built on every rebuild with the requested font size, and Clear
            // empties its document before any section is added.
            FlowDocumentHelper helper = new FlowDocumentHelper(this, size);

            helper.Clear();
            if (_familiar != null)
            {
                this.headerRun.Text = _familiar.Name;
                // The order of these calls is the order of the sections in the document; a section
                // whose access check fails adds nothing, and the next one follows directly.
                this.AddPortraitInfo(_familiar, helper);
                this.AddBondLevel(_familiar, helper);
                this.AddTypeInfo(_familiar, helper);
                this.AddBreedInfo(_familiar, helper);
                this.AddAttributesInfo(_familiar, helper);
                this.AddSkillsInfo(_familiar, helper);
                this.AddAbilitiesInfo(_familiar, helper);
                this.AddSpellsInfo(_familiar, helper);
                this.AddPhemesInfo(_familiar, helper);

                // The finished document replaces the viewer's document only after every section
                // has been appended.
                this._viewer.Document = helper.Document;
                this.header.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.headerRun.Text = string.Empty;
                this.header.Visibility = System.Windows.Visibility.Hidden;
                helper.AddBodyText("You have no Familiar");
                this._viewer.Document = helper.Document;
            }
        }

        /// <summary>
        /// Skills are added without a header of their own, unlike abilities, spells and phemes.
        /// </summary>
        private void AddSkillsInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(familar))
            {
                List<ActorSkill> skills = Repository.Game.SkillSystem.GetActorSkills(familar);
                documentHelper.AddActorSkills(skills);
            }
        }

        private void AddSpellsInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(familar))
            {
                documentHelper.AddHeader("Spells");
                List<PersistEntity> spells = Repository.Game.CharacterSystem.GetValues(familar, StatisticKey.Spells);
                // Sorting by display name through CompareEntities makes the list order independent
                // of the order the character system returns.
                spells.Sort(CompareEntities);
                documentHelper.AddList(spells, true);
            }
        }

        private void AddPhemesInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(familar))
            {
                documentHelper.AddHeader("Phemes");
                List<PersistEntity> phemes = Repository.Game.CharacterSystem.GetValues(familar, StatisticKey.Phemes);
                phemes.Sort(CompareEntities);
                documentHelper.AddList(phemes, true);
            }
        }

        private void AddAbilitiesInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(familar))
            {
                documentHelper.AddHeader("Abilities");
                List<PersistEntity> abilities = Repository.Game.CharacterSystem.GetValues(familar, StatisticKey.Abilities);
                abilities.Sort(CompareEntities);
                documentHelper.AddList(abilities, true);

            }
        }

        private void AddPortraitInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            // A portrait is added only when the familiar has a visualization; its Content1024768
            // buffer is turned into an image.
            if (familar != null && familar.Visualization != null)
            {
                documentHelper.AddImage(ImageConvertor.ImageFromBuffer(familar.Visualization.Content1024768));
            }
        }

        private void AddTypeInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            // Type, breed and attributes are gated per named property, not by the Full information
            // level used for bond, skills and the lists.
            if (Repository.Game.InformationSystem.IsPropertyAvailable(familar, "Type"))
            {
                documentHelper.AddText(string.Format("Type: {0}", familar.Type.GameDisplayName));
            }
        }

        private void AddBreedInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (Repository.Game.InformationSystem.IsPropertyAvailable(familar, "BreedType"))
            {
                documentHelper.AddText(string.Format("Breed: {0}", familar.BreedType.GameDisplayName));
            }
        }

        private void AddBondLevel(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(familar))
            {
                // The bond line is centred, unlike the other text lines, which use the helper's
                // default alignment.
                documentHelper.AddText(string.Format("Bond = {0}", 
                    Repository.Game.FamiliarSystem.GetBondSkillLevel(familar)), 
                    TextAlignment.Center);
            }
        }

        private void AddAttributesInfo(Familiar familar, FlowDocumentHelper documentHelper)
        {
            if (Repository.Game.InformationSystem.IsPropertyAvailable(familar, "Attributes"))
            {
                documentHelper.AddHeader("Attributes");
                // The attributes go through the non-generic ICollection into a links table, and
                // the returned row group then takes the extra stress row.
                TableRowGroup tableGroup = documentHelper.AddLinksTable((System.Collections.ICollection)familar.Attributes);
                // The first stress cell carries the lore object looked up by the name "Stress".
                // The second holds the familiar's current StressLevel statistic as text and has no
                // object.
                object informationObjective = Repository.Game.InformationSystem.GetNamedLore("Stress");
                FlowDocumentHelper.ParameterCell stressParam1 = 
                    new FlowDocumentHelper.ParameterCell("Stress", informationObjective, true);
                FlowDocumentHelper.ParameterCell stressParam2 =
                    new FlowDocumentHelper.ParameterCell(Repository.Game.StatisticSystem.GetEntityStatistic(familar).GetValue(StatisticKey.StressLevel).ToString(),
                        null, false);
                documentHelper.AddLinkTableRow(tableGroup, new FlowDocumentHelper.ParameterCell[2]
                {
                    stressParam1,
                    stressParam2
                }, 0);
            }
        }

        private int CompareEntities(PersistEntity x, PersistEntity y)
        {
            // Culture-sensitive comparison of display names; a null name sorts before any non-null
            // one.
            return string.Compare(x.GameDisplayName, y.GameDisplayName);
        }

        private static bool IsFullInformationAccessed(PersistEntity entity)
        {
            // Information is judged from the player's point of view, and only the Full level
            // counts; any lower level hides the gated sections.
            return Repository.Game.InformationSystem.GetInformationLevel(Repository.Game.SystemObjects.Player as ContentModel.Character,
                entity) == InformationLevel.Full;
        }

        #region IFontFormatter Members

        public void ChangeFontSize(int size)
        {
            // Changes the font size by rebuilding the whole document at the new size, not by
            // rescaling the existing one.
            this.Update(size);
        }

        #endregion
    }
}
