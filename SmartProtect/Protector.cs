/*
 * Tracks whether the app is locked or unlocked and drives the purchase of the add-on licenses that
 * unlock it. One shared Protector instance holds the current StoreProduct, and its State is
 * computed lazily on first read. When running packaged, State comes from the Microsoft Store
 * license context; otherwise it comes from encrypted registry values. Unlock shows a subscription
 * dialog and buys the chosen SKU in-process or, when an admin purchase is needed without
 * elevation, passes the Store ID to an external MsStoreRunner process through a temp file and
 * watches a shared named mutex. Store prices, a sale discount and a hardware-bound computer ID
 * (loaded in the background at construction) round out the shared state.
 */
using BCrypt.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.Services.Store;
using Windows.System;

using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using Microsoft.Win32;
using static LorvoTia.Core.MessageBox;
using SmartProtect.Controls;
using SmartProtect.Properties;

namespace SmartProtect
{
    public class Protector
    {
        /// <summary>
        /// Represents a product (TuneItUp, CloudManager)
        /// </summary>
        public class StoreProduct
        {
            /// <summary>
            /// Identifies which _storeProducts entry this is; IsProtectProduct compares against it
            /// to choose dialog titles and whether registry licenses apply.
            /// </summary>
            public ProtectProduct Type { get; set; }

            /// <summary>
            /// The MS Store Id
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// The name to display
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// True if the Product must be purchased as administrator
            /// </summary>
            public bool RequiresAdminPurchase { get; set; }

            /// <summary>
            /// The yearly license
            /// </summary>
            public License Year { get; set; }

            /// <summary>
            /// The monthly license
            /// </summary>
            public License Month { get; set; }

            /// <summary>
            /// The lifetime license
            /// </summary>
            public License Lifetime { get; set; }

            /// <summary>
            /// Return all Licenses as IEnumerable
            /// </summary>
            public IEnumerable<License> AllLicenses
            {
                get
                {
                    // Month is optional, so a product without a monthly license yields only Year
                    // and Lifetime, always in Year, Month, Lifetime order; callers that iterate
                    // never see a null Month.
                    return Month == null ? new License[] { Year, Lifetime } : new License[] { Year, Month, Lifetime };
                }
            }

            /// <summary>
            /// Returns a string array with all StoreIds
            /// </summary>
            public string[] GetFilterList()
            {
                // Used as the Store ID filter in LoadPricesFromStore, so only this product's
                // add-ons are queried from the Store.
                return AllLicenses.Select(l => l.StoreId).ToArray();
            }

            /// <summary>
            /// Returns the Licence by type
            /// </summary>
            public License GetLicense(LicenseType type)
            {
                // Month is null for a product without a monthly license, so a defined type can
                // still yield null here, the same as an unmatched value.
                switch (type)
                {
                    case LicenseType.Year:
                        return Year;
                    case LicenseType.Month:
                        return Month;
                    case LicenseType.Lifetime:
                        return Lifetime;
                }
                return null;
            }

            /// <summary>
            /// applies the price from a store context 
            /// </summary>
            public void ApplyPrice(string storeId, StorePrice price)
            {
                // Matching is by prefix: a SKU whose store ID starts with a license's StoreId is
                // priced onto that license. Only the first matching license is updated, because
                // both branches return.
                foreach (License l in this.AllLicenses.Where(l => storeId.StartsWith(l.StoreId)))
                {
                    // The ForceSale command-line switch replaces the Store price of the lifetime
                    // license with a fixed sale price and leaves BasePrice unchanged.
                    if (l.Type == LicenseType.Lifetime && Globals.CommandLineArgs.ForceSale)
                    {
                        l.Price = "9,99 €";
                        l.IsOnSale = true;
                        return;
                    }
                    l.Price = price.FormattedPrice;
                    l.BasePrice = price.FormattedBasePrice;
                    l.IsOnSale = price.IsOnSale;
                    return;
                }
            }

            /// <summary>
            /// applies the price from a store context 
            /// </summary>
            public void ApplyPrice(LicenseType type, StorePrice price)
            {
                // Overload for a known license type; a license the product lacks, such as Month on
                // a product without one, is silently ignored.
                License l = this.GetLicense(type);
                if (l == null) return;

                if (type == LicenseType.Lifetime && Globals.CommandLineArgs.ForceSale)
                {
                    l.Price = "9,99 €";
                    l.IsOnSale = true;
                    return;
                }
                l.Price = price.FormattedPrice;
                l.BasePrice = price.FormattedBasePrice;
                l.IsOnSale = price.IsOnSale;
            }
        }

        /// <summary>
        /// Represents a Product License
        /// </summary>
        public class License
        {
            /// <summary>
            /// MS Store Id of the product license
            /// </summary>
            public string StoreId { get; set; }

            /// <summary>
            /// License Type
            /// </summary>
            public LicenseType Type { get; set; }

            /// <summary>
            /// Formatted Price
            /// </summary>
            public string Price { get; set; }

            /// <summary>
            /// Formatted Base Price
            /// </summary>
            public string BasePrice { get; set; }

