// The texts behind ZtString are not shipped with the source and are not recreated here: Cache holds
// String.Empty, so every key reads as an empty string.
using System;

internal static class ZtString
{
    internal static String[] Cache = { String.Empty };

    public static String CS(ulong key) { return Cache[0]; }
}
