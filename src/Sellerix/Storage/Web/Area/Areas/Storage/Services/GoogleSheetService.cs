using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

/// <summary>
/// Finds spreadsheets by document name through Drive and reads them through Sheets.
/// </summary>
public class GoogleSheetService
{
    private readonly SheetsService _sheetsService;
    private readonly DriveService _driveService;

    public GoogleSheetService(SheetsService sheetsService, DriveService driveService)
    {
        _sheetsService = sheetsService;
        _driveService = driveService;
    }

    /// <summary>
    /// Finds the spreadsheet named exactly <paramref name="name"/> (not in the trash) and returns
    /// the title of its first sheet. When several files share the name, the first one Drive lists
    /// is taken.
    /// </summary>
    /// <exception cref="Exception">No spreadsheet has that name.</exception>
    public string FindSpreadsheet(string name, out Spreadsheet spreadsheet)
    {
        var file = FindFile(name, "application/vnd.google-apps.spreadsheet");
        if (file == null)
        {
            throw new Exception($"Cannot find a Google spreadsheet named '{name}'");
        }

        spreadsheet = _sheetsService.Spreadsheets.Get(file.Id).Execute();
        return spreadsheet.Sheets[0].Properties.Title;
    }

    /// <summary>
    /// The first Drive file named exactly <paramref name="name"/> (of that MIME type, when given)
    /// and not in the trash, with its parents; null when there is none.
    /// </summary>
    public DriveFile FindFile(string name, string mimeType = null)
    {
        // Drive query strings escape a backslash and a single quote with a backslash.
        var request = _driveService.Files.List();
        request.Q = $"name = '{name.Replace("\\", "\\\\").Replace("'", "\\'")}' and trashed = false"
                    + (mimeType == null ? "" : $" and mimeType = '{mimeType}'");
        request.Fields = "files(id, name, parents)";
        return request.Execute().Files?.FirstOrDefault();
    }

    /// <summary>
    /// Finds the spreadsheet named exactly <paramref name="name"/>, as the overload above does.
    /// </summary>
    public Spreadsheet FindSpreadsheet(string name)
    {
        FindSpreadsheet(name, out var spreadsheet);
        return spreadsheet;
    }

    /// <summary>
    /// The sheet of <paramref name="spreadsheet"/> titled <paramref name="title"/>, or null.
    /// </summary>
    public Sheet GetSheet(Spreadsheet spreadsheet, string title)
    {
        return spreadsheet.Sheets?.FirstOrDefault(x => x.Properties?.Title == title);
    }

    /// <summary>
    /// Spreadsheet column letters for a 1-based column number: 1 gives A, 26 Z, 27 AA, 703 AAA.
    /// </summary>
    public string GetExcelColumnName(int columnNumber)
    {
        var columnName = string.Empty;
        while (columnNumber > 0)
        {
            var modulo = (columnNumber - 1) % 26;
            columnName = (char)('A' + modulo) + columnName;
            columnNumber = (columnNumber - modulo) / 26;
        }

        return columnName;
    }
}