            /// <summary>
            /// True if price is lowered in comparison to base price
            /// </summary>
            public bool IsOnSale { get; set; }
        }

        public enum ProtectProduct
        {
            TuneItUp,
            CloudManager
        }

        public enum LicenseType
        {
            Year,
            Month,
            Lifetime
        }

        /// <summary>
        /// Locked is what State holds until a refresh finds an active license.
        /// </summary>
        public enum eProtectState
        {
            Locked,
            Unlocked
        }

        /// <summary>
        /// The instance is created by the static initializer, so first access to the class also
        /// starts the background computer ID load through Init.
        /// </summary>
        public static Protector Instance
        {
            get { return ProtectorInstance; }
        }

        /// <summary>
        /// RequiresAdminPurchase is true here, so MsStore_UnlockInternal routes purchases of this
        /// product through MsStoreRunner whenever the process is not elevated.
        /// </summary>
        public static readonly StoreProduct TuneItUp = new StoreProduct
        {
            Type = ProtectProduct.TuneItUp,
            Id = "TUNEITUP_STORE_ID",
            DisplayName = "Ellemex TuneItUp",
            RequiresAdminPurchase = true,
            Year = new License
            {
                StoreId = "TUNEITUP_YEAR_STORE_ID",
                Type = LicenseType.Year
            },
            Month = new License
            {
                StoreId = "TUNEITUP_MONTH_STORE_ID",
                Type = LicenseType.Month
            },
            Lifetime = new License
            {
                StoreId = "TUNEITUP_LIFETIME_STORE_ID",
                Type = LicenseType.Lifetime
            }
        };

        /// <summary>
        /// Has no Month license, so AllLicenses and GetFilterList yield two entries for this
        /// product.
        /// </summary>
        public static readonly StoreProduct CloudManager = new StoreProduct
        {
            Type = ProtectProduct.CloudManager,
            Id = "CLOUDMANAGER_STORE_ID",
            DisplayName = "Ellemex Cloud Manager",
            RequiresAdminPurchase = false,
            Year = new License
            {
                StoreId = "CLOUDMANAGER_YEAR_STORE_ID",
                Type = LicenseType.Year
            },
            Lifetime = new License
            {
                StoreId = "CLOUDMANAGER_LIFETIME_STORE_ID",
                Type = LicenseType.Lifetime
            }
        };

        /// <summary>
        /// Lookup for SetProduct; an enum value missing here makes SetProduct throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ProtectProduct, StoreProduct> _storeProducts = new Dictionary<ProtectProduct, StoreProduct> {
            { ProtectProduct.TuneItUp, TuneItUp },
            { ProtectProduct.CloudManager, CloudManager }
        };

        /// <summary>
        /// Starts as TuneItUp until SetProduct is called; pricing, purchase IDs and license
        /// matching all act on this product.
        /// </summary>
        private StoreProduct Current { get; set; } = TuneItUp;
        /// <summary>
        /// Purchase target for the non-Store path: a value beginning with "http" is opened as a
        /// URL, anything else is started as a process with ELLEMEX_UnlockCommandlineParams.
        /// ELLEMEX_RefreshState can replace it with a registry value whose name ends with
        /// Purchase_LINK.
        /// </summary>
        private string ELLEMEX_UnlockCommandline = "https://shop.example/redir.php?id=14350";
        private string ELLEMEX_UnlockCommandlineParams = "";

        /// <summary>
        /// Marker file written by the State setter on unlock; the CommonApplicationData path is
        /// used when writing beside the executable fails.
        /// </summary>
        private string _filePathProSignale = Path.Combine(Path.GetDirectoryName(Globals.MainExePath), "ntiupro.conf");
        private string _alternativeFilePathProSignale = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellemex", "TuneItUp", "ntiupro.conf");


        private static Protector ProtectorInstance = new Protector();
        /// <summary>
        /// Named mutex shared with the MsStoreRunner process. ExecutePurchase holds it for a few
        /// seconds after a successful purchase, and LaunchMsStoreRunner polls it to tell a
        /// completed purchase from a canceled one.
        /// </summary>
        private static Mutex mutex = new Mutex(false, "{FE97AB75-9ADF-4F05-95C0-254BCF48D694}");

        /// <summary>
        /// Created on the first Store unlock and reused afterwards; later calls only make it
        /// visible again.
        /// </summary>
        private WindowsStoreSubcriptionCtrl SubcriptionCtrl;
        private Windows.Services.Store.StoreContext context;
        /// <summary>
        /// Per-process flags: once set, PromptUserToRateApp does not prompt again during this run.
        /// </summary>
        private bool _promptedUserToRateApp;
        private bool _rateAppMessageBoxShown; 

        /// <summary>
        /// Private so only the static instance exists; Init only queues the ID load and returns at
        /// once.
        /// </summary>
        private Protector()
        {
            Init();
        }

        /// <summary>
        /// Defines which purchase is activated (TuneItUp or ClaudManager)
        /// </summary>
        /// <param name="product"></param>
        public void SetProduct(ProtectProduct product)
        {
            // Switching products does not reset State, so a state computed for the previous
            // product stays cached until something refreshes it.
            this.Current = _storeProducts[product];
        }

