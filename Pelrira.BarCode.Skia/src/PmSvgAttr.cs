/*
 * Defines a fixed set of attribute keys, each a PmSvgAttr object wrapping one string that Name
 * returns. The constructor is private and the class is not partial, so the static readonly fields
 * below are the only instances. They are built once when the type initializes and never change
 * after that. Some keys use standard SVG attribute names and others use custom names. A few fields
 * share the same string, so two distinct keys can have an equal Name.
 */
using System;

namespace Pelrira.BarCode.Skia;

/// <summary>
/// SVG属性
/// </summary>
internal class PmSvgAttr
{
    /// <summary>
    /// Set only by the constructor and never reassigned in this class, so each key's Name stays
    /// constant for the life of the process.
    /// </summary>
    private String name_;
    internal String Name
    {
        get
        {
            return (name_);
        }
    }

    /// <summary>
    /// Private, so other code cannot make new keys; it must use the static fields, which keeps the
    /// set closed and lets those fields be compared by reference.
    /// </summary>
    private PmSvgAttr(string name)
    {
        name_ = name;
    }

    /// <summary>
    /// Lowercase strings such as "id", "x1", "stroke" and "fill" match standard SVG attribute
    /// names. Capitalized ones such as "Density" or "QrVersion" are not SVG attributes. Every
    /// string is stored exactly as written, case included.
    /// </summary>
    internal static readonly PmSvgAttr ObjectName = new PmSvgAttr("id");
    /// <summary>
    /// SizeW and Width both hold "width", and SizeH and Height both hold "height". They are
    /// separate objects, so a reference comparison tells them apart but a comparison of Name does
    /// not.
    /// </summary>
    internal static readonly PmSvgAttr SizeW = new PmSvgAttr("width");
    internal static readonly PmSvgAttr SizeH = new PmSvgAttr("height");
    internal static readonly PmSvgAttr StartX = new PmSvgAttr("x1");
    internal static readonly PmSvgAttr StartY = new PmSvgAttr("y1");
    internal static readonly PmSvgAttr EndX = new PmSvgAttr("x2");
    internal static readonly PmSvgAttr EndY = new PmSvgAttr("y2");
    internal static readonly PmSvgAttr Color = new PmSvgAttr("stroke");
    /// <summary>
    /// Shares the "stroke" prefix with Color and LineWidth, but the strings differ, so a Name
    /// lookup by exact match does not confuse them.
    /// </summary>
    internal static readonly PmSvgAttr Style = new PmSvgAttr("stroke-dasharray");
    internal static readonly PmSvgAttr X = new PmSvgAttr("x");
    internal static readonly PmSvgAttr CX = new PmSvgAttr("cx");
    internal static readonly PmSvgAttr Y = new PmSvgAttr("y");
    internal static readonly PmSvgAttr CY = new PmSvgAttr("cy");
    internal static readonly PmSvgAttr Width = new PmSvgAttr("width");
    internal static readonly PmSvgAttr LineWidth = new PmSvgAttr("stroke-width");
    internal static readonly PmSvgAttr Height = new PmSvgAttr("height");
    /// <summary>
    /// The key is named Angle but writes the "transform" attribute name.
    /// </summary>
    internal static readonly PmSvgAttr Angle = new PmSvgAttr("transform");
    /// <summary>
    /// BackColor and PaintColor both map to "fill". Code that turns a Name back into a key by
    /// string cannot tell which of the two was meant.
    /// </summary>
    internal static readonly PmSvgAttr BackColor = new PmSvgAttr("fill");
    internal static readonly PmSvgAttr PaintColor = new PmSvgAttr("fill");
    internal static readonly PmSvgAttr Density = new PmSvgAttr("Density");
    internal static readonly PmSvgAttr Text = new PmSvgAttr("text");
    internal static readonly PmSvgAttr Elastic = new PmSvgAttr("Elastic");
    internal static readonly PmSvgAttr OutLineWidth = new PmSvgAttr("OutLineWidth");
    internal static readonly PmSvgAttr OutLineColor = new PmSvgAttr("OutLineColor");
    internal static readonly PmSvgAttr Align = new PmSvgAttr("text-anchor");
    internal static readonly PmSvgAttr Reverse = new PmSvgAttr("Reverse");
    /// <summary>
    /// R is uppercase while RX and RY are lowercase. Since the strings are case-sensitive, "R" and
    /// "r" are different names.
    /// </summary>
    internal static readonly PmSvgAttr R = new PmSvgAttr("R");
    internal static readonly PmSvgAttr RX = new PmSvgAttr("rx");
    internal static readonly PmSvgAttr RY = new PmSvgAttr("ry");
    internal static readonly PmSvgAttr TL = new PmSvgAttr("TL");
    internal static readonly PmSvgAttr TR = new PmSvgAttr("TR");
    internal static readonly PmSvgAttr BL = new PmSvgAttr("BL");
    internal static readonly PmSvgAttr BR = new PmSvgAttr("BR");
    internal static readonly PmSvgAttr Thick = new PmSvgAttr("Thick");
    internal static readonly PmSvgAttr Kind = new PmSvgAttr("Kind");
    internal static readonly PmSvgAttr Code = new PmSvgAttr("Code");
    internal static readonly PmSvgAttr Soeji = new PmSvgAttr("Soeji");
    internal static readonly PmSvgAttr Kintou = new PmSvgAttr("Kintou");
    internal static readonly PmSvgAttr StartStop = new PmSvgAttr("StartStop");
    internal static readonly PmSvgAttr CodeSetABC = new PmSvgAttr("CodeSetABC");
    internal static readonly PmSvgAttr Point = new PmSvgAttr("Point");
    internal static readonly PmSvgAttr QrVersion = new PmSvgAttr("QrVersion");
    internal static readonly PmSvgAttr QrErrCorrect = new PmSvgAttr("QrErrCorrect");
    internal static readonly PmSvgAttr StringEncoding = new PmSvgAttr("StringEncoding");
    internal static readonly PmSvgAttr PDF417_SizeKind = new PmSvgAttr("PDF417_SizeKind");
    internal static readonly PmSvgAttr PDF417_CodeRows = new PmSvgAttr("PDF417_CodeRows");
    internal static readonly PmSvgAttr PDF417_CodeColumns = new PmSvgAttr("PDF417_CodeColumns");
    internal static readonly PmSvgAttr PDF417_ErrorLevel = new PmSvgAttr("PDF417_ErrorLevel");
    internal static readonly PmSvgAttr PDF417_UseAutoErrorLevel = new PmSvgAttr("PDF417_UseAutoErrorLevel");
    internal static readonly PmSvgAttr PDF417_AspectRatio = new PmSvgAttr("PDF417_AspectRatio");
    internal static readonly PmSvgAttr DataMatrix_CodeSize = new PmSvgAttr("DataMatrix_CodeSize");
    internal static readonly PmSvgAttr ImageSizeType = new PmSvgAttr("ImageSizeType");
    internal static readonly PmSvgAttr Agree = new PmSvgAttr("Agree");
    internal static readonly PmSvgAttr IntervalX = new PmSvgAttr("IntervalX");
    internal static readonly PmSvgAttr IntervalY = new PmSvgAttr("IntervalY");
    /// <summary>
    /// Italic and Bold map to the standard SVG "font-style" and "font-weight", while FontBold
    /// further down uses its own custom "FontBold" name, so the two bold keys never share a Name.
    /// </summary>
    internal static readonly PmSvgAttr Italic = new PmSvgAttr("font-style");
    internal static readonly PmSvgAttr Bold = new PmSvgAttr("font-weight");
    /// <summary>
    /// Underline and Strikeout (below) both map to "text-decoration". As with the "fill" and
    /// "width" pairs, they are distinct instances with equal names.
    /// </summary>
    internal static readonly PmSvgAttr Underline = new PmSvgAttr("text-decoration");
    internal static readonly PmSvgAttr FontName = new PmSvgAttr("font-family");
    internal static readonly PmSvgAttr FontSize = new PmSvgAttr("font-size");
    internal static readonly PmSvgAttr Strikeout = new PmSvgAttr("text-decoration");
    internal static readonly PmSvgAttr Unit = new PmSvgAttr("Unit");
    internal static readonly PmSvgAttr Index = new PmSvgAttr("Index");
    internal static readonly PmSvgAttr AttrName = new PmSvgAttr("AttrName");
    internal static readonly PmSvgAttr Pos = new PmSvgAttr("Pos");
    internal static readonly PmSvgAttr Pattern = new PmSvgAttr("Pattern");
    internal static readonly PmSvgAttr FontAttr = new PmSvgAttr("FontAttr");
    internal static readonly PmSvgAttr LineAttr = new PmSvgAttr("LineAttr");
    internal static readonly PmSvgAttr HatchAttr = new PmSvgAttr("HatchAttr");
    internal static readonly PmSvgAttr Drawing = new PmSvgAttr("Drawing");
    internal static readonly PmSvgAttr Repeat = new PmSvgAttr("Repeat");
    internal static readonly PmSvgAttr ShearX = new PmSvgAttr("ShearX");
    internal static readonly PmSvgAttr ShearY = new PmSvgAttr("ShearY");
    internal static readonly PmSvgAttr ShearStretch = new PmSvgAttr("ShearStretch");
    internal static readonly PmSvgAttr RevText = new PmSvgAttr("RevText");
    internal static readonly PmSvgAttr WriteVertically = new PmSvgAttr("WriteVertically");
    internal static readonly PmSvgAttr FontBold = new PmSvgAttr("FontBold");
    internal static readonly PmSvgAttr DelimiterProcess = new PmSvgAttr("DelimiterProcess");
    internal static readonly PmSvgAttr DelimiterString = new PmSvgAttr("DelimiterString");
    /// <summary>
    /// DelimiterPileRatef and DelimiterPileRater differ only in their last letter, in both the
    /// field name and the string.
    /// </summary>
    internal static readonly PmSvgAttr DelimiterPileRatef = new PmSvgAttr("DelimiterPileRatef");
    internal static readonly PmSvgAttr DelimiterPileRater = new PmSvgAttr("DelimiterPileRater");
    internal static readonly PmSvgAttr PileRate = new PmSvgAttr("PileRate");
    internal static readonly PmSvgAttr PileOrderLeftFront = new PmSvgAttr("PileOrderLeftFront");
    internal static readonly PmSvgAttr ProjectionX = new PmSvgAttr("ProjectionX");
    internal static readonly PmSvgAttr ProjectionY = new PmSvgAttr("ProjectionY");
    internal static readonly PmSvgAttr ShadowX = new PmSvgAttr("ShadowX");
    internal static readonly PmSvgAttr ShadowY = new PmSvgAttr("ShadowY");
    internal static readonly PmSvgAttr ShadowColor = new PmSvgAttr("ShadowColor");
    internal static readonly PmSvgAttr ShadowLineColor = new PmSvgAttr("ShadowLineColor");
    internal static readonly PmSvgAttr ShadowLineWidth = new PmSvgAttr("ShadowLineWidth");
    internal static readonly PmSvgAttr ShadowStretch = new PmSvgAttr("ShadowStretch");
    /// <summary>
    /// This is the last key. A new key needs its own static field here, because the private
    /// constructor allows no other way to make one.
    /// </summary>
    internal static readonly PmSvgAttr CharAngle = new PmSvgAttr("CharAngle");
}
