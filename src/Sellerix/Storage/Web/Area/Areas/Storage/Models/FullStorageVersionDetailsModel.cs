/*
 * Pairs one storage version's details with the models of what it modified.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class FullStorageVersionDetailsModel
{
    public StorageVersionDetailsModel Details { get; set; }
    public List<StoragePairChangeModel> ModifiedModels { get; set; }
}
