// Stands in for the data behind Google's Drive v3 and Sheets v4: Drive files (name, parents,
// description) and, for spreadsheets, their sheets' cells, kept in memory, with the work each call
// of this project's clients does on them.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GoogleStandIn;

public sealed class DriveFile
{
    public required string Id { get; init; }
    public required string Name { get; set; }
    public required string MimeType { get; init; }
    public List<string> Parents { get; set; } = [];
    public string? Description { get; set; }
    public bool Trashed { get; set; }

    /// <summary>Only for spreadsheets; never empty.</summary>
    public List<SheetData>? Sheets { get; init; }
}

public sealed class SheetData
{
    public required string Title { get; init; }
    public int SheetId { get; init; }

    /// <summary>Non-empty cells by (row, column), both 1-based.</summary>
    public Dictionary<(int Row, int Col), string> Cells { get; init; } = new();
}

public sealed class Store
{
    public const string SpreadsheetType = "application/vnd.google-apps.spreadsheet";

    /// <summary>The parent ("My Drive") of files made without parents.</summary>
    public const string RootId = "root";

    // One clause of a Drive query: name, mimeType or trashed "=" a value, or "'id' in parents".
    private static readonly Regex Clause = new(
        @"\G(?:\s*\band\b)?\s*(?:(\w+)\s*=\s*(?:'((?:[^'\\]|\\.)*)'|(\w+))|'((?:[^'\\]|\\.)*)'\s+in\s+parents)\s*");

    // A1 ranges as the code writes them: "Title" (the whole sheet), "Title!A3:C3" or "Title!B2".
    private static readonly Regex A1 = new(@"^(.+?)(?:!([A-Z]+)(\d+)(?::([A-Z]+)(\d+))?)?$");

    private readonly object _lock = new();
    private readonly Dictionary<string, DriveFile> _files = new();

    public IReadOnlyCollection<DriveFile> Files
    {
        get { lock (_lock) return _files.Values.ToList(); }
    }

    /// <summary>
    /// Adds spreadsheets from JSON: [{"name": "...", "id": "optional", "sheets": {"Title": [["cell", "cell"], ...]}}].
    /// Cells may be strings, numbers or booleans; they are kept as text.
    /// </summary>
    public void LoadSeed(string json)
    {
        using var doc = JsonDocument.Parse(json);
        lock (_lock)
        {
            foreach (var entry in doc.RootElement.EnumerateArray())
            {
                var sheets = entry.GetProperty("sheets").EnumerateObject().Select((sheet, i) => new SheetData
                {
                    Title = sheet.Name, SheetId = i,
                    Cells = sheet.Value.EnumerateArray()
                        .SelectMany((row, r) => row.EnumerateArray().Select((cell, c) => (Key: (r + 1, c + 1), Text: CellText(cell))))
                        .Where(x => !string.IsNullOrEmpty(x.Text)).ToDictionary(x => x.Key, x => x.Text!)
                }).ToList();
                var id = entry.TryGetProperty("id", out var given) ? given.GetString()! : NewId();
                _files[id] = new DriveFile
                {
                    Id = id, Name = entry.GetProperty("name").GetString()!, MimeType = SpreadsheetType, Parents = [RootId],
                    Sheets = sheets.Count > 0 ? sheets : [new SheetData { Title = "Sheet1" }]
                };
            }
        }
    }

    // Drive v3.

    public object ListFiles(string? q, string? fields)
    {
        var filter = ParseQuery(q ?? "");
        lock (_lock)
        {
            return new { kind = "drive#fileList", files = _files.Values.Where(filter).Select(f => FileJson(f, fields)).ToList() };
        }
    }

    public object GetFile(string id, string? fields)
    {
        lock (_lock) return FileJson(Find(id), fields);
    }

    public object CreateFile(JsonElement body, string? fields)
    {
        lock (_lock)
        {
            return FileJson(Add(new DriveFile
            {
                Id = NewId(), Name = Str(body, "name") ?? "Untitled", MimeType = Str(body, "mimeType") ?? "application/octet-stream",
                Description = Str(body, "description"), Parents = [RootId]
            }), fields);
        }
    }

