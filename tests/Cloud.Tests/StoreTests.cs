/*
 * Checks store search and purchases against the test server. Search must return designs with their
 * fields, plus thumbnails whose URLs the server serves. A purchased design must appear in the
 * buyer's library and download only for that account.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DraveBex.Studio3;
using ValdaNex;
using Xamarin.Forms;
using Xunit;
using static Cloud.Tests.TestCloud;

namespace Cloud.Tests
{
    public class StoreTests
    {
        [Fact]
        public async Task StoreSearch_FindsDesigns_WithThumbnailsTheServerServes()
        {
            var (cloud, a) = await NewAccountAsync(NewEmail());

            var found = await a.GetDesignsAsync(10, 0, StoreDesignsOrder.Downloads, "flower");

            Assert.Equal(new long[] { 1001, 1002 }, found.Select(d => d.Id));
            Assert.Equal(DesignCutType.CutRegular, found[0].CutType);
            Assert.Equal(DesignCutType.Cut3D, found[1].CutType);
            Assert.Equal(DesignStatus.Active, found[0].Status);
            Assert.Equal(0.99f, found[0].Price);
            var thumbs = await cloud.GetThumbs(found.Select(d => d.Id).ToList());
            var uri = ((UriImageSource)thumbs[1002]).Uri;
            // The thumbnail source for 1002 uses the same URL the cache gives for that id.
            // Fetching it must return PNG data, whose signature has the letters PNG in bytes 1 to
            // 3.
            Assert.Equal(uri.ToString(), cloud.Cache.GetThumbUrl(1002));
            var png = await new HttpClient().GetByteArrayAsync(uri);
            Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
            Assert.Equal("USD", (await a.GetUserDataAsync()).CurrencyCode);
        }

        [Fact]
        public async Task PurchasedDesign_ShowsInTheLibrary_AndDownloadsOnlyForItsBuyer()
        {
            var email = NewEmail();
            var (_, a) = await NewAccountAsync(email);
            Assert.True(Server.Service.Purchase(email, 1005));

            await a.Sync(false);

            var entry = a.Index.FindEntryById("1005");
            Assert.Equal(CloudEntryType.PurchasedFile, entry.Type);
            Assert.Equal("1000000000003", entry.GetParentId());
            // The query word is not in the entry's name, so the filter must match on other data
            // held by the entry.
            Assert.True(new QueryCloudEntryFilter("christmas").Match(entry));
            Assert.Equal("snowflake.studio3", entry.Name);
            var file = new S3_StudioFile();
            await file.Open(new MemoryStream(await a.GetDesignAsync(entry)));
            Assert.Equal(S3_StudioFile.studioFileError.OK, file.FileError);
            // A second account on another device gets null for the same entry, so the download is
            // tied to the buyer.
            var (_, other) = await NewAccountAsync(NewEmail(), "device-c");
            Assert.Null(await other.GetDesignAsync(entry));
        }
    }
}
