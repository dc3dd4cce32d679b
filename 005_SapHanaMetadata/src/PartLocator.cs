/*
 * Looks up parts of fixed kinds across every segment header that a PacketReader has collected, and
 * returns them as the classes ReadNextPart builds for those kinds. Each typed lookup delegates to
 * FindPart and returns the first match in segment order, or null when no segment holds that kind,
 * so callers must check for null. Only parts read so far are seen, so the reader must be advanced
 * over the reply first. HasRowsFlag looks only at the status of the first segment header.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class PartLocator
    {
        public static FieldDescriptorsPart FindStatementInfoPart(PacketReader packetReader)
        {
            // ReadNextPart builds kind 48 as FieldDescriptorsPart, so this cast holds for any part
            // found under that kind.
            Part part = PartLocator.FindPart(packetReader, 48);
            FieldDescriptorsPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (FieldDescriptorsPart)part;
            }
            return result;
        }

        public static ResultSetIdPart FindAuthPart(PacketReader packetReader)
        {
            // Returns the kind-10 part, which ReadNextPart reads as ResultSetIdPart.
            Part part = PartLocator.FindPart(packetReader, 10);
            ResultSetIdPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (ResultSetIdPart)part;
            }
            return result;
        }

        public static ColumnDescriptorsPart FindCommandPart(PacketReader packetReader)
        {
            // Kind 47 is the kind ReadNextPart builds as ColumnDescriptorsPart.
            Part part = PartLocator.FindPart(packetReader, 47);
            ColumnDescriptorsPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (ColumnDescriptorsPart)part;
            }
            return result;
        }

        public static BatchParamsPart FindReadPart(PacketReader packetReader)
        {
            // Kind 39 is read as BatchParamsPart, so the cast matches.
            Part part = PartLocator.FindPart(packetReader, 39);
            BatchParamsPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (BatchParamsPart)part;
            }
            return result;
        }

        public static ResultIdsPart FindRowsPart(PacketReader packetReader)
        {
            // Returns the kind-12 part, which ReadNextPart reads as ResultIdsPart.
            Part part = PartLocator.FindPart(packetReader, 12);
            ResultIdsPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (ResultIdsPart)part;
            }
            return result;
        }

        public static BinaryPart FindStreamPart(PacketReader packetReader)
        {
            // Kind 13 is read as BinaryPart.
            Part part = PartLocator.FindPart(packetReader, 13);
            BinaryPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (BinaryPart)part;
            }
            return result;
        }

        public static FetchPart FindDataPart(PacketReader packetReader)
        {
            // Kind 5 is the FetchPart that ReadToRowsPart stops at.
            Part part = PartLocator.FindPart(packetReader, 5);
            FetchPart result;
            if (part == null)
            {
                result = null;
            }
            else
            {
                result = (FetchPart)part;
            }
            return result;
        }

        public static bool HasRowsFlag(PacketReader packetReader)
        {
            using (CollectionEnumerator<PacketHeader2> enumerator = packetReader.Headers.i())
            {
                while (enumerator.MoveNext())
                {
                    PacketHeader2 header = enumerator.Current;
                    bool flag = header != null;
                    if (flag)
                    {
                        // Returns from the first non-null header, so a Status of 9 on any later
                        // segment is ignored. With no headers the result is false.
                        return header.Status == 9;
                    }
                }
            }
            return false;
        }

        private static Part FindPart(PacketReader packetReader, int kind)
        {
            using (CollectionEnumerator<PacketHeader2> enumerator = packetReader.Headers.i())
            {
                while (enumerator.MoveNext())
                {
                    PacketHeader2 header = enumerator.Current;
                    // Headers are searched in the order they were read, and the parts within each
                    // header in order, so the earliest part of the kind wins.
                    Part part = header.FindPart(kind);
                    bool flag = part != null;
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