        public bool IsProtectProduct(ProtectProduct product)
        {
            return Current.Type == product;
        }

        /// <summary>
        /// Returns the current active product object
        /// </summary>
        public StoreProduct GetCurrentProduct()
        {
            return Current;
        }

        /// <summary>
        /// Acts only while locked. A packaged app goes through the Store dialog; otherwise the
        /// purchase link is opened. The result is the state read afterwards, so the link path
        /// returns true only if its registry check already found a valid license.
        /// </summary>
        public bool Unlock()
        {
            if (this.State == eProtectState.Locked)
            {
                if (NativeFunctions.IsRunningAsUwp())
                    MsStore_UnlockInternal();
                else
                    ELLEMEX_Unlock();
            }

            return (this.State == eProtectState.Unlocked);
        }

        private bool _promptedUserToUpgrade;
        private Controls.PromptUpgradeCtrl PromptUpgradeCtrl;

        /// <summary>
        /// True if store license is onsale.
        /// </summary>
        public bool IsOnSale { get; private set; }
        /// <summary>
        /// Whole-number percentage rounded up, set together with IsOnSale by
        /// CheckIfOnSaleAndCalculateDiscount.
        /// </summary>
        public float DiscountPercentage { get; private set; }

        /// <summary>
        /// Ensures StoreState subscribes to OfflineLicensesChanged only once, however often it
        /// runs.
        /// </summary>
        private bool ContextLicenseChangedAdded = false;


        #region MS Sotre

