using System;
using System.IO;
using System.Reflection;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using Xunit;

namespace LorvoTia.Tests.Core
{
    public class GlobalsTests
    {
        [Fact]
        public void SizeInBytesToString_PicksUnitAndBase()
        {
            Assert.Equal("0 Bytes", Globals.SizeInBytesToString(0));
            Assert.Equal("512 Byte", Globals.SizeInBytesToString(512));
            Assert.Equal(string.Format("{0:0.00} kB", 1.5), Globals.SizeInBytesToString(1536));
            Assert.Equal(string.Format("{0:0.00} MB", 1.0), Globals.SizeInBytesToString(1024UL * 1024));
            Assert.Equal(string.Format("{0:0.00} GB", 2.0), Globals.SizeInBytesToString(2UL * 1024 * 1024 * 1024));
            Assert.Equal(string.Format("{0:0.00} TB", 1.0), Globals.SizeInBytesToString(1024UL * 1024 * 1024 * 1024));
            Assert.Equal(string.Format("{0:0.00} MB", 1.0), Globals.SizeInBytesToString(1000000, false));
        }

        [Fact]
        public void PathFromCommandline_FindsTheProgramInQuotedAndUnquotedCommands()
        {
            string folder = TestEnvironment.NewFolder();
            string exe = Path.Combine(folder, "my tool.exe");
            File.WriteAllText(exe, "");

            Assert.Equal(exe, Globals.PathFromCommandline("\"" + exe + "\" /S /quiet"));
            Assert.Equal(exe, Globals.PathFromCommandline("  " + exe + " --uninstall"));
            Assert.Equal("no such program /x", Globals.PathFromCommandline("no such program /x"));
        }
    }

    public class CryptTests
    {
        [Fact]
        public void LoadCryptFile_ReadsAnEncryptedFileAndGivesEmptyForAMissingOne()
        {
            string folder = TestEnvironment.NewFolder();
            string path = Path.Combine(folder, "data");
            File.WriteAllText(path, Crypt.Encrypt("content"));

            Assert.Equal("content", Crypt.LoadCryptFile(path));
            Assert.Equal("", Crypt.LoadCryptFile(Path.Combine(folder, "missing")));
        }
    }

    public class AppSettingsTests
    {
        [Fact]
        public void SetSetting_SurvivesAReloadFromSettingsFile()
        {
            AppSettings.SetSetting("Test.Key", "value 1");
            AppSettings.SetSetting("Test.Key", "value 2");
            Assert.True(File.Exists(AppSettings.AppDataPath + "settings.sgd"));

            // forget the cached settings, as a new start of the program would
            typeof(AppSettings).GetField("customSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            Assert.Equal("value 2", AppSettings.GetSetting("Test.Key"));
            Assert.Equal("default", AppSettings.GetSetting("Test.Missing", "default"));
        }

        [Fact]
        public void Logger_AppendsLinesToTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            Logger.Instance.Info("info " + marker);
            Logger.Instance.Exception(new InvalidOperationException("boom " + marker), "context");

            string log = File.ReadAllText(AppSettings.LogFilePath);
            Assert.Contains("[INFO] info " + marker, log);
            Assert.Contains("InvalidOperationException: boom " + marker, log);
        }
    }
}
