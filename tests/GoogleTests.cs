/*
 * Exercises NewImportService, GoogleSheetService and ImportExport against the in-memory Google
 * store held by TestHost.GoogleStore. It also checks the Google documents that the branch pages
 * create, rename, archive and wipe. Seed adds a one-sheet spreadsheet under a fresh name, so tests
 * can add sheets without touching "Storage-main" or each other. Show flattens imported rows to
 * "key: values" strings, so a whole grid compares in one assert. The store is static and shared,
 * so every lookup goes by a unique name.
 */
using System.Text.Json;
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Microsoft.Extensions.Options;
using Sellerix.Storage.Example;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.Area.Areas.Storage.Services;
using Sellerix.Storage.Web.Area.Areas.Storage.Services.Import;

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// Import from Google Sheets and the Google documents of branches, on the shared Google stand-in.
/// </summary>
public class GoogleTests
{
    /// <summary>
    /// Gives the prefix plus 8 hex digits of a new GUID.
    /// </summary>
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Seeds a spreadsheet of one sheet, "Locations", under a name of its own.
    /// </summary>
    private static string Seed(params string[][] rows)
    {
        var name = NewName("doc-");
        // The seed is a JSON array of objects with "name" and "sheets". The anonymous property
        // names become the JSON keys as they stand.
        TestHost.GoogleStore.LoadSeed(JsonSerializer.Serialize(new[]
        {
            new { name, sheets = new Dictionary<string, string[][]> { ["Locations"] = rows } }
        }));
        return name;
    }

    /// <summary>
    /// Each row becomes its inner key, a colon, then its data values joined by commas.
    /// </summary>
    private static string[] Show(Dictionary<StorageKey, GridRowStorageItem> rows) =>
        rows.Select(x => $"{x.Key.GetInnerKey}: {string.Join(", ", x.Value.Data)}").ToArray();

    /// <summary>
    /// Returns null when no file has the name, and throws when more than one does.
    /// </summary>
    private static GoogleStandIn.DriveFile Doc(string name) =>
        TestHost.GoogleStore.Files.SingleOrDefault(x => x.Name == name);

    [Fact]
    public void GridsAreReadFromTheDocument()
    {
        using var host = new TestHost();
        var import = host.Service<NewImportService>();
        var locations = import.GridStorageFromGoogle(new Locations(), "Storage-main");
        // "Storage-main" already holds two locations, shown as Name then Level.
        Assert.Equal(["1: Forest, 1", "2: Cave, 5"], Show(locations));

        // The overload taking several grids returns one entry per grid. The Locations entry
        // matches the single-grid read.
        var grids = import.GridStorageFromGoogle("Storage-main", [new Locations(), new Example.Items()]);
        Assert.Equal(Show(locations), Show(grids.Single(x => x.Key is Locations).Value));
        Assert.Equal(["1: Sword, 100, 1", "2: Torch, 5, 2"], Show(grids.Single(x => x.Key is Example.Items).Value));

        // Headers are matched to the descriptions whatever their case, order and padding; extra columns are left.
        var name = Seed(["Locations"], ["Id", " LEVEL", "Note", "name"], ["7", "3", "wet", "Swamp"]);
        // The first row is the table's title row, and the header row comes second. The sheet has
        // Level before Name, yet the result lists Name then Level.
        Assert.Equal(["7: Swamp, 3"], Show(import.GridStorageFromGoogle(new Locations(), name)));
    }

    [Fact]
    public void MistakesInTheSheetAreRefused()
    {
        using var host = new TestHost();
        var import = host.Service<NewImportService>();
        // Seeds a fresh sheet from the rows and returns the message of the exception it raises.
        // Assert.Throws requires exactly Exception, not a subclass.
        string Error(params string[][] rows) =>
            Assert.Throws<Exception>(() => import.GridStorageFromGoogle(new Locations(), Seed(rows))).Message;

        // The Level header is missing, and its name is reported in lower case.
        Assert.Equal("Can't find headers: level in Locations table. Please set right headers",
            Error(["t"], ["Id", "Name"], ["1", "Forest"]));
        // The code names the row by its 0-based index in the sheet.
        Assert.EndsWith(" / Locations' row 2 column 1 missed value. Please set and repeat again.",
            Error(["t"], ["Id", "Name", "Level"], ["1", "", "3"]));
        // Two rows with id 1: the message names the row type, the id and the second row's values.
        Assert.StartsWith("Primary key not unique, LocationRow, for id 1, strings [name: (Cave);level: (5)]",
            Error(["t"], ["Id", "Name", "Level"], ["1", "Forest", "1"], ["1", "Cave", "5"]));
    }

