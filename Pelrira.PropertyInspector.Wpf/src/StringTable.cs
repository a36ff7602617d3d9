// The hidden texts of this part are not shipped with the source: every accessor reads an empty string.
using System;

namespace Resources;

internal static class StringTable
{
    internal static String[] Cache = CreateCache();

    private static String[] CreateCache()
    {
        var cache = new String[20];
        Array.Fill(cache, String.Empty);
        return cache;
    }

    public static String StringAt0() { return Cache[0]; }
    public static String StringAt1() { return Cache[1]; }
    public static String StringAt13() { return Cache[13]; }
    public static String StringAt14() { return Cache[14]; }
    public static String StringAt15() { return Cache[15]; }
    public static String StringAt16() { return Cache[16]; }
    public static String StringAt17() { return Cache[17]; }
    public static String StringAt18() { return Cache[18]; }
    public static String StringAt19() { return Cache[19]; }
}
