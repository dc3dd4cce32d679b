using System;
using System.IO;
using System.Collections;

using SapHana.Metadata;

namespace SapHana.Metadata {
	/// <summary>
	/// Creates and extracts tar archives, optionally gzip or bzip2 compressed.
	/// </summary>
	internal class TarArchiveWriter : ArchiveBase, IByteSink, ICompressProgress, IExtractProgress {

		/// <summary>
		/// The number of null bytes written at the end of the archive.
		/// </summary>
		private int extraNullBytes = 1024;

		/// <summary>
		/// Temp file to use for tarring/untarring.
		/// </summary>
		internal string tempArchivePath = "";

		/// <summary>
		/// The folder where temp files are created.
		/// </summary>
		private string tempPath = "";

		/// <summary>
		/// The bzip2 block size.
		/// </summary>
		private int blockSize = 9;

		/// <summary>
		/// If true, set file permissions.
		/// </summary>
		private bool setFilePermissions;

		/// <summary>
		/// The character that will replace "*" in filenames
		/// </summary>
		private string invalidCharReplacement = "";

		/// <summary>
		/// If an exception is encountered during tar operations,
		/// it is stored here.
		/// </summary>
		internal ArchiveException pendingException;

		/// <summary>
		/// Holds file names that are to be deleted after bz2 operations.
		/// </summary>
		private ArrayList tempFiles = new ArrayList();

		/// <summary>
		/// If this flag is true, the tar data is gzip compressed.
		/// </summary>
		private bool gzipMode;

		/// <summary>
		/// If this flag is true, the tar data is bzip2 compressed.
		/// </summary>
		private bool bzip2Mode;

		/// <summary>
		/// If true, OpenElements has been called since the last ProcessElements.
		/// </summary>
		private bool elementsOpened;

		/// <summary>
		/// If true, CloseElements has been called.
		/// </summary>
		private bool closedByBegin;

		/// <summary>
		/// The size of the temp file used when createtar is called.
		/// </summary>
		private long archiveLength;

		/// <summary>
		/// What to do about symlinks, point to file or symlink itself
		/// </summary>
		private int symlinkAction;

		/// <summary>
		/// Stream used to read the tar.
		/// </summary>
		internal ArchiveStream archiveStream;

		/// <summary>
		/// Gzip component used when unpacking a tar gz
		/// </summary>
		internal GzipComponent compressor;

		/// <summary>
		/// BZip2 component used when unpacking a tar bz2
		/// </summary>
		internal Bzip2Writer bzipWriter;

		/// <summary>
		/// Vector of the file headers in the tar.
		/// </summary>
		internal ObjectList entries;

		private ArchiveSettings hew;

		public TarArchiveWriter(object a, object c) : base(c) {
			if (a is ArchiveSettings) {
				hew = (ArchiveSettings)a;
			}
			f = true;
			symlinkAction = 0;
		}

		/// <summary>
		/// Releases the streams and deletes the temp files.
		/// </summary>
		/// <param name="a"></param>
		public override void Close2(bool a) {
			try {
				ExtractTo("");
			} catch (Exception) {
			}
			foreach (FileHandle aa in tempFiles) {
				aa.J();
			}
			tempFiles.Clear();
		}

		/// <summary>
		/// Writes data to a file. This method is called by tar to write
		/// data to a file on disk.
		/// </summary>
		/// <param name="a">The data to write.</param>
		/// <param name="c">The offset.</param>
		/// <param name="l">The length of bytes to write.</param>
		public void WriteData(byte[] a, int c, int l) {
			// Call WriteToProgressEvent.
			// Bytes written = l (since the internal tar method accumulates the received bytes).
			u(a, l, hfd, hfb);
		}

		/// <summary>
		/// Gets a Tar string from the raf.
		/// </summary>
		/// <returns>A string.</returns>
		private string ReadHeaderString() {
			long a;
			ByteBuffer c = new ByteBuffer();
			while ((a = archiveStream.u()) > 0) {
				c.A((byte)(a & 0xFF));
			}
			if (a == -1) {
				throw new IOException("Expected null character not found.");
			} else {
				return DecodeName(c.B());
			}
		}

		/// <summary>
		/// Gets a long from raf.
		/// </summary>
		/// <param name="a">The top of the current file header.</param>
		/// <param name="c">The header buffer.</param>
		/// <param name="l">The length of the long in the buffer.</param>
		/// <returns>A long.</returns>
		private long ReadOctal(long a, long c, int l) {
			long w = 0;
			long aa = a + c;
			archiveStream.u(aa);
			for (int ab = 0; ab < l; ab++) {
				byte ac = (byte)archiveStream.u();
				if (ac >= (byte)'0' && ac <= (byte)'7') {
					w = w * 8 + (ac - (byte)'0');
				} else if (ac != (byte)' ' && ac != 0) {
					throw new ArchiveException(103, "A numeric field in the header contains non-numeric data. The file entry starts at pos:" + a + ", off=" + c + "");
				}
			}
			return w;
		}

