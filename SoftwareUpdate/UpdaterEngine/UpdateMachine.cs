/*
 * Process-wide coordinator for the update search. The first Check starts one winget search. The
 * count it returns is always the number persisted in app settings by the previous completed
 * search, or -1 if none has completed. Products found are kept unless blacklisted for their
 * installed version, and each product/version is posted once to an optional statistics URL.
 * Finishing a search stores the new count and raises OnCheckDone, while blacklisting or a
 * successful upgrade lowers the stored count.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Web;
using LorvoTia.Core.Helpers;

namespace SoftwareUpdate.UpdaterEngine
{
    public class UpdateMachine
    {
        /// <summary>
        /// Ensures only one winget search is ever started per process, however often Check is
        /// called.
        /// </summary>
        private bool _alreadyChecked;

        private static readonly Lazy<UpdateMachine> _instance = new Lazy<UpdateMachine>(() => { return new UpdateMachine(); });
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private UpdateMachine()
        {
            UpdateProducts = new List<UpdateProduct>();
        }


        public static UpdateMachine Instance { get { return _instance.Value; } }

        public List<UpdateProduct> UpdateProducts { get; private set; }
        public bool CheckDone { get; private set; }

        //-------------------------------------------------------------

        public delegate void UpdateMachineCheckDoneEventHandler(object sender);
        public event UpdateMachineCheckDoneEventHandler OnCheckDone;

        /// <summary>
        /// Returns before the search it starts has finished, so the first call yields the old
        /// stored count; the fresh one arrives through OnCheckDone.
        /// </summary>
        public int Check()
        {
            if (!_alreadyChecked)
            {
                _alreadyChecked = true;
                var winget = new UpdaterWinget();
                winget.NewProductFound += WinGet_NewProductFound;
                winget.UpdaterCheckDone += WinGet_UpdaterDone;
                winget.ProductUpdate += WinGet_ProductUpdated;
                winget.Check();
            }
            return int.Parse(AppSettings.GetSetting("SoftwareUpdates", "-1"));
        }

        private void WinGet_UpdaterDone(object sender)
        {
            AppSettings.SetSetting("SoftwareUpdates", ((IUpdater)sender).LastUpdatesFound.ToString());
            CheckDone = true;
            if (OnCheckDone != null)
            {
                OnCheckDone(this);
            }
        }

        void WinGet_ProductUpdated(object sender, IUpdater.IUpdaterEventArgs e)
        {
            DecreaseProductsCount();
        }

        void WinGet_NewProductFound(object sender, IUpdater.IUpdaterEventArgs e)
        {
            if (e.Product != null)
            {
                if (!IsOnBlacklist(e.Product))
                {
                    UpdateProducts.Add(e.Product);
                }
                // base address of the package statistics, e.g. https://host/api/package/ (no key, no post)
                string statisticsUrl = ConfigurationManager.AppSettings["PackageStatisticsURL"];
                // The post runs synchronously on the search thread, bounded by the client's
                // 10-second timeout. Only an exception leaves the product uncounted, so it is
                // retried the next time it is found.
                if (!string.IsNullOrEmpty(statisticsUrl) && !IsOnlineCounted(e.Product))
                {
                    try
                    {
                        _httpClient.PostAsync(statisticsUrl + HttpUtility.UrlEncode(e.Product.Id) + "/increment", null).GetAwaiter().GetResult();
                        SetOnOnlineCounted(e.Product);
                    }
                    catch (Exception exc)
                    {
                        Logger.Instance.Exception(exc, "SoftwareUpdate - OnlineCount", false, false);
                    }
                }
            }
        }

        public void SetOnBlacklist(UpdateProduct product)
        {
            Logger.Instance.Info("SoftwareUpdate - SetOnBlacklist: " + product.Id + " - Version:" + product.DisplayVersionInstalled);
            // The key includes the installed version, so the product shows up again once a
            // different version is installed.
            AppSettings.SetSetting("update.blacklist." + product.Id + "." + product.VersionInstalled, bool.TrueString);
            DecreaseProductsCount();
        }

        public void SetOnOnlineCounted(UpdateProduct product)
        {
            AppSettings.SetSetting("update.online." + product.Id + "." + product.VersionInstalled, bool.TrueString);
        }

        private void DecreaseProductsCount()
        {
            //decrease LorvoTia products ount
            int count = int.Parse(AppSettings.GetSetting("SoftwareUpdates", "-1"));
            // Only a positive count is lowered; -1 (no completed search) and 0 stay as they are.
            if (count > 0)
            {
                count--;
                AppSettings.SetSetting("SoftwareUpdates", count.ToString());
            }
        }

        public bool IsOnBlacklist(UpdateProduct product)
        {
            var result = bool.Parse(AppSettings.GetSetting("update.blacklist." + product.Id + "." + product.VersionInstalled, bool.FalseString));
            if (result)
            {
                Logger.Instance.Info("SoftwareUpdate - IsOnBlacklist: " + product.Id + " - Version:" + product.DisplayVersionInstalled);
            }
            return result;
        }

        public bool IsOnlineCounted(UpdateProduct product)
        {
            return bool.Parse(AppSettings.GetSetting("update.online." + product.Id + "." + product.VersionInstalled, bool.FalseString));
        }
    }
}
//--------------------------------------------------------------------------------
