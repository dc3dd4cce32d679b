using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the rows of a fetch reply one at a time: Begin gives the number of rows the reply
	/// holds, MoveNext reads the next row's fields from the reply in column order, GetValue decodes
	/// one field with ValueCodec. Numeric types 1-4 carry a null-indicator byte before their value;
	/// text and binary types a length indicator (up to 245, 246 with a 2-byte length, 247 with a
	/// 4-byte length, 255 for null); the other types a fixed-size value. Release drops the reply.
	/// </summary>
	internal class ResultSetCursor
	{
		private readonly ColumnInfo2[] columns;
		private ReplyStream reply;
		private int rowsLeft;
		private byte[][] fields;

		public ResultSetCursor(HanaSession session, ColumnInfo2[] columns)
		{
			this.columns = columns;
		}

		public void SetReply(ReplyStream reply)
		{
			this.reply = reply;
		}

		public ReplyStream GetReply()
		{
			return this.reply;
		}

		public void Begin(int rowCount)
		{
			this.rowsLeft = rowCount;
		}

		public bool MoveNext()
		{
			if (reply == null || rowsLeft <= 0)
			{
				fields = null;
				return false;
			}
			byte[][] row = new byte[columns.Length][];
			for (int i = 0; i < columns.Length; i++)
			{
				row[i] = ReadField(columns[i].typeId);
			}
			fields = row;
			rowsLeft--;
			return true;
		}

		public object GetValue(int index)
		{
			if (fields == null)
			{
				throw new InvalidOperationException("There is no current row.");
			}
			byte[] field = fields[index];
			int size = FixedSize(columns[index].typeId);
			return ValueCodec.ReadValue(columns[index].typeId, field, 0, size > 0 ? size : field.Length - 1, false);
		}

		public void Release()
		{
			this.reply = null;
			this.fields = null;
			this.rowsLeft = 0;
		}

		/// <summary>The field as ValueCodec reads it: one leading byte (indicator or length mark), then the value (fixed values with a spare zero byte after them).</summary>
		private byte[] ReadField(int typeCode)
		{
			int size = FixedSize(typeCode);
			if (size > 0)
			{
				bool indicator = typeCode >= 1 && typeCode <= 4;
				byte[] fixedField = new byte[size + 2];
				if (indicator)
				{
					fixedField[0] = (byte)reply.ReadByte();
				}
				reply.ReadInto(fixedField, 1, size);
				return fixedField;
			}
			int mark = reply.ReadByte();
			if (mark == 255)
			{
				return new byte[] { 255 };
			}
			int length = mark == 246 ? reply.ReadUInt16LE() : mark == 247 ? reply.ReadInt32LE() : mark;
			byte[] field = new byte[length + 1];
			reply.ReadInto(field, 1, length);
			return field;
		}

		/// <summary>The value size of a fixed-size type code, 0 for the length-prefixed ones.</summary>
		private static int FixedSize(int typeCode)
		{
			switch (typeCode)
			{
				case 1:
				case 28: return 1;
				case 2: return 2;
				case 3:
				case 6:
				case 14:
				case 15:
				case 63:
				case 64: return 4;
				case 4:
				case 7:
				case 61:
				case 62: return 8;
				case 16: return 9;
				case 5: return 16;
				default: return 0;
			}
		}
	}
}
