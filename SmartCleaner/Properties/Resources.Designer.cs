namespace SmartCleaner.Properties
{
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Globalization;
  using System.Resources;

  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
  [DebuggerNonUserCode]
  public class Resources
  {
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("SmartCleaner.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    /// <summary>
    ///   Looks up a localized string similar to {0} files, {1}.
    /// </summary>
    public static string CategoryText { get { return ResourceManager.GetString("CategoryText", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Windows error reports and logs.
    /// </summary>
    public static string ErrorReports { get { return ResourceManager.GetString("ErrorReports", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Recycle bin.
    /// </summary>
    public static string RecycleBin { get { return ResourceManager.GetString("RecycleBin", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to {0}: {1} files ({2}) deleted.
    /// </summary>
    public static string ReportLine { get { return ResourceManager.GetString("ReportLine", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Cancel.
    /// </summary>
    public static string SmartCheckBtnCancel { get { return ResourceManager.GetString("SmartCheckBtnCancel", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Check.
    /// </summary>
    public static string SmartCheckBtnCheck { get { return ResourceManager.GetString("SmartCheckBtnCheck", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Details.
    /// </summary>
    public static string SmartCheckBtnDetails { get { return ResourceManager.GetString("SmartCheckBtnDetails", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Clean.
    /// </summary>
    public static string SmartCheckBtnSolve { get { return ResourceManager.GetString("SmartCheckBtnSolve", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Finds temporary files, the recycle bin and old error reports and logs of Windows and deletes them..
    /// </summary>
    public static string SmartCheckDescription { get { return ResourceManager.GetString("SmartCheckDescription", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to SmartCleaner.
    /// </summary>
    public static string SmartCheckName { get { return ResourceManager.GetString("SmartCheckName", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to {0} trash files found ({1}).
    /// </summary>
    public static string SmartCheckResultText { get { return ResourceManager.GetString("SmartCheckResultText", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to No trash files found.
    /// </summary>
    public static string SmartCheckSuccessText { get { return ResourceManager.GetString("SmartCheckSuccessText", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Temporary files of the user.
    /// </summary>
    public static string UserTemp { get { return ResourceManager.GetString("UserTemp", resourceCulture); } }

    /// <summary>
    ///   Looks up a localized string similar to Temporary files of Windows.
    /// </summary>
    public static string WindowsTemp { get { return ResourceManager.GetString("WindowsTemp", resourceCulture); } }
  }
}
