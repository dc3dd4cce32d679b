/*
 * Wraps a Dropbox-style client and forwards change records to an optional listener. Its path
 * operations each hand off to a base call. SetContent reads the path's metadata first and makes it
 * the only result item before downloading. TryOpen turns an ArchiveException into false. Several
 * public names point to other operations, for example HasPath deletes and MoveItem copies.
 */
namespace SapHana.Metadata
{
  internal sealed class LocalFileSystem : DropboxFileClient
  {
    private ChangeListener changeListener;

    public LocalFileSystem(object owner, object context, ChangeListener listener) : base(owner, context)
    {
      changeListener = listener;
    }

    /// <summary>
    /// Change records are dropped when the constructor received a null listener.
    /// </summary>
    protected internal override void NotifyChange(ChangeRecord change)
    {
      if (changeListener != null)
      {
        changeListener.F(change);
      }
    }

    public void HasPath(string path)
    {
      DeleteItem(path);
    }

    public void SetContent(string path)
    {
      EntryMetadata metadata;
      metadata = new EntryMetadata();
      GetMetadata(path, metadata);
      GetResultItems().Clear();
      GetResultItems().Add(metadata);
      DownloadItem(path);
    }

    public bool TryOpen(string path)
    {
      EntryMetadata metadata;
      metadata = new EntryMetadata();
      try
      {
        GetMetadata(path, metadata);
        return true;
      }
      catch (ArchiveException)
      {
      }
      return false;
    }

    /// <summary>
    /// ListFolder runs at least once and is repeated while P of GetListPath() is above zero.
    /// </summary>
    public void DrainPending(string path)
    {
      do
      {
        ListFolder(path);
      } while (P(GetListPath()) > 0);
    }

    public void Remove(string path)
    {
      CreateFolder(path);
    }

    /// <summary>
    /// Runs through HasPath, which deletes the item.
    /// </summary>
    public void ReloadPath(string path)
    {
      HasPath(path);
    }

    /// <summary>
    /// Builds the target text from path and newName. base. is required on MoveItem because this
    /// class's MoveItem calls CopyItem.
    /// </summary>
    public void HasCombinedPath(string path, string newName)
    {
      TextBuffer target;
      target = new TextBuffer();
      target.u(path);
      target.y(0, target.HS('/') + 1);
      target.H(newName);
      base.MoveItem(path, target.i());
    }

    public void SetRootPath(string path)
    {
      // The fragment size 5242880 is 5 × 1024 × 1024 bytes and is set before UploadFile starts.
      m(true);
      SetFragmentSize(5242880);
      UploadFile(path);
    }

    /// <summary>
    /// Hides the base MoveItem. HasCombinedPath reaches the base version through base.MoveItem.
    /// </summary>
    public void MoveItem(string source, string destination)
    {
      CopyItem(source, destination);
    }
  }
}
