/*
 * Declares an asynchronous contract for flags stored per entry id and for a collection of
 * NewLibEntry items, set up for a user id and ended by close or delete-all.
 */
using System.Threading.Tasks;

namespace ValdaNex.Cache
{
    public interface ICloudLibEntryCache
    {
        Task SetEntryFlagAsync(string id, CloudEntryFlags flags);
        /// <summary>
        /// Reading flags is synchronous while setting them returns a Task.
        /// </summary>
        CloudEntryFlags GetEntryFlags(string id);

        Task InitializeAsync(long userId);
        Task AddNewEntryAsync(NewLibEntry entry);
        Task ReplaceNewEntryAsync(NewLibEntry entry);
        Task UpdateNewEntryAsync(NewLibEntry entry);

        System.Collections.Generic.ICollection<NewLibEntry> NewEntries { get; }

        Task RemoveNewEntryAsync(NewLibEntry entry);
        Task RemoveNewEntryByIdAsync(string id);
        Task CloseAsync();
        Task DeleteAllAsync();
    }
}
