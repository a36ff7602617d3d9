/*
 * Records text runs drawn with SkiaSharp fonts, then writes their positions, widths, styles and
 * text back into matching elements of an XML markup string. Scopes form a per-thread stack: the
 * constructor makes a scope current, the static Add methods append to whichever scope is current
 * on that thread, and Dispose restores the previous scope and releases the fonts.
 * ApplyRunsToMarkup must run before Dispose, because the matching reads each run's font glyphs.
 */
using System.Globalization;
using System.Xml.Linq;
using App.Text;
using SkiaSharp;

namespace ReportImages;
internal sealed class TextRunScope : IDisposable
{
    [ThreadStatic]
    private static TextRunScope current;

    private readonly TextRunScope previous;

    /// <summary>
    /// Each run owns its own SKFont copy, which is disposed with the scope; Whitespace marks runs
    /// added through AddRunWithWidth.
    /// </summary>
    private readonly List<(string Text, SKFont Font, float X, float Width, bool Whitespace, float TextLength, FontDescriptor Style, float? Center)> runs = [];

    /// <summary>
    /// NextCenter, Style and NextTextLength are read at the moment a run is added, so callers set
    /// them before AddRun; nothing here resets them afterwards.
    /// </summary>
    [ThreadStatic]
    internal static float? NextCenter;

    [ThreadStatic]
    internal static FontDescriptor Style;

    [ThreadStatic]
    internal static float NextTextLength;

    internal TextRunScope()
    {
        previous = current;
        current = this;
    }

    internal static void AddRun(string text, SKFont font, float x, float width)
    {
        // With no scope current on this thread, the run is dropped. The copied font has horizontal
        // scale 1 and skew 0, so any scaling or skew on the drawing font is not recorded.
        current?.runs.Add((
            text,
            new SKFont(font.Typeface, font.Size, 1, 0),
            x,
            width,
            false,
            NextTextLength,
            Style,
            NextCenter));
    }

    internal static void AddRunWithWidth(string text, SKFont font, float x, float width, float textLength)
    {
        // The text length comes from the argument rather than NextTextLength, and no center is
        // recorded.
        current?.runs.Add((
            text,
            new SKFont(font.Typeface, font.Size, 1, 0),
            x,
            width,
            true,
            textLength,
            Style,
            null));
    }

