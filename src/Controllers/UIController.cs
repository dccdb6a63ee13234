/*
 * Gives derived controllers typed access to services looked up by entity name through
 * ServiceFactory.
 */
using VALRELIO.Runtime.Biz.Query;
using VALRELIO.Runtime.Biz.Service;

using VALRELIO.Runtime.WebUI.Controllers;

namespace VALRELIO.Runtime.WebUI.Controllers
{
    public abstract class UIController
    {
        protected T GetBusinessService<T>(string entityName) where T : IBusinessService
        {
            // This cast is unchecked, so a service that does not implement T throws
            // InvalidCastException.
            T result = (T)ServiceFactory.GetService(entityName);
            return result;
        }

        protected T GetEntityService<T>(string entityName) where T : IQueryService
        {
            T result = (T)ServiceFactory.GetService(entityName);
            return result;
        }
   }
}
