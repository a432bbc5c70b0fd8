using Microsoft.AspNetCore.Mvc;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Models;

public class EditItemViewModel
{
    public byte GridKey { get; set; }
    public string GridName { get; set; }

    /// <summary>
    /// The row's key inside its grid.
    /// </summary>
    public long ItemId { get; set; }

    /// <summary>
    /// The row's storage key.
    /// </summary>
    public long ItemKey { get; set; }

    public List<EditItemValue> Values { get; set; } = [];
}

public class EditItemValue
{
    [HiddenInput(DisplayValue = true)]
    public string Name { get; set; }

    public string Value { get; set; }
}
