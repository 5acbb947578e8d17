using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace CloudManager.Properties
{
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
					resourceMan = new ResourceManager("CloudManager.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		public static string BtnBack { get { return ResourceManager.GetString("BtnBack", resourceCulture); } }
		public static string BtnCancelLogin { get { return ResourceManager.GetString("BtnCancelLogin", resourceCulture); } }
		public static string BtnDelete { get { return ResourceManager.GetString("BtnDelete", resourceCulture); } }
		public static string BtnDropbox { get { return ResourceManager.GetString("BtnDropbox", resourceCulture); } }
		public static string BtnGoogleDrive { get { return ResourceManager.GetString("BtnGoogleDrive", resourceCulture); } }
		public static string BtnLoginHelp { get { return ResourceManager.GetString("BtnLoginHelp", resourceCulture); } }
		public static string BtnLogout { get { return ResourceManager.GetString("BtnLogout", resourceCulture); } }
		public static string BtnOneDrive { get { return ResourceManager.GetString("BtnOneDrive", resourceCulture); } }
		public static string BtnOpenOnline { get { return ResourceManager.GetString("BtnOpenOnline", resourceCulture); } }
		public static string CategoryDocuments { get { return ResourceManager.GetString("CategoryDocuments", resourceCulture); } }
		public static string CategoryGoogleSystem { get { return ResourceManager.GetString("CategoryGoogleSystem", resourceCulture); } }
		public static string CategoryMusic { get { return ResourceManager.GetString("CategoryMusic", resourceCulture); } }
		public static string CategoryOther { get { return ResourceManager.GetString("CategoryOther", resourceCulture); } }
		public static string CategoryPhotos { get { return ResourceManager.GetString("CategoryPhotos", resourceCulture); } }
		public static string CategorySystem { get { return ResourceManager.GetString("CategorySystem", resourceCulture); } }
		public static string CategoryVideos { get { return ResourceManager.GetString("CategoryVideos", resourceCulture); } }
		public static string ColFileName { get { return ResourceManager.GetString("ColFileName", resourceCulture); } }
		public static string ColFilePath { get { return ResourceManager.GetString("ColFilePath", resourceCulture); } }
		public static string ColFileSize { get { return ResourceManager.GetString("ColFileSize", resourceCulture); } }
		public static string ConfirmDelete { get { return ResourceManager.GetString("ConfirmDelete", resourceCulture); } }
		public static string ConnectedTo { get { return ResourceManager.GetString("ConnectedTo", resourceCulture); } }
		public static string ConnectingText { get { return ResourceManager.GetString("ConnectingText", resourceCulture); } }
		public static string ConnectingTitle { get { return ResourceManager.GetString("ConnectingTitle", resourceCulture); } }
		public static string DeletingText { get { return ResourceManager.GetString("DeletingText", resourceCulture); } }
		public static string DuplicateInfo { get { return ResourceManager.GetString("DuplicateInfo", resourceCulture); } }
		public static string EmptyFolder { get { return ResourceManager.GetString("EmptyFolder", resourceCulture); } }
		public static string FilterCategories { get { return ResourceManager.GetString("FilterCategories", resourceCulture); } }
		public static string FolderHint { get { return ResourceManager.GetString("FolderHint", resourceCulture); } }
		public static string FolderInfo { get { return ResourceManager.GetString("FolderInfo", resourceCulture); } }
		public static string LoadingText { get { return ResourceManager.GetString("LoadingText", resourceCulture); } }
		public static string LoginDescription { get { return ResourceManager.GetString("LoginDescription", resourceCulture); } }
		public static string LoginDoneCloseBrowser { get { return ResourceManager.GetString("LoginDoneCloseBrowser", resourceCulture); } }
		public static string LoginDoneHeadline { get { return ResourceManager.GetString("LoginDoneHeadline", resourceCulture); } }
		public static string LoginTitle { get { return ResourceManager.GetString("LoginTitle", resourceCulture); } }
		public static string MinFileSize { get { return ResourceManager.GetString("MinFileSize", resourceCulture); } }
		public static string NoDuplicates { get { return ResourceManager.GetString("NoDuplicates", resourceCulture); } }
		public static string NoLargeFiles { get { return ResourceManager.GetString("NoLargeFiles", resourceCulture); } }
		public static string SelectionInfo { get { return ResourceManager.GetString("SelectionInfo", resourceCulture); } }
		public static string SelectProvider { get { return ResourceManager.GetString("SelectProvider", resourceCulture); } }
		public static string SmartToolDescription { get { return ResourceManager.GetString("SmartToolDescription", resourceCulture); } }
		public static string SmartToolName { get { return ResourceManager.GetString("SmartToolName", resourceCulture); } }
		public static string SmartToolResult { get { return ResourceManager.GetString("SmartToolResult", resourceCulture); } }
		public static string StorageFree { get { return ResourceManager.GetString("StorageFree", resourceCulture); } }
		public static string StorageUsed { get { return ResourceManager.GetString("StorageUsed", resourceCulture); } }
		public static string TabDuplicates { get { return ResourceManager.GetString("TabDuplicates", resourceCulture); } }
		public static string TabFolders { get { return ResourceManager.GetString("TabFolders", resourceCulture); } }
		public static string TabLargeFiles { get { return ResourceManager.GetString("TabLargeFiles", resourceCulture); } }
		public static string WelcomeText { get { return ResourceManager.GetString("WelcomeText", resourceCulture); } }
		public static string WelcomeTitle { get { return ResourceManager.GetString("WelcomeTitle", resourceCulture); } }
	}
}
