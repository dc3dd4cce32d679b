/*
 * Parses and builds DER-encoded ASN.1 elements. A node built from bytes reads its tag and length
 * header at once, then splits its content into child nodes on first use, recursing into
 * constructed children (tag bit 0x20); each child holds its own copy of its full encoding. A node
 * built empty acts as a writer: each opened element gets a buffer on a stack, and elements written
 * while it is open go into that buffer. Closing it prefixes the buffered content with its tag and
 * length and writes the result into the enclosing buffer, or into the finished output at the
 * outermost level. Elements close in reverse order of opening, and Pj closes any still open before
 * returning the bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A DER element. Built from bytes it is read with PU (splits the element into its children,
	/// all the way down), PT (a child), Pi (the integer value), D (the whole encoding) and PM (the
	/// content read as an element of its own). Built empty it writes one: PQ opens an element with
	/// a tag, PS opens a SEQUENCE, PD adds an OBJECT IDENTIFIER, Pi(bytes) an OCTET STRING, PZ and
	/// Po close the innermost open element and Pj gives the encoding.
	/// </summary>
	internal sealed class Asn1Node
	{
		private readonly byte[] encoding;
		private readonly int tag;
		private readonly int contentStart;
		private readonly int contentLength;
		private List<Asn1Node> children;

		/// <summary>
		/// Pending elements, innermost on top; their content is buffered because a length can only
		/// be written once the content is complete.
		/// </summary>
		private readonly Stack<KeyValuePair<int, MemoryStream>> open = new Stack<KeyValuePair<int, MemoryStream>>();
		/// <summary>
		/// Finished top-level elements, which Pj returns.
		/// </summary>
		private readonly MemoryStream written = new MemoryStream();

		public Asn1Node()
		{
			encoding = new byte[0];
		}

		public Asn1Node(byte[] der)
		{
			encoding = der ?? new byte[0];
			// A header needs at least a tag byte and one length byte. Bytes after the content are
			// not checked, so the encoding may carry trailing data.
			if (encoding.Length < 2)
			{
				throw new ArchiveException(202, "Invalid ASN.1 data.");
			}
			tag = encoding[0];
			int position = 1;
			contentLength = ReadLength(encoding, ref position);
			contentStart = position;
			if (contentStart + contentLength > encoding.Length)
			{
				throw new ArchiveException(202, "Invalid ASN.1 data: the length runs past the end.");
			}
		}

		/// <summary>
		/// In short form the length is the byte itself. In long form the low seven bits count the
		/// big-endian length bytes that follow, so 82 01 00 reads as 256; position ends just past
		/// the header.
		/// </summary>
		private static int ReadLength(byte[] data, ref int position)
		{
			int first = data[position++];
			if (first < 0x80)
			{
				return first;
			}
			int count = first & 0x7F;
			int length = 0;
			for (int index = 0; index < count; index++)
			{
				length = (length << 8) | data[position++];
			}
			return length;
		}

		public void PU()
		{
			children = new List<Asn1Node>();
			int position = contentStart;
			int end = contentStart + contentLength;
			while (position < end)
			{
				int start = position;
				position++;
				int length = ReadLength(encoding, ref position);
				position += length;
				// The child keeps its tag and length header, so it parses as a complete element on
				// its own.
				byte[] child = new byte[position - start];
				Buffer.BlockCopy(encoding, start, child, 0, child.Length);
				Asn1Node node = new Asn1Node(child);
				if ((node.tag & 0x20) != 0)
				{
					node.PU();
				}
				children.Add(node);
			}
		}

		public Asn1Node PT(int index)
		{
			if (children == null)
			{
				PU();
			}
			if (index < 0 || index >= children.Count)
			{
				throw new ArchiveException(202, "ASN.1 element " + index + " not found.");
			}
			return children[index];
		}

		/// <summary>
		/// The content is read as unsigned big-endian bytes, so 01 00 gives 256.
		/// </summary>
		public int Pi()
		{
			int value = 0;
			for (int index = 0; index < contentLength; index++)
			{
				value = (value << 8) | encoding[contentStart + index];
			}
			return value;
		}

		public byte[] D()
		{
			return (byte[])encoding.Clone();
		}

		public Asn1Node PM()
		{
			byte[] content = new byte[contentLength];
			Buffer.BlockCopy(encoding, contentStart, content, 0, contentLength);
			return new Asn1Node(content);
		}

		public void PQ(int elementTag)
		{
			open.Push(new KeyValuePair<int, MemoryStream>(elementTag, new MemoryStream()));
		}

		public void PS()
		{
			PQ(0x30);
		}

		public void PZ()
		{
			Close();
		}

		public void Po()
		{
			Close();
		}

		public void PD(string oid)
		{
			string[] parts = oid.Split('.');
			MemoryStream content = new MemoryStream();
			// The first two arcs share one byte, so "1.2.840" starts with 1*40+2 = 0x2A. Each
			// later arc is written in base 128 with the high bit set on all but its last byte, so
			// 840 becomes 86 48.
			content.WriteByte((byte)(int.Parse(parts[0]) * 40 + int.Parse(parts[1])));
			for (int index = 2; index < parts.Length; index++)
			{
				long value = long.Parse(parts[index]);
				List<byte> bytes = new List<byte> { (byte)(value & 0x7F) };
				while ((value >>= 7) > 0)
				{
					bytes.Insert(0, (byte)(0x80 | (value & 0x7F)));
				}
				content.Write(bytes.ToArray(), 0, bytes.Count);
			}
			Write(0x06, content.ToArray());
		}

		public void Pi(byte[] data)
		{
			Write(0x04, data ?? new byte[0]);
		}

		public byte[] Pj()
		{
			while (open.Count > 0)
			{
				Close();
			}
			return written.ToArray();
		}

		private void Close()
		{
			if (open.Count == 0)
			{
				return;
			}
			KeyValuePair<int, MemoryStream> element = open.Pop();
			Write(element.Key, element.Value.ToArray());
		}

		private void Write(int elementTag, byte[] content)
		{
			// Goes into the innermost open element, whose own length is fixed only when it closes.
			MemoryStream target = open.Count > 0 ? open.Peek().Value : written;
			target.WriteByte((byte)elementTag);
			if (content.Length < 0x80)
			{
				target.WriteByte((byte)content.Length);
			}
			else
			{
				// Long form: 300 content bytes give the header 82 01 2C.
				List<byte> length = new List<byte>();
				for (int value = content.Length; value > 0; value >>= 8)
				{
					length.Insert(0, (byte)value);
				}
				target.WriteByte((byte)(0x80 | length.Count));
				target.Write(length.ToArray(), 0, length.Count);
			}
			target.Write(content, 0, content.Length);
		}
	}
}
