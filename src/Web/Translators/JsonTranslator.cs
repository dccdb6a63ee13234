/*
 * Translator for JSON requests. Each raw argument is treated as a Newtonsoft JToken and handed to
 * JSONHelper, which deserializes it into an object or entity and reads its type name. Responses
 * are written through JSONHelper too, while the base class's ConvertToMethodArgs decides which of
 * these hooks runs for each argument.
 */
using System;
using System.IO;

using VALRELIO.Runtime.Serialization.Json;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject;

using Newtonsoft.Json.Linq;


namespace VALRELIO.Runtime.WebUI.Web.Translators
{
    class JsonTranslator : Translator
    {
        public JsonTranslator(UIControllerInvoker invoker)
            :base(invoker)
        {
        }

        protected override object DeserializeToObject(object arg, Type argType)
        {
            return JSONHelper.DeserializeToObject((JToken)arg, argType);
        }

        protected override IEntity DeserializeToEntity(object arg, string entityName)
        {
            return JSONHelper.DeserializeToEntity((JToken)arg, entityName);
        }

        protected override string GetArgTypeName(object arg)
        {
            return JSONHelper.GetTypeFromJsonObject((JToken)arg);
        }

        protected override bool CheckArgument(object arg)
        {
            JToken v = (JToken)arg;
            var jt = v.Type;
            // Null, Undefined, Comment and None tokens count as empty, so the base class passes
            // null without trying any conversion. An empty string or a 0 is not empty here and is
            // converted normally.
            if (jt == JTokenType.Null || jt == JTokenType.Undefined || jt == JTokenType.Comment || jt == JTokenType.None)
            {
                return true;
            }
            return false;
        }

        public override object GetNodeValue(object node)
        {
            // The cast requires a JValue, so an object or array node throws InvalidCastException;
            // a JSON string yields the string itself.
            return ((JValue)node).Value;
        }

        public override void Serialize(DirectResponse response, TextWriter writer)
        {
            JSONHelper.SerializeToWriter(response, writer);
        }

        /// <summary>
        /// A fixed JSON failure body returned by ErrorString; being a literal, it can be written
        /// without calling the serializer.
        /// </summary>
        private const string ErrorJsonString = "{\"IsSuccess\": false, \"ResultMsg\": \"序列化失败\", \"StatusCode\": \"ERROR\"}";

        public override string ErrorString
        {
            get
            {
                return ErrorJsonString;
            }
        }
    }
}
