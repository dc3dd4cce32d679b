using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Helpers of the provider: the HTTP request settings of the sign-on providers for a connection
	/// (KE, pu), whether a setting value means "on" (G), the columns of a table (A), the binding of
	/// parameters to a parsed statement (BindParameters), the driver's type code of a CLR type
	/// (FromSystemType) and the name of a formula column without an alias (v).
	/// </summary>
	internal static class AuthModeChecker
	{
		/// <summary>Request settings for the connection; redirects are followed.</summary>
		public static RequestSettings KE(DataConnection connection)
		{
			return pu(connection, true);
		}

		/// <summary>
		/// Request settings for the connection: redirects as asked, the client certificate of the
		/// connection's SSLClientCert settings, requests logged when the connection is verbose.
		/// </summary>
		public static RequestSettings pu(DataConnection connection, bool followRedirects)
		{
			RequestSettings settings = new RequestSettings(connection, followRedirects);
			if (connection != null)
			{
				string certificate = connection.GetConnectionProperty("SSLClientCert");
				if (!string.IsNullOrEmpty(certificate))
				{
					settings.jX(certificate);
					settings.ju(connection.GetConnectionProperty("SSLClientCertType"));
					settings.jO(StringUtil.Sy(connection.GetConnectionProperty("SSLClientCertSubject"), "*"));
					settings.jB(connection.GetConnectionProperty("SSLClientCertPassword"));
				}
			}
			return settings;
		}

		/// <summary>Whether the value means "on" (true, yes, on or 1).</summary>
		public static bool G(string value)
		{
			return StringUtil.St(value, false);
		}

		/// <summary>The columns of a table, read from the connection's data access.</summary>
		public static ColumnList A(IDataConnection connection, string catalog, string schema, string table)
		{
			ConnectionWrapper wrapper = connection as ConnectionWrapper;
			IDataAccess access = wrapper == null ? null : wrapper.GetPrimaryAccess();
			if (access == null)
			{
				throw new EvaluationException("Metadata", "No data access to read the columns of " + table + " from.");
			}
			return new ColumnList(access.GetColumns(catalog, schema, table, null) ?? new ColumnInfo[0]);
		}

		/// <summary>Gives the parsed statement the parameter values its placeholders are replaced with.</summary>
		public static void BindParameters(SqlParser parser, QueryParameterCollection parameters, SourceDataTimeFormats formats)
		{
			parser.GetStatement().SetParameterList(parameters);
		}

		/// <summary>The driver's data type code of a CLR type (see ClrTypeNames.B).</summary>
		public static int FromSystemType(Type type)
		{
			Type actual = Nullable.GetUnderlyingType(type) ?? type;
			switch (Type.GetTypeCode(actual))
			{
				case TypeCode.String: return 16;
				case TypeCode.Char: return 16;
				case TypeCode.Boolean: return 3;
				case TypeCode.Byte: return 2;
				case TypeCode.SByte: return 10;
				case TypeCode.Int16: return 10;
				case TypeCode.UInt16: return 11;
				case TypeCode.Int32: return 11;
				case TypeCode.UInt32: return 12;
				case TypeCode.Int64: return 12;
				case TypeCode.UInt64: return 7;
				case TypeCode.Single: return 15;
				case TypeCode.Double: return 8;
				case TypeCode.Decimal: return 7;
				case TypeCode.DateTime: return 6;
			}
			if (actual == typeof(TimeSpan)) return 17;
			if (actual == typeof(Guid)) return 9;
			if (actual == typeof(byte[])) return 1;
			if (actual == typeof(DateTimeOffset)) return 6;
			throw new ArgumentException("No data type code for " + actual.FullName + ".");
		}

		/// <summary>The name a formula column is known by when it has no alias: its function name.</summary>
		public static string v(SqlFormulaColumn column)
		{
			return column.GetColumnName();
		}
	}
}
