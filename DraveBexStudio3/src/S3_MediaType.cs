/*
 * Holds one media setting (titles, id, note, blade, cut flags, speed, thickness) read from and
 * written to a block of the studio file. Read fills the fixed fields, then the trailing ones
 * through ReadOptionalParams, then resets blade_cameo and sometimes adjustable_blade_extension
 * from blade_cc300; Write emits the same sequence with every trailing field present. The
 * constructor calls setDefaults, so an instance that is never read writes those values.
 */
using System.Threading.Tasks;
using TalnoZo.File;
namespace DraveBex.Studio3
{
    public class S3_MediaType
    {
        long ptr = 0;
        string ptitle;
        string psubtitle;
        string id;
        string pnote;
        string blade_cc300;
        bool carrier_sheet_obsolete = false;
        bool doublecut = false;
        bool trackenhancing = false;
        int speed = 0;
        int thickness = 0;

        bool deepcut = false;
        string blade_cameo;
        float adjustable_blade_extension = 0.0f;
        public S3_MediaType()
        { setDefaults(); }

        public async Task<S3_MediaType> Read(System.IO.Stream reader)
        {
            ptr = await reader.StartBlockRead();
            ptitle = await reader.S3String();
            psubtitle = await reader.S3String();
            id = await reader.S3String();
            pnote = await reader.S3String();
            blade_cc300 = await reader.S3String();
            carrier_sheet_obsolete = await reader.S3Bool();
            doublecut = await reader.S3Bool();
            trackenhancing = await reader.S3Bool();
            speed = await reader.ReadInt32();
            thickness = await reader.ReadInt32();
            // Reads deepcut, blade_cameo, adjustable_blade_extension and one more float, each
            // through a Get call given a fallback value.
            await ReadOptionalParams(reader);
            // The blade_cameo just read is replaced here. The extension follows blade_cc300:
            // "Blue" 0.1, "Yellow" 0.2, "Pink" 0.3, "Sketchpen" 0.1 with blade_cameo "Sketchpen";
            // for any other value the extension read by ReadOptionalParams stays. E.g. "Yellow"
            // gives blade_cameo "adjustable" and 0.2.
            blade_cameo = "adjustable";
            if (blade_cc300 == "Blue")
                adjustable_blade_extension = 0.1f;
            if (blade_cc300 == "Yellow")
                adjustable_blade_extension = 0.2f;
            if (blade_cc300 == "Pink")
                adjustable_blade_extension = 0.3f;
            if (blade_cc300 == "Sketchpen")
            {
                blade_cameo = "Sketchpen";
                adjustable_blade_extension = 0.1f;
            }
            Print();
            reader.EndBlock();
            return this;
        }

        async Task ReadOptionalParams(System.IO.Stream reader)
        {
            deepcut = await reader.GetS3Bool(false);
            blade_cameo = await reader.GetS3String("");
            adjustable_blade_extension = await reader.GetSingle(0f);
            // The fourth trailing value is read to move past it and then dropped; Write puts 0 in
            // its place.
            float f2 = await reader.GetSingle(0f);

        }

        public async Task Write(System.IO.Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.S3String(ptitle);
            await writer.S3String(psubtitle);
            await writer.S3String(id);
            await writer.S3String(pnote);
            await writer.S3String(blade_cc300);
            await writer.S3Bool(carrier_sheet_obsolete);
            await writer.S3Bool(doublecut);
            await writer.S3Bool(trackenhancing);
            // Same order as Read; speed and thickness are 32-bit ints.
            await writer.WriteInt(speed);
            await writer.WriteInt(thickness);

            // The trailing fields are always written, so rereading finds them all present.
            await writer.S3Bool(deepcut);
            await writer.S3String(blade_cameo);
            await writer.WriteSingle(adjustable_blade_extension);
            await writer.WriteSingle(0);

            await writer.EndBlock(startpos);
        }
        void Print()
        {
            S3_Debug.Group("MediaType");
            S3_Debug.Property("ptitle", ptitle);
            S3_Debug.Property("psubtitle", psubtitle);
            S3_Debug.Property("id", id);
            S3_Debug.Property("pnote", pnote);
            S3_Debug.Property("blade_cc300", blade_cc300);
            S3_Debug.Property("carrier_sheet_obsolete", carrier_sheet_obsolete.ToString());
            S3_Debug.Property("doublecut", doublecut.ToString());
            S3_Debug.Property("trackenhancing", trackenhancing.ToString());
            S3_Debug.Property("speed", speed.ToString());
            S3_Debug.Property("thickness", thickness.ToString());
            S3_Debug.GroupEnd();

        }

        /// <summary>
        /// Resets every field except ptr; blade_cc300 "adjustable" matches none of the names Read
        /// maps to an extension.
        /// </summary>
        public void setDefaults()
        {
            ptitle = "Print Paper";
            psubtitle = "(Light)";
            id = "PrintPaperLight";
            pnote = "Standard light-weight printer or copy paper.";
            blade_cc300 = "adjustable";
            carrier_sheet_obsolete = true;
            doublecut = false;
            trackenhancing = false;
            speed = 10;
            thickness = 10;
            deepcut = false;
            blade_cameo = "adjustable";
            adjustable_blade_extension = 0.1f;
        }
    }
}
