// Stands in for Google's OAuth token endpoint and its Drive v3 and Sheets v4 servers on 127.0.0.1:
// only the calls this project's Google clients make, in Google's JSON shapes (the work: Store.cs).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GoogleStandIn;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the app without starting it. Settings: "urls" (default http://127.0.0.1:5055;
    /// "http://127.0.0.1:0" picks a free port, read back from app.Urls after start) and "Seed" (path
    /// of a JSON seed file, see <see cref="Store.LoadSeed"/>).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5055");
        }

        // Only this server's own lines and warnings by default.
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        var store = new Store();
        if (builder.Configuration["Seed"] is { Length: > 0 } seed)
        {
            store.LoadSeed(File.ReadAllText(seed));
        }
        builder.Services.AddSingleton(store);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
        // The Google clients gzip request bodies.
        builder.Services.AddRequestDecompression();

        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() =>
            app.Logger.LogInformation("Google stand-in listening on {Urls}", string.Join(", ", app.Urls)));
        var tokens = new ConcurrentDictionary<string, bool>();
        app.UseRequestDecompression();
        app.Use(async (context, next) =>
        {
            try
            {
                // Drive and Sheets calls need a token issued by POST /token.
                var header = context.Request.Headers.Authorization.ToString();
                if (context.Request.Path != "/token"
                    && !(header.StartsWith("Bearer ", StringComparison.Ordinal) && tokens.ContainsKey(header[7..])))
                {
                    throw new ApiError(401, "Request had invalid authentication credentials.");
                }

                await next();
            }
            catch (ApiError e)
            {
                await Results.Json(new { error = new { code = e.Code, message = e.Message } }, statusCode: e.Code).ExecuteAsync(context);
            }
        });

        // A service account posts a signed JWT assertion; the signature is not checked.
        app.MapPost("/token", async (HttpRequest request) =>
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
            if (form["grant_type"] != (string?)"urn:ietf:params:oauth:grant-type:jwt-bearer" || form["assertion"].Count == 0)
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            }

            var token = "standin-" + Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        });

        // Drive v3, as the Drive client calls it when its BaseUri is this server's root.
        app.MapGet("/files", (Store s, string? q, string? fields) => s.ListFiles(q, fields));
        app.MapGet("/files/{id}", (Store s, string id, string? fields) => s.GetFile(id, fields));
        app.MapPost("/files", async (Store s, HttpRequest r, string? fields) => s.CreateFile(await Body(r), fields));
        app.MapPost("/files/{id}/copy", async (Store s, HttpRequest r, string id, string? fields) =>
            s.CopyFile(id, await Body(r), fields));
        app.MapMethods("/files/{id}", ["PATCH"], async (Store s, HttpRequest r, string id, string? addParents,
            string? removeParents, string? fields) => s.UpdateFile(id, await Body(r), addParents, removeParents, fields));
        app.MapDelete("/files/{id}", (Store s, string id) =>
        {
            s.DeleteFile(id);
            return Results.NoContent();
        });

        // Sheets v4.
        app.MapGet("/v4/spreadsheets/{id}", (Store s, string id) => s.GetSpreadsheet(id));
        app.MapGet("/v4/spreadsheets/{id}/values/{range}", (Store s, string id, string range) => s.GetValues(id, range));
        app.MapGet("/v4/spreadsheets/{id}/values:batchGet", (Store s, string id, string[]? ranges) => s.BatchGet(id, ranges ?? []));
        app.MapPost("/v4/spreadsheets/{id}/values:batchUpdate", async (Store s, HttpRequest r, string id) =>
            s.BatchUpdate(id, await Body(r)));
        return app;
    }

    private static async Task<JsonElement> Body(HttpRequest request)
    {
        var text = await new StreamReader(request.Body).ReadToEndAsync();
        return JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text).RootElement;
    }
}

/// <summary>An error answered in Google's shape: {"error": {"code", "message"}}.</summary>
public sealed class ApiError(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}
