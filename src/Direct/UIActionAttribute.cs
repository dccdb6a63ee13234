/*
 * Marker attribute with no data. It declares no AttributeUsage, so the language's default usage
 * rules apply.
 */
using System;

namespace VALRELIO.Runtime.WebUI.Direct
{
    /// <summary>
    /// 接口方法属性,用来修饰为外部暴露的方法
    /// </summary>
    public class UIActionAttribute:Attribute
    {
        public UIActionAttribute()
        { 
        }
    }
}
