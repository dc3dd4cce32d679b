using System.Collections.Generic;

namespace SapHana.Metadata {
	/// <summary>
	/// The security settings shared by the S/MIME handlers: z the security flag, A the owner
	/// password, hx the key name, R whether the protection is reversible; J reads or writes the
	/// named settings (crypto API, PSS, OAEP and its hash algorithms and parameters, S/MIME
	/// capabilities, MIC normalization).
	/// </summary>
	internal sealed class SecuritySettings {
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) {
			{ "UseCryptoAPI", "False" }, { "UsePSS", "False" }, { "UseOAEP", "False" }, { "RequirePSS", "False" }, { "RequireOAEP", "False" },
			{ "SMIMECapabilities", "" }, { "OAEPRSAHashAlgorithm", "sha256" }, { "OAEPMGF1HashAlgorithm", "sha256" }, { "OAEPParams", "" }, { "NormalizeMIC", "False" },
		};
		internal bool SecurityFlag;
		internal string OwnerPassword = "";
		internal string KeyName = "";
		internal bool Reversible;

		public SecuritySettings(object owner, object context) {
		}

		public void z(bool value) { SecurityFlag = value; }

		public void A(string value) { OwnerPassword = value ?? ""; }

		public void hx(string value) { KeyName = value ?? ""; }

		public void R(bool value) { Reversible = value; }

		public string J(ArgumentReader request) {
			string name = request.GetName();
			bool inverse = request.L("UseInternalSecurityAPI");
			if (inverse) {
				name = "UseCryptoAPI";
			}
			if (!values.ContainsKey(name)) {
				return "";
			}
			bool flag = values[name] == "True" || values[name] == "False";
			if (request.J()) {
				return inverse ? (values[name] != "True").ToString() : values[name];
			}
			values[name] = flag ? (request.A() != inverse).ToString() : request.q();
			return "";
		}
	}
}
