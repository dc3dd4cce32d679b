namespace SapHana.Metadata
{
	/// <summary>
	/// Why an OAuth request is made: PrecheckAuth before a connection uses its token (the token
	/// is obtained or refreshed as needed), TriggerAuth when a script asks for it (nothing is done
	/// ahead of time).
	/// </summary>
	internal enum RequestKind
	{
		PrecheckAuth,
		TriggerAuth
	}
}
