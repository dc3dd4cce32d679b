using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Common part of the result sets the engine builds itself: jor holds the column metadata and
	/// jos a text converter per column, i tells the set was closed, S keeps raw values out of error
	/// messages (the connection's "HideCustomerDataInExceptions" property), L is the connection's
	/// logger.
	/// </summary>
	internal abstract class ResultSetBase : IResultSet
	{
		protected ColumnInfo[] jor;
		protected readonly bool S;
		protected readonly ILogger L;
		protected bool i;
		private TextConverter[] converters;

		/// <summary>statement is the statement the rows come from, or null for rows built locally.</summary>
		protected ResultSetBase(ConnectionWrapper connection, IDataStatement statement)
		{
			this.S = connection != null && connection.GetBoolProperty("HideCustomerDataInExceptions", false);
			this.L = connection == null ? null : connection.GetLogger();
		}

		/// <summary>One converter per column of jor.</summary>
		protected TextConverter[] jos
		{
			get
			{
				if (converters == null || converters.Length != jor.Length)
				{
					converters = new TextConverter[jor.Length];
					for (int c = 0; c < converters.Length; c++)
					{
						converters[c] = new TextConverter(jor[c]);
					}
				}
				return converters;
			}
		}

		/// <summary>Opens the set again after Close.</summary>
		protected void K()
		{
			this.i = false;
		}

		/// <summary>Date, time and timestamp values that do not convert become null instead of failing the read.</summary>
		protected bool A(int dataType)
		{
			return dataType == 5 || dataType == 6 || dataType == 17;
		}

		public virtual void Close()
		{
			this.i = true;
			this.converters = null;
		}

		public abstract int CountRows();
		public abstract bool Previous();
		public abstract bool Next();
		public abstract bool Absolute(int row);
		public abstract ColumnInfo[] GetMetadata();
		public abstract object GetValue(int column);
		public abstract object GetValue(int column, int dataType);
		public abstract int GetColumnCount();
		public abstract int GetRowsAffected();
		public abstract void AddNextPageWatcher(INextPageWatcher watcher);
		public abstract int GetRow();

		/// <summary>Converts a value's invariant text to a data type code; decimal values are rounded to the scale.</summary>
		protected internal sealed class TextConverter
		{
			private readonly ColumnInfo column;

			public TextConverter(ColumnInfo column)
			{
				this.column = column;
			}

			public object Tx(string text, int dataType, int scale)
			{
				CultureInfo c = CultureInfo.InvariantCulture;
				switch (dataType)
				{
					case 16:
					case 23: return text;
					case 3: return BooleanParser.Parse(text) == 1 ? true : BooleanParser.Parse(text) == 0 ? false : bool.Parse(text);
					case 2: return byte.Parse(text, c);
					case 10: return short.Parse(text, c);
					case 11: return int.Parse(text, c);
					case 12: return long.Parse(text, c);
					case 15: return float.Parse(text, NumberStyles.Float, c);
					case 8: return double.Parse(text, NumberStyles.Float, c);
					case 7:
					case 21:
						decimal d = decimal.Parse(text, NumberStyles.Float, c);
						return scale >= 0 ? Math.Round(d, Math.Min(scale, 28)) : d;
					case 5: return DateTime.Parse(text, c).Date;
					case 6: return DateTime.Parse(text, c);
					case 17: return TimeSpan.Parse(text, c);
					case 9: return Guid.Parse(text);
					case 1: return Convert.FromBase64String(text);
					default: throw new FormatException("No conversion to data type " + dataType + " for column '" + column.GetColumnName() + "'.");
				}
			}
		}
	}
}
