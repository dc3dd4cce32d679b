using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// One entry of an archive component. F/P are the name inside the archive, PK/X the path on
	/// disk, i/R the DOS attributes, D/C(ticks) the modified time in DateTime ticks, n/C() the
	/// compressed size and s/PP the uncompressed size (-1 while unknown; PP then gives the size of
	/// the file on disk), K(long)/y() the CRC-32. PC is the stream the data is read from instead
	/// of the file and Pl the stream extracted data goes to instead of a file. The rest are the zip
	/// settings of the entry (password, AES strength and salt, unique keys, level, comment, hash)
	/// and the tar links and mode.
	/// </summary>
	internal class EntryBase : ICloneable
	{
		private string name = "";
		private string path = "";
		private int attributes;
		private long modifiedTicks = DateTime.Now.Ticks;
		private long compressedSize = -1L;
		private long uncompressedSize = -1L;
		private long crc;
		private bool processed;
		private ContentStream input;
		private ContentStream output;
		private bool readFromFile = true;
		private string password = "";
		private int aesStrength;
		private byte[] salt;
		private bool uniqueKeys;
		private bool encrypted;
		private int level = -1;
		private string comment = "";
		private byte[] fileHash;
		private string symbolicLink = "";
		private string hardLink = "";
		private byte[] mode;

		public string F() { return name; }
		public void P(string value) { name = value ?? ""; }
		public string PK() { return path; }
		public void X(string value) { path = value ?? ""; }
		public int i() { return attributes; }
		public void R(int value) { attributes = value; }
		public long D() { return modifiedTicks; }
		public void C(long ticks) { modifiedTicks = ticks; }
		public long C() { return compressedSize; }
		public void n(long size) { compressedSize = size; }
		public void s(long size) { uncompressedSize = size; }

		public long PP()
		{
			if (uncompressedSize >= 0L)
			{
				return uncompressedSize;
			}
			if (input != null && input.CanSeek)
			{
				return input.Length;
			}
			return path.Length > 0 && File.Exists(path) ? new FileInfo(path).Length : 0L;
		}

		public long y() { return crc; }
		public void K(long value) { crc = value; }
		public void y(bool value) { processed = value; }
		public bool K() { return readFromFile; }
		public ContentStream PC() { return input; }
		public ContentStream Pl() { return output; }
		public string Ph() { return password; }
		public void di(string value) { password = value ?? ""; }
		public int PM() { return aesStrength; }
		public void L(int strength) { aesStrength = strength; }
		public byte[] PF() { return salt; }
		public void dG(byte[] value) { salt = value; }
		public bool P() { return uniqueKeys; }
		public void m(bool value) { uniqueKeys = value; }
		public void dy(bool value) { encrypted = value; }
		public int W() { return level; }
		public void v(int value) { level = value; }
		public string B() { return comment; }
		public void G(string value) { comment = value ?? ""; }
		public void dP(byte[] hash) { fileHash = hash; }
		public string Pa() { return fileHash == null ? "" : Convert.ToHexString(fileHash); }
		public string PV() { return symbolicLink; }
		public void dC(string value) { symbolicLink = value ?? ""; }
		public string Pi() { return hardLink; }
		public void H(string value) { hardLink = value ?? ""; }
		public byte[] PD() { return mode; }
		public void dm(byte[] value) { mode = value; }

		public virtual object Clone()
		{
			return MemberwiseClone();
		}
	}
}
