// Stand-in for Google's Drive v3, Sheets v4 and OAuth token servers: the in-memory data behind
// them (Drive files; for spreadsheets, sheets and cells) and the work each call does on it.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GoogleStandIn;

public sealed class DriveFile
{
    public required string Id { get; init; }
    public required string Name { get; set; }
    public required string MimeType { get; init; }
    public List<string> Parents { get; set; } = new();
    public string? Description { get; set; }
    public bool Trashed { get; set; }

    /// <summary>Only for spreadsheets; never empty, like Google's.</summary>
    public List<SheetData>? Sheets { get; set; }
}

public sealed class SheetData
{
    public int SheetId { get; init; }
    public required string Title { get; set; }

    /// <summary>Grid size; Google's default for a new sheet is 1000 rows by 26 columns.</summary>
    public int RowCount { get; set; } = 1000;

    public int ColumnCount { get; set; } = 26;

    /// <summary>Non-empty cells by (row, column), both 1-based.</summary>
    public Dictionary<(int Row, int Col), string> Cells { get; init; } = new();

    public SheetData Clone() => new() { SheetId = SheetId, Title = Title, RowCount = RowCount, ColumnCount = ColumnCount, Cells = new(Cells) };
}

public sealed class Store
{
    public const string FolderType = "application/vnd.google-apps.folder";
    public const string SpreadsheetType = "application/vnd.google-apps.spreadsheet";

    private const int Open = int.MaxValue;
    private const string FileDefault = "kind,id,name,mimeType";
    private const string ListDefault = "kind,incompleteSearch,files(kind,id,name,mimeType)";
    private static readonly Regex CellRef = new(@"^([A-Za-z]*)(\d*)$");

    private readonly object _lock = new();
    private readonly Dictionary<string, DriveFile> _files = new();

    /// <summary>Id of "My Drive", the parent of files created without parents; "root" is its alias.</summary>
    public string RootId { get; } = "0A" + NewId(17);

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
                var sheets = new List<SheetData>();
                foreach (var sheet in entry.GetProperty("sheets").EnumerateObject())
                {
                    var data = NewSheet(sheet.Name, sheets.Count == 0);
                    var rows = sheet.Value.EnumerateArray().Select(r => r.EnumerateArray().ToList()).ToList();
                    for (var r = 0; r < rows.Count; r++)
                    for (var c = 0; c < rows[r].Count; c++)
                    {
                        SetCell(data, r + 1, c + 1, CellText(rows[r][c]));
                    }

                    sheets.Add(data);
                }

