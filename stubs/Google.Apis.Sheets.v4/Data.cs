// Stands in for the Google.Apis.Sheets.v4 client, which is not served by the package registry:
// the data classes with only the members this build uses, named as Sheets v4 names them in JSON.
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4.Data;

/// <summary>
/// Unlike the library's data classes, which implement IDirectResponseSchema and carry an ETag
/// property, these classes have neither.
/// </summary>
public class Spreadsheet
{
    [JsonProperty("spreadsheetId")] public virtual string SpreadsheetId { get; set; }
    [JsonProperty("properties")] public virtual SpreadsheetProperties Properties { get; set; }
    [JsonProperty("sheets")] public virtual IList<Sheet> Sheets { get; set; }
}

public class SpreadsheetProperties
{
    [JsonProperty("title")] public virtual string Title { get; set; }
}

public class Sheet
{
    [JsonProperty("properties")] public virtual SheetProperties Properties { get; set; }
}

public class SheetProperties
{
    [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
    [JsonProperty("title")] public virtual string Title { get; set; }
}

public class ValueRange
{
    [JsonProperty("range")] public virtual string Range { get; set; }
    [JsonProperty("majorDimension")] public virtual string MajorDimension { get; set; }
    [JsonProperty("values")] public virtual IList<IList<object>> Values { get; set; }
}

public class BatchGetValuesResponse
{
    [JsonProperty("spreadsheetId")] public virtual string SpreadsheetId { get; set; }
    [JsonProperty("valueRanges")] public virtual IList<ValueRange> ValueRanges { get; set; }
}

public class BatchUpdateValuesRequest
{
    [JsonProperty("data")] public virtual IList<ValueRange> Data { get; set; }
    [JsonProperty("valueInputOption")] public virtual string ValueInputOption { get; set; }
}

public class BatchUpdateValuesResponse
{
    [JsonProperty("spreadsheetId")] public virtual string SpreadsheetId { get; set; }
    [JsonProperty("totalUpdatedRows")] public virtual int? TotalUpdatedRows { get; set; }
    [JsonProperty("totalUpdatedColumns")] public virtual int? TotalUpdatedColumns { get; set; }
    [JsonProperty("totalUpdatedCells")] public virtual int? TotalUpdatedCells { get; set; }
    [JsonProperty("totalUpdatedSheets")] public virtual int? TotalUpdatedSheets { get; set; }
}
