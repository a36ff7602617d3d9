// The texts behind __Strings are not shipped with the source and are not recreated here: every
// slot of Cache holds String.Empty, so each accessor returns an empty string.
using System;

/// <summary>
/// Static holder of a string table whose accessors each read the Cache slot with the same number as
/// their name, so L7 returns Cache[7] at the time of the call.
/// </summary>
internal static class __Strings
{
    /// <summary>
    /// Built by CreateCache in the static field initializer, before the first accessor can read it,
    /// so every slot starts as String.Empty instead of null.
    /// </summary>
    internal static String[] Cache = CreateCache();

    /// <summary>
    /// Allocates 51 slots, indices 0 to 50, so the highest accessor index, 50, stays in range;
    /// Array.Fill replaces the null each new slot would otherwise hold.
    /// </summary>
    static String[] CreateCache() {
        String[] cache = new String[51];
        Array.Fill(cache, String.Empty);
        return cache;
    }

    /// <summary>
    /// Cache is neither readonly nor private, so these accessors return whatever the array holds
    /// when they are called, including a slot set or an array replaced elsewhere in the assembly.
    /// </summary>
    public static String L1 { get { return Cache[1]; } }
    public static String L2 { get { return Cache[2]; } }
    public static String L3 { get { return Cache[3]; } }
    public static String L4 { get { return Cache[4]; } }
    public static String L5 { get { return Cache[5]; } }
    public static String L6 { get { return Cache[6]; } }
    public static String L7 { get { return Cache[7]; } }
    public static String L8 { get { return Cache[8]; } }
    public static String L9 { get { return Cache[9]; } }
    public static String L10 { get { return Cache[10]; } }
    public static String L11 { get { return Cache[11]; } }
    public static String L12 { get { return Cache[12]; } }
    public static String L13 { get { return Cache[13]; } }
    public static String L14 { get { return Cache[14]; } }
    public static String L15 { get { return Cache[15]; } }
    public static String L16 { get { return Cache[16]; } }
    public static String L17 { get { return Cache[17]; } }
    public static String L18 { get { return Cache[18]; } }
    public static String L19 { get { return Cache[19]; } }
    public static String L20 { get { return Cache[20]; } }
    public static String L21 { get { return Cache[21]; } }
    public static String L22 { get { return Cache[22]; } }
    public static String L23 { get { return Cache[23]; } }
    public static String L24 { get { return Cache[24]; } }
    public static String L25 { get { return Cache[25]; } }
    public static String L26 { get { return Cache[26]; } }
    public static String L27 { get { return Cache[27]; } }
    public static String L28 { get { return Cache[28]; } }
    public static String L29 { get { return Cache[29]; } }
    public static String L30 { get { return Cache[30]; } }
    public static String L31 { get { return Cache[31]; } }
    public static String L32 { get { return Cache[32]; } }
    public static String L33 { get { return Cache[33]; } }
    public static String L34 { get { return Cache[34]; } }
    public static String L35 { get { return Cache[35]; } }
    public static String L36 { get { return Cache[36]; } }
    public static String L37 { get { return Cache[37]; } }
    public static String L38 { get { return Cache[38]; } }
    public static String L39 { get { return Cache[39]; } }
    public static String L42 { get { return Cache[42]; } }
    public static String L43 { get { return Cache[43]; } }
    public static String L44 { get { return Cache[44]; } }
    public static String L45 { get { return Cache[45]; } }
    public static String L46 { get { return Cache[46]; } }
    public static String L47 { get { return Cache[47]; } }
    public static String L48 { get { return Cache[48]; } }
    public static String L49 { get { return Cache[49]; } }
    /// <summary>
    /// L50 reads the last slot; an accessor for a higher number would need CreateCache to allocate
    /// more slots, otherwise its read throws IndexOutOfRangeException.
    /// </summary>
    public static String L50 { get { return Cache[50]; } }
}
