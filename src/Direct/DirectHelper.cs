/*
 * Allows remote calls to any public instance method and refuses static and non-public methods.
 */
using System.Reflection;

namespace VALRELIO.Runtime.WebUI.Direct
{
    public class DirectHelper
    {
        public static bool IsAllowedMethod(MethodInfo method)
        {
            return method.IsPublic && !method.IsStatic;
        }
    }
}
