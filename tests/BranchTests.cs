/*
 * Drives the branch pages end to end over HTTP. Each test builds a TestHost, signs in as admin by
 * default or as "viewer", and reads back HTML, redirect Location headers and status codes.
 * CreateBranchAsync is the shared first step: it posts the create form and turns the redirect into
 * the new branch id, which later requests use. DocExists queries the host's DriveService directly,
 * so the tests check the "Storage-" and "Localization-" documents that branch actions create,
 * rename and remove. Google data is shared across hosts, so every branch name comes from NewName
 * to keep tests apart.
 */
using System.Net;
using Google.Apis.Drive.v3;
using Microsoft.AspNetCore.Identity;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Example;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// The branch screens through HTTP on the example host.
/// </summary>
public class BranchTests
{
    // The stand-in is shared by all tests, so every branch gets a name of its own.
    private static string NewName() => "b" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Tags default to the name, so each branch also gets a unique tag. A reused tag is refused, as
    /// RefusedInputComesBackAndNothingIsCreated shows.
    /// </summary>
    private static async Task<int> CreateBranchAsync(HttpClient client, int sourceId, string name, string tags = null)
    {
        var response = await TestHost.PostFormAsync(client, "/Storage/Branch/Create", new()
        {
            ["SourceBranchId"] = sourceId.ToString(), ["Name"] = name, ["Tags"] = tags ?? name,
            ["BranchType"] = "Release", ["IsActive"] = "true"
        });
        // A redirect is the only sign of success, because a refused form comes back as the page
        // itself. Asserting here makes a validation failure show at this step rather than as a
        // parse error on the next line.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The last path segment of the redirect target is taken as the new branch id.
        return int.Parse(Location(response).Split('/').Last());
    }

    /// <summary>
    /// The null-forgiving operator assumes a Location header is present; without one this throws.
    /// OriginalString keeps the relative path as sent, so it compares directly with strings such as
    /// "/Storage/Branch".
    /// </summary>
    private static string Location(HttpResponseMessage response) => response.Headers.Location!.OriginalString;

    /// <summary>
    /// True only for exactly one untrashed file with that name; both none and duplicates give
    /// false.
    /// </summary>
    private static bool DocExists(TestHost host, string name)
    {
        var request = host.Service<DriveService>().Files.List();
        // The name goes inside single quotes unescaped, which holds because NewName and the fixed
        // prefixes contain no quote.
        request.Q = $"name = '{name}' and trashed = false";
        return request.Execute().Files.Count == 1;
    }

    [Fact]
    public async Task CreateListDetailsAndCancel()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        // Before any branch exists, the create page says the main branch will be created.
        // Afterwards the same page lists main as a source option with its id.
        Assert.Contains("The main branch for the storage will be created", await client.GetStringAsync("/Storage/Branch/Create"));
        var mainId = await TestHost.CreateMainBranchAsync(client);
        Assert.Contains("<option value=\"" + mainId + "\">main</option>", await client.GetStringAsync("/Storage/Branch/Create"));

        var name = NewName();
        var id = await CreateBranchAsync(client, mainId, name);
        // Creating a branch also creates both of its Google documents, named after the branch.
        Assert.True(DocExists(host, "Storage-" + name) && DocExists(host, "Localization-" + name));

        var index = await client.GetStringAsync("/Storage/Branch");
        Assert.Contains($"<a href=\"/Storage/Branch/Details/{id}\">{name}</a>", index);
        Assert.Contains($"<a href=\"/Storage/Storage/Index/{id}\">Storage</a>", index);
        // An admin sees the add, wipe and clear-cache links on the index; RoleChecks shows that a
        // viewer does not.
        Assert.All(new[] { ">Add</a>", ">Wipe all</a>", ">Clear cache</a>" }, x => Assert.Contains(x, index));

