using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sellerix.Storage.Web.Area.Areas.Storage.Common
{
    /// <summary>
    /// Helpers that change the given collection in place; a null collection throws
    /// ArgumentNullException.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        ///  Добавляет объект с ключом, если в коллекции отсуствует данный ключ
        /// </summary>
        /// <typeparam name="TKey">Тип ключа</typeparam>
        /// <typeparam name="TValue">Тип объекта</typeparam>
        /// <param name="dic">Коллекция объектов</param>
        /// <param name="key">Ключ, порой объекта</param>
        /// <param name="value">Объект, сидящий по ключу</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue value)
        {
            if (dic == null)
            {
                throw new ArgumentNullException(nameof(dic));
            }
            // An existing entry is left untouched, so the first value added for a key wins.
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, value);
            }
        }
        /// <summary>
        /// Заменяет значения по ключу
        /// </summary>
        /// <typeparam name="TKey">Тип ключа</typeparam>
        /// <typeparam name="TValue">Тип объекта</typeparam>
        /// <param name="dic">Коллекция объектов</param>
        /// <param name="getValue">Метод, который должен получить объект по ключу</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void ReplaceValues<TKey, TValue>(this IDictionary<TKey, TValue> dic, Func<TKey, TValue> getValue)
        {
            if (dic == null)
            {
                throw new ArgumentNullException(nameof(dic));
            }

            if (dic.Count == 0)
            {
                return;
            }
            // Keys stay the same; only each value is replaced with getValue(key), called once per
            // key.
            foreach (TKey key in dic.Keys)
            {
                dic[key] = getValue(key);
            }
        }
        
        /// <summary>
        /// Заменяет значения по ключу
        /// </summary>
        /// <typeparam name="TKey">Тип ключа</typeparam>
        /// <typeparam name="TValue">Тип объекта</typeparam>
        /// <param name="dic">Коллекция объектов</param>
        /// <param name="getValue">Метод, который должен получить объект по ключу</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static async Task ReplaceValuesAsync<TKey, TValue>(this IDictionary<TKey, TValue> dic,
            Func<TKey, CancellationToken, Task<TValue>> getValue, CancellationToken cancellationToken)
        {
            if (dic == null)
            {
                throw new ArgumentNullException(nameof(dic));
            }

            if (dic.Count == 0)
            {
                return;
            }
            foreach (TKey key in dic.Keys)
            {
                // Values are fetched one at a time; if cancellation or getValue fails midway,
                // earlier keys already hold new values and later keys keep their old ones.
                cancellationToken.ThrowIfCancellationRequested();
                dic[key] = await getValue(key, cancellationToken);
            }
        }

        /// <summary>
        /// Sorts in place by a key taken from each item; getProperty runs on both items for every
        /// comparison.
        /// </summary>
        public static void Sort<TItem, TProperty>(this List<TItem> ls, Func<TItem, TProperty> getProperty)
            where TProperty : IComparable<TProperty>
        {
            if (ls == null)
            {
                throw new ArgumentNullException(nameof(ls));
            }
            if (ls.Count < 2)
            {
                return;
            }
            // List.Sort is unstable, so items with equal keys may change their relative order.
            ls.Sort((x,y) => getProperty(x).CompareTo(getProperty(y)));
        }
    }
}
