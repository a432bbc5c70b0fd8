/*
 * Form model for a new branch, filled by both Create actions and posted back.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class BranchCreateModel
{
    /// <summary>
    /// No branch exists yet, so the main branch is created.
    /// </summary>
    public bool IsMainBranch { get; set; }

    /// <summary>
    /// Bound from SourceBranchList, whose values are branch ids as text.
    /// </summary>
    [Display(Name = "Source")]
    public int SourceBranchId { get; set; }

    public IEnumerable<SelectListItem> SourceBranchList { get; set; }

    [Required]
    public string Name { get; set; }

    public string Tags { get; set; }

    [Display(Name = "Type")]
    public BranchType BranchType { get; set; }

    public IEnumerable<SelectListItem> BranchTypeSelectList { get; set; }

    /// <summary>
    /// Starts true, so a new form begins with the branch active.
    /// </summary>
    [Display(Name = "Active")]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Set true by every Create action.
    /// </summary>
    public bool CanCreate { get; set; }
}
