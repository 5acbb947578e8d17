/*
 * Counts and clears Chrome's stored data for the Default profile: browse history, downloads and
 * search terms from the SQLite file History, autofill entries from Web Data, cookies from the
 * Cookies database, and the files under the Cache folder. Each Get method opens a database with
 * System.Data.SQLite and runs a COUNT(*) on the table that the matching Solve method later empties
 * with DELETE, so a count describes what a solve would clear. Every database method first checks
 * that its file exists and returns 0 when it does not. Other failures, such as a locked or
 * unreadable database, are not caught and reach the caller. Solve methods always return 0, not a
 * number of removed rows.
 */
using Microsoft.Win32;
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace BrowserCleaner.Browsers
{
    /// <summary>
    /// All five categories are supported, but every path is fixed to the Default profile folder
    /// beneath LocalAppData, so other profile folders are neither counted nor cleared.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class Chrome : Browser
    {
        /// <summary>
        /// Folder holding the History, Cookies and Web Data files; Windows path lookup ignores
        /// case, so these lowercase segments reach the same folder that the cache methods spell in
        /// mixed case.
        /// </summary>
        private string DatabaseLocation => Path.Combine(LocalAppData, @"google\chrome\user data\default");

        public override string DisplayName => "Google Chrome";

        protected override string ProcessName => "chrome.exe";

        protected override string Id => "Chrome";

        /// <summary>
        /// Counts as installed when LocalMachineKeyExists reports the App Paths key for chrome.exe;
        /// unlike Firefox, no WOW6432Node key is tried as a second chance.
        /// </summary>
        protected override bool IsInstalled => LocalMachineKeyExists(@"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe");

        protected override bool SupportsCookies => true;

        protected override bool SupportsDownloadHistory => true;

        protected override bool SupportsFormHistory => true;

        protected override bool SupportsBrowseHistory => true;

        protected override bool SupportsCache => true;

        protected override int GetBrowseHistory()
        {
            // Browse history is counted from the urls table only, while SolveBrowseHistory also
            // empties visits, so the number is stored addresses rather than individual visits.
            var databasePath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        // Limits how long the command waits, in seconds, so a database busy in a
                        // running browser makes the call give up after about a second and throw,
                        // rather than block.
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM urls";
                        // ExecuteScalar returns the COUNT(*) as a 64-bit value; Convert.ToInt32
                        // narrows it and would throw OverflowException above int.MaxValue.
                        return Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return 0;
        }

        protected override int GetCache()
        {
            // Counts every file at any depth under the Cache folder, whatever its name or
            // extension, and gives 0 when the folder is absent.
            var cacheFolderPath = Path.Combine(LocalAppData, @"Google\Chrome\User Data\Default\Cache");
            if (Directory.Exists(cacheFolderPath))
            {
                return Directory.EnumerateFiles(cacheFolderPath, "*.*", SearchOption.AllDirectories).Count();
            }

            return 0;
        }

        protected override int GetCookies()
        {
            // Same pattern as the history count but on the separate Cookies database, where one
            // row in cookies is one cookie.
            var databasePath = Path.Combine(DatabaseLocation, "Cookies");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM cookies";
                        return Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return 0;
        }

        protected override int GetDownloadHistory()
        {
            // Download history lives in the same History file as browse history; only downloads is
            // counted, while SolveDownloadHistory also empties downloads_url_chains.
            var databasePath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM downloads";
                        return Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Sums two sources: autofill rows from Web Data and keyword_search_terms rows from
        /// History. For example, 12 autofill entries and 3 search terms give 15; if Web Data is
        /// missing the result is just the 3 from History, and 0 when both files are missing.
        /// </summary>
        protected override int GetFormHistory()
        {
            int total = 0;
            var webDataPath = Path.Combine(DatabaseLocation, "Web Data");
            if (File.Exists(webDataPath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={webDataPath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM autofill";
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            var historyPath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(historyPath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={historyPath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM keyword_search_terms";
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return total;
        }

        protected override int SolveBrowseHistory()
        {
            var databasePath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // urls is emptied before visits on one open connection; each DELETE runs
                        // as its own statement, so if the second throws, the first stays applied.
                        sqliteCommand.CommandText = "DELETE FROM urls";
                        sqliteCommand.ExecuteNonQuery();

                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM visits";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        protected override int SolveCache()
        {
            var cacheFolderPath = Path.Combine(LocalAppData, @"Google\Chrome\User Data\Default\Cache");
            if (Directory.Exists(cacheFolderPath))
            {
                // ToList takes a snapshot of every path before anything is deleted, so the
                // deletions do not change the set being walked.
                foreach (var file in Directory.EnumerateFiles(cacheFolderPath, "*.*", SearchOption.AllDirectories).ToList())
                {
                    // Each file is deleted inside its own try, so a locked or in-use file is
                    // skipped and the rest are still removed; no failure is reported.
                    try
                    {
                        // Skips paths that disappeared between taking the snapshot and reaching
                        // them in the loop.
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return 0;
        }

        protected override int SolveCookies()
        {
            var databasePath = Path.Combine(DatabaseLocation, "Cookies");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // Removes all cookie rows at once; the Cookies file itself stays in place.
                        sqliteCommand.CommandText = "DELETE FROM cookies";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        protected override int SolveDownloadHistory()
        {
            var databasePath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(databasePath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={databasePath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // Clears the download list and then its URL chain rows in the same History
                        // file, leaving both tables empty.
                        sqliteCommand.CommandText = "DELETE FROM downloads";
                        sqliteCommand.ExecuteNonQuery();

                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM downloads_url_chains";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Mirrors GetFormHistory, emptying autofill in Web Data and keyword_search_terms in
        /// History, each only when its file exists; total keeps its starting value, so the result
        /// is 0 in every case.
        /// </summary>
        protected override int SolveFormHistory()
        {
            int total = 0;
            var webDataPath = Path.Combine(DatabaseLocation, "Web Data");
            if (File.Exists(webDataPath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={webDataPath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM autofill";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            var historyPath = Path.Combine(DatabaseLocation, "History");
            if (File.Exists(historyPath))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={historyPath}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM keyword_search_terms";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return total;
        }
    }
}
