using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;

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
        // Drive query strings escape a backslash and a single quote with a backslash.
        var quotedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
        var list = _driveService.Files.List();
        list.Q = $"name = '{quotedName}' and mimeType = 'application/vnd.google-apps.spreadsheet' and trashed = false";
        list.Fields = "files(id, name)";
        var file = list.Execute().Files?.FirstOrDefault();
        if (file == null)
        {
            throw new Exception($"Cannot find a Google spreadsheet named '{name}'");
        }

        spreadsheet = _sheetsService.Spreadsheets.Get(file.Id).Execute();
        return spreadsheet.Sheets[0].Properties.Title;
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
