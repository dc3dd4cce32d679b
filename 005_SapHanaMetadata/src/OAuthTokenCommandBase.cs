namespace SapHana.Metadata
{
	/// <summary>
	/// A script command that gets an OAuth token: Execute runs Run, which a subclass writes; i
	/// sends the token request and puts the token into an output item of the handle.
	/// </summary>
	internal abstract class OAuthTokenCommandBase : CommandBase
	{
		public void Execute(ConnectionHandle3 handle)
		{
			Run(handle);
		}

		public abstract void Run(ConnectionHandle3 handle);

		protected internal void i(ConnectionHandle3 handle, OAuthTokenRequest request)
		{
			request.Exchange(handle);
		}
	}
}
