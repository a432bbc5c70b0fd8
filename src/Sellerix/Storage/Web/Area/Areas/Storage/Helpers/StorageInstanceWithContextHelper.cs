/*
 * Turns stored grid data into storage items and display strings for the context's branch version.
 * A key of one byte selects a whole grid type from the helper's grid dictionary. A longer key
 * whose low byte names a grid addresses a cell of that grid's inner table. Related-grid values are
 * shown either as one chosen property or as all data fields joined by " | ", and
 * RelatedGridAttribute links are followed into the rows they point to. Failures are logged and
 * give null or an empty result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sellerix.ByteParser;
using Sellerix.ByteParser.DataTypes;
using Sellerix.Storage.Branching.Interfaces;
using Sellerix.Storage.Interfaces;
using Sellerix.Storage.Interfaces.Items;
using Sellerix.Storage.Interfaces.Items.Grids;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Attributes;
using Sellerix.Storage.Items.Grids;
using Sellerix.Extensions;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Helpers
{
    public class StorageInstanceWithContextHelper : IStorageInstanceWithContextHelper
    {
        /// <summary>
        /// Maps a one-byte grid id to its grid item type; every lookup below rejects ids that are
        /// not in it.
        /// </summary>
        private readonly IReadOnlyDictionary<byte, Type> _gsiDictionary;
        private readonly IStorageContext _storageBranchingContext;
        private readonly IStorageItemInstance _storageInstance;
        private readonly ILogger<StorageInstanceHelper> _logger;

        public StorageInstanceWithContextHelper(IStorageHelper storageHelper,
            IStorageContext storageBranchingContext, IStorageItemInstance storageInstance,
            ILogger<StorageInstanceHelper> logger)
        {
            _storageBranchingContext = storageBranchingContext;
            _storageInstance = storageInstance;
            _logger = logger;
            _gsiDictionary = storageHelper.GsiDict;
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise returns the grid read at the branch version,
        /// with a null item version passed on as it is.
        /// </summary>
        public GridStorageItem TryGetGridStorageItem(byte key, int? storageItemVersion = null)
        {
            if (_gsiDictionary.TryGetValue(key, out var type))
                return (GridStorageItem)_storageInstance.GetGrid(type, _storageBranchingContext.BranchVersion,
                    storageItemVersion);
            return null;
        }

        /// <summary>
        /// Example: key 3 with version 2 loads grid 3 from storage, and key 3 with version 0 builds
        /// it from bytes. Key 0x0A0B03, with an inner primary key length of 2, is a cell of grid 3
        /// with inner key 0x0A0B.
        /// </summary>
        public BaseStorageItem GetStorageItem(long key, int storageItemVersion, byte[] bytes)
        {
            // True only for keys 0 to 255; negative and wider keys take the cell path below.
            if ((byte)key == key)
            {
                return storageItemVersion != 0
                    ? TryGetGridStorageItem((byte)key, storageItemVersion)
                    : CreateStorageItemAndInit(key, storageItemVersion, bytes);
            }

            if (!_gsiDictionary.TryGetValue((byte)key, out var type))
                return null;
            // The instance is created only to read how many key bytes follow the grid id byte, so
            // the type needs a parameterless constructor.
            var gridStorageItem = (GridStorageItem)Activator.CreateInstance(type);
            // No bits may remain above the id byte and the inner key bytes; longer keys give null.
            if ((key >> ((gridStorageItem.InnerGridPrimaryKeyLength + 1) * 8)) == 0)
            {
                // Это ячейка вложенной таблицы
                return (BaseStorageItem)_storageInstance.Get(gridStorageItem.GetInnerStorageKey(key >> 8), gridStorageItem.ValueType,
                    storageItemVersion, storageItemVersion);
            }

            return null;
        }

        /// <summary>
        /// Builds the grid directly from the raw bytes under the full key and gives it the storage
        /// instance and logger; returns null when the low byte names no known grid.
        /// </summary>
        private GridStorageItem CreateStorageItemAndInit(long key, int storageItemVersion, byte[] bytes)
        {
            if (!_gsiDictionary.TryGetValue((byte)key, out var type))
                return null;
            var gridStorageItem = (GridStorageItem)Activator.CreateInstance(type);
            gridStorageItem.Init(new StorageKey(key), bytes, storageItemVersion, _storageInstance, _logger);
            return gridStorageItem;
        }

        public Dictionary<string, string> GetViewValuesFromRelatedGrid(RelatedGridAttribute relatedGridAttribute,
            int storageItemVersion, bool isDetailed = true)
        {
            return GetViewValuesFromRelatedGrid(relatedGridAttribute.StorageGrid, storageItemVersion,
                relatedGridAttribute.DisplayProperty, isDetailed);
        }

        /// <summary>
        /// Any failure is logged and yields an empty dictionary rather than partial results; this
        /// includes a duplicate inner key rejected by Dictionary.Add.
        /// </summary>
        private Dictionary<string, string> GetViewValuesFromRelatedGrid(Type storageGrid, int storageItemVersion,
            string displayPropertyName, bool isDetailed)
        {
            try
            {
                var gridStorageItem = (GridStorageItem)_storageInstance.GetGrid(storageGrid,
                    _storageBranchingContext.BranchVersion, storageItemVersion);
                var publicProperties = gridStorageItem.ValueType
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance);
                // Sorting by DataAttribute.Index pairs entry i with the row's Data[i],
                // Descriptions[i] and BaseDataTypes[i] in GRSIToViewString.
                var dataProperties = gridStorageItem.ValueType.GetCachedProperties<DataAttribute>(list =>
                    list.OrderBy(x => x.AttributeT.Index).ToList());
                var dictionary = new Dictionary<string, string>(gridStorageItem.Count);
                int displayPropertyIndex = Array.IndexOf(
                    publicProperties, // Достаем информацию публичных свойств
                    publicProperties.FirstOrDefault(
                        x => x.Name == displayPropertyName)); // Ищем свойства отображающее значение связанной таблицы
                // A property name that is not found gives -1 because IndexOf is handed null; that
                // case, and a property type unknown to BaseLibrary, both fall back to rendering
                // all fields.
                if (displayPropertyIndex > -1)
                {
                    var displayPropertyInfo = publicProperties[displayPropertyIndex];
                    var displayDataType = BaseLibrary.GetValue(displayPropertyInfo.PropertyType);
                    if (displayDataType != null)
                    {
                        foreach (var kvp in gridStorageItem.BaseValues)
                        {
                            // In this branch the label is the property name rather than the row
                            // description, and isDetailed decides whether the label and any
                            // related text are added.
                            var value = GRSIPropertyToViewString(displayPropertyInfo, displayPropertyInfo.Name,
                                displayDataType, displayPropertyInfo.GetValue(kvp.Value), isDetailed);
                            dictionary.Add(((StorageKey)kvp.Key).GetInnerKey.ToString(),
                                value); // Прописываем значения из нужной колонки в связанной таблицы
                        }

                        return dictionary;
                    }
                }

                // The fallback always uses the detailed form, so isDetailed has no effect here.
                foreach (var kvp in gridStorageItem.BaseValues)
                {
                    var value = GRSIToViewString((GridRowStorageItem)kvp.Value, dataProperties);
                    dictionary.Add(((StorageKey)kvp.Key).GetInnerKey.ToString(),
                        value); // Прописываем значения из нужной колонки в связанной таблицы
                }

                return dictionary;
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Renders each data field in index order as "description (value)" and joins the fields
        /// with " | ".
        /// </summary>
        private string GRSIToViewString(GridRowStorageItem gridRowStorageItem,
            CachedProperty<DataAttribute>[] dataProperties)
        {
            var list = new string[gridRowStorageItem.Data.Length];
            for (var index = 0; index < gridRowStorageItem.Data.Length; index++)
            {
                list[index] = GRSIPropertyToViewString(index, gridRowStorageItem, dataProperties);
            }

            return string.Join(" | ", list);
        }

        /// <summary>
        /// For a related row: if displayPropertyName names a public property whose type BaseLibrary
        /// knows, only that property is rendered, in detailed form; otherwise all fields are
        /// rendered as in the overload above.
        /// </summary>
        private string GRSIToViewString(GridRowStorageItem gridRowStorageItem,
            CachedProperty<DataAttribute>[] dataProperties, PropertyInfo[] publicProperties, string displayPropertyName)
        {
            if (publicProperties != null)
            {
                int displayPropertyIndex = Array.IndexOf(
                    publicProperties, // Достаем информацию публичных свойств
                    publicProperties.FirstOrDefault(
                        x => x.Name == displayPropertyName)); // Ищем свойства отображающее значение связанной таблицы
                if (displayPropertyIndex > -1)
                {
                    var displayPropertyInfo = publicProperties[displayPropertyIndex];
                    var displayDataType = BaseLibrary.GetValue(displayPropertyInfo.PropertyType);
                    if (displayDataType != null)
                    {
                        return GRSIPropertyToViewString(displayPropertyInfo, displayPropertyInfo.Name,
                            displayDataType, displayPropertyInfo.GetValue(gridRowStorageItem));
                    }
                }
            }

            var list = new string[gridRowStorageItem.Data.Length];
            for (var index = 0; index < gridRowStorageItem.Data.Length; index++)
            {
                list[index] = GRSIPropertyToViewString(index, gridRowStorageItem, dataProperties);
            }

            return string.Join(" | ", list);
        }

        /// <summary>
        /// The properties array must have at least as many entries as the row's Data.
        /// </summary>
        private string GRSIPropertyToViewString(int index, BaseStorageItem gridRowStorageItem,
            CachedProperty<DataAttribute>[] properties)
        {
            return GRSIPropertyToViewString(properties[index].PropertyInfo, gridRowStorageItem.Descriptions[index],
                gridRowStorageItem.BaseDataTypes[index], gridRowStorageItem.Data[index]);
        }

        /// <summary>
        /// When the member carries RelatedGridAttribute, the value is used as a row key into the
        /// related grid, and that row's text is appended after " - ". The short form still does the
        /// lookup but shows only the value.
        /// </summary>
        private string GRSIPropertyToViewString(MemberInfo property, string description, BaseDataType baseDataType,
            object data, bool isDetailed = true)
        {
            var relatedGridAttribute = property.GetCustomAttribute<RelatedGridAttribute>();
            var relatedGridString = "";
            if (relatedGridAttribute != null)
            {
                var rowFromRelatedGrid = GetRowFromRelatedGrid(relatedGridAttribute, data);
                if (rowFromRelatedGrid != null)
                {
                    var publicProperties = rowFromRelatedGrid.GetType()
                        .GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    var dataProperties = rowFromRelatedGrid.GetType().GetCachedProperties<DataAttribute>(list =>
                        list.OrderBy(x => x.AttributeT.Index).ToList());
                    // The related row's own fields may also carry RelatedGridAttribute, so
                    // rendering can reach further grids.
                    relatedGridString = " - " + GRSIToViewString(rowFromRelatedGrid, dataProperties, publicProperties,
                        relatedGridAttribute.DisplayProperty);
                }
            }

            return isDetailed
                ? $"{description} ({baseDataType.ToViewString(data)}{relatedGridString})"
                : baseDataType.ToViewString(data);
        }

        /// <summary>
        /// Reads the related grid at the branch version with no item version. Convert.ToInt64 turns
        /// a null value into key 0, and any exception is logged and gives null.
        /// </summary>
        private GridRowStorageItem GetRowFromRelatedGrid(RelatedGridAttribute relatedGridAttribute, object innerKey)
        {
            try
            {
                return (GridRowStorageItem)((GridStorageItem)_storageInstance.GetGrid(
                        relatedGridAttribute.StorageGrid,
                        _storageBranchingContext.BranchVersion))
                    .Get(Convert.ToInt64(innerKey));
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }

            return null;
        }
    }
}
