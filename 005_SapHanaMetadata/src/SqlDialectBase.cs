using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The provider base of sources that answer their metadata through SQL queries of their own.</summary>
	internal class SqlDialectBase : DialectBase
	{
		public SqlDialectBase(IDataConnection impl) : base(impl)
		{
		}
	}
}
