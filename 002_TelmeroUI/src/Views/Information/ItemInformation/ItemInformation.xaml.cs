/*
 * Builds the item page as a FlowDocument from the ItemInstance kept in _item. Initialize stores
 * the instance taken from the command parameter and rebuilds the page. Process rebuilds it at the
 * configured font size on a main-view update or a font-size change. ChangeFontSize rebuilds it at
 * a size the caller gives. Each rebuild replaces the viewer's document with a new one, and with no
 * item it empties both the header and the viewer.
 */
using System.Collections;
using System.Windows.Controls;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.UI.Utilities;

namespace Telmero.UI.Views.Information.ItemInformation
{
    /// <summary>
    /// Information page for an item the player has: the picture and description of its item,
    /// its type, the values of this instance (quality, worth, size, concealability, durability)
    /// and its abilities and affinities.
    /// </summary>
    public partial class ItemInformation : UserControl, IContextView, IFontFormatter
    {
        /// <summary>
        /// Set only by Initialize. While it is null, every Update clears the page instead of
        /// building it.
        /// </summary>
        private ItemInstance _item;

        public ItemInformation()
        {
            this.InitializeComponent();
        }

        #region IContextView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.ItemInformation; }
        }

        public IViewState ViewState { get; set; }

        public double VerticalOffset { get => _viewer.VerticalOffset; set => _viewer.VerticalOffset = value; }

        /// <summary>
        /// Any parameter that is not an InformationParam carrying an ItemInstance clears the page.
        /// </summary>
        public void Initialize(ICommandParam param)
        {
            // Cleared first, so a parameter of another type or an entity that is not an
            // ItemInstance leaves no earlier item on the page.
            _item = null;
            if (param is InformationParam)
                _item = ((InformationParam)param).Entity as ItemInstance;
            Update();
        }

        public void Process(IView source, Telmero.Common.Commands.ICommand command)
        {
            switch (command.CommandKey)
            {
                // Both rebuild the document at the configured font size.
                case CommandEnum.MainUpdateView:
                case CommandEnum.FontSizeChanged:
                    Update();
                    break;
            }
        }

        #endregion

        #region IFontFormatter Members

        public void ChangeFontSize(int size)
        {
            // The given size is not stored, so the next Update() without a size goes back to the
            // configured font size.
            Update(size);
        }

        #endregion

        private void Update()
        {
            // The size is read from the configuration on every call, so a rebuild after
            // FontSizeChanged uses the new value.
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            if (_item == null)
            {
                _headerTextBlock.Text = string.Empty;
                _viewer.Document = null;
                return;
            }

            _headerTextBlock.Text = _item.GameDisplayName;
            // A new helper each time: the whole document is rebuilt rather than changed in place.
            var document = new FlowDocumentHelper(this, size);
            // The picture and the description belong to the item the instance was made from.
            Item template = _item.Template;
            if (template != null)
            {
                if (template.Visualization != null)
                    document.AddImage(ImageConvertor.ImageFromBuffer(template.Visualization.Content1024768));
                document.AddDescription(template.Description);
                if (template.ItemType != null)
                    document.AddParameter("Type", template.ItemType);
            }
            document.AddParameter("Quality", _item.Quality.ToString(), null, null);
            document.AddParameter("Worth", _item.Worth.ToString(), null, null);
            document.AddParameter("Size", _item.Size.ToString(), null, null);
            document.AddParameter("Concealability", _item.Concealability.ToString(), null, null);
            // With no template there is no durability line, even though its magnitude and maximum
            // come from the instance.
            if (template != null)
                document.AddParameterDurability(template.Durability,
                    string.Format("Durability: {0} / {1}", _item.DurabilityMagnitude, _item.DurabilityMaximum));
            // A header is added only when its list has entries, so an item with no abilities shows
            // no empty "Abilities" heading.
            if (_item.Abilities.Count > 0)
            {
                document.AddHeader("Abilities");
                document.AddList((ICollection)_item.Abilities, true);
            }
            if (_item.Affinities.Count > 0)
            {
                document.AddHeader("Affinities");
                document.AddList((ICollection)_item.Affinities, true);
            }
            // The viewer gets the document only once every block has been added.
            _viewer.Document = document.Document;
        }
    }
}
