/*
 * Reads fixed options from the application configuration through ConfigurationManager, and keeps
 * user settings as a JSON string-to-string dictionary in a file inside the per-user data folder.
 * That folder is the first existing special folder plus a subfolder named by PatchID, so PatchID
 * decides where the settings file and the log live. GetSetting and SetSetting load the dictionary
 * lazily under one lock, and every SetSetting rewrites the whole file. DirectDelete reads a
 * recycle-bin policy from the registry once and caches it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace LorvoTia.Core.Helpers
{
    public static class AppSettings
    {
        /// <summary>
        /// Null until the first GetSetting or SetSetting. After loading it stays in memory, so
        /// later edits to the file by another process are not seen.
        /// </summary>
        static Dictionary<string, string> customSettings = null;
        static readonly string customSettingsFileName = "settings.sgd";

        static public Boolean CheckForUpdate
        {
            get
            {
                // Boolean.Parse throws if the key is missing or is not true or false, so the
                // configuration must define it. An empty UpdateURL makes the result false even
                // when the flag is set.
                return Boolean.Parse(ConfigurationManager.AppSettings["CheckForUpdate"]) && !String.IsNullOrEmpty(UpdateURL);
            }
        }

        static public Boolean UseDetailedLogging
        {
            get
            {
                string Setting = ConfigurationManager.AppSettings["UseDetailedLogging"];
                // A missing or empty value means off; any other text must parse as a boolean or
                // the getter throws.
                if (String.IsNullOrEmpty(Setting)) return false;
                return Boolean.Parse(Setting);
            }
        }
        static public string PatchID
        {
            get
            {
                try
                {
                    string Patch = ConfigurationManager.AppSettings["PatchID"];
                    if (String.IsNullOrEmpty(Patch)) return "TuneItUp";
                    return Patch;
                }
                catch (Exception)
                {
                    return "TuneItUp";
                }
            }
        }

        static public String UpdateURL
        {
            get
            {
                return ConfigurationManager.AppSettings["UpdateURL"];
            }
        }

        static public String AppDataPath
        {
            get
            {
                String AppDataPath;
                AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Takes the first of the roaming, local and machine-wide data folders that exists;
                // the last one is used without checking.
                if (!Directory.Exists(AppDataPath))
                {
                    AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (!Directory.Exists(AppDataPath))
                    {
                        AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    }
                }
                // The trailing backslash lets callers append a file name by plain concatenation,
                // as the settings code does. The folder is created on demand at every access.
                string DataPath = Path.Combine(AppDataPath, "Ellemex", AppSettings.PatchID) + "\\";
                if (!Directory.Exists(DataPath))
                {
                    Directory.CreateDirectory(DataPath);
                }
                return DataPath;
            }
        }


        static public string LogFilePath
        {
            get
            {
                return Path.Combine(AppDataPath, "logfile.log");
            }

        }
        static public double ScalingFactor
        {
            get
            {
                // The fixed culture makes "1.25" parse as 1.25 even under a locale whose decimal
                // separator is a comma. A missing key makes Double.Parse throw.
                var cultureInfo = new CultureInfo("en");
                return Double.Parse(ConfigurationManager.AppSettings["ScalingFactor"], cultureInfo);
            }
        }


        /// <summary>
        /// Runs its body only while customSettings is null, and callers hold _lockObject. A missing
        /// file gives an empty dictionary, a file holding JSON null is deleted, and any read or
        /// parse error is logged. Each of these cases leaves an empty dictionary, so customSettings
        /// is never null afterwards, and the next SetSetting overwrites an unreadable file with
        /// only the new keys.
        /// </summary>
        private static void InitCustomSettings()
        {
            if (customSettings == null)
            {
                customSettings = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(AppDataPath + customSettingsFileName))
                    {
                        customSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(AppDataPath + customSettingsFileName));
                        if (customSettings == null)
                        {
                            customSettings = new Dictionary<string, string>();
                            File.Delete(AppDataPath + customSettingsFileName);
                        }
                    }
                }
                catch (Exception Exc)
                {
                    Logger.Instance.Error("Error loading AppDataPath + customSettingsFileName" );
                    customSettings = new Dictionary<string, string>();
                }
            }
        }
        /// <summary>
        /// Returns DefaultValue when the name is absent or anything throws, including a null Name.
        /// A stored null value is returned as null.
        /// </summary>
        static public string GetSetting(string Name, string DefaultValue = "")
        {
            try
            {
                lock (_lockObject)
                {
                    InitCustomSettings();
                    if (customSettings == null)
                    {
                        return DefaultValue;
                    }
                    else if (!customSettings.ContainsKey(Name))
                    {
                        return DefaultValue;
                    }
                    return customSettings[Name];
                }
            }
            catch (Exception Exc)
            {
                Logger.Instance.Exception(Exc, "GetSetting");
                return DefaultValue;
            }
        }
        /// <summary>
        /// Guards the lazy load and every read and write of customSettings, including the file
        /// write in SetSetting.
        /// </summary>
        static private object _lockObject = new object();
        /// <summary>
        /// Updates the dictionary first, then writes all of it back as JSON. If the write fails,
        /// the error is logged and the value stays changed in memory only. A null or empty Name is
        /// logged and nothing is stored.
        /// </summary>
        static public void SetSetting(string Name, string Value)
        {
            try
            {
                lock (_lockObject)
                {
                    InitCustomSettings();
                    if ((customSettings != null) && (!String.IsNullOrEmpty(Name)))
                    {
                        if (!customSettings.ContainsKey(Name))
                        {
                            customSettings.Add(Name, Value);
                        }
                        else
                        {
                            customSettings[Name] = Value;
                        }
                        File.WriteAllText(AppDataPath + customSettingsFileName, JsonConvert.SerializeObject(customSettings));
                    }
                    else
                    {
                        Logger.Instance.Error("Error Set Setting Name:" + Name + ", Value: "+Value);
                    }
                }
            }
            catch (Exception Exc)
            {
                Logger.Instance.Exception(Exc, "Error AppSettings.SetSetting", false, true);
            }
        }

        static private Boolean? _directDelete = null;
        static public Boolean DirectDelete
        {
            get
            {
                if (!_directDelete.HasValue)
                {
                    _directDelete = false;
                    try
                    {
                        // NoRecycleFiles equal to 1 means deletions skip the recycle bin. A
                        // missing key, another value or a read error gives false, and the cached
                        // result ignores policy changes during the run.
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer");
                        if (key != null)
                        {
                            _directDelete = ((int)key.GetValue("NoRecycleFiles", 0) == 1);
                            key.Close();
                        }
                    }
                    catch (Exception)
                    {
                        _directDelete = false;
                    }
                }
                if (!_directDelete.HasValue)
                {
                    return false;
                }
                return _directDelete.Value;
            }
        }


    }
}
