/*
 * Drives the Google Drive v3 files endpoints over a JSON request base: listing files into
 * resources (first pages) or pagedResources (next pages), fetching metadata, copying, creating
 * folders, deleting, downloading or exporting native documents, and uploading through resumable
 * sessions. Settings are read and written by name through HandleProperty, and Initialize restores
 * every default; both the constructor and Reset call it. Each public operation sets query
 * parameters, optionally writes a JSON body, and sends through SendRequest, which adds the OAuth
 * token, builds the URL with BuildUrl and MergeQueryArguments, then calls FinishRequest. Observer
 * callbacks are forwarded to the owner when it implements IDriveObserver.
 */
using System;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// Implements IDriveObserver itself only to pass each callback on to the owner's observer, so
	/// ReadFiles can report every listed item through NotifyFileMetadata.
	/// </summary>
	internal class DriveResourceClient : JsonDocumentBase, IDriveObserver, IAuthContext, IMetadataSink {
		private bool includeFolderProperties;
		private bool includeItemsFromAllDrives;
		/// <summary>
		/// Range 0 to 2, enforced by SetListResourcesMode; ListItems adds a folder-excluding filter
		/// for 1 and a folders-only filter for 2.
		/// </summary>
		private int listResourcesMode;
		/// <summary>
		/// Range 0 to 3, enforced by SetListResourcesScope; GetCorpora turns it into the corpora
		/// parameter, and 2 also needs sharedDriveId.
		/// </summary>
		private int listResourcesScope;
		private int maxPermissionResults;
		/// <summary>
		/// -1 means no pageSize parameter is sent by ListItems; otherwise 1 to 1000.
		/// </summary>
		private int maxResults;
		private int reservedLimit;
		private int maxSharedDriveResults;
		/// <summary>
		/// Set after each listing from the response's incompleteSearch value.
		/// </summary>
		private bool searchIncomplete;
		private bool transferOwnership;
		private bool useDomainAdminAccess;
		private IDriveObserver observer;
		private OAuthSettings oauth;
		/// <summary>
		/// When true, BuildUrl skips the hostUrl prefix so the full resumeUrl can be used;
		/// FinishRequest clears it after each finished request.
		/// </summary>
		private bool useRawUrl;
		private RequestParameters requestParameters = new RequestParameters();
		private ObjectList pendingItems = new ObjectList();
		/// <summary>
		/// Receives items only from next-page listings, kept apart from resources.
		/// </summary>
		private ObjectList pagedResources = new ObjectList();
		private ObjectList auxiliaryItems = new ObjectList();
		private ObjectList queryArguments = new ObjectList();
		/// <summary>
		/// Items from first-page listings; the index-based properties, UploadFile, CreateFolder and
		/// GetFileById all read from this list.
		/// </summary>
		private ObjectList resources = new ObjectList();
		private ObjectList extraItems = new ObjectList();
		private TextBuffer rootUrl = new TextBuffer();
		private TextBuffer scratchText1 = new TextBuffer();
		/// <summary>
		/// Continuation token for next-page listings, distinct from pageToken used by first-page
		/// listings.
		/// </summary>
		private TextBuffer nextPageToken = new TextBuffer();
		/// <summary>
		/// Export format settings; each holds a known extension name or an extension,mimetype pair
		/// that ResolveExportFormat interprets.
		/// </summary>
		private TextBuffer docsExportFormat = new TextBuffer();
		private TextBuffer drawingsExportFormat = new TextBuffer();
		private TextBuffer sheetsExportFormat = new TextBuffer();
		private TextBuffer slidesExportFormat = new TextBuffer();
		private TextBuffer scratchText2 = new TextBuffer();
		private TextBuffer scratchText3 = new TextBuffer();
		private BufferState contentBuffer = new BufferState();
		private TextBuffer pageToken = new TextBuffer();
		private TextBuffer scratchText5 = new TextBuffer();
		/// <summary>
		/// Upload session address taken from the Location header in CreateUploadSession and reused
		/// by UploadContent and UploadChunk.
		/// </summary>
		private TextBuffer resumeUrl = new TextBuffer();
		private TextBuffer sharedDriveId = new TextBuffer();
		private TextBuffer scratchText4 = new TextBuffer();
		/// <summary>
		/// "default" makes SetFields send each call's built-in field list; "*" or any other text is
		/// sent as the fields parameter itself.
		/// </summary>
		private TextBuffer requestedFields = new TextBuffer();
		private TextBuffer clientCreatedTime = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer revisionId = new TextBuffer();
		/// <summary>
		/// Base address that BuildUrl puts before every request path unless useRawUrl is set.
		/// </summary>
		private TextBuffer hostUrl = new TextBuffer();
		/// <summary>
		/// True only between the two requests in ExportFile, so FinishRequest leaves the first
		/// request open.
		/// </summary>
		private bool keepRequestOpen;

		/// <summary>
		/// The observer is assigned only when the owner implements IDriveObserver; otherwise every
		/// Notify method becomes a no-op.
		/// </summary>
		public DriveResourceClient(object owner, object settings)
			: base(owner, settings)
		{
			if (owner is IDriveObserver)
			{
				observer = (IDriveObserver)owner;
			}
			// The OAuth settings receive this instance, and their endpoints and drive scope are
			// configured before Initialize repeats the same configuration.
			oauth = new OAuthSettings(null, settings, this);
			oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth",
				"https://accounts.google.com/o/oauth2/token",
				"https://www.googleapis.com/auth/drive");
			Initialize();
		}

		/// <summary>
		/// Restores all settings, lists and buffers to defaults; runs from the constructor and from
		/// Reset after the base reset. The export formats default to docx, png, xlsx and pptx, and
		/// JSON is the content type.
		/// </summary>
		private void Initialize()
		{
			useRawUrl = false;
			includeFolderProperties = false;
			includeItemsFromAllDrives = true;
			listResourcesMode = 0;
			this.listResourcesScope = 0;
			maxPermissionResults = -1;
			maxResults = -1;
			maxSharedDriveResults = -1;
			searchIncomplete = false;
			this.keepRequestOpen = false;
			transferOwnership = false;
			useDomainAdminAccess = false;
			reservedLimit = -1;
			SetContentType("application/json");
			requestParameters.J();
			pendingItems.Clear();
			pagedResources.Clear();
			scratchText1.B();
			this.nextPageToken.B();
			docsExportFormat.u("docx");
			drawingsExportFormat.u("png");
			sheetsExportFormat.u("xlsx");
			this.slidesExportFormat.u("pptx");
			hostUrl.u("https://www.googleapis.com");
			scratchText2.B();
			auxiliaryItems.Clear();
			scratchText3.B();
			queryArguments.Clear();
			resources.Clear();
			contentBuffer.i();
			this.pageToken.B();
			requestedFields.u("default");
			resumeUrl.B();
			sharedDriveId.B();
			extraItems.Clear();
			scratchText4.B();
			clientCreatedTime.B();
			clientModifiedTime.B();
			scratchText5.B();
			revisionId.B();
			this.rootUrl.B();
			oauth.ConfigureRequest("https://accounts.google.com/o/oauth2/auth",
				"https://accounts.google.com/o/oauth2/token",
				"https://www.googleapis.com/auth/drive");
		}

		/// <summary>
		/// The value is kept in rootUrl as well as passed to the base, because GetAuthorization
		/// reads it back from rootUrl and SendRequest consults rootUrl before substituting the
		/// OAuth access token.
		/// </summary>
		public override void SetAuthorization(string url) {
			this.rootUrl.u(url);
			base.SetAuthorization(url);
		}

		public override string GetAuthorization()
		{
			return this.rootUrl.i();
		}

		public void SetNextPageToken(string token)
		{
			this.nextPageToken.u(token);
		}

		public int GetListResourcesMode()
		{
			return listResourcesMode;
		}

		/// <summary>
		/// An out-of-range value throws ArchiveException 202 and leaves the previous mode
		/// unchanged.
		/// </summary>
		public void SetListResourcesMode(int value)
		{
			if(value < 0 || value > 2) {
				throw new ArchiveException(202, "ListResourcesMode must be set to 0, 1, or 2.");
			}
			listResourcesMode = value;
		}

		/// <summary>
		/// Returns listResourcesScope, the value HandleProperty reports for ListResourcesScope.
		/// </summary>
		public int GetNodeCount()
		{
			return this.listResourcesScope;
		}

		public void SetListResourcesScope(int value)
		{
			if(value < 0 || value > 3) {
				throw new ArchiveException(202, "ListResourcesScope must be set to 0, 1, 2, or 3.");
			}
			this.listResourcesScope = value;
		}

		/// <summary>
		/// Returns maxPermissionResults, the value HandleProperty reports for MaxPermissionResults.
		/// </summary>
		public int GetXPath()
		{
			return maxPermissionResults;
		}

		public void SetMaxPermissionResults(int value)
		{
			// Since && binds tighter than ||, the test is (value != -1 && value < 1) || value >
			// 100: -1 passes, 0 and -5 fail the first part, 101 fails the second, and 1 to 100
			// pass.
			if(value != -1 && value < 1 || value > 100) {
				throw new ArchiveException(202, "Valid values for MaxPermissionResults are -1 or 1-100 (inclusive).");
			}
			maxPermissionResults = value;
		}

		public int GetSubTree()
		{
			return maxResults;
		}

		public void SetMaxResults(int value)
		{
			// Same precedence as the other limits: -1 and 1 to 1000 are accepted, so 0 or 1001
			// throws ArchiveException 202.
			if(value != -1 && value < 1 || value > 1000) {
				throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			}
			maxResults = value;
		}

		public int GetParent()
		{
			return maxSharedDriveResults;
		}

		public void SetMaxSharedDriveResults(int value)
		{
			if(value != -1 && value < 1 || value > 100) {
				throw new ArchiveException(202, "Valid values for MaxSharedDriveResults are -1 or 1-100 (inclusive).");
			}
			maxSharedDriveResults = value;
		}

		/// <summary>
		/// Returns the live list, not a copy; MergeQueryArguments reads it on every request, so
		/// entries stay in effect until Initialize clears them.
		/// </summary>
		public ObjectList GetQueryArguments()
		{
			return queryArguments;
		}

		/// <summary>
		/// ListItems stores the response's nextPageToken here after a first-page listing, or an
		/// empty value when none came back, so the next ListFiles call continues from it.
		/// </summary>
		public string GetPageToken()
		{
			return this.pageToken.i();
		}

		public void SetPageToken(string token)
		{
			this.pageToken.u(token);
		}

		public ObjectList GetResources()
		{
			return resources;
		}

		public string GetSharedDriveId()
		{
			return sharedDriveId.i();
		}

		public void SetSharedDriveId(string driveId)
		{
			sharedDriveId.u(driveId);
		}

		public override void Reset() {
			base.Reset();
			Initialize();
		}

		/// <summary>
		/// Dispatches a setting by name. For most settings, when property.J() holds the branch
		/// returns the current value as text; otherwise it assigns from the argument and reaches
		/// the final empty return.
		/// </summary>
		protected internal override string HandleProperty(ArgumentReader property)
		{
			if(property.L("ClientCreatedTime")) {
				if(property.J()) {
					return clientCreatedTime.i();
				}
				clientCreatedTime.u(property.q());
			} else if(property.L("ClientModifiedTime")) {
				if(property.J()) {
					return clientModifiedTime.i();
				}
				clientModifiedTime.u(property.q());
			} else if(property.L("DocsExportFormat")) {
				if(property.J()) {
					return docsExportFormat.i();
				}
				docsExportFormat.u(property.q());
			} else if(property.L("DrawingsExportFormat")) {
				if(property.J()) {
					return drawingsExportFormat.i();
				}
				drawingsExportFormat.u(property.q());
			} else if(property.L("HostName") || property.L("URL")) {
				if(property.J()) {
					return hostUrl.i();
				}
				hostUrl.u(property.q());
			} else if(property.L("IconLink") && property.J()) {
				int index = property.L();
				// The index must fall within resources; an index of 0 on an empty list throws
				// ArchiveException 605.
				if(index < 0 || index >= resources.Count) {
					throw new ArchiveException(605, "Invalid index.");
				}
				return ((DriveItem)resources[index]).F();
			} else if(property.L("IncludeFolderProperties")) {
				if(property.J()) {
					if(!includeFolderProperties) {
						return "False";
					}
					return "True";
				}
				includeFolderProperties = property.A();
			} else if(property.L("IncludeItemsFromAllDrives")) {
				if(property.J()) {
					if(!includeItemsFromAllDrives) {
						return "False";
					}
					return "True";
				}
				includeItemsFromAllDrives = property.A();
			} else if(property.L("ListResourcesMode")) {
				if(property.J()) {
					return "" + GetListResourcesMode();
				}
				SetListResourcesMode(property.H());
			} else if(property.L("ListResourcesScope")) {
				if(property.J()) {
					return "" + GetNodeCount();
				}
				SetListResourcesScope(property.H());
			} else if(property.L("MaxPermissionResults")) {
				if(property.J()) {
					return "" + GetXPath();
				}
				SetMaxPermissionResults(property.H());
			} else if(property.L("MaxResults")) {
				if(property.J()) {
					return "" + GetSubTree();
				}
				SetMaxResults(property.H());
			} else if(property.L("MaxSharedDriveResults")) {
				if(property.J()) {
					return "" + GetParent();
				}
				SetMaxSharedDriveResults(property.H());
			} else if(property.L("NormalizedFileName") && property.J()) {
				int index = property.L();
				if(index < 0 || index >= resources.Count) {
					throw new ArchiveException(605, "Invalid index.");
				}
				TextBuffer fileName = new TextBuffer();
				GetNormalizedFileName((DriveItem)resources[index], fileName);
				return fileName.i();
			} else if(property.L("ResourceKey") && property.J()) {
				int index = property.L();
				if(index < 0 || index >= resources.Count) {
					throw new ArchiveException(605, "Invalid index.");
				}
				return ((DriveItem)resources[index]).PM();
			} else if(property.L("SearchIncomplete") && property.J()) {
				// Concatenating a bool gives .NET's "True" or "False", the same text the other
				// boolean branches return.
				return "" + searchIncomplete;
			} else if(property.L("SharedDriveId")) {
				if(property.J()) {
					return GetSharedDriveId();
				}
				SetSharedDriveId(property.q());
			} else if(property.L("SheetsExportFormat")) {
				if(property.J()) {
					return sheetsExportFormat.i();
				}
				sheetsExportFormat.u(property.q());
			} else if(property.L("SlidesExportFormat")) {
				if(property.J()) {
					return this.slidesExportFormat.i();
				}
				this.slidesExportFormat.u(property.q());
			} else if(property.L("TransferOwnership")) {
				if(property.J()) {
					if(!transferOwnership) {
						return "False";
					}
					return "True";
				}
				transferOwnership = property.A();
			} else if(property.L("UseDomainAdminAccess")) {
				if(property.J()) {
					if(!useDomainAdminAccess) {
						return "False";
					}
					return "True";
				}
				useDomainAdminAccess = property.A();
			} else if(property.L("IncludeAllFields")) {
				if(property.J()) {
					if(!requestedFields.HQ("*")) {
						return "False";
					}
					return "True";
				}
				if(property.A())
				{ requestedFields.u("*"); } else
				{ requestedFields.u("default"); }
			} else if(property.L("RequestedFields")) {
				if(property.J()) {
					return requestedFields.i();
				}
				requestedFields.u(property.q());
			} else if(property.L("RevisionId")) {
				if(property.J()) {
					return revisionId.i();
				}
				revisionId.u(property.q());
			} else if(oauth != null && oauth.IsOAuthProperty(property)) {
				return oauth.GetOAuthProperty(property);
			} else if(property.L("LogLevel")) {
				if(property.J()) {
					return base.HandleProperty(property);
				}
				oauth.GetOAuthProperty(property);
				return base.HandleProperty(property);
			} else {
				return base.HandleProperty(property);
			}
			// Every assignment branch ends here and returns an empty string.
			return "";
		}

		/// <summary>
		/// The argument is kept in queryArguments rather than sent now; MergeQueryArguments adds it
		/// to every later request.
		/// </summary>
		public void AddQueryArgument(string name, string value)
		{
			X(queryArguments, name, value, false);
		}

		/// <summary>
		/// Sends method code 2 to /drive/v3/files/{id}/copy with a JSON body of the new name, any
		/// parents from the comma-separated parentIds, and clientModifiedTime if present, then
		/// returns the new file's id from /json/id.
		/// </summary>
		public string CopyFile(string resourceId, string newName, string parentIds)
		{
			e(resourceId, "Must specify a resource Id when calling this method.", true);
			this.AL(newName, "Must specify a new name when calling this method.");
			TextBuffer path = new TextBuffer();
			StringList parents = new StringList();
			path.u("/drive/v3/files");
			path.C('/');
			path.HC(resourceId);
			path.H("/copy");
			q(parentIds, ",", parents);
			this.Ag("supportsAllDrives", "true");
			BeginOutputObject();
			base.outputWriter.SC();
			WriteStringPair("name", newName);
			this.WriteArrayIfAny("parents", parents, 2);
			WriteFieldIfPresent("modifiedTime", clientModifiedTime.i(), 2);
			base.outputWriter.Se();
			X(path.i(), 2, base.outputWriter.L());
			base.SetContent("/json/id");
			return GetText();
		}

		/// <summary>
		/// Creates a folder by sending method code 2 to /drive/v3/files with the folder MIME type;
		/// returns the new id read from /json/id.
		/// </summary>
		public string CreateFolder(string name, string parentIds)
		{
			this.AL(name, "Must specify a name when calling this method.");
			StringList parents = new StringList();
			q(parentIds, ",", parents);
			this.Ag("supportsAllDrives", "true");
			BeginOutputObject();
			base.outputWriter.SC();
			WriteStringPair("kind", "drive#file");
			WriteStringPair("name", name);
			WriteStringPair("mimeType", "application/vnd.google-apps.folder");
			this.WriteArrayIfAny("parents", parents, 2);
			WriteFieldIfPresent("createdTime", clientCreatedTime.i(), 2);
			WriteFieldIfPresent("modifiedTime", clientModifiedTime.i(), 2);
			// With includeFolderProperties set, description, starred and the times are copied from
			// resources[0]; a non-empty clientCreatedTime or clientModifiedTime replaces the
			// source's value with an empty one.
			if(includeFolderProperties && resources.Count > 0) {
				DriveItem source = (DriveItem)resources[0];
				WriteFieldIfPresent("createdTime", clientCreatedTime.u() > 0 ? "" : source.i(), 2);
				WriteFieldIfPresent("description", source.B(), 2);
				WriteFieldIfPresent("modifiedTime", clientModifiedTime.u() > 0 ? "" : source.y(), 2);
				WriteFieldIfPresent("starred", source.PB() ? "true" : "", 4);
			}
			base.outputWriter.Se();
			X("/drive/v3/files", 2, base.outputWriter.L());
			base.SetContent("/json/id");
			return GetText();
		}

		/// <summary>
		/// Uses method code 6; when revisionId is set, the path targets that revision of the file
		/// instead of the file.
		/// </summary>
		public void DeleteFile(string resourceId)
		{
			e(resourceId, "Must specify a resource Id when calling this method.", true);
			TextBuffer path = new TextBuffer();
			path.u("/drive/v3/files");
			path.C('/');
			path.HC(resourceId);
			this.Ag("supportsAllDrives", "true");
			if(revisionId.u() > 0) {
				path.H("/revisions/");
				path.HC(revisionId.i());
			}
			X(path.i(), 6, "");
		}

		/// <summary>
		/// First fetches only mimeType and size, then refuses folders with ArchiveException 607. An
		/// empty exportMimeType is derived by ResolveExportFormat: native document types give an
		/// export type and extension, and other types leave an empty type, which selects
		/// DownloadMedia.
		/// </summary>
		public void DownloadFile(string resourceId, string exportMimeType)
		{
			e(resourceId, "Must specify a resource Id when calling this method.", true);
			DriveItem item = new DriveItem();
			FetchMetadata(resourceId, "mimeType,size", item);
			if(item.PD() == 1) {
				throw new ArchiveException(607, "The specified resource is a folder and cannot be downloaded.");
			}
			TextBuffer mimeType = new TextBuffer();
			TextBuffer extension = new TextBuffer();
			mimeType.u(exportMimeType);
			if(mimeType.u() == 0) {
				mimeType.u(item.W());
				ResolveExportFormat(mimeType, extension);
			}
			if(mimeType.u() > 0) {
				// The extension is empty when the caller passed exportMimeType, so only derived
				// exports can change the local name; for example, with docsExportFormat docx, a
				// local name report becomes report.docx.
				if(dcw.n() > 0 && extension.u() > 0) {
					TextBuffer currentName = new TextBuffer();
					TextBuffer lowerExtension = new TextBuffer();
					currentName.u(dcw.s());
					lowerExtension.Hn(extension);
					currentName.v();
					lowerExtension.v();
					if(!currentName.Hl(lowerExtension.i())) {
						dcw.W(extension.i());
						TY(dcw);
					}
				}
				ExportFile(resourceId, mimeType.i());
			} else
			{ DownloadMedia(resourceId, item.Pi()); }
		}

		public void ListFiles()
		{
			ListItems(false);
		}

		/// <summary>
		/// Only searches the cached resources list, with no request; a missing id throws
		/// ArchiveException 604 and a found item goes to UploadResource as an update with no name
		/// or MIME type.
		/// </summary>
		public void GetFileById(string resourceId)
		{
			e(resourceId, "Must specify a resource Id when calling this method.", true);
			DriveItem item = SetContent(resourceId);
			if(item == null) {
				// The message is assembled in pieces and reads: Could not find an item in the
				// Resources collection property with the specified resource Id.
				TextBuffer message = new TextBuffer();
				message.u("Could not find an item in the Resource");
				message.H("s collection property");
				message.H(" with the specified resource Id.");
				throw new ArchiveException(604, message.i());
			}
			UploadResource("", "", item, true);
		}

		/// <summary>
		/// resources[0], when present, supplies the metadata template, and after the upload the id
		/// read from /json/id is passed to that item's F method as well as returned.
		/// </summary>
		public string UploadFile(string fileName, string mimeType)
		{
			this.AL(fileName, "Must specify a file name to use as the new resource name when calling this method.");
			DriveItem source = resources.Count > 0 ? (DriveItem)resources[0] : null;
			UploadResource(fileName, mimeType, source, false);
			base.SetContent("/json/id");
			if(source != null) {
				source.F(GetText());
			}
			return GetText();
		}

		/// <summary>
		/// Each caller passes its built-in field list, which is used only while requestedFields is
		/// "default"; otherwise requestedFields is sent as the fields value.
		/// </summary>
		private void SetFields(string defaultFields)
		{
			if(requestedFields.HQ("default"))
			{ this.Ag("fields", defaultFields); } else
			{ this.AC("fields", requestedFields.i()); }
		}

		/// <summary>
		/// Writes the JSON metadata body. copyRequiresWriterPermission is left out when item.PD()
		/// is 1, the value DownloadFile treats as a folder; parents and createdTime are written
		/// only for new files, and trashed only for updates.
		/// </summary>
		private void WriteMetadata(string name, string mimeType, DriveItem item, bool isUpdate)
		{
			BeginOutputObject();
			base.outputWriter.SC();
			WriteStringPair("kind", "drive#file");
			WriteStringPair("name", name);
			WriteFieldIfPresent("mimeType", mimeType, 2);
			if(item != null) {
				if(item.PD() != 1) {
					WriteBool("copyRequiresWriterPermission", item.P());
				}
				WriteFieldIfPresent("description", item.B(), 2);
				// A non-empty clientModifiedTime suppresses the item's time here, and the client
				// value is then written after the item fields.
				WriteFieldIfPresent("modifiedTime", clientModifiedTime.u() > 0 ? "" : item.y(), 2);
				WriteBool("starred", item.PB());
				if(!isUpdate) {
					StringList parents = new StringList();
					WriteFieldIfPresent("createdTime", clientCreatedTime.u() > 0 ? "" : item.i(), 2);
					q(item.PP(), ",", parents);
					this.WriteArrayIfAny("parents", parents, 2);
				}
				if(isUpdate) {
					WriteBool("trashed", item.PE());
				}
			}
			if(!isUpdate) {
				WriteFieldIfPresent("createdTime", clientCreatedTime.i(), 2);
			}
			WriteFieldIfPresent("modifiedTime", clientModifiedTime.i(), 2);
			base.outputWriter.Se();
		}

		/// <summary>
		/// Downloads raw content with alt=media. When base.Y is positive, a Range header starting
		/// at base.Y is added after the existing headers, with a line break inserted if they lack a
		/// trailing one; for example, 1024 gives Range: bytes=1024-.
		/// </summary>
		private void DownloadMedia(string resourceId, long size)
		{
			TextBuffer path = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			try {
				path.u("/drive/v3/files");
				path.C('/');
				path.HC(resourceId);
				this.Ag("alt", "media");
				this.Ag("supportsAllDrives", "true");
				Ol(true);
				savedHeaders.u(GetOtherHeaders());
				if(revisionId.u() > 0) {
					path.H("/revisions/");
					path.HC(revisionId.i());
				} if(base.Y > 0L) {
					headers.u(GetOtherHeaders());
					savedHeaders.u(GetOtherHeaders());
					if(headers.u() > 0 && !headers.Hl("\r\n")) {
						headers.H("\r\n");
					}
					headers.H("Range: bytes=");
					headers.i(base.Y);
					headers.H("-\r\n");
					SetOtherHeaders(headers.i());
				}
				C(true, size);
				s(path.i(), 1, "", false);
			} finally {
				SetOtherHeaders(savedHeaders.i());
				this.xv();
			}
			D(contentBuffer, true);
		}

		/// <summary>
		/// Makes two requests to /files/{id}/export: the first uses method code 3 with
		/// keepRequestOpen set, so FinishRequest does not close it, and its Content-Length response
		/// header is passed to C before the second request with method code 1.
		/// </summary>
		private void ExportFile(string resourceId, string mimeType)
		{
			this.xu();
			TextBuffer path = new TextBuffer();
			try {
				path.u("/drive/v3/files");
				path.C('/');
				path.HC(resourceId);
				path.H("/export");
				this.Ag("mimeType", mimeType);
				this.Ag("supportsAllDrives", "true");
				B("Range", "bytes=0-");
				B("Accept-Encoding", "identity");
				this.keepRequestOpen = true;
				s(path.i(), 3, "", false);
				this.keepRequestOpen = false;
				C(false, this.i(Oa("Content-Length")));
				s(path.i(), 1, "", false);
			} finally {
				this.keepRequestOpen = false;
				this.xv();
			} if(dcw.n() == 0 && ddc == null) {
				this.OF(contentBuffer);
			}
		}

		/// <summary>
		/// Returns the first item in resources whose C() value matches resourceId by v(), or null
		/// when none matches; there is no request.
		/// </summary>
		protected internal DriveItem SetContent(string resourceId)
		{
			for(int index = 0; index < resources.Count; index++) {
				DriveItem item = (DriveItem)resources[index];
				if(v(resourceId, item.C()) == 0) {
					return item;
				}
			}
			return null;
		}
		/// <summary>
		/// Scope 3 maps to allDrives, 2 to drive, 1 to domain, and 0 or any other value to user.
		/// </summary>
		private void GetCorpora(int scope, TextBuffer corpora)
		{
			switch(scope) {
				case 3:
					corpora.u("allDrives");
					break;
				case 2:
					corpora.u("drive");
					break;
				case 1:
					corpora.u("domain");
					break;
				default:
					corpora.u("user");
					break;
			}
		}

		/// <summary>
		/// The result starts as the item's name; for a native type with an export format, the
		/// export extension is appended when the name does not already end with it. For example, a
		/// spreadsheet named Budget with xlsx gives Budget.xlsx, while non-native types keep the
		/// name because ResolveExportFormat clears the MIME type.
		/// </summary>
		private void GetNormalizedFileName(DriveItem item, TextBuffer fileName)
		{
			TextBuffer mimeType = new TextBuffer();
			TextBuffer extension = new TextBuffer();
			fileName.u(item.PK());
			mimeType.u(item.W());
			if(fileName.u() > 0 && mimeType.u() > 0) {
				ResolveExportFormat(mimeType, extension);
				if(mimeType.u() > 0 && extension.u() > 0) {
					TextBuffer lowerName = new TextBuffer();
					TextBuffer lowerExtension = new TextBuffer();
					lowerName.Hn(fileName);
					lowerExtension.Hn(extension);
					lowerName.v();
					lowerExtension.v();
					if(!lowerName.Hl(lowerExtension.i())) {
						fileName.H(extension.i());
					}
				}
			}
		}

		/// <summary>
		/// ddl is set only while FetchMetadata runs; SendRequest's finally block calls xW only when
		/// ddl is false, and the finally here clears ddl even on failure.
		/// </summary>
		protected internal void UpdateFile(string resourceId, string fields, DriveItem item)
		{
			try {
				ddl = true;
				this.xW();
				FetchMetadata(resourceId, fields, item);
			} finally {
				ddl = false;
			}
		}

		/// <summary>
		/// With revisionId set, the request targets the revision path, omits supportsAllDrives and
		/// reads the response in revision form; otherwise it reads a file item.
		/// </summary>
		private void FetchMetadata(string resourceId, string fields, DriveItem item)
		{
			TextBuffer path = new TextBuffer();
			path.u("/drive/v3/files");
			path.C('/');
			path.HC(resourceId);
			this.AC("fields", fields);
			if(revisionId.u() > 0) {
				path.H("/revisions/");
				path.HC(revisionId.i());
			} else {
				this.Ag("supportsAllDrives", "true");
			} X(path.i(), 1, "");
			if(revisionId.u() > 0) {
				ReadRevision("/json", item);
			} else
			{ this.ReadItem("/json", item); }
		}

		/// <summary>
		/// A non-empty sharedDriveId is checked before any request when scope is 2. The q filter
		/// added for a mode reaches the URL through MergeQueryArguments, combined with any user q
		/// arguments.
		/// </summary>
		private void ListItems(bool nextPage)
		{
			if(this.listResourcesScope == 2 && sharedDriveId.u() == 0) {
				throw new ArchiveException(604, "SharedDrive must be set to a valid shared drive Id when ListResourcesScope is set to 2.");
			}
			TextBuffer corpora = new TextBuffer();
			this.Ag("supportsAllDrives", "true");
			GetCorpora(this.listResourcesScope, corpora);
			this.Ag("corpora", corpora.i());
			SetFields("files(copyRequiresWriterPermission,createdTime,description,fullFileExtension,iconLink,id,md5Checksum,mimeType,modifiedTime,name,originalFilename,owners(displayName,emailAddress),parents,driveId,resourceKey,size,starred,trashed,viewedByMe,webViewLink),nextPageToken,incompleteSearch");
			this.AC("pageToken", nextPage ? this.nextPageToken.i() : this.pageToken.i());
			s(maxResults != -1, "pageSize", maxResults);
			// includeItemsFromAllDrives is sent for scopes 2 and 3 whatever the setting, and for
			// lower scopes only when the setting is true.
			D(this.listResourcesScope >= 2 || includeItemsFromAllDrives, "includeItemsFromAllDrives", "true");
			D(this.listResourcesScope == 2, "driveId", sharedDriveId.i());
			if(listResourcesMode == 1) {
				X(ddk, "q", "mimeType != 'application/vnd.google-apps.folder'", true);
			} else if(listResourcesMode == 2) {
				X(ddk, "q", "mimeType = 'application/vnd.google-apps.folder'", true);
			}
			X("/drive/v3/files", 1, "");
			// The target list is cleared unless base.p holds and a continuation token was sent, so
			// with base.p set, successive pages add to the list already filled.
			if(nextPage && (!base.p || this.nextPageToken.u() == 0)) {
				pagedResources.Clear();
			} else if(!base.p || this.pageToken.u() == 0) {
				resources.Clear();
			} ReadFiles(nextPage);
			if(nextPage) {
				// An empty token is stored when the response has no nextPageToken, marking the
				// last page.
				SetNextPageToken(this.PathExists("/json/nextPageToken") ? GetText() : "");
			} else {
				SetPageToken(this.PathExists("/json/nextPageToken") ? GetText() : "");
			} searchIncomplete = this.PathExists("/json/incompleteSearch") && IsTrueLiteral();
		}

		/// <summary>
		/// Revision responses carry a smaller field set; 2 is passed to item.Pa, where ReadItem
		/// passes 1 for folders and 0 otherwise.
		/// </summary>
		private void ReadRevision(string path, DriveItem item)
		{
			item.Pa(2);
			if(HasCombinedPath(path, "/id")) {
				item.F(GetText());
			} if(HasCombinedPath(path, "/mimeType")) {
				item.W(GetText());
			} if(HasCombinedPath(path, "/modifiedTime")) {
				item.y(GetText());
			} if(HasCombinedPath(path, "/originalFilename")) {
				item.PP(GetText());
			} if(HasCombinedPath(path, "/md5Checksum")) {
				item.C(GetText());
			} if(HasCombinedPath(path, "/size")) {
				item.PE(ReadLong());
			}
		}

		/// <summary>
		/// JSON array positions are 1-based, so item n of the files array is read from
		/// /json/files/[n+1]; each item is added to pagedResources or resources and reported to the
		/// observer.
		/// </summary>
		private void ReadFiles(bool nextPage)
		{
			TextBuffer path = new TextBuffer();
			path.u("/json/files");
			base.SetContent(path.i());
			for(int count = base.GetNodeCount(), index = 0; index < count; index++) {
				DriveItem item = new DriveItem();
				path.u("/json/files");
				path.H("/[");
				path.v(index + 1);
				path.C(']');
				this.ReadItem(path.i(), item);
				if(nextPage) {
					pagedResources.Add(item);
				} else {
					resources.Add(item);
				} NotifyFileMetadata(item.C(), item.PK(), item.D(), item.B(), item.PD(), item.Ph(), item.i(), item.y(), item.Pi(), item.PE());
			}
		}

		/// <summary>
		/// Copies only the fields present in the response, so fields left out by a custom
		/// requestedFields keep the item's earlier values.
		/// </summary>
		private void ReadItem(string path, DriveItem item)
		{
			if(HasCombinedPath(path, "/copyRequiresWriterPermission")) {
				item.K(!IsTrueLiteral());
			} if(HasCombinedPath(path, "/createdTime")) {
				item.P(GetText());
			} if(HasCombinedPath(path, "/description")) {
				item.i(GetText());
			} if(HasCombinedPath(path, "/fullFileExtension")) {
				item.B(GetText());
			} if(HasCombinedPath(path, "/iconLink")) {
				item.D(GetText());
			} if(HasCombinedPath(path, "/id")) {
				item.F(GetText());
			} if(HasCombinedPath(path, "/md5Checksum")) {
				item.C(GetText());
			} if(HasCombinedPath(path, "/mimeType")) {
				item.W(GetText());
				// A folder MIME type passes 1 to item.Pa, anything else passes 0.
				item.Pa(v(item.W(), "application/vnd.google-apps.folder") == 0 ? 1 : 0);
			} if(HasCombinedPath(path, "/modifiedTime")) {
				item.y(GetText());
			} if(HasCombinedPath(path, "/name")) {
				item.PK(GetText());
			} if(HasCombinedPath(path, "/originalFilename")) {
				item.PP(GetText());
			} if(HasCombinedPath(path, "/owners/[1]/displayName")) {
				item.PM(GetText());
			} if(HasCombinedPath(path, "/owners/[1]/emailAddress")) {
				item.Pi(GetText());
			} if(HasCombinedPath(path, "/parents")) {
				TextBuffer parentsPath = new TextBuffer();
				parentsPath.u(path);
				parentsPath.H("/parents");
				StringList parents = new StringList();
				// Parent ids are read by 1-based position and joined with commas, the same form q
				// splits when WriteMetadata writes parents back.
				for(int count = base.GetNodeCount(), index = 1; index <= count; index++) {
					AppendIndex(parentsPath.i(), index);
					parents.X(GetText());
				}
				t(parents, ",", parentsPath);
				item.PB(parentsPath.i());
			} if(HasCombinedPath(path, "/driveId")) {
				item.PF(GetText());
			} if(HasCombinedPath(path, "/resourceKey")) {
				item.Ph(GetText());
			} if(HasCombinedPath(path, "/size")) {
				item.PE(ReadLong());
			} if(HasCombinedPath(path, "/starred")) {
				item.PD(IsTrueLiteral());
			} if(HasCombinedPath(path, "/trashed")) {
				item.PV(IsTrueLiteral());
			} if(HasCombinedPath(path, "/viewedByMe")) {
				item.PC(IsTrueLiteral());
			} if(HasCombinedPath(path, "/webViewLink")) {
				item.Pl(GetText());
			}
		}

		/// <summary>
		/// Returns 0 only for a status line containing 308 with a Range header that has a dash
		/// after its first character; base.Y then becomes the number after the dash plus one. For
		/// Range bytes=0-524287, base.Y becomes 524288; any other response returns 600.
		/// </summary>
		private int ParseResumeOffset()
		{
			TextBuffer range = new TextBuffer();
			TextBuffer status = new TextBuffer();
			status.u(GetStatusLine());
			if(status.Hb("308") > 0) {
				range.u(Oa("Range"));
				if(range.u() > 0) {
					int dash = range.Hb("-");
					if(dash > 0) {
						range.z(dash + 1);
						base.Y = range.H() + 1L;
						return 0;
					}
				}
			} return 600;
		}

		/// <summary>
		/// Opens a resumable session: method code 2 for a new file, 7 when resourceId is given.
		/// X-Upload-Content-Length is added only when dda holds and X-Upload-Content-Type only for
		/// a non-empty MIME type; the metadata body already written is sent, and the saved headers
		/// are restored.
		/// </summary>
		private void CreateUploadSession(long length, string mimeType, string resourceId)
		{
			TextBuffer path = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			savedHeaders.u(GetOtherHeaders());
			headers.u(GetOtherHeaders());
			if(headers.u() > 0 && !headers.Hl("\r\n")) {
				headers.H("\r\n");
			} if(dda) {
				headers.H("X-Upload-Content-Length");
				headers.H(": ");
				headers.i(length);
				headers.H("\r\n");
			} if(P(mimeType) != 0) {
				headers.H("X-Upload-Content-Type");
				headers.H(": ");
				headers.H(mimeType);
				headers.H("\r\n");
			} path.u("/upload/drive/v3/files");
			if(P(resourceId) > 0) {
				path.C('/');
				path.HC(resourceId);
			}
			this.Ag("supportsAllDrives", "true");
			this.Ag("uploadType", "resumable");
			SetOtherHeaders(headers.i());
			try {
				s(path.i(), P(resourceId) == 0 ? 2 : 7, base.outputWriter.L(), false);
			} finally {
				SetOtherHeaders(savedHeaders.i());
			}
			resumeUrl.u(Oa("Location"));
			// A response without a Location header leaves no address to send content to, so it
			// throws ArchiveException 600.
			if(resumeUrl.u() == 0) {
				throw new ArchiveException(600, "Failed to create upload session.");
			}
		}

		/// <summary>
		/// Handles new uploads and updates of a cached item. Resuming, when dda holds and base.Y is
		/// positive, needs a resumeUrl from an earlier session, or ArchiveException 609 is thrown
		/// before anything is sent.
		/// </summary>
		private void UploadResource(string name, string mimeType, DriveItem item, bool isUpdate)
		{
			if(dda && base.Y > 0L && resumeUrl.u() == 0) {
				throw new ArchiveException(609, "ResumeURL must be set before attempting to resume an upload.");
			}
			xG();
			TextBuffer tempFile = new TextBuffer();
			bool usesTempFile = false;
			long length = this.Ov(contentBuffer);
			if(length > 0L || dde != null) {
				if(t()) {
					OD(tempFile);
					H(tempFile.i(), true, contentBuffer, dde);
					usesTempFile = true;
					length = OS(tempFile.i());
				}
			}
			TextBuffer savedContentType = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			int savedMode = GetFollowRedirects();
			try {
				savedContentType.u(this.GetContentType());
				savedHeaders.u(GetOtherHeaders());
				this.xW();
				ddl = true;
				if(isUpdate) {
					// An update with no content omits mimeType, so only metadata changes.
					WriteMetadata(item.PK(), length > 0L ? item.W() : "", item, true);
				} else {
					WriteMetadata(name, mimeType, item, false);
				} if(length == 0L) {
					TextBuffer path = new TextBuffer();
					path.u("/drive/v3/files");
					if(isUpdate) {
						path.C('/');
						path.HC(item.C());
						if(revisionId.u() > 0) {
							path.H("/revisions/");
							path.HC(revisionId.i());
						}
					} else {
						Oe(0L);
					}
					this.Ag("supportsAllDrives", "true");
					X(path.i(), isUpdate ? 7 : 2, base.outputWriter.L());
					return;
				} if(!dda || base.Y <= 0L) {
					CreateUploadSession(length, mimeType, isUpdate ? item.C() : "");
				} SetContentType(mimeType);
				// When dda holds, content goes through m with redirects turned off; otherwise
				// UploadContent sends it as one request.
				if(dda) {
					SetFollowRedirects(0);
					m(length, contentBuffer, tempFile.i());
					return;
				}
				UploadContent(length, tempFile.i());
			} finally {
				if(usesTempFile) {
					this.OO(tempFile.i());
				} SetContentType(savedContentType.i());
				SetOtherHeaders(savedHeaders.i());
				SetFollowRedirects(savedMode);
				ddl = false;
				FinishRequest();
			}
		}

		/// <summary>
		/// Maps native document MIME types to an export MIME type and file extension using the
		/// format settings. A leading dot is dropped, so .pdf acts as pdf; a value with a comma
		/// takes its MIME type from the text after the comma; an unknown name throws
		/// ArchiveException 202.
		/// </summary>
		private void ResolveExportFormat(TextBuffer mimeType, TextBuffer extension)
		{
			TextBuffer format = new TextBuffer();
			if(mimeType.HQ("application/vnd.google-apps.document")) {
				format.u(docsExportFormat.i());
				if(format.HE('.') == 0) {
					format.z(1);
				} int comma;
				if((comma = format.HE(',')) != -1) {
					mimeType.u(format.Hu(comma + 1));
					format.y(0, comma);
				} else if(W(format.i(), "docx") == 0) {
					mimeType.u("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
				} else if(W(format.i(), "epub") == 0) {
					mimeType.u("application/epub+zip");
				} else if(W(format.i(), "htm") == 0 || W(format.i(), "html") == 0) {
					mimeType.u("text/html");
				} else if(W(format.i(), "odt") == 0) {
					mimeType.u("application/vnd.oasis.opendocument.text");
				} else if(W(format.i(), "pdf") == 0) {
					mimeType.u("application/pdf");
				} else if(W(format.i(), "rtf") == 0) {
					mimeType.u("application/rtf");
				} else if(W(format.i(), "txt") == 0) {
					mimeType.u("text/plain");
				} else if(W(format.i(), "zip") == 0) {
					mimeType.u("application/zip");
				} else {
					throw new ArchiveException(202, "Invalid value set for DocsExportFormat setting.");
				}
			} else if(mimeType.HQ("application/vnd.google-apps.drawing")) {
				format.u(drawingsExportFormat.i());
				if(format.HE('.') == 0) {
					format.z(1);
				} int comma;
				if((comma = format.HE(',')) != -1) {
					mimeType.u(format.Hu(comma + 1));
					format.y(0, comma);
				} else if(W(format.i(), "jpg") == 0 || W(format.i(), "jpeg") == 0) {
					mimeType.u("image/jpeg");
				} else if(W(format.i(), "pdf") == 0) {
					mimeType.u("application/pdf");
				} else if(W(format.i(), "png") == 0) {
					mimeType.u("image/png");
				} else if(W(format.i(), "svg") == 0) {
					mimeType.u("image/svg+xml");
				} else {
					throw new ArchiveException(202, "Invalid value set for DrawingsExportFormat setting.");
				}
			} else if(mimeType.HQ("application/vnd.google-apps.form")) {
				mimeType.u("application/zip");
				format.u("zip");
			} else if(mimeType.HQ("application/vnd.google-apps.script")) {
				mimeType.u("application/vnd.google-apps.script+json");
				format.u("json");
			} else if(mimeType.HQ("application/vnd.google-apps.spreadsheet")) {
				format.u(sheetsExportFormat.i());
				if(format.HE('.') == 0) {
					format.z(1);
				} int comma;
				if((comma = format.HE(',')) != -1) {
					mimeType.u(format.Hu(comma + 1));
					format.y(0, comma);
				} else if(W(format.i(), "csv") == 0) {
					mimeType.u("text/csv");
				} else if(W(format.i(), "ods") == 0) {
					mimeType.u("application/vnd.oasis.opendocument.spreadsheet");
				} else if(W(format.i(), "pdf") == 0) {
					mimeType.u("application/pdf");
				} else if(W(format.i(), "tsv") == 0) {
					mimeType.u("text/tab-separated-values");
				} else if(W(format.i(), "xlsx") == 0) {
					mimeType.u("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
				} else if(W(format.i(), "zip") == 0) {
					mimeType.u("application/zip");
				} else {
					throw new ArchiveException(202, "Invalid value set for SheetsExportFormat setting.");
				}
			} else if(mimeType.HQ("application/vnd.google-apps.presentation")) {
				format.u(this.slidesExportFormat.i());
				if(format.HE('.') == 0) {
					format.z(1);
				} int comma;
				if((comma = format.HE(',')) != -1) {
					mimeType.u(format.Hu(comma + 1));
					format.y(0, comma);
				} else if(W(format.i(), "odp") == 0) {
					mimeType.u("application/vnd.oasis.opendocument.presentation");
				} else if(W(format.i(), "pdf") == 0) {
					mimeType.u("application/pdf");
				} else if(W(format.i(), "pptx") == 0) {
					mimeType.u("application/vnd.openxmlformats-officedocument.presentationml.presentation");
				} else if(W(format.i(), "txt") == 0) {
					mimeType.u("text/plain");
				} else {
					throw new ArchiveException(202, "Invalid value set for SlidesExportFormat setting.");
				}
			} else {
				// Any other MIME type clears both outputs, which callers read as a file to
				// download unchanged.
				mimeType.B();
				extension.B();
			} if(format.u() > 0) {
				extension.u(".");
				extension.H(format.i());
			}
		}

		/// <summary>
		/// Sends all content in one request to resumeUrl with a Content-Range covering every byte;
		/// for a length of 1000 the header is bytes 0-999/1000. When the content comes from the
		/// buffer and the buffer is empty, nothing is sent.
		/// </summary>
		private void UploadContent(long length, string tempFile)
		{
			SetContentRangeHeaders(length, 0L, length - 1L, length);
			bool fromBuffer = Oy(tempFile);
			if(fromBuffer && contentBuffer.y() == 0) {
				return;
			}
			try {
				Oe(length);
				// Set just before sending so BuildUrl uses resumeUrl as the full address.
				useRawUrl = true;
				if(fromBuffer) {
					SendRequest(resumeUrl.i(), 5, contentBuffer.e(), contentBuffer.y(), true);
				} else {
					X(resumeUrl.i(), 5, "");
				}
			} finally {
				xe();
			}
		}

		/// <summary>
		/// Sends one chunk to resumeUrl with a Content-Range starting at base.Y; for a 256-byte
		/// chunk at base.Y 512 with total 2048, the range is bytes 512-767/2048.
		/// </summary>
		protected internal override void UploadChunk(BufferState chunk, long total)
		{
			useRawUrl = true;
			SetContentRangeHeaders(chunk.y(), base.Y, base.Y + chunk.y() - 1L, total);
			try {
				SendRequest(resumeUrl.i(), 5, chunk.e(), chunk.y(), true);
				base.Y = total;
			} catch(ArchiveException) {
				useRawUrl = false;
				if(ParseResumeOffset() > 0) {
					throw;
				}
			}
		}

		/// <summary>
		/// Replaces the other headers with exactly Content-Length and Content-Range.
		/// </summary>
		private void SetContentRangeHeaders(long length, long first, long last, long total)
		{
			TextBuffer headers = new TextBuffer();
			headers.u("Content-Length: ");
			headers.i(length);
			headers.H("\r\nContent-Range: bytes ");
			headers.i(first);
			headers.C('-');
			headers.i(last);
			headers.C('/');
			headers.i(total);
			headers.H("\r\n");
			SetOtherHeaders(headers.i());
		}

		/// <summary>
		/// Gathers every q parameter into one filter, scanning backwards so RemoveAt does not shift
		/// entries still to be checked. Each user q argument is then joined in with and; for
		/// example, a folder filter and a user name filter become ((mimeType = '...')) and (name
		/// contains 'r').
		/// </summary>
		private void MergeQueryArguments()
		{
			TextBuffer filter = new TextBuffer();
			for(int index = ddk.Count - 1; index >= 0; index--) {
				QueryParameter2 parameter = (QueryParameter2)ddk[index];
				if(v(parameter.H(), "q") == 0) {
					if(filter.u() > 0) {
						filter.H(" and ");
					}
					filter.C('(');
					filter.H(parameter.L());
					filter.C(')');
					ddk.RemoveAt(index);
				}
			}
			int filterIndex = -1;
			if(filter.u() > 0) {
				filterIndex = ddk.Count;
				this.Ag("q", filter.i());
			}
			for(int index = 0; index < queryArguments.Count; index++) {
				QueryParameter2 argument = (QueryParameter2)queryArguments[index];
				if(v(argument.H(), "q") == 0) {
					// A user q argument that is empty is skipped once a filter exists; if no
					// filter exists yet, the first user q becomes the filter and later ones are
					// joined into it.
					if(filterIndex >= 0) {
						if(P(argument.L()) <= 0) {
							continue;
						}
						QueryParameter2 existing = (QueryParameter2)ddk[filterIndex];
						TextBuffer combined = new TextBuffer();
						combined.C('(');
						combined.H(existing.L());
						combined.H(") and (");
						combined.H(argument.L());
						combined.C(')');
						existing.u(combined.i());
						continue;
					} else {
						filterIndex = ddk.Count;
					}
				}
				this.Ag(argument.H(), argument.L());
			}
		}

		/// <summary>
		/// Builds the full request address: hostUrl with its trailing slash removed plus the path,
		/// or the path alone when useRawUrl is set. Any query string in the path is taken off and
		/// re-added as parameters, so every parameter appears once after a ? and the rest after
		/// &amp;.
		/// </summary>
		private void BuildUrl(string path, TextBuffer url)
		{
			if(!useRawUrl)
			{ url.u(this.hostUrl.i());
			if(url.Hl("/"))
			{
				url.y(0, url.u() - 1);
			}
			}
			else
			{
				url.B();
			}
			url.H(path);
			url.J();
			this.MergeQueryArguments();
			int question = url.HE('?');
			if(question > -1) {
				StringList pairs = new StringList();
				q(url.Hu(question + 1), "&", pairs);
				url.y(0, question);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for(int index = 0; index < pairs.K(); index++) {
					name.u(pairs.W(index));
					int equals = name.HE('=');
					// A pair without =, or with = as its last character, gets an empty value; a
					// pair starting with = is dropped.
					if(equals < 0 || equals >= name.u()-1) {
						value.B();
					} else if(equals > 0) {
						value.u(name.Hu(equals + 1));
						name.y(0, equals);
					} else {
						continue;
					}
					this.Ag(name.i(), value.i());
				}
			}
			for(int index = 0; index < ddk.Count; index++) {
				QueryParameter2 parameter = (QueryParameter2)ddk[index];
				url.C(index > 0 ? '&' : '?');
				url.HC(parameter.H());
				url.C('=');
				url.HC(parameter.L());
			}
		}

		/// <summary>
		/// A negative length means the whole data array. With an OAuth access token and nothing in
		/// rootUrl, the token is refreshed first if automatic refresh is on, then passed to the
		/// base as the authorization.
		/// </summary>
		protected internal override void SendRequest(string url, int method, byte[] data, int length, bool flag)
		{
			if(length < 0) {
				length = data.Length;
			}
			if(this.oauth.HasAccessToken() && this.rootUrl.u() == 0) {
				if(this.oauth.IsAutomaticRefresh())
				{ this.oauth.Authorize(false); }
				base.SetAuthorization(this.oauth.GetAccessToken());
			} TextBuffer fullUrl = new TextBuffer();
			try {
				BuildUrl(url, fullUrl);
				base.SetUrl(fullUrl.i());
				SetPostDataRange(data, 0, length);
				s(method, flag);
			} finally {
				if(!ddl) {
					this.xW();
				} xy();
				FinishRequest();
			}
		}

		/// <summary>
		/// Does nothing while keepRequestOpen holds; otherwise clears useRawUrl and finishes the
		/// base request.
		/// </summary>
		protected internal override void FinishRequest()
		{
			if(!this.keepRequestOpen)
			{
				useRawUrl = false;
				base.FinishRequest();
			}
		}

		/// <summary>
		/// Always throws. The message comes from /json/error/message, or a fixed text when parsing
		/// fails; messages containing Invalid Credentials or Login Required throw ArchiveException
		/// 603, and all others throw 600.
		/// </summary>
		protected internal override void HandleError(TextBuffer response)
		{
			TextBuffer message = new TextBuffer();
			BeginInputObject();
			try {
				inputBuffer.u(response.i());
				inputBuffer.SL();
				inputBuffer.uT("/json/error/message");
				message.u(inputBuffer.A());
			} catch(Exception) {
				message.u("Unable to parse the response error from the received data.");
			} if(message.Ho("Invalid Credentials") || message.Ho("Login Required")) {
				throw new ArchiveException(603, message.i());
			}
			throw new ArchiveException(600, message.i());
		}

		/// <summary>
		/// This and the other Notify methods pass their arguments straight to the owner's observer
		/// and do nothing when the owner has none.
		/// </summary>
		public void NotifyTransfer(string resourceId, string name, bool flag, string detail, int code)
		{
			if(observer != null) {
				observer.NotifyTransfer(resourceId, name, flag, detail, code);
			}
		}

		public override void NotifyStatus(int code, int value, bool[] flags)
		{
			if(observer != null) {
				observer.NotifyStatus(code, value, flags);
			}
		}

		public void NotifyRequest(string url, int method, int code, string headers, string body, bool flag)
		{
			if(observer != null) {
				observer.NotifyRequest(url, method, code, headers, body, flag);
			}
		}

		public void NotifyFileMetadata(string resourceId, string name, string value1, string value2, int kind, string value3, string value4, string value5, long size, bool flag)
		{
			if(observer != null) {
				observer.NotifyFileMetadata(resourceId, name, value1, value2, kind, value3, value4, value5, size, flag);
			}
		}

		public void NotifyResult(string resourceId, string name, string detail, bool flag, int code, int value)
		{
			if(observer != null) {
				observer.NotifyResult(resourceId, name, detail, flag, code, value);
			}
		}
	}
}
