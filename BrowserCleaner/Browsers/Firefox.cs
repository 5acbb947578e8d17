/*
 * Counts and clears Firefox data for every profile found under the Mozilla Firefox folder in
 * RoamingAppData, plus cache files under the same path in LocalAppData. Database methods search
 * all subfolders for one file name, such as places.sqlite or cookies.sqlite, open each match with
 * System.Data.SQLite and add up a COUNT(*). The matching Solve method runs a DELETE on the same
 * table in every matching file. Nothing checks that the folders exist, so a missing folder makes
 * the enumeration throw DirectoryNotFoundException to the caller. SQLite errors are not caught
 * either, and Solve methods return 0 whatever was removed.
 */
using Microsoft.Win32;
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace BrowserCleaner.Browsers
{
    [ExcludeFromCodeCoverage]
    internal class Firefox : Browser
    {
        /// <summary>
        /// Root searched recursively by all database methods, so each profile's copy of a database
        /// file is included.
        /// </summary>
        private string DatabaseLocation => Path.Combine(RoamingAppData, @"mozilla\firefox");

        public override string DisplayName => "Firefox";

        protected override string ProcessName => "firefox.exe";

        protected override string Id => "Firefox";

        protected override bool IsInstalled
        {
            get
            {
                var result = LocalMachineKeyExists(@"Software\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe");
                // Probably running 64bit Windows, Firefox store Registry entry differently...
                if (result == false)
                {
                    // Consulted only when the first key is absent; either key being present makes
                    // Firefox count as installed.
                    result = LocalMachineKeyExists(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe");
                }

                return result;
            }
        }

        protected override bool SupportsCookies => true;

        protected override bool SupportsDownloadHistory => true;

        protected override bool SupportsFormHistory => true;

        protected override bool SupportsBrowseHistory => true;

        protected override bool SupportsCache => true;

        protected override int GetBrowseHistory()
        {
            var total = 0;
            // Runs once per places.sqlite found, so with two profiles the two counts are added
            // together.
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "places.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // Counts places that no bookmark points to: the subquery collects
                        // moz_bookmarks.fk values equal to the current row's id, and NOT IN drops
                        // those rows. For example, 100 places with 10 bookmarked gives 90.
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM moz_places WHERE id NOT IN (SELECT moz_bookmarks.fk FROM moz_bookmarks WHERE moz_bookmarks.fk==moz_places.id)";
                        // The COUNT(*) arrives as a 64-bit value; Convert.ToInt32 throws
                        // OverflowException above int.MaxValue before it is added to the running
                        // int total.
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return total;
        }

        protected override int GetCache()
        {
            int total = 0;
            // Cache is searched under LocalAppData rather than the roaming root; every folder
            // named cache2 at any depth is found, and all files inside it are counted.
            foreach (var directory in Directory.EnumerateDirectories(Path.Combine(LocalAppData, @"Mozilla\Firefox"), "cache2", SearchOption.AllDirectories))
            {
                total += Directory.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories).Count();
            }

            return total;
        }

        protected override int GetCookies()
        {
            var total = 0;
            // Each cookies.sqlite holds one row per cookie in moz_cookies, and totals from all
            // profiles are summed.
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "cookies.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM moz_cookies";
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return total;
        }

        protected override int GetDownloadHistory()
        {
            var total = 0;
            // Only profiles that have a downloads.sqlite file are included; with none found the
            // loop does not run and the result is 0.
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "downloads.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM moz_downloads";
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return total;
        }

        protected override int GetFormHistory()
        {
            var total = 0;
            // Rows of moz_formhistory in each formhistory.sqlite are summed across profiles in the
            // same way.
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "formhistory.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "SELECT COUNT(*) FROM moz_formhistory";
                        total += Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    }
                }
            }

            return total;
        }

        protected override int SolveBrowseHistory()
        {
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "places.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // Deletes the same rows GetBrowseHistory counts, so bookmarked places
                        // survive while every other stored place is removed.
                        sqliteCommand.CommandText = "DELETE FROM moz_places WHERE id NOT IN (SELECT moz_bookmarks.fk FROM moz_bookmarks WHERE moz_bookmarks.fk==moz_places.id)";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        protected override int SolveCache()
        {
            int total = 0;
            // Same cache2 search as GetCache; files are enumerated lazily while being deleted, and
            // each failed delete, such as a file in use, is ignored.
            foreach (var directory in Directory.EnumerateDirectories(Path.Combine(LocalAppData, @"Mozilla\Firefox"), "cache2", SearchOption.AllDirectories))
            {
                foreach (var file in Directory.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // total is never increased in the loop, so this returns 0.
            return total;
        }

        protected override int SolveCookies()
        {
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "cookies.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        // Removes every cookie row from each profile's database; the database
                        // files themselves remain.
                        sqliteCommand.CommandText = "DELETE FROM moz_cookies";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        protected override int SolveDownloadHistory()
        {
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "downloads.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM moz_downloads";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }

        protected override int SolveFormHistory()
        {
            foreach (var file in Directory.EnumerateFiles(DatabaseLocation, "formhistory.sqlite", SearchOption.AllDirectories))
            {
                using (var sqliteConnection = new SQLiteConnection($"DataSource={file}; Version=3;"))
                {
                    sqliteConnection.Open();
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandTimeout = 1;
                        sqliteCommand.CommandText = "DELETE FROM moz_formhistory";
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }

            return 0;
        }
    }
}
