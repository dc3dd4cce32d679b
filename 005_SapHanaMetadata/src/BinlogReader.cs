/*
 * Reads a MySQL binary log file event by event and turns each event into one of the small event
 * classes below, decoding row images into boxed column values and small date and time objects.
 * BinlogReader keeps one large buffer filled from a file reader. Every primitive read first calls
 * EnsureAvailable, which may compact and refill the buffer, and then advances both the buffer
 * offset and an absolute file position. ReadNextEvent is a state machine: it checks the four magic
 * bytes, reads the first header to fix the binlog version, and then reads one header and one body
 * per call until it returns null. Table map events are kept by table id, so a rows event can be
 * decoded only after the table map for its id has been read. Open must run before ReadNextEvent,
 * and Close hands the file reader back.
 */
namespace SapHana.Metadata {
    using System;
    using System.IO;

    internal class BinlogReader
    {
        /// <summary>
        /// Source of file bytes, created by Open and passed to aMw in Close.
        /// </summary>
        private FileReader fileReader;
        /// <summary>
        /// Set as soon as a read returns fewer bytes than asked for. After that, RefillIfNeeded
        /// does nothing and FillBuffer throws, so a read that runs past the buffered bytes fails
        /// instead of waiting for more data.
        /// </summary>
        private bool endOfFile;
        /// <summary>
        /// Count of valid bytes in buffer, counted from index 0.
        /// </summary>
        private int bufferLength;
        /// <summary>
        /// Index in buffer of the next unread byte. FillBuffer resets it to 0 when it moves the
        /// unread tail to the front.
        /// </summary>
        private int bufferOffset;
        /// <summary>
        /// Absolute count of bytes consumed since the start of the file. FillBuffer does not reset
        /// it, so it can be compared with eventEndPosition across refills.
        /// </summary>
        private int position;
        /// <summary>
        /// Offset given to Open. Once the format description event has been read, a value above 4
        /// is written into position.
        /// </summary>
        private int startPosition;
        /// <summary>
        /// Table map events stored under their table id. ReadRowsData and GetTableMap look them up
        /// through tableMaps.i.
        /// </summary>
        private IndexMap<long, TableMapEvent> tableMaps = new IndexMap<long, TableMapEvent>();
        /// <summary>
        /// Parser state for ReadNextEvent: 0 start, 1 expect the magic bytes, 2 first event header,
        /// 3 any later header, 4 event body, -1 finished.
        /// </summary>
        private int state;
        /// <summary>
        /// The first four bytes a file must hold. State 1 compares them byte by byte and throws on
        /// any mismatch.
        /// </summary>
        private static byte[] BinlogMagic = { 0xfe, 0x62, 0x69, 0x6e };
        /// <summary>
        /// 8388608 bytes, which is 8 MiB. EnsureAvailable rejects a single read longer than this
        /// before it tries to refill.
        /// </summary>
        private byte[] buffer = new byte[8388608];
        /// <summary>
        /// Header fields of the event being read. Each new header overwrites them, and
        /// ReadNextEvent copies timestamp and server id into the result.
        /// </summary>
        private int eventTimestamp;
        /// <summary>
        /// Starts at 1 until the first header is seen. Values above 1 mean every header carries a
        /// 4-byte end position and 2-byte flags, giving 19 header bytes instead of 13.
        /// </summary>
        private int binlogVersion = 1;
        private int eventType;
        private int serverId;
        private int eventSize;
        /// <summary>
        /// Set when a type 15 event is read. ReadTableId takes post-header lengths from it, and
        /// before it is set GetPostHeaderLength returns -1.
        /// </summary>
        private FormatDescriptionEvent formatDescription;
        /// <summary>
        /// Chooses between the newer packed layouts and the older integer layouts when decoding
        /// column types 17, 18 and 19. ReadFormatDescriptionEvent resets it from the server version
        /// string.
        /// </summary>
        internal bool isMysql56Plus = true;
        /// <summary>
        /// The rows event most recently started by ReadRowsEvent. ReadRowsData fills this object,
        /// which lets a caller who turned on skipRowData decode the rows later.
        /// </summary>
        private RowsEvent currentRowsEvent;
        /// <summary>
        /// When true, ReadRowsEvent stops after the table id. The caller must then call
        /// ReadRowsData or FinishEvent before the next ReadNextEvent, or the next header would be
        /// read from the middle of this event.
        /// </summary>
        private bool skipRowData;
        /// <summary>
        /// Absolute position just past the current event. GetRemaining, SkipEvent and
        /// SkipToEventEnd measure against it.
        /// </summary>
        private int eventEndPosition;
        private int eventFlags;
        /// <summary>
        /// Flat list of triples: a column type code, a small integer, and a type name.
        /// </summary>
        private static object[] ColumnTypeInfo = new object[] {
            0, 2, "DECIMAL", 1, 0, "TINY", 2, 0, "SHORT", 3, 0, "LONG", 4, 1, 
            "FLOAT", 5, 1, "DOUBLE", 6, 0, "NULL", 7, 0, "TIMESTAMP", 8, 0, "LONGLONG", 9, 0, 
            "INT24", 10, 0, "DATE", 11, 0, "TIME", 12, 0, "DATETIME", 13, 0, "YEAR", 14, 0, "NEWDATE", 15, 2, 
            "VARCHAR", 16, 0, "BIT", 17, 0, "TIMESTAMP2", 18, 0, "DATETIME2", 19, 0, "TIME2", 
            245, 1, "JSON", 246, 2, "NEWDECIMAL", 247, 2, "ENUM", 248, 2, "SET", 249, 0, 
            "TINY_BLOB", 250, 0, "MEDIUM_BLOB", 251, 0, "LONG_BLOB", 252, 1, "BLOB", 253, 2, "VAR_STRING", 
            254, 2, "STRING", 255, 0, "GEOMETRY"
        };

        /// <summary>
        /// Prepares the reader: it opens the file, fills the buffer with a first read and stores
        /// the start offset. No event is parsed here.
        /// </summary>
        public void Open(string path, int startOffset)
        {
            FileInfoReader file = new FileInfoReader(path);
            // Throws unless both file checks L and Hr return true.
            if (!file.L() || !file.Hr())
            {
                throw new System.Exception("File not found, path: " + path);
            }
            this.fileReader = new FileReader(file);
            int read = this.fileReader.H(this.buffer, 0, buffer.Length);
            // A first read that does not fill the whole 8 MiB buffer means the file fits in
            // memory, so no later refill is attempted.
            if (read < buffer.Length)
            {
                this.endOfFile = true;
            }
            // A read count of 0 or less is treated as an empty file and throws.
            if (read > 0)
            {
                this.bufferLength = read;
            }
            else
            {
                throw new System.Exception("This file is empty, path: " + path);
            }
            this.position = 0;
            this.startPosition = startOffset;
        }

        /// <summary>
        /// Called after each event so that the next header does not straddle the buffer end. It
        /// refills when fewer than 8192 bytes of the buffer array lie past bufferOffset. For
        /// example, an offset of 8,384,000 leaves 4,608 bytes and triggers a refill, even if many
        /// of those bytes are still unread.
        /// </summary>
        private void RefillIfNeeded()
        {
            if (this.endOfFile)
            {
                return;
            }
            if (buffer.LongLength - bufferOffset < 8192)
            {
                this.FillBuffer();
            }
        }

