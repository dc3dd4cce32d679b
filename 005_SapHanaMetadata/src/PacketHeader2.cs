/*
 * Holds one segment header parsed from a reply, together with the parts read under it. Read
 * consumes the header fields in wire order and discards two of them. PacketReader fills Parts
 * until their count reaches PartCount, and FindPart does a linear search over them.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class PacketHeader2
    {
        public int Length;

        public int Sequence;

        public int PartCount;

        public int Flags;

        public int Offset;

        public int Status;

        public readonly ItemList3<Part> Parts = new ItemList3<Part>();

        private PacketHeader2()
        {
        }

        public static PacketHeader2 Read(IPacketReader reader)
        {
            PacketHeader2 header = new PacketHeader2
            {
                Length = ByteReader.ReadLength(reader),
                Sequence = ByteReader.ReadLength(reader),
                PartCount = ByteReader.ReadFieldCount(reader),
                Flags = ByteReader.ReadFieldCount(reader),
                Offset = ByteReader.ReadHalf(reader)
            };
            // This field and the long read after Status are consumed only to keep the reader
            // aligned; their values are dropped.
            ByteReader.ReadHalf(reader);
            header.Status = ByteReader.ReadFieldCount(reader);
            ByteReader.ReadLongValue(reader);
            return header;
        }

        public Part FindPart(int kind)
        {
            using (CollectionEnumerator<Part> enumerator = this.Parts.i())
            {
                while (enumerator.MoveNext())
                {
                    Part part = enumerator.Current;
                    // The first part of the kind wins; null means the segment holds no part of
                    // that kind.
                    bool flag = kind == part.GetKind();
                    if (flag)
                    {
                        return part;
                    }
                }
            }
            return null;
        }
    }
}
