using LorvoTia.Core.Helpers;

namespace SmartCleaner.TrashFiles
{
  /// <summary>
  /// one trash file found by a category's scan
  /// </summary>
  public class Trash
  {
    public Trash(string path, long size)
    {
      Path = path;
      Size = size;
    }

    public string Path { get; private set; }

    /// <summary>
    /// In bytes, as FileInfo.Length gave it at scan time.
    /// </summary>
    public long Size { get; private set; }

    /// <summary>
    /// The cast is only sound for a non-negative Size.
    /// </summary>
    public string SizeText => Globals.SizeInBytesToString((ulong)Size);
  }
}
