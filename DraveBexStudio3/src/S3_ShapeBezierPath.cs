/*
 * Gives the Bezier path a Read and a Write that pass true as the mode argument to the base
 * methods. Because they are declared with new, they only run when called through this type.
 */
using System;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_ShapeBezierPath : S3_BezierPath
    {
        public S3_ShapeBezierPath() : base()
        {
        }
        public async new Task<S3_ShapeBezierPath> Read(System.IO.Stream reader)
        {
            await base.Read(reader, true);
            return this;
        }

        public async new Task Write(System.IO.Stream writer)
        {
            await base.Write(writer, true);
        }




    }
}
