/*
 * Renders a two-column header bar. The left half is a breadcrumb to the menu and to the storage
 * page of the model's branch, followed by the current title. The right half embeds the
 * _LastEditedMessage display template with the same model.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;

    [RazorCompiledItemMetadata("Identifier", "/Areas/Storage/Views/Storage/_GridSubHeader.cshtml")]
    internal sealed class Areas_Storage_Views_Storage__GridSubHeader : RazorPage<StorageVersionManagerModel>
    {
        [RazorInject]
        public IHtmlHelper<StorageVersionManagerModel> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"row\">\n    <div class=\"col-sm-6\">");
            Write(Html.ActionLink("Menu", "Index", "Home", new { area = "" }));
            WriteLiteral(" / ");
            // Model must be non-null, since BranchId is read from it directly.
            Write(Html.ActionLink("Storage", "Index", "Storage", new { area = "Storage", id = Model.BranchId }));
            WriteLiteral(" / ");
            // The title is read from ViewBag, so it must be set before this runs; a null value
            // writes nothing.
            Write(ViewBag.Title);
            WriteLiteral("</div>\n    <div class=\"col-sm-6\">");
            Write(await Html.PartialAsync("DisplayTemplates/_LastEditedMessage", Model));
            WriteLiteral("</div>\n</div>\n");
        }
    }
}
