using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.DAL.Repository.DTO;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.Area.Areas.Storage.DAL;
using Sellerix.Storage.Web.Area.Areas.Storage.Enums;
using Sellerix.Storage.Web.Area.Areas.Storage.Extentions;
using Sellerix.Storage.Web.Area.Areas.Storage.Filters;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.Models;
using Sellerix.Storage.Web.Area.Areas.Storage.Services;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Controllers
{
    /// <summary>
    /// A branch's storage versions: the list, what one version changed, and reverting the branch to
    /// an earlier version by writing a new one.
    /// </summary>
    [StorageVersionFilter]
    public class HistoryController : BaseStorageController
    {
        private readonly IBranchService _branchService;
        private readonly IStorageContext _storageContext;
        private readonly IStoragePairRepository _storagePairRepository;
        private readonly StorageDbContext _db;
        private readonly IStorageInstanceWithContextHelper _storageInstanceWithContextHelper;
        private readonly IStorageKeyTypes _storageKeyTypes;

        public HistoryController(UserManager<ApplicationUser> userManager, IBranchService branchService,
            IStorageContext storageContext, IStoragePairRepository storagePairRepository, StorageDbContext db,
            IStorageInstanceWithContextHelper storageInstanceWithContextHelper, IStorageKeyTypes storageKeyTypes)
            : base(userManager)
        {
            _branchService = branchService;
            _storageContext = storageContext;
            _storagePairRepository = storagePairRepository;
            _db = db;
            _storageInstanceWithContextHelper = storageInstanceWithContextHelper;
            _storageKeyTypes = storageKeyTypes;
        }

        /// <summary>
        /// The branch's versions, newest first.
        /// </summary>
        public async Task<IActionResult> VersionManager(int id, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(id, cancellationToken);
            if (branch == null)
                return NotFound();
            var versions = await _db.StorageVersions.AsNoTracking().Where(x => x.BranchId == id)
                .OrderByDescending(x => x.Version).ToListAsync(cancellationToken);
            var userNames = await UserManager.GetUserNamesAsync(versions.Select(x => x.UserId).Distinct(),
                cancellationToken);
            SetBranchViewBag(branch);
            return View(versions.Select(x => new StorageVersionManagerModel
            {
                BranchId = x.BranchId, Version = x.Version, UserName = userNames.GetValueOrDefault(x.UserId.ToString()),
                CreatedAt = x.CreatedAt, Reason = x.Reason
            }).ToList());
        }

        /// <summary>
        /// One version (id = version number) and every item it wrote beside its value before, looked
        /// up only among the versions that version was made from.
        /// </summary>
        public async Task<IActionResult> Details(int id, CancellationToken cancellationToken)
        {
            var version = await _db.StorageVersions.AsNoTracking().FirstOrDefaultAsync(x => x.Version == id,
                cancellationToken);
            if (version == null)
                return NotFound();
            var branch = await _branchService.GetBranchAsync(version.BranchId, cancellationToken);
            var userNames = await UserManager.GetUserNamesAsync([version.UserId], cancellationToken);
            // Items are read at the context branch's newest version, so it must be this version's branch.
            _storageContext.BranchId = version.BranchId;
            SetBranchViewBag(branch);

            var availableVersions = await _storagePairRepository.GetAvailableVersionsAsync(id, cancellationToken);
            var pairs = await _storagePairRepository.Query(version: id).OrderBy(x => x.Key)
                .ToListAsync(cancellationToken);
            var modifiedModels = pairs
                .Select(x => CreateChangeModel(x.Key, x,
                    _storagePairRepository.GetPreviousVersion(x, availableVersions)))
                .OrderBy(x => (byte)x.Key).ThenBy(x => x.Key).ToList();

            return View(new FullStorageVersionDetailsModel
            {
                Details = new StorageVersionDetailsModel
                {
                    Branch = new BranchNameDTO { BranchId = version.BranchId, Name = branch?.Name },
                    BranchId = version.BranchId, Version = version.Version,
                    UserName = userNames.GetValueOrDefault(version.UserId.ToString()), CreatedAt = version.CreatedAt,
                    Reason = version.Reason, OldVersion = version.OldVersion
                },
                ModifiedModels = modifiedModels
            });
        }

        /// <summary>
        /// What reverting the branch to the version would do: each item the branch wrote after it,
        /// its value now (Value) and at the version (PreviousValue), grouped by grid.
        /// </summary>
        public async Task<IActionResult> Revert(int version, int branchId, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(branchId, cancellationToken);
            var items = branch == null ? null : await GetRevertItemsAsync(branch, version, cancellationToken);
            if (items == null)
                return NotFound();
            _storageContext.BranchId = branchId;
            var modifiedModels = items.Select(x => CreateChangeModel(x.Key, x.Current, x.Then))
                .GroupBy(x => (byte)x.Key).OrderBy(x => x.Key)
                .ToDictionary(x => x.Key, x => new GroupedStorageVersionDetailsModel
                {
                    DetailsGSI = x.FirstOrDefault(m => m.IsGrid),
                    Details = x.Where(m => !m.IsGrid).OrderBy(m => m.Key).ToList()
                });
            SetBranchViewBag(branch);
            ViewBag.Version = version;
            return View(new RevertStoragePairsModel { ModifiedModels = modifiedModels });
        }

        /// <summary>
        /// Writes one new version of the branch putting back every item it wrote after the version
        /// as it stood then; an item that did not exist then gets empty bytes (removed).
        /// </summary>
        public async Task<IActionResult> RevertConfirm(int version, int branchId, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(branchId, cancellationToken);
            var items = branch == null ? null : await GetRevertItemsAsync(branch, version, cancellationToken);
            if (items == null)
                return NotFound();
            if (items.Count > 0)
            {
                var pairs = items.ToDictionary(x => x.Key, x => x.Then?.Bytes ?? []);
                await _storagePairRepository.AddVersionAsync(branchId, UserId, $"Revert to version {version}", pairs,
                    cancellationToken);
            }

            return RedirectToAction(nameof(VersionManager), new { id = branchId });
        }

        private void SetBranchViewBag(Branch branch)
        {
            ViewBag.BranchId = branch?.Id;
            ViewBag.BranchName = branch?.Name;
        }

        /// <summary>
        /// The items the branch wrote after the version, each with its newest pair now and at the
        /// version (null when it did not exist then). Null when the version is not on the branch's line.
        /// </summary>
        private async Task<List<(long Key, StoragePair Current, StoragePair Then)>> GetRevertItemsAsync(
            Branch branch, int version, CancellationToken cancellationToken)
        {
            var currentVersions =
                await _storagePairRepository.GetAvailableVersionsAsync(branch.Version, cancellationToken);
            if (!currentVersions.Contains(version))
                return null;
            var thenVersions = await _storagePairRepository.GetAvailableVersionsAsync(version, cancellationToken);
            var laterVersions = currentVersions.Except(thenVersions).ToList();
            var keys = await _storagePairRepository.Query().Where(x => laterVersions.Contains(x.Version))
                .Select(x => x.Key).Distinct().ToListAsync(cancellationToken);
            var pairs = await _storagePairRepository.Query()
                .Where(x => keys.Contains(x.Key) && currentVersions.Contains(x.Version))
                .ToListAsync(cancellationToken);
            return pairs.GroupBy(x => x.Key).Select(x => (x.Key,
                    x.MaxBy(p => p.Version),
                    x.Where(p => thenVersions.Contains(p.Version)).MaxBy(p => p.Version)))
                .OrderBy(x => x.Key).ToList();
        }

        /// <summary>
        /// An item's value beside an earlier one: Added when there was none (or it was removed),
        /// Unchanged when the bytes are equal, else Changed.
        /// </summary>
        private StoragePairChangeModel CreateChangeModel(long key, StoragePair pair, StoragePair previous)
        {
            var isGrid = (byte)key == key;
            var status = previous?.Bytes is not { Length: > 0 } ? StoragePreviousValueStatus.Added
                : previous.Bytes.AsSpan().SequenceEqual(pair?.Bytes ?? []) ? StoragePreviousValueStatus.Unchanged
                : StoragePreviousValueStatus.Changed;
            return new StoragePairChangeModel
            {
                Key = key,
                Name = _storageKeyTypes.GetStorageKeyTypeStr((byte)key) + (isGrid ? "" : $"#{key >> 8}"),
                IsGrid = isGrid,
                Status = status,
                PreviousVersion = previous?.Version,
                PreviousValue = ToViewString(key, previous),
                Value = ToViewString(key, pair)
            };
        }

        /// <summary>
        /// A row as its columns "Description: value", a grid as its row count and inner keys; empty
        /// when there is no item.
        /// </summary>
        private string ToViewString(long key, StoragePair pair)
        {
            if (pair?.Bytes is not { Length: > 0 })
                return "";
            var item = _storageInstanceWithContextHelper.GetStorageItem(key, pair.Version, pair.Bytes);
            return item switch
            {
                GridStorageItem grid => $"Rows ({grid.Count}): {string.Join(", ", grid.BaseInnerKeys.Order())}",
                BaseStorageItem row => string.Join(", ",
                    row.Data.Select((x, i) => $"{row.Descriptions[i]}: {row.BaseDataTypes[i].ToViewString(x)}")),
                _ => ""
            };
        }
    }
}
