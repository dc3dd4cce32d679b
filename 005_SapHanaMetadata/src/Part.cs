using System;
using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
    /// <summary>
    /// One part of a request or reply segment: a 16-byte header (kind, attributes, 16-bit argument
    /// count, 32-bit argument count used when the short one is -1, buffer length, buffer size),
    /// then the buffer, padded with zeros to a multiple of 8 bytes.
    /// A reply part is created after PacketReader has read its kind byte; ReadBody reads the rest of
    /// the header, the buffer and the padding, then hands the buffer to Parse. A request part writes
    /// its header where the writer stands when it is created; WriteBody appends the buffer and
    /// Finish fills in the argument count and buffer length and writes the padding. GetSize is the
    /// number of bytes the part takes. Attribute bit 1 marks the last packet of a result set and
    /// bit 16 a result set the server has closed.
    /// </summary>
    internal abstract class Part
    {
        protected readonly BinaryReaderBase reader;
        protected readonly PacketWriter writer;
        protected int attributes;
        protected int argumentCount;
        protected int bufferLength;
        private readonly int kind;
        private readonly int start;
        private int size;

        protected Part(int kind, BinaryReaderBase reader)
        {
            this.kind = kind;
            this.reader = reader;
        }

        protected Part(int kind, PacketWriter writer)
        {
            this.kind = kind;
            this.writer = writer;
            this.start = writer.GetLength();
            writer.ac(kind);
            writer.ac(0);
            writer.aQ(0);
            writer.aT(0);
            writer.aT(0);
            writer.aT(0);
        }

        public int GetKind()
        {
            return kind;
        }

        public int GetSize()
        {
            return size;
        }

        public bool HasFlagOne()
        {
            return (attributes & 1) != 0;
        }

        public bool HasFlagSixteen()
        {
            return (attributes & 16) != 0;
        }

        public void ReadBody()
        {
            attributes = reader.ReadByte();
            int shortCount = (short)reader.ReadUInt16LE();
            int longCount = reader.ReadInt32LE();
            argumentCount = shortCount == -1 ? longCount : shortCount;
            bufferLength = reader.ReadInt32LE();
            reader.ReadInt32LE();
            size = 16 + bufferLength + Padding(bufferLength);
            ReadBuffer();
        }

        /// <summary>Reads the buffer and its padding and parses it; the row part reads its rows later.</summary>
        protected virtual void ReadBuffer()
        {
            byte[] buffer = reader.ReadByteArray(bufferLength);
            SkipPaddingBytes();
            Parse(Open(buffer), buffer);
        }

        protected virtual void Parse(ReplyStream body, byte[] buffer)
        {
        }

        public virtual void WriteBody()
        {
        }

        public void Finish()
        {
            int length = writer.GetLength() - start - 16;
            int padding = Padding(length);
            if (padding > 0)
            {
                writer.ar(new byte[padding]);
            }
            byte[] bytes = writer.GetBytes();
            ByteWriter.WriteShortLE(bytes, start + 2, argumentCount > short.MaxValue ? -1 : argumentCount);
            ByteWriter.WriteIntLE(bytes, start + 4, argumentCount > short.MaxValue ? argumentCount : 0);
            ByteWriter.WriteIntLE(bytes, start + 8, length);
            ByteWriter.WriteIntLE(bytes, start + 12, length + padding);
            bufferLength = length;
            size = 16 + length + padding;
        }

        protected void SkipPaddingBytes()
        {
            int count = Math.Min(Padding(bufferLength), reader.Remaining());
            if (count > 0)
            {
                reader.Skip(count);
            }
        }

        protected static int Padding(int length)
        {
            return (8 - length % 8) % 8;
        }

        protected static ReplyStream Open(byte[] buffer)
        {
            ReplyStream stream = new ReplyStream(buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
            return stream;
        }

        /// <summary>Options: an id byte, a type byte and the value as OptionValueCodec reads it.</summary>
        protected static Dictionary<int, object> ReadOptions(ReplyStream body, int count)
        {
            Dictionary<int, object> options = new Dictionary<int, object>();
            for (int index = 0; index < count && body.HasRemaining(); index++)
            {
                int id = body.ReadByte();
                int type = body.ReadByte();
                options[id] = OptionValueCodec.ReadOptionValue(type, body);
            }
            return options;
        }

        /// <summary>Writes one option and counts it; an option without a value is left out.</summary>
        protected void WriteOption(int id, int type, object value)
        {
            if (value == null)
            {
                return;
            }
            writer.ac(id);
            writer.ac(type);
            OptionValueCodec.WriteOptionValue(writer, type, value);
            argumentCount++;
        }

        /// <summary>Authentication fields: a 16-bit count, then each field with a one-byte length (255 and a 16-bit length when longer).</summary>
        protected static List<byte[]> ReadFields(ReplyStream body)
        {
            List<byte[]> fields = new List<byte[]>();
            int count = ByteReader.ReadFieldCount(body);
            for (int index = 0; index < count; index++)
            {
                int length = body.ReadByte();
                if (length == 255)
                {
                    length = body.ReadUInt16LE();
                }
                fields.Add(body.ReadByteArray(length));
            }
            return fields;
        }

        protected void WriteFields(params byte[][] fields)
        {
            writer.aQ(fields.Length);
            foreach (byte[] field in fields)
            {
                if (field.Length < 255)
                {
                    writer.ac(field.Length);
                }
                else
                {
                    writer.ac(255);
                    writer.aQ(field.Length);
                }
                writer.ar(field);
            }
            argumentCount = 1;
        }

        protected static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }
    }
}
