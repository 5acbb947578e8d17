/*
 * Describes one startup entry found in a startup folder, a Run registry value or a logon-triggered
 * scheduled task, and switches it on or off. The static factories resolve the program the entry
 * starts and fill in product, maker and display name from the file's version info. They rate the
 * entry by looking up a hashed id in a category table that is loaded once per process. Setting
 * IsActive to false moves the entry to a backup location (a folder, a registry key, or a disabled
 * task), and setting it to true moves it back. The backing field changes only when that move
 * succeeds.
 */
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using StartUpBooster.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using static LorvoTia.Core.SoftwareProducts;
using File = System.IO.File;

namespace StartUpBooster
{
    public class StartUpEntry : IDetailCtrlItem
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum eStartUpOrigin
        {
            File,
            Registry,
            Task
        };

        [JsonConverter(typeof(StringEnumConverter))]
        public enum eStartUpCategory
        {
            /// <summary>
            /// Declaration order sets the list order after sorting: Bad first, Important last.
            /// </summary>
            Bad,
            Hidden,
            Unknown,
            Important
        }

        /// <summary>
        /// Set by the scan's SortItems; while it is null, state changes are still made but are not
        /// logged.
        /// </summary>
        public Report Report;

        public eStartUpCategory Category { get; private set; } = eStartUpCategory.Unknown;

        private bool _IsActive = true;

        /// <summary>
        /// Shared by all entries and filled on the first read of Database.
        /// </summary>
        private static Dictionary<string, eStartUpCategory> _internalDatabase;

        private StartUpEntry()
        {
        }

        public static string BackUpPath
        {
            get
            {
                // Lowercased so the lowercased containment tests in FromFile and Activate compare
                // paths on equal terms.
                return Path.Combine(AppSettings.AppDataPath.ToLower(), "startupbooster", "backup");
            }
        }

        private static string BackUpRegKeyName
        {
            get
            {
                return (AppSettings.PatchID + "\\startupbackup").ToLower();
            }
        }

        public static string BackUpRegistry
        {
            get
            {
                // The path is relative to a hive root and lowercased; the same subkey is used
                // under both HKLM and HKCU.
                return ("SOFTWARE\\" + BackUpRegKeyName + "\\").ToLower();
            }
        }

        internal static string DatabaseFile { get; set; } = Globals.AbsoluteResourcesDirectory + "StartUpDb";

        private static Dictionary<string, eStartUpCategory> Database
        {
            get
            {
                // Loaded once; if the loaded table is null, the entry keeps Unknown and loading is
                // tried again on the next read.
                if (_internalDatabase == null)
                {
                    _internalDatabase = JsonConvert.DeserializeObject<Dictionary<string, eStartUpCategory>>(Crypt.LoadCryptFile(DatabaseFile));
                }

                return _internalDatabase;
            }
        }

