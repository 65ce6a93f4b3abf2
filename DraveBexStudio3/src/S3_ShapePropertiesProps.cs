/*
 * Holds one shape's stroke, fill, texture-mapping, shadow and line-effect settings as public
 * fields with defaults, and writes them out for debugging. Print passes each value by name to
 * S3_Debug.Property, skips reference fields that are null, and for flag adds the names that
 * FlagsToString finds. FlagsToString tests the int bit set flag and the ulong bit set param
 * through checkFlag and checkParam, and joins a label for each set bit. No method here changes a
 * field, so Print can be called at any point in a shape's life.
 */
using System;
using DraveBex.Studio3;


namespace DraveBex.Studio3
{
    /// <summary>
    /// shap Properties
    /// </summary>
    public class S3_ShapePropertiesProps
    {
        /// <summary>
        /// Each instance builds its own objects for these fields, so a change to one shape's
        /// fillColor leaves other shapes alone. Print does not show cutterLineStyle, fillColor,
        /// gradColours or texPicRef.
        /// </summary>
        public S3_CutterLineStyle cutterLineStyle = new S3_CutterLineStyle();
        public S3_Color fillColor = new S3_Color();
        public S3_GradientColourA gradColours = new S3_GradientColourA();
        public S3_TexturePic texPicRef = new S3_TexturePic();
        public S3_Vertex fill_focus = new S3_Vertex(0.0f, 0.0f);


        /// <summary>
        /// blend_fill and blend_stroke are unsigned 64-bit values that Print writes as plain
        /// decimal numbers.
        /// </summary>
        public ulong blend_fill = 0;
        public ulong blend_stroke = 0;
        /// <summary>
        /// dash starts null and Print never shows it. Print does show dash_offset.
        /// </summary>
        public S3_DashStyle dash = null;
        public float dash_offset = 0.0f;
        /// <summary>
        /// filltype (byte), fillType (object, null by default) and fill_type (int) are three
        /// separate fields. Nothing in this class keeps them in step. Print shows all three, but
        /// shows the object only when it is set.
        /// </summary>
        public byte filltype;
        public float fill_transparency = 0.0f;
        public S3_FillType fillType = null;
        public int fill_type = 0;
        public byte type;
        /// <summary>
        /// flag is a bit set read through checkFlag and FlagsToString. Its default is a non-zero
        /// pattern. Print shows it in hexadecimal, followed by the names of the bits that are set.
        /// </summary>
        public int flag = 67110912;
        /// <summary>
        /// joints and endcaps are free text. Nothing here checks them against a set of allowed
        /// words. Print writes them unchanged.
        /// </summary>
        public String joints = "rounded";
        public String endcaps = "rounded";
        public String layer = "Default Layer";
        /// <summary>
        /// The four components are passed straight to the S3_Color constructor. Print shows them
        /// through that type's ToString.
        /// </summary>
        public S3_Color lineColor = new S3_Color (1.0f, 0.0f, 0.0f, 1.0f);
        public bool line_ontop = true;
        public byte linetype = 1;
        public float line_thickness = 0.0f;
        public float line_transparency = 0.0f;
        public bool line_show = false;
        public bool lockaspect = false;
        public float offset = 0.0f;
        public bool offset_internal = false;
        public bool offset_round = true;
        public bool print_lines = false;
        public float theta = 0.0f;
        /// <summary>
        /// tscale defaults to 1 on both axes, so a new shape starts unscaled in this field.
        /// </summary>
        public S3_Vertex tscale = new S3_Vertex (1.0f, 1.0f);
        /// <summary>
        /// The three use_uv switches are not read anywhere in this class. Print shows the matrices
        /// whether or not these switches are on.
        /// </summary>
        public bool use_uvmatrix = false;
        public bool use_uvpostmatrix = false;
        public bool use_uvprematrix = false;
        public S3_Matrix3x3 uvmatrix = new S3_Matrix3x3();
        public S3_Matrix3x3 uvpostmatrix = new S3_Matrix3x3();
        /// <summary>
        /// uvprematrix has no initializer, so it stays null until something assigns it. The null
        /// check in Print is what stops it from throwing for a new instance.
        /// </summary>
        public S3_Matrix3x3 uvprematrix;
        public S3_Color ink = new S3_Color (0.0f, 0.0f, 0.0f, 1.0f );
        public bool import_no_cut = false;
        public bool inverth = false;
        public bool invertv = false;

