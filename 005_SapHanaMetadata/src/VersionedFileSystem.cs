/*
 * Maps slash-separated paths to drive item ids through a cache held in two parallel lists.
 * ResolveId tries the cache first. On a miss it resolves the parent recursively and lists that
 * parent's children with a "'<id>' in parents" query, caching every child it sees. Each public
 * operation resolves an id, acts on it through the base client and then adds or drops cache
 * entries. A failed child lookup under a resolved parent throws ArchiveException 604.
 */
namespace SapHana.Metadata
{
  internal sealed class VersionedFileSystem : DriveResourceClient
  {
    private ChangeListener changeListener;
    /// <summary>
    /// True only while Commit is resolving its path, and reset in a finally block even when that
    /// resolution throws.
    /// </summary>
    public bool InTransaction;
    /// <summary>
    /// cachedIds and cachedPaths are index-aligned: position i of one belongs to position i of the
    /// other, so every add or remove must touch both.
    /// </summary>
    private StringList cachedIds = new StringList();
    private StringList cachedPaths = new StringList();

    public VersionedFileSystem(object owner, object context, ChangeListener listener) : base(owner, context)
    {
      changeListener = listener;
      InTransaction = false;
    }

    protected internal override void NotifyChange(ChangeRecord change)
    {
      if (changeListener != null)
      {
        changeListener.F(change);
      }
    }

    /// <summary>
    /// Rebuilds the cache from the root item, fetched with UpdateFile("root", "id", …), and stores
    /// its id under "/".
    /// </summary>
    private void ResetCache()
    {
      cachedIds.P();
      cachedPaths.P();
      DriveItem root;
      root = new DriveItem();
      UpdateFile("root", "id", root);
      cachedIds.X(root.C());
      cachedPaths.X("/");
    }

    /// <summary>
    /// The guard on cachedPaths.q(path) means both lists get the new pair or neither does.
    /// </summary>
    private void CachePath(string path, string id)
    {
      if (cachedPaths.q(path) < 0)
      {
        cachedPaths.X(path);
        cachedIds.X(id);
      }
    }

    /// <summary>
    /// When withChildren is set, every entry that passes Hm(path) is removed from both lists. index
    /// is then stepped back so the same position is checked again on the next pass.
    /// </summary>
    private void RemoveCachedPath(string path, bool withChildren)
    {
      TextBuffer entry;
      int index;
      if (withChildren)
      {
        entry = new TextBuffer();
        for (index = 0; index < cachedPaths.K(); index++)
        {
          entry.u(cachedPaths.W(index));
          if (entry.Hm(path))
          {
            cachedPaths.G(index);
            cachedIds.G(index);
            index--;
          }
        }
        return;
      }
      int position = cachedPaths.q(path);
      if (position > - 1)
      {
        cachedPaths.G(position);
        cachedIds.G(position);
      }
    }

    /// <summary>
    /// A path for which P returns 0 is looked up as "/", the key ResetCache stores the root under.
    /// On a miss id is left as it was.
    /// </summary>
    private void LookupCachedId(string path, TextBuffer id)
    {
      if (P(path) == 0)
      {
        path = "/";
      }
      int position = cachedPaths.q(path);
      if (position > - 1)
      {
        id.u(cachedIds.W(position));
      }
    }

    /// <summary>
    /// The cache is rebuilt when reset is requested or when cachedPaths.K() is 0. On a cold cache
    /// each ancestor level is resolved recursively and its children listed, so deep paths cost one
    /// listing per level. When the parent cannot be resolved, no exception is thrown here.
    /// </summary>
    private void ResolveId(string path, TextBuffer id, bool reset)
    {
      if (reset || cachedPaths.K() == 0)
      {
        ResetCache();
      }
      LookupCachedId(path, id);
      if (id.u() == 0)
      {
        TextBuffer parent;
        parent = new TextBuffer();
        TextBuffer name;
        name = new TextBuffer();
        TextBuffer childPath;
        childPath = new TextBuffer();
        IFileSizeSource.P(path, parent, name, false);
        ResolveId(parent.i(), id, false);
        if (id.u() > 0)
        {
          TextBuffer query;
          query = new TextBuffer();
          GetQueryArguments().Clear();
          query.C('\'');
          query.H(id.i());
          query.H("' in parents");
          // base. is required because this class defines its own AddQueryArgument, which renames.
          base.AddQueryArgument("q", query.i());
          bool found;
          found = false;
          // Every child seen is cached, not just the match, so sibling lookups later hit the
          // cache. break only ends the scan of the current page, and the do-while condition is
          // still evaluated afterwards.
          do
          {
            ListFiles();
            for (int index = 0; index < GetResources().Count; index++)
            {
              DriveItem item;
              item = (DriveItem)GetResources()[index];
              childPath.u(parent.i());
              childPath.C('/');
              childPath.H(item.PK());
              CachePath(childPath.i(), item.C());
              if (childPath.HQ(path))
              {
                id.u(item.C());
                found = true;
                break;
              }
            }
          } while (P(GetPageToken()) > 0);
          if (!found)
          {
            // id goes through B() before the throw. TryLocate catches the exception and then reads
            // id to decide its result.
            id.B();
            TextBuffer message;
            message = new TextBuffer();
            message.u("File not found: ");
            message.H(path);
            throw new ArchiveException(604, message.i());
          }
        }
      }
    }

