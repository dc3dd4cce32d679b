namespace SapHana.Metadata
{
	/// <summary>
	/// Default dimensions of the driver's data type codes (2 tinyint, 10/11/12 integers, 15 real,
	/// 8 double, 7/21 decimal, 3 boolean, 5 date, 17 time, 6 timestamp, 9 guid, 1 binary, 16/23
	/// text): display size, precision (column size) and scale, the same figures ColumnSizeMapper
	/// uses. Text and binary types take their precision from the given size.
	/// </summary>
	internal static class DefaultSizes
	{
		/// <summary>Default display size of a type.</summary>
		public static int P(int dataType)
		{
			switch (dataType)
			{
				case 2: return 4;
				case 10: return 6;
				case 11: return 11;
				case 12: return 20;
				case 15: return 13;
				case 8: return 22;
				case 7:
				case 21: return 30;
				case 3: return 5;
				case 5: return 10;
				case 17: return 16;
				case 6: return 33;
				case 9: return 36;
				case 1:
				case 16:
				case 23: return 2000;
				default: return 255;
			}
		}

		/// <summary>Default scale of a type.</summary>
		public static int W(int dataType)
		{
			switch (dataType)
			{
				case 7:
				case 21: return 6;
				case 6:
				case 17: return 7;
				default: return 0;
			}
		}

		/// <summary>Precision of a type: fixed for numbers, booleans and dates, the size for the others.</summary>
		public static int D(int dataType, int size)
		{
			switch (dataType)
			{
				case 2: return 3;
				case 10: return 5;
				case 11: return 10;
				case 12: return 19;
				case 15: return 7;
				case 8: return 15;
				case 7:
				case 21: return 28;
				case 3: return 1;
				case 5: return 10;
				case 17: return 8;
				case 6: return 23;
				default: return size;
			}
		}

		public static int F(int dataType, int size)
		{
			return D(dataType, size);
		}

		public static int GetColumnSize(int dataType, int displaySize)
		{
			return D(dataType, displaySize);
		}

		public static int GetDisplaySize(int dataType)
		{
			return P(dataType);
		}

		/// <summary>Display size for a column of the given size: fixed for numbers and dates, the size for text and binary.</summary>
		public static int GetDisplaySize(int dataType, int size)
		{
			switch (dataType)
			{
				case 1:
				case 16:
				case 23: return size;
				default: return P(dataType);
			}
		}
	}
}
