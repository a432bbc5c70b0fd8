// Stand-in for Google's Drive v3, Sheets v4 and OAuth token servers, so the Google clients can be
// run against 127.0.0.1. It keeps files and spreadsheet cells in memory (see Store.cs) and serves
// only the calls this project's clients make, answering in Google's JSON shapes.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GoogleStandIn;

public static class Program
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// Builds the app without starting it. Configuration keys: "urls" (default
    /// http://127.0.0.1:5055; "http://127.0.0.1:0" picks a free port, read back from app.Urls after
    /// start), "Seed" (path of a JSON seed file, see <see cref="Store.LoadSeed"/>), "RequireToken"
    /// (default true: Drive and Sheets calls need a bearer token issued by POST /token).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5055");
        }

        // Only this server's own lines and warnings by default; a more specific category under
        // "Logging:LogLevel" (e.g. Microsoft.AspNetCore.Hosting) turns more on.
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        var store = new Store();
        var seed = builder.Configuration["Seed"];
        if (!string.IsNullOrEmpty(seed))
        {
            store.LoadSeed(File.ReadAllText(seed));
        }

        var requireToken = builder.Configuration.GetValue("RequireToken", true);
        var tokens = new ConcurrentDictionary<string, DateTime>();
        builder.Services.AddSingleton(store);
        // The Google clients gzip request bodies by default.
        builder.Services.AddRequestDecompression();

        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() =>
            app.Logger.LogInformation("Google stand-in listening on {Urls}", string.Join(", ", app.Urls)));
        app.UseRequestDecompression();
        app.Use(async (context, next) =>
        {
            try
            {
                if (requireToken && context.Request.Path != "/token" && !HasToken(context, tokens))
                {
                    throw new ApiError(401, "Request had invalid authentication credentials. Expected OAuth 2 access token, login cookie or other valid authentication credential.", "authError", "UNAUTHENTICATED");
                }

                await next();
            }
            catch (ApiError e)
            {
                await Results.Json(e.Body(), Json, statusCode: e.Code).ExecuteAsync(context);
            }
            catch (JsonException e)
            {
                var error = new ApiError(400, "Invalid JSON payload received. " + e.Message, "badRequest", "INVALID_ARGUMENT");
                await Results.Json(error.Body(), Json, statusCode: 400).ExecuteAsync(context);
            }
        });

        // OAuth token endpoint: a service-account credential posts a signed JWT assertion. The
        // signature is not checked (the stand-in has no public keys); the claims must be there.
        app.MapPost("/token", async (HttpRequest request, ILoggerFactory logs) =>
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            var claims = form?["grant_type"].ToString() == "urn:ietf:params:oauth:grant-type:jwt-bearer" ? ReadClaims(form["assertion"].ToString()) : null;
            if (claims is null || !claims.Value.TryGetProperty("iss", out var iss) || !claims.Value.TryGetProperty("aud", out _))
            {
                return Results.Json(new { error = "invalid_grant", error_description = "Invalid JWT assertion." }, Json, statusCode: 400);
            }

            var token = "ya29.standin-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            tokens[token] = DateTime.UtcNow.AddSeconds(3600);
            logs.CreateLogger("GoogleStandIn.Token").LogInformation("Issued a token to {Issuer}", iss.GetString());
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 }, Json);
        });

        // Drive v3, as the Drive client calls it when its BaseUri is this server's root.
        app.MapGet("/files", (Store s, string? q, string? fields) => Ok(s.ListFiles(q, fields)));
        app.MapGet("/files/{id}", (Store s, string id, string? fields) => Ok(s.GetFile(id, fields)));
        app.MapPost("/files", async (Store s, HttpRequest r, string? fields) => Ok(s.CreateFile(await Body(r), fields)));
        app.MapPost("/files/{id}/copy", async (Store s, HttpRequest r, string id, string? fields) =>
            Ok(s.CopyFile(id, await Body(r), fields)));
        app.MapMethods("/files/{id}", new[] { "PATCH" }, async (Store s, HttpRequest r, string id, string? addParents,
            string? removeParents, string? fields) => Ok(s.UpdateFile(id, await Body(r), addParents, removeParents, fields)));
        app.MapDelete("/files/{id}", (Store s, string id) =>
        {
            s.DeleteFile(id);
            return Results.NoContent();
        });

        // Sheets v4.
        app.MapGet("/v4/spreadsheets/{id}", (Store s, string id) => Ok(s.GetSpreadsheet(id)));
        app.MapGet("/v4/spreadsheets/{id}/values:batchGet", (Store s, string id, string[]? ranges, string? majorDimension) =>
            Ok(s.BatchGet(id, ranges ?? Array.Empty<string>(), majorDimension)));
        // Route values keep an escaped "/" as %2F; a sheet title may contain one.
        app.MapGet("/v4/spreadsheets/{id}/values/{range}", (Store s, string id, string range, string? majorDimension) =>
            Ok(s.GetValues(id, range.Replace("%2F", "/").Replace("%2f", "/"), majorDimension)));
        app.MapPost("/v4/spreadsheets/{id}/values:batchUpdate", async (Store s, HttpRequest r, string id) =>
            Ok(s.BatchUpdate(id, await Body(r))));

        app.MapFallback((HttpContext c) => Results.Json(
            new ApiError(404, $"Not served by the stand-in: {c.Request.Method} {c.Request.Path}", "notFound", "NOT_FOUND").Body(), Json, statusCode: 404));
        return app;
    }

    private static IResult Ok(object value) => Results.Json(value, Json);

    private static async Task<JsonElement> Body(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? JsonDocument.Parse("{}").RootElement : JsonDocument.Parse(text).RootElement;
    }

    private static bool HasToken(HttpContext context, ConcurrentDictionary<string, DateTime> tokens)
    {
        var header = context.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal)
               && tokens.TryGetValue(header["Bearer ".Length..], out var expires) && expires > DateTime.UtcNow;
    }

    /// <summary>The claims (payload) of a JWT, or null when it is not one.</summary>
    private static JsonElement? ReadClaims(string? jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 })
        {
            return null;
        }

        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonDocument.Parse(Convert.FromBase64String(payload)).RootElement;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }
}

/// <summary>An error answered in Google's shape: {error:{code,message,status,errors:[...]}}.</summary>
public sealed class ApiError(int code, string message, string reason, string status) : Exception(message)
{
    public int Code { get; } = code;

    public object Body() => new
    {
        error = new
        {
            code = Code,
            message = Message,
            status,
            errors = new[] { new { message = Message, domain = "global", reason } }
        }
    };
}
