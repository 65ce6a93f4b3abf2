/*
 * Stores items in a SQLite table capped by total byte size, evicting the least recently used rows.
 * An in-memory LRUDictionary of descriptors mirrors the table and holds each item's id, last-use
 * timestamp and charged size, while usedBytes sums those sizes. InitializeAsync must run first,
 * because it sets the table name and, for an existing table, reloads the descriptors. AddAsync
 * evicts until the new item fits and then upserts it. GetAsync refreshes the timestamp in memory
 * and in the row. Database exceptions are swallowed, so calls return normally after a failure, and
 * GetAsync then gives default.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValdaNex
{
    public class LRUInDiskCache<K, T> : ILRUInDiskCache<K, T> where T : ILRUCacheTable<K>, new()
    {
        /// <summary>
        /// Size here is the charged size, never below minItemSize once stored in the dictionary.
        /// </summary>
        private class CacheItemDescriptor : ITable<K>
        {
            public K Id { get; set; }
            public long Timestamp { get; set; }
            public int Size { get; set; }
        }

        private readonly long maxInDiskSize;
        /// <summary>
        /// Every item is charged at least this many bytes, so empty or tiny items still count
        /// toward the cap; the default is 8096.
        /// </summary>
        private readonly int minItemSize;
        private long usedBytes;
        private SQLiteAsyncConnection db;
        /// <summary>
        /// SQL text concatenated unchanged into the reload query and evaluated per row to obtain
        /// Size.
        /// </summary>
        private string sqlItemSizeExpression;
        private LRUDictionary<K, CacheItemDescriptor> dic;
        private string tableName = string.Empty;

        public LRUInDiskCache(SQLiteAsyncConnection db, string sqlItemSizeExpression, long maxInDiskSize, int minItemSize = 8096)
        {
            this.db = db;
            this.sqlItemSizeExpression = sqlItemSizeExpression;
            this.maxInDiskSize = maxInDiskSize;
            this.minItemSize = minItemSize;

            dic = new LRUDictionary<K, CacheItemDescriptor>(null);
        }

        public async Task InitializeAsync()
        {
            // Reset before reloading so a repeated call does not double-count.
            usedBytes = 0;
            var mapping = await db.GetMappingAsync<T>();

            tableName = mapping.TableName;

            try
            {
                var res = await db.CreateTableAsync<T>();
                // sqlite-net reports Migrated when the table already existed, so only then can
                // rows be present to reload.
                if (CreateTableResult.Migrated == res)
                {
                    // Rows are added in ascending timestamp order, so the dictionary's insertion
                    // order follows last use.
                    var list = await db.QueryAsync<CacheItemDescriptor>("SELECT Id, Timestamp, (" + sqlItemSizeExpression + ") as Size From '" + tableName + "' ORDER BY timestamp");
                    foreach (var item in list)
                    {
                        // E.g. a stored size of 100 with the default minimum is charged 8096.
                        if (item.Size < minItemSize)
                            item.Size = minItemSize;

                        usedBytes += item.Size;
                        dic.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task AddAsync(T value)
        {
            // E.g. GetSize of 0 is charged 8096, and 20000 is charged 20000.
            int itemSize = Math.Max(value.GetSize(), minItemSize);

            try
            {
                // E.g. with a cap of 100000, 95000 used and an 8096-byte item, rows are evicted
                // until used plus 8096 fits within 100000; if the item alone exceeds the cap,
                // everything is evicted and it is inserted anyway.
                while (usedBytes > 0 && (usedBytes + itemSize > maxInDiskSize))
                {
                    var firstValue = dic.LRUNode.Value;
                    // The row is deleted before the node is removed; if the delete throws, the
                    // catch ends the call and that node stays in the dictionary.
                    await db.ExecuteAsync("DELETE FROM " + tableName +" WHERE Id = ?", dic.LRUNode.Value.Id);
                    dic.RemoveLRU();

                    usedBytes -= firstValue.Size;

                    // Once nothing is left to evict, usedBytes is forced to zero so the loop
                    // condition fails.
                    if (dic.Count == 0)
                        usedBytes = 0;
                }

                // Re-adding an existing id subtracts its old charge first, so it is not counted
                // twice.
                if (dic.TryGetValue(value.Id, out var desc))
                {
                    usedBytes -= desc.Size;
                    dic.Remove(value.Id);
                }

                desc = new CacheItemDescriptor()
                {
                    Id = value.Id,
                    Size = itemSize,
                    Timestamp = DateTime.Now.Ticks
                };

                // The row stores the descriptor's timestamp, so a later reload rebuilds the same
                // order.
                value.Timestamp = desc.Timestamp;
                await db.InsertOrReplaceAsync(value);
                dic.Add(desc);

                usedBytes += itemSize;
            }
            catch (Exception)
            {
            }
        }

        public async Task<T> GetAsync(K key)
        {
            // Only ids known to the dictionary are read, so a row that exists in the table but not
            // in the dictionary yields default.
            if (dic.TryGetValue(key, out var cacheInfo))
            {
                // The in-memory timestamp changes even if the read or update below fails.
                cacheInfo.Timestamp = DateTime.Now.Ticks;

                try
                {
                    var item = await db.GetAsync<T>(key);
                    item.Timestamp = cacheInfo.Timestamp;
                    await db.UpdateAsync(item);

                    return item;
                }
                catch (Exception)
                {
                }
            }

            return default(T);
        }

        public async Task ClearAsync()
        {
            // Memory is cleared before the table, so it stays empty even if the delete throws.
            dic.Clear();
            usedBytes = 0;

            try
            {
                await db.DeleteAllAsync<T>();
            }
            catch (Exception)
            {
            }
        }
    }
}
