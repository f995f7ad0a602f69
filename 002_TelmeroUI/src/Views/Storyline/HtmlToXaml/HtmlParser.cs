using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace Telmero.UI.Views.Storyline.HtmlToXaml
{
	/// <summary>
	/// Reads loose HTML (unclosed tags, unquoted attributes, entities) into an XmlElement tree
	/// rooted at an "html" element. Tag and attribute names are lower-cased; comments are dropped.
	/// </summary>
	internal static class HtmlParser
	{
		/// <summary>
		/// Elements that never have content, so they are closed at once.
		/// </summary>
		private static readonly HashSet<string> EmptyElements = new HashSet<string>
			{ "br", "hr", "img", "meta", "link", "input", "col", "area", "base", "param" };

		/// <summary>
		/// Elements that close an open element of the same name (and the elements opened inside it)
		/// when they start, as a browser does for "&lt;li&gt;one&lt;li&gt;two".
		/// </summary>
		private static readonly HashSet<string> SelfNestingForbidden = new HashSet<string>
			{ "li", "tr", "td", "th", "option" };

		/// <summary>
		/// Block elements that end an open paragraph when they start, as a browser does.
		/// </summary>
		private static readonly HashSet<string> ClosesParagraph = new HashSet<string>
			{ "p", "div", "ul", "ol", "table", "blockquote", "center", "pre", "hr", "h1", "h2", "h3", "h4", "h5", "h6" };

		/// <summary>
		/// Elements a paragraph can sit in; an open paragraph is looked for only up to the nearest
		/// of them.
		/// </summary>
		private static readonly HashSet<string> ParagraphContainers = new HashSet<string>
			{ "html", "body", "div", "li", "td", "th", "blockquote", "center" };

		public static XmlElement ParseHtml(string html)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("html");
			document.AppendChild(root);

			Stack<XmlElement> open = new Stack<XmlElement>();
			open.Push(root);

			Lexer lexer = new Lexer(html ?? String.Empty);
			while (true)
			{
				HtmlTokenType token = lexer.Next();
				if (token == HtmlTokenType.EOF)
				{
					break;
				}

				switch (token)
				{
					case HtmlTokenType.Text:
						open.Peek().AppendChild(document.CreateTextNode(lexer.Value));
						break;

					case HtmlTokenType.OpeningTagStart:
						{
							string name = lexer.Value;
							if (name == "html")
							{
								// The root already stands for it; its attributes are not needed.
								lexer.ReadAttributes();
								break;
							}

							if (SelfNestingForbidden.Contains(name))
							{
								CloseElement(open, name);
							}

							if (ClosesParagraph.Contains(name))
							{
								CloseOpenParagraph(open);
							}

							XmlElement element = document.CreateElement(name);
							bool emptyTag;
							foreach (KeyValuePair<string, string> attribute in lexer.ReadAttributes(out emptyTag))
							{
								element.SetAttribute(attribute.Key, attribute.Value);
							}

							open.Peek().AppendChild(element);
							if (!emptyTag && !EmptyElements.Contains(name))
							{
								open.Push(element);
							}
						}
						break;

					case HtmlTokenType.ClosingTagStart:
						lexer.ReadAttributes();
						CloseElement(open, lexer.Value);
						break;
				}
			}

			return root;
		}

		private static void CloseOpenParagraph(Stack<XmlElement> open)
		{
			foreach (XmlElement element in open)
			{
				if (element.Name == "p")
				{
					CloseElement(open, "p");
					return;
				}
				if (ParagraphContainers.Contains(element.Name))
				{
					return;
				}
			}
		}

		/// <summary>
		/// Pops up to and including the innermost open element with the name; a closing tag with no
		/// open element of that name is ignored.
		/// </summary>
		private static void CloseElement(Stack<XmlElement> open, string name)
		{
			foreach (XmlElement element in open)
			{
				if (element.Name == name && open.Count > 1)
				{
					while (open.Peek() != element)
					{
						open.Pop();
					}
					open.Pop();
					return;
				}
			}
		}

		/// <summary>
		/// Splits the HTML text into tag starts, attributes and text runs.
		/// </summary>
		private class Lexer
		{
			private readonly string _html;
			private int _position;

			public Lexer(string html)
			{
				_html = html;
			}

			/// <summary>
			/// Tag name for tag starts, decoded text for Text.
			/// </summary>
			public string Value { get; private set; }

			/// <summary>
			/// Returns Text, OpeningTagStart, ClosingTagStart or EOF; comments, doctype and
			/// processing instructions are skipped.
			/// </summary>
			public HtmlTokenType Next()
			{
				while (_position < _html.Length)
				{
					if (_html[_position] != '<')
					{
						int end = _html.IndexOf('<', _position);
						if (end < 0)
						{
							end = _html.Length;
						}
						Value = WebUtility.HtmlDecode(_html.Substring(_position, end - _position));
						_position = end;
						return HtmlTokenType.Text;
					}

					if (String.CompareOrdinal(_html, _position, "<!--", 0, 4) == 0)
					{
						int end = _html.IndexOf("-->", _position + 4, StringComparison.Ordinal);
						_position = end < 0 ? _html.Length : end + 3;
						continue;
					}

					if (_position + 1 < _html.Length && (_html[_position + 1] == '!' || _html[_position + 1] == '?'))
					{
						int end = _html.IndexOf('>', _position);
						_position = end < 0 ? _html.Length : end + 1;
						continue;
					}

					bool closing = _position + 1 < _html.Length && _html[_position + 1] == '/';
					int start = _position + (closing ? 2 : 1);
					int nameEnd = start;
					while (nameEnd < _html.Length && (Char.IsLetterOrDigit(_html[nameEnd]) || _html[nameEnd] == '_' || _html[nameEnd] == '-'))
					{
						nameEnd++;
					}

					if (nameEnd == start || !Char.IsLetter(_html[start]))
					{
						// A '<' that starts no tag is plain text.
						Value = "<";
						_position++;
						return HtmlTokenType.Text;
					}

					Value = _html.Substring(start, nameEnd - start).ToLowerInvariant();
					_position = nameEnd;
					return closing ? HtmlTokenType.ClosingTagStart : HtmlTokenType.OpeningTagStart;
				}

				return HtmlTokenType.EOF;
			}

			public void ReadAttributes()
			{
				bool emptyTag;
				ReadAttributes(out emptyTag);
			}

			/// <summary>
			/// Reads name="value", name='value', name=value and bare names up to the end of the
			/// tag; emptyTag tells whether it ended with "/&gt;".
			/// </summary>
			public List<KeyValuePair<string, string>> ReadAttributes(out bool emptyTag)
			{
				List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
				emptyTag = false;

				while (_position < _html.Length)
				{
					char c = _html[_position];
					if (c == '>')
					{
						_position++;
						return attributes;
					}
					if (c == '/' && _position + 1 < _html.Length && _html[_position + 1] == '>')
					{
						emptyTag = true;
						_position += 2;
						return attributes;
					}
					if (Char.IsWhiteSpace(c) || c == '/' || c == '"' || c == '\'' || c == '=')
					{
						_position++;
						continue;
					}

					int nameStart = _position;
					while (_position < _html.Length && !Char.IsWhiteSpace(_html[_position]) && "=>/\"'".IndexOf(_html[_position]) < 0)
					{
						_position++;
					}
					string name = _html.Substring(nameStart, _position - nameStart).ToLowerInvariant();

					SkipWhiteSpace();
					string value = name;
					if (_position < _html.Length && _html[_position] == '=')
					{
						_position++;
						SkipWhiteSpace();
						value = ReadAttributeValue();
					}

					if (IsXmlName(name))
					{
						attributes.Add(new KeyValuePair<string, string>(name, WebUtility.HtmlDecode(value)));
					}
				}

				return attributes;
			}

			private string ReadAttributeValue()
			{
				if (_position >= _html.Length)
				{
					return String.Empty;
				}

				char quote = _html[_position];
				if (quote == '"' || quote == '\'')
				{
					int end = _html.IndexOf(quote, _position + 1);
					if (end < 0)
					{
						end = _html.Length;
					}
					string quoted = _html.Substring(_position + 1, end - _position - 1);
					_position = Math.Min(end + 1, _html.Length);
					return quoted;
				}

				StringBuilder builder = new StringBuilder();
				while (_position < _html.Length && !Char.IsWhiteSpace(_html[_position]) && _html[_position] != '>')
				{
					builder.Append(_html[_position]);
					_position++;
				}
				return builder.ToString();
			}

			private void SkipWhiteSpace()
			{
				while (_position < _html.Length && Char.IsWhiteSpace(_html[_position]))
				{
					_position++;
				}
			}

			private static bool IsXmlName(string name)
			{
				try
				{
					XmlConvert.VerifyName(name);
					return name.IndexOf(':') < 0;
				}
				catch (XmlException)
				{
					return false;
				}
			}
		}
	}
}
