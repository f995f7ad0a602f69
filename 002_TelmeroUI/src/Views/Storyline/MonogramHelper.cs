/*
 * Finds a paragraph's monogram, which is the first non-whitespace character of its text. The
 * search walks runs, spans, anchored blocks and TextBlocks hosted in InlineUIContainers, depth
 * first. When needExtract is set, that character is also removed from the run it came from. A
 * space means nothing was found, and GetMonogramParagraph relies on that to pick the first
 * paragraph in a block collection that has a monogram. Each call builds a fresh instance, so the
 * found character and the flag never carry over between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Telmero.UI.Views.Storyline
{
    class MonogramHelper
    {
        private Paragraph _paragraph;
        /// <summary>
        /// Set once per scan; when it is true, ExtractChar rewrites the run it reads.
        /// </summary>
        private bool _needExtract;
        

        public static char ExtractMonogram(Paragraph paragraph, bool needExtract)
        {
            return new MonogramHelper(paragraph).ExtractMonogram(needExtract);
        }

        public static Paragraph GetMonogramParagraph(BlockCollection blocks)
        {
            foreach (Block block in blocks)
            {
                if (block is Paragraph)
                {
                    Paragraph p = (Paragraph)block;
                    // Probes without extracting, so the paragraphs being searched are left
                    // unchanged.
                    if (ExtractMonogram(p, false) != ' ')
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        private MonogramHelper(Paragraph paragraph)
        {
            _paragraph = paragraph;
        }

        /// <summary>
        /// Result of the scan; it stays a space when no run with visible text is reached.
        /// </summary>
        private char _monogramChar = ' ';

        private char ExtractMonogram(bool needExtract)
        {
            _needExtract = needExtract;
            this.ScanParagraph(_paragraph);

            return _monogramChar;
        }

        private bool ScanInline(Inline inline)
        {
            if (inline is Run)
            {
                // Every Run visited overwrites the result. An empty or whitespace-only run resets
                // it to a space and lets the scan go on to the next inline.
                this._monogramChar = ExtractChar((Run)inline);
                if (this._monogramChar == ' ')
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (inline is AnchoredBlock)
            {
                AnchoredBlock anchoredBlock = (AnchoredBlock)inline;
                foreach (Block block in anchoredBlock.Blocks)
                {
                    if (this.ScanBlock(block))
                    {
                        return true;
                    }
                }
            }
            else if (inline is InlineUIContainer)
            {
                InlineUIContainer inlineUI = (InlineUIContainer)inline;
                System.Windows.Controls.TextBlock tb = inlineUI.Child as System.Windows.Controls.TextBlock;
                if (tb != null)
                {
                    // Only the first inline of a hosted TextBlock is examined. A TextBlock with no
                    // inlines gives null here, which fails every type test and returns false.
                    return this.ScanInline(tb.Inlines.FirstInline);
                }
            }
            else if (inline is Span)
            {
                Span span = (Span)inline;
                foreach (Inline childInline in span.Inlines)
                {
                    if (this.ScanInline(childInline))
                    {
                        return true;
                    }
                }
            }

            // Reached for inline kinds not handled above, such as line breaks, and for containers
            // in which nothing was found.
            return false;
        }

        private bool ScanBlock(Block block)
        {
            Paragraph paragraph = block as Paragraph;
            if (paragraph == null)
            {
                // Inside anchored blocks only paragraphs are scanned; lists, tables and sections
                // are skipped.
                return false;
            }
            return this.ScanParagraph(paragraph);
        }

        private bool ScanParagraph(Paragraph paragraph)
        {
            foreach (Inline inline in paragraph.Inlines)
            {
                if (this.ScanInline(inline))
                {
                    return true;
                }
            }
            return false;
        }

        private char ExtractChar(Run run)
        {
            char ch = ' ';
            // Leading whitespace is dropped before the first character is taken. With extraction
            // on, the run keeps the rest, so "  Once" yields 'O' and the run becomes "nce".
            string runText = run.Text.TrimStart();
            if (!string.IsNullOrEmpty(runText))
            {
                ch = runText[0];
                if (_needExtract) run.Text = runText.Remove(0, 1);
            }
            return ch;
        }
    }
}
