/*
 * Reads ZIP-format archives and moves entry bytes through streams. ArchiveReader2 finds the end
 * record, loads every central-directory header into an EntryHeader array, and OpenEntry checks the
 * entry's local header before stacking a StreamSlice, an optional decryptor and a decompressor
 * chosen by method. DecryptionStream runs the traditional password scheme through CryptoKeys.
 * WindowStream reads a bounded range of an ArchiveStream. ChunkedWriteStream splits one continuous
 * write across a folder's files, ChainedReadStream joins them back into one read and records their
 * CRCs, and BufferedOutputStream gathers writes into 4096-byte blocks before handing them on.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
    /// <summary>
    /// Read-only view of the range offset..offset+length of an ArchiveStream. Position and Seek
    /// work in absolute source offsets, while Length and GetLength report only the window size.
    /// </summary>
    internal sealed class WindowStream : ContentStream, IInputStream
    {
        internal ArchiveStream source;

        /// <summary>
        /// Absolute offset in the source, not relative to start; it always begins equal to start.
        /// </summary>
        internal long cursor;

        internal long end;

        internal long start;

        /// <summary>
        /// While false, every Read first passes cursor to source.u; SetSourceSynced lets the caller
        /// turn that step off.
        /// </summary>
        internal bool sourceSynced;

        /// <summary>
        /// With offset 100 and length 50, start and cursor are 100 and end is 150. The IOException
        /// from the first source.u call is rethrown wrapped in an ArchiveException.
        /// </summary>
        public WindowStream(ArchiveStream archive, long offset, long length)
        {
            source = archive;
            start = offset;
            cursor = offset;
            end = offset + length;
            sourceSynced = false;
            try
            {
                archive.u(cursor);
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
        }

        public void SetSourceSynced(bool synced)
        {
            sourceSynced = synced;
        }

        /// <summary>
        /// Clamps count to the bytes left in the window. For example, with cursor 140, end 150 and
        /// count 64, only 10 are requested. When nothing is left it returns -1, not 0, so callers
        /// must test for a negative result.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count > end - cursor)
            {
                count = (int)(end - cursor);
                if (count == 0)
                {
                    return -1;
                }
            }

            try
            {
                if (!sourceSynced)
                {
                    source.u(cursor);
                }

                int read = source.G(buffer, offset, count);
                // cursor moves only on a positive result, so an empty or failed read leaves the
                // window where it was.
                if (read > 0)
                {
                    cursor += read;
                }

                return read;
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
        }

        /// <summary>
        /// Bytes consumed from the window so far, measured from start.
        /// </summary>
        public long GetWrittenCount()
        {
            return cursor - start;
        }

        /// <summary>
        /// Does nothing, so the shared ArchiveStream stays open for other users of source.
        /// </summary>
        public void Close()
        {
        }

        public long GetLength()
        {
            return end - start;
        }

        public ContentStream AsReadStream()
        {
            return (ContentStream)(Stream)this;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override void Flush()
        {
        }

        public override long Length => end - start;

        public override long Position
        {
            get => cursor;

            set => cursor = value;
        }

        /// <summary>
        /// Begin takes offset as an absolute source position rather than start + offset; End counts
        /// from end, so Seek(-10, End) with end 150 gives 140. No bound is enforced, and an unknown
        /// origin leaves cursor unchanged.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    cursor = offset;
                    break;
                case SeekOrigin.Current:
                    cursor += offset;
                    break;
                case SeekOrigin.End:
                    cursor = end + offset;
                    break;
            }

            return cursor;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }

    /// <summary>
    /// Takes one continuous stream of bytes and hands them out to the folder's files in FileIndices
    /// order. Each file receives exactly its table Size, followed by a FinishItem call that carries
    /// the CRC of those bytes.
    /// </summary>
    internal sealed class ChunkedWriteStream : ContentStream, IOutputStream
    {
        private ArchiveUpdateBase updater;

        private Folder folder;

        private EntryTable entryTable;

        /// <summary>
        /// Only SetReportedLength sets this; Write never touches it, and Length returns it.
        /// </summary>
        private long declaredLength;

        /// <summary>
        /// Counts positions along folder.FileIndices. The number passed to entryTable.H and to the
        /// updater is FileIndices.P(fileIndex), not fileIndex itself.
        /// </summary>
        private int fileIndex;

        /// <summary>
        /// entryWritten restarts at zero for each file, while totalWritten runs across all files
        /// and backs Position.
        /// </summary>
        private long entryWritten;

        private long totalWritten;

        private bool entryOpen;

        private long entrySize;

        private ContentStream entryStream;

        private Crc32 crc = new Crc32();

        public ChunkedWriteStream(Folder sourceFolder, EntryTable table, ArchiveUpdateBase archiveUpdater)
        {
            updater = archiveUpdater;
            folder = sourceFolder;
            entryTable = table;
        }

        /// <summary>
        /// Each pass writes min(count, bytes left in the open file). With sizes 10 and 5, a 12-byte
        /// Write sends 10 bytes to the first file and closes it, then opens the second file and
        /// sends it 2 bytes; its other 3 must come from a later Write. Once every file is filled,
        /// any extra bytes are dropped without error.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            int position = offset;
            while (count != 0)
            {
                if (fileIndex >= folder.FileIndices.v())
                {
                    return;
                }

                if (entryOpen)
                {
                    long remaining = entrySize - entryWritten;
                    long chunk = (count < remaining) ? count : remaining;
                    // OpenItemStream may return null. The chunk is then still counted, added to
                    // the CRC and passed to WriteData.
                    if (entryStream != null)
                    {
                        try
                        {
                            entryStream.Yh(buffer, position, (int)chunk);
                        }
                        catch (IOException e)
                        {
                            throw new ArchiveException(e);
                        }
                    }

                    // The CRC covers exactly the bytes of the current file, so CloseEntry can
                    // report it.
                    crc.i(buffer, (uint)position, (uint)(int)chunk);
                    int entryIndex = folder.FileIndices.P(fileIndex);
                    updater.WriteData(entryIndex, buffer, position, (int)chunk);
                    position += (int)chunk;
                    entryWritten += chunk;
                    totalWritten += chunk;
                    remaining -= chunk;
                    count -= (int)chunk;
                    // Closing and then skipping zero-size files right away means they are finished
                    // even if no further Write arrives.
                    if (remaining == 0L)
                    {
                        CloseEntry();
                        SkipEmptyEntries();
                    }
                }
                else
                {
                    // If SkipEmptyEntries used up the last files, OpenNextEntry returns without
                    // setting entryOpen, and the next pass exits at the bound check.
                    SkipEmptyEntries();
                    OpenNextEntry();
                }
            }
        }

        /// <summary>
        /// Resets the per-file counter before the bound check. When the folder is exhausted,
        /// entryOpen stays false, so Write takes the bound-check exit on its next pass.
        /// </summary>
        private void OpenNextEntry()
        {
            entryWritten = 0L;
            crc.i();
            if (fileIndex >= folder.FileIndices.v())
            {
                return;
            }

            int entryIndex = folder.FileIndices.P(fileIndex);
            FileTimeInfo info = entryTable.H(entryIndex);
            entrySize = info.Size;
            entryStream = updater.OpenItemStream(entryIndex, info.IsDirectory);
            entryOpen = true;
        }

        /// <summary>
        /// Requires fileIndex to be in range, since it looks up FileIndices.P(fileIndex). The CRC
        /// is cast to int for FinishItem, and fileIndex advances so the next open moves to the
        /// following file.
        /// </summary>
        private void CloseEntry()
        {
            int entryIndex = folder.FileIndices.P(fileIndex);
            updater.FinishItem(entryIndex, (int)crc.q());
            entryStream = null;
            fileIndex++;
            entryWritten = 0L;
            entrySize = 0L;
            entryOpen = false;
        }

        /// <summary>
        /// Opens and closes every run of consecutive zero-size files. The updater then sees
        /// OpenItemStream and FinishItem for each of them with no WriteData. The loop stops at the
        /// first file with a nonzero Size or at the end of the folder.
        /// </summary>
        private void SkipEmptyEntries()
        {
            while (fileIndex < folder.FileIndices.v())
            {
                int entryIndex = folder.FileIndices.P(fileIndex);
                if (entryTable.H(entryIndex).Size != 0)
                {
                    break;
                }

                OpenNextEntry();
                CloseEntry();
            }
        }

        /// <summary>
        /// Rewinds the per-file state to the first file, but totalWritten and declaredLength keep
        /// their values. An IOException from Dispose is rethrown as an ArchiveException.
        /// </summary>
        public void Close()
        {
            try
            {
                Dispose();
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }

            entryStream = null;
            fileIndex = 0;
            entryWritten = 0L;
            entrySize = 0L;
            entryOpen = false;
        }

        public long GetLength()
        {
            return declaredLength;
        }

        public void SetReportedLength(long length)
        {
            declaredLength = length;
        }

        public ContentStream AsWriteStream()
        {
            return (ContentStream)(Stream)this;
        }

        /// <summary>
        /// Always 0. The real per-file CRCs go to updater.FinishItem instead.
        /// </summary>
        public int GetChecksum()
        {
            return 0;
        }

        public long GetWrittenCount()
        {
            return totalWritten;
        }

        public override void Flush()
        {
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => GetLength();

        public override long Position
        {
            get => GetWrittenCount();

            // The setter ignores the value; the position depends only on bytes written.
            set
            {
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }

    /// <summary>
    /// Presents the folder's files as one read stream in FileIndices order. As each file closes,
    /// its measured CRC and byte count are written back into that file's FileTimeInfo.
    /// </summary>
    internal sealed class ChainedReadStream : ContentStream, IInputStream, IEntryLookup
    {
        private Folder folder;

        private EntryTable entryTable;

        private IArchiveContext context;

        private long totalRead;

        /// <summary>
        /// Sum of entryRead over the files closed so far, so Length grows as reading goes on rather
        /// than being known up front.
        /// </summary>
        private long declaredTotal;

        private ContentStream currentStream;

        private bool streamOpen;

        private int fileIndex;

        private long entryRead;

        private long entrySize;

        private byte[] singleByte = new byte[1];

        private Crc32 crc = new Crc32();

        public ChainedReadStream(Folder sourceFolder, EntryTable table, IArchiveContext archiveContext)
        {
            context = archiveContext;
            folder = sourceFolder;
            entryTable = table;
        }

        /// <summary>
        /// Returns the bytes of at most one file per call. It opens files until one yields a
        /// stream, reads min(count, entrySize - entryRead), and returns after the first positive
        /// read. For example, size 100 with 60 already read and count 64 requests 40; reaching 100
        /// closes the file before 40 is returned. It returns 0 when every file is done.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int result = 0;
            while (count > 0)
            {
                if (fileIndex >= folder.FileIndices.v())
                {
                    break;
                }

                if (streamOpen)
                {
                    // streamOpen is only set together with a non-null stream, so this guard only
                    // stops the loop.
                    if (currentStream == null)
                    {
                        break;
                    }

                    int read = 0;
                    long toRead = entrySize - entryRead;
                    if (toRead > count)
                    {
                        toRead = count;
                    }

                    try
                    {
                        read = currentStream.Yr(buffer, offset, (int)toRead);
                        if (read > 0)
                        {
                            crc.i(buffer, (uint)offset, (uint)read);
                            entryRead += read;
                            totalRead += read;
                        }
                    }
                    catch (IOException e)
                    {
                        throw new ArchiveException(e);
                    }

                    // A stream that ends early (read <= 0) closes its file too, and the loop then
                    // goes on to the next file instead of ending the whole stream.
                    if (read <= 0 || entryRead >= entrySize)
                    {
                        CloseCurrentEntry();
                    }

                    if (read > 0)
                    {
                        result = read;
                        // Only the bytes being returned to the caller are passed to
                        // context.SkipBytes.
                        context.SkipBytes(buffer, offset, result);
                        break;
                    }
                }
                else
                {
                    this.OpenNextEntry();
                }
            }

            return result;
        }

        /// <summary>
        /// Always advances fileIndex and adds entryRead to declaredTotal, even when no stream is
        /// open. The CRC is stored in info.ItemIndex with HasCrc set, and Size is replaced by the
        /// count actually read, which can be smaller than the declared size.
        /// </summary>
        private void CloseCurrentEntry()
        {
            declaredTotal += entryRead;
            if (currentStream != null)
            {
                try
                {
                    streamOpen = false;
                    currentStream.xo();
                    currentStream = null;
                    if (fileIndex >= 0 && fileIndex < folder.FileIndices.v())
                    {
                        FileTimeInfo info = entryTable.H(folder.FileIndices.P(fileIndex));
                        info.ItemIndex = (int)crc.q();
                        info.HasCrc = true;
                        info.Size = entryRead;
                    }
                }
                catch (IOException e)
                {
                    throw new ArchiveException(e);
                }
            }

            fileIndex++;
            entrySize = 0L;
            entryRead = 0L;
        }

        public long GetWrittenCount()
        {
            return totalRead;
        }

        public long GetLength()
        {
            return declaredTotal;
        }

        public ContentStream AsReadStream()
        {
            return (ContentStream)(Stream)this;
        }

        /// <summary>
        /// Calls CloseCurrentEntry, so a half-read file still has its partial CRC and size
        /// recorded.
        /// </summary>
        public void Close()
        {
            CloseCurrentEntry();
        }

        /// <summary>
        /// Prefers the file's own Content stream and otherwise asks context.GetStream with the
        /// stored Crc. Files with neither are skipped by bumping fileIndex without
        /// CloseCurrentEntry, so their FileTimeInfo is left untouched. If nothing remains,
        /// streamOpen stays false and Read stops at its bound check.
        /// </summary>
        private void OpenNextEntry()
        {
            crc.i();
            entryRead = 0L;
            entrySize = 0L;
            while (fileIndex < folder.FileIndices.v())
            {
                FileTimeInfo info = entryTable.H(folder.FileIndices.P(fileIndex));
                if (info.Content != null)
                {
                    currentStream = info.Content;
                }
                else
                {
                    currentStream = context.GetStream(info.Crc);
                }

                if (currentStream != null)
                {
                    streamOpen = true;
                    entrySize = info.Size;
                    break;
                }

                fileIndex++;
            }
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override void Flush()
        {
        }

        public override long Length => GetLength();

        public override long Position
        {
            get => GetWrittenCount();

            set
            {
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }

        /// <summary>
        /// index is an entry-table index, not a folder position. It is checked against
        /// entryTable.v() before the lookup.
        /// </summary>
        public long GetEntrySize(int index)
        {
            if (index < 0 || index >= entryTable.v())
            {
                throw new ArchiveException("Index out of range");
            }

            return entryTable.H(index).Size;
        }
    }

    /// <summary>
    /// Collects writes in a 4096-byte buffer. Each Flush sends the buffered bytes to either the
    /// wrapped ContentStream or the FileAccessor, depending on the constructor used, then adds them
    /// to the CRC and passes them to context.ProcessBytes.
    /// </summary>
    internal sealed class BufferedOutputStream : ContentStream, IOutputStream
    {
        private bool wrapsStream;

        private FileAccessor fileAccessor;

        private ContentStream targetStream;

        private long declaredLength;

        /// <summary>
        /// Counts every byte accepted, including those still waiting in the buffer, so it can run
        /// ahead of what the destination has received.
        /// </summary>
        private long writtenCount;

        private IArchiveContext context;

        private int bufferCount;

        private Crc32 crc = new Crc32();

        private byte[] singleByte = new byte[1];

        private byte[] buffer = new byte[4096];

        public BufferedOutputStream(FileAccessor accessor, IArchiveContext archiveContext)
        {
            fileAccessor = accessor;
            wrapsStream = false;
            context = archiveContext;
        }

        public BufferedOutputStream(ContentStream target, IArchiveContext archiveContext)
        {
            targetStream = target;
            wrapsStream = true;
            context = archiveContext;
        }

        public long GetLength()
        {
            return declaredLength;
        }

        public void SetReportedLength(long length)
        {
            declaredLength = length;
        }

        public ContentStream AsWriteStream()
        {
            return (ContentStream)(Stream)this;
        }

        /// <summary>
        /// Covers only flushed bytes, so call Flush or Close first to include the buffered tail.
        /// </summary>
        public int GetChecksum()
        {
            return (int)crc.q();
        }

        public long GetWrittenCount()
        {
            return writtenCount;
        }

        /// <summary>
        /// Flushes only when the buffer is already full at the next write, not at the moment it
        /// fills. After exactly 4096 bytes, nothing has been sent until another write or Close.
        /// </summary>
        public void WriteBufferedByte(int value)
        {
            writtenCount++;
            if (bufferCount >= 4096)
            {
                Flush();
            }

            buffer[bufferCount] = (byte)(value & 0xFF);
            bufferCount++;
        }

        /// <summary>
        /// Copies in pieces that fit the free space. With bufferCount 4000 and count 300, 96 bytes
        /// fill the buffer, the next pass flushes, and the remaining 204 start a fresh buffer.
        /// </summary>
        public override void Write(byte[] data, int offset, int count)
        {
            writtenCount += count;
            int position = offset;
            while (count > 0)
            {
                if (bufferCount >= 4096)
                {
                    Flush();
                }

                int free = 4096 - bufferCount;
                int chunk = (free < count) ? free : count;
                for (int i = 0; i < chunk; i++)
                {
                    buffer[bufferCount + i] = data[position + i];
                }

                position += chunk;
                bufferCount += chunk;
                count -= chunk;
            }
        }

        public override void WriteByte(byte value)
        {
            WriteBufferedByte(value);
        }

        /// <summary>
        /// Only flushes; the target stream or accessor is left open.
        /// </summary>
        public void Close()
        {
            Flush();
        }

        /// <summary>
        /// The CRC and context see the same bytes whichever destination is used. When wrapsStream
        /// is set but targetStream is null, the bytes reach no destination yet still enter the CRC.
        /// bufferCount resets only after success, so a failed flush keeps its data.
        /// </summary>
        public override void Flush()
        {
            try
            {
                if (wrapsStream)
                {
                    if (targetStream != null)
                    {
                        targetStream.Yh(buffer, 0, bufferCount);
                    }
                }
                else
                {
                    fileAccessor.e(buffer, 0, bufferCount);
                }

                crc.i(buffer, 0u, (uint)bufferCount);
                if (context != null)
                {
                    context.ProcessBytes(buffer, 0, bufferCount);
                }

                bufferCount = 0;
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => GetLength();

        public override long Position
        {
            get => GetWrittenCount();

            set
            {
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("no need to implement");
        }

        public override int Read(byte[] data, int offset, int count)
        {
            throw new NotSupportedException("no need to implement");
        }
    }

    /// <summary>
    /// Three-key state of the traditional ZIP password scheme. It is seeded with fixed values and
    /// the password bytes, and afterwards each plaintext byte advances it.
    /// </summary>
    internal sealed class CryptoKeys
    {
        private uint key0;

        private uint key1;

        private uint key2;

        /// <summary>
        /// Leaves all keys zero; ResetKeys must be called before use.
        /// </summary>
        public CryptoKeys()
        {
        }

        public CryptoKeys(byte[] password)
        {
            ResetKeys(password);
        }

        /// <summary>
        /// The same password always produces the same state, since the fixed seeds are mixed with
        /// its bytes in order.
        /// </summary>
        public void ResetKeys(byte[] password)
        {
            key0 = 305419896u;
            key1 = 591751049u;
            key2 = 878082192u;
            UpdateKeysWithBytes(password);
        }

        /// <summary>
        /// Reads only the low 16 bits of key2 and changes nothing, so it may be called several
        /// times per byte. With those bits zero, temp is 2, 2 * 3 = 6, and 6 &gt;&gt; 8 gives 0.
        /// </summary>
        public byte GetDecryptByte()
        {
            uint temp = (key2 & 0xFFFF) | 2u;
            return (byte)((temp * (temp ^ 1)) >> 8);
        }

        /// <summary>
        /// key1 takes only the low byte of key0, and key2 takes only the top byte of key1. The uint
        /// multiply wraps modulo 2^32 in the default unchecked context.
        /// </summary>
        public void UpdateKeys(byte value)
        {
            key0 = ChecksumAccumulator.G(key0, value);
            key1 += key0 & 0xFF;
            key1 = key1 * 134775813 + 1;
            key2 = ChecksumAccumulator.G(key2, (byte)(key1 >> 24));
        }

        public void UpdateKeysWithBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                UpdateKeys(data[i]);
            }
        }
    }

    /// <summary>
    /// Metadata for one archive entry, filled from a central-directory header or set for writing.
    /// It also works out the header method number, whether ZIP64 is needed, and the DOS time.
    /// </summary>
    internal sealed class EntryHeader
    {
        private string fileName;

        private int aesStrength;

        private int externalAttributes;

        /// <summary>
        /// 0 means none or the traditional scheme, 1 means strong encryption (from
        /// ParseStrongEncryptionExtra), and 2 means AES.
        /// </summary>
        private int encryptionKind;

        private int internalFlags;

        private bool isDirectory;

        private bool encrypted;

        private bool utf8;

        private bool dataDescriptor;

        private long modifiedTicks;

        private int dosTime;

        private bool zip64;

        private string encodingName = "";

        private string textValue = "";

        private int compressionMethod = 8;

        private int versionMadeBy = 4;

        /// <summary>
        /// -1 marks crc32, both sizes and generalPurposeFlags as not yet set.
        /// </summary>
        private long crc32 = -1L;

        private long uncompressedSize = -1L;

        private long compressedSize = -1L;

        private int generalPurposeFlags = -1;

        private int versionNeeded = 20;

        private byte[] localExtraData = new byte[0];

        private byte[] extraDataBytes;

        private string comment = "";

        /// <summary>
        /// Public field. Only SetLocalHeaderOffset turns on zip64 for large values; assigning the
        /// field directly does not.
        /// </summary>
        public long LocalHeaderOffset = -1L;

        private int aesVersion;

        private int entryIndex = -1;

        private byte[] encodedName = BufferDefaults.K;

        public EntryHeader()
        {
        }

        public EntryHeader(string name)
        {
            fileName = name;
        }

        public bool UsesZip64()
        {
            return zip64;
        }

        public void SetUseZip64(bool value)
        {
            zip64 = value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public int GetCompressionMethod()
        {
            return compressionMethod;
        }

        public void SetCompressionMethod(int method)
        {
            compressionMethod = method;
        }

        public int GetVersionMadeBy()
        {
            return versionMadeBy;
        }

        public void SetVersionMadeBy(int version)
        {
            versionMadeBy = version;
        }

        /// <summary>
        /// AES entries report 99, the method number ReadCentralDirectory maps to AES, while
        /// compressionMethod keeps the real method taken from the AES extra field.
        /// ValidateLocalHeader compares the local header against this value.
        /// </summary>
        public int GetEffectiveCompressionMethod()
        {
            if (!IsAes())
            {
                return compressionMethod;
            }

            return 99;
        }

        public byte[] GetEncodedName()
        {
            return encodedName;
        }

        public void SetEncodedName(byte[] name)
        {
            encodedName = name;
        }

        public long GetCrc32()
        {
            return crc32;
        }

        public void SetCrc32(long value)
        {
            crc32 = value;
        }

        public bool HasDataDescriptor()
        {
            return dataDescriptor;
        }

        public void SetDataDescriptor(bool value)
        {
            dataDescriptor = value;
        }

        public long GetUncompressedSize()
        {
            return uncompressedSize;
        }

        public void SetUncompressedSize(long size)
        {
            uncompressedSize = size;
        }

        public long GetCompressedSize()
        {
            return compressedSize;
        }

        public void SetCompressedSize(long size)
        {
            compressedSize = size;
        }

        public bool IsEncrypted()
        {
            return encrypted;
        }

        public void SetEncrypted(bool value)
        {
            encrypted = value;
        }

        public bool IsAes()
        {
            return encryptionKind == 2;
        }

        public bool IsAesVersion2()
        {
            return encryptionKind == 2 && aesVersion == 2;
        }

        public bool IsLegacyEncrypted()
        {
            return encrypted && encryptionKind == 0;
        }

        public void SetAesEncrypted(bool value)
        {
            encryptionKind = (value ? 2 : 0);
        }

        public bool IsAesOrStrong()
        {
            if (!IsAes())
            {
                return IsStrongEncrypted();
            }

            return true;
        }

        /// <summary>
        /// True only when the kind is strong and strength is 1, 2 or 3.
        /// </summary>
        public bool IsStrongEncrypted()
        {
            if (encryptionKind == 1)
            {
                if (aesStrength != 1 && aesStrength != 2)
                {
                    return aesStrength == 3;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches the kind to AES for any argument, but only 1, 2 or 3 change aesStrength; any
        /// other value keeps the previous strength.
        /// </summary>
        public void SetAesStrength(int strength)
        {
            encryptionKind = 2;
            switch (strength)
            {
                case 1:
                    aesStrength = 1;
                    break;
                case 2:
                    aesStrength = 2;
                    break;
                case 3:
                    aesStrength = 3;
                    break;
            }
        }

        public int GetAesStrength()
        {
            return aesStrength;
        }

        public bool IsDirectory()
        {
            return isDirectory;
        }

        public void SetDirectory(bool value)
        {
            isDirectory = value;
        }

        public byte[] GetExtraDataBytes()
        {
            return extraDataBytes;
        }

        public void SetExtraDataBytes(byte[] data)
        {
            extraDataBytes = data;
        }

        public void SetEncodingName(string name)
        {
            encodingName = name;
        }

        public void SetTextValue(string value)
        {
            textValue = value;
        }

        /// <summary>
        /// Empty text gives an empty array. Otherwise StringUtil2.Rc is used when no encoding name
        /// is set, and StringUtil2.KN with that name when one is.
        /// </summary>
        public byte[] GetTextBytes()
        {
            if (textValue.Equals(""))
            {
                return new byte[0];
            }

            if (encodingName.Equals(""))
            {
                return StringUtil2.Rc(textValue);
            }

            return StringUtil2.KN(textValue, encodingName);
        }

        public void SetGeneralPurposeFlags(int flags)
        {
            generalPurposeFlags = flags;
        }

        public int GetGeneralPurposeFlags()
        {
            return generalPurposeFlags;
        }

        public byte[] GetLocalExtraData()
        {
            return localExtraData;
        }

        public void SetLocalExtraData(byte[] data)
        {
            localExtraData = data;
        }

        public void SetEntryIndex(int index)
        {
            entryIndex = index;
        }

        public long GetLocalHeaderOffset()
        {
            return LocalHeaderOffset;
        }

        /// <summary>
        /// Offsets of 4294967295 and above turn zip64 on, since that value is the 32-bit
        /// placeholder. A smaller offset never turns it off again.
        /// </summary>
        public void SetLocalHeaderOffset(long offset)
        {
            LocalHeaderOffset = offset;
            if (LocalHeaderOffset > 4294967294L)
            {
                SetUseZip64(true);
            }
        }

        public int GetExternalAttributes()
        {
            return externalAttributes;
        }

        public void SetExternalAttributes(int attributes)
        {
            externalAttributes = attributes;
        }

        public bool IsUtf8()
        {
            return utf8;
        }

        public void SetUtf8(bool value)
        {
            utf8 = value;
        }

        public string GetComment()
        {
            return comment;
        }

        public void SetComment(string value)
        {
            comment = value;
        }

        /// <summary>
        /// Any ZIP64 entry reports 45 regardless of the stored value.
        /// </summary>
        public int GetVersionNeeded()
        {
            if (zip64)
            {
                return 45;
            }

            return versionNeeded;
        }

        public void SetVersionNeeded(int version)
        {
            versionNeeded = version;
        }

        public void SetInternalFlags(int flags)
        {
            internalFlags = flags;
        }

        /// <summary>
        /// Requires exactly 7 bytes: the version short at 0 (1 or 2), a short at 2 that is read and
        /// dropped, the strength byte at 4, and the real compression method short at 5.
        /// </summary>
        public void ParseAesExtraData(byte[] data)
        {
            if (data.Length != 7)
            {
                throw new IOException("AES: Unrecognized format for extra data.");
            }

            aesVersion = ArchiveReader2.ReadShort(data, 0);
            if (aesVersion != 1 && aesVersion != 2)
            {
                throw new IOException("AES: Unknown specification. [" + aesVersion + "]");
            }

            ArchiveReader2.ReadShort(data, 2);
            aesStrength = data[4];
            SetCompressionMethod(ArchiveReader2.ReadShort(data, 5));
        }

        /// <summary>
        /// Reads four shorts and keeps the first two. Only format 2 sets the kind to strong;
        /// algorithm 26126, 26127 or 26128 then gives strength 1, 2 or 3. Any other id leaves the
        /// earlier strength in place.
        /// </summary>
        public void ParseStrongEncryptionExtra(byte[] data)
        {
            int format = ArchiveReader2.ReadShort(data, 0);
            int algorithm = ArchiveReader2.ReadShort(data, 2);
            ArchiveReader2.ReadShort(data, 4);
            ArchiveReader2.ReadShort(data, 6);
            if (format == 2)
            {
                encryptionKind = 1;
                if (algorithm == 26126)
                {
                    aesStrength = 1;
                    return;
                }

                if (algorithm == 26127)
                {
                    aesStrength = 2;
                    return;
                }

                if (algorithm == 26128)
                {
                    aesStrength = 3;
                }
            }
        }

        /// <summary>
        /// Builds an 11-byte field of eight fixed bytes, then aesStrength, then the low and high
        /// bytes of compressionMethod. It is appended after the existing local extra data, so each
        /// call adds another copy.
        /// </summary>
        public void AppendAesExtraData()
        {
            byte[] aesField = new byte[11]
            {
                1,
                153,
                7,
                0,
                2,
                0,
                65,
                69,
                (byte)aesStrength,
                (byte)(compressionMethod & 0xFF),
                (byte)((compressionMethod >> 8) & 0xFF)
            };
            byte[] combined = new byte[localExtraData.Length + 11];
            ArrayUtil.F(localExtraData, 0, combined, 0, localExtraData.Length);
            ArrayUtil.F(aesField, 0, combined, localExtraData.Length, 11);
            localExtraData = combined;
        }

        /// <summary>
        /// An explicit dosTime wins. Otherwise the value is packed from modifiedTicks: year - 1980
        /// in bits 25-31, month in 21-24, day in 16-20, hour in 11-15, minute in 5-10 and seconds /
        /// 2 in 0-4. Years before 1980 give 0, which is also the "unset" marker for dosTime.
        /// </summary>
        public int GetDosTime()
        {
            if (dosTime != 0)
            {
                return dosTime;
            }

            DateTime dateTime = new DateTime(DateConverter.y(modifiedTicks));
            if (dateTime.Year < 1980)
            {
                return 0;
            }

            return (((dateTime.Year - 1980) & 0x7F) << 25) | (dateTime.Month << 21) | (dateTime.Day << 16) | (dateTime.Hour << 11) | (dateTime.Minute << 5) | (dateTime.Second >> 1);
        }

        /// <summary>
        /// Clearing dosTime makes GetDosTime and GetModifiedTime fall back to the new ticks.
        /// </summary>
        public void SetModifiedNow()
        {
            dosTime = 0;
            modifiedTicks = DateConverter.m(DateTime.Now.Ticks);
        }

        public void SetModifiedTicks(long ticks)
        {
            dosTime = 0;
            modifiedTicks = ticks;
        }

        public void SetDosTime(int value)
        {
            dosTime = value;
        }

        public long GetModifiedTime()
        {
            if (dosTime != 0)
            {
                return ConvertDosTime(dosTime);
            }

            return modifiedTicks;
        }

        /// <summary>
        /// Reverses the packing in GetDosTime, doubling the stored seconds. The modulo turns the
        /// largest field value, 31 * 2 = 62, into 2. Impossible fields such as month 0, as in a
        /// value of 0, make DateTime throw, and the stored modifiedTicks is returned instead.
        /// </summary>
        public long ConvertDosTime(int value)
        {
            int second = (value & 0x1F) * 2;
            int minute = (value >> 5) & 0x3F;
            int hour = (value >> 11) & 0x1F;
            int day = (value >> 16) & 0x1F;
            int month = (value >> 21) & 0xF;
            int year = ((value >> 25) & 0x7F) + 1980;
            try
            {
                second %= 60;
                return DateConverter.m(new DateTime(year, month, day, hour, minute, second).Ticks);
            }
            catch
            {
                return modifiedTicks;
            }
        }
    }

    /// <summary>
    /// Loads an archive's central directory into entries and opens entry data as decoded streams.
    /// Suspend and Resume release the reader and rebuild it, rereading the directory only when the
    /// file stamp has changed.
    /// </summary>
    internal class ArchiveReader2
    {
        /// <summary>
        /// Set when the file is larger than 4294967295 bytes, when the end record holds
        /// placeholders, or when any entry does. Once set it stays set, so every later entry with
        /// extra data goes through ApplyZip64Extra.
        /// </summary>
        protected internal bool isZip64;

        /// <summary>
        /// When true, the locator's disk-count check and the version-needed limit are skipped.
        /// </summary>
        private bool lenient;

        internal AesExtraState aesData;

        internal ArchiveStream reader;

        internal EntryHeader[] entries;

        internal long centralDirectoryOffset;

        private bool leaveOpen;

        private IProgressSink errorSink;

        /// <summary>
        /// Scratch array shared with FindExtraField. In remove mode it holds the extra data minus
        /// the extracted record, and ApplyZip64Extra reads it back from here.
        /// </summary>
        internal byte[] extraFieldBuffer;

        /// <summary>
        /// FileHandle.D() value taken at Suspend and compared again in Resume.
        /// </summary>
        private long suspendedFileStamp;

        private bool suspended;

        internal string entryEncoding = "";

        internal string archiveComment = "";

        internal string archivePath = "";

        protected internal byte[] password = new byte[0];

        public int EntryCount = -1;

        public virtual void SetPassword(byte[] value)
        {
            password = value;
        }

        public ArchiveReader2(IProgressSink sink)
        {
            errorSink = sink;
        }

        /// <summary>
        /// If reading the directory fails for any reason, reader.O() is called before the exception
        /// is rethrown.
        /// </summary>
        public ArchiveReader2(string path, string encoding, IProgressSink sink, bool allowUnsupported)
            : this(sink)
        {
            lenient = allowUnsupported;
            entryEncoding = encoding;
            archivePath = path;
            FileHandle file = new FileHandle(path);
            // Files above the 32-bit range are flagged as ZIP64 before any header is read.
            if (file.y() > 4294967295L)
            {
                isZip64 = true;
            }

            reader = new ArchiveStream(file, "r");
            try
            {
                ReadCentralDirectory();
            }
            catch (Exception e)
            {
                reader.O();
                throw e;
            }
        }

        public ArchiveReader2(byte[] data, string encoding, IProgressSink sink, bool allowUnsupported)
            : this(sink)
        {
            lenient = allowUnsupported;
            entryEncoding = encoding;
            archivePath = "";
            reader = new ArchiveStream(data);
            ReadCentralDirectory();
        }

        public ArchiveReader2(ContentStream stream, string encoding, IProgressSink sink, bool allowUnsupported)
            : this(sink)
        {
            lenient = allowUnsupported;
            entryEncoding = encoding;
            archivePath = "";
            reader = new ArchiveStream(stream);
            ReadCentralDirectory();
        }

        public void SetLeaveOpen(bool value)
        {
            leaveOpen = value;
        }

        /// <summary>
        /// Builds the value starting from the highest byte, so bytes 52 and 18 give 18 * 256 + 52 =
        /// 4660. With a length of 8, a set top bit yields a negative long.
        /// </summary>
        private static long ReadLittleEndian(byte[] data, int offset, int length)
        {
            if (offset > data.Length - (length - 1))
            {
                throw new IOException("Internal out of bounds error in ParseLeShort.");
            }

            long value = 0L;
            for (int i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | (data[offset + i] & 0xFF);
            }

            return value;
        }

        /// <summary>
        /// Always 0..65535, because only two bytes are combined before the cast.
        /// </summary>
        public static int ReadShort(byte[] data, int offset)
        {
            return (int)ReadLittleEndian(data, offset, 2);
        }

        public static long ReadLong(byte[] data, int offset)
        {
            return ReadLittleEndian(data, offset, 8);
        }

        internal int ReadUnsignedByte()
        {
            return reader.C() & 0xFF;
        }

        internal int ReadUnsignedShort()
        {
            // C# evaluates operands left to right, so the first byte read becomes the low byte.
            return ReadUnsignedByte() | (ReadUnsignedByte() << 8);
        }

        /// <summary>
        /// Returned as int, so values of 2^31 and above come back negative. Four 255 bytes give -1,
        /// and callers mask with 0xFFFFFFFFu to get 4294967295.
        /// </summary>
        internal int ReadUnsignedInt()
        {
            return ReadUnsignedShort() | (ReadUnsignedShort() << 16);
        }

        /// <summary>
        /// Low word first, then high; both are masked before the shift so sign bits cannot spread
        /// into the result.
        /// </summary>
        internal long ReadUnsignedLong()
        {
            return (ReadUnsignedInt() & 0xFFFFFFFFu) | ((ReadUnsignedInt() & 0xFFFFFFFFu) << 32);
        }

        /// <summary>
        /// A set UTF-8 flag selects StringUtil2.RY. Otherwise entryEncoding is used with KY when
        /// set, and RM when it is empty.
        /// </summary>
        internal string ReadString(int length, bool isUtf8)
        {
            byte[] data = new byte[length];
            reader.G(data, 0, data.Length);
            if (isUtf8)
            {
                return StringUtil2.RY(data);
            }

            if (!entryEncoding.Equals(""))
            {
                return StringUtil2.KY(data, entryEncoding);
            }

            return StringUtil2.RM(data);
        }

        /// <summary>
        /// Steps back one byte at a time from endOfCentralDirectory - 20 looking for the locator
        /// signature; an end record at 1000 gives a first probe at 980. The search stays within
        /// 65557 bytes of the file end. The locator's offset then leads to the ZIP64 record, whose
        /// disk fields, version and entry total are checked before EntryCount and
        /// centralDirectoryOffset are replaced.
        /// </summary>
        internal void ReadZip64EndOfCentralDirectory(long endOfCentralDirectory)
        {
            long locatorPosition = endOfCentralDirectory - 20 + 1;
            do
            {
                locatorPosition--;
                if (locatorPosition < 0 || reader.m() - locatorPosition > 65557)
                {
                    throw new ArchiveException(101, "The central directory was not found.");
                }

                reader.u(locatorPosition);
            } while (ReadUnsignedInt() != 117853008);
            if (ReadUnsignedInt() != 0)
            {
                throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
            }

            long zip64Offset = ReadUnsignedLong();
            if (!lenient && ReadUnsignedInt() != 1)
            {
                throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
            }

            reader.u(zip64Offset);
            if (ReadUnsignedInt() != 101075792)
            {
                throw new ArchiveException(101, "The Zip64 central directory was not found.");
            }

            // Skips the record size and version-made-by fields; only version needed is checked.
            ReadUnsignedLong();
            ReadUnsignedShort();
            int versionNeeded = ReadUnsignedShort();
            if (!lenient && versionNeeded > 45)
            {
                throw new ArchiveException(101, "The archive was created using an unsupported version of Zip.");
            }

            // This one long covers both disk-number fields, so any nonzero disk is rejected.
            if (ReadUnsignedLong() != 0L)
            {
                throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
            }

            ReadUnsignedLong();
            long entryTotal = ReadUnsignedLong();
            // Each central header takes at least 46 bytes, so a count above file length / 46
            // cannot be real.
            if (entryTotal < 0 || entryTotal > int.MaxValue || entryTotal > reader.m() / 46)
            {
                throw new ArchiveException(101, "The number of entries in the Zip64 central directory is invalid.");
            }

            EntryCount = (int)entryTotal;
            ReadUnsignedLong();
            centralDirectoryOffset = ReadUnsignedLong();
        }

        /// <summary>
        /// Header id 1 is pulled out with remove, so afterwards extraFieldBuffer no longer contains
        /// that record.
        /// </summary>
        private byte[] ExtractZip64Extra()
        {
            return FindExtraField(extraFieldBuffer, 1, remove: true);
        }

        /// <summary>
        /// Walks records made of a 2-byte id, a 2-byte size and data, and returns a copy of the
        /// first match, or an empty array when there is none. For example, records [id 1, 16
        /// bytes][id 10, 4 bytes] with headerId 10 stop at position 20; in remove mode
        /// extraFieldBuffer becomes the first 20 bytes. A size that overruns the end fails the next
        /// bounds check.
        /// </summary>
        private byte[] FindExtraField(byte[] extra, int headerId, bool remove)
        {
            if (extra.Length == 0)
            {
                return new byte[0];
            }

            if (extra.Length < 4)
            {
                throw new ArchiveException(101, "Invalid format for extra data.");
            }

            int position = 0;
            int size;
            while (true)
            {
                if (position == extra.Length)
                {
                    return new byte[0];
                }

                if (extra.Length < position + 4)
                {
                    throw new ArchiveException(101, "Invalid format for extra data.");
                }

                int id = ReadShort(extra, position);
                size = ReadShort(extra, position + 2);
                if (id == headerId)
                {
                    break;
                }

                position += 4 + size;
            }

            byte[] field = new byte[size];
            if (position + 4 + size > extra.Length)
            {
                throw new ArchiveException(101, "Unexpected end to extra data.");
            }

            ArrayUtil.F(extra, position + 4, field, 0, field.Length);
            if (!remove)
            {
                return field;
            }

            extraFieldBuffer = new byte[extra.Length - (field.Length + 4)];
            ArrayUtil.F(extra, 0, extraFieldBuffer, 0, position);
            ArrayUtil.F(extra, position + 4 + field.Length, extraFieldBuffer, position, extraFieldBuffer.Length - position);
            return field;
        }

        /// <summary>
        /// Moves the ZIP64 record out of the entry's extra data. Only fields whose 32-bit value is
        /// 4294967295 are then read, in the order uncompressed, compressed, offset, and the
        /// position advances only for fields present. If only the compressed size is a placeholder,
        /// it comes from bytes 0-7.
        /// </summary>
        private void ApplyZip64Extra(EntryHeader entry)
        {
            byte[] extra = entry.GetLocalExtraData();
            extraFieldBuffer = extra;
            byte[] zip64Data = ExtractZip64Extra();
            extra = extraFieldBuffer;
            entry.SetLocalExtraData(extra);
            if (zip64Data.Length != 0)
            {
                entry.SetUseZip64(value: true);
            }

            int position = 0;
            if (entry.GetUncompressedSize() == 4294967295L)
            {
                entry.SetUncompressedSize(ReadLong(zip64Data, position));
                position += 8;
            }

            if (entry.GetCompressedSize() == 4294967295L)
            {
                entry.SetCompressedSize(ReadLong(zip64Data, position));
                position += 8;
            }

            if (entry.GetLocalHeaderOffset() == 4294967295L)
            {
                entry.SetLocalHeaderOffset(ReadLong(zip64Data, position));
                position += 8;
            }
        }

        /// <summary>
        /// A local ZIP64 record must hold exactly the uncompressed size and then the compressed
        /// size. The header named "dummy" only carries these two values back to the caller.
        /// </summary>
        private EntryHeader ParseZip64LocalExtra(byte[] extra)
        {
            EntryHeader header = new EntryHeader("dummy");
            extraFieldBuffer = extra;
            byte[] zip64Data = ExtractZip64Extra();
            int position = 0;
            header.SetUncompressedSize(ReadLong(zip64Data, position));
            position += 8;
            header.SetCompressedSize(ReadLong(zip64Data, position));
            position += 8;
            if (position != zip64Data.Length)
            {
                throw new ArchiveException(101, "Invalid Zip64 Local Extra Data Header. [" + position + "]");
            }

            return header;
        }

        /// <summary>
        /// Scans backward one byte at a time for a central-header signature; it returns -1 if none
        /// is found down to offset 0.
        /// </summary>
        internal long FindCentralDirectoryStart(long position)
        {
            reader.W();
            while (position >= 0)
            {
                reader.u(position);
                if (ReadUnsignedInt() == 33639248)
                {
                    return position;
                }

                position--;
            }

            return -1L;
        }

        /// <summary>
        /// Scans forward from 0 counting local-header signatures and returns the offset of the
        /// index-th one, counting from 0. After a hit, probing resumes five bytes later. Each call
        /// is linear in file size.
        /// </summary>
        internal long FindLocalHeaderOffset(int index)
        {
            long limit = reader.W();
            int found = -1;
            for (long position = 0L; position < limit - 4; position++)
            {
                reader.u(position);
                if (ReadUnsignedInt() == 67324752)
                {
                    found++;
                    if (found == index)
                    {
                        return position;
                    }

                    position += 4;
                }
            }

            return -1L;
        }

        /// <summary>
        /// Searches backward from 22 bytes before the end, within 65557 bytes of it, for the
        /// end-record signature. It checks the disk number, then takes EntryCount from endRecord +
        /// 10, the directory offset from endRecord + 16 and the comment length from endRecord + 20.
        /// A 4294967295 offset or 65535 count switches to the ZIP64 record. After that it parses
        /// each central header into entries.
        /// </summary>
        internal void ReadCentralDirectory()
        {
            long searchPosition = reader.m() - 22;
            do
            {
                if (searchPosition < 0 || reader.m() - searchPosition > 65557)
                {
                    throw new ArchiveException(101, "The central directory was not found.");
                }

                reader.u(searchPosition--);
            } while (ReadUnsignedInt() != 101010256);
            // searchPosition was decremented after the matching probe, so it now lies one byte
            // before the end record and is used as the recovery scan start.
            long endRecord = reader.W() - 4;
            if (ReadUnsignedShort() != 0)
            {
                throw new ArchiveException(101, "Archives spanning multiple disks are not supported.");
            }

            reader.u(endRecord + 10);
            EntryCount = ReadUnsignedShort();
            reader.u(endRecord + 16);
            centralDirectoryOffset = (ReadUnsignedInt() & 0xFFFFFFFFu);
            if (centralDirectoryOffset == 4294967295L || EntryCount == 65535)
            {
                isZip64 = true;
                ReadZip64EndOfCentralDirectory(endRecord);
            }

            reader.u(endRecord + 20);
            int commentLength = ReadUnsignedShort();
            if (commentLength > 0)
            {
                archiveComment = ReadString(commentLength, isUtf8: false);
            }

            reader.u(centralDirectoryOffset);
            entries = new EntryHeader[EntryCount];
            bool recovered = false;
            for (int i = 0; i < EntryCount; i++)
            {
                long headerStart = reader.W();
                // On the first bad signature, the directory is searched backward from just below
                // the end record, reading restarts at the signature found, and the same index is
                // retried. A second mismatch, or no signature at all, throws.
                if (ReadUnsignedInt() != 33639248)
                {
                    if (!recovered)
                    {
                        recovered = true;
                        long start = FindCentralDirectoryStart(searchPosition);
                        if (start >= 0)
                        {
                            centralDirectoryOffset = start;
                            reader.u(centralDirectoryOffset);
                            i--;
                            continue;
                        }
                    }

                    throw new ArchiveException(101, "Wrong central directory signature.");
                }

                // Central-header layout: version needed at +6, flags at +8, then method, time,
                // CRC, both sizes, the three lengths, two skipped shorts, external attributes, the
                // local offset at +42 and the name from +46.
                reader.u(headerStart + 6);
                int versionNeeded = ReadUnsignedShort();
                reader.u(headerStart + 8);
                int flags = ReadUnsignedShort();
                // Bit 0 marks encryption, bit 11 (0x800) a UTF-8 name and comment, and bit 6
                // (0x40) strong encryption.
                bool encrypted = (flags & 1) == 1;
                bool isUtf8 = (flags & 0x800) == 2048;
                int method = ReadUnsignedShort();
                int dosTime = ReadUnsignedInt();
                int crc = ReadUnsignedInt();
                long compressedSize = ReadUnsignedInt() & 0xFFFFFFFFu;
                long uncompressedSize = ReadUnsignedInt() & 0xFFFFFFFFu;
                int nameLength = ReadUnsignedShort();
                int extraLength = ReadUnsignedShort();
                int commentSize = ReadUnsignedShort();
                ReadUnsignedShort();
                ReadUnsignedShort();
                int externalAttributes = ReadUnsignedInt();
                reader.u(headerStart + 42);
                long localHeaderOffset = ReadUnsignedInt() & 0xFFFFFFFFu;
                if (localHeaderOffset == 4294967295L || compressedSize == 4294967295L || uncompressedSize == 4294967295L)
                {
                    isZip64 = true;
                }

                // An offset of 0 is only plausible for the first entry, so for any later entry, or
                // after recovery, the i-th local header found by a forward scan replaces it.
                if (localHeaderOffset == 0 && (recovered || i > 0))
                {
                    long savedPosition = reader.W();
                    long foundOffset = FindLocalHeaderOffset(i);
                    if (foundOffset >= 0)
                    {
                        localHeaderOffset = foundOffset;
                    }

                    reader.u(savedPosition);
                }

                string name = ReadString(nameLength, isUtf8);
                EntryHeader entry = new EntryHeader(name);
                // Method 99 marks AES, and compressionMethod keeps its default 8 until
                // ParseAesExtraData reads the real method.
                if (method != 99)
                {
                    entry.SetCompressionMethod(method);
                }
                else
                {
                    entry.SetAesEncrypted(value: true);
                }

                entry.SetCrc32(crc & 0xFFFFFFFFu);
                entry.SetUncompressedSize(uncompressedSize);
                entry.SetCompressedSize(compressedSize);
                entry.SetDosTime(dosTime);
                entry.SetEncrypted(encrypted);
                entry.SetGeneralPurposeFlags(flags);
                entry.SetVersionNeeded(versionNeeded);
                entry.SetExternalAttributes(externalAttributes);
                entry.SetEntryIndex(i);
                entry.SetLocalHeaderOffset(localHeaderOffset);
                if (extraLength > 0)
                {
                    byte[] extra = new byte[extraLength];
                    reader.G(extra, 0, extraLength);
                    entry.SetLocalExtraData(extra);
                    // ZIP64 values are applied first, but the strong and AES lookups below still
                    // search the original extra array, since extra is not reassigned.
                    if (isZip64)
                    {
                        ApplyZip64Extra(entry);
                    }

                    if ((flags & 0x40) != 0)
                    {
                        byte[] strongData = FindExtraField(extra, 23, remove: false);
                        if (strongData != null && strongData.Length != 0)
                        {
                            entry.ParseStrongEncryptionExtra(strongData);
                        }
                    }

                    // An AES entry whose extra data lacks the AES field gets an empty array, which
                    // ParseAesExtraData rejects because its length is not 7. A single
                    // AesExtraState is shared by every AES entry.
                    if (entry.IsAes())
                    {
                        byte[] aesField = FindExtraField(extra, 39169, remove: false);
                        entry.ParseAesExtraData(aesField);
                        if (aesData == null)
                        {
                            aesData = new AesExtraState();
                        }
                    }
                }

                if (commentSize > 0)
                {
                    entry.SetComment(ReadString(commentSize, isUtf8));
                }

                entries[i] = entry;
            }
        }

        public EntryHeader GetEntry(int index)
        {
            return entries[index];
        }

        /// <summary>
        /// The sink receives the recoverable flag in a one-element array and may change it. If the
        /// flag is false after the call, the error is thrown, so the sink can either excuse a fatal
        /// error or make a recoverable one fatal.
        /// </summary>
        protected internal void HandleError(bool recoverable, ArchiveException error, int entryIndex)
        {
            bool[] handled = new bool[1];
            handled[0] = recoverable;
            errorSink.OnEntry(error.L(), 0, entryIndex, archivePath, handled);
            if (!handled[0])
            {
                throw error;
            }
        }

        /// <summary>
        /// Compares the local header with the central entry and returns where the data starts:
        /// header offset + 30 + name length + extra length. For example, 1000 with name 8 and extra
        /// 20 gives 1058. A local DOS time of 0 is not compared, and a time mismatch counts as
        /// recoverable.
        /// </summary>
        private long ValidateLocalHeader(EntryHeader entry, int index)
        {
            long headerOffset = entry.GetLocalHeaderOffset();
            reader.u(headerOffset);
            if (ReadUnsignedInt() != 67324752)
            {
                HandleError(recoverable: false, new ArchiveException(101, "Wrong local header signature"), index);
            }

            reader.u(headerOffset + 6);
            int flags = ReadUnsignedShort();
            if (entry.IsEncrypted() != ((flags & 1) == 1))
            {
                HandleError(recoverable: false, new ArchiveException(101, "Encryption bit mismatch"), index);
            }

            if (entry.GetEffectiveCompressionMethod() != ReadUnsignedShort())
            {
                HandleError(recoverable: false, new ArchiveException(101, "Compression method mismatch"), index);
            }

            long dosTime = ReadUnsignedInt();
            if (dosTime != 0 && entry.GetDosTime() != dosTime)
            {
                HandleError(recoverable: true, new ArchiveException(101, "Dos time mismatch"), index);
            }

            reader.u(headerOffset + 26);
            int nameLength = ReadUnsignedShort();
            int extraLength = ReadUnsignedShort();
            long dataOffset = headerOffset + 30 + nameLength + extraLength;
            long uncompressedSize = 0L;
            long compressedSize = 0L;
            // Flag bit 3 means the local CRC and sizes are not checked at all.
            if ((flags & 8) == 8)
            {
                return dataOffset;
            }

            reader.u(headerOffset + 14);
            if (entry.GetCrc32() != (ReadUnsignedInt() & 0xFFFFFFFFu))
            {
                HandleError(recoverable: false, new ArchiveException(101, "CRC mismatch"), index);
            }

            long localCompressed = ReadUnsignedInt() & 0xFFFFFFFFu;
            long localUncompressed = ReadUnsignedInt() & 0xFFFFFFFFu;
            if (localCompressed != 4294967295L)
            {
                compressedSize = localCompressed;
            }

            if (localUncompressed != 4294967295L)
            {
                uncompressedSize = localUncompressed;
            }

            // Either placeholder sends both sizes to the local ZIP64 record, replacing any value
            // already taken from the 32-bit fields.
            if (localCompressed == 4294967295L || localUncompressed == 4294967295L)
            {
                reader.u(headerOffset + 30 + nameLength);
                byte[] extra = new byte[extraLength];
                for (int i = 0; i < extraLength; i++)
                {
                    extra[i] = reader.C();
                }

                EntryHeader zip64Header = ParseZip64LocalExtra(extra);
                compressedSize = zip64Header.GetCompressedSize();
                uncompressedSize = zip64Header.GetUncompressedSize();
            }

            if (uncompressedSize != entry.GetUncompressedSize())
            {
                HandleError(recoverable: false, new ArchiveException(101, "Decompressed size mismatch in local header"), index);
            }

            if (compressedSize != entry.GetCompressedSize())
            {
                HandleError(recoverable: false, new ArchiveException(101, "Compressed size mismatch in local header"), index);
            }

            return dataOffset;
        }

        /// <summary>
        /// Needs the directory still loaded; CloseArchive clears it. The compressed bytes are
        /// framed by a StreamSlice, optionally wrapped by AES, strong or traditional decryption,
        /// then decoded for method 0, 8, 9, 98 or 12. Any other method throws. CRC checking is off
        /// for AES version 2 entries.
        /// </summary>
        public ContentStream OpenEntry(int index)
        {
            if (entries == null)
            {
                throw new ArchiveException(199, "Zip file has closed");
            }

            EntryHeader entry = GetEntry(index);
            long dataOffset = ValidateLocalHeader(entry, index);
            int method = entry.GetCompressionMethod();
            ContentStream stream = new StreamSlice(reader, dataOffset, entry.GetCompressedSize());
            if (entry.IsEncrypted())
            {
                // Any encrypted entry needs a non-empty password, whichever scheme it uses.
                if (password.Length == 0)
                {
                    throw new ArchiveException(105, "A password is required, but was not supplied.");
                }

                if (entry.IsAes())
                {
                    stream = new AesDecryptStream(stream, password, entry.GetAesStrength(), entry.GetCompressedSize(), aesData);
                }
                else if (entry.IsStrongEncrypted())
                {
                    stream = new StrongDecryptStream(stream, password, entry.GetCompressedSize(), entry.GetCrc32(), entry.GetUncompressedSize());
                }
                else
                {
                    // The constructor consumes and checks the 12-byte encryption header, so a
                    // wrong password fails here before any decompressor is built.
                    stream = new DecryptionStream(stream, password, entry.GetCrc32(), entry.GetDosTime());
                }
            }

            bool checkCrc = !entry.IsAesVersion2();
            switch (method)
            {
                case 0:
                    return new StoredStream(stream, (int)(entry.GetCrc32() & 0xFFFFFFFFu), checkCrc);
                case 8:
                    return new DeflateDecoderStream(stream, new Decompressor(), 4096, (int)(entry.GetCrc32() & 0xFFFFFFFFu), checkCrc);
                case 9:
                    return new DeflateDecoderStream(stream, new Deflate64Decompressor(), 4096, (int)(entry.GetCrc32() & 0xFFFFFFFFu), checkCrc);
                case 98:
                    return new DeflateDecoderStream(stream, new PpmdDecompressor(entry.GetCompressedSize()), 4096, (int)(entry.GetCrc32() & 0xFFFFFFFFu), checkCrc);
                case 12:
                    return new DeflateDecoderStream(stream, new Bzip2Decompressor(), 4096, (int)(entry.GetCrc32() & 0xFFFFFFFFu), checkCrc);
                default:
                    throw new ArchiveException(199, "Unsupported compression method");
            }
        }

        /// <summary>
        /// When suspended, Suspend has already called reader.O(), so it is not repeated. Clearing
        /// entries makes later OpenEntry calls throw code 199.
        /// </summary>
        public virtual void CloseArchive()
        {
            if (!suspended)
            {
                reader.O();
            }

            entries = null;
        }

        /// <summary>
        /// Calls reader.O() and marks the reader suspended. When reader.q() is true, it also
        /// records the file stamp for Resume to compare.
        /// </summary>
        public void Suspend()
        {
            reader.O();
            suspended = true;
            if (!reader.q())
            {
                return;
            }

            suspendedFileStamp = new FileHandle(archivePath).D();
        }

        /// <summary>
        /// Leaves the suspended state without reopening the file. If not suspended, it calls
        /// reader.O() instead; either way the stored stamp is cleared.
        /// </summary>
        public void ReleaseSuspension()
        {
            if (suspended)
            {
                suspended = false;
            }
            else
            {
                reader.O();
            }

            suspendedFileStamp = 0L;
        }

        /// <summary>
        /// Acts only when reader.q() is true, reopening archivePath in a new ArchiveStream. If the
        /// file stamp has changed, the old entries are dropped and the directory is read again,
        /// closing the new reader if that fails; otherwise the loaded entries are kept.
        /// </summary>
        public void Resume()
        {
            if (!reader.q())
            {
                return;
            }

            suspended = false;
            FileHandle file = new FileHandle(archivePath);
            reader = new ArchiveStream(file, "r");
            if (suspendedFileStamp != new FileHandle(archivePath).D())
            {
                entries = null;
                try
                {
                    ReadCentralDirectory();
                }
                catch (IOException e)
                {
                    reader.O();
                    throw e;
                }
            }
        }
    }

    /// <summary>
    /// Undoes the traditional ZIP password scheme one byte at a time. Keys advance with each
    /// decrypted byte in order, so bytes cannot be skipped or reordered once reading starts.
    /// </summary>
    internal sealed class DecryptionStream : ContentStream
    {
        internal ContentStream innerStream;

        internal CryptoKeys keys;

        internal long expectedCrc;

        internal long expectedTime;

        public DecryptionStream(ContentStream inner, byte[] password, long crc, long dosTime)
        {
            innerStream = inner;
            keys = new CryptoKeys(password);
            expectedCrc = crc;
            expectedTime = dosTime;
            VerifyHeader();
        }

        /// <summary>
        /// Decrypts the 12 header bytes, feeding each plaintext byte into the keys. The 12th must
        /// equal either the top byte of the CRC or the second byte of the DOS time, or the password
        /// is rejected. GetDecryptByte has no side effects, so calling it twice for that byte gives
        /// the same value.
        /// </summary>
        private void VerifyHeader()
        {
            for (int i = 0; i < 12; i++)
            {
                int value = innerStream.xk();
                if (i == 11)
                {
                    byte check = (byte)(value ^ keys.GetDecryptByte());
                    byte crcCheck = (byte)(expectedCrc >> 24);
                    byte timeCheck = (byte)(expectedTime >> 8);
                    if (check != crcCheck && check != timeCheck)
                    {
                        throw new ArchiveException(105, "The password supplied is incorrect.");
                    }
                }

                keys.UpdateKeys((byte)((byte)value ^ keys.GetDecryptByte()));
            }
        }

        /// <summary>
        /// End of input (-1) is passed through without touching the keys; any other byte is
        /// decrypted and then fed back as plaintext.
        /// </summary>
        public override int ReadByte()
        {
            int value = innerStream.xk();
            if (value == -1)
            {
                return -1;
            }

            int plain = (value & 0xFF) ^ keys.GetDecryptByte();
            keys.UpdateKeys((byte)plain);
            return plain & 0xFF;
        }

        /// <summary>
        /// Decrypts in place over exactly the count read, so a zero or negative result leaves the
        /// keys unchanged.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = innerStream.Yr(buffer, offset, count);
            for (int i = 0; i < read; i++)
            {
                buffer[offset + i] = (byte)((buffer[offset + i] & 0xFF) ^ keys.GetDecryptByte());
                keys.UpdateKeys(buffer[offset + i]);
            }

            return read;
        }
    }
}
