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
    /// be assigned before any accessor runs, or GetString throws ArgumentNullException.
    /// </summary>
    internal static byte[] EncodedBytes;

    /// <summary>
    /// Slot i caches the text of entry i, and null means "not decoded yet". Accessors index it from
    /// 0 to 373, so it needs at least 374 slots. If it is shorter, the accessor throws
    /// IndexOutOfRangeException before decoding anything. An empty string is non-null, so once
    /// stored it counts as cached.
    /// </summary>
    internal static string[] StringCache;

	/// <summary>
	/// Decodes one entry and stores it so later calls skip the decode. offset and length count
	/// bytes, not characters. A non-ASCII entry therefore yields fewer chars than its length, for
	/// example two bytes for one accented letter. offset plus length must stay within EncodedBytes,
	/// or GetString throws ArgumentOutOfRangeException and nothing is cached.
	/// </summary>
	private static string Decode(int index, int offset, int length)
	{
		// Encoding.UTF8 swaps malformed sequences for U+FFFD rather than throwing. A range that
		// starts or ends inside a multi-byte character comes back with replacement characters
		// instead of failing. Editing one entry's bytes without shifting every later offset by the
		// same amount would cut neighbours mid-character this way.
		string value = Encoding.UTF8.GetString(EncodedBytes, offset, length);
		// The write has no lock. Two threads that both see null decode the same bytes and store
		// equal strings, and the last write wins. Callers may therefore get different string
		// instances with the same content, so compare by value, not by reference.
		StringCache[index] = value;
		return value;
	}

	/// <summary>
	/// Each accessor returns the cached text when present and otherwise decodes its own fixed byte
	/// range. The index passed to Decode must match the cache slot read here. If they differ, one
	/// slot is never filled and another entry's text is returned.
	/// </summary>
	public static string StringEntry000()
	{
		// Entry 0 covers bytes 0 to 17. The next entry's offset of 18 follows from 0 + 18.
		return StringCache[0] ?? Decode(0, 0, 18);
	}

	public static string StringEntry001()
	{
		return StringCache[1] ?? Decode(1, 18, 23);
	}

	public static string StringEntry002()
	{
		return StringCache[2] ?? Decode(2, 41, 45);
	}

	public static string StringEntry003()
	{
		// A one-byte entry can only be a single ASCII character. Any non-ASCII byte here decodes
		// to U+FFFD.
		return StringCache[3] ?? Decode(3, 86, 1);
	}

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
		return StringCache[6] ?? Decode(6, 109, 24);
	}

	public static string StringEntry007()
	{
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
		return StringCache[10] ?? Decode(10, 366, 35);
	}

	public static string StringEntry011()
	{
		return StringCache[11] ?? Decode(11, 401, 90);
	}

	public static string StringEntry012()
	{
		// Entries 12 to 14 are 3, 5 and 4 bytes, so offsets run 491, 494, 499 and then 503.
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
		return StringCache[45] ?? Decode(45, 1637, 18);
	}

	public static string StringEntry046()
	{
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
		return StringCache[99] ?? Decode(99, 2797, 32);
	}

	public static string StringEntry100()
	{
		return StringCache[100] ?? Decode(100, 2829, 295);
	}

	public static string StringEntry101()
	{
		return StringCache[101] ?? Decode(101, 3124, 38);
	}

	public static string StringEntry102()
	{
		return StringCache[102] ?? Decode(102, 3162, 260);
	}

	public static string StringEntry103()
	{
		return StringCache[103] ?? Decode(103, 3422, 38);
	}

	public static string StringEntry104()
	{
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
		return StringCache[126] ?? Decode(126, 5329, 294);
	}

	public static string StringEntry127()
	{
		return StringCache[127] ?? Decode(127, 5623, 39);
	}

	public static string StringEntry128()
	{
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
		return StringCache[143] ?? Decode(143, 6268, 28);
	}

	public static string StringEntry144()
	{
		// Entries 142 to 149 all have length 28, so their offsets step by exactly 28, from 6240 to
		// 6436. Entry 150 then starts at 6436 + 28 = 6464.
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
		// This entry has length 0, so it decodes to an empty string. The empty string is still
		// cached, because ?? only re-decodes on null. Entry 172 shares offset 6979, since a
		// zero-length run consumes no bytes.
		return StringCache[171] ?? Decode(171, 6979, 0);
	}

	public static string StringEntry172()
	{
		// It starts at the same offset as entry 171 because that entry is empty. Its 11 bytes run
		// from 6979 to 6989.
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
		return StringCache[228] ?? Decode(228, 8463, 137);
	}

	public static string StringEntry229()
	{
		return StringCache[229] ?? Decode(229, 8600, 120);
	}

	public static string StringEntry230()
	{
		// Entries 230 to 241 are each 3 bytes, running from 8720 through 8755. Entry 242 starts at
		// 8753 + 3 = 8756.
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
		return StringCache[300] ?? Decode(300, 10965, 43);
	}

	public static string StringEntry301()
	{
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
		// This is the largest entry, at 2192 bytes, covering 12643 to 14834. It is decoded once
		// and then held for the life of the cache slot.
		return StringCache[345] ?? Decode(345, 12643, 2192);
	}

	public static string StringEntry346()
	{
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
		return StringCache[365] ?? Decode(365, 15442, 165);
	}

	public static string StringEntry366()
	{
		return StringCache[366] ?? Decode(366, 15607, 59);
	}

	public static string StringEntry367()
	{
		return StringCache[367] ?? Decode(367, 15666, 199);
	}

	public static string StringEntry368()
	{
		return StringCache[368] ?? Decode(368, 15865, 112);
	}

	public static string StringEntry369()
	{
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
		// This is the final entry. Its range ends at 16351, which sets the minimum size of
		// EncodedBytes. Adding an entry means giving it offset 16351 and a new cache slot at index
		// 374.
		return StringCache[373] ?? Decode(373, 16317, 34);
	}
}
