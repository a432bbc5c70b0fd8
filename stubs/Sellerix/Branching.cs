// Stand-in for the maker's Sellerix.Storage.Branching library and the storage's reading side (not
// to be had): the current branch, grid names, per-branch user roles, and items read from the
// database as they stood at a version, with the cache that ClearCache drops.
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sellerix.Storage;
using Sellerix.Storage.Branching.Implementation;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Interfaces.Items;
using Sellerix.Storage.Interfaces.Items.Grids;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Branching.Interfaces
{
    public interface IStorageContext
    {
        /// <summary>
        /// The branch the storage screens work on.
        /// </summary>
        int BranchId { get; set; }

        /// <summary>
        /// The current branch's newest version.
        /// </summary>
        int BranchVersion { get; }
    }

    public interface IStorageKeyTypes
    {
        string GetStorageKeyTypeStr(byte key);
    }

    public interface IStorageBranchRepositoryService
    {
        /// <summary>
        /// Brings the application's users into every live branch's role list.
        /// </summary>
        Task UpdateApplicationUserBranchRolesAsync(IEnumerable<(string Id, string UserName)> users,
            CancellationToken cancellationToken);

        Task<List<BranchUserRole>> GetBranchUserRolesAsync(int branchId, CancellationToken cancellationToken);

        Task SetBranchUserRolesAsync(int branchId, string userId, string roles, CancellationToken cancellationToken);
    }
}

namespace Sellerix.Storage.Branching.Implementation
{
    public class StorageHelper(IReadOnlyDictionary<byte, Type> gsiDict) : IStorageHelper
    {
        public IReadOnlyDictionary<byte, Type> GsiDict { get; } = gsiDict;
    }

    /// <summary>
    /// A grid's name is its type's name.
    /// </summary>
    public class StorageKeyTypes(IStorageHelper storageHelper) : IStorageKeyTypes
    {
        public string GetStorageKeyTypeStr(byte key) =>
            storageHelper.GsiDict.TryGetValue(key, out var type) ? type.Name : key.ToString();
    }

    public class StorageContext(IDbContextFactory<StorageDbContext> dbFactory) : IStorageContext
    {
        public int BranchId { get; set; }

        public int BranchVersion
        {
            get
            {
                using var db = dbFactory.CreateDbContext();
                return db.Branches.Where(x => x.Id == BranchId).Select(x => x.Version).FirstOrDefault();
            }
        }
    }

    public class StorageBranchRepositoryService(StorageDbContext db) : IStorageBranchRepositoryService
    {
        public async Task UpdateApplicationUserBranchRolesAsync(IEnumerable<(string Id, string UserName)> users,
            CancellationToken cancellationToken)
        {
            var userList = users.ToList();
            var branchIds = await db.Branches.Where(x => x.DeletedTimestamp == null).Select(x => x.Id).ToListAsync(cancellationToken);
            var roles = await db.BranchUserRoles.ToListAsync(cancellationToken);
            db.BranchUserRoles.RemoveRange(roles.Where(r => userList.All(u => u.Id != r.UserId)));
            foreach (var branchId in branchIds)
            foreach (var (id, userName) in userList)
            {
                var role = roles.FirstOrDefault(r => r.BranchId == branchId && r.UserId == id);
                if (role == null)
                {
                    db.BranchUserRoles.Add(new BranchUserRole { BranchId = branchId, UserId = id, UserName = userName, Roles = "" });
                }
                else
                {
                    role.UserName = userName;
                }
            }
            await db.SaveChangesAsync(cancellationToken);
        }

        public Task<List<BranchUserRole>> GetBranchUserRolesAsync(int branchId, CancellationToken cancellationToken) =>
            db.BranchUserRoles.AsNoTracking().Where(x => x.BranchId == branchId).OrderBy(x => x.UserName).ToListAsync(cancellationToken);

        public async Task SetBranchUserRolesAsync(int branchId, string userId, string roles, CancellationToken cancellationToken)
        {
            var role = await db.BranchUserRoles.SingleAsync(x => x.BranchId == branchId && x.UserId == userId, cancellationToken);
            role.Roles = roles;
            await db.SaveChangesAsync(cancellationToken);
        }
    }
}

namespace Sellerix.Storage
{
    /// <summary>
    /// Reads items from the stored pairs: an item at a version is its newest pair among the versions
    /// that version sees. Read grids are cached by type and version until ClearCache.
    /// </summary>
    public class StorageItemInstance(IServiceScopeFactory scopeFactory, ILogger<StorageItemInstance> logger) : IStorageItemInstance
    {
        private readonly ConcurrentDictionary<(Type, int), IGridStorageItem> _grids = new();
        private readonly ConcurrentDictionary<int, HashSet<int>> _versions = new();

        public IGridStorageItem GetGrid(Type gridType, int branchVersion, int? storageItemVersion = null)
        {
            var version = Math.Min(branchVersion, storageItemVersion ?? branchVersion);
            return _grids.GetOrAdd((gridType, version), _ =>
            {
                var grid = (GridStorageItem)Activator.CreateInstance(gridType)!;
                var pair = FindPair(grid.GridSK.Key, version);
                grid.Init(grid.GridSK, pair?.Bytes, version, this, logger);
                return grid;
            });
        }

        public IStorageItem Get(IStorageKey key, Type itemType, int branchVersion, int storageItemVersion)
        {
            var pair = FindPair(key.Key, Math.Min(branchVersion, storageItemVersion));
            if (pair?.Bytes is not { Length: > 0 })
            {
                return null;
            }
            var item = (BaseStorageItem)Activator.CreateInstance(itemType)!;
            item.Init(key, pair.Bytes, pair.Version);
            return item;
        }

        public void ClearCache()
        {
            _grids.Clear();
            _versions.Clear();
        }

        private StoragePair FindPair(long key, int version)
        {
            using var scope = scopeFactory.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<IStoragePairRepository>();
            var versions = _versions.GetOrAdd(version,
                v => repository.GetAvailableVersionsAsync(v, CancellationToken.None).GetAwaiter().GetResult());
            return repository.Query(key: key).Where(x => versions.Contains(x.Version))
                .OrderByDescending(x => x.Version).FirstOrDefault();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SellerixStorageServiceCollectionExtensions
    {
        /// <summary>
        /// The storage on a Sqlite database, holding the given grids.
        /// </summary>
        public static IServiceCollection AddSellerixStorage(this IServiceCollection services, string connectionString,
            IReadOnlyDictionary<byte, Type> grids)
        {
            services.AddDbContextFactory<StorageDbContext>(o => o.UseSqlite(connectionString));
            services.AddSingleton<IStorageHelper>(new StorageHelper(grids));
            services.AddSingleton<IStorageKeyTypes, StorageKeyTypes>();
            services.AddSingleton<IStorageContext, StorageContext>();
            services.AddSingleton<IStorageItemInstance, StorageItemInstance>();
            services.AddScoped<IStoragePairRepository, StoragePairRepository>();
            return services.AddScoped<IStorageBranchRepositoryService, StorageBranchRepositoryService>();
        }
    }
}
