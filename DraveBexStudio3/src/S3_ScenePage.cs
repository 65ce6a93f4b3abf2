/*
 * Reads and writes a scene page's paper, crop, alpha, registration mark, carrier, ruler, roller
 * and clipping settings, all kept in one S3_ScenePageProps, inside a single block of a stream.
 * Read consumes thirteen fixed values and then readOptionalParams, and Write mirrors that order
 * value for value. Each optional sub-object is preceded by a boolean presence flag. String
 * properties expose selected settings, joining pairs as "width,height" in invariant culture.
 * FastWrite and FastRead pass the block position recorded by Read, together with this class's
 * Write or Read, to the stream's fast-path helpers.
 */
using System.Threading.Tasks;
using System.IO;
using System.Globalization;

using TalnoZo.File;

namespace DraveBex.Studio3
{
    public class S3_ScenePage
    {
        public S3_ScenePage()
        {
        
        }
        /// <summary>
        /// Stores the given props object itself rather than a copy, so Read fills and Write emits
        /// that same instance.
        /// </summary>
        public S3_ScenePage(S3_ScenePageProps props)
        {
            this.props = props;        
        }
        /// <summary>
        /// Fills props from the block at the current stream position and returns this page; props
        /// is updated in place, so sub-objects the block marks as absent keep whatever instance
        /// props already held.
        /// </summary>
        public async Task<S3_ScenePage> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("ScenePage");

            props.paperspec =  await reader.S3String();
            props.showregmarks = await reader.S3Bool();
            props.outercropmarginleft = await reader.ReadSingle();
            props.outercropmargintop = await reader.ReadSingle();
            props.outercropmarginright = await reader.ReadSingle();
            props.outercropmarginbottom = await reader.ReadSingle();
            props.npagesx = await reader.ReadInt32();
            props.npagesy = await reader.ReadInt32();
            props.croplength = await reader.ReadSingle();
            props.cropthickness = await reader.ReadSingle();
            props.cropborder = await reader.ReadSingle();
            props.paperwidth = await reader.ReadSingle();
            props.paperheight = await reader.ReadSingle();

            await readOptionalParams(reader);
            PrintInfo();


            S3_Debug.GroupEnd();
            reader.EndBlock();
            return this;
        }
       
        /// <summary>
        /// Pulls the later fields; each Get call is given the value to use for that field, for
        /// example 1 for alpha and 15.875 for each of the four minimum margins.
        /// </summary>
        private async Task readOptionalParams(Stream reader)
        {
            props.carrier_alpha = await reader.GetSingle(0);
            props.alpha = await reader.GetSingle(1);
            props.arrow_alpha = await reader.GetSingle(0);
            props.indicator_alpha = await reader.GetSingle(0);
            props.regmarks_style = await reader.GetInt32(0);
            // carrier_offset has no presence flag; it is read only when CheckLimits(8) passes,
            // otherwise the existing vertex stays.
            if (reader.CheckLimits(8))
            {
                props.carrier_offset= await new S3_Vertex().Read(reader);
            }
            props.carrier_angle = await reader.GetSingle(0);
            // Each nested object here follows a boolean that Write sets to whether the object is
            // non-null; when that boolean is false the object's read is skipped and the stream
            // moves straight to the next field.
            if(await reader.GetS3Bool(false))
            {
                props.carriersheet = await new S3_SceneCarrierSheet().Read(reader);
            }
            if (await reader.GetS3Bool(false))
            {
                props.ruler_h = await new S3_ScenePageRuler().Read(reader);
            }
            if (await reader.GetS3Bool(false))
            {
                props.ruler_v = await new S3_ScenePageRuler().Read(reader);
            }
            props.crosshairs =  await reader.GetS3Bool(false);
            // An unnamed boolean read and dropped; Write puts false at this position, and removing
            // either side would shift every later field.
            await reader.GetS3Bool(false);
            props.regmarks_type = await reader.GetInt32(0);
            props.outercropmarginleft_min = await reader.GetSingle(15.875f);
            props.outercropmargintop_min = await reader.GetSingle(15.875f);
            props.outercropmarginright_min = await reader.GetSingle(15.875f);
            props.outercropmarginbottom_min = await reader.GetSingle(15.875f);
            props.load_rule = await reader.GetInt32(0);
            props.paper_size_source =  await reader.GetS3String("");
            if(await reader.GetS3Bool(false))
            {
                props.regmarks = await new S3_SceneRegmarks().Read(reader);
            }
            props.paperoriginx = await reader.GetSingle(0);
            props.paperoriginy = await reader.GetSingle(0);
            if (await reader.GetS3Bool(false))
            {
                props.rollers = await new S3_SceneRollers().Read(reader);
            }
            props.rollers_alpha = await reader.GetSingle(0);
            props.show_printable_rect = await reader.GetS3Bool(false);
            // Second unnamed boolean, matched by the false that Write emits between
            // show_printable_rect and show_cuttable_rect; this one is read with S3Bool, not
            // GetS3Bool.
            await reader.S3Bool();
            props.show_cuttable_rect = await reader.GetS3Bool(false);
            if (await reader.GetS3Bool(false))
            {
                props.clipping_inset = await new S3_NodeQuad().Read(reader);
            }    
        }

