using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// The manager of a server cluster, as a cluster data access uses it: u() starts, y() picks the
	/// server, J maps an error to its fail-over cause (null when it is no fail-over case),
	/// u(cause, method) switches to another server, B ends a transaction, K resets after a
	/// disconnect, O gives the lease of the current server's state.
	/// </summary>
	internal abstract class ClusterManager
	{
		public abstract void u();
		public abstract void y();
		public abstract Exception J(Exception error);
		public abstract void u(Exception cause, string method);
		public abstract void B();
		public abstract void K();
		public abstract LeaseState O();
	}
}
