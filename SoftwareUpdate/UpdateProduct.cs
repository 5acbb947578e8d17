/*
 * Turns one row of winget's upgrade table into a product with id, name, installed and available
 * versions, and an icon. The row is split from its right end, so a name that contains spaces
 * survives whole. A row that cannot be split leaves Id empty, and callers use that to drop it. The
 * icon is taken from the first matching uninstall registry entry, with a fallback image. Update
 * hands the product to the Updater that parsed it, and IsSelected notifies listeners through
 * SelectChanged.
 */
using System.Windows.Media;

namespace SoftwareUpdate
{
    public class UpdateProduct
    {
        private bool _isSelected;   //Property Selected
        public string  Id { get; private set; }
        public string  Name { get; private set; }
        public string  VersionInstalled { get; private set; }
        public string  VersionAvailable { get; private set; }
        public string  DisplayName { get { return Name; } }
        public string  DisplayVersionInstalled { get { return VersionInstalled; } }
        public string  DisplayVersionAvailable { get { return VersionAvailable; } }
        public string  DisplayVersions { get { return VersionInstalled + "  →  " + VersionAvailable; } }
        public ImageSource  Icon { get; private set; }
        public bool  IsUpdated { get; private set; }

        public Updater Updater {get; private set;}
        //------------------------------------------------------------------------
        public delegate void SelectChangedEventHandler();   //Define type SelectChangedEventHandle

        public event SelectChangedEventHandler SelectChanged;   //Event is of type: SelectChangedEventHandler

        /// <summary>
        /// Columns are peeled off from the right: source, available version, installed version, an
        /// optional "&lt;" or "&gt;" marker, id, and then the rest as name. For example, "Foo App
        /// Foo.App  1.0  2.0  winget" gives source winget, VersionAvailable 2.0, VersionInstalled
        /// 1.0, Id Foo.App and Name "Foo App".
        /// </summary>
        public UpdateProduct(Updater updater, string wingetLine)
        {
            Updater = updater;
            Id = "";

            wingetLine = wingetLine.Trim();
            //source
            int pos = wingetLine.LastIndexOf(' ');
            // Every early return leaves Id as "" and Name null, so LoadIcon is never reached and
            // the caller sees an unusable product.
            if (pos < 0)
            {
                return;
            }
            string source = wingetLine.Substring(pos, wingetLine.Length - pos).Trim();
            // Rows whose last column is neither winget nor msstore (case-insensitive) are not
            // products, such as footer or summary lines.
            if (string.Compare(source, "winget", true) != 0 && string.Compare(source, "msstore", true) != 0)
            {
                return;
            }
            wingetLine = wingetLine.Remove(pos, wingetLine.Length - pos);
            wingetLine = wingetLine.Trim();
            //most recent version
            pos = wingetLine.LastIndexOf(' ');
            if (pos < 0)
            {
                return;
            }
            VersionAvailable = wingetLine.Substring(pos, wingetLine.Length - pos);
            wingetLine = wingetLine.Remove(pos, wingetLine.Length - pos);
            VersionAvailable = VersionAvailable.Trim();
            wingetLine = wingetLine.Trim();
            //install version
            pos = wingetLine.LastIndexOf(' ');
            if (pos < 0)
            {
                return;
            }
            VersionInstalled = wingetLine.Substring(pos, wingetLine.Length - pos);
            wingetLine = wingetLine.Remove(pos, wingetLine.Length - pos);
            VersionInstalled = VersionInstalled.Trim();
            wingetLine = wingetLine.Trim();
            // winget marks a version below or above the known range with "< " or "> "
            if (wingetLine.EndsWith("<") || wingetLine.EndsWith(">"))
            {
                VersionInstalled = wingetLine.Substring(wingetLine.Length - 1) + " " + VersionInstalled;
                wingetLine = wingetLine.Remove(wingetLine.Length - 1).Trim();
            }
            //id
            pos = wingetLine.LastIndexOf(' ');
            if (pos < 0)
            {
                return;
            }
            Id = wingetLine.Substring(pos, wingetLine.Length - pos);
            wingetLine = wingetLine.Remove(pos, wingetLine.Length - pos);
            Id = Id.Trim();
            //name
            Name = wingetLine.Trim();
            try
            {
                LoadIcon();
            }
            catch (System.IO.FileNotFoundException)
            {
                // WPF is not at hand (tests): the product goes without icon
            }
        }

