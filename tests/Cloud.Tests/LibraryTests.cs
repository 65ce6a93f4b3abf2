/*
 * Checks that two devices signed in to one account end with the same library index after syncing.
 * The tests cover folder creation, rename, move, removal to and from the bin, conflicting edits,
 * entry flags and a cache reset. Each test builds its devices through the TestCloud helpers, which
 * share one server, edits each device's index locally, then calls SyncAllAsync, whose closing hash
 * comparison is the convergence check. Entries are looked up by display name under a parent with
 * Child, so after a rename the lookup must use the new name.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaNex;
using Xunit;
using static Cloud.Tests.TestCloud;

namespace Cloud.Tests
{
    public class LibraryTests
    {
        /// <summary>Both devices of one account, signed in and synced.</summary>
        static async Task<(ICloudLibrary, ICloudLibrary)> TwoDevicesAsync()
        {
            var email = NewEmail();
            var (_, a) = await NewAccountAsync(email, "device-a");
            // Device B starts in a fresh data folder and only signs in, so its whole index comes
            // from its first sync against the server.
            var b = await SignInAsync(await StartDeviceAsync(NewDir(), "device-b"), email);
            return (a, b);
        }

        /// <summary>
        /// Three passes are needed before both sides hold each other's changes: the first device
        /// sends its edits, the second sends its own and receives the first's, and the first then
        /// receives the second's. The hash comparison fails the test if the indexes still differ.
        /// </summary>
        static async Task SyncAllAsync(ICloudLibrary a, ICloudLibrary b)
        {
            await a.Sync(true);
            await b.Sync(true);
            await a.Sync(true);
            Assert.Equal(a.Index.Hash, b.Index.Hash);
        }

        [Fact]
        public async Task Sync_TwoDevicesChangeTheLibrary_BothEndEqual()
        {
            var (a, b) = await TwoDevicesAsync();

            Assert.True(a.CreateFolder(Home(a), "From A"));
            Assert.True(b.CreateFolder(Home(b), "From B"));
            await SyncAllAsync(a, b);

            Assert.NotNull(Child(a, Home(a), "From B"));
            Assert.NotNull(Child(b, Home(b), "From A"));
            Assert.Null(a.LastSyncException);
        }

        [Fact]
        public async Task Organise_CreateRenameMoveAndDelete_ReachTheOtherDevice()
        {
            var (a, b) = await TwoDevicesAsync();
            a.CreateFolder(Home(a), "Cards");
            a.CreateFolder(Home(a), "Boxes");
            a.CreateFolder(Child(a, Home(a), "Cards"), "Old");
            // Rename and Move return the updated entry, and later lookups go through these
            // returned values, since the name Cards no longer resolves after the rename.
            var cards = a.Rename(Child(a, Home(a), "Cards"), "Greeting cards");
            var boxes = a.Move(Child(a, Home(a), "Boxes"), cards);
            Assert.Equal(cards.Id, boxes.GetParentId());
            Assert.NotNull(Child(a, cards, "Old"));

            // Removing with false keeps the entry: the one-element result, and the lookup below
            // under entry 1000000000005 (held as bin), show that Old was moved there rather than
            // dropped.
            var binned = await a.Remove(new[] { Child(a, cards, "Old") }, false);
            Assert.Single(binned);
            await SyncAllAsync(a, b);

            var bin = b.Index.FindEntryById("1000000000005");
            Assert.NotNull(Child(b, bin, "Old"));
            Assert.Equal("Greeting cards", b.Index.FindEntryById(cards.Id).Name);
            Assert.Equal(cards.Id, b.Index.FindEntryById(boxes.Id).GetParentId());
            Assert.Contains(b.Index.GetPathOf(b.Index.FindEntryById(boxes.Id)), e => e.Id == cards.Id);

            // Removing with true on b takes Old out of the bin and deletes the renamed Cards
            // folder; b syncs first here because these edits start on b.
            await b.Remove(new[] { Child(b, bin, "Old"), b.Index.FindEntryById(cards.Id) }, true);
            await SyncAllAsync(b, a);
            Assert.Null(a.Index.FindEntryById(cards.Id));
            // Boxes was never removed itself; it goes because it was moved inside Cards, so
            // deleting a folder takes its descendants with it.
            Assert.Null(a.Index.FindEntryById(boxes.Id));
            Assert.Empty(a.Index.GetChildrenOf(a.Index.FindEntryById("1000000000005"), e => true));
        }

        [Fact]
        public async Task Merge_RenamedFolderKeepsAChildAddedElsewhere()
        {
            var (a, b) = await TwoDevicesAsync();
            a.CreateFolder(Home(a), "Projects");
            await SyncAllAsync(a, b);

            // The rename on a and the new child on b touch the same folder by id, so the merge
            // keeps the folder under its new name with the child inside.
            a.Rename(Child(a, Home(a), "Projects"), "Work");
            b.CreateFolder(Child(b, Home(b), "Projects"), "Draft");
            await SyncAllAsync(a, b);

            var work = Child(a, Home(a), "Work");
            Assert.Null(Child(a, Home(a), "Projects"));
            Assert.NotNull(Child(a, work, "Draft"));
            Assert.NotNull(Child(b, Child(b, Home(b), "Work"), "Draft"));
        }

        [Fact]
        public async Task Merge_ChildAddedToAFolderDeletedElsewhereGoesHome()
        {
            var (a, b) = await TwoDevicesAsync();
            a.CreateFolder(Home(a), "Temp");
            await SyncAllAsync(a, b);

            // The folder is removed with true on a while b still sees it and adds a child; after
            // the merge the folder is gone and its child sits under Home instead of being lost.
            await a.Remove(new[] { Child(a, Home(a), "Temp") }, true);
            b.CreateFolder(Child(b, Home(b), "Temp"), "Keep me");
            await SyncAllAsync(a, b);

            Assert.Null(Child(a, Home(a), "Temp"));
            Assert.NotNull(Child(a, Home(a), "Keep me"));
        }

        [Fact]
        public async Task Merge_LastRenameWins_AndCrossedMovesLeaveNoCycle()
        {
            var (a, b) = await TwoDevicesAsync();
            a.CreateFolder(Home(a), "X");
            a.CreateFolder(Home(a), "Y");
            await SyncAllAsync(a, b);

            a.Rename(Child(a, Home(a), "X"), "X by A");
            // Both devices rename X, and each moves one folder into the other, which would form a
            // cycle if both moves applied. B's edits are made after a's, and the asserts expect
            // b's name to stand.
            b.Rename(Child(b, Home(b), "X"), "X by B");
            a.Move(Child(a, Home(a), "Y"), Child(a, Home(a), "X by A"));
            b.Move(Child(b, Home(b), "X by B"), Child(b, Home(b), "Y"));
            await SyncAllAsync(a, b);

            var x = a.Index.Entries.Single(e => e.Name.StartsWith("X"));
            var y = a.Index.Entries.Single(e => e.Name == "Y");
            Assert.Equal("X by B", x.Name);
            // Only one of the crossed moves may hold, so neither folder can be below the other,
            // and x must still reach Home (entry 1000000000006) through its path.
            Assert.False(x.IsDescendantOf(y.Id) && y.IsDescendantOf(x.Id));
            Assert.Contains(a.Index.GetPathOf(x), e => e.Id == "1000000000006");
        }

        [Fact]
        public async Task Favourites_ToggleAndSync_AndViewedLowersTheNewCount()
        {
            var email = NewEmail();
            var (cloud, a) = await NewAccountAsync(email);
            cloud.EntryFilter = new FilesFilter();
            Assert.True(Server.Service.Purchase(email, 1003));
            await a.Sync(false);
            var design = a.Index.FindEntryById("1003");

            Assert.Equal(1, a.GetNewEntriesCount());
            design = await a.SetEntryFlagsAsync(design, CloudEntryFlags.Viewed);
            Assert.Equal(0, a.GetNewEntriesCount());

            // Flags set on a are kept with the account: b signs in only afterwards and still
            // receives both Favourite and Viewed.
            await a.ToggleEntryFlagsAsync(design.Id, CloudEntryFlags.Favourite);
            Assert.True(a.GetEntryFlags(a.Index.FindEntryById("1003")).HasFlag(CloudEntryFlags.Favourite));
            var b = await SignInAsync(await StartDeviceAsync(NewDir(), "device-b"), email);
            Assert.Equal(CloudEntryFlags.Favourite | CloudEntryFlags.Viewed, b.Index.FindEntryById("1003").Flags);

            await b.ToggleEntryFlagsAsync("1003", CloudEntryFlags.Favourite);
            await a.Sync(false);
            Assert.Equal(CloudEntryFlags.Viewed, a.Index.FindEntryById("1003").Flags);
        }

        [Fact]
        public async Task ResetCache_FlushesAndRebuildsTheIndexFromTheServer()
        {
            var (a, b) = await TwoDevicesAsync();
            a.CreateFolder(Home(a), "Stays");
            await SyncAllAsync(a, b);

            // After its cache is cleared, b must rebuild its index from the server, so equal
            // hashes show that nothing held only locally was needed.
            await b.ClearCacheAndFlushAsync();

            Assert.NotNull(Child(b, Home(b), "Stays"));
            Assert.Equal(a.Index.Hash, b.Index.Hash);
        }

        class FilesFilter : ICloudEntryFilter
        {
            public bool HasId => false;
            public bool Match(CloudEntry entry) => !entry.IsFolder;
        }
    }
}