		/// <summary>
		/// Converts a decimal number to an octal string.
		/// </summary>
		/// <param name="a">The number to convert.</param>
		/// <returns>A string containing the converted number.</returns>
		private string ToOctalString(long a) {
			if (a == 0) {
				return "0";
			}
			string c = "";
			long l;
			while (a != 0) {
				l = a / 8;
				c = ((a - l * 8)) + c;
				a = l;
			}
			return c;
		}

		/// <summary>
		/// Find the next block that starts after headerBlockSize + fileSize bytes.
		/// </summary>
		/// <param name="a">The file header offset.</param>
		/// <param name="c">The file size, in bytes.</param>
		/// <returns>The file offset of the next available file header or -1 if a valid header cannot be found.</returns>
		private long NextHeaderOffset(long a, long c) {
			// Skip to the next file header. The next file header is either
			// 512 bytes divisible from the header of the file or 512 bytes
			// divisible from the last header (in the case that the last
			// 512 byte block was full).
			long l;
			// The entry's data starts right after its 512-byte header and is padded up to the next
			// 512 boundary. Example: header at 0, size 700 gives 1212, remainder 188, so the next
			// header is at 1536.
			long w = a + 512 + c;
			long aa = w % 512;
			if (aa == 0) {
				l = w;
			} else {
				l = w + (512 - (aa));
			}
			// An offset at or past the end of the stream means no further header can be read, so
			// -1 ends the scan.
			if (l >= archiveStream.m()) {
				return -1;
			}
			return l;
		}

		/// <summary>
		/// Builds a numeric id field of the given length that holds zero.
		/// </summary>
		/// <param name="a">The length of the field.</param>
		/// <returns>The field.</returns>
		private byte[] DefaultIdField(int a) {
			byte[] c = new byte[a];
			for (int l = 0; l < a; l++) {
				c[l] = (byte)' ';
			}
			// For a length of 8 this gives six spaces with '0' at index 5, a space at index 6 and
			// a null at index 7.
			c[a-3] = (byte)'0';
			c[a-1] = (byte)'\0';
			return c;
		}

		/// <summary>
		/// Converts a long to a 7/11 character octal string padded with spaces in the beginning.
		/// The 8/12 byte is a space.
		/// </summary>
		/// <param name="a">The number to convert.</param>
		/// <param name="c">The len.</param>
		/// <returns>The string buffer, containing the converted string..</returns>
		private byte[] ToOctalField(long a, int c) {
			byte[] l = new byte[c];
			for (int w = 0; w < c - 1; w++) {
				l[w] = (byte)' ';
			}
			l[c - 1] = (byte)' ';
			string aa = ToOctalString(a);
			if (aa.Length > c - 1) {
				throw new IOException("Value too large");
			}
			// The digits are right-aligned in the first c-1 bytes and the last byte stays a space.
			// Example: 511 with c=12 gives "777" in bytes 8..10.
			ArrayUtil.F(StringUtil2.Rc(aa), 0, l, c - 1 - aa.Length, aa.Length);
			return l;
		}

		/// <summary>
		/// Converts a long to a 6 char octal string.
		/// </summary>
		/// <param name="a">The number to convert to the checksum.</param>
		/// <returns>The string buffer containing the checksum.</returns>
		private byte[] ToChecksumField(long a) {
			byte[] c = new byte[8];
			for (int l = 0; l < 8; l++) {
				c[l] = (byte)' ';
			}
			// The checksum field is six octal digits, then a null, then a space.
			c[6] = (byte)'\0';
			string w = ToOctalString(a);
			if (w.Length > 6) {
				throw new IOException("Checksum too large");
			}
			ArrayUtil.F(StringUtil2.Rc(w), 0, c, 6 - w.Length, w.Length);
			return c;
		}

		/// <summary>
		/// Calculates the checksum of the current tar header.
		/// </summary>
		/// <param name="a">The header to compute a chksum for.</param>
		/// <returns>A checksum.</returns>
		internal long ComputeChecksum(byte[] a) {
		  long c = 0;
		  for (int l = 0; l < a.Length; l++) {
		    c+=a[l];
		  }
		  // The checksum field itself must count as eight spaces (8*32=256). The buffer holds
		  // zeros there when this runs, so 256 is added instead.
		  return c + 256;
		}

		/// <summary>
		/// Writes a large number to the tar header as a binary field of 12 bytes.
		/// </summary>
		/// <param name="a">The base 10 number that is the size of the file.</param>
		/// <returns>The string buffer that contains the large file length.</returns>
		private byte[] ToBinaryField(long a) {
		  byte[] c = new byte[12];
		  // A leading 0x80 marks a base-256 field. The reader checks the first four bytes for 0x80
		  // 0 0 0 and takes the value from the last eight, big-endian.
		  c[0] = 0x80;
		  c[1] = c[2] = c[3] = 0;
		  for (int l = 0; l < 8; l++) {
			c[11 - l] = (byte) (a & 0xFF);
			a >>= 8;
		  }
		  return c;
		}

		/// <summary>
		/// Converts a string to a byte array using the configured charset.
		/// </summary>
		/// <param name="a">The string to convert.</param>
		/// <returns>The encoded value of the given string.</returns>
		private byte[] EncodeName(string a) {
			if (!StringUtil2.fL(hem)) {
				return StringUtil2.KN(a, hem);
			} else {
				return StringUtil2.Rc(a);
			}
		}

