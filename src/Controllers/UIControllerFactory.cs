/*
 * Finds the controller object for a request by loading names through BusinessClassLoader, with
 * PageUIController as the fallback. The string overload takes '|'-separated candidates, checks
 * each dotted segment against an identifier pattern and logs names that fail. The array overload
 * tries candidates from last to first. Both methods are static and keep no state.
 */
using System;

using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.WebUI.Web.Invokers;
using VALRELIO.Runtime.Core.Loaders;
using VALRELIO.Runtime.WebUI.Controllers;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public static class UIControllerFactory
    {
        /// <summary>
        /// The name takes the form of one or more full names joined by '|', e.g.
        /// A.B.PageCtl|A.PageCtl.
        /// </summary>
        public static object GetUIController(string controllerName)
        {
            bool isFirst = true;

            string[] controllerFullNames = controllerName.Split('|');

            object rtnObj = null;

            for (int i = 0; i < controllerFullNames.Length; i++)
            {
                string controllerFullName = controllerFullNames[i];
                string[] segments = controllerFullName.Split('.');
                bool isLegal = segments.Length > 0;
                if (isLegal)
                {
                    for (int idx = 0; idx < segments.Length; idx++)
                    {
                        string segment = segments[idx];
                        // Each dot-separated segment must look like an identifier: a letter or
                        // underscore followed by letters, digits or underscores. An empty segment,
                        // such as one from a doubled or trailing dot, fails.
                        isLegal = System.Text.RegularExpressions.Regex.IsMatch(segment, "^[A-Za-z_][A-Za-z0-9_]*$");
                        if (!isLegal)
                        {
                            break;
                        }
                    }
                }

                // An illegal name is only logged at Error level under the UIControllerInvoker
                // logger; the lookup below still runs with that name.
                if (!isLegal)
                {
                    IGTPLog log = VALRELIOLogManager.GetLogger<UIControllerInvoker>();
                    log.WriteTraceLog(LogLevel.Error, "控制器名称不合法。controller:[" + controllerName + "]");
                }

                rtnObj = BusinessClassLoader.GetUIController(controllerFullName);

                #region 没找到实例时的查找策略
                // With isFirst true, a hit stops the loop, a miss on the first name moves on to
                // the second, and a miss on any later name stops. For A|B|C, if A misses then B is
                // tried, and if B also misses the loop ends without trying C.
                if (isFirst)
                {//没找到实例时切换名称查询
                    if (rtnObj == null)
                    {
                        if (i > 0)
                        {
                            break;
                        }
                        continue;
                    }
                    break;
                }
                else
                {
                    if (rtnObj != null)
                    {
                        break;
                    }
                }
                #endregion 
            }

            #region 以防没有找到符合的控制器时，使用应用中默认的PageUIController
            if (rtnObj == null)
            {
                // The PageUIController fallback applies only to a single-name request; with
                // several names, a complete miss returns null.
                if (isFirst && controllerFullNames.Length == 1)
                {
                    rtnObj = new PageUIController();
                }
            }
            #endregion

            return rtnObj;
        }

        /// <summary>
        /// get custom ui controller.
        /// </summary>
        /// <param name="controllers"></param>
        /// <returns></returns>
        public static object GetUIController(string[] controllers)
        {
            object controller = null;
            // Walks from the last entry to the first, so later entries take priority. For [base,
            // custom], a custom controller that loads wins.
            for (int i = controllers.Length - 1; i >= 0; i--)
            {
                controller = BusinessClassLoader.GetUIController(controllers[i]);

                if (controller != null)
                {
                    break;
                }
            }

            // Unlike the string overload, this one falls back to PageUIController whenever nothing
            // loads, including for an empty array.
            if (controller == null)
            {
                controller = new PageUIController();
            }
            return controller;
        }
    }
}
