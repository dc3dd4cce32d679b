/*
 * Talks to the Box REST API for files and folders. It lists folder, trash, search and version
 * entries into the resources collection, downloads content or thumbnails, and copies, creates,
 * deletes and updates items; file content goes either as one multipart request or through a
 * chunked upload session. Resource ids carry an "f:" or "d:" prefix inside this class, which is
 * stripped before ids are sent. Named properties are read and written through HandleProperty, with
 * OAuth properties passed to the OAuthSettings object. Every request goes through SendRequest,
 * which fills in the OAuth token, builds the query with BuildRequestUrl and ends in FinishRequest;
 * that call clears the per-request flags clearContentType and skipExtraParams unless
 * keepRequestState is set. HandleError turns server errors into ArchiveException codes, and
 * status, request and parsed-item events are passed on to the owner when it implements
 * IBoxObserver.
 */
using System;


namespace SapHana.Metadata
{
    internal class BoxClient : JsonDocumentBase, IBoxObserver, IAuthContext, IMetadataSink
    {
        private int createLinkAccess;
        private bool createLinkAllowDownloads;
        private int downloadMode;
        private bool hashSimpleUploads;
        private int maxResults;
        private int maxSearchResults;
        private int thumbnailFormat;
        private int thumbnailSize;
        /// <summary>
        /// Receives forwarded events. It stays null when the owner does not implement IBoxObserver,
        /// and then the Notify methods do nothing.
        /// </summary>
        private IBoxObserver observer;
        private ChannelBase multipart;
        private OAuthSettings oauth;
        /// <summary>
        /// When set, SendRequest sends the request with an empty content type and puts the saved
        /// one back afterwards. FinishRequest clears it.
        /// </summary>
        private bool clearContentType;
        /// <summary>
        /// When set, BuildRequestUrl leaves out the caller's extraParams. It is set before
        /// upload-session, part-list, commit and update requests, and FinishRequest clears it.
        /// </summary>
        private bool skipExtraParams;
        /// <summary>
        /// Holds the listType of the last ListItems call, or -1 after a reset. A folder or trash
        /// listing only continues paging when its type matches this value.
        /// </summary>
        private int lastListType;
        /// <summary>
        /// While true, FinishRequest does nothing, so the state set up for one request survives
        /// into a retry. FetchItem sets it around its request.
        /// </summary>
        private bool keepRequestState;
        private AccountLimits accountLimits = new AccountLimits();
        private ObjectList accountList = new ObjectList();
        private ObjectList extraParams = new ObjectList();
        /// <summary>
        /// Filled by ParseEntries. The Resource* properties read it by index and FindResource
        /// searches it by id.
        /// </summary>
        private ObjectList resources = new ObjectList();
        /// <summary>
        /// Holds the token given through SetAuthorization. SendRequest only takes a token from
        /// oauth while this is empty.
        /// </summary>
        private TextBuffer accessToken = new TextBuffer();
        private TextBuffer createLinkExpiration = new TextBuffer();
        private TextBuffer createLinkPassword = new TextBuffer();
        private TextBuffer defaultAccountFields = new TextBuffer();
        private TextBuffer defaultResourceFields = new TextBuffer();
        private TextBuffer metadataUpdateOrder = new TextBuffer();
        private BufferState content = new BufferState();
        /// <summary>
        /// Holds the next_marker for folder listings and, for trash listings, the next offset that
        /// UpdateOffset computes.
        /// </summary>
        private TextBuffer listMarker = new TextBuffer();
        /// <summary>
        /// ParseUploadSession fills this from the session's status endpoint. Chunks are sent to it,
        /// and "/parts" and "/commit" are appended to it.
        /// </summary>
        private TextBuffer resumeUrl = new TextBuffer();
        private TextBuffer retryAfter = new TextBuffer();
        private TextBuffer searchOffset = new TextBuffer();
        private TextBuffer clientCreatedTime = new TextBuffer();
        private TextBuffer clientModifiedTime = new TextBuffer();
        private TextBuffer uploadExpDate = new TextBuffer();
        private TextBuffer versionId = new TextBuffer();
        private TextBuffer versionsOffset = new TextBuffer();
        private TextBuffer uploadTempFile = new TextBuffer();

        /// <summary>
        /// The OAuth endpoints are configured here and again in ResetState, so a later Reset leaves
        /// oauth pointing at the same authorize and token endpoints.
        /// </summary>
        public BoxClient(Object owner, Object config)
            : base(owner, config)
        {
            if (owner is IBoxObserver)
            {
                this.observer = (IBoxObserver)owner;
            }
            this.multipart = new ChannelBase(owner, config);
            this.oauth = new OAuthSettings(null, config, this);
            this.oauth.ConfigureRequest("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
            this.ResetState();
        }

        /// <summary>
        /// Called from the constructor, and from Reset after base.Reset. MaxResults and
        /// MaxSearchResults start at -1, which ListItems treats as no limit because it only sends a
        /// limit for positive values. dcv starts at -1, so UploadFragmentSize reads as -1 until an
        /// upload session sets it. lastListType -1 means the first listing never continues an
        /// earlier one.
        /// </summary>
        private void ResetState()
        {
            this.createLinkAccess = 0;
            this.createLinkAllowDownloads = true;
            this.downloadMode = 0;
            this.dcv = -1;
            this.hashSimpleUploads = false;
            this.clearContentType = false;
            this.skipExtraParams = false;
            this.lastListType = -1;
            this.maxResults = -1;
            this.maxSearchResults = -1;
            this.keepRequestState = false;
            this.thumbnailFormat = 0;
            this.thumbnailSize = 0;

            // The content type goes back to JSON. UploadResource and UploadSimple change it during
            // a request and restore their saved value afterwards.
            this.SetContentType("application/json");
            this.SetFollowRedirects(1);
            this.accountLimits.i();
            this.createLinkExpiration.B();
            this.createLinkPassword.B();
            this.defaultAccountFields.u("address,created_at,enterprise,id,login,max_upload_size,modified_at,my_tags,name,phone,role,space_amount,space_used,status,type");
            // DefaultResourceFields is sent as the fields parameter on list, update and fetch
            // requests. FetchItem only adds it when the caller has not already put a fields
            // parameter in ddk.
            this.defaultResourceFields.u("content_created_at,content_modified_at,created_at,created_by,description,etag,expires_at,file_version,id,item_status,modified_at,modified_by,name,owned_by,parent,purged_at,sha1,shared_link,size,sync_state,tags,trashed_at,type");

            this.accountList.Clear();
            this.metadataUpdateOrder.B();
            this.multipart.m();
            this.extraParams.Clear();
            this.resources.Clear();
            this.content.i();
            this.listMarker.B();
            this.resumeUrl.B();
            this.retryAfter.B();
            this.searchOffset.B();
            this.uploadTempFile.B();
            this.clientCreatedTime.B();
            this.clientModifiedTime.B();
            this.uploadExpDate.B();
            this.versionId.B();
            this.versionsOffset.B();
            this.accessToken.B();
            this.oauth.ConfigureRequest("https://app.box.com/api/oauth2/authorize", "https://api.box.com/oauth2/token", "");
        }

        /// <summary>
        /// Keeps its own copy in accessToken, so GetAuthorization returns it and SendRequest skips
        /// the OAuth token lookup while it is non-empty.
        /// </summary>
        public override void SetAuthorization(String token)
        {
            this.accessToken.u(token);
            base.SetAuthorization(token);
        }

        /// <summary>
        /// Returns only a token set through SetAuthorization. A token that SendRequest takes from
        /// oauth goes straight to the base class and is not reported here.
        /// </summary>
        public override String GetAuthorization()
        {
            return this.accessToken.i();
        }

        public int GetCreateLinkAccess()
        {
            return this.createLinkAccess;
        }

        /// <summary>
        /// Accepts 0, 1 or 2, the same range ParseAccessLevel yields. A value such as 3 or -1
        /// throws code 202 and leaves the old value in place.
        /// </summary>
        public void SetCreateLinkAccess(int value)
        {
            if (value < 0 || value > 2)
            {
                throw new ArchiveException(202, "CreateLinkAccess must be set to 0, 1, or 2.");
            }
            this.createLinkAccess = value;
        }

        /// <summary>
        /// Returns the MaxResults value. HandleProperty uses it for the MaxResults getter.
        /// </summary>
        public int BeginInputObject()
        {
            return this.maxResults;
        }

        /// <summary>
        /// Valid values are -1 or 1 to 1000, so 0 and 1001 both throw 202. ListItems only sends a
        /// limit for positive values.
        /// </summary>
        public void SetMaxResults(int value)
        {
            if (value != -1 && (value < 1 || value > 1000))
            {
                throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-1000 (inclusive).");
            }
            this.maxResults = value;
        }

        public int GetMaxSearchResults()
        {
            return this.maxSearchResults;
        }

        /// <summary>
        /// Same rule as MaxResults but with an upper bound of 200. It applies only to search
        /// listings.
        /// </summary>
        public void SetMaxSearchResults(int value)
        {
            if (value != -1 && (value < 1 || value > 200))
            {
                throw new ArchiveException(202, "Valid values for MaxSearchResults are -1 or 1-200 (inclusive).");
            }
            this.maxSearchResults = value;
        }

        public String GetListMarker()
        {
            return this.listMarker.i();
        }

        /// <summary>
        /// A marker set by hand only takes effect on the next folder or trash listing when
        /// lastListType matches that listing.
        /// </summary>
        public void SetListMarker(String value)
        {
            this.listMarker.u(value);
        }

        /// <summary>
        /// Returns the live resources collection, not a copy. ListItems clears and refills this
        /// same list.
        /// </summary>
        public ObjectList GetText()
        {
            return this.resources;
        }

        /// <summary>
        /// Returns ThumbnailFormat. In DownloadFile, 1 gives a ".png" thumbnail path and any other
        /// value gives ".jpg".
        /// </summary>
        public int GetElement()
        {
            return this.thumbnailFormat;
        }

        public void SetThumbnailFormat(int value)
        {
            if (value < 0 || value > 1)
            {
                throw new ArchiveException(202, "ThumbnailFormat must be set to 0 or 1");
            }
            this.thumbnailFormat = value;
        }

        public int GetThumbnailSize()
        {
            return this.thumbnailSize;
        }

        /// <summary>
        /// Accepts 0 to 6. FormatThumbnailSize turns 0 into "32" and 1 to 6 into "64", "94", "128",
        /// "160", "256" and "320".
        /// </summary>
        public void SetThumbnailSize(int value)
        {
            if (value < 0 || value > 6)
            {
                throw new ArchiveException(202, "ThumbnailSize must be set to a value in the range 0-6 (inclusive).");
            }
            this.thumbnailSize = value;
        }

        /// <summary>
        /// The base state is cleared first and this class's fields second, so the JSON content type
        /// and redirect setting from ResetState are the ones left in force.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.ResetState();
        }

