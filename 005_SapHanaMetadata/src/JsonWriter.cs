/*
 * Turns a binary JSON node into JSON text appended to a TextBuilder. AppendTo starts at the
 * writer's node, and Write prints scalars directly and hands objects and arrays to WriteContainer.
 * For each element, WriteContainer seeks the shared reader to that element's key entry and value
 * entry, decodes the element with ReadElement and recurses into Write. Strings and keys are
 * decoded with the chosen encoding and escaped by Quote.
 */
using System;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a binary JSON value as JSON text, strings decoded with the given encoding. Container
	/// elements are read from the buffer: key entries (offset, length) for objects, then value
	/// entries (type, then an offset from the container start, or the value itself for literals and
	/// small integers). Opaque values are written as "base64:type&lt;N&gt;:&lt;data&gt;".
	/// </summary>
	internal class JsonWriter
	{
		private readonly JsonNode node;
		private readonly Encoding encoding;

		public JsonWriter(JsonNode node, string encoding)
		{
			this.node = node;
			// A null or empty name falls back to UTF-8, and a name the platform does not know
			// makes Encoding.GetEncoding throw.
			this.encoding = string.IsNullOrEmpty(encoding) ? Encoding.UTF8 : Encoding.GetEncoding(encoding);
		}

		public static void AppendTo(TextBuilder sb, JsonWriter writer)
		{
			writer.Write(sb, writer.node);
		}

		private void Write(TextBuilder sb, JsonNode value)
		{
			switch (value.Type)
			{
				case JsonbType.Null: sb.acM("null"); break;
				case JsonbType.True: sb.acM("true"); break;
				case JsonbType.False: sb.acM("false"); break;
				case JsonbType.Integer: sb.acM(value.Integer.ToString(CultureInfo.InvariantCulture)); break;
				// The stored value is read as unsigned, so a bit pattern that is negative as a
				// long prints as a large positive number.
				case JsonbType.UInteger: sb.acM(((ulong)value.Integer).ToString(CultureInfo.InvariantCulture)); break;
				// The "R" format keeps enough digits for the text to read back as the same double.
				case JsonbType.Double: sb.acM(value.Double.ToString("R", CultureInfo.InvariantCulture)); break;
				case JsonbType.String: Quote(sb, encoding.GetString(value.Bytes)); break;
				case JsonbType.Opaque: Quote(sb, "base64:type" + value.OpaqueType + ":" + Convert.ToBase64String(value.Bytes)); break;
				default: WriteContainer(sb, value); break;
			}
		}

		private void WriteContainer(TextBuilder sb, JsonNode container)
		{
			bool isObject = container.Type == JsonbType.Object;
			ByteReader reader = container.Reader;
			int offsetWidth = JsonbDecoder.GetOffsetWidth(container.Wide);
			// Key entries follow two offset-width fields at the container start, so with offsets 2
			// bytes wide and Start 10 they begin at 14.
			int keyEntries = container.Start + 2 * offsetWidth;
			// Arrays have no key entries, so their value entries begin right after the header.
			int valueEntries = keyEntries + (isObject ? container.Count * JsonbDecoder.GetKeyEntryWidth(container.Wide) : 0);
			sb.acM(isObject ? "{" : "[");
			for (int i = 0; i < container.Count; i++)
			{
				if (i > 0)
				{
					sb.acM(",");
				}
				if (isObject)
				{
					reader.SetPosition(keyEntries + i * JsonbDecoder.GetKeyEntryWidth(container.Wide));
					int keyOffset = JsonbDecoder.ReadOffset(reader, container.Wide);
					// The mask reads the 16-bit key length as unsigned, so lengths up to 65535
					// stay positive.
					int keyLength = reader.ReadInt16() & 0xFFFF;
					reader.SetPosition(container.Start + keyOffset);
					Quote(sb, encoding.GetString(reader.ReadBytes(keyLength)));
					sb.acM(":");
				}
				// The position is set again for each element because reading the key or a nested
				// value moves the reader.
				reader.SetPosition(valueEntries + i * JsonbDecoder.GetValueEntryWidth(container.Wide));
				Write(sb, ReadElement(container, reader));
			}
			sb.acM(isObject ? "}" : "]");
		}

		/// <summary>The value of the entry at the reader's position.</summary>
		private static JsonNode ReadElement(JsonNode container, ByteReader reader)
		{
			byte type = reader.ReadByte();
			switch (type)
			{
				case 0x04:
					int literal = reader.ReadByte();
					// Any literal byte other than 1 or 2 becomes null.
					return new JsonNode(literal == 0x01 ? JsonbType.True : literal == 0x02 ? JsonbType.False : JsonbType.Null);
				case 0x05:
					return new JsonNode(JsonbType.Integer, reader.ReadInt16());
				case 0x06:
					return new JsonNode(JsonbType.UInteger, reader.ReadInt16() & 0xFFFF);
			}
			// Only wide containers hold 32-bit integers inline; in narrow ones these types are
			// reached through an offset.
			if (container.Wide && (type == 0x07 || type == 0x08))
			{
				int inline = reader.ReadInt32();
				// Masking with 0xFFFFFFFFL keeps an unsigned 32-bit value positive when it is
				// widened to long.
				return new JsonNode(type == 0x07 ? JsonbType.Integer : JsonbType.UInteger, type == 0x07 ? inline : inline & 0xFFFFFFFFL);
			}
			int offset = JsonbDecoder.ReadOffset(reader, container.Wide);
			// Offsets are counted from the container start.
			int position = container.Start + offset;
			reader.SetPosition(position);
			JsonbDecoder.ContainerStack.Add(position);
			JsonbDecoder.StackIndex = JsonbDecoder.ContainerStack.Count - 1;
			return JsonbDecoder.ReadValue(type, reader, container.Payload - offset);
		}

		private static void Quote(TextBuilder sb, string text)
		{
			sb.acM("\"");
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.acM("\\\""); break;
					case '\\': sb.acM("\\\\"); break;
					case '\n': sb.acM("\\n"); break;
					case '\r': sb.acM("\\r"); break;
					case '\t': sb.acM("\\t"); break;
					case '\b': sb.acM("\\b"); break;
					case '\f': sb.acM("\\f"); break;
					default:
						if (c < 0x20)
						{
							sb.acM("\\u" + ((int)c).ToString("x4"));
						}
						else
						{
							sb.acM(c);
						}
						break;
				}
			}
			sb.acM("\"");
		}
	}
}
