/*
 * Turns one grid row, given as text cells or as ready values, into an object of the grid's row
 * type with its inner storage key. The text overload parses each cell by the column types the
 * metadata reports for the row type. It then hands the values to the object overload, which checks
 * the id and the count and builds the row. Every failure returns false with both outputs null and
 * logs a warning.
 */
using Microsoft.Extensions.Logging;
using Sellerix.Storage.Interfaces.Items;
using Sellerix.Storage.Items;
using Sellerix.Storage.Items.Grids;
using Sellerix.Storage.Web.Area.Areas.Storage.Interfaces;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Helpers
{
    /// <summary>
    /// Builds grid rows from text (parsed by each column's data type) or from ready values.
    /// </summary>
    public class StorageInstanceHelper : IStorageInstanceHelper
    {
        private readonly IStorageItemMetadata _storageItemMetadata;
        private readonly ILogger<StorageInstanceHelper> _logger;

        public StorageInstanceHelper(IStorageItemMetadata storageItemMetadata, ILogger<StorageInstanceHelper> logger)
        {
            _storageItemMetadata = storageItemMetadata;
            _logger = logger;
        }

        public LocalizedSI CreateLocalized(StorageKey storageKey, string languageCode, byte propertyIndex, string value)
        {
            return new LocalizedSI(storageKey, languageCode, propertyIndex, value);
        }

        /// <summary>
        /// False, with the row logged, when the id or a value doesn't parse or the count of values
        /// doesn't match the columns.
        /// </summary>
        public bool TryInitGRSI(GridStorageItem gridStorageItem, string id, string[] strings, string[] stringDetails,
            out GridRowStorageItem gridRowStorageItem, out IStorageKey innerStorageKey)
        {
            // One data type per column of the row type, in column order; their count must equal
            // the number of cells.
            var dataTypes = _storageItemMetadata.GetBaseDataTypes(gridStorageItem.ValueType);
            object[] objects;
            try
            {
                // A count mismatch gives null without any parsing, and a caught parse error gives
                // null too, so both reach the same false branch. Other exceptions pass through.
                objects = dataTypes.Count == strings.Length
                    ? strings.Select((value, i) => dataTypes[i].ParseObject(value)).ToArray()
                    : null;
            }
            catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
            {
                objects = null;
            }

            if (objects == null)
            {
                gridRowStorageItem = null;
                innerStorageKey = null;
                // stringDetails is preferred over the raw cells in the log; cells "Cave" and "3"
                // show as "Cave; 3".
                _logger.LogWarning("Can't parse row {Id} of {Grid}: {Values}", id, gridStorageItem.ValueType.Name,
                    string.Join("; ", stringDetails ?? strings));
                return false;
            }

            return TryInitGRSI(gridStorageItem, id, objects, string.Join("; ", stringDetails ?? strings),
                out gridRowStorageItem, out innerStorageKey);
        }

        public bool TryInitGRSI(GridStorageItem gridStorageItem, string id, object[] objects, string stringDetails,
            out GridRowStorageItem gridRowStorageItem, out IStorageKey innerStorageKey)
        {
            gridRowStorageItem = null;
            innerStorageKey = null;
            // The id must parse as a long and the value count must match the columns. Both are
            // checked here because this overload can be called with ready values.
            if (!long.TryParse(id, out var innerKey)
                || _storageItemMetadata.GetBaseDataTypes(gridStorageItem.ValueType).Count != objects.Length)
            {
                _logger.LogWarning("Can't init row {Id} of {Grid}: {Details}", id, gridStorageItem.ValueType.Name, stringDetails);
                return false;
            }

            // The grid turns the numeric id into the row's key; "42" becomes inner key 42 here.
            innerStorageKey = gridStorageItem.GetInnerStorageKey(innerKey);
            // The row type needs a public parameterless constructor. Data takes the values as they
            // are, in column order.
            gridRowStorageItem = (GridRowStorageItem)Activator.CreateInstance(gridStorageItem.ValueType)!;
            gridRowStorageItem.StorageKey = innerStorageKey;
            gridRowStorageItem.Data = objects;
            return true;
        }
    }
}
