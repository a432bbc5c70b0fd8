/*
 * Shows a single stored version from a branch's history. It builds a breadcrumb sub-header that
 * links to the menu, the branch's storage page and the version manager. It then writes a
 * definition list of the version's fields and renders the changed storage pairs through the
 * _DetailsStoragePairChanges partial. The version fields come from Model.Details, while
 * ViewBag.BranchName and ViewBag.BranchId are read here but set elsewhere.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Dynamic;
    using System.IO.Compression;
    using System.Linq;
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
    using Sellerix.Paginator;
    using Sellerix.Storage.Interfaces;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    using Microsoft.AspNetCore.Razor.Runtime;
    /// <summary>
    /// The Identifier metadata maps this class to /Areas/Storage/Views/History/Details.cshtml.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/History/Details.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Areas_Storage_Views_History_Details : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.FullStorageVersionDetailsModel>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
   ViewBag.Title = "Details"; 

 // AppendHtml keeps the link markup as is, while Append HTML-encodes the plain " / " separators
 // and the closing text. The menu link passes Area = "" to leave the current area for the root
 // Home/Index. The storage link takes its id from ViewBag.BranchId, whereas the version manager
 // link uses Model.Details.BranchId. For example, with version 5 and ViewBag.BranchId 12, the
 // crumb ends " / Details of version #5,  branch #12".
 ViewBag.SubHeader = new HtmlContentBuilder().AppendHtml(Html.ActionLink("Menu", "Index", "Home", new { Area = "" }, null)).Append(" / ").AppendHtml(Html.ActionLink($"Storage Branch '{ViewBag.BranchName}'", "Index", "Storage", new { id = ViewBag.BranchId }, null)).Append(" / ").AppendHtml(Html.ActionLink("Version Manager", "VersionManager", "History", new { id = Model.Details.BranchId }, null)).Append($" / {ViewBag.Title} of version #{Model.Details.Version},  branch #{ViewBag.BranchId}");

            WriteLiteral("\n<div class=\"details\">\n    <div>\n        <hr>\n        <dl class=\"dl-horizontal\">\n            <dt>");
           // DisplayNameFor reads only the property's metadata, such as a display name attribute,
           // and never its value.
           Write(Html.DisplayNameFor(a => a.Details.Branch));

            WriteLiteral("</dt>\n            <dd>");
           // Unlike the DisplayFor rows, this row dereferences Model.Details.Branch directly, so
           // Branch must be non-null. For example, BranchId 12 and Name Main give the text "#12
           // 'Main'".
           Write(Html.Label($"#{Model.Details.Branch.BranchId} '{Model.Details.Branch.Name}'"));

            WriteLiteral("</dd>\n\n            <dt>");
           Write(Html.DisplayNameFor(a => a.Details.Version));

            WriteLiteral("</dt>\n            <dd>");
           // DisplayFor renders the value through any display template or format metadata defined
           // for the property.
           Write(Html.DisplayFor(a => a.Details.Version));

            WriteLiteral("</dd>\n\n            <dt>");
           Write(Html.DisplayNameFor(a => a.Details.UserName));

            WriteLiteral("</dt>\n            <dd>");
           Write(Html.DisplayFor(a => a.Details.UserName));

            WriteLiteral("</dd>\n\n            <dt>");
           Write(Html.DisplayNameFor(a => a.Details.CreatedAt));

            WriteLiteral("</dt>\n            <dd>");
           Write(Html.DisplayFor(a => a.Details.CreatedAt));

            WriteLiteral("</dd>\n\n            <dt>");
           Write(Html.DisplayNameFor(a => a.Details.Reason));

            WriteLiteral("</dt>\n            <dd>");
           Write(Html.DisplayFor(a => a.Details.Reason));

            WriteLiteral("</dd>\n\n            <dt>");
           // OldVersion shares the same label-and-value pattern, so a new field is added by
           // repeating a dt/dd pair like this one.
           Write(Html.DisplayNameFor(a => a.Details.OldVersion));

            WriteLiteral("</dt>\n            <dd>");
           Write(Html.DisplayFor(a => a.Details.OldVersion));

            WriteLiteral("</dd>\n        </dl>\n    </div>\n</div>\n\n<hr/>\n\n<div class=\"storagePairModified\">\n    ");
// Model.ModifiedModels becomes the partial's model, and its output lands inside the
// storagePairModified div opened just before.
Write(await Html.PartialAsync("_DetailsStoragePairChanges", Model.ModifiedModels));

            WriteLiteral("\n</div>\n");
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
        /// The helper is typed to FullStorageVersionDetailsModel, which lets the a =&gt;
        /// a.Details... lambdas above compile against it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.FullStorageVersionDetailsModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
