// Replacement for Microsoft.WindowsAPICodePack.Shell.KnownFolders of the Windows API Code Pack (not served):
// only the folders LorvoTia reads, each with its Path, taken from Environment's special folders.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class KnownFolder
    {
        public KnownFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public static class KnownFolders
    {
        public static KnownFolder Profile => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify));

        /// <summary>
        /// Here UserProfiles and LocalAppDataLow are built from the profile path, while the Code
        /// Pack asks the Windows shell for each known folder.
        /// </summary>
        public static KnownFolder UserProfiles => new KnownFolder(Path.GetDirectoryName(Profile.Path.TrimEnd(Path.DirectorySeparatorChar)));

        public static KnownFolder Public => new KnownFolder(Environment.GetEnvironmentVariable("PUBLIC") ?? Path.Combine(UserProfiles.Path, "Public"));

        public static KnownFolder LocalAppData => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify));

        public static KnownFolder LocalAppDataLow => new KnownFolder(Path.Combine(Profile.Path, "AppData", "LocalLow"));

        public static KnownFolder RoamingAppData => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify));
    }
}