        /// <summary>
        /// Tries the registry first and then the FilterUnknown.png resource. Freezing makes the
        /// image usable from threads other than the one that built it. Products are built on the
        /// background search thread. Any exception leaves Icon as it was.
        /// </summary>
        private void LoadIcon()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return;
            }
            try
            {
                Icon = FindIconInRegistry();

                if (Icon == null)
                {
                    string fallbackPath = System.IO.Path.Combine(LorvoTia.Core.Helpers.Globals.AbsoluteResourcesDirectory, "FilterUnknown.png");
                    if (System.IO.File.Exists(fallbackPath))
                    {
                        var bitmapImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(fallbackPath));
                        bitmapImage.Freeze();
                        Icon = bitmapImage;
                    }
                }

                if (Icon != null && Icon.CanFreeze)
                {
                    Icon.Freeze();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scans the 64-bit uninstall keys and then the WOW6432Node keys, and returns the first
        /// entry that matches by name and whose DisplayIcon loads. It returns null if no entry
        /// qualifies. Entries that throw while being read are skipped.
        /// </summary>
        private System.Windows.Media.ImageSource FindIconInRegistry()
        {
            string[] registryBases = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            string searchName = Name.ToLower();

            foreach (string regBase in registryBases)
            {
                using (Microsoft.Win32.RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regBase))
                {
                    if (uninstallKey == null)
                    {
                        continue;
                    }

                    foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        try
                        {
                            using (Microsoft.Win32.RegistryKey appKey = uninstallKey.OpenSubKey(subKeyName))
                            {
                                if (appKey == null)
                                {
                                    continue;
                                }

                                string displayName = (string)appKey.GetValue("DisplayName");
                                if (string.IsNullOrEmpty(displayName))
                                {
                                    continue;
                                }

                                string dnLower = displayName.ToLower();

                                // The match is case-insensitive containment in either direction.
                                // For example, product "Foo" matches "Foo Suite 2", and product
                                // "Foo Suite 2 x64" matches "Foo Suite 2".
                                if (!dnLower.Contains(searchName) && !searchName.Contains(dnLower))
                                {
                                    continue;
                                }

                                string iconPath = (string)appKey.GetValue("DisplayIcon");
                                if (string.IsNullOrEmpty(iconPath))
                                {
                                    continue;
                                }

                                iconPath = iconPath.Trim().Trim('"');
                                // A trailing numeric resource index is cut off: "C:\App\app.exe,0"
                                // becomes "C:\App\app.exe". A comma at position 0, or a
                                // non-numeric suffix, leaves the path unchanged.
                                int commaIndex = iconPath.LastIndexOf(',');
                                if (commaIndex > 0 && int.TryParse(iconPath.Substring(commaIndex + 1).Trim(), out int iconIndex))
                                {
                                    iconPath = iconPath.Substring(0, commaIndex).Trim();
                                }

                                System.Windows.Media.ImageSource icon = LorvoTia.Core.Helpers.Images.IcoFromFile(iconPath);
                                if (icon != null)
                                {
                                    return icon;
                                }
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Without an Updater nothing runs, and IsUpdated keeps its previous value.
        /// </summary>
        public async System.Threading.Tasks.Task Update()
        {
            if (Updater != null)
            {
                IsUpdated = await Updater.Update(this);
            }
        }
        //-----------------------------
        // property: IsSelected
        //-----------------------------
        public bool IsSelected
        {
            get { return _isSelected; }
            // SelectChanged fires on every assignment, even when the value does not change.
            set
            {
                _isSelected = value;
                if (SelectChanged != null)
                {
                    SelectChanged();
                }
            }
        }
    }
}