		/// <summary>
		/// Print out a tar header.
		/// </summary>
		/// <param name="a">The entry to print the header of.</param>
		private byte[] BuildHeader(TarHeader a) {
			byte[] c = new byte[512];

			for (int l = 0; l < 512; l++) {
				c[l] = 0;
			}

			byte[] w = EncodeName(a.p);
			// The name field is 100 bytes, so at most 99 bytes leave room for a terminating null.
			if (w.Length > 99) {
				i(103, "Compressed name of file is too long for tar header.");
			}

			ArrayUtil.F(w, 0, c, 0, w.Length);                       // offset 0
			ArrayUtil.F(a.C, 0, c, 100, 8);                // offset 100
			ArrayUtil.F(DefaultIdField(8), 0, c, 108, 8);             // offset 108
			ArrayUtil.F(DefaultIdField(8), 0, c, 116, 8);             // offset 116


			// handle the size and last modified values ...
			if (a.r >= 0x0200000000)
			{
				ArrayUtil.F(ToBinaryField(a.r), 0, c, 124, 12);
			}
			else
			{
				ArrayUtil.F(ToOctalField(a.r, 12), 0, c, 124, 12); // offset 124
			}

			// The time is stored in the header in seconds, while V holds milliseconds.
			long aa = a.V / 1000;

			if (aa >= 0x0200000000)
			{
				ArrayUtil.F(ToBinaryField(aa), 0, c, 136, 12);
			}
			else
			{
				ArrayUtil.F(ToOctalField(aa, 12), 0, c, 136, 12);  // offset 136
			}

			if (!a.h.Equals("")) {
				c[156] = (byte)'2';
				byte[] ab = EncodeName(a.h);
				if (ab.Length > 99) {
					i(103, "SymLink name of file is too long for tar header.");
				}
				ArrayUtil.F(ab, 0, c, 157, ab.Length);             // offset 157
			}
			else if (!a.hgv.Equals("")) {
				c[156] = (byte)'1';
				byte[] ac = EncodeName(a.hgv);
				if (ac.Length > 99) {
					i(103, "HardLink name of file is too long for tar header.");
				}
				ArrayUtil.F(ac, 0, c, 157, ac.Length);             // offset 157
			}
			else if (a.j) {
				c[156] = (byte)'5'; // It's a folder
			}
			// The checksum must be computed after every other field is filled in and before the
			// checksum field is written.
			long ad = ComputeChecksum(c);
			ArrayUtil.F(ToChecksumField(ad), 0, c, 148, 8);	// offset 148
			return c;
		}

		/// <summary>
		/// Overrides the Core.Items property.
		/// </summary>
		/// <returns>The file headers found in the tar archive.</returns>
		public override ObjectList GetEntries() {
			return r;
		}

		/// <summary>
		/// Processes elements that have been opened for processing.
		/// </summary>
		protected internal override void FinalizeExtraction() {
			if (gzipMode || bzip2Mode) {
				// Processing any opened elements
				elementsOpened = true;
			} else if (her == null) {
				archiveStream.O();
				closedByBegin = true;
				archiveLength = (new FileHandle(hfd)).D();
			}
		}

		/// <summary>
		/// Closes a raf that has been opened.
		/// </summary>
		protected internal void CloseStream() {
			// If BeginOperation already closed the stream and nothing reopened it, it is not
			// closed again.
			if (closedByBegin && !elementsOpened) {
				closedByBegin = false;
			} else {
				archiveStream.O();
				elementsOpened = false;
			}
			archiveLength = 0;
		}

		/// <summary>
		/// Opens the folder to process. Does nothing if OpenElements has already been called
		/// and ProcessElements hasn't been called since.
		/// </summary>
		protected internal override void InitializeExtraction() {
			closedByBegin = false;
			if (elementsOpened) {
				return;
			}
			if (!gzipMode && !bzip2Mode && her != null) {
				// We are processing from a file in memory
				archiveStream.u(0);
				return;
			}
			FileHandle a = new FileHandle((gzipMode || bzip2Mode)? tempArchivePath : hfd);
			archiveStream = new ArchiveStream(a, "r");

			if ((O != 1) && (archiveLength != a.D())) {
				// When the file length is unchanged since BeginOperation recorded it, the headers
				// are not parsed again.
				try {
					ReadHeaders();
				} catch (IOException ab) {
					// The stream is closed before rethrowing so the archive file is not left open.
					archiveStream.O();
					throw ab;
				}
			}

		}

		/// <summary>
		/// This method sets the gzip mode.
		/// </summary>
		/// <param name="a">The value the property is from.</param>
		public void SetWriteMode(bool a) {
			if (L()) {
				i(125, "Component is busy.");
			}

			// set the stream style value
			gzipMode = a;
		}

		/// <summary>
		/// This method gets the UseBzip2Compression property.
		/// </summary>
		/// <returns>The value of the property.</returns>
		public bool UseBzip2Compression() {
			return bzip2Mode;
		}

