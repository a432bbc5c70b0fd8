using Sellerix.Storage.Web.Area.Areas.Storage.Enums;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

/// <summary>
/// An item a version wrote, beside its value before.
/// </summary>
public class StoragePairChangeModel
{
    public long Key { get; set; }
    public string Name { get; set; }
    public bool IsGrid { get; set; }
    public StoragePreviousValueStatus Status { get; set; }
    public int? PreviousVersion { get; set; }
    public string PreviousValue { get; set; }
    public string Value { get; set; }
}
