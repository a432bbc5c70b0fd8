// Stand-in for the maker's Sellerix.Storage library (not to be had): storage keys, items, grids of
// rows and their metadata. Grids are keyed by a one-byte grid id; a row's key is
// (inner key << 8) | grid id. Only the members the area calls.
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Extensions;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Interfaces.Items;
using Sellerix.Storage.Interfaces.Items.Grids;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Attributes;

namespace Sellerix.Storage
{
    public static class Storage
    {
        /// <summary>
        /// Language of the texts that storage items show.
        /// </summary>
        public static string Language { get; set; } = "EN";
    }
}

namespace Sellerix.Storage.Interfaces.Items
{
    public interface IStorageKey
    {
        long Key { get; }
    }

    public interface IStorageItem
    {
        IStorageKey StorageKey { get; }
        int Version { get; }
        byte[] GetBytes();
    }
}

namespace Sellerix.Storage.Interfaces.Items.Grids
{
    public interface IGridStorageItem : IStorageItem
    {
        byte GridKey { get; }
        Type ValueType { get; }
    }
}

namespace Sellerix.Storage.Interfaces
{
    /// <summary>
    /// Reads storage items as they stood at a version: branchVersion picks the branch's line of
    /// versions, storageItemVersion (when given) a version on it.
    /// </summary>
    public interface IStorageItemInstance
    {
        IGridStorageItem GetGrid(Type gridType, int branchVersion, int? storageItemVersion = null);
        IStorageItem Get(IStorageKey key, Type itemType, int branchVersion, int storageItemVersion);

        /// <summary>
        /// Drops the cached items; the next read comes from the database.
        /// </summary>
        void ClearCache();
    }

    public interface IStorageHelper
    {
        /// <summary>
        /// Grid types by their grid id.
        /// </summary>
        IReadOnlyDictionary<byte, Type> GsiDict { get; }
    }
}

namespace Sellerix.Storage.Items.Attributes
{
    /// <summary>
    /// Marks a stored column; Index orders the columns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataAttribute(byte index) : Attribute
    {
        public byte Index { get; } = index;
    }

    /// <summary>
    /// The column holds an inner key of a row of StorageGrid, shown by that row's DisplayProperty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelatedGridAttribute(Type storageGrid, string displayProperty) : Attribute
    {
        public Type StorageGrid { get; } = storageGrid;
        public string DisplayProperty { get; } = displayProperty;
    }
}

namespace Sellerix.Storage.StorageTypeCache
{
    /// <summary>
    /// The data types of a type's [Data] columns, in column order.
    /// </summary>
    public class DataTypeStorageTypeCache
    {
        public static DataTypeStorageTypeCache Instance { get; } = new();
        private readonly ConcurrentDictionary<Type, BaseDataType[]> _cache = new();

        public BaseDataType[] Get(Type type) => _cache.GetOrAdd(type, t => Columns(t)
            .Select(p => BaseLibrary.GetValue(p.PropertyInfo.PropertyType)
                         ?? throw new InvalidOperationException($"No data type for {t.Name}.{p.PropertyInfo.Name}"))
            .ToArray());

        internal static CachedProperty<DataAttribute>[] Columns(Type type) =>
            type.GetCachedProperties<DataAttribute>(list => list.OrderBy(x => x.AttributeT.Index).ToList());
    }

    /// <summary>
    /// The descriptions of a type's [Data] columns: their [Description], else the property name.
    /// </summary>
    public class DescriptionStorageTypeCache
    {
        public static DescriptionStorageTypeCache Instance { get; } = new();
        private readonly ConcurrentDictionary<Type, string[]> _cache = new();

        public string[] Get(Type type) => _cache.GetOrAdd(type, t => DataTypeStorageTypeCache.Columns(t)
            .Select(p => p.PropertyInfo.GetCustomAttribute<DescriptionAttribute>()?.Description ?? p.PropertyInfo.Name)
            .ToArray());
    }
}

namespace Sellerix.Storage.Items
{
    public class StorageKey(long key) : IStorageKey, IEquatable<StorageKey>
    {
        public long Key { get; } = key;

        /// <summary>
        /// The row's key inside its grid: the key without its grid id byte.
        /// </summary>
        public long GetInnerKey => Key >> 8;

        public bool Equals(StorageKey other) => other is not null && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as StorageKey);
        public override int GetHashCode() => Key.GetHashCode();
        public override string ToString() => Key.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An item whose columns are its [Data] properties, written one after another by their data types.
    /// </summary>
    public abstract class BaseStorageItem : IStorageItem
    {
        public IStorageKey StorageKey { get; set; }
        public int Version { get; set; }

