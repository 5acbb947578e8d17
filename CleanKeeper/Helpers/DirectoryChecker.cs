using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CleanKeeper.Helpers
{
    public static class DirectoryChecker
    {
        private static char _separatorChar = Path.DirectorySeparatorChar;

        /// <summary>
        /// Built once, when the class is first used. Entries are lowercase and end in a separator,
        /// so StartsWith matches whole folder names: "c:\windows\" does not match "c:\windowsold\".
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<string> ForbiddenSystemDirectories { get; } = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                new List<string>()
                {
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.System) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.Windows) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + _separatorChar).ToLower(),
                    (System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + _separatorChar).ToLower(),
                }.Where(directory => directory.Length > 1).ToList() //A special folder this system lacks would forbid the whole drive
            );

        private static System.Collections.ObjectModel.ReadOnlyCollection<string> _forbiddenUserDirectories = null;
        /// <summary>
        /// Built on first read and cached for the rest of the process.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<string> ForbiddenUserDirectories
        {
            get
            {
                if(_forbiddenUserDirectories == null)
                {
                    _forbiddenUserDirectories = new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                        new List<string>()
                        {
                            (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.LocalAppData.Path) + _separatorChar).ToLower(),
                            (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.LocalAppDataLow.Path) + _separatorChar).ToLower(),
                            (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.RoamingAppData.Path) + _separatorChar).ToLower(),
                        }
                    );
                }
                return _forbiddenUserDirectories;
            }
        }


        /// <summary>
        /// Checks if a directory does not contain the windows directory, the program file directory
        /// or a user folder that probably gets used by running programs
        /// </summary>
        /// <param name="directoryPath">The full path of the directory to check</param>
        /// <returns></returns>
        public static bool IsDirectoryAllowed(string directoryPath)
        {
            //Set Path to resolved path
            string formattedDirectoryPath = directoryPath;
            System.IO.DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
            try
            {
                // Attributes is -1 for a path that does not exist. Because -1 has every flag set,
                // it is excluded before the ReparsePoint test.
                if (directoryInfo.Attributes != (System.IO.FileAttributes)(-1)
                    && directoryInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    // A junction or link is judged by its target, so a link that points into a
                    // system folder is refused as well.
                    formattedDirectoryPath = NativeMethods.GetFinalPathName(directoryPath);
                }
            }
            catch (System.ComponentModel.Win32Exception) { } //No Write Permission or invalid Path
            catch (System.UnauthorizedAccessException) { } //Not authorized Directory

            // The appended separator lets "c:\windows" itself match "c:\windows\". Lowercasing
            // gives the case-insensitive match Windows paths need.
            formattedDirectoryPath = formattedDirectoryPath.MakeValidPath().ToLower();
            foreach (string forbiddenDirectory in ForbiddenSystemDirectories)
            {
                if (formattedDirectoryPath.StartsWith(forbiddenDirectory))
                    return false;
            }

            //Special directories 
            var root = (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.UserProfiles.Path) + _separatorChar).ToLower(); //C:\Users\
            var userDir = (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.Profile.Path) + _separatorChar).ToLower(); //C:\Users\OwnerName
            var publicDir = (System.Environment.ExpandEnvironmentVariables(Microsoft.WindowsAPICodePack.Shell.KnownFolders.Public.Path) + _separatorChar).ToLower(); //C:\Users\Public

            //Here are more special cases. Once again this will not find if there are multiple users on the system by now...
            if (formattedDirectoryPath.StartsWith(root) && !formattedDirectoryPath.StartsWith(publicDir)) //We are in C:\Users\ and not in Users\Public
            {
                //We are allle within the OwnerName user folder and deeper
                if (formattedDirectoryPath.StartsWith(userDir))
                {
                    //Check for special forbidden folders
                    foreach (string forbiddenDirectory in ForbiddenUserDirectories)
                    {
                        // Inside the own profile, only the AppData folders are refused.
                        if (formattedDirectoryPath.StartsWith(forbiddenDirectory))
                            return false;
                    }
                }
                else
                {
                    //We are somewhere not allowed: "Last" and "Windows server envoirement" / Just == C:\Users\
                    return false;
                }
            }

            //No error or forbidden directory
            return true;
        }

        /// <summary>
        /// The path must not be empty, because Last() throws on an empty string.
        /// </summary>
        private static string MakeValidPath(this string directoryPath)
        {
            //Format Path correct
            string formattedDirectoryPath = directoryPath;
            if(formattedDirectoryPath.Last() != '\\' && formattedDirectoryPath.Last() != '/')
            {
                formattedDirectoryPath = formattedDirectoryPath + Path.DirectorySeparatorChar;
            }

            //remove unneeded prefixes
            formattedDirectoryPath = formattedDirectoryPath.Replace("\\\\?\\", "");
            //unify Seperators
            formattedDirectoryPath = formattedDirectoryPath.Replace('\\', Path.DirectorySeparatorChar);
            formattedDirectoryPath = formattedDirectoryPath.Replace('/', Path.DirectorySeparatorChar);
            return formattedDirectoryPath;
        }
    }
}
