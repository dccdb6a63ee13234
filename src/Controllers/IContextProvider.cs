/*
 * Contract that returns custom page context as string key-value pairs.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public interface IContextProvider
    {
        Dictionary<string, string> GetCustomPageContext();
    }
}