    public object CopyFile(string id, JsonElement body, string? fields)
    {
        lock (_lock)
        {
            var source = Find(id);
            return FileJson(Add(new DriveFile
            {
                Id = NewId(), Name = Str(body, "name") ?? "Copy of " + source.Name, MimeType = source.MimeType,
                Description = Str(body, "description") ?? source.Description,
                Parents = source.Parents.ToList(),
                Sheets = source.Sheets?.Select(s => new SheetData { Title = s.Title, SheetId = s.SheetId, Cells = new(s.Cells) }).ToList()
            }), fields);
        }
    }

    /// <summary>PATCH: name and description from the body; parents moved through the query.</summary>
    public object UpdateFile(string id, JsonElement body, string? addParents, string? removeParents, string? fields)
    {
        lock (_lock)
        {
            var file = Find(id);
            file.Parents = file.Parents.Except(Split(removeParents)).Concat(Split(addParents)).Distinct().ToList();
            file.Name = Str(body, "name") ?? file.Name;
            file.Description = Str(body, "description") ?? file.Description;
            return FileJson(file, fields);
        }
    }

    public void DeleteFile(string id)
    {
        lock (_lock) _files.Remove(Find(id).Id);
    }

    // Sheets v4.

    public object GetSpreadsheet(string id)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            return new
            {
                spreadsheetId = file.Id,
                properties = new { title = file.Name },
                sheets = file.Sheets!.Select((s, i) => new { properties = new { sheetId = s.SheetId, title = s.Title, index = i } })
            };
        }
    }

    public object GetValues(string id, string range)
    {
        lock (_lock) return Read(FindSpreadsheet(id), range);
    }

    public object BatchGet(string id, string[] ranges)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            return new { spreadsheetId = file.Id, valueRanges = ranges.Select(r => Read(file, r)).ToList() };
        }
    }

    /// <summary>
    /// Writes each of body.data[] ({range, values: rows of cells}) from its range's top-left cell.
    /// A JSON null leaves its cell as it was, "" clears it.
    /// </summary>
    public object BatchUpdate(string id, JsonElement body)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            var count = 0;
            foreach (var item in body.GetProperty("data").EnumerateArray())
            {
                var (sheet, r1, c1, _, _) = ParseRange(file, Str(item, "range") ?? "");
                foreach (var (row, r) in item.GetProperty("values").EnumerateArray().Select((x, i) => (x, i)))
                foreach (var (cell, c) in row.EnumerateArray().Select((x, i) => (x, i)))
                {
                    var text = CellText(cell);
                    if (text == "") sheet.Cells.Remove((r1 + r, c1 + c));
                    else if (text != null) sheet.Cells[(r1 + r, c1 + c)] = text;
                    count += text == null ? 0 : 1;
                }
            }

            return new { spreadsheetId = file.Id, totalUpdatedCells = count };
        }
    }

    /// <summary>
    /// A ValueRange like Google's: cells as text, rows without their trailing empty cells, trailing
    /// empty rows left out, no "values" when nothing is there.
    /// </summary>
    private static object Read(DriveFile file, string range)
    {
        var (sheet, r1, c1, r2, c2) = ParseRange(file, range);
        var values = TrimEnd(Enumerable.Range(r1, r2 - r1 + 1).Select(r =>
            TrimEnd(Enumerable.Range(c1, c2 - c1 + 1).Select(c => sheet.Cells.GetValueOrDefault((r, c), "")).ToList(), x => x == "")).ToList(), x => x.Count == 0);
        return new
        {
            range = range.Contains('!') ? range : sheet.Title + "!A1:Z1000",
            majorDimension = "ROWS",
            values = values.Count > 0 ? values : null
        };
    }

    /// <summary>
    /// The sheet and the 1-based corners of an A1 range; a whole sheet is Google's default grid of
    /// 1000 rows by 26 columns.
    /// </summary>
    private static (SheetData Sheet, int R1, int C1, int R2, int C2) ParseRange(DriveFile file, string range)
    {
        var m = A1.Match(range);
        var sheet = file.Sheets!.FirstOrDefault(s => string.Equals(s.Title, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ApiError(400, "Unable to parse range: " + range);
        if (!m.Groups[2].Success)
        {
            return (sheet, 1, 1, 1000, 26);
        }

        int r1 = int.Parse(m.Groups[3].Value), c1 = ColumnNumber(m.Groups[2].Value);
        return m.Groups[4].Success
            ? (sheet, r1, c1, int.Parse(m.Groups[5].Value), ColumnNumber(m.Groups[4].Value))
            : (sheet, r1, c1, r1, c1);
    }

    private static List<T> TrimEnd<T>(List<T> list, Func<T, bool> empty)
    {
        while (list.Count > 0 && empty(list[^1])) list.RemoveAt(list.Count - 1);
        return list;
    }

    private static int ColumnNumber(string letters) => letters.Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

    /// <summary>A cell as Google shows it: text; null for a JSON null.</summary>
    private static string? CellText(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => "TRUE",
        JsonValueKind.False => "FALSE",
        JsonValueKind.Null => null,
        _ => value.GetRawText()
    };

    private DriveFile Add(DriveFile file) => _files[file.Id] = file;

    private DriveFile Find(string id) => _files.GetValueOrDefault(id) ?? throw new ApiError(404, $"File not found: {id}.");

    private DriveFile FindSpreadsheet(string id) =>
        Find(id) is { Sheets: not null } file ? file : throw new ApiError(400, "This operation is not supported for this document");

    /// <summary>
    /// Drive's partial response, simplified: the file's keys named anywhere in "fields" (e.g.
    /// "files(id, name, parents)"), all for "*"; without it, Drive's default keys.
    /// </summary>
    private static Dictionary<string, object> FileJson(DriveFile f, string? fields)
    {
        var json = new Dictionary<string, object>
        {
            ["kind"] = "drive#file", ["id"] = f.Id, ["name"] = f.Name, ["mimeType"] = f.MimeType,
            ["parents"] = f.Parents.ToList(), ["trashed"] = f.Trashed
        };
        if (f.Description != null) json["description"] = f.Description;
        if (fields?.Contains('*') == true) return json;
        var wanted = Regex.Matches(string.IsNullOrWhiteSpace(fields) ? "kind,id,name,mimeType" : fields, @"\w+").Select(m => m.Value).ToHashSet();
        return json.Where(kv => wanted.Contains(kv.Key)).ToDictionary();
    }

    /// <summary>
    /// The Drive "q" filter: clauses joined by "and", each name, mimeType or trashed "=" a value,
    /// or "'id' in parents"; anything else is refused.
    /// </summary>
    private static Func<DriveFile, bool> ParseQuery(string q)
    {
        var tests = new List<Func<DriveFile, bool>>();
        var end = 0;
        for (var m = Clause.Match(q); m.Success; m = m.NextMatch())
        {
            end = m.Index + m.Length;
            var value = m.Groups[3].Success ? m.Groups[3].Value : Regex.Replace(m.Groups[m.Groups[4].Success ? 4 : 2].Value, @"\\(.)", "$1");
            tests.Add(m.Groups[4].Success ? f => f.Parents.Contains(value) : m.Groups[1].Value switch
            {
                "name" => f => f.Name == value,
                "mimeType" => f => f.MimeType == value,
                "trashed" => f => f.Trashed == (value == "true"),
                _ => throw new ApiError(400, "Invalid Value")
            });
        }

        return end == q.Length ? f => tests.All(t => t(f)) : throw new ApiError(400, "Invalid Value");
    }

    private static List<string> Split(string? list) =>
        (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static string? Str(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static string NewId() => Guid.NewGuid().ToString("N");
}
