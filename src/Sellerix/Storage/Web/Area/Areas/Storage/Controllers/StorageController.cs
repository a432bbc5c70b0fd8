using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL;
using Sellerix.Storage.DAL.Repository;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Items;
using Sellerix.Extensions;
using Sellerix.Storage.Items.Attributes;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.Area.Areas.Storage.DAL;
using Sellerix.Storage.Web.Area.Areas.Storage.Enums;
using Sellerix.Storage.Web.Area.Areas.Storage.Filters;
using Sellerix.Storage.Web.Area.Areas.Storage.Helpers;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.Models;
using Sellerix.Storage.Web.Area.Areas.Storage.Services;
using Sellerix.Storage.Web.Area.Areas.Storage.Services.Import;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Controllers
{
    /// <summary>
    /// A branch's storage: its grids, a grid's rows, editing a row and importing rows from JSON files.
    /// Every change is saved as a new version of the context's current branch.
    /// </summary>
    [StorageVersionFilter]
    public class StorageController : BaseStorageController
    {
        private readonly IBranchService _branchService;
        private readonly IStorageContext _storageContext;
        private readonly IStorageHelper _storageHelper;
        private readonly IStorageKeyTypes _storageKeyTypes;
        private readonly IStorageInstanceWithContextHelper _storageInstanceWithContextHelper;
        private readonly IStorageInstanceHelper _storageInstanceHelper;
        private readonly IStorageItemMetadata _storageItemMetadata;
        private readonly IStoragePairRepository _storagePairRepository;
        private readonly StorageDbContext _db;

        public StorageController(UserManager<ApplicationUser> userManager, IBranchService branchService,
            IStorageContext storageContext, IStorageHelper storageHelper, IStorageKeyTypes storageKeyTypes,
            IStorageInstanceWithContextHelper storageInstanceWithContextHelper,
            IStorageInstanceHelper storageInstanceHelper, IStorageItemMetadata storageItemMetadata,
            IStoragePairRepository storagePairRepository, StorageDbContext db) : base(userManager)
        {
            _branchService = branchService;
            _storageContext = storageContext;
            _storageHelper = storageHelper;
            _storageKeyTypes = storageKeyTypes;
            _storageInstanceWithContextHelper = storageInstanceWithContextHelper;
            _storageInstanceHelper = storageInstanceHelper;
            _storageItemMetadata = storageItemMetadata;
            _storagePairRepository = storagePairRepository;
            _db = db;
        }

        /// <summary>
        /// The branch's grids; the branch (the context's current one when no id is given) becomes the
        /// current branch of the storage screens.
        /// </summary>
        public async Task<IActionResult> Index(int? id, CancellationToken cancellationToken)
        {
            if (!await SetBranchAsync(id, cancellationToken))
                return NotFound();
            var items = await _branchService.GetStorageItemsAsync(UserManager, _storageContext.BranchId,
                cancellationToken);
            return View(items);
        }

        /// <summary>
        /// A grid's rows at the current branch's newest version, related-grid columns shown with the
        /// related row's display value.
        /// </summary>
        public async Task<IActionResult> Grid(byte key, int? branchId, CancellationToken cancellationToken)
        {
            if (!await SetBranchAsync(branchId, cancellationToken))
                return NotFound();
            var grid = _storageInstanceWithContextHelper.TryGetGridStorageItem(key);
            if (grid == null)
                return NotFound();

            var branchVersion = _storageContext.BranchVersion;
            var columns = _storageItemMetadata.GetDescriptions(grid.ValueType).ToArray();
            var dataTypes = _storageItemMetadata.GetBaseDataTypes(grid.ValueType);
            // Per column: the related grid's display values by inner key, or null for a plain column.
            var related = grid.ValueType.GetCachedProperties<DataAttribute>(list => list.OrderBy(x => x.AttributeT.Index).ToList())
                .Select(x => x.PropertyInfo.GetCustomAttribute<RelatedGridAttribute>())
                .Select(x => x == null ? null
                    : _storageInstanceWithContextHelper.GetViewValuesFromRelatedGrid(x, branchVersion, isDetailed: false))
                .ToArray();

            var rows = grid.BaseValues.Values.Cast<GridRowStorageItem>()
                .Select(row => (Id: ((StorageKey)row.StorageKey).GetInnerKey, Values: row.Data.Select((value, i) =>
                {
                    var text = dataTypes[i].ToViewString(value);
                    return related[i]?.TryGetValue(text, out var display) == true ? $"{text} - {display}" : text;
                }).ToArray()))
                .OrderBy(x => x.Id).ToList();

            var infos = await _db.StorageInfos.AsNoTracking()
                .Where(x => x.StorageGridKey == key && x.Type == (byte)StorageInfoType.Row)
                .ToDictionaryAsync(x => (int)x.Index, x => x.Text, cancellationToken);

            return View(new StorageGridModel
            {
                BranchId = _storageContext.BranchId,
                LastVersionManager = (await _branchService.GetStorageItemsAsync(UserManager, _storageContext.BranchId, cancellationToken))
                    .Where(x => x.Key == key).Select(x => new StorageVersionManagerModel
                    {
                        BranchId = _storageContext.BranchId, Version = x.Version, UserName = x.UserName, CreatedAt = x.UpdatedAt
                    }).Single(),
                GridKey = key,
                GridName = _storageKeyTypes.GetStorageKeyTypeStr(key),
                ColumnInfo = infos.Count == 0 ? []
                    : columns.Select((name, i) => new StorageInfoModel { Name = name, Text = infos.GetValueOrDefault(i, "") }).ToArray(),
                Columns = columns,
                Rows = rows
            });
        }

        /// <summary>
        /// The form of a row of a grid at the current branch's newest version; a missing row gives
        /// empty values (a new row).
        /// </summary>
        public async Task<IActionResult> EditItem(byte gridKey, long itemId, CancellationToken cancellationToken)
        {
            var grid = await SetBranchAsync(null, cancellationToken)
                ? _storageInstanceWithContextHelper.TryGetGridStorageItem(gridKey)
                : null;
            if (grid == null)
                return NotFound();
            var row = grid.Get(itemId) as GridRowStorageItem;
            var dataTypes = _storageItemMetadata.GetBaseDataTypes(grid.ValueType);
            var model = CreateEditModel(grid, itemId);
            for (var i = 0; i < model.Values.Count; i++)
            {
                model.Values[i].Value = row == null ? "" : dataTypes[i].ToViewString(row.Data[i]);
            }

            return View(model);
        }

        /// <summary>
        /// Parses the values into the row and saves it with its grid as a new version; values that
        /// don't parse bring the form back with a message and save nothing.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditItem(EditItemViewModel model, CancellationToken cancellationToken)
        {
            var grid = await SetBranchAsync(null, cancellationToken)
                ? _storageInstanceWithContextHelper.TryGetGridStorageItem(model.GridKey)
                : null;
            if (grid == null)
                return NotFound();
            var edit = CreateEditModel(grid, model.ItemId);
            var strings = edit.Values.Select((x, i) => model.Values.ElementAtOrDefault(i)?.Value ?? "").ToArray();
            var details = edit.Values.Select((x, i) => $"{x.Name}: ({strings[i]})").ToArray();
            if (!_storageInstanceHelper.TryInitGRSI(grid, model.ItemId.ToString(), strings, details, out var row, out _))
            {
                // The view writes the message raw, so the typed values are encoded here.
                TempData["ErrorMessage"] = WebUtility.HtmlEncode(
                    "Can't save, a value doesn't fit its column: " + string.Join(", ", details));
                for (var i = 0; i < edit.Values.Count; i++)
                {
                    edit.Values[i].Value = strings[i];
                }

                return View(edit);
            }

            await SaveAsync(new Dictionary<GridStorageItem, IEnumerable<GridRowStorageItem>> { [grid] = [row] },
                $"Edit {edit.GridName} #{model.ItemId}", cancellationToken);
            return RedirectToAction(nameof(Grid), new { Key = model.GridKey });
        }

        /// <summary>
        /// The form to upload JSON files of rows into the branch (the context's current one when none
        /// is given), into the given grid or the grids the files are named after.
        /// </summary>
        public async Task<IActionResult> JSONImport(int? branchId, byte? key, CancellationToken cancellationToken)
        {
            if (!await SetBranchAsync(branchId, cancellationToken))
                return NotFound();
            ViewBag.Key = key;
            return View(new StorageImportFilesModel { BranchId = _storageContext.BranchId });
        }

        /// <summary>
        /// Reads every file's rows (a JSON array of {"Key": {"Id": 1}, "Value": {column: value, ...}})
        /// and saves them all as one new version; any refused file brings the form back with the
        /// reason and saves nothing.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> JSONImport(StorageImportFilesModel model, byte? key,
            [FromServices] NewImportService importService, CancellationToken cancellationToken)
        {
            if (!await SetBranchAsync(model.BranchId, cancellationToken))
                return NotFound();
            ViewBag.Key = key;
            if (model.UploadFiles is not { Length: > 0 })
                return ImportError(model, "Please choose a file.");

            var imported = new Dictionary<GridStorageItem, IEnumerable<GridRowStorageItem>>();
            var fileName = "";
            try
            {
                foreach (var file in model.UploadFiles)
                {
                    fileName = file.FileName;
                    var gridKey = key ?? _storageHelper.GsiDict.Keys.Cast<byte?>().FirstOrDefault(x =>
                        _storageKeyTypes.GetStorageKeyTypeStr(x!.Value) == Path.GetFileNameWithoutExtension(file.FileName));
                    var grid = gridKey == null ? null : _storageInstanceWithContextHelper.TryGetGridStorageItem(gridKey.Value);
                    if (grid == null)
                        throw new Exception($"no grid {(object)key ?? Path.GetFileNameWithoutExtension(file.FileName)}");

                    using var document = await JsonDocument.ParseAsync(file.OpenReadStream(), cancellationToken: cancellationToken);
                    var data = document.RootElement.EnumerateArray().ToDictionary(
                        x => JsonDocument.Parse(x.GetProperty("Key").GetRawText()),
                        x => JsonDocument.Parse(x.GetProperty("Value").GetRawText()));
                    var rows = importService.GridStorageFromJsonData(grid, data, new Dictionary<string, JsonDocument>());
                    var same = imported.Keys.FirstOrDefault(x => x.GridKey == grid.GridKey) ?? grid;
                    imported[same] = imported.GetValueOrDefault(same, []).Concat(rows.Values).ToList();
                }
            }
            catch (Exception e)
            {
                return ImportError(model, $"{fileName}: {e.Message}");
            }

            await SaveAsync(imported, "Import from file", cancellationToken);
            var message = string.Join("\n", imported.Select(x =>
                $"{_storageKeyTypes.GetStorageKeyTypeStr(x.Key.GridKey)}: {x.Value.Count()} rows"));
            return View("StorageImportResult", new StorageImportResultModel { Message = message });
        }

        private IActionResult ImportError(StorageImportFilesModel model, string message)
        {
            model.ErrorMessage = message;
            ViewBag.ErrorMessage = message;
            return View(nameof(JSONImport), model);
        }

        /// <summary>
        /// Makes the branch (when given) the context's current one and puts its id and name in the
        /// ViewBag; false when there is no such branch.
        /// </summary>
        private async Task<bool> SetBranchAsync(int? branchId, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(branchId ?? _storageContext.BranchId, cancellationToken);
            if (branch == null)
                return false;
            _storageContext.BranchId = branch.Id;
            ViewBag.BranchId = branch.Id;
            ViewBag.BranchName = branch.Name;
            return true;
        }

        /// <summary>
        /// Writes the rows and, for each grid, a new grid pair holding its current rows and the new
        /// ones, as one new version of the current branch.
        /// </summary>
        private Task<int> SaveAsync(Dictionary<GridStorageItem, IEnumerable<GridRowStorageItem>> rowsByGrid,
            string reason, CancellationToken cancellationToken)
        {
            var pairs = new Dictionary<long, byte[]>();
            foreach (var (grid, rows) in rowsByGrid)
            {
                // Grids read are cached and shared, so the new state goes into a new instance.
                var newGrid = (GridStorageItem)Activator.CreateInstance(grid.GetType())!;
                foreach (var row in grid.BaseValues.Values.Concat(rows))
                {
                    newGrid.Set(row);
                }

                foreach (var row in rows)
                {
                    pairs[row.StorageKey.Key] = row.GetBytes();
                }

                pairs[grid.GridKey] = newGrid.GetBytes();
            }

            return _storagePairRepository.AddVersionAsync(_storageContext.BranchId, UserId, reason, pairs,
                cancellationToken);
        }

        private EditItemViewModel CreateEditModel(GridStorageItem grid, long itemId)
        {
            return new EditItemViewModel
            {
                GridKey = grid.GridKey,
                GridName = _storageKeyTypes.GetStorageKeyTypeStr(grid.GridKey),
                ItemId = itemId,
                ItemKey = grid.GetInnerStorageKey(itemId).Key,
                Values = _storageItemMetadata.GetDescriptions(grid.ValueType)
                    .Select(x => new EditItemValue { Name = x }).ToList()
            };
        }
    }
}
