/*
 * Checks uploads of user files. A saved file is sent in chunks and reaches another device of the
 * account with its hash, bytes and thumbnail. A file one byte past a chunk multiple arrives whole.
 * An upload left pending while offline is restored after a restart and completes at the next
 * login. WaitForStatusAsync listens for the Succeed status while the action runs, so the tests
 * await completion rather than poll for it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ValdaNex;
using Xamarin.Forms;
using Xunit;
using static Cloud.Tests.TestCloud;

namespace Cloud.Tests
{
    /// <summary>Uploads wait 15 s before they start (CloudUploadQueue), so these tests take that long.</summary>
    public class UploadTests
    {
        /// <summary>
        /// The fixed seed makes the random file contents repeat between runs, as long as the tests
        /// run in the same order.
        /// </summary>
        static readonly Random random = new Random(7);

        static byte[] Bytes(int count)
        {
            var data = new byte[count];
            random.NextBytes(data);
            return data;
        }

        [Fact]
        public async Task SaveFile_UploadsInChunks_SyncsAndDownloadsBackWithItsThumbnail()
        {
            var email = NewEmail();
            var (_, b) = await NewAccountAsync(email, "device-b");
            var a = await SignInAsync(await StartDeviceAsync(NewDir(), "device-a"), email); // first sign-in on this device
            var design = Bytes(25000); // three upload chunks
            var thumb = Bytes(700);
            CloudEntry saved = null;

            var done = await WaitForStatusAsync(CloudEntrySyncStatus.Succeed, async () =>
            {
                saved = await a.SaveFileAsync(Home(a), null, null, "heart.svg", new MemoryStream(design), new MemoryStream(thumb));
                Assert.NotNull(Child(a, Home(a), "heart.svg"));
                // Until the upload succeeds, the new file can be found by name under Home but not
                // yet by its id in the index.
                Assert.Null(a.Index.FindEntryById(saved.Id));
            });

            Assert.Equal(saved.Id, done.Entry.Id);
            Assert.Empty(await a.GetPendingUploadsAsync());
            await b.Sync(false);
            var entry = b.Index.FindEntryById(saved.Id);
            Assert.Equal("heart.svg", entry.Name);
            Assert.Equal(CloudUtils.GetHexSha1(new MemoryStream(design)), entry.GetVariable("file_hash"));
            Assert.Equal(design, await b.GetDesignAsync(entry));
            // GetThumbs gives one awaitable per entry that itself resolves to another awaitable,
            // hence the two awaits before the image source is reached.
            var thumbSource = await await b.Cloud.GetThumbs(new[] { entry }, default)[0];
            var thumbStream = new MemoryStream();
            await (await ((StreamImageSource)thumbSource.Value).Stream(default)).CopyToAsync(thumbStream);
            Assert.Equal(thumb, thumbStream.ToArray());
        }

        [Fact]
        public async Task LargeFile_OneByteOverAChunkMultiple_UploadsWhole()
        {
            var (cloud, a) = await NewAccountAsync(NewEmail());
            // The chunk counts here and in the first test both fit a chunk size of 10000 bytes:
            // 20000000 bytes fill 2000 chunks, and the last byte needs chunk 2001.
            var design = Bytes(20000001); // 2001 chunks
            var entry = Home(a).CreateChildFile(new CloudFileProperties() { Name = "big.svg", FileHash = CloudUtils.GetHexSha1(new MemoryStream(design)), FileSize = design.Length.ToString() });

            await cloud.Tasks.UploadUserFileChunks(cloud, entry, new MemoryStream(design), true, default);

            Assert.Equal(design, await cloud.Tasks.DownloadUserCreatedFile(cloud, entry, null, default));
        }

        [Fact]
        public async Task PendingUpload_IsRestoredAfterARestart_AndCompletes()
        {
            var email = NewEmail();
            var dir = NewDir();
            var cloud = await StartDeviceAsync(dir, "device-a");
            await cloud.CreateUserAsync("Ann", email, "secret1", false);
            var a = await SignInAsync(cloud, email);
            // Offline mode keeps the save in the pending list, which the restart on the same data
            // folder must read back.
            cloud.OfflineMode = true; // this run's upload can't get through
            var design = Bytes(12000);
            var saved = await a.SaveFileAsync(Home(a), null, null, "later.svg", new MemoryStream(design), new MemoryStream(Bytes(100)));

            var restarted = await StartDeviceAsync(dir, "device-a");
            var again = restarted.MostRecentlyUsedLibrary;

            Assert.Contains(saved.Id, (await again.GetPendingUploadsAsync()).Keys);
            Assert.NotNull(Child(again, Home(again), "later.svg"));
            // Logging in on the restarted device lets the restored upload run, and the test waits
            // for its Succeed message.
            await WaitForStatusAsync(CloudEntrySyncStatus.Succeed, async () => Assert.True(await again.Login()));
            Assert.NotNull(again.Index.FindEntryById(saved.Id));
            var b = await SignInAsync(await StartDeviceAsync(NewDir(), "device-b"), email);
            Assert.Equal(design, await b.GetDesignAsync(b.Index.FindEntryById(saved.Id)));
        }
    }
}
