/*
 * Defines a warp shape that appends one int after the warp data, and the base class for internal
 * shapes. The base class reads each shape's block either as raw bytes kept for writing back, or in
 * a path layout. In the path layout, an outer block holds a type byte, a nested properties block
 * and an optional bezier path. A shape made without reading has no raw bytes, so Write falls back
 * to the path layout under its own type. GetInstance maps each known type value to a fresh
 * subclass and marks it valid. CreateGroup and Create build group and line shapes from other
 * inputs. Subclasses override Read, Write and the fast read/write pair, and record their block
 * start in Read for the fast calls.
 */
using TalnoZo.File;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveBex.Studio3
{
    /// <summary>
    /// Adds test2 after whatever the warp base class reads and writes.
    /// </summary>
    public class S3_InternalShapeWarpGen : S3_InternalShapeWarp
    {
        int test2;

        bool changed;
        long ptr;

        public S3_InternalShapeWarpGen() { }

        public async override Task Read(Stream reader)
        {
            // The block start goes into both the inherited internalShapePtr and ptr; the fast read
            // and write calls use ptr.
            internalShapePtr = await reader.StartBlockRead();
            ptr = internalShapePtr;
            
            var type = await reader.ReadByteAsync();
            internalType = (S3_InternalTypes)type;

            // Warp data sits between the type byte and test2; Write emits the fixed byte 40 and
            // base.Write in this same order.
            await base.Read(reader);
            test2 = await reader.ReadInt32();

            reader.EndBlock();
        }

        public async override Task Write(Stream writer)
        {
            var startpos = await writer.StartBlockWrite();
            
            await writer.WriteByteAsync((byte)40);

            await base.Write(writer);

            await writer.WriteInt(test2);

            await writer.EndBlock(startpos);
        }


        public async override Task FastWriteInternalShape(Stream writer)  {
            // Same pattern as the other internal shapes: changed flag, block start, Write
            // callback, 'I' and this type's char code.
            await writer.FastWrite(changed, ptr, Write, 'I', (char)S3_InternalTypes.it_warpGen);
        }

        public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile)  {
            var read = await fastfile.FastRead(cachefile, ptr, Read);
        }

        void Print()
        {
            S3_Debug.Group("InternalShapeWarpGen");
            S3_Debug.GroupEnd();
        }
    }
    /// <summary>
    /// Base for all internal shapes. It holds properties, name, path attachment and bezier path,
    /// plus the pointers and raw bytes used to write a shape back.
    /// </summary>
    public class S3_InternalShape : S3_Shape
    {
        protected S3_Parallelogram bbox = new S3_Parallelogram();

        /// <summary>
        /// shape's name - aka 'id'
        /// </summary>
        protected string name = "";

        protected S3_ShapeProperties shape_properties = new S3_ShapeProperties();
        protected S3_PathAttach pathAttach = new S3_PathAttach();
        protected S3_ShapeBezierPath bezierpath = new S3_ShapeBezierPath();

        protected bool afm;
        protected long internalShapePtr;
        protected long shapePropsPtr;

        protected S3_InternalTypes internalType;
        protected bool valid;
        protected bool hasProps;
        protected S3_Vertex respawnPoint;
        protected UInt64 min_compatible_version;
        /// <summary>
        /// Raw bytes of the whole block as copied by Read. When set, Write emits them unchanged, so
        /// a shape whose fields are not parsed here still writes back the bytes it was read from.
        /// </summary>
        byte[] store;
        public S3_InternalShape()
        { }

        /// <summary>
        /// The copy never receives store, so writing it always goes through WritePathType, and its
        /// block pointers start at zero.
        /// </summary>
        public S3_InternalShape(S3_InternalShape internalShape)
        {
            shape_properties = new S3_ShapeProperties(internalShape.shape_properties);
            internalType = internalShape.internalType;
            bbox = new S3_Parallelogram(internalShape.bbox);
            name = internalShape.name;
            valid = internalShape.valid;
            hasProps = internalShape.hasProps;
            pathAttach = internalShape.pathAttach;
            // Each contour is rebuilt with a new point list, so adding or removing points on the
            // copy leaves the source's lists unchanged.
            bezierpath.contours = internalShape.bezierpath.contours.ConvertAll(c => new S3_BezierPath.Contour { closed = c.closed, points = new List<S3_BezierPoint>(c.points) });
            respawnPoint = internalShape.respawnPoint;
            min_compatible_version = internalShape.min_compatible_version;
        }

        /// <summary>
        /// internal shape with props or default props
        /// </summary>
        /// <param name="props"></param>
        public S3_InternalShape(S3_ShapeProperties props)
        {
            // A null argument yields default properties.
            shape_properties = props ?? new S3_ShapeProperties();
            valid = true;
            internalType = S3_InternalTypes.it_polygonGeneral;
            name = "";
            hasProps = false;
        }

        public S3_InternalShape(S3_InternalTypes internaltype)
        {
            internalType = internaltype;
            // valid is true only when GetInstance knows the type; the instance built for that
            // check is discarded.
            valid = GetInstance(internaltype) != null;
        }

        public virtual async Task Read(Stream reader)
        {
            // The block is copied whole rather than parsed, so Write can emit it again.
            store = await reader.CopyBlock();
        }

        public virtual async Task ReadProps(Stream reader)
        {
            // The properties live in their own block with their own type byte, whose start is kept
            // in shapePropsPtr.
            shapePropsPtr = await reader.StartBlockRead();
            var type = await reader.ReadByteAsync();
            internalType = (S3_InternalTypes)type;

            if (await reader.S3Bool())
            {
                shape_properties = await new S3_ShapeProperties().Read(reader);
            }

            // Each later field is read only when CheckLimits passes for the given count. When it
            // fails, the field keeps its current value.
            if (reader.CheckLimits(1))
            {
                name = await reader.GetS3String("");
            }

            if (reader.CheckLimits(4))
            {
                await pathAttach.Read(reader);
            }

            // The respawn flag counts as false when CheckLimits fails, which leaves respawnPoint
            // as it was.
            var r2 = reader.CheckLimits(1) == true ? await reader.S3Bool() : false;

            if (r2)
            {
                respawnPoint = await new S3_Vertex().Read(reader);
            }

            if (reader.CheckLimits(8))
            {
                min_compatible_version = await reader.GetUInt64(0);
            }

            reader.EndBlock();
        }

        public virtual async Task WriteProps(Stream writer, S3_ShapeType ptype)
        {
            // Every field is written unconditionally, in the order ReadProps reads them, so the
            // guarded reads find them all.
            var startpos = await writer.StartBlockWrite();
            writer.WriteByte((byte)internalType);

            await writer.S3Bool(shape_properties != null);
            if (shape_properties != null)
            {
                await shape_properties.Write(writer, ptype);
            }
            await writer.S3String(name);

            await pathAttach.Write(writer);

            // The presence flag matches the one ReadProps tests before reading a vertex.
            await writer.S3Bool(!(respawnPoint is null));
            if (!(respawnPoint is null))
            {
                await respawnPoint.Write(writer);
            }

            await writer.WriteULong(min_compatible_version);

            await writer.EndBlock(startpos);
        }

        public async Task ReadPathType(Stream reader)
        {
            // The outer block's type byte is read, and then ReadProps reads its own nested one.
            // Both go into internalType, the inner one last.
            internalShapePtr = await reader.StartBlockRead();
            var type = await reader.ReadByteAsync();
            internalType = (S3_InternalTypes)type;
            await ReadProps(reader);
            // A false flag keeps the current bezierpath.
            if (await reader.S3Bool())
            {
                bezierpath = await new S3_ShapeBezierPath().Read(reader);
            }
            reader.EndBlock();
        }

        public virtual async Task Write(Stream writer)
        {
            await WriteStore(writer, store);
        }

        /// <summary>
        /// Writes the block kept from the file; a shape made here (by export) has none, so it is
        /// written in the path layout under its own type.
        /// </summary>
        protected async Task WriteStore(Stream writer, byte[] store)
        {
            // A shape that was read writes its exact original bytes; a shape built in memory is
            // serialised in the path layout.
            if (store != null)
                await writer.WriteBytesAsync(store);
            else
                await WritePathType(writer, internalType);
        }

        public async Task WritePathType(Stream writer, S3_InternalTypes type)
        {
            var startpos = await writer.StartBlockWrite();

            // Mirrors ReadPathType: type byte, nested properties block, then a flag that is always
            // true followed by the path.
            await writer.WriteByteAsync((byte)type);
            await WriteProps(writer, S3_ShapeType.vector);
            await writer.S3Bool(true);
            await bezierpath.Write(writer);

            await writer.EndBlock(startpos);
        }

        /// <summary>
        /// convert to SKPath
        /// - in S3_InternalShapeGroup
        /// path from all children path
        /// else
        /// path from shape's path
        /// </summary>
        /// <param name="parentmatrix"></param>
        /// <returns></returns>
        public virtual SkiaSharp.SKPath GetSKPath(SkiaSharp.SKMatrix parentmatrix)
        {
            // The base version builds the path from this shape's own bezier path under the parent
            // matrix.
            return bezierpath.AsSKPath(parentmatrix);
        }
        public virtual void SetBezierPath(SkiaSharp.SKPath bezpath)
        {
            // A path with no points leaves the current bezier path in place.
            if (bezpath.PointCount > 0)
            {
                bezierpath.FromSKPath(bezpath);
            }
        }
        public virtual bool canDraw
        {
            get { return false; }
        }

        /// <summary>
        /// create an internalshapegroup out of input shapes
        /// </summary>
        /// <param name="shapeGroup"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public S3_InternalShape CreateGroup(S3_ShapeA shapeGroup, S3_InternalTypes type)
        {
            // it_text gets a text shape and any other type a plain group; the chosen type is still
            // stored as given.
            var group = type == S3_InternalTypes.it_text ? new S3_InternalShapeText() : new S3_InternalShapeGroup();
            // The shapes are added by reference into the new group's collection.
            foreach (var shape in shapeGroup.Shapes) { group.Group.Shapes.Add(shape); }
            group.name = "Group";
            group.internalType = type;
            return group;
        }

        public S3_InternalShape Create(string type)
        {
            // Uses the text before the first '-', so "line-3" gives "line" and a polyline. A
            // string without '-' makes Substring throw, and any other prefix returns null.
            var type2 = type.Substring(0, type.IndexOf('-'));
            if (type2 == "line") { return new S3_InternalShapePolyLine(); }
            return null;
        }

        public S3_InternalShape GetInstance(S3_InternalTypes type)
        {
            S3_InternalShape shape = null;

            // Unknown values fall to null, which the constructor taking a type uses to set valid.
            shape = type switch
            {
                S3_InternalTypes.it_polygonRect => new S3_InternalShapePolyRect(),
                S3_InternalTypes.it_polygonGeneral => new S3_InternalShapePolyGeneral(),
                S3_InternalTypes.it_polygonLine => new S3_InternalShapePolyLine(),
                S3_InternalTypes.it_polygonFreehand => new S3_InternalShapePolyFreehand(),
                S3_InternalTypes.it_group => new S3_InternalShapeGroup(),
                S3_InternalTypes.it_letter => new S3_InternalShapePolyLetter(),
                S3_InternalTypes.it_text => new S3_InternalShapeText(),
                S3_InternalTypes.it_autoRoundRect => new S3_InternalShapeAutoRoundRect(),
                S3_InternalTypes.it_autoPolygon => new S3_InternalShapeAutoPolygon(),
                S3_InternalTypes.it_autoRing => new S3_InternalShapeAutoRing(),
                S3_InternalTypes.it_autoArc => new S3_InternalShapeAutoArc(),
                S3_InternalTypes.it_autoGrow => new S3_InternalShapeAutoGrow(),
                S3_InternalTypes.it_autoShape => new S3_InternalShapeAuto(),
                S3_InternalTypes.it_autoBlank => new S3_InternalShapeAutoBlank(),
                S3_InternalTypes.it_autoDimension => new S3_InternalShapeAutoDimension(),
                S3_InternalTypes.it_polygonLinearFreehand => new S3_InternalShapePolyLinearFreehand(),
                S3_InternalTypes.it_dimension => new S3_InternalShapeDimension(),
                S3_InternalTypes.it_rhinestone => new S3_InternalShapeRhinestone(),
                S3_InternalTypes.it_template => new S3_InternalShapeTemplate(),
                S3_InternalTypes.it_panel => new S3_InternalShapePanel(),
                S3_InternalTypes.it_warp => new S3_InternalShapeWarp(),
                S3_InternalTypes.it_warpGen => new S3_InternalShapeWarpGen(),
                S3_InternalTypes.it_warpConical => new S3_InternalShapeWarpConical(),
                S3_InternalTypes.it_popup => new S3_InternalShapePopup(),
                S3_InternalTypes.it_advancedRhinestone => new S3_InternalShapeAdvancedRhinestone(),
                S3_InternalTypes.it_trace => new S3_InternalShapeTrace(),
                _ => null,
            };

            // Only a recognised shape is stamped with the requested type and marked valid.
            if (shape != null)
            {
                shape.internalType = type;
                shape.valid = true;
            }

            return shape;
        }

        /// <summary>
        /// The base versions do nothing; shapes that support fast saving override both.
        /// </summary>
        public virtual async Task FastWriteInternalShape(Stream writer)
        {

        }

        public virtual async Task FastReadInternalShape(Stream fastfile, Stream cachefile)
        {
        }

        public bool HasChanged { get; set; }
        public bool PropsChanged { get; set; }
        public bool MatrixChanged { get; set; }
        public S3_ShapeProperties ShapeProperties
        {
            get { return shape_properties; }
            set { shape_properties = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
