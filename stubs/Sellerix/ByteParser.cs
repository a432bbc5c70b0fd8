// Stand-in for the maker's Sellerix.ByteParser library (not to be had): the binary data types
// that storage items are written and read with. Only the members the area and the other stubs call.
using System.Collections.Concurrent;
using System.Globalization;
using Sellerix.ByteParser.DataTypes;
using Sellerix.ByteParser.DataTypes.Simple;

namespace Sellerix.ByteParser
{
    /// <summary>
    /// The registered data types, one for each source type.
    /// </summary>
    public static class BaseLibrary
    {
        private static readonly ConcurrentDictionary<Type, BaseDataType> Types = new();

        public static readonly LongDataType Long = Add(new LongDataType());
        public static readonly IntDataType Int = Add(new IntDataType());
        public static readonly ByteDataType Byte = Add(new ByteDataType());
        public static readonly BoolDataType Bool = Add(new BoolDataType());
        public static readonly FloatDataType Float = Add(new FloatDataType());
        public static readonly StringDataType String = Add(new StringDataType());

        public static T Add<T>(T dataType) where T : BaseDataType
        {
            Types[dataType.GetSourceType] = dataType;
            return dataType;
        }

        /// <summary>
        /// Null when no data type is registered for the type.
        /// </summary>
        public static BaseDataType GetValue(Type type) => Types.GetValueOrDefault(type);
    }
}

namespace Sellerix.ByteParser.DataTypes
{
    public abstract class BaseDataType
    {
        public abstract Type GetSourceType { get; }
        public abstract byte Size { get; }
        public abstract object ReadObject(BinaryReader reader);
        public abstract void WriteObject(BinaryWriter writer, object data);
        public abstract object ParseObject(string value);

        public virtual string ToViewString(object data) => Convert.ToString(data, CultureInfo.InvariantCulture) ?? "";
    }

    public abstract class BaseDataType<T> : BaseDataType
    {
        public abstract T DefaultObject { get; }
        public override Type GetSourceType => typeof(T);

        protected abstract T Read(BinaryReader reader);
        public T ReadData(BinaryReader reader) => Read(reader);
        public abstract void WriteData(BinaryWriter writer, T data);
        public abstract T CustomParse(string value);

        public virtual bool IsObjectsChanged(T oldObj, T newObj) => !EqualityComparer<T>.Default.Equals(oldObj, newObj);

        public override object ReadObject(BinaryReader reader) => Read(reader);
        public override void WriteObject(BinaryWriter writer, object data) => WriteData(writer, data is null ? DefaultObject : (T)data);
        public override object ParseObject(string value) => CustomParse(value);
    }
}

namespace Sellerix.ByteParser.DataTypes.Simple
{
    public class LongDataType : BaseDataType<long>
    {
        public override long DefaultObject => 0;
        public override byte Size => sizeof(long);
        protected override long Read(BinaryReader reader) => reader.ReadInt64();
        public override void WriteData(BinaryWriter writer, long data) => writer.Write(data);
        public override long CustomParse(string value) => long.Parse(value, CultureInfo.InvariantCulture);
    }

    public class IntDataType : BaseDataType<int>
    {
        public override int DefaultObject => 0;
        public override byte Size => sizeof(int);
        protected override int Read(BinaryReader reader) => reader.ReadInt32();
        public override void WriteData(BinaryWriter writer, int data) => writer.Write(data);
        public override int CustomParse(string value) => int.Parse(value, CultureInfo.InvariantCulture);
    }

    public class ByteDataType : BaseDataType<byte>
    {
        public override byte DefaultObject => 0;
        public override byte Size => sizeof(byte);
        protected override byte Read(BinaryReader reader) => reader.ReadByte();
        public override void WriteData(BinaryWriter writer, byte data) => writer.Write(data);
        public override byte CustomParse(string value) => byte.Parse(value, CultureInfo.InvariantCulture);
    }

    public class BoolDataType : BaseDataType<bool>
    {
        public override bool DefaultObject => false;
        public override byte Size => sizeof(bool);
        protected override bool Read(BinaryReader reader) => reader.ReadBoolean();
        public override void WriteData(BinaryWriter writer, bool data) => writer.Write(data);
        public override bool CustomParse(string value) => value == "1" || bool.Parse(value);
    }

    public class FloatDataType : BaseDataType<float>
    {
        public override float DefaultObject => 0;
        public override byte Size => sizeof(float);
        protected override float Read(BinaryReader reader) => reader.ReadSingle();
        public override void WriteData(BinaryWriter writer, float data) => writer.Write(data);
        public override float CustomParse(string value) => float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Length-prefixed UTF-8 text; its size is not fixed, so Size is zero.
    /// </summary>
    public class StringDataType : BaseDataType<string>
    {
        public override string DefaultObject => string.Empty;
        public override byte Size => 0;
        protected override string Read(BinaryReader reader) => reader.ReadString();
        public override void WriteData(BinaryWriter writer, string data) => writer.Write(data ?? string.Empty);
        public override string CustomParse(string value) => value ?? string.Empty;
    }
}
