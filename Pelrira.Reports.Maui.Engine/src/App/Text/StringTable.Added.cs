// Accessors the code calls beyond Text374, in the form of the ones in StringTable.cs. Their texts are not
// shipped with the source (see StringTable.Blank.cs): each one reads an empty slice and returns String.Empty.
using System;

namespace App.Text
{
    internal partial class StringTable
    {
        /// <summary>
        /// Reads the text at slot 379 of Cache. The null-coalescing operator calls Decode only when
        /// the slot holds null; any other value, an empty string included, is returned as it is
        /// without Decode running. When Decode runs, its result is what the caller gets. Whether
        /// that result is then stored in Cache depends on Decode, not on this method. The same
        /// two-step pattern is used by every accessor below.
        /// </summary>
        public static String Text379() {
            return Cache[379]??Decode(379,0,0);
        }

        /// <summary>
        /// In each Text accessor here, the number in the name, the Cache index and the first Decode
        /// argument are the same. Text380 reads slot 380 and, if that is null, calls Decode(380, 0,
        /// 0). When copying an accessor to make a new one, change all three numbers together, or
        /// the method will read one slot and decode another.
        /// </summary>
        public static String Text380() {
            return Cache[380]??Decode(380,0,0);
        }

        /// <summary>
        /// The second and third Decode arguments are zero in every accessor in this part. Only the
        /// first argument changes from one accessor to the next.
        /// </summary>
        public static String Text381() {
            return Cache[381]??Decode(381,0,0);
        }

        public static String Text382() {
            return Cache[382]??Decode(382,0,0);
        }

        /// <summary>
        /// The numbers need not follow on: this accessor reads slot 385 right after the one for
        /// slot 382. Each method names its own slot outright, so leaving a number out moves no
        /// other method's slot.
        /// </summary>
        public static String Text385() {
            return Cache[385]??Decode(385,0,0);
        }

        public static String Text386() {
            return Cache[386]??Decode(386,0,0);
        }

        public static String Text387() {
            return Cache[387]??Decode(387,0,0);
        }

        /// <summary>
        /// Slot 403 is read on its own, between the 380s and the 410s. Every accessor reads one
        /// slot only, so callers can use them in any order and as often as they like.
        /// </summary>
        public static String Text403() {
            return Cache[403]??Decode(403,0,0);
        }

        /// <summary>
        /// Slots 418 to 426 have one accessor each. Each method is static and has no parameters, so
        /// it can be called before any instance exists. It only has to run after Cache has been
        /// initialised.
        /// </summary>
        public static String Text418() {
            return Cache[418]??Decode(418,0,0);
        }

        public static String Text419() {
            return Cache[419]??Decode(419,0,0);
        }

        public static String Text420() {
            return Cache[420]??Decode(420,0,0);
        }

        public static String Text421() {
            return Cache[421]??Decode(421,0,0);
        }

        public static String Text422() {
            return Cache[422]??Decode(422,0,0);
        }

        public static String Text423() {
            return Cache[423]??Decode(423,0,0);
        }

        public static String Text424() {
            return Cache[424]??Decode(424,0,0);
        }

        public static String Text425() {
            return Cache[425]??Decode(425,0,0);
        }

        public static String Text426() {
            return Cache[426]??Decode(426,0,0);
        }

        /// <summary>
        /// Slots 463 to 471 follow on one by one. The only difference between these methods is the
        /// index literal used twice in the body.
        /// </summary>
        public static String Text463() {
            return Cache[463]??Decode(463,0,0);
        }

        public static String Text464() {
            return Cache[464]??Decode(464,0,0);
        }

        public static String Text465() {
            return Cache[465]??Decode(465,0,0);
        }

        public static String Text466() {
            return Cache[466]??Decode(466,0,0);
        }

        public static String Text467() {
            return Cache[467]??Decode(467,0,0);
        }

        public static String Text468() {
            return Cache[468]??Decode(468,0,0);
        }

        public static String Text469() {
            return Cache[469]??Decode(469,0,0);
        }

        public static String Text470() {
            return Cache[470]??Decode(470,0,0);
        }

        public static String Text471() {
            return Cache[471]??Decode(471,0,0);
        }

        /// <summary>
        /// A single slot between runs. The method still checks Cache first and calls Decode only on
        /// null, in the same way as the longer runs.
        /// </summary>
        public static String Text476() {
            return Cache[476]??Decode(476,0,0);
        }

        public static String Text482() {
            return Cache[482]??Decode(482,0,0);
        }

        public static String Text495() {
            return Cache[495]??Decode(495,0,0);
        }

        public static String Text496() {
            return Cache[496]??Decode(496,0,0);
        }

        public static String Text497() {
            return Cache[497]??Decode(497,0,0);
        }

        public static String Text498() {
            return Cache[498]??Decode(498,0,0);
        }

        public static String Text511() {
            return Cache[511]??Decode(511,0,0);
        }

        /// <summary>
        /// From here the slot numbers step past 600 with gaps. The index has to be valid for Cache,
        /// or the indexer access fails before the null check is reached.
        /// </summary>
        public static String Text600() {
            return Cache[600]??Decode(600,0,0);
        }

        public static String Text611() {
            return Cache[611]??Decode(611,0,0);
        }

        public static String Text618() {
            return Cache[618]??Decode(618,0,0);
        }

        public static String Text619() {
            return Cache[619]??Decode(619,0,0);
        }

        public static String Text620() {
            return Cache[620]??Decode(620,0,0);
        }

        public static String Text652() {
            return Cache[652]??Decode(652,0,0);
        }

        public static String Text678() {
            return Cache[678]??Decode(678,0,0);
        }

        public static String Text680() {
            return Cache[680]??Decode(680,0,0);
        }

        /// <summary>
        /// Slots 762 and 766 to 815 start the longest run in the 700s and 800s. Every method in the
        /// run has the same shape, Cache[n] ?? Decode(n, 0, 0), with only n changing.
        /// </summary>
        public static String Text762() {
            return Cache[762]??Decode(762,0,0);
        }

        public static String Text766() {
            return Cache[766]??Decode(766,0,0);
        }

        public static String Text767() {
            return Cache[767]??Decode(767,0,0);
        }

        public static String Text768() {
            return Cache[768]??Decode(768,0,0);
        }

        public static String Text769() {
            return Cache[769]??Decode(769,0,0);
        }

        public static String Text770() {
            return Cache[770]??Decode(770,0,0);
        }

        public static String Text771() {
            return Cache[771]??Decode(771,0,0);
        }

        public static String Text772() {
            return Cache[772]??Decode(772,0,0);
        }

        public static String Text773() {
            return Cache[773]??Decode(773,0,0);
        }

        public static String Text774() {
            return Cache[774]??Decode(774,0,0);
        }

        public static String Text775() {
            return Cache[775]??Decode(775,0,0);
        }

        public static String Text776() {
            return Cache[776]??Decode(776,0,0);
        }