        /// <summary>
        /// Called only from RefreshState, either while locked or under ForceFree, and wrapped there
        /// in a catch that only logs.
        /// </summary>
        private void CheckIfOnSaleAndCalculateDiscount()
        {
            // ForceSale skips the Store and reports a fixed 20 percent discount.
            if (Globals.CommandLineArgs.ForceSale)
            {
                DiscountPercentage = 20;
                IsOnSale = true;
                return;
            }

            // Without a Store context nothing is updated, so IsOnSale and DiscountPercentage keep
            // their previous values, which start as false and 0.
            if (NativeFunctions.IsRunningAsUwp() && GetContext() != null)
            {
                LoadPricesFromStore();

                // Each license that is on sale and has two parsable prices overwrites
                // DiscountPercentage, so the last one in Year, Month, Lifetime order wins.
                foreach (var license in Current.AllLicenses)
                {
                    if (license.IsOnSale && !string.IsNullOrEmpty(license.Price) && !string.IsNullOrEmpty(license.BasePrice))
                    {
                        decimal? priceOnSale = ParsePrice(license.Price);
                        decimal? basePrice = ParsePrice(license.BasePrice);

                        if (priceOnSale != null && basePrice != null && basePrice > 0)
                        {
                            // Example: price 7.99 and base 9.99 give 1 - 0.7998 = 0.2002, times
                            // 100 is 20.02, and Ceiling gives 21. A base of zero is excluded above
                            // to avoid dividing by it.
                            float discountValue = 1 - (float)priceOnSale.Value / (float)basePrice.Value;
                            DiscountPercentage = (float)Math.Ceiling(discountValue * 100);
                            IsOnSale = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only digits, commas, periods and minus signs, so currency symbols and spaces drop
        /// out, then parses in the current culture. For example, "9,99 €" becomes "9,99", which is
        /// 9.99 in a culture with a comma decimal separator. Returns null when the remaining text
        /// does not parse.
        /// </summary>
        private decimal? ParsePrice(string formattedPrice)
        {
            if (decimal.TryParse(new string(formattedPrice.Where(c => Char.IsDigit(c) || c == ',' || c == '.' || c == '-').ToArray()), NumberStyles.Currency, CultureInfo.CurrentCulture, out decimal price))
            {
                return price;
            }
            return null;
        }

        /// <summary>
        /// get the current prices from the microsoft storer
        /// </summary>
        private void LoadPricesFromStore()
        {
            // Without a Store context no prices are loaded and the licenses keep whatever Price
            // values they had.
            if (this.GetContext() == null) return;

            // Only durable add-ons are requested, restricted to the current product's license IDs.
            List<string> productKinds = new List<string> { "Durable" };
            var filterList = Current.GetFilterList();

            var task = this.GetContext().GetStoreProductsAsync(productKinds, filterList).AsTask();
            // Blocks the calling thread until the Store responds; all callers in this class run
            // synchronously.
            task.Wait();

            // On a Store error, every license keeps its previous price.
            if (task.Result.ExtendedError != null)
                return;

            foreach (var product in task.Result.Products.Values)
            {
                foreach (var sku in product.Skus)
                {
                    // Each SKU is prefix-matched against the current product's licenses in
                    // ApplyPrice; SKUs that match none are ignored.
                    Current.ApplyPrice(sku.StoreId, sku.Price);
                }
            }
        }

        /// <summary>
        /// Shows the subscription dialog modally, maps the user's choice to a license type, and
        /// buys it directly or through MsStoreRunner. It then re-reads the license state if the app
        /// is still locked.
        /// </summary>
        private void MsStore_UnlockInternal()
        {
            if (SubcriptionCtrl == null)
            {
                // Prices are loaded only on the first call, before the control is created; later
                // calls reuse the control and the prices already applied.
                LoadPricesFromStore();
                SubcriptionCtrl = new WindowsStoreSubcriptionCtrl(WindowsStoreSubcriptionCtrl.eWindowsStoreSubscriptionCtrlMode.LifetimeYear);
            }
            else
            {
                SubcriptionCtrl.Visibility = System.Windows.Visibility.Visible;
            }

            Dialogs.ShowModal(SubcriptionCtrl, IsProtectProduct(ProtectProduct.CloudManager) ? Resources.CM_SubTitle : Resources.SubTitle, 0.8, 0.8, true);

            // A canceled dialog returns before any purchase, leaving State unchanged.
            if (SubcriptionCtrl.SubscriptionState == WindowsStoreSubcriptionCtrl.eSubscriptionState.Canceled) return;

            LicenseType type;
            // Month and Lifetime map directly; any other non-canceled state buys the yearly
            // license.
            switch (SubcriptionCtrl.SubscriptionState)
            {
                case WindowsStoreSubcriptionCtrl.eSubscriptionState.Month:
                    type = LicenseType.Month;
                    break;
                case WindowsStoreSubcriptionCtrl.eSubscriptionState.Lifetime:
                    type = LicenseType.Lifetime;
                    break;
                default:
                    type = LicenseType.Year;
                    break;
            }

            string storeId = Current.GetLicense(type).StoreId;

            // A non-elevated process buying a product that needs admin purchase writes the Store
            // ID to a temp file, where MsStore_UnlockFromExtern reads it back inside the runner.
            if (Current.RequiresAdminPurchase && !NativeFunctions.IsRunningAsAdmin)
            {
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt"), storeId);
                this.LaunchMsStoreRunner();
            }
            else
            {
                this.ExecutePurchase(storeId);
            }

            // A direct purchase does not set State itself. RefreshState re-reads the Store license
            // and subscribes to later license changes.
            if (this.State == eProtectState.Locked)
                this.RefreshState();
        }

        /// <summary>
        /// Called from MsStoreRunner to change the state
        /// </summary>
        public void MsStore_UnlockFromExtern(string storeId = null)
        {
            // An explicit storeId takes precedence. Otherwise the temp file written by
            // MsStore_UnlockInternal is read and deleted so a later run cannot reuse it. With
            // neither, the yearly license is bought.
            if (string.IsNullOrEmpty(storeId))
            {
                // Check Temp first
                string tempFile = Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt");
                if (File.Exists(tempFile))
                {
                    storeId = File.ReadAllText(tempFile).Trim();
                    File.Delete(tempFile);
                }
            }

            if (string.IsNullOrEmpty(storeId))
            {
                storeId = Current.Year.StoreId;
            }

            this.ExecutePurchase(storeId);
        }

        private void LaunchMsStoreRunner()
        {
            // Copies the runner and the assemblies it loads into the temp folder, overwriting
            // older copies. A file that cannot be copied is skipped silently and the launch still
            // goes ahead.
            foreach (string fileName in new string[] { "MsStoreRunner.exe", "MsStoreRunner.dll", "MsStoreRunner.runtimeconfig.json", "SmartProtect.dll", "Core.dll", "Microsoft.Windows.SDK.NET.dll", "WinRT.Runtime.dll", "Newtonsoft.Json.dll", "BCrypt-Net-Next.dll" })
            {
                try
                {
                    var source = Path.Combine(Globals.WorkingDirectory, fileName);
                    var target = Path.Combine(Path.GetTempPath(), fileName);
                    File.Copy(source, target, true);
                }
                catch (Exception) { }
            }

            // Launched through explorer.exe with the runner path as its argument. The returned
            // process is explorer, so the runner itself is then looked up by name.
            if (Process.Start("explorer.exe", @Path.Combine(Path.GetTempPath(), "MsStoreRunner.exe")) != null)
            {
                var processes = Process.GetProcessesByName("MsStoreRunner");
                int counter = 0;
                // Polls once a second for the runner process to appear and gives up after the
                // sixteenth sleep, about 16 seconds. If it never appears, the mutex loop below is
                // skipped.
                while (processes.Length == 0)
                {
                    Thread.Sleep(1000);
                    counter++;
                    if (counter > 15)
                        break;

                    processes = Process.GetProcessesByName("MsStoreRunner");
                }

                // Repeats every half second while the app is locked and the runner is alive.
                // Failing to take the mutex means the runner's ExecutePurchase is holding it after
                // a successful purchase.
                while ((State == eProtectState.Locked) && (processes.Length > 0))
                {
                    if (mutex.WaitOne(TimeSpan.Zero, true))
                    {
                        //Process is still running but mutex is signaled => the store purchase result is : cancel
                        mutex.ReleaseMutex();
                        Thread.Sleep(500);
                        processes = Process.GetProcessesByName("MsStoreRunner");
                    }
                    else //Process is still running and mutex not signaled => the store purchase result is : plan to go back
                    {
                        // Sets Unlocked from the mutex signal alone, which also writes the marker
                        // file, without asking the Store.
                        State = eProtectState.Unlocked;
                        break;
                    }
                }

                // If the runner exits without ever holding the mutex, the real license state is
                // re-read.
                if (this.State == eProtectState.Locked)
                    this.RefreshState();
            }

        }

        /// <summary>
        /// called from MsStoreRunner and the main protector
        /// perform the purchase, and wait until its done.
        /// 
        /// if result is not ok, the store page is opened
        /// </summary>
        /// <param name="storeId"></param>
        private void ExecutePurchase(string storeId)
        {
            // Without a Store context, success stays false and the Store home page is opened
            // instead.
            bool success = false;
            if (this.GetContext() != null)
            {
                var task = this.GetContext().RequestPurchaseAsync(storeId).AsTask();
                // Blocks until the Store purchase UI is closed.
                task.Wait();

                var result = task.Result;
                if (result.ExtendedError != null)
                {
                    Logger.Instance.Error(result.ExtendedError.Message);
                }

                // Only a Succeeded status counts; every other status takes the Store-page branch.
                success = result.Status == Windows.Services.Store.StorePurchaseStatus.Succeeded;
            }

            //Purchase failed or app run with store context raises an exception
            if (!success)
            {
                // The launch task is not waited on, so this returns without knowing whether the
                // Store page opened.
                Windows.System.Launcher.LaunchUriAsync(new Uri("ms-windows-store://home")).AsTask();
            }
            else
            {
                // After success, holds the shared mutex for five seconds so the launching
                // process's polling loop sees it held. If the mutex cannot be taken within three
                // seconds, the method returns without signalling.
                if (mutex.WaitOne(3000, true))
                {
                    Thread.Sleep(5000);
                    mutex.ReleaseMutex();
                }
            }
        }


        #endregion

        #region MS Ellemex
        /// <summary>
        /// Re-reads the registry license first, which may also replace the purchase target with a
        /// registry-supplied link. It then opens that link or starts it as a process only if the
        /// app is still locked.
        /// </summary>
        private void ELLEMEX_Unlock()
        {
            ELLEMEX_RefreshState();

            if (this.State == eProtectState.Locked)
            {
                if (ELLEMEX_UnlockCommandline.StartsWith("http"))
                {
                    Globals.OpenUrl(ELLEMEX_UnlockCommandline);
                    return;
                }

                Process.Start(ELLEMEX_UnlockCommandline, ELLEMEX_UnlockCommandlineParams);
            }
        }

        /// <summary>
        /// Inverse of ELLEMEX_Encrypt: AES with the default mode and padding, and a 256-bit key and
        /// 128-bit IV taken as the ASCII bytes of the first 32 and 16 characters of the literals. A
        /// wrong key or corrupt data throws, and ELLEMEX_RefreshState catches that per value.
        /// </summary>
        private string ELLEMEX_Decrypt(byte[] cipherText)
        {
            string plaintext = null;
            using (Aes encryptor = Aes.Create())
            {
                encryptor.Key = Encoding.ASCII.GetBytes("{KEY00000-0000-0000-0000-000000000000}".Substring(0, 32));
                encryptor.IV = Encoding.ASCII.GetBytes("{IV000000-0000-0000-0000-000000000000}".Substring(0, 16));

                var decryptor = encryptor.CreateDecryptor(encryptor.Key, encryptor.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Encrypts the text with the same key and IV as ELLEMEX_Decrypt, so the two round-trip.
        /// </summary>
        private byte[] ELLEMEX_Encrypt(string plainText)
        {
            byte[] encrypted;

            using (Aes encryptor = Aes.Create())
            {
                encryptor.Key = Encoding.ASCII.GetBytes("{KEY00000-0000-0000-0000-000000000000}".Substring(0, 32));
                encryptor.IV = Encoding.ASCII.GetBytes("{IV000000-0000-0000-0000-000000000000}".Substring(0, 16));

                var encrypt = encryptor.CreateEncryptor(encryptor.Key, encryptor.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encrypt, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swDecrypt = new StreamWriter(csEncrypt))
                        {
                            swDecrypt.Write(plainText);
                        }
                        // Read only after the StreamWriter is disposed, because disposing flushes
                        // the CryptoStream and writes the final padded block; MemoryStream.ToArray
                        // still works after the stream is closed.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Registry licenses apply only to the TuneItUp product; for others, State stays as it was,
        /// which is Locked when reached from the State getter.
        /// </summary>
        private void ELLEMEX_RefreshState()
        {
            if (!IsProtectProduct(ProtectProduct.TuneItUp)) return;

            try
            {
                // Covers both the 32-bit (WOW6432Node) and native registry views, each at two
                // depths. A missing key gives null, which the loop skips.
                RegistryKey[] subKeys = {
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Ellemex\Shared\ProductType"),
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellemex\Shared\ProductType"),
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Ellemex\Shared\ProductType\NTIU_PRO"),
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ellemex\Shared\ProductType\NTIU_PRO")
            };

                foreach (RegistryKey key in subKeys)
                {
                    byte[] bytes = null;
                    if (key != null)
                    {
                        string[] names = key.GetValueNames();
                        foreach (var name in names)
                        {
                            // Only value names starting with NTIU are used: those ending in
                            // Purchase_LINK supply the purchase target, and all others are treated
                            // as encrypted license data.
                            if (name.StartsWith("NTIU"))
                            {
                                if (name.EndsWith("Purchase_LINK"))
                                    ELLEMEX_UnlockCommandline = (string)key.GetValue(name, ELLEMEX_UnlockCommandline);
                                else
                                {
                                    try
                                    {
                                        // A value that is not binary makes the cast throw; the
                                        // error is logged and the next value name is tried.
                                        bytes = (byte[])key.GetValue(name, null);
                                        if (bytes != null)
                                        {
                                            string data = ELLEMEX_Decrypt(bytes);

                                            // Finds the expire_date field by text search rather
                                            // than a JSON parser, then strips braces, quotes and
                                            // backslashes and trims. The remaining text must start
                                            // with a YYYY-MM-DD date, read from positions 0-3, 5-6
                                            // and 8-9; anything after those ten characters is
                                            // ignored.
                                            int expDateStart = data.IndexOf("\"expire_date\":");
                                            if (expDateStart > 0)
                                            {
                                                expDateStart += "\"expire_date\":".Length;
                                                data = data.Substring(expDateStart);
                                                data = data.Replace("}", "");
                                                data = data.Replace("\"", "");
                                                data = data.Replace("\\", "");
                                                data = data.Trim();

                                                DateTime expDate = new DateTime(int.Parse(data.Substring(0, 4)), int.Parse(data.Substring(5, 2)), int.Parse(data.Substring(8, 2)));
                                                // Strictly later than today is required, so a
                                                // license that expires today counts as expired.
                                                if (expDate > DateTime.Today)
                                                {
                                                    State = eProtectState.Unlocked;
                                                    // This break leaves only the value-name loop; the
                                                    // check after it then stops the key loop.
                                                    break;
                                                }
                                                else
                                                    Logger.Instance.Info("Licence Expired: " + expDate.ToString("s") + " < " + DateTime.Today.ToString("s"));
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Instance.Exception(ex, "Userdata error");
                                    }

                                }
                            }
                        }
                    }

                    if (State == eProtectState.Unlocked)
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure outside a single value, such as a registry access error, is logged
                // and leaves State unchanged.
                Logger.Instance.Error("Error RefreshState (LockState)");
                Logger.Instance.Exception(ex, "Protector RefreshState");
            }
        }
        #endregion

        /// <summary>
        /// Created once and cached. InitializeWithWindow binds the Store context to the main window
        /// handle current at the first call, which desktop apps need before Store UI can appear.
        /// </summary>
        public Windows.Services.Store.StoreContext GetContext()
        {
            if (context == null)
            {
                context = Windows.Services.Store.StoreContext.GetDefault();
                IntPtr hwnd = Process.GetCurrentProcess().MainWindowHandle;
                WinRT.Interop.InitializeWithWindow.Initialize(context, hwnd);
            }
            return context;
        }

        /// <summary>
        /// Gets or sets whether rate app message box has been show once before
        /// </summary>
        public bool RateAppMessageBoxShown
        {
            get
            {
                return _rateAppMessageBoxShown;
            }
            set
            {
                _rateAppMessageBoxShown = value;
            }
        }
        /// <summary>
        /// Prompts the user to rate app. This method will launch
        /// </summary>
        /// <returns>true to continue app, false otherwise</returns>
        public bool PromptUserToRateApp()
        {
            // Prompts at most once per run; later calls return true without asking.
            if (_promptedUserToRateApp)
            {
                return true;
            }

            _promptedUserToRateApp = true;

            if (NativeFunctions.IsRunningAsUwp())
            {
                long ticks = 0;
                // The setting holds a tick count before which no prompt is shown; a missing
                // setting defaults to MinValue, so the first run prompts. An unparsable value
                // skips the prompt and returns true.
                if (Int64.TryParse(AppSettings.GetSetting("StoreRatingNotBefore", DateTime.MinValue.Ticks.ToString()), out ticks))
                {
                    if (ticks < DateTime.Now.Ticks)
                    {
                        // The flag is set before the user answers, so it records that the box was
                        // shown, not what the user chose.
                        RateAppMessageBoxShown = true;
                        if (ShowMessageBox.Invoke(Resources.RatingText, Resources.RatingTitle, MessageBoxButton.YesNo, false) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                var task = Launcher.LaunchUriAsync(new Uri(string.Format("ms-windows-store://review/?ProductId={0}", Current.Id))).AsTask();
                                task.Wait();
                                if (task.Result)
                                {
                                    // After the review page opens, the date is pushed to MaxValue
                                    // so the user is never asked again.
                                    AppSettings.SetSetting("StoreRatingNotBefore", DateTime.MaxValue.Ticks.ToString());
                                }
                                else
                                {
                                    Logger.Instance.Error("Error Launch Windows Store Review Page");
                                    // When the review page cannot open, the prompt is postponed 90
                                    // days and the shop URL is opened as a fallback, if one is
                                    // configured.
                                    AppSettings.SetSetting("StoreRatingNotBefore", DateTime.Now.AddDays(90).Ticks.ToString());

                                    string shopUrl = EllemexHelper.GetShopUrl(EllemexHelper.EllemexProduct.EllemexTuneItUp);
                                    if (!string.IsNullOrEmpty(shopUrl))
                                    {
                                        Globals.OpenUrl(shopUrl);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Exception(ex, "Error Launch Windows Store Review Page");
                                AppSettings.SetSetting("StoreRatingNotBefore", DateTime.Now.AddDays(90).Ticks.ToString());

                                string shopUrl = EllemexHelper.GetShopUrl(EllemexHelper.EllemexProduct.EllemexTuneItUp);
                                if (!string.IsNullOrEmpty(shopUrl))
                                {
                                    Globals.OpenUrl(shopUrl);
                                }
                            }
                        }
                        else
                        {
                            // Declining postpones the prompt for seven days, and false tells the
                            // caller the user said no.
                            AppSettings.SetSetting("StoreRatingNotBefore", DateTime.Now.AddDays(7).Ticks.ToString());
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public void PromptToUpgrade()
        {
            // Acts only while locked and at most once per run.
            if (this.State == eProtectState.Locked)
            {
                if (_promptedUserToUpgrade)
                {
                    return;
                }

                _promptedUserToUpgrade = true;

                if (PromptUpgradeCtrl == null)
                {
                    PromptUpgradeCtrl = new Controls.PromptUpgradeCtrl();
                }
                else
                {
                    PromptUpgradeCtrl.Visibility = Visibility.Visible;
                }

                Dialogs.ShowModal(PromptUpgradeCtrl, Resources.PromptUpgradeTitle, 0.8, 0.8, true);


                // GetAll starts the unlock flow, and four other choices open a named tool. Any
                // other state, such as closing the dialog, does nothing.
                if (PromptUpgradeCtrl.State == PromptUpgradeCtrl.ePromptUpgradeState.GetAll)
                {
                    this.Unlock();
                }
                else if (PromptUpgradeCtrl.State == PromptUpgradeCtrl.ePromptUpgradeState.ScanDupl)
                {
                    Dialogs.OpenSmartTool("DuplicateFinderBase");
                }
                else if (PromptUpgradeCtrl.State == PromptUpgradeCtrl.ePromptUpgradeState.ScanMedia)
                {
                    Dialogs.OpenSmartTool("MediaFilesManagerBase");
                }
                else if (PromptUpgradeCtrl.State == PromptUpgradeCtrl.ePromptUpgradeState.UninstallWizard)
                {
                    Dialogs.OpenSmartTool("UninstallWizardBase");
                }
                else if (PromptUpgradeCtrl.State == PromptUpgradeCtrl.ePromptUpgradeState.UpdateSoftware)
                {
                    Dialogs.OpenSmartTool("SoftwareUpdateBase");
                }
            }
        }

        /// <summary>
        /// Calls the change handler directly to read the current license immediately, then
        /// subscribes once so later offline license changes keep State current.
        /// </summary>
        private void StoreState()
        {
            if (this.GetContext() != null)
            {
                Context_OfflineLicensesChanged(this.GetContext(), null);

                if (!ContextLicenseChangedAdded)
                {
                    this.GetContext().OfflineLicensesChanged += Context_OfflineLicensesChanged;
                    ContextLicenseChangedAdded = true;
                }
            }
        }

        /// <summary>
        /// ForceFree pins the state to Locked whatever licenses exist and still computes sale data.
        /// Otherwise a packaged app reads the Store license, and any other app reads the registry.
        /// A failed sale check is logged and does not stop the refresh.
        /// </summary>
        private void RefreshState()
        {
            if (Globals.CommandLineArgs.ForceFree)
            {
                State = eProtectState.Locked;
                try
                {
                    CheckIfOnSaleAndCalculateDiscount();
                }
                catch (Exception ex)
                {
                    // Keine Verbindung zum Store oder ein anderer Fehler => Prompt nicht anzeigen
                    Logger.Instance.Exception(ex, "Error checking for sale");
                }
                return;
            }

            if (NativeFunctions.IsRunningAsUwp())
            {
                StoreState();
                if (this.State == eProtectState.Locked)
                {
                    try
                    {
                        CheckIfOnSaleAndCalculateDiscount();
                    }
                    catch (Exception ex)
                    {
                        // Keine Verbindung zum Store oder ein anderer Fehler => Prompt nicht anzeigen
                        Logger.Instance.Exception(ex, "Error checking for sale");
                    }
                }
            }
            else
            {
                ELLEMEX_RefreshState();
            }
        }

        /// <summary>
        /// Blocks until the app license is fetched. The app license must be active and at least one
        /// active add-on's SKU ID must start with one of the current product's license IDs;
        /// otherwise the state stays Locked.
        /// </summary>
        private void Context_OfflineLicensesChanged(Windows.Services.Store.StoreContext sender, object args)
        {
            var task = sender.GetAppLicenseAsync().AsTask();
            task.Wait();

            // Written through the backing field so resetting to Locked skips the setter's
            // marker-file logic; only Unlocked goes through the setter.
            this._State = eProtectState.Locked;
            var licenseInfo = task.Result;
            if (licenseInfo.IsActive)
            {
                foreach (KeyValuePair<string, Windows.Services.Store.StoreLicense> item in licenseInfo.AddOnLicenses)
                {
                    Windows.Services.Store.StoreLicense addOnLicense = item.Value;
                    if (addOnLicense.IsActive)
                    {
                        if (this.Current.AllLicenses.Any(l => addOnLicense.SkuStoreId.StartsWith(l.StoreId)))
                        {
                            State = eProtectState.Unlocked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null means the state has not been computed yet; the getter computes it on first read.
        /// </summary>
        private eProtectState? _State = null;
        public eProtectState State
        {
            get
            {
                // Locked is stored before refreshing because RefreshState itself reads State; with
                // _State still null, that read would start another refresh and recurse forever.
                if (_State == null)
                {
                    _State = eProtectState.Locked;
                    this.RefreshState();
                }

                return _State.Value;
            }

            // Setting Unlocked writes the marker file only if neither copy exists. If writing
            // beside the executable throws, the CommonApplicationData path is tried, and errors
            // there are swallowed so setting the state never fails.
            private set
            {
                _State = value;

                if (_State == eProtectState.Unlocked)
                {
                    try
                    {
                        // Wird ggf. von Signale genutzt.
                        if (!File.Exists(_filePathProSignale) && !File.Exists(_alternativeFilePathProSignale))
                        {
                            File.WriteAllText(_filePathProSignale, "NTIU");
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (!File.Exists(_alternativeFilePathProSignale))
                            {
                                File.WriteAllText(_alternativeFilePathProSignale, "NTIU");
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Started by Init in the constructor; ComputerId waits on it.
        /// </summary>
        private Task taskInit;

        /// <summary>
        /// Blocks until the background load finishes; an exception thrown there surfaces here as an
        /// AggregateException from Wait.
        /// </summary>
        public string ComputerId
        {
            get
            {
                taskInit.Wait();
                return InternalComputerId;
            }
        }

        private void Init()
        {
            taskInit = Task.Run(LoadComputerId);
        }

        #region Computer ID
        private string InternalComputerId { get; set; }

        /// <summary>
        /// A stored ID is kept if it verifies against either the CPU hash (Id1) or the MAC hash
        /// (Id2), so replacing just one of those keeps the ID. If any of the three settings is
        /// empty, no check is made and a non-empty stored ID is kept. Both hashes are rewritten on
        /// every load, binding the ID to the current hardware.
        /// </summary>
        private void LoadComputerId()
        {
            string value = AppSettings.GetSetting("Id", "");
            string value1 = AppSettings.GetSetting("Id1", "");
            string value2 = AppSettings.GetSetting("Id2", "");

            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2))
            {
                if (!BCrypt.Net.BCrypt.Verify(value + GetMACAddress(), value2) && !BCrypt.Net.BCrypt.Verify(value + GetCPUId(), value1))
                {
                    value = string.Empty;
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                // New ID: a GUID as 32 hex digits without dashes.
                value = Guid.NewGuid().ToString("N");
            }

            AppSettings.SetSetting("Id", value);
            AppSettings.SetSetting("Id1", BCrypt.Net.BCrypt.HashString(value + GetCPUId()));
            AppSettings.SetSetting("Id2", BCrypt.Net.BCrypt.HashString(value + GetMACAddress()));

            this.InternalComputerId = value;
        }

        private string _cpuId;
        /// <summary>
        /// Cached after the first WMI query. With several processor instances, the last one's ID is
        /// used; with none, the result is the empty string.
        /// </summary>
        private string GetCPUId()
        {
            if (_cpuId == null)
            {
                _cpuId = "";
                ManagementClass mc = new ManagementClass("win32_processor");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    _cpuId = mo.Properties["processorID"].Value.ToString();
                }
            }
            return _cpuId;
        }

        private string _macAddress;
        private string GetMACAddress()
        {
            if (_macAddress == null)
            {
                _macAddress = "";
                // Takes the address of the first adapter that is up and not loopback, as hex
                // digits without separators. With no such adapter the result is null, so the query
                // runs again on the next call, and the hash input is then the ID alone.
                _macAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && !(nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            }
            return _macAddress;
        }

        #endregion


        /// <summary>
        /// COM declaration of IInitializeWithWindow with its interface ID, the interface a WinRT
        /// object can be cast to so it can be given an owner window handle.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")] // IID of IInitializeWithWindow
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }
    }
}
