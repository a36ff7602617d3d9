/*
 * Serves 375 fixed text values, numbered 0 to 374, that are stored back to back as UTF-8 bytes in
 * one shared byte array and turned into strings only when first asked for. Each numbered accessor
 * looks in a parallel string array at its own index and, when that slot is still null, calls the
 * decoder with its own byte offset and byte length. The decoder converts that slice, stores the
 * result in the same slot and returns it. Both arrays are static state shared by every accessor,
 * and both must be assigned before the first accessor runs. After one decode per index, later
 * calls return the stored reference without reading the bytes again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace App.Text
{
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Holds all texts as UTF-8 bytes laid end to end with no separators and no gaps: each
        /// accessor's slice starts exactly where the previous accessor's slice ends. The last slice
        /// starts at 6425 and is 10 bytes long, so it ends at 6435, and the array must be at least
        /// 6435 bytes long. Offsets and lengths are counted in bytes, not characters. If it is
        /// still null when a decode happens, Encoding.GetString throws ArgumentNullException.
        /// </summary>
        internal static byte[] EncodedData;
        /// <summary>
        /// Parallel array of decoded strings, indexed by the same number as the accessor, so it
        /// needs at least 375 slots (0 through 374). If the array is shorter, the higher accessors
        /// throw IndexOutOfRangeException on their first read. A null slot means the text has not
        /// been decoded yet. The code here writes slots only and never clears them, so in
        /// single-threaded use each text is decoded at most once. If the array itself is null,
        /// every accessor throws NullReferenceException before any decoding starts.
        /// </summary>
        internal static String[] Cache;

        /// <summary>
        /// Converts EncodedData[offset] through EncodedData[offset + length - 1] with UTF-8, stores
        /// the string in Cache[index] and returns it, so the caller gets the same reference that
        /// later calls will find in the cache. It never checks the cache first: only the accessors'
        /// ?? guard stops a second decode, so calling it directly re-decodes the bytes and replaces
        /// the slot. For example, Decode(1, 67, 84) reads bytes 67 to 150 and fills Cache[1].
        /// </summary>
        static String Decode(int index,int offset,int length) {
            // Encoding.GetString throws ArgumentOutOfRangeException when offset or length is
            // negative or when offset + length runs past the end of EncodedData. Bytes in the
            // slice that do not form valid UTF-8 become U+FFFD replacement characters under the
            // default Encoding.UTF8 instance instead of raising an exception. This includes a
            // slice boundary that cuts a multibyte character in half, so a misplaced offset
            // produces garbled text rather than a crash.
            String text=Encoding.UTF8.GetString(EncodedData,offset,length);
            // Storing before returning is what lets the next call's ?? test succeed. If two
            // threads miss on the same slot at the same time, both decode and both write. Each
            // reference write is atomic, so the slot ends up holding one of two equal strings and
            // each caller still gets the correct text.
            Cache[index]=text;
            // Returning the local rather than reading Cache[index] again gives this caller the
            // string it decoded itself, even if another thread wrote the slot in between.
            return text;
        }

        /// <summary>
        /// Every accessor follows one pattern: the index it reads from Cache must equal the index
        /// it passes to Decode. If the two differed, the decoded text would land in another
        /// accessor's slot, and this accessor would decode again on every call. The methods are
        /// public, but the class is internal, so only code in the same assembly can call them.
        /// </summary>
        public static String Text0() {
            // The ?? operator evaluates the Decode call only when Cache[0] is null, so after the
            // first call this costs a single array read. Bytes 0 to 66 are converted only once.
            return Cache[0]??Decode(0,0,67);
        }

        public static String Text1() {
            // Worked case: on the first call Cache[1] is null, so Decode(1, 67, 84) runs. Offset
            // 67 is Text0's offset 0 plus its length 67, and the 84 bytes end just before 151,
            // where Text2 starts. A second call finds Cache[1] set and returns it without
            // decoding.
            return Cache[1]??Decode(1,67,84);
        }

        public static String Text2() {
            // A one-byte slice decodes to a single character when that byte is below 0x80. Because
            // each slice is decoded on its own, a byte that belongs to a multibyte UTF-8 sequence
            // would decode to a replacement character instead.
            return Cache[2]??Decode(2,151,1);
        }

        public static String Text3() {
            // Text2 and Text3 sit back to back at offsets 151 and 152, one byte each, which is why
            // Text4 starts at 153 and Text5 at 153 + 4 = 157.
            return Cache[3]??Decode(3,152,1);
        }

        public static String Text4() {
            return Cache[4]??Decode(4,153,4);
        }

        public static String Text5() {
            // The byte length is only an upper bound on the character count. These 87 bytes, 157
            // to 243, decode to at most 87 characters, and fewer if the text holds multibyte
            // characters. Callers cannot assume the string's Length equals the stored length.
            return Cache[5]??Decode(5,157,87);
        }

        public static String Text6() {
            return Cache[6]??Decode(6,244,5);
        }

        public static String Text7() {
            return Cache[7]??Decode(7,249,12);
        }

        public static String Text8() {
            return Cache[8]??Decode(8,261,5);
        }

        public static String Text9() {
            return Cache[9]??Decode(9,266,3);
        }

        public static String Text10() {
            // A one-byte slice at 269 between Text9 (266, 3 bytes) and Text11 (270). Changing any
            // of these lengths means moving every later offset by the same difference to keep the
            // slices contiguous.
            return Cache[10]??Decode(10,269,1);
        }

        public static String Text11() {
            return Cache[11]??Decode(11,270,13);
        }

        public static String Text12() {
            return Cache[12]??Decode(12,283,14);
        }

        public static String Text13() {
            return Cache[13]??Decode(13,297,6);
        }

        public static String Text14() {
            return Cache[14]??Decode(14,303,18);
        }

        public static String Text15() {
            return Cache[15]??Decode(15,321,11);
        }

        public static String Text16() {
            return Cache[16]??Decode(16,332,11);
        }

        public static String Text17() {
            return Cache[17]??Decode(17,343,15);
        }

        public static String Text18() {
            return Cache[18]??Decode(18,358,16);
        }

        public static String Text19() {
            return Cache[19]??Decode(19,374,1);
        }

        public static String Text20() {
            return Cache[20]??Decode(20,375,1);
        }

        public static String Text21() {
            return Cache[21]??Decode(21,376,5);
        }

        public static String Text22() {
            return Cache[22]??Decode(22,381,6);
        }

        public static String Text23() {
            return Cache[23]??Decode(23,387,11);
        }

        public static String Text24() {
            return Cache[24]??Decode(24,398,13);
        }

        public static String Text25() {
            return Cache[25]??Decode(25,411,16);
        }

        public static String Text26() {
            return Cache[26]??Decode(26,427,12);
        }

        public static String Text27() {
            return Cache[27]??Decode(27,439,15);
        }

        public static String Text28() {
            return Cache[28]??Decode(28,454,15);
        }

        public static String Text29() {
            return Cache[29]??Decode(29,469,14);
        }

        public static String Text30() {
            return Cache[30]??Decode(30,483,14);
        }

        public static String Text31() {
            return Cache[31]??Decode(31,497,25);
        }

        public static String Text32() {
            // 42 bytes from 522 to 563; 522 is Text31's offset 497 plus its length 25.
            return Cache[32]??Decode(32,522,42);
        }

        public static String Text33() {
            return Cache[33]??Decode(33,564,14);
        }

        public static String Text34() {
            // 96 bytes from 578 to 673, so Text35 starts at 674. All longer entries are handled
            // the same way; size only affects how much is decoded on the first call.
            return Cache[34]??Decode(34,578,96);
        }

        public static String Text35() {
            return Cache[35]??Decode(35,674,7);
        }

        public static String Text36() {
            return Cache[36]??Decode(36,681,19);
        }

        public static String Text37() {
            return Cache[37]??Decode(37,700,79);
        }

        public static String Text38() {
            // 108 bytes from 779 to 886; Text39 starts at 779 + 108 = 887.
            return Cache[38]??Decode(38,779,108);
        }

        public static String Text39() {
            return Cache[39]??Decode(39,887,7);
        }

        public static String Text40() {
            return Cache[40]??Decode(40,894,18);
        }

        public static String Text41() {
            return Cache[41]??Decode(41,912,7);
        }

        public static String Text42() {
            return Cache[42]??Decode(42,919,6);
        }

        public static String Text43() {
            return Cache[43]??Decode(43,925,9);
        }

        public static String Text44() {
            return Cache[44]??Decode(44,934,5);
        }

        public static String Text45() {
            return Cache[45]??Decode(45,939,10);
        }

        public static String Text46() {
            // A two-byte slice at 949, which decodes to one or two characters depending on whether
            // the bytes form a single two-byte UTF-8 sequence.
            return Cache[46]??Decode(46,949,2);
        }

        public static String Text47() {
            return Cache[47]??Decode(47,951,3);
        }

        public static String Text48() {
            return Cache[48]??Decode(48,954,6);
        }

        public static String Text49() {
            return Cache[49]??Decode(49,960,33);
        }

        public static String Text50() {
            return Cache[50]??Decode(50,993,28);
        }

        public static String Text51() {
            // One byte at 1021, between Text50 (993 + 28 = 1021) and Text52 at 1022.
            return Cache[51]??Decode(51,1021,1);
        }

        public static String Text52() {
            return Cache[52]??Decode(52,1022,38);
        }

        public static String Text53() {
            return Cache[53]??Decode(53,1060,9);
        }

        public static String Text54() {
            return Cache[54]??Decode(54,1069,1);
        }

        public static String Text55() {
            return Cache[55]??Decode(55,1070,13);
        }

        public static String Text56() {
            return Cache[56]??Decode(56,1083,62);
        }

        public static String Text57() {
            return Cache[57]??Decode(57,1145,2);
        }

        public static String Text58() {
            return Cache[58]??Decode(58,1147,95);
        }

        public static String Text59() {
            return Cache[59]??Decode(59,1242,4);
        }

        public static String Text60() {
            return Cache[60]??Decode(60,1246,11);
        }

        public static String Text61() {
            return Cache[61]??Decode(61,1257,4);
        }

        public static String Text62() {
            // A zero-byte slice. Encoding.GetString returns an empty string for it, and that
            // string is not null, so after the first call the ?? guard still finds the slot filled
            // and skips Decode.
            return Cache[62]??Decode(62,1261,0);
        }

        public static String Text63() {
            // Starts at 1261, the same offset as Text62, because a zero-byte slice uses up no
            // bytes. The two never overlap, and this slice covers 1261 to 1277.
            return Cache[63]??Decode(63,1261,17);
        }

        public static String Text64() {
            return Cache[64]??Decode(64,1278,6);
        }

        public static String Text65() {
            return Cache[65]??Decode(65,1284,6);
        }

        public static String Text66() {
            return Cache[66]??Decode(66,1290,9);
        }

        public static String Text67() {
            return Cache[67]??Decode(67,1299,7);
        }

        public static String Text68() {
            return Cache[68]??Decode(68,1306,2);
        }

        public static String Text69() {
            return Cache[69]??Decode(69,1308,42);
        }

        public static String Text70() {
            return Cache[70]??Decode(70,1350,25);
        }

        public static String Text71() {
            return Cache[71]??Decode(71,1375,19);
        }

        public static String Text72() {
            return Cache[72]??Decode(72,1394,4);
        }

        public static String Text73() {
            return Cache[73]??Decode(73,1398,5);
        }

        public static String Text74() {
            return Cache[74]??Decode(74,1403,7);
        }

        public static String Text75() {
            return Cache[75]??Decode(75,1410,3);
        }

        public static String Text76() {
            return Cache[76]??Decode(76,1413,6);
        }

        public static String Text77() {
            return Cache[77]??Decode(77,1419,13);
        }

        public static String Text78() {
            return Cache[78]??Decode(78,1432,4);
        }

        public static String Text79() {
            return Cache[79]??Decode(79,1436,7);
        }

        public static String Text80() {
            return Cache[80]??Decode(80,1443,4);
        }

        public static String Text81() {
            return Cache[81]??Decode(81,1447,13);
        }

        public static String Text82() {
            return Cache[82]??Decode(82,1460,7);
        }

        public static String Text83() {
            return Cache[83]??Decode(83,1467,8);
        }

        public static String Text84() {
            return Cache[84]??Decode(84,1475,10);
        }

        public static String Text85() {
            return Cache[85]??Decode(85,1485,11);
        }

        public static String Text86() {
            // Part of a run of very short slices: Text86 at 1496 (2 bytes), Text87 at 1498 (2),
            // Text88 at 1500 (1), Text89 at 1501 (2) and Text90 at 1503 (2). The run ends at 1505,
            // where Text91 starts.
            return Cache[86]??Decode(86,1496,2);
        }

        public static String Text87() {
            return Cache[87]??Decode(87,1498,2);
        }

        public static String Text88() {
            return Cache[88]??Decode(88,1500,1);
        }

        public static String Text89() {
            return Cache[89]??Decode(89,1501,2);
        }

        public static String Text90() {
            return Cache[90]??Decode(90,1503,2);
        }

        public static String Text91() {
            return Cache[91]??Decode(91,1505,12);
        }

        public static String Text92() {
            return Cache[92]??Decode(92,1517,4);
        }

        public static String Text93() {
            return Cache[93]??Decode(93,1521,5);
        }

        public static String Text94() {
            return Cache[94]??Decode(94,1526,10);
        }

        public static String Text95() {
            return Cache[95]??Decode(95,1536,8);
        }

        public static String Text96() {
            return Cache[96]??Decode(96,1544,4);
        }

        public static String Text97() {
            return Cache[97]??Decode(97,1548,2);
        }

        public static String Text98() {
            return Cache[98]??Decode(98,1550,2);
        }

        public static String Text99() {
            return Cache[99]??Decode(99,1552,4);
        }

        public static String Text100() {
            return Cache[100]??Decode(100,1556,9);
        }

        public static String Text101() {
            return Cache[101]??Decode(101,1565,9);
        }

        public static String Text102() {
            return Cache[102]??Decode(102,1574,18);
        }

        public static String Text103() {
            return Cache[103]??Decode(103,1592,4);
        }

        public static String Text104() {
            return Cache[104]??Decode(104,1596,4);
        }

        public static String Text105() {
            return Cache[105]??Decode(105,1600,5);
        }

        public static String Text106() {
            return Cache[106]??Decode(106,1605,5);
        }

        public static String Text107() {
            return Cache[107]??Decode(107,1610,11);
        }

        public static String Text108() {
            return Cache[108]??Decode(108,1621,5);
        }

        public static String Text109() {
            return Cache[109]??Decode(109,1626,4);
        }

        public static String Text110() {
            return Cache[110]??Decode(110,1630,3);
        }

        public static String Text111() {
            return Cache[111]??Decode(111,1633,7);
        }

        public static String Text112() {
            return Cache[112]??Decode(112,1640,10);
        }

        public static String Text113() {
            return Cache[113]??Decode(113,1650,6);
        }

        public static String Text114() {
            return Cache[114]??Decode(114,1656,6);
        }

        public static String Text115() {
            return Cache[115]??Decode(115,1662,8);
        }

        public static String Text116() {
            return Cache[116]??Decode(116,1670,6);
        }

        public static String Text117() {
            return Cache[117]??Decode(117,1676,12);
        }

        public static String Text118() {
            // Text118 to Text121 are four consecutive one-byte slices at 1688, 1689, 1690 and
            // 1691. Text122 then begins at 1692 with 16 bytes.
            return Cache[118]??Decode(118,1688,1);
        }

        public static String Text119() {
            return Cache[119]??Decode(119,1689,1);
        }

        public static String Text120() {
            return Cache[120]??Decode(120,1690,1);
        }

        public static String Text121() {
            return Cache[121]??Decode(121,1691,1);
        }

        public static String Text122() {
            return Cache[122]??Decode(122,1692,16);
        }

        public static String Text123() {
            return Cache[123]??Decode(123,1708,6);
        }

        public static String Text124() {
            return Cache[124]??Decode(124,1714,14);
        }

        public static String Text125() {
            return Cache[125]??Decode(125,1728,4);
        }

        public static String Text126() {
            return Cache[126]??Decode(126,1732,1);
        }

        public static String Text127() {
            return Cache[127]??Decode(127,1733,1);
        }

        public static String Text128() {
            return Cache[128]??Decode(128,1734,14);
        }

        public static String Text129() {
            return Cache[129]??Decode(129,1748,4);
        }

        public static String Text130() {
            return Cache[130]??Decode(130,1752,4);
        }

        public static String Text131() {
            return Cache[131]??Decode(131,1756,7);
        }

        public static String Text132() {
            return Cache[132]??Decode(132,1763,14);
        }

        public static String Text133() {
            return Cache[133]??Decode(133,1777,34);
        }

        public static String Text134() {
            return Cache[134]??Decode(134,1811,6);
        }

        public static String Text135() {
            return Cache[135]??Decode(135,1817,15);
        }

        public static String Text136() {
            return Cache[136]??Decode(136,1832,12);
        }

        public static String Text137() {
            return Cache[137]??Decode(137,1844,3);
        }

        public static String Text138() {
            // 126 bytes from 1847 to 1972; Text139 starts at 1847 + 126 = 1973.
            return Cache[138]??Decode(138,1847,126);
        }

        public static String Text139() {
            return Cache[139]??Decode(139,1973,9);
        }

        public static String Text140() {
            return Cache[140]??Decode(140,1982,3);
        }

        public static String Text141() {
            return Cache[141]??Decode(141,1985,7);
        }

        public static String Text142() {
            return Cache[142]??Decode(142,1992,3);
        }

        public static String Text143() {
            // 117 bytes from 1995 to 2111. A cache hit returns the stored reference, and because
            // strings are immutable, sharing one instance among all callers cannot let one caller
            // change another's text.
            return Cache[143]??Decode(143,1995,117);
        }

        public static String Text144() {
            return Cache[144]??Decode(144,2112,18);
        }

        public static String Text145() {
            return Cache[145]??Decode(145,2130,33);
        }

        public static String Text146() {
            return Cache[146]??Decode(146,2163,7);
        }

        public static String Text147() {
            return Cache[147]??Decode(147,2170,8);
        }

        public static String Text148() {
            return Cache[148]??Decode(148,2178,10);
        }

        public static String Text149() {
            return Cache[149]??Decode(149,2188,19);
        }

        public static String Text150() {
            return Cache[150]??Decode(150,2207,21);
        }

        public static String Text151() {
            return Cache[151]??Decode(151,2228,21);
        }

        public static String Text152() {
            return Cache[152]??Decode(152,2249,22);
        }

        public static String Text153() {
            return Cache[153]??Decode(153,2271,1);
        }

        public static String Text154() {
            return Cache[154]??Decode(154,2272,4);
        }

        public static String Text155() {
            return Cache[155]??Decode(155,2276,3);
        }

        public static String Text156() {
            return Cache[156]??Decode(156,2279,1);
        }

        public static String Text157() {
            return Cache[157]??Decode(157,2280,34);
        }

        public static String Text158() {
            // The longest slice in the table: 178 bytes from 2314 to 2491, after which Text159
            // starts at 2492.
            return Cache[158]??Decode(158,2314,178);
        }

        public static String Text159() {
            return Cache[159]??Decode(159,2492,15);
        }

        public static String Text160() {
            return Cache[160]??Decode(160,2507,81);
        }

        public static String Text161() {
            return Cache[161]??Decode(161,2588,6);
        }

        public static String Text162() {
            // 123 bytes from 2594 to 2716, followed directly by Text163's 103 bytes from 2717 to
            // 2819 and then the one-byte Text164 at 2820.
            return Cache[162]??Decode(162,2594,123);
        }

        public static String Text163() {
            return Cache[163]??Decode(163,2717,103);
        }

        public static String Text164() {
            return Cache[164]??Decode(164,2820,1);
        }

        public static String Text165() {
            return Cache[165]??Decode(165,2821,6);
        }

        public static String Text166() {
            return Cache[166]??Decode(166,2827,3);
        }

        public static String Text167() {
            return Cache[167]??Decode(167,2830,10);
        }

        public static String Text168() {
            return Cache[168]??Decode(168,2840,12);
        }

        public static String Text169() {
            return Cache[169]??Decode(169,2852,5);
        }

        public static String Text170() {
            return Cache[170]??Decode(170,2857,8);
        }

        public static String Text171() {
            return Cache[171]??Decode(171,2865,11);
        }

        public static String Text172() {
            return Cache[172]??Decode(172,2876,6);
        }

        public static String Text173() {
            return Cache[173]??Decode(173,2882,7);
        }

        public static String Text174() {
            return Cache[174]??Decode(174,2889,17);
        }

        public static String Text175() {
            return Cache[175]??Decode(175,2906,18);
        }

        public static String Text176() {
            return Cache[176]??Decode(176,2924,15);
        }

        public static String Text177() {
            return Cache[177]??Decode(177,2939,16);
        }

        public static String Text178() {
            return Cache[178]??Decode(178,2955,1);
        }

        public static String Text179() {
            return Cache[179]??Decode(179,2956,7);
        }

        public static String Text180() {
            return Cache[180]??Decode(180,2963,73);
        }

        public static String Text181() {
            return Cache[181]??Decode(181,3036,18);
        }

        public static String Text182() {
            return Cache[182]??Decode(182,3054,8);
        }

        public static String Text183() {
            return Cache[183]??Decode(183,3062,9);
        }

        public static String Text184() {
            return Cache[184]??Decode(184,3071,21);
        }

        public static String Text185() {
            return Cache[185]??Decode(185,3092,60);
        }

        public static String Text186() {
            return Cache[186]??Decode(186,3152,9);
        }

        public static String Text187() {
            return Cache[187]??Decode(187,3161,67);
        }

        public static String Text188() {
            return Cache[188]??Decode(188,3228,7);
        }

        public static String Text189() {
            return Cache[189]??Decode(189,3235,6);
        }

        public static String Text190() {
            return Cache[190]??Decode(190,3241,73);
        }

        public static String Text191() {
            return Cache[191]??Decode(191,3314,5);
        }

        public static String Text192() {
            return Cache[192]??Decode(192,3319,6);
        }

        public static String Text193() {
            return Cache[193]??Decode(193,3325,8);
        }

        public static String Text194() {
            return Cache[194]??Decode(194,3333,19);
        }

        public static String Text195() {
            return Cache[195]??Decode(195,3352,18);
        }

        public static String Text196() {
            return Cache[196]??Decode(196,3370,4);
        }

        public static String Text197() {
            return Cache[197]??Decode(197,3374,23);
        }

        public static String Text198() {
            return Cache[198]??Decode(198,3397,8);
        }

        public static String Text199() {
            return Cache[199]??Decode(199,3405,8);
        }

        public static String Text200() {
            return Cache[200]??Decode(200,3413,9);
        }

        public static String Text201() {
            return Cache[201]??Decode(201,3422,23);
        }

        public static String Text202() {
            // 99 bytes from 3445 to 3543; 3445 is Text201's offset 3422 plus its length 23.
            return Cache[202]??Decode(202,3445,99);
        }

        public static String Text203() {
            return Cache[203]??Decode(203,3544,25);
        }

        public static String Text204() {
            return Cache[204]??Decode(204,3569,26);
        }

        public static String Text205() {
            return Cache[205]??Decode(205,3595,14);
        }

        public static String Text206() {
            return Cache[206]??Decode(206,3609,5);
        }

        public static String Text207() {
            return Cache[207]??Decode(207,3614,49);
        }

        public static String Text208() {
            return Cache[208]??Decode(208,3663,43);
        }

        public static String Text209() {
            // 74 bytes from 3706 to 3779, in a stretch of long slices running from Text207 at 3614
            // to Text211, which ends at 3866.
            return Cache[209]??Decode(209,3706,74);
        }

        public static String Text210() {
            return Cache[210]??Decode(210,3780,44);
        }

        public static String Text211() {
            return Cache[211]??Decode(211,3824,43);
        }

        public static String Text212() {
            return Cache[212]??Decode(212,3867,7);
        }

        public static String Text213() {
            return Cache[213]??Decode(213,3874,5);
        }

        public static String Text214() {
            return Cache[214]??Decode(214,3879,5);
        }

        public static String Text215() {
            return Cache[215]??Decode(215,3884,6);
        }

        public static String Text216() {
            return Cache[216]??Decode(216,3890,6);
        }

        public static String Text217() {
            return Cache[217]??Decode(217,3896,8);
        }

        public static String Text218() {
            return Cache[218]??Decode(218,3904,20);
        }

        public static String Text219() {
            return Cache[219]??Decode(219,3924,5);
        }

        public static String Text220() {
            return Cache[220]??Decode(220,3929,6);
        }

        public static String Text221() {
            return Cache[221]??Decode(221,3935,51);
        }

        public static String Text222() {
            return Cache[222]??Decode(222,3986,11);
        }

        public static String Text223() {
            return Cache[223]??Decode(223,3997,11);
        }

        public static String Text224() {
            return Cache[224]??Decode(224,4008,8);
        }

        public static String Text225() {
            return Cache[225]??Decode(225,4016,9);
        }

        public static String Text226() {
            return Cache[226]??Decode(226,4025,36);
        }

        public static String Text227() {
            return Cache[227]??Decode(227,4061,84);
        }

        public static String Text228() {
            return Cache[228]??Decode(228,4145,8);
        }

        public static String Text229() {
            // 105 bytes from 4153 to 4257; Text230 starts at 4258.
            return Cache[229]??Decode(229,4153,105);
        }

        public static String Text230() {
            return Cache[230]??Decode(230,4258,13);
        }

        public static String Text231() {
            return Cache[231]??Decode(231,4271,61);
        }

        public static String Text232() {
            return Cache[232]??Decode(232,4332,48);
        }

        public static String Text233() {
            return Cache[233]??Decode(233,4380,43);
        }

        public static String Text234() {
            return Cache[234]??Decode(234,4423,27);
        }

        public static String Text235() {
            return Cache[235]??Decode(235,4450,19);
        }

        public static String Text236() {
            return Cache[236]??Decode(236,4469,19);
        }

        public static String Text237() {
            return Cache[237]??Decode(237,4488,15);
        }

        public static String Text238() {
            return Cache[238]??Decode(238,4503,13);
        }

        public static String Text239() {
            return Cache[239]??Decode(239,4516,14);
        }

        public static String Text240() {
            return Cache[240]??Decode(240,4530,21);
        }

        public static String Text241() {
            return Cache[241]??Decode(241,4551,11);
        }

        public static String Text242() {
            return Cache[242]??Decode(242,4562,12);
        }

        public static String Text243() {
            return Cache[243]??Decode(243,4574,21);
        }

        public static String Text244() {
            return Cache[244]??Decode(244,4595,16);
        }

        public static String Text245() {
            return Cache[245]??Decode(245,4611,13);
        }

        public static String Text246() {
            return Cache[246]??Decode(246,4624,63);
        }

        public static String Text247() {
            return Cache[247]??Decode(247,4687,8);
        }

        public static String Text248() {
            return Cache[248]??Decode(248,4695,31);
        }

        public static String Text249() {
            return Cache[249]??Decode(249,4726,42);
        }

        public static String Text250() {
            return Cache[250]??Decode(250,4768,27);
        }

        public static String Text251() {
            return Cache[251]??Decode(251,4795,25);
        }

        public static String Text252() {
            return Cache[252]??Decode(252,4820,39);
        }

        public static String Text253() {
            return Cache[253]??Decode(253,4859,15);
        }

        public static String Text254() {
            return Cache[254]??Decode(254,4874,16);
        }

        public static String Text255() {
            return Cache[255]??Decode(255,4890,5);
        }

        public static String Text256() {
            return Cache[256]??Decode(256,4895,17);
        }

        public static String Text257() {
            return Cache[257]??Decode(257,4912,20);
        }

        public static String Text258() {
            return Cache[258]??Decode(258,4932,4);
        }

        public static String Text259() {
            return Cache[259]??Decode(259,4936,3);
        }

        public static String Text260() {
            return Cache[260]??Decode(260,4939,7);
        }

        public static String Text261() {
            return Cache[261]??Decode(261,4946,12);
        }

        public static String Text262() {
            return Cache[262]??Decode(262,4958,18);
        }

        public static String Text263() {
            return Cache[263]??Decode(263,4976,27);
        }

        public static String Text264() {
            // 154 bytes from 5003 to 5156. If the byte array were shorter than 5157, only this and
            // later accessors would throw ArgumentOutOfRangeException, because each decode reads
            // only its own slice.
            return Cache[264]??Decode(264,5003,154);
        }

        public static String Text265() {
            return Cache[265]??Decode(265,5157,55);
        }

        public static String Text266() {
            return Cache[266]??Decode(266,5212,20);
        }

        public static String Text267() {
            // 170 bytes from 5232 to 5401, the second-longest slice after Text158.
            return Cache[267]??Decode(267,5232,170);
        }

        public static String Text268() {
            return Cache[268]??Decode(268,5402,4);
        }

        public static String Text269() {
            return Cache[269]??Decode(269,5406,18);
        }

        public static String Text270() {
            return Cache[270]??Decode(270,5424,12);
        }

        public static String Text271() {
            return Cache[271]??Decode(271,5436,15);
        }

        public static String Text272() {
            return Cache[272]??Decode(272,5451,15);
        }

        public static String Text273() {
            return Cache[273]??Decode(273,5466,12);
        }

        public static String Text274() {
            return Cache[274]??Decode(274,5478,12);
        }

        public static String Text275() {
            return Cache[275]??Decode(275,5490,12);
        }

        public static String Text276() {
            return Cache[276]??Decode(276,5502,11);
        }

        public static String Text277() {
            return Cache[277]??Decode(277,5513,12);
        }

        public static String Text278() {
            return Cache[278]??Decode(278,5525,9);
        }

        public static String Text279() {
            return Cache[279]??Decode(279,5534,15);
        }

        public static String Text280() {
            return Cache[280]??Decode(280,5549,5);
        }

        public static String Text281() {
            return Cache[281]??Decode(281,5554,15);
        }

        public static String Text282() {
            return Cache[282]??Decode(282,5569,2);
        }

        public static String Text283() {
            return Cache[283]??Decode(283,5571,12);
        }

        public static String Text284() {
            return Cache[284]??Decode(284,5583,2);
        }

        public static String Text285() {
            return Cache[285]??Decode(285,5585,12);
        }

        public static String Text286() {
            return Cache[286]??Decode(286,5597,15);
        }

        public static String Text287() {
            // Starts a run of ten 9-byte slices, Text287 at 5612 through Text296 at 5693. Since
            // 5612 + 10 × 9 = 5702, which is where Text297 begins, changing one length in the run
            // would shift every later offset.
            return Cache[287]??Decode(287,5612,9);
        }

        public static String Text288() {
            return Cache[288]??Decode(288,5621,9);
        }

        public static String Text289() {
            return Cache[289]??Decode(289,5630,9);
        }

        public static String Text290() {
            return Cache[290]??Decode(290,5639,9);
        }

        public static String Text291() {
            return Cache[291]??Decode(291,5648,9);
        }

        public static String Text292() {
            return Cache[292]??Decode(292,5657,9);
        }

        public static String Text293() {
            return Cache[293]??Decode(293,5666,9);
        }

        public static String Text294() {
            return Cache[294]??Decode(294,5675,9);
        }

        public static String Text295() {
            return Cache[295]??Decode(295,5684,9);
        }

        public static String Text296() {
            return Cache[296]??Decode(296,5693,9);
        }

        public static String Text297() {
            return Cache[297]??Decode(297,5702,8);
        }

        public static String Text298() {
            return Cache[298]??Decode(298,5710,7);
        }

        public static String Text299() {
            return Cache[299]??Decode(299,5717,6);
        }

        public static String Text300() {
            return Cache[300]??Decode(300,5723,6);
        }

        public static String Text301() {
            return Cache[301]??Decode(301,5729,6);
        }

        public static String Text302() {
            // One byte at 5735 between six-byte neighbours: Text301 ends at 5734 and Text303
            // starts at 5736.
            return Cache[302]??Decode(302,5735,1);
        }

        public static String Text303() {
            return Cache[303]??Decode(303,5736,6);
        }

        public static String Text304() {
            return Cache[304]??Decode(304,5742,6);
        }

        public static String Text305() {
            return Cache[305]??Decode(305,5748,16);
        }

        public static String Text306() {
            return Cache[306]??Decode(306,5764,10);
        }

        public static String Text307() {
            return Cache[307]??Decode(307,5774,10);
        }

        public static String Text308() {
            return Cache[308]??Decode(308,5784,24);
        }

        public static String Text309() {
            return Cache[309]??Decode(309,5808,6);
        }

        public static String Text310() {
            return Cache[310]??Decode(310,5814,9);
        }

        public static String Text311() {
            return Cache[311]??Decode(311,5823,5);
        }

        public static String Text312() {
            return Cache[312]??Decode(312,5828,2);
        }

        public static String Text313() {
            return Cache[313]??Decode(313,5830,12);
        }

        public static String Text314() {
            return Cache[314]??Decode(314,5842,12);
        }

        public static String Text315() {
            return Cache[315]??Decode(315,5854,6);
        }

        public static String Text316() {
            return Cache[316]??Decode(316,5860,14);
        }

        public static String Text317() {
            return Cache[317]??Decode(317,5874,9);
        }

        public static String Text318() {
            return Cache[318]??Decode(318,5883,9);
        }

        public static String Text319() {
            return Cache[319]??Decode(319,5892,21);
        }

        public static String Text320() {
            return Cache[320]??Decode(320,5913,12);
        }

        public static String Text321() {
            return Cache[321]??Decode(321,5925,12);
        }

        public static String Text322() {
            return Cache[322]??Decode(322,5937,9);
        }

        public static String Text323() {
            return Cache[323]??Decode(323,5946,24);
        }

        public static String Text324() {
            return Cache[324]??Decode(324,5970,15);
        }

        public static String Text325() {
            return Cache[325]??Decode(325,5985,12);
        }

        public static String Text326() {
            return Cache[326]??Decode(326,5997,12);
        }

        public static String Text327() {
            return Cache[327]??Decode(327,6009,6);
        }

        public static String Text328() {
            return Cache[328]??Decode(328,6015,6);
        }

        public static String Text329() {
            return Cache[329]??Decode(329,6021,7);
        }

        public static String Text330() {
            return Cache[330]??Decode(330,6028,7);
        }

        public static String Text331() {
            return Cache[331]??Decode(331,6035,17);
        }

        public static String Text332() {
            return Cache[332]??Decode(332,6052,15);
        }

        public static String Text333() {
            return Cache[333]??Decode(333,6067,10);
        }

        public static String Text334() {
            return Cache[334]??Decode(334,6077,12);
        }

        public static String Text335() {
            return Cache[335]??Decode(335,6089,15);
        }

        public static String Text336() {
            return Cache[336]??Decode(336,6104,12);
        }

        public static String Text337() {
            return Cache[337]??Decode(337,6116,5);
        }

        public static String Text338() {
            return Cache[338]??Decode(338,6121,11);
        }

        public static String Text339() {
            return Cache[339]??Decode(339,6132,7);
        }

        public static String Text340() {
            return Cache[340]??Decode(340,6139,6);
        }

        public static String Text341() {
            return Cache[341]??Decode(341,6145,10);
        }

        public static String Text342() {
            return Cache[342]??Decode(342,6155,5);
        }

        public static String Text343() {
            // Part of a run of six 6-byte slices, Text343 at 6160 through Text348 at 6190, ending
            // at 6196 where Text349 begins.
            return Cache[343]??Decode(343,6160,6);
        }

        public static String Text344() {
            return Cache[344]??Decode(344,6166,6);
        }

        public static String Text345() {
            return Cache[345]??Decode(345,6172,6);
        }

        public static String Text346() {
            return Cache[346]??Decode(346,6178,6);
        }

        public static String Text347() {
            return Cache[347]??Decode(347,6184,6);
        }

        public static String Text348() {
            return Cache[348]??Decode(348,6190,6);
        }

        public static String Text349() {
            return Cache[349]??Decode(349,6196,9);
        }

        public static String Text350() {
            return Cache[350]??Decode(350,6205,6);
        }

        public static String Text351() {
            return Cache[351]??Decode(351,6211,8);
        }

        public static String Text352() {
            return Cache[352]??Decode(352,6219,5);
        }

        public static String Text353() {
            return Cache[353]??Decode(353,6224,8);
        }

        public static String Text354() {
            // Three bytes at 6232, between Text353 (6224 + 8 = 6232) and Text355 at 6235.
            return Cache[354]??Decode(354,6232,3);
        }

        public static String Text355() {
            return Cache[355]??Decode(355,6235,9);
        }

        public static String Text356() {
            return Cache[356]??Decode(356,6244,9);
        }

        public static String Text357() {
            return Cache[357]??Decode(357,6253,9);
        }

        public static String Text358() {
            // Text358 and Text359 are both 18 bytes long, at 6262 and 6280. Equal lengths do not
            // mean equal text, and each is decoded and cached in its own slot.
            return Cache[358]??Decode(358,6262,18);
        }

        public static String Text359() {
            return Cache[359]??Decode(359,6280,18);
        }

        public static String Text360() {
            return Cache[360]??Decode(360,6298,11);
        }

        public static String Text361() {
            return Cache[361]??Decode(361,6309,11);
        }

        public static String Text362() {
            return Cache[362]??Decode(362,6320,8);
        }

        public static String Text363() {
            return Cache[363]??Decode(363,6328,6);
        }

        public static String Text364() {
            return Cache[364]??Decode(364,6334,12);
        }

        public static String Text365() {
            return Cache[365]??Decode(365,6346,9);
        }

        public static String Text366() {
            return Cache[366]??Decode(366,6355,4);
        }

        public static String Text367() {
            return Cache[367]??Decode(367,6359,5);
        }

        public static String Text368() {
            return Cache[368]??Decode(368,6364,12);
        }

        public static String Text369() {
            return Cache[369]??Decode(369,6376,5);
        }

        public static String Text370() {
            return Cache[370]??Decode(370,6381,9);
        }

        public static String Text371() {
            return Cache[371]??Decode(371,6390,9);
        }

        public static String Text372() {
            return Cache[372]??Decode(372,6399,13);
        }

        public static String Text373() {
            return Cache[373]??Decode(373,6412,13);
        }

        public static String Text374() {
            // The last entry: 10 bytes from 6425, ending at 6435, which is the minimum size of
            // EncodedData. Its index 374 is the highest Cache index, so Cache needs 375 slots. An
            // entry appended after it would take offset 6435 and index 375 and would need a Cache
            // one slot longer.
            return Cache[374]??Decode(374,6425,10);
        }
    }
}
