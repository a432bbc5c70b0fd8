/*
 * Serves the branch pages on top of the branch service. Lists and forms read branches through it,
 * while Create, Edit and Delete save to the database first and only then touch the branch's Google
 * documents. Most changing actions carry their own role attribute on top of the controller's. The
 * CanAdd, CanEdit, CanDelete and CanWipe flags come from the same roles and are handed to the
 * views. Role checkboxes post back as a dictionary keyed by user id, and the post action turns it
 * into one comma-separated role list per user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.JqGrid;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Web.Area.Areas.Storage.Common;
using Sellerix.Storage.Web.Area.Areas.Storage.DAL;
using Sellerix.Storage.Web.Area.Areas.Storage.Models;
using Sellerix.Storage.Web.Area.Areas.Storage.Services;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Controllers
{
    /// <summary>
    /// The storage branches: list, create, details, edit, delete, wipe of the deleted ones, the
    /// storage cache, and the users' roles on a branch. Viewing needs BranchView; changes need
    /// BranchEdit, the wipe BranchWipe.
    /// </summary>
    [BranchControllerAuthorize]
    public class BranchController : BaseStorageController
    {
        /// <summary>
        /// The per-branch storage roles shown and set on ManageBranchRoles.
        /// </summary>
        private static readonly string[] BranchRoles = [Constants.ViewRole, Constants.EditRole];

        private readonly IBranchService _branchService;
        private readonly IStorageItemInstance _storageItemInstance;
        private readonly IStorageBranchRepositoryService _branchRepositoryService;
        private readonly IWebHostEnvironment _environment;

        public BranchController(UserManager<ApplicationUser> userManager, IBranchService branchService,
            IStorageItemInstance storageItemInstance, IStorageBranchRepositoryService branchRepositoryService,
            IWebHostEnvironment environment) : base(userManager)
        {
            _branchService = branchService;
            _storageItemInstance = storageItemInstance;
            _branchRepositoryService = branchRepositoryService;
            _environment = environment;
        }

        /// <summary>
        /// True for BranchEdit holders; it drives the add, edit and delete flags of the view
        /// models.
        /// </summary>
        private bool CanEdit => User.IsInRole(Constants.BranchEditRole);

        /// <summary>
        /// The live branches, each linking to its details and its storage.
        /// </summary>
        public async Task<IActionResult> Index(CancellationToken cancellationToken)
        {
            // Only live branches, in id order; deleted ones are still reachable by id through
            // Details.
            var branches = await _branchService.GetAllBranchesAsync(cancellationToken);
            // Each row's cells follow the Columns order, and names and storage links are HTML
            // content with encoded text.
            var grid = new JqGridModel
            {
                Id = "branches",
                Columns = ["Name", "Tags", "Type", "Active", "Storage"],
                Rows = branches.Select(x => new object[]
                {
                    Link(x.Name, Url.Action("Details", "Branch", new { area = "Storage", id = x.Id })),
                    x.Tags, x.BranchType, x.IsActive,
                    Link("Storage", Url.Action("Index", "Storage", new { area = "Storage", id = x.Id }))
                }).ToList()
            };
            return View(new BranchIndexModel
            {
                CanAdd = CanEdit, CanWipe = User.IsInRole(Constants.BranchWipeRole), Grid = grid
            });
        }

        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> Create(CancellationToken cancellationToken)
        {
            // The count includes deleted branches, so once any branch has been stored the
            // main-branch form is never offered again.
            if (await _branchService.GetBranchCountAsync(cancellationToken) == 0)
            {
                // An unsaved draft that only supplies the form's name and active values.
                var main = _branchService.CreateDraftMainBranch();
                return View(new BranchCreateModel { IsMainBranch = true, Name = main.Name, IsActive = main.IsActive, CanCreate = true });
            }
            var model = new BranchCreateModel { CanCreate = true };
            await FillCreateListsAsync(model, cancellationToken);
            return View(model);
        }

        /// <summary>
        /// The main branch when there is none yet (the form then posts nothing), else a branch
        /// from the chosen source, with its Google docs copied from the source's.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> Create(BranchCreateModel model, CancellationToken cancellationToken)
        {
            // Same count check as the form. With no branch at all, the posted fields are ignored
            // and the main branch is made with color index "0".
            if (await _branchService.GetBranchCountAsync(cancellationToken) == 0)
            {
                var (main, _) = await _branchService.CreateMainBranchAsync(UserId, "0", cancellationToken);
                return RedirectToAction(nameof(Details), new { id = main.Id });
            }
            // The new branch has no id yet, so 0 is passed as the id to leave out of the
            // comparison.
            if (!await _branchService.ValidateBranchTagsAsync(0, model.Tags, cancellationToken))
            {
                ModelState.AddModelError(nameof(model.Tags), "Tag is already used by another branch");
            }
            // GetBranchAsync also returns deleted branches, hence the IsDeleted check; a missing
            // or deleted source is a form error.
            var source = await _branchService.GetBranchAsync(model.SourceBranchId, cancellationToken);
            if (source == null || source.IsDeleted)
            {
                ModelState.AddModelError(nameof(model.SourceBranchId), "Choose a source branch");
            }
            // A missing Name also ends here through its Required attribute. The lists are refilled
            // because they aren't posted back.
            if (!ModelState.IsValid)
            {
                model.CanCreate = true;
                await FillCreateListsAsync(model, cancellationToken);
                return View(model);
            }
            // source can't be null at this point, because that case added a model error and
            // returned above.
            var (branch, _) = await _branchService.CreateBranchAsync(UserId, source.Id, model.Name, model.IsActive,
                "0", model.Tags, model.BranchType, cancellationToken);
            // The documents are copied after the branch is saved, so a missing parent document
            // throws with the branch already stored.
            _branchService.CreateBranchGoogleDocFromParent(branch.Name, source.Name, _environment.EnvironmentName);
            _branchService.CreateBranchLocalizationGoogleDoc(branch.Name, source.Name, _environment.EnvironmentName);
            return RedirectToAction(nameof(Details), new { id = branch.Id });
        }

        private async Task FillCreateListsAsync(BranchCreateModel model, CancellationToken cancellationToken)
        {
            // Only live, active branches may be a source. The values are ids as text, so the
            // choice binds to SourceBranchId.
            model.SourceBranchList = (await _branchService.GetBranchNamesAsync(true, cancellationToken))
                .Select(x => new SelectListItem(x.Name, x.BranchId.ToString())).ToList();
            // Each branch type's name is both the text and the value, and binding parses it back
            // into the enum.
            model.BranchTypeSelectList = Enum.GetValues<BranchType>()
                .Select(x => new SelectListItem(x.ToString(), x.ToString())).ToList();
        }

        public IActionResult Cancel()
        {
            return RedirectToAction(nameof(Index));
        }

        public async Task<IActionResult> Details(int id, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(id, cancellationToken);
            if (branch == null)
            {
                return NotFound();
            }
            // The name lookup is keyed by user id text; an id with no user gives a null name.
            var deletedBy = branch.DeletedBy == null ? null
                : (await UserManager.GetUserNamesAsync([branch.DeletedBy.Value], cancellationToken))
                    .GetValueOrDefault(branch.DeletedBy.Value.ToString());
            // CanView is always true here, and delete rights follow the edit role.
            return View(new BranchDetailsModel
            {
                Id = branch.Id, Name = branch.Name, Tags = branch.Tags, IsActive = branch.IsActive,
                BranchType = branch.BranchType, IsMainBranch = branch.IsMainBranch,
                GoogleDocName = _branchService.GetBranchDocName(branch.Name),
                IsDeleted = branch.IsDeleted, DeletedBy = deletedBy, DeletedTimestamp = branch.DeletedTimestamp,
                CanEdit = CanEdit, CanDelete = CanEdit, CanView = true
            });
        }

        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> Edit(int id, string backRoute, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(id, cancellationToken);
            if (branch == null)
            {
                return NotFound();
            }
            ViewData["backRoute"] = backRoute;
            return View(branch);
        }

        /// <summary>
        /// Saves name, tags and active; a new name renames the branch's Google doc.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> Edit(int id, Branch model, string backRoute, CancellationToken cancellationToken)
        {
            // Loaded untracked, so branch keeps the stored name for the rename check after the
            // update.
            var branch = await _branchService.GetBranchAsync(id, cancellationToken);
            if (branch == null)
            {
                return NotFound();
            }
            // The route id wins over any posted Id, so the update goes to the branch in the
            // address.
            model.Id = id;
            // Tags are checked only when a name is present, so an empty name reports a single
            // error.
            if (string.IsNullOrWhiteSpace(model.Name))
            {
                ModelState.AddModelError(nameof(model.Name), "The Name field is required.");
            }
            else if (!await _branchService.ValidateBranchTagsAsync(id, model.Tags, cancellationToken))
            {
                ModelState.AddModelError(nameof(model.Tags), "Tag is already used by another branch");
            }
            if (!ModelState.IsValid)
            {
                ViewData["backRoute"] = backRoute;
                return View(model);
            }
            // Only name, tags and active are copied onto the stored branch; the other posted
            // fields are dropped.
            await _branchService.UpdateBranchAsync(model, cancellationToken);
            if (model.Name != branch.Name)
            {
                _branchService.RenameBranchGoogleDoc(branch.Name, model.Name);
            }
            // "details" returns to the branch page; any other value, null included, returns to the
            // list.
            return backRoute == "details" ? RedirectToAction(nameof(Details), new { id }) : RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Marks the branch deleted and moves its Google docs to the archive.
        /// </summary>
        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> Delete(int id, CancellationToken cancellationToken)
        {
            var branch = await _branchService.GetBranchAsync(id, cancellationToken);
            if (branch == null)
            {
                return NotFound();
            }
            // The branch is marked deleted in the database first; the documents move only if that
            // save succeeds.
            await _branchService.DeleteBranchAsync(id, UserId, cancellationToken);
            _branchService.ArchiveBranchGoogleDoc(branch.Name);
            return RedirectToAction(nameof(Index));
        }

        [BranchControllerAuthorize(Roles = Constants.BranchWipeRole)]
        public async Task<IActionResult> Wipe(CancellationToken cancellationToken)
        {
            // Acts on every branch marked deleted and takes no id.
            await _branchService.WipeAllAsync(cancellationToken);
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Clears the storage item cache. It has only the controller-wide attribute and no role of
        /// its own.
        /// </summary>
        public IActionResult ClearAll()
        {
            _storageItemInstance.ClearCache();
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Each user's storage roles on the branch as checkboxes; only an editor may save them.
        /// </summary>
        public async Task<IActionResult> ManageBranchRoles(int id, CancellationToken cancellationToken)
        {
            // The service refresh runs before the roles are read, so the grid shows the refreshed
            // list.
            await _branchService.UpdateUserRoleList(id, UserManager, cancellationToken);
            var userRoles = await _branchRepositoryService.GetBranchUserRolesAsync(id, cancellationToken);
            var canEdit = CanEdit;
            // The columns are the user name and then one per entry of BranchRoles. Each checkbox
            // is named roles[userId] with the role as its value, so checked boxes post as one
            // array per user.
            var grid = new JqGridModel
            {
                Id = "branchUserRoles",
                Columns = ["User", .. BranchRoles],
                Rows = userRoles.Select(x =>
                {
                    var roles = SplitRoles(x.Roles);
                    // A box is checked when the stored list holds the role. Boxes are disabled for
                    // non-editors, who also get no EditUrl.
                    return new object[] { x.UserName }.Concat(BranchRoles.Select(role =>
                        (object)CheckBox($"roles[{x.UserId}]", role, roles.Contains(role), canEdit))).ToArray();
                }).ToList(),
                EditUrl = canEdit ? Url.Action(nameof(ManageBranchRoles), new { id }) : null
            };
            return View(new UserBranchRoleModel { BranchId = id, UserBranchRoleJqModel = grid });
        }

        /// <summary>
        /// Unchecked users post nothing, so every user of the branch is set: absent means no roles.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [BranchControllerAuthorize(Roles = Constants.BranchEditRole)]
        public async Task<IActionResult> ManageBranchRoles(int id, Dictionary<string, string[]> roles,
            CancellationToken cancellationToken)
        {
            // Only users already listed for the branch are updated; posted ids outside that list
            // are ignored.
            foreach (var userRole in await _branchRepositoryService.GetBranchUserRolesAsync(id, cancellationToken))
            {
                var userRoles = roles.GetValueOrDefault(userRole.UserId) ?? [];
                // Roles keep BranchRoles order and unknown values are dropped. Posting EditRole,
                // ViewRole and an unknown value stores ViewRole,EditRole.
                await _branchRepositoryService.SetBranchUserRolesAsync(id, userRole.UserId,
                    string.Join(",", BranchRoles.Where(userRoles.Contains)), cancellationToken);
            }
            return RedirectToAction(nameof(ManageBranchRoles), new { id });
        }

        /// <summary>
        /// Entries are trimmed and empty ones dropped, so " a, ,b" gives {a, b}; null gives an
        /// empty set.
        /// </summary>
        private static HashSet<string> SplitRoles(string roles) =>
            (roles ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToHashSet();

        /// <summary>
        /// The text is HTML-encoded when appended, and a null text gives an empty link.
        /// </summary>
        private static IHtmlContent Link(string text, string url)
        {
            var link = new TagBuilder("a");
            link.Attributes["href"] = url;
            link.InnerHtml.Append(text ?? "");
            return link;
        }

        private static IHtmlContent CheckBox(string name, string value, bool isChecked, bool enabled)
        {
            // A self-closing input. checked and disabled are added only when true, because their
            // mere presence turns them on.
            var input = new TagBuilder("input") { TagRenderMode = TagRenderMode.SelfClosing };
            input.Attributes["type"] = "checkbox";
            input.Attributes["name"] = name;
            input.Attributes["value"] = value;
            if (isChecked)
            {
                input.Attributes["checked"] = "checked";
            }
            if (!enabled)
            {
                input.Attributes["disabled"] = "disabled";
            }
            return input;
        }
    }
}
