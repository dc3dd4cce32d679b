/*
 * Holds one drive item's values as a plain mutable record. Every string setter turns null into "",
 * so the string getters never return null. The three hash values are stored side by side, and the
 * level set with uf(int) decides which one uO() and H() return and which name uf() reports.
 */
namespace SapHana.Metadata
{
	/// <summary>
	/// A file or folder of the OneDrive client. Each value has its own setter and getter name. The
	/// hash read back (uO, H) is the one of the level chosen with uf: 0 CRC32, 1 SHA-1, 2 QuickXor.
	/// </summary>
	internal sealed class DriveItem2
	{
		private int childCount;
		private string fileCreated = "";
		private string fileModified = "";
		private string crc32 = "";
		private string sha1 = "";
		private string quickXor = "";
		/// <summary>
		/// Starts at 0, so CRC32 is reported until uf(int) is called; any level other than 1 or 2
		/// also falls back to CRC32.
		/// </summary>
		private int hashLevel;
		private string created = "";
		private bool deleted;
		private string description = "";
		private string driveId = "";
		private string etag = "";
		private string id = "";
		private string mimeType = "";
		private string modified = "";
		private string name = "";
		private string parentId = "";
		private string parentPath = "";
		private string path = "";
		private long size;
		private int type;
		private string webUrl = "";

		public void O(int value) { childCount = value; }
		public void u(string value) { fileCreated = value ?? ""; }
		public string u() { return fileCreated; }
		public void v(string value) { fileModified = value ?? ""; }
		public string v() { return fileModified; }
		/// <summary>
		/// Stores the CRC32 value only, while H() with no argument reads whichever hash the level
		/// selects.
		/// </summary>
		public void H(string value) { crc32 = value ?? ""; }
		public void ul(string value) { sha1 = value ?? ""; }
		public void uN(string value) { quickXor = value ?? ""; }
		public void uf(int level) { hashLevel = level; }

		/// <summary>The name of the chosen hash, "" when the item has none.</summary>
		public string uf()
		{
			// The name depends on the selected hash alone: at level 1, with only CRC32 set, uO()
			// is "" and so this returns "".
			return uO().Length == 0 ? "" : hashLevel == 2 ? "QuickXorHash" : hashLevel == 1 ? "SHA1Hash" : "CRC32Hash";
		}


		/// <summary>The hash of the chosen level.</summary>
		public string uO()
		{
			return hashLevel == 2 ? quickXor : hashLevel == 1 ? sha1 : crc32;
		}

		public string H() { return uO(); }
		public void i(string value) { created = value ?? ""; }
		public void J(bool value) { deleted = value; }
		public bool i() { return deleted; }
		public void G(string value) { description = value ?? ""; }
		public string J() { return description; }
		/// <summary>
		/// This overload, taking a string, stores the drive id and is unrelated to the hash getter
		/// uO().
		/// </summary>
		public void uO(string value) { driveId = value ?? ""; }
		public void uu(string value) { etag = value ?? ""; }
		public string G() { return etag; }
		public void uT(string value) { id = value ?? ""; }
		public string uu() { return id; }
		public void uM(string value) { mimeType = value ?? ""; }
		public void uv(string value) { modified = value ?? ""; }
		public void uS(string value) { name = value ?? ""; }
		public string uT() { return name; }
		public void uH(string value) { parentId = value ?? ""; }
		public string uM() { return parentId; }
		public void ua(string value) { parentPath = value ?? ""; }
		public string uv() { return parentPath; }
		public void ub(string value) { path = value ?? ""; }
		public string uS() { return path; }
		public void uc(long value) { size = value; }
		public long uH() { return size; }
		public void ui(int value) { type = value; }
		public int ua() { return type; }
		public void uJ(string value) { webUrl = value ?? ""; }
	}
}
