/*
 * Collects installed programs from the machine-wide Uninstall registry keys and from the current
 * user's packaged apps, and turns each into an UninstallProduct with a display name, publisher,
 * category, icon and size, plus a way to remove it. Registry entries are filtered (hotfix names,
 * SystemComponent, no name or no UninstallString) and built by FromRegKey, which also derives a
 * silent command line for the installer type and may prepare an unstarted background task that
 * measures the install folder and caches the byte count in AppSettings. Store packages are flagged
 * through _isStoreApp and removed with PackageManager instead of a command line. StartUninstall
 * runs removal on a worker thread; the command-line path polls IsInstalled, which re-reads the
 * registry key or package list, until the entry disappears or the caller cancels, then calls the
 * done delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Microsoft.Win32;
using LorvoTia.Core.Helpers;

namespace UninstallWizard
{
    /// <summary>
    /// Instances come only from the static factories in this class; all descriptive properties have
    /// private setters, so a product is fixed once built, except for Size, ProgramPath and the
    /// selection state.
    /// </summary>
    public class UninstallProduct
    {
        /// <summary>
        /// Return code of MsiGetProductInfo that means the value was written to the buffer.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Set only by AllStoreProducts; switches IsQuietInstall, IsInstalled and StartUninstall to
        /// the package path.
        /// </summary>
        internal bool _isStoreApp;
        /// <summary>
        /// Package family name used to find every installed version of the package when checking or
        /// removing it.
        /// </summary>
        internal string _storePackageFamilyName;
        /// <summary>
        /// Counts registry entries that pass the same visibility filter FromRegKey applies, and
        /// hands each counted entry's key name, install folder and raw display name to
        /// InstalledProducts without building full products.
        /// </summary>
        public static int CountOfProducts()
        {
            var ProductCount = 0;
            // Both keys are opened under HKLM; on a 64-bit OS the WOW6432Node key holds the 32-bit
            // programs' entries.
            RegistryKey installKey = Registry.LocalMachine;
            using RegistryKey HKEY_LOCAL_MACHINE_UNINSTALL_32 = installKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            using RegistryKey HKEY_LOCAL_MACHINE_UNINSTALL_64 = installKey.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            var keyArr = new[] { HKEY_LOCAL_MACHINE_UNINSTALL_32, HKEY_LOCAL_MACHINE_UNINSTALL_64 };
            // A 32-bit OS has no WOW6432Node key, so only the native key is scanned.
            if (!Environment.Is64BitOperatingSystem)
            {
                keyArr = new[] { HKEY_LOCAL_MACHINE_UNINSTALL_32 };
            }
            foreach (var key in keyArr)
            {
                foreach (string subKeyName in key!.GetSubKeyNames())
                {
                    // Names containing "}.KB" are update entries attached to a product code and
                    // are skipped.
                    if (subKeyName.Contains("}.KB"))
                        continue;
                    if (subKeyName.Contains("KB"))
                    {
                        var res = 0;
                        // A name such as "KB5001234" gives "5001234" after the first two
                        // characters, which parses, so it is skipped as a hotfix; "MyKBTool" gives
                        // "KBTool", which does not parse, so it is kept.
                        if (int.TryParse(subKeyName.Substring(2), out res))
                        {
                            continue;
                        }
                    }
                    using RegistryKey subKey = key.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        // Entries flagged SystemComponent = 1 are hidden from the list, matching
                        // FromRegKey.
                        var isSystem = (subKey.GetValue("SystemComponent") != null) ? (Int32)subKey.GetValue("SystemComponent") : 0;
                        if (isSystem == 1)
                        {
                            continue;
                        }

                        string displayName = (string)subKey.GetValue("Displayname");
                        // An entry counts only with a non-empty display name that is not an "(KB)"
                        // update and with an UninstallString, the same rules FromRegKey uses
                        // before it builds a product.
                        if (!string.IsNullOrEmpty(displayName) && !displayName.Contains("(KB)") &&
                            !string.IsNullOrEmpty((string)subKey.GetValue("UninstallString")))
                        {
                            ProductCount++;
                            var loc = (string)subKey.GetValue("InstallLocation");
                            // Without InstallLocation the folder is guessed from DisplayIcon or
                            // UninstallString; it may still end up null.
                            if (string.IsNullOrEmpty(loc))
                            {
                                loc = ExtractInstallPathFallback(subKey);
                            }
                            // The display name passed here is the raw registry value, not the
                            // CleanUpDisplayName result.
                            InstalledProducts.AddProduct(subKey.Name, loc, displayName);
                        }
                    }
                }
            }
            return ProductCount;
        }

        /// <summary>
        /// Polled during a command-line uninstall; returning true stops waiting for the entry to
        /// disappear.
        /// </summary>
        public delegate bool UninstallCancelDelegate();
        public delegate void UninstallDoneDelegate();
        /// <summary>
        /// Receives a fraction from 0 up to, but not reaching, 1 while AllProducts walks the
        /// registry.
        /// </summary>
        public delegate void Update_ProgressChangeDelegate(double Progress);

        /// <summary>
        /// Lazily yields one product per valid registry entry, so the keys stay open until
        /// enumeration ends, and reports progress before each subkey is examined.
        /// </summary>
        public static IEnumerable<UninstallProduct> AllProducts(Update_ProgressChangeDelegate setProgress)
        {
            RegistryKey installKey = Registry.LocalMachine;
            using RegistryKey HKEY_LOCAL_MACHINE_UNINSTALL_32 = installKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            using RegistryKey HKEY_LOCAL_MACHINE_UNINSTALL_64 = installKey.OpenSubKey("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            var keyArr = new[] { HKEY_LOCAL_MACHINE_UNINSTALL_32, HKEY_LOCAL_MACHINE_UNINSTALL_64 };
            if (!Environment.Is64BitOperatingSystem)
            {
                keyArr = new[] { HKEY_LOCAL_MACHINE_UNINSTALL_32 };
            }
            // Kept as double so the progress formula divides in floating point rather than
            // integers.
            double keyIndex = 0;
            foreach (var key in keyArr)
            {
                keyIndex++;
                var subkeyNames = key!.GetSubKeyNames();
                double subKeyIndex = 0;
                foreach (var subKeyName in subkeyNames)
                {
                    try
                    {
                        // Each key gets an equal share of the range. With two keys and 100 subkeys
                        // in the first, subkey 50 reports 0/2 + 50/100/2 = 0.25, and the first
                        // subkey of the second key reports 1/2 + 0 = 0.5.
                        setProgress?.Invoke((keyIndex - 1) / keyArr.Count() +
                                              subKeyIndex / subkeyNames.Count() / keyArr.Count());
                        // Incremented before the skip checks so filtered subkeys still advance the
                        // progress.
                        subKeyIndex++;
                        if (subKeyName.Contains("}.KB"))
                            continue;
                        if (subKeyName.Contains("KB"))
                        {
                            var res = 0;
                            if (int.TryParse(subKeyName.Substring(2), out res))
                            {
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the progress callback or the name filter skips only this
                        // subkey; enumeration continues.
                        Logger.Instance.Exception(ex, "Uninstaller error with subkey");
                        continue;
                    }

                    using RegistryKey subKey = key.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        // TryFromRegKey returns null for filtered or broken entries, which are
                        // left out of the sequence.
                        var prod = TryFromRegKey(subKey);
                        if (prod != null)
                            yield return prod;
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one product per user-visible packaged app; a package that fails to load is
        /// logged and skipped.
        /// </summary>
        public static IEnumerable<UninstallProduct> AllStoreProducts()
        {
            IEnumerable<Package> packages = null;
            try
            {
                // If the package query itself fails, the sequence is empty.
                packages = new PackageManager().FindPackagesForUser("");
            }
            catch (Exception ex)
            {
                Logger.Instance.Exception(ex, "Failed to query Store packages");
                yield break;
            }

            foreach (Package p in packages)
            {
                // C# forbids yield return inside a try block that has a catch, so the product is
                // built inside the try and yielded after it.
                UninstallProduct product = null;
                try
                {
                    // System-signed packages, frameworks and resource packages are never listed.
                    if (p.SignatureKind == PackageSignatureKind.System)
                        continue;
                    if (p.IsFramework || p.IsResourcePackage)
                        continue;
                    // Hide packages that don't have a user-visible app entry —
                    // filters out services, drivers, runtime dependencies.
                    try
                    {
                        // An exception from GetAppListEntries is swallowed and the package is
                        // kept, so only a successful empty answer hides it.
                        var entries = p.GetAppListEntries();
                        if (entries == null || entries.Count == 0)
                            continue;
                    }
                    catch { }
                    var displayName = p.DisplayName;
                    if (string.IsNullOrEmpty(displayName))
                        continue;

                    product = new UninstallProduct();
                    product.DisplayName = displayName;
                    product.Manufacturer = p.PublisherDisplayName;
                    // The "STORE:" prefix keeps these keys apart from registry key names;
                    // IsInstalled and StartUninstall check _isStoreApp first, so this key is never
                    // opened in the registry.
                    product.RegKey = "STORE:" + p.Id.FamilyName;
                    // FindCategory needs DisplayName, Manufacturer and RegKey, which is why they
                    // are set before this call.
                    product.Category = FindCategory(product);

                    string installPath = null;
                    try { installPath = p.InstalledPath; } catch { }

                    // A package not already classed as a game becomes one if its install folder
                    // holds a MicrosoftGame.Config file.
                    if (product.Category != eCategory.Game && !string.IsNullOrEmpty(installPath))
                    {
                        try
                        {
                            if (File.Exists(Path.Combine(installPath, "MicrosoftGame.Config")))
                                product.Category = eCategory.Game;
                        }
                        catch { }
                    }

                    product._isStoreApp = true;
                    product._storePackageFamilyName = p.Id.FamilyName;

                    try
                    {
                        var logoUri = p.Logo;
                        if (logoUri != null && File.Exists(logoUri.LocalPath))
                        {
                            // OnLoad reads the whole image during EndInit so the logo file is not
                            // kept open, DecodePixelWidth 32 decodes only a list-sized bitmap, and
                            // Freeze lets the image be used from threads other than the one that
                            // made it.
                            var icon = new BitmapImage();
                            icon.BeginInit();
                            icon.UriSource = logoUri;
                            icon.CacheOption = BitmapCacheOption.OnLoad;
                            icon.DecodePixelWidth = 32;
                            icon.EndInit();
                            if (icon.CanFreeze) icon.Freeze();
                            product.Icon = icon;
                        }
                    }
                    catch { }

                    // Store products report size 0 until their size task has run, because no
                    // estimate exists for packages.
                    if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
                    {
                        product.ProgramPath = installPath;
                        // The task is created unstarted; whoever uses SizeTask must call Start,
                        // and until then IsSizeCalculating reports true because the task is not
                        // completed.
                        product.SizeTask = new Task(() =>
                        {
                            try
                            {
                                long total = 0;
                                foreach (var f in Directory.EnumerateFiles(installPath, "*.*", SearchOption.AllDirectories))
                                    total += new FileInfo(f).Length;
                                product.Size = total;
                                // Raised from the worker thread, so handlers that touch the UI
                                // must marshal to it.
                                product.SizeCheckDone?.Invoke();
                            }
                            catch { }
                        }, TaskCreationOptions.LongRunning);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Exception(ex, "Error loading Store package");
                    continue;
                }

                if (product != null)
                    yield return product;
            }
        }

        /// <summary>
        /// Checks run in order and the first hit wins, so anything with "microsoft" in its name or
        /// publisher is System even when a later rule would call it a Game; returns only System,
        /// Game or Unknown. DisplayName and RegKey must be non-null.
        /// </summary>
        private static eCategory FindCategory(UninstallProduct uninstallProduct)
        {
            if (uninstallProduct.DisplayName.ToLower().Contains("microsoft"))
                return eCategory.System;
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("microsoft"))
                return eCategory.System;

            // "steam app" and "uplay" are matched in the registry key name, not in the display
            // name.
            if (uninstallProduct.RegKey.ToLower().Contains("steam app"))
                return eCategory.Game;
            if (uninstallProduct.RegKey.ToLower().Contains("uplay"))
                return eCategory.Game;
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("electronic arts"))
                return eCategory.Game;
            // Any publisher whose lower-cased name contains "games" is classed as a game.
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("games"))
                return eCategory.Game;
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("blizzard"))
                return eCategory.Game;
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("gog.com"))
                return eCategory.Game;
            if (!String.IsNullOrEmpty(uninstallProduct.Manufacturer) &&
                uninstallProduct.Manufacturer.ToLower().Contains("paradox"))
                return eCategory.Game;
            return eCategory.Unknown;
        }

        public enum eCategory
        {
            Bad,
            Unknown,
            Game,
            Important,
            System
        }

        /// <summary>
        /// Works out the silent uninstall command for Inno (_is1), Adobe Flash/Shockwave, Wise, MSI and NSIS uninstallers.
        /// </summary>
        internal static string QuietCommandline(string keyName, string displayName, string uninstallCommandline)
        {
            // A throwaway product holds the inputs so the branches can share its
            // QuietUninstallCommandline; the result stays null when no installer type is
            // recognised, which IsQuietInstall then reports as not quiet.
            UninstallProduct uninstallProduct = new UninstallProduct() { DisplayName = displayName, UninstallCommandline = uninstallCommandline };
            // Key names ending in "_is1" identify Inno Setup entries.
            if (keyName.EndsWith("_is1"))
            {
                // i lands just after ".exe". When ".exe" is missing IndexOf gives -1 and i is 3,
                // and when it starts the string i is 4; both fail the i > 4 test and leave the
                // result null.
                int i = uninstallProduct.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                if (i > 4)
                {
                    uninstallProduct.QuietUninstallCommandline = uninstallProduct.UninstallCommandline;
                    if (i < uninstallProduct.QuietUninstallCommandline.Length && uninstallProduct.QuietUninstallCommandline[i] == '"')
                    {
                        i += 1;
                    }
                    else
                    {
                        // The second quote goes at i + 1 because the opening quote pushed every
                        // character one place right.
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(0, "\"");
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i + 1, "\"");
                        i += 2;
                    }
                    uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i, " /VERYSILENT /SUPPRESSMSGBOXES /NORESTART");
                }
            }
            else
            {
                var name = uninstallProduct.DisplayName.ToLower();
                var cmd = uninstallProduct.UninstallCommandline.ToLower();

                // Flash and Shockwave uninstallers get " -uninstall" appended and return at once,
                // skipping the other checks.
                if (name.Contains("adobe"))
                    if (name.Contains("flash") || name.Contains("shockwave"))
                    {
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.UninstallCommandline + " -uninstall";
                        return uninstallProduct.QuietUninstallCommandline;
                    }

                // The Wise, MSI and NSIS branches repeat the Inno quoting steps and differ only in
                // the switches they insert.
                if (cmd.Contains("unwise.exe"))
                {
                    var i = uninstallProduct.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                    if (i > 4)
                    {
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.UninstallCommandline;
                        if (i < uninstallProduct.QuietUninstallCommandline.Length && uninstallProduct.QuietUninstallCommandline[i] == '"')
                        {
                            i += 1;
                        }
                        else
                        {
                            uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(0, "\"");
                            uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i + 1, "\"");
                            i += 2;
                        }
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i, " /S");
                    }
                }
                else if (cmd.Contains("msiexec.exe"))
                {
                    // MsiExec.exe /I{code} has ".exe" at 7, so i is 11, a space; quoting gives
                    // "MsiExec.exe", then " /qn" goes in after it.
                    var i = uninstallProduct.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                    if (i > 4)
                    {
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.UninstallCommandline;
                        if (i < uninstallProduct.QuietUninstallCommandline.Length && uninstallProduct.QuietUninstallCommandline[i] == '"')
                        {
                            i += 1;
                        }
                        else
                        {
                            uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(0, "\"");
                            uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i + 1, "\"");
                            i += 2;
                        }
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Insert(i, " /qn");
                        // Both replacements turn an install switch into an uninstall switch:
                        // "MsiExec.exe" /qn /I{code} becomes "MsiExec.exe" /qn  /X{code}. They are
                        // case-sensitive and act on every match in the string.
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Replace("/I", " /X");
                        uninstallProduct.QuietUninstallCommandline = uninstallProduct.QuietUninstallCommandline.Replace("/i", " /X");
                    }

                }
                else
                {
                    // Any other installer is identified by reading its executable; nothing changes
                    // if the path does not exist.
                    string f = PathFromCommandline(uninstallProduct.UninstallCommandline).Trim();
                    if (File.Exists(f))
                    {
                        using (FileStream x = File.OpenRead(f))
                        {
                            // Up to the first 1 MiB of the file is read and searched for the NSIS
                            // marker text; the rest of the buffer stays zero.
                            byte[] b = new byte[1024 * 1024];
                            x.Read(b, 0, (int)Math.Min(1024 * 1024, x.Length));
                            if (System.Text.Encoding.ASCII.GetString(b).Contains("Nullsoft.NSIS"))
                            {
                                int i = uninstallProduct.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                                if (i > 4)
                                {
                                    uninstallProduct.QuietUninstallCommandline = uninstallProduct.UninstallCommandline;
                                    if (i < uninstallProduct.QuietUninstallCommandline.Length &&
                                        uninstallProduct.QuietUninstallCommandline[i] == '"')
                                    {
                                        i += 1;
                                    }
                                    else
                                    {
                                        uninstallProduct.QuietUninstallCommandline =
                                            uninstallProduct.QuietUninstallCommandline.Insert(0, "\"");
                                        uninstallProduct.QuietUninstallCommandline =
                                            uninstallProduct.QuietUninstallCommandline.Insert(i + 1, "\"");
                                        i += 2;
                                    }

                                    uninstallProduct.QuietUninstallCommandline =
                                        uninstallProduct.QuietUninstallCommandline.Insert(i, " /S");
                                }
                            }
                        }
                    }
                }
            }
            // Null unless one of the branches above produced a quiet command.
            return uninstallProduct.QuietUninstallCommandline;
        }

        /// <summary>
        /// Turns any exception while reading an entry into a logged null, so one malformed key
        /// cannot stop AllProducts or make IsInstalled throw.
        /// </summary>
        private static UninstallProduct TryFromRegKey(RegistryKey key, bool CheckOnlyIfValid = false)
        {
            try
            {
                return FromRegKey(key, CheckOnlyIfValid);
            }
            catch (Exception e)
            {
                Logger.Instance.Exception(e, "Uninstaller error load from regkey");
                return null;
            }
        }

        /// <summary>
        /// Applies the visibility filter, then fills in name, publisher, date, icon, category,
        /// quiet command line, folder and size. With CheckOnlyIfValid it returns right after the
        /// filter, before any icon or file work, which is how IsInstalled checks for presence
        /// cheaply.
        /// </summary>
        private static UninstallProduct FromRegKey(RegistryKey key, bool CheckOnlyIfValid = false)
        {
            if (key != null)
            {
                // The cast needs a DWORD value; any other type throws and TryFromRegKey drops the
                // entry.
                var isSystem = (key.GetValue("SystemComponent") != null) ? (Int32)key.GetValue("SystemComponent") : 0;
                if (isSystem == 1)
                {
                    return null;
                }
                UninstallProduct uninstallProduct = new UninstallProduct();
                // The full key name, such as HKEY_LOCAL_MACHINE\SOFTWARE\...\Uninstall\{code}, is
                // later used to reopen the key and as the size cache key.
                uninstallProduct.RegKey = key.Name;

                uninstallProduct.DisplayName = (string)key.GetValue("Displayname");
                if (String.IsNullOrEmpty(uninstallProduct.DisplayName))
                    return null;
                if (uninstallProduct.DisplayName.Contains("(KB)"))
                    return null;
                // Cleaning runs after the "(KB)" check, so it does not affect filtering.
                uninstallProduct.DisplayName = CleanUpDisplayName(uninstallProduct.DisplayName);
                uninstallProduct.UninstallCommandline = (string)key.GetValue("UninstallString");
                if (String.IsNullOrEmpty(uninstallProduct.UninstallCommandline))
                    return null;
                if (CheckOnlyIfValid)
                    return uninstallProduct;
                uninstallProduct.Manufacturer = (string)key.GetValue("Publisher");
                DateTime installdate;
                // InstallDate must be exactly eight digits as yyyyMMdd; anything else leaves
                // InstallDate at DateTime's default.
                if (DateTime.TryParseExact((string)key.GetValue("InstallDate"), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out installdate))
                    uninstallProduct.InstallDate = installdate;
                var iconPath = (string)key.GetValue("DisplayIcon");
                if (!string.IsNullOrEmpty(iconPath))
                {
                    iconPath = PathFromCommandline(iconPath);
                    uninstallProduct.Icon = Images.IcoFromFile(iconPath);
                    if (uninstallProduct.Icon != null && uninstallProduct.Icon.CanFreeze)
                        uninstallProduct.Icon.Freeze();
                }

                // Icon sources are tried in order, each only while no icon has been found:
                // DisplayIcon, an .exe in InstallLocation, the uninstaller .exe for non-MSI
                // entries, the MSI ProductIcon, then the bundled placeholder.
                if (uninstallProduct.Icon == null)
                {
                    // Fall back to scanning the InstallLocation directory for an .exe with the icon.
                    var installLocation = (string)key.GetValue("InstallLocation");
                    uninstallProduct.Icon = TryIconFromInstallLocation(installLocation);
                }

                if (uninstallProduct.Icon == null && !string.IsNullOrEmpty(uninstallProduct.UninstallCommandline)
                                                  && !uninstallProduct.UninstallCommandline.ToLower().Contains("msiexec"))
                {
                    var exePath = PathFromCommandline(uninstallProduct.UninstallCommandline);
                    uninstallProduct.Icon = TryIconFromFile(exePath);
                }

                if (uninstallProduct.Icon == null && !string.IsNullOrEmpty(uninstallProduct.UninstallCommandline)
                                                  && uninstallProduct.UninstallCommandline.ToLower().Contains("msiexec"))
                {
                    // MsiExec uninstalls: look up the MSI's ProductIcon property using the product code.
                    var productCode = ExtractMsiProductCode(uninstallProduct.UninstallCommandline);
                    if (productCode != null)
                        uninstallProduct.Icon = TryIconFromMsiProduct(productCode);
                }

                if (uninstallProduct.Icon == null)
                {
                    // No icon found — use a generic placeholder.
                    var fallback = Path.Combine(Globals.AbsoluteResourcesDirectory, "FilterUnknown.png");
                    if (File.Exists(fallback))
                    {
                        var img = new System.Windows.Media.Imaging.BitmapImage(new Uri(fallback));
                        img.Freeze();
                        uninstallProduct.Icon = img;
                    }
                }

                // Category needs DisplayName, Manufacturer and RegKey, all assigned above.
                uninstallProduct.Category = FindCategory(uninstallProduct);

                // The unmodified key name is passed so the "_is1" suffix test sees the real subkey
                // name.
                uninstallProduct.QuietUninstallCommandline = QuietCommandline(key.Name, uninstallProduct.DisplayName, uninstallProduct.UninstallCommandline);

                uninstallProduct.ProgramPath = (string)key.GetValue("InstallLocation");

                // "-" marks a missing cache entry. A cached value is used as is and no SizeTask is
                // made, so after the first run sizes come from the cache; a non-numeric cached
                // value makes long.Parse throw and the entry is dropped.
                var ssize = AppSettings.GetSetting("SIZE." + uninstallProduct.RegKey, "-");
                if (ssize != "-")
                {
                    uninstallProduct.Size = long.Parse(ssize);
                }
                else
                {
                    // Without a cache the registry estimate is stored at once, so a later run has
                    // a value even if the background scan never runs.
                    uninstallProduct.Size = SizeFromEstimatedSize(key.GetValue("EstimatedSize"));
                    AppSettings.SetSetting("SIZE." + uninstallProduct.RegKey, uninstallProduct.Size.ToString());
                    // EnableAsyncSizeCalc and a non-empty InstallLocation are both needed for a
                    // real folder scan.
                    if (EnableAsyncSizeCalc && !string.IsNullOrEmpty(uninstallProduct.ProgramPath))
                    {
                        // Unstarted like the Store size task; it changes ProgramPath and Size on
                        // this instance and rewrites the cache.
                        uninstallProduct.SizeTask = new Task(() =>
                        {
                            uninstallProduct.ProgramPath =
                                uninstallProduct.ProgramPath.Trim(new char[] { '"' });
                            // Adding a separator makes GetDirectoryName return the folder itself
                            // rather than its parent: C:\Games\X becomes C:\Games\X\ and then
                            // C:\Games\X.
                            uninstallProduct.ProgramPath =
                                Path.GetDirectoryName(uninstallProduct.ProgramPath + "\\");
                            // Drive roots (four characters or fewer, such as C:\) and shared
                            // system or profile folders are blanked so the scan never sums a whole
                            // drive or a folder shared by many programs; Directory.Exists("") is
                            // false, so no scan happens.
                            if (uninstallProduct.ProgramPath.Length <= 4 ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.SystemX86),
                                    StringComparison.OrdinalIgnoreCase) ||
                                uninstallProduct.ProgramPath.Equals(
                                    Environment.GetFolderPath(Environment.SpecialFolder.System),
                                    StringComparison.OrdinalIgnoreCase))
                            {
                                uninstallProduct.ProgramPath = "";
                            }

                            if (Directory.Exists(uninstallProduct.ProgramPath))
                            {
                                try
                                {
                                    long totalSize = 0;

                                    foreach (var file in Directory.EnumerateFiles(
                                                 uninstallProduct.ProgramPath, "*.*",
                                                 SearchOption.AllDirectories))
                                        totalSize += new FileInfo(file).Length;

                                    // A total of 0, including when every file fails to be read,
                                    // keeps the registry estimate and raises no event.
                                    if (totalSize != 0)
                                    {
                                        uninstallProduct.Size = totalSize;
                                        uninstallProduct.SizeCheckDone?.Invoke();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Runs whether or not the scan succeeded, so the cache ends up with
                            // the measured size or the estimate.
                            AppSettings.SetSetting("SIZE." + uninstallProduct.RegKey,
                                                   uninstallProduct.Size.ToString());
                        }, TaskCreationOptions.LongRunning);
                    }
                }

                return uninstallProduct;
            }
            return null;
        }
        /// <summary>
        /// EstimatedSize in the uninstall key is given in KB.
        /// </summary>
        internal static long SizeFromEstimatedSize(object estimatedSize)
        {
            // EstimatedSize is a DWORD count of KB: 2048 gives 2,097,152 bytes. A missing value
            // gives 0, which DisplaySize shows as "-".
            return estimatedSize != null ? (Int32)estimatedSize * 1024L : 0;
        }

        public delegate void SizeCheckDoneHandler();

        /// <summary>
        /// Raised from a size task's thread after Size has been updated.
        /// </summary>
        public event SizeCheckDoneHandler SizeCheckDone;

        /// <summary>
        /// Static, so turning it off affects every product built afterwards, not those already
        /// built.
        /// </summary>
        public static bool EnableAsyncSizeCalc = true;

        /// <summary>
        /// Guards _size, which a size task writes while other threads read it; a lock also keeps
        /// the 64-bit value from being read half-written in a 32-bit process.
        /// </summary>
        private object sizeLock = new object();

        private UninstallProduct()
        {
        }

        public string DisplayName { get; private set; }

        public bool DisplaySeparator { get; set; }

        private bool _isSelected = false;

        public delegate void SelectChangedEventHandler();

        public event SelectChangedEventHandler SelectChanged;

        /// <summary>
        /// Every assignment raises SelectChanged, even when the value does not change.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SelectChanged?.Invoke();
            }
        }

        private long _size = 0;

        public long Size
        {
            get
            {
                lock (sizeLock)
                {
                    return _size;
                }
            }
            private set
            {
                lock (sizeLock)
                {
                    _size = value;
                }
            }
        }

        /// <summary>
        /// Zero means unknown here and shows as "-" instead of a formatted size.
        /// </summary>
        public string DisplaySize
        {
            get
            {
                if (Size == 0)
                    return "-";
                return Globals.SizeInBytesToString((UInt64)Size);
            }
        }

        public DateTime InstallDate { get; private set; }

        public string Manufacturer { get; private set; }

        public eCategory Category { get; private set; } = eCategory.Unknown;

        public System.Windows.Media.ImageSource Icon { get; private set; }

        /// <summary>
        /// Starts as InstallLocation or the Store install path; a registry size task may replace it
        /// with the trimmed folder or an empty string.
        /// </summary>
        private string ProgramPath { get; set; }

        /// <summary>
        /// Store apps are always removed without an uninstaller window, so they count as quiet.
        /// </summary>
        public bool IsQuietInstall
        {
            get
            {
                if (_isStoreApp)
                    return true;
                return !string.IsNullOrEmpty(QuietUninstallCommandline);
            }
        }

        /// <summary>
        /// Queried twice a second while a command-line uninstall runs; its turning false is what
        /// ends the wait.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                // A failed package query counts as not installed, which also ends an uninstall
                // wait.
                if (_isStoreApp)
                {
                    try
                    {
                        return new PackageManager().FindPackagesForUser("", _storePackageFamilyName).Any();
                    }
                    catch
                    {
                        return false;
                    }
                }
                using RegistryKey key = RegHelper.OpenRegistryKeyByFullName(RegKey);
                return TryFromRegKey(key, true) != null;
            }
        }

        /// <summary>
        /// The interactive uninstall command as stored in the registry; used when no quiet command
        /// exists or the user forces manual removal.
        /// </summary>
        private string UninstallCommandline { get; set; }

        private string QuietUninstallCommandline { get; set; }

        public string RegKey { get; private set; }

        /// <summary>
        /// True from creation until the task finishes, including while it is created but not yet
        /// started.
        /// </summary>
        public bool IsSizeCalculating { get { return SizeTask != null && !SizeTask.IsCompleted; } }

        /// <summary>
        /// Removes version numbers and the debris they leave. "Foo App v1.2.3 (x64)" becomes "Foo
        /// App  (x64)" and then "Foo App (x64)"; "Tool - 2.0" becomes "Tool - " and the trims
        /// reduce it to "Tool".
        /// </summary>
        internal static string CleanUpDisplayName(string name)
        {
            // Only dotted numbers with at least two parts match, so "Office 2019" keeps its year;
            // a "v" prefix is removed with the number only at the start or after whitespace or a
            // hyphen.
            var regexp = "((?<![^\\s-])v\\s*)?[\\d]+\\.{1}[\\d]+((\\.{1}[\\d]+)+)?";
            name = System.Text.RegularExpressions.Regex.Replace(name, regexp, "");
            name = name.Trim(' ');
            // Brackets emptied by removing a version, as in "App (1.0)", are dropped too.
            name = name.Replace("()", "");
            name = name.Replace("( )", "");
            while (name.Contains("  "))
                name = name.Replace("  ", " ");
            // Alternating trims remove up to two layers of spaces and hyphens around the ends,
            // such as " - Name - ".
            name = name.Trim(' ');
            name = name.Trim('-');
            name = name.Trim(' ');
            name = name.Trim('-');
            name = name.Trim(' ');
            return name;
        }

        /// <summary>
        /// Guesses an install folder from the directory of the DisplayIcon file, and if that fails,
        /// from the uninstaller's; returns null when neither gives a usable folder or reading
        /// fails.
        /// </summary>
        private static string ExtractInstallPathFallback(RegistryKey subKey)
        {
            try
            {
                string iconPath = (string)subKey.GetValue("DisplayIcon");
                if (!string.IsNullOrEmpty(iconPath))
                {
                    // DisplayIcon may be "path,index" — strip the index suffix.
                    int commaIdx = iconPath.LastIndexOf(',');
                    // The suffix is removed only when it is a number, so a comma inside a path
                    // without an index stays.
                    if (commaIdx > 0 && int.TryParse(iconPath.Substring(commaIdx + 1).Trim(), out _))
                        iconPath = iconPath.Substring(0, commaIdx).Trim();

                    string trimmedPath = PathFromCommandline(iconPath);
                    // "msiexe" matches both real MsiExec paths and the "msiexe.exe" marker
                    // PathFromCommandline returns, since the MSI engine's folder is not the
                    // product's folder.
                    if (!string.IsNullOrEmpty(trimmedPath) && !trimmedPath.ToLower().Contains("msiexe"))
                    {
                        string dir = Path.GetDirectoryName(trimmedPath);
                        // Folders of six characters or fewer are rejected: C:\Tools\app.exe yields
                        // C:\Tools (8) and is accepted, while C:\app.exe yields C:\ and is not.
                        if (!string.IsNullOrEmpty(dir) && dir.Length > 6)
                            return dir;
                    }
                }

                string uninstallCmd = (string)subKey.GetValue("UninstallString");
                if (!string.IsNullOrEmpty(uninstallCmd))
                {
                    string trimmedPath = PathFromCommandline(uninstallCmd);
                    if (!string.IsNullOrEmpty(trimmedPath) && !trimmedPath.ToLower().Contains("msiexe"))
                    {
                        string dir = Path.GetDirectoryName(trimmedPath);
                        if (!string.IsNullOrEmpty(dir) && dir.Length > 6)
                            return dir;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns a frozen image, or null for an empty path or any load failure.
        /// </summary>
        private static System.Windows.Media.ImageSource TryIconFromFile(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path)) return null;
                var img = Images.IcoFromFile(path);
                if (img != null && img.CanFreeze) img.Freeze();
                return img;
            }
            catch
            {
                return null;
            }
        }

        private static System.Windows.Media.ImageSource TryIconFromInstallLocation(string installLocation)
        {
            try
            {
                if (string.IsNullOrEmpty(installLocation)) return null;
                // Surrounding quotes and spaces are removed because InstallLocation values are
                // sometimes stored quoted.
                installLocation = installLocation.Trim('"', ' ');
                if (!Directory.Exists(installLocation)) return null;

                // Only executables directly in the folder are tried, skipping names that look like
                // uninstallers; the first one that yields an icon wins, in file-system enumeration
                // order.
                foreach (var exe in Directory.EnumerateFiles(installLocation, "*.exe", SearchOption.TopDirectoryOnly)
                                              .Where(f => {
                                                  var n = Path.GetFileName(f).ToLower();
                                                  return !n.Contains("unins") && !n.Contains("uninst") && !n.Contains("remove");
                                              }).ToList())
                {
                    var img = TryIconFromFile(exe);
                    if (img != null) return img;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the first braced run of hex digits and hyphens, such as {12345678-ABCD-...}, or
        /// null when there is none.
        /// </summary>
        internal static string ExtractMsiProductCode(string commandline)
        {
            try
            {
                var m = System.Text.RegularExpressions.Regex.Match(commandline,
                                                                   @"\{[0-9A-Fa-f\-]+\}");
                if (m.Success) return m.Value;
            }
            catch
            {
            }
            return null;
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string product, string property, System.Text.StringBuilder valueBuf, ref int len);

        /// <summary>
        /// Asks the MSI engine for the product's ProductIcon property, treated here as a file path,
        /// and loads it through TryIconFromFile.
        /// </summary>
        private static System.Windows.Media.ImageSource TryIconFromMsiProduct(string productCode)
        {
            try
            {
                // len is the buffer size in characters on input; a value that does not fit makes
                // the call return a non-zero code, so no icon is used.
                int len = 512;
                var sb = new System.Text.StringBuilder(len);
                int rc = MsiGetProductInfo(productCode, "ProductIcon", sb, ref len);
                if (rc == ERROR_SUCCESS && sb.Length > 0)
                    return TryIconFromFile(sb.ToString());
            }
            catch
            {
            }
            return null;
        }

        private static string PathFromCommandline(string cmdline)
        {
            string path = cmdline.Trim();
            if (path.StartsWith("\""))
            {
                // A leading quote without a closing one makes Substring throw.
                path = path.Substring(1, path.IndexOf('"', 1) - 1);
                return path.Trim();
            }
            else if (path.Contains(' '))
            {
                if (path.ToLower().Contains("msiexec"))
                    return "msiexe.exe";
                while (!File.Exists(path) && path.Length > 4)
                    path = path.Substring(0, path.Length - 1);
                // If no existing file is found before the string shrinks to four characters, the
                // whole original command line is returned.
                if (path.Length <= 4) path = cmdline;
            }
            return path.Trim();
        }

        /// <summary>
        /// Puts quotes around the program path of the command line, if it has none.
        /// </summary>
        internal static string QuoteCommandline(string commandline)
        {
            var checkPath = PathFromCommandline(commandline);
            var pos = commandline.IndexOf(checkPath);
            // The search is case-sensitive, so the "msiexe.exe" marker usually is not found in an
            // MsiExec command, leaving it unchanged.
            if (pos >= 0)
            {
                if (pos == 0 || commandline[pos - 1] != '"')
                    commandline = commandline.Insert(pos++, "\"");
                if (pos + checkPath.Length == commandline.Length || commandline[pos + checkPath.Length] != '"')
                    commandline = commandline.Insert(pos + checkPath.Length, "\"");
            }
            return commandline;
        }

        /// <summary>
        /// Runs the command through cmd.exe and judges success by whether the registry entry
        /// disappears, not by the process exit, so uninstallers that hand off to another process
        /// are still waited for. uninstallDone is called on every path, including after an
        /// exception.
        /// </summary>
        private void Uninstall(string commandline, UninstallDoneDelegate uninstallDone, UninstallCancelDelegate uninstallCancel)
        {
            try
            {
                commandline = QuoteCommandline(commandline);

                bool inProgress = true;
                bool retryUnquoted = false;
                do
                {
                    using (System.Diagnostics.Process cmd = new System.Diagnostics.Process())
                    {
                        cmd.StartInfo.FileName = "cmd.exe";
                        cmd.StartInfo.CreateNoWindow = true;
                        cmd.StartInfo.UseShellExecute = false;
                        cmd.StartInfo.Arguments = "/C " + commandline;
                        cmd.Start();

                        // Reset for each started process; only the first poll of the first run can
                        // trigger the retry.
                        int pollCount = 0;
                        while (inProgress)
                        {
                            // Each poll waits half a second before checking, so even a fast
                            // uninstall takes at least 500 ms to report.
                            System.Threading.Thread.Sleep(500);
                            inProgress = IsInstalled;
                            if (uninstallCancel != null && uninstallCancel.Invoke())
                            {
                                retryUnquoted = false;
                                break;
                            }
                            // A non-zero exit that is already known at the first poll is taken as
                            // a command cmd could not run; the whole command line is wrapped in
                            // one more pair of quotes and started once more.
                            if (pollCount == 0 && !retryUnquoted && cmd.HasExited && cmd.ExitCode != 0)
                            {
                                Logger.Instance.Error("Error uninstalling: " + commandline);
                                commandline = commandline.Insert(0, "\"");
                                commandline = commandline + "\"";
                                retryUnquoted = true;
                                break;
                            }
                            pollCount++;
                        }
                    }
                } while (retryUnquoted && inProgress);
                // Called after removal, cancellation or a finished retry alike; callers must check
                // IsInstalled themselves to know the outcome.
                if (uninstallDone != null)
                    uninstallDone.Invoke();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Error uninstalling");
                Logger.Instance.Exception(e, "UninstallProduct Uninstall");
                if (uninstallDone != null)
                    uninstallDone.Invoke();
            }
        }

        /// <summary>
        /// Returns at once and does the work on a thread-pool task. Store apps ignore the cancel
        /// delegate and ForceManual; registry products use the quiet command unless ForceManual is
        /// set or no quiet command exists.
        /// </summary>
        public void StartUninstall(UninstallDoneDelegate uninstallDone, UninstallCancelDelegate uninstallCancel, bool ForceManual = false)
        {
            if (_isStoreApp)
            {
                Task.Factory.StartNew(() => UninstallStoreApp(uninstallDone));
                return;
            }
            if (ForceManual || string.IsNullOrEmpty(QuietUninstallCommandline))
            {
                Task.Factory.StartNew(() => Uninstall(UninstallCommandline, uninstallDone, uninstallCancel));
            }
            else
            {
                Task.Factory.StartNew(() => Uninstall(QuietUninstallCommandline, uninstallDone, uninstallCancel));
            }
        }

        /// <summary>
        /// Removes every installed package of the family one after another and calls uninstallDone
        /// even when removal throws.
        /// </summary>
        private void UninstallStoreApp(UninstallDoneDelegate uninstallDone)
        {
            try
            {
                var pm = new PackageManager();
                foreach (var p in pm.FindPackagesForUser("", _storePackageFamilyName))
                {
                    var op = pm.RemovePackageAsync(p.Id.FullName);
                    // Waits only while the removal is still running; a result of Error or Canceled
                    // is not reported.
                    while (op.Status == Windows.Foundation.AsyncStatus.Started)
                        System.Threading.Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Exception(ex, "Error uninstalling Store app: " + DisplayName);
            }
            if (uninstallDone != null)
                uninstallDone.Invoke();
        }

        /// <summary>
        /// Null when no size measurement was prepared; otherwise an unstarted task that the caller
        /// must start and whose completion raises SizeCheckDone only when a size was found.
        /// </summary>
        public Task SizeTask;
    }
}
