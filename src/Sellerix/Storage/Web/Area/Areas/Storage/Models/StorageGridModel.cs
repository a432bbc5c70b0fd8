namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class StorageGridModel : IBranchSubHeader
{
    public int BranchId { get; set; }
    public StorageVersionManagerModel LastVersionManager { get; set; }
    public byte GridKey { get; set; }
    public string GridName { get; set; }
    public StorageInfoModel[] ColumnInfo { get; set; }
    public string[] Columns { get; set; }

    /// <summary>
    /// Each row's inner key and its column values as shown.
    /// </summary>
    public List<(long Id, string[] Values)> Rows { get; set; }
}
