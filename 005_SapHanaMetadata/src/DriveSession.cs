/*
 * Runs a drive session against the Microsoft Graph REST endpoint. It holds the selected drive, the
 * selected resource, the paging links and the upload state, and builds item URLs from them with
 * BuildUrl. Operations write a JSON body into outputWriter and issue requests through inherited
 * helpers; SendRequest, overridden here, adds the endpoint prefix, the query parameters and the
 * authorization. FinishRequest clears the per-request flags, and most operations save the
 * extra-header text first and restore it in a finally block. Listing responses fill driveItems and
 * raise OnItemChanged per entry, and stored next or delta links let the next call continue the
 * same listing.
 */
using System;

namespace SapHana.Metadata
{
	internal class DriveSession : JsonDocumentBase, IResponseSink, IAuthContext, IMetadataSink
	{
		#region Vars
		
		/// <summary>
		/// Kept within 0 to 2 by SetListDrivesScope.
		/// </summary>
		private int listDrivesScope;
		private Boolean listSharedResources;
		/// <summary>
		/// -1 means no $top is added; otherwise 1 to 1000, as SetMaxResults enforces.
		/// </summary>
		private int maxResults;
		private Boolean renameIfExists;
		
		private IResponseSink listener;
		private OAuthSettings oauth;
		
		/// <summary>
		/// Per-request flags. unescapeQuery decodes query pairs in BuildRequestUrl,
		/// omitAuthorization blanks the authorization for one send, and isAbsoluteUrl skips the
		/// endpoint prefix. FinishRequest clears all of them after every SendRequest.
		/// </summary>
		private Boolean unescapeQuery;
		private Boolean omitAuthorization;
		private Boolean isAbsoluteUrl;
		
		/// <summary>
		/// Set when the URL is a server-issued link, so BuildRequestUrl appends no query parameters
		/// to it.
		/// </summary>
		private Boolean isLinkUrl;
		/// <summary>
		/// List type of the previous ListItems call. It is -1 after a reset, so the first listing
		/// always clears driveItems.
		/// </summary>
		private int lastListType;
		
		private ObjectList extraRequests = new ObjectList();
		private ObjectList queryParams = new ObjectList();
		private ObjectList driveItems = new ObjectList();
		
		/// <summary>
		/// Explicit token set by the caller. While this is non-empty, SendRequest does not take a
		/// token from the OAuth settings.
		/// </summary>
		private TextBuffer accessToken = new TextBuffer();
		/// <summary>
		/// Paging links for the listing modes: token and deltaLink for delta (type 0), parentFolder
		/// for children and shared listings (types 1 and 3), and searchNextLink for search (type
		/// 2). ListItems follows a non-empty link instead of building a fresh URL.
		/// </summary>
		private TextBuffer token = new TextBuffer();
		private TextBuffer auxValue1 = new TextBuffer();
		private TextBuffer auxValue2 = new TextBuffer();
		private TextBuffer auxValue3 = new TextBuffer();
		/// <summary>
		/// Location header returned by the last copy; CopyItem fails when the server sends none.
		/// </summary>
		private TextBuffer copyStatusUrl = new TextBuffer();
		private TextBuffer copyToDrive = new TextBuffer();
		private TextBuffer createLinkScope = new TextBuffer();
		private TextBuffer driveId = new TextBuffer();
		private TextBuffer auxValue4 = new TextBuffer();
		private TextBuffer endpoint = new TextBuffer();
		private TextBuffer groupId = new TextBuffer();
		private TextBuffer deltaLink = new TextBuffer();
		private TextBuffer relativePath = new TextBuffer();
		private TextBuffer remoteId = new TextBuffer();
		private TextBuffer remotePath = new TextBuffer();
		private BufferState contentBuffer = new BufferState();
		private TextBuffer parentFolder = new TextBuffer();
		/// <summary>
		/// Upload session URL read from the create-session response. Pieces are sent to it as an
		/// absolute URL without authorization.
		/// </summary>
		private TextBuffer uploadUrl = new TextBuffer();
		private TextBuffer searchNextLink = new TextBuffer();
		private TextBuffer siteId = new TextBuffer();
		private TextBuffer clientCreatedTime = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		private TextBuffer uploadExpDate = new TextBuffer();
		private TextBuffer userId = new TextBuffer();
		private TextBuffer specialFolder = new TextBuffer();
		private TextBuffer conflictBehavior = new TextBuffer();
		#endregion
		
