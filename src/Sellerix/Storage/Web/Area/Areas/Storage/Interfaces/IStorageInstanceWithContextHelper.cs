/*
 * Declares context-bound lookups: a grid item by byte key, view values for a related grid, and a
 * storage item built from a key, version and raw bytes.
 */
using System.Collections.Generic;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Attributes;
using Sellerix.Storage.Items.Grids;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;

public interface IStorageInstanceWithContextHelper
{
    /// <summary>
    /// The version is optional, so callers may omit it.
    /// </summary>
    GridStorageItem TryGetGridStorageItem(byte key, int? storageItemVersion = null);

    Dictionary<string, string> GetViewValuesFromRelatedGrid(RelatedGridAttribute relatedGridAttribute,
        int storageItemVersion, bool isDetailed = true);

    BaseStorageItem GetStorageItem(long key, int version, byte[] bytes);
}