        public static String Text777() {
            return Cache[777]??Decode(777,0,0);
        }

        public static String Text778() {
            return Cache[778]??Decode(778,0,0);
        }

        public static String Text779() {
            return Cache[779]??Decode(779,0,0);
        }

        public static String Text780() {
            return Cache[780]??Decode(780,0,0);
        }

        public static String Text781() {
            return Cache[781]??Decode(781,0,0);
        }

        public static String Text782() {
            return Cache[782]??Decode(782,0,0);
        }

        public static String Text783() {
            return Cache[783]??Decode(783,0,0);
        }

        public static String Text784() {
            return Cache[784]??Decode(784,0,0);
        }

        public static String Text785() {
            return Cache[785]??Decode(785,0,0);
        }

        public static String Text786() {
            return Cache[786]??Decode(786,0,0);
        }

        public static String Text787() {
            return Cache[787]??Decode(787,0,0);
        }

        /// <summary>
        /// Text788 reads slot 788. A non-null value there is returned without Decode running, so
        /// any string already in the slot is what the caller receives.
        /// </summary>
        public static String Text788() {
            return Cache[788]??Decode(788,0,0);
        }

        public static String Text789() {
            return Cache[789]??Decode(789,0,0);
        }

        public static String Text790() {
            return Cache[790]??Decode(790,0,0);
        }

        public static String Text791() {
            return Cache[791]??Decode(791,0,0);
        }

        public static String Text792() {
            return Cache[792]??Decode(792,0,0);
        }

        public static String Text793() {
            return Cache[793]??Decode(793,0,0);
        }

        public static String Text794() {
            return Cache[794]??Decode(794,0,0);
        }

        public static String Text795() {
            return Cache[795]??Decode(795,0,0);
        }

        public static String Text796() {
            return Cache[796]??Decode(796,0,0);
        }

        public static String Text797() {
            return Cache[797]??Decode(797,0,0);
        }

        public static String Text798() {
            return Cache[798]??Decode(798,0,0);
        }

        public static String Text799() {
            return Cache[799]??Decode(799,0,0);
        }

        public static String Text800() {
            return Cache[800]??Decode(800,0,0);
        }

        public static String Text801() {
            return Cache[801]??Decode(801,0,0);
        }

        public static String Text802() {
            return Cache[802]??Decode(802,0,0);
        }

        public static String Text803() {
            return Cache[803]??Decode(803,0,0);
        }

        public static String Text804() {
            return Cache[804]??Decode(804,0,0);
        }

        public static String Text805() {
            return Cache[805]??Decode(805,0,0);
        }

        public static String Text806() {
            return Cache[806]??Decode(806,0,0);
        }

        public static String Text807() {
            return Cache[807]??Decode(807,0,0);
        }

        public static String Text808() {
            return Cache[808]??Decode(808,0,0);
        }

        public static String Text809() {
            return Cache[809]??Decode(809,0,0);
        }

        public static String Text810() {
            return Cache[810]??Decode(810,0,0);
        }

        public static String Text811() {
            return Cache[811]??Decode(811,0,0);
        }

        public static String Text812() {
            return Cache[812]??Decode(812,0,0);
        }

        public static String Text813() {
            return Cache[813]??Decode(813,0,0);
        }

        public static String Text814() {
            return Cache[814]??Decode(814,0,0);
        }

        public static String Text815() {
            return Cache[815]??Decode(815,0,0);
        }

        /// <summary>
        /// After slot 815 the numbers jump to 1082. The slot index is written as a literal, so the
        /// gap changes nothing about how these accessors work.
        /// </summary>
        public static String Text1082() {
            return Cache[1082]??Decode(1082,0,0);
        }

        public static String Text1085() {
            return Cache[1085]??Decode(1085,0,0);
        }

        public static String Text1094() {
            return Cache[1094]??Decode(1094,0,0);
        }

        public static String Text1129() {
            return Cache[1129]??Decode(1129,0,0);
        }

        public static String Text1136() {
            return Cache[1136]??Decode(1136,0,0);
        }

        public static String Text1138() {
            return Cache[1138]??Decode(1138,0,0);
        }

        public static String Text1143() {
            return Cache[1143]??Decode(1143,0,0);
        }

        public static String Text1144() {
            return Cache[1144]??Decode(1144,0,0);
        }

        public static String Text1145() {
            return Cache[1145]??Decode(1145,0,0);
        }

        public static String Text1148() {
            return Cache[1148]??Decode(1148,0,0);
        }

        public static String Text1151() {
            return Cache[1151]??Decode(1151,0,0);
        }

        public static String Text1154() {
            return Cache[1154]??Decode(1154,0,0);
        }

        public static String Text1156() {
            return Cache[1156]??Decode(1156,0,0);
        }

        public static String Text1160() {
            return Cache[1160]??Decode(1160,0,0);
        }

        public static String Text1162() {
            return Cache[1162]??Decode(1162,0,0);
        }

        public static String Text1165() {
            return Cache[1165]??Decode(1165,0,0);
        }

        public static String Text1167() {
            return Cache[1167]??Decode(1167,0,0);
        }

        public static String Text1169() {
            return Cache[1169]??Decode(1169,0,0);
        }

        public static String Text1171() {
            return Cache[1171]??Decode(1171,0,0);
        }

        public static String Text1173() {
            return Cache[1173]??Decode(1173,0,0);
        }

        public static String Text1175() {
            return Cache[1175]??Decode(1175,0,0);
        }

        public static String Text1177() {
            return Cache[1177]??Decode(1177,0,0);
        }

        /// <summary>
        /// Slots 1227 and 1237 are single, spaced-out entries. As elsewhere, Decode receives 1227
        /// or 1237 as its first argument and zero for the other two.
        /// </summary>
        public static String Text1227() {
            return Cache[1227]??Decode(1227,0,0);
        }

        public static String Text1237() {
            return Cache[1237]??Decode(1237,0,0);
        }

        public static String Text1302() {
            return Cache[1302]??Decode(1302,0,0);
        }

        public static String Text1304() {
            return Cache[1304]??Decode(1304,0,0);
        }

        public static String Text1320() {
            return Cache[1320]??Decode(1320,0,0);
        }

        public static String Text1323() {
            return Cache[1323]??Decode(1323,0,0);
        }

        public static String Text1391() {
            return Cache[1391]??Decode(1391,0,0);
        }

        public static String Text1392() {
            return Cache[1392]??Decode(1392,0,0);
        }

        public static String Text1459() {
            return Cache[1459]??Decode(1459,0,0);
        }

        public static String Text1460() {
            return Cache[1460]??Decode(1460,0,0);
        }

        public static String Text1464() {
            return Cache[1464]??Decode(1464,0,0);
        }

        public static String Text1467() {
            return Cache[1467]??Decode(1467,0,0);
        }

        public static String Text1468() {
            return Cache[1468]??Decode(1468,0,0);
        }

        public static String Text1474() {
            return Cache[1474]??Decode(1474,0,0);
        }

