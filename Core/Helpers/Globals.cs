/*
 * Static helpers shared by the program cover byte-size formatting, the location of the running
 * executable and its resources, the OS build, command-line switches, drive vetting, executable
 * paths inside command lines, and opening URLs. Every path property is derived from the main
 * module of the current process, so the paths point at the executable's folder and not the current
 * directory. CommandLineArgs parses the real arguments once and caches the result, while
 * ParseCommandLine builds a fresh object for whatever array it is given.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Win32;


namespace LorvoTia.Core.Helpers
{

	public class Globals
	{
        public static String SizeInBytesToString(UInt64 SizeInBytes, bool dual = true)
        {
            // With dual the units step by 1024, otherwise by 1000, and the largest unit not above
            // the value is used with two decimals. For example, 1536 gives "1.50 kB" with dual and
            // "1.54 kB" without, and 1073741824 gives "1.00 GB" with dual.
            double Ref = 1024.0;
            if (!dual)
            {
                Ref = 1000.0;
            }
            if (SizeInBytes >= Ref * Ref * Ref * Ref)
            {
                return string.Format("{0:0.00} TB", SizeInBytes / Ref / Ref / Ref / Ref);
            }
            if (SizeInBytes >= Ref * Ref * Ref)
            {
                return string.Format("{0:0.00} GB", SizeInBytes / Ref / Ref / Ref);
            }
            if (SizeInBytes >= Ref * Ref)
            {
                return string.Format("{0:0.00} MB", SizeInBytes / Ref / Ref);
            }
            if (SizeInBytes >= Ref)
            {
                return string.Format("{0:0.00} kB", SizeInBytes / Ref);
            }
            // Values below one unit are printed whole, so 1 gives "1 Byte" and 999 gives "999
            // Byte"; only zero uses the plural form.
            if (SizeInBytes > 0)
            {
                return string.Format("{0:0} Byte", SizeInBytes);
            }
            return "0 Bytes";
        }

        public static WhitelabelName CurrentWhitelabelName { get; set; } = WhitelabelName.EllemexTuneItUp;

        // Globals
        public static readonly int ProgressTextUpdateIntervalInMs = 250;
        public static readonly int ProgressPercentageUpdateIntervalInMs = 50;

        public enum WhitelabelName {
            LorvoTia,
            EllemexTuneItUp
        }

        public static String MainExePath
        {
            get
            {
                // MainModule.FileName is the full path of this process's executable;
                // MainExeFileName, MainExeVersion and WorkingDirectory all derive from it.
                return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            }

        }

        public static string MainExeFileName
        {
            get
            {
                
                return Path.GetFileName(MainExePath);
            }

        }
        public static string MainExeVersion
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(MainExePath).FileVersion;
            }
        }

        public static String AbsoluteResourcesDirectory
        {
            get
            {
                // WorkingDirectory has no trailing separator, so the result is the exe folder
                // followed by \Resources\, with a trailing backslash for appending file names.
                return WorkingDirectory + "\\Resources\\";
            }
        }


        public static String RelativeResourceDirectory
        {
            get
            {
                return "\\Resources\\";
            }
        }

        public static String WorkingDirectory
        {
            get
            {
                return Path.GetDirectoryName(MainExePath);
            }

        }


        public static Boolean IsWindows11()
        {
            // Windows 11 still reports version 10.0, so build number 22000 is what separates it
            // from Windows 10.
            if (Environment.OSVersion.Version.Build >= 22000)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static CommandlineArgs commandlineArgs_ = null;
        public static CommandlineArgs CommandLineArgs
        {
            get
            {
                // Parses Environment.GetCommandLineArgs once. Its first element is the executable
                // path, which matches no switch. Every reader gets the same instance, so a change
                // made to it is seen everywhere.
                if (commandlineArgs_ == null)
                {
                    commandlineArgs_ = ParseCommandLine(Environment.GetCommandLineArgs());
                }
                return commandlineArgs_;
            }
        }

        /// <summary>
        /// the switches of a command line (a test passes its own)
        /// </summary>
        public static CommandlineArgs ParseCommandLine(String[] args)
        {
            CommandlineArgs commandlineArgs_;
            {
                {
                    // Defaults are set first, then the registry language, then the arguments, so a
                    // /Language switch overrides the stored language.
                    commandlineArgs_ = new CommandlineArgs();
                    try // force language that was sellected in settings 
                    {
                        // Takes the stored language only when DisableMUI is 1 and FamilyLanguage
                        // is non-empty. A missing key or any registry error leaves Language empty.
                        using var HkScLang = RegHelper.OpenRegistryKeyByFullName("HKEY_CURRENT_USER\\Software\\Ellemex\\Ellemex 2020\\Ellemex2020Suite\\Shared");
                        if (HkScLang != null)
                        {
                            int Disable = (int)HkScLang.GetValue("DisableMUI", 0);
                            if (Disable == 1)
                            {
                                string Language = (string)HkScLang.GetValue("FamilyLanguage", null);
                                if (!String.IsNullOrEmpty(Language))
                                {
                                    commandlineArgs_.Language = Language;
                                }
                            }
                        }
                    }
                    catch (Exception Exc) { }
                    // Switches are matched case-insensitively. Flags must match their name
                    // exactly, while valued switches match by prefix and take the text after the
                    // first '='. Every argument is tested against every switch, so for a repeated
                    // valued switch the last one wins.
                    foreach (string arg in args)
                    {
                        if (arg.ToLower() == "/" + "NoCheckForUpdate".ToLower())
                        {
                            commandlineArgs_.NoCheckForUpdate = true;
                        }
                        if (arg.ToLower() == "/" + "ForceRes".ToLower())
                        {
                            commandlineArgs_.ForceRes = true;
                        }
                        if (arg.ToLower() == "/" + "ForceFree".ToLower())
                        {
                            commandlineArgs_.ForceFree = true;
                        }
                        // ForceSale implies ForceFree and ForceUWP in any argument order, since
                        // flags are only ever set to true.
                        if (arg.ToLower() == "/" + "ForceSale".ToLower())
                        {
                            commandlineArgs_.ForceSale = true;
                            commandlineArgs_.ForceFree = true;
                            commandlineArgs_.ForceUWP = true;
                        }
                        if (arg.ToLower() == "/" + "ForceUWP".ToLower())
                        {
                            commandlineArgs_.ForceUWP = true;
                        }
                        if (arg.ToLower() == "/" + "DebugLog".ToLower())
                        {
                            commandlineArgs_.DebugLog = true;
                        }
                        if (arg.ToLower() == "/" + "ResetWelcome".ToLower())
                        {
                            commandlineArgs_.ResetWelcome = true;
                        }
                        if (arg.ToLower() == "/" + "ResetNews".ToLower())
                        {
                            commandlineArgs_.ResetNews = true;
                        }
                        if (arg.ToLower().StartsWith("/" + "ResX".ToLower()))
                        {
                            // For "/ResX=1920" the text after '=' parses to 1920. A value that is
                            // not a non-negative 32-bit integer, such as "-5" or "abc", makes
                            // Parse throw and ResX falls back to 0; a switch without '=' does the
                            // same, because the whole argument is parsed.
                            int EqualSignIndex = arg.IndexOf("=")+1;
                            try
                            {
                                commandlineArgs_.ResX = UInt32.Parse((arg.Substring(EqualSignIndex, arg.Length - EqualSignIndex)));
                            }
                            catch (Exception Exc)
                            {
                                commandlineArgs_.ResX = 0;
                            }
                        }
                        if (arg.ToLower().StartsWith("/" + "ResY".ToLower()))
                        {
                            int EqualSignIndex = arg.IndexOf("=") + 1;
                            try
                            {
                                commandlineArgs_.ResY = UInt32.Parse((arg.Substring(EqualSignIndex, arg.Length - EqualSignIndex)));
                            }
                            catch (Exception Exc)
                            {
                                commandlineArgs_.ResY = 0;
                            }
                        }
                        if (arg.ToLower().StartsWith("/" + "Language".ToLower()))
                        {
                            int EqualSignIndex = arg.IndexOf("=") + 1;
                            commandlineArgs_.Language = (arg.Substring(EqualSignIndex, arg.Length - EqualSignIndex));
                        }
                        if (arg.ToLower().StartsWith("/" + "DPIScalingFactor".ToLower()))
                        {
                            int EqualSignIndex = arg.IndexOf("=") + 1;
                            string ScalingFactorString = (arg.Substring(EqualSignIndex, arg.Length - EqualSignIndex));
                            double ScalingFactorValue = 0.0;
                            // TryParse uses the current culture and leaves 0 when the text does
                            // not parse, so an unreadable factor is the same as no switch.
                            Double.TryParse(ScalingFactorString, out ScalingFactorValue);
                            commandlineArgs_.DPIScalingFactor = ScalingFactorValue;
                        }
                    }
                }
                return commandlineArgs_;
            }
        }
        




        /// <summary>
        /// The cast makes the whole product a 64-bit multiplication; with int operands, 1024 to the
        /// fourth power would overflow.
        /// </summary>
        private static long MaxSize = (long)1024 * 1024 * 1024 * 1024 * 100; // 100 TiB
        /// <summary>
        /// Accepts only ready, fixed drives whose total and free sizes are both above zero and
        /// below MaxSize. Removable, network and unready drives, absurd sizes and any exception
        /// while reading the properties all give false; the exception is also logged.
        /// </summary>
        public static bool IsDriveInfoValid(DriveInfo driveInfo)
        {
            try
            {
                if ((!driveInfo.IsReady) || (driveInfo.DriveType != DriveType.Fixed) || (driveInfo.TotalSize <= 0) || (driveInfo.TotalFreeSpace <= 0) || (driveInfo.TotalSize >= MaxSize) || (driveInfo.TotalFreeSpace >= MaxSize))
                {
                    return false;
                }
                return true;
            }
            catch (Exception Exc)
            {
                Logger.Instance.Exception(Exc, "IsDriveInfoValid");
                return false;
            }

        }

        static public String PathFromCommandline(string cmdline)
        {
            // Recovers the executable from a command line such as C:\Tools\app.exe -silent. The
            // text inside a leading pair of quotes is taken first, then characters are cut from
            // the end until the rest names an existing file, here C:\Tools\app.exe. If nothing
            // longer than four characters matches, the untouched input, quotes and arguments
            // included, is returned.
            String cmd = cmdline.Trim();
            if (cmd.StartsWith("\""))
            {
                int EndQuoteIndex = cmd.IndexOf('"', 1);
                if (EndQuoteIndex > 0)
                {
                    cmd = cmd.Substring(1, EndQuoteIndex - 1);
                }
            }
            while (!File.Exists(cmd) && cmd.Length > 4)
            {
                cmd=cmd.Substring(0, cmd.Length - 1);
            }
            if (cmd.Length <= 4)
            {
                cmd = cmdline;
            }
            return cmd;
        }

        public static void OpenUrl(string url)
        {
            // Tries the shell's default handler, then the system browser protocol, then an
            // installed browser found under the App Paths registry keys. The three exceptions are
            // logged only when all three attempts throw. Whatever process was started is then
            // polled for a main window, 20 times at 100 ms, so for about two seconds, and that
            // window is brought to the front.
            Process proc = null;
            try
            {
                proc = Process.Start(new ProcessStartInfo(url) { ErrorDialog = false, UseShellExecute = true });
            }
            catch (Exception Exc1)
            {
                try
                {
                    proc = Process.Start(new ProcessStartInfo("microsoft-edge:" + url) { ErrorDialog = false });
                }
                catch (Exception Exc2)
                {
                    try
                    {
                        bool firefox = false;
                        // Looks up the 64-bit and then the 32-bit App Paths entry for one browser,
                        // then both entries for a second browser. The key's default value is the
                        // browser's executable path.
                        RegistryKey keyExe = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe");
                        if (keyExe == null)
                        {
                            keyExe = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe");
                            if (keyExe == null)
                            {
                                firefox = true;
                                keyExe = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe");
                                if (keyExe == null)
                                {
                                    keyExe = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe");
                                }
                            }
                        }
                        if (keyExe != null)
                        {
                            string exe = (string)keyExe.GetValue("");
                            keyExe.Dispose();
                            if (!String.IsNullOrEmpty(exe))
                            {
                                ProcessStartInfo info = new ProcessStartInfo(exe);
                                if (firefox)
                                {
                                    info.Arguments = url;
                                }
                                else
                                {
                                    info.Arguments = "-url " + url;
                                }
                                info.ErrorDialog = false;
                                proc=Process.Start(info);
                            }
                        }
                    }
                    catch (Exception Exc3)
                    {
                        Logger.Instance.Error("Error OpenURL: " + url);
                        Logger.Instance.Exception(Exc1, "OpenUrl");
                        Logger.Instance.Exception(Exc2, "OpenUrl");
                        Logger.Instance.Exception(Exc3, "OpenUrl");
                    }
                }
            }
            try
            {
                // Process.Start can return null when the URL is handed to an already running
                // process; then no window is brought forward.
                if (proc!=null)
                {
                    int i = 0;
                    while ((proc.MainWindowHandle == IntPtr.Zero) && (i<20))
                    {
                        Thread.Sleep(100);
                        proc.Refresh(); // else MainWindowHandle keeps the value read first
                        i++;
                    }
                    if (proc.MainWindowHandle != IntPtr.Zero)
                    {
                        NativeFunctions.BringToFront(proc.MainWindowHandle);
                    }
                }
            }
            catch
            {
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
        }
    }
}