		/// <summary>
		/// An owner that implements IResponseSink receives every forwarded notification, status and
		/// item event; otherwise those events are dropped. The OAuth settings get the authorize and
		/// token URLs here, and ResetState applies them again.
		/// </summary>
		public DriveSession(Object owner, Object config)
		: base(owner, config)
		{
			if(owner is IResponseSink) {
				listener = (IResponseSink)owner;
			}
			
			oauth = new OAuthSettings(null, config, this);
			oauth.ConfigureRequest("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
			
			ResetState();
		}
		
		/// <summary>
		/// Shared by the constructor and Reset, so both start from the same defaults: maxResults
		/// -1, lastListType -1, link scope anonymous, the Graph host as endpoint, JSON content type
		/// and follow-redirect mode 1.
		/// </summary>
		private void ResetState()
		{
			unescapeQuery = false;
			omitAuthorization = false;
			isAbsoluteUrl = false;
			
			isLinkUrl = false;
			lastListType = -1;
			
			listDrivesScope = 0;
			listSharedResources = false;
			maxResults = -1;
			renameIfExists = false;
			
			SetContentType("application/json");
			
			SetFollowRedirects(1);
			
			token.B();
			conflictBehavior.B();
			auxValue1.B();
			auxValue2.u("0.0");
			auxValue3.B();
			copyStatusUrl.B();
			copyToDrive.B();
			createLinkScope.u("anonymous");
			driveId.B();
			extraRequests.Clear();
			auxValue4.B();
			endpoint.u("https://graph.microsoft.com");
			groupId.B();
			ddk.Clear();
			deltaLink.B();
			relativePath.B();
			remoteId.B();
			remotePath.B();
			driveItems.Clear();
			contentBuffer.i();
			parentFolder.B();
			uploadUrl.B();
			searchNextLink.B();
			siteId.B();
			clientCreatedTime.B();
			clientModifiedTime.B();
			uploadExpDate.B();
			accessToken.B();
			
			// Reapplied here so that a Reset also restores the OAuth endpoints.
			oauth.ConfigureRequest("https://login.microsoftonline.com/common/oauth2/v2.0/authorize", "https://login.microsoftonline.com/common/oauth2/v2.0/token", "");
		}
		
		/// <summary>
		/// Keeps a copy in accessToken so that GetAuthorization and the token check in SendRequest
		/// see it, then passes the value to the base.
		/// </summary>
		public override void SetAuthorization(string value)
		{
			accessToken.u(value);
			base.SetAuthorization(value);
		}

		/// <summary>
		/// Returns only the explicitly set token, never one that SendRequest applied from the OAuth
		/// settings.
		/// </summary>
		public override string GetAuthorization()
		{
			return accessToken.i();
		}

		public String GetToken()
		{
			return token.i();
		}
		
		/// <summary>
		/// Token and delta link exclude each other: a non-empty token empties a present delta link
		/// first. SetDeltaLink("") cannot call back here, because its own check needs a non-empty
		/// value, so the pair never recurses.
		/// </summary>
		public void SetToken(String value)
		{
			if(P(value) > 0 && P(GetXPath()) > 0)
			{
				SetDeltaLink("");
			}
			
			token.u(value);
		}
		
		/// <summary>
		/// Returns the link scope; HandleProperty uses it for reads of CreateLinkScope.
		/// </summary>
		public String BeginOutputObject()
		{
			return createLinkScope.i();
		}
		
		/// <summary>
		/// Checks a scratch copy, so a rejected value leaves the stored scope unchanged. A value
		/// that fails both comparisons raises error 202.
		/// </summary>
		public void SetCreateLinkScope(String value)
		{
			TextBuffer scope = new TextBuffer();
			scope.u(value);
			scope.m();
			
			if(!scope.HQ("anonymous") && !scope.HQ("organization"))
			{
				throw new ArchiveException(202, "CreateLinkScope must be set to \"anonymous\" or \"organization\".");
			}
			
			createLinkScope.u(scope.i());
		}
		
		public virtual ObjectList GetExtraRequests()
		{
			return extraRequests;
		}

		/// <summary>
		/// Returns the endpoint; HandleProperty uses it for reads of Endpoint and URL.
		/// </summary>
		public String GetNodeCount()
		{
			return endpoint.i();
		}
		
		/// <summary>
		/// An empty value falls back to the default Graph host. The "/" branch shortens the value
		/// by one character, so BuildRequestUrl does not produce a double slash before "/v1.0".
		/// </summary>
		public void SetEndpoint(String value)
		{
			endpoint.u(value);
			
			endpoint.W();
			
			if(endpoint.u() == 0)
			{
				endpoint.u("https://graph.microsoft.com");
			}
			else if(endpoint.Hl("/"))
			{
				endpoint.y(0, endpoint.u() - 1);
			}
		}
		
		/// <summary>
		/// Returns listDrivesScope; HandleProperty formats it as text for reads of ListDrivesScope.
		/// </summary>
		public int GetText()
		{
			return listDrivesScope;
		}
		
		/// <summary>
		/// Accepts only 0, 1 or 2. Any other value raises 202 and keeps the previous value.
		/// </summary>
		public void SetListDrivesScope(int value)
		{
			if(value < 0 || value > 2)
			{
				throw new ArchiveException(202, "ListDrivesScope must be set to 0, 1, or 2.");
			}
			
			listDrivesScope = value;
		}
		
		/// <summary>
		/// Returns maxResults, which is -1 when no limit is set.
		/// </summary>
		public int BeginInputObject()
		{
			return maxResults;
		}
		
		/// <summary>
		/// -1 turns the $top limit off and 1 to 1000 sets it; values such as 0, -2 or 1001 raise
		/// 202. ListItems adds $top only to fresh URLs, never to followed links.
		/// </summary>
		public void SetMaxResults(int value)
		{
			if(value != -1 && (value < 1 || value > 1000))
			{
				throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
			}
			
			maxResults = value;
		}
		
		public String GetXPath()
		{
			return deltaLink.i();
		}
		
		/// <summary>
		/// Mirrors SetToken. For example, SetDeltaLink(link) with token "abc" calls SetToken(""),
		/// which leaves the delta link alone because its value is empty.
		/// </summary>
		public void SetDeltaLink(String value)
		{
			if(P(value) > 0 && P(GetToken()) > 0)
			{
				SetToken("");
			}
			
			deltaLink.u(value);
		}
		
		public String GetRemoteId()
		{
			return remoteId.i();
		}
		
		public void SetRemoteId(String value)
		{
			remoteId.u(value);
		}
		
		public String GetRemotePath()
		{
			return remotePath.i();
		}
		
		public void SetRemotePath(String value)
		{
			remotePath.u(value);
		}
		
		public Boolean GetRenameIfExists()
		{
			return renameIfExists;
		}
		
		public void SetRenameIfExists(Boolean value)
		{
			renameIfExists = value;
		}
		
		public String GetParentFolder()
		{
			return parentFolder.i();
		}
		
		public void SetParentFolder(String value)
		{
			parentFolder.u(value);
		}
		
		/// <summary>
		/// Returns the live list, which ParseItems fills and FindItem searches, so callers also see
		/// later changes.
		/// </summary>
		public virtual ObjectList GetDriveItems()
		{
			return driveItems;
		}
		
		public void SetSearchNextLink(string value)
		{
			searchNextLink.u(value);
		}
		#region Methods
		
		/// <summary>
		/// Resets the base first, then every setting held here through ResetState.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			
			ResetState();
		}
		
		/// <summary>
		/// Dispatches a property by name. In each branch, the J() test decides between returning
		/// the stored text and storing the new value, after which the method returns an empty
		/// string. CopyToDocumentLibrary and URL are aliases of CopyToDrive and Endpoint. Names
		/// that have validating setters go through those setters, so the limits apply. Names
		/// matched by none of the branches go to the OAuth settings when those recognise them, and
		/// otherwise to the base.
		/// </summary>
		protected internal override String HandleProperty(ArgumentReader property)
		{
			if(property.L("ClientCreatedTime"))
			{
				if(property.J())
				{
					return clientCreatedTime.i();
				}
				
				clientCreatedTime.u(property.q());
			}
			else if(property.L("ClientModifiedTime"))
			{
				if(property.J())
				{
					return clientModifiedTime.i();
				}
				
				clientModifiedTime.u(property.q());
			}
			else if(property.L("CopyStatusUrl"))
			{
				if(property.J())
				{
					return copyStatusUrl.i();
				}
				
				copyStatusUrl.u(property.q());
			}
			else if(property.L("CopyToDrive") || property.L("CopyToDocumentLibrary"))
			{
				if(property.J())
				{
					return copyToDrive.i();
				}
				
				copyToDrive.u(property.q());
			}
			else if(property.L("CreateLinkScope"))
			{
				if(property.J())
				{
					return BeginOutputObject();
				}
				
				SetCreateLinkScope(property.q());
			}
			else if(property.L("Endpoint") || property.L("URL"))
			{
				if(property.J())
				{
					return GetNodeCount();
				}
				
				SetEndpoint(property.q());
			}
			else if(property.L("GroupId"))
			{
				if(property.J())
				{
					return groupId.i();
				}
				
				groupId.u(property.q());
			}
			else if(property.L("ListDrivesScope"))
			{
				if(property.J())
				{
					return GetText().ToString();
				}
				
				SetListDrivesScope(property.H());
			}
			else if(property.L("ListSharedResources"))
			{
				if(property.J())
				{
					return (listSharedResources ? "True" : "False");
				}
				
				listSharedResources = property.A();
			}
			else if(property.L("MaxResults"))
			{
				if(property.J())
				{
					return BeginInputObject().ToString();
				}
				
				SetMaxResults(property.H());
			}
			else if(property.L("RelativePath"))
			{
				if(property.J())
				{
					return relativePath.i();
				}
				
				relativePath.u(property.q());
			}
			else if(property.L("RenameIfExists"))
			{
				if(property.J())
				{
					return (GetRenameIfExists() ? "True" : "False");
				}
				
				SetRenameIfExists(property.A());
			}
			else if(property.L("ResourceClientCreatedTime") && property.J())
			{
				int index = property.L();
				
				if(index < 0 || index >= GetDriveItemCount())
				{
					throw new ArchiveException(605, "Invalid index.");
				}
					
				return GetDriveItem(index).u();
			}
			else if(property.L("ResourceClientModifiedTime") && property.J())
			{
				int index = property.L();
				
				if(index < 0 || index >= GetDriveItemCount())
				{
					throw new ArchiveException(605, "Invalid index.");
				}
					
				return GetDriveItem(index).v();
			}
			else if(property.L("SiteId"))
			{
				if(property.J())
				{
					return siteId.i();
				}
				
				siteId.u(property.q());
			}
			else if(property.L("SubSites") && property.J())
			{
				TextBuffer text = new TextBuffer();
				
				ListSubSites(text);
				
				return text.i();
			}
			else if(property.L("UploadExpDate"))
			{
				if(property.J())
				{
					return uploadExpDate.i();
				}
				
				uploadExpDate.u(property.q());
			}
			else if(property.L("UsersGroups") && property.J())
			{
				TextBuffer text = new TextBuffer();
				
				ListUserGroups(text);
				
				return text.i();
			}
			else if(property.L("Range"))
			{
				if(property.J())
				{
					return U.i();
				}
				
				U.u(property.G());
			}
			else if(property.L("UserId"))
			{
				if(property.J())
				{
					return userId.i();
				}
				
				userId.u(property.G());
			}
			else if(property.L("SpecialFolders"))
			{
				if(property.J())
				{
					return specialFolder.i();
				}
				
				specialFolder.u(property.G());
			}
			else
			{
				// Properties that the OAuth settings recognise are answered there and never reach
				// the base.
				if(oauth != null && oauth.IsOAuthProperty(property))
				{
					return oauth.GetOAuthProperty(property);
				}
				
				// A LogLevel write is also passed to the OAuth settings before the base handles
				// it.
				if(property.L("LogLevel"))
				{
					if(property.J())
					{
						return base.HandleProperty(property);
					}
					
					oauth.GetOAuthProperty(property);
					
					return base.HandleProperty(property);
				}
				
				return base.HandleProperty(property);
			}
			
			return "";
		}
		
