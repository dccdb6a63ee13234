/*
 * Holds one file's bytes together with its name, extension, MIME type, form field name and a
 * download flag, as plain get/set properties with no validation.
 */
using System;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public class VALRELIOHttpFile
    {
        /// <summary>
        /// A new file counts as a download until IsDownload is set to false; every other field
        /// starts as null.
        /// </summary>
        public VALRELIOHttpFile() { _isDownload = true; }

        private string _mimeType;
        private byte[] _content;
        private string _name;
        private string _extendName;
        private string _fieldName;
        private bool _isDownload;

        public bool IsDownload
        {
            get { return _isDownload; }
            set { _isDownload = value; }
        }

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        public byte[] Content
        {
            // The same array reference is stored and returned, so later changes to the array show
            // through this property.
            get { return _content; }
            set { _content = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string MimeType
        {
            get { return _mimeType; }
            set { _mimeType = value; }
        }

        public String ExtendName
        {
            get { return _extendName; }
            set { _extendName = value; }
        }
    }
}
