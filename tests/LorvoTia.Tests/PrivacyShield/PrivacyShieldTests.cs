using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LorvoTia.Core;
using PrivacyShield;
using Xunit;

namespace LorvoTia.Tests.PrivacyShield
{
    // the settings list is read once per process: every test loads its own data file (tests here run one after another)
    public class PrivacyShieldTests
    {
        private static List<PrivacyShieldSetting> Load(string json)
        {
            string file = Path.Combine(TestEnvironment.NewFolder(), "privacyshield");
            if (json != null) File.WriteAllText(file, Crypt.Encrypt(json));
            PrivacyShieldSetting.DbFile = file;
            typeof(PrivacyShieldSetting).GetField("dbEntries", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return PrivacyShieldSetting.Settings().ToList();
        }

        [Fact]
        public void Settings_ListRecommendedFirstThenTheOptionalPartWithOnlineShieldWhileLocked()
        {
            List<PrivacyShieldSetting> settings = Load("[{\"id\":\"A\",\"optional\":true},{\"id\":\"B\"},{\"id\":\"C\",\"optional\":true},{\"id\":\"D\"}]");

            Assert.Equal(new[] { "B", "D", "A", "Quatetec Online Shield", "C" }, settings.Select(s => s.DisplayName));
            Assert.Equal(new[] { false, false, true, true, true }, settings.Select(s => s.IsOptional));
            Assert.Equal(new[] { false, false, true, false, false }, settings.Select(s => s.ShowSeparator));
            Assert.Equal(new[] { true, true, false, false, false }, settings.Select(s => s.IsAutomaticlySolvable));
            Assert.Equal(settings.Count, PrivacyShieldSetting.SettingCount()); // the progress runs to 1, product item included

            List<double> progress = new List<double>();
            Assert.Equal(0, new PrivacyShieldCore().Check(() => true, p => progress.Add(p), 0)); // canceled: no further setting is read
            Assert.Empty(progress);

            Assert.Empty(Load(null)); // no data file: no settings, no crash
        }

        [Fact]
        public void IsGoodValue_ComparesStringsIgnoringCaseDwordsAsNumbersAndElseTakesIfNotExistent()
        {
            List<PrivacyShieldSetting> settings = Load("[{\"id\":\"S\",\"valuetype\":\"string\",\"value\":\"Deny\",\"ifNotExistent\":\"Bad\"},"
                + "{\"id\":\"W\",\"valuetype\":\"dword\",\"value\":\"0\",\"ifNotExistent\":\"Good\"}]");
            PrivacyShieldSetting text = settings.Single(s => s.DisplayName == "S"), dword = settings.Single(s => s.DisplayName == "W");

            Assert.True(text.IsGoodValue("deny", null));
            Assert.False(text.IsGoodValue("Allow", "Deny"));
            Assert.True(text.IsGoodValue("", "Deny")); // an empty string leaves it to the next key
            Assert.False(text.IsGoodValue(null, null));

            Assert.True(dword.IsGoodValue(null, 0));
            Assert.False(dword.IsGoodValue(1, 0));
            Assert.True(dword.IsGoodValue(null, null));
        }
    }
}
