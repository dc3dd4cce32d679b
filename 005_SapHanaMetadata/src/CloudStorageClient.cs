/*
 * Wraps a cloud object-storage REST API (v2 operations named b2_*) on top of a JSON
 * request/response base. Most operations first make sure an authorization token is held,
 * authorizing with the application key pair if not. They then build the operation URL from the
 * apiUrl captured at authorization, stage query or JSON body fields, send the request, and read
 * results from the parsed JSON by path. Listing results fill the buckets, files and parts lists
 * and are also forwarded to the owner when it implements the sink interface. Uploads go as one
 * request or as a multipart sequence depending on SimpleUploadLimit, and multipart progress can be
 * exported and restored as a delimited ResumableUploadState string. The overridden SendRequest,
 * FinishRequest and HandleError hooks pick each request's token, rebuild its query string and
 * headers, clear per-request state afterwards, and map server auth errors to distinct codes by
 * requestKind.
 */
using System;

namespace SapHana.Metadata {
	#pragma warning disable 1591
	internal class CloudStorageClient : JsonDocumentBase, global::IMetadataSink, IAuthContext, IMetadataSink {
		/// <summary>
		/// When true, each listed bucket's bucketInfo and each listed file's fileInfo object is
		/// walked and its name/value pairs are reported to the sink.
		/// </summary>
		private bool listWithMetadata;
		/// <summary>
		/// -1 means not set; otherwise SetMaxAppKeyResults keeps it within 1-10000.
		/// </summary>
		private int maxAppKeyResults;
		private int maxPartResults;
		/// <summary>
		/// -1 leaves maxFileCount out of name and version listings; any other value is sent as
		/// maxFileCount.
		/// </summary>
		private int maxResults;
		/// <summary>
		/// Opt-in for CopyFile to send metadataDirective REPLACE with this client's metadata
		/// instead of COPY.
		/// </summary>
		private bool sendMetadataOnCopy;
		/// <summary>
		/// Byte threshold above which the upload method switches to a multipart upload; -1 turns
		/// the switch off. On first authorization it defaults to twice the recommended part size.
		/// </summary>
		protected internal long SimpleUploadLimit;
		/// <summary>
		/// Number sent with the next part; 0 means no multipart upload is in progress. It starts at
		/// 1 and rises after each part that uploads without error.
		/// </summary>
		private int nextPartNumber;
		/// <summary>
		/// Set only when the owner implements the global sink interface; every Notify method checks
		/// it for null.
		/// </summary>
		private global::IMetadataSink sink;
		private ObjectList appKeys = new ObjectList();
		private ObjectList buckets = new ObjectList();
		private ObjectList files = new ObjectList();
		private ObjectList fileInfoEntries = new ObjectList();
		private ObjectList extraList = new ObjectList();
		private ObjectList queryParameters = new ObjectList();
		private AccountState account = new AccountState();
		/// <summary>
		/// Tells SendRequest which token to use and HandleError how to treat auth failures. Values:
		/// 0 normal API call using authToken, -1 authorization, 1 download with a supplied token, 2
		/// simple upload, 3 part upload. FinishRequest puts it back to 0.
		/// </summary>
		private int requestKind;
		/// <summary>
		/// Set when an already held key or key id is replaced by a different value. The next
		/// authorization then re-derives the fragment size and SimpleUploadLimit.
		/// </summary>
		private bool credentialsChanged;
		private TextBuffer apiUrl = new TextBuffer();
		private TextBuffer extraText = new TextBuffer();
		private TextBuffer applicationKey = new TextBuffer();
		private TextBuffer applicationKeyId = new TextBuffer();
		/// <summary>
		/// True only while UploadChunk retries a part, so that FinishRequest skips the base reset.
		/// </summary>
		private bool retryingPart;
		/// <summary>
		/// List type of the previous ListFiles call (0 names, 1 unfinished large files, 2
		/// versions); a stored cursor is reused only when the type matches.
		/// </summary>
		private int lastListType;
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();
		private TextBuffer delimiter = new TextBuffer();
		private TextBuffer downloadAuthToken = new TextBuffer();
		private TextBuffer downloadUrl = new TextBuffer();
		private BufferState content = new BufferState();
		/// <summary>
		/// Cursor for the next page of file names or unfinished large file ids; empty when the
		/// server reported no further page.
		/// </summary>
		private TextBuffer startCursor = new TextBuffer();
		private TextBuffer ifRevision = new TextBuffer();
		private TextBuffer extraValue = new TextBuffer();
		private TextBuffer namePrefix = new TextBuffer();
		private TextBuffer otherHeaders = new TextBuffer();
		/// <summary>
		/// Cursor for the next page of versions: nextFileName, optionally followed by the separator
		/// and nextFileId.
		/// </summary>
		private TextBuffer nextFileKey = new TextBuffer();
		private TextBuffer partUploadToken = new TextBuffer();
		/// <summary>
		/// Id of the large file being uploaded in parts; emptied once FinishLargeFile succeeds in
		/// UploadLargeFile.
		/// </summary>
		private TextBuffer multipartFileId = new TextBuffer();
		private TextBuffer partUploadUrl = new TextBuffer();
		private TextBuffer authToken = new TextBuffer();