        /// <summary>
        /// shadow, shadow_offset and shadow_transparency are printed together. Print shows them
        /// even when no shadow flag is set in flag.
        /// </summary>
        public S3_Color shadow = new S3_Color (0.58431375f, 0.6392157f, 0.6627451f, 1.0f);
        public S3_Vertex shadow_offset = new S3_Vertex (1.5748f, 1.143f);
        public float shadow_transparency = 0.5f;
        public float sharp_corners_threshold = 1.0f;
        /// <summary>
        /// param is a second bit set, 64 bits wide, that FlagsToString tests through checkParam.
        /// Print never writes it as a number, only as the names of its set bits.
        /// </summary>
        public ulong param = 0;
        public byte masktype = 0;
        public float pattern_length = 76.2f;
        public bool use_dash = false;
        public float line_effect_repeats = 1.0f;
        public int filter_id = 0;
        public S3_FillType mask = null;
        public S3_ShapePropertiesEffectsA effects = null;
        /// <summary>
        /// filter_param is null by default. Print reports only its length, never its values.
        /// </summary>
        public float[] filter_param = null;
        public float depth = 0.0f;
        public float derived = 0.0f;
        public S3_LinePatternSpecToken line_effect = null;
        public int line_effect_mode = 0;
        public float compression_amount = 0.0f;

        public S3_ShapePropertiesProps ()
        { }

