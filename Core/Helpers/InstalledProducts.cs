using System;
using System.Collections.Generic;
using System.IO;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// Installed products as the uninstaller finds them (reg key, install location, display name);
    /// lets another tool queue one of them for uninstallation.
    /// </summary>
    public static class InstalledProducts
    {
        private class Product
        {
            public string RegKey;
            public string InstallLocation;
            public string DisplayName;
        }

        private static readonly List<Product> _products = new List<Product>();
        private static readonly object _lockObject = new object();
        private static string _queuedRegKey = null;

        public static void AddProduct(string regKey, string installLocation, string displayName)
        {
            lock (_lockObject)
            {
                _products.RemoveAll(p => p.RegKey == regKey);
                _products.Add(new Product { RegKey = regKey, InstallLocation = Normalize(installLocation), DisplayName = displayName });
            }
        }

        /// <summary>
        /// display name of the product installed at dir (or above it), or ""
        /// </summary>
        public static string GetProductForPath(string dir)
        {
            Product product = Find(dir);
            return product == null ? "" : product.DisplayName;
        }

        /// <summary>
        /// remembers the reg key of the product installed at dir, for the uninstaller to pick up
        /// </summary>
        public static void QueueUninstall(string dir)
        {
            Product product = Find(dir);
            lock (_lockObject)
            {
                _queuedRegKey = product?.RegKey;
            }
        }

        /// <summary>
        /// the queued reg key (once), or null
        /// </summary>
        public static string GetQueuedProduct()
        {
            lock (_lockObject)
            {
                string queued = _queuedRegKey;
                _queuedRegKey = null;
                return queued;
            }
        }

        private static Product Find(string dir)
        {
            string path = Normalize(dir);
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }
            lock (_lockObject)
            {
                Product best = null;
                foreach (Product p in _products)
                {
                    if (!String.IsNullOrEmpty(p.InstallLocation) && (path == p.InstallLocation || path.StartsWith(p.InstallLocation + Path.DirectorySeparatorChar))
                        && (best == null || p.InstallLocation.Length > best.InstallLocation.Length))
                    {
                        best = p;
                    }
                }
                return best;
            }
        }

        private static string Normalize(string dir)
        {
            if (String.IsNullOrEmpty(dir))
            {
                return "";
            }
            return dir.Trim().Trim('"').TrimEnd('\\', '/').ToLowerInvariant();
        }
    }
}
