/*
 * Renders a read-only page for one storage branch from a BranchDetailsModel. Each field appears as
 * a label and value pair in a grid row, with the label from DisplayNameFor and the value from
 * DisplayFor. The IsDeleted and DeletedBy pairs are added only when Model.IsDeleted is true. Below
 * the list, the Edit and Manage branch roles links depend on Model.CanEdit and the Delete link on
 * Model.CanDelete, while Cancel is always written. There is no form here, so each action is a GET
 * link, and every one except Cancel carries Model.Id.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    #line 1 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.Web.Area;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 2 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.AreasConfiguration.Extensions;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Authorization.Web.DAL.Models.Core;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.DAL.Models;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 6 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.StringExtensions;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 7 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Paginator;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 8 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.JqGrid;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 9 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Extensions;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 10 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.Interfaces;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 11 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.Branching.Implementation;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 12 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Sellerix.Storage.Branching.Interfaces;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 13 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using System.Linq.Expressions;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 14 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\_ViewImports.cshtml"
    using Microsoft.CSharp.RuntimeBinder;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 1 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    
    #line default
    #line hidden
    #nullable disable
    // The Identifier metadata ties this class to the view path
    // /Areas/Storage/Views/Branch/Details.cshtml, which is how a request for that view is matched
    // to it.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/Branch/Details.cshtml")]
    #nullable restore
    internal sealed class Areas_Storage_Views_Branch_Details : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchDetailsModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in one pass with no awaits, so warning 1998 is silenced. Model must be
        /// non-null, because its properties are read with no null check.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n");
            
            #nullable restore
            #line 3 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
  
	// Title and SubHeader are stored in ViewBag for code that renders later in the request; this
	// page does not read them itself.
	ViewBag.Title = "Storage branch";

#line default
#line hidden
#nullable disable

            
            #nullable restore
            #line 7 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
  
    ViewBag.SubHeader = "Storage branch";

#line default
#line hidden
#nullable disable

            // One literal opens the container and the definition list and begins the first label.
            // In each row, col-1 gives the label one twelfth of the width and col-11 gives the
            // value the other eleven twelfths.
            WriteLiteral("\n<div class=\"container\">\n\n    <dl class=\"row\">\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 11 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     Write(Html.DisplayNameFor(model => model.Id));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 12 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      // DisplayFor renders the value through the display template for its type,
                      // and string values are HTML-encoded on output.
                      Write(Html.DisplayFor(model => model.Id));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 14 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     Write(Html.DisplayNameFor(model => model.Name));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 15 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      Write(Html.DisplayFor(model => model.Name));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 17 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     Write(Html.DisplayNameFor(model => model.Tags));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 18 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      // How Tags appears depends on that property's type and on any display
                      // template for it, such as a list or a single string.
                      Write(Html.DisplayFor(model => model.Tags));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 20 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     Write(Html.DisplayNameFor(model => model.IsActive));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 21 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      // If IsActive is a bool, the default display template shows it as a disabled
                      // checkbox rather than as text.
                      Write(Html.DisplayFor(model => model.IsActive));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 23 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     Write(Html.DisplayNameFor(model => model.BranchType));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 24 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      Write(Html.DisplayFor(model => model.BranchType));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n        <dt class=\"col-1\">");
            
            #nullable restore
            #line 26 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                     // GoogleDocName follows the same label and value pattern and is written
                     // whether or not it holds a value.
                     Write(Html.DisplayNameFor(model => model.GoogleDocName));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n        <dd class=\"col-11\">");
            
            #nullable restore
            #line 27 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                      Write(Html.DisplayFor(model => model.GoogleDocName));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n\n");
            
            #nullable restore
            #line 29 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
             // IsDeleted is a condition, so these two pairs appear only for deleted branches, and
             // the IsDeleted value shown is then always true.
             if (Model.IsDeleted)
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("            <dt class=\"col-1\">");
            
            #nullable restore
            #line 31 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                         Write(Html.DisplayNameFor(model => model.IsDeleted));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n            <dd class=\"col-11\">");
            
            #nullable restore
            #line 32 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                          Write(Html.DisplayFor(model => model.IsDeleted));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n");
            // Two literals in a row: the first closes the IsDeleted value cell and the second
            // opens the DeletedBy label cell.
            WriteLiteral("            <dt class=\"col-1\">");
            
            #nullable restore
            #line 34 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                         Write(Html.DisplayNameFor(model => model.DeletedBy));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n            <dd class=\"col-11\">");
            
            #nullable restore
            #line 35 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
                          // The DeletedBy value is rendered by the display template for its type,
                          // like the other fields.
                          Write(Html.DisplayFor(model => model.DeletedBy));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n");
            
            #nullable restore
            #line 36 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
            }

#line default
#line hidden
#nullable disable

            // Closes the definition list whether or not the deletion pairs were written, then
            // opens the row for the action links.
            WriteLiteral("    </dl>\n\n    <div class=\"row\">\n        <div class=\"col-12\">\n\n");
            
            #nullable restore
            #line 41 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
             // CanEdit gates both the Edit and the Manage branch roles links; when it is false,
             // neither is written.
             if (Model.CanEdit)
            {
                
            
            #nullable restore
            #line 43 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
       // Route values that the route template does not use are appended as a query string. For
       // example, backRoute=details goes in the query, and id goes there too unless the template
       // has an id segment.
       Write(Html.ActionLink("Edit", "Edit", "Branch",
            routeValues: new { area = "Storage", id = Model.Id, backRoute = "details" },
            htmlAttributes: new { @class = "btn btn-primary", @style = "margin-right:4px" }));

            
            #nullable restore
            #line 46 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
        
            
            #nullable restore
            #line 47 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
       // Sends the same id and backRoute values as Edit, but to the ManageBranchRoles action; the
       // right margin spaces it from the next button.
       Write(Html.ActionLink("Manage branch roles", "ManageBranchRoles", "Branch", 
            routeValues: new { area = "Storage", id = Model.Id, backRoute = "details" },
            htmlAttributes: new { @class = "btn btn-primary", @style = "margin-right:4px" }));

            
            #nullable restore
            #line 49 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("\n");
            
            #nullable restore
            #line 51 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
             // CanDelete is checked on its own, so Delete can appear with or without the edit
             // links.
             if (Model.CanDelete)
            {
                
            
            #nullable restore
            #line 53 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
       // Delete is an anchor, so it sends a GET to Branch/Delete carrying only the id. The onclick
       // handler returns the result of confirm, and a false result stops the navigation when the
       // user declines.
       Write(Html.ActionLink("Delete", "Delete", "Branch",
            routeValues: new { area = "Storage", id = Model.Id }, 
            htmlAttributes: new { @class = "btn btn-danger", onclick = "return confirm('Are you sure?')" }));

            
            #nullable restore
            #line 55 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
            }

#line default
#line hidden
#nullable disable

            WriteLiteral("\n            ");
            
            #nullable restore
            #line 56 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Details.cshtml"
       // Cancel goes to the Index action of Branch in the Storage area with no id, and it is
       // written regardless of the model's flags.
       Write(Html.ActionLink("Cancel", "Index", "Branch", 
            routeValues: new { area = "Storage" }, 
            htmlAttributes: new { @class = "btn btn-light" }));

#line default
#line hidden
#nullable disable

            // Closes the action row and the container; nothing follows the links.
            WriteLiteral("\n\n        </div>\n    </div>\n\n</div>\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Each RazorInject property is filled by the framework when the page is activated, before
        /// ExecuteAsync runs, and page code cannot reassign it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to BranchDetailsModel, so the lambdas passed to DisplayNameFor and
        /// DisplayFor are checked against its members at compile time.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchDetailsModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