		/// <summary>
		/// Needs a selected resource and at least one of a new name or a parent id; null and empty
		/// strings count the same. The server runs the copy asynchronously, and its status URL is
		/// left in copyStatusUrl.
		/// </summary>
		public void CopyItem(String parentId, String newName)
		{
			EnsureResourceSelected();
			if((newName == null || P(newName) == 0) && (parentId == null || P(parentId) == 0))
			{
				throw new ArchiveException(604, "At least one of NewName or ParentId must be specified when calling this method.");
			}

			MoveOrCopy(parentId, newName, true);
		}
		
		/// <summary>
		/// Creates a child folder under the selected resource, or under the drive root when nothing
		/// is selected. The body holds a conflict behavior, the name, optional client timestamps
		/// and an empty folder facet. The conflict value comes from renameIfExists alone, so
		/// "replace" is never sent here. The body is sent with method code 2 to the children URL,
		/// and the text read at /json/id is returned.
		/// </summary>
		public String SetContent(String folderName)
		{
			AL(folderName, "FolderName must be specified when calling this method.");

			TextBuffer url = new TextBuffer();
			
			BuildCurrentItemUrl("children", "", url);
			
			UpdateConflictBehavior();
			base.BeginOutputObject();
			outputWriter.SC();
			outputWriter.P("@microsoft.graph.conflictBehavior", renameIfExists ? "rename" : "fail", 2);
			outputWriter.P("name", folderName, 2);
			
			if(clientCreatedTime.u() > 0 || clientModifiedTime.u() > 0)
			{
				outputWriter.uH("fileSystemInfo");
				outputWriter.SC();
				WriteFieldIfPresent("createdDateTime", clientCreatedTime.i(), 2);
				WriteFieldIfPresent("lastModifiedDateTime", clientModifiedTime.i(), 2);
				outputWriter.Se();
			}
			
			outputWriter.P("folder", "{}", 0);
			outputWriter.Se();
			
			X(url.i(), 2, outputWriter.L());
			
			base.SetContent("/json/id");
			
			return base.GetText();
		}
		
		/// <summary>
		/// Addresses the selected resource with no action and sends method code 6 with no body.
		/// </summary>
		public void DeleteItem()
		{
			EnsureResourceSelected();
			
			TextBuffer url = new TextBuffer();
			
			BuildCurrentItemUrl("", "", url);
			
			X(url.i(), 6, "");
		}
		
		/// <summary>
		/// Reads the item's metadata first, so a folder is rejected with 607 before any content
		/// request is made. The value of item.uH() is passed to Download as the size.
		/// </summary>
		public void DownloadContent()
		{
			EnsureResourceSelected();
			
			DriveItem2 item = new DriveItem2();
			
			QueryItem(GetRemoteId(), GetRemotePath(), relativePath.i(), item);
			
			if(item.ua() != 0)
			{
				throw new ArchiveException(607, "The currently selected resource is a folder and cannot be downloaded.");
			}
			
			Download(item.uH());
		}
		
		/// <summary>
		/// Lists the shared-with-me set (type 3) when ListSharedResources is on, and otherwise the
		/// children of the selected resource (type 1). A repeated call after a page that left a
		/// next link continues that listing.
		/// </summary>
		public void LoadItems()
		{
			ListItems((listSharedResources ? 3 : 1), "");
		}
		
		/// <summary>
		/// Works only on items from the last listing: the selected id or path must match a
		/// driveItems entry, otherwise 604 names which property was used. After the metadata patch,
		/// a folder stops here; a file re-reads the response and passes it to Upload, which returns
		/// early when an existing item has no content.
		/// </summary>
		public void UpdateItem()
		{
			EnsureResourceSelected();
			
			DriveItem2 item = FindItem(remoteId.i(), remotePath.i());
			
			if(item == null)
			{
				TextBuffer message = new TextBuffer();
				message.u("Could not find an item in the Resource");
				message.H("s collection property");
				message.C(" with the specified resource %s.", remoteId.u() > 0 ? "id" : "path");
				
				throw new ArchiveException(604, message.i());
			}
			
			PatchItem(item);
			
			if(item.ua() != 0)
			{
				return;
			}
			
			DriveItem2 current = new DriveItem2();
			
			ReadItem("/json", current);

			Upload(current, false);
		}
		
		/// <summary>
		/// Uploads under the selected resource with the given name and returns the new id. Empty
		/// content still creates an empty file, because Upload skips empty content only for
		/// existing items.
		/// </summary>
		public String UploadNewFile(String fileName)
		{
			AL(fileName, "FileName must be specified when calling this method.");

			DriveItem2 item = new DriveItem2();
			
			item.uS(fileName);
			
			Upload(item, true);
			
			base.SetContent("/json/id");
			
			return base.GetText();
		}

		protected internal virtual void AddRequest(PendingRequest request)
		{
			extraRequests.Add(request);
		}
		
		protected internal virtual void ClearRequests()
		{
			extraRequests.Clear();
		}
		
		protected internal virtual void AddDriveItem(DriveItem2 item)
		{
			driveItems.Add(item);
		}
		
		protected internal virtual void ClearDriveItems()
		{
			driveItems.Clear();
		}
		
		protected internal virtual int GetDriveItemCount()
		{
			return driveItems.Count;
		}
		
