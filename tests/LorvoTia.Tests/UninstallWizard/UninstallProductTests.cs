/*
 * Exercises the static helpers of UninstallProduct, which turn a registry uninstall entry into a
 * silent command line, quote program paths, strip version text from display names, convert
 * estimated sizes and pull MSI product codes out of command lines. The NSIS and quoting tests
 * write real files through NewUninstaller so the helpers see an existing program path.
 */
using System.IO;
using UninstallWizard;
using Xunit;

namespace LorvoTia.Tests.UninstallWizard
{
    public class UninstallProductTests
    {
        private const string MsiCode = "{1D8E6291-B0D5-35EC-8441-6616F567A0F7}";

        /// <summary>
        /// Writes the text as uninst.exe under a fresh folder's Program Files subfolder, so the
        /// returned full path always contains a space.
        /// </summary>
        private static string NewUninstaller(string content)
        {
            string dir = Path.Combine(TestEnvironment.NewFolder(), "Program Files");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "uninst.exe");
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Each row pairs a key and command with the expected silent form: keys ending in _is1 get
        /// three quiet switches, UNWISE gets /S before its log argument, MsiExec's /I becomes /qn
        /// and /X with the code kept, FlashUtil gets -uninstall appended unquoted, and an
        /// unrecognised program yields null.
        /// </summary>
        [Theory]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\App_is1", "App", @"C:\Program Files\App\unins000.exe",
                    @"""C:\Program Files\App\unins000.exe"" /VERYSILENT /SUPPRESSMSGBOXES /NORESTART")]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\App_is1", "App", @"""C:\Program Files\App\unins000.exe""",
                    @"""C:\Program Files\App\unins000.exe"" /VERYSILENT /SUPPRESSMSGBOXES /NORESTART")]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Old", "Old", @"C:\WINDOWS\UNWISE.EXE C:\Old\INSTALL.LOG",
                    @"""C:\WINDOWS\UNWISE.EXE"" /S C:\Old\INSTALL.LOG")]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + MsiCode, "Runtime", "MsiExec.exe /I" + MsiCode,
                    @"""MsiExec.exe"" /qn  /X" + MsiCode)]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Flash", "Adobe Flash Player 32 NPAPI", @"C:\Windows\SysWOW64\Macromed\Flash\FlashUtil32.exe -maintain plugin",
                    @"C:\Windows\SysWOW64\Macromed\Flash\FlashUtil32.exe -maintain plugin -uninstall")]
        [InlineData(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Tool", "Tool", @"C:\Tool\remove.exe", null)]
        public void QuietCommandline_PerInstallerType(string keyName, string displayName, string commandline, string expected)
        {
            Assert.Equal(expected, UninstallProduct.QuietCommandline(keyName, displayName, commandline));
        }

        [Fact]
        public void QuietCommandline_NsisUninstallerIsRecognisedByItsContent()
        {
            // Key and display names carry no installer hint here, so the /S form can only come
            // from the marker text inside the file.
            string nsis = NewUninstaller("MZ...Nullsoft.NSIS...");
            Assert.Equal("\"" + nsis + "\" /S", UninstallProduct.QuietCommandline("Nsis", "Nsis", nsis));
            Assert.Null(UninstallProduct.QuietCommandline("Other", "Other", NewUninstaller("MZ...")));
        }

        [Fact]
        public void QuoteCommandline_QuotesTheWholeProgramPathOnce()
        {
            string path = NewUninstaller("MZ");
            // The path is wrapped in quotes ahead of its arguments despite its space, and an
            // already quoted command comes back unchanged rather than quoted twice.
            Assert.Equal("\"" + path + "\" /S", UninstallProduct.QuoteCommandline(path + " /S"));
            Assert.Equal("\"" + path + "\"", UninstallProduct.QuoteCommandline(path));
            Assert.Equal("\"" + path + "\" /S", UninstallProduct.QuoteCommandline("\"" + path + "\" /S"));
        }

        /// <summary>
        /// Version text goes whether it trails after a space or " - ", is joined by a hyphen, or
        /// leads the name; a lone trailing V stays, and in Tool V2.0 only the digits go.
        /// </summary>
        [Theory]
        [InlineData("vlc media player", "vlc media player")]
        [InlineData("Notepad++ v8.5.4", "Notepad++")]
        [InlineData("7-Zip 23.01 (x64)", "7-Zip (x64)")]
        [InlineData("Tool - 1.2.3", "Tool")]
        [InlineData("Name-v1.0", "Name")]
        [InlineData("v2.0 Name", "Name")]
        [InlineData("Tool V2.0", "Tool V")]
        [InlineData("Grand Theft Auto V", "Grand Theft Auto V")]
        [InlineData("Foxit PDF Reader v 12.1", "Foxit PDF Reader")]
        public void CleanUpDisplayName_DropsVersionsButKeepsTheName(string name, string expected)
        {
            Assert.Equal(expected, UninstallProduct.CleanUpDisplayName(name));
        }

        [Fact]
        public void SizeFromEstimatedSize_IsKilobytes()
        {
            // EstimatedSize counts kilobytes: 2048 becomes 2048 * 1024 = 2,097,152 bytes, and a
            // missing value gives 0.
            Assert.Equal(2048L * 1024, UninstallProduct.SizeFromEstimatedSize(2048));
            Assert.Equal(0L, UninstallProduct.SizeFromEstimatedSize(null));
        }

        [Fact]
        public void ExtractMsiProductCode_FindsTheGuid()
        {
            Assert.Equal(MsiCode, UninstallProduct.ExtractMsiProductCode("MsiExec.exe /X" + MsiCode));
            Assert.Null(UninstallProduct.ExtractMsiProductCode(@"C:\App\uninstall.exe"));
        }
    }
}
