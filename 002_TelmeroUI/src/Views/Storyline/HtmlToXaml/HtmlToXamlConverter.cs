using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;

namespace Telmero.UI.Views.Storyline.HtmlToXaml
{
	/// <summary>
	/// Turns the element tree of HtmlParser into XAML text for a FlowDocument (or a Section):
	/// html/body/div become Sections, p and headings Paragraphs, ul/ol Lists, b/i/u/span/font/a
	/// inline Spans and br LineBreaks; colour, weight, style, underline and alignment are taken
	/// from the attributes. After each element is placed, the caller's format callback gets the
	/// HTML element and its XAML element and may rewrite or replace the latter.
	/// </summary>
	internal static class HtmlToXamlConverter
	{
		private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

		private static readonly HashSet<string> SkippedElements = new HashSet<string>
			{ "head", "title", "style", "script", "meta", "link", "img" };

		private static readonly HashSet<string> SectionElements = new HashSet<string>
			{ "html", "body", "div", "center", "blockquote", "table", "tbody", "thead", "tr", "td", "th", "form" };

		private static readonly HashSet<string> ParagraphElements = new HashSet<string>
			{ "p", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "address" };

		private static readonly Regex WhiteSpace = new Regex(@"\s+");

		/// <summary>
		/// asFlowDocument picks FlowDocument or Section as the root; format may be null.
		/// </summary>
		public static string ConvertHtmlToXaml(XmlElement htmlElement, bool asFlowDocument, Action<XmlElement, XmlElement> format)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement(asFlowDocument ? "FlowDocument" : "Section", XamlNamespace);
			document.AppendChild(root);

			if (htmlElement != null)
			{
				new Builder(document, format).AddBlocks(root, htmlElement);
			}

			return document.OuterXml;
		}

		private class Builder
		{
			private readonly XmlDocument _document;
			private readonly Action<XmlElement, XmlElement> _format;

			public Builder(XmlDocument document, Action<XmlElement, XmlElement> format)
			{
				_document = document;
				_format = format;
			}

			/// <summary>
			/// Adds the children of htmlElement as blocks of xamlParent (a FlowDocument, Section or
			/// ListItem). Runs of inline content between blocks are gathered into one Paragraph.
			/// </summary>
			public void AddBlocks(XmlElement xamlParent, XmlElement htmlElement)
			{
				XmlElement paragraph = null;
				foreach (XmlNode child in htmlElement.ChildNodes)
				{
					XmlElement childElement = child as XmlElement;
					string name = childElement != null ? childElement.Name : null;

					if (childElement != null && SkippedElements.Contains(name))
					{
						continue;
					}

					if (childElement != null && (SectionElements.Contains(name) || ParagraphElements.Contains(name) || name == "ul" || name == "ol" || name == "li" || name == "hr"))
					{
						paragraph = null;
						AddBlock(xamlParent, childElement);
						continue;
					}

					if (child is XmlText && String.IsNullOrWhiteSpace(child.Value))
					{
						continue;
					}

					if (paragraph == null)
					{
						paragraph = Append(xamlParent, "Paragraph");
					}
					AddInline(paragraph, child);
				}
			}

			private void AddBlock(XmlElement xamlParent, XmlElement htmlElement)
			{
				string name = htmlElement.Name;
				XmlElement block;

				if (ParagraphElements.Contains(name))
				{
					block = Append(xamlParent, "Paragraph");
					ApplyStyle(block, htmlElement, true);
					if (name.Length == 2 && name[0] == 'h')
					{
						block.SetAttribute("FontWeight", "Bold");
					}
					AddInlines(block, htmlElement);
				}
				else if (name == "ul" || name == "ol")
				{
					block = Append(xamlParent, "List");
					block.SetAttribute("MarkerStyle", name == "ol" ? "Decimal" : "Disc");
					foreach (XmlNode child in htmlElement.ChildNodes)
					{
						XmlElement item = child as XmlElement;
						if (item == null || SkippedElements.Contains(item.Name))
						{
							continue;
						}

						XmlElement listItem = Append(block, "ListItem");
						if (item.Name == "li")
						{
							AddBlocks(listItem, item);
						}
						else
						{
							// Anything else inside a list becomes an item of its own.
							AddInline(Append(listItem, "Paragraph"), item);
						}
					}
				}
				else if (name == "li")
				{
					// An item outside any list gets a list of its own.
					block = Append(xamlParent, "List");
					AddBlocks(Append(block, "ListItem"), htmlElement);
				}
				else if (name == "hr")
				{
					block = Append(xamlParent, "Paragraph");
				}
				else
				{
					block = Append(xamlParent, "Section");
					ApplyStyle(block, htmlElement, true);
					if (name == "center")
					{
						block.SetAttribute("TextAlignment", "Center");
					}
					AddBlocks(block, htmlElement);
				}

				Format(htmlElement, block);
			}

			private void AddInlines(XmlElement xamlParent, XmlElement htmlElement)
			{
				foreach (XmlNode child in htmlElement.ChildNodes)
				{
					AddInline(xamlParent, child);
				}
			}

