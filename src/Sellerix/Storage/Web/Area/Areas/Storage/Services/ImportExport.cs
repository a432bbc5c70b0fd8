/*
 * Creates Google Sheets and Drive clients that share one credential read from a local key file.
 * Auth() combines that credential with the application name and optional base URI from the current
 * settings, and its result is passed to GetSpreadsheetsService or GetDriveService. The credential
 * is loaded on first use and reused by the instance afterwards.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Microsoft.Extensions.Options;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

public class ImportExport
{
    private readonly IOptionsMonitor<CustomStorageConfigs> _configs;
    private GoogleCredential _credential;

    /// <summary>
    /// Both scopes are applied to the loaded credential, so every client built here gets
    /// spreadsheet and Drive access.
    /// </summary>
    private static readonly string[] Scopes =
    {
        "https://www.googleapis.com/auth/spreadsheets",
        "https://www.googleapis.com/auth/drive"
    };
    
    public ImportExport(
        IOptionsMonitor<CustomStorageConfigs> configs
        )
    {
        _configs = configs;
    }
    
    /// <summary>
    /// If loading throws, the field stays null and the next access tries the file again.
    /// </summary>
    private GoogleCredential Credential => _credential ??= LoadCredentialsFromFile();

    public BaseClientService.Initializer Auth()
    {
        // Settings are read through CurrentValue on each call, so changed options reach the next
        // initializer. An empty base URI becomes null, which leaves the library's default endpoint
        // in place.
        return new BaseClientService.Initializer
        {
            HttpClientInitializer = Credential,
            ApplicationName = _configs.CurrentValue.GoogleApplicationName,
            BaseUri = string.IsNullOrEmpty(_configs.CurrentValue.GoogleBaseUri) ? null : _configs.CurrentValue.GoogleBaseUri
        };
    }

    public SheetsService GetSpreadsheetsService(BaseClientService.Initializer initializer)
    {
        return new SheetsService(initializer);
    }

    public DriveService GetDriveService(BaseClientService.Initializer initializer)
    {
        return new DriveService(initializer);
    }
    
    private static GoogleCredential LoadCredentialsFromFile()
    {
        // The key file is .credentials/google_credentials.json under the program's base directory;
        // a missing file throws on open.
        using var stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".credentials/google_credentials.json"), FileMode.Open, FileAccess.Read, FileShare.Read);
        return GoogleCredential
            .FromStream(stream)
            .CreateScoped(Scopes);
    }
}
