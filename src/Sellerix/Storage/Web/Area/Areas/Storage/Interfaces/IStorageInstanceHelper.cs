/*
 * Declares helpers that build storage items: a localized item from a key, language code, property
 * index and value, and grid row items from a grid item and an id.
 */
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Interfaces.Items;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;

public interface IStorageInstanceHelper
{
    LocalizedSI CreateLocalized(StorageKey storageKey, string languageCode, byte propertyIndex, string value);

    /// <summary>
    /// The bool result reports success; on success the out values carry the new row item and its
    /// inner storage key.
    /// </summary>
    bool TryInitGRSI(GridStorageItem gridStorageItem, string id, string[] strings, string[] stringDetails,
        out GridRowStorageItem gridRowStorageItem, out IStorageKey innerStorageKey);

    /// <summary>
    /// Same try-pattern as the overload above, but takes the values as objects and a single details
    /// string.
    /// </summary>
    bool TryInitGRSI(GridStorageItem gridStorageItem, string id, object[] objects, string stringDetails,
        out GridRowStorageItem gridRowStorageItem, out IStorageKey innerStorageKey);
}
