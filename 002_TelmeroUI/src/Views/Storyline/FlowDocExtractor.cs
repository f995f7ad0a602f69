/*
 * Turns a story's text into a WPF FlowDocument with clickable link text blocks and a drop-cap
 * letter or image, and also returns a title image. The text is either plain HTML or a fixed XML
 * wrapper holding base64 title and monogram images plus HTML in a CDATA block. The HTML goes
 * through HtmlParser and HtmlToXamlConverter. CustomXamlFormat is the callback during that
 * conversion: it swaps each anchor for a TextBlock tagged with the link key and records the
 * resolved object by key. After XamlReader loads the XAML, FillLinkTextBlocks swaps those key tags
 * for the objects and attaches the mouse handler. Each call uses a new instance, so state never
 * spans two documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Telmero.Resolving;
using Telmero.Storage;
using Telmero.Story;
using Telmero.UI.Views.Storyline.HtmlToXaml;
using ContentModel;

namespace Telmero.UI.Views.Storyline
{
    using Lore = ContentModel.Lore;
    using Story = ContentModel.Story;

    /// <summary>
    /// Класс FlowDocExtractor разбирает текст истории в FlowDocument со ссылками и буквицей.
    /// </summary>
    ///<seealso cref="Telmero.UI.Views.Storyline.HtmlToXaml.HtmlToXamlConverter"/>
    class FlowDocExtractor
    {
        private const string LinkTextBlockStyleName = "LinkStyle";
        /// <summary>
        /// Filled by CustomXamlFormat during conversion and read by FillLinkTextBlocks after
        /// loading. It is cleared at the end of each run.
        /// </summary>
        private readonly Dictionary<string, object> _dataObjectsByKey = new Dictionary<string, object>();
        private readonly List<TextBlock> _linkTextBlocks = new List<TextBlock>();
        private StoryResult _contentType;
        private string _html;
        private byte[] _monogramImage;
        private Story _story;
        private byte[] _titleImage;

        /// <summary>
        /// Construction is private. Callers go through ExtractDocument, which makes a fresh
        /// instance per call.
        /// </summary>
        private FlowDocExtractor(){}
        
        public static FlowDocument ExtractDocument(Style documentStyle, Story story, StoryResult contentType, PersistEntity sacrificedPerson, MouseButtonEventHandler onMouseDown, out List<TextBlock> linkTextBlocks, out byte[] titleImage)
        {
            var extr = new FlowDocExtractor();
            FlowDocument flowDocument = extr.RunExtractDocument(documentStyle, story, contentType, sacrificedPerson, onMouseDown);
            linkTextBlocks = extr._linkTextBlocks;
            // A title image embedded in the story wins. Otherwise, exit stories fall back first to
            // the location's 1024768 visualization and then to the title image inside the
            // adventure's own text.
            if ((extr._titleImage == null || extr._titleImage.Length == 0) && story is IStoryExit)
            {
                if (((IStoryExit) story).Adventure.Location != null && ((PersistEntity)((IStoryExit) story).Adventure.Location).Visualization != null && ((PersistEntity)((IStoryExit) story).Adventure.Location).Visualization.Content1024768 != null)  
                {
                    titleImage = ((PersistEntity)((IStoryExit)story).Adventure.Location).Visualization.Content1024768;
                }
                else
                {
                    titleImage = extr.ParseTitleImage(((IStoryExit) story).Adventure.Text);
                }
            }
            else
            {
                // Also the path when story is null, in which case this is null and linkTextBlocks
                // is an empty list.
                titleImage = extr._titleImage;
            }
            return flowDocument;
        }

        private FlowDocument RunExtractDocument
            (
                Style           documentStyle, 
                Story           story, 
                StoryResult     contentType, 
                PersistEntity   sacrificedPerson, 
                MouseButtonEventHandler onMouseDown
                )
        {
            if (story == null)
            {
                return null;
            }
            _story = story;
            _contentType = contentType;
            if (story is IStoryExit)
            {
                // For exit stories the result picks which text is parsed. Sacrifice builds a
                // wrapper on the fly, shaped to pass IsXmlContent, with a single entity link whose
                // link_guid is the sacrificed person's Guid, or Guid.Empty when there is none.
                switch (_contentType)
                {
                    case StoryResult.Default:
                        ParseContent(story.Text);
                        break;
                    case StoryResult.Success:
                        ParseContent(((IStoryExit) story).GetSuccessText());
                        break;
                    case StoryResult.Failure:
                        ParseContent(((IStoryExit) story).GetFailureText());
                        break;
                    case StoryResult.Sacrifice:
                        ParseContent(string.Format("<content>\r\n\t<title></title>\r\n\t<monogram></monogram>\r\n" +
                                                   "\t<html>\r\n\t\t<![CDATA[<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>\r\n<HTML>\r\n" + 
                                                   "  <HEAD/>\r\n  <BODY>\r\n    <A link_guid={0} link_type='entity'></A>\r\n    <SPAN>\r\ncourageously steps forward to deal with the problem!" +
                                                   " Your relationship will take a hit and you won't \r\nbe able to send them to deal" +
                                                   " with problems in the future, because you just stood back and let it happen, " +
                                                   "\r\nbut...at least you got past your difficulties successfully!\r\n    </SPAN>\r\n  </BODY>\r\n</HTML>]]>\r\n\t</html>\r\n</content>", 
                                                   sacrificedPerson == null ? Guid.Empty : sacrificedPerson.Guid));
                        break;
                }
            }
            else
            {
                ParseContent(story.Text);
            }
            FlowDocument flowDocument = null;
            // If content was empty, or the wrapper's html element had no CDATA first child, _html
            // stays unset and null is returned.
            if (!string.IsNullOrEmpty(_html))
            {
                var xmlElement = HtmlParser.ParseHtml(_html);
                // Passing CustomXamlFormat here is what fills _dataObjectsByKey, so it must happen
                // before FormatFlowDocument reads that dictionary.
                var xaml = HtmlToXamlConverter.ConvertHtmlToXaml(xmlElement, true, CustomXamlFormat);
                flowDocument = XamlReader.Load(new XmlTextReader(new StringReader(xaml))) as FlowDocument;
            }

            if (flowDocument != null)
            {
                FormatFlowDocument(documentStyle, flowDocument, onMouseDown);
                InsertMonogramm(flowDocument);
                // Set as a local value after the style is applied, so it takes precedence over any
                // font size from documentStyle.
                flowDocument.FontSize = 12;
            }
            _dataObjectsByKey.Clear();
            return flowDocument;
        }

        private void ParseContent(string content)
        {
            try
            {
                // Empty or null content leaves all three fields untouched.
                if (!string.IsNullOrEmpty(content))
                {
                    // Anything that doesn't match the wrapper's exact prefix, middle marker and
                    // suffix is treated as raw HTML.
                    if (IsXmlContent(content))
                    {
                        var doc = new XmlDocument();
                        // No resolver, so the parse cannot fetch external DTDs or entities.
                        doc.XmlResolver = null;
                        doc.LoadXml(content);
                        // A missing title or monogram node makes GetImageString throw on null,
                        // which the catch turns into ArgumentException like any other malformed
                        // input.
                        _titleImage = Convert.FromBase64String(GetImageString(doc.SelectSingleNode("//content/title") as XmlElement));
                        _monogramImage = Convert.FromBase64String(GetImageString(doc.SelectSingleNode("//content/monogram") as XmlElement));
                        _html = GetHtml(doc.SelectSingleNode("//content/html") as XmlElement);
                    }
                    else
                    {
                        _html = content;
                    }
                }
            }
            catch (Exception)
            {
                // Every failure, including bad base64, surfaces as the same ArgumentException and
                // drops the original exception.
                throw new ArgumentException("Invalid content format.");
            }            
        }

        private byte[] ParseTitleImage(string content)
        {
            try
            {
                // Non-wrapper text yields null here rather than an exception.
                if (!string.IsNullOrEmpty(content) && IsXmlContent(content))
                {
                        var doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(content);
                        return Convert.FromBase64String(GetImageString(doc.SelectSingleNode("//content/title") as XmlElement));
                }
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid content format.");
            }
            return null;
        }
 
        private bool IsXmlContent(string content)
        {
            // Matching relies on exact CRLF line breaks and tab indentation. The same text with
            // other whitespace fails this test and is treated as raw HTML.
            if (content.StartsWith("<content>\r\n\t<title>") &&
                content.Contains("</monogram>\r\n\t<html>\r\n\t\t<![CDATA[") &&
                content.EndsWith("]]>\r\n\t</html>\r\n</content>"))
            {
                return true;
            }
            return false;
        }

        private string GetHtml(XmlElement xmlElement)
        {
            string res = string.Empty;
            // Only a CDATA section as the first child counts. Any other content yields an empty
            // string.
            if (xmlElement!=null && xmlElement.FirstChild is XmlCDataSection)
            {
                res = xmlElement.FirstChild.Value;
            }
            return res;
        }

        private string GetImageString(XmlElement xmlElement)
        {
            return xmlElement.InnerText;
        }

        private void InsertMonogramm(FlowDocument flowDocument)
        {
            // If no paragraph qualifies, the document is left without a drop cap.
            var monogramParagraph = MonogramHelper.GetMonogramParagraph(flowDocument.Blocks);
            if (monogramParagraph == null)
            {
                return;
            }
            // The character is taken from the paragraph before the floater is built, and it is
            // used only when no monogram image exists.
            char monogramChar = MonogramHelper.ExtractMonogram(monogramParagraph, true);
            var floater = new Floater();
            floater.HorizontalAlignment = HorizontalAlignment.Left;
            floater.Margin = new Thickness(0);
            floater.Padding = new Thickness(0);
            floater.Width = 42;

            // An embedded monogram image replaces the letter. It is drawn 42 by 42 to fill the
            // floater's 42-unit width.
            if (_monogramImage!=null && _monogramImage.Length > 0)
            {
                var image = new Image();
                image.Stretch = Stretch.UniformToFill;
                image.Source = ImageConvertor.ImageFromBuffer(_monogramImage);
                image.Width = 42;
                image.Height = 42;
                var brickImage = new BlockUIContainer();
                brickImage.Child = image;
                floater.Blocks.Add(brickImage);
            }
            else
            {
                // The text fallback is a 42-point steel-blue letter. It is pulled up 7 units and
                // given 3 units of right padding so it sits in line with the text beside it.
                floater.Padding = new Thickness(0, 0, 3, 0);
                var firstChar = new Run(monogramChar.ToString());
                var textBlock = new TextBlock(firstChar);
                textBlock.Foreground = System.Windows.Media.Brushes.SteelBlue;
                textBlock.FontSize = 42;
                textBlock.Margin = new Thickness(0, -7, 0, 0);

                var floaterCon = new BlockUIContainer(textBlock);
                floater.Blocks.Add(floaterCon);
            }
            // Inserted ahead of the paragraph's first inline so the body text wraps around it.
            monogramParagraph.Inlines.InsertBefore(monogramParagraph.Inlines.FirstInline, floater);
        }

        private void CustomXamlFormat(XmlElement htmlElement, XmlElement xamlElement)
        {
            // Only anchors are rewritten. Other elements keep the converter's output.
            if (string.Equals(htmlElement.Name, "a", StringComparison.InvariantCultureIgnoreCase))
            {
                string key = htmlElement.GetAttribute("link_guid");
                string text;
                object dataObject;
                GetLinkProps(_story, _contentType, key, htmlElement.GetAttribute("link_type"), out text, out dataObject);

                // The first object for a key is kept, so repeated links with the same key share
                // one object. A link that fails to resolve records nothing.
                if (dataObject != null && !_dataObjectsByKey.ContainsKey(key))
                {
                    _dataObjectsByKey.Add(key, dataObject);
                }

                //Пересобираем привязку в другую конструкцию
                var placeholder = xamlElement.OwnerDocument.CreateElement(
                    null, "TextBlock", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                XmlAttribute attr = placeholder.OwnerDocument.CreateAttribute("Tag");
                attr.Value = key;
                placeholder.Attributes.Append(attr);

                attr = placeholder.OwnerDocument.CreateAttribute("Style");
                // The brace is passed as an argument so the format string needs no escaping,
                // giving {DynamicResource LinkStyle} as the attribute value.
                attr.Value = string.Format("{0}DynamicResource {1}{2}", "{", LinkTextBlockStyleName, "}");
                placeholder.Attributes.Append(attr);

                // Holds the display name from GetLinkProps, or "(?)" when the link could not be
                // resolved.
                placeholder.InnerText = text;

                string[] attributes = new[] { "Foreground", "TextDecorations" };
                foreach (string s in attributes)
                {
                    // Colour and underline that the converter put on the converted anchor are
                    // carried over to the new TextBlock.
                    string propValue = xamlElement.GetAttribute(s);
                    if (!string.IsNullOrEmpty(propValue))
                    {
                        attr = placeholder.OwnerDocument.CreateAttribute(s);
                        attr.Value = propValue;
                        placeholder.Attributes.Append(attr);
                    }
                }
                // The new block takes the converted element's place in the tree, and the element
                // itself is dropped.
                xamlElement.ParentNode.InsertBefore(placeholder, xamlElement);
                xamlElement.ParentNode.RemoveChild(xamlElement);
            }
        }

        private void FormatFlowDocument(Style documentStyle, FlowDocument flowDocument, MouseButtonEventHandler onMouseDown)
        {
            // Cleared before the walk so the returned list holds only this document's links.
            _linkTextBlocks.Clear();
            if (documentStyle != null)
            {
                flowDocument.Style = documentStyle;
            }
            else
            {
                // Without a style, the Bellevue font is loaded from the FontLibrary assembly's
                // resources.
                var url = new Uri("pack://application:,,,/FontLibrary;Component/#Bellevue");
                flowDocument.FontFamily = new FontFamily(url, "Bellevue");
            }
            FillLinkTextBlocks(flowDocument, onMouseDown);
        }

        private void FillLinkTextBlocks(DependencyObject current, MouseButtonEventHandler onMouseDown)
        {
            if (current is TextBlock && ((TextBlock)current).Tag != null)
            {
                TextBlock control = current as TextBlock;
                object dataObject;
                // A key found in the dictionary is replaced by its resolved object. A key that
                // isn't found leaves the string in Tag, and that block still gets the handler.
                if (_dataObjectsByKey.TryGetValue((string) control.Tag, out dataObject))
                {
                    control.Tag = dataObject;
                }
                // A null handler means no blocks are collected, so the caller's list comes back
                // empty.
                if (control.Tag != null && onMouseDown != null)
                {
                    _linkTextBlocks.Add(control);
                    control.MouseDown += onMouseDown;
                }
            }

            // Recurses through the whole logical tree. Non-DependencyObject children, such as
            // strings, are skipped.
            foreach (var child in LogicalTreeHelper.GetChildren(current))
            {
                if (child is DependencyObject)
                {
                    FillLinkTextBlocks((DependencyObject) child, onMouseDown);
                }
            }
        }

        private static void GetLinkProps(Story story, StoryResult contentType, string linkId, string linkType, out string textLink, out object dataObject)
        {
            dataObject = null;
            // "(?)" and a null object are the result for unknown link types and for links that
            // fail to resolve.
            textLink = "(?)";
            if (linkType == "actor")
            {
                var storyActorLink = GetActorLink(story, linkId, contentType);
                if (storyActorLink != null)
                {
                    PersistEntity actor = Repository.Game.StorySystem.GetResolvedActor(story, storyActorLink.Actor);
                    if (actor != null)
                    {
                        // The story's own actor text is preferred. The actor's display name is
                        // used only when that text is empty.
                        textLink = Repository.Game.StorySystem.GetActorText(story, storyActorLink);
                        dataObject = actor;
                        if (string.IsNullOrEmpty(textLink))
                        {
                            textLink = actor.GameDisplayName;
                            return;
                        }
                    }
                }
            }
            else if (linkType == "lore")
            {
                var linkedItem = GetLoreLink(story, linkId, contentType);
                var lore = (Lore)ItemResolvingHelper.Resolve(linkedItem);
                // Set even when resolution yields null, in which case the text stays "(?)".
                dataObject = lore;
                if (lore != null)
                {
                    textLink = ((NamedEntity)lore).Name;
                    return;
                }
            }

            else if (linkType == "entity")
            {
                // The link key is read directly as a Guid string, which is how the Sacrifice
                // template's link resolves.
                dataObject = Repository.GetObjectByStringGuid(linkId);
                if (dataObject!=null)
                {
                    textLink = ((PersistEntity)dataObject).GameDisplayName;
                }
            }
            return;
        }

        private static StoryActorLink GetActorLink(Story story, string linkId, StoryResult contentType)
        {
            switch (contentType)
            {
                case StoryResult.Default:
                    return story.GetActorLink(linkId);
                case StoryResult.Success:
                    return story.GetSuccessActorLink(linkId);
                case StoryResult.Failure:
                    return story.GetFailureActorLink(linkId);
                // Sacrifice and any other result use the story's default actor links.
                default:
                    return story.GetActorLink(linkId);
            }
        }

        private static SelectionItem GetLoreLink(Story story, string linkId, StoryResult contentType)
        {
            switch (contentType)
            {
                case StoryResult.Default:
                    return story.GetLoreLink(linkId);
                case StoryResult.Success:
                    return story.GetSuccessLoreLink(linkId);
                case StoryResult.Failure:
                    return story.GetFailureLoreLink(linkId);
                // As with actors, Sacrifice and any other value fall back to the default lore
                // links.
                default:
                    return story.GetLoreLink(linkId);
            }
        }
    }
}
