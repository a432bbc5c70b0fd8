/*
 * Base controller for the Storage area: its Area attribute places every derived controller in that
 * area, and the constructor hands the identity user manager unchanged to BaseController.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Sellerix.BaseCommon.Web.Area.Areas.BaseCommon.Controllers;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Authorization.Web.DAL.Models.Core;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Controllers
{
    [Area("Storage")]
    public class BaseStorageController : BaseController
    {
        public BaseStorageController(UserManager<ApplicationUser> userManager) : base(userManager)
        {
        }
    }
}
