/*
 * Starts an installed product or, if it is not found, opens its shop page. The exe name table
 * names the App Paths registry key, and the key's default value must point to an existing file.
 * Otherwise the URL from the table, or the general shop URL, goes to Globals.OpenUrl.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace LorvoTia.Core.Helpers
{
    public class EllemexHelper
    {
        public enum EllemexProduct
        {
            BackItUp,
            EllemexTuneItUp,
            SmartTool
        }

        private static readonly Dictionary<EllemexProduct, string> ProductUrls = new Dictionary<EllemexProduct, string>
        {
            { EllemexProduct.BackItUp, "https://shop.example/backitup" },
            { EllemexProduct.EllemexTuneItUp, "https://shop.example/tuneitup" },
            { EllemexProduct.SmartTool, "https://shop.example/smarttool" }
        };
        private static readonly Dictionary<EllemexProduct, string> ExeNames = new Dictionary<EllemexProduct, string>
        {
            { EllemexProduct.BackItUp, "BackItUp.exe" },
            { EllemexProduct.EllemexTuneItUp, "TuneItUp.exe" },
            { EllemexProduct.SmartTool, "SmartTool.exe" }
        };

        public static string GetShopUrl(EllemexProduct ellemexProduct)
        {
            // Every enum member has an entry, so the general URL is only reached for values
            // outside the enum, such as cast integers.
            if (ProductUrls.ContainsKey(ellemexProduct))
            {
                return ProductUrls[ellemexProduct];
            }
            return @"https://shop.example/";
        }

        /// <summary>
        /// path of the installed product's exe from its "App Paths" entry, or empty
        /// </summary>
        private static string GetInstalledExe(EllemexProduct ellemexProduct)
        {
            // Only HKEY_LOCAL_MACHINE is searched. The ExeNames indexer throws for a value that
            // has no entry.
            using var oRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + ExeNames[ellemexProduct]);
            // The empty name reads the key's default value. A missing key leaves oRegKey null, and
            // then sExe is null too.
            string sExe = (string)oRegKey?.GetValue("");
            if (!string.IsNullOrEmpty(sExe) && File.Exists(sExe))
            {
                return sExe;
            }
            return string.Empty;
        }

        public static void OpenProductOrShowUrl(EllemexProduct ellemexProduct)
        {
            string sExe = GetInstalledExe(ellemexProduct);
            if (!string.IsNullOrEmpty(sExe))
            {
                // With UseShellExecute the shell starts the file, as opening it from Explorer
                // would.
                Process.Start(new ProcessStartInfo(sExe) { UseShellExecute = true });
            }
            else
            {
                Globals.OpenUrl(GetShopUrl(ellemexProduct));
            }
        }
    }
}
