/*
 * Calls Ftp directly against an FtpServer, with the client's base address at Resourcepool/. One
 * test checks name and detail listings, a local folder check and root reachability, both while the
 * server runs and after it stops; the other checks a recursive download of a folder tree.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace UpdateThread.Tests
{
    public class FtpTests
    {
        [Fact]
        public void ListingsAndFolderChecksAnswerFromTheServer()
        {
            string appPath = ProgramFolder.Copy();
            // Declared outside the using so the same client can be tried again after the server is
            // disposed.
            Ftp ftp;
            using (FtpServer server = new FtpServer())
            {
                ftp = new Ftp("ftp://" + server.Address + "/Resourcepool/", "update", "secret", appPath);

                Assert.Equal(new[] { "ETUP" }, ftp.GetFileList());
                // Sorted because the server's listing order is not relied on.
                Assert.Equal(new[] { "1.zip", "2.zip", "Version.txt" }, ftp.GetFileList("ETUP").OrderBy(name => name));
                // Detail lines are expected in Unix listing form: a folder's line starts with "d"
                // and ends with its name.
                Assert.Contains(ftp.GetFilesDetailList(), line => line.StartsWith("d") && line.EndsWith(" ETUP"));
                Assert.Contains(ftp.GetFilesDetailList("ETUP"), line => line.EndsWith(" Version.txt"));
                // Takes a local path ending in a backslash; the copied program folder is expected
                // to hold ETUP.
                Assert.True(ftp.JudgeDirExistsFolder(Path.Combine(appPath, "ETUP") + "\\", ""));
                Assert.False(ftp.JudgeDirExistsFolder(Path.Combine(appPath, "Missing") + "\\", ""));
                Assert.True(ftp.JudgeRootExists());
            }
            // nothing listens on the server's port any more
            Assert.False(ftp.JudgeRootExists());
        }

        [Fact]
        public void RecursiveDownloadFetchesAFolderWithItsSubfolder()
        {
            string appPath = ProgramFolder.Copy();
            using (FtpServer server = new FtpServer())
            {
                // The files are written into the served root on disk, so the running server lists
                // them.
                Directory.CreateDirectory(Path.Combine(server.Root, "Resourcepool", "pkg", "sub"));
                File.WriteAllText(Path.Combine(server.Root, "Resourcepool", "pkg", "a.txt"), "a");
                File.WriteAllText(Path.Combine(server.Root, "Resourcepool", "pkg", "sub", "b.txt"), "b");
                Ftp ftp = new Ftp("ftp://" + server.Address + "/Resourcepool/", "update", "secret", appPath);

                // Expects pkg to be recreated under appPath with its sub folder.
                Assert.True(ftp.RecursiveDownload("pkg", appPath + "\\"));

                Assert.Equal("a", File.ReadAllText(Path.Combine(appPath, "pkg", "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(appPath, "pkg", "sub", "b.txt")));
            }
        }
    }
}
