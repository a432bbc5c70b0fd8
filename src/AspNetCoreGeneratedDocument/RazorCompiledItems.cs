using Microsoft.AspNetCore.Razor.Hosting;

// MVC finds compiled views through these assembly attributes: one a view compiled beside this file.
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Branch_Create), "mvc.1.0.view", "/Areas/Storage/Views/Branch/Create.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Branch_Details), "mvc.1.0.view", "/Areas/Storage/Views/Branch/Details.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Branch_Index), "mvc.1.0.view", "/Areas/Storage/Views/Branch/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Branch_ManageBranchRoles), "mvc.1.0.view", "/Areas/Storage/Views/Branch/ManageBranchRoles.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_History_Details), "mvc.1.0.view", "/Areas/Storage/Views/History/Details.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Storage_EditItem), "mvc.1.0.view", "/Areas/Storage/Views/Storage/EditItem.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Storage_StorageImportResult), "mvc.1.0.view", "/Areas/Storage/Views/Storage/StorageImportResult.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Storage__GridColumnInfo), "mvc.1.0.view", "/Areas/Storage/Views/Storage/_GridColumnInfo.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Areas_Storage_Views_Storage__GridSubHeader), "mvc.1.0.view", "/Areas/Storage/Views/Storage/_GridSubHeader.cshtml")]
