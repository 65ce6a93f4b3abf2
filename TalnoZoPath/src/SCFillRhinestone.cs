/*
 * A fill with no state of its own: cloning carries only base-class state through CloneBase, and
 * reading or writing a stream moves no data.
 */
using SkiaSharp;
using System.IO;
using System.Threading.Tasks;

namespace TalnoZo.Path
{
    public class SCFillRhinestone : SCFill
    {
        public override SCFill Clone()
        {
            return CloneRhinestone();
        }
        private SCFillRhinestone CloneRhinestone()
        {
            var copy = new SCFillRhinestone();
            CloneBase(copy);
            return copy;
        }
        public override Task Read(Stream reader) { return Task.CompletedTask; }
        public override Task Write(Stream writer) { return Task.CompletedTask; }
    }
}