        /// <summary>
        /// Slot 1482, then a run from 1507. Each accessor reads Cache once, and calls Decode at
        /// most once on each call.
        /// </summary>
        public static String Text1482() {
            return Cache[1482]??Decode(1482,0,0);
        }

        public static String Text1507() {
            return Cache[1507]??Decode(1507,0,0);
        }

        public static String Text1508() {
            return Cache[1508]??Decode(1508,0,0);
        }

        public static String Text1509() {
            return Cache[1509]??Decode(1509,0,0);
        }

        public static String Text1513() {
            return Cache[1513]??Decode(1513,0,0);
        }

        public static String Text1527() {
            return Cache[1527]??Decode(1527,0,0);
        }

        public static String Text1528() {
            return Cache[1528]??Decode(1528,0,0);
        }

        public static String Text1535() {
            return Cache[1535]??Decode(1535,0,0);
        }

        public static String Text1537() {
            return Cache[1537]??Decode(1537,0,0);
        }

        public static String Text1544() {
            return Cache[1544]??Decode(1544,0,0);
        }

        public static String Text1545() {
            return Cache[1545]??Decode(1545,0,0);
        }

        public static String Text1546() {
            return Cache[1546]??Decode(1546,0,0);
        }

        public static String Text1547() {
            return Cache[1547]??Decode(1547,0,0);
        }

        public static String Text1548() {
            return Cache[1548]??Decode(1548,0,0);
        }

        public static String Text1549() {
            return Cache[1549]??Decode(1549,0,0);
        }

        public static String Text1550() {
            return Cache[1550]??Decode(1550,0,0);
        }

        public static String Text1551() {
            return Cache[1551]??Decode(1551,0,0);
        }

        public static String Text1552() {
            return Cache[1552]??Decode(1552,0,0);
        }

        public static String Text1553() {
            return Cache[1553]??Decode(1553,0,0);
        }

        public static String Text1554() {
            return Cache[1554]??Decode(1554,0,0);
        }

        public static String Text1555() {
            return Cache[1555]??Decode(1555,0,0);
        }

        /// <summary>
        /// Text1556 reads slot 1556, and the next accessor reads slot 1558. Each method reads only
        /// the slot its own body names.
        /// </summary>
        public static String Text1556() {
            return Cache[1556]??Decode(1556,0,0);
        }

        public static String Text1558() {
            return Cache[1558]??Decode(1558,0,0);
        }

        public static String Text1559() {
            return Cache[1559]??Decode(1559,0,0);
        }

        public static String Text1560() {
            return Cache[1560]??Decode(1560,0,0);
        }

        public static String Text1561() {
            return Cache[1561]??Decode(1561,0,0);
        }

        public static String Text1562() {
            return Cache[1562]??Decode(1562,0,0);
        }

        public static String Text1563() {
            return Cache[1563]??Decode(1563,0,0);
        }

        public static String Text1564() {
            return Cache[1564]??Decode(1564,0,0);
        }

        public static String Text1565() {
            return Cache[1565]??Decode(1565,0,0);
        }

        public static String Text1566() {
            return Cache[1566]??Decode(1566,0,0);
        }

        public static String Text1567() {
            return Cache[1567]??Decode(1567,0,0);
        }

        public static String Text1568() {
            return Cache[1568]??Decode(1568,0,0);
        }

        public static String Text1571() {
            return Cache[1571]??Decode(1571,0,0);
        }

        public static String Text1575() {
            return Cache[1575]??Decode(1575,0,0);
        }

        public static String Text1576() {
            return Cache[1576]??Decode(1576,0,0);
        }

        public static String Text1577() {
            return Cache[1577]??Decode(1577,0,0);
        }

        public static String Text1590() {
            return Cache[1590]??Decode(1590,0,0);
        }

        public static String Text1651() {
            return Cache[1651]??Decode(1651,0,0);
        }

        public static String Text1656() {
            return Cache[1656]??Decode(1656,0,0);
        }

        /// <summary>
        /// Slots 1763 and 1764, then 1796 onward, begin the run that continues unbroken up to 2002.
        /// </summary>
        public static String Text1763() {
            return Cache[1763]??Decode(1763,0,0);
        }

        public static String Text1764() {
            return Cache[1764]??Decode(1764,0,0);
        }

        public static String Text1796() {
            return Cache[1796]??Decode(1796,0,0);
        }

        public static String Text1797() {
            return Cache[1797]??Decode(1797,0,0);
        }

        public static String Text1798() {
            return Cache[1798]??Decode(1798,0,0);
        }

        public static String Text1799() {
            return Cache[1799]??Decode(1799,0,0);
        }

        public static String Text1800() {
            return Cache[1800]??Decode(1800,0,0);
        }

        public static String Text1801() {
            return Cache[1801]??Decode(1801,0,0);
        }

        public static String Text1802() {
            return Cache[1802]??Decode(1802,0,0);
        }

        public static String Text1803() {
            return Cache[1803]??Decode(1803,0,0);
        }

        public static String Text1804() {
            return Cache[1804]??Decode(1804,0,0);
        }

        public static String Text1805() {
            return Cache[1805]??Decode(1805,0,0);
        }

        public static String Text1806() {
            return Cache[1806]??Decode(1806,0,0);
        }

        public static String Text1807() {
            return Cache[1807]??Decode(1807,0,0);
        }

        public static String Text1808() {
            return Cache[1808]??Decode(1808,0,0);
        }

        public static String Text1809() {
            return Cache[1809]??Decode(1809,0,0);
        }

        public static String Text1810() {
            return Cache[1810]??Decode(1810,0,0);
        }

        public static String Text1811() {
            return Cache[1811]??Decode(1811,0,0);
        }

        public static String Text1812() {
            return Cache[1812]??Decode(1812,0,0);
        }

        public static String Text1813() {
            return Cache[1813]??Decode(1813,0,0);
        }

        public static String Text1814() {
            return Cache[1814]??Decode(1814,0,0);
        }

        public static String Text1815() {
            return Cache[1815]??Decode(1815,0,0);
        }

        public static String Text1816() {
            return Cache[1816]??Decode(1816,0,0);
        }

        public static String Text1817() {
            return Cache[1817]??Decode(1817,0,0);
        }

        public static String Text1818() {
            return Cache[1818]??Decode(1818,0,0);
        }

        public static String Text1819() {
            return Cache[1819]??Decode(1819,0,0);
        }

        public static String Text1820() {
            return Cache[1820]??Decode(1820,0,0);
        }

        public static String Text1821() {
            return Cache[1821]??Decode(1821,0,0);
        }

        public static String Text1822() {
            return Cache[1822]??Decode(1822,0,0);
        }

        public static String Text1823() {
            return Cache[1823]??Decode(1823,0,0);
        }

        public static String Text1824() {
            return Cache[1824]??Decode(1824,0,0);
        }

        public static String Text1825() {
            return Cache[1825]??Decode(1825,0,0);
        }

