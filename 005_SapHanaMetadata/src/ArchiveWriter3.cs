/*
 * Writes an archive and adapts a ZipArchive to drive it. ArchiveSession wraps ArchiveWriter3,
 * which works in three stages. It writes a 32-byte prologue with a zeroed 24-byte slot. It then
 * packs each added item into its own folder through a coder chain that CoderSelector builds.
 * Finally it builds the header in memory, may pack and encrypt it, appends it, and seeks back to
 * fill the slot with the header's offset, size and CRC. ArchiveUpdateCallback and
 * StreamUpdateCallback forward progress and abort checks to the ZipArchive and supply per-entry
 * methods, levels and passwords. Coder, CoderInfo and the LZMA classes tie a method id to an
 * encoder or decoder.
 */
using System;


namespace SapHana.Metadata {
	/// <summary>
	/// Packed data goes straight to the target, a FileAccessor or a ContentStream picked by
	/// useStream, while every header record is first built up in headerBuffer.
	/// </summary>
	internal sealed class ArchiveWriter3 {
		/// <summary>
		/// Values for the start header. The offset counts from the end of the 32-byte prologue, and
		/// size and CRC cover exactly the header bytes appended last.
		/// </summary>
		private long nextHeaderOffset, nextHeaderSize;
		private int nextHeaderCrc;
		private FileAccessor fileAccessor;
		private ContentStream outStream;
		private bool useStream;
		private byte majorVersion = 3;
		/// <summary>
		/// Written first by WriteStartHeader and followed by two version bytes, forming the 8-byte
		/// prefix that RewriteStartHeader seeks past.
		/// </summary>
		private byte[] signature = new byte[]{ 55, 122, 188, 175, 39, 28 };
		/// <summary>
		/// Target of WriteByte and WriteHeaderBytes. WriteHeaderBlock assigns it, so every private
		/// header writer, and BuildStartHeader, needs WriteHeaderBlock to have run first.
		/// </summary>
		private MemoryBuffer2 headerBuffer;
		/// <summary>
		/// Receives the bytes of every WriteBytes call that asks for CRC updating, and answers
		/// CoderSelector's per-item questions.
		/// </summary>
		private IArchiveContext context;
		/// <summary>
		/// Handed to PackFolder as the folder name for every item that AddItem packs.
		/// </summary>
		private string password;

		public ArchiveWriter3(FileAccessor archive, IArchiveContext opCallback, string szPassword) {
			fileAccessor = archive;
			useStream = false;
			context = opCallback;
			password = szPassword;
		}

		public ArchiveWriter3(ContentStream archive, IArchiveContext opCallback, string szPassword) {
			outStream = archive;
			useStream = true;
			context = opCallback;
			password = szPassword;
		}

		/// <summary>
		/// With no target, WriteBytes stores nothing but still reports each byte block to the
		/// context.
		/// </summary>
		public ArchiveWriter3(IArchiveContext opCallback, string szPassword) {
			outStream = null;
			useStream = true;
			context = opCallback;
			password = szPassword;
		}

		/// <summary>
		/// True for both ContentStream modes. PackFolder uses it to decide which target its
		/// BufferedOutputStream wraps.
		/// </summary>
		public bool IsSeekable() {
			return useStream;
		}

		/// <summary>
		/// AddItem appends to itemList for every item, and to folderList and packList only for
		/// items with data. A folder's FileIndices entry is therefore an index into itemList.
		/// </summary>
		internal EntryTable itemList = new EntryTable();
		internal global::FolderList folderList = new global::FolderList();
		internal PackList packList = new PackList();

		/// <summary>
		/// Builds the header from the three lists and appends it. When bZip64 is set (data
		/// encryption with itemList.v() above 1, or header encryption), the raw header goes through
		/// an LZMA coder, plus AES when the header is encrypted and the password is non-empty. The
		/// encoded bytes are written as their own pack stream, and a short header pointing at them
		/// is written in place of the raw header. RewriteStartHeader then patches the prologue.
		/// </summary>
		public void WriteHeaderBlock(bool bEncryptData, bool bEncryptHeader, string szPassword) {
			MemoryBuffer2 os = new MemoryBuffer2();
			SetHeaderBuffer(os);
			bool bZip64 = false;
			if (bEncryptData && itemList.v() > 1) {
				bZip64 = true;
			}
			if (bEncryptHeader) {
				bZip64 = true;
			}
			// The result is the sum of the Size of each packList entry, so the start header places
			// the header right after the packed item data.
			nextHeaderOffset = this.WriteHeader(itemList, folderList, packList);
			nextHeaderSize = 0L;
			nextHeaderCrc = 0;
			byte[] headerBytes;

			if (bZip64) {
				// EncodeHeader appends the encoded form to headerBuffer. The raw bytes are taken
				// out first so the two are not mixed.
				byte[] rawHeader = headerBuffer.u();
				headerBuffer.v();
				PackList m_SubBlockHeadersList = new PackList();
				global::FolderList headerFolders = new global::FolderList();
				CoderList headerCoders = new CoderList();
				if (bEncryptData | bEncryptHeader) {
					headerCoders.L(new LzmaEncoder());
					if (bEncryptHeader && szPassword != null && szPassword.Length > 0) {
						AesCoder aes = new AesCoder(true);
						aes.SetDescription(szPassword);
						// A CryptographicException from preparing the AES coder is rethrown as
						// ArchiveException, so callers see a single exception type.
						try {
							aes.GetNumStreams();
						} catch (System.Security.Cryptography.CryptographicException e) {
							throw new ArchiveException(e);
						}
						headerCoders.L(aes);
					}
				}
				this.EncodeHeader(rawHeader, m_SubBlockHeadersList, headerFolders, headerCoders);
				if (headerFolders.v() == 0) {
					throw new ArchiveException("encode header error");
				}
				// These bytes go through WriteBytes with CRC updating on, so the encoded header is
				// reported to the context like item data.
				byte[] encodedHeader = headerBuffer.u();
				WriteBytes(encodedHeader, 0, encodedHeader.Length, true);
				headerBuffer.v();
				// The short header begins with marker 23, then pack info that places the encoded
				// header at the old nextHeaderOffset, then unpack info for its folder, then a
				// closing 0.
				this.WriteByte(23);
				this.WritePackInfo(nextHeaderOffset, m_SubBlockHeadersList);
				WriteUnpackInfo(headerFolders);
				this.WriteByte(0);
				// Moves the offset past the encoded header's pack streams. For example, 1000 bytes
				// of item data plus a 200-byte encoded header put the short header at offset 1200.
				for (int index = 0; index < (int)(long)m_SubBlockHeadersList.v(); ++index) {
					nextHeaderOffset += m_SubBlockHeadersList.K(index).Size;
				}
			}
			headerBytes = headerBuffer.u();
			WriteBytes(headerBytes, 0, headerBytes.Length, true);
			// Size and CRC are taken over exactly the bytes just written, so the patched start
			// header describes whichever header form was chosen.
			nextHeaderSize = headerBytes.Length;
			nextHeaderCrc = ComputeCrc(headerBytes, 0, headerBytes.Length);
			RewriteStartHeader(nextHeaderOffset, nextHeaderSize, nextHeaderCrc);
		}

		/// <summary>
		/// Runs the folder's coders through FolderDecoder, from readCallback to writeCallback.
		/// ClearState comes before the run and ResetState after it; an exception from ExecuteFolder
		/// skips ResetState.
		/// </summary>
		public static void EncodeFolder(Folder adapter, IInputStream readCallback, string folderName, IOutputStream writeCallback) {
			FolderDecoder decoder = new FolderDecoder();
			decoder.SetTempPath(folderName);
			decoder.ClearState();
			decoder.ExecuteFolder(adapter, readCallback, writeCallback);
			decoder.ResetState();
		}

