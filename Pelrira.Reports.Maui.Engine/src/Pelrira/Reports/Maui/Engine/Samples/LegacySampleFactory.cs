/*
 * Builds sample print-data documents by reading JSON data and .pde layout definitions through a
 * caller-supplied loader, then adding pages and named values to them. Each public builder follows
 * the same path: Parse the data, read definitions with Definition, add pages with Page, fill them
 * with Value, and finish with PrintDataStore.Validate. The invoice and product-classification
 * builders then resolve every page and restyle the resolved layout objects. The pages they return
 * carry those styled definitions and no values. The parsed JSON is disposed when each builder
 * returns, so all reading from it happens inside that builder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;

namespace Pelrira.Reports.Maui.Engine.Samples;

public static class LegacySampleFactory
{
    /// <summary>
    /// Returns the raw bytes of a named asset. It is called for the JSON and .pde files, and also
    /// for asset names read from the advertising data and for the invoice image.
    /// </summary>
    public delegate byte[] AssetLoader(string assetName);

    public static PrintDataDocument CreateEstimate(AssetLoader load) { return CreateEstimate(load, false); }
    /// <summary>
    /// Adds two pages per invoice, in order: a header page from page1 and a detail page from page2,
    /// so 3 invoices give pages 1 through 6. Detail rows come from the Items whose "number" matches
    /// the invoice.
    /// </summary>
    public static PrintDataDocument CreateEstimate(AssetLoader load, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(load);
        using var data = Parse(load("EstimateData.json"));
        var page1 = Definition(load("A3EstimatePage1.pde"), preserveArtText);
        var page2 = Definition(load("A3EstimatePage2.pde"), preserveArtText);
        var invoices = Data(data, "Invoices");
        // Materialised once because it is filtered again for every invoice.
        var items = Data(data, "Items").ToArray();
        var result = new PrintDataDocument { Definition = page1 };

        foreach (var invoice in invoices)
        {
            string number = Text(invoice, "number");
            var estimate = Page(result, page1);
            Value(estimate, "DRgetInvoiceNumber", Text(invoice, "DRgetInvoiceNumber"));
            Value(estimate, "DRgetTitle", Text(invoice, "DRgetTitle"));
            var marks = Page(result, page2);
            Value(marks, "number", number);
            Value(marks, "DRgetInvoiceNumber", Text(invoice, "DRgetInvoiceNumber"));
            Value(marks, "DRgetTitle", Text(invoice, "DRgetTitle"));
            // The stored number is an OLE Automation date, that is, a count of days as a double.
            // It is shown as a short date in ja-JP format, whatever the machine culture.
            Value(marks, "DRgetInvoiceDate", DateTime.FromOADate(Number(invoice, "DRgetInvoiceDate")).ToString("d", CultureInfo.GetCultureInfo("ja-JP")));
            // "#,##0" adds group separators and drops decimals, so an endPage of 1234 becomes
            // "下段／1,234".
            Value(marks, "DRgetDownDown", "下段／" + Number(invoice, "endPage").ToString("#,##0"));
            Value(marks, "DRgetPage", Number(invoice, "DRgetPage").ToString("#,##0"));
            Value(marks, "DRgetEndPage", Number(invoice, "endPage").ToString("#,##0"));
            string[] columns = new[] { "No", "ProductCod", "RyacCord", "RyacName", "StdCostUam", "Qty", "CostAmt", "ProductArea", "PreArea", "TotalCostAmt", "Con1", "Con2" };
            // Writes null values into rows 0–6 of each of the 12 named columns before any item
            // rows are added.
            for (int i = 0; i < 7; i++)
            {
                foreach (string column in columns)
                {
                    Value(marks, column, null, i);
                }
            }
            int row = 0;
            // Row indices start at 0 and advance after the fifth field, so each matching item
            // fills one row across ct, UN, ch, num and num2. With no matching items, no such rows
            // are added.
            foreach (var item in items.Where(i => Text(i, "number") == number))
            {
                Value(marks, "ct", Text(item, "ct"), row);
                Value(marks, "UN", Text(item, "UN"), row);
                Value(marks, "ch", Number(item, "ch").ToString("0"), row);
                Value(marks, "num", Number(item, "num").ToString("#,##0"), row);
                Value(marks, "num2", Number(item, "num2").ToString("#,##0"), row++);
            }
        }
        return PrintDataStore.Validate(result, preserveArtText);
    }

    public static PrintDataDocument CreatePostalList(AssetLoader load, DateTime? generatedAt = null) { return CreatePostalList(load, false, generatedAt); }
    /// <summary>
    /// Splits Items into pages of 32. Pages 1–5 use the first definition and later pages use the
    /// continuation definition. For example, 200 items give 7 pages: pages 6 and 7 are
    /// continuations, and page 7 holds 8 items. With no items, no pages are added.
    /// </summary>
    public static PrintDataDocument CreatePostalList(AssetLoader load, bool preserveArtText, DateTime? generatedAt = null)
    {
        ArgumentNullException.ThrowIfNull(load);
        using var data = Parse(load("PostalListData.json"));
        var page = Definition(load("A4PostalListPage1.pde"), preserveArtText);
        var continuation = Definition(load("A4PostalListPage2.pde"), preserveArtText);
        var items = Data(data, "Items").ToArray();
        var result = new PrintDataDocument { Definition = page };
        // Computed once, so every page shows the same timestamp, formatted in the current culture.
        string today = (generatedAt ?? DateTime.Now).ToString(CultureInfo.CurrentCulture);
        for (int offset = 0; offset < items.Length; offset += 32)
        {
            // Page numbers are 1-based and come from the page count, because this loop is the only
            // place pages are added.
            int number = result.Pages.Count + 1;
            var definition = number < 6 ? page : continuation;
            var output = Page(result, definition);
            Value(output, "DRgetGeneratedAt", today);
            Value(output, "DRgetPageNo", "連続PageNO " + number.ToString());
            var pageItems = items.Skip(offset).Take(32).ToArray();
            if (number < 6 && pageItems.Length > 0)
            {
                // The barcode text comes from the first item on the page only. The number and the
                // name are separated by a space, but the unit is appended directly after the name.
                Value(output, "DRsendData", Text(pageItems[0], "DRDestNum") + " " + Text(pageItems[0], "DRDestName") + Text(pageItems[0], "DRDestUnit"), "DynamicBarcode");
            }
            for (int row = 0; row < pageItems.Length; row++)
            {
                var item = pageItems[row];
                Value(output, "DRDestNum", Text(item, "DRDestNum"), row);
                Value(output, "DRDestName", Text(item, "DRDestName"), row);
                Value(output, "DRDestUnit", Text(item, "DRDestUnit"), row);
                Value(output, "DR_AlternateNum", null, row);
                // On continuation pages, each completed pair of rows adds one DR_restheight entry
                // at index row/2. Rows 1, 3 and 5 give indices 0, 1 and 2, and a trailing odd row
                // gives none, so 7 rows produce 3 entries.
                if (number > 5 && (row + 1) % 2 == 0) { Value(output, "DR_restheight", null, row / 2); }
            }
        }
        return PrintDataStore.Validate(result, preserveArtText);
    }

    public static PrintDataDocument CreateDesignChange(AssetLoader load, bool secondDesign, DateTime? generatedAt = null) { return CreateDesignChange(load, secondDesign, false, generatedAt); }
    /// <summary>
    /// Builds the postal list, then points the document and every page at one chosen definition.
    /// With secondDesign, barcode values are removed and pages without DR_restheight get one null
    /// entry per repeat of that object. Otherwise, all DR_restheight values are removed. A null
    /// loader is rejected by CreatePostalList before the extra load here.
    /// </summary>
    public static PrintDataDocument CreateDesignChange(AssetLoader load, bool secondDesign, bool preserveArtText, DateTime? generatedAt = null)
    {
        var result = CreatePostalList(load, preserveArtText, generatedAt);
        var page = Definition(load(secondDesign ? "A4PostalListPage2.pde" : "A4PostalListPage1.pde"), preserveArtText);
        result.Definition = page;
        foreach (var target in result.Pages)
        {
            target.Definition = page;
            if (secondDesign)
            {
                target.Values.RemoveAll(v => v.Name == "DRsendData");
                if (!target.Values.Any(v => v.Name == "DR_restheight"))
                {
                    // Uses the RepeatCount of the first DR_restheight object in the chosen
                    // definition, or 0 if there is none, in which case nothing is added.
                    int repeat = page.Objects.FirstOrDefault(o => o.Name == "DR_restheight")?.RepeatCount ?? 0;
                    for (int row = 0; row < repeat; row++) { Value(target, "DR_restheight", null, row); }
                }
            }
            else { target.Values.RemoveAll(v => v.Name == "DR_restheight"); }
        }
        return PrintDataStore.Validate(result, preserveArtText);
    }

    public static PrintDataDocument CreateAdvertising(AssetLoader load) { return CreateAdvertising(load, false); }
    /// <summary>
    /// Adds one page per item. DR_latitude takes the DRpictName1 text as a barcode, and DRsendData
    /// joins DGpictName and DRpictName with a space.
    /// </summary>
    public static PrintDataDocument CreateAdvertising(AssetLoader load, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(load);
        using var json = Parse(load("AdvertisingData.json"));
        var definition = Definition(load("A4Advertising.pde"), preserveArtText);
        var result = new PrintDataDocument { Definition = definition };
        foreach (var item in Data(json, "Items"))
        {
            var page = Page(result, definition);
            Value(page, "DGpictName", Text(item, "DGpictName"));
            Value(page, "DRpictName", Text(item, "DRpictName"));
            Value(page, "DRpictName1", Text(item, "DRpictName1"));
            Value(page, "DR_latitude", Text(item, "DRpictName1"), "DynamicBarcode");
            Value(page, "DRpictName2", Text(item, "DRpictName2"));
            Value(page, "DRpictName3", Text(item, "DRpictName3"));
            Value(page, "DRBianryData", Text(item, "DRBianryData"));
            // The data value is itself an asset name passed back to the loader. The returned bytes
            // are stored as Base64 in an ExtraFields value.
            Value(page, "DRBianryData1", Convert.ToBase64String(load(Text(item, "DRBianryData1"))), "ExtraFields");
            Value(page, "DRBianryData2", Convert.ToBase64String(load(Text(item, "DRBianryData2"))), "ExtraFields");
            Value(page, "DRsendData", Text(item, "DGpictName") + " " + Text(item, "DRpictName"), "DynamicBarcode");
        }
        return PrintDataStore.Validate(result, preserveArtText);
    }

    public static PrintDataDocument CreateInvoice(AssetLoader load) { return CreateInvoice(load, false); }
    /// <summary>
    /// Reworks the layout before filling it, then resolves each page and applies styling to the
    /// resolved objects.
    /// </summary>
    public static PrintDataDocument CreateInvoice(AssetLoader load, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(load);
        using var data = Parse(load("InvoiceData.json"));
        var invoice = Definition(load("GS1InvoicePDE.pde"), preserveArtText);
        double[] horizontal = { 10, 43, 125, 143, 171 };
        double[] width = { 33, 82, 18, 28, 29 };
        for (int column = 0; column < horizontal.Length; column++)
        {
            // Single throws unless the definition holds exactly one object with each name
            // ProductCod1 to ProductCod5.
            var product = invoice.Objects.Single(item => item.Name == "ProductCod" + (column + 1));
            product.X = horizontal[column];
            product.Width = width[column];
            // Column 0 is centred, column 1 is right-aligned, and columns 2–4 are left-aligned.
            product.HorizontalAlignment = column < 2 ? column == 0 ? ReportHorizontalAlignment.Center : ReportHorizontalAlignment.Right : ReportHorizontalAlignment.Left;
        }
        var attention = invoice.Objects.Single(item => item.Name == "ProductCod");
        attention.Visible = false;
        // Each X is paired with its index, giving ProductCod0 to ProductCod5. The X values are the
        // column edges: 10+33=43, 43+82=125, 125+18=143, 143+28=171 and 171+29=200. The names
        // ProductCod1 to ProductCod5 then match both a repositioned column and a clone.
        foreach (var spec in new[] { 10d, 43d, 125d, 143d, 171d, 200d }.Select((x, i) => (x, i)))
        {
            var clone = attention.Clone(false);
            clone.Name = "ProductCod" + spec.Item2;
            clone.X = spec.Item1;
            clone.Width = 0;
            clone.RepeatCount = 1;
            clone.Visible = true;
            invoice.Objects.Add(clone);
        }
        var result = new PrintDataDocument { Definition = invoice };
        var items = Data(data, "Items").ToArray();
        // Adds one page per invoice. Item lines are matched on "invoiceNumber".
        foreach (var invoiceItem in Data(data, "Invoices"))
        {
            string number = Text(invoiceItem, "invoiceNumber");

            var page = Page(result, invoice);
            Value(page, "ObjectNum", number);
            Value(page, "DocType", Text(invoiceItem, "DRgetInvoiceNumber"));
            // Uses the current time and culture, not a caller-supplied time.
            Value(page, "PrintTime", DateTime.Now.ToString("d"));
            Value(page, "ProductCod", Convert.ToBase64String(load("StarMA.jpg")), "ExtraFields");
            for (int index = 0; index < 5; index++)
            {
                // Row 0 of the five columns receives the literal field names "ct", "UN", "ch",
                // "num" and "num2". Item rows therefore start at index 1.
                Value(page, "ProductCod" + (index + 1), new[] { "ct", "UN", "ch", "num", "num2" }[index], 0);
            }
            long subtotal = 0;
            int rowNumber = 1;
            foreach (var invoiceLine in items.Where(row => Text(row, "invoiceNumber") == number))
            {
                // The casts truncate toward zero, so 2.7 becomes 2. The product is computed in
                // long.
                long quantity = (long)Number(invoiceLine, "ch");
                long unitPrice = (long)Number(invoiceLine, "num");
                long rowTotal = quantity * unitPrice;
                Value(page, "xxxx", Text(invoiceLine, "ct"), rowNumber);
                Value(page, "x1", Text(invoiceLine, "UN"), rowNumber);
                Value(page, "x", quantity.ToString(), rowNumber);
                Value(page, "cosNum", unitPrice.ToString("#,##0"), rowNumber);
                Value(page, "Num1", rowTotal.ToString("#,##0"), rowNumber++);
                subtotal += rowTotal;
            }

            // The 5% tax is truncated: a subtotal of 1999 gives 99.95, stored as 99. Subtotal, tax
            // and total always go to rows 11, 12 and 13.
            long tax = (long)(subtotal * 0.05);
            Value(page, "cosNum", "小　計", 11);
            Value(page, "Num1", subtotal.ToString("#,##0"), 11);
            Value(page, "cosNum", "税　金(5%)", 12);
            Value(page, "Num1", tax.ToString("#,##0"), 12);
            Value(page, "cosNum", "合　計", 13);
            Value(page, "Num1", (subtotal + tax).ToString("#,##0"), 13);
            Value(page, "NumTatal", (subtotal + tax).ToString("#,##0"));

            // Null values for 15 Graphic_Line repeats and 14 GraphicBox248 repeats.
            for (int index = 0; index < 15; index++) { Value(page, "Graphic_Line", null, index); }
            for (int index = 0; index < 14; index++) { Value(page, "GraphicBox248", null, index); }
        }

        var staticGab = new PrintDataDocument();
        // Each page resolves to its own document. Any diagnostic aborts the whole build with the
        // messages joined by "; ".
        foreach (var resolved in PrintDataStore.Resolve(result))
        {
            if (resolved.Diagnostics.Count != 0) { throw new InvalidDataException(string.Join("; ", resolved.Diagnostics)); }
            var def = resolved.Document;
            for (int columnIndex = 0; columnIndex < 5; columnIndex++)
            {
                // After resolution, the objects of one column are ordered top to bottom. The first
                // is styled as a bold, centred header, and the rest use 12 pt with the column's
                // alignment.
                var cells = def.Objects.Where(item => item.Name == "ProductCod" + (columnIndex + 1))
                    .OrderBy(item => item.Y).ToArray();
                for (int rowIndex = 0; rowIndex < cells.Length; rowIndex++)
                {
                    cells[rowIndex].FontBold = rowIndex == 0;
                    cells[rowIndex].FontSizePt = rowIndex == 0 ? cells[rowIndex].FontSizePt : 12;
                    cells[rowIndex].HorizontalAlignment = rowIndex == 0
                        ? ReportHorizontalAlignment.Center
                        : columnIndex == 0 ? ReportHorizontalAlignment.Center : columnIndex == 1 ? ReportHorizontalAlignment.Right : ReportHorizontalAlignment.Left;
                }
                if (columnIndex == 3)
                {
                    // Only ProductCod4 is checked here. Its cells whose resolved text is one of
                    // the three total labels become bold, 16 pt and centred.
                    foreach (var total in cells.Where(item => item.Text is "小　計" or "税　金(5%)" or "合　計"))
                    {
                        total.FontBold = true;
                        total.FontSizePt = 16;
                        total.HorizontalAlignment = ReportHorizontalAlignment.Center;
                    }
                }
            }
            // The first box is left as it is. Odd positions get LightGray and even positions
            // White, except the last three, which get Aqua. With 14 boxes, boxes 1–10 alternate
            // and boxes 11–13 are Aqua.
            var rules = def.Objects.Where(item => item.Name == "GraphicBox248").OrderBy(item => item.Y).ToArray();
            for (int i = 1; i < rules.Length; i++)
            {
                rules[i].FillColor = i < rules.Length - 3 ? (i % 2 == 1 ? "LightGray" : "White") : "Aqua";
                rules[i].FillEnabled = true;
                rules[i].FillStyle = ReportFillStyle.Opaque;
            }
            var bodyLines = def.Objects.Where(item => item.Name == "Graphic_Line").OrderBy(item => item.Y).ToArray();
            // Each guard keeps its index in range: the first and last lines get thin strokes, and
            // the second and fourth-from-last lines become double lines.
            if (bodyLines.Length > 0) { bodyLines[0].StrokeWidth = 0.5; bodyLines[^1].StrokeWidth = 0.5; }
            if (bodyLines.Length > 1) { bodyLines[1].LineType = ReportLineType.Double; }
            if (bodyLines.Length > 3) { bodyLines[^4].LineType = ReportLineType.Double; }
            foreach (var border in def.Objects.Where(item => item.Name is "GraphicBox242" or "GraphicBox247")) { border.StrokeWidth = 0.5; }
            // The new page keeps only the styled resolved definition; the values were consumed by
            // resolution.
            staticGab.Pages.Add(new PrintDataPage { Index = resolved.Index, Definition = def });
        }
        // Requires at least one invoice; with none, Pages[0] throws.
        staticGab.Definition = staticGab.Pages[0].Definition.Clone();
        return PrintDataStore.Validate(staticGab, preserveArtText);
    }

    public static PrintDataDocument CreateProductClassification(AssetLoader load) { return CreateProductClassification(load, false); }
    /// <summary>
    /// Groups lines by major code, then by minor code, into a flat row list. A name appears only on
    /// the first row of its group, a "D" total row follows each minor group, and a "C" total row
    /// follows each major group.
    /// </summary>
    public static PrintDataDocument CreateProductClassification(AssetLoader load, bool preserveArtText)
    {
        ArgumentNullException.ThrowIfNull(load);
        using var data = Parse(load("ProductClassificationData.json"));
        var definition = Definition(load("A4ProductClassification.pde"), preserveArtText);
        // ToDictionary throws on duplicate codes. A line whose code is missing from these tables
        // makes a later lookup throw.
        var big = Data(data, "Big").ToDictionary(key => Text(key, "daikaikei"), key => Text(key, "daikaikeiName"));
        var mid = Data(data, "Mid").ToDictionary(key => (Text(key, "daikaikei"), Text(key, "chukaikei")), key => Text(key, "chukaikeiName"));
        // Sorting first makes each group contiguous, so GroupBy yields each code once, in sorted
        // order.
        var codes = Data(data, "Lines").OrderBy(row => Text(row, "daikaikei")).ThenBy(row => Text(row, "chukaikei")).ToArray();
        var rows = new List<(string Big,string Mid,string Code,string Name,string PageTotal)>();
        foreach (var bigGroup in codes.GroupBy(row => Text(row, "daikaikei")))
        {
            bool bigFirst = true;
            foreach (var midGroup in bigGroup.GroupBy(row => Text(row, "chukaikei")))
            {
                bool midFirst = true;
                foreach (var row in midGroup)
                {
                    // For example, major A with minor 1 (2 lines) and minor 2 (1 line) gives: A/1
                    // name, a blank row, D "1 件", the 2 name, D "1 件", then C "3 件". Counts
                    // include item lines only.
                    rows.Add((bigFirst ? big[bigGroup.Key] : string.Empty,
                        midFirst ? mid[(bigGroup.Key, midGroup.Key)] : string.Empty,
                        Text(row, "ct"), Text(row, "UN"), "E"));
                    bigFirst = false;
                    midFirst = false;
                }
                rows.Add((string.Empty, "中間計" + mid[(bigGroup.Key, midGroup.Key)] + " 計", $"{midGroup.Count()} 件", string.Empty, "D"));
            }
            rows.Add((string.Empty, "大合計" + big[bigGroup.Key] + " 計", $"{bigGroup.Count()} 件", string.Empty, "C"));
        }
        var result = new PrintDataDocument { Definition = definition };
        // Each page holds 20 rows, and the total rows count toward those 20.
        for (int offset = 0; offset < rows.Count; offset += 20)
        {
            var output = Page(result, definition);
            var pageRows = rows.Skip(offset).Take(20).ToArray();
            for (int row = 0; row < pageRows.Length; row++)
            {
                Value(output, "Daikaikei", pageRows[row].Big, row);
                Value(output, "Chukaikei", pageRows[row].Mid, row);
                Value(output, "ct", pageRows[row].Code, row);
                Value(output, "UN", pageRows[row].Name, row);
                // Null values for the four shading columns on every row that carries data.
                foreach (string unused in new[] { "PgCol1", "PgCol41", "PgCol2", "PgCol42" }) { Value(output, unused, null, row); }
            }
        }
        var result2 = new PrintDataDocument();
        for (int pageIndex = 0; pageIndex < result.Pages.Count; pageIndex++)
        {
            // Each page is resolved on its own. Its rows are found again with the same offset,
            // pageIndex*20, so the fills line up with what was written to that page.
            var single = new PrintDataDocument { Definition = definition, Pages = new List<PrintDataPage> { result.Pages[pageIndex] } };
            var resolved = PrintDataStore.Resolve(single).Single();
            if (resolved.Diagnostics.Count != 0) { throw new InvalidDataException(string.Join("; ", resolved.Diagnostics)); }
            var rowsOnPage = rows.Skip(pageIndex * 20).Take(20).ToArray();
            for (int row = 0; row < rowsOnPage.Length; row++)
            {
                // "D" rows are shaded Blue, "C" rows Aqua, and item rows are skipped.
                string? fill = rowsOnPage[row].PageTotal == "D" ? "Blue" : rowsOnPage[row].PageTotal == "C" ? "Aqua" : null;
                if (fill == null) { continue; }
                foreach (string n in new[] { "PgCol1", "PgCol41", "PgCol2", "PgCol42" })
                {
                    // Takes the row-th object of that name from top to bottom. ElementAt throws if
                    // the resolved page has fewer repeats than rows.
                    var o = resolved.Document.Objects.Where(item => item.Name == n).OrderBy(item => item.Y).ElementAt(row);
                    o.FillColor = fill; o.FillEnabled = true; o.FillStyle = ReportFillStyle.Opaque;
                }
            }
            result2.Pages.Add(new PrintDataPage { Index = resolved.Index, Definition = resolved.Document });
        }
        result2.Definition = result2.Pages[0].Definition.Clone();
        return PrintDataStore.Validate(result2, preserveArtText);
    }

    private static System.Text.Json.JsonDocument Parse(byte[] data)
    {
        return System.Text.Json.JsonDocument.Parse(data);
    }

    private static IEnumerable<System.Text.Json.JsonElement> Data(System.Text.Json.JsonDocument document, string table)
    {
        // Expects a root object with a "Data" object holding the named array. GetProperty throws
        // if a name is missing, and EnumerateArray throws if the value is not an array.
        return document.RootElement.GetProperty("Data").GetProperty(table).EnumerateArray();
    }

    private static string Text(System.Text.Json.JsonElement element, string name)
    {
        // String values are returned without quotes, and a JSON null string becomes empty. Other
        // kinds use JsonElement.ToString, so a number keeps its JSON text. A missing property
        // throws.
        return element.GetProperty(name).ValueKind == System.Text.Json.JsonValueKind.String ? element.GetProperty(name).GetString() ?? string.Empty : element.GetProperty(name).ToString();
    }

    private static double Number(System.Text.Json.JsonElement element, string name)
    {
        var property = element.GetProperty(name);
        // Numeric strings are parsed with the invariant culture, so "12.5" reads as 12.5 on any
        // machine. A JSON null gives 0, and other kinds, such as booleans, throw.
        return property.ValueKind == System.Text.Json.JsonValueKind.Number
            ? property.GetDouble()
            : double.Parse(property.GetString() ?? "0", CultureInfo.InvariantCulture);
    }

    private static ReportDocument Definition(byte[] data, bool preserveArtText)
    {
        // The stream wraps the asset bytes read-only and is disposed once the definition has been
        // read.
        using var stream = new MemoryStream(data, false);
        return PrintDefineXmlReader.Read(ReportsXmlDocument.Load(stream).Document, preserveArtText);
    }

    private static PrintDataPage Page(PrintDataDocument document, ReportDocument definition)
    {
        // Indices are 1-based, taken from the page count just before the page is added.
        var page = new PrintDataPage { Index = document.Pages.Count + 1, Definition = definition };
        document.Pages.Add(page);
        return page;
    }

    /// <summary>
    /// Used for unindexed values. A string fourth argument selects the value type, and DynamicText
    /// is the default.
    /// </summary>
    private static void Value(PrintDataPage page, string name, string? value, string type = "DynamicText")
    {
        page.Values.Add(new PrintDataValue { Name = name, Type = type, Value = value });
    }

    private static void Value(PrintDataPage page, string name, string? value, int index)
    {
        // Indexed values always use column 0 and put the row in IndexY.
        page.Values.Add(new PrintDataValue { Name = name, Type = "DynamicText", IndexX = 0, IndexY = index, Value = value });
    }
}
