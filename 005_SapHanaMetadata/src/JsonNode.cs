namespace SapHana.Metadata
{
	/// <summary>
	/// One value of a binary JSON document (the MySQL JSON column format): a literal, a number, a
	/// string or opaque value read at once, or a container (object or array) left in the buffer at
	/// its start, with its element count, payload size and offset width; JsonWriter reads its
	/// elements.
	/// </summary>
	internal class JsonNode
	{
		internal readonly JsonbType Type;
		internal readonly long Integer;
		internal readonly double Double;
		internal readonly byte[] Bytes;
		internal readonly byte OpaqueType;
		internal readonly ByteReader Reader;
		internal readonly int Start;
		internal readonly int Payload;
		internal readonly int Count;
		internal readonly bool Wide;

		public JsonNode(JsonbType literal)
		{
			this.Type = literal;
		}

		public JsonNode(JsonbType type, long value)
		{
			this.Type = type;
			this.Integer = value;
		}

		public JsonNode(double value)
		{
			this.Type = JsonbType.Double;
			this.Double = value;
		}

		/// <summary>A string of length bytes at the reader's position.</summary>
		public JsonNode(ByteReader reader, int length)
		{
			this.Type = JsonbType.String;
			this.Bytes = reader.ReadBytes(length);
		}

		/// <summary>An opaque value of a column type (e.g. a date or decimal) with length bytes of data.</summary>
		public JsonNode(byte opaqueType, ByteReader reader, int length)
		{
			this.Type = JsonbType.Opaque;
			this.OpaqueType = opaqueType;
			this.Bytes = reader.ReadBytes(length);
		}

		/// <summary>An object or array whose header starts at the reader's position.</summary>
		public JsonNode(JsonbType type, ByteReader reader, int payload, int count, bool wide)
		{
			this.Type = type;
			this.Reader = reader;
			this.Start = reader.GetPosition();
			this.Payload = payload;
			this.Count = count;
			this.Wide = wide;
		}
	}
}
