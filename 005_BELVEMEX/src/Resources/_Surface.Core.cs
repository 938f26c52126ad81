/*
 * Holds a block of encoded bytes and hands out its strings on demand, one static accessor per
 * string. The static constructor runs before any member is used: it allocates a 115-slot cache and
 * turns the byte block into UTF-8 text by XOR with each position and a constant. Each accessor
 * first looks in the cache and otherwise calls Load with its slot number, a byte offset and a byte
 * length. Load decodes that slice as UTF-8, stores it in the slot and returns it. The slices lie
 * end to end from byte 0 to byte 2460, so each offset is the previous offset plus the previous
 * length.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace Resources
{
/// <summary>
/// The class has no instance fields, so this layout and character-set attribute shapes none of the
/// static state used here.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal class StringTable
{
    /// <summary>
    /// Holds the encoded bytes only until the static constructor's loop finishes. From then on it
    /// holds UTF-8 text, decoded in place, and every Load reads from it.
    /// </summary>
    internal static byte[] RawData;
    /// <summary>
    /// One slot per accessor, indexed 0 to 114, where a null slot means that string has not been
    /// decoded yet. Slots are filled only through Load and are never cleared. If two threads reach
    /// the same null slot together, both decode and store equal strings.
    /// </summary>
    internal static string[] CachedStrings;
    /// <summary>
    /// Every accessor follows this pattern: it returns the cached string if one is present;
    /// otherwise Load decodes bytes 0 to 8 (offset 0, length 9) and caches them. The slot index
    /// appears twice and must be the same in both places. If the two differed, another accessor's
    /// slot would receive this string, and this slot would stay null, so the string would be
    /// decoded again on every call.
    /// </summary>
    public static string StringEntry0()
    {
        return CachedStrings[0] ?? Load(0, 0, 9);
    }

    public static string StringEntry1()
    {
        // Offset 9 is entry 0's offset 0 plus its length 9, so the two slices neither leave a gap
        // nor overlap.
        return CachedStrings[1] ?? Load(1, 9, 12);
    }

    public static string StringEntry2()
    {
        // Covers bytes 21 to 52, and the next entry starts at 21 + 32 = 53.
        return CachedStrings[2] ?? Load(2, 21, 32);
    }

    public static string StringEntry3()
    {
        return CachedStrings[3] ?? Load(3, 53, 4);
    }

    public static string StringEntry4()
    {
        return CachedStrings[4] ?? Load(4, 57, 8);
    }

    public static string StringEntry5()
    {
        return CachedStrings[5] ?? Load(5, 65, 15);
    }

    public static string StringEntry6()
    {
        return CachedStrings[6] ?? Load(6, 80, 8);
    }

    public static string StringEntry7()
    {
        // Length counts bytes, not characters. A multi-byte UTF-8 sequence gives fewer characters
        // than its byte length, while this one-byte slice gives exactly one character.
        return CachedStrings[7] ?? Load(7, 88, 1);
    }

    public static string StringEntry8()
    {
        return CachedStrings[8] ?? Load(8, 89, 7);
    }

    public static string StringEntry9()
    {
        return CachedStrings[9] ?? Load(9, 96, 3);
    }

    public static string StringEntry10()
    {
        // Entries 7 and 10 are each one byte long. A byte below 0x80 decodes to one ASCII
        // character, and any other lone byte decodes to a replacement character.
        return CachedStrings[10] ?? Load(10, 99, 1);
    }

    public static string StringEntry11()
    {
        return CachedStrings[11] ?? Load(11, 100, 15);
    }

    public static string StringEntry12()
    {
        return CachedStrings[12] ?? Load(12, 115, 13);
    }

    public static string StringEntry13()
    {
        return CachedStrings[13] ?? Load(13, 128, 18);
    }

    public static string StringEntry14()
    {
        return CachedStrings[14] ?? Load(14, 146, 21);
    }

    public static string StringEntry15()
    {
        return CachedStrings[15] ?? Load(15, 167, 19);
    }

    public static string StringEntry16()
    {
        return CachedStrings[16] ?? Load(16, 186, 12);
    }

    public static string StringEntry17()
    {
        return CachedStrings[17] ?? Load(17, 198, 17);
    }

    public static string StringEntry18()
    {
        return CachedStrings[18] ?? Load(18, 215, 4);
    }

    public static string StringEntry19()
    {
        // Changing any length shifts every later slice, so each following offset would have to
        // move by the same amount to keep the end-to-end layout.
        return CachedStrings[19] ?? Load(19, 219, 4);
    }

    public static string StringEntry20()
    {
        return CachedStrings[20] ?? Load(20, 223, 13);
    }

    public static string StringEntry21()
    {
        return CachedStrings[21] ?? Load(21, 236, 12);
    }

    public static string StringEntry22()
    {
        return CachedStrings[22] ?? Load(22, 248, 12);
    }

    public static string StringEntry23()
    {
        // Entries 23 and 24 both have length 7 but start at 260 and 267. Equal lengths do not mean
        // shared bytes, because no two slices overlap.
        return CachedStrings[23] ?? Load(23, 260, 7);
    }

    public static string StringEntry24()
    {
        return CachedStrings[24] ?? Load(24, 267, 7);
    }

    public static string StringEntry25()
    {
        return CachedStrings[25] ?? Load(25, 274, 10);
    }

    public static string StringEntry26()
    {
        return CachedStrings[26] ?? Load(26, 284, 9);
    }

    public static string StringEntry27()
    {
        return CachedStrings[27] ?? Load(27, 293, 10);
    }

    public static string StringEntry28()
    {
        return CachedStrings[28] ?? Load(28, 303, 32);
    }

    public static string StringEntry29()
    {
        // At 124 bytes this ties with entry 84 as the longest slice. It starts at 335 and ends
        // just before 459, where entry 30 begins.
        return CachedStrings[29] ?? Load(29, 335, 124);
    }

    public static string StringEntry30()
    {
        return CachedStrings[30] ?? Load(30, 459, 12);
    }

    public static string StringEntry31()
    {
        return CachedStrings[31] ?? Load(31, 471, 3);
    }

    public static string StringEntry32()
    {
        return CachedStrings[32] ?? Load(32, 474, 8);
    }

    public static string StringEntry33()
    {
        return CachedStrings[33] ?? Load(33, 482, 14);
    }

    public static string StringEntry34()
    {
        return CachedStrings[34] ?? Load(34, 496, 15);
    }

    public static string StringEntry35()
    {
        // Entries 34, 35 and 36 are each 15 bytes long, so their offsets step by 15: 496, 511,
        // 526.
        return CachedStrings[35] ?? Load(35, 511, 15);
    }

    public static string StringEntry36()
    {
        return CachedStrings[36] ?? Load(36, 526, 15);
    }

    public static string StringEntry37()
    {
        return CachedStrings[37] ?? Load(37, 541, 14);
    }

    public static string StringEntry38()
    {
        return CachedStrings[38] ?? Load(38, 555, 16);
    }

    public static string StringEntry39()
    {
        return CachedStrings[39] ?? Load(39, 571, 34);
    }

    public static string StringEntry40()
    {
        return CachedStrings[40] ?? Load(40, 605, 5);
    }

    public static string StringEntry41()
    {
        return CachedStrings[41] ?? Load(41, 610, 11);
    }

    public static string StringEntry42()
    {
        return CachedStrings[42] ?? Load(42, 621, 5);
    }

    public static string StringEntry43()
    {
        return CachedStrings[43] ?? Load(43, 626, 13);
    }

    public static string StringEntry44()
    {
        return CachedStrings[44] ?? Load(44, 639, 9);
    }

    public static string StringEntry45()
    {
        return CachedStrings[45] ?? Load(45, 648, 14);
    }

    public static string StringEntry46()
    {
        return CachedStrings[46] ?? Load(46, 662, 17);
    }

    public static string StringEntry47()
    {
        return CachedStrings[47] ?? Load(47, 679, 11);
    }

    public static string StringEntry48()
    {
        // Starting at 690 with 27 bytes, this slice ends at byte 716, and entry 49 begins at 717.
        return CachedStrings[48] ?? Load(48, 690, 27);
    }

    public static string StringEntry49()
    {
        return CachedStrings[49] ?? Load(49, 717, 12);
    }

    public static string StringEntry50()
    {
        return CachedStrings[50] ?? Load(50, 729, 11);
    }

    public static string StringEntry51()
    {
        return CachedStrings[51] ?? Load(51, 740, 4);
    }

    public static string StringEntry52()
    {
        return CachedStrings[52] ?? Load(52, 744, 26);
    }

    public static string StringEntry53()
    {
        // 45 bytes from offset 770 end at 815, exactly where entry 54 starts.
        return CachedStrings[53] ?? Load(53, 770, 45);
    }

    public static string StringEntry54()
    {
        return CachedStrings[54] ?? Load(54, 815, 41);
    }

    public static string StringEntry55()
    {
        return CachedStrings[55] ?? Load(55, 856, 35);
    }

    public static string StringEntry56()
    {
        return CachedStrings[56] ?? Load(56, 891, 21);
    }

    public static string StringEntry57()
    {
        return CachedStrings[57] ?? Load(57, 912, 16);
    }

    public static string StringEntry58()
    {
        return CachedStrings[58] ?? Load(58, 928, 32);
    }

    public static string StringEntry59()
    {
        return CachedStrings[59] ?? Load(59, 960, 7);
    }

    public static string StringEntry60()
    {
        return CachedStrings[60] ?? Load(60, 967, 28);
    }

    public static string StringEntry61()
    {
        return CachedStrings[61] ?? Load(61, 995, 7);
    }

    public static string StringEntry62()
    {
        // Offset 1002 plus 21 gives 1023, the start of entry 63.
        return CachedStrings[62] ?? Load(62, 1002, 21);
    }

    public static string StringEntry63()
    {
        return CachedStrings[63] ?? Load(63, 1023, 9);
    }

    public static string StringEntry64()
    {
        return CachedStrings[64] ?? Load(64, 1032, 9);
    }

    public static string StringEntry65()
    {
        return CachedStrings[65] ?? Load(65, 1041, 5);
    }

    public static string StringEntry66()
    {
        return CachedStrings[66] ?? Load(66, 1046, 21);
    }

    public static string StringEntry67()
    {
        return CachedStrings[67] ?? Load(67, 1067, 11);
    }

    public static string StringEntry68()
    {
        return CachedStrings[68] ?? Load(68, 1078, 4);
    }

    public static string StringEntry69()
    {
        return CachedStrings[69] ?? Load(69, 1082, 10);
    }

    public static string StringEntry70()
    {
        return CachedStrings[70] ?? Load(70, 1092, 5);
    }

    public static string StringEntry71()
    {
        return CachedStrings[71] ?? Load(71, 1097, 8);
    }

    public static string StringEntry72()
    {
        return CachedStrings[72] ?? Load(72, 1105, 24);
    }

    public static string StringEntry73()
    {
        return CachedStrings[73] ?? Load(73, 1129, 30);
    }

    public static string StringEntry74()
    {
        return CachedStrings[74] ?? Load(74, 1159, 27);
    }

    public static string StringEntry75()
    {
        return CachedStrings[75] ?? Load(75, 1186, 12);
    }

    public static string StringEntry76()
    {
        return CachedStrings[76] ?? Load(76, 1198, 11);
    }

    public static string StringEntry77()
    {
        return CachedStrings[77] ?? Load(77, 1209, 27);
    }

    public static string StringEntry78()
    {
        return CachedStrings[78] ?? Load(78, 1236, 4);
    }

    public static string StringEntry79()
    {
        return CachedStrings[79] ?? Load(79, 1240, 7);
    }

    public static string StringEntry80()
    {
        return CachedStrings[80] ?? Load(80, 1247, 30);
    }

    public static string StringEntry81()
    {
        return CachedStrings[81] ?? Load(81, 1277, 36);
    }

    public static string StringEntry82()
    {
        return CachedStrings[82] ?? Load(82, 1313, 33);
    }

    public static string StringEntry83()
    {
        return CachedStrings[83] ?? Load(83, 1346, 18);
    }

    public static string StringEntry84()
    {
        // This is the second 124-byte slice, running from 1364 to 1487, so the next offset is 1364
        // + 124 = 1488.
        return CachedStrings[84] ?? Load(84, 1364, 124);
    }

    public static string StringEntry85()
    {
        return CachedStrings[85] ?? Load(85, 1488, 29);
    }

    public static string StringEntry86()
    {
        return CachedStrings[86] ?? Load(86, 1517, 82);
    }

    public static string StringEntry87()
    {
        return CachedStrings[87] ?? Load(87, 1599, 98);
    }

    public static string StringEntry88()
    {
        // Entries 84 to 95 each take between 29 and 124 bytes. As with every entry, a string is
        // allocated only when its accessor is first called, so strings that are never requested
        // cost no allocation.
        return CachedStrings[88] ?? Load(88, 1697, 40);
    }

    public static string StringEntry89()
    {
        return CachedStrings[89] ?? Load(89, 1737, 62);
    }

    public static string StringEntry90()
    {
        return CachedStrings[90] ?? Load(90, 1799, 81);
    }

    public static string StringEntry91()
    {
        return CachedStrings[91] ?? Load(91, 1880, 29);
    }

    public static string StringEntry92()
    {
        // Entries 90 and 92 share the length 81 but start at 1799 and 1909. The gap between them
        // holds entry 91's 29 bytes: 1799 + 81 = 1880 and 1880 + 29 = 1909.
        return CachedStrings[92] ?? Load(92, 1909, 81);
    }

    public static string StringEntry93()
    {
        return CachedStrings[93] ?? Load(93, 1990, 62);
    }

    public static string StringEntry94()
    {
        return CachedStrings[94] ?? Load(94, 2052, 46);
    }

    public static string StringEntry95()
    {
        return CachedStrings[95] ?? Load(95, 2098, 37);
    }

    public static string StringEntry96()
    {
        return CachedStrings[96] ?? Load(96, 2135, 6);
    }

    public static string StringEntry97()
    {
        return CachedStrings[97] ?? Load(97, 2141, 12);
    }

    public static string StringEntry98()
    {
        return CachedStrings[98] ?? Load(98, 2153, 9);
    }

    public static string StringEntry99()
    {
        return CachedStrings[99] ?? Load(99, 2162, 12);
    }

    public static string StringEntry100()
    {
        return CachedStrings[100] ?? Load(100, 2174, 15);
    }

    public static string StringEntry101()
    {
        return CachedStrings[101] ?? Load(101, 2189, 12);
    }

    public static string StringEntry102()
    {
        return CachedStrings[102] ?? Load(102, 2201, 12);
    }

    public static string StringEntry103()
    {
        return CachedStrings[103] ?? Load(103, 2213, 19);
    }

    public static string StringEntry104()
    {
        return CachedStrings[104] ?? Load(104, 2232, 8);
    }

    public static string StringEntry105()
    {
        return CachedStrings[105] ?? Load(105, 2240, 10);
    }

    public static string StringEntry106()
    {
        // 65 bytes from 2250, so the next offset is 2250 + 65 = 2315.
        return CachedStrings[106] ?? Load(106, 2250, 65);
    }

    public static string StringEntry107()
    {
        return CachedStrings[107] ?? Load(107, 2315, 4);
    }

    public static string StringEntry108()
    {
        return CachedStrings[108] ?? Load(108, 2319, 17);
    }

    public static string StringEntry109()
    {
        // The smallest slice longer than one byte: two bytes at 2336 and 2337, followed directly
        // by entry 110 at 2338.
        return CachedStrings[109] ?? Load(109, 2336, 2);
    }

    public static string StringEntry110()
    {
        return CachedStrings[110] ?? Load(110, 2338, 31);
    }

    public static string StringEntry111()
    {
        return CachedStrings[111] ?? Load(111, 2369, 11);
    }

    public static string StringEntry112()
    {
        return CachedStrings[112] ?? Load(112, 2380, 30);
    }

    public static string StringEntry113()
    {
        return CachedStrings[113] ?? Load(113, 2410, 4);
    }

    public static string StringEntry114()
    {
        // Last slice, bytes 2414 to 2459. Since 2414 + 46 = 2460, RawData must hold at least 2460
        // bytes, or GetString throws ArgumentOutOfRangeException on first use.
        return CachedStrings[114] ?? Load(114, 2414, 46);
    }

    /// <summary>
    /// The runtime runs this once, before the first accessor call or field access, so no accessor
    /// can read the still-encoded bytes or a null cache array.
    /// </summary>
    static StringTable()
    {
        // 115 slots, matching accessor indices 0 through 114. Any index of 115 or more would throw
        // IndexOutOfRangeException.
        CachedStrings = new string[115];
        // The encoded form of all 115 strings, laid end to end. It is not readable text until the
        // loop below rewrites it.
        RawData = new byte[] {201,199,199,202,197,129,206,196,204,247,210,212,213,211,193,193,249,215,215,218,213,143,141,143,129,135,133,135,129,143,141,244,200,200,204,204,200,200,196,199,201,206,206,209,215,213,215,209,204,204,192,192,196,244,245,243,246,246,232,240,245,227,248,236,202,203,128,136,156,139,155,140,144,134,192,146,138,136,144,150,146,154,138,157,137,158,142,152,223,211,134,144,154,130,145,134,184,170,191,243,154,128,142,136,132,138,140,141,131,131,134,156,149,158,149,157,155,153,157,136,158,135,131,133,132,158,154,146,121,114,123,125,107,98,127,104,112,106,97,109,104,114,105,103,127,105,122,120,109,122,126,114,115,97,116,98,115,101,125,116,70,69,93,68,76,74,94,78,74,66,83,82,79,84,87,64,72,82,89,85,80,74,81,95,87,65,67,84,68,94,85,89,36,62,37,43,43,61,63,52,49,55,37,44,54,53,43,33,47,56,44,55,63,50,57,51,61,61,53,63,35,59,56,59,5,31,9,25,30,3,5,14,3,1,12,4,8,8,16,22,10,30,27,16,24,22,25,25,28,28,4,16,0,22,29,25,235,233,228,236,251,225,231,227,237,244,238,232,232,241,229,233,243,255,136,136,140,140,136,136,132,132,136,136,135,133,135,129,191,189,191,177,183,190,190,190,182,182,182,182,190,190,180,181,169,171,168,169,172,175,172,173,166,163,160,161,163,167,164,165,218,219,222,217,222,223,219,221,210,211,216,209,214,215,221,168,188,144,143,188,137,166,180,182,157,169,185,139,156,199,183,180,155,146,129,130,161,149,133,183,168,243,132,128,151,164,128,148,189,154,157,150,245,236,184,179,158,231,231,137,135,189,128,131,24,127,17,95,104,103,71,111,118,79,80,19,99,127,22,65,8,122,84,15,117,120,114,91,99,117,93,100,25,90,77,100,122,127,102,76,33,120,74,58,103,80,71,118,127,69,81,95,124,110,95,118,125,87,51,110,91,125,85,67,102,60,115,121,57,49,4,92,93,8,54,32,35,94,93,50,3,20,23,12,21,21,63,11,31,17,8,93,9,83,62,30,24,20,17,85,119,107,100,105,2,38,47,40,44,48,37,8,34,103,121,101,118,123,25,55,61,55,51,47,26,50,35,57,118,106,116,121,138,248,205,219,216,202,222,249,203,206,197,129,155,135,136,133,255,195,200,208,204,218,207,232,198,208,144,140,150,155,148,225,229,224,237,231,198,238,255,229,162,190,160,173,166,196,232,236,255,245,236,215,241,241,255,248,178,174,176,240,182,240,230,244,132,159,200,143,135,138,128,137,194,139,129,146,198,147,140,128,218,140,138,150,144,152,220,145,151,157,151,133,158,144,134,148,164,191,132,160,173,170,162,190,167,135,161,181,167,142,160,229,231,251,244,249,157,170,175,169,189,190,181,163,246,234,244,249,10,123,68,72,64,15,17,13,14,3,105,82,85,82,65,65,111,79,91,25,3,31,16,29,103,67,84,80,66,82,71,96,100,127,97,101,46,50,44,33,34,71,101,119,111,100,97,37,39,59,52,57,83,118,114,116,127,102,125,89,119,101,112,98,11,25,13,36,15,27,15,5,7,16,64,92,70,75,68,53,8,20,28,12,29,11,92,64,82,95,80,56,18,35,17,13,62,107,117,105,62,35,45,35,54,43,37,97,37,50,55,49,53,54,61,43,126,49,61,48,55,115,57,34,118,50,57,37,222,210,220,193,203,143,207,216,209,215,207,204,195,213,132,203,219,214,221,153,205,203,221,207,198,192,144,222,196,151,209,219,238,248,168,254,231,251,228,173,227,163,243,241,231,228,225,241,242,254,184,250,235,236,232,242,255,246,226,177,248,246,249,240,202,131,137,154,206,142,204,142,141,141,148,147,137,139,196,134,146,154,138,152,157,139,153,143,134,155,149,209,149,130,135,129,165,166,173,187,238,161,173,160,167,227,169,178,230,169,171,177,250,173,185,181,183,187,252,169,183,171,164,165,190,178,244,182,95,88,92,70,67,74,94,13,76,66,77,68,6,78,87,5,26,89,65,77,91,76,7,29,83,71,16,92,89,68,64,21,126,99,109,41,98,102,111,104,108,112,101,33,100,117,97,100,113,104,56,120,62,121,115,111,127,114,100,49,100,98,120,112,6,2,11,12,0,28,9,25,10,6,64,17,7,30,8,10,27,31,88,23,31,18,25,14,82,29,31,81,6,5,27,17,63,40,60,57,47,54,32,34,35,39,46,46,50,103,37,101,10,118,106,108,104,127,47,52,53,61,49,37,35,37,49,38,195,204,198,200,218,218,222,200,241,204,198,213,209,198,214,192,230,148,217,201,215,144,147,203,131,156,195,212,197,196,221,218,228,164,235,225,239,227,224,232,236,228,229,174,240,182,171,246,255,232,235,240,241,241,240,248,252,224,73,21,79,17,76,39,202,162,171,189,162,170,162,190,211,175,165,175,181,171,173,166,203,185,180,163,176,209,189,180,220,191,149,159,133,215,152,156,169,174,166,186,171,239,186,252,194,129,140,155,136,233,133,140,244,151,189,183,173,255,175,184,161,160,185,190,184,247,179,167,75,69,92,9,88,30,44,111,110,121,110,15,103,110,10,105,95,85,75,23,122,90,74,84,81,86,113,95,85,95,91,71,36,58,74,69,84,65,34,76,75,45,76,100,104,116,109,119,123,117,53,118,110,107,117,114,124,203,178,201,164,206,145,205,205,176,228,177,218,181,195,181,197,186,231,65,190,197,189,219,162,207,161,255,55,45,51,76,59,33,63,61,63,52,69,55,6,17,6,103,15,6,98,4,48,34,46,14,54,51,45,42,52,123,52,48,61,58,50,46,55,115,38,96,86,21,24,15,228,133,233,224,128,230,222,204,204,236,208,213,207,200,202,133,201,222,203,202,215,208,210,157,213,193,209,223,194,151,194,132,138,201,196,211,192,161,205,196,172,202,242,224,232,200,244,241,243,244,246,183,218,250,234,244,241,246,209,255,245,255,251,231,196,218,170,165,180,161,194,172,171,205,169,147,135,137,171,149,142,146,151,151,179,185,151,138,183,132,169,185,189,152,174,188,176,161,248,138,143,158,149,132,137,172,154,136,188,173,244,129,155,138,187,157,143,184,157,152,168,169,182,228,183,176,230,143,93,103,91,79,22,67,94,79,97,20,88,18,114,78,77,81,96,110,0,107,107,120,89,117,94,126,87,94,67,89,118,70,95,110,35,100,122,95,57,60,71,52,51,72,53,117,111,73,77,81,81,108,72,112,108,89,74,43,81,80,71,78,45,119,65,30,67,62,91,87,21,66,53,39,84,54,11,54,89,88,163,255,160,222,165,243,164,206,171,245,168,194,86,174,245,173,243,147,239,144,202,111,148,234,154,240,152,235,104,159,227,158,214,130,222,121,135,217,132,238,138,253,137,214,143,195,116,141,2,115,25,112,40,119,11,116,39,122,39,129,127,32,125,35,99,51,96,11,158,103,30,100,55,107,23,105,25,110,51,108,30,171,81,8,86,54,84,42,91,7,98,1,10,95,55,93,61,67,42,66,18,191,69,27,73,31,72,34,78,61,186,76,111,51,66,48,104,207,53,105,58,68,59,109,62,84,61,99,34,72,216,33,81,39,77,37,65,43,90,209,47,113,47,121,18,120,16,99,224,239,20,111,27,69,224,25,119,31,99,229,0,114,0,126,7,90,5,89,242,10,88,241,14,127,12,122,243,163,241,175,14,247,134,245,152,248,172,250,170,255,149,5,226,147,226,191,230,140,228,149,234,148,233,183,237,187,236,154,36,211,175,210,130,214,138,45,219,135,216,166,221,139,220,182,195,157,192,170,62,198,153,197,171,203,186,201,190,207,165,53,179,237,179,229,182,220,180,199,76,187,199,186,234,190,226,69,163,255,160,222,165,243,164,206,171,245,168,194,86,175,220,173,251,147,239,146,194,111,148,234,153,207,153,199,102,157,237,157,253,130,221,128,224,132,208,132,218,139,250,137,231,119,141,211,113,39,112,26,118,5,130,116,38,123,7,122,42,127,23,124,60,99,11,153,102,11,101,56,106,20,144,105,17,108,56,108,12,171,81,15,86,60,84,35,91,4,89,21,166,95,44,93,43,66,30,65,57,70,25,68,21,179,72,32,78,48,180,76,84,50,96,49,90,55,88,205,59,101,57,100,61,107,6,101,118,35,87,32,121,39,83,211,43,119,40,86,45,123,44,70,19,77,16,122,238,23,102,20,71,27,103,24,67,231,28,113,2,116,1,94,240,7,116,5,99,11,119,10,90,247,12,125,242,154,240,152,246,156,247,161,2,251,146,248,163,255,131,252,188,27,225,189,230,152,231,177,234,128,233,183,238,132,20,237,162,211,175,210,130,215,163,45,218,171,217,134,38,223,183,221,171,194,144,193,175,63,197,149,202,166,201,149,54,207,160,204,226,176,228,177,193,65,180,202,185,239,185,231,70,190,224,189,221,160,244,161,205,166,250,165,193,83,168,217,174,198,172,210,145,199,104,145,230,151,253,148,196,155,231,152,195,158,195,156,206,123,128,246,133,211,134,242,138,226,139,221,118,143,243,141,25,115,2,135,118,8,119,33,123,37,128,120,34,127,3,126,54,99,11,96,56,103,15,157,106,27,104,0,110,16,111,57,170,83,32,81,63,86,10,85,37,90,5,88,1,94,16,165,88,48,90,34,190,71,59,69,33,75,58,73,26,183,77,19,51,108,200,49,73,52,96,52,100,195,56,73,62,86,61,99,34,92,33,124,39,120,210,174,134,146,132,132,133,187,157,150,175,165,187,172,141,167,169,174,169,144,180,160,178,178,183,229,231,251,244,249,146,182,191,184,188,160,181,241,235,247,248,245,126,89,93,90,90,74,72,99,77,84,0,28,6,11,4,108,73,109,89,85,87,91,28,0,18,31,16,124,83,68,71,84,109,110,40,52,46,62,34,63,44,59,52,49,40,54,52,53,46,46,54,42,48,46,50,42,124,122,99,101,70,37,33,35,47,40,44,58,47,48,60,95,87,85,80,39,32,33,34,35,60,61,62,73,78,79,76,77,66,67,64,55,48,49,50,51,12,13,14,15,8,9,10,11,4,5,6,3,5,2,114,3,27,26,28,24,105,110,107,100,23,107,100,23,101,21,109,22,235,232,154,239,237,153,159,159,151,150,145,253,250,137,248,249,230,149,228,233,214,198,207,212,209,210,220,245,196,222,194,208,210,179,219,198,200,219,219,204,208,198,220,204,239,228,246,234,233,244,254,237,194,220,238,228,226,231,255,246,228,246,228,253,147,166,137,138,134,134,130,136,165,150,137,133,146,143,129,197,158,158,142,144,157,154,220,158,157,134,156,149,214,153,155,129,234,169,173,233,161,191,169,163,167,167,238,175,163,176,170,170,250,140,177,183,186,176,171,174,242,184,181,168,246,164,160,186,88,78,8,74,65,90,64,73,2,75,79,77,66,7,80,77,95,27,92,92,72,86,95,88,18,88,85,72};
        // Decodes every byte in place, so it must finish before any Load runs, and running inside
        // the static constructor guarantees that order.
        for (int i = 0; i < RawData.Length; i++) {
            // The byte cast keeps only the low 8 bits, so the key for position i is (i & 255) ^
            // 170 and repeats every 256 positions. Position 256 uses the same key as position 0,
            // and at position 170 the key is 0, leaving that byte unchanged. XOR is its own
            // inverse, so running this loop a second time would restore the encoded bytes.
            RawData[i] = ((byte)(RawData[i] ^ i ^ 170));
        }
    }

    /// <summary>
    /// Decodes one slice, records it in its cache slot and returns it. Every accessor goes through
    /// here on its first call, and it relies on the static constructor having already decoded
    /// RawData.
    /// </summary>
    private static string Load(int index, int offset, int length)
    {
        // Reads length bytes starting at offset. Encoding.UTF8 uses replacement fallback, so bytes
        // that do not form valid UTF-8 become U+FFFD characters instead of throwing.
        string value = Encoding.UTF8.GetString(RawData, offset, length);
        // Stored before returning, so the accessor's next call takes the cache path instead of
        // decoding again.
        CachedStrings[index] = value;
        return value;
    }
}
}