		/// <summary>
		/// This method sets the UseBzip2Compression property.
		/// </summary>
		/// <param name="a">The value the property is from.</param>
		public void SetUseBzip2Compression(bool a) {
			if (L()) {
				i(125, "Component is busy.");
			}

			// set the stream style value
			bzip2Mode = a;
		}


		/// <summary>
		/// Gets the property BlockSize.
		/// </summary>
		/// <returns>The value of the property.</returns>
		public int BlockSize() {
			return blockSize;
		}

		/// <summary>
		/// Sets the property BlockSize.
		/// </summary>
		/// <param name="a">The value to set the property to.</param>
		public void SetBlockSize(int a) {
			if (L()) {
				i(125, "Component is busy.");
			}

			blockSize = a;
		}


		/// <summary>
		/// Gets the property SetFilePermissions.
		/// </summary>
		/// <returns>The value of the property.</returns>
		public bool FilePermissionsEnabled() {
			return setFilePermissions;
		}

		/// <summary>
		/// Sets the property SetFilePermissions.
		/// </summary>
		/// <param name="a">The value to set the property to.</param>
		public void SetFilePermissionsEnabled(bool a) {
			if (a) {
				throw new ArchiveException(131, "Tar permissions not supported in .NET.");
			}

			setFilePermissions = a;
		}

		public string InvalidCharReplacement() {
			return invalidCharReplacement;
		}

		public void SetInvalidCharReplacement(string a) {
			invalidCharReplacement = a;
		}

		/// <summary>
		/// Write a file to a specified underlying outstream.
		/// </summary>
		/// <param name="a">The index of the file to write to.</param>
		/// <param name="c">The outstream to write to.</param>
		private void WriteEntry(int a, ContentStream c) {
			TarEntry l = (TarEntry)r[a];
			string w = l.PK();
			FileHandle aa;
			ContentStream ab;
			byte[] ad, af, ag;
			int ah, ai;
			byte[] aj;

			TarHeader ak = new TarHeader();
			ak.p = RQ(l.F());

			// Write the file header.
			if (!(l.PV().Equals("")) || !(l.Pi().Equals(""))) {
				ak.r = 0;
				ak.V = (ArrayUtil.W());
				ak.h = l.PV();
				ak.hgv = l.Pi();
				byte[] al = BuildHeader(ak);
				if (c != null) {
					c.ww(al);
				}
				if (!gzipMode && !bzip2Mode && hfa) {
					u(al, al.Length, hfd, hfb);
				}
				return;
			}

			bool[] am = { ValidateInputFile(w, a) };
			// Entries whose path leaves the root are always skipped, even if i() allowed them.
			if (!IsEntryInsideCwd(a)) {
				// Force the entry to be skipped.
				am[0] = true;
				K("File has relative path outside the root folder.", 136, a, ((EntryBase)r[a]).F(), true);
			}
			D(a, am);
			if (am[0]) {
				return;
			}

			aa = new FileHandle(w);
			ab = l.PC();
			ad = l.PD();
			if (ad != null) {
				ak.C = ad;
			}
			// A directory gets size 0 and type '5', and no data follows its header.
			if (aa.XV()) {
				ak.r = 0;
				ak.K();
				ak.j = true;
				ak.V = (aa.D());
			} else if (ab != null) {
				ak.r = (ab.xI());
				ak.V = (DateConverter.m(l.D()));
			} else {
				ak.r = (aa.y());
				ak.V = (aa.D());
			}
			// The header fields are unsigned octal, so a negative time is clamped to 0.
			if (ak.V < 0) {
				ak.V = 0;
			}

			l.n(ak.r);
			l.s(ak.r);
			// If stream inputs/outputs aren't set, and the files don't exist for
			// the headers that we are about to write, that is an error scenerio.
			if (ab == null) {
				if (!aa.C()) {
					throw new ArchiveException(111, "File not found: " + w + "");
				}
			}

			af = BuildHeader(ak);
			if (c != null) {
				c.ww(af);
			}
			// In compressed mode the progress bytes are raw tar bytes, so WriteToProgressEvent
			// only echoes them for plain tar.
			if (!gzipMode && !bzip2Mode && hfa) {
				u(af, af.Length, hfd, hfb);
			}

			// Write the file
			if (aa.XV()) {
				return;
			}

			ag = new byte[ComponentBase.hev];
			ah = 0;

			if (ab == null) {
				ab = new FileContentStream(w);
			}
			int aq = 0;
			while ((ah = ab.Yr(ag, 0, ComponentBase.hev)) != -1 && !hen) {
				hfb += ah;
				if (!hfa) {
					u(null, 0, hfd, hfb);
				} else if (!gzipMode && !bzip2Mode) {
					u(ag, ah, hfd, hfb);
				}
				if (c != null) {
					c.Yh(ag, 0, ah);
				}
				// aq ends as the padding needed to reach a 512 boundary. Example: a single
				// 700-byte read gives 512-188=324. The value 512 means the data already ended on a
				// boundary.
				aq = 512 - (512 - aq + ah) % 512;
				pr(0);
			}

			ab.xo();
			if (aq == 512) {
				aq = 0;
			}
			ai = aq;
			// padding.
			aj = new byte[ai];
			for (int aw = 0; aw < ai; aw++) {
				aj[aw] = 0;
			}
			if (c != null) {
				c.ww(aj);
			}
			if (!gzipMode && !bzip2Mode && hfa) {
				u(aj, ai, hfd, hfb);
			}

			Qz(a);
		}

