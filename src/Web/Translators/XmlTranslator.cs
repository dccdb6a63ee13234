/*
 * Translator for XML requests. Each raw argument is an XmlElement passed to XMLHelper to
 * deserialize objects and entities and to read a type name, and responses are written with
 * XMLHelper as well.
 */
using System;
using System.IO;
using System.Xml;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Serialization.Xml;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Invokers;

namespace VALRELIO.Runtime.WebUI.Web.Translators
{
    class XmlTranslator : Translator
    {
        public XmlTranslator(UIControllerInvoker invoker)
            :base(invoker)
        {
        }
        protected override object DeserializeToObject( object arg, Type argType)
        {
            return XMLHelper.DeserializeToObject((XmlElement)arg, argType);
        }

        protected override IEntity DeserializeToEntity(object arg, string entityName)
        {
            return XMLHelper.DeserializeToEntity((XmlElement)arg, entityName);
        }

        protected override string GetArgTypeName(object arg)
        {
            return XMLHelper.GetTypeFromXmlElement((XmlElement)arg);
        }

        /// <summary>
        /// No XML element counts as empty, so unlike the JSON translator, every argument goes
        /// through conversion.
        /// </summary>
        protected override bool CheckArgument(object arg)
        {
            return false;
        }

        public override object GetNodeValue(object node)
        {
            // InnerText joins the text of all descendant nodes, so an element with child elements
            // yields their concatenated text and an empty element yields an empty string.
            return ((XmlElement)node).InnerText;
        }

        public override void Serialize(DirectResponse response, TextWriter writer)
        {
            XMLHelper.SerializeToXmlWriter(response, writer);
        }

        /// <summary>
        /// A fixed XML failure body returned by ErrorString; here IsSuccess is written as False
        /// with a capital F.
        /// </summary>
        private const string ErrorXmlString = "<Result><IsSuccess>False</IsSuccess><ResultMsg>序列化失败</ResultMsg><StatusCode>ERROR</StatusCode></Result>";

        public override string ErrorString
        {
            get
            {
                return ErrorXmlString;
            }
        }
    }
}
