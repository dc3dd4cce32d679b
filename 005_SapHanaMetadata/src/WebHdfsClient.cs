/*
 * Drives WebHDFS REST operations (listing, status lookup, directory creation, rename, delete,
 * download and upload) and parses the JSON replies into FileStatusEntry objects. Each public
 * operation builds a URL under the base path with an "op" parameter via BuildOperationUrl, then
 * hands it to the inherited request machinery, whose SendRequest and FinishRequest overrides are
 * replaced here. Before sending, BuildRequestUrl folds authentication and custom query parameters
 * into the URL, unless the useRedirectUrl flag marks a data-node location that must be left as
 * returned. Listings fill a shared fileStatuses cache that later status lookups consult before
 * asking the server again. Authentication state is recomputed by ApplyAuthMechanism whenever the
 * mechanism, user name, do-as user or path prefix changes.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
    /// <summary>
    /// Entry types stored in FileStatusEntry are 0 for a file, 1 for a directory and 2 for a
    /// symlink, as decoded in ReadFileStatus.
    /// </summary>
    internal class WebHdfsClient : JsonDocumentBase, IStatusListener, IAuthContext, IMetadataSink
    {
        /// <summary>
        /// Ranges 0 to 5, enforced by SetAuthMechanism; ApplyAuthMechanism maps it to an inherited
        /// auth mode.
        /// </summary>
        private int authMechanism;
        /// <summary>
        /// -1 means no length limit: OpenFile adds a "length" parameter only when this is above -1.
        /// </summary>
        private long readLength;
        private bool recursiveDelete;
        /// <summary>
        /// Taken from the owner when it implements IStatusListener; stays null otherwise, and
        /// NotifyFileStatus then forwards nothing.
        /// </summary>
        private IStatusListener statusListener;
        /// <summary>
        /// Raised only around the data-node request in Upload, cleared again by FinishRequest;
        /// while true, BuildRequestUrl adds no parameters.
        /// </summary>
        private bool useRedirectUrl;
        private FileCursor cursor = new FileCursor();
        /// <summary>
        /// Extra query parameters added to every request by AddCustomParameters.
        /// </summary>
        private ObjectList customParameters = new ObjectList();
        /// <summary>
        /// Holds the entries parsed by the latest ListDirectory call; FindCachedStatus searches it.
        /// </summary>
        private ObjectList fileStatuses = new ObjectList();
        private TextBuffer createPermission = new TextBuffer();
        private TextBuffer pathPrefix = new TextBuffer();
        private TextBuffer doAsUser = new TextBuffer();
        private TextBuffer basePath = new TextBuffer();
        private TextBuffer userName = new TextBuffer();
        private BufferState dataBuffer = new BufferState();

        /// <summary>
        /// ResetState runs last so the auth mode and all buffers start at their defaults whichever
        /// owner is given.
        /// </summary>
        public WebHdfsClient(object owner, object context) : base(owner, context)
        {
            if (owner is IStatusListener)
            {
                statusListener = (IStatusListener)owner;
            }
            ResetState();
        }

        /// <summary>
        /// Restores defaults: mechanism 0 with auth mode 3 (the same mode ApplyAuthMechanism picks
        /// for 0), no read length limit, recursive deletes on, and an empty status cache.
        /// </summary>
        private void ResetState()
        {
            this.useRedirectUrl = false;
            authMechanism = 0;
            this.readLength = -1;
            recursiveDelete = true;
            SetAuthMode(3);
            createPermission.B();
            cursor.Reset();
            pathPrefix.B();
            doAsUser.B();
            this.basePath.B();
            this.userName.B();
            dataBuffer.i();
            customParameters.Clear();
            fileStatuses.Clear();
        }

        /// <summary>
        /// The auth settings are only recomputed when the HQ comparison reports a different value,
        /// so setting the same prefix twice does nothing.
        /// </summary>
        public void SetPathPrefix(string value)
        {
            if (!pathPrefix.HQ(value))
            {
                pathPrefix.u(value);
                ApplyAuthMechanism();
            }
        }

        public override int GetAuthMechanism()
        {
            return authMechanism;
        }

        /// <summary>
        /// Values outside 0..5 throw code 202 before any state changes; an unchanged value skips
        /// ApplyAuthMechanism.
        /// </summary>
        public void SetAuthMechanism(int value)
        {
            if (value < 0 || value > 5)
            {
                throw new ArchiveException(202, "AuthMechanism must be set to 0, 1, 2, 3, 4, or 5.");
            }
            if (authMechanism != value)
            {
                authMechanism = value;
                ApplyAuthMechanism();
            }
        }

        public void SetDoAsUser(string value)
        {
            if (!doAsUser.HQ(value))
            {
                doAsUser.u(value);
                ApplyAuthMechanism();
            }
        }

        public ObjectList GetFileStatuses()
        {
            return fileStatuses;
        }

        /// <summary>
        /// No check or suffix is applied when the stored value is empty; otherwise the "/" and
        /// "/webhdfs/v1" tests shape the base so every URL from BuildOperationUrl is rooted at the
        /// WebHDFS v1 API.
        /// </summary>
        public void SetBasePath(string value)
        {
            this.basePath.u(value);
            if (this.basePath.u() > 0)
            {
                if (this.basePath.Hl("/"))
                {
                    this.basePath.y(0, this.basePath.u() - 1);
                }
                if (!this.basePath.Ho("/webhdfs/v1"))
                {
                    this.basePath.H("/webhdfs/v1");
                }
            }
        }

        public void SetUserName(string value)
        {
            if (!this.userName.HQ(value))
            {
                this.userName.u(value);
                ApplyAuthMechanism();
            }
        }

        /// <summary>
        /// The base reset runs first, then this class's own fields go back to their defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ResetState();
        }

        /// <summary>
        /// Handles three properties here and passes every other name to the base; after a set the
        /// method returns an empty string.
        /// </summary>
        protected internal override string HandleProperty(ArgumentReader property)
        {
            if (property.L("CreatePermission"))
            {
                // When J() holds, the stored permission text is returned instead of being set.
                if (property.J()) return createPermission.i();
                createPermission.u(property.q());
            }
            else if (property.L("HomeDir") && property.J())
            {
                // GetHomeDirectory performs a GETHOMEDIRECTORY request each time the property is
                // read; the answer is not cached.
                GetHomeDirectory(ddt);
                return ddt.i();
            }
            else if (property.L("RecursiveDelete"))
            {
                // Read as the literal strings "True" or "False".
                if (property.J()) return recursiveDelete ? "True" : "False";
                recursiveDelete = property.A();
            }
            else
            {
                return base.HandleProperty(property);
            }
            return "";
        }

        /// <summary>
        /// Sends a DELETE operation for the path, with the "recursive" parameter taken from the
        /// RecursiveDelete property (true after a reset).
        /// </summary>
        public void PathExists(string path)
        {
            e(path, "Path must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            BuildOperationUrl("DELETE", path, url);
            this.Ag("recursive", recursiveDelete ? "true" : "false");
            X(url.i(), 6, "");
        }

        /// <summary>
        /// An empty path is rejected by the e check first; the status lookup then lets a directory
        /// (entry type 1) fail with code 607 before any OPEN request is made.
        /// </summary>
        public void DownloadFile(string filePath)
        {
            e(filePath, "FilePath must be specified when calling this method.", true);
            FileStatusEntry status = new FileStatusEntry();
            // Uses the cached listing entry when one matches, so a prior ListDirectory can spare a
            // GETFILESTATUS round trip.
            LookupFileStatus(filePath, status);
            if (status.GetEntryType() == 1)
            {
                throw new ArchiveException(607, "The specified resource is a folder and cannot be downloaded");
            }
            OpenFile(filePath);
        }

        /// <summary>
        /// The cache is cleared only after the LISTSTATUS call returns, then refilled from the
        /// reply; listeners are notified once per entry.
        /// </summary>
        public void ListDirectory(string path)
        {
            TextBuffer url = new TextBuffer();
            BuildOperationUrl("LISTSTATUS", path, url);
            X(url.i(), 1, "");
            fileStatuses.Clear();
            ParseFileStatuses(path);
        }

        /// <summary>
        /// The normalized path is both sent with MKDIRS and returned, so callers get the form
        /// actually created; the createPermission text travels as "permission".
        /// </summary>
        public string CreateDirectory(string newDirPath)
        {
            e(newDirPath, "NewDirPath must be specified when calling this method.", true);
            NormalizePath(newDirPath, ddt);
            TextBuffer url = new TextBuffer();
            BuildOperationUrl("MKDIRS", ddt.i(), url);
            this.AC("permission", createPermission.i());
            X(url.i(), 5, "");
            // Throws code 600 when the server's boolean reply is not true.
            EnsureSuccess();
            return ddt.i();
        }

        /// <summary>
        /// Both paths are checked before any request; the destination goes as the "destination"
        /// parameter and the boolean reply is verified.
        /// </summary>
        public void RenameFile(string fromPath, string toPath)
        {
            e(fromPath, "FromPath must be specified when calling this method.", true);
            e(toPath, "ToPath must be specified when calling this method.", true);
            TextBuffer url = new TextBuffer();
            BuildOperationUrl("RENAME", fromPath, url);
            this.Ag("destination", toPath);
            X(url.i(), 5, "");
            EnsureSuccess();
        }

        /// <summary>
        /// Creates a file by uploading the current data buffer without append, staging the source
        /// first; returns the normalized path.
        /// </summary>
        public string CreateFile(string newFilePath)
        {
            e(newFilePath, "NewFilePath must be specified when calling this method.", true);
            NormalizePath(newFilePath, ddt);
            this.Upload(ddt.i(), false, true);
            return ddt.i();
        }

        /// <summary>
        /// Joins the base path and the given path with a "/" when the F test asks for one, passes
        /// the path through HC, maps "%2F" back to "/" so separators stay literal, and records the
        /// operation name as "op".
        /// </summary>
        private void BuildOperationUrl(string operation, string path, TextBuffer url)
        {
            TextBuffer encoded = new TextBuffer();
            encoded.u(path);
            url.u(this.basePath.i());
            if (F("/", path, 1) != 0)
            {
                url.C('/');
            }
            url.HC(encoded.i());
            url.m("%2F", "/");
            this.Ag("op", operation);
        }

        /// <summary>
        /// Gives the path a leading "/" when the F test asks for one; the length check above 1
        /// keeps a bare "/" from being trimmed away.
        /// </summary>
        private void NormalizePath(string path, TextBuffer result)
        {
            result.B();
            if (F("/", path, 1) != 0)
            {
                result.C('/');
            }
            result.H(path);
            if (result.u() > 1 && result.Hl("/"))
            {
                result.y(0, result.u() - 1);
            }
        }

        /// <summary>
        /// SetFollowRedirects(1) lets the OPEN request follow the server's redirect to a data node;
        /// FinishRequest later sets it back to 0.
        /// </summary>
        private void OpenFile(string path)
        {
            try
            {
                TextBuffer url = new TextBuffer();
                BuildOperationUrl("OPEN", path, url);
                Ol(true);
                // The offset parameter is sent only for a positive Y, so a read from the start
                // carries no offset.
                if (base.Y > 0)
                {
                    Aq("offset", base.Y);
                }
                if (this.readLength > -1)
                {
                    Aq("length", this.readLength);
                }
                Oq(true);
                SetFollowRedirects(1);
                s(url.i(), 1, "", false);
            }
            finally
            {
                // The xv call is in finally so it runs even when the request throws; D then runs
                // only on success.
                this.xv();
            }
            D(dataBuffer, true);
        }

        /// <summary>
        /// Linear scan of the latest listing; the first entry whose full path compares equal under
        /// v wins, and null means no cached match.
        /// </summary>
        private FileStatusEntry FindCachedStatus(string path)
        {
            for (int index = 0; index < fileStatuses.Count; index++)
            {
                FileStatusEntry entry = (FileStatusEntry)fileStatuses[index];
                if (v(path, entry.GetFullPath()) == 0)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills result through CopyFrom rather than returning the cached object, so the caller's
        /// entry is separate from the cached one; otherwise falls back to a GETFILESTATUS request.
        /// </summary>
        private void LookupFileStatus(string path, FileStatusEntry result)
        {
            FileStatusEntry cached = FindCachedStatus(path);
            if (cached != null)
            {
                result.CopyFrom(cached);
                return;
            }
            this.GetFileStatus(path, result);
        }

        /// <summary>
        /// Sends GETHOMEDIRECTORY with an empty path and reads "/json/Path" from the reply into
        /// result.
        /// </summary>
        private void GetHomeDirectory(TextBuffer result)
        {
            TextBuffer url = new TextBuffer();
            BuildOperationUrl("GETHOMEDIRECTORY", "", url);
            X(url.i(), 1, "");
            SetContent("/json/Path");
            result.u(GetText());
        }

        /// <summary>
        /// The full path is set from the normalized request path, not from the reply, since a
        /// GETFILESTATUS reply refers to the entry it was asked about.
        /// </summary>
        protected internal void GetFileStatus(string path, FileStatusEntry result)
        {
            TextBuffer normalized = new TextBuffer();
            TextBuffer url = new TextBuffer();
            NormalizePath(path, normalized);
            BuildOperationUrl("GETFILESTATUS", normalized.i(), url);
            X(url.i(), 1, "");
            ReadFileStatus("/json/FileStatus", result);
            result.SetFullPath(normalized.i());
            // For paths longer than one character, the text after the separator found by HS('/')
            // replaces any pathSuffix read from the reply; a bare "/" keeps whatever the reply
            // held.
            if (normalized.u() > 1)
            {
                int separator;
                if ((separator = normalized.HS('/')) > -1)
                {
                    normalized.z(separator + 1);
                    result.SetPathSuffix(normalized.i());
                }
            }
        }

        /// <summary>
        /// parentPath is shaped with "/" around the listed path so it can prefix each child's
        /// suffix directly.
        /// </summary>
        private void ParseFileStatuses(string path)
        {
            TextBuffer parentPath = new TextBuffer();
            if (F("/", path, 1) != 0)
            {
                parentPath.C('/');
            }
            parentPath.H(path);
            if (!parentPath.Hl("/"))
            {
                parentPath.C('/');
            }
            TextBuffer entryPath = new TextBuffer();
            SetContent("/json/FileStatuses/FileStatus");
            // JSON node indices here start at 1, so the loop runs from 1 to GetNodeCount
            // inclusive.
            for (int count = this.GetNodeCount(), index = 1; index <= count; index++)
            {
                FileStatusEntry entry = new FileStatusEntry();
                entryPath.O("/json/FileStatuses/FileStatus/[%d]", index);
                ReadFileStatus(entryPath.i(), entry);
                // AppendPath only sets the full path when the entry has a suffix; entries with an
                // empty suffix keep the full path they already had.
                entry.AppendPath(parentPath.i());
                fileStatuses.Add(entry);
                NotifyFileStatus(entry.GetPathSuffix(), entry.GetFullPath(), entry.GetEntryType(), entry.GetModificationTime(), entry.GetAccessTime(), entry.GetLength(), entry.GetPermission(), entry.GetOwner(), entry.GetGroup(), entry.GetReplication());
            }
        }

        /// <summary>
        /// Each field is read only when its node is present, so absent fields keep whatever the
        /// entry held, the defaults for a fresh entry.
        /// </summary>
        private void ReadFileStatus(string nodePath, FileStatusEntry result)
        {
            if (HasCombinedPath(nodePath, "/accessTime"))
            {
                result.SetAccessTime(this.ReadLong());
            }
            if (HasCombinedPath(nodePath, "/blockSize"))
            {
                result.SetBlockSize(this.ReadLong());
            }
            if (HasCombinedPath(nodePath, "/childrenNum"))
            {
                result.SetChildrenNum(this.ReadLong());
            }
            if (HasCombinedPath(nodePath, "/group"))
            {
                result.SetGroup(GetText());
            }
            if (HasCombinedPath(nodePath, "/modificationTime"))
            {
                result.SetModificationTime(this.ReadLong());
            }
            if (HasCombinedPath(nodePath, "/pathSuffix"))
            {
                TextBuffer suffix = new TextBuffer();
                suffix.u(GetText());
                result.SetPathSuffix(suffix.i());
            }
            if (HasCombinedPath(nodePath, "/owner"))
            {
                result.SetOwner(GetText());
            }
            if (HasCombinedPath(nodePath, "/permission"))
            {
                result.SetPermission(GetText());
            }
            if (HasCombinedPath(nodePath, "/replication"))
            {
                result.SetReplication(ReadInt());
            }
            if (HasCombinedPath(nodePath, "/length"))
            {
                result.SetLength(this.ReadLong());
            }
            if (HasCombinedPath(nodePath, "/symlink"))
            {
                result.SetSymlink(GetText());
            }
            // Maps the type text to codes: DIRECTORY gives 1, SYMLINK gives 2 and any other value,
            // including FILE, gives 0.
            if (HasCombinedPath(nodePath, "/type"))
            {
                if (this.W("DIRECTORY", GetText()) == 0)
                {
                    result.SetEntryType(1);
                }
                else if (this.W("SYMLINK", GetText()) == 0)
                {
                    result.SetEntryType(2);
                }
                else
                {
                    result.SetEntryType(0);
                }
            }
        }

        /// <summary>
        /// Asks the name node where to send data: "noredirect=true" makes the server return the
        /// data-node URL in the JSON body under Location instead of redirecting, and that URL
        /// overwrites location.
        /// </summary>
        protected internal void ResolveRedirectLocation(string path, string operation, TextBuffer location)
        {
            // Method code 5 is used for CREATE, 1 for OPEN and 2 for every other operation,
            // including APPEND.
            int method = 2;
            if (v(operation, "CREATE") == 0)
            {
                method = 5;
            }
            else if (v(operation, "OPEN") == 0)
            {
                method = 1;
            }
            BuildOperationUrl(operation, path, location);
            // Only CREATE carries "overwrite" (from V) and "permission" (from createPermission);
            // APPEND sends neither.
            if (v(operation, "CREATE") == 0)
            {
                this.Ag("overwrite", V ? "true" : "false");
                this.AC("permission", createPermission.i());
            }
            this.Ag("noredirect", "true");
            X(location.i(), method, "");
            // A missing or empty Location throws code 600, so the upload never proceeds without a
            // data-node target.
            if (!TryReadPath("/json/Location", location) || location.u() == 0)
            {
                throw new ArchiveException(600, "Server didn't redirect to a data node.");
            }
        }

        /// <summary>
        /// Two-step upload: the location lookup goes to the name node, then the body goes to the
        /// returned data-node URL with method 5 for create or 2 for append.
        /// </summary>
        private void Upload(string path, bool append, bool prepareSource)
        {
            xG();
            TextBuffer stagingPath = new TextBuffer();
            bool staged = false;
            var length = this.Ov(dataBuffer);
            // Staging happens only when prepareSource is set, there is data or a dde source, and
            // t() allows it; the length is then recomputed from the staged copy.
            if (prepareSource)
            {
                if (length > 0 || dde != null)
                {
                    if (t())
                    {
                        OD(stagingPath);
                        H(stagingPath.i(), true, dataBuffer, dde);
                        staged = true;
                        length = OS(stagingPath.i());
                    }
                }
            }
            try
            {
                // ddl stays true for the whole upload so SendRequest skips its own xW call; the
                // finally block clears it even on failure.
                ddl = true;
                var location = new TextBuffer();
                this.xW();
                // Runs while useRedirectUrl is still false, so this name-node request still gets
                // user.name and custom parameters.
                ResolveRedirectLocation(path, append ? "APPEND" : "CREATE", location);
                var hasData = this.Oy(stagingPath.i());
                int method = append ? 2 : 5;
                // Raised before sending to the data node so BuildRequestUrl leaves the returned
                // location exactly as the server gave it.
                this.useRedirectUrl = true;
                Oe(length);
                // Oy on the staging path decides whether the body goes from dataBuffer through
                // SendRequest or an empty request is sent through X.
                if (hasData)
                {
                    SendRequest(location.i(), method, dataBuffer.e(), dataBuffer.y(), true);
                }
                else
                {
                    X(location.i(), method, "");
                }
            }
            finally
            {
                ddl = false;
                xe();
                // The staging path is passed to OO only when a staged copy was made; FinishRequest
                // then clears the redirect flag and redirect setting.
                if (staged)
                {
                    this.OO(stagingPath.i());
                }
                FinishRequest();
            }
        }

        /// <summary>
        /// Reads "/json/boolean" from the last reply and throws code 600 unless it is the true
        /// literal.
        /// </summary>
        private void EnsureSuccess()
        {
            SetContent("/json/boolean");
            if (!IsTrueLiteral())
            {
                throw new ArchiveException(600, "The operation failed for an unspecified reason (the server returned 'false')");
            }
        }

        /// <summary>
        /// Maps mechanism to auth mode: 0 and 1 give mode 3 with no credentials, 5 gives mode 6
        /// with the path prefix as authorization, and 2, 3, 4 give modes 0, 4, 5. For example,
        /// mechanism 3 sets mode 4, then passes userName and doAsUser to the base SetUserName and
        /// SetPassword.
        /// </summary>
        private void ApplyAuthMechanism()
        {
            if (authMechanism == 0 || authMechanism == 1)
            {
                SetAuthMode(3);
                return;
            }
            if (authMechanism == 5)
            {
                SetAuthMode(6);
                base.SetAuthorization(pathPrefix.i());
                return;
            }
            if (authMechanism == 2)
            {
                SetAuthMode(0);
            }
            else if (authMechanism == 3)
            {
                SetAuthMode(4);
            }
            else if (authMechanism == 4)
            {
                SetAuthMode(5);
            }
            else
            {
                // Unreachable through SetAuthMechanism, which already limits the value to 0..5.
                throw new ArchiveException(202, "Unknown AuthMechanism.");
            }
            base.SetUserName(userName.i());
            base.SetPassword(doAsUser.i());
        }

        /// <summary>
        /// With skipExisting false every custom parameter is added; with true, a name for which Ah
        /// reports a match in ddk is left out.
        /// </summary>
        private void AddCustomParameters(bool skipExisting)
        {
            for (int index = 0; index < customParameters.Count; index++)
            {
                QueryParameter2 parameter = (QueryParameter2)customParameters[index];
                if (!skipExisting || !this.Ah(ddk, parameter.H()))
                {
                    this.Ag(parameter.H(), parameter.L());
                }
            }
        }

        /// <summary>
        /// Returns right after copying the URL when useRedirectUrl is set; otherwise adds user.name
        /// for mechanism 1, the custom parameters, and any query already in the URL, then rebuilds
        /// the query from ddk.
        /// </summary>
        private void BuildRequestUrl(string url, TextBuffer result)
        {
            result.u(url);
            result.J();
            if (this.useRedirectUrl)
            {
                return;
            }
            // Mechanism 1 sends the user name as the "user.name" query parameter instead of
            // through an auth mode.
            if (authMechanism == 1 && userName.u() > 0)
            {
                this.Ag("user.name", userName.i());
            }
            AddCustomParameters(false);
            int queryStart = result.HE('?');
            if (queryStart > -1)
            {
                StringList pairs = new StringList();
                q(result.Hu(queryStart + 1), "&", pairs);
                result.y(0, queryStart);
                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                // Pair rule by separator position: below zero or at the last character gives an
                // empty value, above zero splits name and value, and zero (a pair starting with
                // "=") is skipped. For "a=1", separator 1 gives name "a" and value "1"; for
                // "flag", separator -1 gives "flag" with an empty value.
                for (int index = 0; index < pairs.K(); index++)
                {
                    name.u(pairs.W(index));
                    int separator = name.HE('=');
                    if (separator < 0 || separator >= name.u() - 1)
                    {
                        value.B();
                    }
                    else if (separator > 0)
                    {
                        value.u(name.Hu(separator + 1));
                        name.y(0, separator);
                    }
                    else
                    {
                        continue;
                    }
                    this.Ag(name.i(), value.i());
                }
            }
            // Writes "?" before the first parameter and "&" before each later one, passing each
            // name and value through HC.
            for (int index = 0; index < ddk.Count; index++)
            {
                QueryParameter2 parameter = (QueryParameter2)ddk[index];
                result.C(index > 0 ? '&' : '?');
                result.HC(parameter.H());
                result.C('=');
                result.HC(parameter.L());
            }
        }

        /// <summary>
        /// A negative length means the whole data array is sent.
        /// </summary>
        protected internal override void SendRequest(string url, int method, byte[] data, int length, bool flag)
        {
            if (length < 0)
            {
                length = data.Length;
            }
            TextBuffer requestUrl = new TextBuffer();
            try
            {
                BuildRequestUrl(url, requestUrl);
                // The EncodeURL setting is chosen by StringUtil2.UR on the built URL, so a URL for
                // which UR holds is sent with EncodeURL=FALSE.
                ApplySetting(StringUtil2.UR(requestUrl.i()) ? "EncodeURL=FALSE" : "EncodeURL=TRUE");
                base.SetUrl(requestUrl.i());
                SetPostDataRange(data, 0, length);
                s(method, flag);
            }
            finally
            {
                // Skipped while an upload is in progress (ddl true), since Upload makes its own xW
                // call before the redirect lookup.
                if (!ddl)
                {
                    this.xW();
                }
                xy();
                FinishRequest();
            }
        }

        /// <summary>
        /// Clears the redirect-only flag and turns redirect following off so the next request
        /// starts from the default, then lets the base finish.
        /// </summary>
        protected internal override void FinishRequest()
        {
            this.useRedirectUrl = false;
            SetFollowRedirects(0);
            base.FinishRequest();
        }

        /// <summary>
        /// Builds the text from the "Server Error [%s]" pattern with the RemoteException exception
        /// name, adding ": " and the message when present. A reply naming AccessControlException
        /// therefore ends with code 603, and any other with code 600.
        /// </summary>
        protected internal override void HandleError(TextBuffer response)
        {
            TextBuffer message = new TextBuffer();
            base.BeginInputObject();
            try
            {
                inputBuffer.u(response.i());
                inputBuffer.SL();
                inputBuffer.uT("/json/RemoteException/exception");
                message.O("Server Error [%s]", GetText());
                if (base.PathExists("/json/RemoteException/message"))
                {
                    message.H(": ");
                    message.H(GetText());
                }
            }
            catch (System.Exception)
            {
                message.u("Unable to parse the response error from the received data.");
            }
            if (message.Ho("SecurityException") || message.Ho("AccessControlException"))
            {
                throw new ArchiveException(603, message.i());
            }
            throw new ArchiveException(600, message.i());
        }

        /// <summary>
        /// Forwards each status to the listener taken from the owner; nothing happens when the
        /// owner did not implement IStatusListener.
        /// </summary>
        public void NotifyFileStatus(string name, string path, int entryType, long modificationTime, long accessTime, long length, string permission, string owner, string group, int replication)
        {
            if (statusListener != null)
            {
                statusListener.NotifyFileStatus(name, path, entryType, modificationTime, accessTime, length, permission, owner, group, replication);
            }
        }
    }
    /// <summary>
    /// Holds offsets, counters and three header or name collections for a file transfer position.
    /// </summary>
    internal sealed class FileCursor : ICloneable
    {
        private long offset;
        private long position;
        private long endOffset;
        private long transferred;
        private long limit;
        private long total;
        private int entryIndex;
        private ParameterTable headers = new ParameterTable();
        private StringList names = new StringList();
        private ParameterTable values = new ParameterTable();

        public FileCursor()
        {
            Reset();
        }

        /// <summary>
        /// endOffset, limit and entryIndex reset to -1, the other counters to 0, and the three
        /// collections are emptied.
        /// </summary>
        public void Reset()
        {
            this.offset = 0;
            position = 0;
            endOffset = -1;
            this.transferred = 0;
            limit = -1;
            this.total = 0;
            entryIndex = -1;
            names.P();
            headers.G();
            values.G();
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares headers, names and values with the
        /// original, so changes to those collections show in both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
    /// <summary>
    /// One WebHDFS status record; entryType uses 0 for a file, 1 for a directory and 2 for a
    /// symlink.
    /// </summary>
    internal sealed class FileStatusEntry : ICloneable
    {
        private long accessTime;
        private long blockSize;
        private long childrenNum;
        private long modificationTime;
        private int replication;
        private long length;
        private int entryType;

        private TextBuffer group = new TextBuffer();
        private TextBuffer pathSuffix = new TextBuffer();
        private TextBuffer owner = new TextBuffer();
        private TextBuffer fullPath = new TextBuffer();
        private TextBuffer permission = new TextBuffer();
        private TextBuffer symlink = new TextBuffer();

        public FileStatusEntry()
        {
            Clear();
        }

        /// <summary>
        /// Resets numbers to 0, entryType to 0 (a file) and empties every text field.
        /// </summary>
        public void Clear()
        {
            accessTime = 0;
            blockSize = 0;
            childrenNum = 0;
            modificationTime = 0;
            replication = 0;
            length = 0;

            entryType = 0;
            group.B();
            pathSuffix.B();
            owner.B();
            fullPath.B();
            permission.B();
            symlink.B();
        }

        public long GetAccessTime()
        {
            return accessTime;
        }
        public void SetAccessTime(long value)
        {
            accessTime = value;
        }

        public long GetBlockSize()
        {
            return blockSize;
        }

        public void SetBlockSize(long value)
        {
            blockSize = value;
        }

        public long GetChildrenNum()
        {
            return childrenNum;
        }
        public void SetChildrenNum(long value)
        {
            childrenNum = value;
        }

        public string GetGroup()
        {
            return group.i();
        }
        public void SetGroup(string value)
        {
            group.u(value);
        }

        public long GetModificationTime()
        {
            return modificationTime;
        }
        public void SetModificationTime(long value)
        {
            modificationTime = value;
        }

        public string GetPathSuffix()
        {
            return pathSuffix.i();
        }
        public void SetPathSuffix(string value)
        {
            pathSuffix.u(value);
        }

        public string GetOwner()
        {
            return owner.i();
        }
        public void SetOwner(string value)
        {
            owner.u(value);
        }

        public string GetFullPath()
        {
            return fullPath.i();
        }
        public void SetFullPath(string value)
        {
            fullPath.u(value);
        }

        /// <summary>
        /// Sets the full path to the given parent followed by the suffix; an empty suffix leaves
        /// the full path unchanged. For parent "/data/" and suffix "a.txt" the result is
        /// "/data/a.txt".
        /// </summary>
        internal void AppendPath(string value)
        {
            if (pathSuffix.u() == 0)
            {
                return;
            }
            fullPath.u(value);
            fullPath.H(pathSuffix.i());
        }

        public string GetPermission()
        {
            return permission.i();
        }
        public void SetPermission(string value)
        {
            permission.u(value);
        }

        public int GetReplication()
        {
            return replication;
        }
        public void SetReplication(int value)
        {
            replication = value;
        }

        public long GetLength()
        {
            return length;
        }
        public void SetLength(long value)
        {
            length = value;
        }

        public string GetSymlink()
        {
            return symlink.i();
        }
        public void SetSymlink(string value)
        {
            symlink.u(value);
        }

        public int GetEntryType()
        {
            return entryType;
        }
        public void SetEntryType(int value)
        {
            entryType = value;
        }

        /// <summary>
        /// Shallow copy: the clone shares the TextBuffer fields with the original, unlike CopyFrom.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Copies every field through the setters, text fields included, so the target keeps its
        /// own buffers.
        /// </summary>
        public void CopyFrom(FileStatusEntry other)
        {
            SetAccessTime(other.GetAccessTime());
            SetBlockSize(other.GetBlockSize());
            SetChildrenNum(other.GetChildrenNum());
            SetGroup(other.GetGroup());
            SetModificationTime(other.GetModificationTime());
            SetPathSuffix(other.GetPathSuffix());
            SetOwner(other.GetOwner());
            SetFullPath(other.GetFullPath());
            SetPermission(other.GetPermission());
            SetReplication(other.GetReplication());
            SetLength(other.GetLength());
            SetSymlink(other.GetSymlink());
            SetEntryType(other.GetEntryType());
        }
    }
    /// <summary>
    /// Holds the parts of a remote error reply along with an optional OAuthSettings reference.
    /// </summary>
    internal sealed class RemoteErrorInfo : BaseErrorInfo
    {
        private int statusCode;
        private int retryCount;
        private OAuthSettings oauthSettings;
        private string exception = "";
        private string message = "";
        private string location = "";
        private string destination = "";
        private string path = "";
        private string operation = "";
        private string target = "";
        private string body = "";
        private string note = "";

        public RemoteErrorInfo() { }
        /// <summary>
        /// Keeps the given settings reference; the parameterless constructor leaves it null.
        /// </summary>
        public RemoteErrorInfo(OAuthSettings settings)
        {
            oauthSettings = settings;
        }

        public string GetException()
        {
            return exception;
        }

        public string GetMessage()
        {
            return message;
        }

        public string GetLocation()
        {
            return location;
        }

        public string GetDestination()
        {
            return destination;
        }

        public string GetPath()
        {
            return path;
        }

        public int GetStatusCode()
        {
            return statusCode;
        }

        public int GetRetryCount()
        {
            return retryCount;
        }

        public string GetOperation()
        {
            return operation;
        }

        public string GetTarget()
        {
            return target;
        }

        public string GetBody()
        {
            return body;
        }

        public string GetNote()
        {
            return note;
        }

        public void SetException(string value)
        {
            exception = value;
        }

        public void SetMessage(string value)
        {
            message = value;
        }

        public void SetLocation(string value)
        {
            location = value;
        }

        public void SetOperation(string value)
        {
            operation = value;
        }

        public void SetBody(string value)
        {
            body = value;
        }

        public void SetNote(string value)
        {
            note = value;
        }

        /// <summary>
        /// Clears every text and counter field, but leaves oauthSettings as it was.
        /// </summary>
        public void Clear()
        {

            exception = "";
            message = "";
            location = "";
            destination = "";
            path = "";
            statusCode = 0;
            retryCount = 0;
            operation = "";
            target = "";
            body = "";
            note = "";
        }
    }

}
