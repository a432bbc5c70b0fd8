using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.Storage.Web.Area.Tests;

/// <summary>
/// The example host on fresh databases, its Google calls going to one in-process Google stand-in
/// seeded with example/google-seed.json (shared by all tests: give new documents unique names).
/// </summary>
public sealed class TestHost : WebApplicationFactory<Program>
{
    private static readonly Lazy<string> GoogleUrl = new(StartGoogle);
    private readonly string _dir = Directory.CreateTempSubdirectory("storage-tests-").FullName;

    private static GoogleStandIn.Store _googleStore;

    public static string Google => GoogleUrl.Value;

    /// <summary>
    /// The stand-in's store (started when needed), for tests that seed documents of their own.
    /// </summary>
    public static GoogleStandIn.Store GoogleStore => GoogleUrl.Value == null ? null : _googleStore;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Identity", $"Data Source={_dir}/identity.db");
        builder.UseSetting("ConnectionStrings:Storage", $"Data Source={_dir}/storage.db");
        builder.UseSetting("CustomStorageConfigs:GoogleBaseUri", Google);
    }

    /// <summary>
    /// Starts the stand-in and points the key file's token_uri at it.
    /// </summary>
    private static string StartGoogle()
    {
        var app = GoogleStandIn.Program.Build(["--urls=http://127.0.0.1:0",
            $"--Seed={Path.Combine(AppContext.BaseDirectory, "google-seed.json")}"]);
        app.StartAsync().GetAwaiter().GetResult();
        _googleStore = app.Services.GetRequiredService<GoogleStandIn.Store>();
        var url = app.Urls.First() + "/";
        var keyFile = Path.Combine(AppContext.BaseDirectory, ".credentials", "google_credentials.json");
        File.WriteAllText(keyFile, Regex.Replace(File.ReadAllText(keyFile), "\"token_uri\": *\"[^\"]*\"", $"\"token_uri\": \"{url}token\""));
        return url;
    }

    public T Service<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A client signed in through the login form (the seeded users' passwords are their names);
    /// it doesn't follow redirects.
    /// </summary>
    public async Task<HttpClient> SignInAsync(string userName = "admin")
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await PostFormAsync(client, "/Account/Login", new() { ["userName"] = userName, ["password"] = userName });
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    /// <summary>
    /// Opens the page that holds the form, then posts the fields to postUrl (default: the page)
    /// with the form's antiforgery token.
    /// </summary>
    public static async Task<HttpResponseMessage> PostFormAsync(HttpClient client, string pageUrl,
        Dictionary<string, string> fields, string postUrl = null)
    {
        var page = await client.GetStringAsync(pageUrl);
        fields["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(postUrl ?? pageUrl, new FormUrlEncodedContent(fields));
    }

    /// <summary>
    /// Creates the main branch through Branch/Create and returns its id.
    /// </summary>
    public static async Task<int> CreateMainBranchAsync(HttpClient client)
    {
        var response = await PostFormAsync(client, "/Storage/Branch/Create", new());
        return int.Parse(response.Headers.Location!.OriginalString.Split('/').Last());
    }

    /// <summary>
    /// Makes the branch current (Storage/Index) and saves a row through the EditItem form.
    /// </summary>
    public static async Task<HttpResponseMessage> EditRowAsync(HttpClient client, int branchId, byte gridKey,
        long itemId, params string[] values)
    {
        await client.GetAsync($"/Storage/Storage/Index/{branchId}");
        var fields = new Dictionary<string, string> { ["GridKey"] = gridKey.ToString(), ["ItemId"] = itemId.ToString() };
        for (var i = 0; i < values.Length; i++)
        {
            fields[$"Values[{i}].Value"] = values[i];
        }
        return await PostFormAsync(client, $"/Storage/Storage/EditItem?GridKey={gridKey}&ItemId={itemId}", fields);
    }
}
