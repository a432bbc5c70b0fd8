/*
 * Renders the page shown after a storage import. It sets the title and builds a breadcrumb trail
 * into ViewBag.SubHeader instead of writing it to the page. It then prints the model's Message and
 * two buttons, one back to the branch and one to its history. The branch name and id come only
 * from ViewBag, so the caller must set BranchName and BranchId before rendering.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;

    [RazorCompiledItemMetadata("Identifier", "/Areas/Storage/Views/Storage/StorageImportResult.cshtml")]
    internal sealed class Areas_Storage_Views_Storage_StorageImportResult : RazorPage<StorageImportResultModel>
    {
        [RazorInject]
        public IHtmlHelper<StorageImportResultModel> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n");

            ViewBag.Title = "Result";
            // A null BranchName interpolates as empty: 'Main' gives Storage Branch 'Main', and a
            // missing value gives Storage Branch ''.
            var backLink = $"Storage Branch '{ViewBag.BranchName}'";
            var header = new HtmlContentBuilder();
            header.AppendHtml(Html.ActionLink("Menu", "Index", "Home", new { area = "" }));
            header.Append(" / ");
            header.AppendHtml(Html.ActionLink(backLink, "Index", "Storage", new { area = "Storage", id = ViewBag.BranchId }));
            header.Append(" / ");
            header.AppendHtml(Html.ActionLink("Import from file", "JSONImport", "Storage"));
            // The title is appended as raw HTML, while the separators above go through Append and
            // are HTML-encoded.
            header.AppendHtml($"/ {ViewBag.Title}");

            ViewBag.SubHeader = header;

            WriteLiteral("\n<hr />\n\n<div>\n    <pre>");
            // The pre element keeps the line breaks and spacing of the message, and DisplayFor
            // encodes its text.
            Write(Html.DisplayFor(model => model.Message));
            WriteLiteral("</pre>\n</div>\n\n<p>\n    ");
            Write(Html.ActionLink("Back to storage", "Index", "Storage", new { area = "Storage", id = ViewBag.BranchId }, new { @class = "btn btn-info" }));
            WriteLiteral("\n    ");
            Write(Html.ActionLink("History", "VersionManager", "History", new { area = "Storage", id = ViewBag.BranchId }, new { @class = "btn btn-success" }));
            WriteLiteral("\n</p>\n");
        }
    }
}
