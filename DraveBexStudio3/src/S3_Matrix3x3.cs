/*
 * Stores a 3×3 float matrix as matrix[column, row], starting as identity, and converts it to and
 * from a SkiaSharp SKMatrix and a stream of nine floats.
 */
using System;
using System.IO;
using TalnoZo.File;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_Matrix3x3
    {
        /// <summary>
        /// Index order is [x, y] = [column, row]: matrix[2, 0] is the first row's third value,
        /// which holds TransX.
        /// </summary>
        private float[,] matrix = new float[3, 3];

        public S3_Matrix3x3()
        {
            matrix[0, 0] = 1;
            matrix[1, 1] = 1;
            matrix[2, 2] = 1;
        }

        /// <summary>
        /// Each SKMatrix row goes to one y: ScaleX, SkewX, TransX fill row 0; SkewY, ScaleY, TransY
        /// row 1; the perspective values row 2.
        /// </summary>
        public S3_Matrix3x3(SkiaSharp.SKMatrix skmtx)
        {
            matrix[0, 0] = skmtx.ScaleX;
            matrix[1, 0] = skmtx.SkewX;
            matrix[2, 0] = skmtx.TransX;
            matrix[0, 1] = skmtx.SkewY;
            matrix[1, 1] = skmtx.ScaleY;
            matrix[2, 1] = skmtx.TransY;
            matrix[0, 2] = skmtx.Persp0;
            matrix[1, 2] = skmtx.Persp1;
            matrix[2, 2] = skmtx.Persp2; 
        }

        public async Task<S3_Matrix3x3> Read(Stream reader)
        {
            // Row by row with x innermost, so the stream holds the values in SKMatrix order:
            // ScaleX, SkewX, TransX, SkewY, ScaleY, TransY, Persp0, Persp1, Persp2. Write must use
            // the same loop order.
            for(int y = 0; y < 3; y++)
            {
                for(int x = 0; x < 3; x++)
                {
                    matrix[x, y] = await reader.ReadSingle();
                }
            }
            return this;
        }

        public async Task Write(Stream writer)
        {
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                     await writer.WriteSingle( matrix[x, y]);
                }
            }
        }


        public SkiaSharp.SKMatrix AsSKMatrix()
        {
            // Inverse of the SKMatrix constructor, so a round trip keeps all nine values.
            return new SkiaSharp.SKMatrix(matrix[0,0],matrix[1,0],matrix[2,0],
                                          matrix[0,1],matrix[1,1],matrix[2,1],
                                          matrix[0,2],matrix[1,2],matrix[2,2]);

        }
        /// <summary>
        /// Declared with new, so it hides object.ToString rather than overriding it: a call through
        /// an object reference or string interpolation gets the default object text.
        /// </summary>
        new public string ToString()
        {
            return matrix[0, 0].ToString() + "," + matrix[1, 0].ToString() + "," + matrix[2, 0].ToString() + "," +
                                   matrix[0, 1].ToString() + "," + matrix[1, 1].ToString() + "," + matrix[2, 1].ToString() + "," +
                                   matrix[0, 2].ToString() + "," + matrix[1, 2].ToString() + "," + matrix[2, 2].ToString();
        }
        public void Print()
        {
            S3_Debug.Group( "Matrix3x3");

            S3_Debug.Property("Row1", matrix[0, 0].ToString() + "," + matrix[1, 0].ToString() + "," + matrix[2, 0].ToString() );
            S3_Debug.Property("Row2", matrix[0,1].ToString() + "," + matrix[1,1].ToString() + "," + matrix[2,1].ToString() );
            S3_Debug.Property("Row3", matrix[0,2].ToString() + "," + matrix[1,2].ToString() + "," + matrix[2,2].ToString() );
            S3_Debug.GroupEnd();

        }
    }
}