        /// <summary>
        /// Writes one name/value pair per line through S3_Debug.Property, in a fixed order. Several
        /// fields, such as dash, mask, effects, use_dash and line_thickness, are not part of the
        /// output. Reference fields that may be null are checked first, so a partly filled instance
        /// can still be printed.
        /// </summary>
        public void Print()
        {
            S3_Debug.Property("type", this.type.ToString());

            S3_Debug.Property("linetype", this.linetype.ToString());
            S3_Debug.Property("line_transparency", this.line_transparency.ToString());
            S3_Debug.Property("lineColor", this.lineColor.ToString());
            S3_Debug.Property("import_no_cut", this.import_no_cut.ToString());
            S3_Debug.Property("joints", this.joints);
            S3_Debug.Property("line_ontop", this.line_ontop.ToString());
            S3_Debug.Property("endcaps", this.endcaps);
            S3_Debug.Property("filltype", this.filltype.ToString());

            // fillType starts null. Calling ToString on it without this check would throw a
            // NullReferenceException.
            if (this.fillType != null)
            {
                S3_Debug.Property("fillType", this.fillType.ToString());
            }
            S3_Debug.Property("fill_transparency", this.fill_transparency.ToString());

            S3_Debug.Property("theta", this.theta.ToString());
            S3_Debug.Property("inverth", this.inverth.ToString());
            S3_Debug.Property("invertv", this.invertv.ToString());
            S3_Debug.Property("lockaspect", this.lockaspect.ToString());

            // ToString("X") writes upper-case hexadecimal with no prefix, for example 255 becomes
            // "FF". The name list is then placed in parentheses, keeping the trailing comma that
            // FlagsToString leaves.
            S3_Debug.Property("flag", this.flag.ToString("X") + "( " + FlagsToString() + ")" );
            S3_Debug.Property("inverth", this.inverth.ToString());

            S3_Debug.Property("tscale", this.tscale.ToString()  );

            S3_Debug.Property("print_lines", this.print_lines.ToString());
            S3_Debug.Property("offset", this.offset.ToString());

            S3_Debug.Property("offset_round", this.offset_round.ToString());
            // uvmatrix and uvpostmatrix are created by their initializers, but any of the three
            // matrices can be set to null later, so all three are checked.
            if (uvmatrix != null) { 
                S3_Debug.Property("uvmatrix", uvmatrix.ToString() );
            }
            if (uvprematrix != null)
            {
                S3_Debug.Property("uvprematrix", uvprematrix.ToString());
            }
            if (uvpostmatrix != null)
            {
                S3_Debug.Property("uvpostmatrix", uvpostmatrix.ToString());
            }

            S3_Debug.Property("offset_internal", offset_internal.ToString());
            S3_Debug.Property("fill_type", fill_type.ToString());
            S3_Debug.Property("fill_focus", fill_focus.ToString());
            S3_Debug.Property("dash_offset", dash_offset.ToString());

            S3_Debug.Property("layer", layer);

            S3_Debug.Property("shadow", shadow.ToString());
            S3_Debug.Property("shadow_offset", shadow_offset.ToString());
            S3_Debug.Property("shadow_transparency", shadow_transparency.ToString());

            S3_Debug.Property("blend_stroke", blend_stroke.ToString());
            S3_Debug.Property("blend_fill", blend_fill.ToString());
            S3_Debug.Property("sharp_corners_threshold", sharp_corners_threshold.ToString());

            if (ink != null)
            {
                S3_Debug.Property("ink", ink.ToString());
            }

            if (filter_param != null)
            {
                // Only the array length is logged, so two different parameter sets of equal size
                // print the same.
                S3_Debug.Property("filter_param", filter_param.Length.ToString());
            }

            S3_Debug.Property("depth", depth.ToString());
            S3_Debug.Property("derived", derived.ToString());

            // line_effect starts null and is only shown once assigned.
            if (line_effect != null)
            {
                S3_Debug.Property("line_effect", line_effect.ToString());
            }

            S3_Debug.Property("pattern_length", pattern_length.ToString());
            S3_Debug.Property("line_effect_repeats", line_effect_repeats.ToString());

            S3_Debug.Property("line_effect_mode", line_effect_mode.ToString());

            S3_Debug.Property("compression_amount", compression_amount.ToString());

        }
        /// <summary>
        /// Returns true only when every bit in flagCheck is also set in flag. For example, with
        /// flag 6, a mask of 2 gives 6 &amp; 2 = 2, which is true, while a mask of 3 gives 2, not
        /// 3, which is false. A mask of zero always returns true.
        /// </summary>
        private bool checkFlag(S3_ShapePropertiesFlags flagCheck)
        {
            return (flag & (int) flagCheck) == (int)flagCheck;
        }
        /// <summary>
        /// This applies the same all-bits-set test as checkFlag to the 64-bit param. The enum value
        /// is cast to ulong so that it can be ANDed with param.
        /// </summary>
        private bool checkParam(S3_ShapePropertiesFlags paramCheck)
        {
            return (param & (ulong) paramCheck) == (ulong) paramCheck;
        }
        /// <summary>
        /// Builds a comma-separated list of set flag names, then set param names. Every name is
        /// followed by ", ", so a non-empty result ends with a separator. When no bit matches, the
        /// result is the empty string.
        /// </summary>
        private String FlagsToString()
        {
           String outString = "";


            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_ANTIMATTER)    ){outString += "PROPERTIES_FLAG_ANTIMATTER, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_AUTO_APPLY)    ){outString += "PROPERTIES_FLAG_AUTO_APPLY, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_AUTO_SELECT)) { outString += "PROPERTIES_FLAG_AUTO_SELECT, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_BLEND0)) { outString += "PROPERTIES_FLAG_BLEND0, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_BLEND1)) { outString += "PROPERTIES_FLAG_BLEND1, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_BLEND2)) { outString += "PROPERTIES_FLAG_BLEND2, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_BLEND3)) { outString += "PROPERTIES_FLAG_BLEND3, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_CURVE_HOLDING_TEXT)) { outString += "PROPERTIES_FLAG_CURVE_HOLDING_TEXT, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_ERASER)) { outString += "PROPERTIES_FLAG_ERASER, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_FILL_OPEN_PATHS)) { outString += "PROPERTIES_FLAG_FILL_OPEN_PATHS, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_INVISIBILITY_OVERRIDE)) { outString += "PROPERTIES_FLAG_INVISIBILITY_OVERRIDE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_KERN)) { outString += "PROPERTIES_FLAG_KERN, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_KNIFE)) { outString += "PROPERTIES_FLAG_KNIFE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_LINEAR_GRADIENT_TEXTURE)) { outString += "PROPERTIES_FLAG_LINEAR_GRADIENT_TEXTURE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_LOCKED_DEPRECATED_DO_NOT_USE)) { outString += "PROPERTIES_FLAG_LOCKED_DEPRECATED_DO_NOT_USE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_NESTING_SHAPE)) { outString += "PROPERTIES_FLAG_NESTING_SHAPE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_NO_PRINT)) { outString += "PROPERTIES_FLAG_NO_PRINT, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_PHOTOSCAN1)) { outString += "PROPERTIES_FLAG_PHOTOSCAN1, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_PHOTOSCAN2)) { outString += "PROPERTIES_FLAG_PHOTOSCAN2, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_PHOTOSCAN3)) { outString += "PROPERTIES_FLAG_PHOTOSCAN3, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_SHADOW)) { outString += "PROPERTIES_FLAG_SHADOW, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_SHADOW_OFFSET_SHAPE)) { outString += "PROPERTIES_FLAG_SHADOW_OFFSET_SHAPE, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_SHADOW_OFFSET_WORLD)) { outString += "PROPERTIES_FLAG_SHADOW_OFFSET_WORLD, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_SHADOW_SUPPRESS_CUT_LINES)) { outString += "PROPERTIES_FLAG_SHADOW_SUPPRESS_CUT_LINES, ";}
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_TEXT_COMPOSITION)) { outString += "PROPERTIES_FLAG_TEXT_COMPOSITION, ";}
            // A negative int means its highest bit is set. That bit is tested by sign here rather
            // than through checkFlag.
            if (this.flag < 0) { outString += "PROPERTIES_FLAG_TEXT_SIZE_REFERENCE_GLYPH, "; }
            if (checkFlag(S3_ShapePropertiesFlags.PROPERTIES_FLAG_TRANSFORM_DASH_ARRAY)) { outString += "PROPERTIES_FLAG_TRANSFORM_DASH_ARRAY, ";}
            if (checkFlag(S3_ShapePropertiesFlags.BLEND_MODE_MULTIPLY)) { outString += "PROPERTIES_FLAG_UNGROUP_PATH, "; }

            // param bits are tested with members of the same S3_ShapePropertiesFlags enum. Each
            // match appends the PROPERTIES_PARAM text written beside it, and that text, not the
            // enum member's name, is what appears in the output.
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_PARAM_CURVE_JUSTIFY_CENTRE)) { outString += "PROPERTIES_PARAM_CURVE_JUSTIFY_CENTRE, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_CURVE_HOLDING_TEXT)) { outString += "PROPERTIES_PARAM_CURVE_JUSTIFY_RIGHT, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_KNIFE)) { outString += "PROPERTIES_PARAM_LASSO, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_NESTING_SHAPE)) { outString += "PROPERTIES_PARAM_LASSO_ENCLOSE, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_AUTO_SELECT)) { outString += "PROPERTIES_PARAM_MAGNET, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_LINEAR_GRADIENT_TEXTURE)) { outString += "PROPERTIES_PARAM_PHOTOSCAN4, ";}

            if (checkParam(S3_ShapePropertiesFlags.BLEND_MODE_MULTIPLY)) { outString += "PROPERTIES_PARAM_POINT_FIELD, "; }
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_TRANSFORM_DASH_ARRAY)) { outString += "PROPERTIES_PARAM_RHINESTONE_10, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_ERASER)) { outString += "PROPERTIES_PARAM_RHINESTONE_16, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_ANTIMATTER)) { outString += "PROPERTIES_PARAM_RHINESTONE_20, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_FILL_OPEN_PATHS)) { outString += "PROPERTIES_PARAM_RHINESTONE_6, "; }
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_AUTO_APPLY)) { outString += "PROPERTIES_PARAM_RHINESTONE_OTHER, "; }

            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_INVISIBILITY_OVERRIDE)) { outString += "PROPERTIES_PARAM_SECONDARY_HANDLES, "; }
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_FLAG_NO_PRINT)) { outString += "PROPERTIES_PARAM_STIPPLE_FLAG, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_PARAM_TERTIARY_HANDLES)) { outString += "PROPERTIES_PARAM_TERTIARY_HANDLES, ";}
            if (checkParam(S3_ShapePropertiesFlags.PROPERTIES_PARAM_TOOL_2)) { outString += "PROPERTIES_PARAM_TOOL_2, ";}

            // Strings are joined by repeated concatenation, one new string per match, which is
            // fine for a debug dump of a few dozen checks.
            return outString;
        }   
    }
}
