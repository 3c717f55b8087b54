/*
 * Tests that the navigation mode survives a save and a fresh load, that an unreadable settings
 * file falls back to Alias and logs an error, and that the logger writes one timestamped line per
 * level. The static constructor points XDG_CONFIG_HOME at a random temporary folder and derives
 * the settings and log paths, which the tests read directly. Because all tests share these two
 * files, the checks compare counts before and after, or filter by a unique text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using ClutchKeysViewExtension.Infrastructure;

using Xunit;

namespace ClutchKeysViewExtension.Tests
{
    /// <summary>
    /// The settings file and the log, both kept in the extension's AppData folder. The folder is
    /// pointed at a temporary one before any test runs, so no real user folder is touched.
    /// </summary>
    public class SettingsAndLogTests
    {
        private static readonly string settingsFile;
        private static readonly string logFile;

        static SettingsAndLogTests()
        {
            // Mono takes the AppData folder from XDG_CONFIG_HOME.
            string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);

            string extensionDirectory = Path.Combine(appData, "Clutch Keys View Extension");
            settingsFile = Path.Combine(extensionDirectory, "Preference.xml");
            logFile = Path.Combine(extensionDirectory, "Log.txt");
        }

        [Fact]
        public void NavigationModeSurvivesSaveAndNewLoad()
        {
            var logger = new Logger();
            // Removing the file forces LoadOrCreate down its missing-file path, where Alias is
            // expected.
            File.Delete(settingsFile);
            Assert.Equal(NavigationSettings.Alias, PreferenceSettings.LoadOrCreate(logger).NavigationSettings);

            // A separate load is changed and saved, so the final load can only see Default if it
            // was read back from disk.
            var settings = PreferenceSettings.LoadOrCreate(logger);
            settings.NavigationSettings = NavigationSettings.Default;
            settings.Save();

            Assert.True(File.Exists(settingsFile));
            Assert.Equal(NavigationSettings.Default, PreferenceSettings.LoadOrCreate(logger).NavigationSettings);
        }

        [Fact]
        public void UnreadableSettingsFileFallsBackToAliasAndLogsError()
        {
            var logger = new Logger();
            File.WriteAllText(settingsFile, "not a settings file");
            // Counting errors beforehand keeps the check valid when earlier tests have already
            // logged errors.
            int errorsBefore = File.ReadAllLines(logFile).Count(line => line.Contains("[ERROR]"));

            Assert.Equal(NavigationSettings.Alias, PreferenceSettings.LoadOrCreate(logger).NavigationSettings);
            Assert.True(File.ReadAllLines(logFile).Count(line => line.Contains("[ERROR]")) > errorsBefore);
        }

        [Fact]
        public void LoggerWritesEachLevelOnATimestampedLine()
        {
            var logger = new Logger();
            string text = Guid.NewGuid().ToString();
            logger.Debug(text);
            logger.Info(text);
            logger.Trace(text);
            logger.Error(text);

            // The GUID text isolates this test's lines, and they must appear in call order.
            string[] lines = File.ReadAllLines(logFile).Where(line => line.EndsWith(text)).ToArray();
            Assert.Equal(4, lines.Length);
            string[] levels = { "DEBUG", "INFO", "TRACE", "ERROR" };
            for (int i = 0; i < levels.Length; i++)
            {
                // Expects a date, a time with milliseconds, the bracketed level, one or more
                // spaces, then the text ending the line.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3} \[" + levels[i] + @"\] +" + Regex.Escape(text) + "$", lines[i]);
            }
        }
    }
}
