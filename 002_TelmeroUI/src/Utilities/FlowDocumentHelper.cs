/*
 * Builds the content of a WPF FlowDocument for a side info panel: headers, body text, images,
 * lists, parameter rows, link tables and clickable link text whose Tag carries a data object.
 * Styles come from a resource dictionary that is loaded on first use. An optional fixed font size
 * given to the constructor overrides element sizes through FormatFontSize. Clicking a link
 * TextBlock or Hyperlink sends that element's Tag to the IView given at construction through
 * CommandHelper.SendLinkCommand. Most Add methods append a new block to the end of the document,
 * so content appears in call order, and Clear empties it. Static helpers read and restore the
 * scroll position of the three viewer types that can host the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using Telmero.Common.View;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;
using Attribute = ContentModel.Attribute;
using Image = System.Windows.Controls.Image;
using Color = System.Windows.Media.Color;

namespace Telmero.UI.Utilities
{
  using Ability = ContentModel.Ability;
  public class FlowDocumentHelper
  {
    /// <summary>
    /// One cell of a table row: the text shown, the object stored in the TextBlock's Tag, and
    /// whether the cell reacts to clicks as a link.
    /// </summary>
    public class ParameterCell
    {
      public ParameterCell(string text, object dataObject, bool isLinkFlag)
      {
        Text = text;
        DataObject = dataObject;
        IsLinkFlag = isLinkFlag;
      }

      public string Text { get; set; }
      public object DataObject { get; set; }
      public bool IsLinkFlag { get; set; }
    }

    #region Fields
    private FlowDocument _document = null;
    /// <summary>
    /// Receives the link commands sent when a link in the document is clicked.
    /// </summary>
    private IView _linkCommandSender = null;

    /// <summary>
    /// Created by FindResource on the first style lookup and reused after that.
    /// </summary>
    private ResourceDictionary _resources = null;

    /// <summary>
    /// Font size applied by FormatFontSize; a negative value, -1 from the shorter constructors,
    /// leaves sizes to the styles.
    /// </summary>
    private int _fontSize;
    #endregion // Fields

    #region Constructor
    public FlowDocumentHelper(IView linkCommandSender)
      : this(linkCommandSender, -1)
    {
    }
    
    public FlowDocumentHelper(IView linkCommandSender, int fontSize)
      : this(new FlowDocument(), linkCommandSender, fontSize)
    {
    }
    
    public FlowDocumentHelper(FlowDocument document, IView linkCommandSender)
      : this(document, linkCommandSender, -1)
    {
    }

    /// <summary>
    /// Page padding is cleared on the supplied document too, so a document passed in loses its own
    /// padding.
    /// </summary>
    public FlowDocumentHelper(FlowDocument document,
      IView linkCommandSender, int fontSize)
    {
    	_fontSize = fontSize;
      if (document == null)
      {
        throw new ArgumentNullException("document");
      }

      _document = document;
      _document.PagePadding = new Thickness(0.0);
      
      _linkCommandSender = linkCommandSender;
    }
    #endregion // Constructor

    #region Public Methods
    public FlowDocument Document
    {
      get { return _document; }
    }
    
    /// <summary>
    /// Right-aligned header with a 5-unit right margin; the paragraph is returned so callers can
    /// add more inlines, such as a link, to the same line.
    /// </summary>
    public Paragraph AddHeader(string headerText)
    {
      Paragraph paragraph = new Paragraph() { TextAlignment = TextAlignment.Right };

      TextBlock txtBlock = new TextBlock()
      {
        Style = HeaderTextBlockStyle,
        Text = headerText,
        Margin = new Thickness(0.0, 0.0, 5.0, 0.0)
      };
      FormatFontSize(txtBlock);
      
      paragraph.Inlines.Add(txtBlock);

      _document.Blocks.Add(paragraph);

      return paragraph;
    }


    /// <summary>
    /// Uses the header text style, but FormatFontSize is not called, so the style's own size is
    /// kept.
    /// </summary>
    public void AddText(string text)
    {
      Paragraph paragraph = new Paragraph();

      TextBlock txtBlock = new TextBlock()
      {
        Style = HeaderTextBlockStyle,
        Text = text
      };

      paragraph.Inlines.Add(txtBlock);

      _document.Blocks.Add(paragraph);
    }

    public void AddText(string text, TextAlignment textAlignment)
    {
		Paragraph paragraph = new Paragraph() { TextAlignment = textAlignment };

		TextBlock txtBlock = new TextBlock()
		{
			Style = HeaderTextBlockStyle,
			Text = text
		};

		paragraph.Inlines.Add(txtBlock);

		_document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Embeds any WPF element as its own block; Focusable is false so the container itself does not
    /// take keyboard focus.
    /// </summary>
    public void AddUIElement(UIElement element)
    {
      _document.Blocks.Add(new BlockUIContainer()
        {
          Padding = new Thickness(0.0),
          Focusable = false,
          Child = element
        });
    }

    public void AddBodyText(string text)
    {
      Paragraph paragraph = new Paragraph();

      paragraph.Style = BaseParagraphStyle;
      FormatFontSize(paragraph);
      
      paragraph.Inlines.Add(text);

      _document.Blocks.Add(paragraph);
    }

    public void AddHeaderLink(string text, Skill dataObject)
    {
      Paragraph paragraph = new Paragraph();
      paragraph.Style = RightMainHeaderParagraphStyle;
      FormatFontSize(paragraph);
      
      AddLink(text, dataObject, paragraph);
      _document.Blocks.Add(paragraph);
    }

    public void AddLink(string text, object dataObject)
    {
      Paragraph paragraph = new Paragraph();

      AddLink(text, dataObject, paragraph);

      _document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Adds a one-line link TextBlock to the given paragraph without adding that paragraph to the
    /// document, so the caller decides where it goes. Text that does not fit is cut with an
    /// ellipsis, and OnMouseDown sends the Tag as a link command.
    /// </summary>
    public void AddLink(string text, object dataObject, Paragraph paragraph)
    {
      TextBlock txtBlock = new TextBlock()
      {
        TextTrimming = TextTrimming.CharacterEllipsis,
        Text = text,
        Tag = dataObject
      };
      txtBlock.MouseDown += new MouseButtonEventHandler(OnMouseDown);
      txtBlock.Style = LinkTextBlockStyle;
      
      FormatFontSize(txtBlock);
      
      paragraph.Inlines.Add(txtBlock);
    }
    
    /// <summary>
    /// Uses a Hyperlink inline instead of a TextBlock; its Click handler OnClick sends the Tag, and
    /// the paragraph is not added to the document here.
    /// </summary>
    public void AddHyperlink(string text, object dataObject, Paragraph paragraph)
    {
      Hyperlink link = new Hyperlink();
      link.Inlines.Add(text);
      link.Tag = dataObject;
      link.Click += OnClick;
      link.Style = HyperlinkStyle;
      paragraph.Inlines.Add(link);
    }
    
    /// <summary>
    /// The event source is the Hyperlink created in AddHyperlink, whose Tag holds the linked
    /// object.
    /// </summary>
    private void OnClick(object sender, RoutedEventArgs e)
    {
		Hyperlink link = e.Source as Hyperlink;
		CommandHelper.SendLinkCommand(_linkCommandSender, link.Tag);
    }
    
    public void AddImage(System.Windows.Media.ImageSource imagesource)
    {
      Paragraph paragraph = new Paragraph();

      Image img = new Image() { Source = imagesource };
      paragraph.Inlines.Add(img);

      _document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Scales the image uniformly into width by height and appends it to the given block
    /// collection, which need not belong to this document.
    /// </summary>
    public void AddImage(System.Windows.Media.ImageSource imagesource, BlockCollection blockCollection, int width, int height)
    {
      Paragraph paragraph = new Paragraph();

      Image img = new Image() { Width = width, Height = height, Stretch = Stretch.Uniform, Source = imagesource };
      paragraph.Inlines.Add(img);

      blockCollection.Add(paragraph);
    }

    /// <summary>
    /// Builds a two-column table: the first column takes the remaining width and the second, fixed
    /// at 20 units, holds the value text. Each object gets a row, followed directly by rows for its
    /// child objects; only ActorSkill has children, and children of children are not expanded.
    /// Returns the row group so callers can add rows, or null, adding nothing, when the collection
    /// is null.
    /// </summary>
    public TableRowGroup AddLinksTable(ICollection dataObjects)
    {
      if (dataObjects == null)
      {
        return null;
      }

      Table table = new Table();
      table.Columns.Add(new TableColumn());
      table.Columns.Add(new TableColumn());
      table.Columns[1].Width = new GridLength(20);

      TableRowGroup group = new TableRowGroup();
      table.RowGroups.Add(group);

      // add objects as one link rows.
      foreach (object dataObject in dataObjects)
      {
        AddLinkTableRow(group, dataObject, GetLinkRowTexts, OnMouseDown, 0);

        // get child objects
        ICollection childRows = GetChildLinkRows(dataObject);
        if(childRows != null)
        {
          foreach (object childObject in childRows)
          {
            AddLinkTableRow(group, childObject, GetLinkRowTexts, OnMouseDown, 1);
          }
        }
      }

      _document.Blocks.Add(table);

      return group;
    }

    /// <summary>
    /// Each ability gets its own line. With isLinksList false the text is plain and clicking it
    /// does nothing.
    /// </summary>
    public void AddAbilityList(IList<Ability> abilities, bool isLinksList)
    {
      Paragraph paragraph = new Paragraph();

      foreach (Ability obj in abilities)
      {
        TextBlock txtBlock = new TextBlock()
        {
          TextTrimming = TextTrimming.CharacterEllipsis,
          Text = DataObjectToString(obj)
        };

        if (isLinksList)
        {
          txtBlock.MouseDown += new MouseButtonEventHandler(OnMouseDown);
          txtBlock.Style = LinkTextBlockStyle;
        }
        else
        {
          txtBlock.Style = TextBlockStyle;
        }

        // Abilities with a Duration of 0 are drawn in gray; the local Foreground value takes
        // precedence over the style's.
        if (obj.Duration == 0) 
        {
        	txtBlock.Foreground = Brushes.Gray;
        }

        FormatFontSize(txtBlock);
        
        txtBlock.Tag = obj;
        paragraph.Inlines.Add(txtBlock);
        paragraph.Inlines.Add(new LineBreak());
      }

      _document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// Same layout as AddAbilityList for any objects, without the duration coloring; a null
    /// collection adds nothing.
    /// </summary>
    public void AddList(ICollection dataObjects, bool isLinksList)
    {
      if (dataObjects == null)
      {
        return;
      }

      Paragraph paragraph = new Paragraph();

      foreach (object obj in dataObjects)
      {
        TextBlock txtBlock = new TextBlock()
        {
          TextTrimming = TextTrimming.CharacterEllipsis,
          Text = DataObjectToString(obj)
        };

        if (isLinksList)
        {
          txtBlock.MouseDown += new MouseButtonEventHandler(OnMouseDown);
          txtBlock.Style = LinkTextBlockStyle;
        }
        else
        {
          txtBlock.Style = TextBlockStyle;
        }
        
        FormatFontSize(txtBlock);
        
        txtBlock.Tag = obj;
        paragraph.Inlines.Add(txtBlock);
        paragraph.Inlines.Add(new LineBreak());
      }

      _document.Blocks.Add(paragraph);
    }

    /// <summary>
    /// The header cell is a link to dataObject, and the value cell is plain text.
    /// </summary>
    public void AddParameter(string header, object dataObject)
    {
      AddParameter(header, DataObjectToString(dataObject), dataObject, null);
    }

    /// <summary>
    /// The header cell links to headerDataObject and the value cell to valueDataObject; a null
    /// object makes its cell plain text.
    /// </summary>
    public void AddParameter(string header, object valueDataObject, object headerDataObject)
    {
      AddParameter(header, DataObjectToString(valueDataObject), headerDataObject, valueDataObject);
    }

    /// <summary>
    /// Wraps a single row in its own table, so each parameter is a separate block with the header
    /// on the left and the value on the right.
    /// </summary>
    public void AddParameter(string header, string valueText, object headerDataObject, object valueDataObject)
    {
      Table table = new Table();
      TableRowGroup group = new TableRowGroup();
      table.RowGroups.Add(group);

      AddLinkTableRow(group, new ParameterCell[]
          {
            new ParameterCell(header, headerDataObject, headerDataObject !=null),
            new ParameterCell(valueText, valueDataObject, valueDataObject != null)
          }, 0);

      _document.Blocks.Add(table);
    }
    
    public void Clear()
    {
      _document.Blocks.Clear();
    }

    public void AddDescription(string description, bool showHeader)
    {
      if (showHeader)
      {
        AddHeader("Description");
      }

      AddBodyText(description);
    }

    public void AddDescription(string description)
    {
      AddDescription(description, true);
    }

    /// <summary>
    /// Sorts the caller's list in place by display name, then keeps only skills that have no parent
    /// and are not research skills; AddLinksTable lists each kept skill's children beneath it.
    /// </summary>
    public void AddActorSkills(List<ActorSkill> actorSkills)
    {
      AddHeader("Skills");

      actorSkills.Sort(CompareActorSkills);
      
      List<ActorSkill> parentActorSkills = new List<ActorSkill>();
      foreach (ActorSkill actorSkill in actorSkills)
      {
        if (Repository.Game.SkillSystem.GetParentActorSkill(actorSkill) == null && !actorSkill.Skill.IsResearch)
        {
          parentActorSkills.Add(actorSkill);
        }
      }

      AddLinksTable(parentActorSkills);
    }

    /// <summary>
    /// Only TextBlock and TextElement objects such as paragraphs are changed; anything else, and
    /// everything when the size is negative, is left alone.
    /// </summary>
    public void FormatFontSize(DependencyObject dependencyObject)
    {
      if (_fontSize < 0)
      {
        return;
      }

      if (dependencyObject is TextBlock)
      {
        ((TextBlock)dependencyObject).FontSize = _fontSize;
      }
      else if (dependencyObject is TextElement)
      {
        ((TextElement)dependencyObject).FontSize = _fontSize;
      }
    }
    #endregion // Public Methods

    #region Private Methods

    /// <summary>
    /// The dictionary is created and its Source set on the first call, so later calls only index
    /// it. A missing key yields null, which the style properties pass on as a null Style.
    /// </summary>
    private object FindResource(object resourceKey)
    {
      // check if resource dictionary has been initialized
      if(_resources == null)
      {
        _resources = new ResourceDictionary();
        _resources.Source = new Uri("Telmero.UI;component/Dictionaries/RightPanel.xaml", UriKind.Relative);
      }

      return _resources[resourceKey];
    }

    private Style BaseParagraphStyle
    {
      get { return FindResource("BaseParagraphStyle") as Style; }
    }

		private Style HyperlinkStyle
		{
			get
			{
				return FindResource("RightControlHyperlinkStyle") as Style;
			}
		}
		
		private Style RightMainHeaderParagraphStyle
		{
			get { return FindResource("RightMainHeaderParagraphStyle") as Style; }
		}
		
    private Style LinkTextBlockStyle
    {
      get { return FindResource("RightControlLabelOuterStyle") as Style; }
    }

    private Style HeaderTextBlockStyle
    {
      get { return FindResource("RightControlHeaderStyle") as Style; }
    }

    private Style TextBlockStyle
    {
      get { return FindResource("RightControlLabelStyle") as Style; }
    }
    
    /// <summary>
    /// Turns the object into at most two strings through convertToStringsMethod, and missing
    /// entries become empty strings. The first cell is a link carrying the object and the second is
    /// plain. Example: an ActorSkill becomes its display name as a link and its level on the right.
    /// </summary>
    private void AddLinkTableRow(TableRowGroup group, object dataObject, Converter<object, string[]> convertToStringsMethod,
      MouseButtonEventHandler onMouseDown, int treeDepth)
    {
      string[] texts = convertToStringsMethod(dataObject);
      string field0text = (texts != null && texts.Length > 0 ? texts[0] : string.Empty);
      string field1text = (texts != null && texts.Length > 1 ? texts[1] : string.Empty);

      AddLinkTableRow(group, new ParameterCell[]
          {
            new ParameterCell(field0text, dataObject, true),
            new ParameterCell(field1text, dataObject, false)
          }, 0);
    }
    
    /// <summary>
    /// Right-aligned text line tagged with the durability type; Finite durability is shown in red.
    /// </summary>
    public void AddParameterDurability(DurabilityType durabilityType, string text)
    {
      Paragraph paragraph = new Paragraph() { TextAlignment = TextAlignment.Right };

      TextBlock txtBlock = new TextBlock()
      {
        Text = text,
        Style = TextBlockStyle,
        TextAlignment = TextAlignment.Right,
        Tag = durabilityType
      };

      if (durabilityType == DurabilityType.Finite)
      {
        txtBlock.Foreground = Brushes.Red;
      }
      
      FormatFontSize(txtBlock);

      paragraph.Inlines.Add(txtBlock);
      _document.Blocks.Add(paragraph);
    }
    
    /// <summary>
    /// Alignment depends on the column: the first cell is left, the last right, any in between
    /// centered. With two cells this gives left and right; a single cell is left because the
    /// first-column test runs first. A Finite DurabilityType tag is shown in red, and link cells
    /// get the link style and the click handler.
    /// </summary>
    public void AddLinkTableRow(TableRowGroup group, ParameterCell[] paramCells, int treeDepth)
    {
      if (paramCells == null || group == null)
      {
        throw new ArgumentNullException();
      }

      TableRow row = new TableRow();
      int col = 0;
      foreach (ParameterCell cell in paramCells)
      {
        TextAlignment alignment = TextAlignment.Center;
        if (col == 0)
        {
          alignment = TextAlignment.Left;
        }
        else if (col == (paramCells.Length - 1))
        {
          alignment = TextAlignment.Right;
        }

        Paragraph paragraph = new Paragraph() { TextAlignment = alignment };
        TextBlock txtBlock = new TextBlock()
        {
          Text = cell.Text,
          Style = TextBlockStyle,
          TextAlignment = alignment,
          Tag = cell.DataObject
        };
        
        if (cell.DataObject != null && cell.DataObject is DurabilityType && (DurabilityType)cell.DataObject == DurabilityType.Finite)
        {
          txtBlock.Foreground = Brushes.Red;
        }


        if (cell.IsLinkFlag)
        {
          SetLinkProperties(txtBlock, OnMouseDown);
        }
        
        FormatFontSize(txtBlock);

        paragraph.Inlines.Add(txtBlock);
        TableCell tableCell = new TableCell(paragraph);
        row.Cells.Add(tableCell);
        col++;
      }

      group.Rows.Add(row);
    }

    #endregion // Private Methods

    // ---------------

    #region Public Methods

    public static double GetOffset(ScrollViewer viewer)
    {
      if (viewer != null)
      {
        return viewer.VerticalOffset;
      }

      return 0;
    }

    /// <summary>
    /// The inner ScrollViewer is looked up by the template part name PART_ContentHost; 0 is
    /// returned if the template has not produced it.
    /// </summary>
    public static double GetOffset(FlowDocumentScrollViewer viewer)
    {
      if (viewer != null)
      {
        ScrollViewer scrollViewer = viewer.Template.FindName("PART_ContentHost", viewer) as ScrollViewer; 

        if (scrollViewer != null)
        {
          return scrollViewer.VerticalOffset;
        }
      }

      return 0;
    }

    /// <summary>
    /// For paged viewers the offset is a page number, not a distance, so it only fits the matching
    /// SetOffset overload.
    /// </summary>
    public static double GetOffset(FlowDocumentPageViewer viewer)
    {
      if (viewer != null)
      {
        return viewer.MasterPageNumber;
      }

      return 0;
    }

    public static void SetOffset(ScrollViewer viewer, double offset)
    {
      if (viewer != null)
      {
        viewer.ScrollToVerticalOffset(offset);
      }
    }

    public static void SetOffset(FlowDocumentScrollViewer viewer, double offset)
    {
      if (viewer != null)
      {
        ScrollViewer scrollViewer = viewer.Template.FindName("PART_ContentHost", viewer) as ScrollViewer;

        if (scrollViewer != null)
        {
          scrollViewer.ScrollToVerticalOffset(offset);
        }
      }
    }

    /// <summary>
    /// Example: an offset of 3.7 is treated as page 3.
    /// </summary>
    public static void SetOffset(FlowDocumentPageViewer viewer, double offset)
    {
      if (viewer != null)
      {
        // The fractional part of the offset is dropped. If the page can't be jumped to directly,
        // the viewer starts at the first page and steps forward until the page number reaches the
        // offset or there is no next page.
        if (viewer.CanGoToPage((int)offset))
        {
          viewer.GoToPage((int)offset);
        }
        else
        {
          viewer.FirstPage();
          while (viewer.MasterPageNumber < offset && viewer.CanGoToNextPage)
          {
            viewer.NextPage();
          }
        }
      }
    }
    #endregion // Public Methods

    #region Private Methods

    private void SetLinkProperties(TextBlock txtBlock, MouseButtonEventHandler onMouseDown)
    {
      txtBlock.Style = LinkTextBlockStyle;
      if (onMouseDown != null)
      {
        txtBlock.MouseDown += onMouseDown;
      }
    }

    /// <summary>
    /// Right-button presses are marked handled and send nothing; any other button sends the source
    /// TextBlock's Tag as a link command.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.RightButton == MouseButtonState.Pressed)
      {
        e.Handled = true;
      }
      else if (e.Source is TextBlock)
      {
      	TextBlock textBlockSender = e.Source as TextBlock;
      	CommandHelper.SendLinkCommand(_linkCommandSender, textBlockSender.Tag);
      }
    }

    /// <summary>
    /// Gives the two column texts of a links-table row: an attribute's type name and its current
    /// statistic value, or a skill's display name and level; any other object gives two empty
    /// strings.
    /// </summary>
    private static string[] GetLinkRowTexts(object dataObject)
    {
      if (dataObject is Attribute)
      {
        Attribute attribute = dataObject as Attribute;
        return new string[] 
        {
        	attribute.Type.ToString(),
        	Repository.Game.StatisticSystem.GetEntityStatistic(attribute.Actor).GetValue
			(
				StatisticKeyHelper.GetAttributeStatisticKey(attribute.Type)
			).ToString()
        };
      }
      else if (dataObject is ActorSkill)
      {
        ActorSkill actorSkill = dataObject as ActorSkill;
        return new string[] 
        {
          actorSkill.Skill.GameDisplayName, 
          Repository.Game.SkillSystem.GetActorSkillLevel(actorSkill).ToString()
        };
      }
      else
      {
        return new string[] { "", "" };
      }      
    }

    /// <summary>
    /// Persistent entities show their GameDisplayName, other objects their ToString, and null an
    /// empty string.
    /// </summary>
    private static string DataObjectToString(object dataObject)
    {
      if (dataObject is PersistEntity)
      {
        PersistEntity persistEntity = dataObject as PersistEntity;
        return persistEntity.GameDisplayName;
      }
      else if (dataObject != null)
      {
        return dataObject.ToString();
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Only ActorSkill objects have children; the list from the skill system is sorted in place by
    /// display name before it is returned.
    /// </summary>
    private static ICollection GetChildLinkRows(object dataObject)
    {
      if (dataObject is ActorSkill)
      {
        ActorSkill actorSkill = dataObject as ActorSkill;
        List<ActorSkill> actorSkills = Repository.Game.SkillSystem.GetChildActorSkills(actorSkill);
        actorSkills.Sort(CompareActorSkills);
        return actorSkills;
      }
      return null;
    }

    /// <summary>
    /// Orders by display name with String.Compare, which compares by the current culture; a null
    /// name sorts first.
    /// </summary>
    private static int CompareActorSkills(ActorSkill x, ActorSkill y)
    {
      return String.Compare(x.Skill.GameDisplayName, y.Skill.GameDisplayName);
    }
    #endregion // Private Methods
  }
}
