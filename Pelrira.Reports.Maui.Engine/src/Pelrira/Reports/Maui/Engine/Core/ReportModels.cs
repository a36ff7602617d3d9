namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>
/// Each paper size has separate portrait and landscape entries, so orientation is part of the
/// value; Custom needs explicit dimensions. The Letter entries follow it so that the numbers
/// stored for the older kinds keep their meaning.
/// </summary>
public enum PaperKind
{
    PostcardPortrait,
    PostcardLandscape,
    A5Portrait,
    A5Landscape,
    B5Portrait,
    B5Landscape,
    A4Portrait,
    A4Landscape,
    B4Portrait,
    B4Landscape,
    A3Portrait,
    A3Landscape,
    Custom,
    LetterPortrait,
    LetterLandscape
}

public enum ReportObjectKind
{
    Text,
    Line,
    Rectangle,
    Ellipse,
    Image,
    Barcode,
    ArtText,
    RichText
}

/// <summary>
/// Member order fixes the numeric codes, so insert new kinds only at the end if values are stored
/// as numbers.
/// </summary>
public enum BarcodeKind
{
    JAN13,
    JAN8,
    UPC_A,
    UPC_E,
    ITF,
    Matrix2of5,
    NEC2of5,
    NW7,
    Code39,
    Code93,
    Code128,
    UCCEAN128,
    GS1_128,
    PostalCustomer,
    QRCode,
    DataMatrix,
    Pdf417,
    Convenience,
    DataBarOmnidirectional,
    DataBarStacked,
    DataBarStackedOmnidirectional,
    DataBarLimited,
    DataBarExpanded,
    DataBarExpandedStacked
}
