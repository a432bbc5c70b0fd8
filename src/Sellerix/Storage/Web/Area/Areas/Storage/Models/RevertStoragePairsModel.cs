namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class RevertStoragePairsModel
{
    /// <summary>
    /// The items a revert puts back, by grid key.
    /// </summary>
    public Dictionary<byte, GroupedStorageVersionDetailsModel> ModifiedModels { get; set; }
}