    [Fact]
    public void AddMissingDataWritesTheRows()
    {
        using var host = new TestHost();
        // The new sheet has only its title and header rows.
        var name = Seed(["Locations"], ["Id", "Name", "Level"]);
        var spreadsheet = host.Service<GoogleSheetService>().FindSpreadsheet(name);

        // The rows carry no Id, and they are written with ids 1 and 2 in the order given.
        host.Service<NewImportService>().AddMissingData(spreadsheet.SpreadsheetId, "Locations",
            [new LocationRow { Name = "Swamp", Level = 3 }, new LocationRow { Name = "Peak", Level = 9 }]);

        var values = host.Service<SheetsService>().Spreadsheets.Values.Get(spreadsheet.SpreadsheetId, "Locations").Execute().Values;
        // The sheet now holds the title row, the header row and the two appended rows.
        Assert.Equal(["Locations", "Id,Name,Level", "1,Swamp,3", "2,Peak,9"], values.Select(x => string.Join(",", x)));
    }

    [Fact]
    public void ServicesFromTheKeyFileReachTheStandIn()
    {
        using var host = new TestHost();
        var configs = host.Service<IOptionsMonitor<CustomStorageConfigs>>();
        var importExport = new ImportExport(configs);
        var initializer = importExport.Auth();
        // ImportExport builds its services from the key file and the configs, and these reach the
        // same store as the host.
        var list = importExport.GetDriveService(initializer).Files.List();
        list.Q = "name = 'Storage-main' and trashed = false";
        var file = list.Execute().Files.First();
        Assert.Equal("Storage-main", importExport.GetSpreadsheetsService(initializer).Spreadsheets.Get(file.Id).Execute().Properties.Title);

        var keyFile = Path.Combine(AppContext.BaseDirectory, ".credentials", "google_credentials.json");
        // The key file is moved aside and restored in finally, so later tests still find it even
        // if the assert fails. The true argument allows overwriting.
        File.Move(keyFile, keyFile + ".away", true);
        try
        {
            // Without the key file, Auth throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => new ImportExport(configs).Auth());
        }
        finally
        {
            File.Move(keyFile + ".away", keyFile, true);
        }
    }

    [Fact]
    public async Task BranchDocsAreCopiedRenamedArchivedAndWiped()
    {
        using var host = new TestHost();
        var client = await host.SignInAsync();
        var mainId = await TestHost.CreateMainBranchAsync(client);
        var name = NewName("g-");
        var response = await TestHost.PostFormAsync(client, "/Storage/Branch/Create", new()
        {
            ["SourceBranchId"] = mainId.ToString(), ["Name"] = name, ["Tags"] = name, ["BranchType"] = "Release", ["IsActive"] = "true"
        });
        var id = int.Parse(response.Headers.Location!.OriginalString.Split('/').Last());
        // The Storage document gets both grid sheets; the Localization document gets only Items.
        Assert.Equal(["Locations", "Items"], Doc("Storage-" + name).Sheets!.Select(x => x.Title));
        Assert.Equal(["Items"], Doc("Localization-" + name).Sheets!.Select(x => x.Title));

        var renamed = NewName("g-");
        await TestHost.PostFormAsync(client, $"/Storage/Branch/Edit/{id}", new() { ["Name"] = renamed, ["Tags"] = renamed, ["IsActive"] = "true" });
        string[] docs = ["Storage-" + renamed, "Localization-" + renamed];
        Assert.All(docs, x => Assert.NotNull(Doc(x)));
        // The null-coalescing operator gives null only if both old names are gone.
        Assert.Null(Doc("Storage-" + name) ?? Doc("Localization-" + name));

        await client.GetAsync($"/Storage/Branch/Delete/{id}");
        // Delete moves both documents into a folder named "Archive", found by Google's folder MIME
        // type.
        var archive = TestHost.GoogleStore.Files.Single(x => x.Name == "Archive" && x.MimeType == "application/vnd.google-apps.folder");
        Assert.All(docs, x => Assert.Equal([archive.Id], Doc(x).Parents));

        await client.GetAsync("/Storage/Branch/Wipe");
        // Wipe removes both documents from the store.
        Assert.All(docs, x => Assert.Null(Doc(x)));
    }
}
