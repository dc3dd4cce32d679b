// Stand-in for outside engine code (EvdeFen.Sql): one named parameter of a query with its data type
// code (-99 when the caller gives none) and value. A stream value is read through ReadValue.
using System;
using System.Globalization;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class QueryParameter
	{
		private readonly string name;
		private readonly int dataType;
		private object value;

		public QueryParameter(string name, object value) : this(name, -99, value)
		{
		}

		public QueryParameter(string name, int dataType, object value)
		{
			this.name = name;
			this.dataType = dataType;
			this.value = value;
		}

		public string GetName()
		{
			return this.name;
		}

		/// <summary>The declared type, or for an undeclared one the type code of the value.</summary>
		public int GetDataType()
		{
			if (this.dataType != -99 || this.value == null)
			{
				return this.dataType;
			}
			if (this.value is string) return 16;
			if (this.value is bool) return 3;
			if (this.value is byte) return 2;
			if (this.value is short) return 10;
			if (this.value is int) return 11;
			if (this.value is long) return 12;
			if (this.value is float) return 15;
			if (this.value is double) return 8;
			if (this.value is decimal) return 7;
			if (this.value is DateTime) return 6;
			if (this.value is TimeSpan) return 17;
			if (this.value is Guid) return 9;
			if (this.value is byte[] || this.value is ReadableStream) return 1;
			return this.dataType;
		}

		public object GetOriginalValue()
		{
			return this.value;
		}

		public void SetValue(object value)
		{
			this.value = value;
		}

		public string GetValueAsString()
		{
			return this.value == null ? null : Convert.ToString(this.value, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads the next bytes of a stream value into buffer; returns the count read, or -1 at its end or for any other value.</summary>
		public int ReadValue(byte[] buffer, int offset, int count)
		{
			ReadableStream stream = this.value as ReadableStream;
			if (stream == null)
			{
				return -1;
			}
			byte[] chunk = new byte[count];
			int read = stream.m(chunk);
			if (read > 0)
			{
				Array.Copy(chunk, 0, buffer, offset, read);
			}
			return read;
		}
	}
}
