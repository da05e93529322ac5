// Stand-in for the commercial zip library C1.C1Zip, which no registry serves here:
// only the members that ZipOper calls, the work handed on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        public C1ZipFile()
        {
            Entries = new C1ZipEntryCollection();
        }

        public C1ZipEntryCollection Entries { get; private set; }

        // The file is read only while the entries are extracted, so none stays open.
        public void Open(string fileName)
        {
            Entries.fileName = fileName;
        }

        // Nothing is held open, so closing only forgets the file.
        public void Close()
        {
            Entries.fileName = null;
        }
    }

    public class C1ZipEntryCollection
    {
        internal string fileName;

        // Unpacks every entry under destFolder, keeping the entries' folders and overwriting files that are there.
        public void ExtractFolder(string destFolder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(destFolder, entry.FullName.Replace('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (!path.EndsWith("/"))
                        entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