		/// <summary>
		/// Does no bounds check; HandleProperty validates indexes before calling it.
		/// </summary>
		protected internal virtual DriveItem2 GetDriveItem(int index)
		{
			return (DriveItem2)driveItems[index];
		}

		protected internal virtual void RaiseNotification(String name, String id, String path, int code, String message, String details)
		{
			ForwardNotification(name, id, path, code, message, details);
		}
		#endregion
		#region Helpers
		
		/// <summary>
		/// Joins a path onto an item URL in Graph path form. Backslashes become slashes, a colon is
		/// added once before the first path, and a single slash separates the URL from the path.
		/// For example, "/me/drive/root" plus "Docs\a.txt" gives "/me/drive/root:/Docs/a.txt". An
		/// empty path leaves the URL untouched.
		/// </summary>
		private void AppendRelativePath(String path, TextBuffer url)
		{
			if(P(path) == 0)
			{
				return;
			}
			
			TextBuffer normalized = new TextBuffer();
			
			normalized.u(path);
			
			normalized.W();
			normalized.m("\\\\", "/");
			normalized.m("\\", "/");
			
			if(!url.Ho(":"))
			{
				url.C(':');
			}
			
			if(url.Hl("/") && normalized.Hm("/"))
			{
				normalized.z(1);
			}
			else if(!url.Hl("/") && !normalized.Hm("/"))
			{
				url.C('/');
			}
			
			url.HC(normalized.i());
		}

		/// <summary>
		/// Picks the drive by precedence: driveId, then groupId, siteId and userId, and finally the
		/// signed-in user's drive. With groupId "g1" and a siteId also set, the result is
		/// "/groups/g1/drive" and the siteId is ignored.
		/// </summary>
		private void BuildDriveRoot(TextBuffer url)
		{
			if(driveId.u() > 0)
			{
				url.u("/drives/");
				url.HC(driveId.i());
				return;
			}
			
			if(groupId.u() > 0)
			{
				url.u("/groups/");
				url.HC(groupId.i());
				url.H("/drive");
				return;
			}
			
			if(siteId.u() > 0)
			{
				url.u("/sites/");
				url.HC(siteId.i());
				url.H("/drive");
				return;
			}
			
			if(userId.u() > 0)
			{
				url.O(@"/users/%s/drive", userId.i());
				return;
			}
			
			url.u("/me/drive");
		}
		
		/// <summary>
		/// Addresses the selected resource using remoteId, remotePath and RelativePath.
		/// </summary>
		private void BuildCurrentItemUrl(String action, String subPath, TextBuffer url)
		{
			BuildUrl(action, GetRemoteId(), GetRemotePath(), relativePath.i(), subPath, url);
		}
		
		private void BuildItemUrl(String action, String itemId, String itemPath, TextBuffer url)
		{
			BuildUrl(action, itemId, itemPath, "", "", url);
		}
		
		/// <summary>
		/// Writes the drive root first, then one of these: items/&lt;id&gt; plus the relative path,
		/// root plus the item path, special/&lt;folder&gt; plus the relative path, or plain root.
		/// An id wins over a path, and the relative path is ignored when an item path is used. The
		/// sub-path comes next and the action last; an action closes the path form with a colon.
		/// For example, id "X" with "children" gives "/me/drive/items/X/children", and path "Docs"
		/// with "content" gives "/me/drive/root:/Docs:/content".
		/// </summary>
		private void BuildUrl(String action, String itemId, String itemPath, String relative, String subPath, TextBuffer url)
		{
			BuildDriveRoot(url);
			
			if(P(itemId) > 0)
			{
				url.H("/items/");
				url.HC(itemId);
				
				AppendRelativePath(relative, url);
			}
			else if(P(itemPath) > 0)
			{
				url.H("/root");
				
				AppendRelativePath(itemPath, url);
			}
			else if(specialFolder.u() > 0)
			{
				url.C(@"/special/%s", specialFolder.i());
				
				AppendRelativePath(relative, url);
			}
			else
			{
				url.H("/root");
			}
			
			AppendRelativePath(subPath, url);
			
			if(P(action) > 0)
			{
				if(url.Ho(":"))
				{
					if(url.Hl("/"))
					{
						url.y(0, url.u() - 1);
					}
					
					url.C(':');
				}
				
				if(!url.Hl("/"))
				{
					url.C('/');
				}
				
				url.H(action);
			}
		}

		private void MoveOrCopy(String parentId, String newName, Boolean copy)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			// This snapshot is restored in the finally around the send, so the Prefer header does
			// not stay on later requests.
			TextBuffer savedHeaders = new TextBuffer();
			
			savedHeaders.u(GetOtherHeaders());
			
			if(copy)
			{
				headers.u(GetOtherHeaders());
				
				if(headers.u() > 0 && !headers.Hl("\r\n"))
				{
					headers.H("\r\n");
				}
				
				headers.H("Prefer: respond-async\r\n");
			}
			
			// A copy sends to the copy action with method code 2; a move sends the body to the
			// item itself with method code 7.
			BuildCurrentItemUrl((copy ? "copy" : ""), "", url);
			
			UpdateConflictBehavior();
			base.BeginOutputObject();
			outputWriter.SC();
			outputWriter.P("@microsoft.graph.conflictBehavior", conflictBehavior.i(), 2);
			
			if(copy)
			{
				WriteFieldIfPresent("name", newName, 2);
			}
			
			if(P(parentId) > 0)
			{
				TextBuffer savedDriveId = new TextBuffer();
				TextBuffer targetId = new TextBuffer();
				
				targetId.u(parentId);
				
				outputWriter.uH("parentReference");
				outputWriter.SC();
				
				// When copying into another drive, driveId is swapped for the target drive so that
				// ResolveRootId looks up that drive's root. The finally restores it even if the
				// lookup throws.
				if(copy && copyToDrive.u() > 0)
				{
					outputWriter.P("driveId", copyToDrive.i(), 2);
					
					savedDriveId.u(driveId.i());
					driveId.u(copyToDrive.i());
				}
				
				try
				{
					ResolveRootId(targetId);
				}
				finally
				{
					if(copy && copyToDrive.u() > 0)
					{
						driveId.u(savedDriveId.i());
					}
				}
				
				outputWriter.P("id", targetId.i(), 2);
				outputWriter.Se();
			}
			
			outputWriter.Se();
			
			try
			{
				SetOtherHeaders(headers.i());
				X(url.i(), (copy ? 2 : 7), outputWriter.L());
			}
			finally
			{
				SetOtherHeaders(savedHeaders.i());
			}
			
			// Only a copy needs the Location header. A missing header raises 600 even though the
			// request itself succeeded.
			if(copy)
			{
				copyStatusUrl.u(Oa("Location"));
				
				if(copyStatusUrl.u() == 0)
				{
					throw new ArchiveException(600, "Server did not return copy status monitor URL.");
				}
			}
		}
		
		/// <summary>
		/// Requests the content action of the selected resource. A positive Y or a non-empty Range
		/// property adds a Range header built by OJ to the saved extra headers. The headers are
		/// restored and xv runs in the finally even when the request throws. The size is handed to
		/// C before sending.
		/// </summary>
		private void Download(long size)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			TextBuffer range = new TextBuffer();
			
