/*
 * Defines keyed table rows that carry a settable timestamp and report a size, and an asynchronous
 * disk cache over such rows.
 */
using SQLite;
using System.Threading.Tasks;

namespace ValdaNex
{

    public interface ITable<K>
    {

        K Id { get; }
    }

    public interface ILRUCacheTable<K> : ITable<K>
    {
        long Timestamp
        {
            get; set;
        }

        int GetSize();
    }

    /// <summary>
    /// The new() constraint limits row types to those with a public parameterless constructor.
    /// </summary>
    public interface ILRUInDiskCache<K, T>
        where T : ILRUCacheTable<K>, new()
    {

        Task AddAsync(T value);
        Task<T> GetAsync(K key);
        Task ClearAsync();

        Task InitializeAsync();
    }
}