        /// <summary>
        /// Compacts the buffer and reads more file data behind the unread bytes. The position field
        /// is left unchanged, so absolute offsets stay valid across refills.
        /// </summary>
        private void FillBuffer()
        {
            if (endOfFile)
            {
                throw new IOException("Unexpected EOF while parsing");
            }
            // The unread tail runs from bufferOffset to bufferLength. For example, bufferLength
            // 8,388,608 with offset 8,385,000 leaves 3,608 bytes, which move to index 0 and leave
            // 8,385,000 free bytes for the read.
            int remaining = bufferLength - bufferOffset;
            BufferUtils.H(buffer, bufferOffset, buffer, 0, remaining);
            this.bufferLength = remaining;
            this.bufferOffset = 0;
            int free = buffer.Length - remaining;
            int read = this.fileReader.H(buffer, remaining, free);
            // A short read marks the end of the file. A later call to this method then throws
            // IOException instead of reading again.
            if (read < free)
            {
                this.endOfFile = true;
            }
            if (read > 0)
            {
                this.bufferLength += read;
            }
        }

        public void SetSkipRowData(bool skip)
        {
            this.skipRowData = skip;
        }

        public int GetEventEndPosition()
        {
            return eventEndPosition;
        }

        public TableMapEvent GetTableMap(long tableId)
        {
            return tableMaps.i(tableId);
        }

        public void Close()
        {
            if (fileReader != null)
            {
                fileReader.aMw();
            }
        }

        /// <summary>
        /// Precondition for every primitive read: after this returns, at least count unread bytes
        /// start at bufferOffset. It does nothing when enough is buffered and refills at most once.
        /// At end of file the refill itself throws IOException, and the EvaluationException below
        /// is raised only when the file is still open but holds too few bytes.
        /// </summary>
        private void EnsureAvailable(int count)
        {
            if (count < 0)
            {
                throw new EvaluationException(null, "Invalid read size " + count);
            }
            int available = bufferLength - bufferOffset;
            if (available >= count)
            {
                return;
            }
            // A request larger than the whole buffer could never be satisfied, so it fails before
            // any data is moved.
            if (buffer.LongLength < count)
            {
                throw new EvaluationException(null, "Insufficient incoming buffer to read.");
            }
            this.FillBuffer();
            available = bufferLength - bufferOffset;
            if (available < count)
            {
                throw new EvaluationException(null, "Unread file size is " + available + ", but required size is " + count);
            }
        }

        private void SkipByte()
        {
            this.Skip(1);
        }

        /// <summary>
        /// Reads a little-endian 32-bit value. The return value is computed before the finally
        /// block runs, so the offset moves only after the read. A failed EnsureAvailable, which
        /// sits outside the try, consumes nothing.
        /// </summary>
        private int ReadInt32()
        {
            this.EnsureAvailable(4);
            try
            {
                return BinaryReaderBase.GetInt32LE(buffer, bufferOffset);
            }
            finally
            {
                bufferOffset += 4;
                position += 4;
            }
        }

        private int ReadByte()
        {
            this.EnsureAvailable(1);
            try
            {
                return BinaryReaderBase.GetByteAt(buffer, bufferOffset);
            }
            finally
            {
                bufferOffset++;
                position++;
            }
        }

        private int ReadUInt16()
        {
            this.EnsureAvailable(2);
            try
            {
                return BinaryReaderBase.GetUInt16LE(buffer, bufferOffset);
            }
            finally
            {
                bufferOffset += 2;
                position += 2;
            }
        }

        /// <summary>
        /// Builds an unsigned 24-bit value from three little-endian bytes. For example, bytes 01 02
        /// 03 give 0x030201, which is 197121.
        /// </summary>
        private int ReadUInt24()
        {
            this.EnsureAvailable(3);
            try
            {
                return buffer[bufferOffset + 2] << 16 | buffer[bufferOffset + 1] << 8 | buffer[bufferOffset];
            }
            finally
            {
                bufferOffset += 3;
                position += 3;
            }
        }

        /// <summary>
        /// Reads count bytes as an unsigned little-endian integer, shifting byte i left by 8*i. The
        /// up-front EnsureAvailable keeps all bytes in one buffer window, so the per-byte reads
        /// cannot trigger a refill partway through. For example, bytes 34 12 with count 2 give
        /// 0x1234, which is 4660. A count of 0 gives 0 and consumes nothing.
        /// </summary>
        private long ReadLittleEndian(int count)
        {
            this.EnsureAvailable(count);
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value |= ((long)ReadByte()) << (i << 3);
            }
            return value;
        }

        private long ReadInt64()
        {
            this.EnsureAvailable(8);
            try
            {
                return BinaryReaderBase.GetInt64LE(buffer, bufferOffset);
            }
            finally
            {
                // Passes false because EnsureAvailable has already checked these 8 bytes.
                Advance(8, false);
            }
        }

        /// <summary>
        /// Storage size of one part of a packed decimal. Each full group of 9 digits takes 4 bytes,
        /// and the leftover digits take 1 to 4 bytes as the switch shows. For example, 14 digits
        /// make one group (4 bytes) plus 5 leftover digits (3 bytes), 7 bytes in all. Zero digits
        /// need zero bytes.
        /// </summary>
        private int GetDecimalBytes(int digits)
        {
            int fullBytes = digits / 9 * 4;
            int leftoverDigits = digits % 9;
            int leftoverBytes = 0;
            switch (leftoverDigits)
            {
                case 1:
                case 2:
                {
                    leftoverBytes = 1;
                    break;
                }
                case 3:
                case 4:
                {
                    leftoverBytes = 2;
                    break;
                }
                case 5:
                case 6:
                {
                    leftoverBytes = 3;
                    break;
                }
                case 7:
                case 8:
                {
                    leftoverBytes = 4;
                    break;
                }
            }
            return fullBytes + leftoverBytes;
        }

        /// <summary>
        /// Appends the text of one digit group. It returns false without appending when the value
        /// is 0 and no padding is asked for, which ReadDecimal relies on to drop leading zero
        /// groups. With padLeft, zeros are added before the text up to width. For example, width 9
        /// and value 42 give 000000042.
        /// </summary>
        private bool AppendDigits(TextBuilder builder, int width, int value, bool padLeft)
        {
            if (value == 0 && !padLeft)
            {
                return false;
            }
            string text = StringUtil.aYN(value);
            if (padLeft)
            {
                int length = text.Length;
                if (width > length)
                {
                    for (int i = 0; i < width - length; i++)
                    {
                        builder.acM("0");
                    }
                }
            }
            builder.acM(text);
            return true;
        }