    internal string ApplyRunsToMarkup(string markup)
    {
        // Runs are matched to elements in document order through the cursor next; runs before a
        // matched one are never considered again.
        XDocument document = XDocument.Parse(markup, LoadOptions.PreserveWhitespace);
        int next = 0;

        foreach (XElement element in document.Descendants().Where(static candidate => candidate.Name.LocalName == StringTable.uF()))
        {
            if (next >= runs.Count)
                break;

            // Parses only the first comma-separated value in the invariant culture and accepts a
            // difference under 0.001, so "12.5,30" matches a run at 12.5004.
            bool MatchesNumericAttribute(string name, float expected)
                => float.TryParse(
                       ((string)element.Attribute(name) ?? StringTable.Text62()).Split(',')[0],
                       NumberStyles.Float,
                       CultureInfo.InvariantCulture,
                       out var value) &&
                   Math.Abs(value - expected) < 0.001;

            string emitted = element.Value.Trim();

            // An empty element with no usable dL position takes the whitespace run at the cursor
            // whole, with no numeric or glyph matching.
            if (emitted.Length == 0 &&
                ((string)element.Attribute(StringTable.dL()) ?? StringTable.Text62()).Trim().Trim(',').Trim().Length == 0 &&
                next < runs.Count && runs[next].Whitespace)
            {
                var run = runs[next];

                element.SetAttributeValue(StringTable.dL(), run.X.ToString(StringTable.GO(), CultureInfo.InvariantCulture));
                element.SetAttributeValue(StringTable.dt(), run.Width.ToString(StringTable.GO(), CultureInfo.InvariantCulture));
                element.SetAttributeValue(StringTable.GW(), StringTable.Text302());
                element.SetAttributeValue(StringTable.Gw(), run.TextLength.ToString(StringTable.GO(), CultureInfo.InvariantCulture));
                element.SetAttributeValue(StringTable.GX(), StringTable.Gx());
                element.SetAttributeValue(StringTable.GY(), StringTable.fZ());
                element.Value = run.Text;
                element.SetAttributeValue(XNamespace.Xml + StringTable.Gy(), StringTable.GZ());

                next++;
                continue;
            }

            // Searches forward from the cursor for a non-whitespace run with the same dL and dt
            // values, whose trimmed text gives the same glyphs in the run's font. An element with
            // no match leaves the cursor where it was.
            int index = runs.FindIndex(
                next,
                run => !run.Whitespace && MatchesNumericAttribute(StringTable.dL(), run.X) &&
                       MatchesNumericAttribute(StringTable.dt(), run.Width) &&
                       run.Font.GetGlyphs(emitted).SequenceEqual(run.Font.GetGlyphs(run.Text.Trim())));

            if (index >= 0)
            {
                var run = runs[index];
                FontDescriptor style = run.Style;

                if (style is not null)
                    ApplyFontStyle(element, style);

                if (run.Center is float center)
                {
                    element.SetAttributeValue(
                        StringTable.dL(),
                        center.ToString(StringTable.GO(), CultureInfo.InvariantCulture));

                    element.SetAttributeValue(
                        StringTable.Gz(),
                        StringTable.gA());
                }

                if (run.TextLength > 0)
                {
                    element.SetAttributeValue(
                        StringTable.Gw(),
                        run.TextLength.ToString(StringTable.GO(), CultureInfo.InvariantCulture));

                    element.SetAttributeValue(
                        StringTable.GX(),
                        StringTable.Gx());
                }

                // The text is rewritten only when the trimmed emitted text differs from the
                // trimmed run text.
                if (emitted != run.Text.Trim())
                {
                    element.Value = run.Text;
                    element.SetAttributeValue(XNamespace.Xml + StringTable.Gy(), StringTable.GZ());
                }

                next = index + 1;
            }

        }
        return document.ToString(SaveOptions.DisableFormatting);
    }

    private static void ApplyFontStyle(XElement element, FontDescriptor style)
    {

        if (style.Bold)
            element.SetAttributeValue(StringTable.ga(), StringTable.gB());

        if (style.Italic)
            element.SetAttributeValue(StringTable.gb(), StringTable.gC());

        // Family names are collected in this order: the requested name, then the known English
        // name, then those already on the element. Blanks, surrounding quotes and case-insensitive
        // duplicates are dropped.
        var names = new List<string>();

        void AddFamilyName(string name)
        {
            name = name?.Trim().Trim('\'', '"');

            if (!string.IsNullOrEmpty(name) &&
                !names.Contains(name, StringComparer.OrdinalIgnoreCase))
                names.Add(name);
        }

        AddFamilyName(style.RequestedFamily);
        AddFamilyName(style.KnownEnglish);

        foreach (string family in ((string)element.Attribute(StringTable.gc()) ?? StringTable.Text62()).Split(','))
            AddFamilyName(family);

        string families = (style.RequestedFamily + StringTable.Text51() + style.KnownEnglish).ToLowerInvariant();
        // The first substring test that matches the lower-cased combined names picks the generic
        // name, which is appended last and not checked against the collected names.
        string generic = (families.Contains(StringTable.gD()) || families.Contains(StringTable.gd()) || families.Contains(StringTable.gE()))
            ? StringTable.ge()
            : families.Contains(StringTable.ge()) && !families.Contains(StringTable.gF())
                ? StringTable.ge()
                : families.Contains(StringTable.gf())
                    ? StringTable.gg()
                    : StringTable.gG();

        // Names with a space or a character above 127 are wrapped in PV strings on both sides, so
        // Some Family is wrapped while Plain is left bare.
        element.SetAttributeValue(
            StringTable.gc(),
            string.Join(
                StringTable.gH(),
                names.Select(
                    static name => name.Any(static ch => ch == ' ' || ch > 127)
                        ? StringTable.PV() + name + StringTable.PV()
                        : name).Append(generic)));
    }

    public void Dispose()
    {
        // Scopes on one thread must be disposed in reverse order of creation, since restoring
        // previous assumes the scope being disposed is the current one.
        current = previous;

        foreach (var run in runs)
            run.Font.Dispose();
    }
}
