/*
 * Shows one ActionEntityBase taken from an InformationParam: the header gets its display name and
 * the viewer gets a FlowDocument built through FlowDocumentHelper at a given font size. Initialize
 * stores the entity and rebuilds; Process and ChangeFontSize rebuild from the same stored entity,
 * so a new entity appears only after a new Initialize.
 */
using System.Collections;
using System.Windows.Controls;
using ContentModel;
using Telmero.Common.Commands;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.UI.Utilities;

namespace Telmero.UI.Views.Information.ActionEntityBaseInformation
{
    /// <summary>
    /// Information page for an action entity (an action, ability, spell...): its picture,
    /// description, duration, charge, action types and effects. The dispatcher builds one for the
    /// action-base and one for the entity-base information.
    /// </summary>
    public partial class ActionEntityBaseInformation : UserControl, IContextView, IFontFormatter
    {
        /// <summary>
        /// Kept between calls so font and view updates redraw the same entity; null means an empty
        /// page.
        /// </summary>
        private ActionEntityBase _entity;

        public ActionEntityBaseInformation()
        {
            this.InitializeComponent();
        }

        #region IContextView Members

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.EntityActionBaseInformation; }
        }

        public IViewState ViewState { get; set; }

        public double VerticalOffset { get => _viewer.VerticalOffset; set => _viewer.VerticalOffset = value; }

        /// <summary>
        /// Any parameter that is not an InformationParam carrying an ActionEntityBase clears the
        /// page.
        /// </summary>
        public void Initialize(ICommandParam param)
        {
            // Cleared first, so a parameter of another kind does not leave the previous entity on
            // the page.
            _entity = null;
            if (param is InformationParam)
                _entity = ((InformationParam)param).Entity as ActionEntityBase;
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
            // Uses the given size instead of the configured one.
            Update(size);
        }

        #endregion

        private void Update()
        {
            Update(global::Common.SystemVariables.AppConfiguration.FontFormat.FontSize);
        }

        private void Update(int size)
        {
            // With no entity, both the header and the document are emptied, and nothing else is
            // built.
            if (_entity == null)
            {
                _headerTextBlock.Text = string.Empty;
                _viewer.Document = null;
                return;
            }

            _headerTextBlock.Text = _entity.GameDisplayName;
            var document = new FlowDocumentHelper(this, size);
            if (_entity.Visualization != null)
                document.AddImage(ImageConvertor.ImageFromBuffer(_entity.Visualization.Content1024768));
            document.AddDescription(_entity.Description);
            // The number and its DurationType are joined by one space.
            document.AddParameter("Duration", string.Format("{0} {1}", _entity.Duration, _entity.DurationType), null, null);
            document.AddParameter("Charge", _entity.Charge.ToString(), null, null);
            // The Action types and Effects sections appear only when their collections have at
            // least one entry.
            if (_entity.ActionTypes.Count > 0)
            {
                document.AddHeader("Action types");
                document.AddList((ICollection)_entity.ActionTypes, true);
            }
            if (_entity.Effects.Count > 0)
            {
                document.AddHeader("Effects");
                document.AddList((ICollection)_entity.Effects, false);
            }
            // Assigned last, so the finished document replaces the previous one in a single step.
            _viewer.Document = document.Document;
        }
    }
}
