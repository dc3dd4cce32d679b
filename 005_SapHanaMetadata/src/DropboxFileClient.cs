/*
 * Runs Dropbox API v2 file operations (copy, move, delete, create folder, list, download and
 * upload) on top of the JSON request machinery in its base class. Public calls first normalize
 * their path arguments, then build a JSON body or an "arg" value through outputWriter and send it.
 * SendRequest attaches an OAuth token when no explicit authorization is set and honours one-shot
 * suppress flags, which FinishRequest clears afterwards. Listing and metadata responses become
 * EntryMetadata objects kept in resultItems, and DownloadItem consults that list before asking the
 * server. Paging cursors live in folderPath, rootPath, listPath and searchCursor, and resumable
 * uploads track their session in uploadSessionId.
 */
using System;
namespace SapHana.Metadata {
	internal class DropboxFileClient : JsonDocumentBase, IEventSink, IAuthContext, IMetadataSink {
		private bool allowCopySharedFolders;
		private bool allowFolderDownloads;
		private bool allowOwnershipTransfers;
		private int createLinkVisibility;
		private int downloadType;
		private bool includeDeleted;
		private bool includeMounted;
		private int listRevisionsMode;
		private int maxResults;
		private int maxRevisionResults;
		private int maxSearchResults;
		private bool muteFileUploads;
		private bool permanentlyDelete;
		private bool recurseSubfolders;
		private bool renameIfExists;
		private int searchFileStatus;
		private bool searchFilenameOnly;
		private int thumbnailFormat;
		private int thumbnailMode;
		private int thumbnailSize;
		private AccountInfo accountInfo = new AccountInfo();
		private ObjectList queryParameters = new ObjectList();
		/// <summary>
		/// Holds the entries parsed by ParseEntries. FindCachedEntry searches this list, so a
		/// download of an item that was just listed needs no extra metadata request.
		/// </summary>
		private ObjectList resultItems = new ObjectList();
		private ObjectList reservedItems = new ObjectList();
		private TextBuffer authorization = new TextBuffer();
		/// <summary>
		/// For list type 0, folderPath holds the cursor while more pages remain and rootPath holds
		/// it once the listing is finished. SetFolderPath and SetRootPath keep at most one of the
		/// two non-empty.
		/// </summary>
		private TextBuffer folderPath = new TextBuffer();
		private TextBuffer createLinkExpiration = new TextBuffer();
		private TextBuffer createLinkPassword = new TextBuffer();
		private TextBuffer dateFormat = new TextBuffer();
		private TextBuffer revisionId = new TextBuffer();
		private TextBuffer rootPath = new TextBuffer();
		private BufferState transferBuffer = new BufferState();
		private TextBuffer listPath = new TextBuffer();
		private TextBuffer searchCategories = new TextBuffer();
		private TextBuffer searchExtensions = new TextBuffer();
		private TextBuffer searchCursor = new TextBuffer();
		private TextBuffer reservedText = new TextBuffer();
		private TextBuffer clientModifiedTime = new TextBuffer();
		/// <summary>
		/// Filled by the first UploadChunk call from the server's session_id and cleared after a
		/// successful upload_session/finish. While it is empty, the next chunk starts a new
		/// session.
		/// </summary>
		private TextBuffer uploadSessionId = new TextBuffer();
		private IEventSink eventSink;
		private OAuthSettings oauth;
		/// <summary>
		/// These flags last for one request: SendRequest and BuildUrl read them, and FinishRequest
		/// sets them back to false.
		/// </summary>
		private bool suppressAuthorization;
		private bool suppressContentType;
		private bool skipQueryParameters;
		/// <summary>
		/// Starts at -1 so that the first ListEntries call never counts as continuing the same list
		/// type, and its results are always cleared first.
		/// </summary>
		private int lastListType;
		/// <summary>
		/// The owner becomes the event sink only if it implements IEventSink; otherwise the Forward
		/// and Notify methods drop their events. ResetState configures the OAuth endpoints again,
		/// so Reset restores them too.
		/// </summary>
		public DropboxFileClient(object owner, object settings)
			: base(owner, settings) {
			if (owner is IEventSink) {
				this.eventSink = (IEventSink)owner;
			}
			this.oauth = new OAuthSettings(null, settings, this);
			this.oauth.ConfigureRequest("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
			this.ResetState();
		}

		/// <summary>
		/// The max limits start at -1, and ListEntries writes a limit only when a value is
		/// positive, so by default no limit goes to the server. A thumbnailSize of 1 maps to
		/// "w64h64" through the default branch of GetThumbnailSizeName.
		/// </summary>
		private void ResetState() {
			this.allowCopySharedFolders = false;
			this.allowFolderDownloads = false;
			this.allowOwnershipTransfers = false;
			this.createLinkVisibility = 0;
			this.downloadType = 0;
			this.suppressAuthorization = false;
			this.suppressContentType = false;
			this.skipQueryParameters = false;
			this.includeDeleted = false;
			this.includeMounted = true;
			this.lastListType = -1;
			this.listRevisionsMode = 0;
			this.maxResults = -1;
			this.maxRevisionResults = -1;
			this.maxSearchResults = -1;
			this.muteFileUploads = false;
			this.permanentlyDelete = false;
			this.recurseSubfolders = false;
			this.renameIfExists = false;
			this.searchFileStatus = 0;
			this.searchFilenameOnly = false;
			this.thumbnailFormat = 0;
			this.thumbnailMode = 0;
			this.thumbnailSize = 1;
			this.SetContentType("application/json");
			this.accountInfo.Reset();
			this.folderPath.B();
			this.createLinkExpiration.B();
			this.createLinkPassword.B();
			this.dateFormat.B();
			this.revisionId.B();
			this.rootPath.B();
			this.queryParameters.Clear();
			this.resultItems.Clear();
			this.transferBuffer.i();
			this.listPath.B();
			this.searchCategories.B();
			this.searchExtensions.B();
			this.searchCursor.B();
			this.reservedItems.Clear();
			this.reservedText.B();
			this.clientModifiedTime.B();
			this.uploadSessionId.B();
			this.authorization.B();
			this.oauth.ConfigureRequest("https://www.dropbox.com/oauth2/authorize", "https://api.dropboxapi.com/oauth2/token", "");
		}

		/// <summary>
		/// The value is kept locally as well as passed to the base. A non-empty local copy makes
		/// SendRequest skip the OAuth token.
		/// </summary>
		public override void SetAuthorization(string value) {
			this.authorization.u(value);
			base.SetAuthorization(value);
		}

		/// <summary>
		/// Returns the local copy, not the base value, so a token that SendRequest places on the
		/// base through base.SetAuthorization is not reported here.
		/// </summary>
		public override string GetAuthorization() {
			return this.authorization.i();
		}
		public string GetFolderPath() {
			return this.folderPath.i();
		}
		/// <summary>
		/// Folder and root cursors exclude each other. For example, with rootPath "c1",
		/// SetFolderPath("c2") first calls SetRootPath(""), which clears rootPath and does not
		/// recurse back, because its value has P of zero.
		/// </summary>
		public void SetFolderPath(string value) {
			if (P(value) > 0 && P(this.GetRootPath()) > 0) {
				this.SetRootPath("");
			}
			this.folderPath.u(value);
		}
		/// <summary>
		/// Returns createLinkVisibility for the CreateLinkVisibility property. The calls written as
		/// base.BeginOutputObject() elsewhere reach the base class member, not this one.
		/// </summary>
		public int BeginOutputObject() {
			return this.createLinkVisibility;
		}
		public void SetCreateLinkVisibility(int value) {
			if (value < 0 || value > 2) {
				throw new ArchiveException(202, "CreateLinkVisibility must be set to 0, 1, or 2.");
			}
			this.createLinkVisibility = value;
		}
		public string GetRevisionId() {
			return this.revisionId.i();
		}
		/// <summary>
		/// A value whose P is zero skips the check, so the revision can always be cleared. Any
		/// other value must pass IsRevisionId or error 202 is thrown.
		/// </summary>
		public void SetRevisionId(string value) {
			if (P(value) > 0 && !this.IsRevisionId(value)) {
				throw new ArchiveException(202, "Invalid revision Id, must start with \"rev:\".");
			}
			this.revisionId.u(value);
		}
		/// <summary>
		/// Returns listRevisionsMode. ParseEntries calls base.GetNodeCount(), which is the base
		/// member and not this one.
		/// </summary>
		public int GetNodeCount() {
			return this.listRevisionsMode;
		}
		public void SetListRevisionsMode(int value) {
			if (value < 0 || value > 2) {
				throw new ArchiveException(202, "ListRevisionsMode must be set to 0, 1, or 2.");
			}
			this.listRevisionsMode = value;
		}
		/// <summary>
		/// Returns maxResults. The many base.GetText() calls that read JSON values go to the base
		/// member and not to this one.
		/// </summary>
		public int GetText() {
			return this.maxResults;
		}
		public void SetMaxResults(int value) {
			// && binds tighter than ||, so -1 passes, 0 fails, 1 to 2000 pass and 2001 fails. The
			// two checks below follow the same rule with 100 and 1000.
			if (value != -1 && value < 1 || value > 2000) {
				throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-2000 (inclusive).");
			}
			this.maxResults = value;
		}
		/// <summary>
		/// Returns maxRevisionResults. HandleError calls base.BeginInputObject, which is a
		/// different member.
		/// </summary>
		public int BeginInputObject() {
			return this.maxRevisionResults;
		}
		public void SetMaxRevisionResults(int value) {
			if (value != -1 && value < 1 || value > 100) {
				throw new ArchiveException(202, "Valid values for MaxRevisionResults are -1 or 1-100 (inclusive).");
			}
			this.maxRevisionResults = value;
		}
		/// <summary>
		/// Returns maxSearchResults for the MaxSearchResults property.
		/// </summary>
		public int GetXPath() {
			return this.maxSearchResults;
		}
		public void SetMaxSearchResults(int value) {
			if (value != -1 && value < 1 || value > 1000) {
				throw new ArchiveException(202, "Valid values for MaxSearchResults are -1 or 1-1000 (inclusive).");
			}
			this.maxSearchResults = value;
		}
		public string GetRootPath() {
			return this.rootPath.i();
		}
		/// <summary>
		/// Mirrors SetFolderPath: a non-empty root cursor clears the folder cursor.
		/// </summary>
		public void SetRootPath(string value) {
			if (P(value) > 0 && P(this.GetFolderPath()) > 0) {
				this.SetFolderPath("");
			}
			this.rootPath.u(value);
		}
		public bool IsRenameIfExists() {
			return this.renameIfExists;
		}
		public void SetRenameIfExists(bool value) {
			this.renameIfExists = value;
		}
		public string GetListPath() {
			return this.listPath.i();
		}
		/// <summary>
		/// Stores the list-type-1 cursor. ListEntries sets it to the next cursor, or to "" when no
		/// pages remain.
		/// </summary>
		public void HasPath(string value) {
			this.listPath.u(value);
		}
		public ObjectList GetResultItems() {
			return this.resultItems;
		}
		public void SetSearchCursor(string value) {
			this.searchCursor.u(value);
		}
		public int GetThumbnailFormat() {
			return this.thumbnailFormat;
		}
		public void SetThumbnailFormat(int value) {
			if (value < 0 || value > 1) {
				throw new ArchiveException(202, "ThumbnailFormat must be set to 0 or 1");
			}
			this.thumbnailFormat = value;
		}
		public int GetThumbnailMode() {
			return this.thumbnailMode;
		}
		public void SetThumbnailMode(int value) {
			if (value < 0 || value > 2) {
				throw new ArchiveException(202, "ThumbnailMode must be set to 0, 1, or 2.");
			}
			this.thumbnailMode = value;
		}
		public int GetThumbnailSize() {
			return this.thumbnailSize;
		}
		/// <summary>
		/// Accepts 0 to 8. GetThumbnailSizeName turns 1 into "w64h64" through its default branch.
		/// </summary>
		public void SetThumbnailSize(int value) {
			if (value < 0 || value > 8) {
				throw new ArchiveException(202, "ThumbnailSize must be set to a value in the range 0-8 (inclusive).");
			}
			this.thumbnailSize = value;
		}

		/// <summary>
		/// The base reset runs before this class's own defaults are restored.
		/// </summary>
		public override void Reset() {
			base.Reset();
			this.ResetState();
		}

		/// <summary>
		/// Checks property names one after another. When J() holds, a branch returns the current
		/// value as a string (booleans as "True" or "False"). Otherwise it stores the value from
		/// A(), q() or H(). Integer settings go through their setters, so out-of-range values throw
		/// 202. Names that match nothing reach OAuth handling and then base.HandleProperty.
		/// </summary>
		protected internal override string HandleProperty(ArgumentReader property) {
			// The three account values can only be read. For a write, the combined condition fails
			// and the property falls through the whole chain to base.HandleProperty.
			if (property.L("AccountHomeNamespace") && property.J()) {
				return this.accountInfo.GetAccountHomeNamespace();
			}
			if (property.L("AccountHomePath") && property.J()) {
				return this.accountInfo.GetAccountHomePath();
			}
			if (property.L("AccountRootNamespace") && property.J()) {
				return this.accountInfo.GetAccountRootNamespace();
			}
			if (property.L("AllowCopySharedFolders")) {
				if (property.J()) {
					if (!this.allowCopySharedFolders) {
						return "False";
					}
					return "True";
				}
				this.allowCopySharedFolders = property.A();
			} else {
				if (property.L("AllowFolderDownloads")) {
					if (property.J()) {
						if (!this.allowFolderDownloads) {
							return "False";
						}
						return "True";
					}
					this.allowFolderDownloads = property.A();
				} else {
					if (property.L("AllowOwnershipTransfers")) {
						if (property.J()) {
							if (!this.allowOwnershipTransfers) {
								return "False";
							}
							return "True";
						}
						this.allowOwnershipTransfers = property.A();
					} else {
						if (property.L("ClientModifiedTime")) {
							if (property.J()) {
								return this.clientModifiedTime.i();
							}
							this.clientModifiedTime.u(property.q());
						} else {
							if (property.L("CreateLinkExpiration")) {
								if (property.J()) {
									return this.createLinkExpiration.i();
								}
								this.createLinkExpiration.u(property.q());
							} else {
								if (property.L("CreateLinkPassword")) {
									if (property.J()) {
										return this.createLinkPassword.i();
									}
									this.createLinkPassword.u(property.q());
								} else {
									if (property.L("CreateLinkVisibility")) {
										if (property.J()) {
											return this.BeginOutputObject().ToString();
										}
										this.SetCreateLinkVisibility(property.H());
									} else {
										if (property.L("DateFormat")) {
											if (property.J()) {
												return this.dateFormat.i();
											}
											this.dateFormat.u(property.q());
										} else {
											if (property.L("IfRevision")) {
												if (property.J()) {
													return this.GetRevisionId();
												}
												this.SetRevisionId(property.q());
											} else {
												if (property.L("IncludeDeleted")) {
													if (property.J()) {
														if (!this.includeDeleted) {
															return "False";
														}
														return "True";
													}
													this.includeDeleted = property.A();
												} else {
													if (property.L("IncludeMounted")) {
														if (property.J()) {
															if (!this.includeMounted) {
																return "False";
															}
															return "True";
														}
														this.includeMounted = property.A();
													} else {
														if (property.L("ListRevisionsMode")) {
															if (property.J()) {
																return this.GetNodeCount().ToString();
															}
															this.SetListRevisionsMode(property.H());
														} else {
															if (property.L("MaxResults")) {
																if (property.J()) {
																	return this.GetText().ToString();
																}
																this.SetMaxResults(property.H());
															} else {
																if (property.L("MaxRevisionResults")) {
																	if (property.J()) {
																		return this.BeginInputObject().ToString();
																	}
																	this.SetMaxRevisionResults(property.H());
																} else {
																	if (property.L("MaxSearchResults")) {
																		if (property.J()) {
																			return this.GetXPath().ToString();
																		}
																		this.SetMaxSearchResults(property.H());
																	} else {
																		if (property.L("MuteFileUploads")) {
																			if (property.J()) {
																				if (!this.muteFileUploads) {
																					return "False";
																				}
																				return "True";
																			}
																			this.muteFileUploads = property.A();
																		} else {
																			if (property.L("PermanentlyDelete")) {
																				if (property.J()) {
																					if (!this.permanentlyDelete) {
																						return "False";
																					}
																					return "True";
																				}
																				this.permanentlyDelete = property.A();
																			} else {
																				if (property.L("RecurseSubfolders")) {
																					if (property.J()) {
																						if (!this.recurseSubfolders) {
																							return "False";
																						}
																						return "True";
																					}
																					this.recurseSubfolders = property.A();
																				} else {
																					if (property.L("RenameIfExists")) {
																						if (property.J()) {
																							if (!this.IsRenameIfExists()) {
																								return "False";
																							}
																							return "True";
																						}
																						this.SetRenameIfExists(property.A());
																					} else {
																						if (property.L("ThumbnailFormat")) {
																							if (property.J()) {
																								return this.GetThumbnailFormat().ToString();
																							}
																							this.SetThumbnailFormat(property.H());
																						} else {
																							if (property.L("ThumbnailMode")) {
																								if (property.J()) {
																									return this.GetThumbnailMode().ToString();
																								}
																								this.SetThumbnailMode(property.H());
																							} else {
																								if (property.L("ThumbnailSize")) {
																									if (property.J()) {
																										return this.GetThumbnailSize().ToString();
																									}
																									this.SetThumbnailSize(property.H());
																								} else {
																									// OAuth properties are handled before LogLevel and
																									// before the base class, so the OAuth settings
																									// answer them first.
																									if (this.oauth != null && this.oauth.IsOAuthProperty(property)) {
																										return this.oauth.GetOAuthProperty(property);
																									}
																									if (property.L("LogLevel")) {
																										if (property.J()) {
																											return base.HandleProperty(property);
																										}
																										// A LogLevel write is passed to the OAuth settings
																										// as well as to the base class.
																										this.oauth.GetOAuthProperty(property);
																										return base.HandleProperty(property);
																									}
																									return base.HandleProperty(property);
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Every branch that stores a value ends here with an empty string.
			return "";
		}
		/// <summary>
		/// The source may be a path or a bare "id:" form but not an id-relative path. The
		/// destination accepts id-relative forms, and bare ids only when renameIfExists is set.
		/// Returns the new item's id, read from /json/metadata/id.
		/// </summary>
		public string CopyItem(string source, string destination) {
			TextBuffer sourcePath = new TextBuffer();
			TextBuffer destinationPath = new TextBuffer();
			this.NormalizePath("FromResource", source, true, false, true, false, false, sourcePath);
			this.NormalizePath("ToResourcePath", destination, true, true, this.renameIfExists, false, false, destinationPath);
			this.CopyOrMove(sourcePath.i(), destinationPath.i(), true);
			this.SetContent("/json/metadata/id");
			return base.GetText();
		}
		public string CreateFolder(string folder) {
			TextBuffer path = new TextBuffer();
			this.NormalizePath("NewFolderPath", folder, true, true, false, false, false, path);
			// An id-relative folder such as "id:abc/new" is rewritten against the path of "id:abc"
			// before it is sent.
			this.ResolveIdPath(path);
			base.BeginOutputObject();
			base.outputWriter.SC();
			this.WriteStringPair("path", path.i());
			this.WriteBool("autorename", this.renameIfExists);
			base.outputWriter.Se();
			this.X("https://api.dropboxapi.com/2/files/create_folder_v2", 2, base.outputWriter.L());
			this.SetContent("/json/metadata/id");
			return base.GetText();
		}
		/// <summary>
		/// The parent_rev field is written only when a revision id is set. PermanentlyDelete
		/// decides which delete endpoint is used.
		/// </summary>
		public void DeleteItem(string resource) {
			TextBuffer path = new TextBuffer();
			this.NormalizePath("Resource", resource, true, true, true, false, false, path);
			base.BeginOutputObject();
			base.outputWriter.SC();
			this.WriteStringPair("path", path.i());
			this.WriteFieldIfPresent("parent_rev", this.revisionId.i(), 2);
			base.outputWriter.Se();
			this.X((this.permanentlyDelete ? "https://api.dropboxapi.com/2/files/permanently_delete" : "https://api.dropboxapi.com/2/files/delete_v2"), 2, base.outputWriter.L());
		}
		public void DownloadItem(string resource) {
			TextBuffer path = new TextBuffer();
			// Downloads are the only calls that accept a revision id ("rev:...") as the resource.
			this.NormalizePath("Resource", resource, true, true, true, true, false, path);
			EntryMetadata entry = new EntryMetadata();
			// Metadata is needed to tell folders from files and to detect exportable files. It
			// comes from resultItems when the item was listed earlier.
			this.LookupMetadata(path.i(), entry);
			bool isFolder = entry.SL() == 1;
			if (isFolder && !this.allowFolderDownloads) {
				// A folder downloads as a zip, but only when AllowFolderDownloads is enabled;
				// otherwise error 607 is thrown.
				throw new ArchiveException(607, "The AllowFolderDownloads configuration setting must be enabled before attempting to download a folder resource.");
			}
			bool isExport = !isFolder && this.P(entry.K()) > 0;
			base.BeginOutputObject();
			base.outputWriter.SC();
			this.WriteStringPair("path", path.i());
			if (!isFolder && this.downloadType == 1) {
				// The path field has already been written, so the path buffer is reused to hold
				// each thumbnail option name in turn.
				this.GetThumbnailFormatName(this.thumbnailFormat, path);
				this.WriteStringPair("format", path.i());
				this.GetThumbnailModeName(this.thumbnailMode, path);
				this.WriteStringPair("mode", path.i());
				this.GetThumbnailSizeName(this.thumbnailSize, path);
				this.WriteStringPair("size", path.i());
			}
			base.outputWriter.Se();
			// The request description travels as the "arg" parameter rather than as a body.
			this.Ag("arg", base.outputWriter.L());
			if (isFolder) {
				this.Download("https://content.dropboxapi.com/2/files/download_zip", false);
			} else {
				// For an exported file with a non-empty dcw and no ddc, "." plus the export
				// extension is appended to dcw unless the Hl check on the local name matches it.
				if (isExport && this.dcw.n() > 0 && this.ddc == null) {
					TextBuffer extension = new TextBuffer();
					TextBuffer localName = new TextBuffer();
					extension.u(".");
					extension.H(entry.K());
					extension.v();
					localName.u(this.dcw.s());
					localName.v();
					if (!localName.Hl(extension.i())) {
						this.dcw.W(".");
						this.dcw.W(entry.K());
						this.TY(this.dcw);
					}
				}
				// Type 0 uses export for exportable files and the plain download otherwise, and
				// only the plain download is passed true for resuming. Thumbnails (1) and previews
				// (2) are never resumed.
				switch (this.downloadType) {
				case 0:
					this.Download((isExport ? "https://content.dropboxapi.com/2/files/export" : "https://content.dropboxapi.com/2/files/download"), !isExport);
					break;
				case 1:
					this.Download("https://content.dropboxapi.com/2/files/get_thumbnail", false);
					break;
				case 2:
					this.Download("https://content.dropboxapi.com/2/files/get_preview", false);
					break;
				}
			}
		}
		public void ListFolder(string folder) {
			TextBuffer path = new TextBuffer();
			// allowEmpty is true, so "" is sent unchanged as the path to list.
			this.NormalizePath("FolderResource", folder, true, true, true, false, true, path);
			this.ListEntries(1, path.i(), "");
		}
		public void MoveItem(string source, string destination) {
			TextBuffer sourcePath = new TextBuffer();
			TextBuffer destinationPath = new TextBuffer();
			this.NormalizePath("FromResource", source, true, false, true, false, false, sourcePath);
			// Same path rules as CopyItem. The last argument false makes CopyOrMove use the move
			// endpoint and send allow_ownership_transfer.
			this.NormalizePath("ToResourcePath", destination, true, true, this.renameIfExists, false, false, destinationPath);
			this.CopyOrMove(sourcePath.i(), destinationPath.i(), false);
		}
		public string UploadFile(string resource) {
			TextBuffer mode = new TextBuffer();
			// The mode is chosen in this order: "update" when a revision id is set; otherwise
			// "overwrite" when renaming is off and base.V holds; otherwise "add".
			if (this.revisionId.u() > 0) {
				mode.u("update");
			} else {
				if (!this.renameIfExists && base.V) {
					mode.u("overwrite");
				} else {
					mode.u("add");
				}
			}
			TextBuffer path = new TextBuffer();
			// The "add" mode is the only case in which a bare "id:" resource is refused.
			this.NormalizePath("NewFileResource", resource, true, true, !mode.HQ("add"), false, false, path);
			this.Upload(path.i(), mode.i());
			// Returns the uploaded file's id from /json/id.
			this.SetContent("/json/id");
			return base.GetText();
		}
		/// <summary>
		/// Builds the upload "arg" JSON. For the final step of a resumable upload with offset 4096,
		/// it produces {"cursor":{"session_id":..,"offset":4096},"commit":{"path":..,...}};
		/// otherwise only the inner commit fields are written.
		/// </summary>
		private void BuildUploadArgument(string path, string mode, long offset, TextBuffer result) {
			base.BeginOutputObject();
			base.outputWriter.SC();
			if (offset > 0L && this.dda) {
				if (this.uploadSessionId.u() == 0) {
					// Committing needs the session started by UploadChunk; without it, error 508
					// is thrown.
					throw new ArchiveException(508, "UploadSessionId must be set before attempting to commit a resumable upload.");
				}
				base.outputWriter.uH("cursor");
				base.outputWriter.SC();
				this.WriteStringPair("session_id", this.uploadSessionId.i());
				this.WriteLong("offset", offset);
				base.outputWriter.Se();
				base.outputWriter.uH("commit");
				base.outputWriter.SC();
			}
			this.WriteStringPair("path", path);
			// The update mode becomes an object carrying the ".tag" and the expected revision id.
			// Other modes are written as a plain string.
			if (this.v(mode, "update") == 0) {
				base.outputWriter.uH("mode");
				base.outputWriter.SC();
				this.WriteStringPair(".tag", mode);
				this.WriteStringPair("update", this.revisionId.i());
				base.outputWriter.Se();
			} else {
				this.WriteStringPair("mode", mode);
			}
			this.WriteBool("autorename", this.renameIfExists);
			// The user's time is converted from DateFormat into the API's ISO form. ConvertDate
			// returns the text unchanged when either the value or DateFormat is empty.
			this.WriteFieldIfPresent("client_modified", this.ConvertDate(this.clientModifiedTime.i(), this.dateFormat.i(), "yyyy-MM-ddTHH:mm:ssZ"), 2);
			this.WriteBool("mute", this.muteFileUploads);
			base.outputWriter.Se();
			// Closes the commit object opened for the resumable case, so the braces stay balanced.
			if (offset > 0L && this.dda) {
				base.outputWriter.Se();
			}
			result.u(base.outputWriter.L());
		}
		/// <summary>
		/// Returns the value in the first form that the flags allow. Empty, id-relative, bare-id
		/// and revision forms are kept as given; a plain path gets a leading "/" and must pass
		/// IsValidPath. Anything else throws error 604 naming both the value and parameterName.
		/// </summary>
		private void NormalizePath(string parameterName, string value, bool allowPath, bool allowIdRelative, bool allowId, bool allowRevision, bool allowEmpty, TextBuffer result) {
			TextBuffer trimmed = new TextBuffer();
			trimmed.u(value);
			// A single trailing "/" is dropped first, so "/docs/" is handled as "/docs".
			if (trimmed.u() > 0 && trimmed.HT(trimmed.u() - 1) == '/') {
				trimmed.y(0, trimmed.u() - 1);
			}
			if (allowEmpty && trimmed.u() == 0 || (allowIdRelative && this.IsIdRelativePath(trimmed.i()) || (allowId && this.IsIdPath(trimmed.i()) || (allowRevision && this.IsRevisionId(trimmed.i()))))) {
				result.u(trimmed.i());
				return;
			}
			// For example, "docs/a.txt" becomes "/docs/a.txt". A result that IsValidPath rejects
			// is cleared before the error is raised.
			if (allowPath && trimmed.u() > 0) {
				if (trimmed.HT(0) != '/') {
					result.u("/");
				}
				result.H(trimmed.i());
				if (this.IsValidPath(result.i())) {
					return;
				}
				result.B();
			}
			trimmed.O("Invalid value \"%s\" provided for the '%s' parameter.", new object[]
			{
				value,
				parameterName
			});
			throw new ArchiveException(604, trimmed.i());
		}
		private void CopyOrMove(string sourcePath, string destinationPath, bool copy) {
			base.BeginOutputObject();
			base.outputWriter.SC();
			this.WriteStringPair("from_path", sourcePath);
			this.WriteStringPair("to_path", destinationPath);
			this.WriteBool("autorename", this.renameIfExists);
			// The copy sends allow_shared_folder from AllowCopySharedFolders, and the move sends
			// allow_ownership_transfer from AllowOwnershipTransfers.
			this.WriteBool((copy ? "allow_shared_folder" : "allow_ownership_transfer"), (copy ? this.allowCopySharedFolders : this.allowOwnershipTransfers));
			base.outputWriter.Se();
			this.X((copy ? "https://api.dropboxapi.com/2/files/copy_v2" : "https://api.dropboxapi.com/2/files/move_v2"), 2, base.outputWriter.L());
		}
		/// <summary>
		/// When Y is positive, a Range header starting at Y is added to the extra headers; Y = 1024
		/// gives "Range: bytes=1024-". suppressContentType keeps Content-Type off this request. The
		/// finally block restores the caller's headers even when the request throws.
		/// </summary>
		private void Download(string url, bool allowResume) {
			TextBuffer headers = new TextBuffer();
			TextBuffer originalHeaders = new TextBuffer();
			try {
				this.Ol(allowResume);
				originalHeaders.u(this.GetOtherHeaders());
				if (this.Y > 0L) {
					headers.u(this.GetOtherHeaders());
					originalHeaders.u(this.GetOtherHeaders());
					if (headers.u() > 0 && !headers.Hl("\r\n")) {
						headers.H("\r\n");
					}
					headers.H("Range: bytes=");
					headers.i(this.Y);
					headers.H("-\r\n");
					this.SetOtherHeaders(headers.i());
				}
				this.suppressContentType = true;
				this.Oq(allowResume);
				this.s(url, 2, "", false);
			} finally {
				this.SetOtherHeaders(originalHeaders.i());
				this.xv();
			}
			// Runs only after the request and the header restore have finished.
			this.D(this.transferBuffer, allowResume);
		}
		/// <summary>
		/// Returns the first cached entry that matches on t(), A() or m(). A resource whose P is
		/// zero returns null and never matches.
		/// </summary>
		private EntryMetadata FindCachedEntry(string resource) {
			if (this.P(resource) == 0) {
				return null;
			}
			for (int index = 0; index < this.resultItems.Count; index++) {
				EntryMetadata entry = (EntryMetadata)this.resultItems[index];
				if (this.v(resource, entry.t()) == 0 || this.W(resource, entry.A()) == 0 || this.v(resource, entry.m()) == 0) {
					return entry;
				}
			}
			return null;
		}
		private void LookupMetadata(string resource, EntryMetadata result) {
			EntryMetadata cached = this.FindCachedEntry(resource);
			if (cached != null) {
				// The cached entry is copied into the caller's object through SB rather than
				// returned, so the caller's instance is filled either way.
				result.SB(cached);
				return;
			}
			this.GetMetadata(resource, result);
		}
		/// <summary>
		/// Returns the value unchanged if it or either format is empty. With an empty DateFormat,
		/// for example, server timestamps stay in their ISO form.
		/// </summary>
		private string ConvertDate(string value, string sourceFormat, string targetFormat) {
			if (this.P(value) == 0 || this.P(sourceFormat) == 0 || this.P(targetFormat) == 0) {
				return value;
			}
			DateTimeFormatter formatter = new DateTimeFormatter(value, sourceFormat);
			return formatter.m(targetFormat);
		}
		/// <summary>
		/// Mode 0 throws error 508, so ListEntries resolves 0 to 1 or 2 before calling this.
		/// </summary>
		private void GetRevisionsModeName(int mode, TextBuffer result) {
			if (mode == 1) {
				result.u("path");
				return;
			}
			if (mode == 2) {
				result.u("id");
				return;
			}
			throw new ArchiveException(508, "Invalid list revisions mode.");
		}
		private void GetFileStatusName(int status, TextBuffer result) {
			if (status == 1) {
				result.u("deleted");
				return;
			}
			result.u("active");
		}
		/// <summary>
		/// Always asks the server, with no cache lookup, and parses the response root as a single
		/// entry.
		/// </summary>
		protected internal void GetMetadata(string path, EntryMetadata entry) {
			base.BeginOutputObject();
			base.outputWriter.SC();
			this.WriteStringPair("path", path);
			this.WriteBool("include_deleted", this.includeDeleted);
			base.outputWriter.Se();
			this.X("https://api.dropboxapi.com/2/files/get_metadata", 2, base.outputWriter.L());
			this.ParseEntry("/json", entry);
		}
		private void GetThumbnailFormatName(int format, TextBuffer result) {
			if (format == 1) {
				result.u("png");
				return;
			}
			result.u("jpeg");
		}
		private void GetThumbnailModeName(int mode, TextBuffer result) {
			switch (mode) {
			case 1:
				result.u("bestfit");
				return;
			case 2:
				result.u("fitone_bestfit");
				return;
			default:
				result.u("strict");
				return;
			}
		}
		/// <summary>
		/// The setter allows only 0 to 8, so the default branch here is reached for 1.
		/// </summary>
		private void GetThumbnailSizeName(int size, TextBuffer result) {
			switch (size) {
			case 0:
				result.u("w32h32");
				return;
			case 2:
				result.u("w128h128");
				return;
			case 3:
				result.u("w256h256");
				return;
			case 4:
				result.u("w480h320");
				return;
			case 5:
				result.u("w640h480");
				return;
			case 6:
				result.u("w960h640");
				return;
			case 7:
				result.u("w1024h768");
				return;
			case 8:
				result.u("w2048h1536");
				return;
			default:
				result.u("w64h64");
				return;
			}
		}
		/// <summary>
		/// "" is valid, and so is "/docs" if it passes the F check against "/" and contains no
		/// "id:". "/" alone has length 1 and fails.
		/// </summary>
		private bool IsValidPath(string path) {
			int length = this.P(path);
			return length == 0 || (length > 1 && this.F("/", path, 1) == 0 && !path.Contains("id:"));
		}
		/// <summary>
		/// "id:abc/x" passes: its P of 8 is above 6, it has the id prefix, and a "/" appears at
		/// index 6.
		/// </summary>
		private bool IsIdRelativePath(string path) {
			return this.P(path) > 6 && this.F("id:", path, 3) == 0 && path.IndexOf('/', 4) >= 4;
		}
		/// <summary>
		/// "id:abc" passes. Any "/" makes it id-relative instead.
		/// </summary>
		private bool IsIdPath(string path) {
			return this.P(path) > 3 && this.F("id:", path, 3) == 0 && path.IndexOf('/') == -1;
		}
		/// <summary>
		/// The bare prefix "rev:" fails, because P must be greater than 4.
		/// </summary>
		private bool IsRevisionId(string value) {
			return this.P(value) > 4 && this.F("rev:", value, 4) == 0;
		}
		/// <summary>
		/// List types 0 and 1 go to list_folder (or /continue when a cursor is stored), 2 goes to
		/// list_revisions and 3 goes to search. After the call, the next cursor is stored and
		/// lastListType is recorded for the next call.
		/// </summary>
		private void ListEntries(int listType, string path, string query) {
			TextBuffer url = new TextBuffer();
			TextBuffer modeName = new TextBuffer();
			bool isContinuation = false;
			base.BeginOutputObject();
			base.outputWriter.SC();
			switch (listType) {
			case 0:
			case 1:
			{
				TextBuffer cursor = new TextBuffer();
				if (listType == 1) {
					// Type 1 continues whenever listPath holds a cursor. Type 0 prefers folderPath
					// and falls back to rootPath, but only folderPath counts as a continuation.
					isContinuation = (this.listPath.u() > 0);
					cursor.Hn(this.listPath);
				} else {
					isContinuation = (this.folderPath.u() > 0);
					cursor.Hn(isContinuation ? this.folderPath : this.rootPath);
				}
				url.u("https://api.dropboxapi.com/2/files/list_folder");
				if (cursor.u() > 0) {
					url.H("/continue");
					this.WriteStringPair("cursor", cursor.i());
				} else {
					this.WriteStringPair("path", path);
					this.WriteBool("recursive", this.recurseSubfolders);
					this.WriteBool("include_deleted", this.includeDeleted);
					this.WriteBool("include_mounted_folders", this.includeMounted);
					if (this.maxResults > 0) {
						this.WriteInt("limit", this.maxResults);
					}
				}
				break;
			}
			case 2:
			{
				// Mode 0 picks "id" for bare "id:" paths and "path" for everything else.
				int mode = (this.listRevisionsMode != 0) ? this.listRevisionsMode : (this.IsIdPath(path) ? 2 : 1);
				url.u("https://api.dropboxapi.com/2/files/list_revisions");
				this.GetRevisionsModeName(mode, modeName);
				this.WriteStringPair("path", path);
				this.WriteStringPair("mode", modeName.i());
				if (this.maxRevisionResults > 0) {
					this.WriteInt("limit", this.maxRevisionResults);
				}
				break;
			}
			case 3:
				// A stored search cursor continues the earlier search and ignores query and path.
				if (this.searchCursor.u() > 0) {
					isContinuation = true;
					url.u("https://api.dropboxapi.com/2/files/search/continue_v2");
					this.WriteStringPair("cursor", this.searchCursor.i());
				} else {
					StringList values = new StringList();
					url.u("https://api.dropboxapi.com/2/files/search_v2");
					this.WriteStringPair("query", query);
					base.outputWriter.uH("options");
					base.outputWriter.SC();
					this.WriteFieldIfPresent("path", path, 2);
					this.GetFileStatusName(this.searchFileStatus, modeName);
					this.WriteStringPair("file_status", modeName.i());
					this.WriteBool("filename_only", this.searchFilenameOnly);
					// Comma-separated categories and extensions become arrays. The same values
					// list is passed to q for both fields.
					this.q(this.searchCategories.i(), ",", values);
					this.WriteArrayIfAny("file_categories", values, 2);
					this.q(this.searchExtensions.i(), ",", values);
					this.WriteArrayIfAny("file_extensions", values, 2);
					if (this.maxSearchResults > 0) {
						this.WriteInt("max_results", this.maxSearchResults);
					}
					base.outputWriter.Se();
				}
				break;
			}
			base.outputWriter.Se();
			this.X(url.i(), 2, base.outputWriter.L());
			// Results build up across calls only when p holds, the list type is the same as last
			// time and this call continued a stored cursor. Otherwise the list is cleared before
			// parsing.
			if (!base.p || this.lastListType != listType || !isContinuation) {
				this.resultItems.Clear();
			}
			this.ParseEntries();
			if (listType != 2) {
				bool hasMore = this.PathExists("/json/has_more") && base.IsTrueLiteral();
				switch (listType) {
				case 0:
					// If has_more is true, the cursor goes to folderPath and rootPath is cleared;
					// if not, folderPath is cleared and the cursor goes to rootPath. A later
					// type-0 call then continues from rootPath, but still clears results first.
					this.SetFolderPath(hasMore && this.PathExists("/json/cursor") ? base.GetText() : "");
					this.SetRootPath(!hasMore && this.PathExists("/json/cursor") ? base.GetText() : "");
					break;
				case 1:
					this.HasPath(hasMore && this.PathExists("/json/cursor") ? base.GetText() : "");
					break;
				case 3:
					this.SetSearchCursor(hasMore && this.PathExists("/json/cursor") ? base.GetText() : "");
					break;
				}
			}
			this.lastListType = listType;
		}
		/// <summary>
		/// Search responses nest each item under matches/[i]/metadata/metadata, and list responses
		/// under entries/[i]. The count comes from base.GetNodeCount for the node located last.
		/// </summary>
		private void ParseEntries() {
			TextBuffer entryPath = new TextBuffer();
			bool isDeleted = this.PathExists("/json/is_deleted") && base.IsTrueLiteral();
			bool isSearch = this.PathExists("/json/matches");
			if (!isSearch) {
				this.SetContent("/json/entries");
			}
			int count = base.GetNodeCount();
			// Indexes start at 1 to match the path syntax "[%d]" used below.
			for (int index = 1; index <= count; index++) {
				EntryMetadata entry = new EntryMetadata();
				entryPath.O(isSearch ? "/json/matches/[%d]/metadata/metadata" : "/json/entries/[%d]", new object[]
				{
					index
				});
				this.ParseEntry(entryPath.i(), entry);
				// A top-level is_deleted of true marks every entry in the response as deleted.
				if (isDeleted) {
					entry.B(true);
				}
				this.resultItems.Add(entry);
				// Each entry is added to resultItems before its event is forwarded.
				this.ForwardEntryEvent(entry.t(), entry.y(), entry.A(), entry.SL(), entry.B(), entry.SH(), entry.L(), entry.m(), entry.O(), entry.e());
			}
		}
		/// <summary>
		/// A ".tag" of "folder" gives type 1 and anything else type 0, and "deleted" sets the
		/// deleted flag. Deleted entries keep only their name and lowered path.
		/// </summary>
		private void ParseEntry(string path, EntryMetadata entry) {
			TextBuffer value = new TextBuffer();
			bool isFile = true;
			if (this.HasCombinedPath(path, "/.tag")) {
				value.u(base.GetText());
				entry.B(value.HQ("deleted"));
				isFile = !value.HQ("folder");
			}
			entry.Sq(isFile ? 0 : 1);
			if (this.HasCombinedPath(path, "/name")) {
				entry.m(base.GetText());
			}
			if (this.HasCombinedPath(path, "/path_lower")) {
				entry.H(base.GetText());
			}
			if (entry.e()) {
				return;
			}
			if (this.HasCombinedPath(path, "/id")) {
				entry.J(base.GetText());
			}
			// Permission codes: 0 by default, 2 for traverse-only folders, 3 for folders with no
			// access, 1 for read-only items. The first matching check wins.
			entry.i(0);
			if (this.HasCombinedPath(path, "/sharing_info")) {
				if (!isFile && this.HasCombinedPath(path, "/sharing_info/traverse_only") && base.IsTrueLiteral()) {
					entry.i(2);
				} else {
					if (!isFile && this.HasCombinedPath(path, "/sharing_info/no_access") && base.IsTrueLiteral()) {
						entry.i(3);
					} else {
						if (this.HasCombinedPath(path, "/sharing_info/read_only") && base.IsTrueLiteral()) {
							entry.i(1);
						}
					}
				}
				if (!isFile && this.HasCombinedPath(path, "/sharing_info/shared_folder_id")) {
					entry.X(base.GetText());
				}
				if (this.HasCombinedPath(path, "/sharing_info/parent_shared_folder_id")) {
					entry.e(base.GetText());
				}
			}
			if (isFile) {
				if (this.HasCombinedPath(path, "/client_modified")) {
					entry.q(this.ConvertDate(base.GetText(), "yyyy-MM-ddTHH:mm:ssZ", this.dateFormat.i()));
				}
				if (this.HasCombinedPath(path, "/export_info/export_as")) {
					entry.u(base.GetText());
				}
				if (this.HasCombinedPath(path, "/content_hash")) {
					entry.W(base.GetText());
				}
				if (this.HasCombinedPath(path, "/server_modified")) {
					entry.v(this.ConvertDate(base.GetText(), "yyyy-MM-ddTHH:mm:ssZ", this.dateFormat.i()));
				}
				// The "rev:" prefix is added so the value matches what SetRevisionId accepts. The
				// length check avoids storing the bare prefix when rev is empty.
				if (this.HasCombinedPath(path, "/rev")) {
					value.u("rev:");
					value.H(base.GetText());
					if (value.u() > 4) {
						entry.A(value.i());
					}
				}
				if (this.HasCombinedPath(path, "/size")) {
					entry.Si(this.ReadLong());
				}
			}
		}
		/// <summary>
		/// Only id-relative paths change. For "id:abc/new", the metadata of "id:abc" is fetched and
		/// that id prefix is replaced with the entry's A(), giving a path such as "/docs/new".
		/// </summary>
		private void ResolveIdPath(TextBuffer path) {
			if (!this.IsIdRelativePath(path.i())) {
				return;
			}
			TextBuffer idPart = new TextBuffer();
			EntryMetadata entry = new EntryMetadata();
			idPart.u(path.i());
			idPart.y(0, idPart.HE('/'));
			this.GetMetadata(idPart.i(), entry);
			path.m(idPart.i(), entry.A());
		}
		private void Upload(string path, string mode) {
			// Resuming (dda with a positive Y) needs an existing session; without one, error 609
			// is thrown.
			if (this.dda && this.Y > 0L && this.uploadSessionId.u() == 0) {
				throw new ArchiveException(609, "UploadSessionId must be set before attempting to resume an upload.");
			}
			this.xG();
			TextBuffer localPath = new TextBuffer();
			bool usesLocalCopy = false;
			long length = this.Ov(this.transferBuffer);
			// When there is data or dde is set and t() holds, a local file from OD is written and
			// the length is recomputed from it. usesLocalCopy makes the finally block pass that
			// path to OO.
			if (length > 0L || this.dde != null) {
				if (this.t()) {
					this.OD(localPath);
					this.H(localPath.i(), true, this.transferBuffer, this.dde);
					usesLocalCopy = true;
					length = this.OS(localPath.i());
				}
			}
			TextBuffer contentType = new TextBuffer();
			TextBuffer headers = new TextBuffer();
			// The content type, headers and redirect setting are saved here, because the upload
			// changes them and the finally block puts them back.
			int previousSetting = this.GetFollowRedirects();
			try {
				contentType.u(this.GetContentType());
				headers.u(this.GetOtherHeaders());
				this.xW();
				this.SetContentType("application/octet-stream");
				this.ddl = true;
				TextBuffer argument = new TextBuffer();
				// Chunked path: m sends the data in chunks through UploadChunk, then finish
				// commits the file, and the session id is cleared so the next upload starts a new
				// session.
				if (length > 0L && this.dda) {
					this.SetFollowRedirects(0);
					this.m(length, this.transferBuffer, localPath.i());
					this.BuildUploadArgument(path, mode, length, argument);
					this.Ag("arg", argument.i());
					this.X("https://content.dropboxapi.com/2/files/upload_session/finish", 2, "");
					this.uploadSessionId.B();
				} else {
					this.BuildUploadArgument(path, mode, length, argument);
					this.Ag("arg", argument.i());
					this.SendUpload(length, localPath.i());
				}
			} finally {
				if (usesLocalCopy) {
					this.OO(localPath.i());
				}
				this.SetContentType(contentType.i());
				this.SetOtherHeaders(headers.i());
				this.SetFollowRedirects(previousSetting);
				this.ddl = false;
				this.FinishRequest();
			}
		}
		/// <summary>
		/// When Oy accepts the local path, the bytes from transferBuffer are posted directly.
		/// Otherwise X sends an empty body. xe runs even if sending fails.
		/// </summary>
		private void SendUpload(long length, string localPath) {
			try {
				this.Oe(length);
				if (this.Oy(localPath)) {
					this.SendRequest("https://content.dropboxapi.com/2/files/upload", 2, this.transferBuffer.e(), this.transferBuffer.y(), true);
				} else {
					this.X("https://content.dropboxapi.com/2/files/upload", 2, "");
				}
			} finally {
				this.xe();
			}
		}
		/// <summary>
		/// The first chunk starts a session and must receive a session_id, or error 600 is thrown.
		/// Later chunks append at offset Y. Y grows by each chunk's size: after a 4096-byte chunk
		/// from 0, the next append uses offset 4096.
		/// </summary>
		protected internal override void UploadChunk(BufferState buffer, long offset) {
			bool isFirst = this.uploadSessionId.u() == 0;
			if (!isFirst) {
				TextBuffer argument = new TextBuffer();
				argument.O("{\"cursor\":{\"session_id\":\"%s\",\"offset\":%lld}}", new object[]
				{
					this.uploadSessionId.i(),
					this.Y
				});
				this.Ag("arg", argument.i());
			}
			this.SendRequest(isFirst ? "https://content.dropboxapi.com/2/files/upload_session/start" : "https://content.dropboxapi.com/2/files/upload_session/append_v2", 2, buffer.e(), buffer.y(), isFirst);
			if (isFirst) {
				if (!this.PathExists("/json/session_id")) {
					throw new ArchiveException(600, "Failed to create upload session.");
				}
				this.uploadSessionId.u(base.GetText());
			}
			this.Y += buffer.y();
		}
		/// <summary>
		/// Unless skipQueryParameters is set, the stored query parameters and any "?a=1&amp;b=2"
		/// already in the URL are passed to Ag, and the URL is cut at "?". The query is then
		/// rebuilt from ddk, with the first pair after "?" and the rest after "&amp;".
		/// </summary>
		private void BuildUrl(string url, TextBuffer result) {
			result.u(url);
			result.J();
			if (this.skipQueryParameters) {
				return;
			}
			for (int index = 0; index < this.queryParameters.Count; index++) {
				QueryParameter2 parameter = (QueryParameter2)this.queryParameters[index];
				this.Ag(parameter.H(), parameter.L());
			}
			int queryStart = result.HE('?');
			if (queryStart > -1) {
				StringList pairs = new StringList();
				this.q(result.Hu(queryStart + 1), "&", pairs);
				result.y(0, queryStart);
				TextBuffer name = new TextBuffer();
				TextBuffer value = new TextBuffer();
				for (int pairIndex = 0; pairIndex < pairs.K(); pairIndex++) {
					name.u(pairs.W(pairIndex));
					int separator = name.HE('=');
					// A pair that starts with "=" is skipped. A pair with no "=", or with "=" as
					// its last character, is added unchanged with an empty value.
					if (separator >= 0 && separator < name.u() - 1) {
						if (separator <= 0) {
							continue;
						}
						value.u(name.Hu(separator + 1));
						name.y(0, separator);
					} else {
						value.B();
					}
					this.Ag(name.i(), value.i());
				}
			}
			for (int k = 0; k < this.ddk.Count; k++) {
				QueryParameter2 requestParameter = (QueryParameter2)this.ddk[k];
				result.C((k > 0) ? '&' : '?');
				result.HC(requestParameter.H());
				result.C('=');
				result.HC(requestParameter.L());
			}
		}
		/// <summary>
		/// A negative length means the whole array is sent.
		/// </summary>
		protected internal override void SendRequest(string url, int method, byte[] data, int length, bool expectResponse) {
			if (length < 0) {
				length = data.Length;
			}
			// The OAuth token is used only when a token exists, suppression is off and no explicit
			// authorization was set. With automatic refresh on, it is renewed before being
			// applied.
			if (this.oauth.HasAccessToken() && !this.suppressAuthorization && this.authorization.u() == 0) {
				if (this.oauth.IsAutomaticRefresh()) {
					this.oauth.Authorize(false);
				}
				base.SetAuthorization(this.oauth.GetAccessToken());
			}
			TextBuffer requestUrl = new TextBuffer();
			TextBuffer savedAuthorization = new TextBuffer();
			TextBuffer savedContentType = new TextBuffer();
			try {
				// Suppressed values are blanked for this request only and restored in finally. A
				// saved value that was already empty is simply not restored.
				if (this.suppressAuthorization) {
					savedAuthorization.u(base.GetAuthorization());
					base.SetAuthorization("");
				}
				if (this.suppressContentType) {
					savedContentType.u(this.GetContentType());
					this.SetContentType("");
				}
				this.BuildUrl(url, requestUrl);
				this.SetUrl(requestUrl.i());
				this.SetPostDataRange(data, 0, length);
				this.s(method, expectResponse);
			} finally {
				if (savedAuthorization.u() > 0) {
					base.SetAuthorization(savedAuthorization.i());
				}
				if (savedContentType.u() > 0) {
					this.SetContentType(savedContentType.i());
				}
				// Upload sets ddl so that xW is not called here in the middle of an upload, and
				// clears it itself when finished.
				if (!this.ddl) {
					this.xW();
				}
				this.xy();
				this.FinishRequest();
			}
		}
		/// <summary>
		/// Resets the one-shot flags so that a suppression set for one request never reaches the
		/// next.
		/// </summary>
		protected internal override void FinishRequest() {
			this.suppressAuthorization = false;
			this.suppressContentType = false;
			this.skipQueryParameters = false;
			base.FinishRequest();
		}
		/// <summary>
		/// Builds "Server Error [tag]" from /json/error/.tag and adds user_message if present,
		/// otherwise error_summary followed by a period. A response that cannot be parsed gets a
		/// fixed message instead.
		/// </summary>
		protected internal override void HandleError(TextBuffer response) {
			TextBuffer message = new TextBuffer();
			base.BeginInputObject();
			try {
				this.inputBuffer.u(response.i());
				this.inputBuffer.SL();
				this.inputBuffer.uT("/json/error/.tag");
				message.O("Server Error [%s]", new object[]
				{
					base.GetText()
				});
				if (this.PathExists("/json/user_message")) {
					message.C(": %s", new object[]
					{
						base.GetText()
					});
				} else {
					if (this.PathExists("/json/error_summary")) {
						message.C(": %s", new object[]
						{
							base.GetText()
						});
						message.HK('.');
					}
				}
			} catch (System.Exception) {
				message.u("Unable to parse the response error from the received data.");
			}
			// Errors that match invalid_access_token or expired_access_token through Ho throw 603,
			// so they can be told apart from the general 600.
			if (message.Ho("invalid_access_token") || message.Ho("expired_access_token")) {
				throw new ArchiveException(603, message.i());
			}
			throw new ArchiveException(600, message.i());
		}
		/// <summary>
		/// This method and the two below pass events to the owner when it is an IEventSink, and
		/// drop them otherwise.
		/// </summary>
		public override void NotifyStatus(int eventId, int value, bool[] result) {
			if (this.eventSink != null) {
				this.eventSink.NotifyStatus(eventId, value, result);
			}
		}
		public void ForwardEntryEvent(string id, string name, string path, int entryType, string modifiedTime, long size, int permission, string revision, string contentHash, bool isDeleted) {
			if (this.eventSink != null) {
				this.eventSink.ForwardEntryEvent(id, name, path, entryType, modifiedTime, size, permission, revision, contentHash, isDeleted);
			}
		}
		public void ForwardFolderEvent(string id, string name, string path, string parentId, int accessType, int memberCount, string url) {
			if (this.eventSink != null) {
				this.eventSink.ForwardFolderEvent(id, name, path, parentId, accessType, memberCount, url);
			}
		}
	}
}
