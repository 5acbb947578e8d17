namespace CleanKeeper.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CleanKeeper.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string AddRuleHint
        {
            get { return ResourceManager.GetString("AddRuleHint", resourceCulture); }
        }

        public static string Audio
        {
            get { return ResourceManager.GetString("Audio", resourceCulture); }
        }

        public static string BaseHint
        {
            get { return ResourceManager.GetString("BaseHint", resourceCulture); }
        }

        public static string BtnDesktop
        {
            get { return ResourceManager.GetString("BtnDesktop", resourceCulture); }
        }

        public static string BtnDownloads
        {
            get { return ResourceManager.GetString("BtnDownloads", resourceCulture); }
        }

        public static string BtnFolder
        {
            get { return ResourceManager.GetString("BtnFolder", resourceCulture); }
        }

        public static string BtnNTIU
        {
            get { return ResourceManager.GetString("BtnNTIU", resourceCulture); }
        }

        public static string CreateRuleCancel
        {
            get { return ResourceManager.GetString("CreateRuleCancel", resourceCulture); }
        }

        public static string CreateRuleChooseDestination
        {
            get { return ResourceManager.GetString("CreateRuleChooseDestination", resourceCulture); }
        }

        public static string CreateRuleDescription
        {
            get { return ResourceManager.GetString("CreateRuleDescription", resourceCulture); }
        }

        public static string CreateRuleError1
        {
            get { return ResourceManager.GetString("CreateRuleError1", resourceCulture); }
        }

        public static string CreateRuleError2
        {
            get { return ResourceManager.GetString("CreateRuleError2", resourceCulture); }
        }

        public static string CreateRuleError3
        {
            get { return ResourceManager.GetString("CreateRuleError3", resourceCulture); }
        }

        public static string CreateRuleSave
        {
            get { return ResourceManager.GetString("CreateRuleSave", resourceCulture); }
        }

        public static string CreateRuleStep1
        {
            get { return ResourceManager.GetString("CreateRuleStep1", resourceCulture); }
        }

        public static string CreateRuleStep2
        {
            get { return ResourceManager.GetString("CreateRuleStep2", resourceCulture); }
        }

        public static string CreateRuleStep3
        {
            get { return ResourceManager.GetString("CreateRuleStep3", resourceCulture); }
        }

        public static string CreateRuleStep4
        {
            get { return ResourceManager.GetString("CreateRuleStep4", resourceCulture); }
        }

        public static string CreateRuleTitle
        {
            get { return ResourceManager.GetString("CreateRuleTitle", resourceCulture); }
        }

        public static string CustomExtHint
        {
            get { return ResourceManager.GetString("CustomExtHint", resourceCulture); }
        }

        public static string CustomExtSearchHint
        {
            get { return ResourceManager.GetString("CustomExtSearchHint", resourceCulture); }
        }

        public static string CustomSearchHint
        {
            get { return ResourceManager.GetString("CustomSearchHint", resourceCulture); }
        }

        public static string Documents
        {
            get { return ResourceManager.GetString("Documents", resourceCulture); }
        }

        public static string EditRuleHint
        {
            get { return ResourceManager.GetString("EditRuleHint", resourceCulture); }
        }

        public static string HintClean
        {
            get { return ResourceManager.GetString("HintClean", resourceCulture); }
        }

        public static string HintDragDrop
        {
            get { return ResourceManager.GetString("HintDragDrop", resourceCulture); }
        }

        public static string HistoryEntry
        {
            get { return ResourceManager.GetString("HistoryEntry", resourceCulture); }
        }

        public static string LabelClean
        {
            get { return ResourceManager.GetString("LabelClean", resourceCulture); }
        }

        public static string LabelDragDrop
        {
            get { return ResourceManager.GetString("LabelDragDrop", resourceCulture); }
        }

        public static string LabelHistory
        {
            get { return ResourceManager.GetString("LabelHistory", resourceCulture); }
        }

        public static string LabelRules
        {
            get { return ResourceManager.GetString("LabelRules", resourceCulture); }
        }

        public static string Photos
        {
            get { return ResourceManager.GetString("Photos", resourceCulture); }
        }

        public static string RemoveRuleHint
        {
            get { return ResourceManager.GetString("RemoveRuleHint", resourceCulture); }
        }

        public static string RemoveRuleQuestion
        {
            get { return ResourceManager.GetString("RemoveRuleQuestion", resourceCulture); }
        }

        public static string Result
        {
            get { return ResourceManager.GetString("Result", resourceCulture); }
        }

        public static string RevertHint
        {
            get { return ResourceManager.GetString("RevertHint", resourceCulture); }
        }

        public static string SmartToolDescription
        {
            get { return ResourceManager.GetString("SmartToolDescription", resourceCulture); }
        }

        public static string SmartToolName
        {
            get { return ResourceManager.GetString("SmartToolName", resourceCulture); }
        }

        public static string SystemFolderMessage
        {
            get { return ResourceManager.GetString("SystemFolderMessage", resourceCulture); }
        }

        public static string UpRuleHint
        {
            get { return ResourceManager.GetString("UpRuleHint", resourceCulture); }
        }

        public static string Videos
        {
            get { return ResourceManager.GetString("Videos", resourceCulture); }
        }
    }
}
