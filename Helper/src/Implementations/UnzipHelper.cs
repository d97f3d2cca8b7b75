/*
 * Extracts zip archives, either from a file in the store or from a resource embedded in an
 * assembly, and writes the entries through the MvvmCross file store. Both public methods open a
 * stream and pass it to one shared extractor. The extractor walks the entries in order, creates
 * folders, copies file contents and skips any entry name that would resolve outside the output
 * folder. The result is true only if at least one file was written and no exception occurred.
 */
using System.IO;
using Helper.Interfaces;
using Helper.Extensions;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using System.Reflection;

namespace Helper.Implementations
{
    public class UnzipHelper : IUnzipHelper
    {
        private IMvxFileStore _fileStore;
        private IRessourceHelper _ressourceHelper;

        public UnzipHelper(IMvxFileStore fileStore, IRessourceHelper ressourceHelper)
        {
            _fileStore = fileStore;
            _ressourceHelper = ressourceHelper;
        }

        public async Task<bool> UnzipFile(string zipFilePath)
        {
            bool res = false;

            // Entries are written into the folder that holds the archive.
            string outputFolderName = Path.GetDirectoryName(zipFilePath);

            nameof(UnzipHelper).Log("Unziping data to: " + outputFolderName);
            // Yielding first makes the rest, including the synchronous extraction, run after a
            // task has been handed back to the caller.
            await Task.Yield();

            using (var zipFileStream = _fileStore.OpenRead(zipFilePath))
            {
                res = unzipFile(zipFileStream, outputFolderName);
            }

            return res;
        }

        public async Task<bool> UnzipBundledRessource(Assembly assemblyContainingZip, string zipfileName, string outputFolderName = "")
        {
            bool res = false;

            // The file store turns the relative folder name into a native path before extraction
            // begins.
            string outputFolderRoot = _fileStore.NativePath(outputFolderName);

            await Task.Yield();

            using (var zipFileStream = _ressourceHelper.GetEmbeddedResourceStream(assemblyContainingZip, zipfileName))
            {
                res = unzipFile(zipFileStream, outputFolderRoot);
            }

            return res;
        }

        private bool unzipFile(Stream zipFileStream, string outputDirPath)
        {
            bool success = false;

            try
            {
                using (var s = new ZipInputStream(zipFileStream))
                {
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // A rejected entry is skipped without notice, and extraction goes on with
                        // the next one.
                        if (!isRelativeInsideFolder(theEntry.Name))
                        {
                            continue;
                        }

                        string directoryName = Path.GetDirectoryName(theEntry.Name);
                        string fileName = Path.GetFileName(theEntry.Name);
                        // For "img/logo.png" this creates "img" under the output folder. A
                        // folder-only entry such as "img/" has an empty file name, so it writes no
                        // file.
                        if (directoryName.Length > 0)
                        {
                            string dirPath = Path.Combine(outputDirPath, directoryName);
                            _fileStore.EnsureFolderExists(dirPath);
                        }

                        if (fileName != String.Empty)
                        {
                            string pathToFile = Path.Combine(outputDirPath, theEntry.Name);
                            using (Stream streamWriter = _fileStore.OpenWrite(pathToFile))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Read returns 0 at the end of the current entry, so a
                                    // 5000-byte entry is copied in chunks of 2048, 2048 and 904
                                    // bytes.
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // This is set after any file is written, so an archive holding
                                // only folders or skipped entries returns false.
                                success = true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as one from a corrupt archive or a failed write, makes the
                // result false. Files written before the exception are left in place.
                success = false;
            }

            return success;
        }

        private static bool isRelativeInsideFolder(string entryName)
        {
            if (entryName == null)
            {
                return false;
            }

            // Names that start with a slash or backslash, rooted names and drive-style names such
            // as "C:x" are rejected.
            if (entryName.StartsWith("/") || entryName.StartsWith("\\") || Path.IsPathRooted(entryName)
                || (entryName.Length >= 2 && entryName[1] == ':'))
            {
                return false;
            }

            // Both kinds of separator are checked, so "a/../b" and "a\..\b" are refused while
            // "a/b.txt" passes.
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..")
                {
                    return false;
                }
            }

            return true;
        }
    }
}
