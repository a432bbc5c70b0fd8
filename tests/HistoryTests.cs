/*
 * Covers the History pages: the Version Manager list, a version's Details comparison, the Revert
 * preview and RevertConfirm. Rows are changed through TestHost.EditRowAsync on grid key 1, the
 * Locations grid, and each save adds a version. VersionsAsync collects version ids from the
 * Details links in page order. The second test checks that a branch's own change is compared
 * against the main version it was copied from, not main's later changes.
 */
using System.Net;
using System.Text.RegularExpressions;
using Sellerix.Storage.Example;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// A branch's versions, a version's details and reverting, through HTTP on the example host.
/// </summary>
public class HistoryTests
{
    /// <summary>
    /// The version numbers in the branch's Version Manager, newest first.
    /// </summary>
    private static async Task<int[]> VersionsAsync(HttpClient client, int branchId) =>
        Regex.Matches(await client.GetStringAsync($"/Storage/History/VersionManager/{branchId}"),
                "href=\"/Storage/History/Details/(\\d+)\"")
            .Select(m => int.Parse(m.Groups[1].Value)).ToArray();

    /// <summary>
    /// The grid key is fixed at 1. A save that does not redirect fails the test at once.
    /// </summary>
    private static async Task SaveRowAsync(HttpClient client, int branchId, long itemId, params string[] values) =>
        Assert.Equal(HttpStatusCode.Redirect, (await TestHost.EditRowAsync(client, branchId, 1, itemId, values)).StatusCode);

    [Fact]
    public async Task VersionsDetailsAndRevert()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var branchId = await TestHost.CreateMainBranchAsync(client);
        await SaveRowAsync(client, branchId, 1, "Forest", "1");
        // The newest version right after the first save, kept as the revert target.
        var saved = (await VersionsAsync(client, branchId))[0];
        await SaveRowAsync(client, branchId, 1, "Forest", "5");
        await SaveRowAsync(client, branchId, 2, "Cave", "3");

        // Newest first, each linking to its Details and Revert.
        var versions = await VersionsAsync(client, branchId);
        // OrderDescending gives the same array only if the page already lists versions newest
        // first.
        Assert.Equal(versions.OrderDescending(), versions);
        // The ampersand is HTML-encoded as &amp; in the rendered link.
        Assert.Contains($"href=\"/Storage/History/Revert?version={saved}&amp;branchId={branchId}\"",
            await client.GetStringAsync($"/Storage/History/VersionManager/{branchId}"));

        // The change of row 1 shows its previous value, the new row 2 is Added.
        var changed = await client.GetStringAsync($"/Storage/History/Details/{versions[1]}");
        // versions[1] is the save of Level 5. The pattern crosses table cells to find the old
        // value, Level 1, before the new value, Level 5.
        Assert.Matches("Locations#1</td>\\s*<td>Changed</td>[\\s\\S]*Name: Forest, Level: 1\\s*</td>\\s*<td>Name: Forest, Level: 5", changed);
        Assert.Matches("Locations#2</td>\\s*<td>Added</td>", await client.GetStringAsync($"/Storage/History/Details/{versions[0]}"));

        // The preview lists the grid and both rows; confirming writes one new version.
        var revert = await client.GetStringAsync($"/Storage/History/Revert?version={saved}&branchId={branchId}");
        // Row 2 did not exist at the saved version, so the preview marks it as removed.
        Assert.Contains("Locations#2</td>", revert);
        Assert.Contains("(removed)", revert);
        var response = await client.GetAsync($"/Storage/History/RevertConfirm?version={saved}&branchId={branchId}");
        Assert.Equal($"/Storage/History/VersionManager/{branchId}", response.Headers.Location!.OriginalString);
        var after = await VersionsAsync(client, branchId);
        // Reverting adds one version rather than dropping the later ones.
        Assert.Equal(versions.Length + 1, after.Length);
        Assert.Contains($"Revert to version {saved}", await client.GetStringAsync($"/Storage/History/VersionManager/{branchId}"));

        // after[0] is the newest version, the revert itself. Its grid holds only row 1, with the
        // saved values.
        var grid = (GridStorageItem)host.Service<IStorageItemInstance>().GetGrid(typeof(Locations), after[0]);
        var row = Assert.IsType<LocationRow>(Assert.Single(grid.BaseValues).Value);
        Assert.Equal(("Forest", 1), (row.Name, row.Level));
    }

    [Fact]
    public async Task AnotherBranchsVersionIsNoPreviousValue()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var mainId = await TestHost.CreateMainBranchAsync(client);
        await SaveRowAsync(client, mainId, 1, "Forest", "1");
        var name = "h" + Guid.NewGuid().ToString("N")[..8];
        var created = await TestHost.PostFormAsync(client, "/Storage/Branch/Create", new()
        {
            ["SourceBranchId"] = mainId.ToString(), ["Name"] = name, ["Tags"] = name, ["BranchType"] = "Release",
            ["IsActive"] = "true"
        });
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        var branchId = int.Parse(created.Headers.Location!.OriginalString.Split('/').Last());
        // main's newest version once the branch exists and before main's next save.
        var before = (await VersionsAsync(client, mainId))[0];
        await SaveRowAsync(client, mainId, 1, "Forest", "7");
        await SaveRowAsync(client, branchId, 1, "Forest", "9");

        // The branch's first own change names main's earlier version as its previous one, and so
        // never shows main's later value, Level 7.
        var details = await client.GetStringAsync($"/Storage/History/Details/{(await VersionsAsync(client, branchId))[0]}");
        Assert.Contains($">#{before}</a>", details);
        Assert.DoesNotContain("Level: 7", details);
    }
}