        public static String Text1826() {
            return Cache[1826]??Decode(1826,0,0);
        }

        public static String Text1827() {
            return Cache[1827]??Decode(1827,0,0);
        }

        public static String Text1828() {
            return Cache[1828]??Decode(1828,0,0);
        }

        public static String Text1829() {
            return Cache[1829]??Decode(1829,0,0);
        }

        public static String Text1830() {
            return Cache[1830]??Decode(1830,0,0);
        }

        public static String Text1831() {
            return Cache[1831]??Decode(1831,0,0);
        }

        public static String Text1832() {
            return Cache[1832]??Decode(1832,0,0);
        }

        public static String Text1833() {
            return Cache[1833]??Decode(1833,0,0);
        }

        public static String Text1834() {
            return Cache[1834]??Decode(1834,0,0);
        }

        public static String Text1835() {
            return Cache[1835]??Decode(1835,0,0);
        }

        public static String Text1836() {
            return Cache[1836]??Decode(1836,0,0);
        }

        public static String Text1837() {
            return Cache[1837]??Decode(1837,0,0);
        }

        public static String Text1838() {
            return Cache[1838]??Decode(1838,0,0);
        }

        public static String Text1839() {
            return Cache[1839]??Decode(1839,0,0);
        }

        public static String Text1840() {
            return Cache[1840]??Decode(1840,0,0);
        }

        public static String Text1841() {
            return Cache[1841]??Decode(1841,0,0);
        }

        public static String Text1842() {
            return Cache[1842]??Decode(1842,0,0);
        }

        public static String Text1843() {
            return Cache[1843]??Decode(1843,0,0);
        }

        public static String Text1844() {
            return Cache[1844]??Decode(1844,0,0);
        }

        public static String Text1845() {
            return Cache[1845]??Decode(1845,0,0);
        }

        public static String Text1846() {
            return Cache[1846]??Decode(1846,0,0);
        }

        public static String Text1847() {
            return Cache[1847]??Decode(1847,0,0);
        }

        public static String Text1848() {
            return Cache[1848]??Decode(1848,0,0);
        }

        public static String Text1849() {
            return Cache[1849]??Decode(1849,0,0);
        }

        public static String Text1850() {
            return Cache[1850]??Decode(1850,0,0);
        }

        public static String Text1851() {
            return Cache[1851]??Decode(1851,0,0);
        }

        public static String Text1852() {
            return Cache[1852]??Decode(1852,0,0);
        }

        public static String Text1853() {
            return Cache[1853]??Decode(1853,0,0);
        }

        public static String Text1854() {
            return Cache[1854]??Decode(1854,0,0);
        }

        public static String Text1855() {
            return Cache[1855]??Decode(1855,0,0);
        }

        public static String Text1856() {
            return Cache[1856]??Decode(1856,0,0);
        }

        public static String Text1857() {
            return Cache[1857]??Decode(1857,0,0);
        }

        public static String Text1858() {
            return Cache[1858]??Decode(1858,0,0);
        }

        public static String Text1859() {
            return Cache[1859]??Decode(1859,0,0);
        }

        public static String Text1860() {
            return Cache[1860]??Decode(1860,0,0);
        }

        public static String Text1861() {
            return Cache[1861]??Decode(1861,0,0);
        }

        public static String Text1862() {
            return Cache[1862]??Decode(1862,0,0);
        }

        public static String Text1863() {
            return Cache[1863]??Decode(1863,0,0);
        }

        public static String Text1864() {
            return Cache[1864]??Decode(1864,0,0);
        }

        public static String Text1865() {
            return Cache[1865]??Decode(1865,0,0);
        }

        public static String Text1866() {
            return Cache[1866]??Decode(1866,0,0);
        }

        public static String Text1867() {
            return Cache[1867]??Decode(1867,0,0);
        }

        public static String Text1868() {
            return Cache[1868]??Decode(1868,0,0);
        }

        public static String Text1869() {
            return Cache[1869]??Decode(1869,0,0);
        }

        public static String Text1870() {
            return Cache[1870]??Decode(1870,0,0);
        }

        public static String Text1871() {
            return Cache[1871]??Decode(1871,0,0);
        }

        public static String Text1872() {
            return Cache[1872]??Decode(1872,0,0);
        }

        public static String Text1873() {
            return Cache[1873]??Decode(1873,0,0);
        }

        public static String Text1874() {
            return Cache[1874]??Decode(1874,0,0);
        }

        public static String Text1875() {
            return Cache[1875]??Decode(1875,0,0);
        }

        public static String Text1876() {
            return Cache[1876]??Decode(1876,0,0);
        }

        public static String Text1877() {
            return Cache[1877]??Decode(1877,0,0);
        }

        public static String Text1878() {
            return Cache[1878]??Decode(1878,0,0);
        }

        public static String Text1879() {
            return Cache[1879]??Decode(1879,0,0);
        }

        public static String Text1880() {
            return Cache[1880]??Decode(1880,0,0);
        }

        public static String Text1881() {
            return Cache[1881]??Decode(1881,0,0);
        }

        public static String Text1882() {
            return Cache[1882]??Decode(1882,0,0);
        }

        public static String Text1883() {
            return Cache[1883]??Decode(1883,0,0);
        }

        public static String Text1884() {
            return Cache[1884]??Decode(1884,0,0);
        }

        public static String Text1885() {
            return Cache[1885]??Decode(1885,0,0);
        }

        public static String Text1886() {
            return Cache[1886]??Decode(1886,0,0);
        }

        public static String Text1887() {
            return Cache[1887]??Decode(1887,0,0);
        }

        public static String Text1888() {
            return Cache[1888]??Decode(1888,0,0);
        }

        public static String Text1889() {
            return Cache[1889]??Decode(1889,0,0);
        }

        /// <summary>
        /// Text1890 lies in the middle of the 1796 to 2002 run. Its slot index and Decode argument
        /// are both 1890, which matches the name.
        /// </summary>
        public static String Text1890() {
            return Cache[1890]??Decode(1890,0,0);
        }

        public static String Text1891() {
            return Cache[1891]??Decode(1891,0,0);
        }

        public static String Text1892() {
            return Cache[1892]??Decode(1892,0,0);
        }

        public static String Text1893() {
            return Cache[1893]??Decode(1893,0,0);
        }

        public static String Text1894() {
            return Cache[1894]??Decode(1894,0,0);
        }

        public static String Text1895() {
            return Cache[1895]??Decode(1895,0,0);
        }

        public static String Text1896() {
            return Cache[1896]??Decode(1896,0,0);
        }

        public static String Text1897() {
            return Cache[1897]??Decode(1897,0,0);
        }

        public static String Text1898() {
            return Cache[1898]??Decode(1898,0,0);
        }

        public static String Text1899() {
            return Cache[1899]??Decode(1899,0,0);
        }

        public static String Text1900() {
            return Cache[1900]??Decode(1900,0,0);
        }

