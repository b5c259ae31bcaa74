/*
 * Turns Text into a desired size. MeasureOverride has WrapLines break the text into lines that fit
 * the offered width, then multiplies the longest line's length and the line count by the fixed
 * metrics. The Rectangle conversion reads Position and Size, so it reflects the last Arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORBEREL.Common;

namespace LORBEREL.Core.Visuals
{
    /// <summary>
    /// A text element. Stand-in for a font renderer: text is measured with fixed metrics, each
    /// character half the font size wide and each line 1.2 times the font size high, wrapped at
    /// spaces to the width offered.
    /// </summary>
    public class TextVisual : Visual
    {
        private const double CharacterWidthRatio = 0.5;
        private const double LineHeightRatio = 1.2;

        public string Text { get; set; }

        public double FontSize { get; set; } = 12;

        public static implicit operator Rectangle(TextVisual visual)
        {
            return new Rectangle(visual.Position, visual.Size);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var lines = WrapLines(availableSize.Width);
            // Blank text gives no lines and a 0 by 0 size; the guard is needed because Max throws
            // on an empty list.
            var longestLine = lines.Count == 0 ? 0 : lines.Max(line => line.Length);
            // At FontSize 10, the line "Title" gives 5 × 5 = 25 wide and 1 × 12 = 12 high.
            return new Size(longestLine * FontSize * CharacterWidthRatio, lines.Count * FontSize * LineHeightRatio);
        }

        private List<string> WrapLines(double width)
        {
            // Width 500 at FontSize 10 allows floor(500 / 5) = 100 characters. The minimum of 1
            // keeps the splitting loop below from looping forever, and the int.MaxValue cap keeps
            // an infinite width within the cast.
            var charactersPerLine = (int)Math.Max(1, Math.Min(int.MaxValue, Math.Floor(width / (FontSize * CharacterWidthRatio))));
            var lines = new List<string>();
            var line = string.Empty;
            foreach (var word in (Text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var rest = word;
                if (line.Length > 0 && line.Length + 1 + rest.Length <= charactersPerLine)
                {
                    line += " " + rest;
                    continue;
                }

                if (line.Length > 0)
                {
                    lines.Add(line);
                }

                // At 4 characters a line, "ABCDEFGHIJ" adds "ABCD" and "EFGH" and leaves "IJ" to
                // start the next line.
                while (rest.Length > charactersPerLine)
                {
                    lines.Add(rest.Substring(0, charactersPerLine));
                    rest = rest.Substring(charactersPerLine);
                }

                line = rest;
            }

            if (line.Length > 0)
            {
                lines.Add(line);
            }

            return lines;
        }
    }
}