        var details = await client.GetStringAsync($"/Storage/Branch/Details/{id}");
        Assert.All(new[] { "Storage-" + name, $"Edit/{id}?backRoute=details", $"Delete/{id}" }, x => Assert.Contains(x, details));
        // Cancel saves nothing and only redirects to the index.
        Assert.Equal("/Storage/Branch", Location(await client.GetAsync("/Storage/Branch/Cancel")));
    }

    [Fact]
    public async Task RefusedInputComesBackAndNothingIsCreated()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var mainId = await TestHost.CreateMainBranchAsync(client);
        var tag = NewName();
        var id = await CreateBranchAsync(client, mainId, NewName(), tag);
        var other = NewName();

        // The first post reuses the existing branch's tag with the name "other". The second leaves
        // the name empty and uses "other" as its tag. Each must come back as the form with its
        // message.
        foreach (var (name, tags, message) in new[] { (other, tag, "Tag is already used by another branch"), ("", other, "The Name field is required.") })
        {
            var response = await TestHost.PostFormAsync(client, "/Storage/Branch/Create",
                new() { ["SourceBranchId"] = mainId.ToString(), ["Name"] = name, ["Tags"] = tags });
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
        // "other" appears in neither post as a created branch, so its absence from the index shows
        // that both refusals saved nothing.
        Assert.DoesNotContain(other, await client.GetStringAsync("/Storage/Branch"));

        // Edit applies the same required-name rule as Create.
        var edit = await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}", new() { ["Name"] = "", ["Tags"] = "" });
        Assert.Contains("The Name field is required.", await edit.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task EditRenamesTheDocAndGoesBack()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var id = await CreateBranchAsync(client, await TestHost.CreateMainBranchAsync(client), NewName());
        var newName = NewName();

        // backRoute is sent in both the query and the form. With "details" the edit redirects to
        // the branch's Details page.
        var response = await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}?backRoute=details",
            new() { ["Name"] = newName, ["Tags"] = "x", ["IsActive"] = "false", ["backRoute"] = "details" });
        Assert.Equal($"/Storage/Branch/Details/{id}", Location(response));
        // A rename renames both Google documents to the new name.
        Assert.True(DocExists(host, "Storage-" + newName) && DocExists(host, "Localization-" + newName));
        var details = await client.GetStringAsync($"/Storage/Branch/Details/{id}");
        Assert.Contains($"<dd class=\"col-11\">{newName}</dd>", details);
        Assert.Contains("<dd class=\"col-11\">x</dd>", details);

        // Without backRoute the same edit returns to the index.
        response = await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}", new() { ["Name"] = newName, ["Tags"] = "x" });
        Assert.Equal("/Storage/Branch", Location(response));
    }

    [Fact]
    public async Task SoftDeleteThenWipe()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var name = NewName();
        var id = await CreateBranchAsync(client, await TestHost.CreateMainBranchAsync(client), name);

        // Delete is reached by GET and only hides the branch: it leaves the index, but its Details
        // page still answers and shows admin.
        Assert.Equal("/Storage/Branch", Location(await client.GetAsync($"/Storage/Branch/Delete/{id}")));
        Assert.DoesNotContain(name, await client.GetStringAsync("/Storage/Branch"));
        Assert.Contains("<dd class=\"col-11\">admin</dd>", await client.GetStringAsync($"/Storage/Branch/Details/{id}"));

        // Wipe removes hidden branches for good. Their Details page then returns 404 and the
        // Storage document is gone.
        Assert.Equal("/Storage/Branch", Location(await client.GetAsync("/Storage/Branch/Wipe")));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Storage/Branch/Details/{id}")).StatusCode);
        Assert.False(DocExists(host, "Storage-" + name));
    }

    [Fact]
    public async Task ClearAllDropsTheCache()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var storage = host.Service<IStorageItemInstance>();
        // The same type and version give the same grid object, which shows the grid is cached.
        var grid = storage.GetGrid(typeof(Locations), 1);
        Assert.Same(grid, storage.GetGrid(typeof(Locations), 1));

        // ClearAll drops the cache, so the next GetGrid builds a new object.
        Assert.Equal("/Storage/Branch", Location(await client.GetAsync("/Storage/Branch/ClearAll")));
        Assert.NotSame(grid, storage.GetGrid(typeof(Locations), 1));
    }

    [Fact]
    public async Task ManageBranchRolesSavesEveryUser()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var id = await TestHost.CreateMainBranchAsync(client);
        var adminId = (await host.Service<UserManager<ApplicationUser>>().FindByNameAsync("admin"))!.Id;
        var url = $"/Storage/Branch/ManageBranchRoles/{id}";
        // Reads one user's saved roles from the repository rather than the page.
        async Task<string> Roles(string user) =>
            (await host.Service<IStorageBranchRepositoryService>().GetBranchUserRolesAsync(id, default)).Single(x => x.UserName == user).Roles;

        // The form sends one checkbox per checked role, keyed roles[userId]. Users absent from the
        // post are saved with no roles, so viewer reads "".
        var response = await TestHost.PostFormAsync(client, url, new() { [$"roles[{adminId}]"] = "StorageEdit" });
        Assert.Equal(url, Location(response));
        Assert.Equal("StorageEdit", await Roles("admin"));
        Assert.Equal("", await Roles("viewer"));
        // An empty post clears admin's role too, so every user is rewritten on each save, not just
        // the posted ones.
        await TestHost.PostFormAsync(client, url, new());
        Assert.Equal("", await Roles("admin"));

        // A viewer gets the same page read-only: disabled checkboxes, no submit button, and a link
        // back to Details.
        var page = await (await host.SignInAsync("viewer")).GetStringAsync(url);
        Assert.Contains($"<input disabled=\"disabled\" name=\"roles[{adminId}]\" type=\"checkbox\" value=\"StorageView\" />", page);
        Assert.DoesNotContain("type=\"submit\"", page);
        Assert.Contains($"/Storage/Branch/Details/{id}\">&#x2039; Details", page);
    }

    [Fact]
    public async Task RoleChecks()
    {
        using var host = new TestHost();
        var id = await TestHost.CreateMainBranchAsync(await host.SignInAsync());
        var visitor = host.CreateClient(new() { AllowAutoRedirect = false });
        // An anonymous client with redirects off is sent to the login page instead of seeing the
        // index.
        Assert.StartsWith("/Account/Login", (await visitor.GetAsync("/Storage/Branch")).Headers.Location!.PathAndQuery);

        var viewer = await host.SignInAsync("viewer");
        var index = await viewer.GetStringAsync("/Storage/Branch");
        Assert.All(new[] { ">Add</a>", ">Wipe all</a>" }, x => Assert.DoesNotContain(x, index));
        Assert.Contains($"/Storage/Branch/Details/{id}\"", index);
        Assert.DoesNotContain("/Storage/Branch/Delete/", await viewer.GetStringAsync($"/Storage/Branch/Details/{id}"));
        // Every changing action is Forbidden to a viewer, even by GET.
        foreach (var action in new[] { $"Delete/{id}", "Wipe", "Create", $"Edit/{id}" })
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync("/Storage/Branch/" + action)).StatusCode);
        }
        // The index still works for the viewer after the refused actions.
        Assert.Contains($"/Storage/Branch/Details/{id}\"", await viewer.GetStringAsync("/Storage/Branch"));
    }
}
