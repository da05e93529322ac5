/*
 * Each test runs EasyTest.exe in a fresh copy of the program folder against an FtpServer whose
 * Version.txt says 2 and which holds 1.zip and 2.zip. The first test starts with no local version,
 * so both packages are expected to be fetched and applied; the second records version 2 first, so
 * nothing should change.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace UpdateThread.Tests
{
    // The main program's update call, UpdateForStatic.StartThread, as the stand-in EasyTest.exe makes it.
    public class DownloadTests
    {
        [Fact]
        public void EasyTestDownloadsNewerPackagesAndUpdateExeAppliesThem()
        {
            using (FtpServer server = new FtpServer())
            {
                string dir = ProgramFolder.Copy();

                // Run returns once wget, Update.exe and the restarted EasyTest.exe have ended too.
                string output = ProgramFolder.Run(dir, "EasyTest.exe", server.Address + " update secret");

                // a.txt is in both packages, so "v2" shows 2.zip was applied after 1.zip.
                Assert.Equal("v2", File.ReadAllText(Path.Combine(dir, "a.txt")));
                // b.txt exists only in 1.zip, so it must survive the later package.
                Assert.Equal("s1", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
                // The packages are expected to be gone from ETUP, leaving Version.txt alone.
                Assert.Equal(new[] { Path.Combine(dir, "ETUP", "Version.txt") }, Directory.GetFiles(Path.Combine(dir, "ETUP")));
                Assert.Equal("2", File.ReadAllText(Path.Combine(dir, "ETUP", "Version.txt")));
                Assert.Equal(2, Regex.Matches(output, "EasyTest started").Count);
            }
        }

        [Fact]
        public void EasyTestUpToDateDownloadsNothingAndStartsNoUpdate()
        {
            using (FtpServer server = new FtpServer())
            {
                string dir = ProgramFolder.Copy();
                // Writing the server's version, 2, makes the local copy current.
                Directory.CreateDirectory(Path.Combine(dir, "ETUP"));
                File.WriteAllText(Path.Combine(dir, "ETUP", "Version.txt"), "2");

                string output = ProgramFolder.Run(dir, "EasyTest.exe", server.Address + " update secret");

                Assert.Single(Directory.GetFiles(Path.Combine(dir, "ETUP")));
                Assert.False(File.Exists(Path.Combine(dir, "Ftplog.txt")));
                // One start only: no update, so no restart.
                Assert.Single(Regex.Matches(output, "EasyTest started"));
            }
        }
    }
}
