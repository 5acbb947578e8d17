namespace RegistryCleaner.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RegistryCleaner.Properties.Resources", typeof(Resources).Assembly);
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

        public static string EmptyFileExtensionsDescription
        {
            get
            {
                return ResourceManager.GetString("EmptyFileExtensionsDescription", resourceCulture);
            }
        }

        public static string EmptyFileExtensionsName
        {
            get
            {
                return ResourceManager.GetString("EmptyFileExtensionsName", resourceCulture);
            }
        }

        public static string InvalidInprocServer32Description
        {
            get
            {
                return ResourceManager.GetString("InvalidInprocServer32Description", resourceCulture);
            }
        }

        public static string InvalidInprocServer32Name
        {
            get
            {
                return ResourceManager.GetString("InvalidInprocServer32Name", resourceCulture);
            }
        }

        public static string InvalidUninstallsDescription
        {
            get
            {
                return ResourceManager.GetString("InvalidUninstallsDescription", resourceCulture);
            }
        }

        public static string InvalidUninstallsName
        {
            get
            {
                return ResourceManager.GetString("InvalidUninstallsName", resourceCulture);
            }
        }

        public static string MissingSharedDllDescription
        {
            get
            {
                return ResourceManager.GetString("MissingSharedDllDescription", resourceCulture);
            }
        }

        public static string MissingSharedDllName
        {
            get
            {
                return ResourceManager.GetString("MissingSharedDllName", resourceCulture);
            }
        }

        public static string SmartCheckBtnCancel
        {
            get
            {
                return ResourceManager.GetString("SmartCheckBtnCancel", resourceCulture);
            }
        }

        public static string SmartCheckBtnCheck
        {
            get
            {
                return ResourceManager.GetString("SmartCheckBtnCheck", resourceCulture);
            }
        }

        public static string SmartCheckBtnDetails
        {
            get
            {
                return ResourceManager.GetString("SmartCheckBtnDetails", resourceCulture);
            }
        }

        public static string SmartCheckBtnSolve
        {
            get
            {
                return ResourceManager.GetString("SmartCheckBtnSolve", resourceCulture);
            }
        }

        public static string SmartCheckDescription
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDescription", resourceCulture);
            }
        }

        public static string SmartCheckDetailCtrlCaption
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDetailCtrlCaption", resourceCulture);
            }
        }

        public static string SmartCheckDetailCtrlDescription
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDetailCtrlDescription", resourceCulture);
            }
        }

        public static string SmartCheckDetailCtrlRow0
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDetailCtrlRow0", resourceCulture);
            }
        }

        public static string SmartCheckDetailCtrlRow1
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDetailCtrlRow1", resourceCulture);
            }
        }

        public static string SmartCheckDetailCtrlRow2
        {
            get
            {
                return ResourceManager.GetString("SmartCheckDetailCtrlRow2", resourceCulture);
            }
        }

        public static string SmartCheckName
        {
            get
            {
                return ResourceManager.GetString("SmartCheckName", resourceCulture);
            }
        }

        public static string SmartCheckResultText
        {
            get
            {
                return ResourceManager.GetString("SmartCheckResultText", resourceCulture);
            }
        }

        public static string SmartCheckSuccessText
        {
            get
            {
                return ResourceManager.GetString("SmartCheckSuccessText", resourceCulture);
            }
        }

        public static string UIDescription
        {
            get
            {
                return ResourceManager.GetString("UIDescription", resourceCulture);
            }
        }

        public static string UIListHeadline
        {
            get
            {
                return ResourceManager.GetString("UIListHeadline", resourceCulture);
            }
        }

        public static string UnusedExplorerFileTypesDescription
        {
            get
            {
                return ResourceManager.GetString("UnusedExplorerFileTypesDescription", resourceCulture);
            }
        }

        public static string UnusedExplorerFileTypesName
        {
            get
            {
                return ResourceManager.GetString("UnusedExplorerFileTypesName", resourceCulture);
            }
        }
    }
}
