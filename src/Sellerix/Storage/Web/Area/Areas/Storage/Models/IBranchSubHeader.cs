/*
 * Exposes a branch's id together with its last version manager model.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public interface IBranchSubHeader
{
    int BranchId { get; }

    StorageVersionManagerModel LastVersionManager { get; }
}
