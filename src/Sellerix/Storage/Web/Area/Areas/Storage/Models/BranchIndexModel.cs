/*
 * List page model: the branch grid and whether adding and wiping are allowed.
 */
using Sellerix.JqGrid;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class BranchIndexModel
{
    public bool CanAdd { get; set; }
    public bool CanWipe { get; set; }
    public JqGridModel Grid { get; set; }
}
