using System.IO;

namespace SapHana.Metadata {
	/// <summary>
	/// A security handler that works on a file: the FileName setting names it, GetFileName gives it
	/// and KK its path without the extension; IsTempFileUsed tells whether a temporary file is
	/// used (none here).
	/// </summary>
	internal class SecurityHandlerBase : SecurityHandlerBaseLite {
		private string fileName = "";

		public SecurityHandlerBase(object owner, object context) : base(owner, context) {
		}

		protected internal virtual bool IsTempFileUsed() { return false; }

		public virtual string GetFileName() { return fileName; }

		public string KK() {
			string name = GetFileName();
			string extension = Path.GetExtension(name);
			return extension.Length == 0 ? name : name.Substring(0, name.Length - extension.Length);
		}

		protected internal override string ResolveOption(ArgumentReader request) {
			if (request.L("FileName")) {
				if (request.J()) {
					return GetFileName();
				}
				fileName = request.q();
				return "";
			}
			return base.ResolveOption(request);
		}
	}
}
