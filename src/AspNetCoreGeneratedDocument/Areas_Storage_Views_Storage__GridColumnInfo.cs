/*
 * Renders a collapsible info panel for a grid. A toggle button is always written, and when the
 * array has entries a two-row table follows, with names across the header and texts beneath. Both
 * rows come from separate passes over the same array, so cell i of the header lines up with cell i
 * of the data row. Each data cell carries its position and a type tag as data attributes.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    using Sellerix.Storage.Web.Area.Areas.Storage.Enums;

    [RazorCompiledItemMetadata("Identifier", "/Areas/Storage/Views/Storage/_GridColumnInfo.cshtml")]
    internal sealed class Areas_Storage_Views_Storage__GridColumnInfo : RazorPage<StorageInfoModel[]>
    {
        [RazorInject]
        public IHtmlHelper<StorageInfoModel[]> Html { get; private set; }

        public override async Task ExecuteAsync()
        {
            WriteLiteral("<div>\n    <button type=\"button\" id=\"collapseBtn\" class=\"btn btn-sm btn-secondary glyphicon glyphicon-menu-up\" data-toggle=\"collapse\" href=\"#row-info\" aria-expanded=\"true\" aria-controls=\"row-info\">\n        Info\n    </button>\n");
            // The pattern fails for both a null and an empty array, which leaves only the button,
            // whose target #row-info is then absent.
            if (Model is { Length: > 0 })
            {
                WriteLiteral("        <div id=\"row-info\" class=\"collapse\">\n            <table id=\"table\" class=\"table table-bordered\">\n                <thead>\n                <tr id=\"descriptionNameRow\" role=\"row\">\n");
                foreach (var info in Model)
                {
                    WriteLiteral("                        <td class=\"descriptionColumnName\" style=\"background-color: #E6E6E6\">");
                    // Elements are dereferenced here without a null check, so the array must hold
                    // no null entries.
                    Write(info.Name);
                    WriteLiteral("</td>                    \n");
                }
                WriteLiteral("                </tr>\n                </thead>\n                <tr id=\"descriptionRow\" class=\"tableDescriptionData\" role=\"row\">\n");
                // Positions are zero-based, so three entries give data-index 0, 1 and 2, matching
                // the header order.
                var columnIndex = 0;
                foreach (var info in Model)
                {
                    WriteLiteral("                        <td class=\"descriptionColumn\" data-index=\"");
                    Write(columnIndex);
                    WriteLiteral("\" data-type=\"");
                    // The enum value is written as text through its ToString, so the attribute
                    // holds its member name.
                    Write(StorageInfoType.Row);
                    WriteLiteral("\" style=\"background-color: lightgray\">");
                    Write(info?.Text);
                    WriteLiteral("</td>\n");
                    columnIndex++;
                }
                WriteLiteral("                </tr>\n            </table>\n        </div>\n");
            }
            WriteLiteral("</div>\n");
        }
    }
}