        /// <summary>
        /// Writes one half of a packed decimal, stored as big-endian groups. In the integer half
        /// the short leftover group comes first, then the 9-digit words. In the fraction half the
        /// full words come first and the leftover group comes last. The return value is the change
        /// in builder.R(), which ReadDecimal treats as the number of integer digits written.
        /// </summary>
        private int AppendDecimalPart(TextBuilder builder, byte[] data, int digits, bool isIntegerPart)
        {
            int startLength = builder.R();
            if (data == null || data.Length == 0)
            {
                return 0;
            }
            int fullWords = digits / 9;
            int leftoverDigits = digits % 9;
            int leftoverBytes = 0;
            int offset = 0;
            // Fraction digits keep their zeros: every word is padded to 9 digits, and the leftover
            // group to its own digit count. For example, scale 4 with a stored value of 50 gives
            // 0050.
            if (!isIntegerPart)
            {
                for (int i = 0; i < fullWords; i++)
                {
                    int word = BinaryReaderBase.GetInt32BE(data, i * 4);
                    this.AppendDigits(builder, 9, word, true);
                    offset += 4;
                }
            }
            if (leftoverDigits > 0)
            {
                int partial = 0;
                switch (leftoverDigits)
                {
                    case 1:
                    case 2:
                    {
                        leftoverBytes = 1;
                        partial = BinaryReaderBase.GetByteAt(data, offset);
                        break;
                    }
                    case 3:
                    case 4:
                    {
                        leftoverBytes = 2;
                        partial = BinaryReaderBase.GetUInt16BE(data, offset);
                        break;
                    }
                    case 5:
                    case 6:
                    {
                        leftoverBytes = 3;
                        partial = BinaryReaderBase.GetUInt24BE(data, offset);
                        break;
                    }
                    case 7:
                    case 8:
                    {
                        leftoverBytes = 4;
                        partial = BinaryReaderBase.GetInt32BE(data, offset);
                        break;
                    }
                }
                // In the integer half padLeft is false, so a zero leading group is skipped and no
                // leading zeros appear.
                this.AppendDigits(builder, leftoverDigits, partial, !isIntegerPart);
            }
            if (isIntegerPart)
            {
                // Padding starts only after some digit has been written. This way a zero leading
                // word is dropped, while a zero word after real digits still becomes nine zeros.
                bool hasDigits = builder.R() > 0;
                for (int i = 0; i < fullWords; i++)
                {
                    int word = BinaryReaderBase.GetInt32BE(data, leftoverBytes + i * 4);
                    hasDigits = this.AppendDigits(builder, 9, word, hasDigits);
                }
            }
            return builder.R() - startLength;
        }

