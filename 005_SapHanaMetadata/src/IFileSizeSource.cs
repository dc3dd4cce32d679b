using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the cloud storage clients: a REST client on top of the HTTP client. A request is
	/// sent with X or s (through the SendRequest the client overrides, which builds the URL and the
	/// authorization) with the query parameters ddk (Ag and friends) and the headers ddf (B, AA);
	/// the answer is loaded with LoadResponse, an error answer goes to HandleError. Uploads come
	/// from the content buffer, the upload stream dde or the local file dcw; they may be staged
	/// in a temporary file first (OD, H, OS, OO) and sent whole (Oy, Oe, xe) or in fragments of
	/// dcv bytes from the offset Y (m, UploadChunk, NotifyStatus). Downloads go to the local
	/// file, the download stream ddc or memory (Ol, OJ, xv, D). V allows overwriting, p keeps the
	/// results of earlier pages when listing.
	/// </summary>
	internal abstract class IFileSizeSource : HttpRequestClient
	{
		/// <summary>The local file: its path as text (n length, s text, W appends).</summary>
		internal sealed class PathBuffer
		{
			private readonly StringBuilder text = new StringBuilder();

			public int n()
			{
				return text.Length;
			}

			public string s()
			{
				return text.ToString();
			}

			public void W(string value)
			{
				text.Append(value);
			}

			internal void Set(string value)
			{
				text.Clear().Append(value ?? "");
			}
		}

		protected internal long Y;
		protected internal bool V;
		protected internal new bool p = true;
		protected internal bool dda;
		protected internal bool ddl;
		protected internal bool ddq;
		protected internal int dcv = -1;
		protected internal ContentStream ddc;
		protected internal ContentStream dde;
		protected internal PathBuffer dcw = new PathBuffer();
		protected internal ObjectList ddf = new ObjectList();
		protected internal ObjectList ddk = new ObjectList();
		protected internal TextBuffer ddt = new TextBuffer();
		protected internal TextBuffer U = new TextBuffer();

		private const int DefaultFragmentSize = 4194304;

		private long uploadLength = -1;
		private bool strictRange;
		private long downloadSize = -1;

		protected IFileSizeSource(object owner, object context) : base(owner, context)
		{
		}

		public virtual void Reset()
		{
			ResetToDefaults();
			Y = 0;
			V = false;
			p = true;
			dda = false;
			ddl = false;
			ddc = null;
			dde = null;
			dcw.Set("");
			ddf.Clear();
			ddk.Clear();
			ddt.B();
			U.B();
			uploadLength = -1;
			strictRange = false;
			downloadSize = -1;
		}

		public virtual int GetFragmentSize()
		{
			return dcv;
		}

		public virtual void SetFragmentSize(int value)
		{
			dcv = value;
		}

		/// <summary>The authentication mechanism; at this level the HTTP authentication scheme.</summary>
		public virtual int GetAuthMechanism()
		{
			return GetAuthMode();
		}

		protected internal override string GetOrSetOption(ArgumentReader setting)
		{
			return HandleProperty(setting);
		}

		/// <summary>The settings of the REST layer; the others go to the HTTP client.</summary>
		protected internal virtual string HandleProperty(ArgumentReader setting)
		{
			if (setting.L("LocalFile"))
			{
				if (setting.J())
				{
					return dcw.s();
				}
				dcw.Set(setting.G());
			}
			else if (setting.L("Overwrite"))
			{
				if (setting.J())
				{
					return V ? "True" : "False";
				}
				V = setting.A();
			}
			else if (setting.L("StartByte"))
			{
				if (setting.J())
				{
					return Y.ToString();
				}
				Y = setting.B();
			}
			else if (setting.L("AccumulatePages"))
			{
				if (setting.J())
				{
					return p ? "True" : "False";
				}
				p = setting.A();
			}
			else if (setting.L("UseResumableUpload"))
			{
				if (setting.J())
				{
					return dda ? "True" : "False";
				}
				dda = setting.A();
			}
			else
			{
				return base.GetOrSetOption(setting);
			}
			return "";
		}

		/// <summary>Reads the answer of a request into the document of the client.</summary>
		protected internal abstract void LoadResponse(TextBuffer response);

		/// <summary>Turns an error answer into an exception; the clients read the service's error text.</summary>
		protected internal virtual void HandleError(TextBuffer response)
		{
			throw new ArchiveException(600, "Server Error: " + response.i());
		}

		/// <summary>Checks the headers of an error answer that has no body; nothing to check at this level.</summary>
		protected internal virtual void ThrowOnError()
		{
		}

		/// <summary>Called after every request to clear what applied to that request only.</summary>
		protected internal virtual void FinishRequest()
		{
			SetRedirectUrl("");
		}

		/// <summary>A fragment of a resumable upload was sent (number of count); cancel[0] stops the upload.</summary>
		public virtual void NotifyStatus(int number, int count, bool[] cancel)
		{
		}

		/// <summary>Progress of a transfer, for file system clients.</summary>
		protected internal virtual void NotifyChange(ChangeRecord change)
		{
		}

		public override void OnProgress(int direction, long count, int percent, byte[] data)
		{
			if (direction == 1 && downloadSize > 0)
			{
				percent = (int)Math.Min(100L, (Y + count) * 100L / downloadSize);
			}
			NotifyChange(new ChangeRecord(direction, count, percent, data));
			base.OnProgress(direction, count, percent, data);
		}

		/// <summary>Sends a fragment of a resumable upload; a service that uploads in fragments overrides it.</summary>
		protected internal virtual void UploadChunk(BufferState chunk, long total)
		{
			throw new ArchiveException(609, "This service does not upload in fragments.");
		}

		/// <summary>Sends a request: the URL, the body (the whole array when length is negative) and the method code.</summary>
		protected internal virtual void SendRequest(string url, int method, byte[] data, int length, bool parse)
		{
			if (length < 0)
			{
				length = data.Length;
			}
			try
			{
				SetUrl(url);
				SetPostDataRange(data, 0, length);
				s(method, parse);
			}
			finally
			{
				if (!ddl)
				{
					xW();
				}
				xy();
				FinishRequest();
			}
		}

		/// <summary>Sends a request with a text body and loads the answer.</summary>
		public void X(string url, int method, string body)
		{
			SendRequest(url, method, Encoding.UTF8.GetBytes(body ?? ""), -1, true);
		}

		public void s(string url, int method, string body, bool parse)
		{
			SendRequest(url, method, Encoding.UTF8.GetBytes(body ?? ""), -1, parse);
		}

		/// <summary>
		/// Runs the HTTP method (1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE, 7 PATCH). An error answer
		/// goes to HandleError (or ThrowOnError when it has no body); a good one is loaded when
		/// parse is set and it was not written to a file.
		/// </summary>
		public void s(int method, bool parse)
		{
			int command = method;
			if (method == 7)
			{
				SetRedirectUrl("PATCH");
				command = 2;
			}
			try
			{
				Execute(command);
			}
			catch (ArchiveException)
			{
				int status = StatusCode();
				if (status >= 300)
				{
					TextBuffer answer = new TextBuffer();
					answer.u(Encoding.UTF8.GetString(GetResponseBody()));
					if (answer.u() > 0)
					{
						HandleError(answer);
					}
					ThrowOnError();
				}
				throw;
			}
			if (parse && !kj())
			{
				TextBuffer answer = new TextBuffer();
				answer.u(Encoding.UTF8.GetString(GetResponseBody()));
				LoadResponse(answer);
			}
		}

		private int StatusCode()
		{
			string[] parts = GetStatusLine().Split(' ');
			int status;
			return parts.Length > 1 && int.TryParse(parts[1], out status) ? status : 0;
		}

		/// <summary>Clears the headers and query parameters gathered for the request.</summary>
		public void xW()
		{
			ddf.Clear();
			ddk.Clear();
		}

		/// <summary>Clears the body of the last request.</summary>
		public void xy()
		{
			SetPostData(ConnectionContext.h);
		}

		/// <summary>The value of a header of the last answer, "" when it has none.</summary>
		public string Oa(string name)
		{
			HeaderField header = HeaderLineUtil.O(GetRequestHeaders(), name);
			return header == null ? "" : header.s();
		}

		/// <summary>The reason phrase of a status line ("HTTP/1.1 404 Not Found" gives "Not Found").</summary>
		public string vq(string statusLine)
		{
			string[] parts = (statusLine ?? "").Split(' ', 3);
			return parts.Length > 2 ? parts[2] : "";
		}

		public int P(string value)
		{
			return value == null ? 0 : value.Length;
		}

		/// <summary>
		/// Splits a path at its last '/' into the folder and the name; the folder keeps its leading
		/// '/' only when asked ("/a/b/c" gives "/a/b" or "a/b", and "c").
		/// </summary>
		public static void P(string path, TextBuffer parent, TextBuffer name, bool keepLeadingSlash)
		{
			string text = (path ?? "").TrimEnd('/');
			int slash = text.LastIndexOf('/');
			string folder = slash < 0 ? "" : text.Substring(0, slash);
			if (!keepLeadingSlash)
			{
				folder = folder.TrimStart('/');
			}
			else if (folder.Length == 0 && text.StartsWith("/", StringComparison.Ordinal))
			{
				folder = "/";
			}
			parent.u(folder);
			name.u(slash < 0 ? text : text.Substring(slash + 1));
		}

		public int v(string first, string second)
		{
			return string.CompareOrdinal(first ?? "", second ?? "");
		}

		public int W(string first, string second)
		{
			return string.Compare(first ?? "", second ?? "", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Compares the first count characters, ignoring case.</summary>
		public int F(string first, string second, int count)
		{
			return string.Compare(first ?? "", 0, second ?? "", 0, count, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Throws error 604 with the message when the value is empty (after trimming when asked).</summary>
		public void e(string value, string message, bool trim)
		{
			string text = value ?? "";
			if ((trim ? text.Trim() : text).Length == 0)
			{
				throw new ArchiveException(604, message);
			}
		}

		public void AL(string value, string message)
		{
			e(value, message, false);
		}

		public void q(string text, string separator, StringList result)
		{
			result.P();
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			foreach (string piece in text.Split(separator, StringSplitOptions.None))
			{
				result.X(piece);
			}
		}

		/// <summary>Splits a text into a list, optionally keeping quoted pieces whole, keeping empty pieces and trimming.</summary>
		public void P(string text, string separator, StringList result, bool honorQuotes, bool keepEmpty, bool trim)
		{
			result.P();
			string value = text ?? "";
			int start = 0;
			bool quoted = false;
			for (int index = 0; index <= value.Length; index++)
			{
				bool atEnd = index == value.Length;
				if (!atEnd && honorQuotes && value[index] == '"')
				{
					quoted = !quoted;
					continue;
				}
				if (atEnd || (!quoted && string.CompareOrdinal(value, index, separator, 0, separator.Length) == 0 && separator.Length > 0))
				{
					string piece = value.Substring(start, index - start);
					if (trim)
					{
						piece = piece.Trim();
					}
					if (keepEmpty || piece.Length > 0)
					{
						result.X(piece);
					}
					if (!atEnd)
					{
						index += separator.Length - 1;
						start = index + 1;
					}
				}
			}
		}

		public void t(StringList values, string separator, TextBuffer result)
		{
			result.B();
			for (int index = 0; index < values.K(); index++)
			{
				if (index > 0)
				{
					result.H(separator);
				}
				result.H(values.W(index));
			}
		}

		/// <summary>The name of a method code.</summary>
		public void m(int method, TextBuffer name)
		{
			switch (method)
			{
				case 2: name.u("POST"); break;
				case 3: name.u("HEAD"); break;
				case 5: name.u("PUT"); break;
				case 6: name.u("DELETE"); break;
				case 7: name.u("PATCH"); break;
				default: name.u("GET"); break;
			}
		}

		public void Ag(string name, string value)
		{
			ddk.Add(new QueryParameter2(name, value));
		}

		public void AC(string name, string value)
		{
			if (P(value) > 0)
			{
				Ag(name, value);
			}
		}

		/// <summary>Adds a number parameter unless it is -1 (not set).</summary>
		public void AW(string name, int value)
		{
			if (value != -1)
			{
				Ag(name, value.ToString());
			}
		}

		public void Aq(string name, long value)
		{
			Ag(name, value.ToString());
		}

		public void s(bool condition, string name, int value)
		{
			if (condition)
			{
				Ag(name, value.ToString());
			}
		}

		public void D(bool condition, string name, string value)
		{
			if (condition)
			{
				Ag(name, value);
			}
		}

		public void B(string name, string value)
		{
			ddf.Add(new QueryParameter2(name, value));
		}

		public void AA(string name, string value)
		{
			if (P(value) > 0)
			{
				B(name, value);
			}
		}

		public void i(string name, int value)
		{
			B(name, value.ToString());
		}

		public void Am(string name, long value)
		{
			B(name, value.ToString());
		}

		public int AD(ObjectList list, string name)
		{
			for (int index = 0; index < list.Count; index++)
			{
				if (((QueryParameter2)list[index]).H() == name)
				{
					return index;
				}
			}
			return -1;
		}

		public bool Ah(ObjectList list, string name)
		{
			return AD(list, name) >= 0;
		}

		/// <summary>Sets a parameter in a list: added again when duplicates are allowed, otherwise replaced.</summary>
		public void X(ObjectList list, string name, string value, bool allowDuplicate)
		{
			int index = allowDuplicate ? -1 : AD(list, name);
			if (index >= 0)
			{
				((QueryParameter2)list[index]).u(value);
			}
			else
			{
				list.Add(new QueryParameter2(name, value));
			}
		}

		/// <summary>Whether uploads go in fragments that can be resumed.</summary>
		public void m(bool resumable)
		{
			dda = resumable;
		}

		/// <summary>The path of the local file.</summary>
		public string y()
		{
			return dcw.s();
		}

		/// <summary>Sets the local file.</summary>
		public void TY(PathBuffer path)
		{
			dcw.Set(path.s());
		}

		/// <summary>Whether an upload from the upload stream is staged in a temporary file first.</summary>
		public new bool t()
		{
			return ddq && dde != null;
		}

		/// <summary>Checks the upload source: a local file to send must exist.</summary>
		public void xG()
		{
			if (dde == null && dcw.n() > 0 && !File.Exists(dcw.s()))
			{
				throw new ArchiveException(118, "The local file " + dcw.s() + " does not exist.");
			}
		}

		/// <summary>The number of bytes to upload: the local file's, the upload stream's, or the buffer's.</summary>
		public long Ov(BufferState content)
		{
			if (dde != null)
			{
				long remaining = O();
				return remaining < 0 ? 0 : remaining;
			}
			if (dcw.n() > 0)
			{
				return File.Exists(dcw.s()) ? new System.IO.FileInfo(dcw.s()).Length : 0;
			}
			return content == null ? 0 : content.y();
		}

		/// <summary>The bytes left in the upload stream, -1 when it cannot tell.</summary>
		public long O()
		{
			if (dde == null)
			{
				return -1;
			}
			try
			{
				return dde.CanSeek ? dde.Length - dde.Position : -1;
			}
			catch (NotSupportedException)
			{
				return -1;
			}
		}

		/// <summary>Moves the upload stream back by the bytes read from it.</summary>
		public void B(long count)
		{
			if (count > 0 && dde != null && dde.CanSeek)
			{
				dde.Position = Math.Max(0, dde.Position - count);
			}
		}

		public void OD(TextBuffer path)
		{
			path.u(Path.GetTempFileName());
		}

		/// <summary>Writes the upload source (stream, local file or buffer) to a file.</summary>
		public void H(string path, bool truncate, BufferState content, ContentStream stream)
		{
			using (FileStream file = new FileStream(path, truncate ? FileMode.Create : FileMode.Append, FileAccess.Write))
			{
				if (stream != null)
				{
					stream.CopyTo(file);
					if (h)
					{
						stream.xo();
					}
				}
				else if (dcw.n() > 0)
				{
					using (FileStream source = File.OpenRead(dcw.s()))
					{
						source.CopyTo(file);
					}
				}
				else if (content != null)
				{
					file.Write(content.e(), 0, content.y());
				}
			}
		}

		public long OS(string path)
		{
			return File.Exists(path) ? new System.IO.FileInfo(path).Length : 0;
		}

		public void OO(string path)
		{
			try
			{
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Sets what the next request sends: the staged file, the upload stream or the local file.
		/// True means none of them: the content is in the buffer and goes as the request body.
		/// </summary>
		public bool Oy(string stagedFile)
		{
			if (P(stagedFile) > 0)
			{
				u(stagedFile);
				return false;
			}
			if (dde != null)
			{
				v(dde);
				return false;
			}
			if (dcw.n() > 0)
			{
				u(dcw.s());
				return false;
			}
			return true;
		}

		/// <summary>The size of the content about to be uploaded.</summary>
		public void Oe(long size)
		{
			uploadLength = size;
			cfn[0].i = size;
		}

		/// <summary>Ends an upload: nothing is attached any more.</summary>
		public void xe()
		{
			u("");
			v(null);
			uploadLength = -1;
		}

		/// <summary>
		/// Uploads the content in fragments of dcv bytes from offset Y up to size: each goes to
		/// UploadChunk (which moves Y on), then NotifyStatus may stop the upload.
		/// </summary>
		public void m(long size, BufferState content, string stagedFile)
		{
			int fragment = dcv > 0 ? dcv : DefaultFragmentSize;
			int count = (int)((size + fragment - 1) / fragment);
			Stream source = null;
			bool own = false;
			long streamStart = 0;
			long streamPosition = 0;
			if (P(stagedFile) > 0 || (dde == null && dcw.n() > 0))
			{
				source = File.OpenRead(P(stagedFile) > 0 ? stagedFile : dcw.s());
				own = true;
			}
			else if (dde != null)
			{
				source = dde;
				streamStart = dde.CanSeek ? dde.Position : 0;
			}
			try
			{
				int number = (int)(Y / fragment);
				while (Y < size)
				{
					int length = (int)Math.Min(fragment, size - Y);
					byte[] bytes;
					if (source == null)
					{
						bytes = new byte[Math.Max(0, Math.Min(length, content.y() - (int)Y))];
						Buffer.BlockCopy(content.e(), (int)Y, bytes, 0, bytes.Length);
					}
					else
					{
						if (own || source.CanSeek)
						{
							source.Position = (own ? 0 : streamStart) + Y;
						}
						else
						{
							while (streamPosition < Y && source.ReadByte() >= 0)
							{
								streamPosition++;
							}
						}
						bytes = ReadBytes(source, length);
						streamPosition = Y + bytes.Length;
					}
					if (bytes.Length == 0)
					{
						break;
					}
					BufferState chunk = new BufferState();
					chunk.i(bytes);
					long before = Y;
					UploadChunk(chunk, size);
					number++;
					bool[] cancel = { false };
					NotifyStatus(number, count, cancel);
					if (cancel[0])
					{
						throw new ArchiveException(610, "The upload was interrupted.");
					}
					if (Y == before)
					{
						break;
					}
				}
			}
			finally
			{
				if (own)
				{
					source.Dispose();
				}
			}
		}

		private static byte[] ReadBytes(Stream source, int length)
		{
			byte[] buffer = new byte[length];
			int read = 0;
			while (read < length)
			{
				int count = source.Read(buffer, read, length - read);
				if (count <= 0)
				{
					break;
				}
				read += count;
			}
			if (read < length)
			{
				Array.Resize(ref buffer, read);
			}
			return buffer;
		}

		/// <summary>
		/// A hash ("sha1", "sha256" or "md5") of the given data, the file, the upload stream (when
		/// streamed) or the content, as hex or Base64 text.
		/// </summary>
		public void I(string algorithm, string file, BufferState data, BufferState content, bool streamed, bool base64, TextBuffer result)
		{
			byte[] digest;
			using (HashAlgorithm hash = algorithm.Equals("md5", StringComparison.OrdinalIgnoreCase) ? MD5.Create()
				: algorithm.Equals("sha256", StringComparison.OrdinalIgnoreCase) ? SHA256.Create() : SHA1.Create())
			{
				if (data != null)
				{
					digest = hash.ComputeHash(data.e(), 0, data.y());
				}
				else if (P(file) > 0)
				{
					using (FileStream source = File.OpenRead(file))
					{
						digest = hash.ComputeHash(source);
					}
				}
				else if (streamed && dde != null)
				{
					long start = dde.CanSeek ? dde.Position : 0;
					digest = hash.ComputeHash(dde);
					if (dde.CanSeek)
					{
						dde.Position = start;
					}
				}
				else if (dcw.n() > 0)
				{
					using (FileStream source = File.OpenRead(dcw.s()))
					{
						digest = hash.ComputeHash(source);
					}
				}
				else
				{
					digest = hash.ComputeHash(content == null ? new byte[0] : content.e());
				}
			}
			result.u(base64 ? Convert.ToBase64String(digest) : Convert.ToHexString(digest).ToLowerInvariant());
		}

		/// <summary>A new block id.</summary>
		public void Oh(TextBuffer id)
		{
			id.u(Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// Sets where the next answer goes: the local file (appended to when resuming from Y), the
		/// download stream, or memory. A local file that exists is only replaced when V allows it.
		/// </summary>
		public void Ol(bool resumable)
		{
			bool resume = resumable && Y > 0;
			if (dcw.n() > 0)
			{
				if (!resume && !V && File.Exists(dcw.s()))
				{
					throw new ArchiveException(119, "The local file " + dcw.s() + " already exists and Overwrite is false.");
				}
				if (resume && File.Exists(dcw.s()))
				{
					using (FileStream file = new FileStream(dcw.s(), FileMode.Open, FileAccess.Write))
					{
						file.SetLength(Math.Min(file.Length, Y));
					}
				}
				ResetLocalFile(dcw.s());
				SetAppend(resume);
			}
			else if (ddc != null)
			{
				SetRequestStream(ddc);
			}
			else
			{
				ResetLocalFile("");
				SetRequestStream(null);
			}
		}

		/// <summary>Whether a download resumed from Y must be answered with just the rest (206).</summary>
		public void Oq(bool value)
		{
			strictRange = value;
		}

		/// <summary>The full size of the content being downloaded, for the progress reports.</summary>
		public void C(bool resumable, long size)
		{
			downloadSize = size;
			strictRange = resumable;
		}

		/// <summary>The Range value of a download: the set range, or from Y on when resuming; "" otherwise.</summary>
		public void OJ(TextBuffer range)
		{
			if (U.u() > 0)
			{
				range.u(U.i().StartsWith("bytes=", StringComparison.Ordinal) ? U.i() : "bytes=" + U.i());
			}
			else if (Y > 0)
			{
				range.u("bytes=" + Y + "-");
			}
			else
			{
				range.B();
			}
		}

		/// <summary>Starts a download over: an exported file cannot resume.</summary>
		public void xu()
		{
			Y = 0;
		}

		/// <summary>Ends a download: the local file is closed and the target goes back to memory.</summary>
		public void xv()
		{
			kS();
			ResetLocalFile("");
			SetRequestStream(null);
			SetAppend(false);
			int status = StatusCode();
			bool partialExpected = strictRange && Y > 0 && U.u() == 0;
			strictRange = false;
			downloadSize = -1;
			if (partialExpected && status >= 200 && status < 300 && status != 206)
			{
				throw new ArchiveException(151, "The server sent the whole content instead of the part from byte " + Y + ".");
			}
		}

		/// <summary>Puts a download that went to memory into the buffer.</summary>
		public void D(BufferState target, bool replace)
		{
			if (dcw.n() > 0 || ddc != null)
			{
				return;
			}
			byte[] body = GetResponseBody();
			if (replace)
			{
				target.i(body);
			}
			else
			{
				target.append(body, body.Length);
			}
		}

		public void OF(BufferState target)
		{
			target.i(GetResponseBody());
		}
	}
}
