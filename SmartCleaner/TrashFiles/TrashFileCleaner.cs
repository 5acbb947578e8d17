/*
 * Builds the fixed set of trash categories and fans Check and Solve out to each of them. Count and
 * Size sum the categories' latest scans, so Solve returns the number of files left after every
 * category has deleted and rescanned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;

namespace SmartCleaner.TrashFiles
{
  /// <summary>
  /// the trash categories: Windows and user temp folders, the recycle bins, Windows error reports and logs
  /// </summary>
  public class TrashFileCleaner
  {
    public TrashFileCleaner()
    {
      string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
      // The recycle bin category gets one $Recycle.Bin folder per fixed drive that is ready when
      // the cleaner is built, e.g. C:\$Recycle.Bin and D:\$Recycle.Bin; drives that become ready
      // later are not included.
      Categories = new List<TrashFileCategory>
      {
        new TrashFileCategory("WindowsTemp", Path.Combine(windows, "Temp")),
        new TrashFileCategory("UserTemp", Path.GetTempPath()),
        new TrashFileCategory("RecycleBin", DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => Path.Combine(d.RootDirectory.FullName, "$Recycle.Bin")).ToArray()),
        new TrashFileCategory("ErrorReports",
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Windows", "WER"),
          Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "WER"),
          Path.Combine(windows, "Minidump"),
          Path.Combine(windows, "Logs"))
      };
    }

    /// <summary>
    /// Uses the given categories instead of the system folders.
    /// </summary>
    internal TrashFileCleaner(List<TrashFileCategory> categories)
    {
      Categories = categories;
    }

    public IEnumerable<TrashFileCategory> Categories { get; private set; }

    public int Count => Categories.Sum(c => c.TotalTrashFilesCount);

    public long Size => Categories.Sum(c => c.TotalSize);

    public int Check()
    {
      foreach (TrashFileCategory category in Categories)
      {
        category.Scan();
      }
      return Count;
    }

    public int Solve(Report report)
    {
      foreach (TrashFileCategory category in Categories)
      {
        category.Delete(report);
      }
      return Count;
    }
  }
}