        /// <summary>
        /// Decodes a packed decimal with precision total digits and scale fraction digits. The
        /// integer bytes are followed by the fraction bytes. For example, precision 5 and scale 2
        /// give 2 integer bytes and 1 fraction byte. Bytes 80 7B 2D have the sign bit set, so the
        /// value is positive; after that bit is cleared the integer bytes read 0x007B, which is
        /// 123, and the fraction byte 0x2D gives 45. The result is 123.45.
        /// </summary>
        private decimal ReadDecimal(int precision, int scale)
        {
            int integerBytes = GetDecimalBytes(precision - scale);
            int fractionBytes = GetDecimalBytes(scale);
            this.EnsureAvailable(integerBytes + fractionBytes);
            try
            {
                bool negative = false;
                byte[] integerPart = new byte[integerBytes];
                BufferUtils.H(buffer, bufferOffset, integerPart, 0, integerBytes);
                byte[] fractionPart = new byte[fractionBytes];
                BufferUtils.H(buffer, bufferOffset + integerBytes, fractionPart, 0, fractionBytes);
                // The sign sits in the high bit of the first stored byte, which is in the fraction
                // part when there are no integer digits.
                byte[] signPart = integerBytes > 0 ? integerPart : fractionPart;
                // A clear sign bit means the value is negative and every stored byte is the
                // inverse of the magnitude, so both parts are inverted back before their digits
                // are read.
                if ((signPart[0] & 0x80) == 0)
                {
                    negative = true;
                    for (int i = 0; i < integerPart.Length; i++)
                    {
                        integerPart[i] = (byte)~integerPart[i];
                    }
                    for (int i = 0; i < fractionPart.Length; i++)
                    {
                        fractionPart[i] = (byte)~fractionPart[i];
                    }
                }
                // The sign bit is cleared after any inversion, leaving only digit bits in the
                // first byte.
                signPart[0] = (byte)(signPart[0] & 0x7f);
                TextBuilder text = new TextBuilder(negative ? "-" : "");
                int integerDigits = this.AppendDecimalPart(text, integerPart, (precision - scale), true);
                // With no integer digits written, a single 0 keeps the text a valid number such as
                // 0.45.
                if (integerDigits == 0)
                {
                    text.acM("0");
                }
                else if (integerDigits > 28)
                {
                    // System.Decimal holds at most 29 integer digits. At exactly 29 digits, a
                    // string comparison with the largest decimal value works numerically because
                    // both strings have the same length, and the minus sign is removed first.
                    bool outOfRange = false;
                    if (integerDigits == 29)
                    {
                        if ((negative ? text.ToString().Substring(1) : text.ToString()).CompareTo("79228162514264337593543950335") > 0)
                        {
                            outOfRange = true;
                        }
                    }
                    else
                    {
                        outOfRange = true;
                    }
                    if (outOfRange)
                    {
                        throw new System.Exception("The Decimal value is out of range, value: " + text.ToString());
                    }
                }
                if (scale > 0)
                {
                    text.acM(".");
                    this.AppendDecimalPart(text, fractionPart, scale, false);
                }
                // The value passes through text so that every digit group can be joined without
                // doing arithmetic. The conversion uses the invariant number format.
                return System.Convert.ToDecimal(text.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
            finally
            {
                // Runs even when the value is out of range, so the decimal's bytes are consumed
                // either way. No second check is needed because EnsureAvailable has already run.
                Advance(integerBytes + fractionBytes, false);
            }
        }

        /// <summary>
        /// Consumes length bytes and passes them with the name utf-8 to StringUtil.z. A length of 0
        /// passes EnsureAvailable at once.
        /// </summary>
        private string ReadString(int length)
        {
            this.EnsureAvailable(length);
            try
            {
                return StringUtil.z(buffer, bufferOffset, length, "utf-8");
            }
            finally
            {
                bufferOffset += length;
                position += length;
            }
        }

        private long ReadPackedInteger()
        {
            return ReadPackedInteger(false);
        }

        /// <summary>
        /// Reads a length-encoded integer. A first byte below 251 is the value itself. A first byte
        /// of 252, 253 or 254 is followed by a 2, 3 or 8-byte little-endian value. A first byte of
        /// 251 or 255 throws. For example, bytes FC 10 27 give 0x2710, which is 10000.
        /// </summary>
        private long ReadPackedInteger(bool unused)
        {
            int first = ReadByte();
            if (first < 251)
            {
                return first;
            }
            if (first == 252)
            {
                return ReadUInt16();
            }
            if (first == 253)
            {
                return ReadUInt24();
            }
            if (first == 254)
            {
                return this.ReadInt64();
            }
            throw new Exception("Invalid length-encoded integer");
        }
        /// <summary>
        /// One length byte followed by that many bytes, so the text is at most 255 bytes long.
        /// </summary>
        private string ReadShortString()
        {
            int length = ReadByte();
            return ReadString(length);
        }

        /// <summary>
        /// Returns a new array holding a copy of the next count bytes. A count of 0 returns an
        /// empty array without touching the buffer.
        /// </summary>
        private byte[] ReadBytes(int count)
        {
            if (count == 0)
            {
                return new byte[0];
            }
            this.EnsureAvailable(count);
            try
            {
                byte[] bytes = new byte[count];
                BufferUtils.H(buffer, bufferOffset, bytes, 0, count);
                return bytes;
            }
            finally
            {
                bufferOffset += count;
                position += count;
            }
        }

        private void Skip(int count)
        {
            Advance(count, true);
        }

        /// <summary>
        /// Moves both cursors together. Callers that have already run EnsureAvailable pass false to
        /// skip a second check. A negative count with ensure set throws in EnsureAvailable.
        /// </summary>
        private void Advance(int count, bool ensure)
        {
            if (ensure)
            {
                this.EnsureAvailable(count);
            }
            bufferOffset += count;
            position += count;
        }

        /// <summary>
        /// Returns the next event, or null once the log is finished. States 0 to 3 consume bytes
        /// and then call this method again to reach state 4, which reads the body. A full call
        /// therefore consumes exactly one header and one body.
        /// </summary>
        public BinlogEvent ReadNextEvent()
        {
            switch (state)
            {
                case 0:
                {
                    state = 1;
                    return ReadNextEvent();
                }
                case 1:
                {
                    // Checks the magic bytes. A file that is too short fails inside ReadBytes.
                    byte[] magic = this.ReadBytes(4);
                    for (int i = 0; i < BinlogMagic.Length; i++)
                    {
                        if (magic[i] != BinlogMagic[i])
                        {
                            throw new System.Exception("This is not a Binlog file.");
                        }
                    }
                    state = 2;
                    return ReadNextEvent();
                }
                case 2:
                {
                    // The first header is 13 bytes: timestamp, type, server id and size. Its event
                    // type and size decide which header layout every later event uses.
                    eventTimestamp = ReadInt32();
                    eventType = ReadByte();
                    serverId = ReadInt32();
                    eventSize = ReadInt32();
                    if (eventType == 1)
                    {
                        // A first event of type 1 with size 69 selects version 1, and with size 75
                        // selects version 3. Type 15 selects version 4. Any other first event
                        // throws.
                        if (eventSize == 69)
                        {
                            binlogVersion = 1;
                        }
                        else if (eventSize == 75)
                        {
                            binlogVersion = 3;
                        }
                        else
                        {
                            throw new Exception("Invalid event size " + eventSize);
                        }
                    }
                    else if (eventType == 15)
                    {
                        binlogVersion = 4;
                    }
                    else
                    {
                        throw new Exception("Unexpected first event " + eventType);
                    }
                    if (binlogVersion > 1)
                    {
                        // For the first event the end position is taken as stored in the header.
                        eventEndPosition = ReadInt32();
                        eventFlags = ReadUInt16();
                    }
                    state = 4;
                    return ReadNextEvent();
                }
                case 3:
                {
                    // Later headers record where the event starts so that its end can be computed.
                    int eventStart = position;
                    eventTimestamp = ReadInt32();
                    eventType = ReadByte();
                    serverId = ReadInt32();
                    eventSize = ReadInt32();
                    if (binlogVersion > 1)
                    {
                        // The stored end position is read and dropped. The end is instead derived
                        // from the start and the size, so it stays correct even when position was
                        // replaced by startPosition. For example, an event starting at 120 with
                        // size 65 ends at 185. With binlogVersion 1 only the 13-byte header is
                        // read.
                        ReadInt32();
                        eventEndPosition = eventStart + eventSize;
                        eventFlags = ReadUInt16();
                    }
                    state = 4;
                    return ReadNextEvent();
                }
                case 4:
                {
                    // Types 1, 2, 4, 15 and 19 are parsed into their own classes. Types 20 to 25
                    // and 30 to 32 are read as rows events. Types 3, 5 to 14, 16 to 18, 26 to 29
                    // and 33 to 35 are skipped to eventEndPosition. Any other type throws.
                    BinlogEvent result = null;
                    if (eventType == 1)
                    {
                        result = this.ReadStartEvent();
                    }
                    else if (eventType == 2)
                    {
                        result = this.ReadQueryEvent();
                    }
                    else if (eventType == 3)
                    {
                        result = this.SkipEvent();
                    }
                    else if (eventType == 4)
                    {
                        result = this.ReadRotateEvent();
                    }
                    else if (eventType == 5)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 6)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 7)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 8)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 9)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 10)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 11)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 12)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 13)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 14)
                    {
                        result = this.SkipEvent();
                    }
                    else if (eventType == 15)
                    {
                        result = this.ReadFormatDescriptionEvent();
                        formatDescription = (FormatDescriptionEvent)result;
                        // Once the format description is known, the absolute position is set to
                        // the requested start offset. Later headers compute their end positions
                        // from this value.
                        if (startPosition > 4)
                        {
                            position = startPosition;
                        }
                    }
                    else if (eventType == 16)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 17)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 18)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 19)
                    {
                        result = this.ReadTableMapEvent();
                    }
                    else if (eventType == 20)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 21)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 22)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 23)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 24)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 25)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 26)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 27)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 28)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 29)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 30)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 31)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 32)
                    {
                        result = ReadRowsEvent();
                    }
                    else if (eventType == 33)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 34)
                    {
                        result = SkipEvent();
                    }
                    else if (eventType == 35)
                    {
                        result = SkipEvent();
                    }
                    else
                    {
                        throw new Exception("Unknown event type " + eventType);
                    }
                    // Header values are copied only after the body has been read, because a body
                    // reader can itself throw.
                    result.ServerId = serverId;
                    result.Timestamp = eventTimestamp;
                    this.RefillIfNeeded();
                    // A rotate event always ends the file. Otherwise, reading stops once the
                    // buffer has no unread bytes left after the refill.
                    if (eventType == 4 || this.bufferOffset >= this.bufferLength)
                    {
                        this.state = -1;
                    }
                    else
                    {
                        this.state = 3;
                    }
                    return result;
                }
                // Both this state and any unknown state return null, which callers treat as the
                // end of the log.
                case -1:
                {
                    return null;
                }
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads a rotate event. The file name length is whatever remains after the header, the
        /// optional 8-byte position and a trailing 4-byte value. With version 4 and an event size
        /// of 47, that is 47 - 19 - 8 - 4, giving 16 bytes. With version 1 the subtraction uses 16
        /// and no position is read.
        /// </summary>
        private BinlogEvent ReadRotateEvent()
        {
            RotateEvent rotate = new RotateEvent();
            if (binlogVersion > 1)
            {
                rotate.Position = ReadInt64();
            }
            rotate.FileName = ReadString(eventSize - (binlogVersion > 1 ? 19 : 16) - (binlogVersion > 1 ? 8 : 0) - 4);
            rotate.TrailingValue = ReadInt32();
            return rotate;
        }
        /// <summary>
        /// Returns a plain BinlogEvent that carries only the type, after consuming the rest of the
        /// body up to eventEndPosition. A binlogVersion below 1 can come from a start event's body
        /// and makes this method throw.
        /// </summary>
        private BinlogEvent SkipEvent()
        {
            if (binlogVersion < 1)
            {
                throw new Exception("This binlog version does not support skipping event " + eventType);
            }
            BinlogEvent skipped = new BinlogEvent(eventType);
            Skip(eventEndPosition - position);
            return skipped;
        }
        /// <summary>
        /// Body of a type 1 event: a 2-byte version, a 50-byte server version and a 4-byte creation
        /// time. The version read here replaces binlogVersion for every later event.
        /// </summary>
        private BinlogEvent ReadStartEvent()
        {
            StartEvent start = new StartEvent();
            start.BinlogVersion = ReadUInt16();
            start.ServerVersion = ReadString(50);
            start.CreateTimestamp = ReadInt32();
            this.binlogVersion = start.BinlogVersion;
            return start;
        }
        /// <summary>
        /// Body of a type 15 event. Besides filling its fields, it resets isMysql56Plus from the
        /// server version and keeps the per-type post-header lengths, which ReadTableId needs
        /// later.
        /// </summary>
        private BinlogEvent ReadFormatDescriptionEvent()
        {
            FormatDescriptionEvent description = new FormatDescriptionEvent();
            description.BinlogVersion = ReadUInt16();
            description.ServerVersion = ReadString(50);
            // Compares the dotted parts, read through StringUtil.Se, in turn. A first part above
            // or below 5 settles the flag at once. Next a second part above or below 6 settles it.
            // Only a version that starts 5.6 reaches the third part, where a value below 4 sets
            // the flag false and any other value sets it true. A string with no dot, or only the
            // parts 5 and 6, leaves the flag as it was.
            if (description.ServerVersion.IndexOf('.') > 0)
            {
                string[] parts = description.ServerVersion.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    int number = StringUtil.Se(parts[i], 0);
                    if (i == 0)
                    {
                        if (number > 5)
                        {
                            this.isMysql56Plus = true;
                            break;
                        }
                        else if (number < 5)
                        {
                            this.isMysql56Plus = false;
                            break;
                        }
                    }
                    else if (i == 1)
                    {
                        if (number > 6)
                        {
                            this.isMysql56Plus = true;
                            break;
                        }
                        else if (number < 6)
                        {
                            this.isMysql56Plus = false;
                            break;
                        }
                    }
                    else if (i == 2)
                    {
                        if (number < 4)
                        {
                            this.isMysql56Plus = false;
                            break;
                        }
                        this.isMysql56Plus = true;
                    }
                }
            }
            description.CreateTimestamp = ReadInt32();
            description.EventHeaderLength = ReadByte();
            // The rest of the body is one byte per event type. For example, an event size of 100
            // with a header length of 19 leaves 100 - 19 - 2 - 50 - 4 - 1, which is 24 bytes.
            description.EventTypeHeaderLengths = ReadBytes(eventSize - description.EventHeaderLength - 2 - 50 - 4 - 1);
            return description;
        }

        /// <summary>
        /// Body of a query event. The status block is skipped, since its length field exists only
        /// in version 4 and later. The database name is followed by one skipped byte. The query
        /// text takes everything except the last 4 bytes of the event, which SkipToEventEnd then
        /// consumes. For example, 40 bytes remaining give a 36-byte query.
        /// </summary>
        private BinlogEvent ReadQueryEvent()
        {
            QueryEvent query = new QueryEvent();
            query.SlaveProxyId = ReadInt32();
            query.ExecutionTime = ReadInt32();
            int databaseNameLength = ReadByte();
            query.ErrorCode = ReadUInt16();
            int statusLength = 0;
            if (binlogVersion >= 4)
            {
                statusLength = ReadUInt16();
            }
            Skip(statusLength);
            query.DatabaseName = ReadString(databaseNameLength);
            SkipByte();
            query.Query = ReadString(GetRemaining() - 4);
            SkipToEventEnd();
            return query;
        }

        /// <summary>
        /// Table ids are 4 bytes when the post-header length for this event type is 6, and 6 bytes
        /// otherwise. The 6-byte case includes -1, which is returned when no format description has
        /// been read.
        /// </summary>
        private long ReadTableId()
        {
            if (GetPostHeaderLength(eventType) == 6)
            {
                return ReadLittleEndian(4);
            }
            return ReadLittleEndian(6);
        }

        /// <summary>
        /// Body of a table map event: id, flags, database and table names each followed by one
        /// skipped byte, column types, column metadata and a null bitmap. The map is passed to
        /// tableMaps.v under its id so that later rows events for that id can be decoded.
        /// </summary>
        private BinlogEvent ReadTableMapEvent()
        {
            TableMapEvent tableMap = new TableMapEvent();
            tableMap.TableId = ReadTableId();
            tableMap.Flags = ReadUInt16();
            tableMap.DatabaseName = ReadShortString();
            SkipByte();
            tableMap.TableName = ReadShortString();
            SkipByte();
            long declaredColumnCount = ReadPackedInteger();
            // Each column needs one type byte, so a count larger than the bytes left in the event
            // is rejected before any array is allocated from it.
            if (declaredColumnCount < 0 || declaredColumnCount > GetRemaining())
            {
                throw new Exception("Invalid column count " + declaredColumnCount);
            }
            int columnCount = (int)declaredColumnCount;
            tableMap.ColumnTypes = new int[columnCount];
            for (int i = 0; i < tableMap.ColumnTypes.Length; i++)
            {
                tableMap.ColumnTypes[i] = ReadByte();
            }
            long declaredMetadataLength = ReadPackedInteger();
            if (declaredMetadataLength < 0 || declaredMetadataLength > GetRemaining())
            {
                throw new Exception("Invalid column metadata length " + declaredMetadataLength);
            }
            int metadataLength = (int)declaredMetadataLength;
            // Metadata bytes are kept one per array entry. Each column's share is found later from
            // GetMetadataLength in column order.
            tableMap.ColumnMetadata = new int[metadataLength];
            for (int i = 0; i < metadataLength; i++)
            {
                tableMap.ColumnMetadata[i] = ReadByte();
            }
            // One bit per column, rounded up. For example, 10 columns need 2 bytes.
            int nullBitmapLength = (columnCount + 7) / 8;
            tableMap.NullBitmap = ReadBytes(nullBitmapLength);
            SkipToEventEnd();
            tableMaps.v(tableMap.TableId, tableMap);
            return tableMap;
        }

        /// <summary>
        /// Starts a rows event and reads its table id. When skipRowData is set the body stays
        /// unread, and the caller must finish it with ReadRowsData or FinishEvent.
        /// </summary>
        private BinlogEvent ReadRowsEvent()
        {
            currentRowsEvent = new RowsEvent(eventType);
            currentRowsEvent.TableId = ReadTableId();
            if (!this.skipRowData)
            {
                ReadRowsData();
            }
            return currentRowsEvent;
        }

        /// <summary>
        /// Decodes the row images of the current rows event using the stored table map for its id.
        /// Every row is a null bitmap followed by the non-null column values in column order. Types
        /// 24 and 31 carry a second image after each row, which goes into AfterImageRows. The loop
        /// always reads at least one row and continues while more than the 4 trailing bytes of the
        /// event remain.
        /// </summary>
        public void ReadRowsData()
        {
            RowsEvent rowsEvent = currentRowsEvent;
            rowsEvent.Rows = new ItemList3<object[]>();
            rowsEvent.AfterImageRows = new ItemList3<object[]>();
            rowsEvent.Flags = ReadUInt16();
            int columnCount;
            int metadataIndex;
            if (eventType == 31 || eventType == 30 || eventType == 32)
            {
                // For types 30, 31 and 32, the 2-byte length counts itself, so length minus 2
                // bytes follow. A length of 2 gives an empty array.
                int extraLength = ReadUInt16();
                rowsEvent.ExtraData = this.ReadBytes(extraLength - 2);
            }
            long declaredColumnCount = ReadPackedInteger();
            TableMapEvent tableMap = tableMaps.i(rowsEvent.TableId);
            if (tableMap == null)
            {
                throw new Exception("Table map not found for table id " + rowsEvent.TableId);
            }
            // The event must name at least one column and no more columns than the table map has.
            // Column i is then decoded with the map's type for column i.
            if (declaredColumnCount <= 0 || declaredColumnCount > tableMap.ColumnTypes.Length)
            {
                throw new Exception("Invalid column count " + declaredColumnCount);
            }
            columnCount = (int)declaredColumnCount;
            // The bitmap of columns present is read and discarded. Types 24 and 31 carry a second
            // one for the after image.
            ReadBytes((columnCount + 7) / 8);
            if (eventType == 24 || eventType == 31)
            {
                ReadBytes((columnCount + 7) / 8);
            }
            do
            {
                byte[] nullBitmap = this.ReadBytes((columnCount + 7) / 8);
                object[] row = new object[columnCount];
                metadataIndex = 0;
                for (int i = 0; i < columnCount; i++)
                {
                    // metadataIndex walks through ColumnMetadata. A null column still advances it
                    // by its type's share, so the metadata of later columns stays aligned. A null
                    // column's value stays null in the row.
                    int metadataLength = GetMetadataLength(tableMap.ColumnTypes[i]);
                    if (metadataIndex + metadataLength > tableMap.ColumnMetadata.Length)
                    {
                        throw new Exception("Invalid column metadata for column " + i);
                    }
                    if (IsBitSet(nullBitmap, i))
                    {
                        metadataIndex += metadataLength;
                    }
                    else
                    {
                        row[i] = ReadColumnValue(tableMap.ColumnTypes[i], tableMap.ColumnMetadata, metadataIndex);
                        metadataIndex += metadataLength;
                    }
                }
                rowsEvent.Rows.Add(row);
                if (eventType == 24 || eventType == 31)
                {
                    byte[] afterNullBitmap = ReadBytes((columnCount + 7) / 8);
                    object[] afterRow = new object[columnCount];
                    metadataIndex = 0;
                    for (int i = 0; i < columnCount; i++)
                    {
                        int metadataLength = GetMetadataLength(tableMap.ColumnTypes[i]);
                        if (metadataIndex + metadataLength > tableMap.ColumnMetadata.Length)
                        {
                            throw new Exception("Invalid column metadata for column " + i);
                        }
                        if (IsBitSet(afterNullBitmap, i))
                        {
                            metadataIndex += metadataLength;
                        }
                        else
                        {
                            afterRow[i] = ReadColumnValue(tableMap.ColumnTypes[i], tableMap.ColumnMetadata, metadataIndex);
                            metadataIndex += metadataLength;
                        }
                    }
                    rowsEvent.AfterImageRows.Add(afterRow);
                }
            }
            while (GetRemaining() > 4);
            SkipToEventEnd();
        }

        /// <summary>
        /// Consumes the unread rest of the current event, for example after a rows event that was
        /// returned with its row data skipped.
        /// </summary>
        public void FinishEvent()
        {
            SkipToEventEnd();
        }

        private double ReadDouble()
        {
            this.EnsureAvailable(8);
            try
            {
                return BinaryReaderBase.GetDoubleLE(this.buffer, bufferOffset);
            }
            finally
            {
                // Skip checks availability again, which passes because EnsureAvailable has already
                // run.
                this.Skip(8);
            }
        }
        private float ReadFloat()
        {
            this.EnsureAvailable(4);
            try
            {
                return BinaryReaderBase.GetSingleLE(this.buffer, bufferOffset);
            }
            finally
            {
                this.Skip(4);
            }
        }

        /// <summary>
        /// Number of table-map metadata bytes a column of this type uses. Types not listed use 0.
        /// ReadRowsData uses this to step through ColumnMetadata, and ReadColumnValue reads the
        /// same bytes at the given index.
        /// </summary>
        private int GetMetadataLength(int columnType)
        {
            switch (columnType)
            {
                case 0:
                {
                    return 2;
                }
                case 4:
                case 5:
                {
                    return 1;
                }
                case 13:
                {
                    return 0;
                }
                case 15:
                {
                    return 2;
                }
                case 16:
                {
                    return 2;
                }
                case 17:
                case 18:
                case 19:
                {
                    return 1;
                }
                case 245:
                {
                    return 1;
                }
                case 246:
                {
                    return 2;
                }
                case 247:
                case 248:
                {
                    return 2;
                }
                case 252:
                case 255:
                {
                    return 1;
                }
                case 253:
                case 254:
                {
                    return 2;
                }
                default:
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Decodes one non-null column value at the current position. metadata[index] and
        /// metadata[index + 1] are this column's metadata bytes.
        /// </summary>
        private object ReadColumnValue(int columnType, int[] metadata, int index)
        {
            int maxLength = 0;
            // For type 254, a first metadata byte whose 0x30 bits are not both set carries the
            // real type and extra length bits. For example, first byte 0xCE has neither bit set,
            // so the type becomes 0xFE, which is 254. The length becomes the second byte plus
            // 0x300; with a second byte of 0x20 that is 800, so the value gets a 2-byte length
            // prefix.
            if (columnType == 254 && (metadata[index] & 0x30) != 0x30)
            {
                columnType = metadata[index] | 0x30;
                maxLength = metadata[index + 1] | ((~(metadata[index] & 0x30) & 0x30) << 4);
            }
            switch (columnType)
            {
                case 15:
                {
                    // The declared maximum length is the two metadata bytes read as a
                    // little-endian value. For example, bytes 2C 01 give 300, which is 256 or
                    // more, so a 2-byte length prefix is read.
                    long declaredLength = BinaryReaderBase.GetUInt16LE(new byte[] {(byte)metadata[index], (byte)metadata[index + 1]}, 0);
                    long length = 0;
                    if (declaredLength < 256)
                    {
                        length = ReadByte();
                    }
                    else
                    {
                        length = ReadUInt16();
                    }
                    return ReadString((int)length);
                }
                case 16:
                {
                    // One extra byte is counted when the first metadata byte is nonzero. For
                    // example, metadata 3 and 2 give 3 bytes.
                    int byteCount = (metadata[index] > 0 ? 1 : 0) + metadata[index + 1];
                    return ReadBytes(byteCount);
                }
                case 0:
                case 246:
                {
                    // The two metadata bytes are the precision and the scale.
                    decimal value = ReadDecimal(metadata[index], metadata[index + 1]);
                    return value;
                }
                case 1:
                {
                    // The value is returned as read, without a sign.
                    int value = ReadByte();
                    return value;
                }
                case 2:
                {
                    int value = ReadUInt16();
                    return value;
                }
                case 9:
                {
                    int value = ReadUInt24();
                    return value;
                }
                case 3:
                {
                    return ReadInt32();
                }
                case 8:
                {
                    long value = ReadInt64();
                    return value;
                }
                case 5:
                {
                    double value = ReadDouble();
                    return value;
                }
                case 4:
                {
                    float value = ReadFloat();
                    return value;
                }
                case 13:
                {
                    // The stored byte is an offset from 1900.
                    return ReadByte() + 1900;
                }
                case 252:
                {
                    // metadata[index] is the width in bytes of the length prefix. For example,
                    // width 2 with prefix bytes 10 00 reads 16 bytes of data.
                    long length = ReadLittleEndian(metadata[index]);
                    return ReadBytes((int)length);
                }
                case 247:
                case 248:
                {
                    // Returned as an unsigned little-endian integer of metadata[index + 1] bytes.
                    return ReadLittleEndian(metadata[index + 1]);
                }
                case 253:
                case 254:
                {
                    // A real type of 247 or 248 is returned as an integer, like the case above.
                    // Any other value is a string with a length prefix of 1 byte when maxLength is
                    // below 256, and 2 bytes otherwise. That includes maxLength 0, which is left
                    // when no rewrite took place.
                    if (metadata[index] == 247 || metadata[index] == 248)
                    {
                        return ReadLittleEndian(metadata[index + 1]);
                    }
                    long length;
                    if (maxLength < 256)
                    {
                        length = ReadByte();
                    }
                    else
                    {
                        length = ReadUInt16();
                    }
                    return ReadString((int)length);
                }
                case 255:
                {
                    long length = ReadLittleEndian(metadata[index]);
                    return ReadBytes((int)length);
                }
                case 245:
                {
                    // EnsureAvailable comes first because JsonbDecoder.ToJson reads straight from
                    // the buffer at bufferOffset. Only afterwards are the bytes consumed.
                    long length = ReadLittleEndian(metadata[index]);
                    this.EnsureAvailable((int)length);
                    string json = JsonbDecoder.ToJson(buffer, bufferOffset, (int)length, "utf-8");
                    Advance((int)length, true);
                    return json;
                }
                case 7:
                {
                    // The older timestamp is 4 little-endian bytes of seconds with no fraction.
                    int seconds = ReadInt32();
                    return new TimestampValue(seconds, 0);
                }
                case 12:
                {
                    // The older datetime is one 8-byte little-endian integer holding the digits
                    // YYYYMMDDhhmmss. An all-zero value gives the shared zero datetime.
                    long packed = ReadInt64();
                    if (packed == 0)
                    {
                        return DateTimeValue2.Zero;
                    }
                    long datePart = packed / 1000000;
                    long timePart = packed % 1000000;
                    DateTimeValue2 dateTime = new DateTimeValue2((int)(datePart / 10000), (int)(datePart % 10000 / 100), (int)(datePart % 100), (int)(timePart / 10000), (int)(timePart % 10000 / 100), (int)(timePart % 100), 0);
                    return dateTime;
                }
                case 10:
                {
                    // The three bytes form a little-endian 24-bit value: bits 0 to 4 hold the day,
                    // bits 5 to 8 the month, and bits 9 to 23 the year.
                    byte[] bytes = ReadBytes(3);
                    int year = ((bytes[2] & 0xff) << 7) + ((bytes[1] & 0xfe) >> 1);
                    int month = ((bytes[1] & 1) << 3) + ((bytes[0] & 0xe0) >> 5);
                    int day = (bytes[0] & 0x1f);
                    DateTimeValue2 date = new DateTimeValue2(year, month, day, 0, 0, 0, 0);
                    return date;
                }
                case 18:
                {
                    if (isMysql56Plus)
                    {
                        // The newer layout is 5 big-endian bytes. After the top bit there are 17
                        // bits holding year times 13 plus month, then 5 bits of day, 5 of hour, 6
                        // of minute and 6 of second, followed by the fractional seconds. For
                        // example, a year-month field of 100 gives year 7 and month 9.
                        byte[] bytes = ReadBytes(5);
                        int yearMonth = ((bytes[0] & 0x7f) << 10) + ((bytes[1] & 0xff) << 2) + ((bytes[2] & 0xc0) >> 6);
                        int year = yearMonth / 13;
                        int month = yearMonth % 13;
                        int day = (bytes[2] & 0x3e) >> 1;
                        int hour = ((bytes[2] & 1) << 4) + ((bytes[3] & 0xf0) >> 4);
                        int minute = ((bytes[3] & 0xf) << 2) + ((bytes[4] & 0xc0) >> 6);
                        int second = (bytes[4] & 0x3f);
                        int fraction = ReadFractionalSeconds(metadata[index]);
                        DateTimeValue2 dateTime = new DateTimeValue2(year, month, day, hour, minute, second, fraction);
                        return dateTime;
                    }
                    // The older layout is two 4-byte little-endian integers holding the digits
                    // YYYYMMDD and HHMMSS. A time part of 123456 gives 12:34:56.
                    int datePart = ReadByte() + (ReadByte() << 8) + (ReadByte() << 16) + (ReadByte() << 24);
                    int dayValue = datePart % 100;
                    int monthValue = (datePart % 10000) / 100;
                    int yearValue = datePart / 10000;
                    int timePart = ReadByte() + (ReadByte() << 8) + (ReadByte() << 16) + (ReadByte() << 24);
                    int secondValue = timePart % 100;
                    int minuteValue = (timePart % 10000) / 100;
                    int hourValue = timePart / 10000;
                    DateTimeValue2 legacyDateTime = new DateTimeValue2(yearValue, monthValue, dayValue, hourValue, minuteValue, secondValue, 0);
                    return legacyDateTime;
                }
                case 17:
                {
                    byte[] bytes = ReadBytes(4);
                    // The seconds are read as big-endian. For older servers the four bytes are
                    // reversed first, so the same expression reads them as little-endian.
                    if (!isMysql56Plus)
                    {
                        byte swap = bytes[0];
                        bytes[0] = bytes[3];
                        bytes[3] = swap;
                        swap = bytes[1];
                        bytes[1] = bytes[2];
                        bytes[2] = swap;
                    }
                    int seconds = ((bytes[0] & 0xff) << 24) + ((bytes[1] & 0xff) << 16) + ((bytes[2] & 0xff) << 8) + (bytes[3] & 0xff);
                    int fraction = ReadFractionalSeconds(metadata[index]);
                    TimestampValue timestamp = new TimestampValue(seconds, fraction);
                    return timestamp;
                }
                case 11:
                {
                    // The older time is one signed 3-byte little-endian integer holding the digits
                    // HHMMSS. A zero value gives the shared zero time.
                    int packed = ReadUInt24();
                    if (packed == 0)
                    {
                        return TimeValue2.Zero;
                    }
                    // Bit 23 is the sign of the 24-bit value. For example, FE 1D C0 becomes
                    // -123456, which is stored as a negative time of 12:34:56.
                    if ((packed & 0x800000) != 0)
                    {
                        packed -= 0x1000000;
                    }
                    bool isNegative = packed < 0;
                    int magnitude = isNegative ? -packed : packed;
                    TimeValue2 time = new TimeValue2(0, isNegative, magnitude / 10000, magnitude % 10000 / 100, magnitude % 100, 0);
                    return time;
                }
                case 19:
                {
                    if (isMysql56Plus)
                    {
                        // The newer layout is 3 big-endian bytes. A clear top bit marks a negative
                        // time, and then come 10 bits of hours, 6 of minutes and 6 of seconds,
                        // followed by the fractional seconds.
                        byte[] bytes = ReadBytes(3);
                        bool isNegative = ((bytes[0] & 0x80) >> 7 == 0);
                        int hours = ((bytes[0] & 0x3f) << 4) + ((bytes[1] & 0xf0) >> 4);
                        int minutes = ((bytes[1] & 0xf) << 2) + ((bytes[2] & 0xc0) >> 6);
                        int seconds = (bytes[2] & 0x3f);
                        int fraction = ReadFractionalSeconds(metadata[index]);
                        TimeValue2 time = new TimeValue2(0, isNegative, hours, minutes, seconds, fraction);
                        return time;
                    }
                    // The older form here is a 3-byte little-endian count of seconds, split into
                    // days, hours, minutes and seconds. For example, 90061 gives 1 day, 1 hour, 1
                    // minute and 1 second.
                    int totalSeconds = ReadByte() + (ReadByte() << 8) + (ReadByte() << 16);
                    int secondValue = totalSeconds % 60;
                    int minuteValue = (totalSeconds % 3600) / 60;
                    int hourValue = (totalSeconds % 86400) / 3600;
                    TimeValue2 legacyTime = new TimeValue2(totalSeconds / 86400, false, hourValue, minuteValue, secondValue, 0);
                    return legacyTime;
                }
                default:
                {
                    throw new Exception("Unknown MySQL data type " + columnType);
                }
            }
        }

        /// <summary>
        /// Reads the fraction that follows a newer temporal value. Precisions 1 and 2 take 1 byte,
        /// 3 and 4 take 2, and 5 and 6 take 3; any other value takes none and gives 0. The bytes
        /// are big-endian, and odd precisions divide by 10. For example, precision 3 with bytes 04
        /// D2 gives 1234, then 123.
        /// </summary>
        private int ReadFractionalSeconds(int precision)
        {
            int byteCount = 0;
            if (precision == 1 || precision == 2)
            {
                byteCount = 1;
            }
            else if (precision == 3 || precision == 4)
            {
                byteCount = 2;
            }
            else if (precision == 5 || precision == 6)
            {
                byteCount = 3;
            }
            byte[] bytes = ReadBytes(byteCount);
            int value = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                byte current = bytes[i];
                value += (current & 0xff) << (bytes.Length - 1 - i) * 8;
            }
            if (precision % 2 == 1)
            {
                value /= 10;
            }
            return value;
        }
        /// <summary>
        /// Bits are counted from the lowest bit of the first byte. For example, bit 10 is mask 4 in
        /// byte 1.
        /// </summary>
        private static bool IsBitSet(byte[] bitmap, int bit)
        {
            int mask = 1 << (bit % 8);
            return ((bitmap[bit / 8] & 0xff) & mask) != 0;
        }

        /// <summary>
        /// Consumes everything up to eventEndPosition. If reading has gone past the end, the
        /// negative count makes EnsureAvailable throw.
        /// </summary>
        private void SkipToEventEnd()
        {
            int remaining = eventEndPosition - position;
            this.Skip(remaining);
        }

        /// <summary>
        /// Bytes left in the current event, which is negative if reading has passed
        /// eventEndPosition.
        /// </summary>
        private int GetRemaining()
        {
            return eventEndPosition - position;
        }

        /// <summary>
        /// Post-header length for an event type, indexed directly by type number in the format
        /// description's table. Returns -1 before any format description has been read.
        /// </summary>
        private int GetPostHeaderLength(int type)
        {
            if (formatDescription != null)
            {
                return formatDescription.EventTypeHeaderLengths[type];
            }
            return -1;
        }
    }
    /// <summary>
    /// Date and time fields from decoding column types 10, 12 and 18. Microsecond holds the
    /// ReadFractionalSeconds result for the newer layout and 0 otherwise.
    /// </summary>
    internal sealed class DateTimeValue2
    {
        public readonly int Year;
        public readonly int Month;
        public readonly int Day;
        public readonly int Hour;
        public readonly int Minute;
        public readonly int Second;
        public readonly int Microsecond;
        /// <summary>
        /// Returned for an all-zero old-format datetime value and shared by all callers.
        /// </summary>
        public static DateTimeValue2 Zero = new DateTimeValue2(0, 0, 0, 0, 0, 0, 0);
        public DateTimeValue2(int year, int month, int day, int hour, int minute, int second, int microsecond)
        {
            this.Year = year;
            this.Month = month;
            this.Day = day;
            this.Hour = hour;
            this.Minute = minute;
            this.Second = second;
            this.Microsecond = microsecond;
        }

        /// <summary>
        /// Joins the fields with colons and a space. For example, the values 1 to 7 give 1:2:3
        /// 4:5:6.7.
        /// </summary>
        public override string ToString()
        {
            return this.Year + ":" + this.Month + ":" + this.Day + " " + this.Hour + ":" + this.Minute + ":" + this.Second + "." + this.Microsecond;
        }
    }
    /// <summary>
    /// Time fields from decoding column types 11 and 19. Days is nonzero only for the older type 19
    /// layout.
    /// </summary>
    internal sealed class TimeValue2
    {
        public readonly int Days;
        public readonly bool IsNegative;
        public readonly int Hours;
        public readonly int Minutes;
        public readonly int Seconds;
        public readonly int Microseconds;
        /// <summary>
        /// Returned for an all-zero old-format time value.
        /// </summary>
        public static TimeValue2 Zero = new TimeValue2(0, true, 0, 0, 0, 0);
        public TimeValue2(int days, bool isNegative, int hours, int minutes, int seconds, int microseconds)
        {
            this.Days = days;
            this.IsNegative = isNegative;
            this.Hours = hours;
            this.Minutes = minutes;
            this.Seconds = seconds;
            this.Microseconds = microseconds;
        }
        /// <summary>
        /// Leaves out Days and the sign. For example, hours 1, minutes 2, seconds 3 and
        /// microseconds 4 give 1:2:3.4.
        /// </summary>
        public override string ToString()
        {
            return this.Hours + ":" + this.Minutes + ":" + this.Seconds + "." + this.Microseconds;
        }
    }
    /// <summary>
    /// Seconds and fraction from decoding column types 7 and 17. The older type 7 always has a
    /// fraction of 0.
    /// </summary>
    internal sealed class TimestampValue
    {
        public readonly int Seconds;
        public readonly int Microseconds;
        public TimestampValue(int seconds, int microseconds)
        {
            this.Seconds = seconds;
            this.Microseconds = microseconds;
        }

        public override string ToString()
        {
            return this.Seconds + "." + this.Microseconds;
        }

        static internal byte[] ScratchBuffer;
    }

    /// <summary>
    /// Common fields of every event. EventType is fixed at construction, and ReadNextEvent fills
    /// Timestamp and ServerId after the body is read. Skipped events are returned as this base
    /// class.
    /// </summary>
    internal class BinlogEvent
    {
        public readonly int EventType;
        public int Timestamp;
        public int ServerId;
        public BinlogEvent(int eventType)
        {
            this.EventType = eventType;
        }
    }
    /// <summary>
    /// Body of a type 1 event. Its BinlogVersion replaces the reader's version for later events.
    /// </summary>
    internal class StartEvent : BinlogEvent
    {
        public int BinlogVersion;
        public string ServerVersion;
        public int CreateTimestamp;
        public StartEvent()
            : base(1)
        {

        }
    }
    internal class FormatDescriptionEvent : BinlogEvent
    {
        public int BinlogVersion;
        public string ServerVersion;
        public int CreateTimestamp;
        public int EventHeaderLength;
        /// <summary>
        /// One post-header length per event type, indexed by the type number.
        /// </summary>
        public byte[] EventTypeHeaderLengths;
        public FormatDescriptionEvent()
            : base(15)
        {

        }
    }
    /// <summary>
    /// Body of a type 4 event. After it, ReadNextEvent returns null.
    /// </summary>
    internal class RotateEvent : BinlogEvent
    {
        public long Position;
        public string FileName;
        public int TrailingValue;
        public RotateEvent()
            : base(4)
        {

        }
    }
    /// <summary>
    /// Body of a type 2 event. Its status block is skipped and not kept.
    /// </summary>
    internal class QueryEvent : BinlogEvent
    {
        public int SlaveProxyId;
        public int ExecutionTime;
        public int ErrorCode;
        public string DatabaseName;
        public string Query;
        public QueryEvent()
            : base(2)
        {

        }
    }
    /// <summary>
    /// Body of a type 19 event, kept by table id for decoding later rows events.
    /// </summary>
    internal class TableMapEvent : BinlogEvent
    {
        public long TableId;
        public int Flags;
        public string DatabaseName;
        public string TableName;
        /// <summary>
        /// One type code per column, in column order.
        /// </summary>
        public int[] ColumnTypes;
        /// <summary>
        /// Raw metadata bytes, one per entry. They are shared out among the columns in order, with
        /// each share's size given by GetMetadataLength.
        /// </summary>
        public int[] ColumnMetadata;
        public byte[] NullBitmap;
        public TableMapEvent()
            : base(19)
        {

        }

    }
    /// <summary>
    /// Body of a rows event. Rows and AfterImageRows stay null when row data was skipped and never
    /// read. AfterImageRows is filled only for types 24 and 31.
    /// </summary>
    internal class RowsEvent : BinlogEvent
    {
        public long TableId;
        public int Flags;
        public byte[] ExtraData;
        public ItemList3<object[]> Rows;
        public ItemList3<object[]> AfterImageRows;
        public RowsEvent(int eventType)
            : base(eventType)
        {

        }
    }
}