        public BaseDataType[] BaseDataTypes => StorageTypeCache.DataTypeStorageTypeCache.Instance.Get(GetType());
        public string[] Descriptions => StorageTypeCache.DescriptionStorageTypeCache.Instance.Get(GetType());

        public object[] Data
        {
            get => StorageTypeCache.DataTypeStorageTypeCache.Columns(GetType()).Select(p => p.PropertyInfo.GetValue(this)).ToArray();
            set
            {
                var columns = StorageTypeCache.DataTypeStorageTypeCache.Columns(GetType());
                for (var i = 0; i < columns.Length; i++)
                {
                    columns[i].PropertyInfo.SetValue(this, value[i]);
                }
            }
        }

        public virtual byte[] GetBytes()
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            var data = Data;
            for (var i = 0; i < data.Length; i++)
            {
                BaseDataTypes[i].WriteObject(writer, data[i]);
            }
            writer.Flush();
            return stream.ToArray();
        }

        public virtual void Init(IStorageKey key, byte[] bytes, int version)
        {
            StorageKey = key;
            Version = version;
            using var reader = new BinaryReader(new MemoryStream(bytes));
            Data = BaseDataTypes.Select(t => t.ReadObject(reader)).ToArray();
        }
    }

    /// <summary>
    /// One localized text of a property of a storage item.
    /// </summary>
    public class LocalizedSI : BaseStorageItem
    {
        public LocalizedSI()
        {
        }

        public LocalizedSI(StorageKey storageKey, string languageCode, byte propertyIndex, string value)
        {
            StorageKey = storageKey;
            LanguageCode = languageCode;
            PropertyIndex = propertyIndex;
            Value = value;
        }

        [Data(0)] public string LanguageCode { get; set; }
        [Data(1)] public byte PropertyIndex { get; set; }
        [Data(2)] public string Value { get; set; }
    }
}

namespace Sellerix.Storage.Items.Grids
{
    /// <summary>
    /// A row of a grid; derived types declare the columns as [Data] properties.
    /// </summary>
    public abstract class GridRowStorageItem : BaseStorageItem
    {
    }

    public class GridStorageKey(byte gridKey, byte gridPrimaryKeyLength = 1) : StorageKey(gridKey)
    {
        /// <summary>
        /// How many key columns a row of the grid has in a sheet.
        /// </summary>
        public byte GridPrimaryKeyLength { get; } = gridPrimaryKeyLength;
    }

    /// <summary>
    /// A grid: its stored bytes are the inner keys of its rows; the rows are items of their own.
    /// Derived types name the grid id and the row type and need a parameterless constructor.
    /// </summary>
    public abstract class GridStorageItem : BaseStorageItem, IGridStorageItem
    {
        private readonly Dictionary<IStorageKey, BaseStorageItem> _values = new();

        protected GridStorageItem()
        {
            StorageKey = GridSK;
        }

        public abstract byte GridKey { get; }
        public abstract Type ValueType { get; }

        /// <summary>
        /// Bytes an inner key may take.
        /// </summary>
        public virtual byte InnerGridPrimaryKeyLength => 4;

        public GridStorageKey GridSK => new(GridKey);
        public IReadOnlyDictionary<IStorageKey, BaseStorageItem> BaseValues => _values;
        public IEnumerable<long> BaseInnerKeys => _values.Keys.Select(k => ((StorageKey)k).GetInnerKey);
        public int Count => _values.Count;

        public IStorageKey GetInnerStorageKey(long innerKey) => new StorageKey((innerKey << 8) | GridKey);

        public IStorageKey GetInnerStorageKey(string innerKey) =>
            GetInnerStorageKey(long.Parse(innerKey, CultureInfo.InvariantCulture));

        public IStorageItem Get(long innerKey) => _values.GetValueOrDefault(GetInnerStorageKey(innerKey));

        /// <summary>
        /// Adds the row, or replaces the row of the same key.
        /// </summary>
        public void Set(BaseStorageItem row) => _values[row.StorageKey] = row;

        public void Init(StorageKey storageKey, byte[] bytes, int version, IStorageItemInstance storageInstance, ILogger logger)
        {
            Version = version;
            _values.Clear();
            using var reader = new BinaryReader(new MemoryStream(bytes ?? []));
            for (var count = bytes?.Length > 0 ? reader.ReadInt32() : 0; count > 0; count--)
            {
                var key = GetInnerStorageKey(reader.ReadInt64());
                if (storageInstance.Get(key, ValueType, version, version) is BaseStorageItem row)
                {
                    _values[key] = row;
                }
                else
                {
                    logger?.LogWarning("Row {Key} of grid {Grid} is missing at version {Version}", key, GridKey, version);
                }
            }
        }

        public override byte[] GetBytes()
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            var keys = BaseInnerKeys.Order().ToList();
            writer.Write(keys.Count);
            keys.ForEach(writer.Write);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
