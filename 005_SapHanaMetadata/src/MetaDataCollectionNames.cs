/*
 * Lists schema collection names as static readonly strings, each value equal to its field name.
 * The constructor adds nothing.
 */
namespace SapHana.Metadata
{
	internal class MetaDataCollectionNames
	  {
		public MetaDataCollectionNames() {
		}
		/// <summary>
		/// Apart from Databases, the names up to Restrictions match those in
		/// System.Data.Common.DbMetaDataCollectionNames.
		/// </summary>
		public static readonly string DataSourceInformation = "DataSourceInformation";
		public static readonly string Databases = "Databases";
		public static readonly string DataTypes = "DataTypes";
		public static readonly string MetaDataCollections = "MetaDataCollections";
		public static readonly string ReservedWords = "ReservedWords";
		public static readonly string Restrictions = "Restrictions";
		/// <summary>
		/// The remaining names cover connection properties and database objects such as tables,
		/// columns, views, procedures, indexes, foreign keys and users.
		/// </summary>
		public static readonly string ConnectionProperties = "ConnectionProperties";
		public static readonly string Tables = "Tables";
		public static readonly string Columns = "Columns";
		public static readonly string Views = "Views";
		public static readonly string ViewColumns = "ViewColumns";
		public static readonly string Procedures = "Procedures";
		public static readonly string ProcedureParameters = "ProcedureParameters";
		public static readonly string Indexes = "Indexes";
		public static readonly string IndexColumns = "IndexColumns";
		public static readonly string ForeignKeys = "ForeignKeys";
		public static readonly string Users = "Users";
	}
}
