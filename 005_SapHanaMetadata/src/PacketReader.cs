/*
 * Walks a reply stream part by part. The constructor consumes a 32-byte reply header, and each
 * ReadNextPart call reads a segment header when needed, then one part chosen by its kind byte,
 * filed under the current segment. Callers set the auth method or method map and the column
 * metadata first, because the kind-33 and kind-5 part constructors take them. A kind-48 part
 * replaces the columns for later fetch parts. Warnings and the last part stay available after
 * reading, and SkipRemaining drains whatever is left.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class PacketReader
    {
        public readonly ItemList3<PacketHeader2> Headers = new ItemList3<PacketHeader2>();

        public void SetStatementContext(HanaAuthMethod authMethod)
        {
            this.authMethod = authMethod;
        }

        public void SetStatementMap(IndexMap<string, HanaAuthMethod> authMethods)
        {
            this.authMethods = authMethods;
        }

        public void SetParts(ColumnInfo2[] columns)
        {
            this.columns = columns;
        }

        public PacketReader(IPacketReader reader)
        {
            // The cast means the reader passed in must be a BinaryReaderBase; any other
            // IPacketReader fails here with InvalidCastException.
            this.reader = (BinaryReaderBase)reader;
            // The first 32 bytes are consumed as the reply header before any segment is read.
            this.reader.ReadInto(this.headerBytes, 0, 32);
            this.responseHeader = ResponseHeader.Parse(this.headerBytes, 0, this.headerBytes.Length);
        }

        public bool ReadNextPart()
        {
            bool result;
            // Running out of bytes ends reading, even if fewer parts than announced have been
            // read.
            bool flag = !this.reader.HasRemaining();
            if (flag)
            {
                result = false;
            }
            else
            {
                // A segment header is read at the start. A new one is read whenever the current
                // segment already holds PartCount parts and fewer headers than the reply header's
                // PartCount have been read.
                bool flag2 = this.currentHeader == null || (this.currentHeader.Parts.Sl() == this.currentHeader.PartCount && this.Headers.Sl() < this.responseHeader.PartCount);
                if (flag2)
                {
                    this.currentHeader = PacketHeader2.Read(this.reader);
                    this.Headers.Add(this.currentHeader);
                }
                // Reaching this with a full segment means the last announced segment is done, so
                // false is returned without reading further.
                bool flag3 = this.currentHeader.Parts.Sl() == this.currentHeader.PartCount;
                if (flag3)
                {
                    result = false;
                }
                else
                {
                    // One kind byte selects the part class; each case constructs the part and
                    // calls ReadBody to consume its body from the reader.
                    int kind = this.reader.ReadByte();
                    Part part = null;
                    switch (kind)
                    {
                        case 67:
                            {
                                part = new ClientInfoPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 5:
                            {
                                part = new FetchPart(this.reader, this.columns);
                                part.ReadBody();
                                break;
                            }
                        case 6:
                            {
                                SqlTextPart sqlTextPart = new SqlTextPart(this.reader);
                                sqlTextPart.ReadBody();
                                // A zero-size SqlTextPart is kept as a warning and reading goes
                                // on; any other size throws with the same text and ends the read.
                                bool flag4 = sqlTextPart.GetSize() == 0;
                                if (flag4)
                                {
                                    bool flag5 = this.warnings == null;
                                    if (flag5)
                                    {
                                        // The list is created on the first warning, so GetWarnings
                                        // returns null when no warning part was seen.
                                        this.warnings = new ItemList3<SQLWarning>();
                                    }
                                    this.warnings.Add(new SQLWarning(sqlTextPart.SkipPadding()));
                                }
                                else
                                {
                                    throw new Exception(sqlTextPart.SkipPadding());
                                }
                                part = sqlTextPart;
                                break;
                            }
                        case 10:
                            {
                                part = new ResultSetIdPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 12:
                            {
                                part = new ResultIdsPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 13:
                            {
                                part = new BinaryPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 15:
                            {
                                part = new FieldRowsPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 18:
                            {
                                part = new LobReadPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 33:
                            {
                                // A non-null method from SetStatementContext takes precedence and
                                // reads the part as AuthStartPart; otherwise the map from
                                // SetStatementMap is used.
                                bool flag6 = this.authMethod != null;
                                if (flag6)
                                {
                                    part = new AuthStartPart(this.reader, this.authMethod);
                                }
                                else
                                {
                                    part = new AuthMethodListPart(this.reader, this.authMethods);
                                }
                                part.ReadBody();
                                break;
                            }
                        case 39:
                            {
                                part = new BatchParamsPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 42:
                            {
                                part = new FieldMetadataPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 47:
                            {
                                part = new ColumnDescriptorsPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        case 48:
                            {
                                part = new FieldDescriptorsPart(this.reader);
                                part.ReadBody();
                                // Finish's result replaces the columns, so a kind-5 part later in
                                // this reply uses these descriptors rather than those from
                                // SetParts.
                                this.columns = ((FieldDescriptorsPart)part).Finish();
                                break;
                            }
                        case 64:
                            {
                                part = new RowListPart(this.reader);
                                part.ReadBody();
                                break;
                            }
                        default:
                            {
                                // The position in the message requires the reader to be a
                                // ReplyStream, as in the other unknown-type errors.
                                int position = ((ReplyStream)this.reader).GetPosition();
                                string message = "Unknown part kind " + kind + " at " + position;
                                throw new Exception(message);
                            }
                    }
                    // Parts are stored only after a successful read, so an exception leaves the
                    // segment's part count unchanged.
                    this.currentHeader.Parts.Add(part);
                    this.lastPart = part;
                    result = true;
                }
            }
            return result;
        }

        public void SkipRemaining()
        {
            // The reader is drained byte by byte so that it sits at its end before the chunk is
            // closed.
            while (this.reader.HasRemaining())
            {
                this.reader.ReadByte();
            }
            IReplyBuffer replyBuffer = this.reader as IReplyBuffer;
            bool flag = replyBuffer != null;
            if (flag)
            {
                // CloseChunk is called only when the reader also implements IReplyBuffer.
                replyBuffer.CloseChunk();
            }
        }

        public Part GetLastPart()
        {
            return this.lastPart;
        }

        public ResponseHeader GetPacketHash()
        {
            return this.responseHeader;
        }

        public void ReadToRowsPart()
        {
            // Stops after reading a FetchPart, leaving it as the last part, or when ReadNextPart
            // reports there are no more parts.
            while (this.ReadNextPart())
            {
                FetchPart fetchPart = this.lastPart as FetchPart;
                bool flag = fetchPart != null;
                if (flag)
                {
                    break;
                }
            }
        }

        public ItemList3<SQLWarning> GetWarnings()
        {
            return this.warnings;
        }

        private readonly BinaryReaderBase reader;

        private readonly ResponseHeader responseHeader;

        private PacketHeader2 currentHeader;

        private Part lastPart;

        private HanaAuthMethod authMethod;

        private IndexMap<string, HanaAuthMethod> authMethods;

        /// <summary>
        /// Set by SetParts or replaced by a kind-48 part, and passed to each FetchPart.
        /// </summary>
        private ColumnInfo2[] columns;

        private ItemList3<SQLWarning> warnings;

        private byte[] headerBytes = new byte[32];
    }
}