        public static String Text1901() {
            return Cache[1901]??Decode(1901,0,0);
        }

        public static String Text1902() {
            return Cache[1902]??Decode(1902,0,0);
        }

        public static String Text1903() {
            return Cache[1903]??Decode(1903,0,0);
        }

        public static String Text1904() {
            return Cache[1904]??Decode(1904,0,0);
        }

        public static String Text1905() {
            return Cache[1905]??Decode(1905,0,0);
        }

        public static String Text1906() {
            return Cache[1906]??Decode(1906,0,0);
        }

        public static String Text1907() {
            return Cache[1907]??Decode(1907,0,0);
        }

        public static String Text1908() {
            return Cache[1908]??Decode(1908,0,0);
        }

        public static String Text1909() {
            return Cache[1909]??Decode(1909,0,0);
        }

        public static String Text1910() {
            return Cache[1910]??Decode(1910,0,0);
        }

        public static String Text1911() {
            return Cache[1911]??Decode(1911,0,0);
        }

        public static String Text1912() {
            return Cache[1912]??Decode(1912,0,0);
        }

        public static String Text1913() {
            return Cache[1913]??Decode(1913,0,0);
        }

        public static String Text1914() {
            return Cache[1914]??Decode(1914,0,0);
        }

        public static String Text1915() {
            return Cache[1915]??Decode(1915,0,0);
        }

        public static String Text1916() {
            return Cache[1916]??Decode(1916,0,0);
        }

        public static String Text1917() {
            return Cache[1917]??Decode(1917,0,0);
        }

        public static String Text1918() {
            return Cache[1918]??Decode(1918,0,0);
        }

        public static String Text1919() {
            return Cache[1919]??Decode(1919,0,0);
        }

        public static String Text1920() {
            return Cache[1920]??Decode(1920,0,0);
        }

        public static String Text1921() {
            return Cache[1921]??Decode(1921,0,0);
        }

        public static String Text1922() {
            return Cache[1922]??Decode(1922,0,0);
        }

        public static String Text1923() {
            return Cache[1923]??Decode(1923,0,0);
        }

        public static String Text1924() {
            return Cache[1924]??Decode(1924,0,0);
        }

        public static String Text1925() {
            return Cache[1925]??Decode(1925,0,0);
        }

        public static String Text1926() {
            return Cache[1926]??Decode(1926,0,0);
        }

        public static String Text1927() {
            return Cache[1927]??Decode(1927,0,0);
        }

        public static String Text1928() {
            return Cache[1928]??Decode(1928,0,0);
        }

        public static String Text1929() {
            return Cache[1929]??Decode(1929,0,0);
        }

        public static String Text1930() {
            return Cache[1930]??Decode(1930,0,0);
        }

        public static String Text1931() {
            return Cache[1931]??Decode(1931,0,0);
        }

        public static String Text1932() {
            return Cache[1932]??Decode(1932,0,0);
        }

        public static String Text1933() {
            return Cache[1933]??Decode(1933,0,0);
        }

        public static String Text1934() {
            return Cache[1934]??Decode(1934,0,0);
        }

        public static String Text1935() {
            return Cache[1935]??Decode(1935,0,0);
        }

        public static String Text1936() {
            return Cache[1936]??Decode(1936,0,0);
        }

        public static String Text1937() {
            return Cache[1937]??Decode(1937,0,0);
        }

        public static String Text1938() {
            return Cache[1938]??Decode(1938,0,0);
        }

        public static String Text1939() {
            return Cache[1939]??Decode(1939,0,0);
        }

        public static String Text1940() {
            return Cache[1940]??Decode(1940,0,0);
        }

        public static String Text1941() {
            return Cache[1941]??Decode(1941,0,0);
        }

        public static String Text1942() {
            return Cache[1942]??Decode(1942,0,0);
        }

        public static String Text1943() {
            return Cache[1943]??Decode(1943,0,0);
        }

        public static String Text1944() {
            return Cache[1944]??Decode(1944,0,0);
        }

        public static String Text1945() {
            return Cache[1945]??Decode(1945,0,0);
        }

        public static String Text1946() {
            return Cache[1946]??Decode(1946,0,0);
        }

        public static String Text1947() {
            return Cache[1947]??Decode(1947,0,0);
        }

        public static String Text1948() {
            return Cache[1948]??Decode(1948,0,0);
        }

        public static String Text1949() {
            return Cache[1949]??Decode(1949,0,0);
        }

        public static String Text1950() {
            return Cache[1950]??Decode(1950,0,0);
        }

        public static String Text1951() {
            return Cache[1951]??Decode(1951,0,0);
        }

        public static String Text1952() {
            return Cache[1952]??Decode(1952,0,0);
        }

        public static String Text1953() {
            return Cache[1953]??Decode(1953,0,0);
        }

        public static String Text1954() {
            return Cache[1954]??Decode(1954,0,0);
        }

        public static String Text1955() {
            return Cache[1955]??Decode(1955,0,0);
        }

        public static String Text1956() {
            return Cache[1956]??Decode(1956,0,0);
        }

        public static String Text1957() {
            return Cache[1957]??Decode(1957,0,0);
        }

        public static String Text1958() {
            return Cache[1958]??Decode(1958,0,0);
        }

        public static String Text1959() {
            return Cache[1959]??Decode(1959,0,0);
        }

        public static String Text1960() {
            return Cache[1960]??Decode(1960,0,0);
        }

        public static String Text1961() {
            return Cache[1961]??Decode(1961,0,0);
        }

        public static String Text1962() {
            return Cache[1962]??Decode(1962,0,0);
        }

        public static String Text1963() {
            return Cache[1963]??Decode(1963,0,0);
        }

        public static String Text1964() {
            return Cache[1964]??Decode(1964,0,0);
        }

        public static String Text1965() {
            return Cache[1965]??Decode(1965,0,0);
        }

        public static String Text1966() {
            return Cache[1966]??Decode(1966,0,0);
        }

        public static String Text1967() {
            return Cache[1967]??Decode(1967,0,0);
        }

        public static String Text1968() {
            return Cache[1968]??Decode(1968,0,0);
        }

        public static String Text1969() {
            return Cache[1969]??Decode(1969,0,0);
        }

        public static String Text1970() {
            return Cache[1970]??Decode(1970,0,0);
        }

        public static String Text1971() {
            return Cache[1971]??Decode(1971,0,0);
        }

        public static String Text1972() {
            return Cache[1972]??Decode(1972,0,0);
        }

        public static String Text1973() {
            return Cache[1973]??Decode(1973,0,0);
        }

        public static String Text1974() {
            return Cache[1974]??Decode(1974,0,0);
        }

        public static String Text1975() {
            return Cache[1975]??Decode(1975,0,0);
        }

        public static String Text1976() {
            return Cache[1976]??Decode(1976,0,0);
        }

        public static String Text1977() {
            return Cache[1977]??Decode(1977,0,0);
        }

        public static String Text1978() {
            return Cache[1978]??Decode(1978,0,0);
        }