		/// <summary>
		/// Flush must come before GetWrittenCount so buffered bytes are counted. The folder and its
		/// pack streams are then appended together, keeping folderList and packList in the same
		/// order.
		/// </summary>
		public long PackFolder(Folder subBlock, IInputStream readCallback, string folderName, IArchiveContext opCallback) {
			BufferedOutputStream writeCallback = null;
			if (IsSeekable()) {
				writeCallback = new BufferedOutputStream(outStream, opCallback);
			} else {
				writeCallback = new BufferedOutputStream(fileAccessor, opCallback);
			}
			EncodeFolder(subBlock, readCallback, folderName, writeCallback);
			writeCallback.Flush();
			folderList.L(subBlock);
			packList.F(subBlock.FolderPackStreams);
			return writeCallback.GetWrittenCount();
		}

		/// <summary>
		/// The index is read before the append, so it is the new item's position in itemList; an
		/// item that is first in the list gets index 0. Items without data end here, listed but
		/// with no folder. For the others, the written byte count from PackFolder is stored in
		/// CreationTime, and the read stream is closed even when packing throws.
		/// </summary>
		public void AddItem(FileTimeInfo file) {
			int count = itemList.v();
			itemList.L(file);
			if (!file.HasData()) {
				return;
			}
			var subBlock = new Folder();
			subBlock.FileIndices.L(count);
			CoderSelector.SetupCoders(file, context, subBlock);
			var dataProvider = new ChainedReadStream(subBlock, itemList, context);
			try {
				file.CreationTime = PackFolder(subBlock, dataProvider, password, context);
			} finally {
				dataProvider.Close();
			}
		}

		/// <summary>
		/// Emits 6 signature bytes, 2 version bytes and 24 zero bytes. RewriteStartHeader later
		/// replaces the zeros at offset 8 when the target can seek.
		/// </summary>
		public void WriteStartHeader() {
			byte[] version = new byte[] {0, 3 };
			byte[] buf = new byte[24];
			WriteBytes(signature, 0, signature.Length, true);
			WriteBytes(version, 0, version.Length, true);
			WriteBytes(buf, 0, 24, true);
		}

		/// <summary>
		/// Any IOException on close becomes an ArchiveException. With no target at all, this does
		/// nothing.
		/// </summary>
		public void CloseStream() {
			if (useStream) {
				if (outStream != null) {
					try {
						outStream.xo();
					} catch (System.IO.IOException e) {
						throw new ArchiveException(e);
					}
					return;
				} else {
					return;
				}
			} else {
				try {
					fileAccessor.G();
				} catch (System.IO.IOException e2) {
					throw new ArchiveException(e2);
				}
				return;
			}
		}

		/// <summary>
		/// ArchiveSession.Finish calls this just before WriteStartHeader.
		/// </summary>
		public void CloseLists() {
			itemList.J();
			folderList.J();
			packList.J();
		}

		/// <summary>
		/// Writes to the active target. When bUpdateCrc is set and a context exists, the same range
		/// is passed to context.ProcessBytes. An abort exception thrown there is not an
		/// IOException, so it passes through unwrapped.
		/// </summary>
		public void WriteBytes(byte[] data, int start, int count, bool bUpdateCrc) {
			try {
				if (useStream) {
					if (outStream != null) {
						outStream.Yh(data, start, count);
					}
				} else {
					fileAccessor.e(data, start, count);
				}
				if (bUpdateCrc && context != null) {
					context.ProcessBytes(data, start, count);
				}
			} catch (System.IO.IOException e) {
				throw new ArchiveException(e);
			}
		}

		/// <summary>
		/// Encodes the raw header through a folder of the given coders, using temporary buffers.
		/// The encoded bytes go into headerBuffer, not to the output. The folder's CRC is taken
		/// over the unencoded bytes, so it checks the decoded result.
		/// </summary>
		private void EncodeHeader(byte[] headerBuf, PackList m_SubBlockHeadersList, global::FolderList headerFolders, CoderList headerCoders) {
			var input = new TempFileBuffer("");
			input.Write(headerBuf, 0, headerBuf.Length);
			var output = new TempFileBuffer("");
			var subBlock = new Folder();
			subBlock.Coders.F(headerCoders);
			try {
				EncodeFolder(subBlock, input, "", output);
			} finally {
				input.Close();
			}
			byte[] encoded = output.GetBuffer();
			WriteHeaderBytes(encoded, 0, encoded.Length);
			subBlock.HasCrc = true;
			subBlock.Crc = ComputeCrc(headerBuf, 0, headerBuf.Length);
			headerFolders.L(subBlock);
			// The header folder is tied to index 0, and its pack streams are appended to the list
			// that WritePackInfo later writes.
			subBlock.FileIndices.L(0);
			m_SubBlockHeadersList.F(subBlock.FolderPackStreams);
		}

		private void SetHeaderBuffer(MemoryBuffer2 Stream) {
			headerBuffer = Stream;
		}

		/// <summary>
		/// Reuses headerBuffer. The first 20 bytes are offset (8), size (8) and header CRC (4), all
		/// little-endian, and the CRC of those 20 bytes is computed. The buffer is reset, that CRC
		/// is written, and the 20 bytes follow through ww. An IOException there yields 24 zero
		/// bytes instead.
		/// </summary>
		private byte[] BuildStartHeader(long start, long length, int crc32) {
			headerBuffer.v();
			WriteUInt64(start);
			WriteUInt64(length);
			this.WriteUInt32(crc32);
			byte[] startHeader = headerBuffer.u();
			headerBuffer.v();
			int startHeaderCrc = ComputeCrc(startHeader, 0, startHeader.Length);
			this.WriteUInt32(startHeaderCrc);

			try {
				headerBuffer.ww(startHeader);
			} catch (System.IO.IOException) {
				return new byte[24];
			}
			byte[] result = headerBuffer.u();
			headerBuffer.v();
			return result;
		}

		/// <summary>
		/// A ContentStream that cannot seek keeps the zero placeholder. So does any exception
		/// during the seek to offset 8, which is the end of the signature and version bytes.
		/// </summary>
		private void RewriteStartHeader(long start, long length, int crc32) {
			if (useStream && outStream != null && !outStream.i.CanSeek) {
				return;
			}
			try {
				if (useStream) {
					if (outStream != null) {
						outStream.i.Seek(8L, System.IO.SeekOrigin.Begin);
					}
				} else {
					fileAccessor.u(8L);
				}
			} catch (System.Exception) {
				return;
			}

			byte[] startHeader = BuildStartHeader(start, length, crc32);
			// Written with CRC updating off, so the patched bytes are not reported to the context
			// a second time.
			WriteBytes(startHeader, 0, startHeader.Length, false);
		}

		private static int ComputeCrc(byte[] data, int start, int count) {
			Crc32 crc = new Crc32();
			crc.i(data, (uint)start, (uint)count);
			return (int)crc.q();
		}

