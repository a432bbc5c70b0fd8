/*
 * Declares the branch operations the storage area depends on: counting and reading branches,
 * creating main and derived branches, updating and deleting them, and listing branch names and
 * storage items. It also covers managing documents whose names come from branch names. Most data
 * calls are asynchronous and take a cancellation token, while the document-name and
 * document-management calls are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Sellerix.Authorization.Web.DAL.Models.Core;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.DTO;

// Ветки
namespace Sellerix.Storage.Web.Area.Areas.Storage.Services
{
    public interface IBranchService
    {
        /// <summary>
        /// This is synchronous and takes no token, unlike CreateMainBranchAsync, which also takes
        /// the creating user and a color index.
        /// </summary>
        Branch CreateDraftMainBranch();
        Task<int> GetBranchCountAsync(CancellationToken cancellationToken);
        Task<List<Branch>> GetAllBranchesAsync(CancellationToken cancellationToken);
        Task<Branch> GetBranchAsync(int branchId, CancellationToken cancellationToken);
        Task<bool> ValidateBranchTagsAsync(int branchId, string tags, CancellationToken cancellationToken);
        /// <summary>
        /// Both creation methods return the branch paired with an extra int.
        /// </summary>
        Task<(Branch, int)> CreateMainBranchAsync(Guid userId, string branchColorIndex,
            CancellationToken cancellationToken);
        /// <summary>
        /// The new branch is based on the branch given by sourceBranchId, and the color index is
        /// passed as a string.
        /// </summary>
        Task<(Branch, int)> CreateBranchAsync(Guid userId, int sourceBranchId, string branchName,
            bool branchIsActive, string branchColorIndex, string branchTags, BranchType branchType, CancellationToken cancellationToken);
        Task<int> UpdateBranchAsync(Branch branchData, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the deleting user's id along with the branch id.
        /// </summary>
        Task DeleteBranchAsync(int branchId, Guid deletedBy, CancellationToken cancellationToken);
        Task<List<BranchNameDTO>> GetBranchNamesAsync(bool activeOnly, CancellationToken cancellationToken);
        Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken);
        /// <summary>
        /// The caller supplies its own UserManager instead of the service holding one, and
        /// UpdateUserRoleList follows the same pattern.
        /// </summary>
        Task<List<StorageItemDTO>> GetStorageItemsAsync(UserManager<ApplicationUser> userManager, int branchId,
            CancellationToken cancellationToken);
        string GetBranchDocName(string branchName);
        string GetBranchDocName(string docName, string branchName);
        /// <summary>
        /// These document calls return nothing, so any failure can only surface as an exception.
        /// </summary>
        void CreateBranchGoogleDocFromParent(string branchName, string parentBranchName, string envName);
        void CreateBranchLocalizationGoogleDoc(string branchName, string parentBranchName, string envName);
        void RenameBranchGoogleDoc(string oldName, string newName);
        void ArchiveBranchGoogleDoc(string branchName);
        void DeleteBranchGoogleDoc(string branchName);
        /// <summary>
        /// Takes no branch id, so its scope is not limited to a single branch.
        /// </summary>
        Task WipeAllAsync(CancellationToken cancellationToken);
        Task UpdateUserRoleList(int branchId, UserManager<ApplicationUser> userManager, CancellationToken cancellationToken);
    }

}
