/*
 * Resolves the machine-wide application-data and shared-documents folders through the shell32
 * SHGetSpecialFolderPath call. It also deletes files in one directory whose creation or last-write
 * time is earlier than a cutoff. The two delete methods share the same shape: they never throw,
 * skip files that cannot be deleted and return how many were removed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Applications.Shared.Model
{
    public abstract class DirectoryHelper
    {
        private const int MAX_PATH = 260;
        
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
        private const int CSIDL_COMMON_APPDATA = 0x0023;
        private const int CSIDL_COMMON_DOCUMENTS = 0x002e;

        public static string GetCommonAppDataFolderPath()
        {
            // The buffer holds MAX_PATH characters for the shell call to write into, and passing
            // false for fCreate means a missing folder is not created.
            StringBuilder szPath = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_COMMON_APPDATA, false);
            return szPath.ToString();
        }

        public static string GetCommonDocumentsFolderPath()
        {
            StringBuilder szPath = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_COMMON_DOCUMENTS, false);
            return szPath.ToString();
        }

        /// <summary> Deletes all the files matching pattern found in path which were created before timeCut </summary>
        public static int DeleteFilesCreatedBefore(string path, string pattern, DateTime timeCut)
        {
            int count = 0;

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                // GetFiles searches only the top directory, not subfolders. A missing directory or
                // invalid pattern throws here and lands in the outer catch, giving 0.
                FileInfo[] fileInfos = directoryInfo.GetFiles(pattern);
                for (int i = 0; i < fileInfos.Length; ++i)
                {
                    FileInfo fileInfo = fileInfos[i];
                    // Only strictly earlier files are deleted: with timeCut 09:00, a file created
                    // at 09:00 is kept and one created at 08:59 is deleted. CreationTime is local
                    // time.
                    if (fileInfo.CreationTime.CompareTo(timeCut) < 0)
                    {
                        try
                        {
                            fileInfo.Delete();
                            // A file is counted only after Delete returns, so locked or read-only
                            // files that throw are skipped and not counted.
                            ++count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return count;
        }

        /// <summary> Deletes all the files matching pattern found in path which were last written before timeCut </summary>
        public static int DeleteFilesLastWriteBefore(string path, string pattern, DateTime timeCut)
        {
            int count = 0;

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                FileInfo[] fileInfos = directoryInfo.GetFiles(pattern);
                for (int i = 0; i < fileInfos.Length; ++i)
                {
                    FileInfo fileInfo = fileInfos[i];
                    // Same rule as above, but applied to the last-write time.
                    if (fileInfo.LastWriteTime.CompareTo(timeCut) < 0)
                    {
                        try
                        {
                            fileInfo.Delete();
                            ++count;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return count;
        }
    }
}
