/*
 * Read-only view of one branch, deleted ones included, with the user's rights.
 */
using System.ComponentModel.DataAnnotations;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class BranchDetailsModel : IBranchDetailsModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Tags { get; set; }

    [Display(Name = "Active")]
    public bool IsActive { get; set; }

    [Display(Name = "Type")]
    public BranchType BranchType { get; set; }

    [Display(Name = "Google doc")]
    public string GoogleDocName { get; set; }

    [Display(Name = "Deleted")]
    public bool IsDeleted { get; set; }

    /// <summary>
    /// The deleting user's name, or null when the branch is live or the user is unknown.
    /// </summary>
    [Display(Name = "Deleted by")]
    public string DeletedBy { get; set; }

    /// <summary>
    /// Unix seconds of the deletion; null while the branch is live.
    /// </summary>
    public int? DeletedTimestamp { get; set; }
    public bool CanEdit { get; set; }
    public bool CanDelete { get; set; }
    public bool CanView { get; set; }
    public bool IsMainBranch { get; set; }
}
