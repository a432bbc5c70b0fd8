/*
 * Internal contract for updating application users' branch roles asynchronously, cancellable
 * through the given token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

internal interface IApplicationUserBranchRolesService
{
    Task UpdateApplicationUserBranchRolesAsync(CancellationToken cancellationToken);
}
