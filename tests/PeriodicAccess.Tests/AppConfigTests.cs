/*
 * Tests how AppConfig parses its file, keeps defaults, falls back in its typed getters,
 * round-trips non-ASCII text and copes with a path it cannot open. Each test points the private
 * static configFilePath at its own temp file through reflection. It then builds a fresh instance
 * through the non-public constructor so the file is read anew. Dispose puts the saved path back
 * and deletes the file, so later tests and the singleton see the original path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace PeriodicAccess.Tests
{
    /// <summary>
    /// Each test reads its own file into a new AppConfig, made the way the singleton makes its one.
    /// </summary>
    public class AppConfigTests : IDisposable
    {
        /// <summary>
        /// The field is static, so GetValue and SetValue ignore their instance argument, and every
        /// AppConfig built afterwards reads whatever path it holds.
        /// </summary>
        private static readonly FieldInfo configFilePath = typeof(AppConfig).GetField("configFilePath", BindingFlags.NonPublic | BindingFlags.Static);
        // Passing the singleton makes it read the working folder's file before the path changes.
        private readonly string savedPath = (string)configFilePath.GetValue(AppConfig.Instance);
        /// <summary>
        /// GetTempFileName creates an empty file, so Read with no lines still leaves a file in
        /// place.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            configFilePath.SetValue(null, savedPath);
            File.Delete(file);
        }

        private AppConfig Read(params string[] lines)
        {
            File.WriteAllLines(file, lines);
            // The path has to be set before construction, because the constructor is what reads
            // the file.
            configFilePath.SetValue(null, file);
            return (AppConfig)Activator.CreateInstance(typeof(AppConfig), true);
        }

        [Fact]
        public void ReadSkipsCommentsAndLinesWithoutKeyAndKeepsTheLastValue()
        {
            // The comment, no-delimiter and empty-key lines should be dropped; " Key = a=b "
            // splits at its first '=' and trims to Key and a=b; the second Interval replaces 10
            // with 20.
            AppConfig config = Read("#Comment=1", "NoDelimiter", "=empty", " Key = a=b ", "Interval=10", "Interval=20");
            Assert.Equal("a=b", config.GetValue("Key"));
            Assert.Equal(20, config.GetIntValue("Interval"));
            // Missing keys read as an empty string, which shows the skipped lines were never
            // stored.
            Assert.Equal("", config.GetValue("#Comment"));
            Assert.Equal("", config.GetValue(""));
        }

        [Fact]
        public void DefaultsAreCopiedIntoTheSavedFileAndComeBackAfterRemoveKey()
        {
            AppConfig config = Read("AccessInterval=30");
            Assert.False(config.GetBoolValue(AppConfig.WriteAccess));
            config.SaveConfig();
            // The saved file holds exactly the key that was read plus the WriteAccess default, in
            // this order.
            Assert.Equal(new[] { "AccessInterval=30", "WriteAccess=false" }, File.ReadAllLines(file));
            config.RemoveKey(AppConfig.AccessInterval);
            // Once the key is removed, the getter returns the default 60 rather than 0.
            Assert.Equal(60, config.GetIntValue(AppConfig.AccessInterval));
        }

        [Fact]
        public void TypedGettersFallBackWhenTheValueDoesNotParse()
        {
            AppConfig config = Read("Value=abc");
            Assert.False(config.GetBoolValue("Value"));
            Assert.Equal(0, config.GetIntValue("Value"));
            Assert.Equal(0L, config.GetLongValue("Value"));
            // Unparseable text gives false, zero or null instead of throwing.
            Assert.Null(config.GetDateTimeValue("Value"));
        }

        [Fact]
        public void NonAsciiValueComesBackAsSaved()
        {
            // Windows reads with its ANSI code page by default; US-ASCII, Mono's default outside a
            // UTF-8 locale, stands in for it.
            FieldInfo defaultEncoding = typeof(Encoding).GetField("defaultEncoding", BindingFlags.NonPublic | BindingFlags.Static);
            object systemDefault = defaultEncoding.GetValue(null);
            defaultEncoding.SetValue(null, Encoding.ASCII);
            try
            {
                AppConfig config = Read();
                config.SetValue(AppConfig.DriveSetting, "/media/ドライブ*");
                config.SaveConfig();
                // A second fresh instance rereads the saved file, so the value must survive both
                // the write and the read under the ASCII default.
                Assert.Equal("/media/ドライブ*", ((AppConfig)Activator.CreateInstance(typeof(AppConfig), true)).GetValue(AppConfig.DriveSetting));
            }
            finally
            {
                // The process-wide default is restored even if an assertion fails.
                defaultEncoding.SetValue(null, systemDefault);
            }
        }

        [Fact]
        public void IniThatCannotBeWrittenLeavesTheDefaults()
        {
            // Even root can't open a folder for writing, as a user can't a file in a read-only folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            configFilePath.SetValue(null, folder);
            // The constructor must not throw when the path is a folder, and the folder is deleted
            // before the assertion so it does not outlive the test.
            AppConfig config = (AppConfig)Activator.CreateInstance(typeof(AppConfig), true);
            Directory.Delete(folder);
            Assert.Equal(60, config.GetIntValue(AppConfig.AccessInterval));
        }
    }
}
