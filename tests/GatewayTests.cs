/*
 * End-to-end checks of the gateway path, using the Gateway helpers against the example
 * controllers. The path runs from reading a request, through invokers and translators, to writing
 * the response. The tests cover request-reading errors, XML bodies, error responses with their
 * codes, and translator rules for typed entities and nulls. They also cover file upload by field
 * name, download as an attachment, and CSV export into the current HttpContext. Tests that use the
 * stored Customer and Region data empty them first. Test parallelization is disabled for the
 * assembly, so these stores and HttpContext.Current are never used by two tests at once.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Newtonsoft.Json.Linq;
using VALRELIO.Runtime.Core.EncryptionLocks;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Handlers;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.WebUI.Web.Translators;
using Xunit;
using static VALRELIO.Runtime.WebUI.Tests.Gateway;

namespace VALRELIO.Runtime.WebUI.Tests
{
    public class GatewayTests
    {
        /// <summary>
        /// Target of the upload and download tests; the download test uploads its own file first.
        /// </summary>
        private const string FileController = "VALRELIO.Example.FileController";

        [Fact]
        public void RequestReading_RefusesBadArgsFirstThenEveryModuleByLicence()
        {
            var handler = new GenericDataGatewayHandler();
            // Malformed args are rejected with the JSON parse error before any licence check is
            // reached.
            var bad = Assert.Throws<VALRELIOWebException>(() => handler.GetDirectRequest(Context("controller=C&action=A&args=[bad", new StringWriter()).Request));
            Assert.StartsWith("WEB-000005 STRING_PARSE_JSON_FAILURE", bad.Message);

            // With args that parse, the same request gets past parsing and is refused by licence;
            // the message ends with the controller name.
            var refused = Assert.Throws<ModuleLicenseException>(() => handler.GetDirectRequest(Context("controller=C&action=A&args=[1]", new StringWriter()).Request));
            Assert.Equal("LICENSE-000001 MODULE_NOT_LICENSED: C", refused.Message);
        }

        [Fact]
        public void XmlBody_ReachesTheActionAndIsAnsweredInXml()
        {
            Clear(Customer);
            XmlDocument doc = new XmlDocument();
            // The argument passed is the contract element (Xml, then Args, then contract), and its
            // type attribute names the entity class.
            doc.LoadXml("<Xml><Args><contract type='" + Customer + "'><Name>Xavier</Name><Age>30</Age></contract></Args></Xml>");
            var insert = new DirectRequest { ContentType = "xml", Controller = Page, Action = "Insert", Args = new System.Collections.ArrayList { doc.DocumentElement.FirstChild.FirstChild } };
            // Data still holds the CLR value here, because no serialization has happened, so the
            // new key unboxes as long.
            long id = (long)Send(insert).Data;
            // The json:Array attribute on Filters is the Json.NET convention that keeps a single
            // child element as a one-item array.
            doc.LoadXml("<Xml><Controller>C</Controller><Action>QueryByCriteria</Action><Args><queryPlan>"
                + "<QueryEntity>" + Customer + "</QueryEntity><Index>0</Index><Size>0</Size>"
                + "<Filters json:Array='true' xmlns:json='http://james.newtonking.com/projects/json'>"
                + "<Type>Filter</Type><PropertyName>Age</PropertyName><Op>Ge</Op><Value>30</Value></Filters>"
                + "</queryPlan></Args></Xml>");
            var dr = new DirectRequest { ContentType = "xml", Controller = Page, Action = "QueryByCriteria", Args = new System.Collections.ArrayList() };
            // Each child of Args becomes one positional argument. The body's Controller element is
            // not used: dr.Controller is Page.
            foreach (XmlNode arg in doc.GetElementsByTagName("Args")[0].ChildNodes)
            {
                dr.Args.Add(arg);
            }
            var invoker = new UIControllerInvoker();
            DirectResponse response = Send(dr, invoker);

            XmlDocument result = new XmlDocument();
            // The XML response has Result as its root, with Data nested under it.
            result.LoadXml(Serialize(response, invoker));
            Assert.Equal("True", result.SelectSingleNode("/Result/IsSuccess").InnerText);
            Assert.Equal("Xavier", result.SelectSingleNode("/Result/Data/Entities/Name").InnerText);
            Assert.Equal(id.ToString(), result.SelectSingleNode("/Result/Data/Entities/ID").InnerText);
        }

        [Fact]
        public void InvokerErrors_ComeBackAsErrorResponsesWithTheirCodes()
        {
            var noController = Send(new DirectRequest { Controller = "No.Such|Nor.This", Action = "QueryByCriteria", Args = new JArray() });
            Assert.False(noController.IsSuccess);
            // The whole controller string is echoed after the error code, and StatusCode is
            // "ERROR".
            Assert.Equal("WEB-000018 NOT_FOUND_UI_CONTROLLER: No.Such|Nor.This", noController.ResultMsg);
            Assert.Equal("ERROR", noController.StatusCode);

            Assert.StartsWith("WEB-000009 NOT_FOUND_UI_CONTROLLER_METHOD", Fail("NoSuchAction").ResultMsg);
            // a public method without [UIAction] is not an action
            Assert.StartsWith("WEB-000009 NOT_FOUND_UI_CONTROLLER_METHOD", Fail("GetCustomPageContext").ResultMsg);
            // FindByKey takes two arguments; with one, the message lists the action, the expected
            // count 2 and the given count 1.
            Assert.Equal("WEB-000011 UI_CONTROLLER_ARGUMENT_NOT_MATCH: FindByKey, 2, 1", Fail("FindByKey", 1).ResultMsg);
            // An argument the action can't use gives a generic invocation error naming
            // Page.FindByKey; the text is compared verbatim.
            Assert.Equal("调用Web控制器方法时出错: [" + Page + ".FindByKey]。", Fail("FindByKey", "x", Customer).ResultMsg);

            // a result that can't be serialized is answered by the error response alone
            var invoker = new UIControllerInvoker();
            invoker.Translator = new JsonTranslator(invoker);
            Loop loop = new Loop();
            // The instance refers to itself, so serializing Data fails and Serialize writes an
            // error response in its place.
            loop.Next = loop;
            JObject answer = JObject.Parse(Serialize(new DirectResponse { IsSuccess = true, Data = loop }, invoker));
            Assert.Equal("序列化对象时出错", (string)answer["ResultMsg"]);
        }

        /// <summary>
        /// One self-typed property, used only to build a cyclic object.
        /// </summary>
        private class Loop
        {
            public Loop Next { get; set; }
        }

        [Fact]
        public void TranslatorRules_NullEntityByTypeAndMissingEntityName()
        {
            Clear(Customer);
            Clear(Region);
            // elements of IEntity[] each become the class their "$type" names
            JArray keys = (JArray)Call("InsertEntityList", new JArray(Entity(Region, new { Name = "North" }), Entity(Customer, new { Name = "Nina" })));
            Assert.Equal("Nina", (string)Call("FindByKey", long.Parse((string)keys[1]), Customer)["Name"]);
            Assert.Equal("North", (string)Call("FindByKey", long.Parse((string)keys[0]), Region)["Name"]);

            // a JSON null argument reaches the action as null
            Assert.Equal("Nina", (string)Call("GetEntitiesByPid", Customer, "Region", null).Single()["Name"]);

            // an abstract entity parameter needs "$type"
            var response = Fail("Update", new JObject { ["Name"] = "no type" });
            Assert.StartsWith("DIRECT-000002 NOT_FOUNDENTITYNAME_ATTRIBUTE", response.ResultMsg);
        }

        [Fact]
        public void Upload_PostedFilesReachTheActionByFieldName()
        {
            // One argument, the list of field names in order b, a. The expected result "b:5",
            // "a:3" pairs each name with its content length in that argument order, not in
            // FileList order.
            var dr = new DirectRequest { Controller = FileController, Action = "Upload", Args = JArray.Parse("[['b', 'a']]") };
            dr.FileList.Add(new VALRELIOHttpFile { FieldName = "a", Content = new byte[] { 1, 2, 3 } });
            dr.FileList.Add(new VALRELIOHttpFile { FieldName = "b", Content = Encoding.UTF8.GetBytes("hello") });

            DirectResponse response = Send(dr, new FileUploadUIControllerInvoker());

            Assert.True(response.IsSuccess, response.ResultDetailMsg);
            Assert.Equal(new[] { "b:5", "a:3" }, (string[])response.Data);

            // a file argument in an XML body names its field in the element's text
            var xmlInvoker = new FileUploadUIControllerInvoker();
            xmlInvoker.Translator = new XmlTranslator(xmlInvoker);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<file>b</file>");
            // Same asserts that the request's own file object is returned, found by the element
            // text "b".
            Assert.Same(dr.FileList[1], xmlInvoker.ConvertToMethodArg(dr, typeof(VALRELIOHttpFile), doc.DocumentElement));
        }

        [Fact]
        public void Download_WritesTheActionsFileAsAnAttachment()
        {
            // Stores a file under "report" so that the Download action below has one to return.
            var upload = new DirectRequest { Controller = FileController, Action = "Upload", Args = JArray.Parse("[['report']]") };
            upload.FileList.Add(new VALRELIOHttpFile { FieldName = "report", Content = Encoding.UTF8.GetBytes("file body") });
            Assert.True(Send(upload, new FileUploadUIControllerInvoker()).IsSuccess);

            StringWriter output = new StringWriter();
            HttpResponse res = Context("", output).Response;
            var dr = new DirectRequest { Controller = FileController, Action = "Download", Args = JArray.Parse("['report']") };
            var invoker = new FileDownloadUIControllerInvoker();
            invoker.Translator = new Web.Translators.JsonTranslator(invoker);
            // DownloadHandler exists only to reach the protected DoResponse.
            new DownloadHandler().Respond(res, dr, invoker);

            // Flushing moves the body into output before it is compared.
            res.Flush();
            Assert.Equal("application/octet-stream", res.ContentType);
            Assert.Equal("file body", output.ToString());
            // The header is trimmed before comparison.
            Assert.Equal("attachment ; filename*=UTF-8''report.bin", res.Headers["Content-Disposition"].Trim());

            // an action that returns no file is refused
            dr.Action = "QueryByCriteria";
            // The same invoker and request are reused with an action whose result is not a file;
            // InvokeAction throws instead of returning an error response.
            var refused = Assert.Throws<VALRELIOWebException>(() => invoker.InvokeAction(dr));
            Assert.StartsWith("WEB-000017 UI_CONTROLLER_RETURN_CONVERT_FAILURE", refused.Message);
        }

        [Fact]
        public void Export_WritesTheQueriedRowsAsCsv()
        {
            Clear(Customer);
            Call("Insert", Entity(Customer, new { Name = "Smith, John", Age = 41 }));
            Call("Insert", Entity(Customer, new { Name = "Lee", Age = 29 }));
            StringWriter output = new StringWriter();
            // Export writes its CSV to the current response, so the context must be installed
            // before Send.
            Context("", output);
            // Single-quoted JSON, accepted by JArray.Parse; rows are ordered by Age ascending.
            string planData = "{QueryEntity:'" + Customer + "',Orders:[{PropertyName:'Age'}]}";
            // the args as ExcelExportHandler builds them
            var dr = new DirectRequest { Controller = "C", Action = "Export", Args = JArray.Parse("['" + Customer + "'," + planData + "]") };

            Assert.True(Send(dr).IsSuccess);
            HttpContext.Current.Response.Flush();

            Assert.Equal("text/csv", HttpContext.Current.Response.ContentType);
            Assert.Equal("attachment; filename*=UTF-8''" + Customer + ".csv", HttpContext.Current.Response.Headers["Content-Disposition"]);
            // A leading BOM and blank lines are removed before the lines are counted.
            string[] lines = output.ToString().TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            // With Age ascending, Lee (29) comes before Smith (41), and the name containing a
            // comma is quoted. Three lines are expected: the header and two rows.
            Assert.Equal("Name,Age,Birthday,Grade,Channels,Region,ID", lines[0]);
            Assert.StartsWith("Lee,29,", lines[1]);
            Assert.StartsWith("\"Smith, John\",41,", lines[2]);
            Assert.Equal(3, lines.Length);
        }

        private class DownloadHandler : FileDownloadHandler
        {
            public void Respond(HttpResponse res, DirectRequest dr, UIControllerInvoker invoker)
            {
                DoResponse(res, Encoding.UTF8, dr, invoker);
            }
        }
    }
}
