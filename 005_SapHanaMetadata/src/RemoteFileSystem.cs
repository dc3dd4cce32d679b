/*
 * Wraps a drive session whose remote path is state shared between calls. Most operations call
 * SetRemotePath and then a parameterless base action, so that order matters. Item lookups call
 * QueryItem with empty strings around the path and fill a DriveItem2. Append and WriteAs make the
 * queried item the only entry in the drive-item list before acting. Merge looks up both the source
 * and the destination's parent to supply ids for the base copy.
 */
namespace SapHana.Metadata
{
  internal sealed class RemoteFileSystem : DriveSession
  {
    private ChangeListener changeListener;

    public RemoteFileSystem(object owner, object context, ChangeListener listener) : base(owner, context)
    {
      changeListener = listener;
    }

    /// <summary>
    /// DeleteItem takes no path, so SetRemotePath must run first.
    /// </summary>
    public void Sync(string path)
    {
      SetRemotePath(path);
      DeleteItem();
    }

    /// <summary>
    /// QueryItem runs before the list changes, so a failed lookup leaves the list and remote path
    /// as they were.
    /// </summary>
    public void Append(string path)
    {
      DriveItem2 item;
      item = new DriveItem2();
      QueryItem("", path, "", item);
      GetDriveItems().Clear();
      GetDriveItems().Add(item);
      SetRemotePath(path);
      DownloadContent();
    }

    /// <summary>
    /// Only ArchiveException is turned into false. Other exceptions propagate.
    /// </summary>
    public bool TryAppend(string path)
    {
      DriveItem2 item;
      item = new DriveItem2();
      try
      {
        QueryItem("", path, "", item);
        return true;
      }
      catch (ArchiveException)
      {
      }
      return false;
    }

    public void SetDeltaLink(string path)
    {
      SetRemotePath(path);
      // LoadItems runs at least once and repeats while P of GetParentFolder() is above zero.
      do
      {
        LoadItems();
      } while (P(GetParentFolder()) > 0);
    }

    public void Attach(string path, string content)
    {
      SetRemotePath(path);
      SetContent(content);
    }

    public void UploadNewFile(string path)
    {
      Sync(path);
    }

    /// <summary>
    /// newName is passed to the queried item through uS before the item becomes the sole list entry
    /// for UpdateItem.
    /// </summary>
    public void WriteAs(string path, string newName)
    {
      DriveItem2 item;
      item = new DriveItem2();
      QueryItem("", path, "", item);
      item.uS(newName);
      GetDriveItems().Clear();
      GetDriveItems().Add(item);
      SetRemotePath(path);
      UpdateItem();
    }

    /// <summary>
    /// Hides the base CopyItem, which Merge reaches with base.CopyItem. The base UploadNewFile is
    /// named explicitly because this class's UploadNewFile calls Sync.
    /// </summary>
    public void CopyItem(string path, string fileName)
    {
      SetRemotePath(path);
      m(true);
      base.UploadNewFile(fileName);
    }

    public void Merge(string path, string destination)
    {
      DriveItem2 source;
      source = new DriveItem2();
      DriveItem2 target;
      target = new DriveItem2();
      TextBuffer parent;
      parent = new TextBuffer();
      TextBuffer name;
      name = new TextBuffer();
      // destination is passed to IFileSizeSource.P with the parent and name buffers. The parent
      // text is then queried like any item, and its uu() value becomes the first argument of the
      // base copy.
      IFileSizeSource.P(destination, parent, name, true);
      QueryItem("", path, "", source);
      QueryItem("", parent.i(), "", target);
      SetRemotePath(path);
      // The source item's uu() value is set as the remote id, while the remote path is set to the
      // original path.
      SetRemoteId(source.uu());
      base.CopyItem(target.uu(), name.i());
    }
  }
}