		/// <summary>
		/// Gets the tar inner name of the given file.
		/// If the file is a tar.gz or tgz, the inner tar filename is returned.
		/// Otherwise the filename + ".temp.tar" is returned.
		/// </summary>
		/// <param name="a">The value the property is from.</param>
		/// <returns>The temp file to compress the tar to.</returns>
		private string GetInnerTarName(string a) {
			if (a.Equals("")) {
				return "temp.tar";
			}
			a = RV(a);
			// If file ends in tar.gz, tgz, don't add extension,
			// just use as is.
			if (a.EndsWith(".tar.gz", StringComparison.Ordinal)) {
				// Removing ".gz" keeps the ".tar" name, and "x.tgz" becomes "x.tar".
				return StringUtil2.pj(a, 0,a.Length - 3);
			} else if (a.EndsWith(".tgz", StringComparison.Ordinal)) {
				return StringUtil2.pj(a, 0, a.Length - 4) + ".tar";
			}
			return a + ".temp.tar";
		}

		/// <summary>
		/// Writes the selected entries to the tar archive.
		/// </summary>
		public void SaveArchive() {
			if (L()) {
				i(125, "Component is busy.");
			}

			ContentStream a = null;
			try {
				if (!ValidateAll()) {
					return;
				}
				// O=2 marks the component busy for the rest of the save, and finally resets it to
				// 0.
				O = 2;

				// Check if output streams are set for the archive.
				ContentStream c;
				if (heq != null) {
					c = heq;
				} else {
					c = hfd.Equals("") ? null : new PathContentStream(hfd);
				}

				// Wrap the output in a gzip or bzip2 stream if requested.
				if (gzipMode) {
					a = new TarOutputStream(c, hem, hfa ? this : null);
					TarOutputStream odd = (TarOutputStream)a;
					odd.P(GetInnerTarName(hfd));
					odd.q(vL());
					// The inner stream is closed only when this component opened it, or when p
					// asks for it.
					odd.i(heq == null || p);
				} else if (bzip2Mode) {
					a = new Bzip2OutputStream(c, blockSize, hfa ? this : null);
					Bzip2OutputStream pn = (Bzip2OutputStream)a;
					pn.i(heq == null || p);
				} else {
					a = c;
				}


				ContentStream l = a;
				// Write each selected entry.
				for (int w = 0; w < r.Count; w++) {
					if (!entrySkipped[w] || hen) {
						continue;
					}
					WriteEntry(w, l);
				}

				// Add extra 00 bytes if configured.
				if (extraNullBytes > 0) {
					byte[] aa = new byte[extraNullBytes];
					for (int ac = 0; ac < extraNullBytes; ac++) {
						aa[ac] = 0;
					}
					if (l != null) {
						l.Yh(aa, 0, extraNullBytes);
					}
					if (!gzipMode && !bzip2Mode && hfa) {
						u(aa, extraNullBytes, vJ(), hfb);
					}
				}

				// Close the tar file.
				if (gzipMode || bzip2Mode || heq == null || p) {
					if (l != null) {
						l.xo();
					}
				}
			} catch (Exception ab) {
				try {
					if (gzipMode || bzip2Mode || heq == null || p) {
						if (a != null) {
							a.xo();
						}
					}
				} catch (Exception) {
				}
				R(ab);
			} finally {
				O = 0;
			}

			// A cancelled save deletes the partial output file.
			if (hen) {
				try {
					new FileHandle(hfd).J();
				} catch (Exception) { }
				Reset();
			}

		}

		/// <summary>
		/// Fires OnProgress event to report archiving progress.
		/// </summary>
		/// <param name="a">The length, in bytes.</param>
		/// <param name="c">The number of files processed.</param>
		public void OnCompressProgress(long a, int c) {
			if (hew != null) {
				hew.Sf(null, "", a, c);
			}
			try {
				pr(0);
			} catch (ArchiveException ab) {
				// pr may throw inside a compressor callback. The exception is stored and rethrown
				// once decompression returns.
				pendingException = ab;
			}
		}

		/// <summary>
		/// Fires OnProgress event to report compression progress.
		/// </summary>
		/// <param name="a">The length, in bytes.</param>
		/// <param name="c"></param>
		public void OnExtractProgress(long a, int c) {
			if (hew != null) {
				hew.Sf(null, "", a, c);
			}
			try {
				pr(0);
			} catch (ArchiveException ab) {
				pendingException = ab;
			}
		}

		/// <summary>
		/// Returns A temporary file used to store uncompressed data during tarring operations.
		/// </summary>
		/// <param name="a">Used to create the temp file.</param>
		/// <param name="c">Used to create the temp file.</param>
		/// <returns>The temp file to use.</returns>
		private FileHandle CreateTempFile(string a, string c) {
			FileHandle l = null;
			if (StringUtil2.fL(TempPath())) {
				l = FileHandle.G(a, c);
			} else {
				FileHandle w = new FileHandle(TempPath());
				l = FileHandle.D(a, c, w);
			}
			// Temp files are tracked so that Dispose can delete them.
			tempFiles.Add(l);
			return l;
		}

