/*
 * Writes and reads archives. Execute picks an IArchiveWriter from the configured target and
 * compression method, then calls WriteEntryAt for each entry whose entrySkipped flag is true.
 * WriteEntryAt resolves attributes and passwords and passes the work to WriteEntry, which fills an
 * EntryHeader and streams the entry's bytes. On the reading side, PrepareOperation opens an
 * ArchiveReader2 into Model, copies its headers into r through LoadEntries and suspends it;
 * extraction and VerifyEntry resume Model and suspend it again. Both paths read the same settings
 * fields, and GetProperty reads or sets most of them by name.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal class ArchiveWriter : ArchiveBase, IByteSink {
		/// <summary>
		/// Reader over the current archive. PrepareOperation sets it, extraction and VerifyEntry
		/// resume and suspend it, and CloseModel releases it.
		/// </summary>
		protected internal ArchiveReader2 Model;

		/// <summary>
		/// In-memory archive bytes. When they are non-empty and her is null, PrepareOperation reads
		/// from them instead of the hfd file; ExtractTo clears them.
		/// </summary>
		private byte[] archiveData;

		internal bool MarkedAsText;

		internal bool EnableStreamingEncryption;

		internal bool GenerateUniqueKeys;

		private bool ignoreVersion;

		private bool useFileModifiedByte;

		private bool inheritPermissions;

		private int defaultEncryptionStrength;

		private long startingOffset;

		private int compressionMethod;

		private bool forceZip64;

		/// <summary>
		/// LoadEntries sets this and Reset clears it; VerifyEntry calls PrepareOperation first
		/// while it is false.
		/// </summary>
		private bool entriesLoaded;

		private bool enableDeleteFileEvents;

		private bool usePlatformCompressionApi;

		/// <summary>
		/// Created by Execute and kept across calls while writeState is StateOpen; it is set to
		/// null once the archive is closed.
		/// </summary>
		internal IArchiveWriter ActiveWriter;

		/// <summary>
		/// Set only when the constructor argument implements IPasswordProvider; it is passed to
		/// ArchiveReader2 and used by RequestPassword.
		/// </summary>
		private IPasswordProvider hew;

		/// <summary>
		/// Implements IByteSink by calling u with the buffer and count, together with hfd and hfb.
		/// </summary>
		public void WriteData(byte[] buffer, int offset, int count) {
			u(buffer, count, hfd, hfb);
		}

		public void SetStartingOffset(long offset) {
			startingOffset = offset;
		}

		public long GetStartingOffset() {
			return startingOffset;
		}

		/// <summary>
		/// Null is stored as the empty string, which WriteEntry and Execute treat as no
		/// archive-wide password. The value is pushed through di to the entries already in r;
		/// LoadEntries applies it to the entries it creates.
		/// </summary>
		public virtual void SetPassword(string value) {
			password = value == null ? "" : value;
			for (int index = 0;
			index < r.Count; index++) {
				((EntryBase)r[index]).di(password);
			}
		}

		public bool IsCloseArchiveAfterCompress() {
			return closeArchiveAfterCompress;
		}

		public void SetCloseArchiveAfterCompress(bool value) {
			closeArchiveAfterCompress = value;
		}

		public int GetCompressionMethod() {
			return compressionMethod;
		}

		public void SetCompressionMethod(int method) {
			compressionMethod = method;
		}

		public int GetSubAllocSize() {
			return subAllocSize;
		}

		public void SetSubAllocSize(int size) {
			subAllocSize = size;
		}

		public int GetMaximumModelOrder() {
			return maximumModelOrder;
		}

		public void SetMaximumModelOrder(int order) {
			maximumModelOrder = order;
		}

		/// <summary>
		/// The value is stored in defaultEncryptionStrength, which WriteEntry uses as the AES
		/// strength whenever the archive-wide password is non-empty.
		/// </summary>
		public void SetDefaultAttributes(int value) {
			defaultEncryptionStrength = value;
		}

		/// <summary>
		/// Null is stored as the empty string, and Execute hands Comment to the writer unchanged.
		/// </summary>
		public void SetComment(string value) {
			if (value == null) {
				value = "";
			}
			Comment = value;
		}

		public override ObjectList GetEntries() {
			return r;
		}

		protected internal override void AddNewEntry() {
			r.Add(new ArchiveEntry());
		}

		/// <summary>
		/// An empty password gives an empty array. Otherwise the text goes through Rc when hem is
		/// empty, or through KN with hem, the same value WriteEntry records as the header's
		/// encoding name.
		/// </summary>
		private byte[] EncodePassword(string value) {
			if (value.Equals("")) {
				return new byte[0];
			}
			if (hem.Equals("")) {
				return StringUtil2.Rc(value);
			}
			return StringUtil2.KN(value, hem);
		}

		public void SetMarkedAsText(bool value) {
			MarkedAsText = value;
		}

		public bool IsMarkedAsText() {
			return MarkedAsText;
		}

		public void SetStreamingEncryption(bool value) {
			EnableStreamingEncryption = value;
		}

		public bool IsStreamingEncryption() {
			return EnableStreamingEncryption;
		}

		/// <summary>
		/// The value is also pushed to each current entry through m. When the archive password is
		/// set, WriteEntry uses this archive-wide flag instead of the entry's own.
		/// </summary>
		public void SetGenerateUniqueKeys(bool value) {
			GenerateUniqueKeys = value;
			for (int index = 0;
			index < r.Count; index++) {
				((EntryBase)r[index]).m(value);
			}
		}

		public bool IsGenerateUniqueKeys() {
			return GenerateUniqueKeys;
		}

		/// <summary>
		/// Once archiveData is dropped after extraction, a later PrepareOperation opens from her or
		/// the hfd file instead.
		/// </summary>
		public override void ExtractTo(string fileName) {
			base.ExtractTo(fileName);
			archiveData = null;
		}

		/// <summary>
		/// Each branch is selected by option.L with an option name. When option.J() is true, the
		/// current value is returned as text; otherwise the value read from option is stored and
		/// the empty string is returned. Names not listed here go to the base class. Example:
		/// StartingOffset with J() true and startingOffset 512 returns "512".
		/// </summary>
		protected internal override string GetProperty(ArgumentReader option) {
			if (option.L("StartingOffset")) {
				if (option.J()) {
					return string.Concat(GetStartingOffset());
				}
				SetStartingOffset(option.B());
			} else if (option.L("markastext")) {
				if (option.J()) {
					return IsMarkedAsText().ToString() ?? "";
				}
				SetMarkedAsText(option.A());
			} else if (option.L("writetoprogressevent")) {
				if (option.J()) {
					return vv().ToString() ?? "";
				}
				QR(option.A());
			} else if (option.L("enablestreamingencryption")) {
				if (option.J()) {
					return IsStreamingEncryption().ToString() ?? "";
				}
				SetStreamingEncryption(option.A());
			} else if (option.L("aesgenerateuniquekeys")) {
				if (option.J()) {
					return IsGenerateUniqueKeys().ToString() ?? "";
				}
				SetGenerateUniqueKeys(option.A());
			} else if (option.L("ignoreversion")) {
				if (option.J()) {
					return ignoreVersion.ToString() ?? "";
				}
				ignoreVersion = option.A();
			} else if (option.L("Files.CompressionLevel")) {
				// Per-entry options index r with option.L(). W() is the same value that
				// WriteEntryAt passes to WriteEntry as the compression level.
				if (option.J() && option.L() < r.Count) {
					return string.Concat(((ArchiveEntry)r[option.L()]).W());
				}
				((ArchiveEntry)r[option.L()]).v(option.H());
			} else if (option.L("Files.Salt")) {
				byte[] salt;
				// The salt is exchanged as text. On read, the entry's PF() goes through B(8, ...)
				// and then RQ. On write, the argument goes through RD and then C(8, ...) before dG
				// stores it. WriteEntryAt later passes PF() to WriteEntry as the salt.
				if (option.J() && option.L() < r.Count) {
					salt = ((ArchiveEntry)r[option.L()]).PF();
					return StringUtil2.RQ(StringUtil2.B(8, salt));
				}
				byte[] newSalt = StringUtil2.C(8, StringUtil2.RD(option.G()));
				((ArchiveEntry)r[option.L()]).dG(newSalt);
			} else if (option.L("UseFileModifiedByte")) {
				if (option.J()) {
					return useFileModifiedByte.ToString() ?? "";
				}
				useFileModifiedByte = option.A();
			} else if (option.L("InheritPermissions")) {
				if (option.J()) {
					return inheritPermissions.ToString() ?? "";
				}
				inheritPermissions = option.A();
			} else if (option.L("CompressionMethod")) {
				if (option.J()) {
					return string.Concat(GetCompressionMethod());
				}
				SetCompressionMethod(option.H());
			} else if (option.L("SubAllocSize")) {
				if (option.J()) {
					return string.Concat(GetSubAllocSize());
				}
				SetSubAllocSize(option.H());
			} else if (option.L("MaximumModelOrder")) {
				if (option.J()) {
					return string.Concat(GetMaximumModelOrder());
				}
				SetMaximumModelOrder(option.H());
			} else if (option.L("BlockSize")) {
				if (option.J()) {
					return string.Concat(blockSize);
				}
				blockSize = option.H();
			} else if (option.L("CloseArchiveAfterCompress")) {
				if (option.J()) {
					return IsCloseArchiveAfterCompress().ToString() ?? "";
				}
				SetCloseArchiveAfterCompress(option.A());
			} else if (option.L("Files.FileHash")) {
				if (option.J() && option.L() < r.Count) {
					return ((ArchiveEntry)r[option.L()]).Pa();
				}
			} else if (option.L("forceZip64Format")) {
				if (option.J()) {
					return forceZip64.ToString() ?? "";
				}
				forceZip64 = option.A();
			} else if (option.L("usePlatformCompressionApi")) {
				if (option.J()) {
					return usePlatformCompressionApi.ToString() ?? "";
				}
				usePlatformCompressionApi = option.A();
			} else if (option.L("EnableDeleteFileEvents")) {
				if (option.J()) {
					return enableDeleteFileEvents.ToString() ?? "";
				}
				enableDeleteFileEvents = option.A();
			} else if (option.L("VerifyPassword")) {
				// A negative index makes VerifyEntry check every encrypted entry. A set request on
				// this option, as on Files.FileHash, stores nothing and returns the empty string.
				if (option.J()) {
					int index = option.L();
					return VerifyEntry(index).ToString() ?? "";
				}
			} else if (option.L("UseIBM437AsDefaultEncoding")) {
				if (option.J()) {
					return useIbm437.ToString() ?? "";
				}
				useIbm437 = option.A();
			} else {
				return base.GetProperty(option);
			}
			return "";
		}

		protected internal string Comment = "";

		private string password = "";

		private int subAllocSize = 64;

		private int maximumModelOrder = 16;

		/// <summary>
		/// Passed to ModelOrderEncoder when compressionMethod is 2.
		/// </summary>
		private int blockSize = 9;

		private bool closeArchiveAfterCompress = true;

		/// <summary>
		/// StateIdle makes Execute validate and open a new writer. StateOpen keeps ActiveWriter, so
		/// later Execute calls only run base.CheckEntries before writing.
		/// </summary>
		private int writeState = StateIdle;

		/// <summary>
		/// GetNameEncoding consults this only when StringUtil2.fL(hem) is true.
		/// </summary>
		private bool useIbm437 = true;

		/// <summary>
		/// An argument that is not an IPasswordProvider leaves hew null, so RequestPassword does
		/// nothing.
		/// </summary>
		public ArchiveWriter(object passwordProvider, object owner) : base(owner) {
			if (passwordProvider is IPasswordProvider) {
				hew = (IPasswordProvider)passwordProvider;
			}
		}

		/// <summary>
		/// With no stream, the named file is read in blocks of ComponentBase.hev bytes into a
		/// ChecksumAccumulator and then closed. With a stream, the loop also counts the bytes read,
		/// xS is then given minus that count, and a false kV() raises error 106 before the checksum
		/// is returned. WriteEntry reads the same stream again afterwards.
		/// </summary>
		private long ComputeCrc(string fileName, ContentStream stream) {
			FileContentStream fileStream;
			byte[] buffer;
			int read;
			ChecksumAccumulator checksum;
			if (stream == null) {
				fileStream = new FileContentStream(fileName);
				buffer = new byte[ComponentBase.hev];
				read = 0;
				checksum = new ChecksumAccumulator();
				while ((read = fileStream.Yr(buffer, 0, ComponentBase.hev)) != -1) {
					checksum.jw(buffer, 0, read);
				}
				fileStream.Close();
				return checksum.oS();
			}
			long total = 0L;
			byte[] streamBuffer = new byte[ComponentBase.hev];
			int streamRead = 0;
			ChecksumAccumulator streamChecksum = new ChecksumAccumulator();
			while ((streamRead = stream.Yr(streamBuffer, 0, ComponentBase.hev)) != -1) {
				total += streamRead;
				streamChecksum.jw(streamBuffer, 0, streamRead);
			}
			stream.xS(-total);
			if (!stream.kV()) {
				throw new ArchiveException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}
			return streamChecksum.oS();
		}

		/// <summary>
		/// Builds one EntryHeader and streams its data. A directory, found by DirectoryExists or by
		/// attribute bit 16, gets a zero-size method-0 header and no data. A file gets a level (hez
		/// when the level is negative), a method code, optional encryption settings and Zip64 when
		/// needed. The header then goes to writer.VV, and the content is copied through writer.Yh
		/// in hev-sized blocks while it is hashed. The result is null when hen is set during the
		/// copy, and otherwise the header after writer.Vx.
		/// </summary>
		public EntryHeader WriteEntry(string name, string path, int attributes, string comment, ContentStream input, long modifiedTicks, IArchiveWriter writer, int aesStrength, string entryPassword, bool uniqueKeys, int level, bool readFromFile, byte[] salt) {
			// Only these two writer types get u called for every block read.
			bool reportProgress = writer is ArchiveStreamWriter || writer is ArchiveBufferWriter;
			EntryHeader header = new EntryHeader(name);
			// Caller-supplied ticks are used for streams and for entries not read from disk;
			// otherwise the value comes from FileHandle(path).D().
			if (input != null || !readFromFile) {
				header.SetModifiedTicks(modifiedTicks);
			} else {
				header.SetModifiedTicks(new FileHandle(path).D());
			}
			header.SetExternalAttributes(attributes);
			header.SetComment(comment);
			header.SetUtf8(IsMarkedAsText());
			if (DirectoryExists(path) || (attributes & 16) == 16) {
				header.SetCompressionMethod(0);
				header.SetVersionNeeded(10);
				header.SetCompressedSize(0L);
				header.SetUncompressedSize(0L);
				writer.VV(header);
			} else {
				if (level < 0) {
					level = hez;
				}
				header.SetVersionMadeBy(level);
				// Level 0 gives method 0 whatever compressionMethod is. Otherwise the code follows
				// CreateEncoder's choice: 0 gives 8 and passes the level to writer.Vh, 1 gives 98
				// (PpmdEncoder), and 2 gives 12 (the Bzip2Encoder-based ModelOrderEncoder). Any
				// other value leaves the method unset here.
				if (level == 0) {
					header.SetCompressionMethod(0);
					header.SetVersionNeeded(10);
				} else {
					switch (compressionMethod) {
					case 0:
						header.SetCompressionMethod(8);
						writer.Vh(level);
						break;
					case 1:
						header.SetCompressionMethod(98);
						break;
					case 2:
						header.SetCompressionMethod(12);
						break;
					}
				}
				// Encryption applies when either the archive or the entry password is non-empty.
				// The archive password wins, and with it GenerateUniqueKeys and
				// defaultEncryptionStrength replace the entry's own uniqueKeys and aesStrength.
				// Example: with an empty archive password, a set entry password, aesStrength 0 and
				// useFileModifiedByte false, the CRC is computed up front by ComputeCrc.
				if (!password.Equals("") || !entryPassword.Equals("")) {
					header.SetEncodingName(hem);
					header.SetTextValue(password.Equals("") ? entryPassword : password);
					header.SetEncrypted(true);
					header.SetDirectory(password.Equals("") ? uniqueKeys : GenerateUniqueKeys);
					header.SetExtraDataBytes(salt);
					aesStrength = password.Equals("") ? aesStrength : defaultEncryptionStrength;
					// With strength 0, the CRC is either computed now by reading the input once,
					// or SetDataDescriptor(true) is used when useFileModifiedByte is set. A
					// non-zero strength is stored on the header instead.
					if (aesStrength == 0) {
						if (!useFileModifiedByte) {
							header.SetCrc32(ComputeCrc(path, input));
						} else {
							header.SetDataDescriptor(true);
						}
					} else {
						header.SetAesStrength(aesStrength);
					}
				}
				// Zip64 is requested when the stream length or file size exceeds 4200000000 bytes,
				// and always when forceZip64 is set.
				if (input != null) {
					if (input.i.Length > 4200000000L) {
						header.SetUseZip64(true);
					}
				} else if (new FileHandle(path).y() > 4200000000L) {
					header.SetUseZip64(true);
				}
				if (forceZip64) {
					header.SetUseZip64(true);
				}
				writer.VV(header);
				// A disk file is opened only after the header has been passed to the writer. The
				// finally below closes whichever stream was used, including one supplied by the
				// caller.
				if (input == null & readFromFile) {
					input = new FileContentStream(path);
				}
				if (input != null) {
					System.Security.Cryptography.HashAlgorithm hash = null;
					// A hash object is created only when StringUtil2.fL(q()) is false; a name the
					// crypto library rejects becomes error 300.
					if (!StringUtil2.fL(q())) {
						try {
							hash = CryptoHelper2.Qz(q());
						} catch (System.Security.Cryptography.CryptographicException) {
							throw new ArchiveException(300, string.Concat("Not supported hash algorithm:", q()));
						}
					}
					byte[] buffer = new byte[ComponentBase.hev];
					int read = 0;
					try {
						byte[] hashOutput = new byte[ComponentBase.hev];
						// The loop stops at -1 or as soon as hen becomes true; hfb accumulates the
						// bytes read.
						while ((read = input.Yr(buffer, 0, ComponentBase.hev)) != -1 && !hen) {
							hfb += read;
							if (reportProgress) {
								u(null, 0, hfd, hfb);
							}
							if (read > 0 && hash != null) {
								try {
									hash.TransformBlock(buffer, 0, read, hashOutput, 0);
								} catch (System.Security.Cryptography.CryptographicException ex) {
									throw new ArchiveException(301, string.Concat("Error computing hash:", ArchiveException.H(ex)));
								}
							}
							writer.Yh(buffer, 0, read);
							pr(0);
						}
						// The digest is finalised with an empty block and stored through
						// SetEncodedName, which WriteEntryAt copies to the entry with dP.
						if (hash != null) {
							try {
								hash.TransformFinalBlock(new byte[0], 0, 0);
							} catch (System.Security.Cryptography.CryptographicException ex) {
								throw new ArchiveException(301, string.Concat("Error computing hash:", ArchiveException.H(ex)));
							}
							header.SetEncodedName(hash.Hash);
						}
					} finally {
						input.Close();
					}
				}
				// When hen is set, writer.Vx is skipped and null is returned; WriteEntryAt checks
				// hen before it reads the header.
				if (hen) {
					return null;
				}
				writer.Vx();
			}
			return header;
		}

		/// <summary>
		/// Checks entry index and, unless it is skipped, writes it and copies the resulting CRC,
		/// sizes and hash back into the entry. skip is passed to D as a one-element array, and its
		/// first element decides afterwards whether anything is written. An entry whose relative
		/// path leaves the root is marked skipped after K reports error 136.
		/// </summary>
		protected internal virtual void WriteEntryAt(int index, IArchiveWriter writer) {
			bool[] skip = new bool[] {
				ValidateInputFile(((EntryBase)r[index]).PK(), index)
			};
			if (!IsEntryInsideCwd(index)) {
				skip[0] = true;
				K("File has relative path outside the root folder.", 136, index, ((EntryBase)r[index]).F(), true);
			}
			D(index, skip);
			if (skip[0]) {
				return;
			}
			int attributes;
			string entryPassword;
			string[] passwordHolder;
			EntryHeader header;
			// A directory entry with no input stream takes its attributes from the directory on
			// disk through K before writing.
			if (((EntryBase)r[index]).PC() == null && DirectoryExists(((EntryBase)r[index]).PK())) {
				int directoryAttributes = K(new FileHandle(((EntryBase)r[index]).PK()), true);
				((EntryBase)r[index]).R(directoryAttributes);
			}
			attributes = ((EntryBase)r[index]).i();
			entryPassword = ((EntryBase)r[index]).Ph();
			if (entryPassword == null) {
				entryPassword = "";
			}
			// After RequestPassword, the holder's first element is used as the entry password.
			passwordHolder = new string[] {
				entryPassword
			};
			RequestPassword(index, passwordHolder);
			if (!entryPassword.Equals(passwordHolder[0])) {
				entryPassword = passwordHolder[0];
			}
			header = WriteEntry(((EntryBase)r[index]).F(), ((EntryBase)r[index]).PK(), attributes, ((EntryBase)r[index]).B(), ((EntryBase)r[index]).PC(), DateConverter.m(((EntryBase)r.u(index)).D()), writer, ((EntryBase)r[index]).PM(), entryPassword, ((EntryBase)r[index]).P(), ((EntryBase)r[index]).W(), ((EntryBase)r[index]).K(), ((EntryBase)r[index]).PF());
			// Results are stored only when the write was not stopped, because header is null in
			// that case.
			if (!hen) {
				((EntryBase)r[index]).K(header.GetCrc32());
				((EntryBase)r[index]).n(header.GetCompressedSize());
				((EntryBase)r[index]).s(header.GetUncompressedSize());
				((EntryBase)r[index]).y(true);
				((EntryBase)r[index]).dP(header.GetEncodedName());
				Qz(index);
			}
		}

		/// <summary>
		/// Maps compressionMethod to an encoder. 1 builds PpmdEncoder from the model order and
		/// sub-allocation size, 2 builds ModelOrderEncoder from blockSize, and 0 or any other value
		/// gives StoreEncoder.
		/// </summary>
		public CompressionEncoder CreateEncoder() {
			CompressionEncoder encoder;
			switch (compressionMethod) {
			case 0:
				encoder = new StoreEncoder();
				break;
			case 1:
				encoder = new PpmdEncoder(GetMaximumModelOrder(), GetSubAllocSize());
				break;
			case 2:
				encoder = new ModelOrderEncoder(blockSize);
				break;
			default:
				encoder = new StoreEncoder();
				break;
			}
			return encoder;
		}

		/// <summary>
		/// On a call in StateIdle it validates, chooses and configures ActiveWriter, and moves to
		/// StateOpen when CloseArchiveAfterCompress is false. Each call writes every entry whose
		/// entrySkipped flag is true. With CloseArchiveAfterCompress true, it calls VI unless hen
		/// is set, calls xo, drops the writer and returns to StateIdle. An exception resets
		/// writeState and attempts xo. An IOException then goes to R; any other is rethrown as an
		/// ArchiveException, with non-archive types wrapped as error 700.
		/// </summary>
		public void Execute() {
			try {
				if (writeState == StateIdle) {
					if (!ValidateAll()) {
						return;
					}
                    this.O = 2;
					// An empty hfd gives no file handle.
					FileHandle archiveFile = hfd.Equals("") ? null : new FileHandle(hfd);
					CompressionEncoder encoder = CreateEncoder();
					// heq, when set, is the target whether or not hfa is set. hfa alone uses
					// ArchiveCipherWriter over no stream or over the file. Otherwise the file is
					// opened through FileAccessor in "rw" mode. Only the hfa cases pass this as
					// the last argument.
					if (hfa && heq != null) {
						ActiveWriter = new ArchiveCipherWriter(heq, encoder, hem, this);
					} else if (heq != null) {
						ActiveWriter = new ArchiveCipherWriter(heq, encoder, hem, null);
					} else if (hfa && archiveFile == null) {
						ActiveWriter = new ArchiveCipherWriter(null, encoder, hem, this);
					} else if (hfa) {
						ActiveWriter = new ArchiveCipherWriter(new PathContentStream(archiveFile), encoder, hem, this);
					} else {
						ActiveWriter = new ArchiveStreamWriter(new FileAccessor(archiveFile, "rw"), encoder, hem);
					}
					ActiveWriter.hb(GetStartingOffset());
					ActiveWriter.VE(true);
					ActiveWriter.VZ(Comment);
					// Vd(true) is called when hfc exceeds 4200000000 or forceZip64 is set, and
					// also when there are 65534 or more entries.
					if (hfc > 4200000000L || forceZip64) {
						ActiveWriter.Vd(true);
					}
					if (r.Count >= 65534) {
						ActiveWriter.Vd(true);
					}
					// An archive-wide password combined with hfa or heq output passes code 106 to
					// i unless EnableStreamingEncryption is on.
					if (!password.Equals("")) {
						if (hfa || heq != null) {
							if (!EnableStreamingEncryption) {
								i(106, "Streaming not supported while encrypting zip files.");
							}
						}
					}
					if (!IsCloseArchiveAfterCompress()) {
						writeState = StateOpen;
					}
				} else {
					base.CheckEntries();
				}
				for (int index = 0;
				index < r.Count; index++) {
					if (entrySkipped[index] && !hen) {
						WriteEntryAt(index, ActiveWriter);
					}
				}
				if (IsCloseArchiveAfterCompress()) {
					if (!hen) {
						ActiveWriter.VI();
					}
					// xo is skipped only when heq is set and p is false.
					if (heq == null || p) {
						ActiveWriter.xo();
					}
					ActiveWriter = null;
					writeState = StateIdle;
				}
			} catch (System.Exception ex) {
				writeState = StateIdle;
				try {
					if (heq == null || p) {
						if (ActiveWriter != null) {
							ActiveWriter.xo();
						}
					}
				} catch (System.Exception) {
				}
                this.O = 0;
				if (ex is System.IO.IOException) {
					R((System.IO.IOException)ex);
				} else {
					if (ex is ArchiveException) {
						throw (ArchiveException)ex;
					}
					string typeName = ex.GetType().Name;
					string message = "Unknown exception type (" + typeName + "): " + ArchiveException.H(ex);
					throw new ArchiveException(700, message);
				}
			}
            this.O = 0;
			// After a stop through hen, FileHandle(hfd).J() is attempted with errors ignored, then
			// Reset clears the settings.
			if (hen) {
				try {
					new FileHandle(hfd).J();
				} catch (System.Exception) {
				}
				Reset();
			}
		}

		/// <summary>
		/// hem is returned when StringUtil2.fL(hem) is false. Otherwise "IBM437" is returned if
		/// useIbm437 is set, and hem unchanged if not.
		/// </summary>
		private string GetNameEncoding() {
			if (!StringUtil2.fL(hem)) {
				return hem;
			}
			if (useIbm437) {
				return "IBM437";
			}
			return hem;
		}

		/// <summary>
		/// Rebuilds r from the reader, one entry per header in order, so indexes in r match the
		/// Model indexes that ExtractEntryAt and VerifyEntry use. The name parts from RQ and Ro
		/// have U+00A0 replaced by 'á'. AES strength is copied only when IsAesOrStrong is true, and
		/// is 0 otherwise. Each entry also receives the current archive password.
		/// </summary>
		private void LoadEntries(ArchiveReader2 reader) {
			r.Clear();
			for (int index = 0;
			index < reader.EntryCount; index++) {
				EntryHeader header = reader.GetEntry(index);
				AddNewEntry();
				((EntryBase)r.u(index)).C(DateConverter.y(header.GetModifiedTime()));
				((EntryBase)r[index]).P(RQ(header.GetFileName()).Replace('\u00A0', 'á'));
				((EntryBase)r[index]).X(Ro(header.GetFileName()).Replace('\u00A0', 'á'));
				((EntryBase)r[index]).n(header.GetCompressedSize());
				((EntryBase)r[index]).s(header.GetUncompressedSize());
				((EntryBase)r[index]).R(header.GetExternalAttributes());
				((EntryBase)r[index]).G(header.GetComment());
				((EntryBase)r[index]).di(password);
				((EntryBase)r[index]).dy(header.IsEncrypted());
				((EntryBase)r[index]).K(header.GetCrc32());
				((EntryBase)r[index]).L(header.IsAesOrStrong() ? header.GetAesStrength() : 0);
				((EntryBase)r[index]).y(true);
			}
			Comment = reader.archiveComment;
			entriesLoaded = true;
		}

		/// <summary>
		/// Releases any existing Model, then opens a new one from her if set, else from hfd when
		/// archiveData is empty, else from archiveData. An empty hfd in the middle case passes code
		/// 119 to i. After loading, the reader is suspended until extraction or verification
		/// resumes it. On failure r is emptied, so no stale entries remain, and then H and R are
		/// called.
		/// </summary>
		public override void PrepareOperation() {
			if (L()) {
				i(125, "Component is busy.");
			}
            this.O = 1;
			try {
				if (Model != null) {
					CloseModel();
				}
				if (her != null) {
					Model = new ArchiveReader2(her, GetNameEncoding(), hew, ignoreVersion);
				} else if (archiveData == null || archiveData.Length == 0) {
					if (hfd.Equals("")) {
						i(119, "A valid archive filename must be specified.");
					}
					Model = new ArchiveReader2(hfd, GetNameEncoding(), hew, ignoreVersion);
				} else {
					Model = new ArchiveReader2(archiveData, GetNameEncoding(), hew, ignoreVersion);
				}
				Model.SetLeaveOpen(usePlatformCompressionApi);
				LoadEntries(Model);
				Model.Suspend();
			} catch (System.Exception ex) {
				r.Clear();
                this.H();
				R(ex);
			}
		}

		/// <summary>
		/// Only a non-empty entry password is encoded and set on Model; an empty one leaves Model's
		/// earlier password in place.
		/// </summary>
		protected internal override void ApplyEntryPassword(int index) {
			string entryPassword = ((EntryBase)r[index]).Ph();
			if (!entryPassword.Equals("")) {
				Model.SetPassword(EncodePassword(entryPassword));
			}
		}

		protected internal override void InitializeExtraction() {
			Model.Resume();
		}

		protected internal override void FinalizeExtraction() {
			Model.Suspend();
		}

		protected internal void CloseModel() {
			if (Model != null) {
				Model.ReleaseSuspension();
			}
		}

		/// <summary>
		/// An entry whose Model header has attribute bit 16 becomes a directory under basePath when
		/// k is set, the path is non-empty and Pl() is null; code 113 is passed to i if it cannot
		/// be created. Other entries are written from Model.OpenEntry, and their attributes are
		/// applied afterwards through P under the same conditions.
		/// </summary>
		protected internal override void ExtractEntryAt(int index) {
			try {
				if ((Model.GetEntry(index).GetExternalAttributes() & 16) != 0) {
					if (((EntryBase)r[index]).PK().Length > 0 && k && ((EntryBase)r[index]).Pl() == null) {
						string directory = basePath + ((EntryBase)r[index]).PK();
						if (!new FileHandle(directory).C() && !new FileHandle(directory).XC()) {
							i(113, "Failed to create necessary directories.");
						}
					}
				} else {
					bool extracted = WriteEntry(((EntryBase)r[index]).PK(), ((EntryBase)r[index]).F(), Model.OpenEntry(index), Model.GetEntry(index).GetModifiedTime(), index, ((EntryBase)r[index]).Pl());
					if (((EntryBase)r[index]).Pl() == null & extracted && !hen && k && !((EntryBase)r[index]).PK().Equals("")) {
						P(new FileHandle(basePath + ((EntryBase)r[index]).PK()), ((EntryBase)r[index]).i());
					}
				}
			} catch (System.IO.IOException ioEx) {
				R(ioEx);
			} catch (ArchiveException ex) {
				// Code 105 triggers a password request. An empty reply rethrows. Otherwise the
				// entry's password is updated, applied to Model and extraction is retried
				// recursively, so it repeats while the provider keeps supplying passwords that
				// fail.
				if (ex.H() == 105) {
					string[] passwordHolder = new string[] {
						""
					};
					RequestPassword(index, passwordHolder);
					if (passwordHolder[0].Length == 0) {
						throw ex;
					}
					((EntryBase)r[index]).di(passwordHolder[0]);
					ApplyEntryPassword(index);
					ExtractEntryAt(index);
				} else {
					throw ex;
				}
			}
		}

		public override void Cleanup() {
			if (Model != null) {
				CloseModel();
			}
		}

		/// <summary>
		/// After base.Reset, this clears the password (on every entry too), the comment, the text
		/// mark, the offset, and the Zip64, platform-API and delete-event flags, marks entries as
		/// not loaded and returns to StateIdle. compressionMethod, ignoreVersion and the other
		/// settings keep their values.
		/// </summary>
		public override void Reset() {
			base.Reset();
			SetPassword("");
			SetComment("");
			SetMarkedAsText(false);
			startingOffset = 0L;
			entriesLoaded = false;
			usePlatformCompressionApi = false;
			forceZip64 = false;
			enableDeleteFileEvents = false;
			writeState = StateIdle;
		}

		/// <summary>
		/// Checks passwords by opening encrypted entries: a negative index checks all of them,
		/// otherwise only that index. An exception from OpenEntry makes the result false and ends
		/// the loop, and an opened stream is closed at once. Unencrypted entries, unmatched indexes
		/// and exceptions outside OpenEntry leave the result true. Model is suspended again at the
		/// end.
		/// </summary>
		public bool VerifyEntry(int index) {
			bool valid = true;
			if (!entriesLoaded) {
				PrepareOperation();
			}
			try {
				Model.Resume();
				for (int entryIndex = 0;
				entryIndex < Model.entries.Length; entryIndex++) {
					if (index < 0 || index == entryIndex) {
						EntryHeader header = Model.entries[entryIndex];
						ApplyEntryPassword(entryIndex);
						if (header.IsEncrypted()) {
							ContentStream stream = null;
							try {
								try {
									stream = Model.OpenEntry(entryIndex);
								} catch (System.Exception) {
									valid = false;
									break;
								}
							} finally {
								if (stream != null) {
									try {
										stream.Close();
									} catch (System.Exception) {
									}
								}
							}
						}
					}
				}
			} catch (System.Exception) {
			} finally {
				try {
					Model.Suspend();
				} catch (System.Exception) {
				}
			}
			return valid;
		}

		/// <summary>
		/// Does nothing without a provider. Otherwise the provider receives the index and the
		/// holder array, whose first element callers read afterwards.
		/// </summary>
		public void RequestPassword(int index, string[] passwordHolder) {
			if (hew != null && hew is IPasswordProvider) {
                hew.xb(index, passwordHolder);
			}
		}

		/// <summary>
		/// The two values of writeState.
		/// </summary>
		private static int StateIdle = 0;

		private static int StateOpen = 1;
	}
}
