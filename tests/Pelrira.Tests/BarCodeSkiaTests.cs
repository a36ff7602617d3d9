/*
 * Drives the Skia barcode classes end to end: each test draws a symbol onto a white Bgra8888
 * bitmap, into an image file, or into SVG, then checks the result by decoding it with ZXing, by
 * measuring bar runs across one pixel row, or by parsing the SVG elements. White, OnWhite and Read
 * form the shared pipeline: White makes the blank page, OnWhite pastes a library-written image
 * onto it with a margin, and Read decodes the BGRA bytes. Make1D maps a kind name to a class, so
 * one theory covers many symbologies. Every file a test writes goes under one temporary folder
 * that Dispose removes.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Pelrira.BarCode.Skia;
using SkiaSharp;
using ZXing;
using Xunit;

namespace Pelrira.Tests;

/// <summary>Barcode library (006): draws each code and reads it back.</summary>
public class BarCodeSkiaTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test case, so each case gets its own folder and names
    /// reused across cases, such as wide.png or code.png, never meet another case's file.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("barcode006").FullName;

    /// <summary>
    /// The recursive delete removes every PNG and SVG the test wrote; it runs after each test case.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Bgra8888 is the layout Read hands to ZXing as BGRA32, so any page made here can be decoded
    /// without conversion. Erasing to white gives the light background and quiet zone the reader
    /// needs around the bars.
    /// </summary>
    private static SKBitmap White(int w, int h)
    {
        var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
        bmp.Erase(SKColors.White);
        return bmp;
    }

    /// <summary>
    /// Returns the decoded text, or null when ZXing finds no symbol, so an Assert.Equal against the
    /// expected text fails with null instead of throwing. Limiting PossibleFormats to one format
    /// keeps the reader from reporting the bars as another symbology, and AutoRotate lets it read
    /// the 90-degree drawing in the rotation test.
    /// </summary>
    private static string? Read(SKBitmap bmp, BarcodeFormat format)
    {
        var reader = new BarcodeReaderGeneric { AutoRotate = true };
        reader.Options.PossibleFormats = [format];
        // TryHarder makes ZXing scan the image more thoroughly before giving up.
        reader.Options.TryHarder = true;
        // UTF-8 is needed for the QR case, whose text holds Japanese characters, and for the
        // DataMatrix case, which is given UTF-8 bytes.
        reader.Options.CharacterSet = "UTF-8";
        // The raw pixel bytes are read as BGRA32, matching the Bgra8888 type that White creates; a
        // bitmap of another colour type would give the reader wrong luminance values.
        var source = new RGBLuminanceSource(bmp.Bytes, bmp.Width, bmp.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
        return reader.Decode(source)?.Text;
    }

    /// <summary>An image written by the library (transparent background) put on white with a quiet zone.</summary>
    private static SKBitmap OnWhite(byte[] png, int margin = 60)
    {
        // Decoding the bytes also proves the written PNG is a valid image. With the default margin
        // of 60, an image 500 pixels wide lands at (60, 60) on a page 620 pixels wide, the margin
        // becoming the quiet zone.
        using var image = SKBitmap.Decode(png);
        var bmp = White(image.Width + 2 * margin, image.Height + 2 * margin);
        // The canvas is disposed before the bitmap is returned, so the drawing is complete when
        // the caller reads pixels.
        using (var canvas = new SKCanvas(bmp)) canvas.DrawBitmap(image, margin, margin);
        return bmp;
    }

    /// <summary>
    /// Any name not listed, a misspelling included, falls through to NEC2of5, so a test that wants
    /// another class must add an arm here. YubinCustomer, QRCode and DataMatrix are built directly
    /// by the tests that use them, with their own Draw and WriteSVGToString overloads.
    /// </summary>
    private static IBarCodeSkia Make1D(string kind, SKCanvas canvas) => kind switch
    {
        "Code39" => new Code39(canvas),
        "Code93" => new Code93(canvas),
        "Code128" => new Code128(canvas),
        "ITF" => new ITF(canvas),
        "JAN13" => new JAN13(canvas),
        "JAN8" => new JAN8(canvas),
        "UPC_A" => new UPC_A(canvas),
        "UPC_E" => new UPC_E(canvas),
        "NW7" => new NW7(canvas),
        "GS1_DataBar_14" => new GS1_DataBar_14(canvas),
        "Matrix2of5" => new Matrix2of5(canvas),
        _ => new NEC2of5(canvas),
    };

    /// <summary>
    /// Expected texts differ from the input where the symbology adds a check digit or the reader
    /// strips start and stop characters. JAN13 490123456789 gains 4: odd-place digits sum to 24,
    /// even-place to 34, 24 + 3 × 34 = 126, and 10 − 6 = 4. NW7 loses its A and B. DataBar
    /// 0123456789012 gains 8, its weighted sum being 92.
    /// </summary>
    [Theory]
    [InlineData("Code39", "CODE-39", "Draw", BarcodeFormat.CODE_39, "CODE-39")]
    [InlineData("Code93", "CODE93", "DrawDirect", BarcodeFormat.CODE_93, "CODE93")]
    [InlineData("Code128", "Code128-x", "Draw", BarcodeFormat.CODE_128, "Code128-x")]
    [InlineData("ITF", "12345678", "DrawDelicate", BarcodeFormat.ITF, "12345678")]
    [InlineData("JAN13", "490123456789", "Draw", BarcodeFormat.EAN_13, "4901234567894")]
    [InlineData("JAN8", "4901234", "Draw", BarcodeFormat.EAN_8, "49012347")]
    [InlineData("UPC_A", "01234567890", "Draw", BarcodeFormat.UPC_A, "012345678905")]
    [InlineData("UPC_E", "0123456", "Draw", BarcodeFormat.UPC_E, "01234565")]
    [InlineData("NW7", "A123456B", "DrawDelicate", BarcodeFormat.CODABAR, "123456")]
    [InlineData("GS1_DataBar_14", "0123456789012", "DrawDelicate", BarcodeFormat.RSS_14, "01234567890128")]
    public void OneDimensionalCodeDrawnOnCanvasReadsBack(string kind, string code, string method, BarcodeFormat format, string expected)
    {
        // 760 by 200 leaves room for a 600-wide symbol at x 40 plus quiet zones on both sides.
        using var bmp = White(760, 200);
        using (var canvas = new SKCanvas(bmp))
        {
            var barcode = Make1D(kind, canvas);
            barcode.TextFont = new PelriraFont("Arial", 10);
            // Draw and DrawDirect take the box width 600, while DrawDelicate takes a narrow line
            // width, 3 here, in place of a box width, so its symbol need not be 600 wide.
            if (method == "Draw") barcode.Draw(code, 40, 20, 600, 120);
            else if (method == "DrawDirect") barcode.DrawDirect(code, 40, 20, 600, 120);
            else barcode.DrawDelicate(code, 40, 20, 3, 120);
        }
        Assert.Equal(expected, Read(bmp, format));
    }

    /// <summary>
    /// Each minLineWidth makes the written image wider than 1024 pixels, which the width assertion
    /// checks, so a successful read proves the file holds the whole symbol at that size.
    /// </summary>
    [Theory]
    // The image of a symbol wider than 1024 pixels holds all of it.
    [InlineData("Code39", "ABCDEFGHIJ0123456789", 3, BarcodeFormat.CODE_39, "ABCDEFGHIJ0123456789")]
    [InlineData("Code93", "ABCDEFGHIJ0123456789", 6, BarcodeFormat.CODE_93, "ABCDEFGHIJ0123456789")]
    [InlineData("NW7", "A0123456789012345678B", 5, BarcodeFormat.CODABAR, "0123456789012345678")]
    [InlineData("ITF", "01234567890123456789", 7, BarcodeFormat.ITF, "01234567890123456789")]
    [InlineData("JAN8", "4901234", 16, BarcodeFormat.EAN_8, "49012347")]
    [InlineData("JAN13", "490123456789", 12, BarcodeFormat.EAN_13, "4901234567894")]
    [InlineData("UPC_A", "01234567890", 12, BarcodeFormat.UPC_A, "012345678905")]
    [InlineData("UPC_E", "0123456", 20, BarcodeFormat.UPC_E, "01234565")]
    [InlineData("GS1_DataBar_14", "0123456789012", 12, BarcodeFormat.RSS_14, "01234567890128")]
    public void DelicateImageWiderThan1024ReadsBack(string kind, string code, float minLineWidth, BarcodeFormat format, string expected)
    {
        string path = Path.Combine(dir, "wide.png");
        // The 10 by 10 page exists only so the canvas-bound instance can be built; the drawing
        // goes to the path given to DrawDelicate.
        using (var page = White(10, 10))
        using (var canvas = new SKCanvas(page)) Make1D(kind, canvas).DrawDelicate(code, 0, 0, minLineWidth, 100, path);
        // A 200-pixel margin per side adds 400 to the width, which the next assertion subtracts so
        // that the image alone must exceed 1024.
        using var bmp = OnWhite(File.ReadAllBytes(path), 200);
        Assert.True(bmp.Width > 1024 + 400);
        Assert.Equal(expected, Read(bmp, format));
    }

    /// <summary>
    /// Each instance first writes image files through the path overloads and only then draws on its
    /// canvas; the final assertion needs at least one dark pixel on the page, so a file write that
    /// left the instance unable to draw on its canvas would leave the page white.
    /// </summary>
    [Theory]
    [InlineData("JAN8", "4901234")]
    [InlineData("YubinCustomer", "1600023-1-2-3C")]
    [InlineData("Code39", "CODE-39")]
    [InlineData("Code93", "CODE93")]
    [InlineData("Code128", "Code128-x")]
    [InlineData("ITF", "12345678")]
    [InlineData("JAN13", "490123456789")]
    [InlineData("UPC_A", "01234567890")]
    [InlineData("UPC_E", "0123456")]
    [InlineData("NW7", "A123456B")]
    [InlineData("GS1_DataBar_14", "0123456789012")]
    [InlineData("Matrix2of5", "0123456789")]
    [InlineData("NEC2of5", "0123456789")]
    public void CanvasInstanceStillDrawsOnItsCanvasAfterAnImageFile(string kind, string code)
    {
        string path = Path.Combine(dir, "file.png");
        using var bmp = White(760, 200);
        using (var canvas = new SKCanvas(bmp))
        {
            // YubinCustomer takes a point size, 10f, instead of a width and height, so it cannot
            // go through Make1D.
            if (kind == "YubinCustomer")
            {
                var postal = new YubinCustomer(canvas);
                postal.Draw(code, 0, 0, 10f, path);
                postal.Draw(code, 40, 20, 10f);
            }
            else
            {
                var barcode = Make1D(kind, canvas);
                barcode.Draw(code, 0, 0, 600, 120, path);
                // Both the Draw and the DrawDelicate file overloads run before the canvas draw, so
                // either one could break the later canvas drawing.
                barcode.DrawDelicate(code, 0, 0, 2, 120, path);
                barcode.Draw(code, 40, 20, 600, 120);
            }
        }
        // Scans every pixel, index i mapping to (i % width, i / width); red below 128 counts as
        // dark because the page starts white.
        Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height), i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).Red < 128);
    }

    /// <summary>
    /// DataMatrix and YubinCustomer are built with parameterless constructors, since their
    /// WriteSVGToString overloads take other size arguments than the one-dimensional classes.
    /// </summary>
    [Theory]
    [InlineData("Code39", "CODE-39")]
    [InlineData("Code93", "CODE93")]
    [InlineData("ITF", "12345678")]
    [InlineData("JAN8", "4901234")]
    [InlineData("JAN13", "490123456789")]
    [InlineData("UPC_A", "01234567890")]
    [InlineData("UPC_E", "0123456")]
    [InlineData("NW7", "A123456B")]
    [InlineData("GS1_DataBar_14", "0123456789012")]
    [InlineData("Matrix2of5", "0123456789")]
    [InlineData("NEC2of5", "0123456789")]
    [InlineData("DataMatrix", "Pelrira DataMatrix")]
    [InlineData("YubinCustomer", "1600023-1-2-3C")]
    public void SvgNumbersKeepTheDecimalPointInACommaCulture(string kind, string code)
    {
        // CurrentCulture belongs to the thread; it is saved here and restored in finally so later
        // tests on this thread do not format numbers with commas.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // German formats 10.5 as 10,5, so any number written with the current culture would
            // show a digit, comma, digit pattern.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            using var page = White(10, 10);
            using var canvas = new SKCanvas(page);
            // Fractional positions and sizes such as 10.5, 20.25, 333.3 and 80.5 guarantee the SVG
            // holds decimals that a comma culture would change.
            string svg = kind switch
            {
                "YubinCustomer" => new YubinCustomer().WriteSVGToString(code, 10.5f, 20.25f, 10f),
                "DataMatrix" => new DataMatrix().WriteSVGToString(code, 10.5f, 20.25f, 333.3f, 333.3f),
                _ => Make1D(kind, canvas).WriteSVGToString(code, 10.5f, 20.25f, 333.3f, 80.5f),
            };
            // The pattern also matches a comma written between two digits with no space, so the
            // SVG must not use that form as a number separator either.
            Assert.DoesNotMatch(@"\d,\d", svg);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // The leading digit of split text stands in the room left of the bars, inside the image.
    [Theory]
    [InlineData("JAN13", "490123456789")]
    [InlineData("UPC_A", "01234567890")]
    [InlineData("UPC_E", "0123456")]
    public void SvgLeadingDigitStaysInsideTheImage(string kind, string code)
    {
        // Make1D needs a canvas to construct the instance even though only the SVG string is used.
        using var page = White(10, 10);
        using var canvas = new SKCanvas(page);
        // The symbol starts at x 0, so a leading digit placed left of the bars would get a
        // negative x unless the image makes room for it.
        var svg = XDocument.Parse(Make1D(kind, canvas).WriteSVGToString(code, 0, 0, 333.3f, 80.5f));
        // Every text element is checked, not only the first; F parses the x attribute with the
        // invariant culture.
        Assert.All(svg.Descendants().Where(e => e.Name.LocalName == "text"), text => Assert.True(F(text, "x") >= 0));
    }

    [Fact]
    public void Matrix2of5WithAWhiteAdjustmentFillsTheGivenWidth()
    {
        using var bmp = White(900, 120);
        // ShiroBarChousei is set to 2, and the requested box is 600 wide starting at x 20.
        using (var canvas = new SKCanvas(bmp)) new Matrix2of5(canvas) { ShiroBarChousei = 2 }.Draw("0123456789", 20, 20, 600, 80);
        // Row 25 lies 5 pixels into the 80-tall bars, so it crosses every bar; the list holds the
        // x of each dark pixel, left to right.
        var dark = Enumerable.Range(0, bmp.Width).Where(x => bmp.GetPixel(x, 25).Red < 128).ToList();
        // A first dark pixel at 20 and a last at 619 means the bars span exactly 600 pixels, 20
        // through 20 + 600 − 1.
        Assert.Equal((20, 619), (dark.First(), dark.Last()));
    }

    /// <summary>Bars and spaces of one pixel row, from the first dark pixel to the last, as N (narrow) or W (wide).</summary>
    private static string NarrowWide(SKBitmap bmp, int y)
    {
        // runs holds the lengths of alternating dark and light runs, starting with the first dark
        // one; dark stays null until that pixel is found.
        var runs = new List<int>();
        bool? dark = null;
        for (int x = 0; x < bmp.Width; x++)
        {
            bool d = bmp.GetPixel(x, y).Red < 128;
            // The first dark pixel opens run one as a bar; light pixels before it are the quiet
            // zone and are not counted.
            if (dark == null) { if (d) { dark = true; runs.Add(1); } continue; }
            // A colour change starts a new run of length 1; otherwise the current run grows by one
            // pixel.
            if (d == dark) runs[^1]++; else { runs.Add(1); dark = d; }
        }
        // The trailing light run is the quiet zone after the last bar, not a space of the symbol,
        // so it is dropped. A row with no dark pixel leaves runs empty and Min throws.
        if (dark == false) runs.RemoveAt(runs.Count - 1);
        // The narrowest run is the unit and a run over 1.5 times it is wide: with narrow 2 and
        // wide 5 pixels, 5 > 3 gives W and 2 gives N, while a wide run of 3 would read as N.
        int narrow = runs.Min();
        return string.Concat(runs.Select(r => r > narrow * 1.5 ? 'W' : 'N'));
    }

    [Theory]
    // Start W N N N N, digits by the 2-of-5 table, stop W N N N N; one narrow gap after start and each digit.
    [InlineData("Matrix2of5", "WNNNN", "NNWWN WNNNW NWNNW WWNNN NNWNW WNWNN NWWNN NNNWW WNNWN NWNWN", "WNNNN")]
    // Start W N W, stop N W W, the same gaps.
    [InlineData("NEC2of5", "WNW", "WWNNN NNNWW NNWNW NNWWN NWNNW NWNWN NWWNN WNNNW WNNWN WNWNN", "NWW")]
    public void TwoOfFiveBarsFollowTheSymbologyTable(string kind, string start, string table, string stop)
    {
        const string code = "0123456789";
        var digits = table.Split(' ');
        // digits[c - '0'] picks each digit's entry from the space-separated table. For Matrix2of5
        // the string begins WNNNN, then N, then NNWWN for 0 and N, then WNNNW for 1 and N.
        string expected = start + "N" + string.Concat(code.Select(c => digits[c - '0'] + "N")) + stop;
        using var bmp = White(900, 120);
        // DrawDelicate gets a narrow line width of 2, so narrow and wide runs differ by whole
        // pixels.
        using (var canvas = new SKCanvas(bmp)) Make1D(kind, canvas).DrawDelicate(code, 20, 20, 2, 80);
        // Row 25 is inside the 80-tall bars, which start at y 20.
        Assert.Equal(expected, NarrowWide(bmp, 25));
    }

    [Fact]
    public void PostalCustomerBarsFollowTheSymbologyTable()
    {
        // Bars: 1 long, 2 upper, 3 lower, 4 timing. Digits, '-', then control codes CC1..CC8 (values 11..18).
        string[] bars = ["144", "114", "132", "312", "123", "141", "321", "213", "231", "411", "414",
                         "324", "342", "234", "432", "243", "423", "441", "111"];
        const string code = "1234567-1-2-3-4-5-6T";  // T (CC2 and 9) in the 20th place keeps only CC2
        // values follows the symbol's encoding of the code: '-' is 10, a digit its own value, a
        // letter two values. Here 1 to 7, then six pairs of 10 and a digit make 19 values; T gives
        // 'T' − 'A' = 19, so 11 + 19 / 10 = 12 and 19 % 10 = 9.
        var values = new List<int>();
        foreach (char c in code)
        {
            if (c == '-') values.Add(10);
            else if (char.IsDigit(c)) values.Add(c - '0');
            else values.AddRange([11 + (c - 'A') / 10, (c - 'A') % 10]);  // A..J: CC1, K..T: CC2, U..Z: CC3, then 0..9
        }
        while (values.Count < 20) values.Add(14);  // padded with CC4
        // The symbol holds exactly 20 data values: short codes are padded, long ones cut, which is
        // how the 9 after CC2 is lost.
        values = values.Take(20).ToList();
        // The check value brings the sum up to a multiple of 19. Here the values total 28 + 60 +
        // 21 + 12 = 121, 121 % 19 = 7, so check = 12; the outer % 19 turns a sum already divisible
        // by 19 into 0 instead of 19.
        int check = (19 - values.Sum() % 19) % 19;
        // 13 and 31 are the start and stop bars: 2 + 20 × 3 + 3 + 2 = 67 bars, the count Bars
        // reads by index.
        string expected = "13" + string.Concat(values.Select(v => bars[v])) + bars[check] + "31";

        // Classify sorts the filled rectangles left to right and names each by its height: the
        // tallest are long, the shortest timing, and of the rest a bar whose top equals the
        // topmost y is upper, otherwise lower, all within 0.01.
        static string Classify(XDocument svg)
        {
            var rects = svg.Descendants().Where(e => e.Name.LocalName == "rect" && (string?)e.Attribute("fill") != "none")
                .Select(e => (X: F(e, "x"), Y: F(e, "y"), H: F(e, "height"))).OrderBy(r => r.X).ToList();
            double full = rects.Max(r => r.H), timing = rects.Min(r => r.H), top = rects.Min(r => r.Y);
            return string.Concat(rects.Select(r =>
                Math.Abs(r.H - full) < 0.01 ? '1' : Math.Abs(r.H - timing) < 0.01 ? '4' : Math.Abs(r.Y - top) < 0.01 ? '2' : '3'));
        }
        // SKSvgCanvas records the canvas drawing as SVG, so the canvas path can be checked by the
        // same Classify as the WriteSVGToString output.
        using var recording = new MemoryStream();
        using (var canvas = SKSvgCanvas.Create(SKRect.Create(2000, 200), recording))
            new YubinCustomer(canvas).Draw(code, 10, 10, 10f);
        // Writing leaves the stream positioned at its end; it is rewound before XDocument reads
        // it.
        recording.Position = 0;
        Assert.Equal(expected, Classify(XDocument.Load(recording)));

        // The SVG output: the same bars, and the trial text inside its view box.
        var svg = XDocument.Parse(new YubinCustomer().WriteSVGToString(code, 0, 0, 10f));
        Assert.Equal(expected, Classify(svg));
        // The one text element's y must lie between 1 and the root's height.
        Assert.InRange(F(svg.Descendants().Single(e => e.Name.LocalName == "text"), "y"), 1, F(svg.Root!, "height"));

        // The 600 dpi image file holds the whole symbol: bars 0.6 mm wide at a 1.2 mm pitch, 3.6 mm tall.
        string path = Path.Combine(dir, "postal.png");
        // This constructor writes an image file instead of drawing on a canvas.
        new YubinCustomer(path, SKEncodedImageFormat.Png).Draw(code, 0, 0, 10f);
        using var png = SKBitmap.Decode(path);
        // Pixels at 600 dpi become millimetres by × 25.4 / 600: the 3.6 mm bars plus the 1 mm
        // margin give 4.6 mm, about 109 pixels.
        Assert.InRange(png.Height * 25.4 / 600, 4.5, 4.8);  // with the 1 mm margin under the bars
        // Reads bar i through dark(i, mm down from the top of 3.6 mm bars at point 10).
        static string Bars(Func<int, double, bool> dark) => string.Concat(Enumerable.Range(0, 67).Select(i =>
            !dark(i, 1.8) ? ' ' : dark(i, 0.3) ? (dark(i, 3.3) ? '1' : '2') : dark(i, 3.3) ? '3' : '4'));
        // Bars probes three heights: dark at 1.8 mm marks a bar, dark at both 0.3 and 3.3 mm is
        // long, top only upper, bottom only lower, neither timing. Bar i starts at i × 1.2 mm and
        // is 0.6 mm wide, so i × 1.2 + 0.3 is its centre; bar 10 lands at 12.3 mm, about pixel
        // 290. Alpha above 128 counts as dark on the file's transparent background.
        Assert.Equal(expected, Bars((i, mm) => png.GetPixel((int)((i * 1.2 + 0.3) * 600 / 25.4), (int)(mm * 600 / 25.4)).Alpha > 128));

        // Turned 90° on a 96 dpi canvas at point 25, about the bars' bottom-left corner (400, y + 9 mm) as the other classes turn.
        foreach (int y in new[] { 30, 200 })
        {
            // The 1600-pixel page holds the turned symbol, which runs about 83 unscaled mm,
            // roughly 785 pixels, below y even for y 200.
            using var page = White(1600, 1600);
            using (var canvas = new SKCanvas(page)) new YubinCustomer(canvas) { RotateAngle = 90 }.Draw(code, 400, y, 25f);
            // Point 25 is 2.5 times the point-10 size and the canvas is 96 dpi, so px ≈ 9.45
            // pixels per unscaled millimetre.
            const double px = 2.5 * 96 / 25.4;
            // After the turn a bar's top lies to the right: a depth mm down the bar maps to x =
            // 400 + (3.6 − mm) × px, and bar i lies at y + (3.6 + i × 1.2 + 0.3) × px, the 3.6
            // term being the 9 mm bar height below the pivot. Two y values check that the pivot
            // follows the given y.
            Assert.Equal(expected, Bars((i, mm) => page.GetPixel((int)(400 + (3.6 - mm) * px), (int)(y + (3.6 + i * 1.2 + 0.3) * px)).Red < 128));
        }
    }

    /// <summary>
    /// Reads a numeric attribute with the invariant culture, so 10.5 parses the same whatever the
    /// current culture; a missing attribute passes null and double.Parse throws.
    /// </summary>
    private static double F(XElement e, string name) => double.Parse((string)e.Attribute(name)!, System.Globalization.CultureInfo.InvariantCulture);

    [Theory]
    [InlineData("QRCode", "Pelrira バーコード 0123")]
    [InlineData("DataMatrix", "Pelrira DataMatrix 0123456789")]
    public void TwoDimensionalCodeDrawnOnCanvasReadsBack(string kind, string code)
    {
        // The 200 by 200 box at (50, 50) leaves a 50-pixel quiet zone on every side of the
        // 300-pixel page.
        using var bmp = White(300, 300);
        using (var canvas = new SKCanvas(bmp))
        {
            // QR takes the string with error correction H, DataMatrix the UTF-8 bytes of it; the
            // reader's UTF-8 character set turns both back into the original text.
            if (kind == "QRCode") new QRCode(canvas) { ErrorCorrect = "H" }.Draw(code, 50, 50, 200, 200);
            else new DataMatrix(canvas).Draw(Encoding.UTF8.GetBytes(code), 50, 50, 200, 200);
        }
        Assert.Equal(code, Read(bmp, kind == "QRCode" ? BarcodeFormat.QR_CODE : BarcodeFormat.DATA_MATRIX));
    }

    [Fact]
    public void CanvasDrawingRotatesAndRestoresTheCanvas()
    {
        // 400 wide and 820 tall, so the 600-long symbol turned 90 degrees fits vertically.
        using var bmp = White(400, 820);
        using var canvas = new SKCanvas(bmp);
        // The matrix is saved before drawing and compared after, so a rotation left on the canvas
        // fails the test.
        var matrix = canvas.TotalMatrix;
        new Code128(canvas) { RotateAngle = 90 }.Draw("ROTATED-128", 200, 40, 600, 120);
        Assert.Equal(matrix, canvas.TotalMatrix);
        // Turned about the bottom-left corner (200, 160): the bars lie across x 200..320, y 160..760.
        static bool Dark(SKBitmap b, int x, int y) => b.GetPixel(x, y).Red < 128;
        // The 120-tall symbol turned about (200, 160) covers x 200 to 320; column 250 must meet a
        // dark pixel somewhere in y 160 to 759.
        Assert.Contains(Enumerable.Range(160, 600), y => Dark(bmp, 250, y));
        // Columns 150 and 340 lie outside the 200 to 320 band and must stay white over the whole
        // height.
        Assert.DoesNotContain(Enumerable.Range(0, 820), y => Dark(bmp, 150, y) || Dark(bmp, 340, y));
        Assert.Equal("ROTATED-128", Read(bmp, BarcodeFormat.CODE_128));
    }

    [Theory]
    [InlineData("Code128", BarcodeFormat.CODE_128, "FILE-128")]
    [InlineData("JAN13", BarcodeFormat.EAN_13, "4901234567894")]
    [InlineData("QRCode", BarcodeFormat.QR_CODE, "FILE-QR")]
    [InlineData("DataMatrix", BarcodeFormat.DATA_MATRIX, "FILE-DM")]
    public void ImageFileAndStreamHoldTheSameReadableCode(string kind, BarcodeFormat format, string expected)
    {
        string path = Path.Combine(dir, "code.png");
        (MemoryStream Stream, string Base64) image;
        if (kind == "Code128")
        {
            // A path given to Draw overrides the constructor's.
            var barcode = new Code128(Path.Combine(dir, "unused.png"), SKEncodedImageFormat.Png);
            barcode.Draw(expected, 0, 0, 400, 100, path);
            image = (barcode.ImageStream, barcode.ImageBase64);
            // Only the path given to Draw was written; the constructor's path got no file.
            Assert.False(File.Exists(Path.Combine(dir, "unused.png")));
        }
        else if (kind == "JAN13")
        {
            // 600 dpi by default: the image is widened by the 0.5 cm left of the bars for the first digit.
            var barcode = new JAN13(path, SKEncodedImageFormat.Png);
            barcode.Draw("490123456789", 0, 0, 1200, 300);
            image = (barcode.ImageStream, barcode.ImageBase64);
        }
        else if (kind == "QRCode")
        {
            // DrawDelicate sizes the image from the module pitch in mm; a numeric encoding is a code page.
            var barcode = new QRCode(path, SKEncodedImageFormat.Png) { StringEncoding = "65001" };
            barcode.DrawDelicate(expected, 0, 0, 0.5f);
            image = (barcode.ImageStream, barcode.ImageBase64);
        }
        else
        {
            var barcode = new DataMatrix(path, SKEncodedImageFormat.Png);
            barcode.DrawDelicate(expected, 0, 0, 0.5f);
            image = (barcode.ImageStream, barcode.ImageBase64);
        }
        // The file is the reference: the stream's bytes and the decoded Base64 must match it
        // exactly, so all three outputs carry the same encoded image.
        byte[] file = File.ReadAllBytes(path);
        Assert.Equal(file, image.Stream.ToArray());
        Assert.Equal(file, Convert.FromBase64String(image.Base64));
        // The default 60-pixel margin supplies the quiet zone around the transparent image.
        using var bmp = OnWhite(file);
        Assert.Equal(expected, Read(bmp, format));
    }

    [Theory]
    [InlineData("Code128")]
    [InlineData("QRCode")]
    [InlineData("DataMatrix")]
    public void SvgFileDrawsTheSameReadableCode(string kind)
    {
        // The path has no extension, so the test also checks that .svg is appended.
        string path = Path.Combine(dir, "code");
        // Code128 is built with an empty image path; WriteSVG still writes to the path it is
        // given.
        if (kind == "Code128") new Code128("", SKEncodedImageFormat.Png).WriteSVG("SVG-128", 20, 20, 400, 100, path);
        else if (kind == "QRCode") new QRCode { StringEncoding = "65001" }.WriteSVG("SVG-QR", 20, 20, 8f, path);
        else new DataMatrix().WriteSVG("SVG-DM", 20, 20, 8f, path);
        // The ".svg" extension is added when missing.
        var svg = XDocument.Load(path + ".svg");

        // The casts truncate a fractional width or height, and the 20 extra pixels keep the right
        // and bottom edges on the page.
        using var bmp = White((int)F(svg.Root!, "width") + 20, (int)F(svg.Root!, "height") + 20);
        // Only rectangles filled exactly #000000 are painted, so bars and modules must use that
        // fill; text and other elements are left out of the re-drawn image.
        using (var canvas = new SKCanvas(bmp))
        using (var paint = new SKPaint { Color = SKColors.Black })
            foreach (var r in svg.Descendants().Where(e => e.Name.LocalName == "rect" && (string?)e.Attribute("fill") == "#000000"))
                canvas.DrawRect((float)F(r, "x"), (float)F(r, "y"), (float)F(r, "width"), (float)F(r, "height"), paint);
        var format = kind switch { "Code128" => BarcodeFormat.CODE_128, "QRCode" => BarcodeFormat.QR_CODE, _ => BarcodeFormat.DATA_MATRIX };
        Assert.Equal(kind switch { "Code128" => "SVG-128", "QRCode" => "SVG-QR", _ => "SVG-DM" }, Read(bmp, format));
    }

    [Theory]
    [InlineData("Code128", "ABCé", "errCode128BadChar", "Pelrira.BarCode.Code128 :\n使用できない文字 = 'é' ASCIIコード(0xE9) が使用されました。")]
    [InlineData("JAN13", "4901234567890", "errJAN13CheckDigit", "Pelrira.BarCode.JAN13 :\nコード末尾のチェックデジットが誤っています。")]
    public void RefusedCodeRaisesTheClassErrorWithItsFullMessage(string kind, string code, string error, string message)
    {
        using var bmp = White(100, 100);
        using var canvas = new SKCanvas(bmp);
        // ThrowsAny accepts subclasses of ApplicationException; the class is identified by its
        // type name, and the message must match in full, class prefix, newline and, for Code128,
        // the offending character with its hex code. The JAN13 input ends in 0 where 4 is correct.
        var ex = Assert.ThrowsAny<ApplicationException>(() => Make1D(kind, canvas).Draw(code, 0, 0, 400, 50));
        Assert.Equal(error, ex.GetType().Name);
        Assert.Equal(message, ex.Message);
    }

    [Fact]
    public void TrialMarksAreDrawn()
    {
        // The test needs no licence installed, since it measures the trial marks.
        Assert.False(ProductInfo.isLicensed());
        // A pixel is reddish when red is over 150, green under 200 and red exceeds green by more
        // than 60; white (255, 255, 255) fails the last rule and black fails the first.
        static bool Reddish(SKColor c) => c.Red > 150 && c.Green < 200 && c.Red - c.Green > 60;
        static int RedPixels(SKBitmap b) => Enumerable.Range(0, b.Width * b.Height).Count(i => Reddish(b.GetPixel(i % b.Width, i / b.Width)));

        using var bars = White(500, 200);
        using (var canvas = new SKCanvas(bars)) new Code39(canvas).Draw("TRIAL", 20, 20, 400, 100);
        using var qr = White(300, 300);
        using (var canvas = new SKCanvas(qr)) new QRCode(canvas).Draw("TRIAL", 50, 50, 200, 200);
        // The bar page needs over 10 reddish pixels, the QR page over 200.
        Assert.True(RedPixels(bars) > 10);
        Assert.True(RedPixels(qr) > 200);

        // The SVG outputs carry the trial text too: red in 1-D, faint red over the symbol in 2-D.
        Assert.Contains("fill=\"#ff0000\">", new Code39().WriteSVGToString("TRIAL", 0, 0, 400, 100));
        Assert.Contains("fill=\"#ff0000\" fill-opacity=\"0.3\"", new QRCode().WriteSVGToString("TRIAL", 0, 0, 200, 200));
    }
}
