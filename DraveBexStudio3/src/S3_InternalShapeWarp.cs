/*
 * Serialises a warp, which is group shape data plus a grid of SkiaSharp control points sized
 * columns × (degree + 1) by rows × (degree + 1). Read and Write must keep the same field order:
 * block start, type byte, group data, test1, columns, rows, degree, a point-count field, then the
 * points with the column index in the outer loop. The block start is kept in ptr so the fast save
 * and load paths can locate this block again.
 */
namespace DraveBex.Studio3
{
    using SkiaSharp;
    using TalnoZo.File;
    using System;
    using System.IO;
    using System.Threading.Tasks;

    public class S3_InternalShapeWarp : S3_InternalShapeGroup
    {
        protected int test1;
        protected int columns;
        protected int rows;
        protected int degree;
        protected SKPoint[,] points;
        private long ptr;

        public S3_InternalShapeWarp()
        {
        }

        public S3_InternalShapeWarp(int test1, int columns, int rows, SKPoint[,] points)
        {
            this.test1 = test1;
            this.columns = columns;
            this.rows = rows;
            this.points = points;
        }

        public override async Task Read(Stream reader)
        {
            // The block start is stored both in the base pointer and in ptr, and the fast paths
            // use ptr.
            internalShapePtr = await reader.StartBlockRead();
            ptr = internalShapePtr;
            // The type byte comes before the group data, in the same order that Write emits them.
            internalType = (S3_InternalTypes)await reader.ReadByteAsync();
            await base.Read(reader);
            test1 = await reader.ReadInt32();
            Columns = await reader.ReadInt32();
            rows = await reader.ReadInt32();
            degree = await reader.ReadInt32();
            // This is widened to long, so degree = int.MaxValue cannot wrap. Degree -1 gives zero
            // and an empty grid, and anything below -1 is rejected.
            long degreeCount = (long)degree + 1;
            if (columns < 0 || rows < 0 || degreeCount < 0)
            {
                throw new InvalidDataException("Invalid warp grid dimensions.");
            }

            // The long multiplication keeps the products from overflowing before the int range
            // check. For example, columns 2, rows 3 and degree 1 give width 4 and height 6, which
            // is a 4 by 6 array of 24 points.
            long width = columns * degreeCount;
            long height = rows * degreeCount;
            if (width > int.MaxValue || height > int.MaxValue)
            {
                throw new InvalidDataException("Invalid warp grid dimensions.");
            }

            int present = await reader.ReadInt32();
            // Each point is two 4-byte singles, so the grid needs about height × width × 8
            // remaining bytes, which is 192 for the 4 by 6 grid. The check is skipped on
            // non-seekable streams and when width is zero.
            if (reader.CanSeek && width > 0 && height > (reader.Length - reader.Position) / 8 / width)
            {
                throw new InvalidDataException("Warp grid exceeds the available data.");
            }

            int deg = (int)degreeCount;
            points = new SKPoint[columns * deg, rows * deg];
            // A negative count field means no point data follows, and the array then keeps default
            // zero points.
            if (present > -1)
            {
                for (int c = 0; c < columns * deg; c++)
                {
                    for (int r = 0; r < rows * deg; r++)
                    {
                        points[c, r] = new SKPoint(await reader.GetSingle(), await reader.GetSingle());
                    }
                }
            }
            Print();
            reader.EndBlock();
        }

        public override async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();
            await writer.WriteByteAsync((byte)S3_InternalTypes.it_warp);
            await base.Write(writer);
            await writer.WriteInt(test1);
            await writer.WriteInt(columns);
            await writer.WriteInt(rows);
            await writer.WriteInt(degree);
            int deg = degree + 1;
            // This is written as points.Length - 1, so 24 points give 23 and an empty array gives
            // -1, which Read treats as no point data.
            var count = points.Length - 1;
            await writer.WriteInt(count);
            // The loop bounds come from columns, rows and degree rather than the array, so Points
            // must be at least that size.
            for (int c = 0; c < columns * deg; c++)
            {
                for (int r = 0; r < rows * deg; r++)
                {
                    await writer.SKPointRW(Points[c, r]);
                }
            }
            await writer.EndBlock(startpos);
        }

        public override async Task FastWriteInternalShape(Stream writer)
        {
            // The fast path uses the ptr recorded by Read as the location of this block.
            await writer.FastWrite(afm, ptr, Write);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }

        private void Print()
        {
            S3_Debug.Group("InternalShapeWarp");
            S3_Debug.Property("test1", test1.ToString());
            S3_Debug.Property("columns", columns.ToString());
            S3_Debug.Property("rows", rows.ToString());
            S3_Debug.Property("degree", degree.ToString());
            S3_Debug.Property("points array", points.ToString());
            S3_Debug.GroupEnd();
        }

        public int Test1
        {
            get
            {
                return test1;
            }

            set
            {
                test1 = value;
            }
        }

        public int Columns
        {
            get
            {
                return columns;
            }

            set
            {
                columns = value;
            }
        }

        public int Rows
        {
            get
            {
                return rows;
            }

            set
            {
                rows = value;
            }
        }

        public int Degree
        {
            get
            {
                return degree;
            }

            set
            {
                degree = value;
            }
        }

        public SKPoint[,] Points
        {
            get
            {
                return points;
            }

            set
            {
                points = value;
            }
        }
    }
}
