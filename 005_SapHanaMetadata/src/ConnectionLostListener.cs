namespace SapHana.Metadata
{
	/// <summary>The listener a fail-over data access tells (aba) that its connection is gone for good.</summary>
	internal abstract class ConnectionLostListener
	{
		public abstract void aba();
	}
}
