/*
 * Abstract table row for a user library, keyed by email, with login setting, storage figures and
 * last sync time; a subclass supplies password handling and the entry cache.
 */
using SQLite;
using Xamarin.Forms;

namespace ValdaNex.Cache
{
    public abstract class Library : ITable<string>
    {
        [PrimaryKey]
        public string Email { get; set; }
        /// <summary>
        /// Id mirrors Email to satisfy ITable and is excluded from the columns, so the key is
        /// stored only once.
        /// </summary>
        [Ignore]
        public string Id { get { return Email; } }

        public long UserId { get; set; } = -1;

        public abstract string GetPlainPassword();
        public abstract void SetPlainPassword(string value);
        public abstract byte[] Password { get; set; }

        public bool AutoLogin { get; set; }

        public long SpaceAllowed { get; set; }
        public long SpaceUsed { get; set; }

        public long LastSyncTime { get; set; }

        [Ignore]
        public abstract ICloudLibEntryCache LibEntryCache { get; internal set; }
    }
}
