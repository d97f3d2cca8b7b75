/*
 * Wraps the Windows shell call that resolves special folders and offers bulk deletion of old files
 * by age. The two path getters ask shell32 for the all-users application data or documents folder,
 * creating it if absent, and return the text the buffer holds. Both delete methods list the files
 * in one directory that match a wildcard, delete those whose chosen timestamp is strictly older
 * than a cut-off, and report how many deletions succeeded, swallowing every exception.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Applications.Shared.Model
{
    public abstract class DirectoryHelper
    {
        /// <summary>
        /// Shell folder identifiers; only CSIDL_COMMON_APPDATA and CSIDL_COMMON_DOCUMENTS are used
        /// below, and CSIDL_MYDOCUMENTS shares the value of CSIDL_PERSONAL.
        /// </summary>
        const int CSIDL_DESKTOP =               0x0000;
        const int CSIDL_INTERNET =              0x0001;
        const int CSIDL_PROGRAMS =              0x0002;
        const int CSIDL_CONTROLS =              0x0003;
        const int CSIDL_PRINTERS =              0x0004;
        const int CSIDL_PERSONAL =              0x0005;
        const int CSIDL_FAVORITES =             0x0006;
        const int CSIDL_STARTUP =               0x0007;
        const int CSIDL_RECENT =                0x0008;
        const int CSIDL_SENDTO =                0x0009;
        const int CSIDL_BITBUCKET =             0x000a;
        const int CSIDL_STARTMENU =             0x000b;
        const int CSIDL_MYDOCUMENTS =           0x0005;
        const int CSIDL_MYMUSIC =               0x000d;
        const int CSIDL_MYVIDEO =               0x000e;
        const int CSIDL_DESKTOPDIRECTORY =      0x0010;
        const int CSIDL_DRIVES =                0x0011;
        const int CSIDL_NETWORK =               0x0012;
        const int CSIDL_NETHOOD =               0x0013;
        const int CSIDL_FONTS =                 0x0014;
        const int CSIDL_TEMPLATES =             0x0015;
        const int CSIDL_COMMON_STARTMENU =      0x0016;
        const int CSIDL_COMMON_PROGRAMS =       0x0017;
        const int CSIDL_COMMON_STARTUP =        0x0018;
        const int CSIDL_COMMON_DESKTOPDIRECTORY=0x0019;
        const int CSIDL_APPDATA =               0x001a;
        const int CSIDL_PRINTHOOD =             0x001b;
        const int CSIDL_LOCAL_APPDATA =         0x001c;
        const int CSIDL_ALTSTARTUP =            0x001d;
        const int CSIDL_COMMON_ALTSTARTUP =     0x001e;
        const int CSIDL_COMMON_FAVORITES =      0x001f;
        const int CSIDL_INTERNET_CACHE =        0x0020;
        const int CSIDL_COOKIES =               0x0021;
        const int CSIDL_HISTORY =               0x0022;
        const int CSIDL_COMMON_APPDATA =        0x0023;
        const int CSIDL_WINDOWS =               0x0024;
        const int CSIDL_SYSTEM =                0x0025;
        const int CSIDL_PROGRAM_FILES =         0x0026;
        const int CSIDL_MYPICTURES =            0x0027;
        const int CSIDL_PROFILE =               0x0028;
        const int CSIDL_SYSTEMX86 =             0x0029;
        const int CSIDL_PROGRAM_FILESX86 =      0x002a;
        const int CSIDL_PROGRAM_FILES_COMMON =  0x002b;
        const int CSIDL_PROGRAM_FILES_COMMONX86=0x002c;
        const int CSIDL_COMMON_TEMPLATES =      0x002d;
        const int CSIDL_COMMON_DOCUMENTS =      0x002e;
        const int CSIDL_COMMON_ADMINTOOLS =     0x002f;
        const int CSIDL_ADMINTOOLS =            0x0030;
        const int CSIDL_CONNECTIONS =           0x0031;
        const int CSIDL_COMMON_MUSIC =          0x0035;
        const int CSIDL_COMMON_PICTURES =       0x0036;
        const int CSIDL_COMMON_VIDEO =          0x0037;
        const int CSIDL_RESOURCES =             0x0038;
        const int CSIDL_RESOURCES_LOCALIZED =   0x0039;
        const int CSIDL_COMMON_OEM_LINKS =      0x003a;
        const int CSIDL_CDBURN_AREA =           0x003b;
        const int CSIDL_COMMON_ONLINEAVAILABLE= 0x003d;
        /// <summary>
        /// Flag bits that can be ORed into a folder identifier; none of the shown methods uses
        /// them.
        /// </summary>
        const int CSIDL_FLAG_PER_USER_INIT =    0x0800;
        const int CSIDL_FLAG_NO_ALIAS =         0x1000;
        const int CSIDL_FLAG_DONT_UNEXPAND =    0x2000;
        const int CSIDL_FLAG_DONT_VERIFY =      0x4000;
        const int CSIDL_FLAG_CREATE =           0x8000;

        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows, so the StringBuilder is
        /// filled as UTF-16; passing fCreate as true asks the shell to create the folder if it does
        /// not exist.
        /// </summary>
        [DllImportAttribute("shell32.dll", CharSet=CharSet.Auto)]
        // ReSharper disable once InconsistentNaming
        static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        public static string GetCommonAppDataFolderPath()
        {
            // The buffer capacity bounds the path the shell can write; 1024 characters is well
            // above the classic 260-character MAX_PATH.
            var stringBuilder = new StringBuilder(1024);
            SHGetSpecialFolderPath(IntPtr.Zero, stringBuilder, CSIDL_COMMON_APPDATA, true);
            return stringBuilder.ToString();
        }

        public static string GetCommonDocumentsFolderPath()
        {
            var stringBuilder = new StringBuilder(1024);
            SHGetSpecialFolderPath(IntPtr.Zero, stringBuilder, CSIDL_COMMON_DOCUMENTS, true);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the number of files actually removed. Files that fail to delete are skipped and
        /// not counted. A missing directory, an invalid path or a null pattern ends the method with
        /// the count reached so far, usually 0.
        /// </summary>
        public static int DeleteFilesCreatedBefore(string path, string pattern, DateTime timeCut)
        {
            var deletedFilesCount = 0;
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                var logFileInfoList = directoryInfo.GetFiles(pattern);
                for (var i = 0; i < logFileInfoList.Length; i++)
                {
                    var logFileInfo = logFileInfoList[i];
                    // Only strictly earlier files are deleted, so a file created exactly at
                    // timeCut stays. DateTime.CompareTo compares ticks and ignores Kind, so
                    // timeCut should be local time like CreationTime. Example: with files created
                    // at 09:00, 10:00 and 11:00 and timeCut at 10:00, only the 09:00 file goes and
                    // the method returns 1.
                    if (logFileInfo.CreationTime.CompareTo(timeCut) < 0)
                    {
                        // The per-file try lets one locked or read-only file fail without stopping
                        // the loop over the rest.
                        try
                        {
                            logFileInfo.Delete();
                            deletedFilesCount++;
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch (Exception) { }
                    }
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            { 
            }
            return deletedFilesCount;
        }

        /// <summary>
        /// Same contract as DeleteFilesCreatedBefore but ages files by LastWriteTime, so a file
        /// created long ago but written recently survives.
        /// </summary>
        public static int DeleteFilesLastWriteBefore(string path, string pattern, DateTime timeCut)
        {
            var deletedFilesCount = 0;
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                var logFileInfoList = directoryInfo.GetFiles(pattern);
                for (var i = 0; i < logFileInfoList.Length; i++)
                {
                    var logFileInfo = logFileInfoList[i];
                    // A file whose last write equals timeCut is kept, as is one written after it.
                    if (logFileInfo.LastWriteTime.CompareTo(timeCut) < 0)
                    {
                        try
                        {
                            logFileInfo.Delete();
                            deletedFilesCount++;
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch (Exception)
            {
            }
            return deletedFilesCount;
        }
    }
}
