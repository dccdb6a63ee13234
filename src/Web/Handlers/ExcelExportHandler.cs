/*
 * Turns an Excel export form post into a direct request for the named controller's Export action
 * and invokes it with a JSON translator. The entity type and query plan come from form fields and
 * are packed into the action's argument array.
 */
namespace VALRELIO.Runtime.WebUI.Web.Handlers
{
    using VALRELIO.Runtime.WebUI.Controllers;
    using VALRELIO.Runtime.WebUI.Direct;
    using VALRELIO.Runtime.WebUI.Web.Invokers;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Web;

    public class ExcelExportHandler : GenericDataGatewayHandler
    {
        protected override void DoRequest(HttpRequest req, HttpResponse res)
        {
            Encoding contentEncoding = req.ContentEncoding;
            string entityType = req.Form["entityType"].ToString();
            string planData = req.Form["queryPlan"].ToString();
            string controller = req.Form["controller"].ToString();
            // Base parsing also runs the module license check on the controller named in the
            // request, before action, args and controller are overwritten here.
            DirectRequest dr = base.GetDirectRequest(req);
            dr.Action = "Export";
            // The entity type is quoted as a string and the query plan is inserted as raw JSON;
            // for example, Order with plan {"a":1} gives ['Order',{"a":1}].
            dr.Args = JArray.Parse("['" + entityType + "'," + planData + "]");
            dr.Controller = controller;
            using (StreamWriter writer = new StreamWriter(res.OutputStream, contentEncoding))
            {
                 UIControllerInvoker invoker = new UIControllerInvoker();
                 invoker.Translator = new Translators.JsonTranslator(invoker);
                 invoker.InvokeAction(dr);
            }
        }
    }
}
