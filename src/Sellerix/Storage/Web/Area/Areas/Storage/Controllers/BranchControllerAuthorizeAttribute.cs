/*
 * Authorization attribute for branch controllers that gives CustomAuthorizeAttribute the branch
 * view role as its default roles and the branch edit and wipe roles as its custom roles.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Sellerix.BaseCommon.Web.Area.Areas.BaseCommon;
using Sellerix.Storage.Web.Area.Areas.Storage.Common;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Controllers
{
    [Area("Storage")]
    public class BranchControllerAuthorizeAttribute : CustomAuthorizeAttribute
    {
        protected override IEnumerable<string> DefaultRoles => new List<string> { Constants.BranchViewRole };
        protected override IEnumerable<string> CustomRoles => new List<string> { Constants.BranchEditRole, Constants.BranchWipeRole };
    }
}
