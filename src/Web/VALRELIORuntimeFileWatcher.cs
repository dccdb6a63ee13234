/*
 * Keeps one FileSystemWatcher per directory in a case-insensitive table keyed by path, and
 * forwards change, delete and rename events to a callback with the affected path. Registration and
 * removal lock the table and refuse to run after disposal. A directory can be registered only once
 * until it is removed, and disposing releases every watcher and marks the object as disposed.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
namespace VALRELIO.Runtime.WebUI.Web
{
    /// <summary>
    /// 文件变化
    /// </summary>
    /// <param name="fullPath"></param>
    public delegate void FileChangedCallback(string fullPath);
    /// <summary>
    /// 文件变化监视器
    /// </summary>
    class VALRELIORuntimeFileWatcher : IDisposable
    {
        /// <summary>
        /// 每个目录对应的监视器
        /// </summary>
        private Hashtable _watchers;

        private bool _isDisposed;

        public VALRELIORuntimeFileWatcher()
        {
            // Keys compare ordinally while ignoring case, so C:\Data and c:\data are the same
            // directory and the second registration throws.
            this._watchers = new Hashtable(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Watches only the directory itself, not its subdirectories, and uses no filter.
        /// </summary>
        public void AddPath(string path, FileChangedCallback callback)
        {
            RegisterWatcher(path, false, callback);
        }

        /// <summary>
        /// 注册一个目录的监视
        /// </summary>
        /// <param name="path"></param>
        /// <param name="includeSubdirectories"></param>
        /// <param name="callback"></param>
        /// <param name="filter"></param>
        public void RegisterWatcher(string path, bool includeSubdirectories, FileChangedCallback callback, string filter = null)
        {
            // The table and the disposed flag are read and changed only under this lock, so two
            // concurrent registrations of one path cannot both succeed.
            lock (_watchers)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException("VALRELIORuntimeFileWatcher");
                }
                // Relative paths are made absolute against the current directory. Rooted paths are
                // kept as given, so c:\data\ and c:\data become different keys.
                path = Normalized(path);
                if (_watchers.Contains(path))
                {
                    // Registering a path twice throws instead of replacing the watcher, so callers
                    // must call Remove first.
                    throw new ArgumentException("重复的Hashtable键名：" + path);
                }
                // The item starts watching in its constructor; if that throws, for example for a
                // directory that does not exist, nothing is added.
                var item = new RuntimeFileWatcherItem(path, filter, includeSubdirectories, callback);
                this._watchers.Add(path, item);
            }
        }

        /// <summary>
        /// 取消一个目录的监视
        /// </summary>
        /// <param name="path"></param>
        public void Remove(string path)
        {
            lock (this._watchers)
            {
                if (this._isDisposed)
                {
                    throw new ObjectDisposedException("VALRELIORuntimeFileWatcher");
                }
                path = Normalized(path);
                if (!this._watchers.Contains(path))
                {
                    // Removing a path that was never registered is silently ignored.
                    return;
                }
                RuntimeFileWatcherItem item = (RuntimeFileWatcherItem)this._watchers[path];
                // The item's watcher is disposed, and then the entry is dropped from the table.
                item.Dispose();
                this._watchers.Remove(path);
            }
        }

        private static string Normalized(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                path = Path.GetFullPath(path);
            }
            return path;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The table is already emptied, so the finalizer has nothing left to do.
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !this._isDisposed)
            {
                lock (this._watchers)
                {
                    // The flag is checked again under the lock, so two concurrent Dispose calls
                    // release each watcher only once.
                    if (!this._isDisposed)
                    {
                        foreach (DictionaryEntry de in this._watchers)
                        {
                            ((RuntimeFileWatcherItem)de.Value).Dispose();
                        }
                        this._watchers.Clear();
                    }
                    this._isDisposed = true;
                }
            }
        }

        ~VALRELIORuntimeFileWatcher()
        {
            // With disposing false the method does nothing, so the watchers are not touched from
            // the finalizer thread.
            this.Dispose(false);
        }

        /// <summary>
        /// 单个目录的监视项
        /// </summary>
        private class RuntimeFileWatcherItem : IDisposable
        {
            private FileChangedCallback _callback;
            private FileSystemWatcher _watcher;
            private string _path;
            private string _filter;
            private bool _includeSubdirectories;

            public string Path
            {
                get { return this._path; }
            }

            public string Filter
            {
                get { return this._filter; }
            }

            public bool IncludeSubdirectories
            {
                get { return this._includeSubdirectories; }
            }

            public RuntimeFileWatcherItem(string path, string filter, bool includeSubdirectories, FileChangedCallback callback)
            {
                this._callback = callback;
                this._path = path;
                this._filter = filter;
                this._includeSubdirectories = includeSubdirectories;
                FileSystemWatcher watcher = new FileSystemWatcher();
                watcher.Path = path;
                // An empty or whitespace filter keeps FileSystemWatcher's default filter, which
                // matches all files.
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    watcher.Filter = filter;
                }
                // IncludeSubdirectories is set to true and then to the requested value, so the
                // caller's setting is the one that stays.
                watcher.IncludeSubdirectories = true;
                watcher.EnableRaisingEvents = true;
                watcher.IncludeSubdirectories = includeSubdirectories;
                // Changed and Deleted share one handler; Renamed has its own because it reports
                // the old path.
                watcher.Changed += watcher_Changed;
                watcher.Deleted += watcher_Changed;
                watcher.Renamed += watcher_Renamed;
                this._watcher = watcher;
            }

            private void watcher_Renamed(object sender, RenamedEventArgs e)
            {
                if (this._callback != null)
                {
                    // Reports the old full path, so a file renamed from a.config to b.config
                    // reports a.config.
                    this._callback(e.OldFullPath);
                }
            }

            private void watcher_Changed(object sender, FileSystemEventArgs e)
            {
                // With a null callback, events are ignored.
                if (e.ChangeType != WatcherChangeTypes.Renamed && this._callback != null)
                {
                    this._callback(e.FullPath);
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (disposing && this._watcher != null)
                {
                    this._watcher.Dispose();
                    // Setting the field to null makes a second Dispose call do nothing.
                    this._watcher = null;
                }
            }
        }
    }
}