		/// <summary>
		/// Returns 0 and writes nothing when itemList.v() is 0. Otherwise it writes marker 1.
		/// Folder data follows only when folders exist, under marker 4: pack info at position 0,
		/// unpack info and substream info. Then come the file properties under marker 5, and two
		/// closing zeros.
		/// </summary>
		private long WriteHeader(EntryTable mFiles, global::FolderList mArchiveFiles, PackList m_SubBlockHeadersList) {
			if (mFiles.v() == 0) {
				return 0L;
			}
			long packedTotal = 0L;
			for (int i = 0; i < m_SubBlockHeadersList.v(); ++i) {
				packedTotal += m_SubBlockHeadersList.K(i).Size;
			}
			long result = packedTotal;
			this.WriteByte(1);
			if (mArchiveFiles.v() > 0) {
				this.WriteByte(4);
				this.WritePackInfo(0L, m_SubBlockHeadersList);
				WriteUnpackInfo(mArchiveFiles);
				var sizes = new NumberList();
				var crcDefined = new BitVector();
				// Only items with data add entries, in itemList order. WriteSubStreamsInfo walks
				// them with a running index, so this order must match the folders' order.
				var crcValues = new IndexList();
				for (int j = 0; j < mFiles.v(); ++j) {
					FileTimeInfo mFile = mFiles.H(j);
					if (mFile.HasData()) {
						sizes.L(mFile.Size);
						crcDefined.L(mFile.HasCrc);
						crcValues.L(mFile.ItemIndex);
					}
				}
				this.WriteSubStreamsInfo(mFiles, mArchiveFiles, crcDefined, crcValues);
				this.WriteByte(0);
			}
			if (mFiles.v() == 0) {
				this.WriteByte(0);
				return result;
			}
			this.WriteByte(5);
			WriteNumber(mFiles.v());
			var emptyStreams = new BitVector();
			int emptyStreamCount = 0;
			for (int k = 0; k < mFiles.v(); ++k) {
				if (mFiles.H(k).HasData()) {
					emptyStreams.L(false);
				} else {
					emptyStreams.L(true);
					++emptyStreamCount;
				}
			}
			if (emptyStreamCount > 0) {
				this.WriteByte(14);
				WriteNumber(this.GetBitVectorByteCount(emptyStreams));
				this.WriteBitVector(emptyStreams);
				// This vector only has bits for empty-stream items, true for non-directories. For
				// items [file with data, directory, empty file], emptyStreams is 0,1,1 and
				// emptyFiles is 1,0 wait.
				var emptyFiles = new BitVector();
				int emptyFileCount = 0;
				for (int l = 0; l < mFiles.v(); ++l) {
					FileTimeInfo mFile2 = mFiles.H(l);
					if (!mFile2.HasData()) {
						emptyFiles.L(!mFile2.IsDirectory);
						if (!mFile2.IsDirectory) {
							emptyFileCount++;
						}
					}
				}
				if (emptyFileCount > 0) {
					this.WriteByte(15);
					WriteNumber(this.GetBitVectorByteCount(emptyFiles));
					this.WriteBitVector(emptyFiles);
				}
			}
			// Each name is stored as UTF-16 with a two-byte terminator, and one more byte is added
			// for the 0 written before the names. A single name "a.txt" gives (5+1)*2 = 12 bytes,
			// so namesSize is 13.
			long namesSize = 0L;
			for (int m = 0; m < mFiles.v(); ++m) {
				string name = mFiles.H(m).Name;
				namesSize += (name.Length + 1) * 2;
			}
			if (namesSize > 0L) {
				namesSize += 1L;
				this.WriteByte(17);
				WriteNumber(namesSize);
				this.WriteByte(0);
				for (int nameIndex = 0; nameIndex < mFiles.v(); ++nameIndex) {
					byte[] bytes = System.Text.Encoding.Unicode.GetBytes(mFiles.H(nameIndex).Name + "\0");
					if (bytes != null) {
						WriteHeaderBytes(bytes, 0, (int)((long)bytes.Length));
					}
				}
			}
			// A LastWriteTime of 0 is kept as 0, which WriteTimes treats as undefined. Other
			// values are converted through FileTimeInfo.ToFileTime.
			var mTimes = new NumberList();
			for (int timeIndex = 0; timeIndex < mFiles.v(); ++timeIndex) {
				FileTimeInfo mFile3 = mFiles.H(timeIndex);
				if (mFile3.LastWriteTime != 0L) {
					mTimes.L(FileTimeInfo.ToFileTime(mFile3.LastWriteTime));
				} else {
					mTimes.L(0L);
				}
			}
			WriteTimes(mTimes, 20);
			// Only items whose IsEmptyStream is set contribute a 4-byte Attributes value. The bit
			// vector marks which items those are.
			var attributesDefined = new BitVector();
			int attributeCount = 0;
			for (int flagIndex = 0; flagIndex < mFiles.v(); ++flagIndex) {
				bool defined = mFiles.H(flagIndex).IsEmptyStream;
				attributesDefined.L(defined);
				if (defined) {
					attributeCount++;
				}
			}
			if (attributeCount > 0) {
				WriteVectorPropHeader(attributesDefined, attributeCount, 21, 4);
				for (int attributeIndex = 0; attributeIndex < mFiles.v(); ++attributeIndex) {
					FileTimeInfo mFile4 = mFiles.H(attributeIndex);
					if (mFile4.IsEmptyStream) {
						this.WriteUInt32(mFile4.Attributes);
					}
				}
			}
			this.WriteByte(0);
			this.WriteByte(0);
			return result;
		}

		/// <summary>
		/// Starts with marker 8. Marker 13 and a per-folder file count are written once, and only
		/// when some folder's FileIndices.v() is not 1. Sizes are written for every file in a
		/// folder except the last, behind a single marker 9. Digests are written for every file
		/// except those in a one-file folder that already has a CRC, because WriteUnpackInfo covers
		/// those.
		/// </summary>
		private void WriteSubStreamsInfo(EntryTable mFiles, global::FolderList mArchiveFileInfos, BitVector mArchiveFileStampOperations, IndexList mArchiveFileStampValues) {
			this.WriteByte(8);
			for (int i = 0; i < (int)((long)mArchiveFileInfos.v()); ++i) {
				Folder mArchiveFileSubBlock = mArchiveFileInfos.i(i);
				if (mArchiveFileSubBlock.FileIndices.v() != 1) {
					this.WriteByte(13);
					for (int j = 0; j < mArchiveFileInfos.v(); ++j) {
						mArchiveFileSubBlock = mArchiveFileInfos.i(j);
						WriteNumber(mArchiveFileSubBlock.FileIndices.v());
					}
					break;
				}
			}
			bool firstSize = true;
			for (int k = 0; k < (int)((long)mArchiveFileInfos.v()); ++k) {
				Folder mArchiveFileSubBlock2 = mArchiveFileInfos.i(k);
				for (int l = 0; l < mArchiveFileSubBlock2.FileIndices.v(); ++l) {
					if (l != mArchiveFileSubBlock2.FileIndices.v() - 1) {
						FileTimeInfo mFile = mFiles.H(mArchiveFileSubBlock2.FileIndices.P(l));
						if (firstSize) {
							this.WriteByte(9);
							firstSize = false;
						}
						WriteNumber(mFile.Size);
					}
				}
			}
			var mArchiveFileStampOperations2 = new BitVector();
			var mArchiveFileStampValues2 = new IndexList();
			// Index into the per-stream lists built by WriteHeader. It advances for skipped
			// folders too, so later folders still read their own entries.
			int streamIndex = 0;
			for (int m = 0; m < (int)((long)mArchiveFileInfos.v()); ++m) {
				Folder mArchiveSubsubBlock3 = mArchiveFileInfos.i(m);
				int fileCount = (int)((long)mArchiveSubsubBlock3.FileIndices.v());
				if (fileCount == 1 && mArchiveSubsubBlock3.HasCrc) {
					streamIndex++;
				} else {
					for (int n = 0; n < fileCount; ++n) {
						mArchiveFileStampOperations2.L(mArchiveFileStampOperations.O(streamIndex));
						mArchiveFileStampValues2.L(mArchiveFileStampValues.P(streamIndex));
						streamIndex++;
					}
				}
			}
			this.WriteHashDigests(mArchiveFileStampOperations2, mArchiveFileStampValues2);
			this.WriteByte(0);
		}

