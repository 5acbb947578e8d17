namespace PrivacyShield.Properties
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
                    resourceMan = new ResourceManager("PrivacyShield.Properties.Resources", typeof(Resources).Assembly);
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

        public static string AllowAppsAccessToContacts_Name { get { return ResourceManager.GetString("AllowAppsAccessToContacts.Name", resourceCulture); } }

        public static string AllowAppsAccessToMessages_Name { get { return ResourceManager.GetString("AllowAppsAccessToMessages.Name", resourceCulture); } }

        public static string AllowAppsAccountInfoUsage_Description { get { return ResourceManager.GetString("AllowAppsAccountInfoUsage.Description", resourceCulture); } }

        public static string AllowAppsAccountInfoUsage_Name { get { return ResourceManager.GetString("AllowAppsAccountInfoUsage.Name", resourceCulture); } }

        public static string AllowAppsCalendarUsage_Name { get { return ResourceManager.GetString("AllowAppsCalendarUsage.Name", resourceCulture); } }

        public static string AllowAppsCameraUsage_Name { get { return ResourceManager.GetString("AllowAppsCameraUsage.Name", resourceCulture); } }

        public static string AllowAppsIDUsage_Description { get { return ResourceManager.GetString("AllowAppsIDUsage.Description", resourceCulture); } }

        public static string AllowAppsIDUsage_Name { get { return ResourceManager.GetString("AllowAppsIDUsage.Name", resourceCulture); } }

        public static string AllowAppsMicrophoneUsage_Name { get { return ResourceManager.GetString("AllowAppsMicrophoneUsage.Name", resourceCulture); } }

        public static string AllowHarvestContacts_Name { get { return ResourceManager.GetString("AllowHarvestContacts.Name", resourceCulture); } }

        public static string AllowHttpAccessLanguageList_Description { get { return ResourceManager.GetString("AllowHttpAccessLanguageList.Description", resourceCulture); } }

        public static string AllowHttpAccessLanguageList_Name { get { return ResourceManager.GetString("AllowHttpAccessLanguageList.Name", resourceCulture); } }

        public static string AllowInkCollection_Name { get { return ResourceManager.GetString("AllowInkCollection.Name", resourceCulture); } }

        public static string AllowSendTypingInfo_Description { get { return ResourceManager.GetString("AllowSendTypingInfo.Description", resourceCulture); } }

        public static string AllowSendTypingInfo_Name { get { return ResourceManager.GetString("AllowSendTypingInfo.Name", resourceCulture); } }

        public static string AllowTextCollection_Name { get { return ResourceManager.GetString("AllowTextCollection.Name", resourceCulture); } }

        public static string DecreaseTelemetrySendingLevel_Description { get { return ResourceManager.GetString("DecreaseTelemetrySendingLevel.Description", resourceCulture); } }

        public static string DecreaseTelemetrySendingLevel_Name { get { return ResourceManager.GetString("DecreaseTelemetrySendingLevel.Name", resourceCulture); } }

        public static string EnableDiagTrack_Name { get { return ResourceManager.GetString("EnableDiagTrack.Name", resourceCulture); } }

        public static string LocationDeterminationAcccount_Description { get { return ResourceManager.GetString("LocationDeterminationAcccount.Description", resourceCulture); } }

        public static string LocationDeterminationAcccount_Name { get { return ResourceManager.GetString("LocationDeterminationAcccount.Name", resourceCulture); } }

        public static string Optional_Headline { get { return ResourceManager.GetString("Optional.Headline", resourceCulture); } }

        public static string Recommended_Headline { get { return ResourceManager.GetString("Recommended.Headline", resourceCulture); } }

        public static string SmartCheckBtnCancel { get { return ResourceManager.GetString("SmartCheckBtnCancel", resourceCulture); } }

        public static string SmartCheckBtnCheck { get { return ResourceManager.GetString("SmartCheckBtnCheck", resourceCulture); } }

        public static string SmartCheckBtnDetails { get { return ResourceManager.GetString("SmartCheckBtnDetails", resourceCulture); } }

        public static string SmartCheckBtnSolve { get { return ResourceManager.GetString("SmartCheckBtnSolve", resourceCulture); } }

        public static string SmartCheckDescription { get { return ResourceManager.GetString("SmartCheckDescription", resourceCulture); } }

        public static string SmartCheckDetailCtrlCaption { get { return ResourceManager.GetString("SmartCheckDetailCtrlCaption", resourceCulture); } }

        public static string SmartCheckDetailCtrlDescription { get { return ResourceManager.GetString("SmartCheckDetailCtrlDescription", resourceCulture); } }

        public static string SmartCheckDetailCtrlRow0 { get { return ResourceManager.GetString("SmartCheckDetailCtrlRow0", resourceCulture); } }

        public static string SmartCheckDetailCtrlRow1 { get { return ResourceManager.GetString("SmartCheckDetailCtrlRow1", resourceCulture); } }

        public static string SmartCheckName { get { return ResourceManager.GetString("SmartCheckName", resourceCulture); } }

        public static string SmartCheckResultText { get { return ResourceManager.GetString("SmartCheckResultText", resourceCulture); } }

        public static string SmartCheckSuccessText { get { return ResourceManager.GetString("SmartCheckSuccessText", resourceCulture); } }

        public static string String { get { return ResourceManager.GetString("String", resourceCulture); } }

        public static string UIDescription { get { return ResourceManager.GetString("UIDescription", resourceCulture); } }

        public static string UIListHeadline { get { return ResourceManager.GetString("UIListHeadline", resourceCulture); } }
    }
}
