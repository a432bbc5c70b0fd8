/*
 * Extension on UserManager that turns a set of user GUIDs into a dictionary from user id string to
 * user name, using one untracked query.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Sellerix.Authorization.Web.DAL.Models.Core;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Sellerix.Storage.Web.Area.Areas.Storage.DAL;

internal static class AuthDBHelper
{
    public static Task<Dictionary<string, string>> GetUserNamesAsync(
        this UserManager<ApplicationUser> userManager, IEnumerable<System.Guid> userIds, CancellationToken cancellationToken)
    {
        // The user Id is compared as a string, so each Guid is formatted with its default
        // lowercase hyphenated form before the Contains filter.
        var userIdentities = userIds.Select(x => x.ToString());
        // Ids with no matching user are simply absent from the result, and an empty id list gives
        // an empty dictionary.
        return userManager.Users.AsNoTracking().Where(x => userIdentities.Contains(x.Id)).Select(x => new { x.Id, x.UserName })
            .ToDictionaryAsync(x => x.Id, x => x.UserName, cancellationToken);
    }
}
