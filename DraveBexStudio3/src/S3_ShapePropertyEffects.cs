/*
 * Defines the effect types that parse an effect's parameter string and describe its default
 * settings. The base class S3_ShapePropertyEffects turns a "key=value;key=value" string into a
 * private dictionary through properties_from_string. It also offers virtual hooks for the effect
 * name, a path transform and default settings. Each subclass matches one FxType value and
 * overrides Property_Defaults with its own stages and values. Every Operate shown returns a new
 * empty S3_BezierPath without reading its arguments. S3_ShapePropertiesEffects.Read creates the
 * subclass, then calls properties_from_string followed by repair.
 */
using TalnoZo.File;
using System;
using System.Collections.Generic;


namespace DraveBex.Studio3
{

    public class S3_ShapePropertyEffects
    {
        /// <summary>
        /// Replaced whole by each properties_from_string call.
        /// </summary>
        private Dictionary<string, string> pproperties = new Dictionary<string, string>();


        /// <summary>
        /// The base name is empty. Among the subclasses here only Rhinestones overrides it, and it
        /// returns its own class name.
        /// </summary>
        public virtual string effect()
        {
            return "";
        }
        public virtual S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        /// <summary>
        /// Outer keys name a stage. Each inner map holds "effect", an "order" string and that
        /// effect's parameters, all as strings. The base has no stages.
        /// </summary>
        public virtual Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Splits on ';', then on '='. Values stay as their raw text in every branch, so "1.0,2.0"
        /// is stored as that string. An empty input yields an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ParamStringToDictionaryEx(string s)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();

            foreach (String t in s.Split(';'))
            {
                String[] u = t.Split('=');
                // Only pieces with exactly one '=' are kept, so "a=1;b;c=2=3" yields just {a:1},
                // and empty pieces from a trailing or doubled ';' are dropped. Dictionary.Add
                // throws when a key repeats, so "a=1;a=2" makes the whole parse fail.
                if (u.Length == 2)
                {
                    String v = u[0];
                    String w = u[1];
                    // Whether or not the two comma-separated parts parse as floats, the value is
                    // added as the original string.
                    if (w.Contains(","))
                    {
                        String[] p = w.Split(',');
                        float px, py;
                        if (p.Length == 2 && float.TryParse(p[0], out px) && float.TryParse(p[1], out py))
                        {
                            S3_Vertex x = new S3_Vertex(px, py);
                        }
                        o.Add(v, w);
                    }
                    else if (w.Length > 0 && Char.IsDigit(w[0]))
                    {
                        o.Add(v, w);
                    }
                    else
                    {
                        o.Add(v, w);
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Called by S3_ShapePropertiesEffects.Read with the raw parameter string; any earlier
        /// dictionary is discarded.
        /// </summary>
        public void properties_from_string(String s)
        {
            pproperties = ParamStringToDictionaryEx(s);
            return;
        }

        public void repair()
        {
            return;
        }


    }

    public class S3_ShapePropertyEffectsNone : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsNone()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // The default for type None is a single "none" stage at order 10 with no parameters.
            return new Dictionary<string, Dictionary<string, string>>() { { "none", new Dictionary<string, string>() { { "effect" , "none" }, { "order", "10" } } } };
        }
    }

