// Stand-in for the maker's Sellerix.Storage.DAL library (not to be had): the storage database on
// EF Core (branches, versions, stored pairs, column infos, per-branch user roles) and its repository.
using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Models
{
    public enum BranchType : byte
    {
        Feature,
        Release,
        Hotfix
    }

    public class Branch
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Tags { get; set; }
        public bool IsActive { get; set; }
        public bool IsMainBranch { get; set; }
        public BranchType BranchType { get; set; }
        public string ColorIndex { get; set; }
        public int? SourceBranchId { get; set; }

        /// <summary>
        /// The branch's newest storage version.
        /// </summary>
        public int Version { get; set; }

        public Guid CreatedBy { get; set; }
        public Guid? DeletedBy { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        public int? DeletedTimestamp { get; set; }

        public bool IsDeleted => DeletedTimestamp != null;
    }

    /// <summary>
    /// One saved state of a branch: OldVersion is the version it was made from.
    /// </summary>
    public class StorageVersion
    {
        public int Version { get; set; }
        public int BranchId { get; set; }
        public int? OldVersion { get; set; }
        public Guid UserId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// An item's bytes as a version wrote them; empty bytes mean the item was removed.
    /// </summary>
    public class StoragePair
    {
        public long Key { get; set; }
        public int Version { get; set; }
        public byte[] Bytes { get; set; }
    }

    /// <summary>
    /// A text about a grid (Type 1) or one of its columns (Type 2, Index = column).
    /// </summary>
    public class StorageInfo
    {
        public StorageInfo()
        {
        }

        public StorageInfo(long storageGridKey, byte type, byte index, string text)
        {
            StorageGridKey = storageGridKey;
            Type = type;
            Index = index;
            Text = text;
        }

        public long StorageGridKey { get; set; }
        public byte Type { get; set; }
        public byte Index { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A user's roles on a branch, comma separated.
    /// </summary>
    public class BranchUserRole
    {
        public int BranchId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Roles { get; set; }
    }
}

namespace Sellerix.Storage.DAL
{
    public class StorageDbContext(DbContextOptions<StorageDbContext> options) : DbContext(options)
    {
        public DbSet<Branch> Branches => Set<Branch>();
        public DbSet<StorageVersion> StorageVersions => Set<StorageVersion>();
        public DbSet<StoragePair> StoragePairs => Set<StoragePair>();
        public DbSet<StorageInfo> StorageInfos => Set<StorageInfo>();
        public DbSet<BranchUserRole> BranchUserRoles => Set<BranchUserRole>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Branch>().Ignore(x => x.IsDeleted);
            modelBuilder.Entity<StorageVersion>().HasKey(x => x.Version);
            modelBuilder.Entity<StoragePair>().HasKey(x => new { x.Key, x.Version });
            modelBuilder.Entity<StorageInfo>().HasKey(x => new { x.StorageGridKey, x.Type, x.Index });
            modelBuilder.Entity<BranchUserRole>().HasKey(x => new { x.BranchId, x.UserId });
        }
    }
}

namespace Sellerix.Storage.DAL.Repository.DTO
{
    public class BranchNameDTO
    {
        public int BranchId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A grid of a branch with its last change.
    /// </summary>
    public class StorageItemDTO
    {
        public byte Key { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
        public string UserName { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}

namespace Sellerix.Storage.DAL.Repository
{
    public interface IStoragePairRepository
    {
        IQueryable<StoragePair> Query(long? key = null, int? version = null);

        /// <summary>
        /// The versions a branch at this version sees: it and every version it was made from.
        /// </summary>
        Task<HashSet<int>> GetAvailableVersionsAsync(int version, CancellationToken cancellationToken);

        /// <summary>
        /// Writes the pairs as a new version of the branch, made from its newest version, and makes
        /// it the branch's newest.
        /// </summary>
        Task<int> AddVersionAsync(int branchId, Guid userId, string reason, IReadOnlyDictionary<long, byte[]> pairs,
            CancellationToken cancellationToken);
    }

    public class StoragePairRepository(StorageDbContext db) : IStoragePairRepository
    {
        public IQueryable<StoragePair> Query(long? key = null, int? version = null) => db.StoragePairs.AsNoTracking()
            .Where(x => (key == null || x.Key == key) && (version == null || x.Version == version));

        public async Task<HashSet<int>> GetAvailableVersionsAsync(int version, CancellationToken cancellationToken)
        {
            var parents = await db.StorageVersions.AsNoTracking()
                .ToDictionaryAsync(x => x.Version, x => x.OldVersion, cancellationToken);
            var result = new HashSet<int>();
            for (int? v = version; v is > 0 && result.Add(v.Value); v = parents.GetValueOrDefault(v.Value))
            {
            }
            return result;
        }

        public async Task<int> AddVersionAsync(int branchId, Guid userId, string reason,
            IReadOnlyDictionary<long, byte[]> pairs, CancellationToken cancellationToken)
        {
            await using var transaction = await db.Database.BeginTransactionAsync(cancellationToken);
            var branch = await db.Branches.SingleAsync(x => x.Id == branchId, cancellationToken);
            var storageVersion = new StorageVersion
            {
                BranchId = branchId, OldVersion = branch.Version > 0 ? branch.Version : null, UserId = userId,
                CreatedAt = DateTime.UtcNow, Reason = reason
            };
            db.StorageVersions.Add(storageVersion);
            await db.SaveChangesAsync(cancellationToken);
            db.StoragePairs.AddRange(pairs.Select(x => new StoragePair { Key = x.Key, Version = storageVersion.Version, Bytes = x.Value }));
            branch.Version = storageVersion.Version;
            await db.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
            return storageVersion.Version;
        }
    }
}
