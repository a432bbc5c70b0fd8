/*
 * Renders the edit page for one grid item. It first builds a breadcrumb sub-header from links to
 * the storage index and to the item's grid, plus the item id and page title, and stores the title
 * and sub-header in ViewBag. It then shows any error message left in TempData. Last, it writes a
 * form holding the key fields as hidden inputs, an editor for the item's values, a Cancel link
 * back to the grid and a Save button.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Razor.Hosting;
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Sellerix.Storage.Web.Area;
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/Storage/EditItem.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class Areas_Storage_Views_Storage_EditItem : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.EditItemViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            Microsoft.AspNetCore.Html.IHtmlContent storageLink = Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperLinkExtensions.ActionLink(Html, "Storage", "Index", "Storage", null, null);
            // The link text embeds the key and name: GridKey 3 and GridName "Main" give "Grid '#3
            // Main'", which points at the Grid action with route value Key=3.
            Microsoft.AspNetCore.Html.IHtmlContent gridLink = Microsoft.AspNetCore.Mvc.Rendering.HtmlHelperLinkExtensions.ActionLink(Html, $"Grid \'#{Model.GridKey} {Model.GridName}\'", "Grid", "Storage", new {
                Key = Model.GridKey
            }, null);
            ViewBag.Title = "Edit";
            Microsoft.AspNetCore.Html.HtmlContentBuilder subHeader = new Microsoft.AspNetCore.Html.HtmlContentBuilder();
            subHeader.AppendHtml(storageLink);
            subHeader.Append(" / ");
            subHeader.AppendHtml(gridLink);
            // ViewBag.Title must already be set because it is read here: ItemId 7 with title
            // "Edit" appends "/ (#7) / Edit" as HTML, without escaping.
            subHeader.AppendHtml(string.Format("/ (#{0}) / {1}", Model.ItemId, (object)ViewBag.Title));
            ViewBag.SubHeader = subHeader;
            
WriteLiteral("\n");
            
      // Reading TempData through the indexer marks the entry for removal at the end of the
      // request, so the message shows once.
      if (TempData["ErrorMessage"] != null)
        {

            WriteLiteral("    <h4 class=\"error-message\">");
// Html.Raw writes the message as markup rather than escaping it.
Write(Html.Raw(TempData["ErrorMessage"]));

            WriteLiteral("</h4>\n");

        }

            WriteLiteral("\n");
// The anonymous object's GridKey and ItemId become route values on the form action. Disposing the
// form at the end of the block writes the closing form tag.
using (Html.BeginForm(new
{
    Model.GridKey, Model.ItemId
}))
{

// These hidden inputs carry the keys and the grid name back in the post, so the model bound from
// the submit holds them again.
Write(Html.HiddenFor(x => x.GridKey));

Write(Html.HiddenFor(x => x.GridName));

Write(Html.HiddenFor(x => x.ItemId));

Write(Html.HiddenFor(x => x.ItemKey));

            WriteLiteral("    <div class=\"edit-item\">\n        ");
   // The field names take the "Values" prefix, so the posted inputs bind back to the same
   // property.
   Write(Html.EditorFor(m => m.Values));

            WriteLiteral("\n    </div>\n    <div class=\"row\">\n        <div class=\"col-xs-2\">\n            ");
       // Cancel is a plain link back to the grid by its key, so nothing from the form is sent.
       Write(Html.ActionLink("Cancel", "Grid", "Storage", new
        {
            Key = Model.GridKey
        }, new
        {
            @class = "btn btn-danger btn-block"
        }));

            WriteLiteral("\n        </div>\n        <div class=\"col-xs-10\">\n            <input type=\"submit\" value=\"Save\" class=\"btn btn-success btn-block\" />\n        </div>\n    </div>\n");

}

#pragma warning restore 1998
        }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html is set before ExecuteAsync runs. It is the only injected helper this page reads.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.EditItemViewModel> Html { get; private set; } = default!;
    }
}
