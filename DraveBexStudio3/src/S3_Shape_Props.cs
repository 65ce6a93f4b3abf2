/*
 * Holds the per-shape state fields and makes independent copies of them. Clone starts from a
 * member-wise copy, then gives the copy its own bbox and storage, so editing those two on the copy
 * leaves the source untouched.
 */
using SkiaSharp;
using System.Collections.Generic;

using static TalnoZo.File.StreamExtension;
using static DraveBex.Studio3.S3_Debug;

namespace DraveBex.Studio3
{
    public class S3_Shape_Props
    {
        public bool selected = false;
        public bool deleted = false;
        public bool visible = true;
        public S3_InternalTypes internaltype;
        public S3_GrabRotateHandle grabhandle;
        public SKMatrix matrix;
        public S3_ShapeType shapetype;
        public bool hasInternalShape = false;
        public bool import = false;
        public bool bezExists = false;
        public ulong id = 0;
        public int display_name_default_number = 0;
        public ulong shape_flags = 0;
        public S3_BezierPath bezPath;
        public S3_Parallelogram bbox = new S3_Parallelogram();
        public int selection_modifier = 0;
        public bool isAdvancedRhinestones = false;
        public Dictionary<string, string> storage = new Dictionary<string, string>();
        public string display_name = "";
        public string uuid = "";
        public string offsetter_token = "";
        public string creation_string = "";
        public int additional_backward_compatibility_versions_ubound = -1;
        public S3_Shape_Props() { }
        public S3_Shape_Props Clone()
        {
            // Reference-typed fields other than bbox and storage stay shared between the copy and
            // the source. Only those two are rebuilt on the next lines.
            var copy = (S3_Shape_Props)MemberwiseClone();
            copy.bbox = new S3_Parallelogram(bbox);
            copy.storage = new Dictionary<string, string>(storage);
            return copy;
        }
    }
}