			try
			{
				BuildCurrentItemUrl("content", "", url);
				savedHeaders.u(GetOtherHeaders());
				Ol(true);
				if(Y > 0 || U.u() > 0)
				{
					headers.u(GetOtherHeaders());
					savedHeaders.u(GetOtherHeaders());
					
					if(headers.u() > 0 && !headers.Hl("\r\n"))
					{
						headers.H("\r\n");
					}
					
					OJ(range);
					
					headers.H("Range: ");
					headers.m(range.q());
					headers.H("\r\n");
					
					SetOtherHeaders(headers.i());
				}
			
				C(true, size);
				s(url.i(), 1, "", false);
			}
			finally
			{
				SetOtherHeaders(savedHeaders.i());
				
				xv();
			}
			
			D(contentBuffer, true);
		}
		
		/// <summary>
		/// Scans the list linearly and returns the first entry whose id matches (compared only when
		/// an id is given) or whose path matches. With both given, an earlier entry that matches
		/// only the path wins over a later id match.
		/// </summary>
		private DriveItem2 FindItem(String id, String path)
		{
			Boolean hasId = P(id) > 0;
			
			for(int count = GetDriveItemCount(), index = 0; index < count; index++)
			{
				DriveItem2 item = GetDriveItem(index);

				if(hasId && v(id, item.uu()) == 0)
				{
					return item;
				}
				
				if(v(path, item.uS()) == 0)
				{
					return item;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Fetches one item's metadata with method code 1 and reads the /json root into item.
		/// </summary>
		protected internal void QueryItem(String itemId, String itemPath, String relative, DriveItem2 item)
		{
			TextBuffer url = new TextBuffer();
			
			BuildUrl("", itemId, itemPath, relative, "", url);
			
			X(url.i(), 1, "");
			
			ReadItem("/json", item);
		}
		
		/// <summary>
		/// Without a site id, it searches all sites with an empty search term; with one, it lists
		/// that site's subsites. Only ids are selected, each page's entries are read by one-based
		/// index, and nextLink pages are followed until none is left. The ids are joined with ";".
		/// </summary>
		private void ListSubSites(TextBuffer result)
		{
			TextBuffer url = new TextBuffer();
			StringList ids = new StringList();
			
			url.u("/sites");
			
			if(siteId.u() > 0)
			{
				url.C(@"/%s/sites", siteId.i());
			}
			else
			{
				Ag("search", "");
			}
			
			Ag("$select", "id");
			
			X(url.i(), 1, "");
			
			base.SetContent("/json/value");
			
			for(int count = base.GetNodeCount(); count > 0;)
			{
				for(int index = 1; index <= count; index++)
				{
					AppendIndexed("/json/value", index, "/id");
					ids.X(base.GetText());
				}

				if(TryReadPath("/json/@odata.nextLink", url))
				{
					// A nextLink already carries the host and the query, so it is sent as absolute
					// and left untouched.
					isAbsoluteUrl = isLinkUrl = true;
					
					X(url.i(), 1, "");
					
					count = base.GetNodeCount();
				}
				else
				{
					count = 0;
				}
			}
			
			t(ids, ";", result);
		}
		
		private void ListUserGroups(TextBuffer result)
		{
			TextBuffer url = new TextBuffer();
			StringList ids = new StringList();
			
			if(userId.u() > 0)
			{
				url.O(@"/users/%s/memberOf", userId.i());
			}
			else
			{
				url.u("/me/memberOf");
			}
			
			Ag("$select", "id");
			
			X(url.i(), 1, "");
			
			base.SetContent("/json/value");
			
			for(int count = base.GetNodeCount(); count > 0;)
			{
				for(int index = 1; index <= count; index++)
				{
					AppendIndexed("/json/value", index, "/@odata.type");
					
					if(v("#microsoft.graph.group", base.GetText()) == 0)
					{
						AppendIndexed("/json/value", index, "/id");
						ids.X(base.GetText());
					}
				}

				if(TryReadPath("/json/@odata.nextLink", url))
				{
					isAbsoluteUrl = isLinkUrl = true;
					
					X(url.i(), 1, "");
					
					count = base.GetNodeCount();
				}
				else
				{
					count = 0;
				}
			}
			
			t(ids, ";", result);
		}

		/// <summary>
		/// List types are 0 for delta, 1 for children, 2 for search and 3 for shared with me. Each
		/// type resumes from its stored link when one is present (isLink true) and otherwise builds
		/// a fresh URL; only fresh URLs get $top. driveItems is kept only when this call follows a
		/// link of the same type and base.p holds, so the pages of one listing accumulate. After
		/// parsing, the response's links replace the stored ones, and a link becomes empty when the
		/// listing is done.
		/// </summary>
		private void ListItems(int listType, String query)
		{
			TextBuffer url = new TextBuffer();
			Boolean isLink = true;

			switch(listType)
			{
				case 0:
					// A token of "latest" is sent as a query parameter, and the delta URL is built
					// fresh instead of the token being followed as a link.
					if(token.HH("latest"))
					{
						Ag("token", "latest");
						token.B();
					}
					
					if(token.u() > 0)
					{
						url.u(token.i());
					}
					else if(deltaLink.u() > 0)
					{
						url.u(deltaLink.i());
					}
					else
					{
						BuildItemUrl("delta", "", "", url);
						
						isLink = false;
					}
					
					break;
				case 1:
					if(parentFolder.u() > 0)
					{
						url.u(parentFolder.i());
					}
					else
					{
						BuildCurrentItemUrl("children", "", url);
						
						isLink = false;
					}
					
					break;
				case 3:
					if(parentFolder.u() > 0)
					{
						url.u(parentFolder.i());
					}
					else
					{
						if(userId.u() > 0)
						{
							url.O(@"/users/%s/drive/sharedWithMe", userId.i());
						}
						else
						{
							url.u("/me/drive/sharedWithMe");
						}
						
						isLink = false;
					}
					
					break;
				case 2:
					if(searchNextLink.u() > 0)
					{
						url.u(searchNextLink.i());
					}
					else
					{
						BuildCurrentItemUrl("search", "", url);
						
						// The query is placed inside (q='...') after the search action.
						url.H("(q='");
						url.HC(query);
						url.H("')");
						
						isLink = false;
					}
					
					break;
			}
			
			if(!isLink && maxResults > 0)
			{
				AW("$top", maxResults);
			}
			
			isAbsoluteUrl = isLinkUrl = isLink;
			
			X(url.i(), 1, "");
			
			if(!base.p || lastListType != listType || !isLink)
			{
				ClearDriveItems();
			}
			
			ParseItems();
			
			switch(listType)
			{
				case 0:
					// On middle pages only nextLink is present, and on the last page only
					// deltaLink. Both setters run with empty values included, so the final state
					// holds exactly the one link the response carried.
					SetToken(PathExists("/json/@odata.nextLink") ? base.GetText() : "");
					SetDeltaLink(PathExists("/json/@odata.deltaLink") ? base.GetText() : "");
					break;
				case 1:
				case 3:
					SetParentFolder(PathExists("/json/@odata.nextLink") ? base.GetText() : "");
					break;
				case 2:
					SetSearchNextLink(PathExists("/json/@odata.nextLink") ? base.GetText() : "");
					break;
			}
			
			lastListType = listType;
		}

		/// <summary>
		/// Reads each /json/value entry by one-based index. With ListSharedResources on, the fields
		/// come from the entry's remoteItem object. Each item is added to driveItems before
		/// OnItemChanged fires, so a listener already finds it in the list.
		/// </summary>
		private void ParseItems()
		{
			TextBuffer path = new TextBuffer();
			
			base.SetContent("/json/value");
			int count = base.GetNodeCount();
			
			for(int index = 1; index <= count; index++)
			{
				DriveItem2 item = new DriveItem2();
				
				path.O(listSharedResources ? "/json/value/[%d]/remoteItem" : "/json/value/[%d]", index);
				
				ReadItem(path.i(), item);

				AddDriveItem(item);
				
				OnItemChanged(item.uu(), item.uT(), item.uS(), item.J(), item.ua(), item.H(), item.uf(), item.uH(), item.G(), item.i());
			}
		}
		
		/// <summary>
		/// Copies the fields present under path into item and leaves absent fields as they are. The
		/// deleted flag, the kind passed to ui (0 when a file facet exists, otherwise 1) and ub are
		/// always set.
		/// </summary>
		private void ReadItem(String path, DriveItem2 item)
		{
			TextBuffer parentPath = new TextBuffer();
			
			if(HasCombinedPath(path, "/folder/childCount"))
			{
				item.O(ReadInt());
			}
			
			if(HasCombinedPath(path, "/fileSystemInfo/createdDateTime"))
			{
				item.u(base.GetText());
			}
			
			if(HasCombinedPath(path, "/fileSystemInfo/lastModifiedDateTime"))
			{
				item.v(base.GetText());
			}
			
			if(HasCombinedPath(path, "/file/hashes/crc32Hash"))
			{
				item.H(base.GetText());
			}
			
			if(HasCombinedPath(path, "/createdDateTime"))
			{
				item.i(base.GetText());
			}
			
			item.J(HasCombinedPath(path, "/deleted"));

			if(HasCombinedPath(path, "/description"))
			{
				item.G(base.GetText());
			}

			if(HasCombinedPath(path, "/parentReference/driveId"))
			{
				item.uO(base.GetText());
			}
			
			if(HasCombinedPath(path, "/eTag"))
			{
				item.uu(base.GetText());
			}
			
			if(HasCombinedPath(path, "/id"))
			{
				item.uT(base.GetText());
			}
			
			if(HasCombinedPath(path, "/file/mimeType"))
			{
				item.uM(base.GetText());
			}
			
			if(HasCombinedPath(path, "/lastModifiedDateTime"))
			{
				item.uv(base.GetText());
			}
			
			if(HasCombinedPath(path, "/name"))
			{
				item.uS(base.GetText());
			}
			
			if(HasCombinedPath(path, "/parentReference/id"))
			{
				item.uH(base.GetText());
			}
			
			item.ub("");
			
			if(HasCombinedPath(path, "/parentReference/path"))
			{
				// Keeps the text after the first colon; for example, "/drive/root:/Docs" yields
				// "/Docs". Text without a colon is kept whole, because the index arithmetic starts
				// at 0.
				parentPath.u(base.GetText());
				item.ua(parentPath.Hu(parentPath.HE(':') + 1));
				
				if(parentPath.u() > 0)
				{
					parentPath.O(@"%s/%s", item.uv(), item.uT());
					item.ub(parentPath.i());
				}
			}

			if(HasCombinedPath(path, "/file/hashes/quickXorHash"))
			{
				item.uN(base.GetText());
			}
			
			if(HasCombinedPath(path, "/file/hashes/sha1Hash"))
			{
				item.ul(base.GetText());
			}
			
			if(HasCombinedPath(path, "/size"))
			{
				item.uc(ReadLong());
			}
			
			item.ui(HasCombinedPath(path, "/file") ? 0 : 1);
			
			if(HasCombinedPath(path, "/webUrl"))
			{
				item.uJ(base.GetText());
			}
			
			for(int level = 2; level >= 0; level--)
			{
				item.uf(level);
				
				if(P(item.uO()) > 0)
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// Reads the session expiry and the first expected range, and the number before the dash
		/// becomes the next offset Y. For example, "26214400-" sets Y to 26214400. A range with no
		/// dash, or one that starts with a dash, raises 600.
		/// </summary>
		private void ParseUploadProgress()
		{
			TextBuffer range = new TextBuffer();
			
			inputBuffer.uT("/json/expirationDateTime");
			uploadExpDate.u(inputBuffer.A());
			
			inputBuffer.uT("/json/nextExpectedRanges/[1]");
			range.u(inputBuffer.A());
			
			int dash = range.HE('-');
			
			if(dash > 0)
			{
				range.y(0, dash);
				Y = range.H();
			}
			else
			{
				throw new ArchiveException(600, "Could not parse upload response.");
			}
		}
		
		/// <summary>
		/// "rename" takes priority; otherwise base.V chooses "replace", and "fail" is the fallback.
		/// </summary>
		private void UpdateConflictBehavior()
		{
			conflictBehavior.u(renameIfExists ? "rename" : (base.V ? "replace" : "fail"));
		}
		
		/// <summary>
		/// A new file's session is addressed under the selected resource with item.uT() as the
		/// sub-path, and it sends the configured conflict behavior, the name and the client
		/// timestamps. An existing file is addressed by item.uS() as a path with no id and always
		/// uses "replace". It carries If-Match from item.G() when that is non-empty, so the server
		/// rejects the upload if the file changed.
		/// </summary>
		private void CreateUploadSession(DriveItem2 item, Boolean isNew)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			
			savedHeaders.u(GetOtherHeaders());
			
			headers.u(GetOtherHeaders());
			
			if(headers.u() > 0 && !headers.Hl("\r\n"))
			{
				headers.H("\r\n");
			}
			
			if(!isNew && P(item.G()) > 0)
			{
				headers.C("If-Match: %s\r\n", item.G());
			}
			
			if(isNew)
			{
				BuildCurrentItemUrl("createUploadSession", item.uT(), url);
			}
			else
			{
				BuildItemUrl("createUploadSession", "", item.uS(), url);
			}
			
			UpdateConflictBehavior();
			base.BeginOutputObject();
			outputWriter.SC();
			outputWriter.uH("item");
			outputWriter.SC();
			outputWriter.P("@microsoft.graph.conflictBehavior", isNew ? conflictBehavior.i() : "replace", 2);
			
			if(isNew)
			{
				outputWriter.P("name", item.uT(), 2);
				
				if(clientCreatedTime.u() > 0 || clientModifiedTime.u() > 0)
				{
					outputWriter.uH("fileSystemInfo");
					outputWriter.SC();
					WriteFieldIfPresent("createdDateTime", clientCreatedTime.i(), 2);
					WriteFieldIfPresent("lastModifiedDateTime", clientModifiedTime.i(), 2);
					outputWriter.Se();
				}
			}
			
			outputWriter.Se();
			outputWriter.Se();

			try
			{
				SetOtherHeaders(headers.i());
				X(url.i(), 2, outputWriter.L());
			}
			finally
			{
				SetOtherHeaders(savedHeaders.i());
			}
			
			// Both the expiry and the upload URL must be present, or 600 is raised. Because of the
			// short-circuit, uploadUrl is not touched when the expiry is missing.
			if(!TryReadPath("/json/expirationDateTime", uploadExpDate) || !TryReadPath("/json/uploadUrl", uploadUrl))
			{
				throw new ArchiveException(600, "Failed to create upload session.");
			}
		}
		
		/// <summary>
		/// Replaces only the literal "root" with the real id of the current drive's root, fetched
		/// with $select=id; any other id passes through unchanged. A caller that swaps driveId
		/// first gets another drive's root.
		/// </summary>
		private void ResolveRootId(TextBuffer id)
		{
			if(!id.HH("root"))
			{
				return;
			}
			
			TextBuffer url = new TextBuffer();
			
			BuildDriveRoot(url);
			
			url.H("/root");
			Ag("$select", "id");
			
			X(url.i(), 1, "");
			
			base.SetContent("/json/id");
			
			id.u(base.GetText());
		}
		
		private void Upload(DriveItem2 item, Boolean isNew)
		{
			// The message ties dda with a positive Y to resuming, which needs the session URL from
			// an earlier attempt; otherwise 609 is raised.
			if(dda && Y > 0 && uploadUrl.u() == 0)
			{
				throw new ArchiveException(609, "ResumeURL must be set before attempting to resume an upload.");
			}
			
			xG();
			
			TextBuffer tempPath = new TextBuffer();
			Boolean hasTempPath = false;
			long size = Ov(contentBuffer);
			
			// A folder never uploads, and an existing item with no content is left alone. A new
			// item with no content still continues and creates an empty file.
			if(item.ua() != 0 || (size == 0 && !isNew))
			{
				return;
			}
			
			// When t() holds, the content is first staged to a temporary path whose size replaces
			// the buffer size. The finally passes that path to OO.
			if(size > 0 || dde != null)
			{
				if(t())
				{
					OD(tempPath);

					H(tempPath.i(), true, contentBuffer, dde);
					
					hasTempPath = true;
					
					size = OS(tempPath.i());
				}
			}
			
			TextBuffer savedContentType = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			int savedMode = GetFollowRedirects();
			
			try
			{
				savedContentType.u(GetContentType());
				savedHeaders.u(GetOtherHeaders());
				
				xW();
				
				ddl = true;
				
				// Empty content skips the session and sends a zero-length request with method code
				// 5 to the content action, with the conflict behavior as a query parameter.
				if(size == 0)
				{
					TextBuffer url = new TextBuffer();
					
					BuildCurrentItemUrl("content", item.uT(), url);
					
					UpdateConflictBehavior();
					Ag("@microsoft.graph.conflictBehavior", conflictBehavior.i());
					SetContentType("application/octet-stream");
					
					try
					{
						Oe(0);
						X(url.i(), 5, "");
					}
					finally
					{
						xe();
					}
				}
				else
				{
					// A resumed upload reuses the existing session; otherwise a new session is
					// created. With dda set, redirects are turned off and m handles the transfer;
					// otherwise UploadWhole sends everything in one request.
					if(!dda || Y <= 0)
					{
						CreateUploadSession(item, isNew);
					}
					
					SetContentType("application/octet-stream");
					
					if(dda)
					{
						SetFollowRedirects(0);
						m(size, contentBuffer, tempPath.i());
					}
					else
					{
						UploadWhole(size, tempPath.i());
					}
				}
			}
			finally
			{
				// Restores the content type, headers and redirect mode captured before the first
				// change, clears ddl and ends the request state, even when the upload throws.
				if(hasTempPath)
				{
					OO(tempPath.i());
				}
				
				SetContentType(savedContentType.i());
				SetOtherHeaders(savedHeaders.i());
				SetFollowRedirects(savedMode);
				
				ddl = false;
				
				FinishRequest();
			}
		}

		private void EnsureResourceSelected()
		{
			if(remoteId.u() == 0 && remotePath.u() == 0)
			{
				throw new ArchiveException(604, "A resource must be selected using RemoteId or RemotePath before attempting this operation.");
			}
		}
		
		/// <summary>
		/// Sends the item's metadata with method code 7, plus If-Match when item.G() is non-empty.
		/// The parent is set by id when item.uM() is non-empty, with a literal "root" resolved
		/// first; otherwise it is set by a path under /drive/root: when item.uv() is non-empty.
		/// Client timestamps, when set, are written and then copied into item so it matches what
		/// was sent.
		/// </summary>
		private void PatchItem(DriveItem2 item)
		{
			TextBuffer url = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			TextBuffer savedHeaders = new TextBuffer();
			TextBuffer parent = new TextBuffer();
			
			savedHeaders.u(GetOtherHeaders());
			
			headers.u(GetOtherHeaders());
			
			if(headers.u() > 0 && !headers.Hl("\r\n"))
			{
				headers.H("\r\n");
			}
			
			if(P(item.G()) > 0)
			{
				headers.C("If-Match: %s\r\n", item.G());
			}
			
			BuildItemUrl("", item.uu(), item.uS(), url);
			
			UpdateConflictBehavior();
			base.BeginOutputObject();
			outputWriter.SC();
			outputWriter.P("@microsoft.graph.conflictBehavior", conflictBehavior.i(), 2);
			
			outputWriter.P("name", item.uT(), 2);
			WriteFieldIfPresent("description", item.J(), 2);
			
			parent.u(item.uM());
			
			ResolveRootId(parent);
			
			if(parent.u() > 0)
			{
				outputWriter.uH("parentReference");
				outputWriter.SC();
				outputWriter.P("id", parent.i(), 2);
				outputWriter.Se();
			}
			else if(P(item.uv()) > 0)
			{
				parent.u("/drive/root:");
				parent.H(item.uv());
				
				outputWriter.uH("parentReference");
				outputWriter.SC();
				outputWriter.P("path", parent.i(), 2);
				outputWriter.Se();
			}
			
			if(clientCreatedTime.u() > 0 || clientModifiedTime.u() > 0)
			{
				outputWriter.uH("fileSystemInfo");
				outputWriter.SC();
				WriteFieldIfPresent("createdDateTime", clientCreatedTime.i(), 2);
				WriteFieldIfPresent("lastModifiedDateTime", clientModifiedTime.i(), 2);
				outputWriter.Se();
			}
			
			outputWriter.Se();
			
			try
			{
				SetOtherHeaders(headers.i());
				X(url.i(), 7, outputWriter.L());
			}
			finally
			{
				SetOtherHeaders(savedHeaders.i());
			}
			
			if(clientCreatedTime.u() > 0)
			{
				item.u(clientCreatedTime.i());
			}
			
			if(clientModifiedTime.u() > 0)
			{
				item.v(clientModifiedTime.i());
			}
		}
		
		/// <summary>
		/// Sends all bytes in one request covering 0 to size-1; for example, size 500 gives "bytes
		/// 0-499/500". In-memory content with nothing buffered returns without sending. The upload
		/// URL is sent as given, without the endpoint prefix or authorization.
		/// </summary>
		private void UploadWhole(long size, String path)
		{
			SetContentRange(0, size - 1L, size);
			
			Boolean inMemory = Oy(path);
			
			if(inMemory && contentBuffer.y() == 0)
			{
				return;
			}
			
			try
			{
				Oe(size);
				
				omitAuthorization = isAbsoluteUrl = unescapeQuery = true;
				
				if(inMemory)
				{
					SendRequest(uploadUrl.i(), 5, contentBuffer.e(), contentBuffer.y(), true);
				}
				else
				{
					X(uploadUrl.i(), 5, "");
				}
			}
			finally
			{
				xe();
			}
		}
		
		/// <summary>
		/// Sends one piece starting at offset Y. Y then jumps to total, unless the status line
		/// contains 202, in which case ParseUploadProgress sets Y from the server's next expected
		/// range. For example, Y 0 and a 327680-byte piece of a 1000000-byte file send "bytes
		/// 0-327679/1000000".
		/// </summary>
		protected internal override void UploadChunk(BufferState chunk, long total)
		{
			omitAuthorization = isAbsoluteUrl = unescapeQuery = true;
			
			SetContentRange(Y, Y + chunk.y() - 1L, total);
			
			SendRequest(uploadUrl.i(), 5, chunk.e(), chunk.y(), true);
			
			Y = total;
			
			TextBuffer status = new TextBuffer();
			
			status.u(GetStatusLine());
			
			if(status.Ho("202"))
			{
				ParseUploadProgress();
			}
		}

		/// <summary>
		/// Replaces the extra headers with the single line "Content-Range: bytes first-last/total".
		/// Upload restores the saved headers afterwards.
		/// </summary>
		private void SetContentRange(long first, long last, long total)
		{
			TextBuffer header = new TextBuffer();
			
			header.H("Content-Range: bytes ");
			header.i(first);
			header.C('-');
			header.i(last);
			header.C('/');
			header.i(total);
			header.H("\r\n");
			
			SetOtherHeaders(header.i());
		}
		
		/// <summary>
		/// A relative path gets the endpoint and "/v1.0"; an absolute one is used as given. Server
		/// links stop here, so their query stays intact. Otherwise, the stored queryParams and the
		/// pairs after '?' in the path are handed to Ag, and the path is cut at '?'. Every ddk
		/// entry is then appended, with '?' before the first and '&amp;' before the rest.
		/// </summary>
		private void BuildRequestUrl(String path, TextBuffer url)
		{
			if(!isAbsoluteUrl)
			{
				url.u(endpoint.i());
				url.H("/v1.0");
			}
			
			url.H(path);
			url.J();

			if(isLinkUrl)
			{
				return;
			}

			for(int index = 0; index < queryParams.Count; index++)
			{
				QueryParameter2 param = (QueryParameter2)queryParams[index];
				Ag(param.H(), param.L());
			}
			
			int pos = url.HE('?');
			
			if(pos > -1)
			{
				StringList pairs = new StringList();
				
				q(url.Hu(pos + 1), "&", pairs);
				
				url.y(0, pos);

				int count = pairs.K();
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				
				for(int index = 0; index < count; index++)
				{
					name.u(pairs.W(index));
					pos = name.HE('=');
					
					// A pair without '=', or one ending in '=', keeps its whole text as the name
					// with an empty value. A pair such as "=x" has no name and is dropped.
					if(pos < 0 || pos >= (name.u() - 1))
					{
						value.B();
					}
					else if(pos > 0)
					{
						value.u(name.Hu(pos + 1));
						name.y(0, pos);
					}
					else
					{
						continue;
					}
					
					// Only upload sends set this flag, so only their names and values are
					// unescaped before being added again.
					if(unescapeQuery)
					{
						name.X();
						value.X();
						
						if(StringUtil2.UW(value.q()))
						{
							value.W(value.q());
						}
					}

					Ag(name.i(), value.i());
				}
			}

			for(int index = 0; index < ddk.Count; index++)
			{
				QueryParameter2 entry = (QueryParameter2)ddk[index];
				url.C((index > 0 ? '&' : '?'));
				url.HC(entry.H());
				url.C('=');
				url.HC(entry.L());
			}
		}
		
		/// <summary>
		/// A negative length means the whole body. A token from the OAuth settings is applied when
		/// one exists, no explicit token is set and authorization is not suppressed, after a
		/// refresh when automatic refresh is on. With omitAuthorization, the current authorization
		/// is saved, blanked for this send and restored afterwards. The finally always calls
		/// FinishRequest, so the per-request flags last exactly one send.
		/// </summary>
		protected internal override void SendRequest(String url, int method, Byte[] body, int length, Boolean option)
		{
			if(length < 0)
			{
				length = body.Length;
			}
			
			if(oauth.HasAccessToken() && !omitAuthorization && accessToken.u() == 0)
			{
				if(oauth.IsAutomaticRefresh())
				{
					oauth.Authorize(false);
				}
				base.SetAuthorization(oauth.GetAccessToken());
			}
			
			TextBuffer fullUrl = new TextBuffer();
			TextBuffer savedToken = new TextBuffer();
			
			try
			{
				if(omitAuthorization)
				{
					savedToken.u(base.GetAuthorization());
					base.SetAuthorization("");
				}
				
				BuildRequestUrl(url, fullUrl);
				
				SetUrl(fullUrl.i());
				SetPostDataRange(body, 0, length);
				s(method, option);
			}
			finally
			{
				if(savedToken.u() > 0)
				{
					base.SetAuthorization(savedToken.i());
				}
				
				// ddl is true only inside Upload, and while it is set xW is not called after each
				// send.
				if(!ddl)
				{
					xW();
				}

				xy();
				
				FinishRequest();
			}
		}
		/// <summary>
		/// Clears all four per-request flags before the base cleanup, so a flag set for one request
		/// never carries over to the next.
		/// </summary>
		protected internal override void FinishRequest()
		{
			unescapeQuery = omitAuthorization = isAbsoluteUrl = isLinkUrl = false;
			
			base.FinishRequest();
		}
		
		/// <summary>
		/// Builds "Server Error [code]: message" from the JSON error body, or "Server Error:
		/// message" when there is no code; a body that cannot be parsed gets a fixed message.
		/// Messages containing accessDenied, unauthenticated or Unauthorized raise 603, and
		/// anything else raises 600, so this method never returns normally.
		/// </summary>
		protected internal override void HandleError(TextBuffer response)
		{
			TextBuffer message = new TextBuffer();
			
			base.BeginInputObject();

			try
			{
				inputBuffer.u(response.i());
				inputBuffer.SL();
				
				message.u("Server Error");
				
				if(PathExists("/json/error/code"))
				{
					message.C(" [%s]: ", base.GetText());
				}
				else
				{
					message.H(": ");
				}
				
				inputBuffer.uT("/json/error/message");
				message.H(inputBuffer.A());

			}
			catch(Exception )
			{
				message.u("Unable to parse the response error from the received data.");
			}
			
			if(message.Ho("accessDenied") || message.Ho("unauthenticated") || message.Ho("Unauthorized"))
			{
				throw new ArchiveException(603, message.i());
			}
			
			throw new ArchiveException(600, message.i());
		}

		/// <summary>
		/// Events are dropped when the owner does not implement IResponseSink.
		/// </summary>
		public void ForwardNotification(String name, String id, String path, int code, String message, String details)
		{
			if(listener != null)
			{
				listener.ForwardNotification(name, id, path, code, message, details);
			}
		}

		public override void NotifyStatus(int first, int count, Boolean[] flags)
		{
			if(listener != null)
			{
				listener.NotifyStatus(first, count, flags);
			}
		}
		
		/// <summary>
		/// ParseItems calls this once for each parsed listing entry.
		/// </summary>
		public virtual void OnItemChanged(String itemId, String itemName, String itemPath, String description, int itemType, String hash, String owner, long size, String eTag, Boolean deleted)
		{
			if(listener != null)
			{
				listener.OnItemChanged(itemId, itemName, itemPath, description, itemType, hash, owner, size, eTag, deleted);
			}
		}
		#endregion
	}
}
