/*
 * Holds one drawing shape as a props record plus an optional internal shape, and moves it between
 * memory and a block-structured binary stream. ReadShape reads the sections in this order: the
 * type byte, an internal shape chosen by its own type byte, the matrix and the bounding
 * parallelogram, then a run of trailing fields that are each read only while the block still has
 * room. WriteShape emits the same order but writes every field. A shorter fast format carries only
 * the internal type, the internal shape's own fast data and its changed flag. LayerName and the
 * shape-properties accessors forward to internal_shape, so they need one to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalnoZo.File;
using SkiaSharp;

using static TalnoZo.Common;

namespace DraveBex.Studio3
{
    public class S3_Shape
    {
        protected S3_Shape_Props props = new S3_Shape_Props();

        /// <summary>
        /// Stays null when the stream says there is no internal shape, or when the type byte has no
        /// matching instance. IsPlaceHolder treats that case as a shape that cannot draw itself.
        /// </summary>
        protected S3_InternalShape internal_shape;

        private long ptr;

        private bool changed = true;

        public S3_Shape()
        {
        }

        public S3_Shape(S3_Shape shape)
        {
            props = shape.props.Clone();
            InternalShape = new S3_InternalShape(shape.InternalShape);
        }

        public S3_InternalShape InternalShape
        {
            get
            {
                return internal_shape;
            }
            set
            {
                internal_shape = value;
            }
        }

        public bool Selected
        {
            get
            {
                return props.selected;
            }
            set
            {
                props.selected = value;
            }
        }

        public bool Deleted
        {
            get
            {
                return props.deleted;
            }
            set
            {
                props.deleted = value;
            }
        }

        public bool Visible
        {
            get
            {
                return props.visible;
            }
            set
            {
                props.visible = value;
            }
        }

        /// <summary>
        /// Converts between the stored parallelogram and an SKRect. The setter writes into the
        /// existing bbox object, so bbox must already be non-null; Parallelogram below swaps the
        /// whole object instead.
        /// </summary>
        public SKRect Bounds
        {
            get
            {
                return props.bbox.AsSKRect();
            }
            set
            {
                props.bbox.FromSKRect(value);
            }
        }

        public S3_Parallelogram Parallelogram
        {
            get
            {
                return props.bbox;
            }
            set
            {
                props.bbox = value;
            }
        }

        public bool BezExists
        {
            get
            {
                return props.bezExists;
            }
            set
            {
                props.bezExists = value;
            }
        }

        public bool IsAdvRhinestone
        {
            get
            {
                return props.isAdvancedRhinestones;
            }
            set
            {
                props.isAdvancedRhinestones = value;
            }
        }

        public S3_ShapeType ShapeType
        {
            get
            {
                return props.shapetype;
            }
            set
            {
                props.shapetype = value;
            }
        }

        public S3_InternalTypes InternalShapeType
        {
            get
            {
                return props.internaltype;
            }
            set
            {
                props.internaltype = value;
            }
        }

        public Dictionary<string, string> Storage
        {
            get
            {
                return props.storage;
            }
            set
            {
                props.storage = value;
            }
        }

        public SKMatrix Matrix
        {
            get
            {
                return props.matrix;
            }
            set
            {
                props.matrix = value;
            }
        }

        public string Name
        {
            get
            {
                return props.display_name;
            }
            set
            {
                props.display_name = value;
            }
        }

        /// <summary>
        /// Forwards to the internal shape's properties, so internal_shape must be set before this
        /// is used.
        /// </summary>
        public string LayerName
        {
            get
            {
                return internal_shape.ShapeProperties.LayerName;
            }
            set
            {
                internal_shape.ShapeProperties.LayerName = value;
            }
        }

        public S3_ShapeProperties GetShapeProperties()
        {
           return  internal_shape.ShapeProperties;
        }


        public void SetShapeProperties(S3_ShapeProperties shapeProps)
        {
            internal_shape.ShapeProperties = shapeProps;
        }

        /// <summary>
        /// Returns the size stored at the start of the next block without parsing the block. The
        /// Int32 is peeked and the position restored. The block is then opened and closed at once,
        /// which S3_ShapeA's size pass relies on to step to the next entry.
        /// </summary>
        public async Task<int> ReadSize(System.IO.Stream reader)
        {
            long pos = reader.Position;   // remember position

            int size = await reader.ReadInt32();   // read size from block start
            reader.Seek(pos, System.IO.SeekOrigin.Begin);   // reset position

            ptr = await reader.StartBlockRead();
            reader.EndBlock();

            return size;
        }


        public async Task<S3_Shape> ReadShape(System.IO.Stream reader)
        {
            ptr = await reader.StartBlockRead();

            props.shapetype = (S3_ShapeType)await reader.ReadByteAsync();

            S3_Debug.Group("Shape");
            S3_Debug.Property("type", props.shapetype.ToString());

            // For a typed shape, WriteShape emits an extra Int32 (100) and a second copy of the
            // type byte. Both are read here and discarded.
            if (props.shapetype != S3_ShapeType.None)
            {
                await reader.EndPtr();
                await reader.ReadByteAsync();

            }


            // If this flag is false, internal_shape keeps its previous value, which is null on a
            // fresh instance.
            props.hasInternalShape = await reader.S3Bool();

            if (props.hasInternalShape)
            {
                internal_shape = await ReadInternalShape(reader);
            }


            // matrix
            var m = await new S3_Matrix3x3().Read(reader);
            props.matrix = m.AsSKMatrix();

            // bounding box
            props.bbox = await new S3_Parallelogram().Read(reader);
            // Consumes the Int32 that WriteShape always writes as 0 after the bounding box; the
            // value is not kept.
            await reader.ReadInt32();


            //-------------------------------------------------------------------
            // everything after this seem to be optional

            await readOptionalParams(reader);

            PrintInfo();

            S3_Debug.GroupEnd();


            reader.EndBlock();

            return this;

        }

        /// <summary>
        /// Each trailing field is guarded by CheckLimits with the byte count it needs, so a shorter
        /// block leaves the missing fields at the values props already had. The grab-handle flag is
        /// the cutoff: if not even one byte remains there, the method returns and every later field
        /// keeps its default.
        /// </summary>
        private async Task readOptionalParams(System.IO.Stream reader)
        {
            if (reader.CheckLimits(1))
            {
                props.import = await reader.GetS3Bool(false);
            }


            if (reader.CheckLimits(1))
            {
                props.bezExists = await reader.GetS3Bool(false);
            }


            // The Bezier path is read only when the flag just read says one exists and at least
            // four bytes remain.
            if (reader.CheckLimits(4))
            {
                if (props.bezExists)
                {
                    props.bezPath = await new S3_BezierPath().Read(reader, false);
                }
            }


            if (reader.CheckLimits(1))
            {
                props.visible = await reader.GetS3Bool(false);
            }

            if (reader.CheckLimits(8))
            {
                props.id = await reader.GetUInt64(0);
            }


            if (reader.CheckLimits(1))
            {
                if (await reader.GetS3Bool(false))
                {
                    props.grabhandle = await new S3_GrabRotateHandle().Read(reader);
                }
            }
            else
                return;


            // The guard asks for eight bytes because the name string is followed by an Int32
            // default number. A name containing a NUL character is replaced by an empty string.
            if (reader.CheckLimits(8))
            {

                props.display_name = await reader.GetS3String("");
                if (props.display_name.Contains("\0"))
                {
                    props.display_name = "";
                }

                props.display_name_default_number = await reader.GetInt32(0);

            }

            if (reader.CheckLimits(4))
            {
                props.uuid = await reader.GetS3String("");
            }

            if (reader.CheckLimits(4))
            {
                props.offsetter_token = await reader.GetS3String("");

            }

            if (reader.CheckLimits(8))
            {
                props.shape_flags = await reader.GetUInt64(0);
            }

            if (reader.CheckLimits(4))
            {
                // The stored value is an inclusive upper bound, so the loop runs ubound + 1 times.
                // A value of 1 yields store0 and store1, while -1 (written for empty storage)
                // yields no blocks. The loop also stops early once fewer than four bytes remain.
                props.additional_backward_compatibility_versions_ubound = await reader.GetInt32(0);

                for (int i = 0; i <= props.additional_backward_compatibility_versions_ubound && reader.CheckLimits(4); i++)
                {
                    // The rhinestone flag is ORed, so a single block longer than four bytes whose
                    // fifth byte is '+' marks the shape. Each block is kept as raw bytes in base64
                    // under store0, store1 and so on, so WriteShape can emit it unchanged.
                    var block = await reader.CopyBlock();

                    // detect advanced rhinestones by magic number
                    props.isAdvancedRhinestones = props.isAdvancedRhinestones || ((block.Length > 4) && block[4] == '+');


                    props.storage.Add("store" + i, Convert.ToBase64String(block));

                }
            }

            if (reader.CheckLimits(4))
            {
                props.selection_modifier = await reader.GetInt32(0);
            }

            if (reader.CheckLimits(4))
            {
                props.creation_string = await reader.GetS3String("");
            }
        }


        /// <summary>
        /// Logs every parsed field. The flags are shown in hexadecimal followed by the names
        /// FlagsToString finds, and bbox is skipped when it is null.
        /// </summary>
        private void PrintInfo()
        {
            S3_Debug.Property("matrix", S3_Debug.matrixToString(props.matrix));

            if (props.bbox != null)
            {
                S3_Debug.Property("bbox", props.bbox.AsString());
            }
            S3_Debug.Property("import", props.import.ToString());
            S3_Debug.Property("bezExists", props.bezExists.ToString());

            S3_Debug.Property("visible", props.visible.ToString());
            S3_Debug.Property("id", props.id.ToString());
            S3_Debug.Property("display_name", props.display_name);
            S3_Debug.Property("display_name_default_number", props.display_name_default_number.ToString());
            S3_Debug.Property("uuid", props.uuid);
            S3_Debug.Property("offsetter_token", props.offsetter_token);
            S3_Debug.Property("shape_flags", props.shape_flags.ToString("X") + " (" + FlagsToString() + ")");
            S3_Debug.Property("additional_backward_compatibility_versions_ubound", props.additional_backward_compatibility_versions_ubound.ToString());
            S3_Debug.Property("selection_modifier", props.selection_modifier.ToString());
            S3_Debug.Property("creation_string", props.creation_string);
        }


        /// <summary>
        /// True only when every bit of the given flag is set.
        /// </summary>
        private bool checkFlag(S3_ShapeFlags flagCheck)
        {
            return (ulong)(props.shape_flags & (ulong)flagCheck) == (ulong)flagCheck;
        }

        /// <summary>
        /// Produces each matching label followed by ", ", including after the last one, or an empty
        /// string when no flag bit is set.
        /// </summary>
        private string FlagsToString()
        {
            string flags = "";

            if (props.shape_flags == 0)
            {
                return flags;
            }

            if (checkFlag(S3_ShapeFlags.SHAPE_FLAG_NOTE)) { flags += "SHAPE_FLAG_NOTE, "; }
            if (checkFlag(S3_ShapeFlags.NOTIFICATION_ATTACHED_RELATIVES)) { flags += "SHAPE_FLAG_POPUP, "; }
            if (checkFlag(S3_ShapeFlags.SHAPE_FLAG_POPUP_MAIN_FOLD)) { flags += "SHAPE_FLAG_POPUP_MAIN_FOLD, "; }
            if (checkFlag(S3_ShapeFlags.SHAPE_FLAG_POPUP_SHAPE)) { flags += "SHAPE_FLAG_POPUP_SHAPE, "; }

            if (checkFlag(S3_ShapeFlags.NOTIFICATION_ALL_RELATIVES)) { flags += "SHAPE_FLAG_SHOW_ORIGIN_HANDLE, "; }

            return flags;
        }

        // returns the internal shape for the type specified.
        private async Task<S3_InternalShape> ReadInternalShape(System.IO.Stream reader)
        {
            // The block start is saved so that, once the type byte has picked the concrete class
            // through GetInstance, the stream can be rewound and that instance can read the whole
            // block, type byte included. For a type with no instance the block is just closed and
            // null is returned.
            long startpos = await reader.StartBlockRead();

            props.internaltype = (S3_InternalTypes)await reader.ReadByteAsync();

            S3_InternalShape internalshape = new S3_InternalShape();

            internalshape = internalshape.GetInstance(props.internaltype);


            S3_Debug.Property("Type", props.internaltype.ToString());

            if (internalshape != null)
            {
                reader.MoveTo(startpos);
                await internalshape.Read(reader);
            }

            reader.EndBlock();

            return internalshape;
        }



        /// <summary>
        /// Writes the fields in the order ReadShape reads them, but every optional field is always
        /// emitted, so a shape read from a short block is written back with defaults filled in.
        /// bbox must be non-null here.
        /// </summary>
        public async Task WriteShape(System.IO.Stream writer)
        {
            long startpos = await writer.StartBlockWrite();

            await writer.WriteByteAsync((byte)props.shapetype);

            if (props.shapetype != S3_ShapeType.None)
            {
                await writer.WriteInt(100);
                await writer.WriteByteAsync((byte)props.shapetype);
            }

            await writer.S3Bool(internal_shape != null);

            if (internal_shape != null)
            {
                await internal_shape.Write(writer);
            }


            var m = new S3_Matrix3x3(props.matrix);
            await m.Write(writer);


            await props.bbox.Write(writer);
            await writer.WriteInt(0);

            await writer.S3Bool(props.import);
            // The presence flag that ReadShape reads into bezExists is written from whether a path
            // object exists, not from props.bezExists. Internal-shape presence is likewise taken
            // from the object, not from hasInternalShape.
            await WritePath(writer);
            await writer.S3Bool(props.visible);
            await writer.WriteULong(props.id);
            await writer.S3Bool(props.grabhandle != null);

            if (props.grabhandle != null)
            {
                await props.grabhandle.Write(writer);
            }

            await writer.S3String(props.display_name);

            await writer.WriteInt(props.display_name_default_number);
            await writer.S3String(props.uuid);
            await writer.S3String(props.offsetter_token);
            await writer.WriteULong(props.shape_flags);
            // Writes the upper bound, not the count: two entries give 1 and empty storage gives
            // -1, matching the inclusive read loop. Entries follow the dictionary's enumeration
            // order. Each value must be valid base64, or Convert.FromBase64String throws a
            // FormatException.
            await writer.WriteInt(props.storage.Count - 1);

            if (props.storage.Count > 0)
            {
                foreach (var keyvalue in props.storage)
                {
                    // each storage entry is converted back from base64 before writing (for rhinestones)
                    byte[] by = Convert.FromBase64String(keyvalue.Value);
                    await writer.WriteBytesAsync(by);
                }

            }


            await writer.WriteInt(props.selection_modifier);
            await writer.S3String(props.creation_string);


            await writer.EndBlock(startpos);

        }

        /// <summary>
        /// Writes only the internal type byte, the internal shape's fast data and its PropsChanged
        /// flag, and FastReadShape reads them back in that order. internal_shape must be non-null.
        /// </summary>
        public async Task FastWriteShape(System.IO.Stream writer)
        {
            S3_Debug.Group("Fast write Internal_Shape");
            S3_Debug.Property("type", internal_shape.ToString());
            S3_Debug.GroupEnd();

            await writer.WriteByteAsync((byte)props.internaltype);
            await internal_shape.FastWriteInternalShape(writer);

            await writer.S3Bool(internal_shape.PropsChanged);
        }

        /// <summary>
        /// The internal shape is built from the type byte through GetInstance before it reads its
        /// fast data. The cache stream is only passed through to it.
        /// </summary>
        public async Task FastReadShape(System.IO.Stream fastfile, System.IO.Stream cachefile)
        {
            props.internaltype = (S3_InternalTypes)await fastfile.ReadByteAsync();
            internal_shape = new S3_InternalShape();
            internal_shape = internal_shape.GetInstance(props.internaltype);

            if (internal_shape != null)
            {
                await internal_shape.FastReadInternalShape(fastfile, cachefile);
            }

            internal_shape.PropsChanged = await fastfile.S3Bool();

        }



        public bool IsPlaceHolder
        {
            get
            {
                return (internal_shape == null) || (!internal_shape.canDraw);
            }
        }

        public bool IsNote
        {
            get
            {
                return checkFlag(S3_ShapeFlags.SHAPE_FLAG_NOTE);
            }
            set
            {
                // Sets or clears bit 0x100 and leaves the other bits alone: flags 0x3 become 0x103
                // when set to true, and 0x103 becomes 0x3 when set to false.
                props.shape_flags = value ? props.shape_flags | 256UL : props.shape_flags & ~256UL;
            }
        }

        /// <summary>
        /// Returns geometry in the shape's own coordinates, because the identity matrix is passed
        /// and props.matrix is not applied. A placeholder uses the stored Bezier path only when
        /// bezExists is set, and otherwise returns an empty path.
        /// </summary>
        public SKPath GetSKPath()
        {
            if (IsPlaceHolder)
            {
                if (props.bezExists)
                {
                    return props.bezPath.AsSKPath(SKMatrix.Identity);
                }
                else
                {
                    return new SKPath();
                }
            }

            return internal_shape.GetSKPath(SKMatrix.Identity);
        }

        /// <summary>
        /// The getter needs bezPath to be non-null. The setter leaves bezExists unchanged, so
        /// GetSKPath on a placeholder still goes by that flag.
        /// </summary>
        public SKPath BezPath
        {
            get
            {
                return props.bezPath.AsSKPath(SKMatrix.Identity);
            }
            set
            {
                props.bezPath = new S3_BezierPath();
                props.bezPath.FromSKPath(value);
            }
        }


        /// <summary>
        /// Writes the path with a false mode argument, the same mode readOptionalParams uses when
        /// reading; S3_ShapeBezierPath passes true instead.
        /// </summary>
        public async Task WritePath(System.IO.Stream writer)
        {
            await writer.S3Bool(props.bezPath != null);
            if (props.bezPath != null)
            {
                await props.bezPath.Write(writer, false);
            }
        }




    }
}
