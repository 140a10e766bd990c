/*
 * Unpacks zip files to a folder and packs a folder into a zip, turning failures into integer codes
 * instead of exceptions. ExtractToDirectory returns 0 on success, -1 when the archive cannot be
 * read as a zip and -2 for any other error, which DoUnzip treats as failure; CompressDir returns 0
 * or -1. Extraction is synchronous and, in overwrite mode, writes entries one by one, so files
 * written before a failure stay on disk.
 */
using System;
using System.IO.Compression;

using UnityEngine;

namespace EvleNor.Helpers
{
    public static class ZipArchiveExtensions
    {
        public static int ExtractToDirectory(string zipFileName, string destinationDirectoryName, bool overwrite)
        {
            System.IO.FileStream fs = new System.IO.FileStream(zipFileName, System.IO.FileMode.Open);
            try
            {
                System.IO.Compression.ZipArchive zipFile = new System.IO.Compression.ZipArchive(fs, System.IO.Compression.ZipArchiveMode.Read, false, System.Text.Encoding.UTF8);
                if (!overwrite)
                {
                    // The framework extraction throws if a target file exists, and that
                    // IOException lands in the general catch and gives -2.
                    zipFile.ExtractToDirectory(destinationDirectoryName);
                    fs.Close();
                    return 0;
                }

                string destinationRoot = System.IO.Path.GetFullPath(destinationDirectoryName);
                // The trailing separator makes the prefix test exact, so /tmp/out/ does not also
                // accept /tmp/outside/.
                if (!destinationRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    destinationRoot += System.IO.Path.DirectorySeparatorChar;

                foreach (var file in zipFile.Entries)
                {
                    var completeFileName = System.IO.Path.GetFullPath(System.IO.Path.Combine(destinationDirectoryName, file.FullName));
                    // An entry that resolves outside the root, e.g. ../x from /tmp/out giving
                    // /tmp/x, throws, and the general catch turns this into -2.
                    if (!completeFileName.StartsWith(destinationRoot, StringComparison.Ordinal))
                        throw new System.IO.IOException("Entry " + file.FullName + " lies outside the destination directory.");

                    var directory = System.IO.Path.GetDirectoryName(completeFileName);

                    if (!System.IO.Directory.Exists(directory))
                        System.IO.Directory.CreateDirectory(directory);

                    // Entries with an empty Name are folder entries, so only their directory is
                    // created.
                    if (file.Name != "")
                        file.ExtractToFile(completeFileName, true);
                }
            }
            catch (NotSupportedException)
            {
                Debug.Log("ZipArchiveExtensions:ExtractToDirectory::" + zipFileName + " threw a NotSupportedException and cannot be read");
                fs.Close();
                return -1;
            }
            catch (ObjectDisposedException)
            {
                Debug.Log("ZipArchiveExtensions:ExtractToDirectory::" + zipFileName + " threw a ObjectDisposedException and cannot be read");
                fs.Close();
                return -1;
            }
            catch (System.IO.InvalidDataException)
            {
                Debug.Log("ZipArchiveExtensions:ExtractToDirectory::" + zipFileName + " threw a InvalidDataException and cannot be read");
                fs.Close();
                return -1;
            }
            catch(Exception e)
            {
                Debug.Log("ZipArchiveExtensions::ExtractToDirectory::Exception "+e);
                fs.Close();
                return -2;
            }

            // this method is for things like the download scenario thing so keeping this method synchronous.
            fs.Close();
            return 0;
        }

        public static int CompressDir(this string fullDirectory, string newFilename, bool includeRoot = true)
        {
            Debug.Log("DownloadHelper::CompressDirNative::1");

            try
            {
                // includeRoot puts the folder's own name at the top of the archive; an existing
                // newFilename or a missing folder throws and gives -1.
                System.IO.Compression.ZipFile.CreateFromDirectory(fullDirectory, newFilename, System.IO.Compression.CompressionLevel.Fastest, includeRoot, System.Text.Encoding.UTF8);
                Debug.Log("DownloadHelper::CompressDirNative::2");
                return 0;
            }
            catch (Exception e)
            {
                Debug.Log("DownloadHelper::CompressDirNative::Threw exception "+e);
                return -1;
            }
        }
    }



}
