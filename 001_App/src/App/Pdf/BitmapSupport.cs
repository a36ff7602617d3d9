namespace App.Pdf;

internal static class BitmapSupport
{
    private const long MaximumEncodedBytes = 32L << 20;
    private const long MaximumBmpBytes = 67174400L;
    private static bool IsBmpSignature(byte[] bytes) => bytes.Length >= 2 && bytes[0] == 0x42 && bytes[1] == 0x4D;

    private static float MmToPixel600(float mm)
    {
        var pixels = mm * 23.622047f;
        var whole = (float)Math.Truncate(pixels);
        // Rounds half away from zero; 1 mm is 23.62 pixels at 600 dpi, which gives 24.
        return Math.Abs(pixels - whole) > 0.5f ? whole + Math.Sign(pixels) : whole;
    }
}
