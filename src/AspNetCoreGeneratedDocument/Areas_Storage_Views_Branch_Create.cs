/*
 * Renders the form for creating a storage branch from a BranchCreateModel, and posts it back to
 * the Create action of the Branch controller in the Storage area. ExecuteAsync writes static
 * markup with WriteLiteral and helper output with Write straight into the page output, so the
 * order of those calls is the order of the HTML. When Model.IsMainBranch is true, the form holds
 * only a notice; otherwise it shows inputs for the source branch, name, tags, branch type and
 * active flag, each followed by its validation message. The Create button depends on
 * Model.CanCreate, while the Cancel link is always written.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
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
    #line 1 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
    using Sellerix.Storage.Web.Area.Areas.Storage.Models;
    
    #line default
    #line hidden
    #nullable disable
    // The Identifier metadata ties this class to the view path
    // /Areas/Storage/Views/Branch/Create.cshtml, which is how a request for that view is matched
    // to it.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Storage/Views/Branch/Create.cshtml")]
    #nullable restore
    internal sealed class Areas_Storage_Views_Branch_Create : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchCreateModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole body in one pass with no awaits, which is why warning 1998 is silenced
        /// around it. The caller must supply a model, because Model.IsMainBranch and
        /// Model.CanCreate are read with no null check.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\n");
            
            #nullable restore
            #line 3 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
  
    // Title and SubHeader go into ViewBag rather than into the markup below. Nothing in this page
    // reads them, so they matter only to code that renders later in the same request, such as a
    // layout.
    ViewBag.Title = "Create storage branch";

#line default
#line hidden
#nullable disable

            
            #nullable restore
            #line 7 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
  
    ViewBag.SubHeader = "Create storage branch";

#line default
#line hidden
#nullable disable

            WriteLiteral("\n");
            
            #nullable restore
            #line 9 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
  
    // Opens a multipart POST form aimed at Branch/Create in the Storage area. Disposing the form
    // at the end of this using block writes the closing form tag, so every input must be written
    // inside the block to be posted.
    using (Html.BeginForm("Create", "Branch", routeValues: new { area = "Storage" }, method: FormMethod.Post, antiforgery: true, htmlAttributes: new { enctype = "multipart/form-data" }))
    {

        
        #nullable restore
        #line 12 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
   // Writes the antiforgery token as a hidden input inside the form, so it is posted together with
   // the fields.
   Write(Html.AntiForgeryToken());

        
        #nullable restore
        #line 12 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                               

        WriteLiteral("    <div class=\"container\">\n        ");
        
        #nullable restore
        #line 14 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
   // Passing true leaves property errors out of the summary, so it lists only model-wide
   // ModelState errors. Field errors appear through the ValidationMessageFor calls below, and the
   // empty string means no heading is written.
   Write(Html.ValidationSummary(true, "", new { @class = "text-danger", @style = "margin-left:-22px" }));

        
        #nullable restore
        #line 14 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                                                                                                    

        WriteLiteral("\n\n        <dl class=\"row\">\n");
        
        #nullable restore
        #line 17 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
             // For the main branch no inputs are written, so apart from the token the POST carries
             // none of SourceBranchId, Name, Tags, BranchType or IsActive.
             if (Model.IsMainBranch)
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <div>The main branch for the storage will be created.</div>\n");
            
            #nullable restore
            #line 20 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable

            WriteLiteral("                <dt class=\"col-1\">");
            
            #nullable restore
            #line 22 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                             // DisplayNameFor takes the text from the property's metadata, such as
                             // a Display attribute, and falls back to the property name. It writes
                             // plain text, not a label element.
                             Write(Html.DisplayNameFor(model => model.SourceBranchId));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n                <dd class=\"col-11\">\n                    ");
            
            #nullable restore
            #line 24 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               // Renders a select named SourceBranchId, so the chosen value binds back to that
               // property on post, with the option matching the current value preselected. If
               // SourceBranchList is null, the helper looks in ViewData under the same name for
               // the items and throws if it finds none.
               Write(Html.DropDownListFor(model => model.SourceBranchId, Model.SourceBranchList));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                    ");
            
            #nullable restore
            #line 25 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               // After a failed post, shows the ModelState error for SourceBranchId. With an empty
               // message argument, the text comes from ModelState itself, and the span stays empty
               // when the field is valid.
               Write(Html.ValidationMessageFor(model => model.SourceBranchId, "", new { @class = "text-danger" }));

#line default
#line hidden
#nullable disable

            // Two literal writes in a row: the first closes the source-branch value cell and the
            // second opens the Name label cell.
            WriteLiteral("\n                </dd>\n");
            WriteLiteral("                <dt class=\"col-1\">");
            
            #nullable restore
            #line 28 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                             Write(Html.DisplayNameFor(model => model.Name));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n                <dd class=\"col-11\">\n                    ");
            
            #nullable restore
            #line 30 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               // EditorFor picks its input by the property's type and any matching editor
               // template. The input is named Name, so it binds back on post.
               Write(Html.EditorFor(model => model.Name));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                    ");
            
            #nullable restore
            #line 31 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               Write(Html.ValidationMessageFor(model => model.Name, "", new { @class = "text-danger" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                </dd>\n");
            WriteLiteral("                <dt class=\"col-1\">");
            
            #nullable restore
            #line 34 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                             Write(Html.DisplayNameFor(model => model.Tags));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n                <dd class=\"col-11\">\n                    ");
            
            #nullable restore
            #line 36 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               // The control written for Tags depends on that property's type and on any editor
               // template for it; this page does not fix the markup.
               Write(Html.EditorFor(model => model.Tags));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                    ");
            
            #nullable restore
            #line 37 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               Write(Html.ValidationMessageFor(model => model.Tags, "", new { @class = "text-danger" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                </dd>\n");
            WriteLiteral("                <dt class=\"col-1\">");
            
            #nullable restore
            #line 40 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                             Write(Html.DisplayNameFor(model => model.BranchType));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n                <dd class=\"col-11\">\n                    ");
            
            #nullable restore
            #line 42 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               // Follows the same pattern as the source branch list: a select named BranchType,
               // with options from BranchTypeSelectList and the current value preselected.
               Write(Html.DropDownListFor(model => model.BranchType, Model.BranchTypeSelectList));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                    ");
            
            #nullable restore
            #line 43 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
               Write(Html.ValidationMessageFor(model => model.BranchType, "", new { @class = "text-danger" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\n                </dd>\n");
            WriteLiteral("                <dt class=\"col-1\">");
            
            #nullable restore
            #line 46 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                             Write(Html.DisplayNameFor(model => model.IsActive));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dt>\n                <dd class=\"col-11\">");
            
            #nullable restore
            #line 47 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                              // If IsActive is a bool, the default template writes a checkbox plus
                              // a hidden input with value false, so an unchecked box still posts
                              // false.
                              Write(Html.EditorFor(model => model.IsActive));

#line default
#line hidden
#nullable disable

            WriteLiteral("</dd>\n");
            
            #nullable restore
            #line 48 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
            }

#line default
#line hidden
#nullable disable

            // Closes the definition list on both sides of the IsMainBranch check, then opens the
            // row for the buttons.
            WriteLiteral("        </dl>\n\n        <div class=\"row\">\n            <div class=\"col-12\">\n");
            
            #nullable restore
            #line 53 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                 // The submit button appears only when CanCreate is true. Without it, the user has
                 // only the Cancel link on the page.
                 if (Model.CanCreate)
                {

#line default
#line hidden
#nullable disable

            WriteLiteral("                    <input type=\"submit\" value=\"Create\" class=\"btn btn-success\" />\n");
            
            #nullable restore
            #line 56 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
                }

#line default
#line hidden
#nullable disable

            WriteLiteral("                ");
            
            #nullable restore
            #line 57 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
           // Cancel is a plain link to Branch/Cancel in the Storage area, so following it sends a
           // GET with none of the form's values. It is written whether or not the Create button
           // is.
           Write(Html.ActionLink("Cancel", "Cancel", "Branch", routeValues: new { area = "Storage" }, htmlAttributes: new { @class = "btn btn-light" }));

#line default
#line hidden
#nullable disable

            // Closes the button row and the container; the closing form tag follows when the using
            // block ends.
            WriteLiteral("\n            </div>\n        </div>\n    </div>\n");
            
            #nullable restore
            #line 61 "C:\SourceIS\ZendaTix\Sellerix.Storage.Web.Area\Areas\Storage\Views\Branch\Create.cshtml"
    }

#line default
#line hidden
#nullable disable

        }
        #pragma warning restore 1998
        /// <summary>
        /// Each RazorInject property is filled by the framework when the page is activated, before
        /// ExecuteAsync runs. The private setters keep page code from replacing them.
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
        /// Html is typed to BranchCreateModel, so lambdas such as model =&gt; model.Name are
        /// checked at compile time. Those lambdas also yield the field names that model binding
        /// reads on post.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Sellerix.Storage.Web.Area.Areas.Storage.Models.BranchCreateModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