        public static String Text1979() {
            return Cache[1979]??Decode(1979,0,0);
        }

        public static String Text1980() {
            return Cache[1980]??Decode(1980,0,0);
        }

        public static String Text1981() {
            return Cache[1981]??Decode(1981,0,0);
        }

        public static String Text1982() {
            return Cache[1982]??Decode(1982,0,0);
        }

        public static String Text1983() {
            return Cache[1983]??Decode(1983,0,0);
        }

        public static String Text1984() {
            return Cache[1984]??Decode(1984,0,0);
        }

        public static String Text1985() {
            return Cache[1985]??Decode(1985,0,0);
        }

        public static String Text1986() {
            return Cache[1986]??Decode(1986,0,0);
        }

        public static String Text1987() {
            return Cache[1987]??Decode(1987,0,0);
        }

        public static String Text1988() {
            return Cache[1988]??Decode(1988,0,0);
        }

        public static String Text1989() {
            return Cache[1989]??Decode(1989,0,0);
        }

        public static String Text1990() {
            return Cache[1990]??Decode(1990,0,0);
        }

        public static String Text1991() {
            return Cache[1991]??Decode(1991,0,0);
        }

        public static String Text1992() {
            return Cache[1992]??Decode(1992,0,0);
        }

        public static String Text1993() {
            return Cache[1993]??Decode(1993,0,0);
        }

        public static String Text1994() {
            return Cache[1994]??Decode(1994,0,0);
        }

        public static String Text1995() {
            return Cache[1995]??Decode(1995,0,0);
        }

        public static String Text1996() {
            return Cache[1996]??Decode(1996,0,0);
        }

        public static String Text1997() {
            return Cache[1997]??Decode(1997,0,0);
        }

        public static String Text1998() {
            return Cache[1998]??Decode(1998,0,0);
        }

        public static String Text1999() {
            return Cache[1999]??Decode(1999,0,0);
        }

        /// <summary>
        /// Text2000 still follows the naming rule: the number in the name is the slot and the
        /// Decode key.
        /// </summary>
        public static String Text2000() {
            return Cache[2000]??Decode(2000,0,0);
        }

        public static String Text2001() {
            return Cache[2001]??Decode(2001,0,0);
        }

        public static String Text2002() {
            return Cache[2002]??Decode(2002,0,0);
        }

        /// <summary>
        /// Slot 2004, then 2005 and 2007. Slots 2003 and 2006 are passed over here.
        /// </summary>
        public static String Text2004() {
            return Cache[2004]??Decode(2004,0,0);
        }

        public static String Text2005() {
            return Cache[2005]??Decode(2005,0,0);
        }

        public static String Text2007() {
            return Cache[2007]??Decode(2007,0,0);
        }

        public static String Text2122() {
            return Cache[2122]??Decode(2122,0,0);
        }

        public static String Text2128() {
            return Cache[2128]??Decode(2128,0,0);
        }

        public static String Text2129() {
            return Cache[2129]??Decode(2129,0,0);
        }

        /// <summary>
        /// Text2199 is the last accessor whose name carries its slot number. From the next method
        /// on, the name no longer shows the slot, so the index has to be read from the body.
        /// </summary>
        public static String Text2199() {
            return Cache[2199]??Decode(2199,0,0);
        }

        /// <summary>
        /// Named accessors start at slot 2200 and take consecutive slots up to 2354. The slots
        /// follow the accessor names in ordinal string order, with capitals before lower case. For
        /// example, GZ at 2221 comes just before GlyfTag at 2222, and VendorId at 2292 comes just
        /// before dK at 2293. A new named accessor needs its own unused slot in both places, the
        /// Cache index and the Decode argument.
        /// </summary>
        public static String BackgroundImageName() {
            return Cache[2200]??Decode(2200,0,0);
        }

        public static String BackgroundImageObjectName() {
            return Cache[2201]??Decode(2201,0,0);
        }

        /// <summary>
        /// BackgroundImagePathKey reads slot 2202, one after BackgroundImageObjectName at 2201. Its
        /// result comes from Cache or from Decode in exactly the same way as for the numbered
        /// accessors; nothing in the method depends on its name.
        /// </summary>
        public static String BackgroundImagePathKey() {
            return Cache[2202]??Decode(2202,0,0);
        }

        public static String BareNamePattern() {
            return Cache[2203]??Decode(2203,0,0);
        }

        public static String CmapTag() {
            return Cache[2204]??Decode(2204,0,0);
        }

        public static String CollectionElementName() {
            return Cache[2205]??Decode(2205,0,0);
        }

        public static String DataMatrixSizeHelp() {
            return Cache[2206]??Decode(2206,0,0);
        }

        public static String DataMatrixSizePattern() {
            return Cache[2207]??Decode(2207,0,0);
        }

        public static String DefaultCreator() {
            return Cache[2208]??Decode(2208,0,0);
        }

        public static String DefaultProducer() {
            return Cache[2209]??Decode(2209,0,0);
        }

        public static String DroppedTableTag() {
            return Cache[2210]??Decode(2210,0,0);
        }

        /// <summary>
        /// Four accessors with numbered names take slots 2211 to 2214, in the same order as the
        /// digits in their names.
        /// </summary>
        public static String ExcludedTableTag1() {
            return Cache[2211]??Decode(2211,0,0);
        }

        public static String ExcludedTableTag2() {
            return Cache[2212]??Decode(2212,0,0);
        }

        public static String ExcludedTableTag3() {
            return Cache[2213]??Decode(2213,0,0);
        }

        public static String ExcludedTableTag4() {
            return Cache[2214]??Decode(2214,0,0);
        }

        public static String FontFamilyName() {
            return Cache[2215]??Decode(2215,0,0);
        }

        public static String FontStyleName() {
            return Cache[2216]??Decode(2216,0,0);
        }

        /// <summary>
        /// GO reads slot 2217, or calls Decode(2217, 0, 0) when that slot is null. Nothing shown
        /// here says more about this member than that.
        /// </summary>
        public static String GO() {
            return Cache[2217]??Decode(2217,0,0);
        }

        public static String GW() {
            return Cache[2218]??Decode(2218,0,0);
        }

        public static String GX() {
            return Cache[2219]??Decode(2219,0,0);
        }

        public static String GY() {
            return Cache[2220]??Decode(2220,0,0);
        }

        public static String GZ() {
            return Cache[2221]??Decode(2221,0,0);
        }

        public static String GlyfTag() {
            return Cache[2222]??Decode(2222,0,0);
        }

        /// <summary>
        /// Lower-case second letters sort after capitals, which is why Gw at 2223 follows GlyfTag
        /// at 2222 rather than GW at 2218.
        /// </summary>
        public static String Gw() {
            return Cache[2223]??Decode(2223,0,0);
        }

        public static String Gx() {
            return Cache[2224]??Decode(2224,0,0);
        }

        public static String Gy() {
            return Cache[2225]??Decode(2225,0,0);
        }

