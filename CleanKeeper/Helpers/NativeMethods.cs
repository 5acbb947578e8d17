using System.IO;

namespace CleanKeeper.Helpers
{
    public static class NativeMethods
    {
        /// <summary>
        /// Returns the final path of a junction or symbolic link (the path itself if it is none)
        /// </summary>
        public static string GetFinalPathName(string path)
        {
            // true follows the whole chain to the final target. A path that is no link gives null,
            // and the path comes back unchanged.
            return new DirectoryInfo(path).ResolveLinkTarget(true)?.FullName ?? path;
        }
    }
}
