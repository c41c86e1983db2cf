/*
 * Points XDG_CONFIG_HOME at a fresh temp folder, then loads with no saved file and expects the
 * default DateFormat. Next it saves four fields, reloads and compares them. The finally block
 * restores the variable and deletes the folder.
 */
using System;
using System.IO;
using WpfApplication1;
using Xunit;

namespace AvchdRenamer.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedFieldsComeBackAndDefaultsStayWithoutFile()
        {
            string configHome = Path.Combine(Path.GetTempPath(), "avchd-config-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            try
            {
                // Clearing Instance makes LoadFromXmlFile build a fresh object instead of reusing
                // an earlier one.
                Settings.Instance = null;
                Settings.LoadFromXmlFile();
                Assert.Equal("yyyy-MM-dd HH-mm-ss", Settings.Instance.DateFormat);

                Settings.Instance = new Settings { InDir = "in", OutDir = "out", IsCopy = true, DateFormat = "yyyyMMdd" };
                Settings.SaveToXmlFile();
                // The instance is cleared again, so the values checked below can come only from
                // the saved file.
                Settings.Instance = null;
                Settings.LoadFromXmlFile();

                Assert.Equal("in", Settings.Instance.InDir);
                Assert.Equal("out", Settings.Instance.OutDir);
                Assert.True(Settings.Instance.IsCopy);
                Assert.Equal("yyyyMMdd", Settings.Instance.DateFormat);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Directory.Delete(configHome, true);
            }
        }
    }
}