		/// <summary>
		/// Writes marker 7, then 11, the folder count and 0, then each folder. Marker 12 follows
		/// with the UnpackSizes of each folder, walked from the last index down to 0. The folder
		/// CRCs come next, then a closing 0.
		/// </summary>
		private void WriteUnpackInfo(global::FolderList mArchiveFileInfos) {
			if (mArchiveFileInfos.v() == 0) {
				return;
			}
			this.WriteByte(7);
			this.WriteByte(11);
			WriteNumber(mArchiveFileInfos.v());
			this.WriteByte(0);
			for (int i = 0; i < mArchiveFileInfos.v(); ++i) {
				this.WriteFolder(mArchiveFileInfos.i(i));
			}
			this.WriteByte(12);
			for (int j = 0; j < mArchiveFileInfos.v(); ++j) {
				Folder mArchiveFileSubBlock = mArchiveFileInfos.i(j);
				for (int k = mArchiveFileSubBlock.UnpackSizes.v() - 1; k >= 0; k--) {
					long unpackSize = mArchiveFileSubBlock.UnpackSizes.C(k);
					WriteNumber(unpackSize);
				}
			}
			var mArchiveFileStampOperations = new BitVector();
			var mArchiveFileStampValues = new IndexList();
			for (int l = 0; l < mArchiveFileInfos.v(); ++l) {
				Folder mArchiveFileSubBlock2 = mArchiveFileInfos.i(l);
				mArchiveFileStampOperations.L(mArchiveFileSubBlock2.HasCrc);
				mArchiveFileStampValues.L(mArchiveFileSubBlock2.Crc);
			}
			this.WriteHashDigests(mArchiveFileStampOperations, mArchiveFileStampValues);
			this.WriteByte(0);
		}

		/// <summary>
		/// Writes nothing when no bit is set. Otherwise it writes marker 10, then 1 if all bits are
		/// set, or 0 followed by the bit vector. The CRCs of set entries follow. For bits [1,0,1]
		/// that gives 10, 0, 160, then two 4-byte CRCs.
		/// </summary>
		private void WriteHashDigests(BitVector mArchiveFileStampOperations, IndexList mArchiveFileStampValues) {
			int definedCount = 0;
			for (int i = 0; i < (int)((long)mArchiveFileStampOperations.v()); ++i) {
				if (mArchiveFileStampOperations.O(i)) {
					definedCount++;
				}
			}
			if (definedCount == 0) {
				return;
			}
			this.WriteByte(10);
			if (definedCount == mArchiveFileStampOperations.v()) {
				this.WriteByte(1);
			} else {
				this.WriteByte(0);
				this.WriteBitVector(mArchiveFileStampOperations);
			}
			for (int j = 0; j < (int)((long)mArchiveFileStampValues.v()); ++j) {
				if (mArchiveFileStampOperations.O(j)) {
					this.WriteUInt32(mArchiveFileStampValues.P(j));
				}
			}
		}

		/// <summary>
		/// Rounds up to whole bytes: 9 bits need (9+7)/8 = 2 bytes.
		/// </summary>
		private int GetBitVectorByteCount(BitVector mBitVector) {
			return (mBitVector.v() + 7) / 8;
		}

		/// <summary>
		/// Writes low byte first, and WriteByte keeps only the low 8 bits of each shifted value.
		/// 0x12345678 becomes 78 56 34 12.
		/// </summary>
		private void WriteUInt32(int _Int32) {
			for (int i = 0; i < 4; i++) {
				this.WriteByte(_Int32);
				_Int32 >>= 8;
			}
		}

		private void WriteUInt64(long _Int64) {
			for (int i = 0; i < 8; i++) {
				this.WriteByte((int)(255L & _Int64));
				_Int64 >>= 8;
			}
		}

		/// <summary>
		/// A zero value counts as undefined. If every value is zero, no record is written;
		/// otherwise each defined value takes 8 bytes.
		/// </summary>
		private void WriteTimes(NumberList mArchiveFileStampValues, int blockType) {
			int definedCount = 0;
			var defined = new BitVector();
			for (int i = 0; i < (int)((long)mArchiveFileStampValues.v()); ++i) {
				if (mArchiveFileStampValues.C(i) != 0L) {
					definedCount++;
					defined.L(true);
				} else {
					defined.L(false);
				}
			}
			if (definedCount == 0) {
				return;
			}
			WriteVectorPropHeader(defined, definedCount, blockType, 8);
			for (int j = 0; j < defined.v(); ++j) {
				if (defined.O(j)) {
					WriteUInt64(mArchiveFileStampValues.C(j));
				}
			}
		}

		/// <summary>
		/// When every bit is set, no vector is written and a single 1 byte says so. The size covers
		/// the values, the vector and two flag bytes. With 3 items, 2 defined and 8-byte values,
		/// that is 2*8 + 1 + 2 = 19.
		/// </summary>
		private void WriteVectorPropHeader(BitVector mBitVector, int bitCount, int blockType, int elemDataSize) {
			int vectorSize = (bitCount == mBitVector.v()) ? 0 : this.GetBitVectorByteCount(mBitVector);
			long dataSize = bitCount * (long)elemDataSize + vectorSize + 2L;
			this.Align(3 + vectorSize + GetNumberSize(dataSize), elemDataSize);
			this.WriteByte(blockType);
			WriteNumber(dataSize);
			if (bitCount == mBitVector.v()) {
				this.WriteByte(1);
			} else {
				this.WriteByte(0);
				this.WriteBitVector(mBitVector);
			}
			this.WriteByte(0);
		}

		/// <summary>
		/// Returns the smallest n from 1 to 9 with value below 2^(7n). For 19 that is 1, and for
		/// 200 it is 2.
		/// </summary>
		private static int GetNumberSize(long value) {
			int size = 1;
			for (; size < 9; size++) {
				if (value < 1L << size * 7) {
					break;
				}
			}
			return size;
		}

		private void Align(int position, int alignment) {
		}

		/// <summary>
		/// Packs bits with the most significant first, 8 to a byte. A partial last byte is padded
		/// with zero bits, so [1,0,1] becomes 160.
		/// </summary>
		private void WriteBitVector(BitVector mBitVector) {
			int current = 0;
			int mask = 128;
			for (int i = 0; i < mBitVector.v(); i++) {
				if (mBitVector.O(i)) {
					current |= mask;
				}
				mask >>= 1;
				if (mask == 0) {
					this.WriteByte(current);
					mask = 128;
					current = 0;
				}
			}
			if (mask != 128) {
				this.WriteByte(current);
			}
		}

