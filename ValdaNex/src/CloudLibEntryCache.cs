/*
 * Stores per-entry flags and pending new entries for one user, in a local SQLite file named after
 * the user id and mirrored in in-memory dictionaries. InitializeAsync must run first, since every
 * other method relies on the dictionaries it creates. When no database is open, the flag methods
 * do nothing or return None. The new-entry methods always change the dictionary and write to the
 * table only when a database exists.
 */
using ValdaNex.Cache;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ValdaNex
{
    public class CloudLibEntryCache : ICloudLibEntryCache
    {
        SQLiteAsyncConnection db;
        /// <summary>
        /// Stays null when InitializeAsync gets a negative user id; the flag methods check db
        /// first, so they never touch it then.
        /// </summary>
        IDictionary<string, LibEntry> libEntries;
        IDictionary<string, NewLibEntry> newLibEntries;

        public ICollection<NewLibEntry> NewEntries => newLibEntries.Values;

        /// <summary>
        /// Does nothing without a database. Otherwise it updates the cached row or inserts a new
        /// one, keeping the dictionary and the table in step.
        /// </summary>
        public async Task SetEntryFlagAsync(string id, CloudEntryFlags flags)
        {
            if (db == null)
                return;

            if (libEntries.TryGetValue(id, out var entry))
            {
                entry.Flags = flags;
                await db.UpdateAsync(entry);
            }
            else
            {
                entry = new LibEntry() { Id = id, Flags = flags };
                libEntries.Add(id, entry);
                await db.InsertAsync(entry);
            }
        }

        public CloudEntryFlags GetEntryFlags(string id)
        {
            if (db != null)
            {
                if (libEntries.TryGetValue(id, out var entry))
                    return entry.Flags;
            }

            return CloudEntryFlags.None;
        }

        public async Task InitializeAsync(long userId)
        {
            if (db == null)
            {
                // A negative id gets only an in-memory new-entries dictionary: db and libEntries
                // stay null, so no flags are kept and nothing goes to disk.
                if (userId >= 0)
                {
                    var path = Path.Combine(FileSystem.AppDataDirectory, $"cloud_{userId}.db");
                    db = new SQLiteAsyncConnection(path);
                    libEntries = await db.InitializeTableAsync<string, LibEntry>();
                    newLibEntries = await db.InitializeTableAsync<string, NewLibEntry>();
                }
                else
                {
                    newLibEntries = new Dictionary<string, NewLibEntry>();
                }
            }
        }

        public async Task DeleteAllAsync()
        {
            if (db != null)
            {
                // The connection is closed before its file is deleted. Setting db to null
                // afterwards lets a later InitializeAsync open a fresh database.
                await db.CloseAsync();

                await Task.Run(() =>
                {
                    File.Delete(db.DatabasePath);
                });

                db = null;
                libEntries.Clear();
                newLibEntries.Clear();
            }
        }

        public async Task CloseAsync()
        {
            if (db != null)
                await db.CloseAsync();
        }

        public async Task AddNewEntryAsync(NewLibEntry entry)
        {
            // Dictionary.Add throws on a repeated id before anything is written to the table.
            newLibEntries.Add(entry.Id, entry);
            if (db != null)
                await db.InsertAsync(entry);
        }

        public async Task ReplaceNewEntryAsync(NewLibEntry entry)
        {
            newLibEntries[entry.Id] = entry;
            if (db != null)
                await db.InsertOrReplaceAsync(entry);
        }

        public async Task RemoveNewEntryAsync(NewLibEntry entry)
        {
            if (db != null)
                await db.DeleteAsync(entry);
            newLibEntries.Remove(entry.Id);
        }

        public async Task RemoveNewEntryByIdAsync(string id)
        {
            if (db != null)
                await db.DeleteAsync<NewLibEntry>(id);
            newLibEntries.Remove(id);
        }

        public Task UpdateNewEntryAsync(NewLibEntry entry)
        {
            newLibEntries[entry.Id] = entry;
            if (db == null)
                return Task.CompletedTask;
            return db.UpdateAsync(entry);
        }
    }
}