        public static StartUpEntry FromFile(string path)
        {
            if (File.Exists(path))
            {
                // desktop.ini in a startup folder holds folder settings and is not a program, so
                // it yields no entry.
                if (Path.GetFileName(path).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                StartUpEntry entry = new StartUpEntry();

                // Quoted so a path with spaces stays one argument when Boost relaunches it; the
                // registry and task factories replace this with their own command line.
                entry.CommandLine = "\"" + path + "\"";
                entry.Origin = StartUpEntry.eStartUpOrigin.File;
                entry.OriginPath = path;

                string realpath = path.ToLower();

                // A shortcut is resolved through the Windows Script Host to its target, and a
                // shortcut whose target is missing gives no entry. OriginPath still names the .lnk
                // file itself.
                if (Path.GetExtension(path).ToLower() == ".lnk")
                {
                    IWshShell shell = new WshShell();
                    realpath = ((IWshShortcut)shell.CreateShortcut(path)).TargetPath.ToLower();
                    if (!File.Exists(realpath))
                    {
                        return null;
                    }
                }

                FileVersionInfo ver = FileVersionInfo.GetVersionInfo(realpath);

                entry.ProductName = ver.ProductName;
                entry.Manufacturer = ver.CompanyName;

                if (!string.IsNullOrEmpty(entry.ProductName))
                {
                    // With version info, e.g. file tool.exe and product Tool Suite, IdBase becomes
                    // "tool.exe (Tool Suite)" and DisplayName "Tool Suite (tool.exe)"; the file
                    // part is lowercase because realpath is.
                    entry.IdBase = string.Format("{0} ({1})", Path.GetFileName(realpath), entry.ProductName);
                    entry.DisplayName = string.Format("{0} ({1})", entry.ProductName, Path.GetFileName(realpath));
                }
                else
                {
                    entry.IdBase = Path.GetFileName(realpath);
                    entry.DisplayName = Path.GetFileName(realpath);
                }

                if (string.IsNullOrEmpty(entry.ProductName))
                {
                    // Without a version product name, the product name is taken from the first
                    // installed program whose install location contains the target's folder.
                    // IdBase and DisplayName were already set and keep the bare file name.
                    foreach (string installLocation in InstalledSoftware.Keys)
                    {
                        if (installLocation.Contains(Path.GetDirectoryName(realpath)))
                        {
                            entry.ProductName = InstalledSoftware[installLocation];
                            break;
                        }
                    }
                }

                entry.TargetPath = realpath;

                if (Database != null)
                {
                    // Reading Id here computes and caches it from the current fields, so later
                    // changes to OriginPath by FromTask or by moving the file never alter the
                    // lookup key.
                    if (Database.ContainsKey(entry.Id))
                    {
                        entry.Category = Database[entry.Id];
                    }
                }

                // A file that lies inside the backup folder was switched off earlier, so it is
                // listed as inactive.
                entry._IsActive = !path.ToLower().Contains(BackUpPath.ToLower());

                return entry;
            }

            return null;
        }

        public static StartUpEntry FromRegistryKey(string valueName, RegistryKey key)
        {
            // The cast expects a string value; a value of another type throws, and the scan's
            // catch logs it.
            string value = (string)key.GetValue(valueName);

            string path = ProgramPath(value);

            if (path != null)
            {
                // The program file is resolved first, so a Run value whose program is missing
                // gives no entry; the registry fields then overwrite what FromFile set.
                StartUpEntry entry = FromFile(path);

                if (entry != null)
                {
                    entry.Origin = StartUpEntry.eStartUpOrigin.Registry;
                    entry.OriginRegValue = value;
                    entry.OriginRegName = key.Name;
                    entry.OriginRegValueName = valueName;

                    // Values read from the backup key are inactive; the test looks for the backup
                    // subkey name inside the key's full name.
                    entry._IsActive = !key.Name.ToLower().Contains(BackUpRegKeyName.ToLower());
                    entry.CommandLine = value;

                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// the existing program (exe or dll) that a Run value starts, or null
        /// </summary>
        internal static string ProgramPath(string value)
        {
            string path = value;

            if (!string.IsNullOrEmpty(path) && path.Contains("."))
            {
                // Cuts off arguments at the first space after the last dot, e.g.
                // "C:\Apps\tool.exe" /min becomes "C:\Apps\tool.exe", and the quotes and spaces
                // are then trimmed.
                int firstParam = path.IndexOf(" ", path.LastIndexOf("."));
                if (firstParam > 0)
                {
                    path = path.Substring(0, firstParam);
                }

                path = path.Trim(new char[] { '"' });
                path = path.Trim();

                path = Environment.ExpandEnvironmentVariables(path);

                path = Globals.PathFromCommandline(path);

                if (!File.Exists(path))
                {
                    // For a path that is still not found, tries every prefix of 4 or more
                    // characters and keeps the longest one that is an existing file, so trailing
                    // arguments after an existing program path fall away.
                    for (int i = 4; i <= path.Length; i++)
                    {
                        string check = path.Substring(0, i);
                        if (File.Exists(check))
                        {
                            path = check;
                        }
                    }

                    if (!File.Exists(path))
                    {
                        path = NativeFunctions.SearchPath(path);
                    }
                }

                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    // Only paths containing .exe or .dll anywhere count as programs; anything else
                    // returns null.
                    if (path.ToLower().Contains(".exe") || path.ToLower().Contains(".dll"))
                    {
                        return path;
                    }
                }
            }

            return null;
        }

        public static StartUpEntry FromTask(Task task)
        {
            // Tasks whose path contains Microsoft, matched case-sensitively, are skipped.
            if (!task.Path.Contains("Microsoft"))
            {
                foreach (Trigger t in task.Definition.Triggers)
                {
                    // Only the first logon trigger is examined: the break below ends the trigger
                    // loop after its actions are tried, whether or not one of them gave an entry.
                    if (t.TriggerType == TaskTriggerType.Logon)
                    {
                        foreach (Microsoft.Win32.TaskScheduler.Action action in task.Definition.Actions)
                        {
                            // The first execute action whose program resolves to an existing file
                            // becomes the entry; other action kinds are passed over.
                            if (action.ActionType == TaskActionType.Execute)
                            {
                                StartUpEntry entry = StartUpEntry.FromFile(Environment.ExpandEnvironmentVariables((action as ExecAction).Path.Trim('"')));
                                if (entry != null)
                                {
                                    entry.CommandLine = "\"" + (action as ExecAction).Path.Trim('"') + "\" " + (action as ExecAction).Arguments;
                                    entry.Origin = StartUpEntry.eStartUpOrigin.Task;
                                    entry.OriginPath = task.Path;
                                    // A disabled task is listed as inactive; switching it on and
                                    // off toggles that same flag.
                                    entry._IsActive = task.Enabled;

                                    return entry;
                                }
                            }
                        }

                        break;
                    }
                }
            }

            return null;
        }

        private string IdBase { get; set; }

        public string DisplayName { get; private set; }

        public bool DisplaySeparator { get; set; }

        public string ProductName { get; private set; }

        public string Manufacturer { get; private set; }

        private ImageSource _icon;

        /// <summary>
        /// The icon is read from the target file on first access and then cached.
        /// </summary>
        public ImageSource Icon => _icon ??= Images.IcoFromFile(TargetPath);

        public string TargetPath { get; private set; }

        public string CommandLine { get; private set; }

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                // Only a real change does anything; setting the current value again is a no-op.
                // Deactivate returns true on success, so the field turns false only when the move
                // worked.
                if (_IsActive && !value)
                {
                    _IsActive = !Deactivate();
                    if (!_IsActive)
                    {
                        Report?.AddLine("Deactivate: " + DisplayName);
                    }
                }
                else if (!_IsActive && value)
                {
                    // After a failed Activate the field stays false, and failed changes are never
                    // written to the report.
                    _IsActive = Activate();
                    if (_IsActive)
                    {
                        Report?.AddLine("Activate: " + DisplayName);
                    }
                }
            }
        }

        private bool Activate()
        {
            if (Origin == eStartUpOrigin.Task)
            {
                using (TaskService ts = new TaskService())
                {
                    Task t = ts.GetTask(OriginPath);

                    if (t != null)
                    {
                        t.Enabled = true;
                        return true;
                    }
                }
            }
            else if (Origin == eStartUpOrigin.Registry)
            {
                try
                {
                    // The hive is taken from the full name of the key that now holds the value.
                    // The value is written to that hive's
                    // SOFTWARE\Microsoft\Windows\CurrentVersion\Run path, whichever Run key it was
                    // first read from.
                    RegistryKey k = RegHelper.GetRootKeyFromFullName(OriginRegName);

                    if (k != null)
                    {
                        using RegistryKey startupKey = k.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                        if (startupKey != null)
                        {
                            // The value is written to its new place before it is deleted from the
                            // old one, so a failure between the two steps leaves a copy rather
                            // than losing the value.
                            startupKey.SetValue(OriginRegValueName, OriginRegValue);

                            using RegistryKey rkey = RegHelper.OpenRegistryKeyByFullName(OriginRegName);

                            if (rkey != null)
                            {
                                rkey.DeleteValue(OriginRegValueName, false);
                            }

                            // OriginRegName follows the value, so the next Deactivate finds it and
                            // deletes it there.
                            OriginRegName = startupKey.Name;
                            return true;
                        }
                    }
                }
                catch (Exception x)
                {
                    Logger.Instance.Exception(x, "Startup Activate Registry");
                    return false;
                }
            }
            else
            {
                Directory.CreateDirectory(BackUpPath);
                // Only a file sitting in the backup folder is moved, and it goes to the current
                // user's Startup folder whichever folder it came from; any other file returns
                // false.
                if (OriginPath.ToLower().Contains(BackUpPath))
                {
                    try
                    {
                        File.Move(OriginPath, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(OriginPath)));
                        OriginPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(OriginPath));
                        return true;
                    }
                    catch (Exception x)
                    {
                        Logger.Instance.Exception(x, "Startup Activate File");
                        return false;
                    }
                }
            }