        public static String Gz() {
            return Cache[2226]??Decode(2226,0,0);
        }

        public static String HeadTag() {
            return Cache[2227]??Decode(2227,0,0);
        }

        public static String HheaTag() {
            return Cache[2228]??Decode(2228,0,0);
        }

        public static String HmtxTag() {
            return Cache[2229]??Decode(2229,0,0);
        }

        /// <summary>
        /// IF takes slot 2230. The IV, IX, Iv and Ix accessors close by are separate methods with
        /// separate slots, even though their names differ only in letter case.
        /// </summary>
        public static String IF() {
            return Cache[2230]??Decode(2230,0,0);
        }

        public static String IV() {
            return Cache[2231]??Decode(2231,0,0);
        }

        public static String IX() {
            return Cache[2232]??Decode(2232,0,0);
        }

        /// <summary>
        /// ImagePathKey at 2233 comes after IX at 2232 because 'm' sorts after 'X' in ordinal
        /// order.
        /// </summary>
        public static String ImagePathKey() {
            return Cache[2233]??Decode(2233,0,0);
        }

        public static String InvalidImagePrefix() {
            return Cache[2234]??Decode(2234,0,0);
        }

        public static String InvalidImageSuffix() {
            return Cache[2235]??Decode(2235,0,0);
        }

        public static String Iv() {
            return Cache[2236]??Decode(2236,0,0);
        }

        public static String Ix() {
            return Cache[2237]??Decode(2237,0,0);
        }

        /// <summary>
        /// JA to JK take slots 2238 to 2248, one slot per name. Ja to Jj follow straight after at
        /// 2249 to 2258.
        /// </summary>
        public static String JA() {
            return Cache[2238]??Decode(2238,0,0);
        }

        public static String JB() {
            return Cache[2239]??Decode(2239,0,0);
        }

        public static String JC() {
            return Cache[2240]??Decode(2240,0,0);
        }

        public static String JD() {
            return Cache[2241]??Decode(2241,0,0);
        }

        public static String JE() {
            return Cache[2242]??Decode(2242,0,0);
        }

        public static String JF() {
            return Cache[2243]??Decode(2243,0,0);
        }

        public static String JG() {
            return Cache[2244]??Decode(2244,0,0);
        }

        public static String JH() {
            return Cache[2245]??Decode(2245,0,0);
        }

        public static String JI() {
            return Cache[2246]??Decode(2246,0,0);
        }

        public static String JJ() {
            return Cache[2247]??Decode(2247,0,0);
        }

        public static String JK() {
            return Cache[2248]??Decode(2248,0,0);
        }

        public static String Ja() {
            return Cache[2249]??Decode(2249,0,0);
        }

        public static String Jb() {
            return Cache[2250]??Decode(2250,0,0);
        }

        public static String Jc() {
            return Cache[2251]??Decode(2251,0,0);
        }

        public static String Jd() {
            return Cache[2252]??Decode(2252,0,0);
        }

        public static String Je() {
            return Cache[2253]??Decode(2253,0,0);
        }

        public static String Jf() {
            return Cache[2254]??Decode(2254,0,0);
        }

        public static String Jg() {
            return Cache[2255]??Decode(2255,0,0);
        }

        public static String Jh() {
            return Cache[2256]??Decode(2256,0,0);
        }

        public static String Ji() {
            return Cache[2257]??Decode(2257,0,0);
        }

        public static String Jj() {
            return Cache[2258]??Decode(2258,0,0);
        }

        public static String KeyAttributeName() {
            return Cache[2259]??Decode(2259,0,0);
        }

        public static String LocaTag() {
            return Cache[2260]??Decode(2260,0,0);
        }

        public static String MaxpTag() {
            return Cache[2261]??Decode(2261,0,0);
        }

        public static String NV() {
            return Cache[2262]??Decode(2262,0,0);
        }

        public static String NameTag() {
            return Cache[2263]??Decode(2263,0,0);
        }

        /// <summary>
        /// NamedColor1 to NamedColor8 take slots 2264 to 2271, in the order of the digits in their
        /// names.
        /// </summary>
        public static String NamedColor1() {
            return Cache[2264]??Decode(2264,0,0);
        }

        public static String NamedColor2() {
            return Cache[2265]??Decode(2265,0,0);
        }

        public static String NamedColor3() {
            return Cache[2266]??Decode(2266,0,0);
        }

        public static String NamedColor4() {
            return Cache[2267]??Decode(2267,0,0);
        }

        public static String NamedColor5() {
            return Cache[2268]??Decode(2268,0,0);
        }

        public static String NamedColor6() {
            return Cache[2269]??Decode(2269,0,0);
        }

        public static String NamedColor7() {
            return Cache[2270]??Decode(2270,0,0);
        }

        public static String NamedColor8() {
            return Cache[2271]??Decode(2271,0,0);
        }

        public static String Nu() {
            return Cache[2272]??Decode(2272,0,0);
        }

        /// <summary>
        /// NumberFormat reads slot 2273, which sits between Nu at 2272 and Nv at 2274. Nu sorts
        /// first because it is a prefix of NumberFormat.
        /// </summary>
        public static String NumberFormat() {
            return Cache[2273]??Decode(2273,0,0);
        }

        public static String Nv() {
            return Cache[2274]??Decode(2274,0,0);
        }

        public static String ObjectNotSelectedMessage() {
            return Cache[2275]??Decode(2275,0,0);
        }

        public static String Os2Tag() {
            return Cache[2276]??Decode(2276,0,0);
        }

        public static String PV() {
            return Cache[2277]??Decode(2277,0,0);
        }

        /// <summary>
        /// PagePixelSizeOutOfRange at 2278 comes before PagePixelSizeOverflow at 2279 because 'u'
        /// sorts before 'v'.
        /// </summary>
        public static String PagePixelSizeOutOfRange() {
            return Cache[2278]??Decode(2278,0,0);
        }

        public static String PagePixelSizeOverflow() {
            return Cache[2279]??Decode(2279,0,0);
        }

        public static String PostTag() {
            return Cache[2280]??Decode(2280,0,0);
        }

        /// <summary>
        /// The three PrintNote accessors take slots 2281 to 2283. Each returns whatever its own
        /// slot or Decode gives; nothing in these methods chooses between them.
        /// </summary>
        public static String PrintNoteDefault() {
            return Cache[2281]??Decode(2281,0,0);
        }

        public static String PrintNoteSpooled() {
            return Cache[2282]??Decode(2282,0,0);
        }

        public static String PrintNoteWindows() {
            return Cache[2283]??Decode(2283,0,0);
        }

        /// <summary>
        /// SelectorPrefix and SelectorSeparator take slots 2284 and 2285. Each reads only its own
        /// slot.
        /// </summary>
        public static String SelectorPrefix() {
            return Cache[2284]??Decode(2284,0,0);
        }

        public static String SelectorSeparator() {
            return Cache[2285]??Decode(2285,0,0);
        }

