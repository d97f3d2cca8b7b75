using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Applications.Shared.Model
{
    /// <summary>
    /// Utility class to help with directories.
    /// </summary>
    public abstract class DirectoryHelper
    {
        /// <summary>
        /// Special folder constants.
        /// 
        /// CSIDL_COMMON_APPDATA            0x0023 Application data for all users
        /// CSIDL_COMMON_DOCUMENTS          0x002e My Documents for all users
        /// 
        /// </summary>
        private const int CSIDL_COMMON_APPDATA = 0x0023;

        /// <summary>
        /// 
        /// CSIDL_COMMON_DOCUMENTS          0x002e My Documents for all users
        /// 
        /// </summary>
        private const int CSIDL_COMMON_DOCUMENTS = 0x002e;

        /// <summary>
        /// Get the full path to the common application data document directory.
        /// </summary>
        /// <returns>The full path to the directory.</returns>
        public static string GetCommonAppDataFolderPath()
        {
            // 1024 characters is well above the MAX_PATH buffer of 260 that SHGetSpecialFolderPath
            // needs.
            var sb = new StringBuilder(1024);
            // fCreate is false, so a missing folder is not created. The success flag is not
            // checked, so a failed call returns whatever the buffer holds.
            bool tmp = SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_COMMON_APPDATA, false);

            return sb.ToString();
        }

        /// <summary>
        /// Get the full path to the common documents directory.
        /// </summary>
        /// <returns>The full path to the directory.</returns>
        public static string GetCommonDocumentsFolderPath()
        {
            var sb = new StringBuilder(1024);
            bool tmp = SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_COMMON_DOCUMENTS, false);

            return sb.ToString();
        }

        /// <summary> 
        /// Method to delete files from a given directory based on the file creation date.
        /// </summary>
        /// 
        /// <param name="path">Full path of the directory to be searched.</param>
        /// <param name="pattern">Full file name pattern for example "ILEC001.*".</param>
        /// <param name="timeCut">Files created before this are deleted.</param>
        /// <returns>Number of files deleted.</returns>
        /// 
        public static int DeleteFilesCreatedBefore(string path, string pattern, DateTime timeCut)
        {
            int numFilesDeleted = 0;

            try
            {
                // A missing or unreadable directory throws here, and the outer catch turns that
                // into a count of 0.
                var di = new DirectoryInfo(path);
                FileInfo[] files = di.GetFiles(pattern);

                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fi = files[i];

                    // The comparison is strictly earlier, so a file created exactly at timeCut is
                    // kept. CreationTime is local time, so timeCut should be local too, for
                    // example DateTime.Now.AddDays(-7) to remove files older than a week.
                    if (fi.CreationTime.CompareTo(timeCut) < 0)
                    {
                        // Each delete is caught on its own, so one locked or read-only file does
                        // not stop the rest, and it is not counted.
                        try
                        {
                            fi.Delete();
                            numFilesDeleted++;
                        }
                        catch (Exception)
                        {
                            // Can't delete it.
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return numFilesDeleted;
        }

        /// <summary>
        /// 
        /// Delete files from a given direcotry based on the file last write date.
        /// 
        /// </summary>
        /// 
        /// <param name="path">Full path of the directory to be searched.</param>
        /// 
        /// <param name="pattern">
        /// 
        /// Full file name pattern for example "ILEC001.*"
        /// 
        /// </param>
        /// 
        /// <param name="timeCut">Files last written before this are deleted.</param>
        /// 
        /// <returns>
        /// 
        /// Number of files deleted.
        /// 
        /// </returns>
        /// 
        public static int DeleteFilesLastWriteBefore(string path, string pattern, DateTime timeCut)
        {
            int numFilesDeleted = 0;

            try
            {
                var di = new DirectoryInfo(path);
                FileInfo[] files = di.GetFiles(pattern);

                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fi = files[i];

                    // The cutoff uses last write time rather than creation time, and the same
                    // strict, local-time comparison applies.
                    if (fi.LastWriteTime.CompareTo(timeCut) < 0)
                    {
                        try
                        {
                            fi.Delete();
                            numFilesDeleted++;
                        }
                        catch (Exception)
                        {
                            // Can't delete it.
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return numFilesDeleted;
        }

        /// <summary>
        /// CharSet.Auto binds to the Unicode SHGetSpecialFolderPathW on NT-based Windows.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
    }
}
