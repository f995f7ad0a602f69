/*
 * Shows an Emotion's name in the header run and its description in the document viewer. Initialize
 * takes the entity from an InformationParam, and an UpdateCommand or a font-size change rebuilds
 * the document from scratch through Update(int).
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Common.View;
using Telmero.Core.Interfaces;
using Telmero.Storage;
using Telmero.UI.Controls;
using Telmero.UI.Utilities;
using Telmero.UI.Views.Common;
using ContentModel;
using Telmero.Common.Commands;

namespace Telmero.UI.Views.Information.EmotionInformation
{
    /// <summary>
    /// Interaktionslogik für EmotionInformation.xaml
    /// </summary>
    public partial class EmotionInformation : UserControl, IContextView, IFontFormatter
    {
        private Emotion _emotion;
        
        public EmotionInformation()
        {
            InitializeComponent();
        }

        #region IContextView Member

        public ViewIdentity ViewIdentity
        {
            get { return ViewIdentity.EmotionInformation; }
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
            // Clearing first means a parameter that is not an InformationParam, or whose entity is
            // not an Emotion, leaves the view blank instead of keeping the previous entity.
            _emotion = null;
            if(param is InformationParam)
            {
                _emotion = (param as InformationParam).Entity as Emotion;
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
            // With no emotion, both the document and the header are emptied, so text from an
            // earlier entity does not stay on screen.
            if(_emotion == null)
            {
                this.documentViewer.Document = null;
                this.headerRun.Text = string.Empty;
                return;
            }

            this.headerRun.Text = _emotion.Name;
            // A new helper is made on every call, so the document is rebuilt at the given size
            // rather than edited in place.
            FlowDocumentHelper helper = new FlowDocumentHelper(this, size);
            helper.Clear();

            helper.AddBodyText(_emotion.Description);

            helper.AddText(" ");
            this.documentViewer.Document = helper.Document;
        }

        /// <summary>
        /// The passed size lasts only until the next Update(), which reads the configured
        /// FontFormat.FontSize again, as an UpdateCommand does.
        /// </summary>
        public void ChangeFontSize(int size)
        {
            Update(size);
        }
    }
}
