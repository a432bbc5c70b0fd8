using Sellerix.Storage.DAL.Repository.DTO;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class StorageVersionDetailsModel : StorageVersionManagerModel
{
    public BranchNameDTO Branch { get; set; }

    /// <summary>
    /// The version this one was made from.
    /// </summary>
    public int? OldVersion { get; set; }
}
