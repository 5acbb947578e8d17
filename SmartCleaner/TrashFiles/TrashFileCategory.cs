/*
 * Holds one kind of trash as a set of folders. Scan lists every file beneath them into TrashFiles.
 * Delete removes the files of that list, writes one report line and scans again, so after either
 * call TrashFiles describes the latest scan. The count and size properties are recomputed from
 * that list on every read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;

namespace SmartCleaner.TrashFiles
{
  /// <summary>
  /// a kind of trash: the files below its folders
  /// </summary>
  public class TrashFileCategory
  {
    /// <summary>
    /// AttributesToSkip = 0 replaces the default that skips hidden and system files, so those are
    /// listed too; folders that deny access are passed over instead of throwing.
    /// </summary>
    private static readonly EnumerationOptions AllFiles = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 };

    private readonly string[] Folders;

    public TrashFileCategory(string name, params string[] folders)
    {
      Name = name;
      Folders = folders;
    }

    public string Name { get; private set; }

    public string DisplayName => Properties.Resources.ResourceManager.GetString(Name) ?? Name;

    public IEnumerable<Trash> TrashFiles { get; private set; } = new List<Trash>();

    public int TotalTrashFilesCount => TrashFiles.Count();

    public long TotalSize => TrashFiles.Sum(t => t.Size);

    public string TotalText => string.Format(Properties.Resources.CategoryText, TotalTrashFilesCount, Globals.SizeInBytesToString((ulong)TotalSize));

    /// <summary>
    /// lists the files below the folders (desktop.ini stays)
    /// </summary>
    public int Scan()
    {
      var trashFiles = new List<Trash>();
      foreach (string folder in Folders.Where(Directory.Exists))
      {
        try
        {
          foreach (FileInfo file in new DirectoryInfo(folder).EnumerateFiles("*", AllFiles))
          {
            if (!file.Name.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
            {
              trashFiles.Add(new Trash(file.FullName, file.Length));
            }
          }
        }
        catch (Exception Exc)
        {
          // An error partway through a folder ends only that folder; the files it already yielded
          // stay in the list.
          Logger.Instance.Exception(Exc, "Scan " + folder);
        }
      }
      TrashFiles = trashFiles;
      return TotalTrashFilesCount;
    }

    /// <summary>
    /// deletes the files of the last scan (files in use stay), a report line for the category, then scans again
    /// </summary>
    public void Delete(Report report)
    {
      // Only files whose delete did not throw are counted, using the size recorded at scan time;
      // files in use are logged and found again by the rescan.
      int count = 0;
      long size = 0;
      foreach (Trash trash in TrashFiles)
      {
        try
        {
          File.Delete(trash.Path);
          count++;
          size += trash.Size;
        }
        catch (Exception Exc)
        {
          Logger.Instance.Debug("Delete " + trash.Path, Exc.Message);
        }
      }
      report.AddLine(string.Format(Properties.Resources.ReportLine, DisplayName, count, Globals.SizeInBytesToString((ulong)size)));
      Scan();
    }
  }
}
