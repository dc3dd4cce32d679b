/*
 * Wraps a WebHDFS client so that each public path operation hands off to one base-class call, some
 * after building extra arguments first. FormatTimestamp reuses one formatter and one text buffer
 * across calls and falls back to the raw number when formatting throws. Store and TryProbe first
 * fill a status entry for the path. Store then makes that entry the only item in the base status
 * list before downloading. CopyFile is not supported.
 */
namespace SapHana.Metadata
{
  internal sealed class HadoopFileSystem : WebHdfsClient
  {
    private ChangeListener changeListener;
    private DateFormatter2 dateFormatter = new DateFormatter2();
    /// <summary>
    /// Kept as a field and reused by every FormatTimestamp call instead of being created per call.
    /// </summary>
    private TextBuffer timestampText = new TextBuffer();

    public HadoopFileSystem(object owner, object context, ChangeListener listener) : base(owner, context)
    {
      changeListener = listener;
    }

    /// <summary>
    /// Loads the timestamp into the formatter and then renders it with the pattern. If either step
    /// throws, the catch writes the timestamp itself into the same buffer, so callers get text and
    /// never the exception.
    /// </summary>
    public string FormatTimestamp(long timestamp)
    {
      timestampText.B();
      try
      {
        dateFormatter.u(timestamp);
        dateFormatter.i(timestampText, "yyyy-MM-ddTHH:mm:ss.xxx'Z'");
      }
      catch (System.Exception)
      {
        timestampText.K(timestamp);
      }
      return timestampText.i();
    }

    public void CreateDirectory(string path)
    {
      PathExists(path);
    }

    /// <summary>
    /// If GetFileStatus throws, the status list is left untouched and nothing is downloaded. base.
    /// is needed on the download call because this class's own DownloadFile calls CreateFile
    /// instead.
    /// </summary>
    public void Store(string path)
    {
      FileStatusEntry status;
      status = new FileStatusEntry();
      GetFileStatus(path, status);
      GetFileStatuses().Clear();
      GetFileStatuses().Add(status);
      base.DownloadFile(path);
    }

    /// <summary>
    /// Only ArchiveException becomes false. Any other exception from GetFileStatus reaches the
    /// caller.
    /// </summary>
    public bool TryProbe(string path)
    {
      FileStatusEntry status;
      status = new FileStatusEntry();
      try
      {
        GetFileStatus(path, status);
        return true;
      }
      catch (ArchiveException)
      {
      }
      return false;
    }

    public void ListDirectory(string path)
    {
      base.ListDirectory(path);
    }

    public void Inspect(string path)
    {
      base.CreateDirectory(path);
    }

    public void Check(string path)
    {
      // Runs through this class's CreateDirectory, which calls PathExists.
      CreateDirectory(path);
    }

    /// <summary>
    /// Builds the rename target in a fresh buffer from path and newName, then passes the original
    /// path and that text to RenameFile.
    /// </summary>
    public void PlaceFile(string path, string newName)
    {
      TextBuffer target;
      target = new TextBuffer();
      target.u(path);
      target.y(0, target.HS('/') + 1);
      target.H(newName);
      RenameFile(path, target.i());
    }

    /// <summary>
    /// Hides the base DownloadFile rather than overriding it, which is why Store calls
    /// base.DownloadFile explicitly.
    /// </summary>
    public void DownloadFile(string path)
    {
      CreateFile(path);
    }

    /// <summary>
    /// Always throws ArchiveException with code 601, so callers that copy must handle that code.
    /// </summary>
    public void CopyFile(string source, string destination)
    {
      throw new ArchiveException(601, "CopyFile is not supported for HadoopDFS.");
    }
  }
}
