// Stand-in for the MvvmCross 5 File plugin (MvvmCross.Plugins.File): a file store on a folder of
// this machine.
using System.Collections.Generic;
using System.IO;

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        bool TryReadTextFile(string path, out string contents);
        bool Exists(string path);
        bool FolderExists(string folderPath);
        string NativePath(string path);
        IEnumerable<string> GetFilesIn(string folderPath);
        void EnsureFolderExists(string folderPath);
        void DeleteFile(string path);
        void DeleteFolder(string folderPath, bool recursive);
        Stream OpenRead(string path);
        Stream OpenWrite(string path);
    }

    /// <summary>
    /// Paths are relative to the base folder (absolute paths, as NativePath returns, stay as they are).
    /// </summary>
    public class MvxIoFileStoreBase : IMvxFileStore
    {
        private readonly bool appendDefaultPath;
        private readonly string basePath;

        public MvxIoFileStoreBase(bool appendDefaultPath, string basePath)
        {
            this.appendDefaultPath = appendDefaultPath;
            this.basePath = basePath;
        }

        protected string FullPath(string path)
        {
            return appendDefaultPath ? Path.Combine(basePath, path ?? string.Empty) : path;
        }

        public string NativePath(string path) => FullPath(path);

        public bool TryReadTextFile(string path, out string contents)
        {
            var fullPath = FullPath(path);
            if (!System.IO.File.Exists(fullPath))
            {
                contents = null;
                return false;
            }
            contents = System.IO.File.ReadAllText(fullPath);
            return true;
        }

        public bool Exists(string path) => System.IO.File.Exists(FullPath(path));

        public bool FolderExists(string folderPath) => Directory.Exists(FullPath(folderPath));

        public IEnumerable<string> GetFilesIn(string folderPath) => Directory.GetFiles(FullPath(folderPath));

        public void EnsureFolderExists(string folderPath) => Directory.CreateDirectory(FullPath(folderPath));

        public void DeleteFile(string path)
        {
            var fullPath = FullPath(path);
            if (System.IO.File.Exists(fullPath))
                System.IO.File.Delete(fullPath);
        }

        public void DeleteFolder(string folderPath, bool recursive) => Directory.Delete(FullPath(folderPath), recursive);

        public Stream OpenRead(string path) => new FileStream(FullPath(path), FileMode.Open, FileAccess.Read, FileShare.Read);

        public Stream OpenWrite(string path)
        {
            var fullPath = FullPath(path);
            var folder = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            return new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write);
        }
    }
}