            return false;
        }

        private bool Deactivate()
        {
            if (Origin == eStartUpOrigin.Task)
            {
                using (TaskService ts = new TaskService())
                {
                    // A task that can no longer be found by its path gives false, and the entry
                    // stays active.
                    Task t = ts.GetTask(OriginPath);

                    if (t != null)
                    {
                        t.Enabled = false;
                        return true;
                    }
                }
            }
            else if (Origin == eStartUpOrigin.Registry)
            {
                try
                {
                    RegistryKey k = RegHelper.GetRootKeyFromFullName(OriginRegName);

                    if (k != null)
                    {
                        using RegistryKey startupKey = k.CreateSubKey(BackUpRegistry, true);

                        if (startupKey != null)
                        {
                            // Same copy-then-delete order as Activate, with the backup subkey of
                            // the same hive as the target.
                            startupKey.SetValue(OriginRegValueName, OriginRegValue);

                            using RegistryKey rkey = RegHelper.OpenRegistryKeyByFullName(OriginRegName);

                            if (rkey != null)
                            {
                                rkey.DeleteValue(OriginRegValueName, false);
                            }

                            OriginRegName = startupKey.Name;
                            return true;
                        }
                    }
                }
                catch (Exception x)
                {
                    Logger.Instance.Exception(x, "Startup Deactivate Registry");
                    return false;
                }
            }
            else
            {
                Directory.CreateDirectory(BackUpPath);

                try
                {
                    // File.Move throws when a file of that name already exists in the backup
                    // folder; that, like any other failure, is logged and returns false, so the
                    // entry stays active.
                    File.Move(OriginPath, Path.Combine(BackUpPath, Path.GetFileName(OriginPath)));
                    OriginPath = Path.Combine(BackUpPath, Path.GetFileName(OriginPath));
                    return true;
                }
                catch (Exception x)
                {
                    Logger.Instance.Exception(x, "Startup Deactivate File");
                    return false;
                }
            }

            return false;
        }

        public eStartUpOrigin Origin { get; set; }

        private string _id;

        private string Id
        {
            get
            {
                if (_id == null)
                {
                    // The hashed text is IdBase joined with the manufacturer, else the origin
                    // path, else the product name, e.g. "tool.exe (Tool Suite)_Tool Co".
                    if (!string.IsNullOrEmpty(Manufacturer))
                    {
                        _id = string.Format("{0}_{1}", IdBase, Manufacturer);
                    }
                    else if (!string.IsNullOrEmpty(OriginPath))
                    {
                        _id = string.Format("{0}_{1}", IdBase, OriginPath);
                    }
                    else
                    {
                        _id = string.Format("{0}_{1}", IdBase, ProductName);
                    }

                    // Use input string to calculate MD5 hash
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(_id);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);

                    // Convert the byte array to hexadecimal string
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes
                        // a 32-character key into the category table.
                        sb.Append(hashBytes[i].ToString("x2"));
                    }

                    _id = sb.ToString();
                }

                return _id;
            }
        }

        /// <summary>
        /// Holds the file path for folder entries, the program path for registry entries and the
        /// task path for task entries; Activate and Deactivate update it when a file moves.
        /// </summary>
        public string OriginPath { get; set; }

        private string OriginRegName { get; set; }

        private string OriginRegValueName { get; set; }

        private string OriginRegValue { get; set; }
    }
}
