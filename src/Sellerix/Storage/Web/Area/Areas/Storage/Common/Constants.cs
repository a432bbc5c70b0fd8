/*
 * Holds role name strings for storage and branch permissions: view and edit roles for each, plus a
 * branch wipe role.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Common;

public static class Constants
{
    public const string ViewRole = "StorageView";
    public const string EditRole = "StorageEdit";
    public const string BranchViewRole = "BranchView";
    public const string BranchEditRole = "BranchEdit";
    public const string BranchWipeRole = "BranchWipe";
}
