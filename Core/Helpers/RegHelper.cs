/*
 * Maps registry paths written with a full hive name, such as HKEY_CURRENT_USER\Software\X, onto
 * the matching Registry root and works on the remainder: it opens it writable, returns the root
 * itself, or deletes the whole subtree. Only four hives are recognised; any other prefix yields
 * null or does nothing.
 */
using Microsoft.Win32;

namespace LorvoTia.Core.Helpers
{
    public class RegHelper
    {
        #region RegKey Section

        /// <summary>
        /// The hive check is case-insensitive, and the prefix plus one separator character is cut
        /// off, so HKEY_CURRENT_USER\Software\X opens Software\X on Registry.CurrentUser. A name
        /// ending right after the hive has nothing left to cut, and Substring throws.
        /// </summary>
        public static RegistryKey OpenRegistryKeyByFullName(string keyName)
        {
            if (keyName.ToUpper().StartsWith("HKEY_LOCAL_MACHINE"))
            {
                return Registry.LocalMachine.OpenSubKey(keyName.Substring("HKEY_LOCAL_MACHINE\\".Length), true);
            }
            if (keyName.ToUpper().StartsWith("HKEY_CURRENT_USER"))
            {
                return Registry.CurrentUser.OpenSubKey(keyName.Substring("HKEY_CURRENT_USER\\".Length), true);
            }
            if (keyName.ToUpper().StartsWith("HKEY_CLASSES_ROOT"))
            {
                return Registry.ClassesRoot.OpenSubKey(keyName.Substring("HKEY_CLASSES_ROOT\\".Length), true);
            }
            if (keyName.ToUpper().StartsWith("HKEY_CURRENT_CONFIG"))
            {
                return Registry.CurrentConfig.OpenSubKey(keyName.Substring("HKEY_CURRENT_CONFIG\\".Length), true);
            }
            return null;
        }

        /// <summary>
        /// Only the prefix is checked, so HKEY_LOCAL_MACHINE alone or with any tail maps to
        /// Registry.LocalMachine.
        /// </summary>
        public static RegistryKey GetRootKeyFromFullName(string keyName)
        {
            if (keyName.ToUpper().StartsWith("HKEY_LOCAL_MACHINE"))
            {
                return Registry.LocalMachine;
            }
            if (keyName.ToUpper().StartsWith("HKEY_CURRENT_USER"))
            {
                return Registry.CurrentUser;
            }
            if (keyName.ToUpper().StartsWith("HKEY_CLASSES_ROOT"))
            {
                return Registry.ClassesRoot;
            }
            else if (keyName.ToUpper().StartsWith("HKEY_CURRENT_CONFIG"))
            {
                return Registry.CurrentConfig;
            }
            return null;
        }

        /// <summary>
        /// DeleteSubKeyTree removes the key with all its subkeys and values and throws when the key
        /// is absent; an unrecognised hive leaves the registry untouched.
        /// </summary>
        public static void DeleteRegistryKeyByFullName(string keyName)
        {
            if (keyName.ToUpper().StartsWith("HKEY_LOCAL_MACHINE"))
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName.Substring("HKEY_LOCAL_MACHINE".Length + 1));
                return;
            }
            if (keyName.ToUpper().StartsWith("HKEY_CURRENT_USER"))
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName.Substring("HKEY_CURRENT_USER".Length + 1));
                return;
            }
            if (keyName.ToUpper().StartsWith("HKEY_CLASSES_ROOT"))
            {
                string subKey = keyName.Substring("HKEY_CLASSES_ROOT".Length + 1);
                Registry.ClassesRoot.DeleteSubKeyTree(subKey);
                return;
            }
            if (keyName.ToUpper().StartsWith("HKEY_CURRENT_CONFIG"))
            {
                Registry.CurrentConfig.DeleteSubKeyTree(keyName.Substring("HKEY_CURRENT_CONFIG".Length + 1));
            }
        }

        #endregion RegKey Section
    }
}
