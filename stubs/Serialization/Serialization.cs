// Stand-in for the VALRELIO runtime's serialization, handing on to Newtonsoft.Json (XML through its XML/JSON conversion).
using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.Runtime.Serialization.Json
{
    public static class JSONHelper
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new EntityConverter() }
        });

        public static object DeserializeToObject(JToken token, Type type)
        {
            return token.ToObject(type, Serializer);
        }

        public static IEntity DeserializeToEntity(JToken token, string entityName)
        {
            return (IEntity)token.ToObject(MetadataEngine.GetEntityType(entityName), Serializer);
        }

        /// <summary>
        /// 实体对象的"$type"字段给出的实体名
        /// </summary>
        public static string GetTypeFromJsonObject(JToken token)
        {
            return token.Type == JTokenType.Object ? token.Value<string>("$type") : null;
        }

        public static void SerializeToWriter(object value, TextWriter writer)
        {
            Serializer.Serialize(writer, value);
        }

        /// <summary>
        /// 抽象的实体类型（IEntity、VALRELIOEntity等）按"$type"给出的实体名反序列化
        /// </summary>
        private class EntityConverter : JsonConverter
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(IEntity).IsAssignableFrom(objectType) && (objectType.IsAbstract || objectType.IsInterface);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                return token.Type == JTokenType.Null ? null : DeserializeToEntity(token, GetTypeFromJsonObject(token));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}

namespace VALRELIO.Runtime.Serialization.Xml
{
    using VALRELIO.Runtime.Serialization.Json;

    using System.Linq;

    /// <summary>
    /// 布尔值写为True/False；XML与JSON按Newtonsoft.Json的转换规则互换：重复的元素为数组，只有一项的数组需加json:Array="true"
    /// </summary>
    public static class XMLHelper
    {
        public static object DeserializeToObject(XmlElement element, Type type)
        {
            return JSONHelper.DeserializeToObject(ToJson(element), type);
        }

        public static IEntity DeserializeToEntity(XmlElement element, string entityName)
        {
            return JSONHelper.DeserializeToEntity(ToJson(element), entityName);
        }

        /// <summary>
        /// 实体元素的type属性给出的实体名
        /// </summary>
        public static string GetTypeFromXmlElement(XmlElement element)
        {
            return element.GetAttribute("type");
        }

        public static void SerializeToXmlWriter(object value, TextWriter writer)
        {
            JObject json = new JObject { { "Result", JToken.FromObject(value, JSONHelper.Serializer) } };
            foreach (JValue flag in json.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Boolean).ToList())
            {
                flag.Value = flag.Value.ToString();
            }
            JsonConvert.DeserializeXmlNode(json.ToString()).Save(writer);
        }

        private static JToken ToJson(XmlElement element)
        {
            return JToken.Parse(JsonConvert.SerializeXmlNode(element, Newtonsoft.Json.Formatting.None, true));
        }
    }
}
