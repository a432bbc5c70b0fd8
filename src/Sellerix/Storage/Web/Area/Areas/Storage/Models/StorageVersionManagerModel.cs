namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

/// <summary>
/// One version of a branch: who saved it, when and why.
/// </summary>
public class StorageVersionManagerModel
{
    public int BranchId { get; set; }
    public int Version { get; set; }
    public string UserName { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string Reason { get; set; }
}
