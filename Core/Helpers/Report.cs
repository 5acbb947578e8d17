/*
 * Collects timestamped text lines under an identifier and writes them as an HTML file built from a
 * report.html template in the resources folder. GetReport hands out one shared instance per
 * identifier from a static dictionary, and AddLine appends to two parallel lists. Flush renders
 * the whole template into a file named by the report's creation time and identifier. Files are
 * written when Exists or OpenReportFolder is called and, through the static constructor's exit
 * handler, when the process ends; OpenLast and Exists then find files by searching the report
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LorvoTia.Core.Helpers
{
    public class Report
    {
        #region Static Section

        private static Dictionary<string, Report> OpenReports = new Dictionary<string, Report>();
        
        private static string _reportFolder = null;
        /// <summary>
        /// Built on first read below AppSettings.AppDataPath, created if needed, and cached; the
        /// trailing backslash lets callers append a file name directly.
        /// </summary>
        public static string ReportFolder
        {
            get
            {
                if (_reportFolder == null)
                {
                    _reportFolder = AppSettings.AppDataPath + @"\reports\";

                    if (!Directory.Exists(_reportFolder))
                    {
                        Directory.CreateDirectory(_reportFolder);
                    }
                }
                return _reportFolder;
            }
        }

        private static object getReportLock = new object();

        static Report()
        {
            // the open reports stay reachable here, so their finalizers never write them: they are written when the program ends
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                foreach (Report report in OpenReports.Values.ToList())
                {
                    try { report.Flush(); } catch (Exception) { } // one that cannot be written does not stop the exit
                }
            };
        }

        /// <summary>
        /// Creation happens inside the lock, so two threads asking for a new identifier cannot both
        /// add it to OpenReports. An existing report keeps its description unless a non-empty one
        /// is passed.
        /// </summary>
        public static Report GetReport(string Identifier, string Description = "")
        {
            lock (getReportLock)
            {
                if (OpenReports.ContainsKey(Identifier))
                {
                    if (!string.IsNullOrEmpty(Description))
                    {
                        OpenReports[Identifier].Description = Description;
                    }
                    return OpenReports[Identifier];
                }
                return new Report(Identifier, Description);
            }
        }

        public static void OpenReportFolder()
        {
            foreach (Report oOpenReport in OpenReports.Values)
            {
                oOpenReport.Flush();
            }
            Process.Start(new ProcessStartInfo(ReportFolder) { UseShellExecute = true });
        }

        public static string LastReportCaption
        {
            get { return global::Core.Properties.Resources.OpenReport; }
        }

        #endregion Static Section

        /// <summary>
        /// Registers the instance in OpenReports, so a second instance with the same identifier
        /// would make Dictionary.Add throw; GetReport checks for the identifier before
        /// constructing.
        /// </summary>
        private Report(string Identifier, string Description = "")
        {
            this.CreationTime = DateTime.Now;
            this.Identifier = Identifier;
            this.Headline = Identifier;
            this.Description = Description;
            OpenReports.Add(Identifier, this);
        }

        ~Report()
        {
            this.Close();
        }

        volatile bool Closed = false;
        private DateTime CreationTime;

        public string Headline { get; set; } = "";

        public string Description { get; set; } = "";

        private const string LFLineBegin = "#LINEBEGIN#";
        private const string LFLineEnd = "#LINEEND#";

        /// <summary>
        /// Renders the template on each read. Placeholders are replaced, then the text between
        /// #LINEBEGIN# and #LINEEND# becomes a row pattern repeated once per line. For a template
        /// A#LINEBEGIN#&lt;p&gt;%lineTime% %lineText%&lt;/p&gt;#LINEEND#B with lines x and y, the
        /// result is A&lt;p&gt;t1 x&lt;/p&gt;&lt;p&gt;t2 y&lt;/p&gt;B. Without both markers in that
        /// order, the template is returned with no lines.
        /// </summary>
        private string Content
        {
            get
            {
                string oLfContent = File.ReadAllText(Path.Combine(Globals.AbsoluteResourcesDirectory, "report.html"));
                oLfContent = oLfContent.Replace("%headline%", Headline);
                oLfContent = oLfContent.Replace("%description%", Description);

                oLfContent = oLfContent.Replace("%date%", DateTime.Now.ToShortDateString());
                oLfContent = oLfContent.Replace("%exename%", Globals.MainExeFileName);
                oLfContent = oLfContent.Replace("%version%", Globals.MainExeVersion);

                int iStart = oLfContent.IndexOf(LFLineBegin);
                int iEnd = oLfContent.IndexOf(LFLineEnd);

                if ((iEnd > iStart) && (iStart >= 0))
                {
                    int iLinesBegin = iStart + LFLineBegin.Length;
                    string sLine = oLfContent.Substring(iLinesBegin, iEnd - iLinesBegin);
                    oLfContent = oLfContent.Remove(iStart, (iEnd + LFLineEnd.Length) - iStart);

                    string sLfTotalLines = "";
                    for (int ilines = 0; ilines < Lines.Count(); ilines++)
                    {
                        string sLfLine = sLine.Replace("%lineTime%", LinesTime[ilines]);
                        sLfLine = sLfLine.Replace("%lineText%", Lines[ilines]);
                        sLfTotalLines += sLfLine;
                    }

                    oLfContent = oLfContent.Insert(iStart, sLfTotalLines);
                }
                return oLfContent;
            }
        }

        /// <summary>
        /// Lines and LinesTime are filled together by AddLine, so index i of one matches index i of
        /// the other in Content.
        /// </summary>
        private List<string> Lines = new List<string>();

        private List<string> LinesTime = new List<string>();

        public void AddLine(string Line)
        {
            LinesTime.Add(DateTime.Now.ToLongTimeString());
            Lines.Add(Line);
        }

        /// <summary>
        /// Writes pending lines first so a report with content counts; the pattern matches any html
        /// file whose name contains the identifier.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (Lines.Count > 0)
                {
                    Flush();
                }
                IEnumerable<string> oReportFiles = Directory.EnumerateFiles(ReportFolder, "*" + Identifier + "*.html", SearchOption.TopDirectoryOnly);
                foreach (string sReportFile in oReportFiles)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Picks the matching file with the latest creation time and does nothing when none exists.
        /// </summary>
        public void OpenLast()
        {
            FileInfo oReportFile = null;
            IEnumerable<string> oReportFiles = Directory.EnumerateFiles(ReportFolder, "*" + Identifier + "*.html", SearchOption.TopDirectoryOnly);
            foreach (string sReportFile in oReportFiles)
            {
                FileInfo oNewFile = new FileInfo(sReportFile);
                if (oReportFile == null)
                {
                    oReportFile = oNewFile;
                }
                else if (oNewFile.CreationTime > oReportFile.CreationTime)
                {
                    oReportFile = oNewFile;
                }
            }

            if (oReportFile != null)
            {
                Globals.OpenUrl("file://" + oReportFile.FullName);
            }
        }

        /// <summary>
        /// Line count at the last write; Flush skips writing when no line was added since then.
        /// </summary>
        private int lastFlush = 0;

        /// <summary>
        /// Each write renders the full report and replaces the file, so one report keeps one file.
        /// It is named MM-dd-yyyy HH-mm-ss from the report's creation time rather than the write
        /// time, followed by a space and the identifier.
        /// </summary>
        private void Flush()
        {
            if (Lines.Count > lastFlush)
            {
                lastFlush = Lines.Count();

                string sFileDate = string.Format("{0:00}-{1:00}-{2:0000} {3:00}-{4:00}-{5:00} ", CreationTime.Month, CreationTime.Day, CreationTime.Year, CreationTime.Hour, CreationTime.Minute, CreationTime.Second);

                FileStream ReportFileStream = this.GetFileStream(ReportFolder + sFileDate + Identifier + ".html");

                if (ReportFileStream != null)
                {
                    this.Writer = new StreamWriter(ReportFileStream);
                    this.Writer.Write(Content);
                    this.Writer.Flush();
                    this.Writer.Close();
                }
            }
        }

        private void Close()
        {
            this.Flush();
            OpenReports.Remove(Identifier);
        }

        /// <summary>
        /// A new file is first created with an access rule granting the Everyone group Modify. The
        /// returned stream then opens it with FileMode.Create, truncating any earlier content
        /// before Flush writes.
        /// </summary>
        private FileStream GetFileStream(string reportFilePath)
        {
            string directory = Path.GetDirectoryName(reportFilePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (!File.Exists(reportFilePath))
            {
                FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Modify, AccessControlType.Allow);
                FileSecurity FileSecurity = new FileSecurity();
                FileSecurity.SetAccessRule(rule);
                new FileInfo(reportFilePath).Create(FileMode.Create, FileSystemRights.Modify, FileShare.ReadWrite, 10, FileOptions.None, FileSecurity).Close();
            }
            return new FileStream(reportFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        private StreamWriter Writer { get; set; }

        private string Identifier { get; set; }
    }
}
