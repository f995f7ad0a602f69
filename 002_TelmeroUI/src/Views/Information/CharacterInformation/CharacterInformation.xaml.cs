/*
 * Renders the selected game character as a WPF flow document: the character's name goes into a
 * header run, and a new document with portrait, clique link, relationship, college, familiar,
 * clique ability, description and sorted entity lists is shown in the document viewer. Initialize
 * picks the character out of an InformationParam, and Update then rebuilds the whole document from
 * scratch through a FlowDocumentHelper at a given font size. The rebuild runs again on UpdateModel
 * commands and on font-size changes. Most list sections appear only when the player's information
 * level for the character is Full, and several others only when the information system reports a
 * named property as available.
 */
namespace Telmero.UI.Views.Information.CharacterInformation
{
    using static Telmero.Storage.Repository;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Markup;

    using Telmero.Common.Commands;
    using Telmero.Common.View;
    using Telmero.Core.Interfaces;
    using Telmero.Objects;
    using Telmero.Statistic;
    using Telmero.UI.Utilities;

    using ContentModel;

    using global::Common;

    /// <summary>
    /// Interaction logic for CharacterInformation.xaml
    /// </summary>
    public partial class CharacterInformation : IContextView, IFontFormatter
    {
        /// <summary>
        /// The only state shared by the rendering methods; set only by Initialize, and null means
        /// there is nothing to show, so Update clears the viewer and header.
        /// </summary>
        private Character _character;

        public CharacterInformation()
        {
            InitializeComponent();
        }

