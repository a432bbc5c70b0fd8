/*
 * Keeps a Google Sheets localization spreadsheet in step with a storage spreadsheet. It finds or
 * creates the localization file, writes a config sheet whose B1 cell holds the storage
 * spreadsheet's URL, and adds one sheet per storage grid whose row type has
 * LocalizedDictionaryDataType columns. Each such sheet gets a header row, then one row per grid
 * item per localized column: the item key, the column description, a preview formula and the
 * current text for every language, read from storage items. Formulas on both sides use IMPORTRANGE
 * on config-sheet links, so the config sheet must exist before they are written. Layout changes go
 * through batch spreadsheet requests and values through batch value updates, with pauses in
 * between; protected ranges list the service account's id as their only user editor.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DataTypes;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Interfaces.Items;
using Sellerix.Storage.Interfaces.Items.Grids;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using System.Diagnostics.CodeAnalysis;
using Sellerix.Storage.Web.Area.Areas.Storage.Helpers;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;
using Microsoft.Extensions.Options;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

/// <summary>
/// Most Sheets calls here use synchronous Execute, even when reached from async methods. They block
/// the calling thread for the network calls and for the fixed delays between them.
/// </summary>
public class StorageLocalizationDocSheetServices
{
    private readonly IStorageItemMetadata _storageItemMetadata;
    /// <summary>
    /// Read through CurrentValue at each call, so document names follow the latest bound
    /// configuration.
    /// </summary>
    private readonly IOptionsMonitor<CustomStorageConfigs> _storageConfigs;
    private readonly IStorageInstanceWithContextHelper _storageInstanceWithContextHelper;
    private readonly IStorageHelper _storageHelper;
    private readonly IStorageKeyTypes _storageKeys;
    /// <summary>
    /// Used to locate files and spreadsheets by name, create spreadsheet files, read sheets and
    /// turn one-based column numbers into column letters.
    /// </summary>
    private readonly GoogleSheetService _googleSheetService;
    private readonly IStorageItemInstance _storageItemInstance;
    private readonly SheetsService _sheetsService;
    private readonly DriveService _driveService;
    /// <summary>
    /// Used only to reach the service-account credential whose id becomes the editor on protected
    /// ranges.
    /// </summary>
    private readonly BaseClientService.Initializer _initializer;

    public StorageLocalizationDocSheetServices(IOptionsMonitor<CustomStorageConfigs> storageConfigs,
        IStorageInstanceWithContextHelper storageInstanceWithContextHelper, 
        IStorageHelper storageHelper, 
        IStorageItemMetadata storageItemMetadata,
        IStorageKeyTypes storageKeys, GoogleSheetService googleSheetService, IStorageItemInstance storageItemInstance,
        SheetsService sheetsService, DriveService driveService, BaseClientService.Initializer initializer)
    {
        _storageItemMetadata = storageItemMetadata;
        _storageKeys = storageKeys;
        _googleSheetService = googleSheetService;
        _storageItemInstance = storageItemInstance;
        _sheetsService = sheetsService;
        _driveService = driveService;
        _initializer = initializer;
        _storageConfigs = storageConfigs;
        _storageInstanceWithContextHelper = storageInstanceWithContextHelper;
        _storageHelper = storageHelper;
    }

    /// <summary>
    /// создает или дополняет новыми данными таблицу для локализации колонок и параметов Storage документа
    /// </summary>
    /// <param name="storageDocName">имя документа Storage</param>
    /// <param name="localizationDocName">имя документа Localization</param>
    /// <param name="storageVersion"></param>
    /// <param name="cancellationToken"></param>
    /// <exception cref="Exception"></exception>
    public async Task ExportLocalizationAsync(string storageDocName, string localizationDocName, int storageVersion,
        CancellationToken cancellationToken)
    {
        // Lookup by name. A missing localization document is created next to the storage document,
        // which is why the storage file is then fetched with its parents field.
        var localizationSpreadsheetFile = await _googleSheetService.FindFileOrNullAsync(localizationDocName, cancellationToken);
        string localizationSpreadsheetFileId;
        string storageSpreadsheetFileId;
        if (localizationSpreadsheetFile is null)
        {
            var storageSpreadsheetFile = await _googleSheetService.FindFileWithFieldsAsync(storageDocName, "parents,id", cancellationToken);
            // If the storage document can't be found, nothing is created and the export stops with
            // this exception.
            if (storageSpreadsheetFile is null) throw new Exception("Can't find Storage Doc");
            storageSpreadsheetFileId = storageSpreadsheetFile.Id;
            // The new spreadsheet is placed in the same Drive parent folders as the storage
            // document.
            var newSpreadsheetFile = await _googleSheetService.CreateSpreadsheetFileAsync(localizationDocName, storageSpreadsheetFile.Parents, cancellationToken);
            localizationSpreadsheetFileId = newSpreadsheetFile.Id;
        }
        else
        {
            // When the localization file already exists, only the storage id is needed, so parents
            // aren't requested.
            var storageSpreadsheetFile = await _googleSheetService.FindFileAsync(storageDocName, cancellationToken);
            storageSpreadsheetFileId = storageSpreadsheetFile.Id;
            localizationSpreadsheetFileId = localizationSpreadsheetFile.Id;
        }
        
        var localizeStorageKeys = LocalizedSheetKeys();

        // This snapshot predates any sheets added later. CreateSheets uses it only for titles and
        // the id, and refetches the spreadsheet when it needs sheet ids.
        var localizedSpreadSheet = await _googleSheetService.GetSpreadsheetAsync(localizationSpreadsheetFileId, cancellationToken);
        
        // Runs before CreateSheets because the translate-properties formula that CreateSheets
        // writes reads the storage document link from the config sheet's B1 cell through
        // IMPORTRANGE.
        await CreateOrUpdateStorageConfigSheetAsync(localizedSpreadSheet, storageSpreadsheetFileId, cancellationToken);

        CreateSheets(localizationSpreadsheetFileId, localizeStorageKeys, storageVersion, localizedSpreadSheet);
    }

    /// <summary>
    /// Picks the storage keys whose grid row type has at least one LocalizedDictionaryDataType
    /// column and maps each to its key type string, which later serves as the sheet title. The row
    /// type is instantiated with Activator so its BaseDataTypes can be inspected, which needs a
    /// parameterless constructor.
    /// </summary>
    private Dictionary<byte , string> LocalizedSheetKeys()
    {
        var localizeStorageKeys = new Dictionary<byte, string>();
        foreach (var storageKey in _storageHelper.GetStorageKeys())
        {
            var gridRowStorageItem = (GridRowStorageItem)Activator.CreateInstance(_storageInstanceWithContextHelper.TryGetGridStorageItem(storageKey).ValueType)!;
            if (gridRowStorageItem is null) continue;
            
            if (gridRowStorageItem.BaseDataTypes.Any(x => x is LocalizedDictionaryDataType))
            {
                // Dictionary.Add throws if GetStorageKeys yields the same key twice.
                localizeStorageKeys.Add(storageKey, _storageKeys.GetStorageKeyTypeStr(storageKey));
            }
        }

        return localizeStorageKeys;
    }

    /// <summary>
    /// Checks a branch's localization document, named as the configured localization name plus a
    /// hyphen and the branch name. CreateSheets runs only when some localized grid has no sheet
    /// with its title yet.
    /// </summary>
    public void CheckSheets(string branchName, int storageVersion)
    {
        var localizationDocName = _storageConfigs.CurrentValue.LocalizationDocName + "-" + branchName;
        var localizationSpreadsheet = _googleSheetService.FindSpreadsheet(localizationDocName);
        var localizedSheetKeys = LocalizedSheetKeys();
        var localizationTitles = localizationSpreadsheet.Sheets.Select(x => x.Properties.Title);
        
        // Set difference of expected titles against existing ones. For example, expected {X, Y}
        // against existing {X, Config} leaves {Y}, so sheets get created.
        if (localizedSheetKeys.Values.Except(localizationTitles).ToList().Any())
        {
            // CreateSheets adds only the missing sheets, but rewrites data, formatting and
            // protection for every localized grid.
            CreateSheets(localizationSpreadsheet.SpreadsheetId, localizedSheetKeys, storageVersion, localizationSpreadsheet);
        }
    }

    /// <summary>
    /// Adds the missing sheets and writes the key, description and translation rows for every
    /// localized grid. It then sends one batch of hide, color and protection requests covering all
    /// those sheets.
    /// </summary>
    private void CreateSheets(string localizationSpreadsheetFileId, Dictionary<byte , string> localizeStorageKeys, int storageVersion, Spreadsheet localizeSpreadSheet)
    {
        var docHeaders = GetLocalizationDocHeaders();
        // Only titles the document lacks are added, each tall enough for its grid's rows: one per
        // item per localized column.
        var newSheetKeys = localizeStorageKeys.Where(x => localizeSpreadSheet.Sheets.All(s => s.Properties.Title != x.Value)).ToList();
        if (newSheetKeys.Any())
        {
            // All new sheets share one row count, the largest item count times localized-column
            // count among them. For example, grids of 10 items with 2 localized columns and 4
            // items with 3 give 20, so each sheet gets 22 rows.
            CreateNewLocalizeSheets(localizationSpreadsheetFileId, newSheetKeys.Select(x => x.Value), newSheetKeys.Max(x =>
            {
                var gridStorageItem = _storageInstanceWithContextHelper.TryGetGridStorageItem(x.Key);
                return gridStorageItem.BaseValues.Count() * _storageItemMetadata.GetBaseDataTypes(gridStorageItem.ValueType).Count(t => t is LocalizedDictionaryDataType);
            }), docHeaders);
            // Blocks for one second after the sheets are added and before values are written into
            // them.
            Task.Delay(1000).Wait();
        }

        var dataToAdd = new List<ValueRange>();
        foreach (var (storageContextInnerGridKey, sheetTitle) in localizeStorageKeys)
        {
            var storageContextGridStorageItem = _storageInstanceWithContextHelper.TryGetGridStorageItem(storageContextInnerGridKey);
            var storageContextInnerItems = storageContextGridStorageItem.BaseValues;
            // A grid with no items gets no rows and no entry in dataToAdd.
            if (!storageContextInnerItems.Any()) continue;
            
            var baseDataTypes = _storageItemMetadata.GetBaseDataTypes(storageContextGridStorageItem.ValueType);
            var descriptions = _storageItemMetadata.GetDescriptions(storageContextGridStorageItem.ValueType);
            var valuesToAdd = new List<IList<object>>();

            // Data starts on row 2, under the header row. row keeps counting across localized
            // columns, so with 3 items and localized columns 1 and 4, rows 2–4 belong to column 1
            // and rows 5–7 to column 4.
            var row = 2;
            
            for (byte columnIndex = 0; columnIndex < baseDataTypes.Count; columnIndex++)
            {
                if (baseDataTypes[columnIndex] is not LocalizedDictionaryDataType) continue;

                foreach (var (key, _) in storageContextInnerItems)
                {
                    // The column's index within the row type is passed as the property index used
                    // to look up each translation.
                    var localizedSheetData = AddLocalizeRowData(row, (StorageKey)key, storageVersion, descriptions[columnIndex], columnIndex);
                    valuesToAdd.Add(localizedSheetData);
                    row++;
                }
            }
            
            // Puts the translate-properties formula in the third cell of the first data row only;
            // byrow spills it down the column for all ids. This indexing needs at least one
            // localized column in the row type, otherwise valuesToAdd is empty and it throws.
            valuesToAdd[0][2] = GetTranslatePropertiesFormulaStr(sheetTitle, storageContextGridStorageItem.GridSK.GridPrimaryKeyLength);
            
            // Start row 2 matches the first data row used above.
            if (TryGetValueRange(sheetTitle, valuesToAdd, 2, out var localizedKeysValueRange))
            {
                dataToAdd.Add(localizedKeysValueRange);
            }
        }
        
        // One value write covers the rows of every grid.
        BatchUpdateData(localizationSpreadsheetFileId, dataToAdd);

        // These casts throw InvalidCastException unless the initializer holds a GoogleCredential
        // backed by a service account.
        var googleCredential = (GoogleCredential)_initializer.HttpClientInitializer;
        var serviceAccountCredential = (ServiceAccountCredential)googleCredential.UnderlyingCredential;

        var requests = new List<Google.Apis.Sheets.v4.Data.Request>();
        foreach (var sheetTitle in localizeStorageKeys.Values)
        {
            // Refetched because the snapshot passed in lacks sheets added above. The title is
            // resolved to the numeric sheet id that every formatting request needs.
            var tempLocalizationDocument = _googleSheetService.GetSpreadsheet(localizeSpreadSheet.SpreadsheetId);
            int? currentSheetId = _googleSheetService.GetSheet(tempLocalizationDocument, sheetTitle).Properties.SheetId;

            // Hides zero-based column 4, the fifth column, which holds the preview formula written
            // by AddLocalizeRowData.
            requests.Add(AddHideToColumn(currentSheetId, 4));
            
            // Bounds are one-based and shifted by SetBackgroundColorForRow, so rows 1 to 2 become
            // row index 0 to 1: the header row.
            requests.Add(SetFillColorForHeaderRow(currentSheetId, startRow: 1, endRow: 2, startColumn: 1, endColumn: docHeaders.Count));

            // With no end row, the fill runs from the second row to the last row of the sheet.
            requests.Add(SetFillColorForProtectedRow(currentSheetId, startRow: 2, startColumn: 1, endColumn: docHeaders.Count));
            
            // Header row, index 0 to 1, across the header columns, editable only by the service
            // account.
            requests.Add(AddLocalizedProtectedRange("_HeaderProtectionRange", currentSheetId, sheetTitle, startRow: 0, endRow: 1, startColumn: 0, endColumn: docHeaders.Count, editUsers: new List<string>{serviceAccountCredential.Id}));
            
            // Open start column and open end row, so this covers column indices 0 to 3 from the
            // second row down. Keys, descriptions and the translate-properties formula stay
            // editable only by the service account.
            requests.Add(AddLocalizedProtectedRange("_LocalizedKeysProtectionRange", currentSheetId, sheetTitle, startRow: 1, endColumn: 3, editUsers: new List<string>{serviceAccountCredential.Id}));
            requests.Add(AddLocalizedProtectedRange("_LocalizedKeysProtectionRange", currentSheetId, sheetTitle, startRow: 1, startColumn: 4, endColumn: 4, editUsers: new List<string>{serviceAccountCredential.Id}));
        }

        var spreadSheetRequest = new BatchUpdateSpreadsheetRequest { Requests = requests };
        _sheetsService.Spreadsheets.BatchUpdate(spreadSheetRequest, localizeSpreadSheet.SpreadsheetId)
            .Execute();
        // Blocks for one second after the formatting batch.
        Task.Delay(1000).Wait();
    }

    /// <summary>
    /// Adds one sheet per title, as wide as the header list and 2 + innerKeysCount rows tall, then
    /// writes the header list into each.
    /// </summary>
    private void CreateNewLocalizeSheets(string spreadsheetId, IEnumerable<string> sheetTitles, int innerKeysCount, IList<object> descriptions)
    {
        var endColumnLength = descriptions.Count;
        var requests = new List<Google.Apis.Sheets.v4.Data.Request>();
        var valueRangeList = new List<ValueRange>();
        // Letter of the last header column, used as the right edge of each header range.
        var columnName = _googleSheetService.GetExcelColumnName(endColumnLength);
        foreach (var sheetTitle in sheetTitles)
        {
            var request = new Google.Apis.Sheets.v4.Data.Request
            {
                AddSheet = new AddSheetRequest
                {
                    Properties = new SheetProperties
                    {
                        Title = sheetTitle,
                        GridProperties = new GridProperties
                        {
                            ColumnCount = endColumnLength,
                            RowCount = 2 + innerKeysCount
                        }
                    }
                }
            };
            requests.Add(request);

            var range = $"{sheetTitle}!A2:{columnName}1";
            valueRangeList.Add(new ValueRange
            {
                MajorDimension = "ROWS",
                Range = range,
                Values = new List<IList<object>> {descriptions}
            });
        }

        var spreadSheetRequest = new BatchUpdateSpreadsheetRequest { Requests = requests };
        _sheetsService.Spreadsheets.BatchUpdate(spreadSheetRequest, spreadsheetId)
            .Execute();
        // Blocks for two seconds between adding the sheets and writing their headers, since the
        // value ranges address the new sheets by title.
        Task.Delay(2000).Wait();
        var batchUpdateValuesRequest = new BatchUpdateValuesRequest
        {
            Data = valueRangeList,
            ValueInputOption = "USER_ENTERED"
        };

        _sheetsService.Spreadsheets.Values.BatchUpdate(batchUpdateValuesRequest, spreadsheetId)
            .Execute();
    }

    /// <summary>
    /// Builds a ROWS range from column 1 at startIndex, as wide as the first row. For example, 3
    /// rows of 8 cells from row 2 span column 1 row 2 to column 8 row 5, one row past the data.
    /// Returns false for null or empty data.
    /// </summary>
    private bool TryGetValueRange(string sheetTitle, List<IList<object>>? dataToAdd, int startIndex, [NotNullWhen(true)] out ValueRange? valueRange)
    {
        if (dataToAdd == null || !dataToAdd.Any())
        {
            valueRange = null;
            return false;
        }

        var endColumnLength = dataToAdd.First().Count;
        var range = $"{sheetTitle}!{_googleSheetService.GetExcelColumnName(1)}{startIndex}:{_googleSheetService.GetExcelColumnName(endColumnLength)}{dataToAdd.Count + startIndex}";

        valueRange = new ValueRange
        {
            MajorDimension = "ROWS",
            Range = range,
            Values = dataToAdd
        };
        return true;
    }

    /// <summary>
    /// Writes all ranges in one call. With USER_ENTERED, strings starting with = are stored as
    /// formulas.
    /// </summary>
    private void BatchUpdateData(string spreadsheetId, IList<ValueRange> valueRanges)
    {
        var batchUpdateValuesRequest = new BatchUpdateValuesRequest
        {
            Data = valueRanges,
            ValueInputOption = "USER_ENTERED"
        };
        _sheetsService.Spreadsheets.Values.BatchUpdate(batchUpdateValuesRequest, spreadsheetId).Execute();
    }
        
    /// <summary>
    /// Builds an AddProtectedRange request. A null bound leaves that side of the grid range open,
    /// and the description joins the sheet title and the range name with an underscore.
    /// </summary>
    private Google.Apis.Sheets.v4.Data.Request AddLocalizedProtectedRange(string protectedRangeName, int? sheetId, string sheetTitle, int? startRow = null, int? endRow = null, int? startColumn = null, int? endColumn = null, List<string>? editUsers = null, List<string>? editGroups = null)
    {
        return new Google.Apis.Sheets.v4.Data.Request
        {
            AddProtectedRange = new AddProtectedRangeRequest
            {
                ProtectedRange = new ProtectedRange
                {
                    Range = new GridRange
                    {
                        SheetId = sheetId,
                        StartRowIndex = startRow,
                        EndRowIndex = endRow,
                        StartColumnIndex = startColumn,
                        EndColumnIndex = endColumn
                    },
                    Description = sheetTitle + "_" + protectedRangeName,
                    Editors = new Editors
                    {
                        Users = editUsers,
                        Groups = editGroups
                    }
                }
            }
        };
    }

    /// <summary>
    /// Writes lookup formulas into the localized columns of a sheet in the spreadsheet found by
    /// name. In that sheet, row 2 holds headers, the first GridPrimaryKeyLength columns hold key
    /// parts, and item rows start at row 3.
    /// </summary>
    public void CheckSheetLocalizeFormula(string name, IGridStorageItem gridStorageItem)
    {
        var sheetTitle = _googleSheetService.FindSpreadsheet(name, out var spreadsheet);
        // Returns quietly when the sheet isn't there.
        if (_googleSheetService.GetSheet(spreadsheet, sheetTitle) is null) return;
        
        var sheetValues = _sheetsService.Spreadsheets.Values
            .Get(spreadsheet.SpreadsheetId, sheetTitle ?? "").Execute();
        // At least two rows are needed, since the header row is the second one.
        if (sheetValues.Values.Count < 2) throw new Exception("Empty document");
        
        var gridPrimaryKeyLength = gridStorageItem.GridSK.GridPrimaryKeyLength;
        // Expected headers are the row type's descriptions, lower-cased and stripped of spaces,
        // tabs and line breaks at both ends. The sheet headers are normalized the same way so the
        // two can be compared.
        var localizationHeaders = ((GridRowStorageItem)Activator.CreateInstance(gridStorageItem.ValueType)!).Descriptions
            .Select(x => x.ToLowerInvariant().Trim(' ', '\n', '\r', '\t')).ToArray();
        var headers = sheetValues.Values[1];
        // Key columns are dropped, so index 0 here is the first non-key column.
        var headerValues = new string[headers.Count - gridPrimaryKeyLength];
        for (byte i = gridPrimaryKeyLength; i < headers.Count; i++)
        {
            headerValues[i - gridPrimaryKeyLength] = headers[i].ToString()?.ToLowerInvariant().Trim(' ', '\n', '\r', '\t')!;
        }

        // positions[i] is the non-key offset where description i was found. For example, with 2
        // key columns and the header in the sheet's fifth column, the offset is 2.
        var positions = new int[localizationHeaders.Length];
        for (var columnIndex = 0; columnIndex < positions.Length; ++columnIndex)
        {
            var header = localizationHeaders[columnIndex];
            var position = Array.FindIndex(headerValues, s => string.Equals(s, header, StringComparison.InvariantCultureIgnoreCase));
            if (position < 0)
            {
                // A description missing from the header row stops the method before anything is
                // written.
                throw new Exception($"Can't find header index: by '{header}'. Please set right header");
            }

            positions[columnIndex] = position;
        }
        
        if (gridStorageItem.Count > 0)
        {
            var baseDataTypes = _storageItemMetadata.GetBaseDataTypes(gridStorageItem.ValueType);
            // A grid with no localized column needs no formulas.
            if (!baseDataTypes.Any(x => x is LocalizedDictionaryDataType)) return;
            
            var dataToAdd = new List<ValueRange>();
            // One formula per sheet row below the top two rows, counted from what the sheet holds
            // rather than from the grid's item count.
            var gridRowStorageItemsCount = sheetValues.Values.Count - 2;
            for (byte columnIndex = 0; columnIndex < baseDataTypes.Count; columnIndex++)
            {
                if (baseDataTypes[columnIndex] is not LocalizedDictionaryDataType) continue;
                
                // positions is indexed by the same column index as baseDataTypes.
                dataToAdd.Add(AddLocalizedFormula(positions[columnIndex], sheetTitle, gridStorageItem.GridSK.GridPrimaryKeyLength, gridRowStorageItemsCount));
            }

            if (dataToAdd.Any())
            {
                var batchUpdateValuesRequest = new BatchUpdateValuesRequest
                {
                    ValueInputOption = "USER_ENTERED", Data = dataToAdd
                };
                _sheetsService.Spreadsheets.Values.BatchUpdate(batchUpdateValuesRequest, spreadsheet.SpreadsheetId).Execute();
            }
        }
    }

    /// <summary>
    /// For one localized column, builds two ranges: lookup formulas in that column from row 3, and
    /// localization rows from localizedStartRow, one each per inner key. Sending them is left to
    /// the caller.
    /// </summary>
    public (ValueRange formulaValues, ValueRange dataValues) AddLocalizationRow(string sheetTitle, int columnIndex, GridStorageItem gridStorageItem, string description, int localizedStartRow)
    {
        var formulaRow = 3;
        var dataRow = localizedStartRow;
        var gridPrimaryKeyLength = gridStorageItem.GridSK.GridPrimaryKeyLength;
        // Key columns come first and the number is one-based. For example, columnIndex 1 with 2
        // key columns gives column 4.
        var excelColumnName = _googleSheetService.GetExcelColumnName(columnIndex + gridPrimaryKeyLength + 1);
        
        var formulas = new List<IList<object>>();
        var values = new List<IList<object>>();
        foreach (var innerStorageKey in gridStorageItem.BaseInnerKeys)
        {
            formulas.Add(GetLocalizedFormula(gridPrimaryKeyLength, formulaRow, excelColumnName, sheetTitle));
            formulaRow ++;

            values.Add(AddLocalizeRowData(dataRow, (StorageKey)innerStorageKey, gridStorageItem.Version, description, (byte)columnIndex));
            dataRow++;
        }

        var formulaValueRange = new ValueRange
        {
            MajorDimension = "ROWS",
            Range = $"{sheetTitle}!{excelColumnName}3:{excelColumnName}{gridStorageItem.Count + 3}",
            Values = formulas
        };
        // Zero when the grid has no inner keys.
        var columnCount = values.FirstOrDefault()?.Count ?? 0;
        var dataValueRange = new ValueRange
        {
            MajorDimension = "ROWS",
            Range = $"{sheetTitle}!{_googleSheetService.GetExcelColumnName(1)}{localizedStartRow}:{_googleSheetService.GetExcelColumnName(columnCount)}{values.Count + localizedStartRow}",
            Values = values
        };
        
        return (formulaValueRange, dataValueRange);
    }

    /// <summary>
    /// Sets hiddenByUser on one column; the field mask limits the update to that one property.
    /// </summary>
    private Google.Apis.Sheets.v4.Data.Request AddHideToColumn(int? sheetId, int columnToHideIndex)
    {
        return new Google.Apis.Sheets.v4.Data.Request
        {
            UpdateDimensionProperties = new UpdateDimensionPropertiesRequest
            {
                Range = new DimensionRange
                {
                    SheetId = sheetId,
                    Dimension = "COLUMNS",
                    StartIndex = columnToHideIndex,
                    EndIndex = columnToHideIndex + 1
                },
                Properties = new DimensionProperties
                {
                    HiddenByUser = true
                },
                Fields = "hiddenByUser"
            }
        };
    }

    private Google.Apis.Sheets.v4.Data.Request SetFillColorForHeaderRow(int? sheetId, int? startRow = null, int? endRow = null, int? startColumn = null, int? endColumn = null)
    {
        var color = new Google.Apis.Sheets.v4.Data.Color
        {
            Red = 0.58f,
            Green = 0.8f,
            Blue = 0.92f,
            Alpha = 1.0f
        };

        return SetBackgroundColorForRow(sheetId, color, startRow, endRow, startColumn, endColumn);
    }

    private Google.Apis.Sheets.v4.Data.Request SetFillColorForProtectedRow(int? sheetId, int? startRow = null, int? endRow = null, int? startColumn = null, int? endColumn = null)
    {
        var color = new Google.Apis.Sheets.v4.Data.Color
        {
            Red = 0.83f,
            Green = 0.83f,
            Blue = 0.83f,
            Alpha = 1.0f
        };

        return SetBackgroundColorForRow(sheetId, color, startRow, endRow, startColumn, endColumn);
    }

    /// <summary>
    /// Takes one-based bounds with an exclusive end and subtracts one from each. A null bound stays
    /// null through the lifted subtraction, leaving that side open. The field mask changes only the
    /// background color.
    /// </summary>
    private Google.Apis.Sheets.v4.Data.Request SetBackgroundColorForRow(int? sheetId, Google.Apis.Sheets.v4.Data.Color color,
        int? startRow = null, int? endRow = null, int? startColumn = null, int? endColumn = null)
    {
        return new Google.Apis.Sheets.v4.Data.Request
        {
            RepeatCell = new RepeatCellRequest
            {
                Range = new GridRange
                {
                    SheetId = sheetId,
                    StartRowIndex = startRow - 1,
                    EndRowIndex = endRow - 1,
                    StartColumnIndex = startColumn - 1,
                    EndColumnIndex = endColumn - 1
                },
                Cell = new CellData
                {
                    UserEnteredFormat = new CellFormat
                    {
                        BackgroundColor = color
                    }
                },
                Fields = "UserEnteredFormat(BackgroundColor)"
            }
        };
    }

    /// <summary>
    /// The column number counts past the key columns; for example, position 0 with 2 key columns
    /// gives column 3. One formula is produced per item row, starting at row 3.
    /// </summary>
    private ValueRange AddLocalizedFormula(int columnIndex, string sheetTitle, int innerGridPrimaryKeyLength, int gridRowStorageItemsCount, int? row = 3)
    {
        var excelColumnName = _googleSheetService.GetExcelColumnName(columnIndex + innerGridPrimaryKeyLength + 1);

        var formulas = new List<IList<object>>();
        for (var i = 0; i < gridRowStorageItemsCount; i++)
        {
            formulas.Add(GetLocalizedFormula(innerGridPrimaryKeyLength, row.Value, excelColumnName, sheetTitle));
            row++;
        }
        return new ValueRange
        {
            MajorDimension = "ROWS",
            Range = $"{sheetTitle}!{excelColumnName}3:{excelColumnName}{gridRowStorageItemsCount + 3}",
            Values = formulas
        };
    }

    /// <summary>
    /// Builds a VLOOKUP whose key joins the row's key cells and the column's row-2 header with
    /// commas. For example, 2 key columns and row 5 give the cells of columns 1 and 2 in row 5,
    /// then the header cell. It searches the imported A3:C range of the same-titled sheet in the
    /// document linked from the localization config sheet's B1, and returns that range's third
    /// column.
    /// </summary>
    private IList<object> GetLocalizedFormula(int innerGridPrimaryKeyLength, int row, string excelColumnName, string sheetTitle)
    {
        var values = "";
        for (var i = 1; i <= innerGridPrimaryKeyLength; i++)
        {
            values += $"{_googleSheetService.GetExcelColumnName(i)}{row},\",\",";
        }

        return new List<object>
        {
            $"=VLOOKUP(Concatenate({values}{excelColumnName}$2), IMPORTRANGE({StorageSheetsHelper.LocalizationConfigSheetName}!$B$1,\"{sheetTitle}!A3:C\"),3, FALSE)"
        };
    }

    /// <summary>
    /// Row layout follows GetLocalizationDocHeaders. It holds the inner key's view string (empty if
    /// that renders to null), the description, two empty cells and the preview formula. Then comes
    /// one translation per language in ConfigHelper.Languages order, with "-" for missing or empty
    /// text.
    /// </summary>
    private IList<object> AddLocalizeRowData(int row, StorageKey storageKey, int storageVersion, string description, byte propertyIndex)
    {
        object innerKey = storageKey.GetInnerKey;
        var innerKeyValue = DataTypeExt.ToViewString(innerKey, innerKey.GetType()) ?? "";
        // Joins the header and this row's value for columns F, G and H, the first three language
        // columns, one per line.
        var previewFormula = $"=CONCATENATE(F$1;\":\";F{row};CHAR(10);G$1;\":\";G{row};CHAR(10);H$1;\":\";H{row})";
        
        var metaAndTranslationRow = new List<object>
        {
            innerKeyValue,
            description,
            null,
            null, 
            previewFormula
        };
        
        foreach (var language in ConfigHelper.Languages)
        {
            var localizedSk = LocalizedSK.Create(storageKey, language, propertyIndex);
            // Reads the translation for this key, language and property index at the given storage
            // version.
            var localizedSi = _storageItemInstance.Get<LocalizedSI>(localizedSk, storageVersion);
                        
            metaAndTranslationRow.Add(string.IsNullOrEmpty(localizedSi.Text) ? "-" : localizedSi.Text);
        }

        return metaAndTranslationRow;
    }
    
    /// <summary>
    /// Builds the spilled formula for the translate-properties column. MATCH finds this sheet's C1
    /// header in row 2 of the same-titled sheet of the storage document linked from the storage
    /// config sheet's B1. ADDRESS with SUBSTITUTE turns the match into a column letter, and byrow
    /// filters that column for each id in A2:A. Gives empty text when the header isn't found.
    /// </summary>
    public string GetTranslatePropertiesFormulaStr(string sheetName, int lastIdColumnNumber)
    {
        var translatePropertiesColumn = _googleSheetService.GetExcelColumnName(3);
        var storageConfigSheetName = $"{StorageSheetsHelper.StorageConfigSheetName}!B1";
        var storageHeaders = $"IMPORTRANGE({storageConfigSheetName},\"{sheetName}!A2:2\")";
        var match = $"MATCH({translatePropertiesColumn}1, {storageHeaders}, 0)";
        var columnLetter = "SUBSTITUTE(ADDRESS(1, " + match + ", 4), 1, \"\")";
        
        // With a single key column, ids are compared directly with the storage sheet's column A.
        if (lastIdColumnNumber == 1)
        {
            return $"=IF(ISNA({match}), \"\", byrow(A2:A, lambda(r, Filter(IMPORTRANGE({storageConfigSheetName},\"{sheetName}!\"&{columnLetter} &\"2:\"&{columnLetter}), IMPORTRANGE({storageConfigSheetName},\"{sheetName}!A2:A\")=r))))";
        }
        
        // With several key columns, each storage row's key cells, from column A up to this column,
        // are joined with commas before comparing. This matches the comma-joined keys the lookup
        // formulas build.
        var lastExcelColumn = _googleSheetService.GetExcelColumnName(lastIdColumnNumber);
        return
            $"=IF(ISNA({match}), \"\", byrow(A2:A, lambda(r, Filter(IMPORTRANGE({storageConfigSheetName},\"{sheetName}!\"&{columnLetter} &\"2:\"&{columnLetter}), BYROW(IMPORTRANGE({storageConfigSheetName},\"{sheetName}!A2:{lastExcelColumn}\"),lambda(x, JOIN(\",\",x)))=r))))";
    }

    /// <summary>
    /// Five fixed headers come first, then one per language. The count sets the sheet width and the
    /// colored and protected spans.
    /// </summary>
    private List<object> GetLocalizationDocHeaders()
    {
        var docHeaders = new List<object>
        {
            StorageSheetsHelper.GridRowIdHeader,
            StorageSheetsHelper.LocalizedColumnNameHeader,
            StorageSheetsHelper.TranslatePropertiesHeader,
            StorageSheetsHelper.CommentsHeader,
            StorageSheetsHelper.LocalizationHeader
        };
        docHeaders.AddRange(ConfigHelper.Languages);
        return docHeaders;
    }

    /// <summary>
    /// Points the branch's localization document at the branch's storage document. Returns without
    /// changes when either configured name is empty or either file isn't found.
    /// </summary>
    public async Task SetStorageDocLinkInLocalization(string branchName, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(_storageConfigs.CurrentValue.StorageDocName)) return;
        if (string.IsNullOrEmpty(_storageConfigs.CurrentValue.LocalizationDocName)) return;
        
        var storageDocName = _storageConfigs.CurrentValue.StorageDocName + "-" + branchName;
        var localizationDocName = _storageConfigs.CurrentValue.LocalizationDocName + "-" + branchName;
        
        var files = new List<Google.Apis.Drive.v3.Data.File>();
        // Lists files with no query and follows NextPageToken until it is null, so every page of
        // visible files is scanned.
        var listRequest = _driveService.Files.List();
        do
        {
            var fileList = await listRequest.ExecuteAsync(cancellationToken);
            files.AddRange(fileList.Files);
            listRequest.PageToken = fileList.NextPageToken;
        } while (listRequest.PageToken != null);

        // Exact, case-sensitive name match; when names repeat, the first listed file wins.
        var localizationSpreadsheet = files.FirstOrDefault(x => x.Name.Equals(localizationDocName));
        var storageSpreadsheet = files.FirstOrDefault(x => x.Name.Equals(storageDocName));
        if(localizationSpreadsheet is null || storageSpreadsheet is null) return;
        
        _googleSheetService.FindSpreadsheet(localizationDocName, out var localizationDoc);
        await CreateOrUpdateStorageConfigSheetAsync(localizationDoc, storageSpreadsheet.Id, cancellationToken);
    }

    /// <summary>
    /// Creates the config sheet with the link when it is absent; otherwise rewrites only its B1
    /// cell.
    /// </summary>
    private async Task CreateOrUpdateStorageConfigSheetAsync(Spreadsheet spreadsheet, string storageDocId, CancellationToken cancellationToken)
    {
        //Создаем ссылку на Storage таблицу в локализации
        var storageSpreadsheetLink = "https://docs.google.com/spreadsheets/d/" + storageDocId;
        if (spreadsheet.Sheets.All(x => x.Properties.Title != StorageSheetsHelper.StorageConfigSheetName))
        {
            await CreateStorageConfigSheetAsync(spreadsheet, storageSpreadsheetLink, cancellationToken);
        }
        else
        {
            var batchUpdateValuesRequest = new BatchUpdateValuesRequest()
            {
                Data = new List<ValueRange>()
                {
                    new ValueRange()
                    {
                        MajorDimension = "ROWS",
                        Range = $"{StorageSheetsHelper.StorageConfigSheetName}!B1:B1",
                        Values = new List<IList<object>> {new List<object> {storageSpreadsheetLink}}
                    }
                },
                ValueInputOption = "USER_ENTERED"
            };
            await _sheetsService.Spreadsheets.Values.BatchUpdate(batchUpdateValuesRequest, spreadsheet.SpreadsheetId).ExecuteAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Adds a one-row, two-column sheet, waits one second, then writes a label in A1 and the link
    /// in B1. Cancelling during the wait leaves the new sheet without values.
    /// </summary>
    private async Task CreateStorageConfigSheetAsync(Spreadsheet spreadSheet, string storageSpreadsheetLink,
        CancellationToken cancellationToken)
    {
        //Создаем таблицу с ссылкой, отправляем
        var range = $"{StorageSheetsHelper.StorageConfigSheetName}!A1:B1";
        var request = new Request
        {
            AddSheet = new AddSheetRequest
            {
                Properties = new SheetProperties
                {
                    Title = StorageSheetsHelper.StorageConfigSheetName,
                    GridProperties = new GridProperties
                    {
                        ColumnCount = 2,
                        RowCount = 1
                    }
                }
            }
        };
        var spreadSheetRequest = new BatchUpdateSpreadsheetRequest { Requests = new List<Request> { request } };
        await _sheetsService.Spreadsheets.BatchUpdate(spreadSheetRequest, spreadSheet.SpreadsheetId)
            .ExecuteAsync(cancellationToken);

        await Task.Delay(1000, cancellationToken);

        await _sheetsService.Spreadsheets.Values.BatchUpdate(new BatchUpdateValuesRequest()
        {
            Data = new List<ValueRange>
            {
                new ValueRange()
                {
                    MajorDimension = "ROWS",
                    Range = range,
                    Values = new List<IList<object>> {new List<object> {"StorageConfigLink", storageSpreadsheetLink}}
                }
            }, 
            ValueInputOption = "USER_ENTERED"
        }, spreadSheet.SpreadsheetId).ExecuteAsync(cancellationToken);
    }
}
