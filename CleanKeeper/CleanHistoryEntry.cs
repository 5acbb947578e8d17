/*
 * Each entry records one move: the file's original full path and the folder it was moved into.
 * Text and Hint format the pair for display. Revert undoes the move and reports the undo back to
 * the history it belongs to, through the reference passed to the constructor.
 */
using System;
using System.IO;

namespace CleanKeeper
{
    public class CleanHistoryEntry
    {
        /// <summary>
        /// This is a reference to the history (singleton) instance
        /// </summary>
        CleanHistory _historyHost;

        /// <summary>
        /// The history may be null; Revert then still restores the file but records nothing.
        /// </summary>
        public CleanHistoryEntry(CleanHistory history, string source, string dest)
        {
            Source = source;
            Dest = dest;
            _historyHost = history;
        }

        public string Source { get; private set; }

        public string Dest { get; private set; }

        /// <summary>
        /// Checks if this entry was already revered --> <c>true</c> else <c>false</c>
        /// </summary>
        public bool Reverted { get; private set; }

        /// <summary>
        /// Small text with source and destination
        /// </summary>
        public string Text
        {
            get
            {
                string dest = Dest;
                // A destination longer than 30 characters is cut to 28: its first 3 characters,
                // "...", then its last 22.
                if (dest.Length > 30)
                    dest = dest.Substring(0, 3) + "..." + dest.Substring(dest.Length - 22, 22);

                // Only the file name is shown. One longer than 30 characters keeps its first 13
                // and last 12 around "...", so a 40-character name also becomes 28 characters.
                string source = Path.GetFileName(Source);
                if (source.Length > 30)
                    source = source.Substring(0, 13) + "..." + source.Substring(source.Length - 12, 12);

                return String.Format(Properties.Resources.HistoryEntry, source, dest);
            }
        }

        /// <summary>
        /// Same format as Text, but with the full destination and file name, left unshortened.
        /// </summary>
        public string Hint
        {
            get
            {
                string dest = Dest;
                string source = Path.GetFileName(Source);

                return String.Format(Properties.Resources.HistoryEntry, source, dest);
            }
        }

        public void Revert()
        {
            try
            {
                // The moved file's current location is the destination folder plus the original
                // file name.
                var fileName = Path.Combine(Dest, Path.GetFileName(Source));
                //Check if file exists
                if (File.Exists(Source))
                {
                    // The source path is occupied again. When the lengths match, the copy at the
                    // destination is dropped; otherwise nothing changes and Reverted stays false.
                    FileInfo smallFile = new FileInfo(fileName);
                    FileInfo bigFile = new FileInfo(Source);

                    //Once again, just move if they are both the same size
                    if (smallFile.Length == bigFile.Length)
                    {
                        File.Delete(fileName);
                        Reverted = true;
                        _historyHost?.Add(fileName, Source);
                    }
                    
                }
                else
                {
                    // The source path is free, so the file is moved back to it.
                    File.Move(fileName, Source);
                    Reverted = true;
                    // Add keeps only the folder of its second argument, so this entry's folder is
                    // the source's directory.
                    _historyHost?.Add(fileName, Source);
                }
            }
            catch (Exception ex)
            {
                // Any IO failure is only reported in debug builds, and Reverted stays false.
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
    }
}
