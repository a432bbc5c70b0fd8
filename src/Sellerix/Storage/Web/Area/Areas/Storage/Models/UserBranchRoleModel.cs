/*
 * A branch id and its grid of user-role checkboxes.
 */
using Sellerix.JqGrid;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class UserBranchRoleModel
{
    public int BranchId { get; set; }
    public JqGridModel UserBranchRoleJqModel { get; set; }
}
