/*
 * Exercises FileUtils against real files under a fresh temporary folder. It covers creating and
 * deleting files and folder trees, summing folder sizes, listing folder contents with exclusions
 * and errors, and formatting byte counts. Each test gets its own instance and so its own random
 * root, which Dispose removes recursively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace PeriodicAccess.Tests
{
    public class FileUtilsTests : IDisposable
    {
        /// <summary>
        /// Nothing creates this folder until Write or a call under test does, so Dispose checks
        /// that it exists first.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Creates any missing parent folders and then a file of the given number of zero bytes;
        /// the byte counts drive the size sums below.
        /// </summary>
        private string Write(string relativePath, int bytes)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        [Fact]
        public void CreteEmptyFileMakesTheFoldersAndNeverTruncates()
        {
            string path = Path.Combine(root, "a", "b", "c.txt");
            FileUtils.CreteEmptyFile(path);
            Assert.Equal(0, new FileInfo(path).Length);
            // Writing one character and calling again shows that an existing file keeps its
            // content rather than being emptied.
            File.WriteAllText(path, "x");
            FileUtils.CreteEmptyFile(path);
            Assert.Equal("x", File.ReadAllText(path));
        }

        [Fact]
        public void DeleteRemovesReadOnlyFilesAndFolderTrees()
        {
            string file = Write("file.txt", 1);
            File.SetAttributes(file, FileAttributes.ReadOnly);
            FileUtils.DeleteFile(file);
            Assert.False(File.Exists(file));
            // A second delete of the file, which is now missing, must not throw.
            FileUtils.DeleteFile(file);

            // A read-only file two levels down shows that DeleteDirectory clears such files inside
            // the tree and removes the root itself.
            File.SetAttributes(Write("sub/deep/file.txt", 1), FileAttributes.ReadOnly);
            FileUtils.DeleteDirectory(root);
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void GetDirectorySizeCountsFilesAndBytesLeavingOutExcludedFolders()
        {
            Write("a.txt", 10);
            Write("sub/b.txt", 5);
            Write("sub/deep/c.txt", 3);
            Write("skip/d.txt", 7);
            DirectoryInfo dir = new DirectoryInfo(root);
            // Results are {file count, total bytes}. All four files give 10+5+3+7 = 25, and a
            // non-recursive call sees only a.txt. Excluding skip and sub/deep leaves a.txt and
            // sub/b.txt, which gives 10+5 = 15.
            Assert.Equal(new long[] { 4, 25 }, FileUtils.GetDirectorySize(dir));
            Assert.Equal(new long[] { 1, 10 }, FileUtils.GetDirectorySize(dir, false));
            List<string> excluded = new List<string> { Path.Combine(root, "skip"), Path.Combine(root, "sub", "deep") };
            Assert.Equal(new long[] { 2, 15 }, FileUtils.GetDirectorySize(dir, true, excluded));
        }

        [Fact]
        public void GetDirFilesPathListsFoldersFirstDropsExcludedAndRecordsErrors()
        {
            string file = Write("sub/b.txt", 1);
            Write("skip/d.txt", 1);
            List<string> errors = new List<string>();
            List<string> excluded = new List<string> { Path.Combine(root, "skip") };
            // The folder sub comes before its file, and skip is left out together with its file.
            // errors stays empty here, so the later check sees only the missing path.
            Assert.Equal(new[] { Path.Combine(root, "sub"), file }, FileUtils.GetDirFilesPath(root, errors, excluded, true));

            string missing = Path.Combine(root, "missing");
            // A missing folder yields an empty list and adds its own path to errors.
            Assert.Empty(FileUtils.GetDirFilesPath(missing, errors));
            Assert.Equal(new[] { missing }, errors);
        }

        [Fact]
        public void ConvertToDataSizePicksUnitDecimalsAndGrouping()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The culture is pinned so that the decimal and group separators are predictable, and
            // it is restored afterwards.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // 1000 is under 1024, so it stays in bytes with grouping on by default; 1536/1024
                // = 1.5 gives 1.5K.
                Assert.Equal("1,000.0", FileUtils.ConvertToDataSize(1000));
                Assert.Equal("1.5K", FileUtils.ConvertToDataSize(1536));
                Assert.Equal("1.0M", FileUtils.ConvertToDataSize(1L << 20));
                Assert.Equal("3.0G", FileUtils.ConvertToDataSize(3L << 30));
                Assert.Equal("2.0T", FileUtils.ConvertToDataSize(2L << 40));
                // With a forced unit, values below 1 get two decimals (512/1024 = 0.50). The last
                // argument switches grouping, as 1024.0G against 1,024.0T shows.
                Assert.Equal("0.50K", FileUtils.ConvertToDataSize(512, FileUtils.SizeSuffix.KILO, true));
                Assert.Equal("0.50M", FileUtils.ConvertToDataSize(1L << 19, FileUtils.SizeSuffix.MEGA, false));
                Assert.Equal("1024.0G", FileUtils.ConvertToDataSize(1L << 40, FileUtils.SizeSuffix.GIGA, false));
                Assert.Equal("1,024.0T", FileUtils.ConvertToDataSize(1L << 50, FileUtils.SizeSuffix.TERA, true));
                Assert.Equal("1536.0", FileUtils.ConvertToDataSize(1536, FileUtils.SizeSuffix.NONE, false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
