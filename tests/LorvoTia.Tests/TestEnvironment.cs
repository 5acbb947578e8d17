using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Tests
{
    /// <summary>
    /// Points HOME (and so AppSettings.AppDataPath, settings.sgd and the log) at a temp folder before any test runs.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Home { get; private set; }

        /// <summary>
        /// runs before any other code of the test assembly, so the settings never read the real
        /// HOME
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Home = Path.Combine(Path.GetTempPath(), "LorvoTiaTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            // the config folder is pointed at the temp home too
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Directory.CreateDirectory(Path.Combine(Home, ".config")); // else AppDataPath falls back to the shared /usr/share
            // the settings are built here once; built by two tests at once, one test's values went into a lost copy
            _ = ConfigurationManager.AppSettings;
        }

        /// <summary>
        /// a new empty folder below the temp home
        /// </summary>
        public static string NewFolder()
        {
            // a fresh name every time, so two tests never share a folder
            string path = Path.Combine(Home, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// the lines a report holds so far (it writes them only to its html file)
        /// </summary>
        public static List<string> ReportLines(Report report)
        {
            // the private field is looked up by its name as text: if it is renamed, GetValue is
            // called on null and throws
            return (List<string>)typeof(Report).GetField("Lines", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(report);
        }
    }
}
