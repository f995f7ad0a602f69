namespace Telmero.UI.Views.Storyline.HtmlToXaml
{
	/// <summary>
	/// HtmlToken Type
	/// </summary>
	internal enum HtmlTokenType
	{
		/// <summary>
		/// No explicit values here, so inserting a member renumbers every one after it.
		/// </summary>
		OpeningTagStart,        // Start of opening XML tag - &lt;name
		ClosingTagStart,        // Start of XML closing tag - &lt;/name
		TagEnd,                 // End of XML tag &gt;
		EmptyTagEnd,            // End of empty XML tag - "/&gt;
		EqualSign,              // Equal sign separating attribute name from attribute value
		Name,                   // case-insensitive sequence of letters representing token atom 
		Atom,                   // single- or double-quoted string
		Text,                   // text string between XML tags
		Comment,                // xml comment string - &lt;?--.....--&gt;
		/// <summary>
		/// Marks the end of the input rather than any tag or text.
		/// </summary>
		EOF
	}
}