		/// <summary>
		/// Notifications reach the owner only if it implements the global sink interface; otherwise
		/// they are dropped.
		/// </summary>
		public CloudStorageClient(object owner, object context) : base(owner, context) {
			if (owner is global::IMetadataSink) {
				sink = (global::IMetadataSink) owner;
			}
			ResetState();
		}
		/// <summary>
		/// Returns every setting and cached result to its default. Limits become -1 (not set), and
		/// the auth token, cursors, metadata lists and resumable-upload fields are emptied. Called
		/// from the constructor and from Reset.
		/// </summary>
		private void ResetState() {
			credentialsChanged = false;
			requestKind = 0;
			dcv = -1;
			lastListType = -1;
			listWithMetadata = false;
			maxAppKeyResults = -1;
			maxPartResults = -1;
			maxResults = -1;
			nextPartNumber = 0;
			ddq = true;
			sendMetadataOnCopy = false;
			SimpleUploadLimit = -1;
			retryingPart = false;
			account.u();
			apiUrl.B();
			extraText.B();
			appKeys.Clear();
			applicationKey.B();
			applicationKeyId.B();
			authToken.B();
			partUploadToken.B();
			multipartFileId.B();
			partUploadUrl.B();
			buckets.Clear();
			clientModifiedTime.B();
			contentType.B();
			delimiter.B();
			downloadAuthToken.B();
			downloadUrl.B();
			content.i();
			startCursor.B();
			files.Clear();
			ifRevision.B();
			fileInfoEntries.Clear();
			extraValue.B();
			extraList.Clear();
			namePrefix.B();
			queryParameters.Clear();
			otherHeaders.B();
			nextFileKey.B();
		}
		/// <summary>
		/// Stores the application key. credentialsChanged is raised only when a key is already held
		/// and the HQ check against the new value fails, so setting the first key does not count as
		/// a change.
		/// </summary>
		public void HasPath(string value) {
			if (applicationKey.u() > 0 && !applicationKey.HQ(value)) {
				credentialsChanged = true;
			}
			applicationKey.u(value);
		}
		/// <summary>
		/// Same rule as HasPath, applied to the application key id.
		/// </summary>
		public void SetContent(string value) {
			if (applicationKeyId.u() > 0 && !applicationKeyId.HQ(value)) {
				credentialsChanged = true;
			}
			applicationKeyId.u(value);
		}
		/// <summary>
		/// Returns the live list that ListBuckets fills, not a copy.
		/// </summary>
		public ObjectList BeginInputObject() {
			return buckets;
		}
		public void SetDelimiter(string value) {
			delimiter.u(value);
		}
		public string GetText() {
			return startCursor.i();
		}
		public void SetStartCursor(string value) {
			startCursor.u(value);
		}
		public ObjectList GetFiles() {
			return files;
		}
		public override int GetFragmentSize() {
			return dcv;
		}
		public override void SetFragmentSize(int value) {
			// The lower bound is 5 * 1048576 = 5242880 bytes.
			if (value < 5 * 1048576 || value > int.MaxValue) {
				throw new ArchiveException(202, "Valid values for FragmentSize are 5242880 to 2147483647, inclusive.");
			}
			dcv = value;
		}
		private int GetMaxAppKeyResults() {
			return maxAppKeyResults;
		}
		private void SetMaxAppKeyResults(int value) {
			// && binds before ||, so this rejects 0 and every negative other than -1, plus
			// anything above 10000. For example, -1 and 500 pass, while 0 and 10001 throw.
			if (value != -1 && value < 1 || value > 10000) {
				throw new ArchiveException(202, "Valid values for MaxAppKeyResults are -1 or 1-10000 (inclusive).");
			}
			maxAppKeyResults = value;
		}
		private int GetMaxPartResults() {
			return maxPartResults;
		}
		private void SetMaxPartResults(int value) {
			if (value != -1 && value < 1 || value > 1000) {
				throw new ArchiveException(202, "Valid values for MaxPartResults are -1 or 1-1000 (inclusive).");
			}
			maxPartResults = value;
		}
		private int GetMaxResults() {
			return maxResults;
		}
		private void SetMaxResults(int value) {
			if (value != -1 && value < 1 || value > 10000) {
				throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-10000 (inclusive).");
			}
			maxResults = value;
		}
		public string GetNamePrefix() {
			return namePrefix.i();
		}
		public void SetNamePrefix(string value) {
			namePrefix.u(value);
		}
		/// <summary>
		/// Builds the ResumableUploadState text: fileId, separator, next part number, and then
		/// separator, URL, separator, token when both part upload credentials are cached. For
		/// example, id F at part 3 with no cached URL gives F&lt;#[|]#&gt;3. Returns empty when no
		/// multipart upload is active.
		/// </summary>
		public string BeginOutputObject() {
			if (nextPartNumber <= 0 || multipartFileId.u() == 0) {
				return "";
			}
			ddt.Hn(multipartFileId);
			ddt.H("<#[|]#>");
			ddt.v(nextPartNumber);
			if (partUploadUrl.u() > 0 && partUploadToken.u() > 0) {
				ddt.H("<#[|]#>");
				ddt.H(partUploadUrl.i());
				ddt.H("<#[|]#>");
				ddt.H(partUploadToken.i());
			}
			return ddt.i();
		}
		/// <summary>
		/// Reverses BeginOutputObject. It accepts exactly 2 or 4 fields and a positive part number.
		/// With 2 fields the cached part URL and token keep their old values, and UploadLargeFile
		/// requests new ones only if either is empty.
		/// </summary>
		public void SetResumableUploadState(string value) {
			StringList parts = new StringList();
			q(value, "<#[|]#>", parts);
			if (parts.K() != 2 && parts.K() != 4) {
				throw new ArchiveException(202, "Invalid ResumableUploadState value.");
			}
			multipartFileId.u(parts.W(0));
			nextPartNumber = parts.y(1);
			if (nextPartNumber <= 0) {
				throw new ArchiveException(202, "Invalid ResumableUploadState value.");
			}
			if (parts.K() == 4) {
				partUploadUrl.u(parts.W(2));
				partUploadToken.u(parts.W(3));
			}
		}
		public long GetSimpleUploadLimit() {
			return SimpleUploadLimit;
		}
		public void SetSimpleUploadLimit(long value) {
			// 0 is accepted, so any non-empty content then goes multipart; content of size 0 still
			// goes as a single request.
			if (value < -1) {
				throw new ArchiveException(202, "Invalid SimpleUploadLimit value.");
			}
			SimpleUploadLimit = value;
		}
		public string GetNextFileKey() {
			return nextFileKey.i();
		}
		public override void Reset() {
			base.Reset();
			ResetState();
		}
		/// <summary>
		/// Reads or writes config properties by name. When property.J() is true the current value
		/// is returned as text; otherwise the value is applied and an empty string is returned.
		/// Names not matched here go to the base.
		/// </summary>
		protected internal override string HandleProperty(ArgumentReader property) {
			if (property.L("APIURL") || property.L("URL")) {
				if (property.J()) {
					return apiUrl.i();
				}
				apiUrl.u(property.q());
			}
			else if (property.L("APIVersion") && property.J()) {
				return "v2";
			}
			else if (property.L("ClientModifiedTime")) {
				if (property.J()) {
					return clientModifiedTime.i();
				}
				clientModifiedTime.u(property.q());
			}
			else if (property.L("DownloadAuthToken")) {
				if (property.J()) {
					return downloadAuthToken.i();
				}
				downloadAuthToken.u(property.q());
			}
			else if (property.L("DownloadURL")) {
				if (property.J()) {
					return downloadUrl.i();
				}
				downloadUrl.u(property.q());
			}
			else if (property.L("FragmentSize")) {
				if (property.J()) {
					return GetFragmentSize().ToString();
				}
				SetFragmentSize(property.H());
			}
			else if (property.L("IfRevision")) {
				if (property.J()) {
					return ifRevision.i();
				}
				ifRevision.u(property.q());
			}
			else if (property.L("ListWithMetadata")) {
				if (property.J()) {
					return listWithMetadata ? "True" : "False";
				}
				listWithMetadata = property.A();
			}
			else if (property.L("MaxAppKeyResults")) {
				if (property.J()) {
					return GetMaxAppKeyResults().ToString();
				}
				SetMaxAppKeyResults(property.H());
			}
			else if (property.L("MaxPartResults")) {
				if (property.J()) {
					return GetMaxPartResults().ToString();
				}
				SetMaxPartResults(property.H());
			}
			else if (property.L("MaxResults")) {
				if (property.J()) {
					return GetMaxResults().ToString();
				}
				SetMaxResults(property.H());
			}
			else if (property.L("ResumableUploadState")) {
				if (property.J()) {
					// Reading gives the current resumable state; writing validates and restores
					// it.
					return BeginOutputObject();
				}
				SetResumableUploadState(property.q());
			}
			else if (property.L("SendMetadataOnCopy")) {
				if (property.J()) {
					return sendMetadataOnCopy ? "True" : "False";
				}
				sendMetadataOnCopy = property.A();
			}
			else if (property.L("SimpleUploadLimit")) {
				if (property.J()) {
					return GetSimpleUploadLimit().ToString();
				}
				SetSimpleUploadLimit(property.B());
			}
			else {
				return base.HandleProperty(property);
			}
			return "";
		}
		/// <summary>
		/// Only the server-side large file is cancelled; multipartFileId and nextPartNumber keep
		/// their values.
		/// </summary>
		public void CancelLargeFile(string fileId) {
			EnsureAuthorized();
			base.e(fileId, "MultipartFileId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_cancel_large_file", url);
			Ag("fileId", fileId);
			X(url.i(), 1, "");
		}
		/// <summary>
		/// The key id and key are set as user name and password for the fixed authorization
		/// endpoint. requestKind -1 stops SendRequest from replacing them with authToken, which may
		/// still be empty. The response then supplies apiUrl, downloadUrl, account data and
		/// authToken.
		/// </summary>
		public void Authorize2() {
			AL(applicationKeyId.i(), "The ApplicationKeyId property must be set before calling this method.");
			AL(applicationKey.i(), "The ApplicationKey property must be set before calling this method.");
			SetAuthMode(0);
			base.SetUserName(applicationKeyId.i());
			base.SetPassword(applicationKey.i());
			requestKind = -1;
			X("https://api.backblazeb2.com/b2api/v2/b2_authorize_account", 1, "");
			ParseAuthorizationResponse();
		}
		public void FinishLargeFile(string fileId) {
			EnsureAuthorized();
			base.e(fileId, "MultipartFileId must be specified when calling this method.", true);
			try {
				// Held true across the part listing and the finish request, so SendRequest's
				// finally skips its xW call between them.
				ddl = true;
				xW();
				ObjectList parts = new ObjectList();
				ddt.B();
				// ddt starts empty and ListParts leaves it holding the next part number or empty,
				// so the loop ends on the page where the server reports no more parts. Parts
				// accumulate across pages because ListParts clears the list only on the first
				// page.
				do {
					ListParts(fileId, 1000, false, parts, ddt);
				} while (ddt.u() > 0);
				TextBuffer url = new TextBuffer();
				BuildApiUrl("b2_finish_large_file", url);
				base.BeginOutputObject();
				outputWriter.SC();
				base.WriteStringPair("fileId", fileId);
				outputWriter.uH("partSha1Array");
				outputWriter.SK();
				PartInfo part = null;
				// Each collected part's W() value goes into partSha1Array in listing order.
				for (int i = 0; i < parts.Count; i++) {
					part = (PartInfo) parts[i];
					outputWriter.H(part.W(), 2);
				}
				outputWriter.SO();
				outputWriter.Se();
				X(url.i(), 2, outputWriter.L());
			}
			finally {
				ddl = false;
				FinishRequest();
			}
		}
		/// <summary>
		/// Copies on the server side. The destination bucket id and range are written through
		/// WriteFieldIfPresent. Returns the fileId read from the response.
		/// </summary>
		public string CopyFile(string srcFileId, string destBucketId, string destFileName) {
			EnsureAuthorized();
			base.e(srcFileId, "SrcFileId must be specified when calling this method.", true);
			base.e(destFileName, "DestFileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_copy_file", url);
			base.BeginOutputObject();
			outputWriter.SC();
			base.WriteStringPair("sourceFileId", srcFileId);
			WriteFieldIfPresent("destinationBucketId", destBucketId, 2);
			base.WriteStringPair("fileName", destFileName);
			WriteFieldIfPresent("range", U.i(), 2);
			// Metadata is replaced only when opted in and at least one of contentType,
			// ClientModifiedTime or file info entries is set; otherwise the source's metadata is
			// copied. An unset contentType falls back to b2/x-auto.
			if (sendMetadataOnCopy && (contentType.u() > 0 || clientModifiedTime.u() > 0 || fileInfoEntries.Count > 0)) {
				base.WriteStringPair("metadataDirective", "REPLACE");
				base.WriteStringPair("contentType", contentType.u() > 0 ? contentType.i() : "b2/x-auto");
				WriteFileInfo("fileInfo", false);
			}
			else {
				base.WriteStringPair("metadataDirective", "COPY");
			}
			outputWriter.Se();
			X(url.i(), 2, outputWriter.L());
			base.SetContent("/json/fileId");
			return base.GetText();
		}
		/// <summary>
		/// An empty bucketType becomes allPrivate. bucketInfo is built from the file info entries
		/// and left out when WriteFileInfo has nothing to write. Returns the new bucketId.
		/// </summary>
		public string CreateBucket(string bucketName, string bucketType) {
			EnsureAuthorized();
			base.e(bucketName, "BucketName must be specified when calling this method.", true);
			if (P(bucketType) == 0) {
				bucketType = "allPrivate";
			}
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_create_bucket", url);
			base.BeginOutputObject();
			outputWriter.SC();
			base.WriteStringPair("accountId", account.B());
			base.WriteStringPair("bucketName", bucketName);
			base.WriteStringPair("bucketType", bucketType);
			WriteFileInfo("bucketInfo", false);
			outputWriter.Se();
			X(url.i(), 2, outputWriter.L());
			base.SetContent("/json/bucketId");
			return base.GetText();
		}
		public void DeleteBucket(string bucketId) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_delete_bucket", url);
			Ag("accountId", account.B());
			Ag("bucketId", bucketId);
			X(url.i(), 1, "");
		}
		/// <summary>
		/// First collects the ids of every version whose name matches fileName, then deletes them
		/// one request per id, starting from the last collected.
		/// </summary>
		public void DeleteFileVersions(string bucketId, string fileName) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			base.e(fileName, "FileName must be specified when calling this method.", true);
			try {
				ddl = true;
				xW();
				StringList fileIds = new StringList();
				TextBuffer url = new TextBuffer();
				CollectFileVersionIds(bucketId, fileName, fileIds);
				BuildApiUrl("b2_delete_file_version", url);
				for (int i = fileIds.K() - 1; i >= 0; i--) {
					Ag("fileName", fileName);
					Ag("fileId", fileIds.W(i));
					X(url.i(), 1, "");
				}
			}
			finally {
				ddl = false;
				FinishRequest();
			}
		}
		/// <summary>
		/// Deleting a version needs both its name and id, so the name is looked up first through
		/// b2_get_file_info.
		/// </summary>
		public void DeleteFileVersion(string fileId) {
			EnsureAuthorized();
			base.e(fileId, "FileId must be specified when calling this method.", true);
			try {
				ddl = true;
				xW();
				CloudFileInfo info = new CloudFileInfo();
				TextBuffer url = new TextBuffer();
				GetFileInfo(fileId, info);
				BuildApiUrl("b2_delete_file_version", url);
				Ag("fileName", info.W());
				Ag("fileId", fileId);
				X(url.i(), 1, "");
			}
			finally {
				ddl = false;
				FinishRequest();
			}
		}
		/// <summary>
		/// Chooses credentials. With no authToken, a DownloadAuthToken requires DownloadURL, a
		/// DownloadURL alone needs keys to authorize, and neither set triggers authorization. When
		/// both token and URL are supplied, authorization is skipped. With an authToken held,
		/// DownloadURL must be non-empty.
		/// </summary>
		public void DownloadByName(string bucketName, string fileName) {
			if (authToken.u() == 0) {
				if (downloadAuthToken.u() > 0 && downloadUrl.u() == 0) {
					throw new ArchiveException(202, "The DownloadURL config must be set if the DownloadAuthToken config is set.");
				}
				else if (downloadAuthToken.u() == 0 && downloadUrl.u() > 0) {
					// This fails here only when both key parts are empty; otherwise Authorize2 is
					// attempted and applies its own checks.
					if (applicationKeyId.u() == 0 && applicationKey.u() == 0) {
						throw new ArchiveException(202, "The DownloadAuthToken config must be set if the DownloadURL config is set.");
					}
					Authorize2();
				}
				else if (downloadAuthToken.u() == 0 && downloadUrl.u() == 0) {
					Authorize2();
				}
			}
			else if (downloadUrl.u() == 0) {
				throw new ArchiveException(202, "The DownloadURL config cannot be empty; call Authorize() or set it manually.");
			}
			base.e(bucketName, "BucketName must be specified when calling this method.", true);
			base.e(fileName, "FileName must be specified when calling this method.", true);
			// For a download URL D, bucket b and file x this builds D/file/b/x, with the bucket
			// and file name passed through HC.
			TextBuffer url = new TextBuffer();
			url.u(downloadUrl.i());
			url.H("/file/");
			url.HC(bucketName);
			url.C('/');
			url.HC(fileName);
			// A supplied download token sets requestKind 1, so an auth failure raises 701 and
			// authToken is not cleared.
			if (downloadAuthToken.u() > 0) {
				requestKind = 1;
			}
			DownloadFile(url.i(), downloadAuthToken.u() > 0 ? downloadAuthToken.i() : authToken.i());
		}
		public void ListBuckets() {
			EnsureAuthorized();
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_buckets", url);
			Ag("accountId", account.B());
			AC("bucketId", account.O());
			X(url.i(), 1, "");
			// Results replace earlier buckets. Any bucketInfo pairs are only reported to the sink,
			// because collectInfo is false.
			buckets.Clear();
			ParseBuckets(listWithMetadata, false);
		}
		public void ListFileNames(string bucketId) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			// Type 0 lists file names; ListFiles continues from StartCursor only if the previous
			// list call also had type 0.
			ListFiles(0, bucketId);
		}
		public void ListFileVersions(string bucketId) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			// Type 2 lists versions, paging with nextFileKey.
			ListFiles(2, bucketId);
		}
		/// <summary>
		/// Returns the new large file's fileId; parts are later uploaded against it.
		/// </summary>
		public string StartLargeFile(string bucketId, string fileName) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			base.e(fileName, "FileName must be specified when calling this method.", true);
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_start_large_file", url);
			base.BeginOutputObject();
			outputWriter.SC();
			base.WriteStringPair("bucketId", bucketId);
			base.WriteStringPair("fileName", fileName);
			base.WriteStringPair("contentType", contentType.u() > 0 ? contentType.i() : "b2/x-auto");
			WriteFileInfo("fileInfo", false);
			outputWriter.Se();
			X(url.i(), 2, outputWriter.L());
			base.SetContent("/json/fileId");
			return base.GetText();
		}
		/// <summary>
		/// Uploads content. When SimpleUploadLimit is set and the size from Ov exceeds it, the work
		/// goes to UploadLargeFile; for example, a limit of 200000000 sends a 300000000-byte source
		/// multipart and a 150000000-byte one as a single request. Otherwise it fetches a bucket
		/// upload URL and token, sends the name and metadata as X-Bz headers, and returns the
		/// fileId.
		/// </summary>
		public string WriteStringPair(string bucketId, string fileName) {
			EnsureAuthorized();
			base.e(bucketId, "BucketId must be specified when calling this method.", true);
			base.e(fileName, "FileName must be specified when calling this method.", true);
			if (SimpleUploadLimit != -1) {
				xG();
				long size = Ov(content);
				if (size > SimpleUploadLimit) {
					return UploadLargeFile(bucketId, fileName, size);
				}
			}
			try {
				ddl = true;
				xW();
				TextBuffer uploadUrl = new TextBuffer();
				TextBuffer uploadToken = new TextBuffer();
				TextBuffer encoded = new TextBuffer();
				GetUploadUrl(bucketId, false, uploadUrl, uploadToken);
				encoded.HC(fileName);
				// The file name and each info value go through HC before being used as header
				// values; info names are appended to X-Bz-Info- as they are.
				B("X-Bz-File-Name", encoded.i());
				SetContentType(contentType.u() > 0 ? contentType.i() : "b2/x-auto");
				AA("X-Bz-Info-src_last_modified_millis", clientModifiedTime.i());
				FileInfoEntry entry = null;
				for (int i = 0; i < fileInfoEntries.Count; i++) {
					entry = (FileInfoEntry) fileInfoEntries[i];
					ddt.u("X-Bz-Info-");
					ddt.H(entry.i());
					encoded.B();
					encoded.HC(entry.q());
					B(ddt.i(), encoded.i());
				}
				// requestKind 2 stops SendRequest from swapping the upload token for authToken,
				// and makes auth failures raise 702.
				requestKind = 2;
				UploadContent(uploadUrl.i(), uploadToken.i(), true);
			}
			finally {
				ddl = false;
				FinishRequest();
			}
			base.SetContent("/json/fileId");
			return base.GetText();
		}
		/// <summary>
		/// Writes a JSON metadata object under name. src_last_modified_millis is added only when v
		/// matches name against fileInfo and ClientModifiedTime is set. With always false, an
		/// object that would be empty is skipped entirely.
		/// </summary>
		private void WriteFileInfo(string name, bool always) {
			bool writeModified = v("fileInfo", name) == 0 && clientModifiedTime.u() > 0;
			if (!always && fileInfoEntries.Count == 0 && !writeModified) {
				return;
			}
			outputWriter.uH(name);
			outputWriter.SC();
			if (writeModified) {
				base.WriteStringPair("src_last_modified_millis", clientModifiedTime.i());
			}
			FileInfoEntry entry = null;
			for (int i = 0; i < fileInfoEntries.Count; i++) {
				entry = (FileInfoEntry) fileInfoEntries[i];
				base.WriteStringPair(entry.i(), entry.q());
			}
			outputWriter.Se();
		}
		/// <summary>
		/// HandleError clears authToken when a normal call fails on auth, so the next operation
		/// re-authorizes here.
		/// </summary>
		private void EnsureAuthorized() {
			if (authToken.u() == 0) {
				Authorize2();
			}
		}
		/// <summary>
		/// Overwrites url. For example, apiUrl A and operation b2_list_buckets give
		/// A/b2api/v2/b2_list_buckets.
		/// </summary>
		private void BuildApiUrl(string operation, TextBuffer url) {
			url.u(apiUrl.i());
			url.H("/b2api/");
			url.H("v2");
			url.C('/');
			url.H(operation);
		}
		private void DownloadFile(string url, string token) {
			OJ(ddt);
			AA("Range", ddt.i());
			try {
				Ol(true);
				Oq(true);
				SetAuthorization(token);
				s(url, 1, "", false);
			}
			finally {
				xv();
			}
			D(content, true);
		}
		/// <summary>
		/// Uses the same downloadUrl/file/bucket/name layout as DownloadByName. Any
		/// ArchiveException becomes false instead of propagating.
		/// </summary>
		protected internal bool ProbeFile(string bucketName, string fileName) {
			TextBuffer url = new TextBuffer();
			url.u(downloadUrl.i());
			url.H("/file/");
			url.HC(bucketName);
			url.C('/');
			url.HC(fileName);
			try {
				X(url.i(), 3, "");
				return true;
			}
			catch (ArchiveException) {
			}
			return false;
		}
		private void ComputeSha1(string path, BufferState data, TextBuffer result) {
			I("sha1", path, data, content, false, false, result);
		}
		/// <summary>
		/// Reads the single-file response at /json into info with the same field rules used for
		/// listings.
		/// </summary>
		private void GetFileInfo(string fileId, CloudFileInfo info) {
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_get_file_info", url);
			Ag("fileId", fileId);
			X(url.i(), 1, "");
			ParseFileInfo("/json", info);
		}
		/// <summary>
		/// Shared by name, unfinished-large-file and version listings. resume is true only when the
		/// previous call had the same type and a cursor is stored: StartCursor for any type, or
		/// nextFileKey for versions. An account name prefix fills NamePrefix only while NamePrefix
		/// is empty.
		/// </summary>
		private void ListFiles(int listType, string bucketId) {
			TextBuffer url = new TextBuffer();
			bool resume = lastListType == listType && (listType == 2 && nextFileKey.u() > 0 || startCursor.u() > 0);
			if (P(account.y()) > 0 && namePrefix.u() == 0) {
				namePrefix.u(account.y());
			}
			Ag("bucketId", bucketId);
			// The unfinished large file listing takes the field as namePrefix; the other two take
			// it as prefix.
			AC(listType == 1 ? "namePrefix" : "prefix", namePrefix.i());
			switch (listType) {
				case 0 : {
					BuildApiUrl("b2_list_file_names", url);
					AC("delimiter", delimiter.i());
					s(!(maxResults == -1), "maxFileCount", maxResults);
					if (resume) {
						Ag("startFileName", startCursor.i());
					}
					break;
				}
				case 1 : {
					BuildApiUrl("b2_list_unfinished_large_files", url);
					if (resume) {
						Ag("startFileId", startCursor.i());
					}
					break;
				}
				case 2 : {
					BuildApiUrl("b2_list_file_versions", url);
					AC("delimiter", delimiter.i());
					s(!(maxResults == -1), "maxFileCount", maxResults);
					if (resume) {
						StringList keyParts = new StringList();
						// nextFileKey holds the name and an optional id joined by the separator;
						// startFileId is sent only when both parts are present.
						q(nextFileKey.i(), "<#[|]#>", keyParts);
						Ag("startFileName", keyParts.W(0));
						D(keyParts.K() == 2, "startFileId", keyParts.W(1));
					}
					break;
				}
			}
			X(url.i(), 1, "");
			// files grows across pages only when p is set, the type matches and this call resumed;
			// otherwise the list starts over.
			if (!p || lastListType != listType || !resume) {
				files.Clear();
			}
			ParseFiles();
			// A cursor missing from the response is cleared, so the next call of that type starts
			// from the beginning.
			switch (listType) {
				case 0 : {
					if (!TryReadPathStrict("/json/nextFileName", true, startCursor)) {
						startCursor.B();
					}
					break;
				}
				case 1 : {
					if (!TryReadPathStrict("/json/nextFileId", true, startCursor)) {
						startCursor.B();
					}
					break;
				}
				case 2 : {
					if (TryReadPathStrict("/json/nextFileName", true, nextFileKey)) {
						if (PathExists("/json/nextFileId") && !IsNullLiteral()) {
							nextFileKey.H("<#[|]#>");
							nextFileKey.H(base.GetText());
						}
					}
					else {
						nextFileKey.B();
					}
					break;
				}
			}
			lastListType = listType;
		}
		/// <summary>
		/// Pages with maxFileCount 10000 until neither nextFileName nor nextFileId comes back. The
		/// prefix search can return other names, so each entry's fileName is compared with fileName
		/// through v before its id is kept.
		/// </summary>
		private void CollectFileVersionIds(string bucketId, string fileName, StringList fileIds) {
			TextBuffer url = new TextBuffer();
			TextBuffer startFileName = new TextBuffer();
			TextBuffer startFileId = new TextBuffer();
			BuildApiUrl("b2_list_file_versions", url);
			do {
				Ag("bucketId", bucketId);
				AW("maxFileCount", 10000);
				Ag("prefix", fileName);
				AC("startFileName", startFileName.i());
				AC("startFileId", startFileId.i());
				X(url.i(), 1, "");
				base.SetContent("/json/files");
				int count = GetNodeCount();
				for (int i = 1; i <= count; i++) {
					AppendIndexed("/json/files", i, "/fileName");
					if (v(fileName, base.GetText()) == 0) {
						AppendIndexed("/json/files", i, "/fileId");
						fileIds.X(base.GetText());
					}
				}
				if (!TryReadPathStrict("/json/nextFileName", true, startFileName)) {
					startFileName.B();
				}
				if (!TryReadPathStrict("/json/nextFileId", true, startFileId)) {
					startFileId.B();
				}
			} while (startFileName.u() > 0 || startFileId.u() > 0);
		}
		/// <summary>
		/// startPart is the input cursor and afterwards holds the next part number, or is empty
		/// when no page follows. parts is cleared on the first page, when the cursor is empty, or
		/// when notifying without p.
		/// </summary>
		private void ListParts(string fileId, int maxCount, bool notify, ObjectList parts, TextBuffer startPart) {
			TextBuffer url = new TextBuffer();
			BuildApiUrl("b2_list_parts", url);
			Ag("fileId", fileId);
			s(startPart.u() > 0, "startPartNumber", startPart.e());
			s(!(maxCount == -1), "maxPartCount", maxCount);
			X(url.i(), 1, "");
			if ((notify && !p) || startPart.u() == 0) {
				parts.Clear();
			}
			ParseParts(notify, parts);
			if (!TryReadPathStrict("/json/nextPartNumber", true, startPart)) {
				startPart.B();
			}
		}
		private void ParseAuthorizationResponse() {
			// apiUrl and downloadUrl are both required; missing either throws 600 before any other
			// field is read.
			if (!TryReadPath("/json/apiUrl", apiUrl) || !TryReadPath("/json/downloadUrl", downloadUrl)) {
				throw new ArchiveException(600, "The server's response did not include the required information.");
			}
			if (PathExists("/json/accountId")) {
				account.O(base.GetText());
			}
			// Each bucket and name prefix restriction is stored only when present and not JSON
			// null.
			if (PathExists("/json/allowed/bucketId") && !IsNullLiteral()) {
				account.u(base.GetText());
			}
			if (PathExists("/json/allowed/bucketName") && !IsNullLiteral()) {
				account.v(base.GetText());
			}
			if (PathExists("/json/allowed/namePrefix") && !IsNullLiteral()) {
				account.H(base.GetText());
			}
			if (PathExists("/json/authorizationToken")) {
				account.i(base.GetText());
				authToken.u(base.GetText());
			}
			if (PathExists("/json/allowed/capabilities")) {
				StringList capabilities = new StringList();
				WriteList(capabilities);
				t(capabilities, ",", ddt);
				account.J(ddt.i());
			}
			if (PathExists("/json/absoluteMinimumPartSize")) {
				account.G(ReadLong());
			}
			if (PathExists("/json/recommendedPartSize")) {
				long recommended = ReadLong();
				account.uO(recommended);
				// Fragment size and SimpleUploadLimit follow the recommended part size only on
				// first authorization (fragment size -1) or after credentials change, so values
				// set by the user survive re-authorization. For example, a recommendation of
				// 100000000 gives fragment 100000000 and limit 200000000; values above
				// int.MaxValue are clamped for the fragment size only.
				if (dcv == -1 || credentialsChanged) {
					dcv = recommended > int.MaxValue ? int.MaxValue : (int) recommended;
					SimpleUploadLimit = 2 * recommended;
					credentialsChanged = false;
				}
			}
		}
		/// <summary>
		/// Counts the nodes under /json/buckets and visits each by 1-based index. Each bucket is
		/// added and reported before its optional bucketInfo pairs.
		/// </summary>
		private void ParseBuckets(bool withInfo, bool collectInfo) {
			base.SetContent("/json/buckets");
			TextBuffer path = new TextBuffer();
			int count = GetNodeCount();
			for (int i = 1; i <= count; i++) {
				AppendIndex("/json/buckets", i);
				path.u(GetXPath());
				BucketInfo bucket = new BucketInfo();
				if (HasCombinedPath(path.i(), "/bucketId")) {
					bucket.i(base.GetText());
				}
				if (HasCombinedPath(path.i(), "/bucketType")) {
					bucket.q(base.GetText());
				}
				if (HasCombinedPath(path.i(), "/bucketName")) {
					bucket.B(base.GetText());
				}
				if (HasCombinedPath(path.i(), "/revision")) {
					bucket.u(ReadLong());
				}
				buckets.Add(bucket);
				NotifyBucket(bucket.P(), bucket.B(), bucket.i(), bucket.D());
				if (withInfo && HasCombinedPath(path.i(), "/bucketInfo") && GetNodeCount() > 0) {
					path.u(GetXPath());
					ParseFileInfoEntries(path.i(), bucket.P(), "", collectInfo ? fileInfoEntries : null);
				}
			}
		}
		/// <summary>
		/// Each file is parsed, appended to files and reported. With ListWithMetadata its fileInfo
		/// pairs follow, reported with the file's values but not stored.
		/// </summary>
		private void ParseFiles() {
			base.SetContent("/json/files");
			TextBuffer path = new TextBuffer();
			int count = GetNodeCount();
			for (int i = 1; i <= count; i++) {
				AppendIndex("/json/files", i);
				path.u(GetXPath());
				CloudFileInfo file = new CloudFileInfo();
				ParseFileInfo(path.i(), file);
				files.Add(file);
				NotifyFile(file.D(), file.W(), file.P(), file.PK(), file.i(), file.B(), file.C(), file.F(), file.y());
				if (listWithMetadata && HasCombinedPath(path.i(), "/fileInfo") && GetNodeCount() > 0) {
					path.u(GetXPath());
					ParseFileInfoEntries(path.i(), file.P(), file.D(), null);
				}
			}
		}
		/// <summary>
		/// Fields that are JSON null are left unset. contentSha1 is stored only when it is not null
		/// and W("none", value) is non-zero.
		/// </summary>
		private void ParseFileInfo(string path, CloudFileInfo file) {
			if (HasCombinedPath(path, "/bucketId")) {
				file.i(base.GetText());
			}
			if (HasCombinedPath(path, "/contentType") && !IsNullLiteral()) {
				file.q(base.GetText());
			}
			if (HasCombinedPath(path, "/uploadTimestamp")) {
				file.B(ReadLong());
			}
			if (HasCombinedPath(path, "/fileId") && !IsNullLiteral()) {
				file.u(base.GetText());
			}
			if (HasCombinedPath(path, "/action")) {
				file.W(base.GetText());
			}
			if (HasCombinedPath(path, "/contentMd5") && !IsNullLiteral()) {
				file.J(base.GetText());
			}
			if (HasCombinedPath(path, "/fileInfo/src_last_modified_millis") && !IsNullLiteral()) {
				file.v(ReadLong());
			}
			if (HasCombinedPath(path, "/fileName")) {
				file.m(base.GetText());
			}
			if (HasCombinedPath(path, "/contentSha1") && !IsNullLiteral() && W("none", base.GetText()) != 0) {
				file.e(base.GetText());
			}
			if (HasCombinedPath(path, "/contentLength")) {
				file.H(ReadLong());
			}
		}
		/// <summary>
		/// Entries are stored only when a list is passed, and reported only when ownerName is
		/// non-empty.
		/// </summary>
		private void ParseFileInfoEntries(string path, string ownerName, string ownerId, ObjectList entries) {
			bool notify = P(ownerName) > 0;
			base.SetContent(path);
			int count = GetNodeCount();
			for (int i = 1; i <= count; i++) {
				AppendIndex(path, i);
				if (entries != null) {
					FileInfoEntry entry = new FileInfoEntry();
					entry.L(GetElement());
					entry.v(base.GetText());
					entries.Add(entry);
				}
				if (notify) {
					NotifyFileInfoEntry(ownerName, ownerId, GetElement(), base.GetText());
				}
			}
		}
		/// <summary>
		/// Builds a PartInfo for each element of /json/parts and reports each one to the sink only
		/// when notify is set.
		/// </summary>
		private void ParseParts(bool notify, ObjectList parts) {
			base.SetContent("/json/parts");
			TextBuffer path = new TextBuffer();
			int count = GetNodeCount();
			for (int i = 1; i <= count; i++) {
				AppendIndex("/json/parts", i);
				path.u(GetXPath());
				PartInfo part = new PartInfo();
				if (HasCombinedPath(path.i(), "/uploadTimestamp")) {
					part.B(ReadLong());
				}
				if (HasCombinedPath(path.i(), "/contentMd5") && !IsNullLiteral()) {
					part.L(base.GetText());
				}
				if (HasCombinedPath(path.i(), "/partNumber")) {
					part.C(ReadInt());
				}
				if (HasCombinedPath(path.i(), "/contentSha1")) {
					part.e(base.GetText());
				}
				if (HasCombinedPath(path.i(), "/contentLength")) {
					part.H(ReadLong());
				}
				parts.Add(part);
				if (notify) {
					NotifyPart(part.u(), part.B(), part.J(), part.q(), part.W());
				}
			}
		}
		/// <summary>
		/// uploadUrl first holds the API URL and is then overwritten with the returned upload URL.
		/// forPart selects b2_get_upload_part_url keyed by fileId, instead of b2_get_upload_url
		/// keyed by bucketId.
		/// </summary>
		private void GetUploadUrl(string id, bool forPart, TextBuffer uploadUrl, TextBuffer uploadToken) {
			BuildApiUrl(forPart ? "b2_get_upload_part_url" : "b2_get_upload_url", uploadUrl);
			Ag(forPart ? "fileId" : "bucketId", id);
			X(uploadUrl.i(), 1, "");
			base.SetContent("/json/uploadUrl");
			uploadUrl.u(base.GetText());
			base.SetContent("/json/authorizationToken");
			uploadToken.u(base.GetText());
		}
		/// <summary>
		/// Starts a large file unless one is already loaded, for example from ResumableUploadState,
		/// in which case parts continue from nextPartNumber. Parts are sent only while Y, which
		/// UploadPartContent increases per part, is below size. The file is then finished and its
		/// id returned.
		/// </summary>
		private string UploadLargeFile(string bucketId, string fileName, long size) {
			TextBuffer tempFile = new TextBuffer();
			bool tempCreated = false;
			try {
				ddl = true;
				xW();
				if (!(multipartFileId.u() > 0)) {
					multipartFileId.u(StartLargeFile(bucketId, fileName));
					nextPartNumber = 1;
				}
				if (Y < size) {
					if (size > 0 || dde != null) {
						if (base.t()) {
							OD(tempFile);
							H(tempFile.i(), true, content, dde);
							tempCreated = true;
							size = OS(tempFile.i());
						}
					}
					if (partUploadUrl.u() == 0 || partUploadToken.u() == 0) {
						GetUploadUrl(multipartFileId.i(), true, partUploadUrl, partUploadToken);
					}
					m(size, content, tempFile.i());
				}
				// If anything above throws, the multipart fields are kept, so the upload can be
				// resumed through ResumableUploadState.
				FinishLargeFile(multipartFileId.i());
				ddt.u(multipartFileId.i());
				// Clearing the multipart state lets the next large upload start a new file.
				Y = 0;
				nextPartNumber = 0;
				partUploadUrl.B();
				partUploadToken.B();
				multipartFileId.B();
				return ddt.i();
			}
			finally {
				ddl = false;
				if (tempCreated) {
					OO(tempFile.i());
				}
				FinishRequest();
			}
		}
		/// <summary>
		/// Sends content with an X-Bz-Content-Sha1 header computed first, through a temporary file
		/// when base.t() asks for one. The temporary file is deleted in finally.
		/// </summary>
		private void UploadContent(string url, string token, bool hashContent) {
			xG();
			TextBuffer tempFile = new TextBuffer();
			bool tempCreated = false;
			long size = Ov(content);
			if (hashContent) {
				if (size > 0 || dde != null) {
					if (base.t()) {
						OD(tempFile);
						H(tempFile.i(), true, content, dde);
						tempCreated = true;
						size = OS(tempFile.i());
					}
				}
			}
			try {
				Oe(size);
				ComputeSha1(tempFile.i(), null, ddt);
				B("X-Bz-Content-Sha1", ddt.i());
				SetAuthorization(token);
				if (Oy(tempFile.i())) {
					SendRequest(url, 2, content.e(), content.y(), true);
				}
				else {
					X(url, 2, "");
				}
			}
			finally {
				xe();
				if (tempCreated) {
					OO(tempFile.i());
				}
			}
		}
		/// <summary>
		/// Runs once per part. A 702 error, meaning a busy service or an expired upload token,
		/// triggers a single retry with a freshly fetched part URL and token and the same SHA-1;
		/// every other error propagates.
		/// </summary>
		protected internal override void UploadChunk(BufferState part, long offset) {
			TextBuffer sha1 = new TextBuffer();
			try {
				ComputeSha1("", part, sha1);
				UploadPartContent(part, sha1.i());
			}
			catch (ArchiveException ex) {
				if (ex.H() != 702) {
					throw;
				}
				// While this is set, FinishRequest clears only headers and query parameters
				// between the failed attempt and the retry.
				retryingPart = true;
				FinishRequest();
				GetUploadUrl(multipartFileId.i(), true, partUploadUrl, partUploadToken);
				UploadPartContent(part, sha1.i());
			}
			finally {
				retryingPart = false;
				FinishRequest();
			}
		}
		/// <summary>
		/// The part number and the Y total advance only after SendRequest returns, so a failed part
		/// is retried under the same number.
		/// </summary>
		private void UploadPartContent(BufferState part, string sha1) {
			requestKind = 3;
			SetAuthorization(partUploadToken.i());
			i("X-Bz-Part-Number", nextPartNumber);
			B("X-Bz-Content-Sha1", sha1);
			SendRequest(partUploadUrl.i(), 2, part.e(), part.y(), true);
			Y += part.y();
			nextPartNumber++;
		}
		/// <summary>
		/// Stages queryParameters and any query already present in url through Ag, strips the query
		/// from result, then rewrites it from the ddk entries with each name and value passed
		/// through HC. A pair like a=1 splits into a and 1; a pair that starts with '=' and has a
		/// value after it is skipped.
		/// </summary>
		private void BuildRequestUrl(string url, TextBuffer result) {
			result.u(url);
			result.J();
			for (int i = 0; i < queryParameters.Count; i++) {
				QueryParameter2 parameter = (QueryParameter2) queryParameters[i];
				Ag(parameter.H(), parameter.L());
			}
			int queryStart;
			queryStart = result.HE('?');
			if (queryStart > -1) {
				StringList pairs = new StringList();
				q(result.Hu(queryStart + 1), "&", pairs);
				result.y(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int i = 0; i < pairs.K(); i++) {
					name.u(pairs.W(i));
					int separator = name.HE('=');
					if (separator < 0 || separator >= name.u() - 1) {
						value.B();
					}
					else {
						if (separator > 0) {
							value.u(name.Hu(separator + 1));
							name.y(0, separator);
						}
						else {
							continue;
						}
					}
					Ag(name.i(), value.i());
				}
			}
			for (int i = 0; i < ddk.Count; i++) {
				QueryParameter2 parameter = (QueryParameter2) ddk[i];
				result.C(i > 0 ? '&' : '?');
				result.HC(parameter.H());
				result.C('=');
				result.HC(parameter.L());
			}
		}
		/// <summary>
		/// Parses the OtherHeaders text into ddf entries, splitting each line at its first colon. A
		/// line without a colon continues the previous header, joined with a space, and is ignored
		/// when no header came before it.
		/// </summary>
		protected internal void ReadResponseHeaders() {
			TextBuffer line = new TextBuffer();
			LineReader reader = new LineReader();
			HeaderEntry header = null;
			reader.O(otherHeaders.i(), "\r\n");
			reader.L(true);
			while (reader.H()) {
				line.u(reader.u());
				int colon = line.HE(':');
				if (colon >= 0) {
					header = new HeaderEntry();
					header.O(line.i(), colon);
					line.HW(colon + 1);
					line.W();
					header.u(line.i());
					ddf.Add(header);
				}
				else if (header != null) {
					line.W();
					header.i(" ");
					header.i(line.i());
				}
			}
		}
		/// <summary>
		/// Writes the ddf entries back as Name: value lines, each ending in CRLF.
		/// </summary>
		private void ApplyRequestHeaders() {
			TextBuffer headers = new TextBuffer();
			QueryParameter2 header = null;
			for (int i = 0; i < ddf.Count; i++) {
				header = (QueryParameter2) ddf[i];
				headers.H(header.H());
				headers.H(": ");
				headers.H(header.L());
				headers.H("\r\n");
			}
			SetOtherHeaders(headers.i());
		}
		protected internal override void SendRequest(string url, int method, byte[] data, int length, bool flag) {
			// A negative length means the whole array.
			if (length < 0) {
				length = data.Length;
			}
			TextBuffer requestUrl = new TextBuffer();
			try {
				// Only requestKind 0 calls get authToken here; every other kind keeps the token
				// its caller set.
				if (requestKind == 0) {
					SetAuthorization(authToken.i());
				}
				BuildRequestUrl(url, requestUrl);
				ReadResponseHeaders();
				ApplyRequestHeaders();
				SetUrl(requestUrl.i());
				SetPostDataRange(data, 0, length);
				s(method, flag);
			}
			finally {
				// Cleanup and FinishRequest run even when sending fails; xW is skipped while ddl
				// marks a multi-request operation.
				if (!ddl) {
					xW();
				}
				xy();
				FinishRequest();
			}
		}
		/// <summary>
		/// Runs after each request. It resets requestKind and clears user name, password,
		/// authorization, content type, other headers and redirect URL; during a part retry only
		/// ddf and queryParameters are cleared instead of the base reset.
		/// </summary>
		protected internal override void FinishRequest() {
			requestKind = 0;
			if (retryingPart) {
				ddf.Clear();
				queryParameters.Clear();
			}
			else {
				base.FinishRequest();
			}
			SetUserName("");
			SetPassword("");
			SetAuthorization("");
			SetContentType("");
			SetOtherHeaders("");
			SetRedirectUrl("");
		}
		/// <summary>
		/// Builds Server Error [code]: message from the JSON error body, or a fixed text when the
		/// body cannot be parsed. Ho then checks the message for words: auth token errors give 700,
		/// 701 or 702 by requestKind, a busy service gives 702, unauthorized or unsupported gives
		/// 603, and anything else gives 600.
		/// </summary>
		protected internal override void HandleError(TextBuffer response) {
			TextBuffer message = new TextBuffer();
			base.BeginInputObject();
			try {
				inputBuffer.u(response.i());
				inputBuffer.SL();
				inputBuffer.uT("/json/code");
				message.O("Server Error [%s]", new object[] { base.GetText() });
				if (PathExists("/json/message") && !IsNullLiteral()) {
					message.C(": %s", new object[] { base.GetText() });
				}
			}
			catch (System.Exception) {
				message.u("Unable to parse the response error from the received data.");
			}
			if (message.Ho("bad_auth_token") || message.Ho("expired_auth_token")) {
				int code = 700;
				switch (requestKind) {
					// For normal calls the token is dropped so that EnsureAuthorized authorizes
					// again next time. For part uploads the part URL and token are dropped so that
					// UploadChunk fetches new ones. Authorization (-1) keeps 700.
					case 0 : {
						authToken.B();
						break;
					}
					case 1 : {
						code = 701;
						break;
					}
					case 2 : {
						code = 702;
						break;
					}
					case 3 : {
						partUploadToken.B();
						partUploadUrl.B();
						code = 702;
						break;
					}
				}
				throw new ArchiveException(code, message.i());
			}
			else if (message.Ho("service_unavailable") && message.Ho("busy")) {
				throw new ArchiveException(702, message.i());
			}
			else if (message.Ho("unauthorized") || message.Ho("unsupported")) {
				throw new ArchiveException(603, message.i());
			}
			throw new ArchiveException(600, message.i());
		}
		/// <summary>
		/// Each Notify method forwards to the sink when the owner implements it and drops the call
		/// otherwise.
		/// </summary>
		public void NotifyFileUploaded(string value1, string value2, string value3, string value4, string value5, long value6) {
			if (sink != null) {
				sink.NotifyFileUploaded(value1, value2, value3, value4, value5, value6);
			}
		}
		public void NotifyBucket(string bucketName, string bucketId, string bucketType, long revision) {
			if (sink != null) {
				sink.NotifyBucket(bucketName, bucketId, bucketType, revision);
			}
		}
		public void NotifyFile(string value1, string value2, string value3, long value4, string value5, long value6, long value7, string value8, string value9) {
			if (sink != null) {
				sink.NotifyFile(value1, value2, value3, value4, value5, value6, value7, value8, value9);
			}
		}
		public override void NotifyStatus(int value1, int value2, bool[] flags) {
			if (sink != null) {
				sink.NotifyStatus(value1, value2, flags);
			}
		}
		public void NotifyFileInfoEntry(string ownerName, string ownerId, string name, string value) {
			if (sink != null) {
				sink.NotifyFileInfoEntry(ownerName, ownerId, name, value);
			}
		}
		public void NotifyPart(int partNumber, string value1, long value2, long value3, string value4) {
			if (sink != null) {
				sink.NotifyPart(partNumber, value1, value2, value3, value4);
			}
		}
	}
	#pragma warning restore 1591
}
