/*
 * Renders the storage branch list page. It sets the page title and sub-header, then writes an Add
 * button and a Wipe all button only when the model's CanAdd and CanWipe flags allow them, and
 * always writes a Clear cache link. It then passes Model.Grid to the shared _JqWebGrid partial,
 * which draws the table. Every value shown comes from BranchIndexModel or from helpers the
 * framework injects before ExecuteAsync runs.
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
    /// The Identifier metadata ties this class to the view path
    /// /Areas/Storage/Views/Branch/Index.cshtml, so a request for that view resolves to this type.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/Branch/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Areas_Storage_Views_Branch_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchIndexModel>
    {
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\n");
   
    // ViewBag values set here can be read by any layout rendered for this page.
    ViewBag.Title = "Storage branches";
    ViewBag.SubHeader = "Storage branches";

            WriteLiteral("\n");
            // When CanAdd is false nothing is written, so the page has no Add link at all rather
            // than a disabled one.
            if (Model.CanAdd)
            {
                // The Area = "Storage" route value makes the link target Branch/Create in the
                // Storage area, whatever area the current request is in.
                Write(Html.ActionLink("Add", "Create", "Branch", new { Area = "Storage" }, new { @class = "btn btn-primary", style = "margin-bottom:4px" }));
            }
            WriteLiteral("\n");
            if (Model.CanWipe)
            {
                // The inline confirm returns false when the user cancels, and that stops the
                // browser from following the link to Wipe.
                Write(Html.ActionLink("Wipe all", "Wipe", "Branch", new { Area = "Storage" }, new { @class = "btn btn-danger", style = "margin-bottom:4px", onclick = @"return confirm('This will permanently remove all deleted branches and all related documents. Are you sure?')" }));
            }
            WriteLiteral("\n");
// No route values are passed here, unlike the two links above, so the area is not set explicitly
// and comes from the current request's route.
Write(Html.ActionLink("Clear cache", "ClearAll", "Branch", null, new { @class = "btn btn-light", style = "margin-bottom:4px" }));

            WriteLiteral("\n\n");
// The grid partial is awaited after all the buttons, so the table always appears below them.
Write(await Html.PartialAsync("~/Views/Shared/_JqWebGrid.cshtml", Model.Grid));

            WriteLiteral("\n");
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchIndexModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
