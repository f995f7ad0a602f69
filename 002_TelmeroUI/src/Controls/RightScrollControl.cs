/*
 * Displays a FlowDocument inside a templated viewer with previous and next buttons that scroll it
 * one line at a time. The Document property is pushed into the template's
 * FlowDocumentScrollViewer, and the ScrollViewer is looked up inside that viewer's own template.
 * Every scroll action and button state therefore depends on both templates having been applied.
 * Button visibility is decided when the viewer or the document loads, by comparing content height
 * with viewport height. Button enablement is recomputed from the current vertical offset after
 * each wheel turn, button click or document change.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telmero.UI.Utilities;

namespace Telmero.UI.Controls
{
    /// <summary>
    ///  Элемент управления для просмотра текста с кнопками прокрутки.
    ///  Свойства: ScrollPrevButtonVisible, ScrollNextButtonVisible, 
    ///  Обработчики: OnPreviewMouseWheel, Viewer_Loaded, Document_Loaded, NextButton_Click, PrevButton_Click
    /// </summary>
    /// 
    public class RightScrollControl : Control
    {

        /// <summary>
        /// Видимость кнопки прокрутки назад
        /// </summary>

        public Visibility ScrollPrevButtonVisible
        {
            get { return (Visibility)GetValue(ScrollPrevButtonVisibleProperty); }
            set { SetValue(ScrollPrevButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Registered with null metadata, so the value starts as default(Visibility), which is
        /// Visible, until UpdateButtons first runs.
        /// </summary>
        public static readonly DependencyProperty ScrollPrevButtonVisibleProperty = DependencyProperty.Register(
  "ScrollPrevButtonVisible",
  typeof(Visibility),
  typeof(RightScrollControl), null);



        /// <summary>
        /// Видимость кнопки прокрутки вперёд
        /// </summary>

        public Visibility ScrollNextButtonVisible
        {
            get { return (Visibility)GetValue(ScrollNextButtonVisibleProperty); }
            set { SetValue(ScrollNextButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Same null metadata as the previous-button property, so this also starts as Visible.
        /// </summary>
        public static readonly DependencyProperty ScrollNextButtonVisibleProperty = DependencyProperty.Register(
  "ScrollNextButtonVisible",
  typeof(Visibility),
  typeof(RightScrollControl), null);






        /// <summary>
        /// Отслеживает вертикальный скроллинг FlowDocumentScrollViewer, используя внешний класс FlowDocumentHelper.cs
        /// </summary>


        public double VerticalOffset
        {
            // Not a dependency property: reads and writes go straight through FlowDocumentHelper
            // to whatever viewer part the current template supplies.
            get { return FlowDocumentHelper.GetOffset(Viewer); }
            set { FlowDocumentHelper.SetOffset(Viewer, value); }

        }


        public RightScrollControl()
        {

        }



        /// <summary>
        /// Прокрутка колесом мыши
        /// </summary>

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Only the sign of Delta decides the direction: any positive value scrolls one line
            // up, and zero or negative scrolls one line down, whatever the wheel's magnitude.
            base.OnPreviewMouseWheel(e);

            if (ScrollViewer != null)
            {
                if (e.Delta > 0)
                    ScrollViewer.LineUp();
                else
                    ScrollViewer.LineDown();

            }

            // Runs even when no ScrollViewer was found, in which case both buttons end up
            // disabled.
            UpdateEnabled();

        }



        /// <summary>
        /// Применение шаблона элемента
        /// </summary>

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The document is pushed here because a Document assigned before the template existed
            // had no viewer to go into.
            SetViewedDocument();

            // Button parts are optional: a template lacking either one simply leaves that button
            // unwired.
            if (NextButton != null)
                NextButton.Click += new RoutedEventHandler(NextButton_Click);

            if (PrevButton != null)
                PrevButton.Click += new RoutedEventHandler(PrevButton_Click);

            // Overflow can only be judged once the viewer has been laid out, so visibility is
            // deferred to the viewer's Loaded event.
            Viewer.Loaded += new RoutedEventHandler(Viewer_Loaded);

            Viewer.ContextMenu = null;
        }


        private void Viewer_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButtons();
        }


        /// <summary>
        ///  Показывает кнопки, если <ScrollViewer> содержит вертикальную полосу прокрутки. 
        ///  В противном случае кнопки будут скрыты.
        /// </summary>
            
        private void UpdateButtons()
        {
            if (ScrollViewer != null)
            {
                // Buttons appear only when content overflows. For example, an extent of 900 with a
                // viewport of 400 shows both, while 400 against 400 hides them.
                if (ScrollViewer.ExtentHeight > ScrollViewer.ViewportHeight)
                {
                    // Отображает вертикальную полосу прокрутки, обновить состояние кнопок
                    ScrollPrevButtonVisible = Visibility.Visible;
                    ScrollNextButtonVisible = Visibility.Visible;
                    UpdateEnabled();
                }
                else
                {
                    // Вертикальная полоса прокрутки не отображается, скрывает кнопки
                    ScrollPrevButtonVisible = Visibility.Hidden;
                    // Hidden rather than Collapsed, so the buttons still reserve their layout
                    // space.
                    ScrollNextButtonVisible = Visibility.Hidden;
                }

            }


        }

            
        /// <summary>
        /// Обновляет кнопки в соответствии с состоянием ScrollViewer
        /// </summary>
            
        private void UpdateEnabled()
        {
            // Previous is enabled away from the top and Next away from the bottom. With
            // ScrollableHeight 200, offset 0 enables only Next, offset 200 enables only Previous,
            // and anything in between enables both.
            if (PrevButton != null)
                PrevButton.IsEnabled = (ScrollViewer != null) && (ScrollViewer.VerticalOffset > 0);
           
            if (NextButton != null)
                NextButton.IsEnabled = (ScrollViewer != null) && (ScrollViewer.VerticalOffset < ScrollViewer.ScrollableHeight);

        }




        #region Document


        /// <summary>
        /// Текст в этой области для отображения
        /// </summary>
        public FlowDocument Document
        {
            get { return GetValue(DocumentProperty) as FlowDocument; }
            set {  SetValue(DocumentProperty, value); }

        }
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(FlowDocument),
        typeof(RightScrollControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new
        PropertyChangedCallback(OnDocumentChanged)));


        /// <summary>
        /// Runs on every Document change, re-pointing the viewer at the new document and refreshing
        /// enablement from the viewer's current offset.
        /// </summary>
        private static void OnDocumentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = sender as RightScrollControl;
            ctrl.SetCurrentValue(DocumentProperty, e.NewValue);
            ctrl.SetViewedDocument();
            ctrl.UpdateEnabled();
        }
        #endregion



        #region Вспомогательные методы получения на основе XAML ID в элементе управления шаблоном
        /// <summary>
        /// Each accessor queries the template afresh on every call. They yield null before a
        /// template is applied, or when a part is missing or of the wrong type. ScrollViewer
        /// additionally needs the viewer's own template to contain PART_ContentHost.
        /// </summary>
        private FlowDocumentScrollViewer Viewer { get { return GetTemplateChild("PART_viewer") as FlowDocumentScrollViewer; } }
        private ScrollViewer ScrollViewer { get { return Viewer != null ? Viewer.Template.FindName("PART_ContentHost", Viewer) as ScrollViewer : null; } }
        private ButtonBase NextButton { get { return GetTemplateChild("PART_nextButton") as ButtonBase; } }
        private ButtonBase PrevButton { get { return GetTemplateChild("PART_prevButton") as ButtonBase; } }
        #endregion Xaml part helpers


        /// <summary>
        /// Отображает текст с помощью FlowDocumentScrollViewer
        /// </summary>
        private void SetViewedDocument()
        {
            if (Viewer != null)
            {
                // Отписывается от события загрузки прежнего документа
                if (Viewer.Document != null)
                    Viewer.Document.Loaded -= new RoutedEventHandler(Document_Loaded);
                // Устанавливает текущий документ и подписывается на его загрузку
                Viewer.Document = Document;
                if (Viewer.Document != null)
                    Viewer.Document.Loaded += new RoutedEventHandler(Document_Loaded);
            }
        }

        void Document_Loaded(object sender, RoutedEventArgs e)
        {
            // When the buttons end up hidden, UpdateButtons skips UpdateEnabled, so this explicit
            // call still refreshes their enabled state for the new document.
            UpdateButtons();
            UpdateEnabled();
        }

        /// <summary>
        /// Прокрутить вниз
        /// </summary>
        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (ScrollViewer != null)
            {
                ScrollViewer.LineDown();
                UpdateEnabled();
            }
        }

        /// <summary>
        /// Прокрутить вверх
        /// </summary>
        void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (ScrollViewer != null)
            {
                ScrollViewer.LineUp();
                UpdateEnabled();
            }
        }
    }


}
