/*
 * Contract that reads storage item metadata for a type: its base data types and its descriptions.
 */
using System;
using System.Collections.Generic;
using Sellerix.ByteParser.DataTypes;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Helpers
{
    public interface IStorageItemMetadata
    {
        IReadOnlyList<BaseDataType> GetBaseDataTypes(Type t);

        IReadOnlyList<string> GetDescriptions(Type t);
    }
}
