/*
 * Tests YubinCustomer's bitmap and SVG output by reading the bars back as F/A/D/T letters and
 * comparing them with Expected, which rebuilds the code independently from Table: start, 20 symbol
 * values, check value, stop. NewPage makes a white 254 dpi bitmap measured in millimetres, which
 * is 10 px per mm, so Draw at (1, 1) mm is read at 10 px/mm from origin 10. ReadBars samples every
 * 1.2 mm slot at three heights, and the SVG test classifies line elements by their y extents.
 */
#pragma warning disable CA1416 // System.Drawing runs here on libgdiplus
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Xml.Linq;
using Postal.BarCode;
using Xunit;

namespace Pelrira.Tests;

public class PostalBarCodeTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("postal-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    // Postal customer barcode table, by check value 0..18 (0-9, hyphen, CC1-CC8):
    // F full bar, A upper half, D lower half, T timing bar.
    static readonly string[] Table =
    {
        "FTT", "FFT", "FDA", "DFA", "FAD", "FTF", "DAF", "AFD", "ADF", "TFF",
        "TFT", "DAT", "DTA", "ADT", "TDA", "ATD", "TAD", "TTF", "FFF",
    };

    /// <summary>
    /// Code gives 13 values for the digits and hyphens; C adds CC1 and 2, for 15 values, and CC4
    /// pads the rest up to 20.
    /// </summary>
    const string Code = "1600023-1-2-3C";
    const string LetterLast = "1234567-1-2-3-4-5-6T"; // T (CC2+9) in the 20th place keeps only CC2

    // Start, 20 symbols (A-J = CC1+0..9, K-T = CC2+0..9, U-Z = CC3+0..5, padded with CC4), check digit, stop.
    static string Expected(string code)
    {
        var values = new List<int>();
        foreach (char c in code)
        {
            // For example, 'C' is 2 letters past 'A', giving 11 (CC1) and then 2, and 'T' is 19
            // past 'A', giving 12 (CC2) and then 9.
            if (char.IsDigit(c)) values.Add(c - '0');
            else if (c == '-') values.Add(10);
            else { values.Add(11 + (c - 'A') / 10); values.Add((c - 'A') % 10); }
        }
        while (values.Count < 20) values.Add(14);
        // With LetterLast, the 19 values up to "6" plus T's 12 and 9 make 21, so the 9 is cut off.
        values = values.Take(20).ToList();
        // Makes the sum including the check value a multiple of 19; the outer mod turns 19 into 0,
        // so a sum of 38 gives check 0.
        int check = (19 - values.Sum() % 19) % 19;
        return "FD" + string.Concat(values.Select(v => Table[v])) + Table[check] + "DF";
    }

    // Reads the bars of a barcode drawn at point 10 from (origin, origin) px: bars 0.6 mm wide, 1.2 mm apart.
    static string ReadBars(Bitmap bmp, float pxPerMm, float origin)
    {
        var bars = "";
        // A pixel counts as black when its alpha is above 128 and its red is below 128; millimetre
        // offsets are scaled by pxPerMm and truncated to whole pixels.
        bool Black(float mmX, float mmY) => bmp.GetPixel((int)(origin + mmX * pxPerMm), (int)(origin + mmY * pxPerMm)) is { A: > 128, R: < 128 };
        // Every bar covers the middle height of 1.8 mm, so the scan stops at the first slot with
        // no black there, or when a slot would reach past the bitmap's width. Samples are taken
        // 0.3 mm into each slot, at the bar's centre.
        for (int i = 0; origin + (i * 1.2f + 0.6f) * pxPerMm < bmp.Width && Black(i * 1.2f + 0.3f, 1.8f); i++)
        {
            // Black at the top (0.3 mm) and at the bottom (3.3 mm) picks F; top only picks A;
            // bottom only picks D; neither picks T.
            bool top = Black(i * 1.2f + 0.3f, 0.3f), bottom = Black(i * 1.2f + 0.3f, 3.3f);
            bars += top ? (bottom ? "F" : "A") : (bottom ? "D" : "T");
        }
        return bars;
    }

    static Bitmap NewPage(out Graphics g)
    {
        var bmp = new Bitmap(900, 60);
        bmp.SetResolution(254, 254);
        g = Graphics.FromImage(bmp);
        g.Clear(Color.White);
        g.PageUnit = GraphicsUnit.Millimeter;
        return bmp;
    }

    [Fact]
    public void Draw_on_callers_graphics_draws_the_table_bars()
    {
        using var bmp = NewPage(out var g);
        new YubinCustomer(g).Draw(Code, 1, 1, 10);
        g.Dispose();

        Assert.Equal(Expected(Code), ReadBars(bmp, 10, 10));
    }

    [Fact]
    public void Draw_with_file_constructor_writes_the_image()
    {
        var path = Path.Combine(dir, "code.png");
        new YubinCustomer(path, ImageFormat.Png).Draw(LetterLast, 5, 5, 10);

        using var img = new Bitmap(path);
        Assert.Equal(ImageFormat.Png, img.RawFormat);
        // 600 dpi is 600 / 25.4 ≈ 23.6 px per mm, and the file image starts at its corner, so the
        // origin is 0.
        Assert.Equal(Expected(LetterLast), ReadBars(img, 600 / 25.4f, 0)); // 600 dpi, from the corner
    }

    [Fact]
    public void WriteSVG_with_file_constructor_writes_the_table_bars_in_mm()
    {
        var path = Path.Combine(dir, "code");
        new YubinCustomer(path + ".png", ImageFormat.Png).WriteSVG(LetterLast, 0, 0, 10, path);

        var lines = XDocument.Load(path + ".svg").Descendants(XName.Get("line", "http://www.w3.org/2000/svg"))
            .Select(l => new[] { "x1", "y1", "y2" }.Select(a => float.Parse(l.Attribute(a)!.Value.Replace("mm", ""), CultureInfo.InvariantCulture)).ToArray())
            .ToList();
        var bars = ""; // a bar starts where a line follows a gap
        // Strokes less than 0.3 mm apart belong to one bar. A y1 below 0.1 mm means the bar
        // reaches the top, and a y2 above 3.5 mm means it reaches the bottom.
        for (int i = 0; i < lines.Count; i++)
            if (i == 0 || lines[i][0] - lines[i - 1][0] > 0.3f)
                bars += lines[i][1] < 0.1f ? (lines[i][2] > 3.5f ? "F" : "A") : (lines[i][2] > 3.5f ? "D" : "T");
        Assert.Equal(Expected(LetterLast), bars);
        // 2 start + 20 × 3 + 3 check + 2 stop bars make 67, so the last bar begins at 66 × 1.2 =
        // 79.2 mm and its strokes end 0.5–0.6 mm further on.
        Assert.InRange(lines.Max(l => l[0]), 66 * 1.2f + 0.5f, 66 * 1.2f + 0.6f); // bars 0.6 mm wide, 1.2 mm apart
    }

    [Fact]
    public void WriteSVG_keeps_the_decimal_point_in_a_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma, so any "digit, comma, digit" in the SVG would
            // mean a culture-formatted number.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var path = Path.Combine(dir, "code");
            new YubinCustomer(path + ".png", ImageFormat.Png).WriteSVG(LetterLast, 0, 0, 10, path);
            Assert.DoesNotMatch(@"\d,\d", File.ReadAllText(path + ".svg"));
        }
        finally
        {
            // Restores the culture even when an assertion fails, so later tests run in the
            // original culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Draw_after_WriteSVG_still_draws_on_callers_graphics()
    {
        var path = Path.Combine(dir, "code.svg");
        using var bmp = NewPage(out var g);
        var barcode = new YubinCustomer(g);
        barcode.WriteSVG(Code, 0, 0, 10, path);
        barcode.Draw(Code, 1, 1, 10);
        g.Dispose();

        Assert.Equal(Expected(Code), ReadBars(bmp, 10, 10));
    }

    [Fact]
    public void Refused_character_raises_InvalidBarCodeCharException()
    {
        using var bmp = NewPage(out var g);
        // '_' is none of the characters Expected handles: digits, hyphens or A–Z.
        var ex = Assert.Throws<InvalidBarCodeCharException>(() => new YubinCustomer(g).Draw("123_45", 1, 1, 10));
        Assert.Contains("_", ex.Message);
    }
}
