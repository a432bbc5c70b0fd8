/*
 * Keeps branches in the storage database and mirrors their life on Google Drive. Creating a branch
 * copies the source branch's two documents, a rename renames them, deletion moves them to an
 * archive folder and a wipe deletes them. Deleting a branch only sets a timestamp on its row.
 * LiveBranches filters on that timestamp for lists, names and tag checks, while lookups by id and
 * the count see every row. Document names are rebuilt from the configured names on each call, so a
 * config change applies to the next call.
 */
using Google.Apis.Drive.v3;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.DAL.Repository.DTO;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.DAL;
using DriveFile = Google.Apis.Drive.v3.Data.File;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Services;

/// <summary>
/// Branches in the storage database, and their Google documents: the storage doc
/// "{StorageDocName}-{branch}" and the localization doc "{LocalizationDocName}-{branch}".
/// </summary>
internal class BranchService : IBranchService
{
    private const string MainBranchName = "main";
    private const string ArchiveFolderName = "Archive";
    private const string FolderMimeType = "application/vnd.google-apps.folder";

    private readonly StorageDbContext _db;
    private readonly IStoragePairRepository _storagePairRepository;
    private readonly IStorageHelper _storageHelper;
    private readonly IStorageKeyTypes _storageKeys;
    private readonly IApplicationUserBranchRolesService _applicationUserBranchRolesService;
    private readonly IOptionsMonitor<CustomStorageConfigs> _configs;
    private readonly DriveService _driveService;
    private readonly GoogleSheetService _googleSheetService;

    public BranchService(StorageDbContext db, IStoragePairRepository storagePairRepository,
        IStorageHelper storageHelper, IStorageKeyTypes storageKeys,
        IApplicationUserBranchRolesService applicationUserBranchRolesService,
        IOptionsMonitor<CustomStorageConfigs> configs, DriveService driveService, GoogleSheetService googleSheetService)
    {
        _db = db;
        _storagePairRepository = storagePairRepository;
        _storageHelper = storageHelper;
        _storageKeys = storageKeys;
        _applicationUserBranchRolesService = applicationUserBranchRolesService;
        _configs = configs;
        _driveService = driveService;
        _googleSheetService = googleSheetService;
    }

    private IQueryable<Branch> LiveBranches => _db.Branches.Where(x => x.DeletedTimestamp == null);

    /// <summary>
    /// Read from the monitor on each use, storage doc first and localization doc second.
    /// </summary>
    private string[] DocNames => [_configs.CurrentValue.StorageDocName, _configs.CurrentValue.LocalizationDocName];

    /// <summary>
    /// Not added to the context; it only fills in the main branch's defaults.
    /// </summary>
    public Branch CreateDraftMainBranch()
    {
        return new Branch { Name = MainBranchName, IsActive = true, IsMainBranch = true };
    }

    public Task<int> GetBranchCountAsync(CancellationToken cancellationToken)
    {
        return _db.Branches.CountAsync(cancellationToken);
    }

    public Task<List<Branch>> GetAllBranchesAsync(CancellationToken cancellationToken)
    {
        // Untracked, so changing the returned objects saves nothing.
        return LiveBranches.AsNoTracking().OrderBy(x => x.Id).ToListAsync(cancellationToken);
    }

    public Task<Branch> GetBranchAsync(int branchId, CancellationToken cancellationToken)
    {
        // Deleted branches are returned as well; the result is null when no row has the id.
        return _db.Branches.AsNoTracking().FirstOrDefaultAsync(x => x.Id == branchId, cancellationToken);
    }

    /// <summary>
    /// False when another live branch already has one of the comma-separated tags.
    /// </summary>
    public async Task<bool> ValidateBranchTagsAsync(int branchId, string tags, CancellationToken cancellationToken)
    {
        // Collects the tags of every other live branch, split into a case-insensitive set;
        // branches with null tags are skipped in the query.
        var otherTags = (await LiveBranches.Where(x => x.Id != branchId && x.Tags != null)
                .Select(x => x.Tags).ToListAsync(cancellationToken))
            .SelectMany(SplitTags).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // If another branch has "qa, Beta" and tags is "beta", the result is false. Null or blank
        // tags give true.
        return !SplitTags(tags).Any(otherTags.Contains);
    }

