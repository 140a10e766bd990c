using System;
using System.IO;

namespace EvleNor
{
  public static class FileSystemUtil
  {
    //From https://msdn.microsoft.com/en-us/library/bb762914.aspx
    public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
      DirectoryInfo dir = new DirectoryInfo(sourceDirName);

      if (!dir.Exists)
      {
        // Checked first so nothing is created at the destination when the source is missing.
        throw new DirectoryNotFoundException(
          "Source directory does not exist or could not be found: " + sourceDirName);
      }

      // Get the subdirectories for the specified directory.
      DirectoryInfo[] dirs = dir.GetDirectories();

      // If the destination directory doesn't exist, create it. 
      if (!Directory.Exists(destDirName))
      {
        Directory.CreateDirectory(destDirName);
      }

      // Get the files in the directory and copy them to the new location.
      FileInfo[] files = dir.GetFiles();
      foreach (FileInfo file in files)
      {
        string temppath = Path.Combine(destDirName, file.Name);
        // Overwrite is false, so an existing file at the destination throws and stops the copy
        // partway.
        file.CopyTo(temppath, false);
      }

      // If copying subdirectories, copy them and their contents to new location. 
      if (copySubDirs)
      {
        foreach (DirectoryInfo subdir in dirs)
        {
          string temppath = Path.Combine(destDirName, subdir.Name);
          // Recursion passes copySubDirs on, so the whole tree below is copied.
          DirectoryCopy(subdir.FullName, temppath, copySubDirs);
        }
      }
    }
  }
}
