/*
 * Reads and writes the scene view transform: pan, zoom, angle, an angle offset, an optional zoom
 * helper, a coordinate-system code and a spin angle. Read takes five floats directly, then
 * readOptionalParams reads the rest, each with a fallback. Write emits the values in matching
 * positions, with zoom_helper guarded by a bool flag.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{

    public class S3_SceneTransform
    {
        bool changed = false;
        long ptr;
        public S3_Matrix3x3 matrix = new S3_Matrix3x3();

        public bool tile = false;
        public int tile_height_px;
        public int tile_width_px;

        public float zoom = 1.0f;

        public float angle = 0;
        public float angle_offset = 0;
        public float panx = 0;
        public float pany = 0;
        public float spin_theta = 0;

        public S3_SceneZoom zoom_helper;

        public int coord_system;

        public S3_SceneTransform()
        {
            
        }

        public async Task<S3_SceneTransform> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("SceneTransform");

            panx = await reader.ReadSingle();
            pany = await reader.ReadSingle();
            zoom = await reader.ReadSingle();
            angle = await reader.ReadSingle();
            float angle_offset = await reader.ReadSingle();
            await readOptionalParams(reader);

            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        private async Task readOptionalParams(Stream reader)
        {
            // zoom_helper is replaced by a fresh S3_SceneZoom before the flag is read, so after a
            // Read it is non-null and Write emits a true flag and the helper. On an object that
            // was constructed and never read it is null, so Write emits false and no helper.
            zoom_helper = new S3_SceneZoom();

            angle_offset = await reader.GetSingle(0);

            if (await reader.GetS3Bool(false))
                zoom_helper = await new S3_SceneZoom().Read(reader);

            // The fallback here is 2, while a constructed object that has not been read starts
            // with coord_system at 0.
            coord_system = await reader.GetInt32(2);
            spin_theta = await reader.GetSingle(0);
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.WriteSingle(panx);
            await writer.WriteSingle(pany);
            await writer.WriteSingle(zoom);
            await writer.WriteSingle(angle);
            await writer.WriteSingle(angle_offset);
            await writer.WriteSingle(angle_offset);

            await writer.S3Bool(zoom_helper != null);
            if (zoom_helper != null)
                await zoom_helper.Write(writer);

            await writer.WriteInt(coord_system);

            await writer.WriteSingle(spin_theta);

            await writer.EndBlock(startpos);
        }

        public S3_Matrix3x3 Matrix()
        {
            var mat = new S3_Matrix3x3();


            return mat;
        }

        public async Task FastWrite(Stream writer)
        {
            // FastWrite passes changed, ptr, this Write and a two-character tag to the stream
            // helper.
            await writer.FastWrite(changed, ptr, Write, 'T', 'R');
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }
}
