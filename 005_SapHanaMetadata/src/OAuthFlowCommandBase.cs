namespace SapHana.Metadata
{
	/// <summary>
	/// A script command that runs an OAuth flow: Execute runs ExecuteFlow, which a subclass
	/// writes; K sends the token request and puts the token into an output item of the handle.
	/// </summary>
	internal abstract class OAuthFlowCommandBase
	{
		public void Execute(ConnectionHandle3 handle)
		{
			ExecuteFlow(handle);
		}

		public abstract void ExecuteFlow(ConnectionHandle3 handle);

		protected internal void K(ConnectionHandle3 handle, OAuthTokenRequest request)
		{
			request.Exchange(handle);
		}
	}
}
