/*
 * Connects the trash cleaner to the smart-check framework. Check scans every category. Solve
 * deletes the files of the last scan and rescans. Both turn the number of files found into a Bad
 * or Good state with a result text. The same TrashFileCleaner instance also feeds the detail view,
 * so that view shows whatever the latest scan or delete left.
 */
using System.Windows.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;
using SmartCleaner.Controls;
using SmartCleaner.TrashFiles;

namespace SmartCleaner
{
  /// <summary>
  /// Smart check that finds the trash files of each category and deletes them.
  /// </summary>
  public class SmartCleanerBase : SmartCheckBase
  {
    /// <summary>
    /// Fetched once per instance with the check's name and description; Solve hands it on so each
    /// category adds its own line.
    /// </summary>
    private Report Report = Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

    protected override string CurrentResultText { get; set; } = "";

    private readonly TrashFileCleaner Cleaner = new TrashFileCleaner();

    public SmartCleanerBase()
    {
      Id = "SmartCleanerBase";
      Name = Properties.Resources.SmartCheckName;
      Description = Properties.Resources.SmartCheckDescription;

      ReCheckIsPossible = true;
    }

    #region Lables
    protected override string BtnCheckCaption { get { return Properties.Resources.SmartCheckBtnCheck; } }

    protected override string BtnSolveCaption { get { return Properties.Resources.SmartCheckBtnSolve; } }

    protected override string BtnCancelCaption { get { return Properties.Resources.SmartCheckBtnCancel; } }

    protected override string BtnDetailsCaption { get { return Properties.Resources.SmartCheckBtnDetails; } }
    #endregion Lables

    #region Methods
    protected override ISmartCheck.eResultState Check()
    {
      return CountResult(Cleaner.Check());
    }

    protected override ISmartCheck.eResultState Solve()
    {
      return CountResult(Cleaner.Solve(Report));
    }

    private ISmartCheck.eResultState CountResult(int count)
    {
      // Cleaner.Size is read after the scan or rescan, so it sums the files still listed. For
      // example, 12 files give the result text with 12 and their formatted total size, and the
      // state Bad; 0 files give the success text and Good.
      if (count > 0)
      {
        CurrentResultText = string.Format(Properties.Resources.SmartCheckResultText, count, Globals.SizeInBytesToString((ulong)Cleaner.Size));
        return ISmartCheck.eResultState.Bad;
      }
      CurrentResultText = Properties.Resources.SmartCheckSuccessText;
      return ISmartCheck.eResultState.Good;
    }

    protected override Control CreateNewDetailCtrl()
    {
      return new BasicOuterView(new DetailCtrl(Cleaner));
    }
    #endregion Methods
  }
}