        public static String SharedElementName() {
            return Cache[2286]??Decode(2286,0,0);
        }

        public static String SharedNamePrefix() {
            return Cache[2287]??Decode(2287,0,0);
        }

        public static String SharedNameSeparator() {
            return Cache[2288]??Decode(2288,0,0);
        }

        public static String SharedTypePrefix() {
            return Cache[2289]??Decode(2289,0,0);
        }

        public static String UV() {
            return Cache[2290]??Decode(2290,0,0);
        }

        public static String Uz() {
            return Cache[2291]??Decode(2291,0,0);
        }

        /// <summary>
        /// VendorId takes slot 2292, the last capitalised name. The lower-case names that follow
        /// begin at 2293.
        /// </summary>
        public static String VendorId() {
            return Cache[2292]??Decode(2292,0,0);
        }

        /// <summary>
        /// dK takes slot 2293. Like every accessor in this part, it returns Cache[2293] when that
        /// is non-null and otherwise the result of Decode with the same index.
        /// </summary>
        public static String dK() {
            return Cache[2293]??Decode(2293,0,0);
        }

        public static String dL() {
            return Cache[2294]??Decode(2294,0,0);
        }

        public static String dj() {
            return Cache[2295]??Decode(2295,0,0);
        }

        public static String dk() {
            return Cache[2296]??Decode(2296,0,0);
        }

        public static String dl() {
            return Cache[2297]??Decode(2297,0,0);
        }

        public static String dt() {
            return Cache[2298]??Decode(2298,0,0);
        }

        public static String eW() {
            return Cache[2299]??Decode(2299,0,0);
        }

        public static String eX() {
            return Cache[2300]??Decode(2300,0,0);
        }

        public static String eY() {
            return Cache[2301]??Decode(2301,0,0);
        }

        public static String eZ() {
            return Cache[2302]??Decode(2302,0,0);
        }

        public static String ev() {
            return Cache[2303]??Decode(2303,0,0);
        }

        public static String ew() {
            return Cache[2304]??Decode(2304,0,0);
        }

        public static String ex() {
            return Cache[2305]??Decode(2305,0,0);
        }

        public static String ey() {
            return Cache[2306]??Decode(2306,0,0);
        }

        public static String ez() {
            return Cache[2307]??Decode(2307,0,0);
        }

        /// <summary>
        /// fO and fP take 2308 and 2309, then fU, fV, fW and fZ take 2310 to 2313. Names that are
        /// left out cost no slot in this sequence.
        /// </summary>
        public static String fO() {
            return Cache[2308]??Decode(2308,0,0);
        }

        public static String fP() {
            return Cache[2309]??Decode(2309,0,0);
        }

        public static String fU() {
            return Cache[2310]??Decode(2310,0,0);
        }

        public static String fV() {
            return Cache[2311]??Decode(2311,0,0);
        }

        public static String fW() {
            return Cache[2312]??Decode(2312,0,0);
        }

        public static String fZ() {
            return Cache[2313]??Decode(2313,0,0);
        }

        public static String ft() {
            return Cache[2314]??Decode(2314,0,0);
        }

        public static String fu() {
            return Cache[2315]??Decode(2315,0,0);
        }

        public static String fv() {
            return Cache[2316]??Decode(2316,0,0);
        }

        public static String fw() {
            return Cache[2317]??Decode(2317,0,0);
        }

        /// <summary>
        /// gA to gI take slots 2318 to 2326, and ga to gi follow at 2327 to 2335.
        /// </summary>
        public static String gA() {
            return Cache[2318]??Decode(2318,0,0);
        }

        public static String gB() {
            return Cache[2319]??Decode(2319,0,0);
        }

        public static String gC() {
            return Cache[2320]??Decode(2320,0,0);
        }

        public static String gD() {
            return Cache[2321]??Decode(2321,0,0);
        }

        public static String gE() {
            return Cache[2322]??Decode(2322,0,0);
        }

        public static String gF() {
            return Cache[2323]??Decode(2323,0,0);
        }

        public static String gG() {
            return Cache[2324]??Decode(2324,0,0);
        }

        public static String gH() {
            return Cache[2325]??Decode(2325,0,0);
        }

        public static String gI() {
            return Cache[2326]??Decode(2326,0,0);
        }

        public static String ga() {
            return Cache[2327]??Decode(2327,0,0);
        }

        public static String gb() {
            return Cache[2328]??Decode(2328,0,0);
        }

        public static String gc() {
            return Cache[2329]??Decode(2329,0,0);
        }

        public static String gd() {
            return Cache[2330]??Decode(2330,0,0);
        }

        public static String ge() {
            return Cache[2331]??Decode(2331,0,0);
        }

        public static String gf() {
            return Cache[2332]??Decode(2332,0,0);
        }

        public static String gg() {
            return Cache[2333]??Decode(2333,0,0);
        }

        public static String gh() {
            return Cache[2334]??Decode(2334,0,0);
        }

        public static String gi() {
            return Cache[2335]??Decode(2335,0,0);
        }

        /// <summary>
        /// iB, iP and iU to iZ take slots 2336 to 2343, and iq and iu to iz follow at 2344 to 2350.
        /// </summary>
        public static String iB() {
            return Cache[2336]??Decode(2336,0,0);
        }

        public static String iP() {
            return Cache[2337]??Decode(2337,0,0);
        }

        public static String iU() {
            return Cache[2338]??Decode(2338,0,0);
        }

        public static String iV() {
            return Cache[2339]??Decode(2339,0,0);
        }

        public static String iW() {
            return Cache[2340]??Decode(2340,0,0);
        }

        public static String iX() {
            return Cache[2341]??Decode(2341,0,0);
        }

        public static String iY() {
            return Cache[2342]??Decode(2342,0,0);
        }

        public static String iZ() {
            return Cache[2343]??Decode(2343,0,0);
        }

        public static String iq() {
            return Cache[2344]??Decode(2344,0,0);
        }

        public static String iu() {
            return Cache[2345]??Decode(2345,0,0);
        }

        public static String iv() {
            return Cache[2346]??Decode(2346,0,0);
        }

        public static String iw() {
            return Cache[2347]??Decode(2347,0,0);
        }

        public static String ix() {
            return Cache[2348]??Decode(2348,0,0);
        }

        public static String iy() {
            return Cache[2349]??Decode(2349,0,0);
        }

        public static String iz() {
            return Cache[2350]??Decode(2350,0,0);
        }

        public static String uA() {
            return Cache[2351]??Decode(2351,0,0);
        }

        public static String uF() {
            return Cache[2352]??Decode(2352,0,0);
        }

        public static String uG() {
            return Cache[2353]??Decode(2353,0,0);
        }

        /// <summary>
        /// uf reads slot 2354, the highest index used in this part. Cache must have an entry at
        /// 2354 for this call to reach the null check.
        /// </summary>
        public static String uf() {
            return Cache[2354]??Decode(2354,0,0);
        }
    }
}
