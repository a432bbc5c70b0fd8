/*
 * Byte-backed status for a value against its previous one (changed, unchanged or added), numbered
 * 1 to 3, so zero matches no member.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Enums;

public enum StoragePreviousValueStatus : byte
{
    Changed = 1,
    Unchanged = 2,
    Added = 3
}