    /// <summary>
    /// Deletes the resolved item but drops only the exact path from the cache. Purge also drops
    /// entries that pass the Hm check.
    /// </summary>
    public void HasPath(string path)
    {
      TextBuffer id;
      id = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        DeleteFile(id.i());
        RemoveCachedPath(path, false);
      }
    }

    public void SetContent(string path)
    {
      TextBuffer id;
      id = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        DownloadFile(id.i(), "");
      }
    }

    public bool TryLocate(string path)
    {
      TextBuffer id;
      id = new TextBuffer();
      try
      {
        ResolveId(path, id, false);
      }
      catch (ArchiveException) { }
      return id.u() > 0;
    }

    /// <summary>
    /// After resolving, the item's children are listed page by page with the same parent query
    /// ResolveId uses.
    /// </summary>
    public void Commit(string path)
    {
      TextBuffer id;
      id = new TextBuffer();
      try
      {
        InTransaction = true;
        ResolveId(path, id, false);
      }
      finally
      {
        InTransaction = false;
      }
      if (id.u() > 0)
      {
        TextBuffer query;
        query = new TextBuffer();
        GetQueryArguments().Clear();
        query.C('\'');
        query.H(id.i());
        query.H("' in parents");
        base.AddQueryArgument("q", query.i());
        do
        {
          ListFiles();
        } while (P(GetPageToken()) > 0);
      }
    }

    /// <summary>
    /// Creates folderName under the resolved item, reads the new folder back with the "*" field
    /// set, and caches path + '/' + the returned name against its id.
    /// </summary>
    public void Move(string path, string folderName)
    {
      TextBuffer id;
      id = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        string folderId;
        DriveItem folder;
        folder = new DriveItem();
        TextBuffer folderPath;
        folderPath = new TextBuffer();
        folderId = CreateFolder(folderName, id.i());
        UpdateFile(folderId, "*", folder);
        folderPath.u(path);
        folderPath.C('/');
        folderPath.H(folder.PK());
        CachePath(folderPath.i(), folder.C());
      }
    }

    public void Purge(string path)
    {
      TextBuffer id;
      id = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        DeleteFile(id.i());
        RemoveCachedPath(path, true);
      }
    }

    /// <summary>
    /// Resolves path, then renames the item. ResolveId reaches the base query-argument method
    /// explicitly to avoid this overload.
    /// </summary>
    public void AddQueryArgument(string path, string newName)
    {
      TextBuffer id;
      id = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        DriveItem item;
        item = new DriveItem();
        TextBuffer parent;
        parent = new TextBuffer();
        TextBuffer name;
        name = new TextBuffer();
        // The item is read back, renamed, and passed through the resource list. The cache
        // entries for the old path and everything under it are dropped, and parent path plus
        // the new name is cached.
        UpdateFile(id.i(), "*", item);
        item.PK(newName);
        GetResources().Clear();
        GetResources().Add(item);
        GetFileById(item.C());
        RemoveCachedPath(path, true);
        IFileSizeSource.P(path, parent, name, false);
        parent.C('/');
        parent.H(item.PK());
        CachePath(parent.i(), item.C());
      }
    }

    /// <summary>
    /// The resolved id is placed on a single item in the resource list, which is set up just for
    /// UploadFile and cleared right after. The new file's returned name is appended to path and
    /// cached.
    /// </summary>
    public void Switch(string path, string fileName)
    {
      TextBuffer id;
      id = new TextBuffer();
      m(true);
      SetFragmentSize(5242880);
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        string fileId;
        DriveItem parentItem;
        parentItem = new DriveItem();
        DriveItem uploaded;
        uploaded = new DriveItem();
        TextBuffer filePath;
        filePath = new TextBuffer();
        GetResources().Clear();
        parentItem.PB(id.i());
        GetResources().Add(parentItem);
        fileId = UploadFile(fileName, "");
        GetResources().Clear();
        UpdateFile(fileId, "*", uploaded);
        filePath.u(path);
        filePath.C('/');
        filePath.H(uploaded.PK());
        CachePath(filePath.i(), uploaded.C());
      }
    }

    public void Export(string path, string destination)
    {
      TextBuffer id;
      id = new TextBuffer();
      TextBuffer targetId;
      targetId = new TextBuffer();
      ResolveId(path, id, false);
      if (id.u() > 0)
      {
        TextBuffer parent;
        parent = new TextBuffer();
        TextBuffer name;
        name = new TextBuffer();
        // destination is passed to IFileSizeSource.P to fill the parent and name buffers. The
        // parent text is reformatted with "/%s" before its id is resolved as the copy target.
        IFileSizeSource.P(destination, parent, name, false);
        parent.O("/%s", parent.i());
        ResolveId(parent.i(), targetId, false);
        CopyFile(id.i(), name.i(), targetId.i());
      }
    }
  }
}
