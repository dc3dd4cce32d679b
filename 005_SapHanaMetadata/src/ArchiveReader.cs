/*
 * Parses archive metadata from an ArchiveStream. ReadDatabase checks the 32-byte signature header,
 * loads the next header into an in-memory buffer, then reads id-tagged sections that fill Folders,
 * PackStreams and Files. Every field read goes through ReadByte, which takes bytes from the
 * current buffer first and from the stream once that buffer runs out, so each SetBuffer call
 * redirects all later reads. An encoded header is unpacked by building coders with
 * PrepareFolderDecryption and decoding with DecodeFolder, the same two static steps
 * ArchiveExtractor uses for file data. Parsing carries state from one call to the next, so the
 * private readers must run in the order ReadDatabase calls them.
 */
using System.IO;
using System.Security.Cryptography;
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class ArchiveReader
    {
        private byte versionMajor;
        private byte versionMinor;
        private ArchiveStream stream;
        /// <summary>
        /// Pending in-memory bytes that ReadByte serves before it falls back to the stream.
        /// bufferLength can stop reads before buffer.Length.
        /// </summary>
        private byte[] buffer;
        private int bufferPosition;
        private int bufferLength;
        private string password;
        /// <summary>
        /// Set by ReadDatabase when the first id after the signature header is not 1 and the header
        /// is read through ReadEncodedHeader.
        /// </summary>
        public bool HasEncodedHeader;
        /// <summary>
        /// Taken from the encoded header folder's UsesAes result. ReadDatabase clears it only on
        /// the plain-header path.
        /// </summary>
        public bool UsesEncryption;
        /// <summary>
        /// Expected leading bytes of the stream, compared byte by byte in ReadSignatureHeader.
        /// </summary>
        private byte[] signature = new byte[] { 55, 122, 188, 175, 39, 28 };
        /// <summary>
        /// Filled by ReadUnpackInfo during ReadDatabase. Each folder later receives its own slice
        /// of PackStreams and its FileIndices.
        /// </summary>
        public global::FolderList Folders = new global::FolderList();
        public EntryTable Files = new EntryTable();
        /// <summary>
        /// Pack segments with running offsets that start at 32, right after the signature header.
        /// </summary>
        public PackList PackStreams = new PackList();

        public ArchiveReader(ArchiveStream archiveStream, string archivePassword)
        {
            password = archivePassword;
            stream = archiveStream;
        }

        /// <summary>
        /// Calls stream.O() and rethrows an IOException as ArchiveException. ArchiveExtractor.Close
        /// goes through here.
        /// </summary>
        public void Rewind()
        {
            try
            {
                stream.O();
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
        }

        public void SetStream(ArchiveStream archiveStream)
        {
            stream = archiveStream;
        }

        /// <summary>
        /// Uses a fresh FolderDecoder on each call. ClearState runs before Decode and ResetState
        /// after it, so no decoder state carries over between folders.
        /// </summary>
        public static void DecodeFolder(Folder folder, PackList packStreams, string tempPath, ArchiveStream input, IOutputStream output)
        {
            FolderDecoder decoder = new FolderDecoder();
            decoder.SetTempPath(tempPath);
            decoder.ClearState();
            decoder.Decode(folder, packStreams, input, output);
            decoder.ResetState();
        }

        /// <summary>
        /// Rebuilds folder.Coders with one Coder per descriptor, in descriptor order. A filter
        /// coder needs a non-empty string: defaultPassword, or the updater's
        /// GetItemName(folderIndex) when ignoreUpdater is false and an updater exists. For an
        /// AesCoder, bytes cached under that string through LoadBytes are applied directly.
        /// Otherwise GetNumStreams runs, and its result from ValidateOutputs is saved through
        /// StoreBytes so later calls can reuse it.
        /// </summary>
        public static void PrepareFolderDecryption(Folder folder, int folderIndex, IArchiveUpdater updater, bool ignoreUpdater, string defaultPassword)
        {
            folder.Coders.J();
            for (int i = 0; i < folder.CoderDescriptors.v(); i++)
            {
                CoderInfo info = folder.CoderDescriptors.A(i);
                // A descriptor that CreateCoder cannot map aborts preparation with error code 250,
                // naming the method.
                Coder coder = Coder.CreateCoder(info, false);
                if (coder == null)
                {
                    throw new ArchiveException(250, "Unsupported method: " + info.methodName);
                }
                if (coder.IsFilter())
                {
                    string text = defaultPassword;
                    if (!ignoreUpdater && updater != null)
                    {
                        text = updater.GetItemName(folderIndex);
                    }
                    // An empty or null string for a filter coder ends with error code 105 instead
                    // of building a coder without a password.
                    if (text != null && text.Length > 0)
                    {
                        coder.SetDescription(text);
                        if (coder is AesCoder)
                        {
                            AesCoder aesCoder = (AesCoder)coder;
                            byte[] binary = null;
                            if (!ignoreUpdater && updater != null)
                            {
                                binary = updater.LoadBytes(text);
                            }
                            if (binary != null && binary.Length != 0)
                            {
                                aesCoder.SetPassword(binary);
                            }
                            else
                            {
                                // A CryptographicException raised here surfaces as
                                // ArchiveException, so callers only need to handle one exception
                                // type.
                                try
                                {
                                    aesCoder.GetNumStreams();
                                }
                                catch (CryptographicException e)
                                {
                                    throw new ArchiveException(e);
                                }
                                if (!ignoreUpdater && updater != null)
                                {
                                    updater.StoreBytes(text, aesCoder.ValidateOutputs());
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new ArchiveException(105, "A password is required, but was not supplied.");
                    }
                }
                // Non-filter coders skip the password branch and are appended straight away, which
                // keeps Coders aligned index by index with CoderDescriptors.
                folder.Coders.L(coder);
            }
        }

        /// <summary>
        /// Checksum of a byte range computed with Crc32 and cast to int, so it can be compared
        /// directly with values from ReadUInt32.
        /// </summary>
        private static int ComputeCrc(byte[] data, int offset, int length)
        {
            Crc32 crc = new Crc32();
            crc.i(data, (uint)offset, (uint)length);
            return (int)crc.q();
        }

        private static int ComputeCrc(byte[] data)
        {
            return ComputeCrc(data, 0, data.Length);
        }

        /// <summary>
        /// Header layout, all little-endian: bytes 0-5 signature, 6-7 version, 8-11 start-header
        /// checksum, 12-19 next-header offset, 20-27 next-header size, 28-31 next-header checksum.
        /// On success the next header becomes the read buffer.
        /// </summary>
        private void ReadSignatureHeader()
        {
            byte[] header = new byte[32];
            if (ReadBytes(header, 0, 32) != 32)
            {
                throw new ArchiveException("Stream length is too short");
            }
            int position = 0;
            for (; position < signature.Length; position++)
            {
                if (header[position] != signature[position])
                {
                    throw new ArchiveException("Invalid signature");
                }
            }
            versionMajor = header[position];
            position++;
            versionMinor = header[position];
            position++;
            int startHeaderCrc = ReadUInt32(header, position);
            position += 4;
            long nextHeaderOffset = ReadUInt64(header, position);
            position += 8;
            long nextHeaderSize = ReadUInt64(header, position);
            position += 8;
            int nextHeaderCrc = ReadUInt32(header, position);
            // When all four fields are zero, the next header's location is recovered by scanning
            // at most 500 trailing bytes, not read from the header.
            if (startHeaderCrc == 0 && nextHeaderOffset == 0L && nextHeaderSize == 0L && nextHeaderCrc == 0)
            {
                try
                {
                    long remaining = stream.m() - stream.W();
                    int tailLength = 500;
                    if (remaining < tailLength)
                    {
                        tailLength = (int)remaining;
                    }
                    byte[] tail = new byte[tailLength];
                    stream.u(stream.m() - tailLength);
                    stream.G(tail, 0, tailLength);
                    // The scan runs backwards from the second-to-last byte for either byte pair
                    // 23,6 or 1,4, so the match found last in the file wins.
                    int index = tailLength - 2;
                    for (; index >= 0; index--)
                    {
                        if ((tail[index] == 23 && tail[index + 1] == 6) || (tail[index] == 1 && tail[index + 1] == 4))
                        {
                            break;
                        }
                    }
                    // No match is accepted only when stream.m() is 32. In that case the method
                    // returns without loading a header buffer; anything else throws.
                    if (index < 0)
                    {
                        if (stream.m() == 32L)
                        {
                            return;
                        }
                        ThrowFormatInvalid("Cannot find next header.");
                    }
                    // Example: tailLength 500 and a match at index 480 give nextHeaderSize 20 and
                    // nextHeaderOffset remaining - 20. The checksum comes from those tail bytes
                    // and is compared below with the bytes read at the computed offset.
                    nextHeaderSize = tailLength - index;
                    nextHeaderOffset = remaining - nextHeaderSize;
                    nextHeaderCrc = ComputeCrc(tail, index, (int)nextHeaderSize);
                }
                catch (IOException e)
                {
                    throw new ArchiveException(e);
                }
            }
            else if (ComputeCrc(header, 12, 20) != startHeaderCrc)
            {
                // The start-header checksum covers bytes 12 through 31, that is, the offset, the
                // size and the next-header checksum.
                ThrowFormatInvalid("Header invalid");
            }
            try
            {
                // The next-header offset counts from the end of the 32-byte signature header.
                stream.u(header.Length + nextHeaderOffset);
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
            // The next header must fit a single byte array, so sizes above int.MaxValue are
            // rejected before allocation.
            if (nextHeaderSize > int.MaxValue)
            {
                throw new ArchiveException("The header size is:" + nextHeaderSize + ",This version does not support huge array.");
            }
            byte[] nextHeader = new byte[(int)nextHeaderSize];
            ReadBytes(nextHeader, 0, (int)nextHeaderSize);
            // A checksum mismatch rejects the whole header before any section is parsed.
            if (ComputeCrc(nextHeader) != nextHeaderCrc)
            {
                ThrowFormatInvalid("Next header invalid");
            }
            SetBuffer(nextHeader, (int)nextHeaderSize);
        }

        /// <summary>
        /// Resets the position so the next ReadByte starts at data[0]. length may be smaller than
        /// data.Length to end the buffer early.
        /// </summary>
        private void SetBuffer(byte[] data, int length)
        {
            bufferPosition = 0;
            bufferLength = length;
            buffer = data;
        }

        /// <summary>
        /// Runs ReadSignatureHeader, then walks the top-level section ids. After the streams info
        /// it lays out PackStreams and gives each folder its slice. After the files info it assigns
        /// the data files to folders.
        /// </summary>
        public void ReadDatabase()
        {
            ReadSignatureHeader();
            int id = ReadId();
            if (id == -1)
            {
                return;
            }
            ExternalBufferList external = new ExternalBufferList();
            if (id != 1)
            {
                HasEncodedHeader = true;
                // The encoded header's packed data is located relative to offset 32. Once decoded,
                // it replaces the buffer, and parsing continues from it.
                ReadEncodedHeader(32L, 0L, external);
                id = ReadId();
            }
            else
            {
                HasEncodedHeader = false;
                UsesEncryption = false;
            }
            id = ReadId();
            // Sections are handled in a fixed order: 2 archive properties, 3 another encoded
            // header, 4 streams info, then 5 files info. Id 0 before 5 ends parsing with no files.
            if (id == 2)
            {
                ReadArchiveProperties();
                id = ReadId();
            }
            if (id == 3)
            {
                ReadEncodedHeader(0L, 0L, external);
                id = ReadId();
            }
            NumberList unpackSizes = new NumberList();
            BitVector digestsDefined = new BitVector();
            IndexList digests = new IndexList();
            NumberList packSizes = new NumberList();
            BitVector packDigestsDefined = new BitVector();
            IndexList packDigests = new IndexList();
            IndexList numUnpackStreams = new IndexList();
            if (id == 4)
            {
                ReadStreamsInfo(external, 0L, packSizes, packDigestsDefined, packDigests, Folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
                // Pack streams are laid end to end from offset 32. For example, sizes 100 and 50
                // give segments at 32 and 132.
                long offset = 32L;
                for (int i = 0; i < packSizes.v(); i++)
                {
                    PackSegment segment = new PackSegment();
                    segment.Offset = offset;
                    segment.Size = packSizes.C(i);
                    segment.StreamIndex = packDigests.P(i);
                    offset += segment.Size;
                    PackStreams.L(segment);
                }
                int packIndex = 0;
                // Folders take consecutive runs of PackStreams. If folder 0 has two pack stream
                // indices and folder 1 has one, folder 0 gets segments 0 and 1 and folder 1 gets
                // segment 2.
                for (int i = 0; i < Folders.v(); i++)
                {
                    Folder folder = Folders.i(i);
                    // FirstPackStream receives the folder's numUnpackStreams count. The assignment
                    // loop below then uses it as the number of data files to attach.
                    folder.FirstPackStream = numUnpackStreams.P(i);
                    folder.FolderPackStreams = new PackList();
                    for (int j = 0; j < folder.PackStreamIndices.v(); j++)
                    {
                        folder.FolderPackStreams.L(PackStreams.K(packIndex + j));
                    }
                    packIndex += folder.PackStreamIndices.v();
                }
                id = ReadId();
            }
            IndexList properties = new IndexList();
            if (id == 0)
            {
                return;
            }
            // After the optional sections only id 5 is valid here; any other id is a format error.
            if (id != 5)
            {
                ThrowFormatInvalid();
            }
            // properties records which section ids were present. ReadFilesInfo appends 9 and each
            // known file property id.
            if (!packSizes.L())
            {
                properties.L(6);
            }
            if (!digests.L())
            {
                properties.L(10);
            }
            ReadFilesInfo(Files, properties, unpackSizes, digests, digestsDefined, external);
            // Files are handed out in order. Each folder takes files until FirstPackStream of them
            // have data. Example: FirstPackStream 2 with files A (data), B (none), C (data) gives
            // FileIndices {0, 2}. B still gets that folder's Crc index and HasAttributes value.
            int fileIndex = 0;
            for (int i = 0; i < Folders.v() && fileIndex < Files.v(); i++)
            {
                Folder folder = Folders.i(i);
                int assigned = 0;
                while (assigned < folder.FirstPackStream && fileIndex < Files.v())
                {
                    FileTimeInfo file = Files.H(fileIndex);
                    file.Crc = fileIndex;
                    file.HasAttributes = folder.UsesAes();
                    if (file.HasData())
                    {
                        folder.FileIndices.L(fileIndex);
                        assigned++;
                    }
                    fileIndex++;
                }
            }
        }

        /// <summary>
        /// Reads ids until 0, passing each one to SkipData.
        /// </summary>
        private void ReadArchiveProperties()
        {
            while (ReadId() != 0)
            {
                SkipData();
            }
        }

        /// <summary>
        /// A zero flag byte keeps reading inline. Otherwise the index that follows selects a buffer
        /// in external, which replaces the current read buffer. Index 0 or any index at or past
        /// external.v() is rejected.
        /// </summary>
        private void ReadExternal(ExternalBufferList external)
        {
            if (ReadByte() != 0)
            {
                int index = ReadNum();
                if (index <= 0 || index >= external.v())
                {
                    ThrowFormatInvalid("Read External part data error");
                }
                SetBuffer(external.i(index), external.i(index).Length);
            }
        }

        /// <summary>
        /// Rebuilds files with ReadNum entries and reads typed property sections until id 0. It
        /// then combines the empty-stream flags with unpackSizes and digests from
        /// ReadSubStreamsInfo to fill sizes, digests and directory flags. Each section carries a
        /// size, which is used only to skip unknown types.
        /// </summary>
        private void ReadFilesInfo(EntryTable files, IndexList properties, NumberList unpackSizes, IndexList digests, BitVector digestsDefined, ExternalBufferList external)
        {
            files.J();
            int numFiles = ReadNum();
            for (int i = 0; i < numFiles; i++)
            {
                files.L(new FileTimeInfo());
            }
            properties.L(9);
            BitVector emptyStreams = new BitVector();
            // Prefilled with false, so every file is treated as having a stream unless a section
            // 14 appears.
            FillBoolVector(emptyStreams, numFiles, false);
            BitVector emptyFiles = new BitVector();
            BitVector antiFiles = new BitVector();
            int numEmptyStreams = 0;
            while (true)
            {
                int type = ReadId();
                if (type == 0)
                {
                    break;
                }
                long size = ReadNumber();
                bool addProperty = true;
                bool known = true;
                // Types above 1073741824 are never interpreted; their size bytes are skipped.
                if (type > 1073741824)
                {
                    known = false;
                }
                else
                {
                    switch (type)
                    {
                        // Names are read after an optional switch to an external buffer, one
                        // zero-terminated name per file.
                        case 17:
                            ReadExternal(external);
                            for (int i = 0; i < files.v(); i++)
                            {
                                files.H(i).Name = ReadName();
                            }
                            break;
                        // defined marks which files carry a 4-byte value. That bit is stored in
                        // IsEmptyStream, and only marked files consume 4 bytes.
                        case 21:
                        {
                            BitVector defined = new BitVector();
                            ReadOptionalBoolVector(files.v(), defined);
                            ReadExternal(external);
                            for (int i = 0; i < numFiles; i++)
                            {
                                FileTimeInfo file = files.H(i);
                                file.IsEmptyStream = defined.O(i);
                                if (file.IsEmptyStream)
                                {
                                    file.Attributes = ReadUInt32();
                                }
                            }
                            break;
                        }
                        // numEmptyStreams counts the set bits and sets the size of emptyFiles and
                        // antiFiles. Sections 15 and 16 read that many bits, so if they come
                        // before 14 they read zero bits.
                        case 14:
                            ReadBoolVector(numFiles, emptyStreams);
                            for (int i = 0; i < emptyStreams.v(); i++)
                            {
                                if (emptyStreams.O(i))
                                {
                                    numEmptyStreams++;
                                }
                            }
                            FillBoolVector(emptyFiles, numEmptyStreams, false);
                            FillBoolVector(antiFiles, numEmptyStreams, false);
                            break;
                        case 15:
                            ReadBoolVector(numEmptyStreams, emptyFiles);
                            break;
                        case 16:
                            ReadBoolVector(numEmptyStreams, antiFiles);
                            break;
                        // Sections 24, 18, 19 and 20 each read one 64-bit value per file, with
                        // zero where the optional vector leaves an entry undefined. 18, 19 and 20
                        // pass the value through FileTimeInfo.FromFileTime.
                        case 24:
                        {
                            NumberList values = new NumberList();
                            ReadUInt64Vector(external, values, numFiles);
                            for (int i = 0; i < numFiles; i++)
                            {
                                files.H(i).SizeOnDisk = values.C(i);
                            }
                            break;
                        }
                        case 18:
                        {
                            NumberList values = new NumberList();
                            ReadUInt64Vector(external, values, numFiles);
                            for (int i = 0; i < numFiles; i++)
                            {
                                files.H(i).PackPosition = FileTimeInfo.FromFileTime(values.C(i));
                            }
                            break;
                        }
                        case 19:
                        {
                            NumberList values = new NumberList();
                            ReadUInt64Vector(external, values, numFiles);
                            for (int i = 0; i < numFiles; i++)
                            {
                                files.H(i).LastAccessTime = FileTimeInfo.FromFileTime(values.C(i));
                            }
                            break;
                        }
                        case 20:
                        {
                            NumberList values = new NumberList();
                            ReadUInt64Vector(external, values, numFiles);
                            for (int i = 0; i < numFiles; i++)
                            {
                                files.H(i).LastWriteTime = FileTimeInfo.FromFileTime(values.C(i));
                            }
                            break;
                        }
                        // A section of size bytes that must all be zero. It is not recorded in
                        // properties.
                        case 25:
                            for (long i = 0L; i < size; i++)
                            {
                                if (ReadByte() != 0)
                                {
                                    ThrowFormatInvalid();
                                }
                            }
                            addProperty = false;
                            break;
                        default:
                            addProperty = false;
                            known = false;
                            break;
                    }
                }
                // Known sections, except 25, are recorded in properties. Unknown ones are skipped
                // by their declared size, so parsing stays aligned.
                if (known)
                {
                    if (addProperty)
                    {
                        properties.L(type);
                    }
                }
                else
                {
                    SkipBytes(size);
                }
            }
            // Files with streams take the next unpackSizes and digests entry; empty ones get size
            // 0. Example: emptyStreams [false, true, false] with emptyFiles [true] gives file 0
            // unpackSizes[0], file 1 a non-directory of size 0, and file 2 unpackSizes[1].
            int emptyIndex = 0;
            int sizeIndex = 0;
            for (int i = 0; i < numFiles; i++)
            {
                FileTimeInfo file = files.H(i);
                if (!emptyStreams.O(i))
                {
                    file.IsDirectory = false;
                    file.Size = unpackSizes.C(sizeIndex);
                    file.ItemIndex = digests.P(sizeIndex);
                    file.HasCrc = digestsDefined.O(sizeIndex);
                    sizeIndex++;
                }
                else
                {
                    file.IsDirectory = !emptyFiles.O(emptyIndex);
                    emptyIndex++;
                    file.Size = 0L;
                    file.HasCrc = false;
                }
            }
        }

        /// <summary>
        /// Every format error surfaces as ArchiveException with a "Format invalid" message; the
        /// overload below appends detail.
        /// </summary>
        private void ThrowFormatInvalid()
        {
            throw new ArchiveException("Format invalid");
        }

        private void ThrowFormatInvalid(string message)
        {
            throw new ArchiveException("Format invalid:" + message);
        }

        /// <summary>
        /// Dispatches streams-info sections until id 0: 6 pack info, 7 folders, 8 substreams. It
        /// returns the pack position from the last pack info, or 0 if there was none.
        /// </summary>
        private long ReadStreamsInfo(ExternalBufferList external, long packPosition, NumberList packSizes, BitVector packDigestsDefined, IndexList packDigests, global::FolderList folders, IndexList numUnpackStreams, NumberList unpackSizes, BitVector digestsDefined, IndexList digests)
        {
            long dataOffset = 0L;
            while (true)
            {
                int type = ReadId();
                // Here large ids are fatal, unlike ReadFilesInfo, which skips them.
                if (type > 1073741824)
                {
                    ThrowFormatInvalid();
                }
                switch (type)
                {
                    case 0:
                        return dataOffset;
                    case 6:
                        dataOffset = ReadPackInfo(packPosition, packSizes, packDigestsDefined, packDigests);
                        break;
                    case 7:
                        ReadUnpackInfo(external, folders);
                        break;
                    case 8:
                        ReadSubStreamsInfo(folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
                        break;
                    default:
                        ThrowFormatInvalid();
                        break;
                }
            }
        }

        /// <summary>
        /// Fills numUnpackStreams, unpackSizes and per-stream digests. type carries the last id
        /// read from one phase into the next, so the size and digest phases depend on which id
        /// ended the count loop.
        /// </summary>
        private void ReadSubStreamsInfo(global::FolderList folders, IndexList numUnpackStreams, NumberList unpackSizes, BitVector digestsDefined, IndexList digests)
        {
            numUnpackStreams.J();
            int type;
            while (true)
            {
                type = ReadId();
                if (type == 13)
                {
                    for (int i = 0; i < folders.v(); i++)
                    {
                        numUnpackStreams.L(ReadNum());
                    }
                }
                else
                {
                    // Ids 10, 9 and 0 end the count loop and are handled below. Other ids go to
                    // SkipData.
                    if (type == 10 || type == 9 || type == 0)
                    {
                        break;
                    }
                    SkipData();
                }
            }
            // When numUnpackStreams.L() holds after the loop, each folder gets a count of 1.
            if (numUnpackStreams.L())
            {
                for (int i = 0; i < folders.v(); i++)
                {
                    numUnpackStreams.L(1);
                }
            }
            // For a folder with count n, n-1 sizes are read, only when the id is 9, and the last
            // size is GetUnpackSize minus their sum. Example: count 3, sizes 10 and 20, unpack
            // size 100 give 10, 20, 70. A count of 0 adds nothing.
            for (int i = 0; i < numUnpackStreams.v(); i++)
            {
                int count = numUnpackStreams.P(i);
                if (count != 0)
                {
                    long sum = 0L;
                    for (int j = 1; j < count; j++)
                    {
                        if (type == 9)
                        {
                            long size = ReadNumber();
                            unpackSizes.L(size);
                            sum += size;
                        }
                    }
                    unpackSizes.L(folders.i(i).GetUnpackSize() - sum);
                }
            }
            // Moves past the sizes to the id that starts the digest phase.
            if (type == 9)
            {
                type = ReadId();
            }
            // Folders with exactly one stream and their own HasCrc reuse folder.Crc and need no
            // stored digest. Example: counts [1 with CRC, 2] give numDigests 2 and numDigestsTotal
            // 3.
            int numDigests = 0;
            int numDigestsTotal = 0;
            for (int i = 0; i < folders.v(); i++)
            {
                int count = numUnpackStreams.P(i);
                if (count != 1 || !folders.i(i).HasCrc)
                {
                    numDigests += count;
                }
                numDigestsTotal += count;
            }
            while (true)
            {
                // Stored digests are consumed in folder order, interleaved with reused folder
                // CRCs, giving one entry per stream in the same order as unpackSizes.
                if (type == 10)
                {
                    BitVector defined = new BitVector();
                    IndexList values = new IndexList();
                    ReadHashDigests(numDigests, defined, values);
                    int digestIndex = 0;
                    for (int i = 0; i < folders.v(); i++)
                    {
                        int count = numUnpackStreams.P(i);
                        Folder folder = folders.i(i);
                        if (count == 1 && folder.HasCrc)
                        {
                            digestsDefined.L(true);
                            digests.L(folder.Crc);
                        }
                        else
                        {
                            for (int j = 0; j < count; j++)
                            {
                                digestsDefined.L(defined.O(digestIndex));
                                digests.L(values.P(digestIndex));
                                digestIndex++;
                            }
                        }
                    }
                }
                else
                {
                    // On id 0, if digestsDefined.L() holds, both digest lists are filled with
                    // numDigestsTotal undefined zero entries so that ReadFilesInfo can still index
                    // them.
                    if (type == 0)
                    {
                        if (digestsDefined.L())
                        {
                            FillBoolVector(digestsDefined, numDigestsTotal, false);
                            digests.J();
                            for (int i = 0; i < numDigestsTotal; i++)
                            {
                                digests.L(0);
                            }
                        }
                        return;
                    }
                    SkipData();
                }
                type = ReadId();
            }
        }

        /// <summary>
        /// Reads the pack position and stream count, waits for id 9, then reads one size per pack
        /// stream. An optional id 10 section gives their digests. The incoming packPosition is
        /// overwritten; the value read is returned, and ReadEncodedHeader uses it as a data offset.
        /// </summary>
        private long ReadPackInfo(long packPosition, NumberList packSizes, BitVector packDigestsDefined, IndexList packDigests)
        {
            packPosition = ReadNumber();
            int numPackStreams = ReadNum();
            WaitAttribute(9);
            packSizes.J();
            for (int i = 0; i < numPackStreams; i++)
            {
                packSizes.L(ReadNumber());
            }
            while (true)
            {
                int type = ReadId();
                if (type == 0)
                {
                    break;
                }
                if (type == 10)
                {
                    ReadHashDigests(numPackStreams, packDigestsDefined, packDigests);
                }
                else
                {
                    SkipData();
                }
            }
            // Without digests, every pack stream gets an undefined zero digest, so later indexing
            // by stream stays in range.
            if (packDigestsDefined.L())
            {
                FillBoolVector(packDigestsDefined, numPackStreams, false);
                packDigests.J();
                for (int i = 0; i < numPackStreams; i++)
                {
                    packDigests.L(0);
                }
            }
            return packPosition;
        }

        /// <summary>
        /// Undefined entries get digest 0, so defined must be checked to tell a real zero from a
        /// missing digest.
        /// </summary>
        private void ReadHashDigests(int count, BitVector defined, IndexList digests)
        {
            ReadOptionalBoolVector(count, defined);
            digests.J();
            for (int i = 0; i < count; i++)
            {
                int digest = 0;
                if (defined.O(i))
                {
                    digest = ReadUInt32();
                }
                digests.L(digest);
            }
        }

        /// <summary>
        /// Expects id 11, the folder count, an optional external switch, then each folder's coders.
        /// After id 12 comes one unpack size per coder output of each folder, in folder order. An
        /// optional id 10 then gives per-folder CRCs.
        /// </summary>
        private void ReadUnpackInfo(ExternalBufferList external, global::FolderList folders)
        {
            WaitAttribute(11);
            int numFolders = ReadNum();
            ReadExternal(external);
            folders.J();
            for (int i = 0; i < numFolders; i++)
            {
                Folder folder = new Folder();
                folders.L(folder);
                ReadFolder(folder);
            }
            WaitAttribute(12);
            for (int i = 0; i < numFolders; i++)
            {
                Folder folder = folders.i(i);
                // The number of sizes read equals the sum of numOutStreams over the folder's
                // coders.
                int numOutStreams = folder.GetTotalOutputSize();
                for (int j = 0; j < numOutStreams; j++)
                {
                    folder.UnpackSizes.L(ReadNumber());
                }
            }
            while (true)
            {
                int type = ReadId();
                if (type == 0)
                {
                    return;
                }
                if (type == 10)
                {
                    BitVector defined = new BitVector();
                    IndexList values = new IndexList();
                    ReadHashDigests(numFolders, defined, values);
                    for (int i = 0; i < numFolders; i++)
                    {
                        Folder folder = folders.i(i);
                        folder.HasCrc = defined.O(i);
                        folder.Crc = values.P(i);
                    }
                }
                else
                {
                    SkipData();
                }
            }
        }

        /// <summary>
        /// Reads streams info for a packed header, then reads those bytes at baseOffset plus the
        /// returned pack position. It decodes them with the first folder's coders and the archive
        /// password, verifies the CRC when present, and makes the result the current read buffer.
        /// Returns the pack position.
        /// </summary>
        private long ReadEncodedHeader(long baseOffset, long packPosition, ExternalBufferList external)
        {
            NumberList packSizes = new NumberList();
            BitVector packDigestsDefined = new BitVector();
            IndexList packDigests = new IndexList();
            global::FolderList folders = new global::FolderList();
            IndexList numUnpackStreams = new IndexList();
            NumberList unpackSizes = new NumberList();
            BitVector digestsDefined = new BitVector();
            IndexList digests = new IndexList();
            long dataOffset = ReadStreamsInfo(null, packPosition, packSizes, packDigestsDefined, packDigests, folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
            // Only the first folder is used, regardless of how many the streams info declared.
            Folder folder = folders.i(0);
            PackList packStreams = new PackList();
            long offset = 0L;
            for (int i = 0; i < packSizes.v(); i++)
            {
                PackSegment segment = new PackSegment();
                segment.Offset = offset;
                segment.Size = packSizes.C(i);
                segment.StreamIndex = packDigests.P(i);
                offset += segment.Size;
                packStreams.L(segment);
            }
            UsesEncryption = folder.UsesAes();
            // FirstPackStream is set to 1 for this folder directly, without going through the
            // substream counts.
            folder.FirstPackStream = 1;
            long packSize = packSizes.C(0);
            long available;
            try
            {
                available = stream.m() - (baseOffset + dataOffset);
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
            // The first pack size must fit an int and must not exceed stream.m() minus the start
            // offset, which bounds the allocation below.
            if (packSize < 0L || packSize > int.MaxValue || packSize > available)
            {
                ThrowFormatInvalid("Packed header size invalid");
            }
            byte[] packed = new byte[(int)packSize];
            // Example: baseOffset 32 and dataOffset 1000 read packSize bytes starting at 1032,
            // through a WindowStream bounded to that size.
            new WindowStream(stream, baseOffset + dataOffset, packSize).Read(packed, 0, packed.Length);
            ArchiveStream input = null;
            try
            {
                input = new ArchiveStream(packed);
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
            // ignoreUpdater true makes PrepareFolderDecryption use only password. A null or empty
            // password with a filter coder throws code 105.
            PrepareFolderDecryption(folder, 0, null, true, password);
            TempFileBuffer output = new TempFileBuffer("");
            DecodeFolder(folder, packStreams, "", input, output);
            byte[] header = output.GetBuffer();
            // Compared on the low 32 bits of both values. A mismatch throws code 253 before the
            // buffer is replaced.
            if (folder.HasCrc)
            {
                Crc32 crc = new Crc32();
                crc.i();
                crc.q(header, 0, (int)output.GetLength());
                if ((int)(crc.q() & uint.MaxValue) != (int)(folder.Crc & 0xFFFFFFFFL))
                {
                    throw new ArchiveException(253, "Decompressed header CRC failed.");
                }
            }
            // From here, ReadId calls in ReadDatabase parse the decoded header instead of the raw
            // stream.
            SetBuffer(header, header.Length);
            return dataOffset;
        }

        /// <summary>
        /// Reads the coder descriptors, the bind pairs and the pack stream indices of one folder.
        /// </summary>
        private void ReadFolder(Folder folder)
        {
            int numCoders = ReadNum();
            folder.CoderDescriptors.J();
            int numInStreamsTotal = 0;
            int numOutStreamsTotal = 0;
            for (int i = 0; i < numCoders; i++)
            {
                int flags = ReadByte();
                // The low 4 bits give the method id length. Flag 16 means explicit stream counts,
                // flag 32 a properties blob, and flag 128 is rejected.
                int idSize = flags & 15;
                byte[] idBytes = new byte[15];
                ReadBytes(idBytes, 0, idSize);
                if (idSize > 8)
                {
                    ThrowFormatInvalid();
                }
                long methodId = 0L;
                for (int j = 0; j < idSize; j++)
                {
                    // The id is big-endian: bytes 03 01 01 produce 0x030101.
                    long value = idBytes[idSize - 1 - j] & 255L;
                    methodId |= value << 8 * j;
                }
                CoderInfo info = CoderInfo.Create(methodId);
                folder.CoderDescriptors.L(info);
                if ((flags & 16) != 0)
                {
                    info.numInStreams = ReadNum();
                    info.numOutStreams = ReadNum();
                }
                else
                {
                    info.numInStreams = 1;
                    info.numOutStreams = 1;
                }
                if ((flags & 32) != 0)
                {
                    int propertiesSize = ReadNum();
                    info.properties = new byte[propertiesSize];
                    ReadBytes(info.properties, 0, propertiesSize);
                }
                if ((flags & 128) != 0)
                {
                    ThrowFormatInvalid();
                }
                numInStreamsTotal += info.numInStreams;
                numOutStreamsTotal += info.numOutStreams;
            }
            // A folder with k output streams has k-1 bind pairs. Example: two coders with one
            // input and one output each give 1 bind pair and 2 - 1 = 1 pack stream. With zero
            // coders, the single-pack-stream search finds nothing and throws.
            int numBindPairs = numOutStreamsTotal - 1;
            folder.BindPairs.J();
            for (int i = 0; i < numBindPairs; i++)
            {
                BindPair pair = new BindPair();
                pair.InIndex = ReadNum();
                pair.OutIndex = ReadNum();
                folder.BindPairs.L(pair);
            }
            if (numInStreamsTotal < numBindPairs)
            {
                ThrowFormatInvalid();
            }
            int numPackStreams = numInStreamsTotal - numBindPairs;
            folder.PackStreamIndices.J();
            // With one pack stream, that stream is the first input not bound by any pair;
            // otherwise the indices are listed explicitly.
            if (numPackStreams == 1)
            {
                for (int i = 0; i < numInStreamsTotal; i++)
                {
                    if (folder.FindBindPairForInStream(i) < 0)
                    {
                        folder.PackStreamIndices.L(i);
                        break;
                    }
                }
                if (folder.PackStreamIndices.v() != 1)
                {
                    ThrowFormatInvalid();
                }
            }
            else
            {
                for (int i = 0; i < numPackStreams; i++)
                {
                    folder.PackStreamIndices.L(ReadNum());
                }
            }
        }

        /// <summary>
        /// Resets the vector, then adds count copies of value.
        /// </summary>
        private static void FillBoolVector(BitVector vector, int count, bool value)
        {
            vector.J();
            for (int i = 0; i < count; i++)
            {
                vector.L(value);
            }
        }

        /// <summary>
        /// Little-endian: bytes 0x34, 0x12 give 0x1234.
        /// </summary>
        private static int ReadUInt16(byte[] data, int offset)
        {
            int result = 0;
            for (int i = 0; i < 2; i++)
            {
                int value = data[offset + i];
                result |= (value & 255) << i * 8;
            }
            return result;
        }

        /// <summary>
        /// Little-endian into an int, so values of 0x80000000 or more come out negative, matching
        /// the int checksums from ComputeCrc.
        /// </summary>
        private static int ReadUInt32(byte[] data, int offset)
        {
            int result = 0;
            for (int i = 0; i < 4; i++)
            {
                int value = data[offset + i];
                result |= (value & 255) << i * 8;
            }
            return result;
        }

        /// <summary>
        /// Both halves are masked to 32 bits before combining, so a negative low half does not
        /// spill into the high half.
        /// </summary>
        private static long ReadUInt64(byte[] data, int offset)
        {
            return (0xFFFFFFFFL & ReadUInt32(data, offset + 4)) << 32 | 0xFFFFFFFFL & ReadUInt32(data, offset);
        }

        /// <summary>
        /// Reads an optional defined vector, an optional external buffer switch, then 8 bytes per
        /// defined entry; undefined entries become 0.
        /// </summary>
        private void ReadUInt64Vector(ExternalBufferList external, NumberList values, int count)
        {
            BitVector defined = new BitVector();
            ReadOptionalBoolVector(count, defined);
            ReadExternal(external);
            for (int i = 0; i < count; i++)
            {
                long value = 0L;
                if (defined.O(i))
                {
                    value = ReadUInt64();
                }
                values.L(value);
            }
        }

        /// <summary>
        /// One bit per entry, most significant bit first, with a new byte every 8 entries. Example:
        /// count 10 reads two bytes and uses the top two bits of the second.
        /// </summary>
        private void ReadBoolVector(int count, BitVector vector)
        {
            vector.J();
            int current = 0;
            int mask = 0;
            for (int i = 0; i < count; i++)
            {
                if (mask == 0)
                {
                    current = ReadByte();
                    mask = 128;
                }
                vector.L((current & mask) != 0);
                mask >>= 1;
            }
        }

        /// <summary>
        /// A leading zero byte means an explicit bit vector follows. Any other value marks all
        /// count entries true and reads no further bytes.
        /// </summary>
        private void ReadOptionalBoolVector(int count, BitVector vector)
        {
            if (ReadByte() == 0)
            {
                ReadBoolVector(count, vector);
                return;
            }
            vector.J();
            for (int i = 0; i < count; i++)
            {
                vector.L(true);
            }
        }

        /// <summary>
        /// Skips ids until the wanted one. Each other id is followed by exactly one consumed byte,
        /// and reaching id 0 first throws.
        /// </summary>
        private void WaitAttribute(int attribute)
        {
            while (true)
            {
                int type = ReadId();
                if (type == attribute)
                {
                    return;
                }
                if (type == 0)
                {
                    ThrowFormatInvalid();
                }
                ReadByte();
            }
        }

        private void SkipData()
        {
        }

        /// <summary>
        /// Consumes count bytes one at a time through ReadByte, so it drains the in-memory buffer
        /// before touching the stream.
        /// </summary>
        private void SkipBytes(long count)
        {
            for (long i = 0L; i < count; i++)
            {
                ReadByte();
            }
        }

        /// <summary>
        /// Reads two-byte little-endian units, each cast to char, until a zero unit. The terminator
        /// is consumed but not returned.
        /// </summary>
        private string ReadName()
        {
            CharBuilder builder = new CharBuilder();
            byte[] chars = new byte[2];
            while (true)
            {
                ReadBytes(chars, 0, 2);
                int value = ReadUInt16(chars, 0);
                if (value == 0)
                {
                    return builder.C();
                }
                builder.hS((char)value);
            }
        }

        /// <summary>
        /// Section ids are variable-length numbers with the high bits dropped by the int cast.
        /// </summary>
        private int ReadId()
        {
            return (int)ReadNumber();
        }

        private int ReadNum()
        {
            return (int)ReadNumber();
        }

        /// <summary>
        /// Each leading 1 bit of the first byte adds one following byte, placed little-endian; the
        /// first byte's bits below the first 0 form the top part. Example: 0x05 gives 5. 0x81 then
        /// 0x23 gives 0x23 plus 1 &lt;&lt; 8, which is 291. At most 8 extra bytes are read.
        /// </summary>
        private long ReadNumber()
        {
            int first = ReadByte();
            int mask = 128;
            long value = 0L;
            for (int i = 0; i < 8; i++)
            {
                if ((first & mask) == 0)
                {
                    long high = first & (mask - 1);
                    value += high << i * 8;
                    return value;
                }
                long next = ReadByte();
                value |= next << 8 * i;
                mask >>= 1;
            }
            return value;
        }

        private int ReadUInt32()
        {
            byte[] data = new byte[4];
            ReadBytes(data, 0, 4);
            return ReadUInt32(data, 0);
        }

        private long ReadUInt64()
        {
            byte[] data = new byte[8];
            ReadBytes(data, 0, 8);
            return ReadUInt64(data, 0);
        }

        /// <summary>
        /// Stops at the end of data and returns how many bytes were stored, which is less than
        /// count only when data is too short. Each byte comes from ReadByte.
        /// </summary>
        private int ReadBytes(byte[] data, int offset, int count)
        {
            int read = 0;
            for (int i = 0; i < count; i++)
            {
                int index = offset + i;
                if (index >= data.Length)
                {
                    break;
                }
                data[index] = (byte)ReadByte();
                read++;
            }
            return read;
        }

        /// <summary>
        /// Serves bytes from the in-memory buffer while one is set. It drops the buffer once the
        /// position reaches buffer.Length or bufferLength, so the read that follows goes to the
        /// stream. Stream IOExceptions become ArchiveException. Results are always 0 to 255.
        /// </summary>
        private int ReadByte()
        {
            if (buffer != null && buffer.Length != 0)
            {
                byte value = buffer[bufferPosition];
                bufferPosition++;
                if (bufferPosition >= buffer.Length || bufferPosition >= bufferLength)
                {
                    buffer = null;
                    bufferPosition = 0;
                    bufferLength = 0;
                }
                return value & 255;
            }
            try
            {
                return stream.u() & 255;
            }
            catch (IOException e)
            {
                throw new ArchiveException(e);
            }
        }
    }
}