    public class S3_ShapePropertyEffectsMerge : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsMerge()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Uses order "20" like most effect stages here. spacing, algorithm and theta are kept
            // as text and not interpreted in this class.
            return new Dictionary<string, Dictionary<string, string>>() { { "merge", new Dictionary<string, string>() { { "effect", "merge" }, { "order", "20" }, { "spacing", "1.0" }, { "algorithm", "0" }, { "theta", "0.0" } } } };
        }
    }


    public class S3_ShapePropertyEffectsConcentric : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsConcentric()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            return new Dictionary<string, Dictionary<string, string>>() { { "concentric", new Dictionary<string, string>() { { "effect", "concentric" }, { "order", "20" }, { "spacing", "1.0" } } } };
        }

    }

    public class S3_ShapePropertyEffectsHatch : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsHatch()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // sweep "1.57079632679" is π/2 written out. spacing defaults to 5.0, wider than the
            // 1.0 used by concentric and merge.
            return new Dictionary<string, Dictionary<string, string>>() { { "hatch", new Dictionary<string, string>() { { "effect", "hatch" }, { "order", "20" }, { "spacing", "5.0" }, { "theta", "0.0" }, { "sweep", "1.57079632679" }, { "offset", "0.0" } } } };
        }
    }

    public class S3_ShapePropertyEffectsPoints : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsPoints()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Has the same order and spacing as merge, with angle and offset in place of theta.
            return new Dictionary<string, Dictionary<string, string>>() { { "points", new Dictionary<string, string>() { { "effect", "points" }, { "order", "20" }, { "spacing", "1.0" }, { "algorithm", "0" }, { "angle", "0.0" }, { "offset", "0.0" } } } };
        }

    }

    public class S3_ShapePropertyEffectsRepeater : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsRepeater()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Keys use underscores (distance_between_dots, grid_spacing, scale_factor), so lookups
            // must use these exact spellings.
            return new Dictionary<string, Dictionary<string, string>>() { { "repeater", new Dictionary<string, string>() { { "effect", "repeater" }, { "order", "20" }, { "distance_between_dots", "1.5" }, { "grid_spacing", "30.0" }, { "scale_factor", "0.85" }, { "algorithm", "0" }, { "angle", "0.0" }, { "offset", "0.0" } } } };
        }

    }

    public class S3_ShapePropertyEffectsRhinestones : S3_ShapePropertyEffects {
        /// <summary>
        /// The default radius for the 10ss stone type named in rhinestone_typeid below.
        /// </summary>
        private const string STONE_RADIUS_10SS = "1.651";

        public S3_ShapePropertyEffectsRhinestones()
        {
        }
        public override string effect() {
            return "S3_ShapePropertyEffectsRhinestones";
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>>Property_Defaults() {
            // The only stage with order "00", lower than every other default here. It is also the
            // only one with non-numeric parameter values: style "edge" and typeid "10ss".
            return new Dictionary<string, Dictionary<string, string>>() { { "rhinestone", new Dictionary<string, string>() { { "effect", "rhinestone" }, { "order", "00" }, { "rhinestone_radius", STONE_RADIUS_10SS}, { "rhinestone_gap", "1.0"  }, { "rhinestone_style", "edge" }, { "rhinestone_typeid", "10ss" }}}};
        }

    }

    public class S3_ShapePropertyEffectsScribble : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsScribble()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // wave_length 4.064 is the only non-zero size here; randomness and density start at
            // 0.0.
            return new Dictionary<string, Dictionary<string, string>>() { { "scribble", new Dictionary<string, string>() { { "effect", "scribble" }, { "order", "20" }, { "wave_length", "4.064" }, { "randomness", "0.0" }, { "loop_size", "0.5" }, { "density", "0.0" } } } };
        }

    }

    public class S3_ShapePropertyEffectsSketch : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsSketch() {
            Property_Defaults();
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Two stages of the same effect. The outer key adds ":order" so both fit in one
            // dictionary, and their order values 10 and 21 repeat that suffix. The first has
            // stroke_length 45.72 and density 0.5; the second has 7.62 and 0.25.
            return new Dictionary<string, Dictionary<string, string>>() { { "beziersplit:10", new Dictionary<string, string>() { { "effect", "beziersplit" }, { "order", "10" }, { "stroke_length", "45.72" }, { "density", "0.5" }, { "curvature", "0.0" }, { "splay", "0.0" }, { "width", "3.81" } } }, { "beziersplit:21", new Dictionary<string, string>() { { "effect", "beziersplit" }, { "order", "21" }, { "stroke_length", "7.62" }, { "density", "0.25" }, { "curvature", "0.0" }, { "splay", "0.0" }, { "width", "5.08" } } } };
        }
    }

    public class S3_ShapePropertyEffectsStippleEdge : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsStippleEdge()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Uses order "10", like none and the first sketch stage, rather than the "20" of most
            // effects.
            return new Dictionary<string, Dictionary<string, string>>() { { "stippleedge", new Dictionary<string, string>() { { "effect", "stippleedge" }, { "order", "10" }, { "spacing", "1.0" } } } };
        }
    }

    public class S3_ShapePropertyEffectsTrace : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsTrace()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }
        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // width, density and factor default to 4.826, 5.0 and 1.0; the order is 20.
            return new Dictionary<string, Dictionary<string, string>>() { { "trace", new Dictionary<string, string>() { { "effect", "trace" }, { "order", "20" }, { "width", "4.826" }, { "density", "5.0" }, { "factor", "1.0" } } } };
        }
    }

    public class S3_ShapePropertyEffectsShader : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsShader()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // Returns the same "none" stage as S3_ShapePropertyEffectsNone, so a shader entry
            // reports none's defaults.
            return new Dictionary<string, Dictionary<string, string>>() { { "none", new Dictionary<string, string>() { { "effect", "none" }, { "order", "10" } } } };
        }

    }

    public class S3_ShapePropertyEffectsZigZag : S3_ShapePropertyEffects
    {
        public S3_ShapePropertyEffectsZigZag()
        {
        }
        public override S3_BezierPath Operate(S3_BezierPath src, float indent)
        {
            return new S3_BezierPath();
        }

        public override Dictionary<string, Dictionary<string, string>> Property_Defaults()
        {
            // spacing 1.524 with theta and offset, the same keys as hatch apart from sweep.
            return new Dictionary<string, Dictionary<string, string>>() { { "zigzag", new Dictionary<string, string>() { { "effect" , "zigzag"}, { "order", "20" }, { "spacing", "1.524" }, { "theta", "0.0" }, { "offset", "0.0" } } } };
        }
    }


}
