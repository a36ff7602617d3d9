/*
 * Internal option values grouped as small enums. RenderFlags and TextPosition use single-bit
 * values, so several can be combined in one int with bitwise OR and tested with AND. The rest are
 * plain selections counting up from 0, except ErrorCode and SymbolType, whose numbers do not form
 * a continuous run.
 */
namespace Postal.BarCode
{

    /// <summary>
    /// Eight bits, 1 to 128, so any combination fits in one byte; for example, Flag1 | Flag4 is 9.
    /// </summary>
    internal enum RenderFlags
    {
        Flag1 = 1,
        Flag2 = 2,
        Flag3 = 4,
        Flag4 = 8,
        Flag5 = 16,
        Flag6 = 32,
        Flag7 = 64,
        Flag8 = 128
    }

    internal enum TextPosition
    {
        Option1 = 1,
        Option2 = 2,
        Option3 = 4,
        Option4 = 8
    }

    internal enum ErrorLevel
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    internal enum Orientation
    {
        Normal = 0,
        Inverted = 1
    }

    internal enum ChecksumMode
    {
        Off = 0,
        On = 1
    }

    internal enum CharacterSet
    {
        Char0 = 0,
        Char1 = 1,
        Char2 = 2,
        Char3 = 3,
        Char4 = 4,
        Char5 = 5,
        Char6 = 6,
        Char7 = 7,
        Char8 = 8,
        Char9 = 9,
        Char10 = 10,
        Char11 = 11,
        Char12 = 12,
        Char13 = 13
    }

    internal enum OutputKind
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2
    }

    /// <summary>
    /// Codes cluster by hundreds, with runs 400 to 406, 500 to 502 and 600 to 604, so each member
    /// is identified by its number, not by its position.
    /// </summary>
    internal enum ErrorCode
    {
        Code100 = 100,
        Code200 = 200,
        Code300 = 300,
        Code400 = 400,
        Code401 = 401,
        Code402 = 402,
        Code403 = 403,
        Code404 = 404,
        Code405 = 405,
        Code406 = 406,
        Code500 = 500,
        Code501 = 501,
        Code502 = 502,
        Code600 = 600,
        Code601 = 601,
        Code602 = 602,
        Code603 = 603,
        Code604 = 604
    }

    internal enum ColorMode
    {
        Normal0 = 0,
        Normal1 = 1,
        Normal2 = 2
    }

    /// <summary>
    /// Values skip 3 and 7 and are declared out of numeric order, so code must not treat a member's
    /// position as its value or loop over a range.
    /// </summary>
    internal enum SymbolType
    {
        Style0 = 0,
        Style1 = 1,
        Style2 = 2,
        Style4 = 4,
        Style8 = 8,
        Style10 = 10,
        Style5 = 5,
        Style9 = 9,
        Style6 = 6
    }
}