		/// <summary>
		/// Coder descriptors are built from the live coders only once, and only after encoding.
		/// LzmaEncoder has properties only after Code has run. Each descriptor, from the highest
		/// index down to 0, gets a flags byte and the method id big-endian in its minimal length.
		/// In the flags, the low nibble is the id length, 16 marks non-simple stream counts and 32
		/// marks properties. Id 1025 gives bytes 04 01, and with properties the flags are 34.
		/// </summary>
		private void WriteFolder(Folder mAfi) {
			if (mAfi.CoderDescriptors.v() == 0) {
				for (int i = 0; i < mAfi.Coders.v(); i++) {
					CoderInfo info = mAfi.Coders.GetCoderAt(i).GetInfo();
					info.properties = mAfi.Coders.GetCoderAt(i).GetProperties();
					mAfi.CoderDescriptors.L(info);
				}
			}
			WriteNumber(mAfi.CoderDescriptors.v());
			for (int j = mAfi.CoderDescriptors.v() - 1; j >= 0; j--) {
				CoderInfo mCoderProperty = mAfi.CoderDescriptors.A(j);
				byte[] props = mCoderProperty.properties;
				long propsSize = (long)props.Length;
				long methodId = mCoderProperty.methodId;
				int idSize = 1;
				while (idSize < 8 && methodId >> 8 * idSize != 0L) {
					idSize++;
				}
				byte[] idBytes = new byte[15];
				int position = idSize - 1;
				while (position >= 0) {
					idBytes[position] = (byte)(methodId & 255L);
					position--;
					methodId >>= 8;
				}
				byte flags = (byte)(idSize & 15);
				bool isComplex = !mCoderProperty.IsSimple();
				flags = (byte)(flags | (isComplex ? 16 : 0));
				flags = (byte)(flags | ((propsSize != 0L) ? 32 : 0));
				this.WriteByte(flags);
				WriteHeaderBytes(idBytes, 0, idSize);
				if (isComplex) {
					WriteNumber(mCoderProperty.numOutStreams);
					WriteNumber(mCoderProperty.numInStreams);
				}
				if (propsSize != 0L) {
					WriteNumber(propsSize);
					WriteHeaderBytes(props, 0, (int)propsSize);
				}
			}
			for (int k = 0; k < mAfi.BindPairs.v(); ++k) {
				BindPair pair = mAfi.BindPairs.H(k);
				WriteNumber(pair.InIndex);
				WriteNumber(pair.OutIndex);
			}
			// Pack stream indices are listed only when there are two or more.
			if (mAfi.PackStreamIndices.v() > 1) {
				for (int l = 0; l < mAfi.PackStreamIndices.v(); l++) {
					WriteNumber(mAfi.PackStreamIndices.P(l));
				}
			}
		}

		/// <summary>
		/// Writes marker 6, the pack position and the list's v(), then marker 9 with each pack
		/// Size, and a closing 0.
		/// </summary>
		private void WritePackInfo(long _Int64, PackList mSubBlockHeadersList) {
			if (mSubBlockHeadersList.L()) {
				return;
			}
			this.WriteByte(6);
			WriteNumber(_Int64);
			WriteNumber(mSubBlockHeadersList.v());
			this.WriteByte(9);
			for (int i = 0; i < mSubBlockHeadersList.v(); i++) {
				WriteNumber(mSubBlockHeadersList.K(i).Size);
			}
			this.WriteByte(0);
		}

		/// <summary>
		/// Variable-length form. The number of leading 1 bits in the first byte gives the number of
		/// extra bytes, the first byte's remaining bits hold the value's top part, and the extra
		/// bytes follow low byte first. 5 encodes as 05. For 200, the first byte gets 128 and then
		/// 200 &gt;&gt; 8 = 0, and C8 follows, giving 80 C8.
		/// </summary>
		private void WriteNumber(long _UInt64) {
			int firstByte = 0;
			int mask = 128;
			int extraBytes;
			for (extraBytes = 0; extraBytes < 8; extraBytes++) {
				if (_UInt64 < 1L << 7 * (extraBytes + 1)) {
					firstByte |= (int)(_UInt64 >> 8 * extraBytes) & 255;
					break;
				}
				firstByte |= mask;
				mask >>= 1;
			}
			this.WriteByte(firstByte);
			while (extraBytes > 0) {
				this.WriteByte((int)(_UInt64 & 255L));
				_UInt64 >>= 8;
				extraBytes--;
			}
		}

		/// <summary>
		/// Every header record is written through here to headerBuffer, never straight to the
		/// output. Only the low 8 bits of value are kept.
		/// </summary>
		private void WriteByte(int value) {
			headerBuffer.ww(value & 255);
		}

		private void WriteHeaderBytes(byte[] buffer, int index, int count) {
			headerBuffer.Yh(buffer, index, count);
		}
	}

	/// <summary>
	/// Thin front for ArchiveWriter3. The context's IsSolid, IsHeaderEncrypted and GetItemName(-1)
	/// become the writer's data-encryption flag, header-encryption flag and header password.
	/// </summary>
	internal sealed class ArchiveSession {
		private string baseDir = "";
		private IArchiveContext context;
		private ArchiveWriter3 writer;

		public ArchiveSession(FileAccessor archive, IArchiveContext opCallback, string szPassword) {
			context = opCallback;
			writer = new ArchiveWriter3(archive, opCallback, szPassword);
		}

		public ArchiveSession(ContentStream archive, IArchiveContext opCallback, string szPassword) {
			context = opCallback;
			writer = new ArchiveWriter3(archive, opCallback, szPassword);
		}

		public ArchiveSession(IArchiveContext opCallback, string szPassword) {
			context = opCallback;
			writer = new ArchiveWriter3(opCallback, szPassword);
		}

		public void Close() {
			writer.CloseStream();
		}

		public void WriteArchive() {
			writer.WriteHeaderBlock(context.IsSolid(), context.IsHeaderEncrypted(), context.GetItemName(-1));
		}

		public void Finish() {
			writer.CloseLists();
			writer.WriteStartHeader();
		}

		public FileTimeInfo AddFile(IArchiveContext opCallback, bool bDirectory, int operationIndex, string szArchiveFileName, int uiFileAttributes, ContentStream ifstream, long ullCreationTime, long ullSize) {
			return CreateItem(writer, baseDir, opCallback, bDirectory, operationIndex, szArchiveFileName, uiFileAttributes, ifstream, ullCreationTime, ullSize);
		}

		/// <summary>
		/// Strips one trailing slash or backslash from directory names. operationIndex is stored in
		/// Crc, and CoderSelector later passes it to the context's per-item queries. A non-negative
		/// ullCreationTime becomes Size. If Size is negative and content exists, it becomes
		/// long.MaxValue; for example, -1 with a stream gives that value. A ullSize of 0 leaves
		/// LastWriteTime at 0, which WriteTimes treats as undefined.
		/// </summary>
		public static FileTimeInfo CreateItem(ArchiveWriter3 s7z, string base_dir, IArchiveContext opCallback, bool bDirectory, int operationIndex, string szArchiveFileName, int uiFileAttributes, ContentStream ifstream, long ullCreationTime, long ullSize) {
			if (bDirectory) {
				if (szArchiveFileName.EndsWith("\\", System.StringComparison.Ordinal) || szArchiveFileName.EndsWith("/", System.StringComparison.Ordinal)) {
					szArchiveFileName = StringUtil2.pj(szArchiveFileName, 0, szArchiveFileName.Length - 1);
				}
			}
			FileTimeInfo item = new FileTimeInfo() {
				Crc = operationIndex,
				Name = szArchiveFileName,
				Attributes = uiFileAttributes,
				IsEmptyStream = true
			};
			if (ullCreationTime >= 0L) {
				item.Size = ullCreationTime;
			} else if (ifstream != null) {
				item.Size = ifstream.xI();
				if (item.Size > 0L) {
					item.Size = ullCreationTime;
				}
			} else {
				item.Size = 0L;
			}
			item.LastWriteTime = ((ullSize == 0L) ? 0L : DateConverter.m(ullSize));
			item.Content = ifstream;
			if (item.Size < 0L && item.Content != null) {
				item.Size = 9223372036854775807L;
			}
			item.IsDirectory = bDirectory;
			s7z.AddItem(item);
			return item;
		}
	}

