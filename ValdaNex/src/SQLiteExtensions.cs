using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace ValdaNex
{
    public static class SQLiteExtensions
    {
        /// <summary>
        /// Creates the table of T if needed and loads all its rows keyed by Id.
        /// </summary>
        public static async Task<IDictionary<K, T>> InitializeTableAsync<K, T>(this SQLiteAsyncConnection db) where T : ITable<K>, new()
        {
            await db.CreateTableAsync<T>();
            return (await db.Table<T>().ToListAsync()).ToDictionary(e => e.Id);
        }
    }
}
