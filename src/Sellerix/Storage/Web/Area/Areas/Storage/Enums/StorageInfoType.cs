/*
 * Byte-backed enum that tells grid-level info from row-level info, numbered from 1, so a default
 * value of zero matches no member.
 */
namespace Sellerix.Storage.Web.Area.Areas.Storage.Enums;

public enum StorageInfoType : byte
{
    Grid = 1,
    Row = 2
}
