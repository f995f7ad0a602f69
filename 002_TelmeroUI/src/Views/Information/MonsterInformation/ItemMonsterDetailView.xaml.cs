/*
 * Shows one Monster as a flow document in documentViewer, with the monster's name in headerRun.
 * Initialize takes the monster from an InformationParam and renders it. A MainUpdateView command
 * re-renders at the configured font size, while ChangeFontSize re-renders at a given size. Each
 * render builds a fresh document with FlowDocumentHelper and replaces the old one. Each section
 * after the portrait appears only when the game's InformationSystem reports that property as
 * available for this monster.
 */
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using ContentModel;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.UI.Views.Information;

namespace Telmero.UI.Views.Information.MonsterInformation
{
    /// <summary>
    /// Interaction logic for MonsterInformation.xaml
    /// </summary>
    public partial class MonsterInformation : System.Windows.Controls.UserControl, IContextView, IFontFormatter
    {
        /// <summary>
        /// Set by Initialize. While it is null, Update clears both the document and the header.
        /// </summary>
        private Monster _monster;

        public MonsterInformation()
        {
            InitializeComponent();
        }

        #region IUIView Members

        public Telmero.Common.View.ViewIdentity ViewIdentity
        {
            // Fixed identity reported by this view.
            get { return Telmero.Common.View.ViewIdentity.InformationMonster; }
        }

        /// <summary>
        /// Stored as given; nothing in this class reads it.
        /// </summary>
        public IViewState ViewState { get; set; }

        /// <summary>
        /// Passes the scroll position straight through to documentViewer.
        /// </summary>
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

        #endregion


        #region IInteractionView Members

        public void Initialize(Telmero.Common.Commands.ICommandParam param)
        {
            // Any parameter that is not an InformationParam, or whose Entity is not a Monster,
            // leaves this null, so the view is cleared.
            _monster = null;
            if (param is InformationParam)
            {
                _monster = (param as InformationParam).Entity as Monster;
            }
            this.Update();
        }

        /// <summary>
        /// Commands other than MainUpdateView are ignored.
        /// </summary>
        public void Process(Telmero.Common.View.IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                case Telmero.Common.Commands.CommandEnum.MainUpdateView:
                    this.Update();
                    break;
            }
        }
        private void Update()
        {
            // Uses the font size from the application configuration.
            this.Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            if (_monster == null)
            {
                this.documentViewer.Document = null;
                this.headerRun.Text = string.Empty;
                return;
            }
            this.headerRun.Text = _monster.Name;
            Telmero.UI.Utilities.FlowDocumentHelper builder;
            // A new builder on each call means the whole document is rebuilt rather than patched.
            builder = new Telmero.UI.Utilities.FlowDocumentHelper(this, size);
            builder.Clear();
            {
                builder.AddHeader("Portrait");

                // The portrait header is always added, but the image only when a visualization
                // exists.
                if (_monster.Visualization != null)
                {
                    builder.AddImage(ImageConvertor.ImageFromBuffer(_monster.Visualization.Content1024768));
                }
                if (IsPropertyAvailable("Description"))
                {
                    builder.AddDescription(_monster.Description);
                }
                if (IsPropertyAvailable("MonsterType"))
                {
                    builder.AddHeader("Type");
                    // The link carries the MonsterType object itself, not only its name.
                    builder.AddLink(_monster.MonsterType.Name, _monster.MonsterType);
                }
                if (IsPropertyAvailable("Attributes"))
                {
                    builder.AddHeader("Attributes");
                    builder.AddList((System.Collections.ICollection)_monster.Attributes, true);
                }
                if (IsPropertyAvailable("Abilities"))
                {
                    builder.AddHeader("Abilities");
                    builder.AddList((System.Collections.ICollection)_monster.Abilities, true);
                }
                if (IsPropertyAvailable("Skills"))
                {
                    builder.AddHeader("Skills");
                    builder.AddList((System.Collections.ICollection)_monster.Skills, true);
                }
                if (IsPropertyAvailable("GiftPreferences"))
                {
                    builder.AddHeader("Gift Preferences");
                    builder.AddList((System.Collections.ICollection)_monster.GiftPreferences, true);
                }
                builder.AddText(" ");
            }
            this.documentViewer.Document = builder.Document;
        }
        /// <summary>
        /// The null check means nothing is reported as available before a monster is set.
        /// </summary>
        private bool IsPropertyAvailable(string propertyName)
        {
            return _monster != null && Repository.Game.InformationSystem.IsPropertyAvailable(_monster, propertyName);
        }

        #endregion
        #region IFontFormatter Members

        /// <summary>
        /// The size is not stored, so the next MainUpdateView goes back to the configured size.
        /// </summary>
        public void ChangeFontSize(int size)
        {
            Update(size);
        }

        #endregion
    }
}
