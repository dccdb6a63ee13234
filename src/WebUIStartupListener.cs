/*
 * Runtime listener for the WebUI layer. Its OnStart override has an empty body, so the runtime
 * start event triggers no WebUI work here.
 */
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.WebUI.Controllers;

namespace VALRELIO.Runtime.WebUI
{
    /// <summary>
    /// WebUI启动加载类
    /// </summary>
    public class WebUIStartupListener : AbstractRuntimeListener
    {
        #region RuntimeEventListener Members

        public override void OnStart(RuntimeEventArgs e)
        {
        }

        #endregion
    }
}
