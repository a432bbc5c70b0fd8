/*
 * Implements IStorageItemMetadata by forwarding each call to a singleton per-type cache, one for
 * data types and one for descriptions, so callers reach this metadata through the interface.
 */
using System;
using System.Collections.Generic;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Storage.StorageTypeCache;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Helpers
{
    public class StorageItemMetadata : IStorageItemMetadata
    {
        public IReadOnlyList<BaseDataType> GetBaseDataTypes(Type t)
        {
            return DataTypeStorageTypeCache.Instance.Get(t);
        }
     
        public IReadOnlyList<string> GetDescriptions(Type t)
        {
            return DescriptionStorageTypeCache.Instance.Get(t);
        }
    }
}
