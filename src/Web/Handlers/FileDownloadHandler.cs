/*
 * Streams a file produced by a controller action back as the HTTP response. It substitutes
 * FileDownloadUIControllerInvoker, which accepts only actions declared to return VALRELIOHttpFile,
 * and overrides DoResponse so the file's bytes are written raw instead of being serialized as a
 * DirectResponse.
 */
namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    using VALRELIO.Runtime.WebUI.Controllers;
    using VALRELIO.Runtime.WebUI.Direct;
    using VALRELIO.Runtime.WebUI.Web.Invokers;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Web;

    public class FileDownloadHandler : GenericDataGatewayHandler
    {
        protected override void DoResponse(HttpResponse res, Encoding encoding, DirectRequest dr, UIControllerInvoker invoker)
        {
            using (Stream outputStream = res.OutputStream)
            {
                // InvokeAction is used instead of TryInvokeUIAction, so a failing action throws
                // out of the handler rather than producing an error response.
                VALRELIOHttpFile file = (VALRELIOHttpFile)invoker.InvokeAction(dr);
                string fileName = string.Format("{0}.{1}", file.Name, file.ExtendName);
                res.ContentType = file.MimeType;
                res.AppendHeader("Connection", "close");
                if (file.IsDownload)
                {
                    // The filename* form with UTF-8 and percent-encoding carries non-ASCII names;
                    // for example, name "my report" with extension "pdf" becomes my%20report.pdf.
                    res.AppendHeader("Content-Disposition", "  attachment ; filename*=UTF-8''" + System.Uri.EscapeDataString(fileName));
                }
                byte[] content = file.Content;
                outputStream.Write(content, 0, content.Length);
                outputStream.Flush();
            }
        }

        protected override UIControllerInvoker GetUIControllerInvoker()
        {
            return new FileDownloadUIControllerInvoker();
        }
    }
}
