/*
 * Holds the shapes stored in one block and reads and writes them in two formats. The block format
 * starts with an Int32 upper bound, then for each slot a presence flag and, when that flag is set,
 * a full S3_Shape block. Reading first walks the slots summing each shape's stored size, and
 * parses the shapes only if the total fits within the block's size. The fast format starts with
 * two fixed bytes and a plain count, then each shape's fast data in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalnoZo.File;
using static TalnoZo.Common;

namespace DraveBex.Studio3
{
    public class S3_ShapeA
    {
        private bool changed = false;
        private long ptr;
        private int shape_no = 0;

        private bool selected;

        private bool deleted;

        public List<S3_Shape> Shapes { get; set; } = new List<S3_Shape>();


        private S3_Matrix3x3 matrix = new S3_Matrix3x3();
        private S3_Parallelogram bbox = new S3_Parallelogram();

        public S3_ShapeA()
        {
        }

        public async Task<S3_ShapeA> Read(System.IO.Stream reader)
        {
            long pos = reader.Position;   // remember position

            int size = await reader.ReadInt32();   // read size from block start
            reader.Seek(pos, System.IO.SeekOrigin.Begin);   // reset position

            ptr = await reader.StartBlockRead();

            // The stream stores an upper bound, so a stored 2 means three slots.
            shape_no = await reader.ReadInt32() + 1;

            PrintStart();


            long shapePos = reader.Position;
            long totalSize = 0;

            // This first pass only sums the sizes each shape block declares, stopping once the
            // total reaches the block size. If the total exceeds the size, no shape is parsed and
            // Shapes stays empty.
            for (int sc = 0; (sc < shape_no) && (totalSize < size); sc++)
            {
                if (await reader.S3Bool())
                {
                    totalSize += await new S3_Shape().ReadSize(reader);
                }
            }

            if (totalSize <= size)
            {

                // The second pass rewinds to the first slot and parses each present shape.
                reader.Seek(shapePos, System.IO.SeekOrigin.Begin);
                for (int sc = 0; sc < shape_no; sc++)
                {
                    if (await reader.S3Bool())
                    {
                        Shapes.Add(await new S3_Shape().ReadShape(reader));
                    }
                }
            }


            PrintEnd();


            reader.EndBlock();

            return this;
        }



        public async Task Write(System.IO.Stream writer)
        {
            long startpos = await writer.StartBlockWrite();

            // Writes Count - 1 (so -1 for an empty list) and marks every slot as present.
            await writer.WriteInt(Shapes.Count - 1);

            foreach (var shPart in Shapes)
            {
                await writer.S3Bool(true);
                await shPart.WriteShape(writer);
            }

            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// Appends the other collection's shape objects themselves, so both collections then refer
        /// to the same shapes.
        /// </summary>
        public void Merge(S3_ShapeA new_shapes)
        {
            foreach (var shape in new_shapes.Shapes)
            {
                Shapes.Add(shape);
                shape_no++;
            }
        }



        public int Count
        {
            get
            {
                return Shapes.Count;
            }
        }

        private int getSelectedShapesCount()
        {
            return 0;
        }

        private void PrintStart()
        {
            S3_Debug.Group("ShapeA");
            S3_Debug.Property("shape_no", shape_no.ToString());

        }

        private void PrintEnd()
        {
            S3_Debug.GroupEnd();
        }

        public async Task FastWrite(System.IO.Stream writer)
        {
            await writer.WriteByteAsync((byte)0x47);
            await writer.WriteByteAsync((byte)0x70);
            await writer.WriteInt(Shapes.Count);

            S3_Debug.Group("Fast write ShapeA");
            S3_Debug.Property("count", Shapes.Count.ToString());
            foreach (var shape in Shapes)
            {
                await shape.FastWriteShape(writer);
            }
            S3_Debug.GroupEnd();
        }


        /// <summary>
        /// Skips the two leading bytes without checking them and replaces the whole list. The local
        /// shape_no is a plain count and does not update the field.
        /// </summary>
        public async Task FastRead(System.IO.Stream fastfile, System.IO.Stream cachefile)
        {
            await fastfile.ReadByteAsync();
            await fastfile.ReadByteAsync();

            int shape_no = await fastfile.ReadInt32();
            Shapes.Clear();


            for (int sc = 0; sc < shape_no; sc++)
            {
                S3_Shape shape = new S3_Shape();

                await shape.FastReadShape(fastfile, cachefile);
                Shapes.Add(shape);


            }

        }



        public S3_Parallelogram BBox
        {
            set
            {
                bbox = value;
            }
            get
            {
                return bbox;
            }
        }
    }
}
