/*
 * Static debug helpers: a shared StringBuilder dump whose text AsString returns and WriteToFile
 * saves to a file, a string list that Clear empties, and matrixToString, which formats an SKMatrix
 * as nine comma-separated values. Group, GroupEnd and Property are the calls the format readers in
 * this program make while parsing.
 */
namespace DraveBex.Studio3
{
    internal static class S3_Debug
    {
        private const bool idebug = false;

        private static int tab = 0;
        private static System.Text.StringBuilder dump = new System.Text.StringBuilder();
        private static System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        public static void Clear()
        {
            list.Clear();
        }

        public static void Group(string name)
        {
        }

        public static void GroupEnd()
        {
        }


        public static void Property(string name, string value)
        {
        }

        public static string matrixToString(SkiaSharp.SKMatrix matrix)
        {
            // The order is row by row: the scale, skew and translate values of the first row, then
            // of the second, then the three perspective values.
            return matrix.ScaleX.ToString() + "," + matrix.SkewX.ToString() + "," + matrix.TransX.ToString() + "," +
                   matrix.ScaleY.ToString() + "," + matrix.SkewY.ToString() + "," + matrix.TransY.ToString() + "," +
                   matrix.Persp0.ToString() + "," + matrix.Persp1.ToString() + "," + matrix.Persp2.ToString();
        }

        public static string AsString()
        {
            return (dump.ToString());
        }

        public static void WriteToFile(string file)
        {
            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(file))
            {
                outputFile.WriteLine(dump.ToString());
            }
        }
    }
}
