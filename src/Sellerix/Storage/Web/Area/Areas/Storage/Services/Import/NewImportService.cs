/*
 * Builds grid rows keyed by StorageKey from Google Sheets cell values or from pairs of JSON
 * documents, and writes numbered grid rows back into a sheet. For sheets, the public overloads
 * fetch raw values, either with one Get for a named sheet or with one BatchGet for several grids.
 * They then pass those values to GridRowStorageItems. GridRowStorageItems matches the header row
 * against the row type's Descriptions, checks each data row and hands the strings to TryInitGRSI.
 * The JSON path does the same matching by property name and deserializes each value to the base
 * data type at the same position.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.Helpers;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services.Import;

/// <summary>
/// Новый сервис импорта данных из Google Таблиц и локальных JSON-данных в хранилище грид-записей
/// </summary>
public class NewImportService
{
    private readonly GoogleSheetService _googleSheetService;
    private readonly IStorageInstanceHelper _storageInstanceHelper;
    private readonly SheetsService _sheetsService;
    private readonly IStorageKeyTypes _storageKeys;
    private readonly IStorageItemMetadata _storageItemMetadata;
    /// <summary>
    /// The header row is at list index 1, so index 0 is never read and data rows start at index 2.
    /// </summary>
    private const int HeadersIndex = 1;
    
    public NewImportService(
        GoogleSheetService googleSheetService,
        IStorageInstanceHelper storageInstanceHelper,
        IStorageItemMetadata storageItemMetadata,
        SheetsService sheetsService,
        IStorageKeyTypes storageKeys)
    {
        _googleSheetService = googleSheetService;
        _storageInstanceHelper = storageInstanceHelper;
        _storageItemMetadata = storageItemMetadata;
        _sheetsService = sheetsService;
        _storageKeys = storageKeys;
    }

    public Dictionary<StorageKey, GridRowStorageItem> GridStorageFromGoogle(GridStorageItem gridStorageItem, string name)
    {
        // FindSpreadsheet gives the sheet title as its return value and the spreadsheet through
        // the out parameter.
        var title = _googleSheetService.FindSpreadsheet(name, out var document);
        return GridStorageFromGoogle(gridStorageItem, document, title);
    }

    private Dictionary<StorageKey, GridRowStorageItem> GridStorageFromGoogle(GridStorageItem gridStorageItem,
        Spreadsheet spreadsheet, string sheetTitle)
    {
        // The sheet object is fetched only to fail early when no sheet with that title exists; the
        // values are read separately below.
        var sheet = _googleSheetService.GetSheet(spreadsheet, sheetTitle);
        if (sheet == null)
        {
            throw new Exception($"Sheet by title='{sheetTitle}' is null");
        }

        // Using only the sheet title as the range returns every filled row of that sheet.
        var get = _sheetsService.Spreadsheets.Values.Get(spreadsheet.SpreadsheetId, sheetTitle);
        var valueRange = get.Execute();

        return GridRowStorageItems(gridStorageItem, spreadsheet, sheetTitle, valueRange.Values);
    }

    public Dictionary<GridStorageItem, Dictionary<StorageKey, GridRowStorageItem>> GridStorageFromGoogle(string docName,
        IList<GridStorageItem> gridStorageItems)
    {
        var spreadsheet = _googleSheetService.FindSpreadsheet(docName);

        var batchGetReq = _sheetsService.Spreadsheets.Values.BatchGet(spreadsheet.SpreadsheetId);
        batchGetReq.MajorDimension = SpreadsheetsResource.ValuesResource.BatchGetRequest.MajorDimensionEnum.ROWS;
        // Each grid's key type string serves as the range, so it must equal a sheet title in the
        // document.
        batchGetReq.Ranges = gridStorageItems.Select(x => _storageKeys.GetStorageKeyTypeStr(x.GridKey)).ToArray();

        var batchGetResp = batchGetReq.Execute();
        // Returned ranges look like "Title!A1:F40", and the text before '!' becomes the lookup key
        // for each grid below.
        var batchGetDict = batchGetResp.ValueRanges
            .ToDictionary(x => x.Range[..x.Range.IndexOf('!')], x => x.Values);

        Dictionary<GridStorageItem, Dictionary<StorageKey, GridRowStorageItem>> result = new();
        foreach (var gridStorageItem in gridStorageItems)
        {
            var title = _storageKeys.GetStorageKeyTypeStr(gridStorageItem.GridKey);
            if (!batchGetDict.TryGetValue(title, out var valueRangeValues))
            {
                throw new Exception($"Cannot find sheet with name {title}");
            }

            var rows = GridRowStorageItems(gridStorageItem, spreadsheet, title, valueRangeValues);
            result.Add(gridStorageItem, rows);
        }

        return result;
    }

    private Dictionary<StorageKey, GridRowStorageItem> GridRowStorageItems(
        GridStorageItem gridStorageItem,
        Spreadsheet spreadsheet,
        string sheetTitle,
        IList<IList<object>> valueRangeValues)
    {
        // Fewer than two rows means there is no header row; a sheet with only headers gives an
        // empty result.
        if (valueRangeValues.Count < HeadersIndex + 1)
        {
            throw new Exception("Empty document");
        }

        // The first keyColumns cells of each row hold the primary key. For example, with
        // keyColumns 2 and a five-cell header row, headers gets three entries and headers[0] is
        // cell 2.
        var keyColumns = gridStorageItem.GridSK.GridPrimaryKeyLength;
        var headerRow = valueRangeValues[HeadersIndex];

        // Сформированные значения заголовков таблицы:
        var headers = new string[headerRow.Count - keyColumns];
        for (var j = keyColumns; j < headerRow.Count; j++)
        {
            var item = headerRow[j];
            // Header names are lowercased and trimmed the same way as descriptions below, so that
            // the two can be compared.
            headers[j - keyColumns] = item.ToString().ToLowerInvariant().Trim('\n', '\r', ' ', '\t');
        }

        // A throwaway instance of the row type is created only to read its Descriptions.
        var descriptions =
            ((GridRowStorageItem)Activator.CreateInstance(gridStorageItem.ValueType)).Descriptions
            .Select(x => x.ToLowerInvariant().Trim('\n', '\r', ' ', '\t')).ToArray();

        // Only Descriptions missing from the sheet are errors; extra sheet columns are allowed and
        // ignored.
        var except = descriptions.Except(headers).ToList();
        if (except.Count > 0)
        {
            throw new Exception(
                $"Can't find headers: {string.Join(", ", except)} in {sheetTitle} table. Please set right headers");
        }

        // headerIndexes[j] is the position of description j within headers. For example,
        // descriptions [price, name] and headers [name, price, note] give [1, 0].
        var headerIndexes = new int[descriptions.Length];

        for (var j = 0; j < headerIndexes.Length; j++)
        {
            var header = descriptions[j];
            var i = Array.FindIndex(headers,
                s => string.Equals(s, header, StringComparison.InvariantCultureIgnoreCase));
            if (i < 0)
            {
                throw new Exception($"Can't find header index: by '{header}'. Please set right header");
            }

            headerIndexes[j] = i;
        }

        var result = new Dictionary<StorageKey, GridRowStorageItem>(valueRangeValues.Count - HeadersIndex);

        for (var i = HeadersIndex + 1; i < valueRangeValues.Count; i++)
        {
            var row = valueRangeValues[i];
            // Reading stops at the first empty row or the first row whose first cell is empty, and
            // any later rows are ignored.
            if (!row.Any() || string.IsNullOrEmpty(row.First().ToString()))
            {
                break;
            }

            // This count check does not guarantee every mapped column exists, because a
            // description can map to a column further right; the per-cell check below covers that.
            if (row.Count - keyColumns < headerIndexes.Length)
            {
                throw new Exception(
                    $"In '{spreadsheet.Properties.Title} / {sheetTitle}' row {i + 2} missed value in some cells. Please set and repeat again.");
            }

            // Key cells are joined with commas, so key cells 10 and A give "10,A".
            var keyString = string.Join(",", row.Take(keyColumns));

            var strings = new string[headerIndexes.Length];
            var forException = new string[headerIndexes.Length];
            for (var j = 0; j < headerIndexes.Length; j++)
            {
                // The key columns are added back to reach the cell in the full row. For example,
                // headerIndexes[j] 1 with keyColumns 2 reads row[3].
                int index = headerIndexes[j] + keyColumns;
                if (index >= row.Count)
                {
                    throw new Exception(
                        $"In '{spreadsheet.Properties.Title} / {sheetTitle}' row {i} column {index} missed value (out of range). Please set and repeat again.");
                }

                strings[j] = row[index].ToString();
                // Each entry pairs a description with its raw value and is used only as context in
                // error messages.
                forException[j] = descriptions[j] + ": (" + strings[j] + ")";

                if (string.IsNullOrEmpty(strings[j]))
                {
                    throw new Exception(
                        $"In '{spreadsheet.Properties.Title} / {sheetTitle}' row {i} column {index} missed value. Please set and repeat again.");
                }
            }

            // Rows for which TryInitGRSI returns false are skipped without an error.
            if (_storageInstanceHelper.TryInitGRSI(
                    gridStorageItem, keyString, strings, forException, out var grsi, out var key))
            {
                // Two rows producing the same key stop the whole import.
                if (result.ContainsKey((StorageKey)key))
                {
                    throw new Exception(
                        $"Primary key not unique, {gridStorageItem.ValueType.Name}, for id {keyString}, strings [{string.Join(";", forException)}].\r\n");
                }

                result.Add((StorageKey)key, grsi);
            }
        }

        return result;
    }

    /// <summary>
    /// добавить строки грида в таблицу
    /// </summary>
    public void AddMissingData(string spreadsheetId, string sheetTitle, IList<GridRowStorageItem> dataToAdd)
    {
        var valueRangeList = new List<ValueRange>();
        foreach (var item in dataToAdd)
        {
            // rowIndex is the 1-based position of the item in dataToAdd and is written as the
            // first cell of the line.
            var rowIndex = dataToAdd.IndexOf(item) + 1;

            var line = new List<object>() {rowIndex};
            line.AddRange(item.Data.Select(x => x.ToString()));

            // Rows are written from column A, starting at sheet row 3 for the first item (2 + 1),
            // below the two leading rows that reading skips; the range spans the number cell plus
            // one column per data value.
            string sheetRange =
                $"{sheetTitle}!{_googleSheetService.GetExcelColumnName(1)}{2 + rowIndex}:{_googleSheetService.GetExcelColumnName(1 + item.Data.Length)}{2 + rowIndex}";

            var valueRange = new ValueRange
            {
                MajorDimension = "ROWS",
                Range = sheetRange,
                Values = new List<IList<object>> {line}
            };

            valueRangeList.Add(valueRange);
        }

        // All rows go out in one batch request; USER_ENTERED makes Sheets parse the strings as if
        // they were typed into the cells.
        var requestBody = new BatchUpdateValuesRequest
        {
            Data = valueRangeList,
            ValueInputOption = "USER_ENTERED"
        };

        var request = _sheetsService.Spreadsheets.Values.BatchUpdate(requestBody, spreadsheetId);

        request.Execute();
    }


    /// <summary>
    /// Each importData entry pairs a JSON object of key fields with a JSON object of row values;
    /// importLocalizedData is not read here.
    /// </summary>
    public Dictionary<StorageKey, GridRowStorageItem> GridStorageFromJsonData(
        GridStorageItem gridStorageItem, Dictionary<JsonDocument, JsonDocument> importData,
        Dictionary<string, JsonDocument> importLocalizedData)
    {
        var gridValueType = gridStorageItem.ValueType;
        // читаем все значения из json
        var grsiInstance = (GridRowStorageItem)Activator.CreateInstance(gridValueType);
        if (grsiInstance == null)
        {
            throw new Exception($"Can't create instance for grsi {gridValueType.Name}.\r\n");
        }

        var propertyTypes = _storageItemMetadata.GetBaseDataTypes(gridStorageItem.ValueType);

        // Enums are read from their names, fields are included, and property names match without
        // regard to case.
        var jsonSerializerOptions = new JsonSerializerOptions();
        jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        jsonSerializerOptions.IncludeFields = true;
        jsonSerializerOptions.PropertyNameCaseInsensitive = true;

        var result = new Dictionary<StorageKey, GridRowStorageItem>(importData.Count);
        foreach (var keyAndRow in importData)
        {
            var keyElement = keyAndRow.Key.RootElement;
            var keyValues = JsonSerializer.Deserialize<Dictionary<string, object>>(keyElement);
            // The key values are joined with commas in their JSON order, giving the same form as
            // the sheet path builds.
            var keyString = string.Join(",", keyValues.Values);

            // парсим grid row data
            var rowData = new object[grsiInstance.Descriptions.Length];
            var rowElement = keyAndRow.Value.RootElement;
            for (var i = 0; i < grsiInstance.Descriptions.Length; i++)
            {
                var description = grsiInstance.Descriptions[i];
                // GetProperty matches the name exactly and throws when the row object lacks a
                // description.
                var value = rowElement.GetProperty(description);
                if (value.ValueKind != JsonValueKind.Null)
                {
                    // propertyTypes is indexed the same as Descriptions, so both lists must stay
                    // in the same order.
                    rowData[i] = GetObject(value, propertyTypes[i].GetSourceType, jsonSerializerOptions);
                }
            }

            // The whole row JSON text is passed as the error context.
            if (_storageInstanceHelper.TryInitGRSI(gridStorageItem, keyString, rowData, rowElement.ToString(),
                    out var grsi, out var key))
            {
                // The duplicate check looks up the key that GetInnerStorageKey derives from
                // keyString, while the add below uses the key returned by TryInitGRSI.
                if (result.ContainsKey((StorageKey)gridStorageItem.GetInnerStorageKey(keyString)))
                {
                    throw new Exception($"Primary key not unique, {gridValueType.Name}, for id {keyString}.\r\n");
                }

                result.Add((StorageKey)key, grsi);
            }
        }

        return result;
    }

    private object GetObject(JsonElement element, Type type, JsonSerializerOptions options = null)
    {
        if (type == typeof(bool))
        {
            // Booleans are stored as integers: 1 gives true, and 0, 2 or a null result give false.
            return ((int?)JsonSerializer.Deserialize(element, typeof(int), options) ?? 0) == 1;
        }

        return JsonSerializer.Deserialize(element, type, options);
    }
}
