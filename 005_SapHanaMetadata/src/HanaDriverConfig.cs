/*
 * Holds the driver's process-wide configuration in static fields. The static constructor runs
 * once, before the first use of any static member such as CreateDataAccess or OptionBuilder. By
 * then the field initializers have created OptionBuilder, so its Config calls have a target. The
 * constructor empties the shared FunctionRegistry.U and registers the nine HANA rewriters. It then
 * records capability flags, quoting, function lists and metadata caching choices in OptionBuilder,
 * which HanaConnectionSettings reads for UseSSL.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal class HanaDriverConfig {
        public static IndexMap<string, Type> TypeMap = new IndexMap<string, Type>();
        public static IndexMap<string, Type> ReverseTypeMap = new IndexMap<string, Type>();
        public static DbOptionBuilder OptionBuilder = new DbOptionBuilder();
        /// <summary>
        /// The options argument is not consulted; each call returns a new HanaDataAccess over the
        /// given connection.
        /// </summary>
        public static IDataAccess CreateDataAccess(IDataConnection connection, DataAccessOptions options) {
            return new HanaDataAccess(connection);
        }
        static HanaDriverConfig() {
            // Cleared first so the registry holds only the rewriters added below; anything
            // registered there earlier is dropped.
            FunctionRegistry.U.Clear();
            FunctionRegistry.U.Add(new TruncFunction());
            FunctionRegistry.U.Add(new TimestampAddRewriter());
            FunctionRegistry.U.Add(new TimestampDiffRewriter());
            FunctionRegistry.U.Add(new DayOfWeekFunction());
            FunctionRegistry.U.Add(new StdDevSampRewriter());
            FunctionRegistry.U.Add(new StdDevPopRewriter());
            FunctionRegistry.U.Add(new VarPopRewriter());
            FunctionRegistry.U.Add(new LengthRewriter());
            FunctionRegistry.U.Add(new LocateFunction());
            HanaDriverConfig.OptionBuilder.Config(DbOptions.AllowEvaluateCriteria, false);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.BatchOperationMode, "General");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportsAccessMultipleIdSelect, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportNoTableQuery, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.ExpandAsteriskColumn, false);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.AllowUpdatesWithoutKey, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.UseConnectionPooling, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.NormalizationOptions, new string[]
            {
            "FunctionSubstitute",
            "FormulaAlias",
            "ResolveTableAlias",
            "WrapSubExpr"
            });
            // The double quote both opens and closes identifiers.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.IdentifierOpenQuote, "\"");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.IdentifierCloseQuote, "\"");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportTransaction, true);
            // These lists are comma-separated with no spaces. LOCATE here, and DAYOFWEEK,
            // TIMESTAMPADD and TIMESTAMPDIFF in the date list, also have rewriters registered
            // above.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.StringFunctions, "CONCAT,INSERT,LEFT,LTRIM,LENGTH,LOCATE,LCASE,REPEAT,REPLACE,RIGHT,RTRIM,SUBSTRING,UCASE,ASCII,CHAR,LOCATE_2,SOUNDEX,SPACE,BIT_LENGTH,CHAR_LENGTH,OCTET_LENGTH,POSITION");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.NumericFunctions, "ABS,ACOS,ASIN,ATAN,ATAN2,CEILING,COS,COT,EXP,FLOOR,LOG,MOD,SIGN,SIN,SQRT,TAN,PI,RAND,DEGREES,LOG10,POWER,RADIANS,ROUND");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.TimeDateFunctions, "NOW,CURDATE,DAYOFMONTH,DAYOFWEEK,DAYOFYEAR,MONTH,QUARTER,WEEK,YEAR,CURTIME,HOUR,MINUTE,SECOND,TIMESTAMPADD,TIMESTAMPDIFF,DAYNAME,MONTHNAME,CURRENT_DATE,CURRENT_TIME,CURRENT_TIMESTAMP,EXTRACT");
            // Uses the same "database" key that HanaConnectionSettings reads and upper-cases as
            // the catalog property.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.CatalogProperty, "database");
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportsMultipleSchemas, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportsMultipleCatalogs, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.KeyProperties, new string[]
            {
            "Database",
            "Server"
            });
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SupportSchemaOnlyQuery, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.Dialect, new HanaDialect());
            HanaDriverConfig.OptionBuilder.Config(DbOptions.RebuildSPIntoCall, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.RebuildExecIntoCall, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SQLCapabilityCriteria, CapabilityOffValues.M);
            // All three metadata caches, for schemas, tables and table columns, are configured
            // off.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.CacheMetadataSchemas, false);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.CacheMetadataTables, false);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.CacheMetadataTableColumns, false);
            // Three fractional digits, so timestamps in this format carry millisecond precision.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SourceDatetimeStringFormat, "yyyy-MM-dd HH:mm:ss.fff");
            // Registers the type, not an instance, of HanaDataTypeExtensions.
            HanaDriverConfig.OptionBuilder.Config(DbOptions.DataTypeExtensionClass, typeof(HanaDataTypeExtensions));
            HanaDriverConfig.OptionBuilder.Config(DbOptions.ExpandCatalogSchemas, false);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.UseRSBTime, true);
            HanaDriverConfig.OptionBuilder.Config(DbOptions.SourceResolvesFunctions, "FullFunction");
        }
    }
}
