/*
 * Holds a flag and a min/max float rectangle, read and written in the same field order. The
 * defaults, min 100000000 and max -100000000, form an inverted rectangle, so an instance that has
 * not been read encloses nothing.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using TalnoZo.File;

namespace DraveBex.Studio3.ge
{
    class S3_geRect
    {
        bool zero = false;
        float minx = 100000000.0f;
        float miny = 100000000.0f;
        float maxx = -100000000.0f;
        float maxy = -100000000.0f;


        public S3_geRect()
        {

        }

        public async Task<S3_geRect> Read(Stream reader)
        {
            zero = await reader.S3Bool();
            minx = await reader.ReadSingle();
            miny = await reader.ReadSingle();
            maxx = await reader.ReadSingle();
            maxy = await reader.ReadSingle();

            return this;
        }

        public async Task Write(Stream writer)
        {
            await writer.S3Bool(zero);
            await writer.WriteSingle(minx);
            await writer.WriteSingle(miny);
            await writer.WriteSingle(maxx);
            await writer.WriteSingle(maxy);
        }



    }
}
