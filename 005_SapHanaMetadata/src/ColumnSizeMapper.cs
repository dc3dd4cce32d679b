/*
 * Maps numeric data type codes to column sizes, default sizes and default scales using fixed
 * switch tables. A few codes take their size from inherited fields when those fields are set. The
 * static constructor stores a connection-less instance in DataTypeMapper.L.
 */
namespace SapHana.Metadata {
	internal class ColumnSizeMapper : DataTypeMapper {
		static ColumnSizeMapper() {
			DataTypeMapper.L = new ColumnSizeMapper(null);
		}
		public ColumnSizeMapper(DataConnection connection) : base(connection) {
		}
		/// <summary>
		/// Fixed codes return more here than in GetDefaultSize. For example, code 2 gives 4 here
		/// and 3 there, and code 8 gives 22 here and 15 there.
		/// </summary>
		public override int GetColumnSize(int dataType, int size, bool limit) {
			switch (dataType) {
				case 2: {
					return 4;
				}
				case 10: {
					return 6;
				}
				case 11: {
					return 11;
				}
				case 12: {
					return 20;
				}
				case 15: {
					return 13;
				}
				case 8: {
					return 22;
				}
				case 7:
				case 21: {
					return 30;
				}
				case 3: {
					return 5;
				}
				case 5: {
					// Codes 5, 17 and 6 return I, g or jec when that value is above -1. Otherwise
					// they return 10, 16 or 33.
					if (I > -1) {
						return I;
					}
					return 10;
				}
				case 17: {
					if (g > -1) {
						return g;
					}
					return 16;
				}
				case 6: {
					if (jec > -1) {
						return jec;
					}
					return 33;
				}
				case 1: {
					// A size of -1 takes j, or 2000 when j is also -1, and k then caps the result
					// unless k is -1. For example, size -1 with j -1 and k 1000 gives 1000.
					int length = size;
					if (length == -1) {
						if (this.j != -1) {
							length = this.j;
						}
						else {
							length = 2000;
						}
					}
					if (k != -1 && length > k) {
						length = k;
					}
					return length;
				}
				case 16:
				case 23: {
					int binaryLength = size;
					if (binaryLength == -1) {
						binaryLength = 2000;
					}
					int maxLength = R();
					// The cap from R() applies only when limit is true. Otherwise the given size,
					// or 2000 for -1, is returned as it is.
					if (limit && binaryLength > maxLength) {
						binaryLength = maxLength;
					}
					return binaryLength;
				}
				default: {
					return size;
				}
			}
		}
		protected internal override int GetDefaultSize(int dataType) {
			switch (dataType) {
				case 2: {
					return 3;
				}
				case 10: {
					return 5;
				}
				case 11: {
					return 10;
				}
				case 12: {
					return 19;
				}
				case 15: {
					return 7;
				}
				case 8: {
					return 15;
				}
				case 7:
				case 21: {
					return 28;
				}
				case 3: {
					return 1;
				}
				case 5:
				case 6:
				case 17: {
					return 0;
				}
				case 16: {
					return 2000;
				}
				default: {
					return 255;
				}
			}
		}
		protected internal override int GetDefaultScale(int dataType) {
			switch (dataType) {
				case 2:
				case 3:
				case 5:
				case 10:
				case 11:
				case 12: {
					return 0;
				}
				case 7:
				case 21: {
					return 6;
				}
				case 6:
				case 17: {
					return 7;
				}
				default: {
					return 0;
				}
			}
		}
	}
}
