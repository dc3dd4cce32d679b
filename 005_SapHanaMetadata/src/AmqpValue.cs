/*
 * Holds one AMQP 1.0 value as a tree of AmqpValue nodes and moves it between the wire form, plain
 * .NET objects and JSON. Decode reads a constructor byte and recurses for descriptors, compounds
 * and arrays. Encode walks the same tree back and recomputes sizes and widths from the encoded
 * content. ToHashtable and ToPlain turn nodes into Hashtable, object[], long, bool, string and
 * other scalars, while FromJson and ToJson go through System.Text.Json. Each integer form read by
 * Integral is stored boxed as a long, and the zero-width forms store no scalar at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// One AMQP 1.0 value: a format code (the constructor byte, e.g. 0x40 null, 0xA1 str8, 0xC0
	/// list8, 0xC1 map8), an optional descriptor, and either a scalar or a list of fields (list
	/// items, map keys and values alternating, or array elements). Decode reads the wire form,
	/// Encode writes it, choosing the 8- or 32-bit width of variable-size forms by content size.
	/// The typed performatives and sections derive from it and read their fields by index.
	/// </summary>
	internal class AmqpValue
	{
		/// <summary>
		/// The default code 0x40 makes a new or Reset value the AMQP null, which is what IsNull
		/// tests.
		/// </summary>
		private int formatCode = 0x40;
		private AmqpValue descriptor;
		private object scalar;
		private List<AmqpValue> fields;
		/// <summary>
		/// Used only by arrays: the one constructor shared by all elements. Decode sets it and
		/// EncodeBody writes it back before the content.
		/// </summary>
		private int elementCode;

		public int GetFormatCode() { return formatCode; }
		public void SetFormatCode(int code) { formatCode = code; }
		public void SetDescriptor(AmqpValue value) { descriptor = value; }
		/// <summary>
		/// Never returns null; with no descriptor it returns a fresh null value.
		/// </summary>
		public AmqpValue GetDescriptor() { return descriptor ?? new AmqpValue(); }

		public long GetDescriptorCode()
		{
			// Gives 0 both when there is no descriptor and when the descriptor is not a ulong,
			// such as a symbol descriptor.
			return descriptor != null && descriptor.IsULong() ? descriptor.GetULong() : 0L;
		}

		public int GetCount() { return fields == null ? 0 : fields.Count; }

		public AmqpValue GetField(int index)
		{
			// An index out of range gives null instead of throwing; callers treat null as an
			// absent field.
			return fields != null && index >= 0 && index < fields.Count ? fields[index] : null;
		}

		/// <summary>Sets field index, padding with absent fields; null clears it.</summary>
		public void SetField(AmqpValue value, int index)
		{
			// The list grows with null entries up to index, so SetField(v, 3) on an empty value
			// gives [null, null, null, v].
			if (fields == null) fields = new List<AmqpValue>();
			while (fields.Count <= index) fields.Add(null);
			fields[index] = value;
		}

		public bool HasField(int index)
		{
			AmqpValue value = GetField(index);
			// False both for an absent (C# null) field and for one present but holding the AMQP
			// null.
			return value != null && !value.IsNull();
		}

		public virtual void Reset()
		{
			formatCode = 0x40;
			descriptor = null;
			scalar = null;
			fields = null;
			elementCode = 0;
		}

		public void CopyFrom(AmqpValue other)
		{
			formatCode = other.formatCode;
			descriptor = other.descriptor;
			scalar = other.scalar;
			// The field list is copied but its items and the descriptor are shared, so adding a
			// field to the copy leaves this value alone, while changing a shared item changes
			// both.
			fields = other.fields == null ? null : new List<AmqpValue>(other.fields);
			elementCode = other.elementCode;
		}

		public AmqpValue Clone()
		{
			AmqpValue copy = new AmqpValue();
			copy.CopyFrom(this);
			return copy;
		}

		public bool IsNull() { return formatCode == 0x40; }
		public bool IsMap() { return formatCode == 0xC1 || formatCode == 0xD1; }
		/// <summary>
		/// 0x41 and 0x42 carry the value in the code itself; only 0x56 has a payload byte.
		/// </summary>
		public bool IsBoolean() { return formatCode == 0x41 || formatCode == 0x42 || formatCode == 0x56; }
		public bool IsUByte() { return formatCode == 0x50; }
		public bool IsUShort() { return formatCode == 0x60; }
		public bool IsUInt() { return formatCode == 0x43 || formatCode == 0x52 || formatCode == 0x70; }
		public bool IsULong() { return formatCode == 0x44 || formatCode == 0x53 || formatCode == 0x80; }
		public bool IsByte() { return formatCode == 0x51; }
		public bool IsShort() { return formatCode == 0x61; }
		public bool IsInt() { return formatCode == 0x54 || formatCode == 0x71; }
		public bool IsLong() { return formatCode == 0x55 || formatCode == 0x81; }
		public bool IsFloat() { return formatCode == 0x72; }
		private bool IsList() { return formatCode == 0x45 || formatCode == 0xC0 || formatCode == 0xD0; }
		private bool IsArray() { return formatCode == 0xE0 || formatCode == 0xF0; }
		private bool IsText() { return formatCode == 0xA1 || formatCode == 0xB1 || formatCode == 0xA3 || formatCode == 0xB3; }

		public bool GetBoolean()
		{
			if (formatCode == 0x41) return true;
			if (formatCode == 0x42) return false;
			if (scalar is bool) return (bool)scalar;
			throw WrongType("boolean");
		}

		private long Integral(string type)
		{
			// 0x43 and 0x44 are the zero-width uint and ulong forms with no stored scalar, so they
			// read as 0.
			if (formatCode == 0x43 || formatCode == 0x44) return 0L;
			// Any boxed long passes, whatever the format code, so each getter accepts every
			// integer form; the casts below keep only the low bits, e.g. GetShort on a stored
			// 70000 gives 4464.
			if (scalar is long) return (long)scalar;
			throw WrongType(type);
		}

		public int GetUByte() { return (int)Integral("ubyte"); }
		public int GetUShort() { return (int)Integral("ushort"); }
		public long GetUInt() { return Integral("uint"); }
		/// <summary>
		/// Unlike the other getters, GetULong returns 0 for a null value instead of throwing.
		/// </summary>
		public long GetULong() { return IsNull() ? 0L : Integral("ulong"); }
		public sbyte GetByte() { return (sbyte)Integral("byte"); }
		public short GetShort() { return (short)Integral("short"); }
		public int GetInt() { return (int)Integral("int"); }
		public long GetLong() { return Integral("long"); }

		public float GetFloat()
		{
			if (scalar is float) return (float)scalar;
			throw WrongType("float");
		}

		public string GetString()
		{
			if (IsText()) return (string)scalar;
			throw WrongType("string");
		}

		private ArchiveException WrongType(string type)
		{
			return new ArchiveException(602, "The AMQP value (format 0x" + formatCode.ToString("X2", CultureInfo.InvariantCulture) + ") is not of type " + type + ".");
		}

		private static AmqpValue Scalar(int code, object value)
		{
			AmqpValue v = new AmqpValue();
			v.formatCode = code;
			v.scalar = value;
			return v;
		}

		public static AmqpValue FromString(string value)
		{
			// The width is chosen by UTF-8 byte count, so 200 characters of "é" (400 bytes) take
			// 0xB1; FromSymbol below counts characters instead.
			return value == null ? new AmqpValue() : Scalar(Encoding.UTF8.GetByteCount(value) <= 255 ? 0xA1 : 0xB1, value);
		}

		public static AmqpValue FromSymbol(string value)
		{
			return value == null ? new AmqpValue() : Scalar(value.Length <= 255 ? 0xA3 : 0xB3, value);
		}

		public static AmqpValue FromBinary(byte[] value)
		{
			return value == null ? new AmqpValue() : Scalar(value.Length <= 255 ? 0xA0 : 0xB0, value);
		}

		public static AmqpValue FromBoolean(bool value) { return Scalar(value ? 0x41 : 0x42, value); }
		/// <summary>
		/// Masked to 8 bits, so FromUByte(300) stores 44.
		/// </summary>
		public static AmqpValue FromUByte(int value) { return Scalar(0x50, (long)(value & 0xFF)); }
		public static AmqpValue FromUShort(int value) { return Scalar(0x60, (long)(value & 0xFFFF)); }

		public static AmqpValue FromUInt(long value)
		{
			value &= 0xFFFFFFFFL;
			// Masked to 32 bits first: 0 takes the zero-width 0x43, 1 to 255 the one-byte 0x52,
			// the rest 0x70; FromUInt(-1) stores 4294967295 as 0x70.
			return Scalar(value == 0 ? 0x43 : value <= 255 ? 0x52 : 0x70, value);
		}

		public static AmqpValue FromULong(long value)
		{
			// A negative long, which stands for a ulong above long.MaxValue, fails the small-form
			// test and takes 0x80.
			return Scalar(value == 0 ? 0x44 : (value > 0 && value <= 255) ? 0x53 : 0x80, value);
		}

		protected static long ReadUInt(AmqpValue value, long defaultValue)
		{
			// The Read helpers give the default for an absent or null field; a present field of
			// another type throws ArchiveException 602 from the getter.
			return value == null || value.IsNull() ? defaultValue : value.GetUInt();
		}

		protected static int ReadUShort(AmqpValue value, int defaultValue)
		{
			return value == null || value.IsNull() ? defaultValue : value.GetUShort();
		}

		protected static long ReadULong(AmqpValue value, long defaultValue)
		{
			return value == null || value.IsNull() ? defaultValue : value.GetULong();
		}

		protected static bool ReadBoolean(AmqpValue value, bool defaultValue)
		{
			return value == null || value.IsNull() ? defaultValue : value.GetBoolean();
		}

		protected static string ReadString(AmqpValue value, string defaultValue)
		{
			return value == null || value.IsNull() ? defaultValue : value.GetString();
		}

		protected static string ReadSymbol(AmqpValue value, string defaultValue)
		{
			// Same as ReadString, because IsText accepts both string and symbol codes.
			return ReadString(value, defaultValue);
		}

		/// <summary>An absent or null value reads as 0; otherwise its integer value.</summary>
		protected static int ToInt(AmqpValue value)
		{
			return value == null || value.IsNull() ? 0 : (int)value.Integral("integer");
		}

		protected static Hashtable ReadMap(AmqpValue value)
		{
			return ToHashtable(value);
		}

		/// <summary>A symbol gives a one-element array, an array or list its text elements.</summary>
		protected static string[] ToStringArray(AmqpValue value)
		{
			// Absent or null gives an empty array, not null.
			if (value == null || value.IsNull()) return new string[0];
			if (value.IsText()) return new string[] { value.GetString() };
			string[] result = new string[value.GetCount()];
			// Each element must be text, otherwise GetString throws ArchiveException 602.
			for (int i = 0; i < result.Length; i++) result[i] = value.GetField(i).GetString();
			return result;
		}

		/// <summary>The entries of a map as key text to value (text, number, boolean or nested map).</summary>
		public static Hashtable ToHashtable(AmqpValue value)
		{
			Hashtable table = new Hashtable();
			if (value == null || !value.IsMap()) return table;
			// Fields alternate key and value; i + 1 < count drops an unpaired trailing key, null
			// keys are skipped, and a repeated key keeps the last value.
			for (int i = 0; i + 1 < value.GetCount(); i += 2)
			{
				AmqpValue key = value.GetField(i);
				if (key == null || key.IsNull()) continue;
				table[key.ToPlain()] = value.GetField(i + 1) == null ? null : value.GetField(i + 1).ToPlain();
			}
			return table;
		}

		private object ToPlain()
		{
			if (IsNull()) return null;
			if (IsMap()) return ToHashtable(this);
			if (IsList() || IsArray())
			{
				object[] items = new object[GetCount()];
				for (int i = 0; i < items.Length; i++) items[i] = GetField(i) == null ? null : GetField(i).ToPlain();
				return items;
			}
			if (formatCode == 0x41) return true;
			if (formatCode == 0x42) return false;
			// The zero-width integers have no scalar, so 0L is supplied here; every other scalar
			// form returns its stored object unchanged.
			if (formatCode == 0x43 || formatCode == 0x44) return 0L;
			return scalar;
		}

		public void Decode(PacketBuffer buffer)
		{
			Reset();
			// A 0x00 byte marks a described value: the descriptor is itself a full value, and the
			// real constructor byte follows it.
			int code = buffer.ReadByte();
			if (code == 0x00)
			{
				descriptor = new AmqpValue();
				descriptor.Decode(buffer);
				code = buffer.ReadByte();
			}
			DecodeBody(buffer, code);
		}

		private void DecodeBody(PacketBuffer buffer, int code)
		{
			formatCode = code;
			switch (code)
			{
				// These forms have no payload after the constructor.
				case 0x40: case 0x41: case 0x42: case 0x43: case 0x44: return;
				// 0x45 is the empty list, with no size or count bytes.
				case 0x45: fields = new List<AmqpValue>(); return;
				case 0x56: scalar = buffer.ReadByte() != 0; return;
				case 0x50: case 0x52: case 0x53: scalar = (long)buffer.ReadByte(); return;
				// The one-byte forms differ in sign: a payload of 0xFF gives 255 under 0x52 or
				// 0x53 but -1 under 0x51, 0x54 or 0x55.
				case 0x51: case 0x54: case 0x55: scalar = (long)(sbyte)buffer.ReadByte(); return;
				case 0x60: scalar = (long)buffer.ReadUInt16(); return;
				case 0x61: scalar = (long)(short)buffer.ReadUInt16(); return;
				// The mask keeps uint unsigned, so bytes FF FF FF FF give 4294967295 rather than
				// -1.
				case 0x70: scalar = buffer.ReadInt32() & 0xFFFFFFFFL; return;
				case 0x71: scalar = (long)buffer.ReadInt32(); return;
				case 0x72: scalar = BitConverter.Int32BitsToSingle(buffer.ReadInt32()); return;
				case 0x73: scalar = buffer.ReadInt32(); return;
				// Stored as a signed long, so a ulong above long.MaxValue reads back negative.
				case 0x80: case 0x81: case 0x83: scalar = buffer.ReadInt64(); return;
				case 0x82: scalar = BitConverter.Int64BitsToDouble(buffer.ReadInt64()); return;
				case 0x74: scalar = buffer.ReadBytes(4); return;
				case 0x84: scalar = buffer.ReadBytes(8); return;
				case 0x94: case 0x98: scalar = buffer.ReadBytes(16); return;
				case 0xA0: scalar = buffer.ReadBytes(buffer.ReadByte()); return;
				case 0xB0: scalar = buffer.ReadBytes(buffer.ReadInt32()); return;
				case 0xA1: case 0xA3: scalar = Encoding.UTF8.GetString(buffer.ReadBytes(buffer.ReadByte())); return;
				case 0xB1: case 0xB3: scalar = Encoding.UTF8.GetString(buffer.ReadBytes(buffer.ReadInt32())); return;
				case 0xC0: case 0xC1: case 0xD0: case 0xD1:
				{
					// 0xD0 and 0xD1 use 32-bit size and count, 0xC0 and 0xC1 8-bit ones; the size
					// covers the count field too, so end is taken before the count is read.
					bool wide = code >= 0xD0;
					int size = wide ? buffer.ReadInt32() : buffer.ReadByte();
					int end = buffer.Position + size;
					int count = wide ? buffer.ReadInt32() : buffer.ReadByte();
					fields = new List<AmqpValue>(count);
					for (int i = 0; i < count; i++)
					{
						AmqpValue item = new AmqpValue();
						item.Decode(buffer);
						fields.Add(item);
					}
					// The items read must fill exactly the declared size; any other end position
					// is rejected with code 601.
					if (buffer.Position != end) throw new ArchiveException(601, "Malformed data; compound size mismatch.");
					return;
				}
				case 0xE0: case 0xF0:
				{
					bool wide = code == 0xF0;
					int size = wide ? buffer.ReadInt32() : buffer.ReadByte();
					int end = buffer.Position + size;
					int count = wide ? buffer.ReadInt32() : buffer.ReadByte();
					AmqpValue elementDescriptor = null;
					// All elements share one constructor, optionally described; each element gets
					// the same descriptor object and is read by DecodeBody with no constructor
					// byte of its own.
					elementCode = buffer.ReadByte();
					if (elementCode == 0x00)
					{
						elementDescriptor = new AmqpValue();
						elementDescriptor.Decode(buffer);
						elementCode = buffer.ReadByte();
					}
					fields = new List<AmqpValue>(count);
					for (int i = 0; i < count; i++)
					{
						AmqpValue item = new AmqpValue();
						item.descriptor = elementDescriptor;
						item.DecodeBody(buffer, elementCode);
						fields.Add(item);
					}
					if (buffer.Position != end) throw new ArchiveException(601, "Malformed data; array size mismatch.");
					return;
				}
				default:
					// Any other code, including reserved ones, aborts the decode with error 601.
					throw new ArchiveException(601, "Malformed data; unknown AMQP format code 0x" + code.ToString("X2", CultureInfo.InvariantCulture) + ".");
			}
		}

		/// <summary>The encoded fields, one after another (absent fields as null); trailing absent list fields are left out.</summary>
		protected byte[] EncodeContent()
		{
			PacketBuffer buffer = new PacketBuffer();
			int count = ContentCount();
			for (int i = 0; i < count; i++)
			{
				AmqpValue item = fields[i];
				// Array elements are written without a constructor, since the array header carries
				// the shared elementCode.
				if (IsArray()) buffer.Write(item.EncodeBody(false));
				else buffer.Write(item == null ? new byte[] { 0x40 } : item.Encode());
			}
			return buffer.ToArray();
		}

		private int ContentCount()
		{
			// For lists, trailing absent or null fields are left out, so [a, null, null] encodes a
			// count of 1; maps and arrays keep every field.
			int count = GetCount();
			if (IsList())
				while (count > 0 && (fields[count - 1] == null || fields[count - 1].IsNull())) count--;
			return count;
		}

		public virtual byte[] Encode()
		{
			PacketBuffer buffer = new PacketBuffer();
			if (descriptor != null)
			{
				buffer.WriteByte(0x00);
				buffer.Write(descriptor.Encode());
			}
			buffer.Write(EncodeBody(true));
			return buffer.ToArray();
		}

		private byte[] EncodeBody(bool withConstructor)
		{
			PacketBuffer buffer = new PacketBuffer();
			int code = formatCode;
			if (IsList() || IsMap() || IsArray())
			{
				byte[] content = EncodeContent();
				int count = ContentCount();
				// An empty-list value that has gained fields is promoted to list8; an empty 0xC0
				// list stays 0xC0 and is written with zero size and count.
				if (code == 0x45 && count > 0) code = 0xC0;
				// Content plus the one-byte count over 255, more than 255 items, or an already
				// wide code all choose the 32-bit form, so a decoded wide value stays wide; 300
				// content bytes give 0xD0.
				bool wide = content.Length + 1 > 255 || count > 255 || code == 0xD0 || code == 0xD1 || code == 0xF0;
				if (IsList() && code != 0x45) code = wide ? 0xD0 : 0xC0;
				if (IsMap()) code = wide ? 0xD1 : 0xC1;
				if (IsArray()) code = wide ? 0xF0 : 0xE0;
				buffer.WriteByte(code);
				if (code == 0x45) return buffer.ToArray();
				int extra = IsArray() ? 1 : 0;
				if (wide)
				{
					// The size counts the count field (4 or 1 bytes), the array element
					// constructor and the content; two items 52 01 52 02 in a list give C0 05 02
					// followed by those 4 bytes.
					buffer.WriteInt32(content.Length + 4 + extra);
					buffer.WriteInt32(count);
				}
				else
				{
					buffer.WriteByte(content.Length + 1 + extra);
					buffer.WriteByte(count);
				}
				if (IsArray()) buffer.WriteByte(elementCode);
				buffer.Write(content);
				return buffer.ToArray();
			}
			// Strings, symbols and binaries re-pick their width from the actual byte length, and a
			// wide code given on input is kept wide.
			if (scalar is string || scalar is byte[] && (code == 0xA0 || code == 0xB0))
			{
				byte[] bytes = scalar is string ? Encoding.UTF8.GetBytes((string)scalar) : (byte[])scalar;
				bool wide = bytes.Length > 255 || code == 0xB0 || code == 0xB1 || code == 0xB3;
				if (code == 0xA0 || code == 0xB0) code = wide ? 0xB0 : 0xA0;
				else if (code == 0xA3 || code == 0xB3) code = wide ? 0xB3 : 0xA3;
				else code = wide ? 0xB1 : 0xA1;
				if (withConstructor) buffer.WriteByte(code);
				if (wide) buffer.WriteInt32(bytes.Length); else buffer.WriteByte(bytes.Length);
				buffer.Write(bytes);
				return buffer.ToArray();
			}
			// Zero-width codes such as 0x40 to 0x44 write only the constructor and match no case
			// below.
			if (withConstructor) buffer.WriteByte(code);
			switch (code)
			{
				case 0x56: buffer.WriteByte((bool)scalar ? 1 : 0); break;
				// The one-byte forms write only the low byte of the stored long.
				case 0x50: case 0x51: case 0x52: case 0x53: case 0x54: case 0x55: buffer.WriteByte((int)(long)scalar); break;
				case 0x60: case 0x61: buffer.WriteUInt16((int)(long)scalar); break;
				case 0x70: case 0x71: buffer.WriteInt32((int)(long)scalar); break;
				case 0x72: buffer.WriteInt32(BitConverter.SingleToInt32Bits((float)scalar)); break;
				case 0x73: buffer.WriteInt32((int)scalar); break;
				case 0x80: case 0x81: case 0x83: buffer.WriteInt64((long)scalar); break;
				case 0x82: buffer.WriteInt64(BitConverter.DoubleToInt64Bits((double)scalar)); break;
				// Fixed-size forms kept as raw bytes are written back unchanged.
				case 0x74: case 0x84: case 0x94: case 0x98: buffer.Write((byte[])scalar); break;
			}
			return buffer.ToArray();
		}

		/// <summary>
		/// Reads JSON: objects become maps with symbol keys, arrays lists, strings strings, whole
		/// numbers longs, other numbers doubles. Invalid JSON leaves a null value.
		/// </summary>
		public void FromJson(string json)
		{
			// Reset comes first, so invalid JSON, whose JsonException is swallowed, leaves a null
			// value.
			Reset();
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					CopyFrom(FromElement(doc.RootElement));
				}
			}
			catch (JsonException)
			{
			}
		}

		private static AmqpValue FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
				{
					AmqpValue map = new AmqpValue();
					map.formatCode = 0xC1;
					map.fields = new List<AmqpValue>();
					foreach (JsonProperty p in element.EnumerateObject())
					{
						map.fields.Add(FromSymbol(p.Name));
						map.fields.Add(FromElement(p.Value));
					}
					return map;
				}
				case JsonValueKind.Array:
				{
					AmqpValue list = new AmqpValue();
					list.formatCode = 0xC0;
					list.fields = new List<AmqpValue>();
					foreach (JsonElement e in element.EnumerateArray()) list.fields.Add(FromElement(e));
					return list;
				}
				case JsonValueKind.String: return FromString(element.GetString());
				case JsonValueKind.True: return FromBoolean(true);
				case JsonValueKind.False: return FromBoolean(false);
				case JsonValueKind.Number:
					long whole;
					// A number that fits a long becomes long 0x81, and anything else double 0x82:
					// 5 gives a long, while 5.5 and 1e20 give doubles.
					if (element.TryGetInt64(out whole)) return Scalar(0x81, whole);
					return Scalar(0x82, element.GetDouble());
				// JSON null and any other kind give an AMQP null.
				default: return new AmqpValue();
			}
		}

		/// <summary>
		/// Writes the value as JSON. Simple JSON gives plain values; otherwise each scalar is an
		/// object naming its AMQP type, {"type":"uint","value":5}.
		/// </summary>
		public string ToJson(bool simpleJson)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					WriteJson(writer, simpleJson);
				}
				// The writer is disposed, which flushes it, before the stream is read, so the text
				// is complete.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private void WriteJson(Utf8JsonWriter writer, bool simple)
		{
			if (IsMap())
			{
				writer.WriteStartObject();
				for (int i = 0; i + 1 < GetCount(); i += 2)
				{
					object key = GetField(i) == null ? null : GetField(i).ToPlain();
					// Keys are turned to text with the invariant culture: a long key 5 becomes "5"
					// and a null key "".
					writer.WritePropertyName(Convert.ToString(key, CultureInfo.InvariantCulture) ?? "");
					WriteItem(writer, GetField(i + 1), simple);
				}
				writer.WriteEndObject();
				return;
			}
			if (IsList() || IsArray())
			{
				writer.WriteStartArray();
				for (int i = 0; i < GetCount(); i++) WriteItem(writer, GetField(i), simple);
				writer.WriteEndArray();
				return;
			}
			// Only scalars get the type wrapper; maps and lists stay plain containers of typed
			// items, e.g. {"a":{"type":"uint","value":5}}.
			if (!simple)
			{
				writer.WriteStartObject();
				writer.WriteString("type", TypeName());
				writer.WritePropertyName("value");
			}
			// Binary and fixed-size byte forms come out as base64 strings; any other object uses
			// its ToString.
			object plain = ToPlain();
			if (plain == null) writer.WriteNullValue();
			else if (plain is bool) writer.WriteBooleanValue((bool)plain);
			else if (plain is long) writer.WriteNumberValue((long)plain);
			else if (plain is float) writer.WriteNumberValue((float)plain);
			else if (plain is double) writer.WriteNumberValue((double)plain);
			else if (plain is int) writer.WriteNumberValue((int)plain);
			else if (plain is byte[]) writer.WriteStringValue(Convert.ToBase64String((byte[])plain));
			else writer.WriteStringValue(plain.ToString());
			if (!simple) writer.WriteEndObject();
		}

		private static void WriteItem(Utf8JsonWriter writer, AmqpValue item, bool simple)
		{
			if (item == null) writer.WriteNullValue();
			else item.WriteJson(writer, simple);
		}

		private string TypeName()
		{
			switch (formatCode)
			{
				case 0x40: return "null";
				case 0x41: case 0x42: case 0x56: return "boolean";
				case 0x50: return "ubyte";
				case 0x60: return "ushort";
				case 0x43: case 0x52: case 0x70: return "uint";
				case 0x44: case 0x53: case 0x80: return "ulong";
				case 0x51: return "byte";
				case 0x61: return "short";
				case 0x54: case 0x71: return "int";
				case 0x55: case 0x81: return "long";
				case 0x72: return "float";
				case 0x82: return "double";
				case 0x73: return "char";
				case 0x83: return "timestamp";
				case 0x98: return "uuid";
				case 0xA0: case 0xB0: return "binary";
				case 0xA1: case 0xB1: return "string";
				case 0xA3: case 0xB3: return "symbol";
				// Codes not listed above, such as 0x74, 0x84 and 0x94, are named "decimal".
				default: return "decimal";
			}
		}
	}
}