        /// <summary>
        /// Each branch returns the current text when property.J() holds and otherwise stores the
        /// value; write branches fall through to the empty string at the end. Names tested together
        /// with property.J() (AccountMaxFileSize, the Resource* names and UploadExpDate) only match
        /// on reads. A write to them continues down the chain and ends in base.HandleProperty.
        /// Names that match nothing reach the OAuth check and then the base class.
        /// </summary>
        protected internal override String HandleProperty(ArgumentReader property)
        {
            // This test sits outside the else-if chain below, so a write to AccountMaxFileSize
            // goes on through every later test.
            if (property.L("AccountMaxFileSize") && property.J())
            {
                return "" + this.accountLimits.q();
            }
            if (property.L("ClientCreatedTime"))
            {
                if (property.J())
                {
                    return this.clientCreatedTime.i();
                }
                this.clientCreatedTime.u(property.q());
            }
            else if (property.L("ClientModifiedTime"))
            {
                if (property.J())
                {
                    return this.clientModifiedTime.i();
                }
                this.clientModifiedTime.u(property.q());
            }
            else if (property.L("CreateLinkAccess"))
            {
                if (property.J())
                {
                    return "" + this.GetCreateLinkAccess();
                }
                // Writes go through the setters, so the range checks also apply to property writes
                // and can throw 202 from here.
                this.SetCreateLinkAccess(property.H());
            }
            else if (property.L("CreateLinkAllowDownloads"))
            {
                if (property.J())
                {
                    // Booleans are rendered as the text "True" or "False", the same form used by
                    // the other boolean getters here.
                    if (!this.createLinkAllowDownloads)
                    {
                        return "False";
                    }
                    return "True";
                }
                this.createLinkAllowDownloads = property.A();
            }
            else if (property.L("CreateLinkExpiration"))
            {
                if (property.J())
                {
                    return this.createLinkExpiration.i();
                }
                this.createLinkExpiration.u(property.q());
            }
            else if (property.L("CreateLinkPassword"))
            {
                if (property.J())
                {
                    return this.createLinkPassword.i();
                }
                this.createLinkPassword.u(property.q());
            }
            else if (property.L("DefaultAccountFields"))
            {
                if (property.J())
                {
                    return this.defaultAccountFields.i();
                }
                this.defaultAccountFields.u(property.q());
            }
            else if (property.L("DefaultResourceFields"))
            {
                if (property.J())
                {
                    return this.defaultResourceFields.i();
                }
                this.defaultResourceFields.u(property.q());
            }
            else if (property.L("HashSimpleUploads"))
            {
                if (property.J())
                {
                    if (!this.hashSimpleUploads)
                    {
                        return "False";
                    }
                    return "True";
                }
                this.hashSimpleUploads = property.A();
            }
            else if (property.L("MaxResults"))
            {
                if (property.J())
                {
                    return "" + this.BeginInputObject();
                }
                this.SetMaxResults(property.H());
            }
            else if (property.L("MaxSearchResults"))
            {
                if (property.J())
                {
                    return "" + this.GetMaxSearchResults();
                }
                this.SetMaxSearchResults(property.H());
            }
            else if (property.L("MetadataUpdateOrder"))
            {
                if (property.J())
                {
                    return this.metadataUpdateOrder.i();
                }
                this.metadataUpdateOrder.u(property.q());
            }
            else if (property.L("ResourceClientCreatedTime") && property.J())
            {
                // The index must lie within the current resources list. With 3 items, index 3 or
                // -1 throws 605. The same check guards every Resource* getter below.
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).W();
            }
            else if (property.L("ResourceClientModifiedTime") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).B();
            }
            else if (property.L("ResourceExpirationTime") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).t();
            }
            else if (property.L("ResourcePurgeTime") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).WW();
            }
            else if (property.L("ResourceSharedLinkCanDownload") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                if (!((BoxItem)this.resources[index]).Wj())
                {
                    return "False";
                }
                return "True";
            }
            else if (property.L("ResourceSharedLinkDownloadURL") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).WF();
            }
            else if (property.L("ResourceSharedLinkExpiration") && property.J())
            {
                int index = property.L();
                if (index < 0 || index >= this.resources.Count)
                {
                    throw new ArchiveException(605, "Invalid index.");
                }
                return ((BoxItem)this.resources[index]).WQ();
            }
            else if (property.L("RetryAfter"))
            {
                if (property.J())
                {
                    return this.retryAfter.i();
                }
                this.retryAfter.u(property.q());
            }
            else if (property.L("ThumbnailFormat"))
            {
                if (property.J())
                {
                    return "" + this.GetElement();
                }
                this.SetThumbnailFormat(property.H());
            }
            else if (property.L("ThumbnailSize"))
            {
                if (property.J())
                {
                    return "" + this.GetThumbnailSize();
                }
                this.SetThumbnailSize(property.H());
            }
            else if (property.L("UploadExpDate") && property.J())
            {
                return this.uploadExpDate.i();
            }
            else
            {
                // Both names read dcv, which holds the part size from the last upload session, or
                // -1 after a reset.
                if (property.L("UploadFragmentSize") || property.L("FragmentSize"))
                {
                    if (property.J())
                    {
                        return "" + this.dcv;
                    }
                }
                else
                {
                    if (property.L("UploadTempFile"))
                    {
                        if (property.J())
                        {
                            return this.uploadTempFile.i();
                        }
                        this.uploadTempFile.u(property.q());
                    }
                    else if (property.L("VersionId"))
                    {
                        if (property.J())
                        {
                            return this.versionId.i();
                        }
                        this.versionId.u(property.q());
                    }
                    else
                    {
                        // OAuth properties are checked before LogLevel and before the base class,
                        // so the OAuthSettings object answers every name it claims.
                        if (this.oauth != null && this.oauth.IsOAuthProperty(property))
                        {
                            return this.oauth.GetOAuthProperty(property);
                        }
                        if (property.L("LogLevel"))
                        {
                            if (property.J())
                            {
                                return base.HandleProperty(property);
                            }
                            this.oauth.GetOAuthProperty(property);
                            return base.HandleProperty(property);
                        }
                        return base.HandleProperty(property);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// The source may be a file or folder id but not empty. The target parent must be a folder
        /// id or empty, and an empty parent becomes "d:0". The version field is only filled for
        /// files, from VersionId. The new id is read from the response and given the source's
        /// prefix: copying "f:10" whose response holds id 77 returns "f:77".
        /// </summary>
        public String CopyFile(String resourceId, String parentId, String name)
        {
            this.ValidateResourceId("ResourceId", resourceId, true, true, false);
            this.ValidateResourceId("ParentId", parentId, false, true, true);
            TextBuffer url = new TextBuffer();
            // Decided before the request because the returned id takes the same prefix as the
            // source.
            bool isFile = this.IsFileId(resourceId);
            this.BuildResourceUrl("/copy", resourceId, url);
            this.BeginOutputObject();
            base.outputWriter.SC();
            this.WriteFieldIfPresent("name", name, 2);
            base.outputWriter.uH("parent");
            base.outputWriter.SC();
            // The prefix is stripped because the body carries raw ids.
            base.WriteStringPair("id", this.StripIdPrefix((this.P(parentId) > 0) ? parentId : "d:0"));
            base.outputWriter.Se();
            this.WriteFieldIfPresent("version", isFile ? this.versionId.i() : "", 2);
            base.outputWriter.Se();
            this.X(url.i(), 2, base.outputWriter.L());
            return this.ParseResultId(isFile);
        }

        /// <summary>
        /// Creates a folder. The body holds the name and a parent id, an empty ParentId becomes
        /// "d:0", and the new id comes back with a "d:" prefix. FolderName is checked with AL
        /// before any body is written.
        /// </summary>
        public String WriteStringPair(String folderName, String parentId)
        {
            this.AL(folderName, "FolderName must be specified when calling this method.");
            this.ValidateResourceId("ParentId", parentId, false, true, true);
            this.BeginOutputObject();
            base.outputWriter.SC();
            // This is the base class writer, not the public WriteStringPair method of this class.
            base.WriteStringPair("name", folderName);
            base.outputWriter.uH("parent");
            base.outputWriter.SC();
            base.WriteStringPair("id", this.StripIdPrefix((this.P(parentId) > 0) ? parentId : "d:0"));
            base.outputWriter.Se();
            base.outputWriter.Se();
            this.X("https://api.box.com/2.0/folders", 2, base.outputWriter.L());
            return this.ParseResultId(false);
        }

        /// <summary>
        /// Takes the item from resources when the id is cached and otherwise fetches it, so the
        /// etag and item state come from whichever copy is found. The If-Match header makes the
        /// request conditional on that etag, and folders get recursive=true. The caller's other
        /// headers are saved first and put back in finally, even when the request throws.
        /// </summary>
        public void DeleteResource(String resourceId)
        {
            this.ValidateResourceId("ResourceId", resourceId, true, true, false);
            BoxItem item = new BoxItem();
            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            this.LoadResource(resourceId, item);
            this.BuildResourceUrl("", resourceId, url);
            savedHeaders.u(this.GetOtherHeaders());
            try
            {
                // item.Wt() is the value ParseEntries reports as trashed. When it holds, the
                // request goes to the item's "/trash" URL instead.
                if (item.Wt())
                {
                    url.H("/trash");
                }
                // An empty etag sends no If-Match header, so the delete is not conditional.
                if (this.P(item.H()) > 0)
                {
                    headers.O("If-Match: %s\r\n", new Object[1] { item.H() });
                }
                if (this.IsFolderId(resourceId))
                {
                    this.Ag("recursive", "true");
                }
                this.SetOtherHeaders(headers.i());
                this.X(url.i(), 6, "");
            }
            finally
            {
                this.SetOtherHeaders(savedHeaders.i());
                this.FinishRequest();
            }
        }

        /// <summary>
        /// FileId must be non-empty and carry the file prefix; a folder id throws 607. With
        /// downloadMode 0 the file's size is looked up first (-1 when unknown), and the content is
        /// requested with VersionId as version. Otherwise a thumbnail is requested with min_height
        /// and min_width both taken from ThumbnailSize; for example, size 3 gives 128 for both.
        /// </summary>
        public void DownloadFile(String fileId)
        {
            if (this.P(fileId) == 0)
            {
                throw new ArchiveException(604, "FileId must be specified when calling this method.");
            }
            if (!this.IsFileId(fileId))
            {
                throw new ArchiveException(607, "The specified resource is a folder and cannot be downloaded.");
            }
            TextBuffer path = new TextBuffer();
            bool isContent;
            long size = -1L;
            TextBuffer url;
            if (this.downloadMode == 0)
            {
                size = this.GetFileSize(fileId, this.versionId.i());
                path.u("/content");
                this.AC("version", this.versionId.i());
                isContent = true;
            }
            else
            {
                TextBuffer value = new TextBuffer();
                this.FormatThumbnailExtension(this.thumbnailFormat, value);
                path.O("/thumbnail.%s", new Object[1] { value.i() });
                this.FormatThumbnailSize(this.thumbnailSize, value);
                this.Ag("min_height", value.i());
                this.Ag("min_width", value.i());
                // Cleared before the request so that a stale value cannot trigger the retry error
                // below.
                this.retryAfter.B();
                isContent = false;
            }
            url = new TextBuffer();
            this.BuildResourceUrl(path.i(), fileId, url);
            this.DownloadContent(url.i(), isContent, size);
            if (this.downloadMode == 1)
            {
                // The thumbnail response's Retry-After header is kept in RetryAfter. When
                // retryAfter.u() is positive, 700 is thrown and the caller can read RetryAfter
                // before trying again.
                this.retryAfter.u(this.Oa("Retry-After"));
                if (this.retryAfter.u() > 0)
                {
                    throw new ArchiveException(700, "The thumbnail is not ready yet; retry the request later.");
                }
            }
        }

        /// <summary>
        /// The literal "trash" (matched by W) lists the trash with offset paging. Any other value
        /// must be a folder id or empty; empty lists "d:0" with marker paging.
        /// </summary>
        public void ListFolder(String folderId)
        {
            if (this.W("trash", folderId) == 0)
            {
                this.ListItems(2, "d:trash");
                return;
            }
            this.ValidateResourceId("ResourceId", folderId, false, true, true);
            this.ListItems(0, (this.P(folderId) > 0) ? folderId : "d:0");
        }

        /// <summary>
        /// Works only on items already in resources, for example from a listing, and an unknown id
        /// throws 604. The item's metadata is sent first, and for items whose WC() is not 0 that is
        /// all. Otherwise the update's response is parsed into a fresh item and passed to
        /// UploadResource as an update. That call returns at once when there is no content, so the
        /// whole call then stays metadata-only.
        /// </summary>
        public void UpdateFileInfo(String resourceId)
        {
            this.ValidateResourceId("ResourceId", resourceId, true, true, true);
            BoxItem item = this.FindResource((this.P(resourceId) > 0) ? resourceId : "d:0");
            if (item == null)
            {
                TextBuffer message = new TextBuffer();
                message.u("Could not find an item in the Resource");
                message.H("s collection property");
                message.H(" with the specified resource Id.");
                throw new ArchiveException(604, message.i());
            }
            this.UpdateResource(item, false);
            if (item.WC() != 0)
            {
                return;
            }
            BoxItem updated = new BoxItem();
            // Parsed from the update's response instead of reusing the old item, so the content
            // upload is built from what the server returned.
            this.ParseResource("/json", updated);
            this.UploadResource(updated, true);
        }

        /// <summary>
        /// A new item holding only the name and parent (empty becomes "d:0") goes to UploadResource
        /// as a new upload. The id in the last response is returned with the "f:" prefix.
        /// </summary>
        public String CreateFile(String fileName, String parentId)
        {
            this.AL(fileName, "FileName must be specified when calling this method.");
            this.ValidateResourceId("ParentId", parentId, false, true, true);
            BoxItem item = new BoxItem();
            item.II(fileName);
            item.Ib((this.P(parentId) > 0) ? parentId : "d:0");
            this.UploadResource(item, false);
            return this.ParseResultId(true);
        }

        /// <summary>
        /// Picks the files or folders endpoint from the id's prefix, then appends "/", the stripped
        /// id and path. For example, ("/copy", "f:12") gives the files endpoint followed by
        /// "/12/copy". An id with neither prefix throws 604.
        /// </summary>
        private void BuildResourceUrl(String path, String resourceId, TextBuffer url)
        {
            if (this.IsFileId(resourceId))
            {
                url.u("https://api.box.com/2.0/files");
            }
            else
            {
                if (!this.IsFolderId(resourceId))
                {
                    throw new ArchiveException(604, "Invalid resource Id; missing resource type prefix (\"f:\" or \"d:\").");
                }
                url.u("https://api.box.com/2.0/folders");
            }
            url.C('/');
            url.H(this.StripIdPrefix(resourceId));
            url.H(path);
        }

        /// <summary>
        /// Computes the next page offset from the last response. The offset is emptied first, and
        /// it stays empty, which ends paging, unless total_count, limit and offset are all present
        /// and offset plus limit is positive and still below total_count. With offset 0, limit 100
        /// and total_count 250 it becomes 100; with offset 200 the sum 300 is not below 250, so it
        /// stays empty.
        /// </summary>
        private void UpdateOffset(TextBuffer offset)
        {
            offset.B();
            if (this.HasPath("/json/total_count") && this.HasPath("/json/limit") && this.PathExists("/json/offset")) {
                // Reads the offset located by PathExists, then adds the limit and compares the sum
                // with total_count.
                int next = this.ReadInt();
                this.SetContent("/json/limit");
                next += this.ReadInt();
                this.SetContent("/json/total_count");
                if (next > 0 && next < this.ReadInt())
                {
                    offset.v(next);
                }
            }
        }

        /// <summary>
        /// Passes when any allowed form matches: empty if allowEmpty, a file id if allowFile, or a
        /// folder id if allowFolder. Otherwise it throws 604 naming the parameter and value; for
        /// example, ParentId "f:5" fails because parents allow only folders or empty.
        /// </summary>
        private void ValidateResourceId(String name, String value, bool allowFile, bool allowFolder, bool allowEmpty)
        {
            if (allowEmpty && this.P(value) == 0 || (allowFile && this.IsFileId(value)) || (allowFolder && this.IsFolderId(value)))
            {
                return;
            }
            TextBuffer message = new TextBuffer();
            message.O("Invalid value \"%s\" provided for the '%s' parameter.", new Object[2] { value, name });
            throw new ArchiveException(604, message.i());
        }

        /// <summary>
        /// When Y is positive, a Range header from Y to the end is added after the existing
        /// headers, with a CRLF inserted first if they lack one. Y = 1024 adds "Range:
        /// bytes=1024-". The caller's headers are restored and xv runs in finally even when the
        /// request fails, while the D call after it only runs on success.
        /// </summary>
        private void DownloadContent(String url, bool isContent, long size)
        {
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            try
            {
                this.Ol(isContent);
                savedHeaders.u(this.GetOtherHeaders());
                if (this.Y > 0L)
                {
                    headers.u(this.GetOtherHeaders());
                    savedHeaders.u(this.GetOtherHeaders());
                    if (headers.u() > 0 && !headers.Hl("\r\n"))
                    {
                        headers.H("\r\n");
                    }
                    headers.H("Range: bytes=");
                    headers.i(this.Y);
                    headers.H("-\r\n");
                    this.SetOtherHeaders(headers.i());
                }
                // Download requests go out with an empty content type, and SendRequest restores
                // the saved one afterwards.
                this.clearContentType = true;
                this.C(isContent, size);
                this.s(url, 1, "", false);
            }
            finally
            {
                this.SetOtherHeaders(savedHeaders.i());
                this.xv();
            }
            this.D(this.content, isContent);
        }

        /// <summary>
        /// Searches resources in order, comparing ids with v. It returns null for an empty id or
        /// when nothing matches, and the first match when ids repeat.
        /// </summary>
        private BoxItem FindResource(String resourceId)
        {
            if (this.P(resourceId) == 0)
            {
                return null;
            }
            for (int index = 0; index < this.resources.Count; index++)
            {
                BoxItem item = (BoxItem)this.resources[index];
                if (this.v(resourceId, item.e()) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// When the item is cached it is copied into the caller's item with Ip and no request is
        /// made; otherwise it is fetched from the server.
        /// </summary>
        private void LoadResource(String resourceId, BoxItem item)
        {
            BoxItem cached = this.FindResource(resourceId);
            if (cached != null)
            {
                item.Ip(cached);
                return;
            }
            this.FetchItem(resourceId, item);
        }

        /// <summary>
        /// Maps a shared link's effective_access to 2 for "collaborators", 1 for "company" and 0
        /// for anything else. This is the same 0 to 2 range as CreateLinkAccess.
        /// </summary>
        private int ParseAccessLevel(String value)
        {
            if (this.v(value, "collaborators") == 0) {
                return 2;
            }
            if (this.v(value, "company") == 0) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Requests the item with the default fields unless the caller already put a fields
        /// parameter in ddk. A failure with 702, which HandleError raises for "[trashed]" errors,
        /// is retried once against the item's "/trash" URL; other errors are rethrown.
        /// keepRequestState stays true across both tries, so any FinishRequest call during them
        /// does nothing. The finally then clears the flag and runs FinishRequest before the
        /// response is parsed.
        /// </summary>
        protected internal void FetchItem(String resourceId, BoxItem item)
        {
            TextBuffer url = new TextBuffer();
            this.BuildResourceUrl("", resourceId, url);
            if (!this.Ah(this.ddk, "fields"))
            {
                this.Ag("fields", this.defaultResourceFields.i());
            }
            try
            {
                this.keepRequestState = true;
                this.X(url.i(), 1, "");
            }
            catch (ArchiveException ex)
            {
                if (ex.H() != 702)
                {
                    throw;
                }
                // Appended to the same url, so the retry goes to the item's trash path with the
                // query state kept from the first try.
                url.H("/trash");
                this.X(url.i(), 1, "");
            }
            finally
            {
                this.keepRequestState = false;
                this.FinishRequest();
            }
            this.ParseResource("/json", item);
        }

        /// <summary>
        /// Maps "partially_synced" to 3, "not_synced" to 2, "synced" to 1 and anything else to 0.
        /// </summary>
        private int ParseSyncState(String value)
        {
            if (this.v(value, "partially_synced") == 0)
            {
                return 3;
            }
            if (this.v(value, "not_synced") == 0)
            {
                return 2;
            }
            if (this.v(value, "synced") == 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Turns state 1 into "synced" and 2 into "not_synced". Every other state empties result.
        /// </summary>
        private void FormatSyncState(int state, TextBuffer result)
        {
            switch (state)
            {
                case 1:
                    {
                        result.u("synced");
                        return;
                    }
                case 2:
                    {
                        result.u("not_synced");
                        return;
                    }
                default:
                    {
                        result.B();
                        return;
                    }
            }
        }

        /// <summary>
        /// A format of 1 gives "png"; every other value, including 0, gives "jpg".
        /// </summary>
        private void FormatThumbnailExtension(int format, TextBuffer result)
        {
            if (format == 1)
            {
                result.u("png");
                return;
            }
            result.u("jpg");
        }

        /// <summary>
        /// Turns ThumbnailSize into the text used for min_height and min_width. Sizes 1 to 6 give
        /// 64, 94, 128, 160, 256 and 320; 0 and any other value give 32.
        /// </summary>
        private void FormatThumbnailSize(int size, TextBuffer result)
        {
            switch (size)
            {
                case 1:
                    {
                        result.u("64");
                        return;
                    }
                case 2:
                    {
                        result.u("94");
                        return;
                    }
                case 3:
                    {
                        result.u("128");
                        return;
                    }
                case 4:
                    {
                        result.u("160");
                        return;
                    }
                case 5:
                    {
                        result.u("256");
                        return;
                    }
                case 6:
                    {
                        result.u("320");
                        return;
                    }
                default:
                    {
                        result.u("32");
                        return;
                    }
            }
        }

        private void ComputeSha1(BufferState data, String file, bool streamed, bool base64, TextBuffer hash)
        {
            this.I("sha1", file, data, this.content, streamed, base64, hash);
        }

        private bool IsFolderId(String id)
        {
            // Counts as a folder id only when P(id) is above 2 and F matches "d:" against id.
            // IsFileId is the same test with "f:".
            return this.P(id) > 2 && this.F("d:", id, 2) == 0;
        }

        private bool IsFileId(String id)
        {
            return this.P(id) > 2 && this.F("f:", id, 2) == 0;
        }

        /// <summary>
        /// listType 0 lists folder items with marker paging, and 2 lists the trash with offset
        /// paging, both through "/items". listType 1 runs a search with offset paging, and 3 lists
        /// a file's versions. Unless base.p is set and the call continues the same listing with a
        /// non-empty paging value, resources is cleared before the new entries are added. After
        /// parsing, the next marker or offset is stored for the following call and lastListType is
        /// updated.
        /// </summary>
        private void ListItems(int listType, String id)
        {
            TextBuffer url = new TextBuffer();
            bool paging = false;
            switch (listType)
            {
                case 0:
                case 2:
                    {
                        this.BuildResourceUrl("/items", id, url);
                        if (this.maxResults > 0)
                        {
                            this.AW("limit", this.maxResults);
                        }
                        if (listType == 0)
                        {
                            this.Ag("usemarker", "true");
                        }
                        // Trash listings keep their offset in listMarker too. Requiring
                        // lastListType to match keeps a folder marker from being sent as a trash
                        // offset, and the reverse.
                        paging = this.lastListType == listType && this.listMarker.u() > 0;
                        if (paging)
                        {
                            this.Ag((listType == 0) ? "marker" : "offset", this.listMarker.i());
                        }
                        break;
                    }
                case 1:
                    {
                        url.u("https://api.box.com/2.0/search");
                        this.Ag("query", id);
                        if (this.maxSearchResults > 0)
                        {
                            this.AW("limit", this.maxSearchResults);
                        }
                        // Search and version paging use their own offset fields and do not check
                        // lastListType here, though the clear step below still does.
                        paging = this.searchOffset.u() > 0;
                        if (paging)
                        {
                            this.Ag("offset", this.searchOffset.i());
                        }
                        // Before BuildRequestUrl appends it, the ancestor_folder_ids entry in
                        // extraParams has its value rewritten in place through m("d:", "").
                        int index = this.AD(this.extraParams, "ancestor_folder_ids");
                        if (index > -1)
                        {
                            QueryParameter2 param = (QueryParameter2)this.extraParams[index];
                            TextBuffer value = new TextBuffer();
                            value.u(param.L());
                            value.m("d:", "");
                            param.u(value.i());
                        }
                        break;
                    }
                case 3:
                    {
                        this.BuildResourceUrl("/versions", id, url);
                        if (this.maxResults > 0)
                        {
                            this.AW("limit", this.maxResults);
                        }
                        paging = this.versionsOffset.u() > 0;
                        if (paging)
                        {
                            this.Ag("offset", this.versionsOffset.i());
                        }
                        break;
                    }
            }
            // Versions are requested without the default fields list; every other listing asks for
            // DefaultResourceFields.
            if (listType != 3)
            {
                this.Ag("fields", this.defaultResourceFields.i());
            }
            // List requests go out with an empty content type.
            this.clearContentType = true;
            this.X(url.i(), 1, "");
            if (!base.p || this.lastListType != listType || !paging)
            {
                this.resources.Clear();
            }
            // Version entries are tagged with the id of the file they belong to; other listings
            // pass an empty id.
            this.ParseEntries((listType == 3) ? id : "");
            switch (listType)
            {
                case 0:
                    // A missing or null next_marker empties the marker, which ends folder paging.
                    this.SetListMarker((this.PathExists("/json/next_marker") && !IsNullLiteral()) ? base.GetText() : "");
                    break;
                case 1:
                    this.UpdateOffset(this.searchOffset);
                    break;
                case 2:
                    this.UpdateOffset(this.listMarker);
                    break;
                case 3:
                    this.UpdateOffset(this.versionsOffset);
                    break;
            }
            this.lastListType = listType;
        }

        /// <summary>
        /// Works in the shared ddt buffer, which MakeResourceId also writes. z(2) is applied only
        /// when ddt.HT(1) equals 58; otherwise the id comes back as given.
        /// </summary>
        private String StripIdPrefix(String id)
        {
            this.ddt.u(id);
            if (this.ddt.HT(1) == 58)
            {
                this.ddt.z(2);
            }
            return this.ddt.i();
        }

        /// <summary>
        /// Walks /json/entries by 1-based index, from 1 to GetNodeCount(). Entries of type
        /// "web_link" are skipped. Every other entry becomes a BoxItem that is added to resources
        /// and reported through NotifyItemParsed. versionOf is set on the item before parsing, and
        /// ParseResource stores a file_version's own id with Iv rather than J, so version items
        /// keep the file's id.
        /// </summary>
        private void ParseEntries(String versionOf)
        {
            TextBuffer path = new TextBuffer();
            this.SetContent("/json/entries");
            for (int count = this.GetNodeCount(), index = 1; index <= count; ++index) {
                path.O("/json/entries/[%d]", new Object[1] { index });
                this.AppendPath(path.i(), "/type");
                if (this.v("web_link", base.GetText()) == 0)
                {
                    continue;
                }
                BoxItem item = new BoxItem();
                item.J(versionOf);
                this.ParseResource(path.i(), item);
                this.resources.Add(item);
                this.NotifyItemParsed(item.e(), item.u(), item.y(), item.WC(), item.F(), item.n(), item.Wy(), item.WM(), item.H(), item.C(), item.Wt(), item.WB());
            }
        }

        /// <summary>
        /// "file_version" and "file" entries are marked with Ir(0) and folders with Ir(1); any
        /// other type throws 600. Both branches read the same fields. Date fields holding the null
        /// literal are skipped, so earlier values stay. Item ids get "f:" or "d:" depending on
        /// whether WC() is 0, and parent ids always get "d:".
        /// </summary>
        private void ParseResource(String path, BoxItem item)
        {
            TextBuffer type = new TextBuffer();
            this.AppendPath(path, "/type");
            type.u(base.GetText());
            // The result is kept because a file_version's id goes to Iv instead of becoming the
            // item id.
            bool isVersion = type.HQ("file_version");
            if (isVersion || type.Hm("file"))
            {
                item.Ir(0);
                if (this.HasCombinedPath(path, "/content_created_at") && !IsNullLiteral()) {
                    item.e(base.GetText());
                }
                if (this.HasCombinedPath(path, "/content_modified_at") && !IsNullLiteral()) {
                    item.G(base.GetText());
                }
                if (this.HasCombinedPath(path, "/created_by/login")) {
                    item.s(base.GetText());
                }
                if (this.HasCombinedPath(path, "/created_at") && !IsNullLiteral()) {
                    item.W(base.GetText());
                }
                if (this.HasCombinedPath(path, "/description")) {
                    item.D(base.GetText());
                }
                if (this.HasCombinedPath(path, "/etag") && !IsNullLiteral()) {
                    item.K(base.GetText());
                }
                if (this.HasCombinedPath(path, "/expires_at") && !IsNullLiteral()) {
                    item.H(base.GetText());
                }
                if (this.HasCombinedPath(path, "/sha1")) {
                    item.v(base.GetText());
                }
                if (this.HasCombinedPath(path, "/id")) {
                    if (isVersion) {
                        item.Iv(base.GetText());
                    }
                    else {
                        item.J(this.MakeResourceId(base.GetText(), item.WC() == 0));
                    }
                }
                if (this.HasCombinedPath(path, "/modified_by/login")) {
                    item.z(base.GetText());
                }
                if (this.HasCombinedPath(path, "/modified_at")) {
                    item.Ie(base.GetText());
                }
                if (this.HasCombinedPath(path, "/name")) {
                    item.II(base.GetText());
                }
                if (this.HasCombinedPath(path, "/owned_by/login")) {
                    item.IG(base.GetText());
                }
                if (this.HasCombinedPath(path, "/parent/id")) {
                    item.Ib(this.MakeResourceId(base.GetText(), false));
                }
                if (this.HasCombinedPath(path, "/purged_at") && !IsNullLiteral()) {
                    item.Is(base.GetText());
                }
                // Shared link details are read only when shared_link is present and not null.
                if (this.HasCombinedPath(path, "/shared_link") && !IsNullLiteral())
                {
                    if (this.HasCombinedPath(path, "/shared_link/url")) {
                        item.IT(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/effective_access")) {
                        item.Ia(this.ParseAccessLevel(base.GetText()));
                    }
                    if (this.HasCombinedPath(path, "/shared_link/permissions/can_download")) {
                        item.Il(this.IsTrueLiteral());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/download_url") && !IsNullLiteral()) {
                        item.IU(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/unshared_at") && !IsNullLiteral()) {
                        item.IW(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/is_password_enabled")) {
                        item.ID(this.IsTrueLiteral());
                    }
                }
                if (this.HasCombinedPath(path, "/size")) {
                    item.IN(this.ReadLong());
                }
                if (this.HasCombinedPath(path, "/sync_state")) {
                    item.If(this.ParseSyncState(base.GetText()));
                }
                // The tags are joined with commas in the type buffer, which can be reused because
                // the type has already been checked.
                if (this.HasCombinedPath(path, "/tags"))
                {
                    StringList tags = new StringList();
                    this.WriteList(tags);
                    this.t(tags, ",", type);
                    item.IK(type.i());
                }
                if (this.HasCombinedPath(path, "/item_status")) {
                    // Set to true when item_status is anything other than "active".
                    item.IQ(this.v("active", base.GetText()) != 0);
                }
                if (this.HasCombinedPath(path, "/trashed_at") && !IsNullLiteral()) {
                    item.IH(base.GetText());
                }
                if (this.HasCombinedPath(path, "/file_version/id")) {
                    item.Iv(base.GetText());
                }
            }
            else if (type.HQ("folder"))
            {
                // Folders take the same field reads as files. In this branch isVersion is false,
                // so every id becomes the item id.
                item.Ir(1);
                if (this.HasCombinedPath(path, "/content_created_at") && !IsNullLiteral()) {
                    item.e(base.GetText());
                }
                if (this.HasCombinedPath(path, "/content_modified_at") && !IsNullLiteral()) {
                    item.G(base.GetText());
                }
                if (this.HasCombinedPath(path, "/created_by/login")) {
                    item.s(base.GetText());
                }
                if (this.HasCombinedPath(path, "/created_at") && !IsNullLiteral()) {
                    item.W(base.GetText());
                }
                if (this.HasCombinedPath(path, "/description")) {
                    item.D(base.GetText());
                }
                if (this.HasCombinedPath(path, "/etag") && !IsNullLiteral()) {
                    item.K(base.GetText());
                }
                if (this.HasCombinedPath(path, "/expires_at") && !IsNullLiteral()) {
                    item.H(base.GetText());
                }
                if (this.HasCombinedPath(path, "/sha1")) {
                    item.v(base.GetText());
                }
                if (this.HasCombinedPath(path, "/id")) {
                    if (isVersion) {
                        item.Iv(base.GetText());
                    }
                    else {
                        item.J(this.MakeResourceId(base.GetText(), item.WC() == 0));
                    }
                }
                if (this.HasCombinedPath(path, "/modified_by/login")) {
                    item.z(base.GetText());
                }
                if (this.HasCombinedPath(path, "/modified_at")) {
                    item.Ie(base.GetText());
                }
                if (this.HasCombinedPath(path, "/name")) {
                    item.II(base.GetText());
                }
                if (this.HasCombinedPath(path, "/owned_by/login")) {
                    item.IG(base.GetText());
                }
                if (this.HasCombinedPath(path, "/parent/id")) {
                    item.Ib(this.MakeResourceId(base.GetText(), false));
                }
                if (this.HasCombinedPath(path, "/purged_at") && !IsNullLiteral()) {
                    item.Is(base.GetText());
                }
                if (this.HasCombinedPath(path, "/shared_link") && !IsNullLiteral())
                {
                    if (this.HasCombinedPath(path, "/shared_link/url")) {
                        item.IT(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/effective_access")) {
                        item.Ia(this.ParseAccessLevel(base.GetText()));
                    }
                    if (this.HasCombinedPath(path, "/shared_link/permissions/can_download")) {
                        item.Il(this.IsTrueLiteral());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/download_url") && !IsNullLiteral()) {
                        item.IU(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/unshared_at") && !IsNullLiteral()) {
                        item.IW(base.GetText());
                    }
                    if (this.HasCombinedPath(path, "/shared_link/is_password_enabled")) {
                        item.ID(this.IsTrueLiteral());
                    }
                }
                if (this.HasCombinedPath(path, "/size")) {
                    item.IN(this.ReadLong());
                }
                if (this.HasCombinedPath(path, "/sync_state")) {
                    item.If(this.ParseSyncState(base.GetText()));
                }
                if (this.HasCombinedPath(path, "/tags"))
                {
                    StringList tags = new StringList();
                    this.WriteList(tags);
                    this.t(tags, ",", type);
                    item.IK(type.i());
                }
                if (this.HasCombinedPath(path, "/item_status")) {
                    item.IQ(this.v("active", base.GetText()) != 0);
                }
                if (this.HasCombinedPath(path, "/trashed_at") && !IsNullLiteral()) {
                    item.IH(base.GetText());
                }
                if (this.HasCombinedPath(path, "/file_version/id")) {
                    item.Iv(base.GetText());
                }
            }
            else
            {
                throw new ArchiveException(600, "Couldn't parse resource; unsupported type.");
            }
        }

        /// <summary>
        /// Takes the id from the response root or, failing that, from the first element of entries.
        /// For example, entries [{"id":"123"}] with isFile true returns "f:123". When neither is
        /// present it throws 600.
        /// </summary>
        private String ParseResultId(bool isFile)
        {
            if (this.PathExists("/json/id"))
            {
                return this.MakeResourceId(base.GetText(), isFile);
            }
            if (this.HasCombinedPath("/json/entries", "/[1]/id"))
            {
                return this.MakeResourceId(base.GetText(), isFile);
            }
            throw new ArchiveException(600, "Cannot parse resource Id from response.");
        }

        /// <summary>
        /// Reads the session's status endpoint into resumeUrl and its expiry into uploadExpDate.
        /// dcv is set to part_size, and Y to part_size times num_parts_processed, which is where
        /// UploadChunk's next Content-Range starts. With part_size 8388608 and 2 parts processed, Y
        /// becomes 16777216.
        /// </summary>
        private void ParseUploadSession()
        {
            this.SetContent("/json/session_endpoints/status");
            this.resumeUrl.u(base.GetText());
            this.SetContent("/json/session_expires_at");
            this.uploadExpDate.u(base.GetText());
            this.SetContent("/json/part_size");
            this.dcv = this.ReadInt();
            this.SetContent("/json/num_parts_processed");
            this.Y = this.dcv * this.ReadLong();
        }

        private String MakeResourceId(String id, bool isFile)
        {
            this.ddt.u(isFile ? "f:" : "d:");
            this.ddt.H(id);
            return this.ddt.i();
        }

        /// <summary>
        /// Sends the session attributes as JSON without the caller's extraParams, then reads the
        /// returned session data.
        /// </summary>
        private void CreateUploadSession(String url, String body)
        {
            this.skipExtraParams = true;
            this.SetContentType("application/json");
            this.X(url, 2, body);
            this.ParseUploadSession();
        }

        /// <summary>
        /// Pages through resumeUrl + "/parts" and appends each page's entries to parts, with a
        /// comma between pages; the commit body writes parts as its parts array. buffer holds one
        /// page's entries and is then given to UpdateOffset, which leaves the next offset in it or
        /// empties it, ending the loop. A response without entries throws 600. AL requires
        /// resumeUrl, so this only runs once a session is known.
        /// </summary>
        private void ListUploadedParts(TextBuffer parts)
        {
            TextBuffer url = new TextBuffer();
            this.AL(this.resumeUrl.i(), "ResumeURL must be set before attempting to retrieve list of already uploaded fragments.");
            url.u(this.resumeUrl.i());
            url.H("/parts");
            this.SetContentType("");
            parts.B();
            TextBuffer buffer = new TextBuffer();
            do
            {
                // Set on every pass because each request's FinishRequest clears it again.
                this.skipExtraParams = true;
                if (buffer.u() > 0)
                {
                    this.Ag("offset", buffer.i());
                }
                this.X(url.i(), 1, "");
                this.inputBuffer.uS(true);
                if (!this.TryReadPath("/json/entries", buffer))
                {
                    throw new ArchiveException(600, "Failed to commit resumable upload.");
                }
                // The positions of '[' and ']' cut the page down to the array's elements, so pages
                // can be joined into one list.
                buffer.y(buffer.HE('[') + 1, buffer.HS(']'));
                buffer.W();
                if (parts.u() > 0)
                {
                    parts.C(',');
                }
                parts.H(buffer.i());
                this.UpdateOffset(buffer);
            } while (buffer.u() > 0);
        }

        /// <summary>
        /// Sends new file content, or a new version of an existing file when update is true. A
        /// chunked upload session is used when resuming or when dda is set and there is content;
        /// otherwise the file goes as one multipart request through UploadSimple. No request is
        /// made for items whose WC() is not 0, or for updates with no content. Content type, other
        /// headers and streaming mode are saved and restored in finally, and a temp file made here
        /// is handed to OO there.
        /// </summary>
        private void UploadResource(BoxItem item, bool update)
        {
            bool resume = this.dda && this.Y > 0L;
            // A resume needs the session status URL, which comes from ParseUploadSession or a
            // value set by the caller. Without it, 609 is thrown before anything else runs.
            if (resume && this.resumeUrl.u() == 0)
            {
                throw new ArchiveException(609, "UploadSessionId must be set before attempting to resume an upload.");
            }
            this.xG();
            TextBuffer tempFile = new TextBuffer();
            bool usedTempFile = false;
            long size = this.Ov(this.content);
            if (item.WC() != 0 || (size == 0L && update))
            {
                return;
            }
            if (size > 0L || this.dde != null)
            {
                // When t() holds, the content is first written to a temp file, and the size is
                // taken from that file.
                if (this.t())
                {
                    this.OD(tempFile);
                    this.H(tempFile.i(), true, this.content, this.dde);
                    usedTempFile = true;
                    size = this.OS(tempFile.i());
                }
            }
            // A resume with dda set and, for example, Y at 16777216 from an earlier session skips
            // session creation and goes straight to sending the remaining chunks and committing.
            bool chunked = resume || (this.dda && size > 0L);
            long streamSize = -1L;
            if (chunked && !usedTempFile && dde != null)
            {
                streamSize = this.O();
            }
            bool streamed = this.kc();
            TextBuffer savedContentType = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            try
            {
                savedContentType.u(this.GetContentType());
                savedHeaders.u(this.GetOtherHeaders());
                this.xW();
                // While ddl is true, SendRequest skips xW after each request. It stays set through
                // the session, chunk, part-list and commit requests and is cleared in finally.
                this.ddl = true;
                TextBuffer attributes = new TextBuffer();
                if (!resume)
                {
                    this.BeginOutputObject();
                    base.outputWriter.SC();
                    if (!update)
                    {
                        // Chunked sessions take file_name, file_size and folder_id. Simple uploads
                        // take name, the client times and a parent object.
                        base.WriteStringPair(chunked ? "file_name" : "name", item.u());
                    }
                    if (chunked)
                    {
                        this.WriteLong("file_size", size);
                        if (!update)
                        {
                            base.WriteStringPair("folder_id", this.StripIdPrefix(item.Wv()));
                        }
                    }
                    else
                    {
                        this.WriteFieldIfPresent("content_modified_at", this.clientModifiedTime.i(), 2);
                        if (!update)
                        {
                            this.WriteFieldIfPresent("content_created_at", this.clientCreatedTime.i(), 2);
                            base.outputWriter.uH("parent");
                            base.outputWriter.SC();
                            base.WriteStringPair("id", this.StripIdPrefix(item.Wv()));
                            base.outputWriter.Se();
                        }
                    }
                    base.outputWriter.Se();
                    attributes.u(base.outputWriter.L());
                    // An empty object is dropped, so UploadSimple sends no attributes part.
                    if (attributes.HQ("{}"))
                    {
                        attributes.B();
                    }
                }
                TextBuffer url = new TextBuffer();
                url.u("https://upload.box.com/api/2.0/files");
                // Updates go to the existing file's id path. A resume uses resumeUrl instead and
                // never builds this path.
                if (update && !resume)
                {
                    url.C("/%s", new Object[1] { this.StripIdPrefix(item.e()) });
                }
                if (chunked)
                {
                    if (!resume)
                    {
                        url.H("/upload_sessions");
                        this.CreateUploadSession(url.i(), attributes.i());
                    }
                    if (streamSize > -1L)
                    {
                        this.SH(false);
                    }
                    this.m(size, this.content, tempFile.i());
                    TextBuffer headers = new TextBuffer();
                    TextBuffer hash = new TextBuffer();
                    this.B(streamSize);
                    // The whole file's SHA-1 in base64 goes into the commit's Digest header. hash
                    // is then reused by ListUploadedParts to collect the part list, so the header
                    // text must be built before that call.
                    this.ComputeSha1(null, tempFile.i(), streamed, true, hash);
                    headers.O("Digest: sha=%s\r\n", new Object[1] { hash.i() });
                    // If-Match makes the commit conditional on the etag held by the item.
                    if (update && this.P(item.H()) > 0)
                    {
                        headers.C("If-Match: %s\r\n", new Object[1] { item.H() });
                    }
                    this.SetOtherHeaders(headers.i());
                    this.SetContentType("application/json");
                    this.ListUploadedParts(hash);
                    this.BeginOutputObject();
                    base.outputWriter.SC();
                    if (this.clientModifiedTime.u() > 0)
                    {
                        base.outputWriter.uH("attributes");
                        base.outputWriter.SC();
                        base.WriteStringPair("content_modified_at", this.clientModifiedTime.i());
                        base.outputWriter.Se();
                    }
                    // The list from ListUploadedParts is written as the raw contents of the parts
                    // array.
                    base.outputWriter.uH("parts");
                    base.outputWriter.SK();
                    base.outputWriter.ua(hash.i());
                    base.outputWriter.SO();
                    base.outputWriter.Se();
                    url.u(this.resumeUrl.i());
                    url.H("/commit");
                    // The commit goes to resumeUrl + "/commit" without extraParams.
                    this.skipExtraParams = true;
                    this.X(url.i(), 2, base.outputWriter.L());
                }
                else
                {
                    url.H("/content");
                    this.UploadSimple(url.i(), item.u(), update ? item.H() : "", attributes, tempFile.i());
                }
            }
            finally
            {
                if (usedTempFile)
                {
                    this.OO(tempFile.i());
                }
                this.SetContentType(savedContentType.i());
                this.SetOtherHeaders(savedHeaders.i());
                this.ddl = false;
                this.FinishRequest();
                this.SH(streamed);
            }
        }

        /// <summary>
        /// Asks only for the size field. Returns -1 for a non-file id, on any ArchiveException from
        /// the request, and when the response has no size.
        /// </summary>
        private long GetFileSize(String fileId, String version)
        {
            long size = -1L;
            if (!this.IsFileId(fileId))
            {
                return size;
            }
            TextBuffer url = new TextBuffer();
            this.BuildResourceUrl("", fileId, url);
            this.AC("version", version);
            this.Ag("fields", "size");
            try
            {
                this.X(url.i(), 1, "");
                if (this.PathExists("/json/size"))
                {
                    size = this.ReadLong();
                }
            }
            catch (ArchiveException)
            {
            }
            return size;
        }

        /// <summary>
        /// Builds the metadata body. A parent object is written only when the item's parent id is
        /// non-empty after stripping. Then comes either just the name (nameOnly) or the name,
        /// description, tags split with q on "," and, when WC() is 1, the sync state. The request
        /// is conditional on the item's etag through If-Match, skips extraParams and asks for the
        /// default fields back. The caller's headers are restored in finally.
        /// </summary>
        private void UpdateResource(BoxItem item, bool nameOnly)
        {
            TextBuffer value = new TextBuffer();
            this.BeginOutputObject();
            base.outputWriter.SC();
            value.u(this.StripIdPrefix(item.Wv()));
            if (value.u() > 0)
            {
                base.outputWriter.uH("parent");
                base.outputWriter.SC();
                base.WriteStringPair("id", value.i());
                base.outputWriter.Se();
            }
            if (nameOnly)
            {
                this.WriteFieldIfPresent("name", item.u(), 2);
            }
            else
            {
                StringList tags = new StringList();
                base.WriteStringPair("name", item.u());
                base.WriteStringPair("description", item.y());
                this.q(item.Wo(), ",", tags);
                this.WriteArrayField("tags", tags, 2);
                if (item.WC() == 1)
                {
                    // FormatSyncState gives "synced" or "not_synced", and empties value for other
                    // states.
                    this.FormatSyncState(item.WH(), value);
                    this.WriteFieldIfPresent("sync_state", value.i(), 2);
                }
            }
            base.outputWriter.Se();
            TextBuffer url = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            TextBuffer savedHeaders = new TextBuffer();
            this.BuildResourceUrl("", item.e(), url);
            savedHeaders.u(this.GetOtherHeaders());
            if (this.P(item.H()) > 0)
            {
                headers.O("If-Match: %s\r\n", new Object[1] { item.H() });
            }
            try
            {
                this.skipExtraParams = true;
                this.SetOtherHeaders(headers.i());
                this.Ag("fields", this.defaultResourceFields.i());
                this.X(url.i(), 5, base.outputWriter.L());
            }
            finally
            {
                this.SetOtherHeaders(savedHeaders.i());
                this.FinishRequest();
            }
        }

        /// <summary>
        /// Builds a multipart/form-data body with an optional attributes JSON part and a file part.
        /// The file part's data comes from the first source available: tempFile, then the dde
        /// stream, then y() when dcw.n() is positive, then the content buffer. When UploadTempFile
        /// is set, the body is written to that file and sent from it, and the file is handed to OO
        /// in finally. Otherwise the body is built in memory and sent with SendRequest.
        /// </summary>
        private void UploadSimple(String url, String fileName, String etag, TextBuffer attributes, String tempFile)
        {
            TextBuffer headers = new TextBuffer();
            if (this.hashSimpleUploads)
            {
                TextBuffer hash = new TextBuffer();
                this.ComputeSha1(null, tempFile, false, false, hash);
                // With HashSimpleUploads, ComputeSha1 runs with base64 false and its result goes
                // into this header.
                headers.O("Content-MD5: %s\r\n", new Object[1] { hash.i() });
            }
            // A non-empty etag, passed only for updates, makes the upload conditional through
            // If-Match.
            if (this.P(etag) > 0)
            {
                headers.C("If-Match: %s\r\n", new Object[1] { etag });
            }
            this.multipart.m();
            if (attributes.u() > 0)
            {
                ChannelState part = new ChannelState();
                part.H(4);
                part.F("Content-Disposition: form-data; name=\"attributes\"\r\nContent-Type: application/json\r\n");
                part.xx(attributes.q());
                this.multipart.St().Add(part);
            }
            ChannelState filePart = new ChannelState();
            if (this.P(tempFile) > 0)
            {
                filePart.xI(tempFile);
            }
            else if (this.dde != null)
            {
                filePart.xu(this.dde);
            }
            else if (this.dcw.n() > 0)
            {
                filePart.xI(this.y());
            }
            else if (this.content.y() > 0)
            {
                filePart.I = this.content.e();
            }
            TextBuffer disposition = new TextBuffer();
            // The file name is inserted as given between the quotes of the filename parameter.
            disposition.O("Content-Disposition: form-data; name=\"file\"; filename=\"%s\"\r\nContent-Type: application/octet-stream\r\n", new Object[1] { fileName });
            filePart.H(4);
            filePart.F(disposition.i());
            this.multipart.St().Add(filePart);
            bool useTempFile = false;
            try
            {
                if (this.uploadTempFile.u() > 0)
                {
                    useTempFile = true;
                    this.multipart.B(this.uploadTempFile.i());
                    this.multipart.J();
                    this.u(this.uploadTempFile.i());
                }
                else
                {
                    this.multipart.A();
                }
                TextBuffer contentType = new TextBuffer();
                // The boundary reported by multipart.SH() is quoted into the content type so it
                // matches the body's separators.
                contentType.O("multipart/form-data; boundary=\"%s\"", new Object[1] { this.multipart.SH() });
                this.SetContentType(contentType.i());
                this.SetOtherHeaders(headers.i());
                this.skipExtraParams = true;
                if (useTempFile)
                {
                    // The length passed to Oe comes from the written temp file; the in-memory
                    // branch uses the byte array's length instead.
                    this.Oe(this.OS(this.uploadTempFile.i()));
                    this.X(url, 2, "");
                }
                else
                {
                    byte[] array = this.multipart.SL();
                    this.Oe(array.Length);
                    this.SendRequest(url, 2, array, array.Length, true);
                }
            }
            finally
            {
                if (useTempFile)
                {
                    this.OO(uploadTempFile.i());
                }
            }
        }

        /// <summary>
        /// Sends one chunk of a session upload to resumeUrl, with a Content-Range from Y to Y +
        /// chunk.y() - 1 out of totalSize and a base64 SHA-1 Digest of the chunk, then moves Y on
        /// by chunk.y(). Starting at Y = 0 with chunk.y() = 1000 and totalSize 2500, the header
        /// reads "bytes 0-999/2500" and Y becomes 1000, where the next chunk starts.
        /// </summary>
        protected override internal void UploadChunk(BufferState chunk, long totalSize)
        {
            skipExtraParams = true;
            TextBuffer hash = new TextBuffer();
            TextBuffer headers = new TextBuffer();
            ComputeSha1(chunk, "", false, true, hash);
            headers.O("Content-Range: bytes %lld-%lld/%lld\r\nDigest: sha=%s\r\n", new Object[] { Y, Y + chunk.y() - 1, totalSize, hash.i() });
            SetOtherHeaders(headers.i());
            SetContentType("application/octet-stream");
            SendRequest(resumeUrl.i(), 5, chunk.e(), chunk.y(), true);
            Y += chunk.y();
        }

        /// <summary>
        /// Collects every query parameter in ddk and writes them after the bare URL. The caller's
        /// extraParams are added unless skipExtraParams is set. Any query already in url is split
        /// on "&amp;" and each pair is re-added with Ag. Finally ddk is written as "?n=v&amp;n=v",
        /// with HC applied to names and values. For a url ending in "?query=x&amp;flag", the pairs
        /// give query=x and flag with an empty value, and a pair starting with "=" is dropped.
        /// </summary>
        private void BuildRequestUrl(String url, TextBuffer result)
        {
            result.u(url);
            result.J();
            if (!this.skipExtraParams)
            {
                for (int i = 0; i < this.extraParams.Count; i++)
                {
                    QueryParameter2 extra = (QueryParameter2)this.extraParams[i];
                    this.Ag(extra.H(), extra.L());
                }
            }
            int query = result.HE('?');
            if (query > -1)
            {
                StringList pairs = new StringList();
                this.q(result.Hu(query + 1), "&", pairs);
                // The query text is removed from result here; it comes back only through ddk
                // below, together with the other parameters.
                result.y(0, query);
                TextBuffer name = new TextBuffer();
                TextBuffer value = new TextBuffer();
                for (int k = 0; k < pairs.K(); k++) {
                    name.u(pairs.W(k));
                    int separator = name.HE('=');
                    if (separator < 0 || separator >= name.u() - 1) {
                        value.B();
                    }
                    else {
                        if (separator <= 0) {
                            continue;
                        }
                        value.u(name.Hu(separator + 1));
                        name.y(0, separator);
                    }
                    this.Ag(name.i(), value.i());
                }
            }
            for (int k2 = 0; k2 < this.ddk.Count; k2++)
            {
                QueryParameter2 parameter = (QueryParameter2)this.ddk[k2];
                result.C((k2 > 0) ? '&' : '?');
                result.HC(parameter.H());
                result.C('=');
                result.HC(parameter.L());
            }
        }

        /// <summary>
        /// A negative length means the whole body. When oauth holds a token and none was set by
        /// hand, the token is refreshed first if automatic refresh is on and then given directly to
        /// base.SetAuthorization. accessToken therefore stays empty, and the next request takes the
        /// token from oauth again. In finally, the content type is restored only if a non-empty one
        /// was saved, xW runs unless ddl is set, and FinishRequest clears the per-request flags.
        /// </summary>
        protected override internal void SendRequest(String url, int method, byte[] body, int length, bool handleResponse)
        {
            if (length < 0)
            {
                length = body.Length;
            }
            if (this.oauth.HasAccessToken() && this.accessToken.u() == 0)
            {
                if (this.oauth.IsAutomaticRefresh())
                {
                    this.oauth.Authorize(false);
                }
                base.SetAuthorization(this.oauth.GetAccessToken());
            }
            TextBuffer requestUrl = new TextBuffer();
            TextBuffer savedContentType = new TextBuffer();
            try
            {
                if (this.clearContentType)
                {
                    savedContentType.u(this.GetContentType());
                    this.SetContentType("");
                }
                this.BuildRequestUrl(url, requestUrl);
                this.SetUrl(requestUrl.i());
                this.SetPostDataRange(body, 0, length);
                this.s(method, handleResponse);
            }
            finally
            {
                if (savedContentType.u() > 0)
                {
                    this.SetContentType(savedContentType.i());
                }
                if (!this.ddl)
                {
                    this.xW();
                }
                this.xy();
                this.FinishRequest();
            }
        }

        /// <summary>
        /// While keepRequestState is true this does nothing at all, not even the base cleanup,
        /// which FetchItem relies on for its retry.
        /// </summary>
        protected override internal void FinishRequest()
        {
            if (!this.keepRequestState)
            {
                this.clearContentType = false;
                this.skipExtraParams = false;
                base.FinishRequest();
            }
        }

        /// <summary>
        /// Parses the error body into "Server Error [code]", plus ": message" when a message is
        /// present; a body that cannot be parsed gets a fixed text instead. Ho tests on that text
        /// pick the code: "unauthorized", "invalid_grant" or
        /// "access_denied_insufficient_permissions" give 603, "[trashed]" gives 702, and everything
        /// else gives 600. A code of trashed yields "Server Error [trashed]" and 702, which
        /// FetchItem retries. It always throws.
        /// </summary>
        protected override internal void HandleError(TextBuffer response)
        {
            TextBuffer message = new TextBuffer();
            base.BeginInputObject();
            try
            {
                this.inputBuffer.u(response.i());
                this.inputBuffer.SL();
                this.inputBuffer.uT("/json/code");
                message.O("Server Error [%s]", new Object[1] { base.GetText() });
                if (this.PathExists("/json/message"))
                {
                    message.C(": %s", new Object[1] { base.GetText() });
                }
            }
            catch (System.Exception)
            {
                message.u("Unable to parse the response error from the received data.");
            }
            if (message.Ho("unauthorized") || message.Ho("invalid_grant") || message.Ho("access_denied_insufficient_permissions"))
            {
                throw new ArchiveException(603, message.i());
            }
            if (message.Ho("[trashed]"))
            {
                throw new ArchiveException(702, message.i());
            }
            throw new ArchiveException(600, message.i());
        }

        /// <summary>
        /// Events go to the owner only when it implements IBoxObserver; otherwise they are dropped.
        /// </summary>
        public override void NotifyStatus(int current, int total, bool[] cancel)
        {
            if (this.observer != null)
            {
                this.observer.NotifyStatus(current, total, cancel);
            }
        }

        public void NotifyRequest(String method, String url, int status, String headers, String request, String response)
        {
            if (this.observer != null)
            {
                this.observer.NotifyRequest(method, url, status, headers, request, response);
            }
        }

        /// <summary>
        /// ParseEntries calls this for every item it adds to resources, after the item is in the
        /// list.
        /// </summary>
        public void NotifyItemParsed(String id, String name, String description, int type, String createdTime, String modifiedTime, long size, String owner, String etag, String parentId, bool trashed, String versionId)
        {
            if (this.observer != null)
            {
                this.observer.NotifyItemParsed(id, name, description, type, createdTime, modifiedTime, size, owner, etag, parentId, trashed, versionId);
            }
        }
    }
}