        ///<summary>
        /// Получить идентификатор представления
        ///</summary>
        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.CharacterInfo; }
        }

        ///<summary>
        /// Состояние представления
        ///</summary>
        public IViewState ViewState { get; set; }

        /// <summary>
        /// Reads and writes the document viewer's scroll position directly, with no field of its
        /// own.
        /// </summary>
        [UsedImplicitly]
        public double VerticalOffset
        {
            get { return this.documentViewer.VerticalOffset; }
            set { this.documentViewer.VerticalOffset = value; }
        }

        ///<summary>
        /// Инициализировать представление параметром команды
        ///</summary>
        public void Initialize(ICommandParam param)
        {
            // A null param, a param of another type or an entity that is not a Character all reset
            // the field to null, so the view goes blank instead of keeping the previous character.
            if (((param is InformationParam) && (((InformationParam)param).Entity is Character)))
            {
                _character = (Character)((InformationParam)param).Entity;
            }
            else
            {
                _character = null;
            }

            // Runs in both branches, so a reset to null also clears the display at once.
            this.Update();
        }

        ///<summary>
        /// Обработка комманд
        ///</summary>
        public void Process(IView source, ICommand command)
        {
            // Only UpdateModel triggers a rebuild; any other command key is ignored.
            switch (command.CommandKey)
            {
                case CommandEnum.UpdateModel:
                    this.Update();
                    return;
            }
        }

        private void Update()
        {
            // Reads the font size from the application configuration on every call, so
            // command-driven rebuilds always use the configured size rather than one passed to
            // ChangeFontSize.
            Update(SystemVariables.AppConfiguration.FontFormat.FontSize);
        }
        
        private void Update(int size)
        {
            if (_character == null)
            {
			 // Both the document and the header are cleared so no data from a previous character
			 // stays visible.
			 documentViewer.Document = null;
                this.headerRun.Text = string.Empty;
                return;
            }

            headerRun.Text = _character.GameDisplayName;

            // A fresh helper per rebuild means the document is replaced rather than patched, so
            // the order of the calls below is the order of the sections on screen.
            var documentHelper = new FlowDocumentHelper(this, size);
            documentHelper.Clear();

            this.AddPortraitInfo(_character, documentHelper);
            this.AddCliqueLink(_character, documentHelper);
            this.AddRelationshipInfo(_character, documentHelper);
            // College is added for every character, unlike the familiar and clique ability, which
            // are gated on property availability.
            documentHelper.AddParameter("College:", _character.College, null);
            this.AddFamiliarInfo(_character, documentHelper);
            this.AddCliqueInfo(_character, documentHelper);
            documentHelper.AddDescription(_character.Description);
            this.AddClazzesInfo(_character, documentHelper);
            this.AddAttributesInfo(_character, documentHelper);
            this.AddSkillsInfo(_character, documentHelper);
            this.AddAbilitiesInfo(_character, documentHelper);
            this.AddEmotionsInfo(_character, documentHelper);
            this.AddActionsInfo(_character, documentHelper);
            this.AddSpellsInfo(_character, documentHelper);
            this.AddPhemesInfo(_character, documentHelper);
            this.AddItemsInfo(_character, documentHelper);
            this.AddGiftPreferencesInfo(_character, documentHelper);
            documentHelper.AddText(" ");

            // The viewer gets the document only after every section has been added.
            this.documentViewer.Document = documentHelper.Document;
        }

        private void AddCliqueLink(Character character, FlowDocumentHelper documentHelper)
        {
            if (character.Clique != null)
            {
                documentHelper.AddLink(character.Clique.GameDisplayName, character.Clique);
            }
        }

        private void AddPortraitInfo(Character character, FlowDocumentHelper documentHelper)
        {
            // The portrait is shown only when a visualization exists, and its image is decoded
            // from the stored buffer again on every rebuild.
            if ((character != null)
                && (character.Visualization != null))
            {
                documentHelper.AddHeader("Portrait");
                documentHelper.AddImage(ImageConvertor.ImageFromBuffer(character.Visualization.Content1024768));
            }
        }

        private void AddGiftPreferencesInfo(Character character, FlowDocumentHelper documentHelper)
        {
            // Needs both a Student and an available GiftPreferences property; the list is shown as
            // non-clickable, unlike the lists built from CharacterSystem values.
            if (character is Student && Game.InformationSystem.IsPropertyAvailable(character, "GiftPreferences"))
            {
                var student = character as Student;
                var giftPreferences = student.GiftPreferences as List<GiftPreference>;
                // Sort works on the list object taken from the student, so the student's own
                // collection is reordered by display name.
                giftPreferences.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Gift Preferences", giftPreferences, false);
            }
        }

        private void AddCliqueInfo(Character character, FlowDocumentHelper documentHelper)
        {
            // All three checks must pass: the character is a Student, the ability is non-null and
            // the property is reported as available.
            if ((character is Student) && (((Student)character).BaseCliqueAbility != null) && Game.InformationSystem.IsPropertyAvailable(character, "BaseCliqueAbility"))
            {
                documentHelper.AddParameter("Clique Ability:", ((Student)character).BaseCliqueAbility, null);
            }
        }

        private void AddFamiliarInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (character.Familiar != null && Game.InformationSystem.IsPropertyAvailable(character, "Familiar"))
            {
                documentHelper.AddParameter("Familiar:", character.Familiar, null);
            }
        }

        private void AddRelationshipInfo(Character character, FlowDocumentHelper documentHelper)
        {
            // Skipped when the shown character is the player, so the player never gets a
            // relationship-with-self line.
            if (character != Game.SystemObjects.Player)
            {
                Relationship relationship = Game.RelationshipSystem.GetRelationship(character, Game.SystemObjects.Player);
                // The level is shown as the parameter value, and the relationship object goes in
                // as the helper's third argument.
                int level = Game.RelationshipSystem.GetRelationshipLevel(character, Game.SystemObjects.Player);
                documentHelper.AddParameter("Relationship with player:", level, relationship);
            }
        }

        private void AddClazzesInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                // Each of these list sections takes values for one StatisticKey from
                // CharacterSystem, sorts them by display name and renders them as a clickable list
                // under its header.
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Classes);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Classes", entities, true);
            }
        }

        private void AddActionsInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Actions);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Actions", entities, true);
            }
        }

        private void AddAbilitiesInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Abilities);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Abilities", entities, true);
            }
        }

        private void AddEmotionsInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Emotions);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Emotions", entities, true);
            }
        }

        private void AddSpellsInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Spells);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Spells", entities, true);
            }
        }

        private void AddPhemesInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.Phemes);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Phemes", entities, true);
            }
        }

        private void AddItemsInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (IsFullInformationAccessed(character))
            {
                var entities = Game.CharacterSystem.GetValues(character, StatisticKey.ItemTemplates);
                entities.Sort(this.CompareEntities);
                this.CreateEntityList(documentHelper, "Items", entities, true);
            }
        }

        private void AddAttributesInfo(Character character, FlowDocumentHelper documentHelper)
        {
            if (Game.InformationSystem.IsPropertyAvailable(character, "Attributes"))
            {
                documentHelper.AddHeader("Attributes");
                // The attributes table is built first, then a Stress row is added to it: a cell
                // named Stress holding the lore object with flag true, and a cell with the
                // StressLevel statistic as text with flag false, passed with a final argument of
                // 0.
                var collection = documentHelper.AddLinksTable((System.Collections.ICollection)character.Attributes);
                object stress = Game.InformationSystem.GetNamedLore("Stress");
                documentHelper.AddLinkTableRow(collection, new[] { new FlowDocumentHelper.ParameterCell("Stress", stress, true), new FlowDocumentHelper.ParameterCell(Game.StatisticSystem.GetEntityStatistic(character).GetValue(StatisticKey.StressLevel).ToString(), null, false) }, 0);
            }
        }

        private void AddSkillsInfo(Character character, FlowDocumentHelper documentHelper)
        {
            // Skills go through SkillSystem and the helper's own skill renderer instead of the
            // generic sorted list path.
            if (IsFullInformationAccessed(character))
            {
                var skills = Game.SkillSystem.GetActorSkills(character);
                documentHelper.AddActorSkills(skills);
            }
        }

        /// <summary>
        /// Culture-sensitive comparison of display names, so "alice" sorts before "Bob", and a null
        /// name sorts before any non-null one.
        /// </summary>
        private int CompareEntities(PersistEntity x, PersistEntity y)
        {
                return String.Compare(x.GameDisplayName, y.GameDisplayName);
        }

        private void CreateEntityList<T>(FlowDocumentHelper documentHelper, string headerText, List<T> entities, bool isClickable) where T : PersistEntity
        {
            // The header is added even when the list is empty.
            documentHelper.AddHeader(headerText);
            documentHelper.AddList(entities, isClickable);
        }

        private static bool IsFullInformationAccessed(PersistEntity entity)
        {
            // Only an exact Full level counts; any lower level hides every section gated on this
            // check.
            return Game.InformationSystem.GetInformationLevel(Game.SystemObjects.Player, entity) == InformationLevel.Full;
        }

        public void ChangeFontSize(int size)
        {
            // The size is used for this rebuild only and is not saved, so a later UpdateModel
            // command rebuilds at the configured size again.
            this.Update(size);
        }
    }
}
