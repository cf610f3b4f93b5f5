// Stand-in for the FTP part of the controller maker's library: moves files between the PC and the
// device folder's `files\` folder (see SimpacInteractions.cs), which `/{SimpacRootDirectory}/` at
// the start of a controller path stands for. Controller paths are matched without regard to
// letter case, as on the controller. A missing file or folder answers false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObriRa.DALNOLOR.Simpati.Driver.C3K;
using StandIn;

namespace ObriRa.DALNOLOR.Lib.SimpacInteractions.FileTransfer
{
    public class FileTransfer
    {
        private const string RootDirectory = "/{SimpacRootDirectory}/";
        private string _device;

        public class FileListDetails
        {
            public long Size { get; internal set; }
        }

        public bool IsConnected => _device != null && Directory.Exists(_device);

        internal void Connect(string device)
        {
            _device = device;
        }

        internal void Disconnect()
        {
            _device = null;
        }

        public Return<bool> FileExists(string path, bool caseSensitive)
        {
            return Do(path, () => File.Exists(Resolve(path, caseSensitive)));
        }

        public Return<bool> DirectoryExists(string path)
        {
            return Do(path, () => Directory.Exists(Resolve(path)));
        }

        public Return<bool> CreateDirectory(string path)
        {
            return Do(path, () => Directory.CreateDirectory(Resolve(path)).Exists);
        }

        public Return<bool> DeleteFile(string path)
        {
            return Do(path, () =>
            {
                var file = Resolve(path);
                if (!File.Exists(file)) return false;
                File.Delete(file);
                return true;
            });
        }

        public Return<bool> UploadFile(string localFile, string path)
        {
            return Do(path, () =>
            {
                File.Copy(KeyValueFile.HostPath(localFile), Resolve(path), true);
                return true;
            });
        }

        public Return<bool> DownloadFile(string path, string localFile)
        {
            return Do(path, () =>
            {
                File.Copy(Resolve(path), KeyValueFile.HostPath(localFile), true);
                return true;
            });
        }

        public Return<bool> UploadMemoryStream(MemoryStream stream, string path)
        {
            return Do(path, () =>
            {
                File.WriteAllBytes(Resolve(path), stream.ToArray());
                return true;
            });
        }

        public Return<MemoryStream> DownloadMemoryStream(string path)
        {
            var result = Do(path, () => new MemoryStream(File.ReadAllBytes(Resolve(path))));
            return new Return<MemoryStream>(result.Data != null, result.Message, result.Data);
        }

        /// <summary>The names of the files in the folder that end in the extension.</summary>
        public Return<List<string>> GetDirectoryList(string path, string extension)
        {
            var result = Do(path, () => Files(path, extension).Select(f => f.Name).ToList());
            return new Return<List<string>>(result.Data != null, result.Message, result.Data);
        }

        public Return<SortedList<string, FileListDetails>> GetDirectoryListDetail(string path, string extension)
        {
            var result = Do(path, () => new SortedList<string, FileListDetails>(
                Files(path, extension).ToDictionary(f => f.Name, f => new FileListDetails { Size = f.Length })));
            return new Return<SortedList<string, FileListDetails>>(result.Data != null, result.Message, result.Data);
        }

        private IEnumerable<FileInfo> Files(string path, string extension)
        {
            return new DirectoryInfo(Resolve(path)).GetFiles()
                .Where(f => string.Equals(f.Extension, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The device file that a controller path names.</summary>
        private string Resolve(string path, bool caseSensitive = false)
        {
            var relative = path.StartsWith(RootDirectory, StringComparison.OrdinalIgnoreCase) ? path.Substring(RootDirectory.Length) : path;
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var resolved = Path.Combine(_device, "files");
            foreach (var part in relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var match = Directory.Exists(resolved)
                    ? Directory.EnumerateFileSystemEntries(resolved).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, comparison))
                    : null;
                resolved = match ?? Path.Combine(resolved, part);
            }
            return resolved;
        }

        private Return<T> Do<T>(string path, Func<T> action)
        {
            if (!IsConnected) return new Return<T>(false, path + ": not connected", default(T));
            try
            {
                return new Return<T>(true, path, action());
            }
            catch (Exception e)
            {
                return new Return<T>(false, path + ": " + e.Message, default(T));
            }
        }
    }
}
