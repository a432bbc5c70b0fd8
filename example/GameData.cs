/*
 * Declares the two grids the storage holds and the shape of their rows. Each grid gives its key
 * and row type, and the Grids table maps the same keys, 1 and 2, to those grid types.
 */
using Sellerix.Storage.Items.Attributes;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Example;

/// <summary>
/// The game data the storage holds: locations, and items found in them.
/// </summary>
public static class GameData
{
    public static readonly IReadOnlyDictionary<byte, Type> Grids = new Dictionary<byte, Type>
    {
        [1] = typeof(Locations),
        [2] = typeof(Items)
    };
}

public class LocationRow : GridRowStorageItem
{
    /// <summary>
    /// The Data index gives each value's column position in the row.
    /// </summary>
    [Data(0)] public string Name { get; set; }
    [Data(1)] public int Level { get; set; }
}

public class Locations : GridStorageItem
{
    public override byte GridKey => 1;
    public override Type ValueType => typeof(LocationRow);
}

public class ItemRow : GridRowStorageItem
{
    [Data(0)] public string Name { get; set; }
    [Data(1)] public int Price { get; set; }

    /// <summary>
    /// Holds a Locations row id; RelatedGrid names that grid and its Name column.
    /// </summary>
    [Data(2), RelatedGrid(typeof(Locations), nameof(LocationRow.Name))]
    public long LocationId { get; set; }
}

public class Items : GridStorageItem
{
    public override byte GridKey => 2;
    public override Type ValueType => typeof(ItemRow);
}