		/// <summary>
		/// Adds a one more element to the items.
		/// </summary>
		protected internal override void AddNewEntry() {
			r.Add(new TarEntry());
		}
		/// <summary>
		/// Decompresses the gzip or bzip2 archive into a temp tar file.
		/// </summary>
		private void DecompressToTempFile() {
			FileHandle a = CreateTempFile("tmp", ".tmp");

			// Store temp file name for later removal
			tempArchivePath = a.XS();
			pendingException = null;

			ContentStream c = her;
			if (c == null) {
				c = new FileContentStream(hfd);
			}

			if (gzipMode) {
				// gunzip
				CompressProgressRelay bz2os = new CompressProgressRelay(this);
				compressor = new GzipComponent(bz2os, this);
				compressor.VY(c);
				compressor.PrepareInput();
				compressor.SetResultFileName(tempArchivePath);
				compressor.ExtractArchive();
				compressor.ExtractTo("");
				compressor = null;
			} else if (bzip2Mode) {
				// bunzip
				ExtractProgressRelay bzis = new ExtractProgressRelay(this);
				bzipWriter = new Bzip2Writer(bzis, this);
				bzipWriter.VY(c);
				bzipWriter.B();
				bzipWriter.H(tempArchivePath);
				bzipWriter.i();
				bzipWriter.ExtractTo("");
				bzipWriter = null;
			}
			// This rethrows an exception raised during a progress callback and held in
			// pendingException.
			if (pendingException != null) {
				throw pendingException;
			}
		}

		/// <summary>
		/// Untars a stream of Tar data.
		/// </summary>
		/// <param name="a">The stream to untar.</param>
		public void WriteBytes(byte[] a) {
			if (L()) {
				i(125, "Component is busy.");
			}

			try {
				base.ResetEntryStates();
				H();
				W(a);
				hfd = "";
			} catch (IOException ab) {
				R(ab);
			}
		}

		/// <summary>
		/// Tells the component to stop processing.
		/// </summary>
		public override void CloseAll() {
			base.CloseAll();
			if (compressor != null) {
				compressor.CloseAll();
			}
			if (bzipWriter != null) {
				bzipWriter.CloseAll();
			}
		}


		private void ReadHeaders() {

			long curpos = 0;
			string name = null;

			// Setup the appropriate input stream that a raf can be created for.
			if (gzipMode || bzip2Mode) {
				// decompress then parse the unpacked tar as if it were an on-disk tar
				DecompressToTempFile();
				// This stops early if the operation was cancelled during decompression.
				if (hen) {
					return;
				}
				archiveStream = new ArchiveStream(tempArchivePath, "r");
			} else if (her != null) {
			    archiveStream = new ArchiveStream(her);
			} else {
				// Read the archive file directly.
				archiveStream = new ArchiveStream(hfd, "r");
			}

			entries = new ObjectList();

			// Retrieve all of the file headers.
			if (archiveStream.m() == 0) {
				// Do nothing if it's 0 bytes long.
				curpos = -1;
			}
			TarHeader l;
			while (curpos != -1) {
				l = null;
				try {
					l = ReadHeader(curpos);
				} catch (ArchiveException ex) {
					G(ex.L(), ex.H(), entries.Count, "");
				}
				// If a header cannot be read, the next 512-byte block is tried once before the
				// scan stops.
				if (l == null) {
					if ((curpos = NextHeaderOffset(curpos, 0)) != -1) {
						try {
							l = ReadHeader(curpos);
						} catch (ArchiveException w) {
							G(w.L(), w.H(), entries.Count, "");
						}
					}
				}
				if (l == null) {
					break;
				}
				// Read the next filename from the dumped tar file names,
				// for what we just read as being "GNUTYPE_LONGLINK".
				if (l.hgw) {
					name = l.p;
				} else {
					if (!StringUtil2.fL(name)) {
						l.p = name;
						name = null;
					}
					entries.Add(l);
				}
				// Only the data size is skipped. The 512-byte header is added inside
				// NextHeaderOffset.
				curpos = NextHeaderOffset(curpos, l.r);
			}

			// Move the vectorbase into the component.
			r.Clear();
			for (int aa = 0; aa < entries.Count; aa++) {
				TarHeader ab = (TarHeader)entries[aa];
				r.Add(new TarEntry());
				((TarEntry)r.u(aa)).C(DateConverter.y(ab.V * 1000));
				((TarEntry)r[aa]).P(RQ(ab.p));
				((TarEntry)r[aa]).X(Ro(ab.p));
				((TarEntry)r[aa]).n(ab.r);
				((TarEntry)r[aa]).s(((TarEntry)r[aa]).C());
				((TarEntry)r[aa]).R(0);
				((TarEntry)r[aa]).dm(ab.C);
				((TarEntry)r[aa]).dC(ab.h);
				((TarEntry)r[aa]).H(ab.hgv);
			}
		}

