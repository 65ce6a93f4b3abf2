/*
 * Reads and writes nesting settings, three integers followed by seven booleans, inside one block
 * of a stream. The seventh boolean has no field: Read consumes and discards it and Write always
 * puts false in its place, which keeps the two layouts aligned. FastWrite and FastRead hand the
 * block position from Read to the stream's fast-path helpers.
 */
using System.IO;
using System.Threading.Tasks;
using System;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_SceneNesting
    {
        public async Task<S3_SceneNesting> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            // The debug group opened here is closed again without any properties logged in
            // between.
            S3_Debug.Group("SceneNesting");
            // The three integers are read through GetInt32 with 0 supplied, and Write emits them
            // with WriteInt in the same order.
            rotations = await reader.GetInt32(0);
            quality = await reader.GetInt32(0);
            padding = await reader.GetInt32(0);
            interlock = await reader.S3Bool();
            useMedia = await reader.S3Bool();
            grain = await reader.S3Bool();
            valign = await reader.S3Bool();
            boundaryCreated = await reader.S3Bool();
            uglets = await reader.S3Bool();
            await reader.S3Bool();
            S3_Debug.GroupEnd();
            reader.EndBlock();
            return this;
        }
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.WriteInt(rotations);
            await writer.WriteInt(quality);
            await writer.WriteInt(padding);
            await writer.S3Bool(interlock);
            await writer.S3Bool(useMedia);
            await writer.S3Bool(grain);
            await writer.S3Bool(valign);
            await writer.S3Bool(boundaryCreated);
            await writer.S3Bool(uglets);
            await writer.S3Bool(false);
            await writer.EndBlock(startpos);

        }
        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'N', 'E');
        }
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
        private bool changed;
        private long ptr;
		
		private int rotations;
		private int quality;
		private int padding;
		private bool interlock;
		private bool useMedia;
		private bool grain;
        private bool valign;
		private bool boundaryCreated;
		private bool uglets;
    }
}
