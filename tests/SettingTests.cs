/*
 * Checks that settings survive a save-and-load round trip, and that a truncated or absent file
 * yields the defaults.
 */
using System;
using System.IO;
using Xunit;

namespace UdonBoardMaker.Tests
{
    public class SettingTests
    {
        [Fact]
        public void SavedSettingIsReadBackAtTheNextStart()
        {
            // GetTempFileName creates the file, so finally deletes it.
            string path = Path.GetTempFileName();
            try
            {
                // Both flags are false, the opposite of the defaults. The non-ASCII folder name
                // checks that text encoding survives the round trip.
                Setting.SaveSetting(new Setting { IsShowWindowOnStartUp = false, IsExitAppOnCloseWindow = false, OutputDirPath = "出力先" }, path);

                Setting loaded = Setting.LoadSetting(path);

                Assert.False(loaded.IsShowWindowOnStartUp);
                Assert.False(loaded.IsExitAppOnCloseWindow);
                Assert.Equal("出力先", loaded.OutputDirPath);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingOrBrokenFileGivesTheDefaults()
        {
            string broken = Path.GetTempFileName();
            try
            {
                // Unclosed XML, so parsing fails.
                File.WriteAllText(broken, "<Setting><IsShowWindowOnStartUp>");
                string expectedDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "UdonBoardMaker");

                // The second path is never created, so only the broken file needs deleting.
                foreach (string path in new[] { broken, broken + ".missing" })
                {
                    Setting loaded = Setting.LoadSetting(path);

                    Assert.True(loaded.IsShowWindowOnStartUp);
                    Assert.True(loaded.IsExitAppOnCloseWindow);
                    Assert.Equal(expectedDir, loaded.OutputDirPath);
                }
            }
            finally
            {
                File.Delete(broken);
            }
        }
    }
}
