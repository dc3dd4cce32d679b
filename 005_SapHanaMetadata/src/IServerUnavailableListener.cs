namespace SapHana.Metadata
{
	/// <summary>Receives the news that the server became unavailable.</summary>
	internal interface IServerUnavailableListener
	{
		void OnUnavailable();
	}
}
