/*
 * Registers the services, builds the app, seeds it and then sets up routing and authorization
 * before running. Seeding finishes before Run, so the first request already finds the databases,
 * roles and users. Both connection strings come from configuration, under Identity and Storage.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Authorization.Web.Logic.Core.Services;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.Example;
using Sellerix.Storage.Web.Area;
using Sellerix.Storage.Web.Area.Areas.Storage.Common;

// The host of the Storage area: Identity with a plain sign-in form and seeded users, the storage
// holding the game's grids, and the area.
var builder = WebApplication.CreateBuilder(args);
// Made up front because SQLite can create a database file but not a missing folder for it.
Directory.CreateDirectory(Path.Combine(builder.Environment.ContentRootPath, "App_Data"));

builder.Services.AddDbContext<UsersDbContext>(o =>
    o.UseSqlite(builder.Configuration.GetConnectionString("Identity")));
builder.Services.AddIdentity<ApplicationUser, IdentityRole>(o =>
    {
        o.Password.RequiredLength = 4;
        o.Password.RequireDigit = o.Password.RequireLowercase = o.Password.RequireUppercase = false;
        o.Password.RequireNonAlphanumeric = false;
    })
    .AddEntityFrameworkStores<UsersDbContext>();
// A refused user gets 403, not a redirect to a page the host doesn't have.
builder.Services.ConfigureApplicationCookie(o => o.Events.OnRedirectToAccessDenied = context =>
{
    context.Response.StatusCode = StatusCodes.Status403Forbidden;
    return Task.CompletedTask;
});
// Every page but the sign-in needs a signed-in user.
builder.Services.AddAuthorization(o => o.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());
builder.Services.AddControllersWithViews();
builder.Services.AddScoped<UserService>();
// The storage is registered with GameData's key-to-grid table.
builder.Services.AddSellerixStorage(builder.Configuration.GetConnectionString("Storage"), GameData.Grids);
builder.Services.AddStorageWebArea(builder.Configuration);

var app = builder.Build();
await SeedAsync(app.Services);

// Routing comes first so that authentication and authorization see the matched endpoint's
// attributes, such as AllowAnonymous on the sign-in controller.
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
// The area route is tried first. Because of area:exists it matches only an existing area's name,
// so other paths fall to the default route.
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

// Creates the databases, the roles, admin (every role) and viewer (BranchView), and the column notes.
static async Task SeedAsync(IServiceProvider services)
{
    // The contexts and Identity managers are scoped services, so they come from a scope that is
    // disposed when seeding ends.
    using var scope = services.CreateScope();
    var provider = scope.ServiceProvider;
    await provider.GetRequiredService<UsersDbContext>().Database.EnsureCreatedAsync();
    var storage = provider.GetRequiredService<StorageDbContext>();
    // EnsureCreatedAsync is true only when it made the database, so the column notes are added
    // once, to a new database.
    if (await storage.Database.EnsureCreatedAsync())
    {
        storage.StorageInfos.AddRange(new StorageInfo(1, 2, 1, "Lowest hero level to enter"),
            new StorageInfo(2, 2, 1, "Price in gold"), new StorageInfo(2, 2, 2, "Where the item is found"));
        await storage.SaveChangesAsync();
    }

    var roles = provider.GetRequiredService<RoleManager<IdentityRole>>();
    string[] allRoles = [Constants.ViewRole, Constants.EditRole, Constants.BranchViewRole, Constants.BranchEditRole, Constants.BranchWipeRole];
    // Only roles not yet present are created, so the seed can run on every start.
    foreach (var role in allRoles.Where(r => !roles.RoleExistsAsync(r).Result))
    {
        await roles.CreateAsync(new IdentityRole(role));
    }

    var users = provider.GetRequiredService<UserManager<ApplicationUser>>();
    foreach (var (name, userRoles) in new[] { ("admin", allRoles), ("viewer", new[] { Constants.BranchViewRole }) })
    {
        // A user that already exists is left as it is, roles and password included.
        if (await users.FindByNameAsync(name) == null)
        {
            var user = new ApplicationUser { UserName = name };
            await users.CreateAsync(user, name);
            await users.AddToRolesAsync(user, userRoles);
        }
    }
}

public partial class Program;

/// <summary>
/// Identity's tables for ApplicationUser and IdentityRole, in the database named by the Identity
/// connection string.
/// </summary>
public class UsersDbContext(DbContextOptions<UsersDbContext> options) : IdentityDbContext<ApplicationUser>(options);
