/*
 * Returns fixed texts by decoding UTF-8 byte runs out of one shared buffer on first use and
 * caching each result in a slot array. Each accessor reads its own slot. If the slot is null, it
 * calls Decode with that slot number and a hard-coded byte offset and length. Decode converts
 * those bytes, stores the string in the slot and returns it. EncodedBytes and StringCache are
 * static state shared by every accessor, so both must be in place before the first call. Accessors
 * 000 to 373 read back-to-back runs ending at byte 16351; every accessor after them reads a
 * zero-byte run at offset 16351.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Localization;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal partial class StringTable
{
    /// <summary>
    /// All entries share this one buffer as back-to-back UTF-8 runs. Each entry starts where the
    /// previous one ends, so entry N+1's offset is entry N's offset plus its length. For example,
    /// entry 0 covers bytes 0..17 (offset 0, length 18) and entry 1 starts at 18. The last entry
    /// ends at byte 16317 + 34 = 16351, so the buffer must hold at least 16351 bytes. It must also
    /// be assigned before any accessor runs, or GetString throws ArgumentNullException. The app's
    /// texts are not in this repository: this is a blank, all-zero placeholder of that size.
    /// </summary>
    internal static byte[] EncodedBytes = new byte[16351];

    /// <summary>
    /// Slot i caches the text of entry i, and null means "not decoded yet". Accessors index it from
    /// 0 to 1621, so it needs at least 1622 slots. If it is shorter, the accessor throws
    /// IndexOutOfRangeException before decoding anything. An empty string is non-null, so once
    /// stored it counts as cached.
    /// </summary>
    internal static string[] StringCache = new string[1622];

	/// <summary>
	/// Only the accessors call this, and only when their slot reads null, so a slot is normally
	/// decoded once. The index argument must be the same slot the caller just read. If they differ,
	/// the text lands in another slot and the caller's own slot stays null, so it decodes again on
	/// every call. Offset and length count bytes, not characters: a 3-byte run may decode to one
	/// character or to three.
	/// </summary>
	private static string Decode(int index, int offset, int length)
	{
		// Encoding.UTF8 replaces malformed byte sequences with U+FFFD instead of throwing. A run
		// whose edges split a multi-byte character therefore still yields a string, with
		// replacement characters at the cut. A null buffer throws ArgumentNullException. A run
		// past the end also throws: offset 16340 with length 34 needs byte 16373 of a 16351-byte
		// buffer, so it throws ArgumentOutOfRangeException. When this line throws, nothing is
		// stored and the next call tries again.
		string value = Encoding.UTF8.GetString(EncodedBytes, offset, length);
		// Storing before returning is what makes the next call a cache hit. There is no lock: if
		// two threads miss the same slot together, both decode and both store, and the later store
		// wins. A stored string keeps its text even if EncodedBytes is later replaced with other
		// bytes. That lasts until the slot is set back to null.
		StringCache[index] = value;
		// Returns the same instance it just stored, so the first caller and every later cache hit
		// share one string object.
		return value;
	}

	/// <summary>
	/// Entry 0 starts the offset chain: offset 0, length 18, so bytes 0 to 17. Once slot 0 holds a
	/// string, the ?? short-circuits and this method no longer reads EncodedBytes at all. A hit
	/// costs one array read and one null test.
	/// </summary>
	public static string StringEntry000()
	{
		return StringCache[0] ?? Decode(0, 0, 18);
	}

	/// <summary>
	/// The slot number appears twice, once for the cache read and once as Decode's first argument,
	/// and both must match. Offset 18 equals entry 0's offset plus length (0 + 18). This run ends
	/// at byte 40, and 18 + 23 = 41 is where entry 2 begins.
	/// </summary>
	public static string StringEntry001()
	{
		return StringCache[1] ?? Decode(1, 18, 23);
	}

	/// <summary>
	/// 41 + 45 = 86, which is entry 3's offset. If any length in this chain changes, every later
	/// offset must shift by the same number of bytes, or runs will overlap or leave gaps.
	/// </summary>
	public static string StringEntry002()
	{
		return StringCache[2] ?? Decode(2, 41, 45);
	}

	/// <summary>
	/// A one-byte run at byte 86. As a lone byte it decodes to one character if it is below 0x80. A
	/// lone lead or continuation byte decodes to U+FFFD.
	/// </summary>
	public static string StringEntry003()
	{
		return StringCache[3] ?? Decode(3, 86, 1);
	}

	/// <summary>
	/// 87 = 86 + 1, so the one-byte entry 3 moves the chain forward by exactly one byte. This run
	/// covers bytes 87 to 92.
	/// </summary>
	public static string StringEntry004()
	{
		return StringCache[4] ?? Decode(4, 87, 6);
	}

	public static string StringEntry005()
	{
		return StringCache[5] ?? Decode(5, 93, 16);
	}

	public static string StringEntry006()
	{
		// Bytes 109 to 132; 109 + 24 = 133 is entry 7's offset.
		return StringCache[6] ?? Decode(6, 109, 24);
	}

	public static string StringEntry007()
	{
		// A 135-byte run from 133 to 267, the longest among the first ten entries. 133 + 135 = 268
		// is where entry 8 begins.
		return StringCache[7] ?? Decode(7, 133, 135);
	}

	public static string StringEntry008()
	{
		return StringCache[8] ?? Decode(8, 268, 51);
	}

	public static string StringEntry009()
	{
		return StringCache[9] ?? Decode(9, 319, 47);
	}

	public static string StringEntry010()
	{
		// Entries 0 to 9 use 366 bytes in total, which is why entry 10 starts at offset 366. This
		// run ends at 400, and entry 11 starts at 401.
		return StringCache[10] ?? Decode(10, 366, 35);
	}

	public static string StringEntry011()
	{
		return StringCache[11] ?? Decode(11, 401, 90);
	}

	public static string StringEntry012()
	{
		// 401 + 90 = 491 is where this three-byte run starts. Entries 12, 13 and 14 (3, 5 and 4
		// bytes) fill 491 to 502, so entry 15 starts at 503.
		return StringCache[12] ?? Decode(12, 491, 3);
	}

	public static string StringEntry013()
	{
		return StringCache[13] ?? Decode(13, 494, 5);
	}

	public static string StringEntry014()
	{
		return StringCache[14] ?? Decode(14, 499, 4);
	}

	public static string StringEntry015()
	{
		// 503 + 155 = 658, the start of entry 16. A 155-byte run decodes to at most 155 UTF-16
		// characters, because each UTF-8 byte yields at most one char.
		return StringCache[15] ?? Decode(15, 503, 155);
	}

	public static string StringEntry016()
	{
		return StringCache[16] ?? Decode(16, 658, 84);
	}

	public static string StringEntry017()
	{
		return StringCache[17] ?? Decode(17, 742, 16);
	}

	public static string StringEntry018()
	{
		return StringCache[18] ?? Decode(18, 758, 11);
	}

	public static string StringEntry019()
	{
		return StringCache[19] ?? Decode(19, 769, 27);
	}

	public static string StringEntry020()
	{
		// Bytes 796 to 913; 796 + 118 = 914 matches entry 21's offset.
		return StringCache[20] ?? Decode(20, 796, 118);
	}

	public static string StringEntry021()
	{
		return StringCache[21] ?? Decode(21, 914, 53);
	}

	public static string StringEntry022()
	{
		return StringCache[22] ?? Decode(22, 967, 6);
	}

	public static string StringEntry023()
	{
		return StringCache[23] ?? Decode(23, 973, 110);
	}

	public static string StringEntry024()
	{
		// 973 + 110 = 1083, so entry 23's 110 bytes end just before this 9-byte run.
		return StringCache[24] ?? Decode(24, 1083, 9);
	}

	public static string StringEntry025()
	{
		return StringCache[25] ?? Decode(25, 1092, 23);
	}

	public static string StringEntry026()
	{
		return StringCache[26] ?? Decode(26, 1115, 14);
	}

	public static string StringEntry027()
	{
		return StringCache[27] ?? Decode(27, 1129, 25);
	}

	public static string StringEntry028()
	{
		// A 111-byte run from 1154 to 1264. 1154 + 111 = 1265 is entry 29's offset.
		return StringCache[28] ?? Decode(28, 1154, 111);
	}

	public static string StringEntry029()
	{
		return StringCache[29] ?? Decode(29, 1265, 27);
	}

	public static string StringEntry030()
	{
		return StringCache[30] ?? Decode(30, 1292, 15);
	}

	public static string StringEntry031()
	{
		return StringCache[31] ?? Decode(31, 1307, 21);
	}

	public static string StringEntry032()
	{
		return StringCache[32] ?? Decode(32, 1328, 10);
	}

	public static string StringEntry033()
	{
		// Entries 33 and 34 are one byte each, at 1338 and 1339. Entry 35 takes two bytes at 1340
		// and 1341, so entry 36 begins at 1342.
		return StringCache[33] ?? Decode(33, 1338, 1);
	}

	public static string StringEntry034()
	{
		return StringCache[34] ?? Decode(34, 1339, 1);
	}

	public static string StringEntry035()
	{
		return StringCache[35] ?? Decode(35, 1340, 2);
	}

	public static string StringEntry036()
	{
		// 1342 + 41 = 1383, the offset of entry 37 on the next accessor.
		return StringCache[36] ?? Decode(36, 1342, 41);
	}

	public static string StringEntry037()
	{
		return StringCache[37] ?? Decode(37, 1383, 38);
	}

	public static string StringEntry038()
	{
		return StringCache[38] ?? Decode(38, 1421, 7);
	}

	public static string StringEntry039()
	{
		return StringCache[39] ?? Decode(39, 1428, 6);
	}

	public static string StringEntry040()
	{
		// 1434 + 133 = 1567, where entry 41 starts.
		return StringCache[40] ?? Decode(40, 1434, 133);
	}

	public static string StringEntry041()
	{
		return StringCache[41] ?? Decode(41, 1567, 11);
	}

	public static string StringEntry042()
	{
		return StringCache[42] ?? Decode(42, 1578, 10);
	}

	public static string StringEntry043()
	{
		return StringCache[43] ?? Decode(43, 1588, 31);
	}

	public static string StringEntry044()
	{
		return StringCache[44] ?? Decode(44, 1619, 18);
	}

	public static string StringEntry045()
	{
		// Entries 44 and 45 are both 18 bytes long: 1619 + 18 = 1637, and 1637 + 18 = 1655.
		return StringCache[45] ?? Decode(45, 1637, 18);
	}

	public static string StringEntry046()
	{
		// Entries 46 and 47 take 4 bytes each, at 1655 and 1659, so entry 48 starts at 1663.
		return StringCache[46] ?? Decode(46, 1655, 4);
	}

	public static string StringEntry047()
	{
		return StringCache[47] ?? Decode(47, 1659, 4);
	}

	public static string StringEntry048()
	{
		return StringCache[48] ?? Decode(48, 1663, 84);
	}

	public static string StringEntry049()
	{
		return StringCache[49] ?? Decode(49, 1747, 11);
	}

	public static string StringEntry050()
	{
		return StringCache[50] ?? Decode(50, 1758, 33);
	}

	public static string StringEntry051()
	{
		return StringCache[51] ?? Decode(51, 1791, 10);
	}

	public static string StringEntry052()
	{
		// Bytes 1801 to 1935; 1801 + 135 = 1936 is entry 53's offset.
		return StringCache[52] ?? Decode(52, 1801, 135);
	}

	public static string StringEntry053()
	{
		return StringCache[53] ?? Decode(53, 1936, 24);
	}

	public static string StringEntry054()
	{
		return StringCache[54] ?? Decode(54, 1960, 41);
	}

	public static string StringEntry055()
	{
		return StringCache[55] ?? Decode(55, 2001, 57);
	}

	public static string StringEntry056()
	{
		return StringCache[56] ?? Decode(56, 2058, 45);
	}

	public static string StringEntry057()
	{
		return StringCache[57] ?? Decode(57, 2103, 14);
	}

	public static string StringEntry058()
	{
		return StringCache[58] ?? Decode(58, 2117, 16);
	}

	public static string StringEntry059()
	{
		return StringCache[59] ?? Decode(59, 2133, 15);
	}

	public static string StringEntry060()
	{
		return StringCache[60] ?? Decode(60, 2148, 27);
	}

	public static string StringEntry061()
	{
		return StringCache[61] ?? Decode(61, 2175, 10);
	}

	public static string StringEntry062()
	{
		return StringCache[62] ?? Decode(62, 2185, 10);
	}

	public static string StringEntry063()
	{
		return StringCache[63] ?? Decode(63, 2195, 15);
	}

	public static string StringEntry064()
	{
		// An 8-byte run at 2210. 2210 + 8 = 2218 is where entry 65 starts.
		return StringCache[64] ?? Decode(64, 2210, 8);
	}

	public static string StringEntry065()
	{
		return StringCache[65] ?? Decode(65, 2218, 59);
	}

	public static string StringEntry066()
	{
		return StringCache[66] ?? Decode(66, 2277, 19);
	}

	public static string StringEntry067()
	{
		return StringCache[67] ?? Decode(67, 2296, 25);
	}

	public static string StringEntry068()
	{
		return StringCache[68] ?? Decode(68, 2321, 14);
	}

	public static string StringEntry069()
	{
		return StringCache[69] ?? Decode(69, 2335, 19);
	}

	public static string StringEntry070()
	{
		return StringCache[70] ?? Decode(70, 2354, 14);
	}

	public static string StringEntry071()
	{
		return StringCache[71] ?? Decode(71, 2368, 13);
	}

	public static string StringEntry072()
	{
		return StringCache[72] ?? Decode(72, 2381, 13);
	}

	public static string StringEntry073()
	{
		return StringCache[73] ?? Decode(73, 2394, 17);
	}

	public static string StringEntry074()
	{
		return StringCache[74] ?? Decode(74, 2411, 14);
	}

	public static string StringEntry075()
	{
		return StringCache[75] ?? Decode(75, 2425, 19);
	}

	public static string StringEntry076()
	{
		return StringCache[76] ?? Decode(76, 2444, 18);
	}

	public static string StringEntry077()
	{
		return StringCache[77] ?? Decode(77, 2462, 17);
	}

	public static string StringEntry078()
	{
		return StringCache[78] ?? Decode(78, 2479, 15);
	}

	public static string StringEntry079()
	{
		return StringCache[79] ?? Decode(79, 2494, 19);
	}

	public static string StringEntry080()
	{
		// 2513 + 17 = 2530 matches entry 81's offset. The run lengths in this stretch stay between
		// 8 and 23 bytes.
		return StringCache[80] ?? Decode(80, 2513, 17);
	}

	public static string StringEntry081()
	{
		return StringCache[81] ?? Decode(81, 2530, 13);
	}

	public static string StringEntry082()
	{
		return StringCache[82] ?? Decode(82, 2543, 16);
	}

	public static string StringEntry083()
	{
		return StringCache[83] ?? Decode(83, 2559, 21);
	}

	public static string StringEntry084()
	{
		return StringCache[84] ?? Decode(84, 2580, 23);
	}

	public static string StringEntry085()
	{
		return StringCache[85] ?? Decode(85, 2603, 18);
	}

	public static string StringEntry086()
	{
		return StringCache[86] ?? Decode(86, 2621, 12);
	}

	public static string StringEntry087()
	{
		return StringCache[87] ?? Decode(87, 2633, 12);
	}

	public static string StringEntry088()
	{
		return StringCache[88] ?? Decode(88, 2645, 11);
	}

	public static string StringEntry089()
	{
		return StringCache[89] ?? Decode(89, 2656, 16);
	}

	public static string StringEntry090()
	{
		return StringCache[90] ?? Decode(90, 2672, 18);
	}

	public static string StringEntry091()
	{
		return StringCache[91] ?? Decode(91, 2690, 19);
	}

	public static string StringEntry092()
	{
		return StringCache[92] ?? Decode(92, 2709, 8);
	}

	public static string StringEntry093()
	{
		return StringCache[93] ?? Decode(93, 2717, 16);
	}

	public static string StringEntry094()
	{
		return StringCache[94] ?? Decode(94, 2733, 11);
	}

	public static string StringEntry095()
	{
		return StringCache[95] ?? Decode(95, 2744, 19);
	}

	public static string StringEntry096()
	{
		return StringCache[96] ?? Decode(96, 2763, 8);
	}

	public static string StringEntry097()
	{
		return StringCache[97] ?? Decode(97, 2771, 13);
	}

	public static string StringEntry098()
	{
		return StringCache[98] ?? Decode(98, 2784, 13);
	}

	public static string StringEntry099()
	{
		// 2797 + 32 = 2829. Entries 0 to 99 therefore take bytes 0 to 2828, about 28 bytes per
		// entry on average.
		return StringCache[99] ?? Decode(99, 2797, 32);
	}

	public static string StringEntry100()
	{
		// 295 bytes from 2829 to 3123. 2829 + 295 = 3124 is entry 101's offset.
		return StringCache[100] ?? Decode(100, 2829, 295);
	}

	public static string StringEntry101()
	{
		return StringCache[101] ?? Decode(101, 3124, 38);
	}

	public static string StringEntry102()
	{
		// A 260-byte run from 3162 to 3421, so entry 103 starts at 3422.
		return StringCache[102] ?? Decode(102, 3162, 260);
	}

	public static string StringEntry103()
	{
		return StringCache[103] ?? Decode(103, 3422, 38);
	}

	public static string StringEntry104()
	{
		// 3460 + 284 = 3744 matches entry 105's offset.
		return StringCache[104] ?? Decode(104, 3460, 284);
	}

	public static string StringEntry105()
	{
		return StringCache[105] ?? Decode(105, 3744, 31);
	}

	public static string StringEntry106()
	{
		return StringCache[106] ?? Decode(106, 3775, 174);
	}

	public static string StringEntry107()
	{
		return StringCache[107] ?? Decode(107, 3949, 19);
	}

	public static string StringEntry108()
	{
		return StringCache[108] ?? Decode(108, 3968, 144);
	}

	public static string StringEntry109()
	{
		return StringCache[109] ?? Decode(109, 4112, 21);
	}

	public static string StringEntry110()
	{
		// Bytes 4133 to 4248; 4133 + 116 = 4249 is where entry 111 begins.
		return StringCache[110] ?? Decode(110, 4133, 116);
	}

	public static string StringEntry111()
	{
		return StringCache[111] ?? Decode(111, 4249, 15);
	}

	public static string StringEntry112()
	{
		return StringCache[112] ?? Decode(112, 4264, 113);
	}

	public static string StringEntry113()
	{
		return StringCache[113] ?? Decode(113, 4377, 29);
	}

	public static string StringEntry114()
	{
		return StringCache[114] ?? Decode(114, 4406, 58);
	}

	public static string StringEntry115()
	{
		return StringCache[115] ?? Decode(115, 4464, 21);
	}

	public static string StringEntry116()
	{
		return StringCache[116] ?? Decode(116, 4485, 184);
	}

	public static string StringEntry117()
	{
		return StringCache[117] ?? Decode(117, 4669, 8);
	}

	public static string StringEntry118()
	{
		// 4677 + 195 = 4872, the offset used by entry 119.
		return StringCache[118] ?? Decode(118, 4677, 195);
	}

	public static string StringEntry119()
	{
		return StringCache[119] ?? Decode(119, 4872, 8);
	}

	public static string StringEntry120()
	{
		return StringCache[120] ?? Decode(120, 4880, 125);
	}

	public static string StringEntry121()
	{
		return StringCache[121] ?? Decode(121, 5005, 6);
	}

	public static string StringEntry122()
	{
		return StringCache[122] ?? Decode(122, 5011, 147);
	}

	public static string StringEntry123()
	{
		return StringCache[123] ?? Decode(123, 5158, 6);
	}

	public static string StringEntry124()
	{
		return StringCache[124] ?? Decode(124, 5164, 148);
	}

	public static string StringEntry125()
	{
		return StringCache[125] ?? Decode(125, 5312, 17);
	}

	public static string StringEntry126()
	{
		// A 294-byte run from 5329 to 5622; entry 127 starts at 5623.
		return StringCache[126] ?? Decode(126, 5329, 294);
	}

	public static string StringEntry127()
	{
		return StringCache[127] ?? Decode(127, 5623, 39);
	}

	public static string StringEntry128()
	{
		// 5662 + 187 = 5849 matches entry 129's offset.
		return StringCache[128] ?? Decode(128, 5662, 187);
	}

	public static string StringEntry129()
	{
		return StringCache[129] ?? Decode(129, 5849, 40);
	}

	public static string StringEntry130()
	{
		return StringCache[130] ?? Decode(130, 5889, 39);
	}

	public static string StringEntry131()
	{
		// 5928 + 69 = 5997, where entry 132 starts.
		return StringCache[131] ?? Decode(131, 5928, 69);
	}

	public static string StringEntry132()
	{
		return StringCache[132] ?? Decode(132, 5997, 29);
	}

	public static string StringEntry133()
	{
		return StringCache[133] ?? Decode(133, 6026, 10);
	}

	public static string StringEntry134()
	{
		return StringCache[134] ?? Decode(134, 6036, 36);
	}

	public static string StringEntry135()
	{
		return StringCache[135] ?? Decode(135, 6072, 30);
	}

	public static string StringEntry136()
	{
		return StringCache[136] ?? Decode(136, 6102, 28);
	}

	public static string StringEntry137()
	{
		return StringCache[137] ?? Decode(137, 6130, 15);
	}

	public static string StringEntry138()
	{
		return StringCache[138] ?? Decode(138, 6145, 26);
	}

	public static string StringEntry139()
	{
		return StringCache[139] ?? Decode(139, 6171, 28);
	}

	public static string StringEntry140()
	{
		return StringCache[140] ?? Decode(140, 6199, 15);
	}

	public static string StringEntry141()
	{
		return StringCache[141] ?? Decode(141, 6214, 26);
	}

	public static string StringEntry142()
	{
		return StringCache[142] ?? Decode(142, 6240, 28);
	}

	public static string StringEntry143()
	{
		// Entries 142 to 149 each take 28 bytes, so their offsets step by 28: 6240, 6268, 6296 and
		// so on up to 6436. 6436 + 28 = 6464 is entry 150's offset.
		return StringCache[143] ?? Decode(143, 6268, 28);
	}

	public static string StringEntry144()
	{
		return StringCache[144] ?? Decode(144, 6296, 28);
	}

	public static string StringEntry145()
	{
		return StringCache[145] ?? Decode(145, 6324, 28);
	}

	public static string StringEntry146()
	{
		return StringCache[146] ?? Decode(146, 6352, 28);
	}

	public static string StringEntry147()
	{
		return StringCache[147] ?? Decode(147, 6380, 28);
	}

	public static string StringEntry148()
	{
		return StringCache[148] ?? Decode(148, 6408, 28);
	}

	public static string StringEntry149()
	{
		return StringCache[149] ?? Decode(149, 6436, 28);
	}

	public static string StringEntry150()
	{
		// Entries 150 to 158 each take 23 bytes, from 6464 up to 6648. 6648 + 23 = 6671 is entry
		// 159's start.
		return StringCache[150] ?? Decode(150, 6464, 23);
	}

	public static string StringEntry151()
	{
		return StringCache[151] ?? Decode(151, 6487, 23);
	}

	public static string StringEntry152()
	{
		return StringCache[152] ?? Decode(152, 6510, 23);
	}

	public static string StringEntry153()
	{
		return StringCache[153] ?? Decode(153, 6533, 23);
	}

	public static string StringEntry154()
	{
		return StringCache[154] ?? Decode(154, 6556, 23);
	}

	public static string StringEntry155()
	{
		return StringCache[155] ?? Decode(155, 6579, 23);
	}

	public static string StringEntry156()
	{
		return StringCache[156] ?? Decode(156, 6602, 23);
	}

	public static string StringEntry157()
	{
		return StringCache[157] ?? Decode(157, 6625, 23);
	}

	public static string StringEntry158()
	{
		return StringCache[158] ?? Decode(158, 6648, 23);
	}

	public static string StringEntry159()
	{
		// A 32-byte run at 6671, which breaks the 23-byte pattern before it. 6671 + 32 = 6703 is
		// entry 160's offset.
		return StringCache[159] ?? Decode(159, 6671, 32);
	}

	public static string StringEntry160()
	{
		return StringCache[160] ?? Decode(160, 6703, 23);
	}

	public static string StringEntry161()
	{
		return StringCache[161] ?? Decode(161, 6726, 32);
	}

	public static string StringEntry162()
	{
		// 6758 + 36 = 6794. The next 19-byte run then ends at 6812, so entry 164, also 36 bytes,
		// starts at 6813.
		return StringCache[162] ?? Decode(162, 6758, 36);
	}

	public static string StringEntry163()
	{
		return StringCache[163] ?? Decode(163, 6794, 19);
	}

	public static string StringEntry164()
	{
		return StringCache[164] ?? Decode(164, 6813, 36);
	}

	public static string StringEntry165()
	{
		return StringCache[165] ?? Decode(165, 6849, 19);
	}

	public static string StringEntry166()
	{
		return StringCache[166] ?? Decode(166, 6868, 19);
	}

	public static string StringEntry167()
	{
		return StringCache[167] ?? Decode(167, 6887, 30);
	}

	public static string StringEntry168()
	{
		return StringCache[168] ?? Decode(168, 6917, 19);
	}

	public static string StringEntry169()
	{
		return StringCache[169] ?? Decode(169, 6936, 30);
	}

	public static string StringEntry170()
	{
		return StringCache[170] ?? Decode(170, 6966, 13);
	}

	public static string StringEntry171()
	{
		// A zero-length run at 6979. It decodes no bytes, and entry 172 starts at the same offset
		// because 6979 + 0 = 6979. Slot 171 still fills on the first call, so later calls skip
		// Decode like any other entry.
		return StringCache[171] ?? Decode(171, 6979, 0);
	}

	public static string StringEntry172()
	{
		// Offset 6979 is shared with entry 171 because that entry has length 0. This run covers
		// bytes 6979 to 6989.
		return StringCache[172] ?? Decode(172, 6979, 11);
	}

	public static string StringEntry173()
	{
		return StringCache[173] ?? Decode(173, 6990, 13);
	}

	public static string StringEntry174()
	{
		return StringCache[174] ?? Decode(174, 7003, 23);
	}

	public static string StringEntry175()
	{
		return StringCache[175] ?? Decode(175, 7026, 27);
	}

	public static string StringEntry176()
	{
		return StringCache[176] ?? Decode(176, 7053, 39);
	}

	public static string StringEntry177()
	{
		return StringCache[177] ?? Decode(177, 7092, 33);
	}

	public static string StringEntry178()
	{
		return StringCache[178] ?? Decode(178, 7125, 36);
	}

	public static string StringEntry179()
	{
		return StringCache[179] ?? Decode(179, 7161, 23);
	}

	public static string StringEntry180()
	{
		return StringCache[180] ?? Decode(180, 7184, 25);
	}

	public static string StringEntry181()
	{
		return StringCache[181] ?? Decode(181, 7209, 37);
	}

	public static string StringEntry182()
	{
		return StringCache[182] ?? Decode(182, 7246, 35);
	}

	public static string StringEntry183()
	{
		return StringCache[183] ?? Decode(183, 7281, 21);
	}

	public static string StringEntry184()
	{
		return StringCache[184] ?? Decode(184, 7302, 19);
	}

	public static string StringEntry185()
	{
		return StringCache[185] ?? Decode(185, 7321, 23);
	}

	public static string StringEntry186()
	{
		return StringCache[186] ?? Decode(186, 7344, 15);
	}

	public static string StringEntry187()
	{
		return StringCache[187] ?? Decode(187, 7359, 14);
	}

	public static string StringEntry188()
	{
		return StringCache[188] ?? Decode(188, 7373, 35);
	}

	public static string StringEntry189()
	{
		// 7408 + 66 = 7474 is where entry 190 begins.
		return StringCache[189] ?? Decode(189, 7408, 66);
	}

	public static string StringEntry190()
	{
		return StringCache[190] ?? Decode(190, 7474, 19);
	}

	public static string StringEntry191()
	{
		return StringCache[191] ?? Decode(191, 7493, 23);
	}

	public static string StringEntry192()
	{
		return StringCache[192] ?? Decode(192, 7516, 34);
	}

	public static string StringEntry193()
	{
		return StringCache[193] ?? Decode(193, 7550, 16);
	}

	public static string StringEntry194()
	{
		return StringCache[194] ?? Decode(194, 7566, 23);
	}

	public static string StringEntry195()
	{
		return StringCache[195] ?? Decode(195, 7589, 14);
	}

	public static string StringEntry196()
	{
		return StringCache[196] ?? Decode(196, 7603, 19);
	}

	public static string StringEntry197()
	{
		return StringCache[197] ?? Decode(197, 7622, 36);
	}

	public static string StringEntry198()
	{
		return StringCache[198] ?? Decode(198, 7658, 27);
	}

	public static string StringEntry199()
	{
		return StringCache[199] ?? Decode(199, 7685, 26);
	}

	public static string StringEntry200()
	{
		// Entries 100 to 199 take bytes 2829 to 7710, which is 4882 bytes, so entry 200 starts at
		// 7711.
		return StringCache[200] ?? Decode(200, 7711, 19);
	}

	public static string StringEntry201()
	{
		return StringCache[201] ?? Decode(201, 7730, 20);
	}

	public static string StringEntry202()
	{
		return StringCache[202] ?? Decode(202, 7750, 35);
	}

	public static string StringEntry203()
	{
		return StringCache[203] ?? Decode(203, 7785, 7);
	}

	public static string StringEntry204()
	{
		return StringCache[204] ?? Decode(204, 7792, 22);
	}

	public static string StringEntry205()
	{
		return StringCache[205] ?? Decode(205, 7814, 24);
	}

	public static string StringEntry206()
	{
		return StringCache[206] ?? Decode(206, 7838, 19);
	}

	public static string StringEntry207()
	{
		return StringCache[207] ?? Decode(207, 7857, 25);
	}

	public static string StringEntry208()
	{
		return StringCache[208] ?? Decode(208, 7882, 42);
	}

	public static string StringEntry209()
	{
		return StringCache[209] ?? Decode(209, 7924, 7);
	}

	public static string StringEntry210()
	{
		return StringCache[210] ?? Decode(210, 7931, 30);
	}

	public static string StringEntry211()
	{
		return StringCache[211] ?? Decode(211, 7961, 16);
	}

	public static string StringEntry212()
	{
		return StringCache[212] ?? Decode(212, 7977, 46);
	}

	public static string StringEntry213()
	{
		return StringCache[213] ?? Decode(213, 8023, 14);
	}

	public static string StringEntry214()
	{
		return StringCache[214] ?? Decode(214, 8037, 43);
	}

	public static string StringEntry215()
	{
		return StringCache[215] ?? Decode(215, 8080, 52);
	}

	public static string StringEntry216()
	{
		return StringCache[216] ?? Decode(216, 8132, 39);
	}

	public static string StringEntry217()
	{
		return StringCache[217] ?? Decode(217, 8171, 35);
	}

	public static string StringEntry218()
	{
		return StringCache[218] ?? Decode(218, 8206, 55);
	}

	public static string StringEntry219()
	{
		return StringCache[219] ?? Decode(219, 8261, 17);
	}

	public static string StringEntry220()
	{
		return StringCache[220] ?? Decode(220, 8278, 21);
	}

	public static string StringEntry221()
	{
		return StringCache[221] ?? Decode(221, 8299, 19);
	}

	public static string StringEntry222()
	{
		return StringCache[222] ?? Decode(222, 8318, 4);
	}

	public static string StringEntry223()
	{
		return StringCache[223] ?? Decode(223, 8322, 6);
	}

	public static string StringEntry224()
	{
		return StringCache[224] ?? Decode(224, 8328, 3);
	}

	public static string StringEntry225()
	{
		return StringCache[225] ?? Decode(225, 8331, 6);
	}

	public static string StringEntry226()
	{
		return StringCache[226] ?? Decode(226, 8337, 60);
	}

	public static string StringEntry227()
	{
		return StringCache[227] ?? Decode(227, 8397, 66);
	}

	public static string StringEntry228()
	{
		// A 137-byte run from 8463 to 8599. 8463 + 137 = 8600 is entry 229's offset.
		return StringCache[228] ?? Decode(228, 8463, 137);
	}

	public static string StringEntry229()
	{
		// 8600 + 120 = 8720, where the run of three-byte entries begins.
		return StringCache[229] ?? Decode(229, 8600, 120);
	}

	public static string StringEntry230()
	{
		// Entries 230 to 241 are twelve runs of 3 bytes each, at 8720, 8723 and so on up to 8753.
		// 8720 + 12 × 3 = 8756 is entry 242's offset.
		return StringCache[230] ?? Decode(230, 8720, 3);
	}

	public static string StringEntry231()
	{
		return StringCache[231] ?? Decode(231, 8723, 3);
	}

	public static string StringEntry232()
	{
		return StringCache[232] ?? Decode(232, 8726, 3);
	}

	public static string StringEntry233()
	{
		return StringCache[233] ?? Decode(233, 8729, 3);
	}

	public static string StringEntry234()
	{
		return StringCache[234] ?? Decode(234, 8732, 3);
	}

	public static string StringEntry235()
	{
		return StringCache[235] ?? Decode(235, 8735, 3);
	}

	public static string StringEntry236()
	{
		return StringCache[236] ?? Decode(236, 8738, 3);
	}

	public static string StringEntry237()
	{
		return StringCache[237] ?? Decode(237, 8741, 3);
	}

	public static string StringEntry238()
	{
		return StringCache[238] ?? Decode(238, 8744, 3);
	}

	public static string StringEntry239()
	{
		return StringCache[239] ?? Decode(239, 8747, 3);
	}

	public static string StringEntry240()
	{
		return StringCache[240] ?? Decode(240, 8750, 3);
	}

	public static string StringEntry241()
	{
		return StringCache[241] ?? Decode(241, 8753, 3);
	}

	public static string StringEntry242()
	{
		// Entries 242 to 246 grow by one byte each (4, 5, 6, 7 and 8 bytes), going from 8756 to
		// 8760, 8765, 8771 and 8778. This entry then takes 14 bytes from 8786, so entry 248 starts
		// at 8800.
		return StringCache[242] ?? Decode(242, 8756, 4);
	}

	public static string StringEntry243()
	{
		return StringCache[243] ?? Decode(243, 8760, 5);
	}

	public static string StringEntry244()
	{
		return StringCache[244] ?? Decode(244, 8765, 6);
	}

	public static string StringEntry245()
	{
		return StringCache[245] ?? Decode(245, 8771, 7);
	}

	public static string StringEntry246()
	{
		return StringCache[246] ?? Decode(246, 8778, 8);
	}

	public static string StringEntry247()
	{
		return StringCache[247] ?? Decode(247, 8786, 14);
	}

	public static string StringEntry248()
	{
		return StringCache[248] ?? Decode(248, 8800, 3);
	}

	public static string StringEntry249()
	{
		return StringCache[249] ?? Decode(249, 8803, 7);
	}

	public static string StringEntry250()
	{
		return StringCache[250] ?? Decode(250, 8810, 16);
	}

	public static string StringEntry251()
	{
		return StringCache[251] ?? Decode(251, 8826, 18);
	}

	public static string StringEntry252()
	{
		return StringCache[252] ?? Decode(252, 8844, 11);
	}

	public static string StringEntry253()
	{
		return StringCache[253] ?? Decode(253, 8855, 10);
	}

	public static string StringEntry254()
	{
		return StringCache[254] ?? Decode(254, 8865, 17);
	}

	public static string StringEntry255()
	{
		return StringCache[255] ?? Decode(255, 8882, 10);
	}

	public static string StringEntry256()
	{
		return StringCache[256] ?? Decode(256, 8892, 10);
	}

	public static string StringEntry257()
	{
		return StringCache[257] ?? Decode(257, 8902, 15);
	}

	public static string StringEntry258()
	{
		return StringCache[258] ?? Decode(258, 8917, 9);
	}

	public static string StringEntry259()
	{
		return StringCache[259] ?? Decode(259, 8926, 8);
	}

	public static string StringEntry260()
	{
		// 8934 + 49 = 8983 matches entry 261's offset.
		return StringCache[260] ?? Decode(260, 8934, 49);
	}

	public static string StringEntry261()
	{
		return StringCache[261] ?? Decode(261, 8983, 58);
	}

	public static string StringEntry262()
	{
		return StringCache[262] ?? Decode(262, 9041, 44);
	}

	public static string StringEntry263()
	{
		return StringCache[263] ?? Decode(263, 9085, 26);
	}

	public static string StringEntry264()
	{
		return StringCache[264] ?? Decode(264, 9111, 36);
	}

	public static string StringEntry265()
	{
		return StringCache[265] ?? Decode(265, 9147, 19);
	}

	public static string StringEntry266()
	{
		return StringCache[266] ?? Decode(266, 9166, 25);
	}

	public static string StringEntry267()
	{
		return StringCache[267] ?? Decode(267, 9191, 25);
	}

	public static string StringEntry268()
	{
		return StringCache[268] ?? Decode(268, 9216, 25);
	}

	public static string StringEntry269()
	{
		return StringCache[269] ?? Decode(269, 9241, 43);
	}

	public static string StringEntry270()
	{
		// Bytes 9284 to 9356; entry 271 starts at 9357 = 9284 + 73.
		return StringCache[270] ?? Decode(270, 9284, 73);
	}

	public static string StringEntry271()
	{
		return StringCache[271] ?? Decode(271, 9357, 76);
	}

	public static string StringEntry272()
	{
		return StringCache[272] ?? Decode(272, 9433, 66);
	}

	public static string StringEntry273()
	{
		return StringCache[273] ?? Decode(273, 9499, 65);
	}

	public static string StringEntry274()
	{
		return StringCache[274] ?? Decode(274, 9564, 6);
	}

	public static string StringEntry275()
	{
		return StringCache[275] ?? Decode(275, 9570, 86);
	}

	public static string StringEntry276()
	{
		return StringCache[276] ?? Decode(276, 9656, 82);
	}

	public static string StringEntry277()
	{
		return StringCache[277] ?? Decode(277, 9738, 4);
	}

	public static string StringEntry278()
	{
		// A two-byte run at 9742 and 9743, so entry 279 starts at 9744.
		return StringCache[278] ?? Decode(278, 9742, 2);
	}

	public static string StringEntry279()
	{
		return StringCache[279] ?? Decode(279, 9744, 53);
	}

	public static string StringEntry280()
	{
		return StringCache[280] ?? Decode(280, 9797, 16);
	}

	public static string StringEntry281()
	{
		// 420 bytes from 9813 to 10232. 9813 + 420 = 10233 is entry 282's offset.
		return StringCache[281] ?? Decode(281, 9813, 420);
	}

	public static string StringEntry282()
	{
		return StringCache[282] ?? Decode(282, 10233, 13);
	}

	public static string StringEntry283()
	{
		return StringCache[283] ?? Decode(283, 10246, 42);
	}

	public static string StringEntry284()
	{
		return StringCache[284] ?? Decode(284, 10288, 85);
	}

	public static string StringEntry285()
	{
		return StringCache[285] ?? Decode(285, 10373, 35);
	}

	public static string StringEntry286()
	{
		return StringCache[286] ?? Decode(286, 10408, 72);
	}

	public static string StringEntry287()
	{
		return StringCache[287] ?? Decode(287, 10480, 35);
	}

	public static string StringEntry288()
	{
		return StringCache[288] ?? Decode(288, 10515, 30);
	}

	public static string StringEntry289()
	{
		// A one-byte run at 10545; entry 290 starts at 10546.
		return StringCache[289] ?? Decode(289, 10545, 1);
	}

	public static string StringEntry290()
	{
		return StringCache[290] ?? Decode(290, 10546, 52);
	}

	public static string StringEntry291()
	{
		return StringCache[291] ?? Decode(291, 10598, 58);
	}

	public static string StringEntry292()
	{
		return StringCache[292] ?? Decode(292, 10656, 9);
	}

	public static string StringEntry293()
	{
		// 10665 + 99 = 10764 matches entry 294's offset.
		return StringCache[293] ?? Decode(293, 10665, 99);
	}

	public static string StringEntry294()
	{
		return StringCache[294] ?? Decode(294, 10764, 10);
	}

	public static string StringEntry295()
	{
		return StringCache[295] ?? Decode(295, 10774, 6);
	}

	public static string StringEntry296()
	{
		return StringCache[296] ?? Decode(296, 10780, 9);
	}

	public static string StringEntry297()
	{
		return StringCache[297] ?? Decode(297, 10789, 4);
	}

	public static string StringEntry298()
	{
		return StringCache[298] ?? Decode(298, 10793, 18);
	}

	public static string StringEntry299()
	{
		return StringCache[299] ?? Decode(299, 10811, 154);
	}

	public static string StringEntry300()
	{
		// Entries 200 to 299 take bytes 7711 to 10964, which is 3254 bytes, so this entry starts
		// at 10965.
		return StringCache[300] ?? Decode(300, 10965, 43);
	}

	public static string StringEntry301()
	{
		// Two bytes at 11008. Entry 302 then takes three bytes at 11010, so entry 303 begins at
		// 11013.
		return StringCache[301] ?? Decode(301, 11008, 2);
	}

	public static string StringEntry302()
	{
		return StringCache[302] ?? Decode(302, 11010, 3);
	}

	public static string StringEntry303()
	{
		return StringCache[303] ?? Decode(303, 11013, 20);
	}

	public static string StringEntry304()
	{
		return StringCache[304] ?? Decode(304, 11033, 21);
	}

	public static string StringEntry305()
	{
		return StringCache[305] ?? Decode(305, 11054, 22);
	}

	public static string StringEntry306()
	{
		return StringCache[306] ?? Decode(306, 11076, 22);
	}

	public static string StringEntry307()
	{
		return StringCache[307] ?? Decode(307, 11098, 34);
	}

	public static string StringEntry308()
	{
		return StringCache[308] ?? Decode(308, 11132, 28);
	}

	public static string StringEntry309()
	{
		return StringCache[309] ?? Decode(309, 11160, 55);
	}

	public static string StringEntry310()
	{
		return StringCache[310] ?? Decode(310, 11215, 92);
	}

	public static string StringEntry311()
	{
		return StringCache[311] ?? Decode(311, 11307, 45);
	}

	public static string StringEntry312()
	{
		return StringCache[312] ?? Decode(312, 11352, 35);
	}

	public static string StringEntry313()
	{
		return StringCache[313] ?? Decode(313, 11387, 7);
	}

	public static string StringEntry314()
	{
		return StringCache[314] ?? Decode(314, 11394, 15);
	}

	public static string StringEntry315()
	{
		return StringCache[315] ?? Decode(315, 11409, 15);
	}

	public static string StringEntry316()
	{
		return StringCache[316] ?? Decode(316, 11424, 26);
	}

	public static string StringEntry317()
	{
		return StringCache[317] ?? Decode(317, 11450, 15);
	}

	public static string StringEntry318()
	{
		return StringCache[318] ?? Decode(318, 11465, 10);
	}

	public static string StringEntry319()
	{
		return StringCache[319] ?? Decode(319, 11475, 10);
	}

	public static string StringEntry320()
	{
		return StringCache[320] ?? Decode(320, 11485, 17);
	}

	public static string StringEntry321()
	{
		return StringCache[321] ?? Decode(321, 11502, 16);
	}

	public static string StringEntry322()
	{
		return StringCache[322] ?? Decode(322, 11518, 10);
	}

	public static string StringEntry323()
	{
		return StringCache[323] ?? Decode(323, 11528, 19);
	}

	public static string StringEntry324()
	{
		// 11547 + 147 = 11694, where entry 325 starts.
		return StringCache[324] ?? Decode(324, 11547, 147);
	}

	public static string StringEntry325()
	{
		return StringCache[325] ?? Decode(325, 11694, 13);
	}

	public static string StringEntry326()
	{
		return StringCache[326] ?? Decode(326, 11707, 14);
	}

	public static string StringEntry327()
	{
		return StringCache[327] ?? Decode(327, 11721, 105);
	}

	public static string StringEntry328()
	{
		return StringCache[328] ?? Decode(328, 11826, 5);
	}

	public static string StringEntry329()
	{
		return StringCache[329] ?? Decode(329, 11831, 3);
	}

	public static string StringEntry330()
	{
		return StringCache[330] ?? Decode(330, 11834, 8);
	}

	public static string StringEntry331()
	{
		// A 460-byte run from 11842 to 12301. 11842 + 460 = 12302 is entry 332's offset.
		return StringCache[331] ?? Decode(331, 11842, 460);
	}

	public static string StringEntry332()
	{
		return StringCache[332] ?? Decode(332, 12302, 11);
	}

	public static string StringEntry333()
	{
		return StringCache[333] ?? Decode(333, 12313, 6);
	}

	public static string StringEntry334()
	{
		return StringCache[334] ?? Decode(334, 12319, 30);
	}

	public static string StringEntry335()
	{
		return StringCache[335] ?? Decode(335, 12349, 21);
	}

	public static string StringEntry336()
	{
		return StringCache[336] ?? Decode(336, 12370, 21);
	}

	public static string StringEntry337()
	{
		return StringCache[337] ?? Decode(337, 12391, 5);
	}

	public static string StringEntry338()
	{
		return StringCache[338] ?? Decode(338, 12396, 8);
	}

	public static string StringEntry339()
	{
		return StringCache[339] ?? Decode(339, 12404, 17);
	}

	public static string StringEntry340()
	{
		return StringCache[340] ?? Decode(340, 12421, 35);
	}

	public static string StringEntry341()
	{
		return StringCache[341] ?? Decode(341, 12456, 54);
	}

	public static string StringEntry342()
	{
		return StringCache[342] ?? Decode(342, 12510, 29);
	}

	public static string StringEntry343()
	{
		return StringCache[343] ?? Decode(343, 12539, 17);
	}

	public static string StringEntry344()
	{
		return StringCache[344] ?? Decode(344, 12556, 87);
	}

	public static string StringEntry345()
	{
		// The largest run: 2192 bytes from 12643 to 14834, about 13% of the 16351-byte buffer. It
		// decodes to at most 2192 UTF-16 characters.
		return StringCache[345] ?? Decode(345, 12643, 2192);
	}

	public static string StringEntry346()
	{
		// 14835 = 12643 + 2192, the byte right after entry 345.
		return StringCache[346] ?? Decode(346, 14835, 13);
	}

	public static string StringEntry347()
	{
		return StringCache[347] ?? Decode(347, 14848, 15);
	}

	public static string StringEntry348()
	{
		return StringCache[348] ?? Decode(348, 14863, 7);
	}

	public static string StringEntry349()
	{
		return StringCache[349] ?? Decode(349, 14870, 16);
	}

	public static string StringEntry350()
	{
		return StringCache[350] ?? Decode(350, 14886, 13);
	}

	public static string StringEntry351()
	{
		return StringCache[351] ?? Decode(351, 14899, 14);
	}

	public static string StringEntry352()
	{
		return StringCache[352] ?? Decode(352, 14913, 21);
	}

	public static string StringEntry353()
	{
		return StringCache[353] ?? Decode(353, 14934, 12);
	}

	public static string StringEntry354()
	{
		return StringCache[354] ?? Decode(354, 14946, 16);
	}

	public static string StringEntry355()
	{
		return StringCache[355] ?? Decode(355, 14962, 9);
	}

	public static string StringEntry356()
	{
		// 14971 + 132 = 15103 matches entry 357's offset.
		return StringCache[356] ?? Decode(356, 14971, 132);
	}

	public static string StringEntry357()
	{
		return StringCache[357] ?? Decode(357, 15103, 59);
	}

	public static string StringEntry358()
	{
		return StringCache[358] ?? Decode(358, 15162, 93);
	}

	public static string StringEntry359()
	{
		return StringCache[359] ?? Decode(359, 15255, 79);
	}

	public static string StringEntry360()
	{
		return StringCache[360] ?? Decode(360, 15334, 32);
	}

	public static string StringEntry361()
	{
		return StringCache[361] ?? Decode(361, 15366, 3);
	}

	public static string StringEntry362()
	{
		return StringCache[362] ?? Decode(362, 15369, 6);
	}

	public static string StringEntry363()
	{
		return StringCache[363] ?? Decode(363, 15375, 27);
	}

	public static string StringEntry364()
	{
		return StringCache[364] ?? Decode(364, 15402, 40);
	}

	public static string StringEntry365()
	{
		// 15442 + 165 = 15607 is where entry 366 starts.
		return StringCache[365] ?? Decode(365, 15442, 165);
	}

	public static string StringEntry366()
	{
		return StringCache[366] ?? Decode(366, 15607, 59);
	}

	public static string StringEntry367()
	{
		// A 199-byte run from 15666 to 15864; entry 368 starts at 15865.
		return StringCache[367] ?? Decode(367, 15666, 199);
	}

	public static string StringEntry368()
	{
		return StringCache[368] ?? Decode(368, 15865, 112);
	}

	public static string StringEntry369()
	{
		// 15977 + 147 = 16124, the offset of entry 370.
		return StringCache[369] ?? Decode(369, 15977, 147);
	}

	public static string StringEntry370()
	{
		return StringCache[370] ?? Decode(370, 16124, 108);
	}

	public static string StringEntry371()
	{
		return StringCache[371] ?? Decode(371, 16232, 48);
	}

	public static string StringEntry372()
	{
		return StringCache[372] ?? Decode(372, 16280, 37);
	}

	public static string StringEntry373()
	{
		// The last byte run: 16317 + 34 = 16351, which is also the buffer size, so this run ends
		// on the last byte. Entries 300 to 373 span 5386 bytes, 2192 of them in entry 345. The
		// zero-byte accessors below use offset 16351 because that is where this run ends. If this
		// length grows, both the buffer size and that offset must grow with it.
		return StringCache[373] ?? Decode(373, 16317, 34);
	}

	// Entries the app calls that the table above lacks: blank, each an empty run at the end of the buffer.
	public static string StringEntry552() { return StringCache[552] ?? Decode(552, 16351, 0); }
	/// <summary>
	/// Offset 16351 equals the buffer length. Encoding.GetString accepts an index equal to the
	/// array length when the count is 0, so this does not throw. If the buffer were shorter than
	/// 16351 bytes, it would throw ArgumentOutOfRangeException. Slot numbers here jump from 552 to
	/// 687, and each method still passes its own number as both the slot and the Decode index.
	/// </summary>
	public static string StringEntry687() { return StringCache[687] ?? Decode(687, 16351, 0); }
	public static string StringEntry688() { return StringCache[688] ?? Decode(688, 16351, 0); }
	/// <summary>
	/// Slots 722 to 738 form an unbroken run of 17 accessors, all reading zero bytes at 16351.
	/// </summary>
	public static string StringEntry722() { return StringCache[722] ?? Decode(722, 16351, 0); }
	public static string StringEntry723() { return StringCache[723] ?? Decode(723, 16351, 0); }
	public static string StringEntry724() { return StringCache[724] ?? Decode(724, 16351, 0); }
	public static string StringEntry725() { return StringCache[725] ?? Decode(725, 16351, 0); }
	public static string StringEntry726() { return StringCache[726] ?? Decode(726, 16351, 0); }
	public static string StringEntry727() { return StringCache[727] ?? Decode(727, 16351, 0); }
	public static string StringEntry728() { return StringCache[728] ?? Decode(728, 16351, 0); }
	public static string StringEntry729() { return StringCache[729] ?? Decode(729, 16351, 0); }
	public static string StringEntry730() { return StringCache[730] ?? Decode(730, 16351, 0); }
	public static string StringEntry731() { return StringCache[731] ?? Decode(731, 16351, 0); }
	public static string StringEntry732() { return StringCache[732] ?? Decode(732, 16351, 0); }
	public static string StringEntry733() { return StringCache[733] ?? Decode(733, 16351, 0); }
	public static string StringEntry734() { return StringCache[734] ?? Decode(734, 16351, 0); }
	public static string StringEntry735() { return StringCache[735] ?? Decode(735, 16351, 0); }
	public static string StringEntry736() { return StringCache[736] ?? Decode(736, 16351, 0); }
	public static string StringEntry737() { return StringCache[737] ?? Decode(737, 16351, 0); }
	public static string StringEntry738() { return StringCache[738] ?? Decode(738, 16351, 0); }
	/// <summary>
	/// Slots 750 and 751 are used here, then numbering resumes at 900.
	/// </summary>
	public static string StringEntry750() { return StringCache[750] ?? Decode(750, 16351, 0); }
	public static string StringEntry751() { return StringCache[751] ?? Decode(751, 16351, 0); }
	/// <summary>
	/// Slots 900 to 923 are 24 consecutive accessors with identical offset and length. Only the
	/// slot number tells them apart.
	/// </summary>
	public static string StringEntry900() { return StringCache[900] ?? Decode(900, 16351, 0); }
	public static string StringEntry901() { return StringCache[901] ?? Decode(901, 16351, 0); }
	public static string StringEntry902() { return StringCache[902] ?? Decode(902, 16351, 0); }
	public static string StringEntry903() { return StringCache[903] ?? Decode(903, 16351, 0); }
	public static string StringEntry904() { return StringCache[904] ?? Decode(904, 16351, 0); }
	public static string StringEntry905() { return StringCache[905] ?? Decode(905, 16351, 0); }
	public static string StringEntry906() { return StringCache[906] ?? Decode(906, 16351, 0); }
	public static string StringEntry907() { return StringCache[907] ?? Decode(907, 16351, 0); }
	public static string StringEntry908() { return StringCache[908] ?? Decode(908, 16351, 0); }
	public static string StringEntry909() { return StringCache[909] ?? Decode(909, 16351, 0); }
	public static string StringEntry910() { return StringCache[910] ?? Decode(910, 16351, 0); }
	public static string StringEntry911() { return StringCache[911] ?? Decode(911, 16351, 0); }
	public static string StringEntry912() { return StringCache[912] ?? Decode(912, 16351, 0); }
	public static string StringEntry913() { return StringCache[913] ?? Decode(913, 16351, 0); }
	public static string StringEntry914() { return StringCache[914] ?? Decode(914, 16351, 0); }
	public static string StringEntry915() { return StringCache[915] ?? Decode(915, 16351, 0); }
	public static string StringEntry916() { return StringCache[916] ?? Decode(916, 16351, 0); }
	public static string StringEntry917() { return StringCache[917] ?? Decode(917, 16351, 0); }
	public static string StringEntry918() { return StringCache[918] ?? Decode(918, 16351, 0); }
	public static string StringEntry919() { return StringCache[919] ?? Decode(919, 16351, 0); }
	public static string StringEntry920() { return StringCache[920] ?? Decode(920, 16351, 0); }
	public static string StringEntry921() { return StringCache[921] ?? Decode(921, 16351, 0); }
	public static string StringEntry922() { return StringCache[922] ?? Decode(922, 16351, 0); }
	public static string StringEntry923() { return StringCache[923] ?? Decode(923, 16351, 0); }
	/// <summary>
	/// Slot 991 is followed by 993; slots 993 to 1009 then run without a break.
	/// </summary>
	public static string StringEntry991() { return StringCache[991] ?? Decode(991, 16351, 0); }
	public static string StringEntry993() { return StringCache[993] ?? Decode(993, 16351, 0); }
	public static string StringEntry994() { return StringCache[994] ?? Decode(994, 16351, 0); }
	public static string StringEntry995() { return StringCache[995] ?? Decode(995, 16351, 0); }
	public static string StringEntry996() { return StringCache[996] ?? Decode(996, 16351, 0); }
	public static string StringEntry997() { return StringCache[997] ?? Decode(997, 16351, 0); }
	public static string StringEntry998() { return StringCache[998] ?? Decode(998, 16351, 0); }
	public static string StringEntry999() { return StringCache[999] ?? Decode(999, 16351, 0); }
	public static string StringEntry1000() { return StringCache[1000] ?? Decode(1000, 16351, 0); }
	public static string StringEntry1001() { return StringCache[1001] ?? Decode(1001, 16351, 0); }
	public static string StringEntry1002() { return StringCache[1002] ?? Decode(1002, 16351, 0); }
	public static string StringEntry1003() { return StringCache[1003] ?? Decode(1003, 16351, 0); }
	public static string StringEntry1004() { return StringCache[1004] ?? Decode(1004, 16351, 0); }
	public static string StringEntry1005() { return StringCache[1005] ?? Decode(1005, 16351, 0); }
	public static string StringEntry1006() { return StringCache[1006] ?? Decode(1006, 16351, 0); }
	public static string StringEntry1007() { return StringCache[1007] ?? Decode(1007, 16351, 0); }
	public static string StringEntry1008() { return StringCache[1008] ?? Decode(1008, 16351, 0); }
	public static string StringEntry1009() { return StringCache[1009] ?? Decode(1009, 16351, 0); }
	/// <summary>
	/// Slots 1015, 1016, 1022, 1023 and 1035 stand alone or in pairs before the jump to 1237.
	/// </summary>
	public static string StringEntry1015() { return StringCache[1015] ?? Decode(1015, 16351, 0); }
	public static string StringEntry1016() { return StringCache[1016] ?? Decode(1016, 16351, 0); }
	public static string StringEntry1022() { return StringCache[1022] ?? Decode(1022, 16351, 0); }
	public static string StringEntry1023() { return StringCache[1023] ?? Decode(1023, 16351, 0); }
	public static string StringEntry1035() { return StringCache[1035] ?? Decode(1035, 16351, 0); }
	/// <summary>
	/// Slots 1237 to 1247 are consecutive. Like every accessor here, each fills its slot on the
	/// first call and returns the stored instance afterwards.
	/// </summary>
	public static string StringEntry1237() { return StringCache[1237] ?? Decode(1237, 16351, 0); }
	public static string StringEntry1238() { return StringCache[1238] ?? Decode(1238, 16351, 0); }
	public static string StringEntry1239() { return StringCache[1239] ?? Decode(1239, 16351, 0); }
	public static string StringEntry1240() { return StringCache[1240] ?? Decode(1240, 16351, 0); }
	public static string StringEntry1241() { return StringCache[1241] ?? Decode(1241, 16351, 0); }
	public static string StringEntry1242() { return StringCache[1242] ?? Decode(1242, 16351, 0); }
	public static string StringEntry1243() { return StringCache[1243] ?? Decode(1243, 16351, 0); }
	public static string StringEntry1244() { return StringCache[1244] ?? Decode(1244, 16351, 0); }
	public static string StringEntry1245() { return StringCache[1245] ?? Decode(1245, 16351, 0); }
	public static string StringEntry1246() { return StringCache[1246] ?? Decode(1246, 16351, 0); }
	public static string StringEntry1247() { return StringCache[1247] ?? Decode(1247, 16351, 0); }
	/// <summary>
	/// Slots 1286 to 1308 are 23 consecutive accessors, followed by a lone 1317.
	/// </summary>
	public static string StringEntry1286() { return StringCache[1286] ?? Decode(1286, 16351, 0); }
	public static string StringEntry1287() { return StringCache[1287] ?? Decode(1287, 16351, 0); }
	public static string StringEntry1288() { return StringCache[1288] ?? Decode(1288, 16351, 0); }
	public static string StringEntry1289() { return StringCache[1289] ?? Decode(1289, 16351, 0); }
	public static string StringEntry1290() { return StringCache[1290] ?? Decode(1290, 16351, 0); }
	public static string StringEntry1291() { return StringCache[1291] ?? Decode(1291, 16351, 0); }
	public static string StringEntry1292() { return StringCache[1292] ?? Decode(1292, 16351, 0); }
	public static string StringEntry1293() { return StringCache[1293] ?? Decode(1293, 16351, 0); }
	public static string StringEntry1294() { return StringCache[1294] ?? Decode(1294, 16351, 0); }
	public static string StringEntry1295() { return StringCache[1295] ?? Decode(1295, 16351, 0); }
	public static string StringEntry1296() { return StringCache[1296] ?? Decode(1296, 16351, 0); }
	public static string StringEntry1297() { return StringCache[1297] ?? Decode(1297, 16351, 0); }
	public static string StringEntry1298() { return StringCache[1298] ?? Decode(1298, 16351, 0); }
	public static string StringEntry1299() { return StringCache[1299] ?? Decode(1299, 16351, 0); }
	public static string StringEntry1300() { return StringCache[1300] ?? Decode(1300, 16351, 0); }
	public static string StringEntry1301() { return StringCache[1301] ?? Decode(1301, 16351, 0); }
	public static string StringEntry1302() { return StringCache[1302] ?? Decode(1302, 16351, 0); }
	public static string StringEntry1303() { return StringCache[1303] ?? Decode(1303, 16351, 0); }
	public static string StringEntry1304() { return StringCache[1304] ?? Decode(1304, 16351, 0); }
	public static string StringEntry1305() { return StringCache[1305] ?? Decode(1305, 16351, 0); }
	public static string StringEntry1306() { return StringCache[1306] ?? Decode(1306, 16351, 0); }
	public static string StringEntry1307() { return StringCache[1307] ?? Decode(1307, 16351, 0); }
	public static string StringEntry1308() { return StringCache[1308] ?? Decode(1308, 16351, 0); }
	public static string StringEntry1317() { return StringCache[1317] ?? Decode(1317, 16351, 0); }
	/// <summary>
	/// Slots 1352 to 1379 run without a break. From 1380 on, the methods have names instead of
	/// numbers, but slots continue one by one up to 1621.
	/// </summary>
	public static string StringEntry1352() { return StringCache[1352] ?? Decode(1352, 16351, 0); }
	public static string StringEntry1353() { return StringCache[1353] ?? Decode(1353, 16351, 0); }
	public static string StringEntry1354() { return StringCache[1354] ?? Decode(1354, 16351, 0); }
	public static string StringEntry1355() { return StringCache[1355] ?? Decode(1355, 16351, 0); }
	public static string StringEntry1356() { return StringCache[1356] ?? Decode(1356, 16351, 0); }
	public static string StringEntry1357() { return StringCache[1357] ?? Decode(1357, 16351, 0); }
	public static string StringEntry1358() { return StringCache[1358] ?? Decode(1358, 16351, 0); }
	public static string StringEntry1359() { return StringCache[1359] ?? Decode(1359, 16351, 0); }
	public static string StringEntry1360() { return StringCache[1360] ?? Decode(1360, 16351, 0); }
	public static string StringEntry1361() { return StringCache[1361] ?? Decode(1361, 16351, 0); }
	public static string StringEntry1362() { return StringCache[1362] ?? Decode(1362, 16351, 0); }
	public static string StringEntry1363() { return StringCache[1363] ?? Decode(1363, 16351, 0); }
	public static string StringEntry1364() { return StringCache[1364] ?? Decode(1364, 16351, 0); }
	public static string StringEntry1365() { return StringCache[1365] ?? Decode(1365, 16351, 0); }
	public static string StringEntry1366() { return StringCache[1366] ?? Decode(1366, 16351, 0); }
	public static string StringEntry1367() { return StringCache[1367] ?? Decode(1367, 16351, 0); }
	public static string StringEntry1368() { return StringCache[1368] ?? Decode(1368, 16351, 0); }
	public static string StringEntry1369() { return StringCache[1369] ?? Decode(1369, 16351, 0); }
	public static string StringEntry1370() { return StringCache[1370] ?? Decode(1370, 16351, 0); }
	public static string StringEntry1371() { return StringCache[1371] ?? Decode(1371, 16351, 0); }
	public static string StringEntry1372() { return StringCache[1372] ?? Decode(1372, 16351, 0); }
	public static string StringEntry1373() { return StringCache[1373] ?? Decode(1373, 16351, 0); }
	public static string StringEntry1374() { return StringCache[1374] ?? Decode(1374, 16351, 0); }
	public static string StringEntry1375() { return StringCache[1375] ?? Decode(1375, 16351, 0); }
	public static string StringEntry1376() { return StringCache[1376] ?? Decode(1376, 16351, 0); }
	public static string StringEntry1377() { return StringCache[1377] ?? Decode(1377, 16351, 0); }
	public static string StringEntry1378() { return StringCache[1378] ?? Decode(1378, 16351, 0); }
	public static string StringEntry1379() { return StringCache[1379] ?? Decode(1379, 16351, 0); }
	/// <summary>
	/// Renaming any method below leaves its slot unchanged, because the slot is a literal in the
	/// body and is not derived from the name or its position in the file.
	/// </summary>
	public static string AnnualReturnCaption() { return StringCache[1380] ?? Decode(1380, 16351, 0); }
	public static string BuyPrefix() { return StringCache[1381] ?? Decode(1381, 16351, 0); }
	public static string CallSideText() { return StringCache[1382] ?? Decode(1382, 16351, 0); }
	public static string CapitalLineId() { return StringCache[1383] ?? Decode(1383, 16351, 0); }
	public static string DefaultCallName() { return StringCache[1384] ?? Decode(1384, 16351, 0); }
	public static string DefaultPutName() { return StringCache[1385] ?? Decode(1385, 16351, 0); }
	/// <summary>
	/// Several accessors differ only in letter case, such as dL on slot 1388 and dl on slot 1389.
	/// C# names are case-sensitive, so these are separate methods with separate slots and cannot be
	/// merged by name.
	/// </summary>
	public static string df() { return StringCache[1386] ?? Decode(1386, 16351, 0); }
	public static string dk() { return StringCache[1387] ?? Decode(1387, 16351, 0); }
	public static string dL() { return StringCache[1388] ?? Decode(1388, 16351, 0); }
	public static string dl() { return StringCache[1389] ?? Decode(1389, 16351, 0); }
	public static string dM() { return StringCache[1390] ?? Decode(1390, 16351, 0); }
	public static string dm() { return StringCache[1391] ?? Decode(1391, 16351, 0); }
	public static string dN() { return StringCache[1392] ?? Decode(1392, 16351, 0); }
	public static string dn() { return StringCache[1393] ?? Decode(1393, 16351, 0); }
	public static string @do() { return StringCache[1394] ?? Decode(1394, 16351, 0); }
	public static string dO() { return StringCache[1395] ?? Decode(1395, 16351, 0); }
	public static string dP() { return StringCache[1396] ?? Decode(1396, 16351, 0); }
	public static string dp() { return StringCache[1397] ?? Decode(1397, 16351, 0); }
	public static string dQ() { return StringCache[1398] ?? Decode(1398, 16351, 0); }
	public static string dq() { return StringCache[1399] ?? Decode(1399, 16351, 0); }
	public static string dR() { return StringCache[1400] ?? Decode(1400, 16351, 0); }
	public static string dr() { return StringCache[1401] ?? Decode(1401, 16351, 0); }
	public static string dS() { return StringCache[1402] ?? Decode(1402, 16351, 0); }
	public static string ds() { return StringCache[1403] ?? Decode(1403, 16351, 0); }
	public static string dT() { return StringCache[1404] ?? Decode(1404, 16351, 0); }
	public static string dt() { return StringCache[1405] ?? Decode(1405, 16351, 0); }
	public static string dU() { return StringCache[1406] ?? Decode(1406, 16351, 0); }
	public static string du() { return StringCache[1407] ?? Decode(1407, 16351, 0); }
	public static string eB() { return StringCache[1408] ?? Decode(1408, 16351, 0); }
	public static string EstimatePrefix() { return StringCache[1409] ?? Decode(1409, 16351, 0); }
	public static string ExpiryCaption() { return StringCache[1410] ?? Decode(1410, 16351, 0); }
	public static string ExpiryEstimateCaption() { return StringCache[1411] ?? Decode(1411, 16351, 0); }
	public static string fA() { return StringCache[1412] ?? Decode(1412, 16351, 0); }
	public static string fa() { return StringCache[1413] ?? Decode(1413, 16351, 0); }
	public static string fh() { return StringCache[1414] ?? Decode(1414, 16351, 0); }
	public static string FQ() { return StringCache[1415] ?? Decode(1415, 16351, 0); }
	public static string fr() { return StringCache[1416] ?? Decode(1416, 16351, 0); }
	public static string fS() { return StringCache[1417] ?? Decode(1417, 16351, 0); }
	public static string fs() { return StringCache[1418] ?? Decode(1418, 16351, 0); }
	public static string fT() { return StringCache[1419] ?? Decode(1419, 16351, 0); }
	public static string ft() { return StringCache[1420] ?? Decode(1420, 16351, 0); }
	public static string fU() { return StringCache[1421] ?? Decode(1421, 16351, 0); }
	public static string fu() { return StringCache[1422] ?? Decode(1422, 16351, 0); }
	public static string fV() { return StringCache[1423] ?? Decode(1423, 16351, 0); }
	public static string fv() { return StringCache[1424] ?? Decode(1424, 16351, 0); }
	public static string fW() { return StringCache[1425] ?? Decode(1425, 16351, 0); }
	public static string fw() { return StringCache[1426] ?? Decode(1426, 16351, 0); }
	public static string FX() { return StringCache[1427] ?? Decode(1427, 16351, 0); }
	public static string Fx() { return StringCache[1428] ?? Decode(1428, 16351, 0); }
	public static string fX() { return StringCache[1429] ?? Decode(1429, 16351, 0); }
	public static string fx() { return StringCache[1430] ?? Decode(1430, 16351, 0); }
	public static string FY() { return StringCache[1431] ?? Decode(1431, 16351, 0); }
	public static string Fy() { return StringCache[1432] ?? Decode(1432, 16351, 0); }
	public static string fY() { return StringCache[1433] ?? Decode(1433, 16351, 0); }
	public static string fy() { return StringCache[1434] ?? Decode(1434, 16351, 0); }
	public static string FZ() { return StringCache[1435] ?? Decode(1435, 16351, 0); }
	public static string Fz() { return StringCache[1436] ?? Decode(1436, 16351, 0); }
	public static string fZ() { return StringCache[1437] ?? Decode(1437, 16351, 0); }
	public static string fz() { return StringCache[1438] ?? Decode(1438, 16351, 0); }
	public static string GA() { return StringCache[1439] ?? Decode(1439, 16351, 0); }
	public static string Ga() { return StringCache[1440] ?? Decode(1440, 16351, 0); }
	public static string GB() { return StringCache[1441] ?? Decode(1441, 16351, 0); }
	public static string Gb() { return StringCache[1442] ?? Decode(1442, 16351, 0); }
	public static string GC() { return StringCache[1443] ?? Decode(1443, 16351, 0); }
	public static string Gc() { return StringCache[1444] ?? Decode(1444, 16351, 0); }
	public static string GD() { return StringCache[1445] ?? Decode(1445, 16351, 0); }
	public static string Gf() { return StringCache[1446] ?? Decode(1446, 16351, 0); }
	public static string GG() { return StringCache[1447] ?? Decode(1447, 16351, 0); }
	public static string Gg() { return StringCache[1448] ?? Decode(1448, 16351, 0); }
	public static string GH() { return StringCache[1449] ?? Decode(1449, 16351, 0); }
	public static string Gh() { return StringCache[1450] ?? Decode(1450, 16351, 0); }
	public static string GI() { return StringCache[1451] ?? Decode(1451, 16351, 0); }
	public static string Gi() { return StringCache[1452] ?? Decode(1452, 16351, 0); }
	public static string GJ() { return StringCache[1453] ?? Decode(1453, 16351, 0); }
	public static string Gj() { return StringCache[1454] ?? Decode(1454, 16351, 0); }
	public static string GK() { return StringCache[1455] ?? Decode(1455, 16351, 0); }
	public static string Gk() { return StringCache[1456] ?? Decode(1456, 16351, 0); }
	public static string GL() { return StringCache[1457] ?? Decode(1457, 16351, 0); }
	public static string Gl() { return StringCache[1458] ?? Decode(1458, 16351, 0); }
	public static string GM() { return StringCache[1459] ?? Decode(1459, 16351, 0); }
	public static string Gp() { return StringCache[1460] ?? Decode(1460, 16351, 0); }
	public static string Gr() { return StringCache[1461] ?? Decode(1461, 16351, 0); }
	public static string Ha() { return StringCache[1462] ?? Decode(1462, 16351, 0); }
	public static string hA() { return StringCache[1463] ?? Decode(1463, 16351, 0); }
	public static string ha() { return StringCache[1464] ?? Decode(1464, 16351, 0); }
	public static string hB() { return StringCache[1465] ?? Decode(1465, 16351, 0); }
	public static string hb() { return StringCache[1466] ?? Decode(1466, 16351, 0); }
	public static string hC() { return StringCache[1467] ?? Decode(1467, 16351, 0); }
	public static string hc() { return StringCache[1468] ?? Decode(1468, 16351, 0); }
	public static string hD() { return StringCache[1469] ?? Decode(1469, 16351, 0); }
	public static string hd() { return StringCache[1470] ?? Decode(1470, 16351, 0); }
	public static string hE() { return StringCache[1471] ?? Decode(1471, 16351, 0); }
	public static string he() { return StringCache[1472] ?? Decode(1472, 16351, 0); }
	public static string hF() { return StringCache[1473] ?? Decode(1473, 16351, 0); }
	public static string hf() { return StringCache[1474] ?? Decode(1474, 16351, 0); }
	public static string hG() { return StringCache[1475] ?? Decode(1475, 16351, 0); }
	public static string hg() { return StringCache[1476] ?? Decode(1476, 16351, 0); }
	public static string hH() { return StringCache[1477] ?? Decode(1477, 16351, 0); }
	public static string hh() { return StringCache[1478] ?? Decode(1478, 16351, 0); }
	public static string hI() { return StringCache[1479] ?? Decode(1479, 16351, 0); }
	public static string hi() { return StringCache[1480] ?? Decode(1480, 16351, 0); }
	public static string hJ() { return StringCache[1481] ?? Decode(1481, 16351, 0); }
	public static string hj() { return StringCache[1482] ?? Decode(1482, 16351, 0); }
	public static string hK() { return StringCache[1483] ?? Decode(1483, 16351, 0); }
	public static string hk() { return StringCache[1484] ?? Decode(1484, 16351, 0); }
	public static string hL() { return StringCache[1485] ?? Decode(1485, 16351, 0); }
	public static string hl() { return StringCache[1486] ?? Decode(1486, 16351, 0); }
	public static string hM() { return StringCache[1487] ?? Decode(1487, 16351, 0); }
	public static string hm() { return StringCache[1488] ?? Decode(1488, 16351, 0); }
	public static string hN() { return StringCache[1489] ?? Decode(1489, 16351, 0); }
	public static string hn() { return StringCache[1490] ?? Decode(1490, 16351, 0); }
	public static string hO() { return StringCache[1491] ?? Decode(1491, 16351, 0); }
	public static string ho() { return StringCache[1492] ?? Decode(1492, 16351, 0); }
	public static string HoverCanvasId() { return StringCache[1493] ?? Decode(1493, 16351, 0); }
	public static string HoverPriceCaption() { return StringCache[1494] ?? Decode(1494, 16351, 0); }
	public static string hP() { return StringCache[1495] ?? Decode(1495, 16351, 0); }
	public static string hp() { return StringCache[1496] ?? Decode(1496, 16351, 0); }
	public static string hQ() { return StringCache[1497] ?? Decode(1497, 16351, 0); }
	public static string hq() { return StringCache[1498] ?? Decode(1498, 16351, 0); }
	public static string hR() { return StringCache[1499] ?? Decode(1499, 16351, 0); }
	public static string hr() { return StringCache[1500] ?? Decode(1500, 16351, 0); }
	public static string HS() { return StringCache[1501] ?? Decode(1501, 16351, 0); }
	public static string Hs() { return StringCache[1502] ?? Decode(1502, 16351, 0); }
	public static string hS() { return StringCache[1503] ?? Decode(1503, 16351, 0); }
	public static string hs() { return StringCache[1504] ?? Decode(1504, 16351, 0); }
	public static string HT() { return StringCache[1505] ?? Decode(1505, 16351, 0); }
	public static string Ht() { return StringCache[1506] ?? Decode(1506, 16351, 0); }
	public static string hT() { return StringCache[1507] ?? Decode(1507, 16351, 0); }
	public static string ht() { return StringCache[1508] ?? Decode(1508, 16351, 0); }
	public static string HU() { return StringCache[1509] ?? Decode(1509, 16351, 0); }
	public static string Hu() { return StringCache[1510] ?? Decode(1510, 16351, 0); }
	public static string hU() { return StringCache[1511] ?? Decode(1511, 16351, 0); }
	public static string hu() { return StringCache[1512] ?? Decode(1512, 16351, 0); }
	public static string HV() { return StringCache[1513] ?? Decode(1513, 16351, 0); }
	public static string Hv() { return StringCache[1514] ?? Decode(1514, 16351, 0); }
	public static string hV() { return StringCache[1515] ?? Decode(1515, 16351, 0); }
	public static string hv() { return StringCache[1516] ?? Decode(1516, 16351, 0); }
	public static string HW() { return StringCache[1517] ?? Decode(1517, 16351, 0); }
	public static string Hw() { return StringCache[1518] ?? Decode(1518, 16351, 0); }
	public static string hW() { return StringCache[1519] ?? Decode(1519, 16351, 0); }
	public static string hw() { return StringCache[1520] ?? Decode(1520, 16351, 0); }
	public static string HX() { return StringCache[1521] ?? Decode(1521, 16351, 0); }
	public static string Hx() { return StringCache[1522] ?? Decode(1522, 16351, 0); }
	public static string hX() { return StringCache[1523] ?? Decode(1523, 16351, 0); }
	public static string hx() { return StringCache[1524] ?? Decode(1524, 16351, 0); }
	public static string HY() { return StringCache[1525] ?? Decode(1525, 16351, 0); }
	public static string Hy() { return StringCache[1526] ?? Decode(1526, 16351, 0); }
	public static string hY() { return StringCache[1527] ?? Decode(1527, 16351, 0); }
	public static string hy() { return StringCache[1528] ?? Decode(1528, 16351, 0); }
	public static string HZ() { return StringCache[1529] ?? Decode(1529, 16351, 0); }
	public static string Hz() { return StringCache[1530] ?? Decode(1530, 16351, 0); }
	public static string hZ() { return StringCache[1531] ?? Decode(1531, 16351, 0); }
	public static string hz() { return StringCache[1532] ?? Decode(1532, 16351, 0); }
	public static string IA() { return StringCache[1533] ?? Decode(1533, 16351, 0); }
	public static string Ia() { return StringCache[1534] ?? Decode(1534, 16351, 0); }
	public static string iA() { return StringCache[1535] ?? Decode(1535, 16351, 0); }
	public static string ia() { return StringCache[1536] ?? Decode(1536, 16351, 0); }
	public static string IB() { return StringCache[1537] ?? Decode(1537, 16351, 0); }
	public static string Ib() { return StringCache[1538] ?? Decode(1538, 16351, 0); }
	public static string iB() { return StringCache[1539] ?? Decode(1539, 16351, 0); }
	public static string ib() { return StringCache[1540] ?? Decode(1540, 16351, 0); }
	public static string IC() { return StringCache[1541] ?? Decode(1541, 16351, 0); }
	public static string Ic() { return StringCache[1542] ?? Decode(1542, 16351, 0); }
	public static string iC() { return StringCache[1543] ?? Decode(1543, 16351, 0); }
	public static string ic() { return StringCache[1544] ?? Decode(1544, 16351, 0); }
	/// <summary>
	/// Four case variants, ID, Id, iD and id, read the four consecutive slots 1545 to 1548.
	/// </summary>
	public static string ID() { return StringCache[1545] ?? Decode(1545, 16351, 0); }
	public static string Id() { return StringCache[1546] ?? Decode(1546, 16351, 0); }
	public static string iD() { return StringCache[1547] ?? Decode(1547, 16351, 0); }
	public static string id() { return StringCache[1548] ?? Decode(1548, 16351, 0); }
	public static string IE() { return StringCache[1549] ?? Decode(1549, 16351, 0); }
	public static string Ie() { return StringCache[1550] ?? Decode(1550, 16351, 0); }
	public static string iE() { return StringCache[1551] ?? Decode(1551, 16351, 0); }
	public static string ie() { return StringCache[1552] ?? Decode(1552, 16351, 0); }
	/// <summary>
	/// The @ prefix is needed because if is a C# keyword. IF, If and iF, on slots 1554 to 1556,
	/// need no prefix because keywords match only in lowercase.
	/// </summary>
	public static string @if() { return StringCache[1553] ?? Decode(1553, 16351, 0); }
	public static string IF() { return StringCache[1554] ?? Decode(1554, 16351, 0); }
	public static string If() { return StringCache[1555] ?? Decode(1555, 16351, 0); }
	public static string iF() { return StringCache[1556] ?? Decode(1556, 16351, 0); }
	public static string IG() { return StringCache[1557] ?? Decode(1557, 16351, 0); }
	public static string Ig() { return StringCache[1558] ?? Decode(1558, 16351, 0); }
	public static string iG() { return StringCache[1559] ?? Decode(1559, 16351, 0); }
	public static string ig() { return StringCache[1560] ?? Decode(1560, 16351, 0); }
	public static string IH() { return StringCache[1561] ?? Decode(1561, 16351, 0); }
	public static string Ih() { return StringCache[1562] ?? Decode(1562, 16351, 0); }
	public static string iH() { return StringCache[1563] ?? Decode(1563, 16351, 0); }
	public static string ih() { return StringCache[1564] ?? Decode(1564, 16351, 0); }
	public static string II() { return StringCache[1565] ?? Decode(1565, 16351, 0); }
	public static string Ii() { return StringCache[1566] ?? Decode(1566, 16351, 0); }
	public static string IJ() { return StringCache[1567] ?? Decode(1567, 16351, 0); }
	public static string Ij() { return StringCache[1568] ?? Decode(1568, 16351, 0); }
	public static string IK() { return StringCache[1569] ?? Decode(1569, 16351, 0); }
	public static string Ik() { return StringCache[1570] ?? Decode(1570, 16351, 0); }
	public static string IL() { return StringCache[1571] ?? Decode(1571, 16351, 0); }
	public static string Il() { return StringCache[1572] ?? Decode(1572, 16351, 0); }
	public static string IM() { return StringCache[1573] ?? Decode(1573, 16351, 0); }
	public static string Im() { return StringCache[1574] ?? Decode(1574, 16351, 0); }
	public static string IN() { return StringCache[1575] ?? Decode(1575, 16351, 0); }
	public static string In() { return StringCache[1576] ?? Decode(1576, 16351, 0); }
	public static string IO() { return StringCache[1577] ?? Decode(1577, 16351, 0); }
	public static string Io() { return StringCache[1578] ?? Decode(1578, 16351, 0); }
	public static string IP() { return StringCache[1579] ?? Decode(1579, 16351, 0); }
	public static string Ip() { return StringCache[1580] ?? Decode(1580, 16351, 0); }
	public static string IQ() { return StringCache[1581] ?? Decode(1581, 16351, 0); }
	public static string Iq() { return StringCache[1582] ?? Decode(1582, 16351, 0); }
	public static string IR() { return StringCache[1583] ?? Decode(1583, 16351, 0); }
	public static string Ir() { return StringCache[1584] ?? Decode(1584, 16351, 0); }
	public static string IS() { return StringCache[1585] ?? Decode(1585, 16351, 0); }
	public static string Is() { return StringCache[1586] ?? Decode(1586, 16351, 0); }
	public static string IT() { return StringCache[1587] ?? Decode(1587, 16351, 0); }
	public static string It() { return StringCache[1588] ?? Decode(1588, 16351, 0); }
	public static string IU() { return StringCache[1589] ?? Decode(1589, 16351, 0); }
	public static string Iu() { return StringCache[1590] ?? Decode(1590, 16351, 0); }
	public static string IV() { return StringCache[1591] ?? Decode(1591, 16351, 0); }
	public static string IW() { return StringCache[1592] ?? Decode(1592, 16351, 0); }
	public static string Iw() { return StringCache[1593] ?? Decode(1593, 16351, 0); }
	public static string IX() { return StringCache[1594] ?? Decode(1594, 16351, 0); }
	public static string Ix() { return StringCache[1595] ?? Decode(1595, 16351, 0); }
	public static string IY() { return StringCache[1596] ?? Decode(1596, 16351, 0); }
	public static string Iy() { return StringCache[1597] ?? Decode(1597, 16351, 0); }
	public static string IZ() { return StringCache[1598] ?? Decode(1598, 16351, 0); }
	public static string Iz() { return StringCache[1599] ?? Decode(1599, 16351, 0); }
	/// <summary>
	/// JA reads slot 1600, which ends the long run of one- and two-letter names that began at slot
	/// 1386.
	/// </summary>
	public static string JA() { return StringCache[1600] ?? Decode(1600, 16351, 0); }
	/// <summary>
	/// Slot 1601, a zero-byte read at 16351 like the rest of this group.
	/// </summary>
	public static string LockedPriceCaption() { return StringCache[1601] ?? Decode(1601, 16351, 0); }
	public static string LossBrushKey() { return StringCache[1602] ?? Decode(1602, 16351, 0); }
	public static string Ma() { return StringCache[1603] ?? Decode(1603, 16351, 0); }
	public static string mg() { return StringCache[1604] ?? Decode(1604, 16351, 0); }
	public static string mH() { return StringCache[1605] ?? Decode(1605, 16351, 0); }
	public static string mh() { return StringCache[1606] ?? Decode(1606, 16351, 0); }
	public static string mI() { return StringCache[1607] ?? Decode(1607, 16351, 0); }
	public static string MM() { return StringCache[1608] ?? Decode(1608, 16351, 0); }
	public static string MonthlyReturnCaption() { return StringCache[1609] ?? Decode(1609, 16351, 0); }
	public static string MoveOpening() { return StringCache[1610] ?? Decode(1610, 16351, 0); }
	public static string mW() { return StringCache[1611] ?? Decode(1611, 16351, 0); }
	public static string mw() { return StringCache[1612] ?? Decode(1612, 16351, 0); }
	public static string mX() { return StringCache[1613] ?? Decode(1613, 16351, 0); }
	public static string mx() { return StringCache[1614] ?? Decode(1614, 16351, 0); }
	public static string mY() { return StringCache[1615] ?? Decode(1615, 16351, 0); }
	public static string my() { return StringCache[1616] ?? Decode(1616, 16351, 0); }
	public static string ProfitBrushKey() { return StringCache[1617] ?? Decode(1617, 16351, 0); }
	public static string PutSideText() { return StringCache[1618] ?? Decode(1618, 16351, 0); }
	public static string ReadoutBarId() { return StringCache[1619] ?? Decode(1619, 16351, 0); }
	public static string ThousandsSuffix() { return StringCache[1620] ?? Decode(1620, 16351, 0); }
	/// <summary>
	/// Slot 1621 is the last index of the 1622-slot cache. A method that reads slot 1622 throws
	/// IndexOutOfRangeException at the cache read unless StringCache is made longer.
	/// </summary>
	public static string TodayPnlCaption() { return StringCache[1621] ?? Decode(1621, 16351, 0); }
}