    /// <summary>
    /// Trimmed, non-empty comma-separated entries; null is treated as empty.
    /// </summary>
    private static string[] SplitTags(string tags) =>
        (tags ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    public async Task<(Branch, int)> CreateMainBranchAsync(Guid userId, string branchColorIndex,
        CancellationToken cancellationToken)
    {
        var branch = CreateDraftMainBranch();
        branch.ColorIndex = branchColorIndex;
        branch.CreatedBy = userId;
        return (branch, await AddBranchAsync(branch, "Main branch created", cancellationToken));
    }

    public async Task<(Branch, int)> CreateBranchAsync(Guid userId, int sourceBranchId, string branchName,
        bool branchIsActive, string branchColorIndex, string branchTags, BranchType branchType,
        CancellationToken cancellationToken)
    {
        // Throws when the source id doesn't exist; a deleted source is not rejected here.
        var source = await _db.Branches.SingleAsync(x => x.Id == sourceBranchId, cancellationToken);
        // The branch starts at the source's version and records which branch it came from.
        var branch = new Branch
        {
            Name = branchName, IsActive = branchIsActive, ColorIndex = branchColorIndex, Tags = branchTags,
            BranchType = branchType, SourceBranchId = sourceBranchId, Version = source.Version, CreatedBy = userId
        };
        return (branch, await AddBranchAsync(branch, $"Branch created from '{source.Name}'", cancellationToken));
    }

    /// <summary>
    /// Stores the branch and gives it a first version, made from the version it starts at.
    /// </summary>
    private async Task<int> AddBranchAsync(Branch branch, string reason, CancellationToken cancellationToken)
    {
        // Saved first so the database-generated Id exists for the version record.
        _db.Branches.Add(branch);
        await _db.SaveChangesAsync(cancellationToken);
        // The version is added under the given reason with an empty key-to-bytes dictionary.
        var version = await _storagePairRepository.AddVersionAsync(branch.Id, branch.CreatedBy, reason,
            new Dictionary<long, byte[]>(), cancellationToken);
        // The returned number replaces the starting version on the branch object, and the caller
        // gets it as well.
        branch.Version = version;
        return version;
    }

    public async Task<int> UpdateBranchAsync(Branch branchData, CancellationToken cancellationToken)
    {
        // Throws when the id is gone. Only name, tags and active change, and the result is the
        // count of rows written.
        var branch = await _db.Branches.SingleAsync(x => x.Id == branchData.Id, cancellationToken);
        branch.Name = branchData.Name;
        branch.Tags = branchData.Tags;
        branch.IsActive = branchData.IsActive;
        return await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task DeleteBranchAsync(int branchId, Guid deletedBy, CancellationToken cancellationToken)
    {
        var branch = await _db.Branches.SingleAsync(x => x.Id == branchId, cancellationToken);
        branch.DeletedBy = deletedBy;
        // Unix seconds of the current UTC time; together with DeletedBy, this marks the branch
        // deleted.
        branch.DeletedTimestamp = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        await _db.SaveChangesAsync(cancellationToken);
    }

    public Task<List<BranchNameDTO>> GetBranchNamesAsync(bool activeOnly, CancellationToken cancellationToken)
    {
        // With activeOnly false, every live branch is listed; either way the list is in id order.
        return LiveBranches.Where(x => !activeOnly || x.IsActive).OrderBy(x => x.Id)
            .Select(x => new BranchNameDTO { BranchId = x.Id, Name = x.Name }).ToListAsync(cancellationToken);
    }

    public Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken)
    {
        // Throws when no branch has the id.
        return _db.Branches.Where(x => x.Id == branchId).Select(x => x.Version).SingleAsync(cancellationToken);
    }

    /// <summary>
    /// The grids, each with the version, user and time of its last change on the branch.
    /// </summary>
    public async Task<List<StorageItemDTO>> GetStorageItemsAsync(UserManager<ApplicationUser> userManager, int branchId,
        CancellationToken cancellationToken)
    {
        // The versions visible from the branch's current version; only pairs at those versions
        // count.
        var versions = await _storagePairRepository.GetAvailableVersionsAsync(
            await GetBranchVersionAsync(branchId, cancellationToken), cancellationToken);
        // Grid keys are widened to long to compare with pair keys.
        var gridKeys = _storageHelper.GsiDict.Keys.Select(x => (long)x).ToList();
        // Finds the highest visible version per grid key: pairs at versions 1, 3 and 7, with only
        // 1 and 3 visible, give 3.
        var lastVersions = await _storagePairRepository.Query()
            .Where(x => gridKeys.Contains(x.Key) && versions.Contains(x.Version))
            .GroupBy(x => x.Key).Select(x => new { x.Key, Version = x.Max(p => p.Version) })
            .ToDictionaryAsync(x => x.Key, x => x.Version, cancellationToken);
        // The records of those last versions, keyed by number, for their user and time.
        var storageVersions = await _db.StorageVersions.AsNoTracking()
            .Where(x => lastVersions.Values.Contains(x.Version)).ToDictionaryAsync(x => x.Version, cancellationToken);
        var userNames = await userManager.GetUserNamesAsync(storageVersions.Values.Select(x => x.UserId).Distinct(),
            cancellationToken);
        // One entry per grid key, in ascending order. A grid with no visible pair looks up version
        // 0, so without such a record it gets version 0 and no user or time.
        return _storageHelper.GsiDict.Keys.Order().Select(key =>
        {
            var storageVersion = storageVersions.GetValueOrDefault(lastVersions.GetValueOrDefault(key));
            return new StorageItemDTO
            {
                Key = key, Name = _storageKeys.GetStorageKeyTypeStr(key), Version = storageVersion?.Version ?? 0,
                UserName = storageVersion == null ? null : userNames.GetValueOrDefault(storageVersion.UserId.ToString()),
                UpdatedAt = storageVersion?.CreatedAt
            };
        }).ToList();
    }

    public string GetBranchDocName(string branchName)
    {
        return GetBranchDocName(_configs.CurrentValue.StorageDocName, branchName);
    }

    public string GetBranchDocName(string docName, string branchName)
    {
        // Doc "Storage" and branch "main" give "Storage-main".
        return $"{docName}-{branchName}";
    }

    public void CreateBranchGoogleDocFromParent(string branchName, string parentBranchName, string envName)
    {
        CopyDoc(_configs.CurrentValue.StorageDocName, branchName, parentBranchName, envName);
    }

    public void CreateBranchLocalizationGoogleDoc(string branchName, string parentBranchName, string envName)
    {
        CopyDoc(_configs.CurrentValue.LocalizationDocName, branchName, parentBranchName, envName);
    }

    /// <summary>
    /// Copies the parent branch's document beside it under the branch's name; the description
    /// names the environment that made it.
    /// </summary>
    private void CopyDoc(string docName, string branchName, string parentBranchName, string envName)
    {
        var parentDocName = GetBranchDocName(docName, parentBranchName);
        // A missing parent document throws, and no copy is made.
        var parentDoc = _googleSheetService.FindFile(parentDocName) ?? throw new Exception($"Can't find Google doc '{parentDocName}'");
        // Only the name and description are set on the copy.
        var copy = new DriveFile { Name = GetBranchDocName(docName, branchName), Description = envName };
        _driveService.Files.Copy(copy, parentDoc.Id).Execute();
    }

    public void RenameBranchGoogleDoc(string oldName, string newName)
    {
        foreach (var docName in DocNames)
        {
            // Each document is renamed on its own; one that isn't found is skipped.
            var file = _googleSheetService.FindFile(GetBranchDocName(docName, oldName));
            if (file != null)
            {
                // The body carries only the name, so nothing else about the file changes.
                _driveService.Files.Update(new DriveFile { Name = GetBranchDocName(docName, newName) }, file.Id).Execute();
            }
        }
    }

    /// <summary>
    /// Moves the branch's documents into the "Archive" folder, made when missing.
    /// </summary>
    public void ArchiveBranchGoogleDoc(string branchName)
    {
        // An existing folder with that name is reused; otherwise a new one is created.
        var archive = _googleSheetService.FindFile(ArchiveFolderName, FolderMimeType)
                      ?? _driveService.Files.Create(new DriveFile { Name = ArchiveFolderName, MimeType = FolderMimeType }).Execute();
        foreach (var docName in DocNames)
        {
            var file = _googleSheetService.FindFile(GetBranchDocName(docName, branchName));
            if (file != null)
            {
                // An empty body: only the parent changes set below are sent.
                var request = _driveService.Files.Update(new DriveFile(), file.Id);
                request.AddParents = archive.Id;
                // Every current parent is removed, so the file moves instead of gaining a second
                // folder. A null parent list gives an empty string.
                request.RemoveParents = string.Join(",", file.Parents ?? []);
                request.Execute();
            }
        }
    }

    public void DeleteBranchGoogleDoc(string branchName)
    {
        foreach (var docName in DocNames)
        {
            var file = _googleSheetService.FindFile(GetBranchDocName(docName, branchName));
            if (file != null)
            {
                // Deletes the file for good, without the trash.
                _driveService.Files.Delete(file.Id).Execute();
            }
        }
    }

    /// <summary>
    /// Removes the deleted branches for good, with their documents and role lists.
    /// </summary>
    public async Task WipeAllAsync(CancellationToken cancellationToken)
    {
        // Tracked, since these rows are removed below.
        var deleted = await _db.Branches.Where(x => x.DeletedTimestamp != null).ToListAsync(cancellationToken);
        foreach (var branch in deleted)
        {
            // The documents go first, so a Drive failure throws before any row is removed.
            DeleteBranchGoogleDoc(branch.Name);
        }
        var ids = deleted.Select(x => x.Id).ToList();
        // The role rows of the wiped branches are removed in the same save as the branches.
        _db.BranchUserRoles.RemoveRange(_db.BranchUserRoles.Where(x => ids.Contains(x.BranchId)));
        _db.Branches.RemoveRange(deleted);
        await _db.SaveChangesAsync(cancellationToken);
    }

    public Task UpdateUserRoleList(int branchId, UserManager<ApplicationUser> userManager,
        CancellationToken cancellationToken)
    {
        return _applicationUserBranchRolesService.UpdateApplicationUserBranchRolesAsync(cancellationToken);
    }
}