	/// <summary>
	/// Store uses Hashtable.Add, which throws ArgumentException for a key already present. Load
	/// returns null for a missing key, and CoderSelector relies on that null.
	/// </summary>
	internal sealed class ByteArrayMap {
		private System.Collections.Hashtable entries = new System.Collections.Hashtable();

		public void Store(string key, byte[] data) {
			entries.Add(key, data);
		}

		public byte[] Load(string key) {
			if (entries.ContainsKey(key)) {
				return (byte[])entries[key];
			}
			return null;
		}
	}

	internal sealed class ArchiveUpdateCallback : ArchiveUpdateBase, IArchiveUpdater {
		private ZipArchive archive;
		private ContentStream outputStream;
		private FileHandle targetFile;
		private ByteArrayMap byteMap = new ByteArrayMap();
		/// <summary>
		/// Holds one bit per entry present at construction, all false until MarkAllForUpdate or
		/// SetUpdateFlag sets them.
		/// </summary>
		private BitVector updateFlags = new BitVector();

		public ArchiveUpdateCallback(ZipArchive adapter) {
			this.archive = adapter;
			for (int i = 0; i < adapter.GetEntries().Count; i++) {
				updateFlags.L(false);
			}
		}

		public void MarkAllForUpdate() {
			for (int i = 0; i < this.archive.GetEntries().Count; i++) {
				updateFlags.u(i, true);
			}
		}

		public void SetUpdateFlag(int index, bool value) {
			updateFlags.u(index, value);
		}

		public bool NeedsUpdate(int index) {
			return updateFlags.O(index);
		}

		/// <summary>
		/// Resets both archive totals to zero. Only entries with their update flag set add
		/// entry.PP() to the total kept through archive.i.
		/// </summary>
		public void ComputeOffsets() {
			this.archive.i(0L);
            archive.P(0L);
			for (int i = 0; i < this.archive.GetEntries().Count; i++) {
				ZipEntry entry = (ZipEntry) this.archive.GetEntries()[i];
				if (updateFlags.O(i)) {
					this.archive.i(this.archive.D() + entry.PP());
				}
			}
		}

