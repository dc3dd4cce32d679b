using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The data access a statement over a table-valued function runs on: the given access, for the given connection.</summary>
	internal class DataAccessor : ForwardingDataAccess
	{
		public DataAccessor(DataConnection connection, IDataAccess access)
		{
			this.jff = connection;
			this.m = access;
		}
	}
}
