namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class GroupedStorageVersionDetailsModel
{
    /// <summary>
    /// The grid's own item; null when only its rows change.
    /// </summary>
    public StoragePairChangeModel DetailsGSI { get; set; }

    public List<StoragePairChangeModel> Details { get; set; } = [];
}
