/*
 * Describes a node in a chain of parent links. GetPath joins the names from the root down to this
 * node and adds a trailing separator. An ItemType left unset is Folder.
 */
using System.IO;


namespace DuplicateFinder.FileSystem
{
    public class FileSystemItem
    {
        public string Name
        {
            get; set;
        }
        public FileSystemItem Parent
        {
            get; set;
        }

        public FileSystemItemType ItemType
        {
            get; set;
        }

        public enum FileSystemItemType
        {
            Folder,
            File,
            Drive
        }

        public virtual string GetPath()
        {

            // The walk goes up through Parent links and puts each name in front. For example, C: →
            // Data → Photos gives "C:\Data\Photos\".
            string path = Name + Path.DirectorySeparatorChar;
            FileSystemItem prev = Parent;
            while (prev != null)
            {
                path = prev.Name + Path.DirectorySeparatorChar + path;
                prev = prev.Parent;
            }

            return path;


        }

        public override string ToString()
        {
            return GetPath();
        }
    }
}
