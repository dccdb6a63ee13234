// Example business module: the application's part that the host would supply (entities and a UI controller).
using System;
using System.Collections.Concurrent;
using System.Linq;
using VALRELIO.Runtime.Biz.Service.Tree;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;

namespace VALRELIO.Example
{
    public enum CustomerGrade
    {
        Normal,
        Silver,
        Gold
    }

    /// <summary>
    /// Each value is its own bit, so channels combine, e.g. Phone | Web is 5; None (0) means no
    /// channel.
    /// </summary>
    [Flags]
    public enum ContactChannel
    {
        None = 0,
        Phone = 1,
        Mail = 2,
        Web = 4
    }

    public class Region : VALRELIOEntity
    {
        public string Name { get; set; }

        public Guid Code { get; set; }
    }

    public class Customer : VALRELIOEntity
    {
        public string Name { get; set; }

        public int Age { get; set; }

        public DateTime Birthday { get; set; }

        public CustomerGrade Grade { get; set; }

        public ContactChannel Channels { get; set; }

        public Region Region { get; set; }
    }

    public class Department : BaseTree
    {
    }

    public class FileController : PageUIController
    {
        /// <summary>
        /// Static, so all controller instances share these files until the process ends; keyed by
        /// form field name, so a later upload under the same field replaces the earlier file.
        /// </summary>
        private static readonly ConcurrentDictionary<string, VALRELIOHttpFile> Files = new ConcurrentDictionary<string, VALRELIOHttpFile>();

        [UIAction]
        public string[] Upload(VALRELIOHttpFile[] files)
        {
            foreach (VALRELIOHttpFile file in files)
            {
                // Name, extension and MIME type are overwritten before storing, so Download
                // returns a generic binary file named after its field.
                file.Name = file.FieldName;
                file.ExtendName = "bin";
                file.MimeType = "application/octet-stream";
                Files[file.FieldName] = file;
            }
            // One "field:length" entry per file in input order, e.g. field doc with a Content of
            // length 10 gives "doc:10".
            return files.Select(f => f.FieldName + ":" + f.Content.Length).ToArray();
        }

        [UIAction]
        public VALRELIOHttpFile Download(string fieldName)
        {
            // Throws KeyNotFoundException when nothing was uploaded under this field name.
            return Files[fieldName];
        }
    }
}
