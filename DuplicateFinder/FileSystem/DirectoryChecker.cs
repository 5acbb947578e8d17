/*
 * Decides whether a folder may be used by comparing its lowercased path, ending in a separator,
 * against fixed lists of system and per-user folder prefixes. IsDirectoryAllowed first resolves a
 * reparse point to its final target and normalizes the result with MakeValidPath. It then rejects
 * paths under any system folder. Inside the profiles root but outside Public, it also rejects
 * other users' profiles and the current user's app-data folders. Every list entry ends with the
 * separator, so a prefix match only hits whole folder names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;
using CleanKeeper.Helpers;
namespace DuplicateFinder.FileSystem
{


    public static class DirectoryChecker
    {
        private static char _separatorChar = Path.DirectorySeparatorChar;
        /// <summary>
        /// Built once, when the class is first used. Because each entry ends with the separator, a
        /// sibling folder whose name merely begins with a listed name does not match.
        /// </summary>
        public static ReadOnlyCollection<string> ForbiddenSystemDirectories { get; } = new ReadOnlyCollection<string>(new List<string>()
        {
            (Environment.GetFolderPath(Environment.SpecialFolder.System) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.Windows) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + _separatorChar).ToLower(),
            (Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + _separatorChar).ToLower()
        });

        private static ReadOnlyCollection<string> _forbiddenUserDirectories = null;
        /// <summary>
        /// Built on the first read and cached in _forbiddenUserDirectories. The known-folder paths
        /// are expanded and lowercased the same way as the system list.
        /// </summary>
        public static ReadOnlyCollection<string> ForbiddenUserDirectories
        {
            get
            {
                if (_forbiddenUserDirectories == null)
                {
                    _forbiddenUserDirectories = new ReadOnlyCollection<string>(new List<string>()
                    {
                        (Environment.ExpandEnvironmentVariables(KnownFolders.LocalAppData.Path) + _separatorChar).ToLower(),
                        (Environment.ExpandEnvironmentVariables(KnownFolders.LocalAppDataLow.Path) + _separatorChar).ToLower(),
                        (Environment.ExpandEnvironmentVariables(KnownFolders.RoamingAppData.Path) + _separatorChar).ToLower(),
                    });
                }
                return _forbiddenUserDirectories;
            }
        }

        public static bool IsDirectoryAllowed(string directoryPath)
        {
            string realPath = directoryPath;

            DirectoryInfo dir = new DirectoryInfo(directoryPath);
            try
            {
                // An attribute value of -1 leaves the path as given. Otherwise a reparse point is
                // resolved, so the check applies to where the path actually leads.
                if (dir.Attributes != ((FileAttributes)(-1)))
                {
                    if (dir.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    {
                        realPath = NativeMethods.GetFinalPathName(directoryPath);
                    }
                }
            }
            catch (Win32Exception) { }
            catch (UnauthorizedAccessException) { }

            // If resolving fails with either caught exception, the original path is checked
            // instead. MakeValidPath then adds a separator and strips the extended-length prefix,
            // so \\?\C:\Data becomes c:\data\ after lowercasing.
            realPath = realPath.MakeValidPath().ToLower();
            
            foreach (string forbiddenDir in ForbiddenSystemDirectories)
            {
                if (realPath.StartsWith(forbiddenDir))
                    return false;
            }

            string userDirectory = (Environment.ExpandEnvironmentVariables(KnownFolders.UserProfiles.Path) + _separatorChar).ToLower();
            string currentUserDirectory = (Environment.ExpandEnvironmentVariables(KnownFolders.Profile.Path) + _separatorChar).ToLower();
            string publicUserDirectory = (Environment.ExpandEnvironmentVariables(KnownFolders.Public.Path) + _separatorChar).ToLower();

            // Only paths inside the profiles root but not under Public get the per-user checks. A
            // path under another user's profile is rejected, and within the current profile the
            // app-data folders are rejected. Paths outside the profiles root pass once the system
            // list is clear.
            if (realPath.StartsWith(userDirectory) && !realPath.StartsWith(publicUserDirectory))
            {
                if (!realPath.StartsWith(currentUserDirectory))
                {
                    return false;
                }

                foreach (string forbidenDirectory in ForbiddenUserDirectories)
                {
                    if (realPath.StartsWith(forbidenDirectory))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a trailing separator before stripping the \\?\ prefix, then turns both slash kinds
        /// into the platform separator. An empty string makes Last() throw.
        /// </summary>
        private static string MakeValidPath(this string directoryPath)
        {
            string retVal = directoryPath;
            if (retVal.Last() != '\\' && retVal.Last() != '/')
            {
                retVal += Path.DirectorySeparatorChar;
            }
            retVal = retVal.Replace("\\\\?\\", "");
            retVal = retVal.Replace('\\', Path.DirectorySeparatorChar);
            retVal = retVal.Replace('/', Path.DirectorySeparatorChar);
            return retVal;
        }
    }
}
