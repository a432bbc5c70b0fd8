using System;
using System.Collections.Generic;
using Sellerix.ByteParser.DataTypes;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Helpers
{
    /// <summary>
    /// Supplies a type's column data types and descriptions for display.
    /// </summary>
    public interface IStorageItemMetadata
    {
        IReadOnlyList<BaseDataType> GetBaseDataTypes(Type t);

        IReadOnlyList<string> GetDescriptions(Type t);
    }
}
