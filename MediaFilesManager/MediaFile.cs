/*
 * Represents a file on disk that counts as media. FromPath classifies the lowercase extension
 * against four dot-delimited lists and accepts the file only if its type is known and it is larger
 * than the core's minimum size. Each instance carries a path shortened for display, a formatted
 * size and a selection flag. It raises a single listener whenever the flag is assigned, which is
 * how views follow the selection.
 */
using System;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;

namespace MediaFilesManager
{
    public class MediaFile
    {
        public enum MediaFileType
        {
            Image,
            Video,
            Audio,
            Iso,
            Unknown
        }

        /// <summary>
        /// Each list starts and ends with a dot, so every extension is bounded by dots on both
        /// sides.
        /// </summary>
        private static readonly string ImageExts = @".jpg.jpeg.tiff.tif.bmp.png.gif.3fr.ari.arw.bay.crw.cr2.cap.dcs.dcr.dng.drf.eip.erf.fff.iiq.k25.kdc.mdc.mef.mos.mrw.nef.nrw.obm.orf.pef.ptx.pxn.r3d.raf.raw.rwl.rw2.rwz.sr2.srf.srw.x3f.";
        private static readonly string VideoExts = @".mpg.mpeg.mov.3gp.asf.wmv.avi.divx.dvr-ms.flv.f4v.f4p.f4a.f4b.mkv.k3d.mka.mks.mp4.qt.m2p.ts.m4r.ogv.rm.m4v.";
        private static readonly string AudioExts = @".mp3.mpa.wma.wav.aif.aiff.aifc.m4a.m4p.ra.m4b.";
        private static readonly string IsoExts = @".iso.img.nrg.vob.";

        public delegate void SelectChangedEventHandler();
        private event SelectChangedEventHandler SelectChanged;

        private static MediaFileType TypeFromExt(string ext)
        {
            if (!String.IsNullOrEmpty(ext))
            {
                // Appending a dot turns ".png" into ".png.", which matches only a whole entry;
                // ".jp" would become ".jp." and match nothing. Lists are tried in the order image,
                // video, audio, ISO.
                ext += ".";
                if (ImageExts.Contains(ext)) return MediaFileType.Image;
                if (VideoExts.Contains(ext)) return MediaFileType.Video;
                if (AudioExts.Contains(ext)) return MediaFileType.Audio;
                if (IsoExts.Contains(ext)) return MediaFileType.Iso;
            }
            return MediaFileType.Unknown;
        }

        public static MediaFile FromPath(string FullPath)
        {
            MediaFileType type = TypeFromExt(Path.GetExtension(FullPath).ToLower());
            if (type != MediaFileType.Unknown)
            {
                // Only files of a known type are sized. FileInfo can throw here, and
                // CheckDirectory catches that per file.
                var size = new FileInfo(FullPath).Length;
                // The test is strictly greater, so a file of exactly MinSize bytes is rejected and
                // null is returned, as for unknown types.
                if (size > MediaFilesManagerCore.MinSize)
                {
                    return new MediaFile(FullPath, size, type);
                }
            }
            return null;
        }

        private MediaFile(string fullPath, long size, MediaFileType type)
        {
            FullPath = fullPath;
            Name = Path.GetFileName(fullPath);
            Size = size;
            Type = type;
        }

        public void SetSelectChangedListener(SelectChangedEventHandler eventHandler)
        {
            // Clearing first leaves at most one listener.
            SelectChanged = null;
            SelectChanged += eventHandler;
        }

        public string Name { get; private set; }
        public string FullPath { get; private set; }
        private string _DisplayPath;
        public string DisplayPath
        {
            get
            {
                // Computed on first read and cached, since FullPath cannot change after
                // construction.
                if (_DisplayPath == null)
                {
                    if (FullPath.Length < 100)
                    {
                        _DisplayPath = FullPath;
                    }
                    else
                    {
                        // Paths of 100 or more characters become the root, "...", as many trailing
                        // folder names as fit, and the file name.
                        string Filename = Path.GetFileName(FullPath);
                        string fileRoot = Path.GetPathRoot(FullPath);
                        // Exclude last '\'
                        string Dir = Path.GetDirectoryName(FullPath).TrimEnd(Path.DirectorySeparatorChar);
                        _DisplayPath = Path.Combine(fileRoot, "...");
                        string p = "";
                        string pBefore = "";
                        // Each pass prepends the next parent folder name to p, and pBefore keeps p
                        // from the previous pass. For "C:\..." (6 characters) and a 20-character
                        // name, the loop runs while p is under 74 characters (separators between
                        // parts not counted), and the result uses the longest p that stayed under
                        // 74.
                        while (_DisplayPath.Length + Filename.Length + p.Length < 100)
                        {
                            pBefore = p;
                            p = Path.Combine(Path.GetFileName(Dir), p);
                            // Exclude last '\'
                            Dir = Path.GetDirectoryName(Dir).TrimEnd(Path.DirectorySeparatorChar);
                        }
                        _DisplayPath = Path.Combine(_DisplayPath, pBefore, Filename);
                    }
                }
                return _DisplayPath;
            }
        }
        public string DisplaySize { get { return Globals.SizeInBytesToString((ulong)this.Size); } }
        public long Size { get; private set; }
        public readonly MediaFileType Type;
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The listener fires on every assignment, even when the value does not change.
                _isSelected = value;
                if (SelectChanged != null)
                {
                    SelectChanged();
                }
            }
        }
    }
}
