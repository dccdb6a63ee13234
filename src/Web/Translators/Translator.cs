/*
 * Base class that turns the raw argument list of a DirectRequest into the object array for a
 * controller method, leaving format-specific parsing to subclasses. For each parameter the invoker
 * gets the first try. When that yields null, the value falls back to entity deserialization by a
 * type name taken from the value or from an EntityNameAttribute, and then to plain object
 * deserialization. Subclasses also supply response serialization and a fixed error string.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Serialization;
using VALRELIO.Runtime.WebUI.Controllers;
using VALRELIO.Runtime.WebUI.Direct;
using VALRELIO.Runtime.WebUI.Web.Invokers;

namespace VALRELIO.Runtime.WebUI.Web.Translators
{
    abstract class Translator : ITranslator
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<Translator>();
        private UIControllerInvoker _controllerInvoker;
        protected Translator(UIControllerInvoker invoker)
        {
            _controllerInvoker = invoker;
        }

        public object[] ConvertToMethodArgs(DirectRequest dr, MethodInfo targetMethod)
        {
            IList values = dr.Args;
            object[] methodArgList;

            //方法的参数数目要和提供的数目一致
            ParameterInfo[] methodArgTypes = targetMethod.GetParameters();
            // A null Args list counts as zero values, so it succeeds only for a parameterless
            // method, which then gets an empty array.
            int valuesCount = values == null ? 0 : values.Count;
            // Counts must match exactly; a two-parameter method called with three values throws
            // before anything is converted.
            if (valuesCount != methodArgTypes.Length)
            {
                logger.WriteTraceLog(LogLevel.Error, string.Format("方法参数不匹配 [{0}], 目标方法参数数目：{1}， 提供的参数数目：{2}", targetMethod.Name, methodArgTypes.Length, valuesCount));
                throw new VALRELIOWebException(WebErrorCode.UI_CONTROLLER_ARGUMENT_NOT_MATCH, targetMethod.Name,
                               methodArgTypes.Length, valuesCount);
            }
            methodArgList = new object[methodArgTypes.Length];
            for (int i = 0; i < methodArgTypes.Length; i++)
            {
                //请求参数
                object argValue = values[i];
                
                //方法参数类型
                Type methodArgType = methodArgTypes[i].ParameterType;

                //判断参数是否为空值
                bool isNotJsonObj = CheckArgument(argValue);

                // An empty value gets null without calling the invoker or any deserializer.
                if (isNotJsonObj) //如果为空值，value直接赋值为null
                {
                    methodArgList[i] = null;
                    continue;
                }
                // Any non-null result from the invoker is taken as final.
                methodArgList[i] = ControllerInvoker.ConvertToMethodArg(dr, methodArgType, argValue);
                // Null means the invoker could not convert. For example, an IEntity parameter
                // whose value has no type name but carries [EntityName("Order")] is deserialized
                // as entity Order, while without the attribute an interface parameter throws
                // NOT_FOUNDENTITYNAME_ATTRIBUTE.
                if(methodArgList[i] == null)//不能转换
                {
                    if (typeof(IEntity).IsAssignableFrom(methodArgType))
                    {
                        string typeName = this.GetArgTypeName(argValue);

                        // A type name inside the value wins, and the parameter attribute is read
                        // only when the value carries none.
                        if (string.IsNullOrEmpty(typeName)) //普通Entity
                        {
                            ParameterInfo typeNameItem = methodArgTypes[i];
                            EntityNameAttribute typeNameAttribute = (EntityNameAttribute)Attribute.GetCustomAttribute(typeNameItem, typeof(EntityNameAttribute));
                            if (typeNameAttribute != null)
                            {
                                typeName = typeNameAttribute.EntityName;
                            }
                        }
                        if (!string.IsNullOrEmpty(typeName))
                        {
                            methodArgList[i] = this.DeserializeToEntity(argValue, typeName);
                            continue;
                        }
                    }
                    // Reached for non-entity types and for entity types with no name found.
                    // Abstract classes and interfaces cannot be instantiated by plain
                    // deserialization, so they fail here.
                    if (methodArgType.IsAbstract || methodArgType.IsInterface)
                    {
                        logger.WriteTraceLog(LogLevel.Error, @"通用实体参数必须定义实体名称");
                        throw new VALRELIODirectException(DirectErrorCode.NOT_FOUNDENTITYNAME_ATTRIBUTE);
                    }
                    // A concrete type is deserialized directly, including a concrete IEntity class
                    // for which no name was found.
                    methodArgList[i] = DeserializeToObject(argValue, methodArgType);

                }
            }
            return methodArgList;
        }

        /// <summary>
        /// The invoker passed to the constructor; ConvertToMethodArgs calls it for every non-empty
        /// argument.
        /// </summary>
        public UIControllerInvoker ControllerInvoker
        {
            get { return _controllerInvoker; }
        }

        public abstract void Serialize(DirectResponse response, TextWriter writer);

        public abstract object GetNodeValue(object node);

        protected abstract object DeserializeToObject(object arg, Type argType);

        protected abstract IEntity DeserializeToEntity(object arg, string entityName);

        protected abstract string GetArgTypeName(object arg);

        protected abstract bool CheckArgument(object arg);

        public abstract string ErrorString { get; }
    }
}