                var id = entry.TryGetProperty("id", out var given) ? given.GetString()! : NewId(44);
                _files[id] = new DriveFile
                {
                    Id = id, Name = entry.GetProperty("name").GetString()!, MimeType = SpreadsheetType,
                    Parents = new() { RootId }, Sheets = sheets.Count > 0 ? sheets : new() { NewSheet("Sheet1", true) }
                };
            }
        }
    }

    // ---------------------------------------------------------------- Drive v3

    public object ListFiles(string? q, string? fields)
    {
        var filter = ParseQuery(q);
        lock (_lock)
        {
            var files = _files.Values.Where(filter).Select(f => (object)FileJson(f)).ToList();
            var list = new Dictionary<string, object>
            {
                ["kind"] = "drive#fileList", ["incompleteSearch"] = false, ["files"] = files
            };
            return Select(list, fields, ListDefault);
        }
    }

    public object GetFile(string id, string? fields)
    {
        lock (_lock)
        {
            if (Resolve(id) == RootId)
            {
                return Select(new Dictionary<string, object> { ["kind"] = "drive#file", ["id"] = RootId, ["name"] = "My Drive", ["mimeType"] = FolderType }, fields, FileDefault);
            }

            return Select(FileJson(Find(id)), fields, FileDefault);
        }
    }

    public object CreateFile(JsonElement body, string? fields)
    {
        lock (_lock)
        {
            var mime = Str(body, "mimeType") ?? "application/octet-stream";
            var file = new DriveFile
            {
                Id = NewId(mime == SpreadsheetType ? 44 : 33),
                Name = Str(body, "name") ?? "Untitled",
                MimeType = mime,
                Description = Str(body, "description"),
                Parents = CheckParents(StrList(body, "parents") ?? new() { RootId }),
                Sheets = mime == SpreadsheetType ? new() { NewSheet("Sheet1", true) } : null
            };
            _files[file.Id] = file;
            return Select(FileJson(file), fields, FileDefault);
        }
    }

    public object CopyFile(string id, JsonElement body, string? fields)
    {
        lock (_lock)
        {
            var source = Find(id);
            if (source.MimeType == FolderType)
            {
                throw new ApiError(403, "This file cannot be copied by the user.", "cannotCopyFile", "PERMISSION_DENIED");
            }

            var copy = new DriveFile
            {
                Id = NewId(source.MimeType == SpreadsheetType ? 44 : 33),
                Name = Str(body, "name") ?? "Copy of " + source.Name,
                MimeType = source.MimeType,
                Description = Str(body, "description") ?? source.Description,
                Parents = CheckParents(StrList(body, "parents") ?? source.Parents.ToList()),
                Sheets = source.Sheets?.Select(s => s.Clone()).ToList()
            };
            _files[copy.Id] = copy;
            return Select(FileJson(copy), fields, FileDefault);
        }
    }

    /// <summary>PATCH: name, description and trashed from the body; parents through the query.</summary>
    public object UpdateFile(string id, JsonElement body, string? addParents, string? removeParents, string? fields)
    {
        lock (_lock)
        {
            var file = Find(id);
            var parents = file.Parents.Except(Split(removeParents).Select(Resolve)).ToList();
            parents.AddRange(CheckParents(Split(addParents).Select(Resolve).Except(parents).ToList()));
            // Drive lets an item have one parent at most (CheckParents refuses two at once).
            if (parents.Count > 1 && parents.Count > file.Parents.Count)
            {
                throw new ApiError(403, "Increasing the number of parents is not allowed.", "cannotAddParent", "PERMISSION_DENIED");
            }

            file.Parents = parents;
            file.Name = Str(body, "name") ?? file.Name;
            file.Description = Str(body, "description") ?? file.Description;
            if (body.TryGetProperty("trashed", out var trashed) && trashed.ValueKind is JsonValueKind.True or JsonValueKind.False)
            {
                file.Trashed = trashed.GetBoolean();
            }

            return Select(FileJson(file), fields, FileDefault);
        }
    }

    /// <summary>Deletes for good; a folder takes its contents with it.</summary>
    public void DeleteFile(string id)
    {
        lock (_lock)
        {
            var file = Find(id);
            _files.Remove(file.Id);
            foreach (var child in _files.Values.Where(f => f.Parents.Contains(file.Id)).ToList())
            {
                DeleteFile(child.Id);
            }
        }
    }

    // ---------------------------------------------------------------- Sheets v4

    public object GetSpreadsheet(string id)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            return new
            {
                spreadsheetId = file.Id,
                properties = new { title = file.Name, locale = "en_US", timeZone = "Etc/GMT" },
                sheets = file.Sheets!.Select((s, i) => new
                {
                    properties = new
                    {
                        sheetId = s.SheetId, title = s.Title, index = i, sheetType = "GRID",
                        gridProperties = new { rowCount = s.RowCount, columnCount = s.ColumnCount }
                    }
                }),
                spreadsheetUrl = $"https://docs.google.com/spreadsheets/d/{file.Id}/edit"
            };
        }
    }

    public object GetValues(string id, string range, string? majorDimension)
    {
        lock (_lock)
        {
            return ReadRange(FindSpreadsheet(id), range, majorDimension);
        }
    }

    public object BatchGet(string id, string[] ranges, string? majorDimension)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            return new { spreadsheetId = file.Id, valueRanges = ranges.Length == 0 ? null : ranges.Select(r => ReadRange(file, r, majorDimension)).ToList() };
        }
    }

    /// <summary>
    /// Writes body.data[] ({range, majorDimension, values}) at the top-left of each range; values
    /// reaching past a range's end fail the whole request. A null value leaves its cell as it was,
    /// "" clears it. Cells outside the grid grow it.
    /// </summary>
    public object BatchUpdate(string id, JsonElement body)
    {
        lock (_lock)
        {
            var file = FindSpreadsheet(id);
            var input = Str(body, "valueInputOption");
            if (input is not ("RAW" or "USER_ENTERED"))
            {
                throw new ApiError(400, "Invalid valueInputOption: '" + input + "'; it must be RAW or USER_ENTERED.", "badRequest", "INVALID_ARGUMENT");
            }

            // Everything is checked before anything is written.
            var writes = new List<(SheetData Sheet, int Row, int Col, string Text)>();
            var responses = new List<Updated>();
            var data = body.TryGetProperty("data", out var d) && d.ValueKind == JsonValueKind.Array ? d.EnumerateArray().ToList() : new();
            foreach (var item in data)
            {
                var range = Str(item, "range") ?? throw new ApiError(400, "Missing range.", "badRequest", "INVALID_ARGUMENT");
                var (sheet, r1, c1, r2, c2) = ParseRange(file, range);
                var columns = Str(item, "majorDimension") == "COLUMNS";
                var values = item.TryGetProperty("values", out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToList() : new();
                int lastRow = 0, lastCol = 0, cells = 0;
                for (var o = 0; o < values.Count; o++)
                {
                    var inner = values[o].ValueKind == JsonValueKind.Array ? values[o].EnumerateArray().ToList() : new();
                    for (var i = 0; i < inner.Count; i++)
                    {
                        var (row, col) = columns ? (r1 + i, c1 + o) : (r1 + o, c1 + i);
                        if (row > r2 || col > c2)
                        {
                            var where = row > r2 ? $"row [{row}]" : $"column [{ColumnName(col)}]";
                            throw new ApiError(400, $"Requested writing within range [{range}], but tried writing to {where}", "badRequest", "INVALID_ARGUMENT");
                        }

                        var text = CellText(inner[i]);
                        if (text is null) continue;
                        writes.Add((sheet, row, col, text));
                        (lastRow, lastCol, cells) = (Math.Max(lastRow, row), Math.Max(lastCol, col), cells + 1);
                    }
                }

                if (cells > 0)
                {
                    responses.Add(new Updated(file.Id, FormatRange(sheet, r1, c1, lastRow, lastCol),
                        lastRow - r1 + 1, lastCol - c1 + 1, cells) { Sheet = sheet });
                }
            }

            foreach (var (sheet, row, col, text) in writes)
            {
                SetCell(sheet, row, col, text);
            }

            return new
            {
                spreadsheetId = file.Id,
                totalUpdatedRows = responses.Sum(r => r.UpdatedRows),
                totalUpdatedColumns = responses.Sum(r => r.UpdatedColumns),
                totalUpdatedCells = responses.Sum(r => r.UpdatedCells),
                totalUpdatedSheets = responses.Select(r => r.Sheet).Distinct().Count(),
                responses
            };
        }
    }

    private sealed record Updated(string SpreadsheetId, string UpdatedRange, int UpdatedRows, int UpdatedColumns, int UpdatedCells)
    {
        [System.Text.Json.Serialization.JsonIgnore] public SheetData? Sheet { get; init; }
    }

    /// <summary>
    /// A ValueRange like Google's: the range clipped to the grid ("Title" reads the whole grid,
    /// e.g. "Title!A1:Z1000"), cells as text, trailing empty cells and rows left out, no "values"
    /// when nothing is there.
    /// </summary>
    private static object ReadRange(DriveFile file, string range, string? majorDimension)
    {
        var (sheet, r1, c1, r2, c2) = ParseRange(file, range);
        (r2, c2) = (Math.Min(r2, sheet.RowCount), Math.Min(c2, sheet.ColumnCount));
        var columns = majorDimension == "COLUMNS";
        var (o1, o2, i1, i2) = columns ? (c1, c2, r1, r2) : (r1, r2, c1, c2);
        var lines = new List<List<string>>();
        for (var o = o1; o <= o2; o++)
        {
            var line = new List<string>();
            for (var i = i1; i <= i2; i++)
            {
                line.Add(sheet.Cells.GetValueOrDefault(columns ? (i, o) : (o, i), ""));
            }

            while (line.Count > 0 && line[^1] == "") line.RemoveAt(line.Count - 1);
            lines.Add(line);
        }

        while (lines.Count > 0 && lines[^1].Count == 0) lines.RemoveAt(lines.Count - 1);
        return new
        {
            range = FormatRange(sheet, r1, c1, r2, c2),
            majorDimension = columns ? "COLUMNS" : "ROWS",
            values = lines.Count > 0 ? lines : null
        };
    }

    /// <summary>
    /// A1 notation: "Title" (whole sheet), "Title!A3:D3", "Title!A:C", "Title!2:5", "Title!B2",
    /// "'Quoted title'!A1:B2"; without "Title!" the first sheet. Open ends are <see cref="Open"/>.
    /// </summary>
    private static (SheetData Sheet, int R1, int C1, int R2, int C2) ParseRange(DriveFile file, string range)
    {
        var sheets = file.Sheets!;
        var whole = sheets.FirstOrDefault(s => string.Equals(s.Title, range, StringComparison.OrdinalIgnoreCase))
                    ?? sheets.FirstOrDefault(s => string.Equals("'" + s.Title.Replace("'", "''") + "'", range, StringComparison.OrdinalIgnoreCase));
        if (whole != null)
        {
            return (whole, 1, 1, Open, Open);
        }

        var bang = range.LastIndexOf('!');
        var sheet = sheets[0];
        if (bang >= 0)
        {
            var title = range[..bang];
            if (title.Length > 1 && title[0] == '\'' && title[^1] == '\'') title = title[1..^1].Replace("''", "'");
            sheet = sheets.FirstOrDefault(s => string.Equals(s.Title, title, StringComparison.OrdinalIgnoreCase))!;
        }

        var parts = range[(bang + 1)..].Split(':');
        var first = CellRef.Match(parts[0]);
        var last = parts.Length == 2 ? CellRef.Match(parts[1]) : first;
        if (sheet == null || parts.Length > 2 || !first.Success || !last.Success || parts.Any(p => p.Length == 0)
            || first.Groups[2].Value.StartsWith('0') || last.Groups[2].Value.StartsWith('0'))
        {
            throw new ApiError(400, "Unable to parse range: " + range, "badRequest", "INVALID_ARGUMENT");
        }

        int Col(Match m, int none) => m.Groups[1].Value.Length == 0 ? none : ColumnNumber(m.Groups[1].Value);
        int Row(Match m, int none) => m.Groups[2].Value.Length == 0 ? none : int.Parse(m.Groups[2].Value);
        int r1 = Row(first, 1), c1 = Col(first, 1), r2 = Row(last, Open), c2 = Col(last, Open);
        return (sheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
    }

    private static string FormatRange(SheetData sheet, int r1, int c1, int r2, int c2)
    {
        // Titles other than plain words, or that read like a cell ("AB12"), are quoted.
        var title = Regex.IsMatch(sheet.Title, "^[A-Za-z_][A-Za-z0-9_]*$") && !Regex.IsMatch(sheet.Title, "^[A-Za-z]{1,3}[0-9]+$")
            ? sheet.Title
            : "'" + sheet.Title.Replace("'", "''") + "'";
        var start = ColumnName(c1) + r1;
        var end = ColumnName(c2) + r2;
        return title + "!" + (start == end ? start : start + ":" + end);
    }

    public static int ColumnNumber(string letters) =>
        letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

    public static string ColumnName(int number)
    {
        var name = "";
        for (; number > 0; number = (number - 1) / 26)
        {
            name = (char)('A' + (number - 1) % 26) + name;
        }

        return name;
    }

    private static void SetCell(SheetData sheet, int row, int col, string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            sheet.Cells.Remove((row, col));
            return;
        }

        sheet.Cells[(row, col)] = text;
        sheet.RowCount = Math.Max(sheet.RowCount, row);
        sheet.ColumnCount = Math.Max(sheet.ColumnCount, col);
    }

    /// <summary>A cell as Google shows it: text; null for a JSON null (a write that skips the cell).</summary>
    private static string? CellText(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.GetRawText(),
        JsonValueKind.True => "TRUE",
        JsonValueKind.False => "FALSE",
        JsonValueKind.Null => null,
        _ => throw new ApiError(400, "Invalid value: " + value.GetRawText(), "badRequest", "INVALID_ARGUMENT")
    };

    private SheetData NewSheet(string title, bool first) =>
        new() { Title = title, SheetId = first ? 0 : RandomNumberGenerator.GetInt32(1, int.MaxValue) };

    // ---------------------------------------------------------------- Drive helpers

    private DriveFile Find(string id) =>
        _files.GetValueOrDefault(Resolve(id))
        ?? throw new ApiError(404, $"File not found: {id}.", "notFound", "NOT_FOUND");

    private DriveFile FindSpreadsheet(string id)
    {
        if (!_files.TryGetValue(id, out var file))
        {
            throw new ApiError(404, "Requested entity was not found.", "notFound", "NOT_FOUND");
        }

        return file.Sheets != null
            ? file
            : throw new ApiError(400, "This operation is not supported for this document", "failedPrecondition", "FAILED_PRECONDITION");
    }

    private string Resolve(string id) => id == "root" ? RootId : id;

    private List<string> CheckParents(List<string> parents)
    {
        parents = parents.Select(Resolve).Distinct().ToList();
        if (parents.Count > 1)
        {
            throw new ApiError(403, "Increasing the number of parents is not allowed.", "cannotAddParent", "PERMISSION_DENIED");
        }

        var missing = parents.FirstOrDefault(p => p != RootId && !_files.ContainsKey(p));
        return missing == null ? parents : throw new ApiError(404, $"File not found: {missing}.", "notFound", "NOT_FOUND");
    }

    private static Dictionary<string, object> FileJson(DriveFile f)
    {
        var json = new Dictionary<string, object>
        {
            ["kind"] = "drive#file", ["id"] = f.Id, ["name"] = f.Name, ["mimeType"] = f.MimeType,
            ["parents"] = f.Parents.ToList(), ["trashed"] = f.Trashed
        };
        if (f.Description != null) json["description"] = f.Description;
        return json;
    }

    /// <summary>
    /// The Drive "q" filter: clauses joined by "and", each one of name/mimeType (= or != '...'),
    /// trashed (= or != true/false) and '...' in parents. Anything else is refused, as Drive
    /// refuses what it can't parse.
    /// </summary>
    private Func<DriveFile, bool> ParseQuery(string? q)
    {
        var tokens = Regex.Matches(q ?? "", @"\s*('(?:[^'\\]|\\.)*'|!=|=|[A-Za-z]+|\S)")
            .Select(m => m.Groups[1].Value).ToList();
        var tests = new List<Func<DriveFile, bool>>();
        for (var i = 0; i < tokens.Count; i += 4)
        {
            var clause = tokens.Skip(i).Take(3).ToArray();
            if (clause.Length < 3 || (i + 3 < tokens.Count && !tokens[i + 3].Equals("and", StringComparison.OrdinalIgnoreCase)))
            {
                throw BadQuery();
            }

            tests.Add(Clause(clause[0], clause[1], clause[2]));
        }

        return f => tests.All(t => t(f));
    }

    private Func<DriveFile, bool> Clause(string left, string op, string right)
    {
        string? Literal(string token) => token.Length >= 2 && token[0] == '\''
            ? Regex.Replace(token[1..^1], @"\\(.)", "$1")
            : null;

        if (Literal(left) is { } parent && op == "in" && right == "parents")
        {
            var id = Resolve(parent);
            return f => f.Parents.Contains(id);
        }

        var negate = op == "!=" ? true : op == "=" ? false : throw BadQuery();
        Func<DriveFile, bool> test = left switch
        {
            "name" when Literal(right) is { } name => f => f.Name == name,
            "mimeType" when Literal(right) is { } mime => f => f.MimeType == mime,
            "trashed" when right is "true" or "false" => f => f.Trashed == (right == "true"),
            _ => throw BadQuery()
        };
        return f => test(f) != negate;
    }

    private static ApiError BadQuery() => new(400, "Invalid Value", "invalid", "INVALID_ARGUMENT");

    private static List<string> Split(string? list) =>
        (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private static string? Str(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static List<string>? StrList(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray().Select(x => x.GetString()!).ToList()
            : null;

    /// <summary>
    /// Drive's partial response: "fields" like "files(id,name),nextPageToken", "id,parents" or
    /// "*"; without it, Drive's defaults (no parents, no description).
    /// </summary>
    private static object Select(Dictionary<string, object> json, string? fields, string defaults)
    {
        var pos = 0;
        var text = string.IsNullOrWhiteSpace(fields) ? defaults : fields.Replace(" ", "");
        return Project(json, ParseFields(text, ref pos));
    }

    private static Dictionary<string, object?> ParseFields(string text, ref int pos)
    {
        var selection = new Dictionary<string, object?>();
        while (pos < text.Length && text[pos] != ')')
        {
            var start = pos;
            while (pos < text.Length && text[pos] is not (',' or '(' or ')')) pos++;
            var path = text[start..pos].Split('/');
            object? sub = null;
            if (pos < text.Length && text[pos] == '(')
            {
                pos++;
                sub = ParseFields(text, ref pos);
                pos++;
            }

            for (var i = path.Length - 1; i > 0; i--) sub = new Dictionary<string, object?> { [path[i]] = sub };
            selection[path[0]] = sub;
            if (pos < text.Length && text[pos] == ',') pos++;
        }

        return selection;
    }

    private static object Project(object value, Dictionary<string, object?>? selection) => value switch
    {
        _ when selection == null || selection.ContainsKey("*") => value,
        Dictionary<string, object> dict => dict.Where(kv => selection.ContainsKey(kv.Key))
            .ToDictionary(kv => kv.Key, kv => Project(kv.Value, (Dictionary<string, object?>?)selection[kv.Key])),
        List<object> list => list.Select(x => Project(x, selection)).ToList(),
        _ => value
    };

    private static string NewId(int length) =>
        RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_", length);
}