		/// <summary>
		/// The skip state is passed to archive.D in a one-element array, so D can overturn it. If
		/// the final answer is skip, flagged entries advance the progress total by PP() and null is
		/// returned. Unflagged entries that proceed also advance. In test mode, only a missing
		/// directory is created when needed; nothing is opened. Otherwise the entry's target file
		/// is opened, unless archive.vv() holds.
		/// </summary>
		public ContentStream OpenItemStream(int index, bool testMode) {
			ZipEntry entry = (ZipEntry)this.archive.GetEntries()[index];
			bool skip = !updateFlags.O(index);
			bool[] skipResult = new bool[]{skip};
			this.archive.D(index, skipResult);
			if (skipResult[0]) {
				if (!skip) {
                    archive.P(this.archive.F() + entry.PP());
				}
				return null;
			}
			if (skip) {
                archive.P(this.archive.F() + entry.PP());
			}
			if (archive.IsTestMode()) {
				entry.X(this.archive.RV(entry.PK()));
			}
			if (testMode) {
				if (entry.PK().Length > 0 && this.archive.k) {
					string path = archive.GetBasePath() + entry.PK();
					if (!new FileHandle(path).C() && !new FileHandle(path).XC()) {
						this.archive.i(113, "Failed to create necessary directories.");
						return null;
					}
				}
			} else {
				if (this.archive.vv()) {
					return null;
				}
				this.targetFile = this.GetTargetFile(index);
				if (this.targetFile != null) {
					try {
						this.outputStream = new PathContentStream(this.targetFile);
						this.archive.WriteEntryData(index, null, 0, 0);
						return this.outputStream;
					} catch (System.IO.FileNotFoundException e) {
						throw new ArchiveException(e);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The base path is prefixed only for non-empty paths when archive.k is set. archive.v may
		/// replace the path in the holder, or return false, in which case the entry yields no file.
		/// </summary>
		private FileHandle GetTargetFile(int index) {
			string path = ((ZipEntry)this.archive.GetEntries()[index]).PK();
			if (!path.Equals("") && this.archive.k) {
				path = archive.GetBasePath() + path;
			}
			this.archive.QP(path);
			string[] pathHolder = new string[1];
			pathHolder[0] = path;
			try {
				if (!this.archive.v(pathHolder, index, false)) {
					return null;
				}
			} catch (System.IO.IOException e) {
				throw new ArchiveException(e);
			}
			path = pathHolder[0];
			return new FileHandle(path);
		}

		/// <summary>
		/// Advances progress by count when a file is open or archive.vv() holds. Flagged entries
		/// also get the data forwarded, or only an empty call. After archive.pr(0), an abort closes
		/// the open stream, calls J() on the target file and throws ZipAbortException.
		/// </summary>
		public void WriteData(int index, byte[] data, int start, int count) {
			if (this.archive != null) {
				if (this.outputStream != null || this.archive.vv()) {
                    archive.P(this.archive.F() + count);
				}
				if (updateFlags.O(index)) {
					if (this.archive.vv()) {
						this.archive.WriteEntryData(index, data, start, count);
					} else {
						this.archive.WriteEntryData(index, null, 0, 0);
					}
				}
				this.archive.pr(0);
				if (archive.J()) {
					if (this.outputStream != null) {
						try {
							this.outputStream.kE();
							this.outputStream.xo();
						} catch (System.IO.IOException e) {
							throw new ArchiveException(e);
						}
					}
					if (this.targetFile != null) {
						this.targetFile.J();
					}
					throw new ZipAbortException("User aborted.");
				}
			}
		}

		/// <summary>
		/// The stream is flushed and closed before the CRC check and the date update, so both act
		/// on the finished file. A stored CRC of 0 skips the check, and any other mismatch throws.
		/// A failure to set the date is reported through archive.G with 128 instead of being
		/// thrown. archive.Qz(index) runs in every case.
		/// </summary>
		public void FinishItem(int index, int crc) {
			if (this.outputStream != null) {
				try {
					this.outputStream.kE();
					this.outputStream.xo();
					this.outputStream = null;
				} catch (System.IO.IOException e) {
					throw new ArchiveException(e);
				}
			}
			ZipEntry entry = (ZipEntry)this.archive.GetEntries()[index];
			if (this.targetFile != null && !archive.J()) {
				int storedCrc = (int)(entry.y() & 4294967295L);
				if (storedCrc != 0 && storedCrc != crc) {
					throw new ArchiveException("The CRC check is incorrect.");
				}
				if (archive.v()) {
					try {
						long fileTime = entry.D();
						if (fileTime != 0L) {
							fileTime = DateConverter.m(fileTime);
							if (!this.targetFile.G(fileTime)) {
								this.archive.G("Unable to set file date.", 128, index, entry.PK());
							}
						}
					} catch (System.Exception) {
						this.archive.G("Unable to set file date.", 128, index, entry.PK());
					}
				}
				try {
					this.archive.P(this.targetFile, entry.i());
				} catch (System.IO.IOException e) {
					throw new ArchiveException(e);
				}
				this.targetFile = null;
			}
			this.archive.Qz(index);
		}

		/// <summary>
		/// Ignores index and always returns the archive comment.
		/// </summary>
		public string GetItemName(int index) {
			return this.archive.GetArchiveComment();
		}

		public void StoreBytes(string key, byte[] data) {
			byteMap.Store(key, data);
		}

		public byte[] LoadBytes(string key) {
			return byteMap.Load(key);
		}
	}

	internal sealed class StreamUpdateCallback : IArchiveContext, IArchiveUpdater {
		public StreamUpdateCallback(ZipArchive arc) {
			this.archive = arc;
		}

		/// <summary>
		/// Gives the entry's cached value unless it is -1 or the index is out of range, falling
		/// back to the archive default. CoderSelector uses this number to pick the coder.
		/// </summary>
		public int GetCoderIndex(int index) {
			if (index >= 0 && index < this.archive.GetEntries().Count) {
				int cachedIndex = ((ZipEntry)this.archive.GetEntries()[index]).GetCachedIndex();
				if (cachedIndex != -1) {
					return cachedIndex;
				}
			}
			return this.archive.GetDefaultCompression();
		}

		/// <summary>
		/// Only entry levels 1 to 5 are used as they are; anything else, or a missing entry, falls
		/// back to archive.vL().
		/// </summary>
		public int GetDictionarySize(int index) {
			if (index >= 0 && index < this.archive.GetEntries().Count) {
				ZipEntry entry = (ZipEntry) this.archive.GetEntries()[index];
				if (entry != null) {
					int level = entry.W();
					if (level > 0 && level <= 5) {
						return level;
					}
				}
			}
			return this.archive.vL();
		}

		public bool UseExeFilter() {
			return this.archive.GetEnableFilter();
		}

		/// <summary>
		/// ArchiveSession passes this as bEncryptData, which makes the header packed once there is
		/// more than one item.
		/// </summary>
		public bool IsSolid() {
			return this.archive.GetCompressHeaders();
		}

		public bool IsHeaderEncrypted() {
			return this.archive.GetEncryptHeaders();
		}

		/// <summary>
		/// Called for every byte block the writer emits with CRC updating. The data goes to
		/// archive.WriteData when archive.vv() holds; otherwise an empty call is made. Each call is
		/// followed by an abort check that throws ZipAbortException.
		/// </summary>
		public void ProcessBytes(byte[] data, int start, int count) {
			if (this.archive != null) {
				if (this.archive.vv()) {
					this.archive.WriteData(data, start, count);
				} else {
					this.archive.WriteData(null, 0, 0);
				}
				this.archive.pr(0);
				if (archive.J()) {
					throw new ZipAbortException("User aborted.");
				}
			}
		}

		/// <summary>
		/// Checks for abort before adding count to the progress total, so skipped bytes still count
		/// toward progress.
		/// </summary>
		public void SkipBytes(byte[] buffer, int start, int count) {
			if (this.archive != null) {
				if (archive.J()) {
					throw new ZipAbortException("User aborted.");
				}
                archive.P(this.archive.F() + count);
			}
		}

		public ContentStream GetStream(int index) {
			if (this.archive != null) {
				return this.archive.OpenEntryStream(index);
			}
			return null;
		}

		public bool HasItemName(int index) {
			string name = GetItemName(index);
			return name != null && name.Length > 0;
		}

		/// <summary>
		/// Uses the entry's own value when non-empty and otherwise the archive comment. Index -1,
		/// as passed by ArchiveSession.WriteArchive, always reaches the comment.
		/// </summary>
		public string GetItemName(int index) {
			if (index >= 0 && index < this.archive.GetEntries().Count) {
				ZipEntry entry = (ZipEntry) this.archive.GetEntries()[index];
				if (entry != null) {
					string name = entry.Ph();
					if (name != null && name.Length > 0) {
						return name;
					}
				}
			}
			return this.archive.GetArchiveComment();
		}

		public void StoreBytes(string key, byte[] data) {
			byteMap.Store(key, data);
		}

		public byte[] LoadBytes(string key) {
			return byteMap.Load(key);
		}

		private ZipArchive archive;

		private ByteArrayMap byteMap = new ByteArrayMap();
	}

	internal sealed class CoderSelector {
		/// <summary>
		/// file.Crc carries the operation index that CreateItem stored. Methods 1 to 5 pick fixed
		/// coders, and any other value except 6 gets LZMA with the context's level. A name that
		/// IsExecutable accepts also gets a FilterCoder with coderId. A non-empty item name adds
		/// AES last and sets HasAttributes. The AES bytes are stored under that name the first
		/// time, and later items with the same name pass the stored bytes to SetPassword.
		/// </summary>
		public static void SetupCoders(FileTimeInfo file, IArchiveContext opCallback, Folder subBlock) {
			int method = opCallback.GetCoderIndex(file.Crc);
			Coder coder = null;
			switch (method) {
				case 1:
					coder = new Bzip2Coder(true);
					break;
				case 2:
					coder = new FilterCoder(true, 3L);
					break;
				case 3:
					coder = new CopyCoder();
					break;
				case 4:
					coder = new DeflateCoder(true);
					break;
				case 5:
					Lzma2Encoder lzma2 = new Lzma2Encoder();
					lzma2.SetLevel(opCallback.GetDictionarySize(file.Crc));
					coder = lzma2;
					break;
				case 6:
					break;
				default:
					var lzma = new LzmaEncoder();
					lzma.SetLevel(opCallback.GetDictionarySize(file.Crc));
					coder = lzma;
					break;
			}
			subBlock.Coders.L(coder);
			if (opCallback.UseExeFilter() && CoderSelector.IsExecutable(file)) {
				long coderId = 50528515L;
				var property = new FilterCoder(true, coderId);
				subBlock.Coders.B(property, 0);
			}
			if (opCallback.HasItemName(file.Crc)) {
				string text = opCallback.GetItemName(file.Crc);
				if (text != null && text.Length > 0) {
					var aes = new AesCoder(true);
					aes.SetDescription(text);
					subBlock.Coders.L(aes);
					file.HasAttributes = true;
					byte[] cached = opCallback.LoadBytes(text);
					if (cached != null && cached.Length != 0) {
						aes.SetPassword(cached);
					} else {
						try {
							aes.GetNumStreams();
						} catch (System.Security.Cryptography.CryptographicException e) {
							throw new ArchiveException(e);
						}
						opCallback.StoreBytes(text, aes.ValidateOutputs());
					}
				}
			}
		}

		/// <summary>
		/// Compares in lowercase under the invariant culture, so "Setup.EXE" matches just as
		/// "setup.exe" does.
		/// </summary>
		private static bool IsExecutable(FileTimeInfo mFile) {
			string text = mFile.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			return text.EndsWith(".exe", System.StringComparison.Ordinal) || text.EndsWith(".dll", System.StringComparison.Ordinal) || text.EndsWith(".ocx", System.StringComparison.Ordinal) || text.EndsWith(".sfx", System.StringComparison.Ordinal) || text.EndsWith(".sys", System.StringComparison.Ordinal);
		}
	}

	/// <summary>
	/// The default describes one input and one output, methodId 196865 with the name "LZMA", and
	/// properties from ConnectionContext.h. Create changes only the id and name. WriteFolder writes
	/// stream counts only for non-simple descriptors.
	/// </summary>
	internal sealed class CoderInfo {
		internal string methodName;
		internal int numInStreams;
		internal int numOutStreams;
		internal long methodId;
		internal byte[] properties;

		internal CoderInfo() {
			this.methodName = "LZMA";
			this.numInStreams = 1;
			this.numOutStreams = 1;
			this.methodId = 196865L;
			this.properties = ConnectionContext.h;
		}

		internal bool IsSimple() {
			return this.numInStreams == 1 && this.numOutStreams == 1;
		}

		public static CoderInfo Create(long id) {
			return new CoderInfo {
				methodId = id,
				methodName = MethodNameLookup.GetMethodName(id)
			};
		}
	}

	/// <summary>
	/// SetInfo sizes the input and output stream lists from the descriptor's counts, so a coder's
	/// stream slots always follow its CoderInfo.
	/// </summary>
	internal abstract class Coder {
		protected internal string description;

		protected internal StreamList inStreams = new StreamList();
		protected internal FolderList outStreams = new FolderList();
		private CoderInfo info;

		protected internal Coder(CoderInfo info) {
			this.SetInfo(info);
		}

		protected internal Coder(long id) {
			CoderInfo coderInfo = CoderInfo.Create(id);
			if (coderInfo == null) {
				throw new ArchiveException("Not supported coder id:" + id);
			}
			this.SetInfo(coderInfo);
		}

		public void SetInfo(CoderInfo info) {
			this.info = info;
            outStreams.K(info.numOutStreams);
			this.inStreams.K(info.numInStreams);
		}

		public CoderInfo GetInfo() {
			return this.info;
		}

		public virtual void SetInStream(int index, IInputStream stream) {
			this.inStreams.u(index, stream);
		}

		public virtual void SetOutStream(int index, IOutputStream stream) {
			this.outStreams.u(index, stream);
		}

		public IOutputStream GetOutStream(int index) {
			return this.outStreams.GetFolderAt(index);
		}

		public IInputStream GetInStream(int index) {
			return this.inStreams.GetStreamAt(index);
		}

		/// <summary>
		/// Fails only for outputs with a positive expected length that received fewer bytes. An
		/// output whose expected length is 0 or negative is never checked.
		/// </summary>
		public void ValidateOutputs() {
			for (int i = 0; i < this.outStreams.v(); i++) {
				IOutputStream output = this.outStreams.GetFolderAt(i);
				long expected = output.GetLength();
				if (expected > 0L && output.GetWrittenCount() < expected) {
					throw new ArchiveException("Code error");
				}
			}
		}

		public abstract void Code();

		public virtual byte[] GetProperties() {
			return new byte[0];
		}

		public virtual void SetProperties(byte[] properties) {
		}

		public virtual bool IsFilter() {
			return false;
		}

		public virtual void SetDescription(string szPassword) {
			this.description = szPassword;
		}

		public int GetNumStreams() {
			if (this.outStreams != null) {
				return this.outStreams.v();
			}
			return 1;
		}

		/// <summary>
		/// Maps a method id to an encoder or decoder and applies the stored properties. Id 197633
		/// and any id not listed leave the result null.
		/// </summary>
		public static Coder CreateCoder(CoderInfo properties, bool bEncoder) {
			Coder coder = null;
			if (196865L == properties.methodId) {
				if (bEncoder) {
					coder = new LzmaEncoder();
				} else {
					coder = new LzmaDecoder();
				}
			} else if (33L == properties.methodId) {
				if (bEncoder) {
					coder = new Lzma2Encoder();
				} else {
					coder = new Lzma2Decoder();
				}
			} else if (197633L != properties.methodId) {
				if (50528515L == properties.methodId) {
					coder = new FilterCoder(bEncoder, properties);
				} else if (3L == properties.methodId) {
					coder = new FilterCoder(bEncoder, properties);
				} else if (262658L == properties.methodId) {
					coder = new Bzip2Coder(bEncoder);
				} else if (0L == properties.methodId) {
					coder = new CopyCoder();
				} else if (262408L == properties.methodId) {
					coder = new DeflateCoder(bEncoder);
				} else if (116459265L == properties.methodId) {
					coder = new AesCoder(bEncoder);
				} else {
					return null;
				}
			}
			if (coder != null) {
				coder.SetProperties(properties.properties);
			}
			return coder;
		}
	}

	/// <summary>
	/// Code reads the lengths from the generic streams but decodes between the ContentStreams
	/// cached by the two setters, so both must run before Code. Properties are applied only when
	/// non-empty.
	/// </summary>
	internal sealed class LzmaDecoder : Coder {
		private byte[] coderProperties;
		private ContentStream inStream;
		private ContentStream outStream;

		public LzmaDecoder() : base(196865L) {
		}

		public override void Code() {
			long inSize = GetInStream(0).GetLength();
			long outSize = GetOutStream(0).GetLength();
			try {
				var decoder = new LzmaDecoderCore();
				if (this.coderProperties != null && this.coderProperties.Length != 0) {
					decoder.hQ(this.coderProperties);
				}
				decoder.YN(this.inStream, this.outStream, inSize, outSize, null);
			} catch (System.IO.IOException e) {
				throw new ArchiveException(e);
			}
		}

		public override void SetProperties(byte[] properties) {
			this.coderProperties = properties;
		}

		public override void SetInStream(int index, IInputStream stream) {
			base.SetInStream(index, stream);
			this.inStream = stream.AsReadStream();
		}

		public override void SetOutStream(int index, IOutputStream stream) {
			base.SetOutStream(index, stream);
			this.outStream = stream.AsWriteStream();
		}
	}

	/// <summary>
	/// Properties exist only after Code has run. Until then, GetProperties returns an empty array,
	/// which is why WriteFolder reads them after packing. An output length of 0 is passed to the
	/// encoder as -1.
	/// </summary>
	internal sealed class LzmaEncoder : Coder {
		private int level = 1;
		private byte[] encodedProperties;
		private ContentStream inStream;
		private ContentStream outStream;

		public LzmaEncoder() : base(196865L) {
		}

		public override byte[] GetProperties() {
			if (this.encodedProperties != null) {
				return this.encodedProperties;
			}
			return new byte[0];
		}

		public void SetLevel(int num) {
			this.level = num;
		}

		public override void SetInStream(int index, IInputStream stream) {
			base.SetInStream(index, stream);
			this.inStream = stream.AsReadStream();
		}

		public override void SetOutStream(int index, IOutputStream stream) {
			base.SetOutStream(index, stream);
			this.outStream = stream.AsWriteStream();
		}

		public override void Code() {
			long inSize = GetInStream(0).GetLength();
			long outSize = GetOutStream(0).GetLength();
			if (outSize == 0L) {
				outSize = -1L;
			}
			try {
				var encoder = new LzmaEncoderCore();
				SetCoderProperties(encoder);
				encoder.YN(this.inStream, this.outStream, inSize, outSize, null);
				try {
					var propsBuffer = new MemoryBuffer2();
					encoder.hc(propsBuffer);
					this.encodedProperties = propsBuffer.u();
				} catch (System.IO.IOException e) {
					throw new ArchiveException(e);
				}
			} catch (System.IO.IOException e) {
				throw new ArchiveException(e);
			}
		}

		/// <summary>
		/// Level 1 or below uses a 256 KiB dictionary, 2 uses 1 MiB, 3 uses 16 MiB, 4 uses 32 MiB
		/// and anything higher 64 MiB. Levels 4 and up also raise the fast-byte count from 32 to
		/// 64, so the starting 131072 is always replaced.
		/// </summary>
		private void SetCoderProperties(LzmaEncoderCore _CoderProperties) {
			int dictionarySize = 131072;
			int numFastBytes = 32;
			if (this.level <= 1) {
				dictionarySize = 262144;
			} else if (this.level == 2) {
				dictionarySize = 1048576;
			} else if (this.level == 3) {
				dictionarySize = 16777216;
			} else if (this.level == 4) {
				dictionarySize = 33554432;
				numFastBytes = 64;
			} else {
				dictionarySize = 67108864;
				numFastBytes = 64;
			}
			_CoderProperties.xl(new PropId[]
			{
				PropId.DictionarySize,
				PropId.NumFastBytes
			}, new object[]{dictionarySize, numFastBytes});
		}
	}
}
