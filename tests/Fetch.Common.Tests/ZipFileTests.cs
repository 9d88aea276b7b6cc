/*
 * Round-trips files through both ZipFile classes. A folder plus an added text entry is zipped and
 * then unzipped to a new folder, and a password-protected archive is unzipped with the same
 * password. Each test works in its own folder from TestFolders.New and compares the extracted text
 * with what it wrote.
 */
using System;
using System.IO;
using Xunit;

namespace Fetch.Common.Tests
{
    public class ZipFileTests
    {
        [Fact]
        public void AddFolderRunThenUnzipKeepsRelativePathsAndContents()
        {
            string root = TestFolders.New();
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "工资表");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");

            ZipFile zip = new ZipFile();
            zip.Zipname = Path.Combine(root, "all.zip");
            // Entries are expected relative to this folder, so source/sub/b.txt comes back as
            // target/sub/b.txt.
            zip.Unzipdir = source;
            zip.BackgroundTaskID = Guid.NewGuid();
            zip.AddFolder(source);
            zip.AddText("readme.txt", "工资说明");
            // Run writes the archive named by Zipname, holding the folder's files and the added
            // readme.txt.
            zip.Run();

            ZipFile unzip = new ZipFile();
            unzip.Zipname = Path.Combine(root, "all.zip");
            unzip.Unzipdir = Path.Combine(root, "target");
            // Unzip recreates sub/ under target and writes the added text as readme.txt at the top
            // level.
            unzip.Unzip();
            Assert.Equal("工资表", File.ReadAllText(Path.Combine(root, "target", "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(root, "target", "sub", "b.txt")));
            Assert.Equal("工资说明", File.ReadAllText(Path.Combine(root, "target", "readme.txt")));
        }

        [Fact]
        public void FileTransportZipWithPasswordUnzipsWithIt()
        {
            string root = TestFolders.New();
            string file = Path.Combine(root, "data.mdb");
            File.WriteAllText(file, "人员信息");

            Fetch.Common.FileTransport.ZipFile zip = new Fetch.Common.FileTransport.ZipFile();
            zip.Zipname = Path.Combine(root, "data.zip");
            zip.Password = "secret";
            zip.AddFile(file);
            zip.AddText("readme.txt", "人员说明");
            // The archive is written with the Password set above, and Unzip below needs the same
            // value.
            zip.Zip();

            Fetch.Common.FileTransport.ZipFile unzip = new Fetch.Common.FileTransport.ZipFile();
            unzip.Zipname = Path.Combine(root, "data.zip");
            unzip.Password = "secret";
            unzip.Unzipdir = Path.Combine(root, "out");
            unzip.Unzip();
            Assert.Equal("人员信息", File.ReadAllText(Path.Combine(root, "out", "data.mdb")));
            Assert.Equal("人员说明", File.ReadAllText(Path.Combine(root, "out", "readme.txt")));

            // an entry that cannot be written fails the unzip
            unzip.Unzipdir = Path.Combine(root, "taken");
            // A folder named data.mdb stands where the file has to go, so the write fails; the
            // exception's message must name the entry.
            Directory.CreateDirectory(Path.Combine(root, "taken", "data.mdb"));
            Assert.Contains("data.mdb", Assert.ThrowsAny<Exception>(() => unzip.Unzip()).Message);
        }
    }

    internal static class TestFolders
    {
        // A new empty folder under the system's temp folder
        public static string New()
        {
            // A GUID in N format (32 hex digits) keeps each folder separate from those of other
            // tests and runs.
            string dir = Path.Combine(Path.GetTempPath(), "fetch-common-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
