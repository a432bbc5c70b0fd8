namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

/// <summary>
/// A column's name and its stored info text.
/// </summary>
public class StorageInfoModel
{
    public string Name { get; set; }
    public string Text { get; set; }
}
