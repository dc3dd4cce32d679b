using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Name, path and file helpers of the script items and directives. uM parses an attribute
	/// name "prefix:name#index" (a * makes it a wildcard, a bare # asks for all values); Sm
	/// normalizes a property name; i tells a null text; J, uS, e, uH resolve paths; uu reads a file;
	/// ua splits a list; uN matches a file name against a mask.
	/// </summary>
	internal static class AttributeNames
	{
		public static bool i(string value) { return value == null; }

		/// <summary>A property name trimmed and in lower case; null for an empty name.</summary>
		public static string Sm(string name)
		{
			if (name == null) return null;
			name = name.Trim();
			return name.Length == 0 ? null : name.ToLowerInvariant();
		}

		public static AttributeEnumerator pu(AttributeTable table) { return new AttributeEnumerator(table == null ? null : table.Keys); }

		/// <summary>Parses "prefix:name#index". Without case sensitivity the names are lower-cased.</summary>
		public static AttributeSpec uM(string name, bool caseSensitive)
		{
			if (string.IsNullOrEmpty(name)) return null;
			AttributeSpec spec = new AttributeSpec();
			string baseName = name;
			spec.H = false;
			spec.J = 0;
			int hash = name.IndexOf('#');
			if (hash >= 0)
			{
				spec.H = true;
				baseName = name.Substring(0, hash);
				string index = name.Substring(hash + 1).Trim();
				int parsed;
				spec.J = index.Length == 0 ? -1 : int.TryParse(index, out parsed) ? parsed : -1;
			}
			if (!caseSensitive) baseName = baseName.ToLowerInvariant();
			int colon = baseName.IndexOf(':');
			spec.x = baseName;
			spec.C = colon >= 0 ? baseName.Substring(0, colon) : null;
			spec.f = colon >= 0 ? baseName.Substring(colon + 1) : baseName;
			spec.l = baseName.IndexOf('*') >= 0;
			return spec;
		}

		/// <summary>The name the memory caches of this process are kept under.</summary>
		public static string q() { return AppDomain.CurrentDomain.FriendlyName; }

		/// <summary>A path relative to the base path (absolute paths are kept).</summary>
		public static string J(ExecutionContext context, string basePath, string path)
		{
			if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || string.IsNullOrEmpty(basePath)) return path;
			return Path.Combine(basePath, path);
		}

		/// <summary>A path whose "~" stands for the application folder.</summary>
		public static string uS(ExecutionContext context, string path)
		{
			if (path == null) return null;
			int tilde = path.IndexOf('~');
			if (tilde < 0) return path;
			return Path.Combine(AppContext.BaseDirectory, path.Substring(tilde + 1).TrimStart('/', '\\'));
		}

		public static string e(string path) { return path == null ? null : Path.GetDirectoryName(path); }
		public static string uH(string folder, string name) { return Path.Combine(folder ?? "", name ?? ""); }

		public static string uu(ExecutionContext context, string path)
		{
			try
			{
				return File.ReadAllText(path);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				throw new EvaluationException("include", ex.Message, ex);
			}
		}

		/// <summary>The trimmed, non-empty parts of a delimited list.</summary>
		public static ValueList ua(string value, string delimiter)
		{
			ValueList result = new ValueList();
			foreach (string part in StringUtil.PQ(value, true, delimiter)) result.Add(part);
			return result;
		}

		public static bool uN(string name, string mask) { return WildcardMatcher.v(name.ToUpperInvariant(), mask.ToUpperInvariant()); }

		/// <summary>A precompiled script for the path; this provider keeps none, so the caller builds it.</summary>
		public static ScriptResult B(ExecutionContext context, string path, string basePath) { return null; }

		/// <summary>A script found by another resolver; this provider has none, so the caller builds it.</summary>
		public static ScriptResult i(ExecutionContext context, string path, string basePath, string name) { return null; }
	}
}
