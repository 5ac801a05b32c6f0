using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace PeriodicAccess.Tests
{
    /// <summary>
    /// Each test reads its own file into a new AppConfig, made the way the singleton makes its one.
    /// </summary>
    public class AppConfigTests : IDisposable
    {
        private static readonly FieldInfo configFilePath = typeof(AppConfig).GetField("configFilePath", BindingFlags.NonPublic | BindingFlags.Static);
        // Passing the singleton makes it read the working folder's file before the path changes.
        private readonly string savedPath = (string)configFilePath.GetValue(AppConfig.Instance);
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            configFilePath.SetValue(null, savedPath);
            File.Delete(file);
        }

        private AppConfig Read(params string[] lines)
        {
            File.WriteAllLines(file, lines);
            configFilePath.SetValue(null, file);
            return (AppConfig)Activator.CreateInstance(typeof(AppConfig), true);
        }

        [Fact]
        public void ReadSkipsCommentsAndLinesWithoutKeyAndKeepsTheLastValue()
        {
            AppConfig config = Read("#Comment=1", "NoDelimiter", "=empty", " Key = a=b ", "Interval=10", "Interval=20");
            Assert.Equal("a=b", config.GetValue("Key"));
            Assert.Equal(20, config.GetIntValue("Interval"));
            Assert.Equal("", config.GetValue("#Comment"));
            Assert.Equal("", config.GetValue(""));
        }

        [Fact]
        public void DefaultsAreCopiedIntoTheSavedFileAndComeBackAfterRemoveKey()
        {
            AppConfig config = Read("AccessInterval=30");
            Assert.False(config.GetBoolValue(AppConfig.WriteAccess));
            config.SaveConfig();
            Assert.Equal(new[] { "AccessInterval=30", "WriteAccess=false" }, File.ReadAllLines(file));
            config.RemoveKey(AppConfig.AccessInterval);
            Assert.Equal(60, config.GetIntValue(AppConfig.AccessInterval));
        }

        [Fact]
        public void TypedGettersFallBackWhenTheValueDoesNotParse()
        {
            AppConfig config = Read("Value=abc");
            Assert.False(config.GetBoolValue("Value"));
            Assert.Equal(0, config.GetIntValue("Value"));
            Assert.Equal(0L, config.GetLongValue("Value"));
            Assert.Null(config.GetDateTimeValue("Value"));
        }
    }
}
