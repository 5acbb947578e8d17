/*
 * Represents a scanned file as a node under a chain of FileSystemItem parents, holding its size,
 * dates and media type, and builds its full path from that chain. GetHash returns a Base64 MD5
 * digest of either the whole file or a slice read through GetBytes. This lets callers compare
 * files cheaply before hashing them in full.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DuplicateFinder.FileSystem
{
    public class FileInfo : FileSystemItem
    {
        private static MD5 _md5Static = MD5.Create();
        public enum FileType { Picture, Video, Audio, Other }

        public ulong Size { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastAccessDate { get; set; }
        public DateTime LastWriteDate { get; set; }

        public FileType Type { get; set; } = FileType.Other;
        public FileInfo() : base()
        {
            ItemType = FileSystemItem.FileSystemItemType.File;
        }

        /// <summary>
        /// Walks up the Parent links, putting each name plus a separator in front. A parent C:
        /// above Data yields C:\Data\, with a trailing separator and without this file's name.
        /// </summary>
        public string GetFullDirPath()
        {
            string result = string.Empty;
            FileSystemItem currentFolder = this.Parent;
            while (currentFolder != null)
            {
                result = currentFolder.Name + System.IO.Path.DirectorySeparatorChar + result;
                currentFolder = currentFolder.Parent;
            }
            return result;
        }

        /// <summary>
        /// Returns null if the file cannot be opened. Once the buffer exists, a later access or IO
        /// failure returns it as far as it was filled. Bytes the read does not fill, such as those
        /// past the end of the file, stay zero.
        /// </summary>
        public byte[] GetBytes(ulong count, ulong offset = 0)
        {
            byte[] buff = null;
            try
            {
                using (FileStream fs = File.OpenRead(GetPath()))
                {
                    buff = new byte[count];

                    if (offset > int.MaxValue || offset < ulong.MinValue) { offset = 0; }
                    if (count > int.MaxValue) { count = int.MaxValue; }

                    if (offset > 0) { fs.Seek((int)offset, SeekOrigin.Begin); }
                    fs.Read(buff, 0, (int)count);
                }
                return buff;
            }
            catch (UnauthorizedAccessException)
            {
                return buff;
            }
            catch (IOException)
            {
                return buff;
            }
        }


        public string GetHash(ulong count = 0, ulong offset = 0)
        {
            // A count of zero means the whole file: count becomes Size and the offset is reset.
            if (count == 0)
            {
                count = Size; offset = 0;
            }
            // In 64 bit We can create MD5 one time for each files
            using MD5 md5OfThisFile = Environment.Is64BitProcess ? MD5.Create() : null;
            // When md5OfThisFile is null, the using statement disposes nothing, so the shared
            // static instance stays usable for later files.
            MD5 md5 = md5OfThisFile ?? _md5Static;
            // In 32 but we need static instance for all files
            string retVal;
            // A count equal to Size streams the file into the hash rather than loading it into one
            // buffer. Any other count hashes the slice returned by GetBytes.
            if (count == Size)
            {
                using (FileStream fs = File.OpenRead(GetPath()))
                {
                    retVal = Convert.ToBase64String(md5.ComputeHash(fs));
                }
            }
            else
                return Convert.ToBase64String(md5.ComputeHash(GetBytes(count, offset)));

            return retVal;
        }

        public void DeleteFile()
        {
            System.IO.File.Delete(GetPath());
        }

        public override string ToString() => GetPath();
        public bool IsSelected { get; set; }

        /// <summary>
        /// The result is the parent's path followed directly by Name, so Parent must be set.
        /// </summary>
        public override string GetPath()
        {
            return Parent.GetPath() + Name;
        }

        public string FullPath
        {
            get
            {
                return GetPath();
            }
        }
        public string DisplaySize
        {
            get
            {
                return LorvoTia.Core.Helpers.Globals.SizeInBytesToString(Size, true);
            }
        }
    }
}
