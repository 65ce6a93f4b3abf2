/*
 * Checks the block codec on a memory stream. Four values are written inside a sized block and one
 * int after it, then everything is read back in the same order.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;
using Xunit;

namespace Geo.Tests
{
    public class StreamCodecTests
    {
        // A block written with its size is read back field by field; fields past its end read as defaults.
        [Fact]
        public async Task BlockRoundTripAndDefaultsPastEnd()
        {
            var ms = new MemoryStream();
            var start = await ms.StartBlockWrite();
            await ms.WriteInt(42);
            await ms.S3Bool(true);
            await ms.S3String("mat");
            await ms.WriteSingle(1.5f);
            // EndBlock takes the position that StartBlockWrite returned, and the 7 written next
            // lies outside the block.
            await ms.EndBlock(start);
            await ms.WriteInt(7);

            ms.Position = 0;
            await ms.StartBlockRead();
            Assert.Equal(42, await ms.GetInt32());
            Assert.True(await ms.GetS3Bool());
            Assert.Equal("mat", await ms.GetS3String());
            Assert.Equal(1.5f, await ms.GetSingle());
            // The block has no fields left, so GetInt32 returns the default -3 given to it rather
            // than reading the 7 that follows.
            Assert.Equal(-3, await ms.GetInt32(-3));
            ms.EndBlock();
            // After EndBlock the stream stands just past the block, so a plain ReadInt32 gets 7.
            Assert.Equal(7, await ms.ReadInt32());
        }
    }
}
