/*
 * Writes a directory tree into a new tar archive, with entry names relative to the source
 * directory. The source's own files go first, then each subdirectory depth-first. Each
 * subdirectory is written as a directory entry followed by its files and then its children.
 */
using System.IO;
using tar_cs;

namespace FastVSL.Utils
{
    public static class TarUtil
    {
        /// <summary>
        /// Creates a new archive from the single directory.
        /// </summary>
        /// <exception cref="DirectoryNotFoundException">
        /// Source directory does not exist or could not be found.
        /// </exception>
        public static void ArchiveDirectory(string sourceDirName, string archiveName)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: " + sourceDirName);
            }

            // File.Create replaces any existing archive with the same name.
            using (var stream = File.Create(archiveName))
            using (var writer = new TarWriter(stream))
            {
                TarUtil.WriteFiles(writer, dir.GetFiles(), string.Empty);

                var dirs = dir.GetDirectories();

                foreach (var subDir in dirs)
                {
                    // Subdirectories start from an empty root, so the source directory's own name
                    // never appears in entry names: source/a.txt and source/sub/b.txt become
                    // a.txt, sub and sub/b.txt.
                    TarUtil.WriteDirectory(writer, subDir, string.Empty);
                }
            }
        }

        private static void WriteFiles(TarWriter writer, FileInfo[] files, string rootDirName)
        {
            foreach (var fileInfo in files)
            {
                using (var file = fileInfo.OpenRead())
                {
                    // Path.Combine with an empty root yields just the file name, e.g. a.txt.
                    var fileName = Path.Combine(rootDirName, fileInfo.Name);
                    //Avoid `lbzip2: Data encapsulated in tar archive has been modified, aborting.`
                    fileName = fileName.Replace(Path.DirectorySeparatorChar, '/');

                    writer.Write(file, fileInfo.Length, fileName);
                }
            }
        }

        private static void WriteDirectory(TarWriter writer, DirectoryInfo subDir, string rootDirName)
        {
            var subDirName = Path.Combine(rootDirName, subDir.Name);
            // Each directory entry comes before the files and subdirectories under it.
            writer.WriteDirectoryEntry(subDirName);

            //Files
            TarUtil.WriteFiles(writer, subDir.GetFiles(), subDirName);

            var dirs = subDir.GetDirectories();

            foreach (var childDir in dirs)
            {
                TarUtil.WriteDirectory(writer, childDir, subDirName);
            }
        }
    }
}
