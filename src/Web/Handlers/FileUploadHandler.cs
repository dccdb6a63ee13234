/*
 * Turns a multipart upload request into a DirectRequest whose file list holds each uploaded file's
 * form field name and bytes. It also makes the base handler use the file-aware invoker, so
 * controller arguments can be matched to those files by field name.
 */
using System.IO;
using System.Web;
using VALRELIO.Runtime.Serialization;
using VALRELIO.Runtime.Serialization.Json;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Invokers;

namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    public class FileUploadHandler: GenericDataGatewayHandler 
    {
        /// <summary>
        /// Swapping in this invoker is what lets VALRELIOHttpFile parameters be filled from
        /// FileList.
        /// </summary>
        protected override UIControllerInvoker GetUIControllerInvoker()
        {
            return new FileUploadUIControllerInvoker();
        }

        protected override DirectRequest CreateDirectRequest(System.Web.HttpRequest request)
        {
            DirectRequest directRequest = new DirectRequest();
            
            VALRELIOHttpFile httpFile;
            // Enumerating request.Files yields the field names rather than the files, so each name
            // is used to look the posted file up again.
            foreach (var key in request.Files)
            {
                httpFile = new VALRELIOHttpFile();
                httpFile.FieldName = key.ToString();
                httpFile.Content = StreamToBytes(request.Files[key.ToString()].InputStream);
                directRequest.FileList.Add(httpFile);
            }
            return directRequest;
        }
        /// <summary>
        /// 参照HttpHandlerUtility.InternalReadAllBytes
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private byte[] StreamToBytes(Stream stream)
        {
            // 获取二进制流的长度
            byte[] buffer = new byte[stream.Length];
            // 读取流
            stream.Read(buffer, 0, buffer.Length);
            // The posted file's input stream is closed once its bytes are copied into the buffer.
            stream.Close();
            return buffer;
        }
    }
}
