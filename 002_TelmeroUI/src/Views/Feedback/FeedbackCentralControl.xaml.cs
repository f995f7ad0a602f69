/*
 * Renders one game day's feedback as a FlowDocument. Update fetches the feedback info for Date
 * from Repository.Game.FeedbackSystem, turns it into meta XML and passes it, with the four check
 * box states, to the nested FlowDocumentFormater. The formatter walks the XML by element name and
 * adds suspension and reprimand notices, per-phase class results, targeted events, rumours grouped
 * by character and, on the current game day only, college merit totals, mostly as three-column
 * tables. Every check box click calls Update again, which rebuilds the whole document and scrolls
 * back to the top.
 */
namespace Telmero.UI.Views.Feedback
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Xml;

    using Telmero.Core;
    using Telmero.DateAndTime;
    using Telmero.Feedback;
    using Telmero.Statistic;
    using Telmero.Storage;
    using Telmero.UI.Utilities;

    using ContentModel;

    /// <summary>
    /// The FeedbackCentralControl class.
    /// </summary>
    public partial class FeedbackCentralControl : System.Windows.Controls.UserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCentralControl" /> class.
        /// </summary>
        public FeedbackCentralControl()
        {
            this.InitializeComponent();
        }

        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the instance of the <see cref="GeneralTime"/> in the current state we want.
        /// </summary>
        /// <value>
        /// The <see cref="GeneralTime"/> instance.
        /// </value>
        public GeneralTime Date { get; set; }

        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// This method updates the control.
        /// </summary>
        public void Update()
        {
            // Check the timebase instance. If it is null, the general time instance is not properly set yet.
            if (this.Date == null)
            {
                // Hidden rather than Collapsed, so the control keeps its layout space while there
                // is nothing to show.
                this._content.Visibility = Visibility.Hidden;

                return;
            }

            // Add as a little header the name of the day and the year.
            this._dayName.Text = string.Format("{0} {1} {2}", this.Date.Date.DayName, this.Date.Date.Month, this.Date.Year);

            // Read the necessary info for the component from the storage.
            XmlDocument metaXml = this.GetMetaXml();

            // Compares the date of the game's current time with the shown day's date. This one
            // flag controls both the merits check box visibility and the sections the formatter
            // adds.
            bool IsCurrentDay = Repository.Game.NowDateTime.Date == this.Date.Date;
            // The merits check box is only visible on the current day. Its IsChecked value is
            // still read below, but the formatter ignores it on other days.
            if (IsCurrentDay)
                this.merits.Visibility = System.Windows.Visibility.Visible;
            else
                this.merits.Visibility = System.Windows.Visibility.Hidden;

            // Update the <see cref="FlowDocument"/> according the meta Xml info.
            FlowDocumentFormater flowDocumentFormater = new FlowDocumentFormater(this.FindResource, IsCurrentDay);
            // Each nullable IsChecked counts as false unless it is explicitly true, so an
            // indeterminate check box hides its section.
            FlowDocument flowDocument = flowDocumentFormater.CreateFromMetaXml(
                metaXml, cls_results.IsChecked.HasValue && cls_results.IsChecked.Value, ex_events.IsChecked.HasValue && ex_events.IsChecked.Value, gossips.IsChecked.HasValue && gossips.IsChecked.Value, merits.IsChecked.HasValue && merits.IsChecked.Value);
            this._result.Document = flowDocument;

            // Show the updated component.
            this._content.Visibility = Visibility.Visible;

            // Scroll to the top, because it may happened that the last time the scroll were on the middle and now should go top.
            ScrollViewer scrollViewer = this._result.Template.FindName("PART_ContentHost", this._result) as ScrollViewer;
            // FindName returns null until the template is applied or when it has no part of that
            // name, so scrolling is then skipped.
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToTop();
            }
        }

        #endregion //Public Methods

        #region Other Events

        /// <summary>
        /// Occurs when [scroll up button_ click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ScrollUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same template lookup as Update. The button does nothing until the template
            // provides a PART_ContentHost scroll viewer, and LineUp moves one line.
            ScrollViewer scrollViewer = this._result.Template.FindName("PART_ContentHost", this._result) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.LineUp();
            }
        }

        /// <summary>
        /// Occurs when [scroll down button_ click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ScrollDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the scroll up handler, moving one line down with LineDown.
            ScrollViewer scrollViewer = this._result.Template.FindName("PART_ContentHost", this._result) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.LineDown();
            }
        }

        #endregion //Events

        #region Helper Methods

        /// <summary>
        /// Gets the meta xml.
        /// </summary>
        /// <returns>The <see cref="XmlDocument"/> containing the information for this control.</returns>
        private XmlDocument GetMetaXml()
        {
            // Reads through the global Repository.Game, so Date must be set; Update checks for
            // null before it gets here.
            GeneralFeedbackInfo generalFeedbackInfo = Repository.Game.FeedbackSystem.GetGeneralFeedbackInfo(this.Date);

            return FeedbackXmlHelper.GetGeneralFeedbackXmlDocument(generalFeedbackInfo);
        }

        #endregion //Helper Methods

        /// <summary>
        /// Handles the Click event of the CheckBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // All check boxes share this handler. Update rebuilds every section instead of
            // toggling one, and it resets the scroll position to the top.
            this.Update();
        }

        /// <summary>
        /// Builds the feedback <see cref="FlowDocument"/> from the meta Xml.
        /// </summary>
        private class FlowDocumentFormater
        {
            /// <summary>
            /// Element names the formatter queries in the meta XML. Morning, Afternoon and Evening
            /// also serve as the visible phase headers, with a colon appended.
            /// </summary>
            private const string MorningTagName = "Morning";
            private const string AfternoonTagName = "Afternoon";
            private const string EveningTagName = "Evening";
            private const string TargetedTagName = "Targeted";
            private const string InformedTagName = "Informed";
            private const string TextTagName = "Text";
            private const string SubtextTagName = "Subtext";
            private const string SubSubtextTagName = "SubSubtext";
            private const string LinkTagName = "Link";
            private const string ImageTagName = "Image";

            /// <summary>
            /// Looks up a resource (the styles) by its key.
            /// </summary>
            private readonly Converter<object, object> getResourceMethod;

            /// <summary>
            /// Whether the shown day is the current game day.
            /// </summary>
            private readonly bool isCurrentDay;

            /// <summary>
            /// Update passes FindResource, which throws in WPF when a key is missing; the "as
            /// Style" casts below only handle a resource of the wrong type.
            /// </summary>
            public FlowDocumentFormater(Converter<object, object> getResourceMethod, bool isCurrentDay)
            {
                this.getResourceMethod = getResourceMethod;
                this.isCurrentDay = isCurrentDay;
            }

            /// <summary>
            /// Creates the document from the meta Xml, showing only the selected sections.
            /// </summary>
            public FlowDocument CreateFromMetaXml(XmlDocument metaXml, bool showClassResults, bool showExtraEvents, bool showGossips, bool showMerits)
            {
                // Blocks are appended in a fixed order: suspension notice, reprimands, results
                // header, then each enabled section in the order of the checks below.
                FlowDocument flowDocument = new FlowDocument();

                // Only the first Suspended element anywhere in the XML is used, while each
                // Reprimanded element gets its own red paragraph.
                XmlElement suspendedTag = metaXml.SelectSingleNode(string.Format("//{0}", "Suspended")) as XmlElement;
                if (suspendedTag != null)
                {
                    this.AddSuspendedInfo(flowDocument, suspendedTag);
                }

                foreach (XmlElement reprimandedTag in metaXml.SelectNodes(string.Format("//{0}", "Reprimanded")).OfType<XmlElement>())
                {
                    this.AddReprimandedInfo(flowDocument, reprimandedTag);
                }

                // The results header is always added, even when showClassResults is false.
                Paragraph resultsHeader = new Paragraph();
                resultsHeader.Style = this.getResourceMethod("MainSubHeaderParagraph") as Style;
                resultsHeader.Inlines.Add("Results of the Day:");
                flowDocument.Blocks.Add(resultsHeader);

                if (showClassResults)
                {
                    // Union query for phase elements directly under a Player element. For example,
                    // Player/Morning and Player/Evening give a count of 2, so the loop below runs
                    // for all three names.
                    string phaseQuery = string.Format(".//Player/{0} | .//Player/{1} | .//Player/{2}", MorningTagName, AfternoonTagName, EveningTagName);
                    if (metaXml.SelectNodes(phaseQuery).Count == 0)
                    {
                        // With no phase children, the first Player element is rendered as one
                        // block. Its rows get no phase header.
                        this.AddPhaseInfo(flowDocument, metaXml.SelectSingleNode("//Player") as XmlElement);
                    }
                    else
                    {
                        foreach (string phaseName in new[] { MorningTagName, AfternoonTagName, EveningTagName })
                        {
                            // Phases are emitted in Morning, Afternoon, Evening order whatever
                            // their order in the XML, and each uses the first match anywhere in
                            // the document.
                            XmlElement phaseTag = metaXml.SelectSingleNode(string.Format("//Player/{0}", phaseName)) as XmlElement;
                            this.AddPhaseInfo(flowDocument, phaseTag);
                        }
                    }
                }

                if (showExtraEvents)
                {
                    XmlElement targetedTag = metaXml.SelectSingleNode(string.Format("//{0}", TargetedTagName)) as XmlElement;
                    // An empty Targeted element is still shown on the current day, because
                    // AddTargetedInfo then inserts the parent approval line into it.
                    if (targetedTag != null && (targetedTag.ChildNodes.Count != 0 || this.isCurrentDay))
                    {
                        this.AddTargetedInfo(flowDocument, targetedTag);
                    }
                }

                if (showGossips)
                {
                    XmlElement informedTag = metaXml.SelectSingleNode(string.Format("//{0}", InformedTagName)) as XmlElement;
                    // Rumours are shown only if at least one Text or Subtext lies somewhere below
                    // Informed. A SubSubtext or an Image alone does not make the section appear.
                    if (informedTag != null && informedTag.SelectNodes(string.Format(".//{0} | .//{1}", TextTagName, SubtextTagName)).Count != 0)
                    {
                        this.AddInformedInfo(flowDocument, informedTag);
                    }
                }

                // Merits need both the current day and the check box, so the hidden check box has
                // no effect on other days.
                if (this.isCurrentDay && showMerits)
                {
                    this.ShowCollegiateMerits(flowDocument);
                }

                return flowDocument;
            }

            private void AddPhaseInfo(FlowDocument flowDocument, XmlElement phaseTag)
            {
                // Column widths: 64 for the phase header, a star column for the text, and 24 for
                // the image cell that AddChildTextTags fills.
                Table table = new Table();
                table.Padding = new Thickness(0);
                table.Margin = new Thickness(0, 0, 0, 2);
                table.Columns.Add(new TableColumn { Width = new GridLength(64) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100, GridUnitType.Star) });
                table.Columns.Add(new TableColumn { Width = new GridLength(24) });
                TableRowGroup rowGroup = new TableRowGroup();
                table.RowGroups.Add(rowGroup);
                // The table is added to the document before it has rows; AddChildTextTags then
                // adds the rows to this same row group.
                flowDocument.Blocks.Add(table);

                Paragraph headerParagraph = new Paragraph();
                // Only a real phase element gets a header. The Player fallback passes an empty
                // paragraph, so the first row's header cell stays blank.
                if (phaseTag.Name == MorningTagName || phaseTag.Name == AfternoonTagName || phaseTag.Name == EveningTagName)
                {
                    headerParagraph.Inlines.Add(phaseTag.Name + ":");
                    headerParagraph.Style = this.getResourceMethod("SubHeaderFeedback") as Style;
                }

                this.AddChildTextTags(flowDocument, rowGroup, phaseTag, headerParagraph);
            }

            private void AddReprimandedInfo(FlowDocument flowDocument, XmlElement element)
            {
                // Shows the element's entire InnerText, including text inside nested elements, as
                // one centred red line.
                Paragraph paragraph = new Paragraph();
                paragraph.Style = this.getResourceMethod("BodyFeedback") as Style;
                paragraph.TextAlignment = TextAlignment.Center;
                paragraph.Foreground = Brushes.Red;
                paragraph.Inlines.Add(element.InnerText);
                flowDocument.Blocks.Add(paragraph);
            }

            private void AddSuspendedInfo(FlowDocument flowDocument, XmlElement element)
            {
                // The element is not read here; the suspension notice and explanation are fixed
                // text.
                Paragraph title = new Paragraph();
                title.Style = this.getResourceMethod("BodyFeedback") as Style;
                title.TextAlignment = TextAlignment.Center;
                title.Foreground = Brushes.Red;
                title.Inlines.Add("You have been Suspended!");

                Paragraph explanation = new Paragraph();
                explanation.Style = this.getResourceMethod("BodyFeedback") as Style;
                explanation.TextAlignment = TextAlignment.Center;
                explanation.Inlines.Add("Until the Instructors are satisfied, you may take no actions except Attending Class, Detention and Hall Sessions.");

                flowDocument.Blocks.Add(title);
                flowDocument.Blocks.Add(explanation);
            }

            private void AddTargetedInfo(FlowDocument flowDocument, XmlElement otherTag)
            {
                Paragraph header = new Paragraph();
                header.Style = this.getResourceMethod("MainSubHeaderParagraph") as Style;
                header.Inlines.Add("Matters of Concern to You:");
                flowDocument.Blocks.Add(header);

                // Same column layout as the phase tables except for a 60-wide first column and a
                // 2-wide border.
                Table table = new Table();
                table.Padding = new Thickness(0);
                table.Margin = new Thickness(0, 0, 0, 2);
                table.BorderThickness = new Thickness(2);
                table.Columns.Add(new TableColumn { Width = new GridLength(60) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100, GridUnitType.Star) });
                table.Columns.Add(new TableColumn { Width = new GridLength(24) });
                TableRowGroup rowGroup = new TableRowGroup();
                table.RowGroups.Add(rowGroup);
                flowDocument.Blocks.Add(table);

                // On the current day the parent approval is shown as the first entry.
                if (this.isCurrentDay)
                {
                    // Creates a Text element in the same XmlDocument and fills it with the
                    // player's ParentalApproval statistic. The meta XML itself is modified, and
                    // both branches put the new element first, so AddChildTextTags renders it as
                    // the first row.
                    XmlNode approvalTag = this.CreateParentApprovalElement(otherTag.OwnerDocument.CreateElement(TextTagName));
                    if (otherTag.ChildNodes.Count == 0)
                    {
                        otherTag.AppendChild(approvalTag);
                    }
                    else
                    {
                        otherTag.InsertBefore(approvalTag, otherTag.ChildNodes[0]);
                    }
                }

                this.AddChildTextTags(flowDocument, rowGroup, otherTag, new Paragraph());
            }

            private XmlNode CreateParentApprovalElement(XmlElement element)
            {
                // GetEntityValue returns object, so string.Format uses its ToString; for example,
                // a stored 7 produces "Parent Approval: 7".
                object parentApproval = Repository.Game.StatisticSystem.GetEntityValue(Repository.Game.SystemObjects.Player, StatisticKey.ParentalApproval);
                element.InnerText = string.Format("Parent Approval: {0}", parentApproval);
                return element;
            }

            private void AddInformedInfo(FlowDocument flowDocument, XmlElement otherTag)
            {
                Paragraph header = new Paragraph();
                header.Style = this.getResourceMethod("MainSubHeaderParagraph") as Style;
                header.Inlines.Add("Rumors from the Telmero:");
                flowDocument.Blocks.Add(header);

                Table table = new Table();
                table.Padding = new Thickness(0);
                table.Margin = new Thickness(0, 0, 0, 2);
                table.Columns.Add(new TableColumn { Width = new GridLength(60) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100, GridUnitType.Star) });
                table.Columns.Add(new TableColumn { Width = new GridLength(24) });
                TableRowGroup rowGroup = new TableRowGroup();
                table.RowGroups.Add(rowGroup);
                flowDocument.Blocks.Add(table);

                // Each Character element becomes a name row with a link to the character, followed
                // by rows for its own text descendants. Characters with no Text or Subtext below
                // them are skipped.
                foreach (XmlElement characterTag in otherTag.SelectNodes(".//Character"))
                {
                    if (characterTag.SelectNodes(string.Format(".//{0} | .//{1}", TextTagName, SubtextTagName)).Count == 0)
                    {
                        continue;
                    }

                    Paragraph characterHeader = new Paragraph();
                    characterHeader.Style = this.getResourceMethod("InformedHeaderFeedback") as Style;

                    // The first attribute of the Character element is taken as the entity's GUID
                    // string, whatever that attribute is named.
                    PersistEntity character = Repository.GetObjectByStringGuid(characterTag.Attributes[0].Value);
                    FlowDocumentHelper helper = new FlowDocumentHelper(flowDocument, null);
                    helper.AddLink(character.GameDisplayName, character, characterHeader);
                    characterHeader.Inlines.Add(":");

                    // The name row leaves its left and right cells empty and puts the linked name
                    // in the middle column, unlike phase headers, which sit in the left column.
                    TableRow row = new TableRow();
                    rowGroup.Rows.Add(row);
                    TableCell leftCell = new TableCell();
                    row.Cells.Add(leftCell);
                    TableCell nameCell = new TableCell();
                    row.Cells.Add(nameCell);
                    TableCell rightCell = new TableCell();
                    row.Cells.Add(rightCell);
                    nameCell.Blocks.Add(characterHeader);

                    // An empty header paragraph is passed because the character's name already has
                    // its own row.
                    this.AddChildTextTags(flowDocument, rowGroup, characterTag, new Paragraph());
                }
            }

            private void ShowCollegiateMerits(FlowDocument flowDocument)
            {
                Paragraph header = new Paragraph();
                header.Style = this.getResourceMethod("MainSubHeaderParagraph") as Style;
                header.Inlines.Add("Collegiate Merit:");
                flowDocument.Blocks.Add(header);

                Table table = new Table();
                table.Padding = new Thickness(0);
                table.Margin = new Thickness(0, 0, 0, 2);
                table.Columns.Add(new TableColumn { Width = new GridLength(60) });
                table.Columns.Add(new TableColumn { Width = new GridLength(100, GridUnitType.Star) });
                // The third column is 72 wide instead of 24 because it holds the merit total
                // rather than an image.
                table.Columns.Add(new TableColumn { Width = new GridLength(72) });
                TableRowGroup rowGroup = new TableRowGroup();
                table.RowGroups.Add(rowGroup);
                flowDocument.Blocks.Add(table);

                bool isFirstRow = true;
                // Every College in the repository, ordered by DisplayName with the default string
                // comparer.
                var colleges = Repository.GetList(typeof(College), new Filter()).OrderBy(college => college.DisplayName);
                foreach (PersistEntity college in colleges)
                {
                    TableRow row = new TableRow();
                    rowGroup.Rows.Add(row);

                    TableCell leftCell = new TableCell();
                    row.Cells.Add(leftCell);
                    // Only the first row's left cell gets an empty paragraph; the left cells of
                    // later rows stay without blocks.
                    if (isFirstRow)
                    {
                        leftCell.Blocks.Add(new Paragraph());
                        isFirstRow = false;
                    }

                    TableCell nameCell = new TableCell();
                    row.Cells.Add(nameCell);
                    TableCell valueCell = new TableCell();
                    row.Cells.Add(valueCell);

                    nameCell.Blocks.Add(this.GetFormattedParagraph(college.DisplayName));
                    // Each college's MeritTotal statistic, read as object and shown through
                    // ToString.
                    valueCell.Blocks.Add(this.GetFormattedParagraph(Repository.Game.StatisticSystem.GetEntityValue(college, StatisticKey.MeritTotal).ToString()));
                }
            }

            private Block GetFormattedParagraph(string val)
            {
                Paragraph paragraph = new Paragraph();
                paragraph.Style = this.getResourceMethod("BodyFeedback") as Style;
                paragraph.Inlines.Add(val);
                return paragraph;
            }

            /// <summary>
            /// Flattens all Text, Subtext, SubSubtext and Image descendants of tag, in document
            /// order, into three-cell rows: header, text, image. The header paragraph goes only
            /// into the first text row. For example, the sequence Text, Image, Subtext gives two
            /// rows, and the image lands in the first row's right cell.
            /// </summary>
            private void AddChildTextTags(FlowDocument flowDocument, TableRowGroup tableRowGroup, XmlElement tag, Paragraph headerParagraph)
            {
                bool isFirstRow = true;
                // Before the first text row, imageCell is a cell that is never added to the table,
                // so an Image that precedes all text elements is not displayed.
                TableCell imageCell = new TableCell();
                string query = string.Format(".//{0} | .//{1} | .//{2} | .//{3}", TextTagName, SubtextTagName, SubSubtextTagName, ImageTagName);

                foreach (XmlElement childTag in tag.SelectNodes(query))
                {
                    if (childTag.Name == ImageTagName)
                    {
                        // Empty Image elements are skipped. Otherwise the picture goes into the
                        // image cell of the latest text row, so several images after one text
                        // element share that cell.
                        if (!string.IsNullOrEmpty(childTag.InnerText))
                        {
                            AddImage(flowDocument, imageCell.Blocks, childTag);
                        }
                    }
                    else
                    {
                        TableRow row = new TableRow();
                        tableRowGroup.Rows.Add(row);

                        TableCell headerCell = new TableCell();
                        row.Cells.Add(headerCell);
                        if (isFirstRow)
                        {
                            headerCell.Blocks.Add(headerParagraph);
                            isFirstRow = false;
                        }

                        TableCell textCell = new TableCell();
                        row.Cells.Add(textCell);
                        // Replaced on every row so that later Image elements attach to this row.
                        imageCell = new TableCell();
                        row.Cells.Add(imageCell);

                        Paragraph paragraph = new Paragraph();
                        // Body style is the default for Text; the switch only overrides it for the
                        // Subtext and SubSubtext levels.
                        paragraph.Style = this.getResourceMethod("BodyFeedback") as Style;
                        switch (childTag.Name)
                        {
                            case SubtextTagName:
                                paragraph.Style = this.getResourceMethod("SubBodyFeedback") as Style;
                                break;
                            case SubSubtextTagName:
                                paragraph.Style = this.getResourceMethod("SubSubBodyFeedback") as Style;
                                break;
                        }

                        textCell.Blocks.Add(paragraph);
                        // The paragraph is already in the cell, and FormatTextTag then appends its
                        // inlines.
                        this.FormatTextTag(flowDocument, paragraph, childTag);
                    }
                }
            }

            private void FormatTextTag(FlowDocument flowDocument, Paragraph paragraph, XmlElement textTag)
            {
                // Only direct children are read. Text nodes become plain runs and Link elements
                // become links; any other element and its text are dropped here, while nested
                // Text-type elements still get their own rows through the query in
                // AddChildTextTags.
                foreach (XmlNode childNode in textTag.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Text)
                    {
                        paragraph.Inlines.Add(childNode.Value);
                    }
                    else
                    {
                        XmlElement childElement = childNode as XmlElement;
                        if (childElement != null && childElement.Name == LinkTagName)
                        {
                            AddLink(flowDocument, paragraph, childElement);
                            // A paragraph that contains a link is left-aligned, overriding the
                            // alignment from its style.
                            paragraph.TextAlignment = TextAlignment.Left;
                        }
                    }
                }
            }

            private static void AddLink(FlowDocument flowDocument, Paragraph paragraph, XmlElement linkTag)
            {
                // The Link element's text is a GUID string resolved through the repository, and
                // the link text is the entity's GameDisplayName.
                PersistEntity entity = Repository.GetObjectByStringGuid(linkTag.InnerText);
                FlowDocumentHelper helper = new FlowDocumentHelper(flowDocument, null);
                helper.AddLink(entity.GameDisplayName, entity, paragraph);
            }

            private static void AddImage(FlowDocument flowDocument, BlockCollection blockCollection, XmlElement imageTag)
            {
                // The Image element's text is resolved as a GUID. Anything that is not a
                // Visualization is skipped without a placeholder.
                Visualization visualization = Repository.GetObjectByStringGuid(imageTag.InnerText) as Visualization;
                if (visualization != null)
                {
                    FlowDocumentHelper helper = new FlowDocumentHelper(flowDocument, null);
                    // Decodes the Content1024768 buffer and places the picture at 22 by 22 in the
                    // given block collection.
                    helper.AddImage(ImageConvertor.ImageFromBuffer(visualization.Content1024768), blockCollection, 22, 22);
                }
            }
        }
    }
}
