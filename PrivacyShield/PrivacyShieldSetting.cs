/*
 * Represents one privacy setting as a list item. Each item is either a registry value described by
 * an entry from an encrypted JSON file, or a single product entry whose state is whether that
 * product is installed. The entries are loaded once into a static list, sorted with required
 * entries first, and the first optional entry is marked to carry a separator. Settings() builds
 * new items from that list on each enumeration and places the product item according to the
 * protector state. Reading IsGood queries the registry; setting it writes or resets the value and
 * logs the action to the report.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrivacyShield.Interfaces;
using SmartProtect;
using System;
using System.Collections.Generic;
using System.Linq;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;

namespace PrivacyShield
{
    class PrivacyShieldSetting : IDetailCtrlItem
    {
        #region BaseDbEntry

        /// <summary>
        /// Property names map to the keys of each record in the JSON file.
        /// </summary>
        private class DbEntry
        {
            [JsonConverter(typeof(StringEnumConverter))]
            public enum eIfNotExisting
            {
                Good,
                Bad
            };

            public string id { get; set; }
            public string regkeyname { get; set; }
            public string valuename { get; set; }
            public string value { get; set; }
            public string badvalue { get; set; }
            /// <summary>
            /// Only "string" and "dword" are acted on; any other type makes reads fall through to
            /// ifNotExistent and makes writes do nothing.
            /// </summary>
            public string valuetype { get; set; }
            /// <summary>
            /// Only "HKCU" or "HKLM" makes an optimizing write create the key in that hive when it
            /// is missing.
            /// </summary>
            public string rootkey { get; set; }
            public bool optional { get; set; }
            public bool separator { get; set; }
            public eIfNotExisting ifNotExistent { get; set; }
        }

        #endregion BaseDbEntry

        #region Private Fields

        private Report Report = Report.GetReport(Properties.Resources.SmartCheckName);

        #endregion Private Fields

        #region DbEntries

        /// <summary>
        /// Loaded lazily by InitDbEntries and then shared by every item for the rest of the
        /// process.
        /// </summary>
        private static List<DbEntry> dbEntries;

        internal static string DbFile = Globals.AbsoluteResourcesDirectory + "privacyshield";

        private static void InitDbEntries()
        {
            if (dbEntries == null)
            {
                dbEntries = new List<DbEntry>();
                // A null deserialization result becomes an empty list, so enumeration still works
                // when there are no entries.
                dbEntries = JsonConvert.DeserializeObject<List<DbEntry>>(Crypt.LoadCryptFile(DbFile)) ?? new List<DbEntry>();
                // OrderBy is stable, so required entries come first and optional ones after, each
                // group keeping its file order.
                dbEntries = dbEntries.OrderBy(m => m.optional).ToList();
                // Only the first optional entry gets separator set, marking where the optional
                // group starts; with no optional entries, none is marked.
                foreach (DbEntry ent in dbEntries)
                {
                    if (ent.optional)
                    {
                        ent.separator = true;  // zusätzlicher Header für die optionalen Optimierungen
                        break;
                    }
                }
            }
        }

        public static int SettingCount()
        {
            InitDbEntries();
            // Counts by enumerating Settings, so the result includes the product item and builds
            // instances that are then thrown away.
            return Settings().Count();
        }

        public static IEnumerable<PrivacyShieldSetting> Settings()
        {
            InitDbEntries();
            // When Unlocked, the product item is placed at the top, among the required entries.
            if (Protector.Instance.State == Protector.eProtectState.Unlocked)
            {
                yield return new PrivacyShieldSetting(QuatetecHelper.QuatetecProduct.SOS);
            }
            foreach (DbEntry ent in dbEntries)
            {
                yield return new PrivacyShieldSetting(ent);
                // When Locked, the product item follows the first optional entry, where its
                // IsOptional is true; if there are no optional entries, it is left out in that
                // state.
                if (ent.separator && Protector.Instance.State == Protector.eProtectState.Locked)
                {
                    yield return new PrivacyShieldSetting(QuatetecHelper.QuatetecProduct.SOS);
                }
            }
        }

        #endregion DbEntries

        #region IDetailCtrlItem

        #region Private Fields

        /// <summary>
        /// Null for the product item; each IDetailCtrlItem member checks _quatetecProduct first, so
        /// this is not read in that case.
        /// </summary>
        private DbEntry _DbEntry { get; set; }
        /// <summary>
        /// Compared with QuatetecProduct.Null to tell the two kinds of item apart; registry items
        /// never assign it.
        /// </summary>
        private QuatetecHelper.QuatetecProduct _quatetecProduct { get; set; }

        #endregion Private Fields

        private PrivacyShieldSetting() { }

        private PrivacyShieldSetting(DbEntry dbEntry)
        {
            _DbEntry = dbEntry;
        }

        private PrivacyShieldSetting(QuatetecHelper.QuatetecProduct quatetecProduct)
        {
            _DbEntry = null;
            _quatetecProduct = quatetecProduct;
        }

        public string DisplayName
        {
            get
            {
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return QuatetecHelper.GetDisplayName(_quatetecProduct);
                // The resource key is the entry id plus ".Name"; an id without a translation is
                // shown as it is.
                string res = Properties.Resources.ResourceManager.GetString(_DbEntry.id + ".Name");
                if (string.IsNullOrEmpty(res))
                {
                    res = _DbEntry.id;
                }
                return res;
            }
        }

        public string Description
        {
            get
            {
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return QuatetecHelper.GetDisplayName(_quatetecProduct);
                return Properties.Resources.ResourceManager.GetString(_DbEntry.id + ".Description");
            }
        }

        public bool ShowSeparator
        {
            get
            {
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return false;
                // True only on the first optional entry, as set in InitDbEntries.
                return _DbEntry.separator;
            }
        }

        public bool IsOptional
        {
            get
            {
                // The product item counts as optional only while Locked, which matches its place
                // in the optional group.
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return Protector.Instance.State == Protector.eProtectState.Locked;
                return _DbEntry.optional;
            }
        }

        public bool IsAutomaticlySolvable
        {
            get
            {
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return false;
                // Required registry entries can be fixed automatically; optional ones and the
                // product item are left to the user.
                return !IsOptional;
            }
        }

        public bool IsGood
        {
            get
            {
                if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null) return QuatetecHelper.IsInstalled(_quatetecProduct);
                // HKLM is read before HKCU, so IsGoodValue lets a value in HKLM take precedence
                // over one in HKCU.
                RegistryKey[] keys =
                    {
                        Registry.LocalMachine.OpenSubKey(_DbEntry.regkeyname),
                        Registry.CurrentUser.OpenSubKey(_DbEntry.regkeyname)
                    };
                object[] values = keys.Select(key => key?.GetValue(_DbEntry.valuename)).ToArray();
                foreach (RegistryKey key in keys) key?.Dispose();
                return IsGoodValue(values);
            }
            set
            {
                if (value)
                {
                    Report.AddLine("Optimize " + DisplayName);
                    if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null)
                    {
                        QuatetecHelper.OpenProductOrShowUrl(_quatetecProduct);
                        return;
                    }
                    // Existing keys in both hives are opened for writing; a hive without the key
                    // yields null and is skipped below.
                    RegistryKey[] keys =
                    {
                        Registry.CurrentUser.OpenSubKey(_DbEntry.regkeyname, true),
                        Registry.LocalMachine.OpenSubKey(_DbEntry.regkeyname, true)
                    };
                    // The hive named in rootkey is reopened with CreateSubKey so the path is
                    // created there if needed; the other hive is written only when it already has
                    // the key.
                    if (_DbEntry.rootkey == "HKCU")
                    {
                        foreach (RegistryKey key in keys) key?.Dispose(); // replaced below
                        keys = new RegistryKey[]
                        {
                            Registry.CurrentUser.CreateSubKey(_DbEntry.regkeyname, writable:true),  // CreateSubKey erzeugt auch die Struktur falls sie noch nicht existiert
                            Registry.LocalMachine.OpenSubKey(_DbEntry.regkeyname, true)
                        };
                    }
                    else if (_DbEntry.rootkey == "HKLM")
                    {
                        foreach (RegistryKey key in keys) key?.Dispose(); // replaced below
                        keys = new RegistryKey[]
                        {
                            Registry.CurrentUser.OpenSubKey(_DbEntry.regkeyname, true),
                            Registry.LocalMachine.CreateSubKey(_DbEntry.regkeyname, writable:true)
                        };
                    }

                    // Each hive is written on its own; a failure such as denied access or an
                    // unparsable dword is swallowed, and the other hive is still tried.
                    foreach (RegistryKey key in keys)
                    {
                        if (key != null)
                        {
                            try
                            {
                                if (_DbEntry.valuetype == "string")
                                {
                                    key.SetValue(_DbEntry.valuename, _DbEntry.value);
                                }
                                else if (_DbEntry.valuetype == "dword")
                                {
                                    key.SetValue(_DbEntry.valuename, int.Parse(_DbEntry.value));
                                }
                            }
                            catch (Exception) { }
                            key.Dispose();
                        }
                    }
                }
                else
                {
                    // A reset never creates keys; only hives that already contain the key are
                    // changed.
                    Report.AddLine("Reset " + DisplayName);
                    if (_quatetecProduct != QuatetecHelper.QuatetecProduct.Null)
                    {
                        QuatetecHelper.OpenProductOrShowUrl(_quatetecProduct);
                        return;
                    }
                    RegistryKey[] keys =
                    {
                        Registry.CurrentUser.OpenSubKey(_DbEntry.regkeyname, true),
                        Registry.LocalMachine.OpenSubKey(_DbEntry.regkeyname, true)
                    };
                    foreach (RegistryKey key in keys)
                    {
                        if (key != null)
                        {
                            try
                            {
                                // An empty badvalue means the reset removes the value, so a later
                                // read falls back to the other hive or to ifNotExistent.
                                if (string.IsNullOrEmpty(_DbEntry.badvalue)) key.DeleteValue(_DbEntry.valuename);
                                else if (_DbEntry.valuetype == "string")
                                {
                                    key.SetValue(_DbEntry.valuename, _DbEntry.badvalue);
                                }
                                else if (_DbEntry.valuetype == "dword")
                                {
                                    key.SetValue(_DbEntry.valuename, int.Parse(_DbEntry.badvalue));
                                }
                            }
                            catch (Exception) { }
                            key.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// compares the values read from HKLM and HKCU (null: not there) with the wanted value
        /// </summary>
        internal bool IsGoodValue(params object[] values)
        {
            // The first value that can decide wins: null is skipped, an empty string is skipped,
            // and a non-empty string is compared with value ignoring case. For example, values
            // {null, "Deny"} with value "deny" return true from the HKCU entry.
            foreach(object value in values){
                if (value != null)
                {
                    if (_DbEntry.valuetype == "string")
                    {
                        string val = (string)value;
                        if (!string.IsNullOrEmpty(val)) return val.Equals(_DbEntry.value, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (_DbEntry.valuetype == "dword")
                    {
                        // A dword decides at once even when it differs, so any non-null HKLM dword
                        // hides the HKCU value.
                        int val = (int)value;
                        return int.Parse(_DbEntry.value) == val;
                    }
                }
            }
            // Reached when no hive holds a usable value, or when valuetype is neither string nor
            // dword.
            return _DbEntry.ifNotExistent == DbEntry.eIfNotExisting.Good;
        }

        #endregion IDetailCtrlItem
    }
}
