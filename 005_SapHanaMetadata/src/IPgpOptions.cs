namespace SapHana.Metadata {
	/// <summary>What a PGP key asks of PgpProcessor: the passphrase of a secret key.</summary>
	internal interface IPgpOptions {
		void RequestPassphrase(string user, string keyId, string[] result);
	}
}
