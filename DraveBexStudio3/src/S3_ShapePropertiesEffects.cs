/*
 * Keeps the list of effects attached to a shape and moves it between a binary block format and a
 * string-keyed form. S3_ShapePropertiesEffectsA owns a list of S3_ShapePropertiesEffects entries.
 * Its Read fills that list from a counted block of flagged entries, Write emits the same layout,
 * and the ShapePropertyEffects property converts the list to and from dictionaries. Each entry
 * stores a one-byte effect type and a semicolon-separated parameter string, and on reading builds
 * the matching S3_ShapePropertyEffects subclass to parse that string. Read must run before
 * FastWrite or FastRead so that ptr holds the block position it records rather than 0.
 */
using TalnoZo.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    public class S3_ShapePropertiesEffectsA
    {

        /// <summary>
        /// ptr takes the block position returned by StartBlockRead in Read; it and changed are
        /// handed to the stream's FastWrite and FastRead helpers.
        /// </summary>
        private bool changed = false;
        private long ptr = 0;



        /// <summary>
        /// Entries are kept in stream order. Read appends without clearing, so a second Read on the
        /// same instance adds to the existing entries. The ShapePropertyEffects setter replaces the
        /// list whole.
        /// </summary>
        private List<S3_ShapePropertiesEffects> shapeFx = new List<S3_ShapePropertiesEffects>();

        public S3_ShapePropertiesEffectsA()
        {

        }

        public S3_ShapePropertiesEffectsA(List<Dictionary<string, string>> shapeProps)
        {
            // Goes through the setter, so each dictionary is converted into an entry at once.
            ShapePropertyEffects = shapeProps;
        }

        public List<Dictionary<string, string>> ShapePropertyEffects
        {
            // New dictionaries are built on every get, so editing them does not change the
            // entries; assign the property to apply changes.
            get
            {

                if (shapeFx.Count == 0)
                {
                    return new List<Dictionary<string, string>>();
                }
                else
                {

                    List<Dictionary<string, string>> l = new List<Dictionary<string, string>>();
                    foreach (S3_ShapePropertiesEffects sfx in shapeFx)
                    {
                        // Params is split on ';' and each piece on '=', taking the first two parts
                        // as key and value: "spacing=5.0;theta=0.0" gives {spacing:5.0,
                        // theta:0.0}. An empty Params gives an empty dictionary because empty
                        // pieces are removed. ToDictionary throws if a key appears twice.
                        Dictionary<string, string> props = sfx.Params.ToString().Split(";", StringSplitOptions.RemoveEmptyEntries).ToDictionary(s => s.Split('=')[0], s => s.Split('=')[1]);
                        // TryAdd leaves a "Type" key that came from Params in place; otherwise the
                        // enum name, such as "Hatch", is added.
                        props.TryAdd("Type", sfx.Type.ToString());
                        l.Add(props);
                    }
                    return l;
                }
            }

            set
            {
                // Each dictionary becomes one entry, in list order; an empty list leaves no
                // entries.
                shapeFx = new List<S3_ShapePropertiesEffects>();
                foreach(Dictionary<string, string> d in value)
                {
                    S3_ShapePropertiesEffects fx = new S3_ShapePropertiesEffects();
                    string  s = "";
                    foreach(KeyValuePair<string, string> v in d)
                    {
                        // Every key except "Type" is appended as "key=value;" in the dictionary's
                        // enumeration order.
                        if(v.Key != "Type")
                        {
                            s+= v.Key + "="+v.Value+";";
                        }
                        else
                        {
                           // Enum.TryParse accepts a member name or a number ("Hatch" or "6"). On
                           // failure result is 0, which matches no named member. A dictionary
                           // without a Type key leaves the entry at None.
                           S3_ShapePropertiesEffects.FxType.TryParse(v.Value, out S3_ShapePropertiesEffects.FxType result);
                            fx.Type = result;
                        }
                     }
                    // Drops the trailing ';': {spacing:1.0, Type:Hatch} ends as Params
                    // "spacing=1.0" with Type Hatch, and a dictionary holding only Type gives an
                    // empty Params.
                    if (s.Length > 0)
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    fx.Params = s;
                    shapeFx.Add(fx);
                }
            }
        }

        public async Task<S3_ShapePropertiesEffectsA> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();
            S3_Debug.Group("ShapePropertiesEffectsA");
            // The stored count is the last index, not the number of slots: a stored 2 means three
            // slots, and -1 means none, which is what Write produces for an empty list.
            int count = await reader.ReadInt32();
            S3_Debug.Property("Count", (count + 1).ToString());
            for (int i = 0; i <= count; i++)
            {
                // Each slot starts with a presence flag; a slot flagged false carries no entry and
                // is skipped.
                bool b = await reader.S3Bool();
                if (b == true)
                {
                    S3_ShapePropertiesEffects fx = await new S3_ShapePropertiesEffects().Read(reader);
                    if (fx != null)
                    {
                        shapeFx.Add(fx);
                    }
                }
            }
            S3_Debug.GroupEnd();
            reader.EndBlock();
            return this;
        }


        public override string ToString()
        {
            string s = "";
            foreach(S3_ShapePropertiesEffects fx in shapeFx)
            {
                // Entries are appended with no separator between them, so two entries read as
                // "Hatch,spacing=5.0Trace,width=4.826".
                s += fx.Type.ToString() + "," + fx.Params;
            }
            return s;
        }

        public async Task Write(Stream writer)
        {
 
            long startpos = await writer.StartBlockWrite();
            // Writes Count - 1 to match Read's last-index convention, then a true flag before each
            // entry, because the list holds only present entries.
            await writer.WriteInt(this.shapeFx.Count - 1);
            foreach (S3_ShapePropertiesEffects sfx in this.shapeFx)
            {
                await writer.S3Bool(true);
                await sfx.Write(writer);
            }
            await writer.EndBlock(startpos);

        }

        public int Count()
        {
            return shapeFx.Count;
        }

        public async Task FastWrite(Stream writer)
        {
            // Passes the changed flag, the block position recorded by Read, and Write as the
            // callback to the stream helper.
            await writer.FastWrite(changed, ptr, Write);
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }
    }

    /// <summary>
    /// One effect entry. Type and Params are what is stored and written; fx is a parsed view built
    /// only by Read.
    /// </summary>
    public class S3_ShapePropertiesEffects
    {
        private bool changed = false;
        private long ptr = 0;



        /// <summary>
        /// The numeric values are the byte stored in the file. Not every byte has a member; 5, for
        /// example, has none.
        /// </summary>
        public enum FxType
        {
            Rhinestones = 1,
            Sketch = 2,
            None = 3,
            ZigZag = 4,
            Hatch = 6,
            Scribble = 7,
            Trace = 8,
            Concentric = 9,
            Merge = 10,
            Points = 11,
            Repeater = 12,
            StippleEdge = 13,
            Shader = 40,
        };

        /// <summary>
        /// Built only by Read. The ShapePropertyEffects setter and Write use Type and Params and do
        /// not touch it.
        /// </summary>
        private S3_ShapePropertyEffects? fx = null;

        private FxType type = FxType.None;

        private string paramstring = "";

        public S3_ShapePropertiesEffects()
        {

        }

        

        public FxType Type { get => type; set => type = value; }
        public string Params { get => paramstring; set => paramstring = value; }

        public async Task<S3_ShapePropertiesEffects> Read(Stream reader)
        {
            ptr = await reader.StartBlockRead();

            S3_Debug.Group("ShapePropertiesEffects");

            // The type is one byte cast directly to the enum, so any byte value is accepted, named
            // or not.
            byte b = await reader.ReadByteAsync();
            type = (FxType)(b);

            // Picks the subclass for the type. A byte with no case, such as 5, leaves fx as it
            // was, which is null on a new instance.
            switch (type)
            {
                case FxType.None:
                    fx = new S3_ShapePropertyEffectsNone();
                    break;
                case FxType.Sketch:
                    fx = new S3_ShapePropertyEffectsSketch();
                    break;
                case FxType.Rhinestones:
                    fx = new S3_ShapePropertyEffectsRhinestones();
                    break;

                case FxType.ZigZag:
                    fx = new S3_ShapePropertyEffectsZigZag();
                    break;
                case FxType.Hatch:
                    fx = new S3_ShapePropertyEffectsHatch();
                    break;
                case FxType.Scribble:
                    fx = new S3_ShapePropertyEffectsScribble();
                    break;
                case FxType.Trace:
                    fx = new S3_ShapePropertyEffectsTrace();
                    break;
                case FxType.Concentric:
                    fx = new S3_ShapePropertyEffectsConcentric();
                    break;
                case FxType.Merge:
                    fx = new S3_ShapePropertyEffectsMerge();
                    break;
                case FxType.Points:
                    fx = new S3_ShapePropertyEffectsPoints();
                    break;
                case FxType.Repeater:
                    fx = new S3_ShapePropertyEffectsRepeater();
                    break;
                case FxType.StippleEdge:
                    fx = new S3_ShapePropertyEffectsStippleEdge();
                    break;
                case FxType.Shader:
                    fx = new S3_ShapePropertyEffectsShader();
                    break;

            }
            // The parameter string follows the type byte and is read for every type, which keeps
            // the stream in step.
            paramstring = await reader.S3String();
            // Only a recognised type has its parameters parsed into fx. paramstring keeps the raw
            // text in every case, and that raw text is what Write emits.
            if (fx != null)
            {
                fx.properties_from_string(paramstring);
                fx.repair();
            }
            S3_Debug.Property("type", type.ToString());

            S3_Debug.Property("params", paramstring);

            S3_Debug.GroupEnd();

            reader.EndBlock();
            return this;
        }

        public async Task Write(Stream writer)
        {

            long startpos = await writer.StartBlockWrite();

            // Writes the layout Read expects: the type byte, then the parameter string, inside one
            // block.
            await writer.WriteByteAsync((byte)type);
            await writer.S3String(paramstring);

            await writer.EndBlock(startpos);
        }

        public async Task FastWrite(Stream writer)
        {
            await writer.FastWrite(changed, ptr, Write);
        }

        public async Task FastRead(Stream fastfile, Stream cachefile)
        {
            await fastfile.FastRead(cachefile, ptr, Read);
        }

    }
}
