/*
 * Serializes StorageInfo records for the byte parser as four fields in a fixed order: a long grid
 * key, a byte type, a byte index and a string text. Each field is handled by a shared simple type
 * taken from BaseLibrary. Read must consume the stream in the same order that WriteData produces
 * it. IsObjectsChanged reuses the same field types to detect changes.
 */
using System;
using System.IO;
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser.DataTypes.Simple;
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Common.StorageDataTypes
{
    public class StorageInfoDataType : BaseDataType<StorageInfo>
    {
        private readonly LongDataType _keyDataType = BaseLibrary.Long;
        private readonly ByteDataType _typeDataType = BaseLibrary.Byte;
        private readonly ByteDataType _indexDataType = BaseLibrary.Byte;
        private readonly StringDataType _textDataType = BaseLibrary.String;

        public override StorageInfo DefaultObject => new StorageInfo();
        /// <summary>
        /// The reported size is the sum of the four field types' sizes, cast to byte.
        /// </summary>
        public override byte Size => (byte) (_keyDataType.Size + _typeDataType.Size + _indexDataType.Size + _textDataType.Size);

        protected override StorageInfo Read(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so this reads key, type, index, then text,
            // matching WriteData; reordering the arguments would misread the stream.
            return new StorageInfo(_keyDataType.ReadData(reader),
                _typeDataType.ReadData(reader), 
                _indexDataType.ReadData(reader),
                _textDataType.ReadData(reader));
        }

        public override void WriteData(BinaryWriter writer, StorageInfo data)
        {
            _keyDataType.WriteData(writer, data.StorageGridKey);
            _typeDataType.WriteData(writer, data.Type);
            _indexDataType.WriteData(writer, data.Index);
            // A null Text is written as an empty string rather than passed to the string type as
            // null.
            _textDataType.WriteData(writer, data.Text ?? string.Empty);
        }

        public override bool IsObjectsChanged(StorageInfo oldObj, StorageInfo newObj)
        {
            // Both objects are dereferenced, so neither may be null; the check returns true at the
            // first field that differs.
            if (_keyDataType.IsObjectsChanged(oldObj.StorageGridKey, newObj.StorageGridKey))
            {
                return true;
            }
            if (_typeDataType.IsObjectsChanged(oldObj.Type, newObj.Type))
            {
                return true;
            }
            if (_indexDataType.IsObjectsChanged(oldObj.Index, newObj.Index))
            {
                return true;
            }
            if (_textDataType.IsObjectsChanged(oldObj.Text, newObj.Text))
            {
                return true;
            }
            
            return false;
        }

        public override StorageInfo CustomParse(string value)
        {
            // The input string is ignored, and every call returns a new default StorageInfo.
            return new StorageInfo();
        }
    }
}
