/*
 * Registers the storage web area's services in the host's container. It sets up the area's data
 * types, binds the CustomStorageConfigs section, and builds the Google Sheets and Drive clients
 * from one ImportExport singleton. The import, branch and branch-role services are scoped, one per
 * request scope; everything else is a singleton.
 */
using Google.Apis.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Storage.Web.Area.Areas.Storage.Common.StorageDataTypes;
using Sellerix.Storage.Web.Area.Areas.Storage.Helpers;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.Services;
using Sellerix.Storage.Web.Area.Areas.Storage.Services.Import;

namespace Sellerix.Storage.Web.Area;

public static class StorageWebAreaExtensions
{
    /// <summary>
    /// The area's services and settings (section "CustomStorageConfigs"); registers the area's data
    /// types. The host adds the storage itself, Identity and MVC.
    /// </summary>
    public static IServiceCollection AddStorageWebArea(this IServiceCollection services, IConfiguration configuration)
    {
        // Init runs during registration, before the container is built, so it has already run
        // before any service is resolved.
        DataTypes.Init();
        services.Configure<CustomStorageConfigs>(configuration.GetSection(nameof(CustomStorageConfigs)));
        services.AddSingleton<ImportExport>();
        // Auth runs only once, when the initializer is first resolved. The two services below
        // share that one initializer, so if Auth fails, the error appears when the first of them
        // is resolved, not at startup.
        services.AddSingleton<BaseClientService.Initializer>(sp => sp.GetRequiredService<ImportExport>().Auth());
        services.AddSingleton(sp => sp.GetRequiredService<ImportExport>().GetSpreadsheetsService(sp.GetRequiredService<BaseClientService.Initializer>()));
        services.AddSingleton(sp => sp.GetRequiredService<ImportExport>().GetDriveService(sp.GetRequiredService<BaseClientService.Initializer>()));
        services.AddSingleton<GoogleSheetService>();
        services.AddSingleton<IStorageItemMetadata, StorageItemMetadata>();
        services.AddSingleton<IStorageInstanceHelper, StorageInstanceHelper>();
        services.AddSingleton<IStorageInstanceWithContextHelper, StorageInstanceWithContextHelper>();
        // Because these are scoped, they must be resolved inside a scope, such as a web request.
        // They cannot be taken into the singletons above.
        services.AddScoped<NewImportService>();
        services.AddScoped<IApplicationUserBranchRolesService, ApplicationUserBranchRolesService>();
        return services.AddScoped<IBranchService, BranchService>();
    }
}
