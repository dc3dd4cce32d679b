/*
 * Builds a process-wide lookup from numeric code page identifiers to encoding name strings. The
 * static constructor creates both CodePages and SyncRoot, then fills the table under a lock on
 * SyncRoot. The fill runs only while CodePages.G() returns 0, and it completes before any static
 * member of the class is first used. Both fields are public and assignable, so other code can read
 * the table or take the same lock.
 */
namespace SapHana.Metadata {
	internal class CodePageTable {
		/// <summary>
		/// Keys are code page numbers and values are encoding names. The names are not unique, so a
		/// name does not lead back to a single number.
		/// </summary>
		public static IndexMap<int, string> CodePages;
		public static object SyncRoot;
		static CodePageTable() {
			CodePages = new IndexMap<int, string>();
			SyncRoot = new object();
			// The runtime runs a static constructor once per type, so this block is the one place
			// the table is filled.
			lock (SyncRoot) {
				if (CodePages.G() == 0) {
					CodePages.v(37, "IBM037");
					CodePages.v(437, "IBM437");
					CodePages.v(500, "IBM500");
					CodePages.v(708, "ASMO-708");
					CodePages.v(720, "DOS-720");
					CodePages.v(737, "ibm737");
					CodePages.v(775, "ibm775");
					CodePages.v(850, "ibm850");
					CodePages.v(852, "ibm852");
					CodePages.v(855, "IBM855");
					CodePages.v(857, "ibm857");
					CodePages.v(858, "IBM00858");
					CodePages.v(860, "IBM860");
					CodePages.v(861, "ibm861");
					CodePages.v(862, "DOS-862");
					CodePages.v(863, "IBM863");
					CodePages.v(864, "IBM864");
					CodePages.v(865, "IBM865");
					CodePages.v(866, "cp866");
					CodePages.v(869, "ibm869");
					CodePages.v(870, "IBM870");
					CodePages.v(874, "windows-874");
					CodePages.v(875, "cp875");
					// Codes 932 to 950, and 1361 further down, carry the East Asian names
					// shift_jis, gb2312, ks_c_5601-1987, big5 and Johab.
					CodePages.v(932, "shift_jis");
					CodePages.v(936, "gb2312");
					CodePages.v(949, "ks_c_5601-1987");
					CodePages.v(950, "big5");
					CodePages.v(1026, "IBM1026");
					CodePages.v(1047, "IBM01047");
					CodePages.v(1140, "IBM01140");
					CodePages.v(1141, "IBM01141");
					CodePages.v(1142, "IBM01142");
					CodePages.v(1143, "IBM01143");
					CodePages.v(1144, "IBM01144");
					CodePages.v(1145, "IBM01145");
					CodePages.v(1146, "IBM01146");
					CodePages.v(1147, "IBM01147");
					CodePages.v(1148, "IBM01148");
					CodePages.v(1149, "IBM01149");
					// 1200 and 1201 name the two byte orders of UTF-16. 12000 and 12001 below do
					// the same for UTF-32.
					CodePages.v(1200, "utf-16");
					CodePages.v(1201, "unicodeFFFE");
					CodePages.v(1250, "windows-1250");
					CodePages.v(1251, "windows-1251");
					CodePages.v(1252, "windows-1252");
					CodePages.v(1253, "windows-1253");
					CodePages.v(1254, "windows-1254");
					CodePages.v(1255, "windows-1255");
					CodePages.v(1256, "windows-1256");
					CodePages.v(1257, "windows-1257");
					CodePages.v(1258, "windows-1258");
					CodePages.v(1361, "Johab");
					// The 10000 range holds the Mac names. Each one except 10000 itself has the
					// x-mac- prefix.
					CodePages.v(10000, "macintosh");
					CodePages.v(10001, "x-mac-japanese");
					CodePages.v(10002, "x-mac-chinesetrad");
					CodePages.v(10003, "x-mac-korean");
					CodePages.v(10004, "x-mac-arabic");
					CodePages.v(10005, "x-mac-hebrew");
					CodePages.v(10006, "x-mac-greek");
					CodePages.v(10007, "x-mac-cyrillic");
					CodePages.v(10008, "x-mac-chinesesimp");
					CodePages.v(10010, "x-mac-romanian");
					CodePages.v(10017, "x-mac-ukrainian");
					CodePages.v(10021, "x-mac-thai");
					CodePages.v(10029, "x-mac-ce");
					CodePages.v(10079, "x-mac-icelandic");
					CodePages.v(10081, "x-mac-turkish");
					CodePages.v(10082, "x-mac-croatian");
					CodePages.v(12000, "utf-32");
					CodePages.v(12001, "utf-32BE");
					CodePages.v(20000, "x-Chinese_CNS");
					CodePages.v(20001, "x-cp20001");
					CodePages.v(20002, "x_Chinese-Eten");
					CodePages.v(20003, "x-cp20003");
					CodePages.v(20004, "x-cp20004");
					CodePages.v(20005, "x-cp20005");
					CodePages.v(20105, "x-IA5");
					CodePages.v(20106, "x-IA5-German");
					CodePages.v(20107, "x-IA5-Swedish");
					CodePages.v(20261, "x-cp20261");
					CodePages.v(20269, "x-cp20269");
					// Entries are not in numeric order here, since 20108 follows 20269. The same
					// holds for 54936 and 52936 further down.
					CodePages.v(20108, "x-IA5-Norwegian");
					CodePages.v(20127, "us-ascii");
					CodePages.v(20273, "IBM273");
					CodePages.v(20277, "IBM277");
					CodePages.v(20278, "IBM278");
					CodePages.v(20280, "IBM280");
					CodePages.v(20284, "IBM284");
					CodePages.v(20285, "IBM285");
					CodePages.v(20290, "IBM290");
					CodePages.v(20297, "IBM297");
					CodePages.v(20420, "IBM420");
					CodePages.v(20423, "IBM423");
					CodePages.v(20424, "IBM424");
					CodePages.v(20833, "x-EBCDIC-KoreanExtended");
					CodePages.v(20838, "IBM-Thai");
					CodePages.v(20866, "koi8-r");
					CodePages.v(20871, "IBM871");
					CodePages.v(20880, "IBM880");
					CodePages.v(20905, "IBM905");
					CodePages.v(20924, "IBM00924");
					// 20932 maps to EUC-JP and 51932 maps to euc-jp. The two names differ only in
					// case.
					CodePages.v(20932, "EUC-JP");
					CodePages.v(20936, "x-cp20936");
					CodePages.v(20949, "x-cp20949");
					CodePages.v(21025, "cp1025");
					CodePages.v(21866, "koi8-u");
					CodePages.v(28591, "iso-8859-1");
					CodePages.v(28592, "iso-8859-2");
					CodePages.v(28593, "iso-8859-3");
					CodePages.v(28594, "iso-8859-4");
					CodePages.v(28595, "iso-8859-5");
					CodePages.v(28596, "iso-8859-6");
					CodePages.v(28597, "iso-8859-7");
					CodePages.v(28598, "iso-8859-8");
					CodePages.v(28599, "iso-8859-9");
					CodePages.v(28603, "iso-8859-13");
					CodePages.v(28605, "iso-8859-15");
					CodePages.v(29001, "x-Europa");
					CodePages.v(38598, "iso-8859-8-i");
					// 50220 and 50222 both map to iso-2022-jp, while 50221 between them maps to
					// csISO2022JP.
					CodePages.v(50220, "iso-2022-jp");
					CodePages.v(50221, "csISO2022JP");
					CodePages.v(50222, "iso-2022-jp");
					CodePages.v(50225, "iso-2022-kr");
					CodePages.v(50227, "x-cp50227");
					CodePages.v(51932, "euc-jp");
					CodePages.v(51936, "EUC-CN");
					CodePages.v(51949, "euc-kr");
					CodePages.v(54936, "GB18030");
					CodePages.v(52936, "hz-gb-2312");
					// 57002 to 57011 carry the x-iscii names, one for each suffix from de to pa.
					CodePages.v(57002, "x-iscii-de");
					CodePages.v(57003, "x-iscii-be");
					CodePages.v(57004, "x-iscii-ta");
					CodePages.v(57005, "x-iscii-te");
					CodePages.v(57006, "x-iscii-as");
					CodePages.v(57007, "x-iscii-or");
					CodePages.v(57008, "x-iscii-ka");
					CodePages.v(57009, "x-iscii-ma");
					CodePages.v(57010, "x-iscii-gu");
					CodePages.v(57011, "x-iscii-pa");
					// The table ends with utf-7 at 65000 and utf-8 at 65001.
					CodePages.v(65000, "utf-7");
					CodePages.v(65001, "utf-8");
				}
			}
		}
	}
}
