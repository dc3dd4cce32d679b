using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the cloud clients whose service speaks XML. The answer is read into a (q sets the
	/// text, DD parses it) and read by path: H moves to a path such as
	/// "/EnumerationResults/Blobs/[2]/Name" (child elements counted from 1), C and y test a path
	/// and move there, K(path, n) and v(path, n, suffix) move to a child, W counts the children,
	/// i gives the element name, q the path, G the text (n as true/false, H as long, K as int).
	/// Requests are written with dee (G opens an element, Df closes it, Dx closes them all, D
	/// gives the text), which D() starts over and J(name, value) adds an element to.
	/// </summary>
	internal abstract class RequestBase : IFileSizeSource
	{
		/// <summary>The parsed answer.</summary>
		internal sealed class XmlInput
		{
			private string text = "";
			internal XElement Root;

			public void q(string value)
			{
				text = value ?? "";
				Root = null;
			}

			public void DD()
			{
				try
				{
					XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
					using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(text.TrimStart('\uFEFF')), settings))
					{
						Root = XDocument.Load(reader).Root;
					}
				}
				catch (XmlException e)
				{
					throw new ArchiveException(e, 201, "Invalid XML: " + e.Message);
				}
			}
		}

		/// <summary>The XML document of a request.</summary>
		internal sealed class XmlOutput
		{
			private readonly StringBuilder text = new StringBuilder();
			private readonly Stack<string> open = new Stack<string>();

			public void Reset()
			{
				text.Clear();
				open.Clear();
			}

			public void G(string name, string namespaceUri)
			{
				if (text.Length == 0)
				{
					text.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				}
				text.Append('<').Append(name);
				if (!string.IsNullOrEmpty(namespaceUri))
				{
					text.Append(" xmlns=\"").Append(Escape(namespaceUri)).Append('"');
				}
				text.Append('>');
				open.Push(name);
			}

			internal void Element(string name, string value)
			{
				text.Append('<').Append(name).Append('>').Append(Escape(value)).Append("</").Append(name).Append('>');
			}

			public void Df()
			{
				if (open.Count > 0)
				{
					text.Append("</").Append(open.Pop()).Append('>');
				}
			}

			public void Dx()
			{
				while (open.Count > 0)
				{
					Df();
				}
			}

			public string D()
			{
				return text.ToString();
			}

			private static string Escape(string value)
			{
				return (value ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
			}
		}

		protected internal XmlInput a = new XmlInput();
		protected internal XmlOutput dee = new XmlOutput();
		private XElement current;

		protected RequestBase(object owner, object context) : base(owner, context)
		{
		}

		public override void Reset()
		{
			ResetRequest();
		}

		/// <summary>Resets the client and forgets the documents written and read.</summary>
		public virtual void ResetRequest()
		{
			base.Reset();
			dee.Reset();
			O();
		}

		protected internal override void LoadResponse(TextBuffer response)
		{
			O();
			if (response.u() == 0)
			{
				return;
			}
			a.q(response.i());
			a.DD();
			current = a.Root;
		}

		/// <summary>Starts a new request document.</summary>
		public void D()
		{
			dee.Reset();
		}

		public void J(string name, string value)
		{
			dee.Element(name, value);
		}

		/// <summary>Forgets the answer read.</summary>
		public new void O()
		{
			a.q("");
			current = null;
		}

		private XElement Find(string path)
		{
			if (a.Root == null || string.IsNullOrEmpty(path))
			{
				return null;
			}
			XElement node = path.StartsWith("/", StringComparison.Ordinal) ? null : current;
			foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				if (node == null)
				{
					if (part != a.Root.Name.LocalName)
					{
						return null;
					}
					node = a.Root;
					continue;
				}
				if (part == "..")
				{
					node = node.Parent;
					continue;
				}
				string name = part;
				int index = 1;
				int open = part.IndexOf('[');
				if (open >= 0 && part.EndsWith("]", StringComparison.Ordinal))
				{
					name = part.Substring(0, open);
					if (!int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
					{
						return null;
					}
				}
				List<XElement> candidates = node.Elements().Where(child => name.Length == 0 || child.Name.LocalName == name).ToList();
				node = index >= 1 && index <= candidates.Count ? candidates[index - 1] : null;
				if (node == null)
				{
					return null;
				}
			}
			return node;
		}

		/// <summary>Moves to the path; error 203 when it is not there.</summary>
		public void H(string path)
		{
			XElement node = Find(path);
			if (node == null)
			{
				throw new ArchiveException(203, "XPath not found: " + path + ".");
			}
			current = node;
		}

		public bool C(string path)
		{
			XElement node = Find(path);
			if (node == null)
			{
				return false;
			}
			current = node;
			return true;
		}

		/// <summary>Reads an attribute of the element at the path.</summary>
		public bool C(string path, string attribute, TextBuffer result)
		{
			XElement node = Find(path);
			XAttribute value = node == null ? null : node.Attributes().FirstOrDefault(item => item.Name.LocalName == attribute);
			if (value == null)
			{
				return false;
			}
			result.u(value.Value);
			return true;
		}

		/// <summary>Reads the text at the path into result; false when the path is not there.</summary>
		public bool m(string path, TextBuffer result)
		{
			XElement node = Find(path);
			if (node == null)
			{
				return false;
			}
			result.u(node.Value);
			return true;
		}

		public bool y(string path, string suffix)
		{
			return C(path + suffix);
		}

		public void K(string path, int index)
		{
			H(path + "/[" + index + "]");
		}

		public void v(string path, int index, string suffix)
		{
			H(path + "/[" + index + "]" + suffix);
		}

		public int W()
		{
			return current == null ? 0 : current.Elements().Count();
		}

		public string i()
		{
			return current == null ? "" : current.Name.LocalName;
		}

		public string q()
		{
			if (current == null)
			{
				return "";
			}
			StringBuilder path = new StringBuilder();
			for (XElement node = current; node != null; node = node.Parent)
			{
				string step = node.Parent == null ? node.Name.LocalName : "[" + (node.ElementsBeforeSelf().Count() + 1) + "]";
				path.Insert(0, "/" + step);
			}
			return path.ToString();
		}

		public string G()
		{
			return current == null ? "" : current.Value;
		}

		public bool n()
		{
			return string.Equals(G().Trim(), "true", StringComparison.OrdinalIgnoreCase);
		}

		public long H()
		{
			long value;
			return long.TryParse(G().Trim(), out value) ? value : 0;
		}

		public int K()
		{
			int value;
			return int.TryParse(G().Trim(), out value) ? value : 0;
		}
	}
}
