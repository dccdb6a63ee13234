/*
 * Test helpers that run UI controller actions in-process, without going through the HTTP handler.
 * The static constructor prepares the app domain and starts the runtime once. Send then picks a
 * JSON or XML translator from the request's content type and invokes the action, and Serialize
 * renders the response through that same invoker. Call and Fail wrap Send for page-controller
 * actions and assert success or failure; Call returns the Data member parsed back from the
 * serialized JSON. The remaining helpers build entity arguments and query plans, and Context
 * installs a fake HttpContext for handler tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Query;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.WebUI.Web.Translators;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Runtime.WebUI.Tests
{
    /// <summary>
    /// Calls behind the licence check, joined as GenericDataGatewayHandler joins them: the invoker the handler
    /// picks, the translator InitParameterTranslator sets, the response serialized by the invoker.
    /// </summary>
    internal static class Gateway
    {
        /// <summary>No module class has this name, so the factory falls back to PageUIController.</summary>
        public const string Page = "Example.CustomerPage";
        public const string Customer = "VALRELIO.Example.Customer";
        public const string Region = "VALRELIO.Example.Region";
        public const string Department = "VALRELIO.Example.Department";

        /// <summary>
        /// Runs once, before any member is first used. The ".appPath" and ".appVPath" values go on
        /// the AppDomain first, because the SimpleWorkerRequest built in Context reads them. The
        /// test base directory becomes the application root at virtual path "/".
        /// </summary>
        static Gateway()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            RuntimeManager.Start();
        }

        public static DirectResponse Send(DirectRequest dr, UIControllerInvoker invoker = null)
        {
            // A caller-supplied invoker keeps its own type, for example a file invoker, but its
            // Translator is replaced on every call.
            invoker = invoker ?? new UIControllerInvoker();
            // Only the exact value "xml" selects XmlTranslator; null or any other content type
            // gets JSON.
            invoker.Translator = dr.ContentType == "xml" ? (ITranslator)new XmlTranslator(invoker) : new JsonTranslator(invoker);
            return invoker.TryInvokeUIAction(dr);
        }

        /// <summary>
        /// Pass the invoker Send used, so the output format matches the translator chosen for the
        /// request.
        /// </summary>
        public static string Serialize(DirectResponse response, UIControllerInvoker invoker)
        {
            StringWriter writer = new StringWriter();
            invoker.Serialize(response, writer);
            return writer.ToString();
        }

        /// <summary>A successful JSON call of a PageUIController action; its Data as the client reads it.</summary>
        public static JToken Call(string action, params object[] args)
        {
            UIControllerInvoker invoker = new UIControllerInvoker();
            // The invoker is kept so that Serialize writes with the JSON translator Send gave it.
            DirectResponse response = Send(new DirectRequest { Controller = Page, Action = action, Args = JArray.FromObject(args) }, invoker);
            // On failure, the assertion message carries ResultDetailMsg.
            Assert.True(response.IsSuccess, response.ResultDetailMsg);
            // Data is read after serialization, so values take their wire form; the tests parse
            // keys returned this way with long.Parse.
            return JObject.Parse(Serialize(response, invoker))["Data"];
        }

        public static DirectResponse Fail(string action, params object[] args)
        {
            DirectResponse response = Send(new DirectRequest { Controller = Page, Action = action, Args = JArray.FromObject(args) });
            Assert.False(response.IsSuccess);
            return response;
        }

        /// <summary>
        /// Example: Entity(Customer, new { Name = "Lee" }) gives
        /// {"Name":"Lee","$type":"VALRELIO.Example.Customer"}. The "$type" member is what lets an
        /// abstract entity parameter bind.
        /// </summary>
        public static JObject Entity(string entityName, object values)
        {
            JObject entity = JObject.FromObject(values);
            entity["$type"] = entityName;
            return entity;
        }

        /// <summary>Empties an entity's store through the page calls.</summary>
        public static void Clear(string entityName)
        {
            // An unfiltered plan over the whole entity.
            JArray all = (JArray)Call("QueryByCriteria", Plan(entityName))["Entities"];
            foreach (JObject e in all)
            {
                // Query results come back without "$type", so each one is tagged before being sent
                // back for deletion.
                e["$type"] = entityName;
            }
            Call("DeleteEntityList", all);
        }

        public static QueryPlan Plan(string entityName, params QueryFilter[] filters)
        {
            // Filters copies the params array, and Orders starts empty so callers can add sort
            // orders afterwards.
            return new QueryPlan { QueryEntity = entityName, Filters = new List<QueryFilter>(filters), Orders = new List<QueryOrder>() };
        }

        public static QueryFilter Filter(string propertyName, OpType op, string value)
        {
            return new QueryFilter { Type = "Filter", PropertyName = propertyName, Op = op, Value = value };
        }

        public static QueryFilter Brace(string group = null)
        {
            // Value carries the group's joining word; the tests pass "And". It is null when
            // omitted.
            return new QueryFilter { Type = "BraceStart", Value = group };
        }

        public static QueryFilter BraceEnd()
        {
            return new QueryFilter { Type = "BraceEnd" };
        }

        public static QueryFilter Operator(string op)
        {
            return new QueryFilter { Type = "Operator", Value = op };
        }

        /// <summary>A request to the site, its response flushed to output.</summary>
        public static HttpContext Context(string query, TextWriter output)
        {
            // Also sets HttpContext.Current, so actions that write to the current response write
            // into output.
            return HttpContext.Current = new HttpContext(new SimpleWorkerRequest("gateway.ashx", query, output));
        }
    }
}
