/*
 * Shows a location as a FlowDocument with a header, picture, region link, description, chance of
 * discovery and abilities. Initialize takes the location from an InformationParam and rebuilds the
 * document. Process rebuilds it on FontSizeChanged using the configured font size, while
 * ChangeFontSize rebuilds it with the size it is given. Each rebuild replaces the viewer's whole
 * document.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telmero.Core.Interfaces;
using Telmero.Wrappers;
using Common;
using ContentModel;
using Telmero.Common.View;
using Telmero.Common.Commands;
using Telmero.UI.Utilities;
using Telmero.Storage;

namespace Telmero.UI.Views.Information.LocationInformation
{
    public partial class LocationInformation : UserControl, IContextView, IFontFormatter
    {
        private ContentModel.Location _location;

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.Location; }
        }

        public IViewState ViewState { get; set; }

        /// <summary>
        /// Reads and sets the viewer's own scroll offset.
        /// </summary>
        public double VerticalOffset { get => _viewer.VerticalOffset; set => _viewer.VerticalOffset = value; }

        public LocationInformation()
        {
            this.InitializeComponent();
        }

        public void Initialize(ICommandParam param)
        {
            // Any other parameter type, or an entity that is not a Location, clears the location
            // so the placeholder labels are shown.
            if (param is InformationParam && ((InformationParam)param).Entity is ContentModel.Location)
                _location = ((InformationParam)param).Entity as ContentModel.Location;
            else
                _location = null;
            Update();
        }

        public void Process(IView source, ICommand command)
        {
            switch (command.CommandKey)
            {
                case CommandEnum.FontSizeChanged: Update(); break;
                default: break;
            }
        }

        private void Update()
        {
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            var document = new FlowDocumentHelper(this /*IView*/, size);

            if (_location != null)
            {
                var region = Repository.Game.VisitSystem.GetRegion(this._location);

                // The header is only written here, so when there is no location it keeps its
                // previous text.
                _headerTextBlock.Text = this._location.GameDisplayName;
                if (this._location.Visualization != null)
                {
                    document.AddImage(ImageConvertor.ImageFromBuffer(this._location.Visualization.Content1024768));
                }

                // A missing region still produces a link, with an empty name and a null target.
                string regionDisplayName = (region != null) ? region.GameDisplayName : string.Empty;
                document.AddLink("Region: " + regionDisplayName, region);
                // This one location name gets a fixed text in place of its Description.
                if (this._location.Name == "Character's room")
                {
                    document.AddBodyText("There's no true advantage to staying in your room, though it may be less dangerous (and more boring) than other places you can go.");
                }
                else
                {
                    document.AddBodyText(_location.Description);
                }
                document.AddBodyText("Chance of discovery: " + _location.ChanceOfDiscovery.ToString());

                document.AddHeader("Abilities:");
                document.AddAbilityList(_location.Abilities, true);
            }
            else
            {
                // Placeholder labels with no values, shown when there is no location.
                document.AddBodyText("Region:");
                document.AddBodyText("Chance of discovery:");
                document.AddBodyText("Abilities:");
            }

            document.AddText(" ");

            this._viewer.Document = document.Document;
        }

        #region IFormatter Members

        public void ChangeFontSize(int size)
        {
            Update(size);
        }

        #endregion
    }
}