        /// <summary>
        /// RegMarksOn, MatID and MatSize reach through props.regmarks or props.carriersheet, which
        /// hold the instances S3_ScenePageProps creates unless the props given to the constructor
        /// hold null there.
        /// </summary>
        public bool RegMarksOn
        {
            get => props.regmarks.RegMarksOn;
            set { props.regmarks.RegMarksOn = value; }
        }

        public string MediaSource
        {
            get => props.paper_size_source;
            set { props.paper_size_source = value; }
        }

        /// <summary>
        /// The getter formats width, a comma, then height in invariant culture, so the decimal
        /// separator is always a point; the defaults give "210,297". The setter applies a value
        /// only when a comma split yields exactly two parts, so "210" or "210,297,1" change
        /// nothing. For "A4,297" the first float.Parse throws FormatException and neither field is
        /// set; for "210,x" paperwidth becomes 210 before the second parse throws.
        /// </summary>
        public string MediaSize
        {
            get => props.paperwidth.ToString(CultureInfo.InvariantCulture) + "," + props.paperheight.ToString(CultureInfo.InvariantCulture);
            set 
            {
                string[] size = value.Split(",");
                if(size.Length == 2)
                {
                    props.paperwidth = float.Parse(size[0], CultureInfo.InvariantCulture);
                    props.paperheight = float.Parse(size[1], CultureInfo.InvariantCulture);
                }
            }
        }

        public string MatID
        {
            get => props.carriersheet.CarrierID;
            set { props.carriersheet.CarrierID = value; }
        }

        public string RegMarks => props.regmarks.ToString();

