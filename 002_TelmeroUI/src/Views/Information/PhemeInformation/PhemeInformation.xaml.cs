/*
 * Shows a Pheme's name and up to three optional sections: its description, a list of possible
 * effects and a list of spell types. Before each section is added, the game's information system
 * is asked whether that property is available for this pheme. Initialize, an UpdateCommand and a
 * font-size change all rebuild the document, with the first two using the configured font size.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Storage;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Common;
using ContentModel;
using System.Collections.Generic;
using System.Collections;
using Telmero.Common.Commands;
using Telmero.UI.Controls;

namespace Telmero.UI.Views.Information.PhemeInformation
{
    /// <summary>
    /// Interaktionslogik für PhemeInformation.xaml
    /// </summary>
    public partial class PhemeInformation : UserControl, IContextView, IFontFormatter
    {
        private Pheme _pheme;

        public PhemeInformation()
        {
            InitializeComponent();
        }

        #region IContextView Member

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.PhemeInformation; }
        }

        public IViewState ViewState { get; set; }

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

        public void Initialize(ICommandParam param)
        {
            // Any parameter that does not carry a Pheme leaves _pheme null, so Update blanks the
            // header and document.
            _pheme = null;
            if(param is InformationParam)
            {
                _pheme = (param as InformationParam).Entity as Pheme;
            }
            Update();
        }

        public void Process(IView source, ICommand command)
        {
            CommandEnum key = command.CommandKey;

            if(key == CommandEnum.UpdateCommand)
            {
                Update();
            }
        }

        #endregion

        private void Update()
        {
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            if(_pheme == null)
            {
                this.documentViewer.Document = null;
                this.headerRun.Text = string.Empty;
                return;
            }

            this.headerRun.Text = _pheme.Name;

            FlowDocumentHelper helper = new FlowDocumentHelper(this, size);
            helper.Clear();

            // Each section is checked on its own, so the document may hold any mix of the three
            // sections, or none beyond the trailing space.
            if(IsPropertyAvailable("Description"))
            {
                helper.AddDescription(_pheme.Description);
            }
            if(IsPropertyAvailable("Effects"))
            {
                helper.AddHeader("Possible Effects");
                // Both collections are cast to the non-generic ICollection for AddList; the flag
                // passed is true for effects and false for spell types.
                helper.AddList((ICollection)_pheme.Effects, true);
            }
            if(IsPropertyAvailable("SpellTypes"))
            {
                helper.AddHeader("Spell types");
                helper.AddList((ICollection)_pheme.SpellTypes, false);
            }

            helper.AddText(" ");
            this.documentViewer.Document = helper.Document;
        }

        /// <summary>
        /// Returns false when no pheme is set, without querying the information system; otherwise
        /// the answer comes from that system for the named property.
        /// </summary>
        private bool IsPropertyAvailable(string propertyName)
        {
            return (_pheme != null) && Repository.Game.InformationSystem.IsPropertyAvailable(_pheme, propertyName);
        }

        /// <summary>
        /// Rebuilds at the given size; a later UpdateCommand goes back to the configured size.
        /// </summary>
        public void ChangeFontSize(int size)
        {
            Update(size);
        }
    }
}
