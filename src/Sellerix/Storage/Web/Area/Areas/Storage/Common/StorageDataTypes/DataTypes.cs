/*
 * Registers the StorageInfo serializer in the byte parser's shared BaseLibrary each time Init is
 * called.
 */
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes.Simple;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Common.StorageDataTypes
{
    public static class DataTypes
    {
        public static void Init()
        {
            BaseLibrary.Add(new StorageInfoDataType());
        }
    }
}
