/*
 * Event data carrying one file path, set once in the constructor and exposed read-only through
 * Path.
 */
using System;

namespace VALRELIO.Runtime.WebUI.Web
{
    /// <summary>
    /// 文件变化事件
    /// </summary>
    public class FileChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }
        }
        private string _path;

        /// <summary>
        /// The path is stored as given, and null is not rejected.
        /// </summary>
        public FileChangedEventArgs(string path)
        {
            this._path = path;
        }
    }
}