        /// <summary>
        /// Same "width,height" format and two-part rule as MediaSize, applied to the carrier sheet:
        /// a default sheet reads "324.8,344.8".
        /// </summary>
        public string MatSize
        {
            get => props.carriersheet.Width.ToString(CultureInfo.InvariantCulture) + "," + props.carriersheet.Height.ToString(CultureInfo.InvariantCulture);
            set
            {
                string[] size = value.Split(",");
                if (size.Length == 2)
                {
                    props.carriersheet.Width = float.Parse(size[0], CultureInfo.InvariantCulture);
                    props.carriersheet.Height = float.Parse(size[1], CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Writes the thirteen fixed values, then the optional section in the order
        /// readOptionalParams reads it. Each nullable sub-object goes out as a presence flag,
        /// followed by the object only when it is non-null. The two false booleans hold the places
        /// Read discards. Moving any line here without moving its counterpart in Read misaligns
        /// every later value.
        /// </summary>
        public async Task Write(Stream writer)
        {
            long startpos = await writer.StartBlockWrite();
            await writer.S3String(props.paperspec);
            await writer.S3Bool(props.showregmarks);
            await writer.WriteSingle(props.outercropmarginleft);
            await writer.WriteSingle(props.outercropmargintop);
            await writer.WriteSingle(props.outercropmarginright);
            await writer.WriteSingle(props.outercropmarginbottom);
            await writer.WriteInt(props.npagesx);
            await writer.WriteInt(props.npagesy);
            await writer.WriteSingle(props.croplength);
            await writer.WriteSingle(props.cropthickness);
            await writer.WriteSingle(props.cropborder);
            await writer.WriteSingle(props.paperwidth);
            await writer.WriteSingle(props.paperheight);
            await writer.WriteSingle(props.carrier_alpha);
            await writer.WriteSingle(props.alpha);
            await writer.WriteSingle(props.arrow_alpha);
            await writer.WriteSingle(props.indicator_alpha);
            await writer.WriteInt(props.regmarks_style);
            // carrier_offset is written with no presence flag, so it must be non-null here.
            await props.carrier_offset.Write(writer);
            await writer.WriteSingle(props.carrier_angle);
            await writer.S3Bool(props.carriersheet != null);
            if (props.carriersheet != null)
            {
                await props.carriersheet.Write(writer);
            }
            await writer.S3Bool(props.ruler_h != null);
            if (props.ruler_h != null)
            {
                await props.ruler_h.Write(writer);
            }
            await writer.S3Bool(props.ruler_v != null);
            if(props.ruler_v != null)
            {
                await props.ruler_v.Write(writer);
            }
            await writer.S3Bool(props.crosshairs);
            await writer.S3Bool(false);
            await writer.WriteInt(props.regmarks_type);
            await writer.WriteSingle(props.outercropmarginleft_min);
            await writer.WriteSingle(props.outercropmargintop_min);
            await writer.WriteSingle(props.outercropmarginright_min);
            await writer.WriteSingle(props.outercropmarginbottom_min);
            await writer.WriteInt(props.load_rule);
            await writer.S3String(props.paper_size_source);
            await writer.S3Bool(props.regmarks != null);
            if(props.regmarks != null)
            {
                await props.regmarks.Write(writer);
            }
            await writer.WriteSingle(props.paperoriginx);
            await writer.WriteSingle(props.paperoriginy);
            await writer.S3Bool(props.rollers != null);
            if(props.rollers != null)
            {
                await props.rollers.Write(writer);
            }
            await writer.WriteSingle(props.rollers_alpha);
            await writer.S3Bool(props.show_printable_rect);
            await writer.S3Bool(false);
            await writer.S3Bool(props.show_cuttable_rect);
            await writer.S3Bool(props.clipping_inset != null);
            if(props.clipping_inset != null)
            {
                await props.clipping_inset.Write(writer);
            }
            await writer.EndBlock(startpos);

            
        }
        /// <summary>
        /// Logs the fields inside the group Read opened; it opens no group itself, so a direct call
        /// logs outside any group. Nested sheets, rulers, regmarks and rollers are not logged here,
        /// and clipping_inset is logged only when present. carrier_offset and paper_size_source are
        /// dereferenced, so both must be non-null.
        /// </summary>
        public void PrintInfo()
        {
            S3_Debug.Property("PaperSpec", props.paperspec);
            S3_Debug.Property("ShowRegMarks", props.showregmarks.ToString());
            S3_Debug.Property("outercropmarginleft", props.outercropmarginleft.ToString());
            S3_Debug.Property("outercropmargintop", props.outercropmargintop.ToString());
            S3_Debug.Property("outercropmarginright", props.outercropmarginright.ToString());
            S3_Debug.Property("outercropmarginbottom", props.outercropmarginbottom.ToString());
            S3_Debug.Property("npagesx", props.npagesx.ToString());
            S3_Debug.Property("npagesy", props.npagesy.ToString());
            S3_Debug.Property("croplength", props.croplength.ToString());
            S3_Debug.Property("cropthickness", props.cropthickness.ToString());
            S3_Debug.Property("cropborder", props.cropborder.ToString());
            S3_Debug.Property("paperwidth", props.paperwidth.ToString());
            S3_Debug.Property("paperheight", props.paperheight.ToString());
            S3_Debug.Property("carrier_alpha", props.carrier_alpha.ToString());
            S3_Debug.Property("alpha", props.alpha.ToString());
            S3_Debug.Property("arrow_alpha", props.arrow_alpha.ToString());
            S3_Debug.Property("indicator_alpha", props.indicator_alpha.ToString());
            S3_Debug.Property("regmarks_style", props.regmarks_style.ToString());
            
            S3_Debug.Property("carrier_offset", props.carrier_offset.ToString());
            S3_Debug.Property("carrier_angle", props.carrier_angle.ToString());
            S3_Debug.Property("crosshairs", props.crosshairs.ToString());
            
            S3_Debug.Property("regmarks_type", props.regmarks_type.ToString());
            S3_Debug.Property("outercropmarginleft_min", props.outercropmarginleft_min.ToString());
            S3_Debug.Property("outercropmargintop_min", props.outercropmargintop_min.ToString());
            S3_Debug.Property("outercropmarginright_min", props.outercropmarginright_min.ToString());
            S3_Debug.Property("outercropmarginbottom_min", props.outercropmarginbottom_min.ToString());
            S3_Debug.Property("load_rule", props.load_rule.ToString());
            S3_Debug.Property("paper_size_source", props.paper_size_source.ToString());
            
            S3_Debug.Property("paperoriginx", props.paperoriginx.ToString());
            S3_Debug.Property("paperoriginy", props.paperoriginy.ToString());
           
            S3_Debug.Property("show_printable_rect", props.show_printable_rect.ToString());
            S3_Debug.Property("show_cuttable_rect", props.show_cuttable_rect.ToString());
            if (props.clipping_inset != null)
            {
                S3_Debug.Property("clipping_inset", props.clipping_inset.ToString());

            }

            
        }
        /// <summary>
        /// Passes the changed flag, the block position recorded by Read (0 before any Read) and
        /// Write to the stream helper, with 'P' and 'A' as this class's tag characters.
        /// </summary>
        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write, 'P', 'A');
        }
        /// <summary>
        /// Hands Read and the recorded block position to the stream helper together with the cache
        /// stream.
        /// </summary>
        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
        //parameters
        private bool changed;
        private long ptr;
        private S3_ScenePageProps props = new S3_ScenePageProps();

    }
}
