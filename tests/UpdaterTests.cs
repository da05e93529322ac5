/*
 * The first test places two packages in ETUP, runs Update.exe directly while a busy loop keeps
 * creating processes, and checks that the packages are applied in numeric order, cleaned up, and
 * that EasyTest restarts. The second checks that ExtractOper returns false and extracts nothing
 * for a missing file, a non-zip extension and a missing destination.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UpdateThread.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdateExeAppliesPackagesInVersionOrderAndRestartsEasyTest()
        {
            string dir = ProgramFolder.Copy();
            // 9 and 10 sort differently as text and as numbers, so "v10" in a.txt shows 10.zip was
            // applied last by number.
            ProgramFolder.Zip(Path.Combine(dir, "ETUP", "9.zip"), "Extract/a.txt", "v9", "Extract/sub/b.txt", "s9");
            ProgramFolder.Zip(Path.Combine(dir, "ETUP", "10.zip"), "Extract/a.txt", "v10");

            // on a busy machine: other programs start and end while Update.exe looks through the processes
            Process busy = Process.Start(new ProcessStartInfo("sh", "-c \"while :; do /bin/true; done\"") { UseShellExecute = false });
            string output;
            try
            {
                output = ProgramFolder.Run(dir, "Update.exe");
            }
            finally
            {
                // Killed in finally so the loop cannot outlive a failing run.
                busy.Kill();
                busy.Close();
            }

            Assert.Equal("v10", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("s9", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            // The packages' Extract folder is expected to be removed once its contents are in
            // place.
            Assert.False(Directory.Exists(Path.Combine(dir, "Extract")));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "ETUP")));
            Assert.Contains("EasyTest started", output);
        }

        [Fact]
        public void ExtractOperRefusesMissingFileOtherExtensionAndMissingFolder()
        {
            string dir = ProgramFolder.Copy();
            string zip = Path.Combine(dir, "ETUP", "1.zip");
            ProgramFolder.Zip(zip, "Extract/a.txt", "v1");
            // Same zip content under a .rar name, so only the extension differs.
            File.Copy(zip, Path.Combine(dir, "1.rar"));
            ZipOper oper = new ZipOper();

            Assert.False(oper.ExtractOper(Path.Combine(dir, "missing.zip"), dir));
            Assert.False(oper.ExtractOper(Path.Combine(dir, "1.rar"), dir));
            Assert.False(oper.ExtractOper(zip, Path.Combine(dir, "missing")));
            Assert.False(Directory.Exists(Path.Combine(dir, "Extract")));
        }
    }
}
