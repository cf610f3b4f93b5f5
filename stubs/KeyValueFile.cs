// Stand-in infrastructure, not part of SimC3K: the folder settings (SIMPATI_HOME, SIMPAC_DEVICES)
// and the `key=value` text files through which the Simpati and Simpac stand-ins keep their
// state, so that a person can read and edit them while
// the driver runs. Edits made outside are taken up within a quarter second, and before each
// write; values set here are written at once, in the file's own line order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIn
{
    internal sealed class KeyValueFile
    {
        private static readonly Dictionary<string, KeyValueFile> OpenFiles = new Dictionary<string, KeyValueFile>();
        private static readonly TimeSpan CheckInterval = TimeSpan.FromMilliseconds(250);

        private readonly string _path;
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private DateTime _stamp;
        private long _length = -1;
        private DateTime _lastCheck;

        private KeyValueFile(string path)
        {
            _path = path;
        }

        /// <summary>The one instance for this file in this process.</summary>
        public static KeyValueFile Of(string path)
        {
            var fullPath = Path.GetFullPath(HostPath(path));
            lock (OpenFiles)
            {
                if (!OpenFiles.TryGetValue(fullPath, out var file))
                {
                    OpenFiles[fullPath] = file = new KeyValueFile(fullPath);
                }
                return file;
            }
        }

        /// <summary>The folder that a stand-in's setting names, by default the working folder.</summary>
        public static string SettingFolder(string setting)
        {
            var folder = Environment.GetEnvironmentVariable(setting);
            return Path.GetFullPath(string.IsNullOrEmpty(folder) ? Environment.CurrentDirectory : folder);
        }

        /// <summary>The host program writes its paths the Windows way.</summary>
        public static string HostPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The value, or null where the file has no such key.</summary>
        public string this[string key]
        {
            get
            {
                lock (this)
                {
                    Refresh();
                    return _values.TryGetValue(key, out var value) ? value : null;
                }
            }
            set
            {
                lock (this)
                {
                    Refresh();
                    if (_values.TryGetValue(key, out var old) && old == value) return;
                    _lastCheck = DateTime.MinValue;
                    Refresh();
                    if (_values.TryGetValue(key, out old) && old == value) return;
                    if (old == null) _keys.Add(key);
                    _values[key] = value;
                    // Written aside and then put in place, so that no reader sees half a file.
                    var written = _path + ".tmp";
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.WriteAllLines(written, _keys.Select(k => k + "=" + _values[k]));
                    if (File.Exists(_path)) File.Replace(written, _path, null);
                    else File.Move(written, _path);
                    Remember(new FileInfo(_path));
                }
            }
        }

        private void Refresh()
        {
            if (DateTime.UtcNow - _lastCheck < CheckInterval) return;
            _lastCheck = DateTime.UtcNow;
            var info = new FileInfo(_path);
            if (info.Exists && info.LastWriteTimeUtc == _stamp && info.Length == _length) return;
            _keys.Clear();
            _values.Clear();
            if (info.Exists)
            {
                foreach (var line in File.ReadAllLines(_path))
                {
                    var separator = line.IndexOf('=');
                    if (separator <= 0) continue;
                    var key = line.Substring(0, separator).Trim();
                    if (!_values.ContainsKey(key)) _keys.Add(key);
                    _values[key] = line.Substring(separator + 1).Trim();
                }
            }
            Remember(info);
        }

        private void Remember(FileInfo info)
        {
            info.Refresh();
            _stamp = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            _length = info.Exists ? info.Length : -1;
        }
    }
}
