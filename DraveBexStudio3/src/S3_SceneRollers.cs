/*
 * Reads and writes the rollers block: a gripper distance, two float slots, then an origin vertex
 * and an angle. Read takes the distance directly and the rest in readOptionalParams. Write always
 * emits all five values, with 0.0f in both middle slots.
 */
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3
{

    public class S3_SceneRollers
    {
        bool changed = false;
        long ptr;

        S3_Vertex origin = new S3_Vertex(-43, -40);
        float angle = 0;
        float adjustable_gripper_dist = 322;

        public S3_SceneRollers()
        {
            
        }

        public async Task<S3_SceneRollers> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("SceneRollers");

            adjustable_gripper_dist = await reader.ReadSingle();

            await readOptionalParams(reader);

            PrintInfo();

            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        public async Task readOptionalParams(Stream reader)
        {
            // c is read unconditionally and b with a 0 fallback; neither is stored, and Write
            // fills both slots with 0.0f.
            float c = await reader.ReadSingle();
            float b = await reader.GetSingle(0);

            // The 12 bytes cover the vertex and the angle together. If fewer remain, a fresh
            // object keeps origin at (-43, -40) and angle at 0.
            if (reader.CheckLimits(12))
            {
                origin = await new S3_Vertex().Read(reader);
                angle = await reader.ReadSingle();
            }
        }

        public async Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();

            await writer.WriteSingle(adjustable_gripper_dist);
            await writer.WriteSingle(0.0f);
            await writer.WriteSingle(0.0f);
            await origin.Write(writer);
            await writer.WriteSingle(angle);

            await writer.EndBlock(startpos);
        }

        void PrintInfo()
        {
            S3_Debug.Property("adjustable_gripper_dist",            adjustable_gripper_dist.ToString());
            S3_Debug.Property("origin",                             origin.ToString());
            S3_Debug.Property("angle",                              angle.ToString());
        }
    }
}
