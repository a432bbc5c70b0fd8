/*
 * Covers a branch's storage pages over HTTP: the grid index, the Grid page, editing a row, and
 * JSON import. StartAsync builds the host, signs in, creates main and seeds two Locations rows.
 * Those rows let Items rows point at location 1 and let tests compare branches. Counts and
 * versions are read straight from StorageDbContext, so refused input can be shown to save nothing.
 * ImportAsync fills the JSONImport form the way a browser would, copying the antiforgery token
 * from the page.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Sellerix.Storage.DAL;
using Sellerix.Storage.Example;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// A branch's storage, a grid, editing a row and importing rows, through HTTP on the example host.
/// </summary>
public class StorageTests
{
    /// <summary>
    /// Counts the stored versions of every branch, so it rises by one for each successful save
    /// anywhere.
    /// </summary>
    private static int VersionCount(TestHost host) => host.Service<StorageDbContext>().StorageVersions.Count();

    /// <summary>
    /// The branch's current version number.
    /// </summary>
    private static int BranchVersion(TestHost host, int branchId) =>
        host.Service<StorageDbContext>().Branches.Single(x => x.Id == branchId).Version;

    /// <summary>
    /// The host is returned undisposed. Each caller takes ownership with "using var _".
    /// </summary>
    private static async Task<(TestHost, HttpClient, int)> StartAsync()
    {
        var host = new TestHost();
        var client = await host.SignInAsync();
        var branchId = await TestHost.CreateMainBranchAsync(client);
        await TestHost.EditRowAsync(client, branchId, 1, 1, "Forest", "3");
        await TestHost.EditRowAsync(client, branchId, 1, 2, "Cave", "5");
        return (host, client, branchId);
    }

    [Fact]
    public async Task IndexGridAndEditItem()
    {
        var (host, client, branchId) = await StartAsync();
        using var _ = host;
        // Grid key 2 is Items, with Name, Price and LocationId. This row points at location 1.
        Assert.Equal(HttpStatusCode.Redirect, (await TestHost.EditRowAsync(client, branchId, 2, 1, "Sword", "10", "1")).StatusCode);

        // The grids link to Grid, Import and History.
        var index = await client.GetStringAsync($"/Storage/Storage/Index/{branchId}");
        // The query separators appear HTML-encoded as &amp; in the rendered links.
        Assert.All(new[] { "href=\"/Storage/Storage/Grid?Key=2\">Items</a>", $"/Storage/Storage/JSONImport?BranchId={branchId}&amp;Key=2",
            $"/Storage/History/VersionManager/{branchId}" }, x => Assert.Contains(x, index));

        // The related location shown by name, the column notes, the last change and Edit links.
        var grid = await client.GetStringAsync("/Storage/Storage/Grid?Key=2");
        // The related location is shown as its id and name, "1 - Forest".
        Assert.All(new[] { "<td>1 - Forest</td>", "Price in gold", "Last edited by admin", "EditItem?GridKey=2&amp;ItemId=1\">Edit" },
            x => Assert.Contains(x, grid));

        // The rendered form posted back as it is, one value changed, is a new version.
        var page = await client.GetStringAsync("/Storage/Storage/EditItem?GridKey=2&ItemId=1");
        // Collects each input's name and decoded value. This relies on name coming before value in
        // the tag, and a repeated name would make ToDictionary throw.
        var fields = Regex.Matches(page, "<input [^>]*name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        Assert.Equal("Sword", fields["Values[0].Value"]);
        fields["Values[1].Value"] = "12";
        // The action is HTML-decoded so its query string posts correctly.
        var action = WebUtility.HtmlDecode(Regex.Match(page, "<form action=\"([^\"]+)\"").Groups[1].Value);
        var oldVersion = BranchVersion(host, branchId);
        var response = await client.PostAsync(action, new FormUrlEncodedContent(fields));
        Assert.Equal("/Storage/Storage/Grid?Key=2", response.Headers.Location!.OriginalString);

        // The old version still reads the old price.
        var instance = host.Service<IStorageItemInstance>();
        int Price(int version) => ((ItemRow)((GridStorageItem)instance.GetGrid(typeof(Example.Items), version)).Get(1)).Price;
        // The old version still reads 10 and the new one reads 12, so a save adds a version and
        // leaves the old one as it was.
        Assert.Equal((10, 12), (Price(oldVersion), Price(BranchVersion(host, branchId))));

        // A value its column can't parse: the form again with the message, nothing saved.
        var count = VersionCount(host);
        // "many" can't be parsed as the price. The form returns naming the field and its value,
        // and the version count stays the same.
        var refused = await (await TestHost.EditRowAsync(client, branchId, 2, 1, "Sword", "many", "1")).Content.ReadAsStringAsync();
        Assert.Contains("Price: (many)", refused);
        Assert.Equal(count, VersionCount(host));
    }

    [Fact]
    public async Task BranchesSeeTheirSourceAndKeepTheirOwnEdits()
    {
        var (host, client, mainId) = await StartAsync();
        using var _ = host;
        var name = "s" + Guid.NewGuid().ToString("N")[..8];
        var created = await TestHost.PostFormAsync(client, "/Storage/Branch/Create", new()
        {
            ["SourceBranchId"] = mainId.ToString(), ["Name"] = name, ["Tags"] = name, ["BranchType"] = "Release",
            ["IsActive"] = "true"
        });
        var branchId = int.Parse(created.Headers.Location!.OriginalString.Split('/').Last());
        // A new branch sees its source's rows before making any edits of its own.
        Assert.Contains("<td>Forest</td>", await client.GetStringAsync($"/Storage/Storage/Grid?Key=1&BranchId={branchId}"));

        await TestHost.EditRowAsync(client, branchId, 1, 1, "Swamp", "3");
        await TestHost.EditRowAsync(client, mainId, 1, 2, "Mine", "5");
        var main = await client.GetStringAsync($"/Storage/Storage/Grid?Key=1&BranchId={mainId}");
        var branch = await client.GetStringAsync($"/Storage/Storage/Grid?Key=1&BranchId={branchId}");
        // main keeps Forest and gains Mine but never sees the branch's Swamp.
        Assert.True(main.Contains("<td>Forest</td>") && main.Contains("<td>Mine</td>") && !main.Contains("Swamp"));
        // The branch keeps its own Swamp and still sees the copied Cave, but not main's later
        // Mine.
        Assert.True(branch.Contains("<td>Swamp</td>") && branch.Contains("<td>Cave</td>") && !branch.Contains("Mine"));
    }

    /// <summary>
    /// Posts the files through the JSONImport form.
    /// </summary>
    private static async Task<string> ImportAsync(HttpClient client, int branchId, string query, params (string Name, string Json)[] files)
    {
        // The query may carry a Key to choose the grid. The antiforgery token is copied from the
        // page's hidden field, so the post is accepted.
        var page = await client.GetStringAsync($"/Storage/Storage/JSONImport?BranchId={branchId}{query}");
        var content = new MultipartFormDataContent
        {
            { new StringContent(Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value), "__RequestVerificationToken" },
            { new StringContent(branchId.ToString()), "BranchId" }
        };
        foreach (var (name, json) in files)
        {
            var file = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            file.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // Each file goes under the UploadFiles field with its file name, which an import
            // without a Key uses to find the grid.
            content.Add(file, "UploadFiles", name);
        }
        var action = WebUtility.HtmlDecode(Regex.Match(page, "<form action=\"([^\"]+)\"").Groups[1].Value);
        // Returns the result page's HTML whether the import succeeded or was refused.
        return await (await client.PostAsync(action, content)).Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task JsonImport()
    {
        var (host, client, branchId) = await StartAsync();
        using var _ = host;

        // Refused: no file, a row missing a column, a repeated key, a bad value; nothing saved.
        var count = VersionCount(host);
        // Posting with no file is refused before anything is read.
        Assert.Contains("Please choose a file.", await ImportAsync(client, branchId, "&Key=2"));
        // Builds one row as {"Key":{"Id":id},"Value":{...}}. The doubled braces are literal braces
        // in the interpolated string.
        string Row(int id, string value) => $"{{\"Key\":{{\"Id\":{id}}},\"Value\":{{{value}}}}}";
        // Three refused files: a row missing LocationId, two rows with id 1, and a price given as
        // a string.
        foreach (var (json, error) in new[]
                 {
                     ($"[{Row(1, "\"Name\":\"Axe\",\"Price\":3")}]", "rows.json: The given key was not present"),
                     ($"[{Row(1, "\"Name\":\"Axe\",\"Price\":3,\"LocationId\":1")},{Row(1, "\"Name\":\"Bow\",\"Price\":4,\"LocationId\":1")}]",
                         "Primary key not unique"),
                     ($"[{Row(1, "\"Name\":\"Axe\",\"Price\":\"cheap\",\"LocationId\":1")}]", "could not be converted to System.Int32")
                 })
        {
            // Each error appears in the red pre block, starting with the file name where one is
            // given.
            Assert.Matches("<pre style=\"background-color: red\">[^<]*" + Regex.Escape(error),
                await ImportAsync(client, branchId, "&Key=2", ("rows.json", json)));
        }
        Assert.Equal(count, VersionCount(host));

        // The sample file, its grid found by its name: one new version, its rows on the Grid page.
        var sample = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../example/import-sample/Items.json"));
        // With no Key in the query, the file name Items.json picks the grid. The page reports the
        // row count.
        Assert.Contains("Items: 3 rows", await ImportAsync(client, branchId, "", ("Items.json", sample)));
        // The whole import is saved as a single new version.
        Assert.Equal(count + 1, VersionCount(host));
        // An imported row points at location 2, shown as "2 - Cave".
        Assert.Contains("<td>2 - Cave</td>", await client.GetStringAsync("/Storage/Storage/Grid?Key=2"));
    }
}