		/// <summary>
		/// Checks to see if the header starts with the byte sequence 0x80 0x0 0x0 0x0.
		/// </summary>
		/// <param name="a">The current header position.</param>
		/// <returns>True if 0x80 0x0 0x0 0x0 is found.</returns>
		private bool HasBinaryMarker(long a) {
			archiveStream.u(a);
			if (archiveStream.u() == 0x80 && (byte)archiveStream.u() == 0x00 && (byte)archiveStream.u() == 0x00 && (byte)archiveStream.u() == 0x00) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Gets a long from the raf that is 8 bytes long.
		/// </summary>
		/// <param name="a">Position of the file header in the raf.</param>
		/// <returns>The long.</returns>
		private long ReadBinaryLong(long a) {
			archiveStream.u(a);
			long c = 0;
			for (int l = 0; l < 8; l++) {
				c <<= 8;
				c |= archiveStream.u();
			}
			return c;
		}

		/// <summary>
		/// Converts a given byte array in the current codepage to a string.
		/// Uses the tarchar property if set.
		/// </summary>
		/// <param name="a">The byte array to convert.</param>
		/// <returns>The string encoded.</returns>
		private string DecodeName(byte[] a) {
			if (!StringUtil2.fL(hem)) {
				return StringUtil2.KY(a, hem);
			} else {

				return StringUtil2.RM(a);
			}
		}


		/// <summary>
		/// Replaces all * in the filename with that lsinvalidchar is set to.
		/// </summary>
		/// <param name="a">String to replace.</param>
		/// <returns>String with * replaced if *'s exists.</returns>
		private string ReplaceInvalidChars(string a) {
			if (StringUtil2.fL(InvalidCharReplacement())) {
				return a;
			} else {
				// Search and replace shell reserved characters

				a = a.Replace("*", InvalidCharReplacement());
				String aa = "\\/:?\"<>|";
				for (int l = 0; l < aa.Length; l++)
				{
					// These characters are replaced only when a replacement string has been set.
					a = a.Replace(aa[l].ToString() ?? "", InvalidCharReplacement());
				}

				return a;
			}
		}


		/// <summary>
		/// Gets a Tar file header.
		/// </summary>
		/// <param name="a">Offset into the raf where the start of the file header is.</param>
		/// <returns>The file header (or null if last header reached).</returns>
		private TarHeader ReadHeader(long a) {
			archiveStream.u(a);
			TarHeader c = new TarHeader();
			// The entry data starts right after the 512-byte header.
			c.H = a + 512;

			// Gets the name.
			c.p = ReplaceInvalidChars(ReadHeaderString());

			// An empty name marks the end of the headers.
			if (c.p.Equals("")) {
				c = null;
				return c;
			}

			// If the file header starts with 0x80 0x0 0x0 0x0,
			// then the length is in the latter 8 bytes.
			if (HasBinaryMarker(a + 0x7cL)) {
				c.r = ReadBinaryLong(a + 0x7cL + 4);
			} else {
				c.r = ReadOctal(a, 0x7cL, 12);
			}

			// If the field starts with 0x80 0x0 0x0 0x0,
			// then the time is in the latter 8 bytes.
			if (HasBinaryMarker(a + 136)) {
				c.V = ReadBinaryLong(a + 136 + 4);
			} else {
				c.V = ReadOctal(a, 136,12);
			}

			// Gets the checksum.
			c.s = ReadOctal(a, 148, 8);
			// Handle symlinks.
			archiveStream.u(a + 156);
			byte l = archiveStream.C();
			// Is it a symlink?
			if (l == '2') {
				ByteBuffer w = new ByteBuffer();
				// The link name field follows the type byte at offset 157 and ends at the first
				// null.
				while ((l = archiveStream.C()) > 0) {
					w.e(l);
				}
				c.h = DecodeName(w.B());
			}
			// Is it a hardlink?
			else if (l == '1') {
				ByteBuffer aa = new ByteBuffer();
				while ((l = archiveStream.C()) > 0) {
					aa.e(l);
				}
				c.hgv = DecodeName(aa.B());
			} else {
				c.j = l == '5';
				c.hgw = l == 'L';
				// Jump to 100 bytes in (file mode).
				archiveStream.u(a + 100);
				// The mode field is 8 bytes, and a short read means the header is truncated.
				if (archiveStream.G(c.C, 0, 8) < 8) {
					// Couldn't read what we were supposed to!
					throw new ArchiveException(103, "Unable to read Tar headers.");
				}
				if (l == 'L') {
					// The long name data must fit in an int and inside the stream. The last byte
					// is its terminating null and is dropped.
					if (c.r < 1 || c.r - 1 > int.MaxValue || c.r - 1 > archiveStream.m() - c.H) {
						throw new ArchiveException(103, "Invalid long name length in Tar header.");
					}
					archiveStream.u(c.H);
					byte[] ab = new byte[(int)c.r - 1];
					if (archiveStream.q(ab) > 0) {
						c.p = DecodeName(ab);
					}
				}
			}
			return c;
		}

		/// <summary>
		/// Opens the archive and reads the list of its entries.
		/// </summary>
		public override void PrepareOperation() {
			hen = false;
			if (L()) {
				i(125, "Component is busy.");
			}

			// Make sure that an archive was specified.
			if (her == null && hfd.Equals("")) {
				i(119, "A valid archive filename must be specified.");
			}

			// Make sure that the file exists.
			FileHandle l = null;
			if (her == null) {
				l = new FileHandle(hfd);
				if (!l.C()) {
					i(119, "Archive does not exist. Please specify a valid archive filename.");
				}
			}

			try {
				// Close any open file.
				if (archiveStream != null) {
					// Any stream left from an earlier Open is closed before the headers are read
					// again.
					CloseStream();
				}

				O = 1;
				hen = false;

				ReadHeaders();

				CloseStream();
			} catch (IOException w) {
				// On failure the entry list is emptied so that no partial list remains.
				r.Clear();
				H();
				R(w);
			}
		}

		/// <summary>
		/// Overrides the Config method.
		/// </summary>
		/// <param name="a">The config string.</param>
		protected internal override string GetProperty(ArgumentReader a) {
			if (a.L("setfilepermissions")) {
				if (a.J()) {
					return FilePermissionsEnabled() + "";
				}
				SetFilePermissionsEnabled(a.A());
				return "";
			} else if (a.L("writetoprogressevent")) {
				if (a.J()) {
					return vv() + "";
				}

				QR(a.A());
				return "";
			}  else if (a.L("extranullbytes")) {
				if (a.J()) {
					return extraNullBytes + "";
				}

				extraNullBytes = a.H();
				return "";
			} else if (a.L("UseBzip2Compression")) {
				if (a.J()) {
					return UseBzip2Compression() + "";
				}

				SetUseBzip2Compression(a.A());
				return "";
			} else if (a.L("BlockSize")) {
				if (a.J()) {
					return BlockSize() + "";
				}

				SetBlockSize(a.H());
				return "";
			} else if (a.L("TempPath")) {
				if (a.J()) {
					return TempPath() + "";
				}

				SetTempPath(a.G());
				return "";
			} else if (a.L("SymlinkAction")) {
				if (a.J()) {
					return SymlinkAction() + "";
				}

				SetSymlinkAction(a.H());
				return "";
			} else if (a.L("CompressionLevel")) {
				if (a.J()) {
					return vL() + "";
				}

				VM(a.H());
				return "";
			} else if (a.L("InvalidCharReplacement")) {
				if (a.J()) {
					return InvalidCharReplacement() + "";
				}

				SetInvalidCharReplacement(a.G());
				return "";
			}
			return base.GetProperty(a);
		}

		/// <summary>
		/// Sets the file permissions on the designated file.
		/// </summary>
		/// <param name="a">The file array index.</param>
		private void ApplyFilePermissions(int a) {
			throw new ArchiveException(131, "Tar permissions are not supported in .NET.");
		}

		/// <summary>
		/// Extracts the file at the given index.
		/// </summary>
		/// <param name="a">The index of the file to extract.</param>
		protected internal override void ExtractEntryAt(int a) {
			TarHeader c = (TarHeader)entries[a];
			if (c.j) {
				FileHandle w = new FileHandle(basePath + ((TarEntry)r[a]).PK());
				w.XC();
				if (!w.XV()) {
					this.i(113, "Failed to create necessary directories.");
				}
			} else if (c.h.Length > 0) {
				// With symlinkAction 0 the last argument is true. It is passed the same way the
				// skip flag is passed to K in WriteEntry.
				K("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, a, c.p, symlinkAction == 0);
			} else if (c.hgv.Length > 0) {
				G("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, a,c.p);
			} else {
				// The entry data is read in place from the archive, starting at H and c.r bytes
				// long.
				ContentStream l = new StreamSlice(archiveStream, c.H, c.r);
				WriteEntry(((TarEntry)r[a]).PK(), ((TarEntry)r[a]).F(), l, c.V * 1000, a, null);
			}
			if (setFilePermissions) {
				ApplyFilePermissions(a);
			}
		}

		/// <summary>
		/// Closes the current raf.
		/// </summary>
		public override void Cleanup() {
			if (archiveStream != null) {
				CloseStream();
			}
			// Clear inner data, which is reinitialized by ProcessElements
			entries = null;
		}

		/// <summary>
		/// Gets the temp path.
		/// </summary>
		/// <returns>The property value.</returns>
		public string TempPath() {
			return tempPath;
		}

		/// <summary>
		/// Sets the temp path.
		/// </summary>
		/// <param name="a">The value the property is from.</param>
		public void SetTempPath(string a) {
			tempPath = a;
		}

		/// <summary>
		/// Sets the action to take with symbolic links
		/// </summary>
		/// <param name="a">The value the property is from.</param>
		public void SetSymlinkAction(int a) {
			symlinkAction = a;
		}

		/// <summary>
		/// Gets the action to take with symbolic links
		/// </summary>
		/// <returns>The action to take</returns>
		public int SymlinkAction() {
			return symlinkAction;
		}

	}

	/// <summary>
	/// A tar file entry is an association of header information and the file data.
	/// </summary>
	internal sealed class TarEntry : EntryBase {

	  /// <summary>
	  /// Constructs a new tar file entry.
	  /// </summary>
	  public TarEntry() {
	  }
	}

}
