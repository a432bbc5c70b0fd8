/*
 * Action filter that sets the static, process-wide Storage.Language to "EN" before each decorated
 * action, then runs the base filter behaviour.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Sellerix.Storage;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Filters
{
    public class StorageVersionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            Sellerix.Storage.Storage.Language = "EN";
            base.OnActionExecuting(filterContext);
        }
    }
}
