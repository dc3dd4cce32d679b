namespace SapHana.Metadata
{
	/// <summary>
	/// Sizes, precisions and scales of the driver's data type codes for one connection. The fields
	/// hold configured sizes, -1 meaning no setting: I date, g time, jec timestamp, j the default
	/// binary length and k the largest binary length. L is the shared instance used without a
	/// connection. The base class keeps the given sizes and takes its defaults from DefaultSizes.
	/// </summary>
	internal class DataTypeMapper
	{
		public static DataTypeMapper L;

		protected int I = -1;
		protected int g = -1;
		protected int jec = -1;
		protected int j = -1;
		protected int k = -1;
		private readonly int maxTextLength = int.MaxValue;
		private readonly int maxPrecision = 38;

		/// <summary>Reads "DefaultColumnSize" (default and largest text and binary length) and "MaxPrecision" from the connection, when given.</summary>
		public DataTypeMapper(DataConnection connection)
		{
			if (connection != null)
			{
				this.j = connection.GetIntProperty("DefaultColumnSize", -1);
				if (this.j > 0)
				{
					this.maxTextLength = this.j;
				}
				this.maxPrecision = connection.GetIntProperty("MaxPrecision", this.maxPrecision);
			}
		}

		/// <summary>The largest text length a column is given when sizes are limited.</summary>
		protected int R()
		{
			return maxTextLength;
		}

		public virtual int GetColumnSize(int dataType, int size, bool limit)
		{
			return size == -1 ? DefaultSizes.P(dataType) : size;
		}

		protected internal virtual int GetDefaultSize(int dataType)
		{
			return DefaultSizes.D(dataType, DefaultSizes.P(dataType));
		}

		protected internal virtual int GetDefaultScale(int dataType)
		{
			return DefaultSizes.W(dataType);
		}

		public int GetPrecision(int dataType)
		{
			return GetDefaultSize(dataType);
		}

		public int GetScale(int dataType)
		{
			return GetDefaultScale(dataType);
		}

		/// <summary>10 for numbers, -1 for the types without a radix.</summary>
		public int GetRadix(int dataType)
		{
			switch (dataType)
			{
				case 2:
				case 7:
				case 8:
				case 10:
				case 11:
				case 12:
				case 15:
				case 21: return 10;
				default: return -1;
			}
		}

		/// <summary>The largest precision of a decimal type; other types keep their default precision.</summary>
		public int GetMaxPrecision(int dataType)
		{
			return ClrTypeNames.IsDecimal(dataType) ? maxPrecision : GetDefaultSize(dataType);
		}

		/// <summary>The scale a decimal type gets at most; other types keep their default scale.</summary>
		public int GetMaxScale(int dataType)
		{
			return GetDefaultScale(dataType);
		}

		/// <summary>The type with the given length, precision and scale, the missing ones (null) taking the defaults.</summary>
		public ResultDataType CreateResultDataType(int dataType, object length, object precision, object scale)
		{
			int size = GetColumnSize(dataType, length == null ? -1 : System.Convert.ToInt32(length, System.Globalization.CultureInfo.InvariantCulture), true);
			int prec = precision == null ? GetDefaultSize(dataType) : System.Convert.ToInt32(precision, System.Globalization.CultureInfo.InvariantCulture);
			int sc = scale == null ? GetDefaultScale(dataType) : System.Convert.ToInt32(scale, System.Globalization.CultureInfo.InvariantCulture);
			return new ResultDataType(dataType, size, prec, sc);
		}
	}
}
