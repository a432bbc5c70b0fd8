/*
 * Renders the page for managing user roles on a single branch. It sets the title and copies it
 * into SubHeader, draws Model.UserBranchRoleJqModel through the shared _JqWebGrid partial, and
 * ends with a link back to that branch's Details page. The link is built from Model.BranchId, so
 * the model must carry the branch whose roles the grid lists.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Dynamic;
    using System.IO.Compression;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Http.Extensions;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Options;
    using Microsoft.Extensions.Primitives;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Builder;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    using Microsoft.AspNetCore.Razor.Runtime;
    /// <summary>
    /// The Identifier metadata maps this class to
    /// /Areas/Storage/Views/Branch/ManageBranchRoles.cshtml for view lookup.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/Branch/ManageBranchRoles.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Areas_Storage_Views_Branch_ManageBranchRoles : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.UserBranchRoleModel>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
   
    ViewBag.Title = "Manage branch users roles";
    // SubHeader reads Title, so Title must be assigned first; in the reverse order SubHeader would
    // take a null value.
    ViewBag.SubHeader = ViewBag.Title;

            WriteLiteral("\n<hr />\n\n");
// The grid gets the role-specific model, not the whole page model, as its model.
Write(await Html.PartialAsync("~/Views/Shared/_JqWebGrid.cshtml", Model.UserBranchRoleJqModel));

            WriteLiteral("\n\n<div class=\"col-md-2\">\n    ");
// The id route value carries the current branch, so the back link returns to the same branch's
// details. No area is given, so the current request's area applies.
Write(Html.ActionLink("‹ Details", "Details", "Branch", new { id = Model.BranchId }, new { @class = "btn btn-block btn-primary" }));

            WriteLiteral("\n</div>");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// The helper is typed to UserBranchRoleModel, so any expression-based helpers here resolve
        /// against that model.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.UserBranchRoleModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
