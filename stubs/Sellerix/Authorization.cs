// Stand-ins for the maker's Sellerix.Authorization and Sellerix.BaseCommon libraries (not to be
// had): the Identity user, the user list, the shared base controller and the role filter.
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Sellerix.Authorization.Web.DAL.Models.Core;

namespace Sellerix.Authorization.Web.DAL.Models.Core
{
    public class ApplicationUser : IdentityUser
    {
    }
}

namespace Sellerix.Authorization.Web.Logic.Core.Services
{
    public class UserService(UserManager<ApplicationUser> userManager)
    {
        public IEnumerable<ApplicationUser> GetUsers() => userManager.Users.OrderBy(x => x.UserName).ToList();
    }
}

namespace Sellerix.BaseCommon.Web.Area.Areas.BaseCommon.Controllers
{
    public class BaseController(UserManager<ApplicationUser> userManager) : Controller
    {
        protected UserManager<ApplicationUser> UserManager { get; } = userManager;

        /// <summary>
        /// The signed-in user's id.
        /// </summary>
        protected Guid UserId => Guid.Parse(UserManager.GetUserId(User)!);
    }
}

namespace Sellerix.BaseCommon.Web.Area.Areas.BaseCommon
{
    /// <summary>
    /// Lets through a signed-in user holding one of the required roles: those named in Roles, which
    /// must be among CustomRoles, else DefaultRoles. A visitor is sent to sign in, anyone else refused.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public abstract class CustomAuthorizeAttribute : Attribute, IAuthorizationFilter
    {
        public string Roles { get; set; }

        protected virtual IEnumerable<string> DefaultRoles => [];
        protected virtual IEnumerable<string> CustomRoles => [];

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            ClaimsPrincipal user = context.HttpContext.User;
            if (user.Identity?.IsAuthenticated != true)
            {
                context.Result = new ChallengeResult();
                return;
            }
            var required = Roles?.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) ?? DefaultRoles;
            var unknown = Roles == null ? [] : required.Except(CustomRoles).ToList();
            if (unknown.Count > 0)
            {
                throw new InvalidOperationException($"{GetType().Name} has no custom role {string.Join(", ", unknown)}");
            }
            if (!required.Any(user.IsInRole))
            {
                context.Result = new ForbidResult();
            }
        }
    }
}