			/// <summary>
			/// Adds one node as inline content of xamlParent (a Paragraph or Span). Block elements
			/// met here become Spans closed by a LineBreak.
			/// </summary>
			private void AddInline(XmlElement xamlParent, XmlNode htmlNode)
			{
				if (htmlNode is XmlText || htmlNode is XmlCDataSection)
				{
					string text = WhiteSpace.Replace(htmlNode.Value, " ");
					if (text.Length > 0)
					{
						XmlElement run = Append(xamlParent, "Run");
						run.SetAttribute("xml:space", "preserve");
						run.InnerText = text;
					}
					return;
				}

				XmlElement htmlElement = htmlNode as XmlElement;
				if (htmlElement == null || SkippedElements.Contains(htmlElement.Name))
				{
					return;
				}

				XmlElement inline;
				switch (htmlElement.Name)
				{
					case "br":
						inline = Append(xamlParent, "LineBreak");
						break;
					case "b":
					case "strong":
						inline = Append(xamlParent, "Bold");
						break;
					case "i":
					case "em":
					case "cite":
						inline = Append(xamlParent, "Italic");
						break;
					case "u":
						inline = Append(xamlParent, "Underline");
						break;
					default:
						inline = Append(xamlParent, "Span");
						break;
				}

				if (htmlElement.Name != "br")
				{
					ApplyStyle(inline, htmlElement, false);
					AddInlines(inline, htmlElement);
					if (SectionElements.Contains(htmlElement.Name) || ParagraphElements.Contains(htmlElement.Name) || htmlElement.Name == "li")
					{
						Append(xamlParent, "LineBreak");
					}
				}

				Format(htmlElement, inline);
			}

			/// <summary>
			/// Reads the color attribute and the style declarations color, font-weight,
			/// font-style, text-decoration and (for blocks) text-align.
			/// </summary>
			private static void ApplyStyle(XmlElement xamlElement, XmlElement htmlElement, bool isBlock)
			{
				SetColor(xamlElement, htmlElement.GetAttribute("color"));

				if (isBlock)
				{
					SetAlignment(xamlElement, htmlElement.GetAttribute("align"));
				}

				foreach (string declaration in htmlElement.GetAttribute("style").Split(';'))
				{
					int colon = declaration.IndexOf(':');
					if (colon < 0)
					{
						continue;
					}

					string property = declaration.Substring(0, colon).Trim().ToLowerInvariant();
					string value = declaration.Substring(colon + 1).Trim();
					string lower = value.ToLowerInvariant();
					switch (property)
					{
						case "color":
							SetColor(xamlElement, value);
							break;
						case "font-weight":
							if (lower == "bold" || lower == "bolder" || lower == "700" || lower == "800" || lower == "900")
							{
								xamlElement.SetAttribute("FontWeight", "Bold");
							}
							break;
						case "font-style":
							if (lower == "italic" || lower == "oblique")
							{
								xamlElement.SetAttribute("FontStyle", "Italic");
							}
							break;
						case "text-decoration":
							if (lower.Contains("underline"))
							{
								xamlElement.SetAttribute("TextDecorations", "Underline");
							}
							break;
						case "text-align":
							if (isBlock)
							{
								SetAlignment(xamlElement, lower);
							}
							break;
					}
				}
			}

			/// <summary>
			/// Only values WPF reads as a colour (#rrggbb, known names) are kept.
			/// </summary>
			private static void SetColor(XmlElement xamlElement, string value)
			{
				if (String.IsNullOrEmpty(value))
				{
					return;
				}

				try
				{
					ColorConverter.ConvertFromString(value.Trim());
					xamlElement.SetAttribute("Foreground", value.Trim());
				}
				catch (FormatException)
				{
					// Not a colour WPF reads: the element keeps the inherited colour.
				}
				catch (NotSupportedException)
				{
					// Not a colour WPF reads: the element keeps the inherited colour.
				}
			}

			private static void SetAlignment(XmlElement xamlElement, string value)
			{
				switch ((value ?? String.Empty).ToLowerInvariant())
				{
					case "left":
						xamlElement.SetAttribute("TextAlignment", "Left");
						break;
					case "right":
						xamlElement.SetAttribute("TextAlignment", "Right");
						break;
					case "center":
						xamlElement.SetAttribute("TextAlignment", "Center");
						break;
					case "justify":
						xamlElement.SetAttribute("TextAlignment", "Justify");
						break;
				}
			}

			private XmlElement Append(XmlElement xamlParent, string name)
			{
				XmlElement element = _document.CreateElement(name, XamlNamespace);
				xamlParent.AppendChild(element);
				return element;
			}

			/// <summary>
			/// Called once the XAML element sits in the tree, so the callback may replace it.
			/// </summary>
			private void Format(XmlElement htmlElement, XmlElement xamlElement)
			{
				if (_format != null)
				{
					_format(htmlElement, xamlElement);
				}
			}
		}
	}
}
