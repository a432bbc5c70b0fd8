/*
 * Finds the nearest older version of a storage pair's key among a given set of allowed versions.
 */
using System.Collections.Generic;
using System.Linq;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Extentions
{
    public static class StoragePairExt
    {
        public static StoragePair GetPreviousVersion(this IStoragePairRepository repository, StoragePair storagePair,
            HashSet<int> availableVersions)
        {
            // Example: a pair at version 5 with available versions {1, 3, 5, 7} gives the version
            // 3 pair; when nothing older is allowed, the result is the default value.
            return repository.Query(key: storagePair.Key)
                .Where(x => availableVersions.Contains(x.Version) && x.Version < storagePair.Version)
                .OrderByDescending(x => x.Version).FirstOrDefault();
        }
    }
}
