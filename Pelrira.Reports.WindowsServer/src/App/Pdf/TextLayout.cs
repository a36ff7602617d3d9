/*
 * Lays text out in fixed-width cells, where IsEncodable decides whether a character takes one cell
 * or two. WrapText breaks a whole string into lines of at most maxWidth cells. SplitPage does the
 * same up to a line limit and returns what it did not place. TakeLines cuts an already wrapped
 * string after a number of lines. Results go back through the ref parameter, with a string-table
 * break after each line that SplitPage and TakeLines treat as two characters long.
 */
using System;
using App.Pdf.Strings;

namespace App.Pdf
{
    internal class TextLayout
    {
        /// <summary>
        /// Counts as narrow when the text uses one byte per character in the string-table encoding,
        /// equals one specific string, or occurs in the allowed list; callers pass single
        /// characters.
        /// </summary>
        public static bool IsEncodable(string text)
        {
            string allowed = StringTable.GetString000();

            if (System.Text.Encoding.GetEncoding(StringTable.GetString001()).GetByteCount(text) == text.Length)
        {
            return true;
        }

            if (text == StringTable.GetString002())
        {
            return true;
        }
        
        if (allowed.IndexOf(text) >= 0)
        {
            if (allowed[allowed.IndexOf(text)] == text[0])
            {
                return true;
            }

            return false;
        }
        
        return false;
    }

    /// <summary>
    /// Consumes the text one UTF-16 unit at a time, so a surrogate pair is split into two
    /// separately measured units, unlike in SplitPage.
    /// </summary>
    public static void WrapText(ref string text, int maxWidth)
    {
        // Widths below one are raised to one; at zero the inner loop would never run, and the
        // outer loop would consume nothing.
        if (maxWidth < 1)
        {
            maxWidth = 1;
        }

        int width = 0;
        string remaining = text.ToString();
        string result = StringTable.GetString003();
        string current = StringTable.GetString003();
        bool lineBroken = false;

        while (remaining.Length > 0)
        {
            width = 0;

            while (!(remaining.Length <= 0 | width >= maxWidth))
            {
                current = remaining.ToString().Substring(0, 1);

                // A marker character ends the current line: width is pushed past maxWidth to leave
                // the inner loop, and lineBroken stops the outer loop from adding a second break.
                if (!(current.IndexOf(StringTable.GetString004()) == -1) | !(current.IndexOf(StringTable.GetString005()) == -1))
                {
                remaining = remaining.ToString().Substring(1);

                    if (!lineBroken)
                {
                    result += StringTable.GetString006();
                    width = maxWidth + 2;
                    lineBroken = true;
                }
                else
                {
                    lineBroken = false;
                }
            }
            else
            {
                    // A character is placed if it fits or if it opens the line, so even a
                    // character too wide for maxWidth still lands somewhere. For example, with
                    // maxWidth 3 and "ab" followed by a wide character, the widths go 1, 2, then
                    // 4, so the wide character moves to the next line and takes cells 1 and 2
                    // there.
                    bool atLineStart = width == 0;

                    if (IsEncodable(current))
                {
                    width++;
                }
                else
                {
                    width += 2;
                }

                    if (width <= maxWidth | atLineStart)
                {
                    result += current;
                    remaining = remaining.ToString().Substring(1);
                }

                lineBroken = false;

                    // When the next character is a marker, lineBroken is set so that marker is
                    // consumed without output; a marker right after it then emits the single
                    // break, so a two-marker pair yields one line end.
                    if (remaining.Length > 1)
                {
                    current = remaining.ToString().Substring(0, 1);

                        if (!(current.IndexOf(StringTable.GetString004()) == -1) | !(current.IndexOf(StringTable.GetString005()) == -1))
                    {
                        lineBroken = true;
                    }
                }
            }
        }

            if (!lineBroken)
        {
            result += StringTable.GetString006();
        }
    }

        text = result;
    }

    public static string SplitPage(ref string text, int maxWidth, int maxLines, bool limitLines)
    {
        if (maxWidth < 1)
        {
            maxWidth = 1;
        }

        int width = 0;
        int lineCount = 0;
        string remaining = text.ToString();
        string result = StringTable.GetString003();
        string current = StringTable.GetString003();
        bool lineBroken = false;

        if (!limitLines)
        {
            // Without a limit, the line cap is simply set high.
            maxLines = 100000;
        }

        while (!(remaining.Length <= 0 | lineCount > maxLines))
        {
            width = 0;

            while (!(remaining.Length <= 0 | width >= maxWidth))
            {
                // A surrogate pair is taken as one two-unit piece and is always counted as two
                // cells wide.
                var charLength = char.IsHighSurrogate(remaining[0]) && remaining.Length > 1 && char.IsLowSurrogate(remaining[1]) ? 2 : 1;
                current = remaining.Substring(0, charLength);

                if (!(current.IndexOf(StringTable.GetString004()) == -1) | !(current.IndexOf(StringTable.GetString005()) == -1))
                {
                    remaining = remaining.ToString().Substring(1);

                    if (!lineBroken)
                    {
                        result += StringTable.GetString006();
                        width = maxWidth + 2;
                        lineBroken = true;
                    }
                    else
                    {
                        lineBroken = false;
                    }
                }
                else
                {
                    bool isNarrow = charLength == 1 && IsEncodable(current);
                    bool atLineStart = width == 0;

                    if (isNarrow)
                    {
                        width++;
                    }
                    else
                    {
                        width += 2;
                    }

                    if (width <= maxWidth | atLineStart)
                    {
                        result += current;
                        remaining = remaining.Substring(charLength);
                    }

                    lineBroken = false;

                    if (remaining.Length > 1)
                    {
                        current = remaining.ToString().Substring(0, 1);

                        if (!(current.IndexOf(StringTable.GetString004()) == -1) | !(current.IndexOf(StringTable.GetString005()) == -1))
                        {
                            lineBroken = true;
                        }
                    }
                }
            }

            if (!lineBroken)
            {
                result += StringTable.GetString006();
            }

            lineCount++;
        }

        // Drops a break left at the very end of the output, comparing it against the last two
        // characters.
        if (result != StringTable.GetString003() && result.Substring(result.Length - 2, 2) == StringTable.GetString006())
        {
            result = result.Substring(0, result.Length - 2);
        }

        // More than maxLines pieces when split on '\n' means the extra line is present, so the
        // text is cut at the last break.
        if (result.Split('\n').Length > maxLines)
        {
            result = result.Substring(0, result.LastIndexOf(StringTable.GetString006()) + 1);
        }

        text = result;
        // Returns the text not yet placed, for the next call.
        return remaining;
    }

    public static string TakeLines(ref string text, int lineCount)
    {
        int taken = 0;
        int index = 0;
        string remaining = text.ToString();
        string result = StringTable.GetString003();

        // The loop stops once taken exceeds lineCount, so up to lineCount + 1 lines are copied.
        // For example, with lineCount 1 and A, B, C each followed by a break, A and B are copied
        // and C is returned with its break.
        while (!(remaining.Length <= 0 | taken > lineCount))
        {
            index = remaining.IndexOf(StringTable.GetString006());

            if (index != -1)
            {
                result += remaining.Substring(0, index + 2);
                remaining = remaining.Substring(index + 2);
                taken++;
            }
            else
            {
                // A final piece without a break stays in the returned remainder.
                break;
            }
        }

        text = result;
        return remaining;
    }
}
}
