/*
 * Narrows action lookup for downloads: a found method is accepted only if its declared return type
 * is exactly VALRELIOHttpFile, matching the cast in FileDownloadHandler.
 */
namespace VALRELIO.Runtime.WebUI.Web.Invokers
{
    using VALRELIO.Runtime.WebUI.Controllers;
    using System.Reflection;

    internal class FileDownloadUIControllerInvoker : UIControllerInvoker
    {
        protected override MethodInfo GetActionMethod(object uiController, string methodName)
        {
            MethodInfo actionMethod = base.GetActionMethod(uiController, methodName);
            // A null lookup result passes through, so the base invoker still reports a missing
            // method; the check is equality, so a method declared as returning object is rejected.
            if (actionMethod == null || actionMethod.ReturnType == typeof(VALRELIOHttpFile))
            {
                return actionMethod;
            }
            throw new VALRELIOWebException(WebErrorCode.UI_CONTROLLER_RETURN_CONVERT_FAILURE, new object[] { uiController.ToString(), methodName, typeof(VALRELIOHttpFile), actionMethod.ReturnType });
        }
    }
}
