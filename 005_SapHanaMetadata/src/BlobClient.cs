/*
 * Drives Azure Blob Storage REST calls for one storage account. The public methods check the
 * container and their arguments, build an account URL through BuildUrl, queue query parameters and
 * headers, and hand off to SendRequest. SendRequest rebuilds the query string, parses the extra
 * header text, attaches authorization, sends, and always ends in FinishRequest. Results come back
 * through shared fields: listings fill blobs, containers and prefixList, property reads fill blobs
 * and metadata, and copies fill the copy status fields, while parsed items are also forwarded to
 * the owner when it implements IBlobEventSink. Block blob uploads above the size limit go through
 * UploadInBlocks and UploadChunk, which record Uncommitted blocks and then commit them with
 * PutBlockList.
 */
using SapHana.Metadata;
namespace SapHana.Metadata {
  internal class BlobClient : RequestBase, IBlobEventSink, IAuthContext, IMetadataSink {
    /// <summary>
    /// Stays -1 until RefreshBlobProperties reads x-ms-blob-committed-block-count. It is exposed
    /// only for reading, through the AppendedBlockCount property.
    /// </summary>
    long appendedBlockCount = -1;
    bool autoAddBlocks = true;
    bool encodeBlockIds = true;
    bool includeSnapshots = false;
    bool includeSoftDeleted = false;
    bool includeUncommittedBlobs = false;
    int leaseBreakPeriod = -1;
    bool listWithMetadata = false;
    /// <summary>
    /// -1 leaves the maxresults query parameter out, because ListBlobs and ListContainers pass
    /// maxResults &gt; 0 as the condition for adding it.
    /// </summary>
    int maxResults = -1;
    bool sendMetadata = false;
    bool sendMetadataOnCopy = false;
    bool sendMetadataOnPutBlockList = false;
    bool sendMetadataOnSnapshot = false;
    /// <summary>
    /// 268435456 bytes is 256 × 1024 × 1024. Block blob data larger than this is sent through
    /// UploadInBlocks, and -1 turns that split off (see CreateBlob).
    /// </summary>
    long simpleUploadLimit = 268435456;
    bool storePrefixList = false;
    bool useSsl = true;
    ObjectList reservedItems = new ObjectList();
    ObjectList blobs = new ObjectList();
    /// <summary>
    /// Block list committed by PutBlockList. It is filled by AddBlock, by ParseBlockListString, or
    /// by PutBlock when autoAddBlocks is set.
    /// </summary>
    ObjectList blocks = new ObjectList();
    ObjectList containers = new ObjectList();
    ObjectList metadata = new ObjectList();
    ObjectList pageRanges = new ObjectList();
    ObjectList queryParameters = new ObjectList();
    TextBuffer accountKey = new TextBuffer();
    TextBuffer accountName = new TextBuffer();
    TextBuffer apiVersion = new TextBuffer();
    BufferState uploadData = new BufferState();
    TextBuffer delimiter = new TextBuffer();
    TextBuffer blobMarker = new TextBuffer();
    TextBuffer blockListSeparator = new TextBuffer();
    TextBuffer containerName = new TextBuffer();
    TextBuffer containerMarker = new TextBuffer();
    TextBuffer copyId = new TextBuffer();
    TextBuffer copyProgress = new TextBuffer();
    TextBuffer copySourceUrl = new TextBuffer();
    TextBuffer copyStatus = new TextBuffer();
    TextBuffer copyStatusDescription = new TextBuffer();
    TextBuffer endpoint = new TextBuffer();
    TextBuffer ifMatch = new TextBuffer();
    TextBuffer leaseId = new TextBuffer();
    TextBuffer dateFormat = new TextBuffer();
    TextBuffer prefix = new TextBuffer();
    /// <summary>
    /// Holds BlobPrefix names from ListBlobs only when storePrefixList is set. While that flag is
    /// on and a continuation marker exists, the list keeps growing across pages.
    /// </summary>
    StringList prefixList = new StringList();
    TextBuffer previousSnapshot = new TextBuffer();
    TextBuffer sharedAccessSignature = new TextBuffer();
    TextBuffer snapshot = new TextBuffer();
    TextBuffer authorizationOverride = new TextBuffer();
    TextBuffer otherHeaders = new TextBuffer();
    /// <summary>
    /// Names the blob that UploadChunk writes to. It is set only for the duration of UploadInBlocks
    /// and cleared in that method's finally block.
    /// </summary>
    TextBuffer uploadBlobName = new TextBuffer();
    /// <summary>
    /// Stays null when the owner does not implement IBlobEventSink, in which case every On*
    /// forwarder below drops its event.
    /// </summary>
    IBlobEventSink eventSink = null;
    RequestSigner signer = null;
    OAuthSettings oauth = null;
    /// <summary>
    /// The oauth object must exist before Reset runs, because Reset calls oauth.ConfigureRequest;
    /// moving Reset earlier would dereference null.
    /// </summary>
    public BlobClient(object owner, object config) : base(owner, config) {
      if (owner is IBlobEventSink) {
        eventSink = (IBlobEventSink)owner;
      }
      signer = new RequestSigner(config);
      oauth = new OAuthSettings(null, config, this);
      oauth.ConfigureRequest("","","");
      Reset();
    }
    /// <summary>
    /// Puts the settings and cached results back to their starting values. The defaults that are
    /// not empty are the API version, a comma as block list separator and the .core.windows.net
    /// endpoint suffix, which ensures that a reset client builds URLs immediately.
    /// </summary>
    private void Reset() {
      appendedBlockCount = -1;
      autoAddBlocks = true;
      encodeBlockIds = true;
      dcv = 104857600;
      includeSnapshots = false;
      includeSoftDeleted = false;
      includeUncommittedBlobs = false;
      leaseBreakPeriod = -1;
      listWithMetadata = false;
      maxResults = -1;
      prefixList.P();
      ddq = true;
      sendMetadata = false;
      sendMetadataOnCopy = false;
      sendMetadataOnPutBlockList = false;
      sendMetadataOnSnapshot = false;
      simpleUploadLimit = 268435456;
      storePrefixList = false;
      useSsl = true;
      accountKey.B();
      reservedItems.Clear();
      accountName.B();
      apiVersion.u("2019-12-12");
      blobs.Clear();
      uploadData.i();
      delimiter.B();
      blobMarker.B();
      blocks.Clear();
      blockListSeparator.u(",");
      containerName.B();
      containers.Clear();
      containerMarker.B();
      copyId.B();
      copyProgress.B();
      copySourceUrl.B();
      copyStatus.B();
      copyStatusDescription.B();
      dateFormat.B();
      endpoint.u(".core.windows.net");
      ifMatch.B();
      leaseId.B();
      metadata.Clear();
      uploadBlobName.B();
      prefix.B();
      previousSnapshot.B();
      pageRanges.Clear();
      queryParameters.Clear();
      sharedAccessSignature.B();
      snapshot.B();
      authorizationOverride.B();
      otherHeaders.B();
      oauth.ConfigureRequest("","","");
    }
    public void SetAccountKey(string value) {
      accountKey.u(value);
    }
    public void SetAccountName(string value) {
      accountName.u(value);
    }
    public string GetApiVersion() {
      return apiVersion.i();
    }
    public void SetApiVersion(string value) {
      apiVersion.u(value);
    }
    public void SetEndpointOverride(string value) {
      authorizationOverride.u(value);
    }
    public ObjectList GetBlobs() {
      return blobs;
    }
    public void SetDelimiter(string value) {
      delimiter.u(value);
    }
    public string GetMarker() {
      return blobMarker.i();
    }
    public void SetContainerName(string value) {
      containerName.u(value);
      containerName.m("/", "");
      containerName.m();
    }
    public string GetContainerMarker() {
      return containerMarker.i();
    }
    public string GetEndpoint() {
      return endpoint.i();
    }
    /// <summary>
    /// The stored value is the part that BuildUrl puts after "&lt;account&gt;.blob", so it should
    /// begin with a dot.
    /// </summary>
    public void SetEndpoint(string value) {
      endpoint.u(value);
      endpoint.W();
      // An endpoint that ends up empty falls back to the default suffix, so BuildUrl never
      // produces "<account>.blob/".
      if (endpoint.u() == 0) {
        endpoint.u(".core.windows.net");
        return;
      }
      // BuildUrl appends '/' itself, so a trailing slash is dropped: ".example.net/" becomes
      // ".example.net" rather than producing "//" in the URL.
      if (endpoint.Hl("/")) {
        endpoint.y(0, endpoint.u() - 1);
      }
    }
    private int GetMaxResults() {
      return maxResults;
    }
    private void SetMaxResults(int value) {
      // Parsed as (value != -1 && value < 1) || value > 5000. Examples: -1 is accepted, 0 is
      // rejected, 5000 is accepted and 5001 is rejected.
      if (value != -1 && value < 1 || value > 5000) {
        throw new ArchiveException(202, "Valid values for MaxResults are -1 or 1-5000 (inclusive).");
      }
      maxResults = value;
    }
    public string GetPrefix() {
      return prefix.i();
    }
    public void SetPrefix(string value) {
      prefix.u(value);
    }
    public string GetSharedAccessSignature() {
      return sharedAccessSignature.i();
    }
    public long GetSimpleUploadLimit() {
      return simpleUploadLimit;
    }
    public void SetSimpleUploadLimit(long value) {
      // The upper bound 5368709120 is 5 × 1024³. -1 is accepted and means uploads are never split
      // into blocks.
      if (value < -1 || value > 5368709120L) {
        throw new ArchiveException(202, "Invalid SimpleUploadLimit value.");
      }
      simpleUploadLimit = value;
    }
    public bool GetStorePrefixList() {
      return storePrefixList;
    }
    public void SetStorePrefixList(bool value) {
      storePrefixList = value;
    }
    public override void ResetRequest() {
      base.ResetRequest();
      Reset();
    }
    /// <summary>
    /// Each branch matches one property name. When property.J() holds, the branch returns the
    /// current value; otherwise it assigns from the reader and falls to the final return "". Names
    /// that match no branch go to oauth or to the base class.
    /// </summary>
    protected internal override string HandleProperty(ArgumentReader property) {
      if (property.L("APIVersion")) {
        if (property.J()) {
          return GetApiVersion();
        }
        SetApiVersion(property.q());
      }
      else if (property.L("AppendedBlockCount") && property.J()) {
        return string.Concat(appendedBlockCount);
      }
      else if (property.L("AutoAddBlocks")) {
        if (property.J()) {
          if (!autoAddBlocks) {
            return "False";
          }
          return "True";
        }
        autoAddBlocks = property.A();
      }
      else if (property.L("BlobAccessTier") && property.J()) {
        // Per-blob properties take an index into blobs, which holds the last listing or property
        // refresh. An index outside 0..Count-1 throws error 605.
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return ((BlobProperties)blobs[index]).L();
      }
      else if (property.L("BlobAccessTierChanged") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return ((BlobProperties)blobs[index]).C();
      }
      else if (property.L("BlobAccessTierInferred") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        if (!((BlobProperties)blobs[index]).e()) {
          return "False";
        }
        return "True";
      }
      else if (property.L("BlobArchiveStatus") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return ((BlobProperties)blobs[index]).K();
      }
      else if (property.L("BlobCacheControl")) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        BlobProperties blob = (BlobProperties)blobs[index];
        if (property.J()) {
          return blob.O();
        }
        blob.C(property.q());
      }
      else if (property.L("BlobContentLanguage")) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        BlobProperties blob = (BlobProperties)blobs[index];
        if (property.J()) {
          return blob.J();
        }
        blob.B(property.q());
      }
      else if (property.L("BlobRetentionDaysLeft") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return string.Concat(((BlobProperties)blobs[index]).SK());
      }
      else if (property.L("BlobSoftDeleteTime") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= blobs.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return ((BlobProperties)blobs[index]).SJ();
      }
      else if (property.L("BlockListStringSeparator")) {
        if (property.J()) {
          return blockListSeparator.i();
        }
        blockListSeparator.u(property.q());
      }
      else if (property.L("CopyId") && property.J()) {
        return copyId.i();
      }
      else if (property.L("CopyProgress") && property.J()) {
        return copyProgress.i();
      }
      else if (property.L("CopyStatus") && property.J()) {
        return copyStatus.i();
      }
      else if (property.L("CopySourceURL")) {
        if (property.J()) {
          return copySourceUrl.i();
        }
        copySourceUrl.u(property.q());
      }
      else if (property.L("CopyStatusDesc") && property.J()) {
        return copyStatusDescription.i();
      }
      else if (property.L("EncodeBlockIds")) {
        if (property.J()) {
          if (!encodeBlockIds) {
            return "False";
          }
          return "True";
        }
        encodeBlockIds = property.A();
      }
      else if (property.L("Endpoint")) {
        if (property.J()) {
          return GetEndpoint();
        }
        SetEndpoint(property.q());
      }
      else if (property.L("IfMatch")) {
        if (property.J()) {
          return ifMatch.i();
        }
        ifMatch.u(property.q());
      }
      else if (property.L("IncludeSnapshots")) {
        if (property.J()) {
          if (!includeSnapshots) {
            return "False";
          }
          return "True";
        }
        includeSnapshots = property.A();
      }
      else if (property.L("IncludeSoftDeleted")) {
        if (property.J()) {
          if (!includeSoftDeleted) {
            return "False";
          }
          return "True";
        }
        includeSoftDeleted = property.A();
      }
      else if (property.L("IncludeUncommittedBlobs")) {
        if (property.J()) {
          if (!includeUncommittedBlobs) {
            return "False";
          }
          return "True";
        }
        includeUncommittedBlobs = property.A();
      }
      else if (property.L("LastStringToSign") && property.J()) {
        return signer.u();
      }
      else if (property.L("LeaseBreakPeriod") && property.J()) {
        return string.Concat(leaseBreakPeriod);
      }
      else if (property.L("ListWithMetadata")) {
        if (property.J()) {
          if (!listWithMetadata) {
            return "False";
          }
          return "True";
        }
        listWithMetadata = property.A();
      }
      else if (property.L("MaxResults")) {
        if (property.J()) {
          return string.Concat(GetMaxResults());
        }
        SetMaxResults(property.H());
      }
      else if (property.L("PageRangeCleared") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= pageRanges.Count) {
          throw new ArchiveException(605, "Invalid index.");
        }
        if (!((PageRangeInfo)pageRanges[index]).m()) {
          return "False";
        }
        return "True";
      }
      else if (property.L("Prefix") && property.J()) {
        int index = property.L();
        if (index < 0 || index >= prefixList.K()) {
          throw new ArchiveException(605, "Invalid index.");
        }
        return prefixList.W(index);
      }
      else if (property.L("PrefixCount") && property.J()) {
        return string.Concat(prefixList.K());
      }
      else if (property.L("PreviousSnapshot")) {
        if (property.J()) {
          return previousSnapshot.i();
        }
        previousSnapshot.u(property.q());
      }
      else if (property.L("SendMetadata")) {
        if (property.J()) {
          if (!sendMetadata) {
            return "False";
          }
          return "True";
        }
        sendMetadata = property.A();
      }
      else if (property.L("SendMetadataOnCopy")) {
        if (property.J()) {
          if (!sendMetadataOnCopy) {
            return "False";
          }
          return "True";
        }
        sendMetadataOnCopy = property.A();
      }
      else if (property.L("SendMetadataOnPutBlockList")) {
        if (property.J()) {
          if (!sendMetadataOnPutBlockList) {
            return "False";
          }
          return "True";
        }
        sendMetadataOnPutBlockList = property.A();
      }
      else if (property.L("SendMetadataOnSnapshot")) {
        if (property.J()) {
          if (!sendMetadataOnSnapshot) {
            return "False";
          }
          return "True";
        }
        sendMetadataOnSnapshot = property.A();
      }
      else if (property.L("SharedAccessSignature")) {
        if (property.J()) {
          return sharedAccessSignature.i();
        }
        sharedAccessSignature.u(property.q());
      }
      else if (property.L("SimpleUploadLimit")) {
        if (property.J()) {
          return string.Concat(GetSimpleUploadLimit());
        }
        SetSimpleUploadLimit(property.B());
      }
      else if (property.L("StorePrefixList")) {
        if (property.J()) {
          if (!GetStorePrefixList()) {
            return "False";
          }
          return "True";
        }
        SetStorePrefixList(property.A());
      }
      else if (property.L("DateFormat")) {
        if (property.J()) {
          return dateFormat.i();
        }
        dateFormat.u(property.q());
      }
      else if (oauth != null && oauth.IsOAuthProperty(property)) {
        return oauth.GetOAuthProperty(property);
      }
      else if (property.L("LogLevel")) {
        if (property.J()) {
          return base.HandleProperty(property);
        }
        oauth.GetOAuthProperty(property);
        return base.HandleProperty(property);
      }
      else {
        return base.HandleProperty(property);
      }
      // Writes that matched a branch above end here with an empty string.
      return "";
    }
    /// <summary>
    /// The blockListType values 0, 1 and 2 become the Committed, Uncommitted and Latest elements
    /// through GetBlockListTypeName when PutBlockList builds its body.
    /// </summary>
    public void AddBlock(string id, int blockListType) {
      this.AL(id, "Id must be specified when calling this method.");
      if (blockListType < 0 || blockListType > 2) {
        throw new ArchiveException(202, "BlockListType must be 0, 1, or 2.");
      }
      BlockEntry block = new BlockEntry();
      block.u(id);
      block.v(blockListType);
      blocks.Add(block);
    }
    public string CopyBlob(string sourceBlob, string destBlob, string destContainer) {
      // Without CopySourceURL, the source is a blob in the configured container, so both the
      // container and sourceBlob are required. With it, only a destination container is needed,
      // from either Container or destContainer.
      if (copySourceUrl.u() == 0) {
        this.CheckContainer();
        this.e(sourceBlob, "SrcBlob must be specified when calling this method.", true);
      }
      else if (containerName.u() == 0 && this.P(destContainer) == 0) {
        throw new ArchiveException(202, "The destination container must be specified using the Container property or DestContainer when CopySourceURL is set.");
      }
      this.e(destBlob, "DestBlob must be specified when calling this method.", true);
      TextBuffer url = new TextBuffer();
      if (copySourceUrl.u() > 0) {
        this.B("x-ms-copy-source", copySourceUrl.i());
      }
      else {
        // The source URL is always built with https, and the caller's useSsl is restored in
        // finally even if BuildUrl throws.
        bool previousUseSsl = useSsl;
        useSsl = true;
        try {
          this.BuildUrl(containerName.i(), sourceBlob, url);
        }
        finally {
          useSsl = previousUseSsl;
        }
        // A set Snapshot property makes the copy read that snapshot of the source blob.
        if (snapshot.u() > 0) {
          url.H("?snapshot=");
          url.HC(snapshot.i());
        }
        this.B("x-ms-copy-source", url.i());
      }
      // destContainer takes precedence over Container when it is non-empty. ddt is a shared
      // scratch buffer here.
      ddt.u(this.P(destContainer) > 0 ? destContainer : containerName.i());
      ddt.m();
      this.BuildUrl(ddt.i(), destBlob, url);
      this.AA("x-ms-lease-id", leaseId.i());
      if (sendMetadataOnCopy) {
        this.AddMetadataHeaders(metadata);
      }
      // When V is false, "If-None-Match: *" is sent; otherwise the IfMatch property is sent as
      // If-Match.
      if (!V) {
        this.B("If-None-Match", "*");
      }
      else {
        this.AA("If-Match", ifMatch.i());
      }
      this.X(url.i(), 5, "");
      this.ReadCopyHeaders();
      // The copy id is returned only when the status read from x-ms-copy-status passes the check
      // against "pending"; otherwise the result is an empty string.
      if (!copyStatus.HQ("pending")) {
        return "";
      }
      return copyId.i();
    }
    /// <summary>
    /// blobType 0, 1 and 2 are block, page and append blobs, as GetBlobTypeName maps them. A page
    /// blob size must be a non-negative multiple of 512: 1024 passes, 1000 throws 202.
    /// </summary>
    public void CreateBlob(string blob, int blobType, long pageBlobSize) {
      this.CheckContainer();
      this.e(blob, "Blob must be specified when calling this method.", true);
      if (blobType < 0 || blobType > 2) {
        throw new ArchiveException(202, "BlobType must be 0, 1, or 2.");
      }
      if (blobType == 1) {
        if (pageBlobSize < 0 || pageBlobSize % 512 != 0) {
          throw new ArchiveException(202, "When creating a page blob, PageBlobSize must be greater than or equal to 0, and a multiple of 512.");
        }
      }
      long dataSize = 0;
      TextBuffer url;
      // Only block blobs carry upload data. Page and append blobs are created with an empty
      // request body.
      if (blobType == 0) {
        this.xG();
        dataSize = this.Ov(uploadData);
        // With splitting turned off (-1), everything must fit in one request, so data above 5 ×
        // 1024³ bytes is rejected before anything is sent.
        if (simpleUploadLimit == -1 && dataSize > 5368709120L) {
          TextBuffer message = new TextBuffer();
          message.u("When performing a direct upload,  upload data size cannot be greater than ");
          message.n(5);
          message.H(" GB.");
          throw new ArchiveException(202, message.i());
        }
        // Y grows by each chunk sent in UploadChunk and returns to 0 after the commit in
        // UploadInBlocks, so a positive value continues an interrupted block upload instead of
        // starting again.
        if (base.Y > 0) {
          this.UploadInBlocks(blob, dataSize);
          return;
        }
      }
      url = new TextBuffer();
      this.BuildUrl(containerName.i(), blob, url);
      this.GetBlobTypeName(blobType, ddt);
      this.B("x-ms-blob-type", ddt.i());
      this.AA("x-ms-lease-id", leaseId.i());
      if (blobType == 1) {
        this.Am("x-ms-blob-content-length", pageBlobSize);
      }
      if (sendMetadata) {
        this.AddMetadataHeaders(metadata);
      }
      if (!V) {
        this.B("If-None-Match", "*");
      }
      else {
        this.AA("If-Match", ifMatch.i());
      }
      // With the 256 MiB default, 300 MiB of data issues a request with an empty body and then
      // uploads in blocks. 100 MiB goes out as one request through UploadData.
      if (blobType == 0) {
        if (dataSize > simpleUploadLimit && simpleUploadLimit != -1) {
          this.X(url.i(), 5, "");
          this.UploadInBlocks(blob, dataSize);
          return;
        }
        this.UploadData(url.i(), true);
        return;
      }
      this.X(url.i(), 5, "");
    }
    public void CreateContainer() {
      this.CheckContainer();
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), "", url);
      // restype=container makes the URL address the container itself rather than a blob.
      this.Ag("restype", "container");
      if (sendMetadata) {
        this.AddMetadataHeaders(metadata);
      }
      this.X(url.i(), 5, "");
    }
    public void DeleteBlob(string blob, int deleteAction) {
      this.CheckContainer();
      this.e(blob, "Blob must be specified when calling this method.", true);
      // DeleteAction is validated only when no snapshot is set, because with a snapshot it is
      // ignored.
      if (snapshot.u() == 0) {
        if (deleteAction < 0 || deleteAction > 2) {
          throw new ArchiveException(202, "DeleteAction must be 0, 1, or 2.");
        }
      }
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), blob, url);
      this.AA("x-ms-lease-id", leaseId.i());
      this.AA("If-Match", ifMatch.i());
      // With a snapshot only that snapshot is deleted. Otherwise 1 sends x-ms-delete-snapshots
      // "only", 2 sends "include", and 0 sends no such header.
      if (snapshot.u() > 0) {
        this.Ag("snapshot", snapshot.i());
      }
      else if (deleteAction >= 1) {
        this.B("x-ms-delete-snapshots", deleteAction == 1 ? "only" : "include");
      }
      this.X(url.i(), 6, "");
    }
    public void DeleteContainer() {
      this.CheckContainer();
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), "", url);
      this.Ag("restype", "container");
      this.AA("x-ms-lease-id", leaseId.i());
      this.AA("If-Match", ifMatch.i());
      this.X(url.i(), 6, "");
    }
    /// <summary>
    /// Metadata goes with the snapshot request only when SendMetadataOnSnapshot is set.
    /// </summary>
    public void CreateSnapshot(string blob) {
      this.CheckContainer();
      this.e(blob, "Blob must be specified when calling this method.", true);
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), blob, url);
      this.Ag("comp", "snapshot");
      this.AA("x-ms-lease-id", leaseId.i());
      this.AA("If-Match", ifMatch.i());
      if (sendMetadataOnSnapshot) {
        this.AddMetadataHeaders(metadata);
      }
      this.X(url.i(), 5, "");
    }
    /// <summary>
    /// The lease id is sent only for the base blob, not when a snapshot is addressed. The single
    /// result replaces the contents of blobs and metadata, and the events fire afterwards.
    /// </summary>
    public void RefreshBlobProperties(string blob) {
      this.CheckContainer();
      this.e(blob, "Blob must be specified when calling this method.", true);
      this.AA("If-Match", ifMatch.i());
      if (snapshot.u() == 0) {
        this.AA("x-ms-lease-id", leaseId.i());
      }
      BlobProperties properties = new BlobProperties();
      this.GetBlobProperties(blob, snapshot.i(), properties);
      ReadCopyHeaders();
      // The copy and committed-block-count values come from the same property request issued by
      // GetBlobProperties, so they must be read before any other request is sent.
      appendedBlockCount = this.i(Oa("x-ms-blob-committed-block-count"));
      blobs.Clear();
      blobs.Add(properties);
      metadata.Clear();
      this.ReadMetadataHeaders(metadata);
      this.OnBlobProperties(properties.St(), properties.t(), properties.SA(), properties.SB(), properties.A(), properties.D(), properties.SH(), properties.SO(), properties.SL(), properties.Sy(), properties.SC(), properties.Se());
      MetadataEntry entry = null;
      int index;
      for (index = 0; index < metadata.Count; index++) {
        entry = (MetadataEntry)metadata[index];
        this.OnMetadata(containerName.i(), properties.St(), properties.SB(), entry.K(), entry.P());
      }
    }
    /// <summary>
    /// The include flags are collected in the order deleted, metadata, snapshots, uncommittedblobs
    /// and joined with commas. For example, ListWithMetadata plus IncludeSnapshots gives
    /// include=metadata,snapshots.
    /// </summary>
    public void ListBlobs() {
      this.CheckContainer();
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), "", url);
      this.Ag("restype", "container");
      this.Ag("comp", "list");
      this.AC("marker", blobMarker.i());
      this.AC("prefix", prefix.i());
      this.AC("delimiter", delimiter.i());
      this.s((maxResults > 0), "maxresults", maxResults);
      StringList includes = new StringList();
      if (includeSoftDeleted) {
        includes.X("deleted");
      }
      if (listWithMetadata) {
        includes.X("metadata");
      }
      if (includeSnapshots) {
        includes.X("snapshots");
      }
      if (includeUncommittedBlobs) {
        includes.X("uncommittedblobs");
      }
      this.t(includes, ",", ddt);
      this.AC("include", ddt.i());
      this.X(url.i(), 1, "");
      // Earlier results are kept and appended to only when base.p is set and a continuation marker
      // was supplied; otherwise each listing starts fresh.
      if (!base.p || blobMarker.u() == 0) {
        blobs.Clear();
      }
      if (!storePrefixList || blobMarker.u() == 0) {
        prefixList.P();
      }
      this.ParseBlobList();
      // When the response has no NextMarker the marker is cleared, so the next call lists from the
      // start again and GetMarker reports an empty string.
      if (!this.m("/EnumerationResults/NextMarker", blobMarker)) {
        blobMarker.B();
      }
    }
    /// <summary>
    /// The account-level URL with empty container and blob names lists containers, so no Container
    /// check is needed.
    /// </summary>
    public void ListContainers() {
      TextBuffer url = new TextBuffer();
      this.BuildUrl("", "", url);
      this.Ag("comp", "list");
      this.AC("marker", containerMarker.i());
      this.AC("prefix", prefix.i());
      this.s((maxResults > 0), "maxresults", maxResults);
      this.D(listWithMetadata, "include", "metadata");
      this.X(url.i(), 1, "");
      if (!base.p || containerMarker.u() == 0) {
        containers.Clear();
      }
      this.ParseContainerList();
      if (!this.m("/EnumerationResults/NextMarker", containerMarker)) {
        containerMarker.B();
      }
    }
    /// <summary>
    /// Commits the blocks in blocks, after first parsing blockList if it is non-empty. Content
    /// headers and metadata of an existing blob are carried over unless replaced.
    /// </summary>
    public void PutBlockList(string blob, string blockList) {
      this.CheckContainer();
      this.e(blob, "BlockBlob must be specified when calling this method.", true);
      try {
        // ddl stops SendRequest from calling xW after each request. Inside UploadInBlocks it is
        // already true, so xW is not called a second time here.
        if (!ddl) {
          ddl = true;
          this.xW();
        }
        TextBuffer savedHeaders = new TextBuffer();
        BlobProperties properties = new BlobProperties();
        ObjectList existingMetadata = new ObjectList();
        this.AA("If-Match", ifMatch.i());
        // The caller's extra headers are held back for the property lookup and restored
        // afterwards, so they apply only to the commit request.
        savedHeaders.Hn(otherHeaders);
        otherHeaders.B();
        // A failed lookup, for example when the blob does not exist yet, is ignored. The
        // properties then stay empty and the commit proceeds as a new blob.
        try {
          this.GetBlobProperties(blob, "", properties);
          this.ReadMetadataHeaders(existingMetadata);
        }
        catch (System.Exception ) {
        }
        otherHeaders.Hn(savedHeaders);
        // A blob that exists and whose type is not 0 (block) cannot take a block list, so 604 is
        // thrown before any write.
        if (this.P(properties.St()) > 0 && properties.SA() != 0) {
          throw new ArchiveException(604, "The specified blob is not a block blob.");
        }
        this.ParseBlockListString(blockList);
        TextBuffer url = new TextBuffer();
        this.BuildUrl(containerName.i(), blob, url);
        this.Ag("comp", "blocklist");
        // When the lookup returned a value through SL it becomes If-Match; otherwise the IfMatch
        // property is used.
        this.AA("If-Match", this.P(properties.SL()) > 0 ? properties.SL() : ifMatch.i());
        // Unless SendMetadataOnPutBlockList is set, the blob's existing metadata is sent again, so
        // it survives the commit.
        this.AddMetadataHeaders(sendMetadataOnPutBlockList ? metadata : existingMetadata);
        if (properties.SC()) {
          this.AA("x-ms-lease-id", leaseId.i());
        }
        // If the caller's extra headers mention x-ms-blob- at all, none of the existing content
        // headers are copied, which avoids sending them twice.
        if (!otherHeaders.Ho("x-ms-blob-")) {
          this.AA("x-ms-blob-cache-control", properties.O());
          this.AA("x-ms-blob-content-disposition", properties.B());
          this.AA("x-ms-blob-content-encoding", properties.y());
          this.AA("x-ms-blob-content-language", properties.J());
          this.AA("x-ms-blob-content-md5", properties.m());
          this.AA("x-ms-blob-content-type", properties.D());
        }
        base.D();
        dee.G("BlockList", "");
        BlockEntry block;
        TextBuffer elementName = new TextBuffer();
        int index;
        // Each block becomes an element named by its list type. For example, ("abc", 1) yields an
        // Uncommitted element holding "abc", encoded first when EncodeBlockIds is set.
        for (index = 0; index < blocks.Count; index++) {
          block = (BlockEntry)blocks[index];
          this.GetBlockListTypeName(block.W(), false, elementName);
          if (encodeBlockIds) {
            block.G(ddt);
            base.J(elementName.i(), ddt.i());
          }
          else {
            base.J(elementName.i(), block.P());
          }
        }
        dee.Df();
        dee.Dx();
        this.X(url.i(), 5, dee.D());
      }
      finally { ddl = false;
        this.FinishRequest(); };
    }
    /// <summary>
    /// When the check against x-ms-meta- fails, the header name is x-ms-meta- followed by the key,
    /// so "color" is sent as "x-ms-meta-color". Otherwise the key is used as it stands.
    /// </summary>
    private void AddMetadataHeaders(ObjectList entries) {
      MetadataEntry entry;
      TextBuffer name = new TextBuffer();
      int index;
      for (index = 0; index < entries.Count; index++) {
        entry = (MetadataEntry)entries[index];
        name.u(entry.K());
        if (!name.Hm("x-ms-meta-")) {
          name.u("x-ms-meta-");
          name.H(entry.K());
        }
        this.B(name.i(), entry.P());
      }
    }
    private void BuildUrl(string container, string blob, TextBuffer url) {
      if (accountName.u() == 0) {
        throw new ArchiveException(603, "Account must be set.");
      }
      url.u(useSsl ? "https://" : "http://");
      url.H(accountName.i());
      url.H(".blob");
      url.H(endpoint.i());
      url.C('/');
      // The blob name is used only together with a container; without one the URL stops at the
      // account root.
      if (this.P(container) > 0) {
        url.H(container);
        if (this.P(blob) > 0) {
          url.C('/');
          RequestSigner.i(blob, url);
        }
      }
      this.AppendSharedAccessSignature(url);
    }
    /// <summary>
    /// Example: "C:a,U:b" with the default separator replaces blocks with ("a", 0) and ("b", 1). An
    /// empty string returns early and leaves blocks as they were, which is what UploadInBlocks
    /// relies on.
    /// </summary>
    private void ParseBlockListString(string blockList) {
      if (this.P(blockList) == 0) {
        return;
      }
      StringList items = new StringList();
      this.P(blockList, blockListSeparator.i(), items, false, false, true);
      if (items.K() == 0) {
        throw new ArchiveException(202, "Malformed block list string.");
      }
      blocks.Clear();
      int index;
      for (index = 0; index < items.K(); index++) {
        string item = items.W(index);
        int blockListType;
        if (this.F("C:", item, 2) == 0) {
          blockListType = 0;
        }
        else if (this.F("U:", item, 2) == 0) {
          blockListType = 1;
        }
        else if (this.F("L:", item, 2) == 0) {
          blockListType = 2;
        }
        else {
          throw new ArchiveException(202, "Malformed block list string; each item must begin with \"C:\", \"U:\", or \"L:\".");
        }
        // An item that is only its two-character prefix, such as "C:", has no id and is rejected.
        if (this.P(item) <= 2) {
          throw new ArchiveException(202, "Malformed block string; each item must include a block Id.");
        }
        this.AddBlock(item.Substring(2), blockListType);
      }
    }
    /// <summary>
    /// The value is returned unchanged when no DateFormat is set or the value is empty. Otherwise
    /// it is parsed with sourceFormat and rewritten in the target format.
    /// </summary>
    private string FormatDate(string value, string sourceFormat, TextBuffer targetFormat) {
      if (targetFormat.u() == 0 || value.Length == 0) {
        return value;
      }
      DateTimeFormatter formatter = new DateTimeFormatter(value, sourceFormat);
      return formatter.C(targetFormat.i());
    }
    protected internal void GetBlobProperties(string blob, string snapshotId, BlobProperties properties) {
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), blob, url);
      this.AC("snapshot", snapshotId);
      this.X(url.i(), 3, "");
      this.ReadBlobProperties(blob, snapshotId, properties);
    }
    /// <summary>
    /// The reverse of GetBlobTypeName: AppendBlob becomes 2, PageBlob becomes 1, and anything else,
    /// including BlockBlob and empty text, becomes 0.
    /// </summary>
    private int ParseBlobType(string value) {
      if (this.v(value, "AppendBlob") == 0) {
        return 2;
      }
      if (this.v(value, "PageBlob") == 0) {
        return 1;
      }
      return 0;
    }
    /// <summary>
    /// Any value other than 1 or 2 names a BlockBlob.
    /// </summary>
    private void GetBlobTypeName(int blobType, TextBuffer name) {
      if (blobType != 1) {
        if (blobType == 2) {
          name.u("AppendBlob");
          return;
        }
      }
      else {
        name.u("PageBlob");
        return;
      }
      name.u("BlockBlob");
    }
    /// <summary>
    /// 1 gives Uncommitted, 2 gives Latest, and other values give Committed. The lowerCase
    /// spellings are for list queries; PutBlockList passes false.
    /// </summary>
    private void GetBlockListTypeName(int blockListType, bool lowerCase, TextBuffer name) {
      if (blockListType != 1) {
        if (blockListType == 2) {
          name.u(lowerCase ? "all" : "Latest");
          return;
        }
      }
      else {
        name.u(lowerCase ? "uncommitted" : "Uncommitted");
        return;
      }
      name.u(lowerCase ? "committed" : "Committed");
    }
    /// <summary>
    /// broken gives 4, breaking gives 3, expired gives 2 and leased gives 1. Any other text,
    /// including empty, gives 0.
    /// </summary>
    private int ParseLeaseState(string value) {
      if (this.v(value, "broken") == 0) {
        return 4;
      }
      if (this.v(value, "breaking") == 0) {
        return 3;
      }
      if (this.v(value, "expired") == 0) {
        return 2;
      }
      if (this.v(value, "leased") == 0) {
        return 1;
      }
      return 0;
    }
    /// <summary>
    /// container gives 2 and blob gives 1. Anything else, including an absent value, gives 0.
    /// </summary>
    private int ParsePublicAccess(string value) {
      if (this.v(value, "container") == 0) {
        return 2;
      }
      if (this.v(value, "blob") == 0) {
        return 1;
      }
      return 0;
    }
    /// <summary>
    /// Fills properties from the header values read through Oa after a property request. The
    /// container comes from the Container property, and the blob name and snapshot come from the
    /// arguments.
    /// </summary>
    private void ReadBlobProperties(string blob, string snapshotId, BlobProperties properties) {
      properties.H();
      properties.K(Oa("x-ms-access-tier"));
      properties.P(Oa("x-ms-access-tier-change-time"));
      properties.W(this.W("true", Oa("x-ms-access-tier-inferred")) == 0);
      properties.G(Oa("x-ms-archive-status"));
      properties.C(Oa("Cache-Control"));
      properties.m(containerName.i());
      properties.O(Oa("Content-Disposition"));
      properties.J(Oa("Content-Encoding"));
      properties.B(Oa("Content-Language"));
      properties.v(this.i(Oa("Content-Length")));
      properties.z(Oa("Content-MD5"));
      properties.KU(Oa("Content-Type"));
      properties.KK(Oa("x-ms-creation-time"));
      properties.Ka(Oa("ETag"));
      properties.KP(this.W("locked", Oa("x-ms-lease-status")) == 0);
      properties.KW(this.W("infinite", Oa("x-ms-lease-duration")) == 0);
      properties.KG(this.ParseLeaseState(Oa("x-ms-lease-state")));
      properties.KE(this.FormatDate(Oa("Last-Modified"), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
      properties.Km(blob);
      properties.Kf(snapshotId);
      properties.Kd(this.ParseBlobType(Oa("x-ms-blob-type")));
      // The sequence number is read only for page blobs (type 1).
      if (properties.SA() == 1) {
        properties.Kr(this.i(Oa("x-ms-blob-sequence-number")));
      }
    }
    /// <summary>
    /// The container name comes from the listing's ContainerName attribute when present, otherwise
    /// from the Container property. Children of Blobs are visited by 1-based position, and each is
    /// either a Blob or a BlobPrefix.
    /// </summary>
    private void ParseBlobList() {
      TextBuffer container = new TextBuffer();
      if (!this.C("/EnumerationResults", "ContainerName", container)) {
        container.Hn(containerName);
      }
      this.H("/EnumerationResults/Blobs");
      int count = base.W();
      TextBuffer path = new TextBuffer();
      int index;
      for (index = 1; index <= count; index++) {
        this.K("/EnumerationResults/Blobs", index);
        if (this.v("Blob", base.i()) == 0) {
          path.u(this.q());
          BlobProperties blob = new BlobProperties();
          blob.m(container.i());
          // Each property is set only when its element exists, so fields absent from the listing
          // keep the defaults of a new BlobProperties.
          if (this.y(path.i(), "/Properties/AccessTier")) {
            blob.K(this.G());
          }
          if (this.y(path.i(), "/Properties/AccessTierChangeTime")) {
            blob.P(this.G());
          }
          if (this.y(path.i(), "/Properties/AccessTierInferred")) {
            blob.W(this.n());
          }
          if (this.y(path.i(), "/Properties/ArchiveStatus")) {
            blob.G(this.G());
          }
          if (this.y(path.i(), "/Properties/Cache-Control")) {
            blob.C(this.G());
          }
          if (this.y(path.i(), "/Properties/Content-Disposition")) {
            blob.O(this.G());
          }
          if (this.y(path.i(), "/Properties/Content-Encoding")) {
            blob.J(this.G());
          }
          if (this.y(path.i(), "/Properties/Content-Language")) {
            blob.B(this.G());
          }
          if (this.y(path.i(), "/Properties/Content-Length")) {
            blob.v(this.H());
          }
          if (this.y(path.i(), "/Properties/Content-MD5")) {
            blob.z(this.G());
          }
          if (this.y(path.i(), "/Properties/Content-Type")) {
            blob.KU(this.G());
          }
          if (this.y(path.i(), "/Properties/Creation-Time")) {
            blob.KK(this.G());
          }
          if (this.y(path.i(), "/Properties/Etag")) {
            blob.Ka(this.G());
          }
          if (this.y(path.i(), "/Properties/LeaseStatus")) {
            blob.KP(this.v("locked", this.G()) == 0);
          }
          if (this.y(path.i(), "/Properties/LeaseDuration")) {
            blob.KW(this.v("infinite", this.G()) == 0);
          }
          if (this.y(path.i(), "/Properties/LeaseState")) {
            blob.KG(this.ParseLeaseState(this.G()));
          }
          if (this.y(path.i(), "/Properties/RemainingRetentionDays")) {
            blob.KC(base.K());
          }
          if (this.y(path.i(), "/Properties/Last-Modified")) {
            blob.KE(this.FormatDate(this.G(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
          }
          if (this.y(path.i(), "/Name")) {
            blob.Km(this.G());
          }
          if (this.y(path.i(), "/Properties/x-ms-blob-sequence-number")) {
            blob.Kr(this.H());
          }
          if (this.y(path.i(), "/Snapshot")) {
            blob.Kf(this.G());
          }
          if (this.y(path.i(), "/Deleted")) {
            blob.KO(this.n());
          }
          if (this.y(path.i(), "/Properties/DeletedTime")) {
            blob.Kl(this.G());
          }
          if (this.y(path.i(), "/Properties/BlobType")) {
            blob.Kd(this.ParseBlobType(this.G()));
          }
          blobs.Add(blob);
          this.OnBlobProperties(blob.St(), blob.t(), blob.SA(), blob.SB(), blob.A(), blob.D(), blob.SH(), blob.SO(), blob.SL(), blob.Sy(), blob.SC(), blob.Se());
          // Metadata is reported only when ListWithMetadata was requested and the Metadata element
          // has children. Listed metadata goes to OnMetadata and is not stored in the metadata
          // field.
          if (listWithMetadata && this.y(path.i(), "/Metadata") && base.W() > 0) {
            path.u(this.q());
            int metadataCount = base.W();
            int metadataIndex;
            for (metadataIndex = 1; metadataIndex <= metadataCount; metadataIndex++) {
              this.K(path.i(), metadataIndex);
              // Entries named x-ms-invalid-name are skipped and never reach OnMetadata.
              if (this.v("x-ms-invalid-name", base.i()) != 0) {
                this.OnMetadata(blob.t(), blob.St(), blob.SB(), base.i(), this.G());
              }
            }
          }
        }
        else if (this.v("BlobPrefix", base.i()) == 0) {
          // Prefix entries are stored only when StorePrefixList is set, but OnBlobPrefix fires for
          // each of them regardless.
          this.v("/EnumerationResults/Blobs", index, "/Name");
          if (storePrefixList) {
            prefixList.X(this.G());
          }
          this.OnBlobPrefix(G());
        }
      }
    }
    /// <summary>
    /// Walks Containers children by 1-based position, building one ContainerInfo per child. It
    /// stores and reports each one, plus its metadata when ListWithMetadata is set.
    /// </summary>
    private void ParseContainerList() {
      this.H("/EnumerationResults/Containers");
      int count = base.W();
      TextBuffer path = new TextBuffer();
      int index;
      for (index = 1; index <= count; index++) {
        this.K("/EnumerationResults/Containers", index);
        path.u(this.q());
        ContainerInfo container = new ContainerInfo();
        if (this.y(path.i(), "/Properties/Etag")) {
          container.G(this.G());
        }
        if (this.y(path.i(), "/Properties/HasImmutabilityPolicy")) {
          container.u(this.n());
        }
        if (this.y(path.i(), "/Properties/HasLegalHold")) {
          container.v(this.n());
        }
        if (this.y(path.i(), "/Properties/LeaseStatus")) {
          container.A(this.v("locked", this.G()) == 0);
        }
        if (this.y(path.i(), "/Properties/LeaseDuration")) {
          container.e(this.v("infinite", this.G()) == 0);
        }
        if (this.y(path.i(), "/Properties/LeaseState")) {
          container.y(this.ParseLeaseState(this.G()));
        }
        if (this.y(path.i(), "/Properties/Last-Modified")) {
          container.W(this.FormatDate(this.G(), "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", dateFormat));
        }
        if (this.y(path.i(), "/Name")) {
          container.D(this.G());
        }
        if (this.y(path.i(), "/Properties/PublicAccess")) {
          container.P(this.ParsePublicAccess(this.G()));
        }
        containers.Add(container);
        this.OnContainerProperties(container.L(), container.K(), container.B(), container.O(), container.y());
        if (listWithMetadata && this.y(path.i(), "/Metadata") && base.W() > 0) {
          path.u(this.q());
          int metadataCount = base.W();
          int metadataIndex;
          for (metadataIndex = 1; metadataIndex <= metadataCount; metadataIndex++) {
            this.K(path.i(), metadataIndex);
            if (this.v("x-ms-invalid-name", base.i()) != 0) {
              this.OnMetadata(container.L(), "", "", base.i(), this.G());
            }
          }
        }
      }
    }
    /// <summary>
    /// Read after copy and property requests so the CopyId, CopyStatus and related properties
    /// reflect the latest request.
    /// </summary>
    private void ReadCopyHeaders() {
      copyId.u(Oa("x-ms-copy-id"));
      copyProgress.u(Oa("x-ms-copy-progress"));
      copyStatus.u(Oa("x-ms-copy-status"));
      copyStatusDescription.u(Oa("x-ms-copy-status-description"));
    }
    /// <summary>
    /// Header names read through Hm with x-ms-meta- have their first 10 characters, the length of
    /// x-ms-meta-, removed. For example, "x-ms-meta-color: red" becomes name "color" and value
    /// "red".
    /// </summary>
    private void ReadMetadataHeaders(ObjectList entries) {
      TextBuffer name = new TextBuffer();
      ObjectList headers = GetRequestHeaders();
      int index;
      for (index = 0; index < headers.Count; index++) {
        HeaderField header = (HeaderField)headers[index];
        name.u(header.G());
        if (name.Hm("x-ms-meta-")) {
          name.z(10);
          MetadataEntry entry = new MetadataEntry();
          entry.H(name.i());
          entry.G(header.s());
          entries.Add(entry);
        }
      }
    }
    /// <summary>
    /// With EncodeBlockIds the id is encoded into encodedId before going into the blockid query
    /// value; otherwise it is sent as given. The caller's encodedId buffer is overwritten.
    /// </summary>
    private void PutBlock(string blob, string blockId, TextBuffer encodedId, BufferState data) {
      TextBuffer url = new TextBuffer();
      this.BuildUrl(containerName.i(), blob, url);
      this.Ag("comp", "block");
      encodedId.B();
      if (encodeBlockIds) {
        encodedId.SL(blockId, this.P(blockId));
      }
      else {
        encodedId.u(blockId);
      }
      this.Ag("blockid", encodedId.i());
      this.AA("x-ms-lease-id", leaseId.i());
      // A chunk passed in is sent directly. Without one, the data configured for upload goes
      // through UploadData without spooling.
      if (data != null) {
        this.SendRequest(url.i(), 5, data.e(), data.y(), false);
      }
      else {
        this.UploadData(url.i(), false);
      }
      // AutoAddBlocks records the block as type 1 (Uncommitted), so a later PutBlockList commits
      // it.
      if (autoAddBlocks) {
        this.AddBlock(blockId, 1);
      }
    }
    /// <summary>
    /// Spooling is tried only when allowed and there is data or dde is set. In that case the size
    /// is taken again from the spool path, so it reflects what was written there.
    /// </summary>
    private void UploadData(string url, bool allowSpooling) {
      this.xG();
      TextBuffer spoolPath = new TextBuffer();
      bool spooled = false;
      long size = this.Ov(uploadData);
      if (allowSpooling) {
        if (size > 0 || dde != null) {
          if (this.t()) {
            this.OD(spoolPath);
            this.H(spoolPath.i(), true, uploadData, dde);
            spooled = true;
            size = this.OS(spoolPath.i());
          }
        }
      }
      // When Oy reports true, the bytes in uploadData are sent through SendRequest. Otherwise the
      // size is handed to the signer and the body goes through X.
      bool inMemory = this.Oy(spoolPath.i());
      try {
        this.Oe(size);
        if (inMemory) {
          this.SendRequest(url, 5, uploadData.e(), uploadData.y(), false);
          return;
        }
        this.signer.L(size);
        this.X(url, 5, "");
      }
      finally {
        this.xe();
        if (spooled) {
          this.OO(spoolPath.i());
        }
      }
    }
    /// <summary>
    /// Uploads are skipped when Y already covers size, so a finished upload is only committed. Y ==
    /// 0 means a fresh start, so stale blocks are cleared first.
    /// </summary>
    private void UploadInBlocks(string blob, long size) {
      TextBuffer spoolPath = new TextBuffer();
      bool spooled = false;
      bool previousSendMetadata = sendMetadataOnPutBlockList;
      try {
        ddl = true;
        this.xW();
        if (base.Y < size) {
          if (base.Y == 0) {
            blocks.Clear();
          }
          if (size > 0 || dde != null) {
            if (this.t()) {
              this.OD(spoolPath);
              this.H(spoolPath.i(), true, uploadData, dde);
              spooled = true;
              size = this.OS(spoolPath.i());
            }
          }
          // UploadChunk reads the blob name from uploadBlobName, so it has to be set before m
          // drives the chunks.
          uploadBlobName.u(blob);
          m(size, uploadData, spoolPath.i());
        }
        // The commit sends metadata according to SendMetadata rather than
        // SendMetadataOnPutBlockList. The empty block list string makes PutBlockList use the
        // blocks gathered from the chunks.
        sendMetadataOnPutBlockList = sendMetadata;
        PutBlockList(blob, "");
        // Reached only after a successful commit, so a failed upload leaves Y in place for
        // CreateBlob to continue from.
        base.Y = 0;
      }
      finally {
        sendMetadataOnPutBlockList = previousSendMetadata;
        ddl = false;
        uploadBlobName.B();
        if (spooled) {
          this.OO(spoolPath.i());
        }
        FinishRequest();
      }
    }
    private void CheckContainer() {
      if (containerName.u() == 0) {
        throw new ArchiveException(604, "The Container property must be set before calling this method.");
      }
    }
    /// <summary>
    /// AutoAddBlocks and EncodeBlockIds are forced on so each chunk is recorded in blocks with an
    /// encoded id. The caller's settings return in finally.
    /// </summary>
    protected internal override void UploadChunk(BufferState data, long size) {
      bool previousAutoAddBlocks = autoAddBlocks;
      bool previousEncodeBlockIds = encodeBlockIds;
      autoAddBlocks = encodeBlockIds = true;
      try {
        TextBuffer blockId = new TextBuffer();
        this.Oh(blockId);
        PutBlock(uploadBlobName.i(), blockId.i(), ddt, data);
        base.Y = base.Y + data.y();
      }
      finally {
        autoAddBlocks = previousAutoAddBlocks;
        encodeBlockIds = previousEncodeBlockIds;
      }
    }
    /// <summary>
    /// Copies the stored query parameters into the outgoing set. With skipExisting, names already
    /// present in ddk are left alone; SendRequest passes false, so everything is added.
    /// </summary>
    private void AddQueryParameters(bool skipExisting) {
      int index;
      for (index = 0; index < queryParameters.Count; index++) {
        QueryParameter2 parameter = (QueryParameter2)queryParameters[index];
        if (!skipExisting || !this.Ah(ddk, parameter.H())) {
          this.Ag(parameter.H(), parameter.L());
        }
      }
    }
    /// <summary>
    /// Anything up to and including '?' in the signature is dropped, and the rest is joined with
    /// '?' or '&amp;'. For example, "?sv=x&amp;sig=y" on a URL with no query gives
    /// "...?sv=x&amp;sig=y".
    /// </summary>
    private void AppendSharedAccessSignature(TextBuffer url) {
      if (this.P(this.GetSharedAccessSignature()) > 0) {
        TextBuffer signature = new TextBuffer();
        signature.u(this.GetSharedAccessSignature());
        int position = signature.HE('?');
        if (position > -1) {
          signature.z(position + 1);
        }
        position = url.HE('?');
        if (position == -1) {
          url.H("?");
        }
        else {
          url.H("&");
        }
        url.H(signature.i());
      }
    }
    /// <summary>
    /// Any query already in url is split on '&amp;' and moved into the query parameter set. The
    /// string is then rebuilt from every entry of ddk, in order, starting with '?' and joining with
    /// '&amp;'.
    /// </summary>
    private void PrepareUrl(string url, TextBuffer result) {
      result.u(url);
      result.J();
      int queryStart = result.HE('?');
      if (queryStart > -1) {
        StringList pairs = new StringList();
        string query = result.Hu(queryStart + 1);
        this.q(query, "&", pairs);
        result.y(0, queryStart);
        TextBuffer name = new TextBuffer();
        TextBuffer value = new TextBuffer();
        int index;
        for (index = 0; index < pairs.K(); index++) {
          name.u(pairs.W(index));
          int separator = name.HE('=');
          // A pair with no '=' or ending in '=' is added with an empty value, and a pair starting
          // with '=' is skipped. For example, "a=1" gives name a, value 1.
          if (separator < 0 || separator >= name.u() - 1) {
            value.B();
          }
          else {
            if (separator <= 0) {
              continue;
            }
            value.u(name.Hu(separator + 1));
            value.X();
            name.y(0, separator);
          }
          this.Ag(name.i(), value.i());
        }
      }
      int parameterIndex;
      for (parameterIndex = 0; parameterIndex < ddk.Count; parameterIndex++) {
        QueryParameter2 parameter = (QueryParameter2)ddk[parameterIndex];
        result.C(parameterIndex > 0 ? '&' : '?');
        result.HC(parameter.H());
        result.C('=');
        result.HC(parameter.L());
      }
    }
    /// <summary>
    /// x-ms-version is added first. The OtherHeaders text is split on CRLF, and each line with a
    /// colon starts a new header whose value is the text after the colon.
    /// </summary>
    private void AddHeaders() {
      TextBuffer line = new TextBuffer();
      this.B("x-ms-version", apiVersion.i());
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
    /// Precedence: authorizationOverride when set, then a non-empty OAuth access token, then a
    /// signature from the account key over the method, URL, query parameters (ddk) and headers
    /// (ddf).
    /// </summary>
    private void SetAuthorization(int method, string url) {
      if (authorizationOverride.u() == 0) {
        if (this.P(oauth.GetAccessToken()) > 0) {
          base.SetAuthorization(oauth.GetAccessToken());
          return;
        }
        TextBuffer methodName = new TextBuffer();
        TextBuffer authorization = new TextBuffer();
        this.m(method, methodName);
        signer.O(accountName.i(), accountKey.i());
        signer.O(methodName.i(), url, ddk, ddf, authorization);
        base.SetAuthorization(authorization.i());
        return;
      }
      base.SetAuthorization(authorizationOverride.i());
    }
    private void SetHeaderString() {
      TextBuffer headers = new TextBuffer();
      QueryParameter2 header = null;
      int index;
      for (index = 0; index < ddf.Count; index++) {
        header = (QueryParameter2)ddf[index];
        headers.H(header.H());
        headers.H(": ");
        headers.H(header.L());
        headers.H("\r\n");
      }
      base.SetOtherHeaders(headers.i());
    }
    /// <summary>
    /// A negative length means the whole data array is sent.
    /// </summary>
    protected internal override void SendRequest(string url, int method, byte[] data, int length, bool flag) {
      if (length < 0) {
        length = data.Length;
      }
      // The OAuth token is refreshed before sending only with automatic refresh on, no
      // authorization override and no account key, since those would otherwise take precedence.
      if (oauth.HasAccessToken() && oauth.IsAutomaticRefresh() && authorizationOverride.u() == 0 && accountKey.u() == 0) {
        oauth.Authorize(false);
        base.SetAuthorization(oauth.GetAccessToken());
      }
      try {
        TextBuffer requestUrl = new TextBuffer();
        // Query parameters and headers must be complete before SetAuthorization, because the
        // signature covers ddk and ddf. PrepareUrl has to run first to move URL query pairs into
        // ddk.
        this.AddQueryParameters(false);
        this.PrepareUrl(url, requestUrl);
        this.AddHeaders();
        if (length > 0) {
          signer.L(length);
        }
        this.SetAuthorization(method, requestUrl.i());
        this.SetHeaderString();
        base.SetUrl(requestUrl.i());
        this.SetPostDataRange(data, 0, length);
        this.s(method, flag);
      }
      finally {
        if (!ddl) {
          this.xW();
        }
        this.xy();
        this.FinishRequest();
      }
    }
    /// <summary>
    /// Clears the authorization, content type, extra headers and redirect URL after each request,
    /// so none of them carry over into the next call.
    /// </summary>
    protected internal override void FinishRequest() {
      base.FinishRequest();
      base.SetAuthorization("");
      base.SetContentType("");
      base.SetOtherHeaders("");
      base.SetRedirectUrl("");
    }
    /// <summary>
    /// Does nothing without x-ms-error-code. Otherwise it throws 603 when the message mentions
    /// AuthenticationFailed and 600 in every other case; if building the message fails and it stays
    /// empty, nothing is thrown.
    /// </summary>
    protected internal override void ThrowOnError() {
      string errorCode = this.Oa("x-ms-error-code");
      if (this.P(errorCode) <= 0) {
        return;
      }
      TextBuffer message = new TextBuffer();
      try {
        message.O("Server Error [%s]: ", new object[] {
          errorCode});
        message.H(this.vq(GetStatusLine()));
      }
      catch (System.Exception ) {
      }
      if (message.u() > 0) {
        if (message.Ho("AuthenticationFailed")) {
          throw new ArchiveException(603, message.i());
        }
        throw new ArchiveException(600, message.i());
      }
    }
    /// <summary>
    /// Builds "Server Error [code]" from the XML error body and appends Message, Reason, HeaderName
    /// and QueryParameterName when they are present. AuthenticationFailed gives 603; other codes
    /// give 600.
    /// </summary>
    protected internal override void HandleError(TextBuffer response) {
      TextBuffer message = new TextBuffer();
      this.O();
      try {
        base.a.q(response.i());
        base.a.DD();
        this.H("/Error/Code");
        message.O("Server Error [%s]", new object[] {
          this.G()});
        if (this.C("/Error/Message")) {
          message.H(": ");
          message.H(this.G());
        }
        if (this.C("/Error/Reason")) {
          message.H(" (Reason: ");
          message.H(this.G());
          message.C(')');
        }
        if (this.C("/Error/HeaderName")) {
          message.H(" (HeaderName: ");
          message.H(this.G());
          message.C(')');
        }
        if (this.C("/Error/QueryParameterName")) {
          message.H(" (QueryParameterName: ");
          message.H(this.G());
          message.C(')');
        }
      }
      catch (System.Exception ) {
        return;
      }
      if (message.Ho("AuthenticationFailed")) {
        throw new ArchiveException(603, message.i());
      }
      throw new ArchiveException(600, message.i());
    }
    /// <summary>
    /// Each On* method here only forwards to eventSink, so with no sink the listing and property
    /// calls still fill their fields but raise no events.
    /// </summary>
    public void OnBlobProperties(string aa, string ab, int ad, string af, long ag, string ah, string ai, string aj, string ak, bool al, bool am, int ao) {
      if (eventSink != null) {
        eventSink.OnBlobProperties(aa, ab, ad, af, ag, ah, ai, aj, ak, al, am, ao);
      }
    }
    public void OnBlockInfo(string id, int blockListType, int size) {
      if (eventSink != null) {
        eventSink.OnBlockInfo(id, blockListType, size);
      }
    }
    public void OnContainerProperties(string name, string etag, string lastModified, bool leased, int publicAccess) {
      if (eventSink != null) {
        eventSink.OnContainerProperties(name, etag, lastModified, leased, publicAccess);
      }
    }
    public override void NotifyStatus(int first, int last, bool[] cleared) {
      if (eventSink != null) {
        eventSink.NotifyStatus(first, last, cleared);
      }
    }
    public void OnMetadata(string container, string blob, string snapshotId, string name, string value) {
      if (eventSink != null) {
        eventSink.OnMetadata(container, blob, snapshotId, name, value);
      }
    }
    public void OnBlobPrefix(string value) {
      if (eventSink != null) {
        eventSink.OnBlobPrefix(value);
      }
    }
  }
}
