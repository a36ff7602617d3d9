// The texts behind ResourceStrings are not shipped with the source and no text is recreated here:
// every Cache slot holds String.Empty, so every accessor returns an empty string and none throws.
// Only the accessors that some line of the build calls are present.
using System;

namespace App.Resources
{
    internal static class ResourceStrings
    {
        internal static String[] Cache = CreateCache();

        private static String[] CreateCache()
        {
            var cache = new String[561];
            Array.Fill(cache, String.Empty);
            return cache;
        }

        public static String Text3() { return Cache[3]; }
        public static String Text210() { return Cache[210]; }
        public static String Text211() { return Cache[211]; }
        public static String Text212() { return Cache[212]; }
        public static String Text214() { return Cache[214]; }
        public static String Text215() { return Cache[215]; }
        public static String Text216() { return Cache[216]; }
        public static String Text219() { return Cache[219]; }
        public static String Text305() { return Cache[305]; }
        public static String Text306() { return Cache[306]; }
    }
}
