using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace UpdateThread.Tests
{
    // A temporary copy of the built program folder (program/), where the programs run as a user runs them.
    static class ProgramFolder
    {
        static readonly string Built = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "program"));

        public static string Copy()
        {
            string dir = Path.Combine(Path.GetTempPath(), "update-test-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Built, dir);
            return dir;
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from))
                CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
        }

        // A package as the updater expects it: entries given as name, content, name, content...
        public static void Zip(string path, params string[] entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
                for (int i = 0; i < entries.Length; i += 2)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entries[i]).Open()))
                        writer.Write(entries[i + 1]);
        }

        // Runs "mono exe args" in dir and returns its output once every process that holds it
        // (the programs it starts in turn too) has ended; the wait is bounded and the process ended by its id.
        public static string Run(string dir, string exe, string args = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + " " + args);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(info);
            try
            {
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(output.Wait(60000) && process.WaitForExit(10000), exe + " did not finish in time");
                return output.Result;
            }
            finally
            {
                if (!process.HasExited)
                    process.Kill();
                process.Close();
            }
        }
    }
}
