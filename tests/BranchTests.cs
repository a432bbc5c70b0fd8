using System.Net;
using Google.Apis.Drive.v3;
using Microsoft.AspNetCore.Identity;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Example;
using Sellerix.Storage.Interfaces;

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// Jobs B1–B9: the branch screens through HTTP on the example host.
/// </summary>
public class BranchTests
{
    /// <summary>
    /// The stand-in is shared by all tests, so every branch gets a name of its own.
    /// </summary>
    private static string NewName() => "b" + Guid.NewGuid().ToString("N")[..8];

    private static async Task<int> CreateBranchAsync(HttpClient client, int sourceId, string name, string tags = null)
    {
        var response = await TestHost.PostFormAsync(client, "/Storage/Branch/Create", new()
        {
            ["SourceBranchId"] = sourceId.ToString(), ["Name"] = name, ["Tags"] = tags ?? name,
            ["BranchType"] = "Release", ["IsActive"] = "true"
        });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return int.Parse(response.Headers.Location!.OriginalString.Split('/').Last());
    }

    private static bool DocExists(TestHost host, string name)
    {
        var request = host.Service<DriveService>().Files.List();
        request.Q = $"name = '{name}' and trashed = false";
        return request.Execute().Files.Count == 1;
    }

    [Fact]
    public async Task CreateListDetailsAndCancel()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        Assert.Contains("The main branch for the storage will be created", await client.GetStringAsync("/Storage/Branch/Create"));
        var mainId = await TestHost.CreateMainBranchAsync(client);
        Assert.Contains("<option value=\"" + mainId + "\">main</option>", await client.GetStringAsync("/Storage/Branch/Create"));

        var name = NewName();
        var id = await CreateBranchAsync(client, mainId, name);
        Assert.True(DocExists(host, "Storage-" + name) && DocExists(host, "Localization-" + name));

        var index = await client.GetStringAsync("/Storage/Branch");
        Assert.Contains($"<a href=\"/Storage/Branch/Details/{id}\">{name}</a>", index);
        Assert.Contains($"<a href=\"/Storage/Storage/Index/{id}\">Storage</a>", index);
        Assert.Contains(">Add</a>", index);
        Assert.Contains(">Wipe all</a>", index);
        Assert.Contains(">Clear cache</a>", index);

        var details = await client.GetStringAsync($"/Storage/Branch/Details/{id}");
        Assert.Contains("Storage-" + name, details);
        Assert.Contains($"/Storage/Branch/Edit/{id}?backRoute=details", details);
        Assert.Contains($"/Storage/Branch/Delete/{id}", details);
        Assert.Equal("/Storage/Branch", (await client.GetAsync("/Storage/Branch/Cancel")).Headers.Location!.OriginalString);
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

        foreach (var (name, tags, message) in new[] { (other, tag, "Tag is already used by another branch"), ("", other, "The Name field is required.") })
        {
            var response = await TestHost.PostFormAsync(client, "/Storage/Branch/Create",
                new() { ["SourceBranchId"] = mainId.ToString(), ["Name"] = name, ["Tags"] = tags, ["BranchType"] = "Feature" });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
        Assert.DoesNotContain(other, await client.GetStringAsync("/Storage/Branch"));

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

        var response = await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}?backRoute=details",
            new() { ["Name"] = newName, ["Tags"] = "x", ["IsActive"] = "false", ["backRoute"] = "details" });
        Assert.Equal($"/Storage/Branch/Details/{id}", response.Headers.Location!.OriginalString);
        Assert.True(DocExists(host, "Storage-" + newName) && DocExists(host, "Localization-" + newName));
        Assert.Contains($"{newName}</a></td>\n                    <td>x</td>\n                    <td>Release</td>\n                    <td>False</td>",
            await client.GetStringAsync("/Storage/Branch"));

        response = await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}", new() { ["Name"] = newName, ["Tags"] = "x" });
        Assert.Equal("/Storage/Branch", response.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task SoftDeleteThenWipe()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var name = NewName();
        var id = await CreateBranchAsync(client, await TestHost.CreateMainBranchAsync(client), name);

        Assert.Equal("/Storage/Branch", (await client.GetAsync($"/Storage/Branch/Delete/{id}")).Headers.Location!.OriginalString);
        Assert.DoesNotContain(name, await client.GetStringAsync("/Storage/Branch"));
        Assert.Contains("<dd class=\"col-11\">admin</dd>", await client.GetStringAsync($"/Storage/Branch/Details/{id}"));

        Assert.Equal("/Storage/Branch", (await client.GetAsync("/Storage/Branch/Wipe")).Headers.Location!.OriginalString);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Storage/Branch/Details/{id}")).StatusCode);
        Assert.False(DocExists(host, "Storage-" + name));
    }

    [Fact]
    public async Task ClearAllDropsTheCache()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var storage = host.Service<IStorageItemInstance>();
        var grid = storage.GetGrid(typeof(Locations), 1);
        Assert.Same(grid, storage.GetGrid(typeof(Locations), 1));

        Assert.Equal("/Storage/Branch", (await client.GetAsync("/Storage/Branch/ClearAll")).Headers.Location!.OriginalString);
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
        async Task<string> Roles(string user) =>
            (await host.Service<IStorageBranchRepositoryService>().GetBranchUserRolesAsync(id, default)).Single(x => x.UserName == user).Roles;

        var response = await TestHost.PostFormAsync(client, url, new() { [$"roles[{adminId}]"] = "StorageEdit" });
        Assert.Equal(url, response.Headers.Location!.OriginalString);
        Assert.Equal("StorageEdit", await Roles("admin"));
        Assert.Equal("", await Roles("viewer"));
        await TestHost.PostFormAsync(client, url, new());
        Assert.Equal("", await Roles("admin"));

        var page = await (await host.SignInAsync("viewer")).GetStringAsync(url);
        Assert.Contains($"<input disabled=\"disabled\" name=\"roles[{adminId}]\" type=\"checkbox\" value=\"StorageView\" />", page);
        Assert.DoesNotContain("Save", page);
        Assert.Contains($"/Storage/Branch/Details/{id}\">&#x2039; Details", page);
    }

    [Fact]
    public async Task RoleChecks()
    {
        using var host = new TestHost();
        var id = await TestHost.CreateMainBranchAsync(await host.SignInAsync());
        var visitor = host.CreateClient(new() { AllowAutoRedirect = false });
        Assert.StartsWith("/Account/Login", (await visitor.GetAsync("/Storage/Branch")).Headers.Location!.PathAndQuery);

        var viewer = await host.SignInAsync("viewer");
        var index = await viewer.GetStringAsync("/Storage/Branch");
        Assert.DoesNotContain(">Add</a>", index);
        Assert.DoesNotContain(">Wipe all</a>", index);
        Assert.Contains("main", index);
        Assert.DoesNotContain("/Storage/Branch/Delete/", await viewer.GetStringAsync($"/Storage/Branch/Details/{id}"));
        foreach (var action in new[] { $"Delete/{id}", "Wipe", "Create", $"Edit/{id}" })
        {
            // The cookie scheme answers a refusal (403) with its access-denied page.
            Assert.StartsWith("/Account/AccessDenied", (await viewer.GetAsync("/Storage/Branch/" + action)).Headers.Location!.PathAndQuery);
        }
        Assert.Contains("main", await viewer.GetStringAsync("/Storage/Branch"));
    }
}
