using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A layer of the data-access chain that answers metadata; it reads through the given access, or the connection's primary one.</summary>
	internal class MetadataReader : ForwardingDataAccess
	{
		public MetadataReader(ConnectionWrapper connection, IDataAccess next)
		{
			this.jff = connection as IDataConnection;
			this.m = next ?? connection.GetPrimaryAccess();
		}
	}
}
