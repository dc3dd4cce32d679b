namespace SapHana.Metadata {
	/// <summary>
	/// Base of the security handlers: keeps its owner and context and whether the platform's
	/// crypto API (UseCryptoAPI, the opposite of UseInternalSecurityAPI) is used. ResolveOption reads
	/// ("" for unknown names) or writes a setting.
	/// </summary>
	internal class SecurityHandlerBaseLite {
		protected readonly object Owner;
		protected readonly object Context;
		private bool useCryptoApi;

		public SecurityHandlerBaseLite(object owner, object context) {
			Owner = owner;
			Context = context;
		}

		protected internal virtual string ResolveOption(ArgumentReader request) {
			if (request.L("UseCryptoAPI") || request.L("UseInternalSecurityAPI")) {
				bool cryptoApi = request.L("UseCryptoAPI");
				if (request.J()) {
					return (useCryptoApi == cryptoApi).ToString();
				}
				useCryptoApi = request.A() == cryptoApi;
			}
			return "";
		}
	}
}
