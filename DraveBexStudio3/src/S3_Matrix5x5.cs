/*
 * Holds a 5×5 float matrix as matrix[column, row] and reads and writes it as 25 single-precision
 * values, row by row; AsString and Print format the same values for debugging.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;
namespace DraveBex.Studio3
{
    public class S3_Matrix5x5
    {
        /// <summary>
        /// Starts all zero, not identity, so an instance written before any Read gives 25 zeros.
        /// </summary>
        private float[,] matrix = new float[5, 5];

        public S3_Matrix5x5()
        { }

        /// <summary>
        /// The loop order must match Write: y outer, x inner, so the stream holds row 0's five
        /// values, then row 1's, and so on. Unlike S3_Matrix3x3.Read it returns no instance, so it
        /// cannot be chained.
        /// </summary>
        public async Task Read(Stream reader)
        {
            for (int y = 0; y < 5; y++)
            {
                for (int x = 0; x < 5; x++)
                {
                    matrix[x, y] = await reader.ReadSingle();
                }
            }
        }

        public async Task Write(System.IO.Stream writer)
        {
            for (int y = 0; y < 5; y++)
            {
                for (int x = 0; x < 5; x++)
                {
                    await writer.WriteSingle(matrix[x, y]);

                }
            }
        }

        public string AsString()
        {
            // Same row-major order as the stream: 25 values joined by commas with no row
            // separator; float.ToString uses the current culture, so the decimal separator follows
            // it.
            return matrix[0, 0].ToString() + "," + matrix[1, 0].ToString() + "," + matrix[2, 0].ToString() + "," + matrix[3, 0].ToString() + "," + matrix[4, 0].ToString() + "," +
                       matrix[0, 1].ToString() + "," + matrix[1, 1].ToString() + "," + matrix[2, 1].ToString() + "," + matrix[3, 1].ToString() + "," + matrix[4, 1].ToString() + "," +
                       matrix[0, 2].ToString() + "," + matrix[1, 2].ToString() + "," + matrix[2, 2].ToString() + "," + matrix[3, 2].ToString() + "," + matrix[4, 2].ToString() + "," +
                       matrix[0, 3].ToString() + "," + matrix[1, 3].ToString() + "," + matrix[2, 3].ToString() + "," + matrix[3, 3].ToString() + "," + matrix[4, 3].ToString() + "," +
                       matrix[0, 4].ToString() + "," + matrix[1, 4].ToString() + "," + matrix[2, 4].ToString() + "," + matrix[3, 4].ToString() + "," + matrix[4, 4].ToString();

        }

        public void Print()
        {
            S3_Debug.Group("Matrix5x5");

            S3_Debug.Property("Row1", matrix[0, 0].ToString() + "," + matrix[1, 0].ToString() + "," + matrix[2, 0].ToString() + "," + matrix[3, 0].ToString() + "," + matrix[4, 0].ToString());
            S3_Debug.Property("Row2", matrix[0, 1].ToString() + "," + matrix[1, 1].ToString() + "," + matrix[2, 1].ToString() + "," + matrix[3, 1].ToString() + "," + matrix[4, 1].ToString());
            S3_Debug.Property("Row3", matrix[0, 2].ToString() + "," + matrix[1, 2].ToString() + "," + matrix[2, 2].ToString() + "," + matrix[3, 2].ToString() + "," + matrix[4, 2].ToString());
            S3_Debug.Property("Row4", matrix[0, 3].ToString() + "," + matrix[1, 3].ToString() + "," + matrix[2, 3].ToString() + "," + matrix[3, 3].ToString() + "," + matrix[4, 3].ToString());
            S3_Debug.Property("Row5", matrix[0, 4].ToString() + "," + matrix[1, 4].ToString() + "," + matrix[2, 4].ToString() + "," + matrix[3, 4].ToString() + "," + matrix[4, 4].ToString());
            S3_Debug.GroupEnd();
        }
    }
}
