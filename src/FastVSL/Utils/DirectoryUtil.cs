/*
 * Copies a directory's files into a destination folder, creating it if needed, and with
 * copySubDirs recurses through every subdirectory level.
 */
using System.IO;

namespace FastVSL.Utils
{
  public static class DirectoryUtil
  {
    public static void Copy(string sourceDirName, string destDirName, bool copySubDirs)
    {
      var dir = new DirectoryInfo(sourceDirName);

      if (!dir.Exists) throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);

      // Subdirectories are listed before the destination is created, so a destination made inside
      // the source is not in this list.
      var dirs = dir.GetDirectories();

      if (!Directory.Exists(destDirName)) Directory.CreateDirectory(destDirName);

      var files = dir.GetFiles();
      foreach (var file in files)
      {
        var destPath = Path.Combine(destDirName, file.Name);
        // Overwrite is false, so a file already present at the destination throws.
        file.CopyTo(destPath, false);
      }

      if (!copySubDirs) return;

      foreach (var subdir in dirs)
      {
        var destPath = Path.Combine(destDirName, subdir.Name);
        Copy(subdir.FullName, destPath, true);
      }
    }
  }
}
