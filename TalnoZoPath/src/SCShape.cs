/*
 * Models a drawable, serialisable tree of shapes in which each node holds a path, a paint, a local
 * matrix and a packed word of bit flags, plus child shapes drawn through that matrix. Cached
 * bounds and paint sit behind stale flags: transforms and edits set the flags, and Draw and the
 * Bounds property clear them by recomputing. A container node acts as a layer or group, and its
 * selection, copy, grouping, z-order, alignment and transform methods act on its direct children.
 * Text shapes keep one letter child per character, and the text methods rebuild, insert and lay
 * out those letters before bounds are recomputed. Touch methods walk the tree, composing matrices
 * as they go, to hit-test shapes, path points and letter carets.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.Text.FontManager;
using TalnoZo.File;

namespace TalnoZo.Path;

public class SCShape
{
    // Flags
    //........................................
    private const ulong fSelected = 0x0000_0001;    // bit 0
    private const ulong fDeleted = 0x0000_0002;    // bit 1
    private const ulong fVisible = 0x0000_0004;    // bit 2
    private const ulong fPlaceHolder = 0x0000_0008;    // bit 3
    private const ulong fMarkForDeletion = 0x0000_0010;    // bit 4
    private const ulong fPathCutPath = 0x0000_0020;    // bit 5
    private const ulong fPathCutEdge = 0x0000_0040;    // bit 6
    /// <summary>
    /// Two-bit field read by PathCutType; with its shift of 5, cut type 1 sets only fPathCutPath
    /// (0x20) and cut type 2 only fPathCutEdge (0x40).
    /// </summary>
    private const ulong fPathCutType = 0x0000_0060;    // bits 5 and 6
    private const ulong fNote = 0x0000_0080;    // bit 7
    /// <summary>
    /// Multi-bit fields are read by masking and then shifting right by the field's lowest bit: 8
    /// for the internal shape id, 16 for the shape type and 20 for the tool.
    /// </summary>
    private const ulong fInternalShape = 0x0000_FF00;    // bits 8-15 - internal shape id
    private const ulong fShapeType = 0x000F_0000;    // shapeType bits 16-19
    private const ulong fTool = 0x00F0_0000;    // tool type used to generate this shape
    private const ulong fLocked = 0x0100_0000;    // bit 24
    private const ulong fNotScaleable = 0x0200_0000;    // bit 25 the inverse of this is scaleable so that the default of 0 is scalable
    private const ulong fIsAdvRhinestone = 0x0400_0000;    // bit 26 so that unset = false
    /// <summary>
    /// PayForLevel stores a four-bit level here at shift 26.
    /// </summary>
    private const ulong fPaidFeature = 0x3C00_0000;    // 4 bits, bits 26-29

    private const ulong fSmartCut = 0x4000_0000;    // bit 30 so that unset = false

    private const ulong fMask = 0xFFFF_FFFF_FFFF_FFFF;

    /// <summary>
    /// New shapes start visible with fPathCutEdge set, so a fresh word reads 0x44 and its
    /// PathCutType reads 0x40 &gt;&gt; 5 = 2. Write and Read store and load the whole word as one
    /// ulong.
    /// </summary>
    private ulong flags = SCShape.fVisible | fPathCutEdge;

    public Dictionary<string, string> AutoParams = new();
    /// <summary>
    /// The copy constructor builds a new list holding the same dictionary references, so a copied
    /// shape shares each effect dictionary with its source.
    /// </summary>
    public List<Dictionary<string, string>?> ShapeEffects = new();

    /// <summary>
    /// Children are drawn, hit-tested and serialised in list order, so index 0 is drawn first and
    /// lies under later children.
    /// </summary>
    private List<SCShape> children = new List<SCShape>();

    /// <summary>
    /// Starts true, so the first Bounds read computes the bounds. GetBounds clears it, and
    /// Transform, BoundsRefresh and the selection edits set it again.
    /// </summary>
    private bool boundsStale = true;
    /// <summary>
    /// Starts true, so the first Draw calls Refresh. Refresh clears it and transforms set it again.
    /// </summary>
    private bool paintStale = true;
    /// <summary>
    /// Set by LetterRefresh. GetPath then rebuilds a letter shape's outline once and clears the
    /// flag.
    /// </summary>
    private bool letterStale = false;

    private SCPath scpath = new SCPath();

    private SCPaint? paint = new SCPaint();

    private string name = "";
    private string layername = "";

    private SCShapeLetterStyle? letterStyle;

    private SCShapeTextStyle? textStyle;

    /// <summary>
    /// Holds either the centre and axis vectors from CalcParallelogram or the per-letter vectors
    /// that FormatText assigns.
    /// </summary>
    private SCParallelogram parallelogram = new();

    /// <summary>
    /// Cached bounds in the parent's coordinate space, because GetBounds2 maps them through this
    /// shape's own matrix.
    /// </summary>
    private SKRect bounds;

    /// <summary>
    /// Local-to-parent transform. Drawing and hit-testing compose it onto the incoming parent
    /// matrix with PreConcat, so a child's world matrix is parent · own.
    /// </summary>
    private SKMatrix matrix = SKMatrix.Identity;

    private SKPoint centre;


    /// <summary>
    /// Optional grid of points, serialised after the centre. The first array dimension is X and the
    /// second is Y.
    /// </summary>
    private SKPoint[,]? bezpatch;

    /// <summary>
    /// A default shape is an outline with an identity matrix, an empty path and a default paint.
    /// </summary>
    public SCShape()
    {
        InternalShapeType = (uint)SCInternalTypes.Outline;
    }

    /// <summary>
    /// SetPath writes the colours into the paint created by the field initialiser before the
    /// internal type is set to Outline.
    /// </summary>
    public SCShape(SCPath path, SKColor fillCol, SKColor strokeCol, float strokeWidth = 0.0f)
    {
        SetPath(path, fillCol, strokeCol, strokeWidth);
        InternalShapeType = (uint)SCInternalTypes.Outline;
    }

    /// <summary>
    /// The path is stored by reference, while SetPaint builds a new SCPaint from the one passed in.
    /// </summary>
    public SCShape(SCPath path, SCPaint paint)
    {
        scpath = path;

        bounds = GetBounds;
        SetPaint(paint);
        InternalShapeType = (uint)SCInternalTypes.Outline;
    }

    /// <summary>
    /// Copies the path, paint, parallelogram and letter style through their copy constructors and
    /// copies every child recursively. The bezier patch array is assigned as is, so both shapes
    /// share one array. The stale flags are not copied and keep their initial values, so the copy's
    /// first Bounds read and Draw recompute.
    /// </summary>
    public SCShape(SCShape shape)
    {
        Name = shape.Name;
        scpath = new SCPath(shape.scpath);
        matrix = shape.matrix;
        bounds = shape.bounds;
        // Copying the whole flag word carries over selection, deletion, visibility, types, tool
        // and pay level in one step.
        flags = shape.flags;

        paint = new SCPaint(shape.paint);
        centre = shape.centre;
        bezpatch = shape.bezpatch;

        LayerID = shape.LayerID;
        ParentLayerID = shape.ParentLayerID;
        layername = shape.layername;
        s3flags = shape.s3flags;
        AutoParams = new Dictionary<string, string>(shape.AutoParams);
        ShapeEffects = new List<Dictionary<string, string>?>(shape.ShapeEffects);
        textStyle = shape.textStyle;
        PlaceHolderMatrix = shape.PlaceHolderMatrix;
        parallelogram = new SCParallelogram(shape.parallelogram);

        // Necessary to keep the icon correct and avoid data loss.
        InternalShapeType = shape.InternalShapeType;
        if (shape.letterStyle is not null)
        {
            letterStyle = new SCShapeLetterStyle(shape.letterStyle);
        }

        // A fresh list means adding or removing children on the copy never changes the source's
        // list.
        this.children = new List<SCShape>();
        foreach (SCShape child in shape.children)
        {
            children.Add(new SCShape(child));
        }
    }


    /// <summary>
    /// Four-bit field at bits 16-19. The setter shifts the value in without masking it, so only
    /// values 0-15 stay inside the field.
    /// </summary>
    public SCShapeType ShapeType
    {
        get => (SCShapeType)((this.flags & SCShape.fShapeType) >> 16);
        set => this.flags = (this.flags & ~SCShape.fShapeType) | (ulong)value << 16;
    }

    public bool IsVectorShape => ShapeType == SCShapeType.Vector;

    /// <summary>
    /// Reading needs both the shape type and the internal type to be Text. Setting false returns
    /// both to Vector and Outline.
    /// </summary>
    public bool IsTextShape
    {
        get => ShapeType == SCShapeType.Text && InternalShapeType == (uint)SCInternalTypes.Text;
        set
        {
            ShapeType = value ? SCShapeType.Text : SCShapeType.Vector;
            if (value)
            {
                InternalShapeType = (uint)SCInternalTypes.Text;
            }
            else
            {
                InternalShapeType = (uint)SCInternalTypes.Outline;
            }
        }
    }

    /// <summary>
    /// A letter also needs a letter style to read as one, so a Letter-typed shape whose style is
    /// null reports false.
    /// </summary>
    public bool IsLetterShape
    {
        get => ShapeType == SCShapeType.Letter && letterStyle is not null && InternalShapeType == (uint)SCInternalTypes.Letter;
        set
        {
            ShapeType = value ? SCShapeType.Letter : SCShapeType.Vector;
            if (value)
            {
                InternalShapeType = (uint)SCInternalTypes.Letter;
            }
            else
            {
                InternalShapeType = (uint)SCInternalTypes.Outline;
            }
        }
    }

    /// <summary>
    /// Four-bit tool id at bits 20-23, shifted in without masking, so the value must be 0-15.
    /// </summary>
    public uint ToolId
    {
        get => (uint)((this.flags & SCShape.fTool) >> 20);
        set => this.flags = (this.flags & ~SCShape.fTool) | ((ulong)value << 20);
    }

    /// <summary>
    /// Eight-bit id at bits 8-15, shifted in unmasked, so it must be below 256 to leave the
    /// shape-type bits untouched.
    /// </summary>
    public uint InternalShapeType
    {
        get => (uint)((this.flags & SCShape.fInternalShape) >> 8);
        set => this.flags = (this.flags & ~SCShape.fInternalShape) | ((ulong)value << 8);
    }

    /// <summary>
    /// Each boolean flag property reads true only when its bit is set. Its setter clears the bit,
    /// then ORs it back in when the value is true.
    /// </summary>
    public bool Selected
    {
        get => (this.flags & SCShape.fSelected) == SCShape.fSelected;
        set => this.flags = (this.flags & ~SCShape.fSelected) | (value ? SCShape.fSelected : 0);
    }

    public bool IsLocked
    {
        get => (this.flags & SCShape.fLocked) == SCShape.fLocked;
        set => this.flags = (this.flags & ~SCShape.fLocked) | (value ? SCShape.fLocked : 0);
    }

    /// <summary>
    /// Stored inverted, so an unset bit, which is the default, means the shape can be scaled.
    /// </summary>
    public bool IsScaleLocked
    {
        get => (this.flags & SCShape.fNotScaleable) == SCShape.fNotScaleable;
        set => this.flags = (this.flags & ~SCShape.fNotScaleable) | (value ? SCShape.fNotScaleable : 0);
    }

    /// <summary>
    /// Reads bits 26-29 as 0-15. The setter keeps only the low four bits, so 17 is stored as 1.
    /// </summary>
    public int PayForLevel
    {
        get => (int)((this.flags & SCShape.fPaidFeature) >> 26);
        set => this.flags = ((this.flags & ~SCShape.fPaidFeature) | ((ulong)((uint)value & 0xF) << 26));
    }

    public bool IsAdvRhinestone
    {
        get => (this.flags & SCShape.fIsAdvRhinestone) == SCShape.fIsAdvRhinestone;
        set => this.flags = (this.flags & ~SCShape.fIsAdvRhinestone) | (value ? SCShape.fIsAdvRhinestone : 0);
    }

    /// <summary>
    /// Deletion is soft: deleted children stay in the list, and Draw and the helpers that test
    /// NotDeletedAndVisible skip them.
    /// </summary>
    public bool Deleted
    {
        get => (this.flags & SCShape.fDeleted) == SCShape.fDeleted;
        set => this.flags = (this.flags & ~SCShape.fDeleted) | (value ? SCShape.fDeleted : 0);
    }

    public bool Visible
    {
        get => (this.flags & SCShape.fVisible) == SCShape.fVisible;
        set => this.flags = (this.flags & ~SCShape.fVisible) | (value ? SCShape.fVisible : 0);
    }

    public bool PlaceHolder
    {
        get => (this.flags & SCShape.fPlaceHolder) == SCShape.fPlaceHolder;
        set => this.flags = (this.flags & ~SCShape.fPlaceHolder) | (value ? SCShape.fPlaceHolder : 0);
    }

    public bool Note
    {
        get => (this.flags & SCShape.fNote) == fNote;
        set => this.flags = (this.flags & ~SCShape.fNote) | (value ? SCShape.fNote : 0);
    }

    public bool IsSmartCut
    {
        get => (this.flags & SCShape.fSmartCut) == SCShape.fSmartCut;
        set => this.flags = (this.flags & ~SCShape.fSmartCut) | (value ? SCShape.fSmartCut : 0);
    }

    /// <summary>
    /// The shifted value is masked to bits 5-6, so value 3 sets both cut bits and higher bits of
    /// larger values are dropped.
    /// </summary>
    public SCPathCutType PathCutType
    {
        get => (SCPathCutType)((this.flags & SCShape.fPathCutType) >> 5);
        set => this.flags = (this.flags & ~SCShape.fPathCutType) | (((ulong)value << 5) & SCShape.fPathCutType);
    }

    public bool MarkForDeletion
    {
        get => (this.flags & SCShape.fMarkForDeletion) == SCShape.fMarkForDeletion;
        set => this.flags = (this.flags & ~SCShape.fMarkForDeletion) | (value ? SCShape.fMarkForDeletion : 0);
    }

    public bool NotDeletedAndVisible => !Deleted && Visible;

    /// <summary>
    /// True when there is no paint or the paint's clip path string is empty. Group and Ungroup only
    /// treat a shape as a group to open when this holds.
    /// </summary>
    public bool HasNoClipPath => (paint == null) || (paint.clipPath == "");

    public bool HasClipPath => !HasNoClipPath;

    /// <summary>
    /// Counts the points of the underlying SKPath, so a path object with no points counts as no
    /// path.
    /// </summary>
    public bool HasPath => (this.Path != null && this.Path.Path.PointCount > 0);

    /// <summary>
    /// Replacing the list recomputes the bounds at once from the new children.
    /// </summary>
    public List<SCShape> Children
    {
        get => children;
        set
        {
            children = value;
            Bounds = GetBounds;
        }
    }

    public SCShapeLetterStyle? LetterStyle
    {
        get => letterStyle;
        set => letterStyle = value;
    }


    public SCShapeTextStyle? TextStyle
    {
        get => textStyle;
        set => textStyle = value;
    }

    /// <summary>
    /// Represents the place holder matrix for the initial size for text
    /// </summary>
    public SKMatrix PlaceHolderMatrix { get; set; }


    /// <summary>
    /// The setter unions the new path's untransformed bounds into the existing cached bounds
    /// instead of replacing them, and it leaves boundsStale unchanged.
    /// </summary>
    public SCPath Path
    {
        get => scpath;
        set
        {
            scpath = value;
            bounds = UpdateBounds(bounds, scpath.Bounds);
        }
    }

    public int s3flags { get; set; }

    public SCPaint Paint
    {
        get => paint;
        set => paint = value;
    }

    public SKPoint Centre
    {
        get => centre;
        set => centre = value;
    }

    public SKPoint[,]? BezPatch
    {
        get => bezpatch;
        set => bezpatch = value;
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public string LayerName
    {
        get => layername;
        set => layername = value;
    }

    /// <summary>
    /// Sets the ID for this shape. This is not used anywhere in the editor but is saved in the file so other applications may make use of it for their own data using this ID.
    /// </summary>
    public int LayerID { get; set; }

    /// <summary>
    /// Sets the ID for the parent of this shape. This is not used anywhere in the editor but is saved in the file so other applications may
    /// make use of it for their own data using this ID along with LayerID.
    /// </summary>
    public int ParentLayerID { get; set; }

    /// <summary>
    /// Reading recomputes through GetBounds while boundsStale is set. Assigning only overwrites the
    /// cached rectangle and leaves boundsStale as it is.
    /// </summary>
    public SKRect Bounds
    {
        get => boundsStale ? GetBounds : bounds;
        set => bounds = value;
    }

    public SCParallelogram Parallelogram
    {
        get => parallelogram;
        set => parallelogram = value;
    }

    public SKMatrix Matrix
    {
        get => matrix;
        set => matrix = value;
    }

    /// <summary>
    /// Returns null for an index outside the children list instead of throwing.
    /// </summary>
    public SCShape? GetChild(int index)
    {
        if (index < 0 || index >= Children.Count)
        {
            return null;
        }

        return Children[index];
    }

    /// <summary>
    /// A letter shape marked stale by LetterRefresh rebuilds its outline here through
    /// SCShapeCreate.CreateLetterShape before the path is returned, so letter paths read through
    /// the Path property can be out of date.
    /// </summary>
    public SCPath? GetPath()
    {
        if (IsLetterShape && letterStale)
        {
            SCShapeCreate.CreateLetterShape(this);
            letterStale = false;
        }

        return scpath;
    }

    /// <summary>
    /// Recomputes the bounds from the new path, then writes the colours into the existing paint,
    /// which must not be null.
    /// </summary>
    public void SetPath(SCPath path, SKColor fillCol, SKColor strokeCol, float strokeWidth = 0.0f)
    {
        scpath = path;
        bounds = GetBounds; // Update bounds.
        paint.FillColor = fillCol;
        paint.StrokeColor = strokeCol;
        paint.StrokeWidth = strokeWidth;
    }

    public void SetPaint(SCPaint paint)
    {
        this.paint = new SCPaint(paint);
    }

    /// <summary>
    /// Each child edit recomputes the whole tree's bounds through GetBounds, which also clears
    /// boundsStale.
    /// </summary>
    public void AddChild(SCShape shape)
    {
        children.Add(shape);
        Bounds = GetBounds;
    }

    public void InsertChild(SCShape shape, int index)
    {
        children.Insert(index, shape);
        Bounds = GetBounds;
    }

    /// <summary>
    /// Adds every shape first and recomputes the bounds only once, at the end.
    /// </summary>
    public void AddChildren(List<SCShape> shapes)
    {
        foreach (SCShape shape in shapes)
        {
            Children.Add(shape);
        }

        Bounds = GetBounds;
    }

    /// <summary>
    /// An index out of range is ignored and the bounds stay as they are.
    /// </summary>
    public void DeleteChild(int index)
    {
        if (index >= 0 && index < Children.Count)
        {
            Children.RemoveAt(index);
            Bounds = GetBounds;
        }
    }

    // Updates the path points.
    public void Update()
    {
        // Only this shape's path and its direct children's paths are updated; grandchildren are
        // not visited.
        scpath.Update();

        // Update each child path.
        foreach (var child in Children)
        {
            child.scpath.Update();
        }
    }

    /// <summary>
    /// This should always get called whenever the shape path is changed
    /// </summary>
    public void BoundsRefresh()
    {
        // Marks the bounds stale so that the next Bounds read, Draw or selection query recomputes
        // them.
        boundsStale = true;
    }

    /// <summary>
    /// This should always get called whenever a letters style is changed
    /// </summary>
    public void LetterRefresh()
    {
        // Spreads through the whole subtree, so every letter below rebuilds its outline on its
        // next GetPath call.
        letterStale = true;
        foreach (var child in Children)
        {
            child.LetterRefresh();
        }
    }

    // Refreshes all the stale cached parameters.
    // Only useful after reading a S2 or S3 file. Otherwise it is not necessary.
    public void Refresh()
    {
        // The paint refresh recurses through every descendant, and each one clears its own
        // paintStale flag.
        paint.Refresh();

        // Refresh each child.
        foreach (var child in Children)
        {
            child.Refresh();
        }

        paintStale = false;
    }

    /// <summary>
    /// Serialises inside a block opened here and closed by EndBlock. The order is flags, bounds,
    /// paint, path, child count, each child recursively, matrix, centre and then the bezier patch.
    /// Read must consume the same order.
    /// </summary>
    public async Task Write(Stream writer)
    {
        var startpos = await writer.StartBlockWrite();
        await writer.WriteULong(flags);
        await bounds.Write(writer);
        await paint.Write(writer);
        await scpath.Write(writer);

        await writer.WriteInt(children.Count);
        foreach (var child in children)
        {
            await child.Write(writer);
        }

        await matrix.Write(writer);
        await centre.Write(writer);
        // A patch is written as one byte per dimension, then its points with Y in the outer loop.
        // With no patch a single zero byte is written, which Read treats as absent. Each dimension
        // is cast to a byte, so it must be at most 255.
        if (bezpatch?.GetLength(0) > 0)
        {
            var bezX = (byte)bezpatch.GetLength(0);
            var bezY = (byte)bezpatch.GetLength(1);
            await writer.WriteByteAsync(bezX);
            await writer.WriteByteAsync(bezY);
            for (var y = 0; y < bezY; y++)
            {
                for (var x = 0; x < bezX; x++)
                {
                    await bezpatch[x, y].Write(writer);
                }
            }
        }
        else
            await writer.WriteByteAsync(0);

        await writer.EndBlock(startpos);
    }

    /// <summary>
    /// Restores only the fields that Write stores: the name, layer IDs and text and letter styles
    /// keep their current values. Children are appended to the list this shape already holds.
    /// </summary>
    public async Task Read(Stream reader)
    {
        await reader.StartBlockRead();
        flags = await reader.ReadUInt64();
        bounds = await bounds.Read(reader);
        await paint.Read(reader);
        await scpath.Read(reader);

        // Write only ever stores a non-negative count, so a negative one stops reading with
        // InvalidDataException.
        var numChild = await reader.ReadInt32();
        if (numChild < 0)
        {
            throw new InvalidDataException("Invalid child count in shape data.");
        }

        for (int i = 0; i < numChild; i++)
        {
            // Each child is added to the list first and then reads its own nested block.
            var child = new SCShape();
            children.Add(child);
            await child.Read(reader);
        }

        matrix = await matrix.Read(reader);
        centre = await centre.Read(reader);
        // A zero X dimension means no patch was written, and then no Y byte follows. In that case
        // the bezpatch field keeps its previous value.
        var bezX = await reader.ReadByteAsync();
        if (bezX > 0)
        {
            var bezY = await reader.ReadByteAsync();
            bezpatch = new SKPoint[bezX, bezY];
            for (var y = 0; y < bezY; y++)
            {
                for (var x = 0; x < bezX; x++)
                {
                    bezpatch[x, y] = await bezpatch[x, y].Read(reader);
                }
            }
        }

        reader.EndBlock();
    }

    // Gets the bounds of this shape including all of its children.
    public SKRect GetBounds
    {
        get
        {
            // boundsStale is cleared before recomputing. GetBounds2 assigns the cached field as it
            // goes, so the field and the returned value match.
            boundsStale = false;
            bounds = GetBounds2();
            return bounds;
        }
    }

    // Called in GetBounds to prevent the boundsStale = false from being accidentally overrwitten.
    private SKRect GetBounds2()
    {
        // A group's bounds are the union of its children's bounds, each already mapped into this
        // shape's space by the child's own matrix. UpdateBounds skips empty child rectangles.
        if (children.Count > 0)
        {
            // Update all the bounds.
            bounds = new SKRect();

            foreach (var child in children)
            {
                bounds = UpdateBounds(bounds, child.GetBounds2());
            }

            // Set the parallelogram.
            parallelogram = CalcParallelogram(bounds, matrix);

            // The parallelogram comes from the union before it is mapped. MapRect then turns a
            // rotated box into its axis-aligned envelope.
            bounds = matrix.MapRect(bounds);
        }
        else if (this.HasPath || ShapeType == SCShapeType.Letter)
        {
            // Letters with a style keep the parallelogram FormatText gave them; other leaves
            // rebuild it from their raw path bounds.
            if (ShapeType != SCShapeType.Letter || letterStyle is null)
            {
                // Set the parallelogram.
                parallelogram = CalcParallelogram(scpath.Path.Bounds, matrix);
            }

            // Update the bounds and leave the parallelogram for vectors alone.
            SKPath p = new SKPath(this.Path.Path);
            // Transforming a copy of the path and taking its bounds gives tighter bounds under
            // rotation than mapping the path's rectangle would.
            p.Transform(matrix);
            bounds = p.Bounds;
        }

        // A shape with no children, no path points and a type other than Letter returns its
        // previous cached bounds unchanged.
        return bounds;
    }

    // Calculates the parallelogram for the given rect and matrix.
    public SCParallelogram CalcParallelogram(SKRect bounds, SKMatrix matrix)
    {
        // The centre is the mapped midpoint. The two vectors are differences of mapped points, so
        // translation cancels and each is half the box's width or height after scaling, rotation
        // and skew. Example: box (0,0,10,4) under a scale of 2 gives centre (10,4), wVec (10,0)
        // and hVec (0,4).
        var centre = matrix.MapPoint(new SKPoint(bounds.MidX, bounds.MidY));

        var wVec = matrix.MapPoint(new SKPoint(bounds.MidX, 0)) - matrix.MapPoint(new SKPoint(bounds.Left, 0));
        var hVec = matrix.MapPoint(new SKPoint(0, bounds.MidY)) - matrix.MapPoint(new SKPoint(0, bounds.Top));
        return new SCParallelogram(centre, wVec, hVec);
    }

    /// <summary>
    /// Empty rectangles never contribute. An empty other leaves bounds as it is, and an empty
    /// bounds is replaced rather than unioned, so starting from new SKRect() does not pull the
    /// union toward the origin.
    /// </summary>
    private SKRect UpdateBounds(SKRect bounds, SKRect other)
    {
        if (!other.IsEmpty)
        {
            if (bounds.IsEmpty)
            {
                bounds = other;
            }
            else
            {
                bounds.Union(other);
            }
        }

        return bounds;
    }

    /// <summary>
    /// Grows each side by amount, so a 10x10 box expanded by 5 becomes 20x20 around the same
    /// centre.
    /// </summary>
    private SKRect ExpandBounds(SKRect bounds, float amount)
    {
        return new SKRect(bounds.Left - amount, bounds.Top - amount, bounds.Right + amount,
            bounds.Bottom + amount);
    }

    /// <summary>
    /// Follows touchGroups down to maxlevel and returns an axis-aligned rectangle path around the
    /// target. A target without path points uses its cached bounds field; any other target uses the
    /// Bounds property, which recomputes when stale.
    /// </summary>
    public SKPath? GetChildBounds(int[] touchGroups, int maxlevel, int level = 0)
    {
        SKMatrix result = SKMatrix.Identity;
        var shape = GetChildSub(SKMatrix.Identity, ref result, touchGroups, maxlevel, level);
        if (shape.Path is null || shape.Path.Count == 0)
        {
            return SCPathCreate.Rect(shape.bounds, SKMatrix.Identity);
        }

        return SCPathCreate.Rect(shape.Bounds, SKMatrix.Identity);
    }

    /// <summary>
    /// Maps the cached bounds field through parentMatrix without refreshing it first.
    /// </summary>
    public SKPath? GetBoundsShape(SKMatrix parentMatrix)
    {
        SKMatrix tMat = parentMatrix;
        return SCPathCreate.Rect(bounds, tMat);
    }

    /// <summary>
    /// Unions the Bounds of the visible children and maps the result through parent · own matrix;
    /// this shape's own path is not included.
    /// </summary>
    public SKPath? GetRotatedBounds(SKMatrix parentMatrix)
    {
        SKMatrix tMat = parentMatrix.PreConcat(matrix);
        SKRect bounds = new SKRect();

        foreach (var child in children)
        {
            if (child.NotDeletedAndVisible)
            {
                bounds = UpdateBounds(bounds, child.Bounds);
            }
        }

        return SCPathCreate.Rect(bounds, tMat);
    }

    /// <summary>
    /// A target without path points uses its parallelogram: with the identity matrix for Text and
    /// WarpGen shapes, otherwise with its own matrix. A target with points uses its own matrix when
    /// it is a placeholder, else the matrix accumulated by GetChildSub.
    /// </summary>
    public SKPath? GetVecBounds(int[] touchGroups, int maxlevel, int level = 0)
    {
        SKMatrix result = SKMatrix.Identity;
        var shape = GetChildSub(SKMatrix.Identity, ref result, touchGroups, maxlevel, level);
        if (shape.Path is null || shape.Path.Count == 0)
        {
            var sct = (SCInternalTypes)shape.InternalShapeType;
            var para = shape.Parallelogram;
            switch (sct)
            {
                case SCInternalTypes.Text:
                case SCInternalTypes.WarpGen:
                    return SCPathCreate.VecBounds(para, SKMatrix.Identity);
            }

            return SCPathCreate.VecBounds(para,
                shape.matrix);
        }

        return SCPathCreate.VecBounds(shape.Parallelogram,
            shape.PlaceHolder
                ? shape.matrix
                : result);
    }

    /// <summary>
    /// Returns the bounds of all the selected shapes for the selection box.
    /// </summary>
    /// <returns></returns>
    public SKRect GetRectFromSelections(bool selectAll = false)
    {
        // Refreshing runs GetBounds2 down the tree, which also rewrites each child's cached bounds
        // field read below. When nothing is stale, the children's cached fields are used as they
        // are.
        if (boundsStale)
        {
            Bounds = GetBounds;
        }

        var bounds = new SKRect();

        foreach (var child in children)
        {
            // With selectAll every child counts, including deleted and hidden ones. Otherwise only
            // selected, visible, non-deleted children count. With no qualifying child the result
            // is an empty rectangle.
            if (selectAll || (child.Selected && child.NotDeletedAndVisible))
            {
                if (!bounds.IsEmpty)
                {
                    bounds.Union(child.bounds);
                }
                else
                {
                    bounds = child.bounds;
                }
            }
        }

        return bounds;
    }

    /// <summary>
    /// Sets all selections to the deleted state.
    /// </summary>
    public void DeleteSelections()
    {
        foreach (var child in children)
        {
            // Only top-level children are affected, and each is deselected as it is deleted, so it
            // no longer adds to SelectionCount.
            if (child.Selected && !child.Deleted)
            {
                child.Selected = false;
                child.Deleted = true;
            }
        }
    }

    public void CopySelections(SKMatrix tmatrix)
    {
        var count = children.Count; // Don't duplicate when copying.

        // Copies are appended past the captured count, so the loop never visits them. Each copy is
        // moved by tmatrix and selected, while its source is deselected.
        for (var i = 0; i < count; ++i)
        {
            var child = children[i];
            if (child.Selected && !child.Deleted)
            {
                child.Selected = false; // Existing copies are not selected

                SCShape copy = new SCShape(child);
                copy.Transform(tmatrix);
                copy.Selected = true;

                children.Add(copy);
            }
        }

        // Only this container is marked stale here; each copy's own flags were already set by
        // Transform.
        boundsStale = true;
    }

    // Sets all selection to be true or false based on the parameter given.
    public void SetSelections(bool selectAll)
    {
        // NOTE: only selects top level shapes.
        foreach (var child in children)
        {
            // Deleted and hidden children are switched as well.
            child.Selected = selectAll;
        }
    }

    // Returns the number of selections.
    public int SelectionCount()
    {
        // NOTE: only counts top level shapes.
        var count = 0;
        foreach (var child in children)
        {
            // Deleted children that are still selected are counted too.
            if (child.Selected)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Calculates the selections based on the bounding box of the children.
    /// </summary>
    /// <param name="rect"></param>
    /// <returns></returns>
    public int SelectWithRect(SKRect rect, bool touchSelect = true)
    {
        if (boundsStale)
        {
            Bounds = GetBounds;
        }

        // All top-level selections are cleared first, so the result replaces the current selection
        // instead of adding to it. With touchSelect a child is picked when its bounds overlap the
        // rectangle; otherwise only when the rectangle contains them entirely.
        SetSelections(false);
        var count = 0;
        foreach (var child in children)
        {
            if (child.NotDeletedAndVisible)
            {
                if ((touchSelect && rect.IntersectsWith(child.Bounds)) ||
                    (!touchSelect && rect.Contains(child.Bounds)))
                {
                    child.Selected = true;
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Selects points with the rect.
    /// </summary>
    /// <param name="rect"></param>
    public void SelectPointsWithRect(SKRect rect, SKMatrix parentMatrix)
    {
        // NOTE: The points are selected relative to the path shape's parent.
        SKMatrix tMat = parentMatrix.PreConcat(matrix);

        // Each child receives the rectangle already mapped through this level's matrix, together
        // with tMat as its parent matrix, and maps it again with its own composed matrix.
        foreach (var child in children)
        {
            if (child.NotDeletedAndVisible)
            {
                child.SelectPointsWithRect(tMat.MapRect(rect), tMat);
            }
        }

        // This shape's own path points are tested last, against the same mapped rectangle.
        if (HasPath)
        {
            this.Path.SelectionRect(tMat.MapRect(rect));
        }
    }

    /// <summary>
    /// Erases all the control points on this shape and its children.
    /// </summary>
    public void ClearTouchControls()
    {
        // Only this shape and its direct children are cleared; deeper descendants keep their touch
        // controls.
        scpath.clearTouchControls();

        foreach (var child in Children)
        {
            child.scpath.clearTouchControls();
        }
    }

    /// <summary>
    /// Erases all the selected points on this shape and its children.
    /// </summary>
    public void ClearPointSelection()
    {
        // As with the touch controls, grandchildren keep their point selections.
        scpath.clearSelections();

        foreach (var child in Children)
        {
            child.scpath.clearSelections();
        }
    }

    /// <summary>
    /// True when Ungroup would do nothing. It tests Ungroup's own condition: a selected,
    /// non-deleted child that has children and no clip path.
    /// </summary>
    public bool NoUngroups()
    {
        foreach (var child in children)
        {
            if (child.Selected && !child.Deleted && child.children.Count > 0 && child.HasNoClipPath)
            {
                return false;
            }
        }

        return true;
    }

    public void Ungroup()
    {
        var count = children.Count; // Don't duplicate when copying.

        // The captured count keeps the loop off the copies that AddChild appends.
        for (var i = 0; i < count; ++i)
        {
            var child = children[i];
            if (child.Selected && !child.Deleted && child.children.Count > 0 && child.HasNoClipPath)
            {
                foreach (var c in child.children)
                {
                    // Each grandchild is copied, selected and given group · own matrix, so it
                    // keeps its place in this container after leaving the group. AddChild
                    // recomputes the bounds for every copy.
                    var copy = new SCShape(c);
                    copy.Selected = true;
                    copy.Matrix = SKMatrix.Concat(child.Matrix, c.Matrix);
                    AddChild(copy);
                }

                // The group itself is only soft-deleted, so it stays in the list before its
                // released children.
                child.Selected = false;
                child.Deleted = true;
            }
        }
    }

    /// <summary>
    /// The new group has an identity matrix, so the copied children keep their matrices unchanged.
    /// It is appended last and is therefore drawn on top. With nothing selected an empty group is
    /// still appended.
    /// </summary>
    public void Group()
    {
        var newgroup = new SCShape();
        newgroup.InternalShapeType = (uint)SCInternalTypes.Group;
        foreach (var child in children)
        {
            if (child.Selected && child.NotDeletedAndVisible)
            {
                child.Selected = false;
                // A copy goes into the group while the original is soft-deleted in place, so the
                // other children keep their indices during the loop.
                newgroup.AddChild(new SCShape(child));
                child.Deleted = true;
            }
        }

        newgroup.Selected = true;
        AddChild(newgroup);
        Update();
    }

    /// <summary>
    /// Moves the selected children next to the first child whose LayerID and ParentLayerID both
    /// match, re-tagging and deselecting them. Without such a child they are appended with
    /// ParentLayerID -1.
    /// </summary>
    public void InsertShapesIntoLayer(int parentLayerID, int layerID)
    {
        if (children.Count == 0)
        {
            return;
        }

        List<SCShape> tempShapes = new List<SCShape>();

        foreach (SCShape child in Children)
        {
            if (child.Selected == true)
            {
                tempShapes.Add(child);
            }
        }
        // Selected children are removed first, so the search below only sees the remaining ones.
        children.RemoveAll(tempShapes.Contains);

        int tempInsertIndex = 0;
        while (tempInsertIndex < children.Count && (children[tempInsertIndex].LayerID != layerID || children[tempInsertIndex].ParentLayerID != parentLayerID))
        {
            tempInsertIndex++;
        }

        if (tempInsertIndex < children.Count && children[tempInsertIndex].LayerID == layerID && children[tempInsertIndex].ParentLayerID == parentLayerID)
        {
            // A matching child whose path has no points is removed before the insert, so the moved
            // shapes take its place.
            if ((children[tempInsertIndex].children.Count == 0 && children[tempInsertIndex].scpath == null)
                || children[tempInsertIndex].scpath.Points.Count == 0)
            {
                children.RemoveAt(tempInsertIndex);
            }

            // Every shape is inserted at the same index, which reverses their order: moving A and
            // then B to index 2 leaves B before A.
            foreach (SCShape child in tempShapes)
            {
                child.LayerID = layerID;
                child.ParentLayerID = parentLayerID;
                child.Selected = false;
                children.Insert(tempInsertIndex, child);
            }
        }
        else
        {
            foreach (SCShape child in tempShapes)
            {
                child.LayerID = layerID;
                child.ParentLayerID = -1;
                child.Selected = false;
                children.Add(child);
            }
        }

        // Any child still flagged selected is removed. The scan runs backwards so that a removal
        // does not shift indices not yet visited.
        tempShapes = new List<SCShape>();
        tempInsertIndex = children.Count - 1;
        while (tempInsertIndex >= 0)
        {
            if (children[tempInsertIndex].Selected == true)
            {
                children.RemoveAt(tempInsertIndex);
            }
            tempInsertIndex--;
        }
    }

    /// <summary>
    /// The ordering of the children is alterred but the ID's remain the same, so newly added shapes will share the same id in all layer types.
    /// </summary>
    /// <param name="orderType"></param>
    public void ReorderShapes(SCShapeOrder orderType)
    {
        // tempShapeList is the same list object as children, so every edit below changes children
        // in place.
        List<SCShape> tempShapeList = children;
        List<(int, SCShape)> tempIndexShapeList = new List<(int, SCShape)>();

        foreach (SCShape child in children)
        {
            // IndexOf gives each selected child's original position, and the positions are
            // recorded in ascending order.
            int index = children.IndexOf(child);
            if (child.Selected == true)
            {
                tempIndexShapeList.Add((index, child));
            }
        }

        // At least one child must be selected: SendForward and SendBackward call Last or First on
        // the selection list, and both throw on an empty list.
        switch (orderType)
        {
            // Each selected child is moved to the end in turn, so the selection keeps its relative
            // order and ends up drawn on top.
            case SCShapeOrder.SendToFront:
                foreach (var tuple in tempIndexShapeList)
                {
                    tempShapeList.Remove(tuple.Item2);
                    tempShapeList.Add(tuple.Item2);
                }
                break;
            case SCShapeOrder.SendToBack:
                // The i-th selected child moves to index i, packing the selection at the front in
                // its original order.
                for (int i = 0; i < tempIndexShapeList.Count; i++)
                {
                    tempShapeList.Remove(tempIndexShapeList[i].Item2);
                    tempShapeList.Insert(i, tempIndexShapeList[i].Item2);
                }
                break;
            case SCShapeOrder.SendForward:
                // Runs only when the last selected child is not already at the end. All selected
                // children are removed, then each is inserted at its old index + 1. Example:
                // [A,B,C,D] with B selected becomes [A,C,D], and inserting B at index 2 gives
                // [A,C,B,D].
                if (tempIndexShapeList.Last().Item1 < children.Count - 1)
                {
                    foreach (var tuple in tempIndexShapeList)
                    {
                        tempShapeList.Remove(tuple.Item2);
                    }
                    foreach (var tuple in tempIndexShapeList)
                    {
                        tempShapeList.Insert(tuple.Item1 + 1, tuple.Item2);
                    }
                }
                break;
            case SCShapeOrder.SendBackward:
                // Runs only when the first selected child is not at index 0. Each one is removed
                // and reinserted at its old index − 1. Example: [A,B,C,D] with C selected becomes
                // [A,B,D], and inserting C at index 1 gives [A,C,B,D].
                if (tempIndexShapeList.First().Item1 != 0)
                {
                    for (int i = 0; i < tempIndexShapeList.Count; i++)
                    {
                        tempShapeList.Remove(tempIndexShapeList[i].Item2);
                        tempShapeList.Insert(tempIndexShapeList[i].Item1 - 1, tempIndexShapeList[i].Item2);
                    }
                }
                break;
            default:
                break;
        }

        children = tempShapeList;
    }

    // Draws this shape including all its children.
    public void Draw(SKCanvas canvas, SKMatrix parentMatrix, Dictionary<string, SKImage>? ImageDict = null, bool drawCutlines = true)
    {
        // Deleted or hidden shapes return before their children are visited, so hiding a group
        // hides its whole subtree.
        if (!NotDeletedAndVisible)
        {
            return;
        }

        // Stale paint and bounds are refreshed before anything is drawn; the paint refresh
        // recurses into the children.
        if (paintStale)
        {
            this.Refresh();
        }

        if (boundsStale)
        {
            Bounds = GetBounds;
        }

        // parent · own is this shape's world matrix, and it is passed to every child as that
        // child's parent matrix.
        SKMatrix tmat = parentMatrix.PreConcat(matrix);

        // The note card is drawn before the children and the own path, so it sits under them, and
        // only when cut lines are drawn.
        if (Note && drawCutlines)
        {
            DrawStickyNote(canvas, tmat);
        }

        foreach (var child in children)
        {
            child.Draw(canvas, tmat, ImageDict, drawCutlines);
        }

        // The own path is drawn after the children, so it sits on top of them. The last argument
        // is false only for a zero-thickness stroke while drawCutlines is off.
        if (scpath is not null && scpath.Path.PointCount > 0)
        {
            var path = GetTransformedPath(tmat);
            paint.Draw(canvas, path, tmat, ImageDict, !IsAThinLine || drawCutlines);
        }
    }

    /// <summary>
    /// Only a stroke of exactly zero thickness counts as a thin line; a shape with no stroke never
    /// does.
    /// </summary>
    public bool IsAThinLine => paint.Stroke is not null && paint.Stroke.Thickness == 0.0f;

    public bool IsFilled => paint.HasFill && paint.FillColor != SKColors.Transparent;

    private void DrawStickyNote(SKCanvas canvas, SKMatrix parentMatrix)
    {
        // The card spans from (-7,-6) to 10 units past the bounds' width and height, before
        // parentMatrix maps it to an axis-aligned rectangle. For example, bounds 100 wide and 50
        // high give a card from (-7,-6) to (110,60).
        var projArea = parentMatrix.MapRect(new SKRect(-7f, -6f, Bounds.Width + 10f, Bounds.Height + 10f));
        var shadowArea = projArea;
        // The shadow is the same card shifted by (2,2) and drawn first in semi-transparent light
        // grey. The beige card and its 0.5-wide grey outline are then drawn over it.
        shadowArea.Offset(new SKPoint(2, 2));
        var roundFactor = 3f;
        canvas.DrawRoundRect((new SKRoundRect(shadowArea, roundFactor)),
            new SKPaint { Color = SKColors.LightGray.WithAlpha(0x88), Style = SKPaintStyle.Fill, IsAntialias = true });
        canvas.DrawRoundRect((new SKRoundRect(projArea, roundFactor)),
            new SKPaint { Color = SKColors.Beige, Style = SKPaintStyle.Fill, IsAntialias = true });
        canvas.DrawRoundRect((new SKRoundRect(projArea, roundFactor)),
            new SKPaint
            {
                Color = SKColors.LightGray,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 0.5f,
                IsAntialias = true
            });
    }

    private void DrawVecBounds(SKCanvas canvas, SKMatrix tmat)
    {
        // Outlines this shape's parallelogram through tmat in black, using a new paint on each
        // call.
        var path = SCPathCreate.VecBounds(Parallelogram, tmat);
        canvas.DrawPath(path, new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black });
    }

    // Returns the path transformed by the parent's matrix and including all the child shapes.
    public SKPath GetTransformedPath(SKMatrix parentMatrix, bool withStrokeFill = false)
    {
        // GetPath may rebuild a stale letter first. Only this shape's own path is used, because
        // Draw and ToSKPathList handle the children themselves.
        var path = GetPath()?.Path;
        if ((path is null) || path.PointCount == 0)
        {
            return new SKPath();
        }

        // A copy is transformed, so the stored path stays in local coordinates.
        SKPath p = new SKPath(path);
        p.Transform(parentMatrix);

        // Special treatment for strokefill.
        if (withStrokeFill && Paint.Stroke is not null && Paint.Stroke.HasStrokeFill)
        {
            // The stroke outline is built from the already transformed path. With a stroke edge it
            // is appended to the path; otherwise, when an outline is returned, it replaces the
            // path.
            var strokepath = Paint.Stroke.GetPath(p);
            if (Paint.Stroke is not null && Paint.Stroke.HasStrokeEdge)
            {
                p.AddPath(strokepath, SKPathAddMode.Append);
            }
            else
            {
                if (strokepath is not null)
                {
                    p = strokepath;
                }
            }
        }

        return p;
    }

    // Converts this shape and all the children into a list.
    public void ToSKPathList(SKMatrix parentMatrix, ref List<SKPath> pathout, bool withStrokeFill = false)
    {
        // Collects depth-first with children before their parent, so a group's own path follows
        // its descendants. Hidden children are skipped together with their subtrees. A visible
        // shape with an empty path still adds an empty SKPath.
        SKMatrix tmat = parentMatrix.PreConcat(matrix);

        foreach (var child in children)
        {
            if (child.NotDeletedAndVisible)
            {
                child.ToSKPathList(tmat, ref pathout, withStrokeFill);
            }
        }

        if (scpath is not null && NotDeletedAndVisible)
        {
            pathout.Add(GetTransformedPath(tmat, withStrokeFill));
        }
    }

    // Converts this shape and all the children into a list of dashed strokes.
    public void ToSKPathDashedList(SKMatrix parentMatrix, ref List<SKPath> pathout, SCDashPattern dashPattern, bool withStrokeFill = false)
    {
        SKMatrix tmat = parentMatrix.PreConcat(matrix);

        foreach (var child in children)
        {
            if (child.NotDeletedAndVisible)
            {
                child.ToSKPathDashedList(tmat, ref pathout, dashPattern, withStrokeFill);
            }
        }

        if (scpath is not null && NotDeletedAndVisible)
        {
            // Dashing runs on the local path, with the accumulated X scale passed in, and only the
            // dashed result is mapped to world space.
            var path = scpath.ToSKPathDashed(dashPattern, tmat.ScaleX);
            path.Transform(tmat);
            pathout.Add(path);
        }
    }

    // Draws the point handles for this shape and all of its children.
    public void DrawPoints(SKCanvas canvas, float radius, bool drawSelected)
    {
        if (NotDeletedAndVisible)
        {
            scpath.DrawPoints(canvas, radius, drawSelected, true);
        }

        foreach (var child in children)
        {
            // Children are visited whenever this shape is visible. Each child's call then checks
            // its own visibility before drawing its own points.
            if (NotDeletedAndVisible)
            {
                child.DrawPoints(canvas, radius, drawSelected);
            }
        }
    }

    /// <summary>
    /// Each read builds a new paint, so callers can change the result without affecting later
    /// reads.
    /// </summary>
    public static SCPaint DefaultTextPaint => new SCPaint
    {
        Stroke = new SCStroke(SKColors.Black, 0.1f),
        Fill = new SCFillSolid(SKColors.Black),
    };

    /// <summary>
    /// Returns false without changes for a non-text shape or a negative index. Otherwise it returns
    /// true when the deletion branch ran and false when only a fake line break flag was cleared;
    /// the text is laid out again in both cases.
    /// </summary>
    public bool RemoveLetter(int index)
    {
        if (IsTextShape == false)
            return false;

        if (index < 0)
            return false;

        // The original index is kept for the fake line break test. index steps back past
        // non-letter children and past pathless letters that are neither a newline nor a space,
        // stopping at 0. An index at or beyond the count is left as it is.
        var initIdx = index;

        // Fall back to valid index
        if (index < Children.Count)
            while (index > 0 && (!Children[index].IsLetterShape ||
                                 Children[index].Path.Count == 0 && "\n ".Contains(Children[index].LetterStyle!.Char) is
                                     false))
                index--;

        var fallback = false;
        // A fake line break that is not the last child becomes an ordinary letter instead of being
        // deleted, so FormatText no longer starts a new line at it.
        if (initIdx < Children.Count - 1 && Children[initIdx].LetterStyle!.IsFakeLF)
        {
            Children[initIdx].LetterStyle!.IsFakeLF = false;
        }
        else
        {
            fallback = true;
            DeleteChild(index);
        }

        FormatText();
        return fallback;
    }

    /// <summary>
    /// Non-text shapes ignore the call. An index equal to the count appends; any other index is
    /// first moved back to a letter. The whole text is then laid out again.
    /// </summary>
    public void InsertLetter(SCShape letterShape, int index)
    {
        if (IsTextShape == false)
            return;

        FallbackToValidLetterIndex(ref index);

        if (index == Children.Count)
            AddChild(letterShape);
        else
            InsertChild(letterShape, index);
        FormatText();
    }

    /// <summary>
    /// Prefers the nearest preceding child with a paint, then the first following one, then a new
    /// default paint. Example: with searchStart 3, children 2, 1 and 0 are tried before 3 onward. A
    /// paint found this way is that child's own instance.
    /// </summary>
    public SCPaint FindTextPaint(int searchStart)
    {
        var paint = Children.Take(searchStart).LastOrDefault(letter => letter.Paint is not null)?.Paint ??
                    Children.Skip(searchStart).FirstOrDefault(letter => letter.Paint is not null)?.Paint ??
                    DefaultTextPaint;
        return paint;
    }

    /// <summary>
    /// Same search as FindTextPaint, applied to letter styles, with SCShapeLetterStyle.Default as
    /// the last resort.
    /// </summary>
    public SCShapeLetterStyle FindTextLetterStyle(int searchStart)
    {
        var ls = Children.Take(searchStart).LastOrDefault(letter => letter.LetterStyle is not null)?.LetterStyle ??
                 Children.Skip(searchStart).FirstOrDefault(letter => letter.LetterStyle is not null)?.LetterStyle ??
                 SCShapeLetterStyle.Default;
        return ls;
    }

    /// <summary>
    /// Builds one letter from a character code and inserts it at index. When paint or style is not
    /// given, it uses a neighbouring letter's own instance. With a font manager, the font is cached
    /// before the glyph is created.
    /// </summary>
    public async Task EmplaceLetterAsync(int character, int index, SKMatrix matrix, SCPaint? paint = null,
        SCShapeLetterStyle? letterStyle = null, FontManager? fontManager = null)
    {
        if (IsTextShape == false)
            return;

        // Adjusting here makes the neighbour search use the same position that InsertLetter will
        // use; InsertLetter's own adjustment then leaves the index unchanged.
        FallbackToValidLetterIndex(ref index);
        var usePaint = paint ?? FindTextPaint(index);
        var useLs = letterStyle ?? FindTextLetterStyle(index);

        if (fontManager is not null)
            await useLs.CacheFontFromManager(fontManager);

        var letterShape =
            SCShapeCreate.CreateLetterShape(character, usePaint, useLs, matrix);
        InsertLetter(letterShape, index);
    }


    /// <summary>
    /// Lays the letters out left to right from (0,0) in text-local space, one line height per line.
    /// Each letter's matrix is rebuilt from its scale and position, so any rotation or skew on a
    /// letter matrix is dropped.
    /// </summary>
    public void FormatText()
    {
        if (Children is null || Children.Any() is false)
            return;

        // The line height is the tallest letter in the text. Children without a letter style
        // contribute float.MinValue, so they never set it.
        var maxFontHeight = Children.Select(x => x.LetterStyle?.Dimension.Height ?? float.MinValue).Max();
        var curPos = new SKPoint();
        Bounds = new SKRect();
        for (var i = 0; i < Children.Count; i++)
        {
            SCShape letter = Children[i];
            // Non-letter children are skipped and keep their matrices.
            if (!letter.IsLetterShape)
                continue;
            var curCharLen = letter.LetterStyle!.Dimension.Width;
            // A newline character, or a fake line break that is not the first child, starts a new
            // line: X returns to 0 and Y grows by the line height. Example: widths A=10, B=12,
            // newline 0 and C=8 with line height 20 place A at (0,0), B at (10,0), the newline at
            // (0,20) and C at (0,20).
            if (letter.LetterStyle?.Character == '\n' ||
                i > 0 && Children[i].LetterStyle!.IsFakeLF)
            {
                curPos.X = 0;
                curPos.Y += maxFontHeight;
                letter.Matrix = SKMatrix.CreateScaleTranslation(letter.Matrix.ScaleX,
                    letter.Matrix.ScaleY, curPos.X, curPos.Y);
                curPos.X += curCharLen;
            }
            else
            {
                letter.Matrix = SKMatrix.Identity.PostConcat(SKMatrix.CreateScale(letter.Matrix.ScaleX,
                        letter.Matrix.ScaleY))
                    .PostConcat(SKMatrix.CreateTranslation(curPos.X, curPos.Y));
                curPos.X += curCharLen;
            }

            var letterBounds =
                GetLocalLetterBounds(letter);

            // Each letter's parallelogram starts at its translation, spans its width and points up
            // by its box's height, or by the line height when that height is zero.
            letter.Parallelogram = new SCParallelogram(new SKPoint(letter.Matrix.TransX, letter.Matrix.TransY),
                new SKPoint(letterBounds.Width, 0),
                new SKPoint(0, letterBounds.Height > 0 ? -letterBounds.Height : -maxFontHeight));
            if (Bounds.IsEmpty)
                Bounds = letterBounds;
            else
            {
                var unionBounds = Bounds;
                unionBounds.Union(letterBounds);
                Bounds = unionBounds;
            }
        }

        Parallelogram.FromSKRect(Bounds);
    }

    public static SKRect GetLocalTextBounds(SCShape text)
    {
        var localTextBB = text.Bounds;

        // Inflating by zero leaves the rectangle unchanged, so the result equals the text's
        // Bounds.
        localTextBB = SKRect.Inflate(localTextBB, 0f, 0f);

        return localTextBB;
    }

    /// <summary>
    /// Built from the letter's translation and its style metrics: the top is TransY + Ascent and
    /// the bottom TransY + Descent. Example: translation (5,20), Ascent -15, Descent 4 and width 10
    /// give (5,5,15,24).
    /// </summary>
    public static SKRect GetLocalLetterBounds(SCShape letter)
    {
        return new SKRect(letter.Matrix.TransX, letter.Matrix.TransY + letter.LetterStyle!.Ascent,
            letter.Matrix.TransX + letter.LetterStyle.Dimension.Width,
            letter.Matrix.TransY + letter.LetterStyle.Descent);
    }

    /// <summary>
    /// Returns null for a non-text shape or for an index outside the children.
    /// </summary>
    public static SKRect? GetLocalLetterBounds(SCShape text, int letterIndex)
    {
        if (text.IsTextShape == false)
            return null;
        var thisLetterShape = text.Children.ElementAtOrDefault(letterIndex);
        if (thisLetterShape is null)
            return null;
        return GetLocalLetterBounds(thisLetterShape);
    }

    /// <summary>
    /// Replaces every letter with one per character of newText, reusing the paint and style found
    /// first among the current children. Each new letter is given a new SCPaint and
    /// SCShapeLetterStyle built from those.
    /// </summary>
    public async Task RecreateTextAsync(string newText, FontManager? fm = null)
    {
        var paint = FindTextPaint(0);
        var letterStyle = FindTextLetterStyle(0);
        // When the first letter is a placeholder, the matrix is reset to PlaceHolderMatrix with
        // the text origin translation applied first. Carriage returns are also turned into
        // newlines so that FormatText breaks lines on them.
        if (Children.Count > 0 && Children[0].PlaceHolder)
        {
            var origin = TextStyle?.Origin ?? new SKPoint();
            Matrix = PlaceHolderMatrix.PreConcat(SKMatrix.CreateTranslation(origin.X, origin.Y));
            newText = newText.Replace('\r', '\n');
        }

        Children.Clear();
        // Each UTF-16 code unit of newText becomes one letter, and each insertion runs FormatText.
        for (int i = 0; i < newText.Length; i++)
        {
            await this.EmplaceLetterAsync(newText[i], i, SKMatrix.Identity, new SCPaint(paint), new SCShapeLetterStyle(letterStyle), fm);
        }

        FormatText();
        BoundsRefresh();
        Update();
    }

    /// <summary>
    /// This is used to recreate the text shape after a font change since the paths can be very different between fonts
    /// </summary>
    public async Task RecreateTextAsync(FontManager? fm = null)
    {
        // Children are cloned before the list is cleared, so the old letters' characters, paints
        // and styles are still there to rebuild from.
        var lastChildren = new List<SCShape>(Children).Select(x => new SCShape(x)).ToList(); // Clone for safety
        if (Children.Count > 0 && Children[0].PlaceHolder)
        {
            var origin = TextStyle?.Origin ?? new SKPoint();
            Matrix = PlaceHolderMatrix.PreConcat(SKMatrix.CreateTranslation(origin.X, origin.Y));
        }

        Children.Clear();
        var idx = 0;
        foreach (var letterShape in lastChildren)
        {
            // A child without a letter style is rebuilt as a fallback character. Each clone's own
            // paint and style are handed to the new letter.
            await EmplaceLetterAsync(letterShape.LetterStyle?.Character ?? '\u25A1', idx++,
                SKMatrix.Identity, letterShape.Paint, letterShape.LetterStyle, fm);
        }

        FormatText();
        BoundsRefresh();
        Update();
    }

    /// <summary>
    /// Every letter receives the same paint instance, so a later edit to it shows on all of them.
    /// </summary>
    public void SetTextPaint(SCPaint paint)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            child.Paint = paint;
        }
    }

    /// <summary>
    /// Only the style objects are changed. This call neither rebuilds nor lays out any letter.
    /// </summary>
    public void SetTextFamily(string family)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            child.letterStyle!.Family = family;
        }
    }

    /// <summary>
    /// First throws InvalidOperationException when no child is a styled letter.
    /// </summary>
    public string? GetFirstTextFamily() => this.Children?.First(child => child.IsLetterShape && child.LetterStyle is not null).LetterStyle!.Family;

    public void SetTextWeight(int weight)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            child.letterStyle!.Weight = weight;
        }
    }

    public void SetTextSlant(int slant)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            child.letterStyle!.Slant = (SKFontStyleSlant)slant;
        }
    }

    public void SetTextStrokeColor(SKColor fontStrokeColor)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            // Setting a stroke colour also sets each letter's stroke width to 1.
            child.Paint.StrokeWidth = 1f;
            child.Paint.StrokeColor = fontStrokeColor;
        }
    }

    public void SetTextFillColor(SKColor fontFillColor)
    {
        if (IsTextShape == false)
            return;
        foreach (var child in Children)
        {
            if (!child.IsLetterShape)
                continue;
            child.Paint.FillColor = fontFillColor;
        }
    }

    /// <summary>
    /// An index at or beyond the count is left alone, so appends stay appends. Otherwise the index
    /// moves back to the nearest letter child, stopping at 0. Example: children [letter, group,
    /// group] with index 2 give 0.
    /// </summary>
    private void FallbackToValidLetterIndex(ref int index)
    {
        if (index < Children.Count) // Dont apply to add, only insert
            while (index > 0 && (index >= Children.Count || !Children[index].IsLetterShape))
                index--;
    }

    /// <summary>
    /// Tests this shape's own path points first, then each child's path in order. The result holds
    /// a group index from the loop counter and the point index, or (-1,-1) when no point lies
    /// within touchRadius.
    /// </summary>
    public PathSelectInfo TouchShapePoint(SKPoint touchPoint, bool insertPoint, float touchRadius)
    {
        int groupidx = 0;
        int pathindex = scpath.TouchPathPoint(touchPoint, insertPoint, touchRadius);
        if (pathindex >= 0)
        {
            return new PathSelectInfo(groupidx, pathindex);
        }

        foreach (var child in children)
        {
            pathindex = child.Path.TouchPathPoint(touchPoint, insertPoint, touchRadius);
            if (pathindex >= 0)
            {
                return new PathSelectInfo(groupidx, pathindex);
            }

            groupidx++;
        }

        return new PathSelectInfo(-1,-1);
    }

    [Obsolete]
    // Returns the index of the shape the point is touching. -1 if no shape.
    public int TouchChild(SKPoint point, int[] touchGroups)
    {
        // maxlevel starts at -1 and becomes the deepest level touched, so -1 means no hit.
        // touchGroups receives the chosen child index at each level and must be as long as the
        // tree is deep.
        int maxlevel = -1;
        TouchChildren(point, SKMatrix.Identity, touchGroups, ref maxlevel, 0);
        return maxlevel;
    }

    [Obsolete]
    // Goes through the children recursively to see if any will get touched by the given point.
    // Returns true if touched. It also selects the shape it touched.
    private bool TouchChildren(SKPoint point, SKMatrix parentMatrix, int[] touchGroups, ref int maxlevel, int level = 0)
    {
        var touched = false;
        var tmat = parentMatrix.PreConcat(matrix);

        // We can only touch the path if there are path points.
        if (this.Path != null && this.Path.Points.Count > 0)
        {
            // The transformed rectangle is a quick reject before the exact path containment test.
            // Selected is overwritten either way, so a shape with points that is not touched is
            // deselected.
            var bounds = SCPathCreate.Rect(this.Path.Path.Bounds, tmat);
            var path = GetTransformedPath(tmat);
            Selected = bounds.Contains(point.X, point.Y) && path.Contains(point.X, point.Y);

            if (Selected)
            {
                if (level > maxlevel)
                {
                    maxlevel = level;
                }

                touched = true;
            }
        }

        // A touched child records its index at this level and selects this shape. A later touched
        // child overwrites that index, except in text shapes, where the first touched letter ends
        // the loop.
        for (int i = 0; i < children.Count; ++i)
        {
            if (children[i].TouchChildren(point, tmat, touchGroups, ref maxlevel, level + 1))
            {
                touchGroups[level] = i;
                touched = true;
                Selected = true;
                if (InternalShapeType == (uint)SCInternalTypes.Text)
                {
                    break;
                }
            }
        }

        return touched;
    }

    /// <summary>
    /// Cycles through overlapping children on repeated taps, starting with the topmost. lastTouched
    /// carries the last picked index between calls, and only children below it are tested. Once the
    /// lowest touched child has been picked, it resets to -1. Example: hits at 3 and 1 pick 3, then
    /// 1, then 3 again.
    /// </summary>
    public int TouchCycle(SKPoint touchPoint, ref int lastTouched)
    {
        var count = 0;
        var firstTouch = children.Count - 1;
        var currentTouch = false;
        for (var index = children.Count - 1; index >= 0; --index)
        {
            if (lastTouched < 0 || index < lastTouched || children.Count == 1) // The 1 occurs when a new shape is created.
            {
                var child = children[index];
                if (child.NotDeletedAndVisible && child.Touched(touchPoint))
                {
                    if (!currentTouch)
                    {
                        // An already selected child keeps the current selection; otherwise it
                        // becomes the only top-level selection.
                        if (!child.Selected)
                        {
                            // Not touched last time.
                            SetSelections(false); // Deselect any other shape.
                            child.Selected = true; // Select this shape.
                        }

                        if (index < lastTouched || lastTouched < 0)
                        {
                            lastTouched = index;
                        }

                        count++;
                        currentTouch = true; // Only ever touch one in the cycle each time.
                    }

                    // Ends as the lowest touched index, which is the last stop of the cycle.
                    firstTouch = index;
                }
            }
        }

        // Cycle has finished. Start at the beginning.
        if (lastTouched == firstTouch)
        {
            lastTouched = -1;
        }

        return count;
    }

    public bool Touched(SKPoint touchPoint)
    {
        // A point within 5 units of the axis-aligned bounds counts as a touch, so small or thin
        // shapes stay easy to hit.
        if (ExpandBounds(Bounds, 5).Contains(touchPoint))
        {
            return true;
        }

        return false;
    }

    // A single touch will get the child limited to the given maxlevel.
    // i.e. maxlevel = 0, will get the first child, maxlevel = 1 the second child etc.
    public SCShape GetChild(int[] touchGroups, int maxlevel)
    {
        SKMatrix matrix = SKMatrix.Identity;
        return GetChildSub(SKMatrix.Identity, ref matrix, touchGroups, maxlevel, 0);
    }

    /// <summary>
    /// Touchgroups here is a path. Each idx is the level of each child of the group to check along with its transform.
    /// So for example in a text shape, touchgroup[0] is the first child of the text shape, touchgroup[1] is the child of that child and so on
    /// </summary>
    /// <param name="parentMatrix"></param>
    /// <param name="resultMatrix"></param>
    /// <param name="touchGroups"></param>
    /// <param name="maxlevel"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public SCShape GetChildSub(SKMatrix parentMatrix, ref SKMatrix resultMatrix, int[] touchGroups, int maxlevel,
        int level = 0
    )
    {
        // Descends while level is below maxlevel and the recorded index is smaller than the child
        // count, composing matrices on the way. Example: touchGroups [2,0] with maxlevel 2 returns
        // Children[2].Children[0], and resultMatrix becomes the product of all three matrices.
        var tmat = parentMatrix.PreConcat(matrix);

        if (level < maxlevel && Children.Count > touchGroups[level])
        {
            return Children[touchGroups[level]].GetChildSub(tmat, ref resultMatrix, touchGroups, maxlevel, level + 1);
        }

        resultMatrix = tmat;
        return this;
    }

    /// <summary>
    /// Returns the target's own path in world space, or an empty path when it has none.
    /// </summary>
    public SKPath GetChildPath(int[] touchGroups, int maxlevel, int level = 0)
    {
        SKMatrix tmat = SKMatrix.Identity;
        var child = GetChildSub(SKMatrix.Identity, ref tmat, touchGroups, maxlevel, level);
        if (child.Path == null || child.Path.Path == null)
        {
            return new SKPath();
        }

        return child.GetTransformedPath(tmat);
    }

    /// <summary>
    /// Only this shape and its direct children are tested, because depth above 1 returns false. The
    /// cached bounds are already in parent space, so they are inflated by 5 and mapped by
    /// parentMatrix alone, while the children receive the composed matrix.
    /// </summary>
    public bool IsTouchingText(SKPoint ptWorldTouch, SKMatrix parentMatrix, int depth = 0)
    {
        // Check if point is inside "this" textBox new code...
        if (depth > 1)
            return false;

        var mtrx = parentMatrix.PreConcat(Matrix);

        var ts = new SCTextHit();

        var rec = GetLocalTextBounds(this);

        rec.Inflate(5f, 5f);

        var wrec = parentMatrix.MapRect(rec);

        ts.LocalTextBB = rec;

        if (IsTextShape && NotDeletedAndVisible)
        {
            if (wrec.Contains(ptWorldTouch))
                return true;
        }

        foreach (var child in Children)
        {
            if (child.IsTouchingText(ptWorldTouch, mtrx, depth + 1))
                return true;
        }

        return false;
    }

    /// <summary>
    /// A text shape hit splits each visible styled letter that has a path, or is a space, at MidX.
    /// A hit on the left half puts the caret on its left edge with index i; a hit on the right half
    /// puts it on the right edge with index i + 1. A hit between letters still returns a result
    /// with no letter set.
    /// </summary>
    public SCTextHit? TouchText(SKPoint ptWorldTouch, SKMatrix parentMatrix, int depth = 0)
    {
        // Check if point is inside "this" textBox new code...
        if (depth > 1)
            return null;

        var mtrx = parentMatrix.PreConcat(Matrix);

        var ts = new SCTextHit();

        var rec = GetLocalTextBounds(this);

        var wrec = parentMatrix.MapRect(rec);

        ts.LocalTextBB = rec;

        if (IsTextShape && NotDeletedAndVisible && wrec.Contains(ptWorldTouch))
        {
            ts.TextShape = this;

            for (var i = 0; i < Children.Count; i++)
            {
                SCShape shape = Children[i];
                if (!(shape.IsLetterShape && shape.LetterStyle is not null && shape.NotDeletedAndVisible))
                    continue;
                if (shape.Path.Count == 0 && shape.LetterStyle!.Character != 32) // also allows space
                    continue;

                ts.LocalLetterBB = GetLocalLetterBounds(this, i) ?? SKRect.Empty;

                var p0 = new SKPoint(ts.LocalLetterBB.Left, ts.LocalLetterBB.Top); // Top Left
                var p1 = new SKPoint(ts.LocalLetterBB.Left, ts.LocalLetterBB.Bottom); // Bottom Left
                var p2 = new SKPoint(ts.LocalLetterBB.Right, ts.LocalLetterBB.Top); // Top Right
                var p3 = new SKPoint(ts.LocalLetterBB.Right, ts.LocalLetterBB.Bottom); // Bottom Right
                var leftPath = SCPathCreate.Rect(new SKRect(ts.LocalLetterBB.Left, ts.LocalLetterBB.Top,
                    ts.LocalLetterBB.MidX, ts.LocalLetterBB.Bottom), mtrx);
                var rightPath = SCPathCreate.Rect(new SKRect(ts.LocalLetterBB.MidX, ts.LocalLetterBB.Top,
                    ts.LocalLetterBB.Right, ts.LocalLetterBB.Bottom), mtrx);

                if (leftPath.Contains(ptWorldTouch.X, ptWorldTouch.Y))
                {
                    ts.LetterShape = shape;
                    ts.Index = i;
                    ts.Caret = SCPathCreate.Line(p0, p1, mtrx);
                    // IsShapeLeft is false for a left-half hit and true for a right-half hit.
                    ts.IsShapeLeft = false;
                    break;
                }

                if (rightPath.Contains(ptWorldTouch.X, ptWorldTouch.Y))
                {
                    ts.LetterShape = shape;
                    ts.Index = i + 1;
                    ts.Caret = SCPathCreate.Line(p2, p3, mtrx);
                    ts.IsShapeLeft = true;
                    break;
                }
            }

            return ts;
        }

        // Any other shape passes the search to its children with the composed matrix and returns
        // the first result.
        foreach (var child in Children)
        {
            var res = child.TouchText(ptWorldTouch, mtrx, depth + 1);

            if (res is not null)
                return res;
        }

        return null;
    }

    /// <summary>
    /// Applys the given matrix transformation to the matrix of this shape.
    /// </summary>
    /// <param name="transMatrix"></param>
    public void Transform(SKMatrix transMatrix)
    {
        // Text shapes also transform their placeholder children and map the cached bounds through
        // the transform directly, as an axis-aligned box.
        if (InternalShapeType == (uint)SCInternalTypes.Text)
        {
            foreach (SCShape child in Children)
            {
                if (child.PlaceHolder)
                {
                    child.Matrix = child.Matrix.PostConcat(transMatrix);
                }
            }

            SKPath p = SCPathCreate.Rect(bounds, transMatrix);
            bounds = p.Bounds;
        }

        // PostConcat applies the transform after the existing matrix, so it acts in the parent's
        // coordinates. Both caches are then marked stale.
        Matrix = Matrix.PostConcat(transMatrix);
        boundsStale = true;
        paintStale = true;
    }

    /// <summary>
    /// Moves all selections by the given amount.
    /// </summary>
    /// <param name="delta"></param>
    public void MoveSelections(SKPoint delta)
    {
        // A translation in the container's coordinates, applied through Transform to each
        // selected, visible child.
        SKMatrix tMat = SKMatrix.CreateTranslation(delta.X, delta.Y);

        foreach (var child in children)
        {
            if (child.Selected && child.NotDeletedAndVisible)
            {
                child.Transform(tMat);
            }
        }

        paintStale = true;
        boundsStale = true;
    }

    public void RotateSelections(float angle, SKPoint centre)
    {
        foreach (var child in children)
        {
            if (child.Selected && child.NotDeletedAndVisible)
            {
                // SKMatrix.CreateRotation takes radians. The rotation about centre is applied
                // after each child's existing matrix.
                SKMatrix tmatrix = SKMatrix.CreateRotation(angle, centre.X, centre.Y);
                SKMatrix.Concat(ref child.matrix, tmatrix, child.matrix);
            }
        }

        paintStale = true;
        boundsStale = true;
    }

    public void ScaleDragSelections(SKPoint fromPoint, SKPoint tooPoint, SKPoint pivot, bool lockAspect = true)
    {
        float scaleX = 1.0f, scaleY = 1.0f;

        // Locked aspect uses the ratio of the distances from the pivot. Unlocked uses per-axis
        // ratios, with 1 for an axis whose starting offset is zero. Example: pivot (0,0), from
        // (10,5) to (20,5) gives 2 and 1 unlocked.
        var v1 = tooPoint - pivot;
        var v2 = fromPoint - pivot;

        if (lockAspect == true)
        {
            scaleX = scaleY = v1.Length / v2.Length;
        }
        else
        {
            scaleX = v2.X != 0 ? v1.X / v2.X : 1.0f;
            scaleY = v2.Y != 0 ? v1.Y / v2.Y : 1.0f;
        }

        ScaleSelections(scaleX, scaleY, pivot);
    }

    public void ScaleSelections(float scaleX, float scaleY, SKPoint pivot)
    {
        // Scales each selected, visible child about pivot, in the container's coordinates, through
        // Transform.
        SKMatrix tmatrix = SKMatrix.CreateScale(scaleX, scaleY, pivot.X, pivot.Y);

        foreach (var child in children)
        {
            if (child.Selected && child.NotDeletedAndVisible)
            {
                child.Transform(tmatrix);
            }
        }

        paintStale = true;
        boundsStale = true;
    }

    /// <summary>
    /// Gets the angle of rotation for the selection to make it horizontal in degrees.
    /// </summary>
    public float GetSelectionRotationAngle()
    {
        // Only a single top-level selection gives a non-zero result. The unit X vector is mapped
        // through the child's matrix, ignoring translation, and its signed angle is returned in
        // radians. Example: a child whose X axis maps to (0,1) gives π/2.
        if (SelectionCount() == 1)
        {
            foreach (var child in children)
            {
                if (child.Selected && child.NotDeletedAndVisible)
                {
                    // The transformed x vector.
                    var p = new SKPoint(1.0f, 0.0f);
                    var tp = child.matrix.MapVector(p);
                    return GetAngle(tp, p);
                }
            }
        }

        return 0;
    }

    private float GetAngle(SKPoint v1, SKPoint v2)
    {
        // Acos of the normalised dot product gives the unsigned angle. A NaN, from a zero-length
        // vector or from rounding that pushes the ratio past ±1, returns 0. The sign follows the
        // cross product and is positive when v1 turns clockwise from v2 in y-down coordinates.
        var a = MathF.Acos((v1.X * v2.X + v1.Y * v2.Y) / (v1.Length * v2.Length));
        if (float.IsNaN(a))
        {
            return 0;
        }

        return (v1.X * v2.Y - v1.Y * v2.X < 0 ? 1 : -1) * a;
    }

    public void FlipSelections(bool flipVertical = true, bool flipHorizontal = false, bool selectAll = true)
    {
        // The mirror centre is the centre of the selection's bounds, or of all children's bounds
        // when selectAll is true, which is the default.
        var bounds = GetRectFromSelections(selectAll);
        var midX = bounds.MidX;
        var midY = bounds.MidY;
        var tMat = SKMatrix.CreateIdentity();
        // flipVertical negates the X scale, and flipHorizontal negates the Y scale.
        tMat = SKMatrix.CreateScaleTranslation(flipVertical ? -1 : 1, flipHorizontal ? -1 : 1, 0, 0);

        foreach (var child in Children)
        {
            if (child.Selected && !child.Deleted)
            {
                // Each matrix is shifted so the centre sits at the origin, flipped, then shifted
                // back, so positions mirror about the centre. Example: midX 50 and TransX 60 on an
                // unscaled child give 10, flipped to -10, then 40.
                child.matrix.TransX -= midX;
                child.matrix.TransY -= midY;
                SKMatrix.Concat(ref child.matrix, tMat, child.matrix);
                child.matrix.TransX += midX;
                child.matrix.TransY += midY;
            }
        }

        paintStale = true;
        boundsStale = true;
    }

    /// <summary>
    /// Moves each selected child along one axis so that the chosen edge or centre line of its
    /// Bounds meets the box's. Example: alignBox.Left 100 and a child's Bounds.Left 130 give a
    /// shift of -30. Deleted and hidden selected children are moved too.
    /// </summary>
    public void AlignSelection(SKRect alignBox, SCAlignPosition alignPosition)
    {
        foreach (var child in children)
        {
            if (child.Selected)
            {
                var tMat = SKMatrix.Identity;
                switch (alignPosition)
                {
                    case SCAlignPosition.Left:
                        tMat.TransX = alignBox.Left - child.Bounds.Left;
                        break;
                    case SCAlignPosition.Centre:
                        tMat.TransX = alignBox.MidX - child.Bounds.MidX;
                        break;
                    case SCAlignPosition.Right:
                        tMat.TransX = alignBox.Right - child.Bounds.Right;
                        break;
                    case SCAlignPosition.Top:
                        tMat.TransY = alignBox.Top - child.Bounds.Top;
                        break;
                    case SCAlignPosition.Middle:
                        tMat.TransY = alignBox.MidY - child.Bounds.MidY;
                        break;
                    case SCAlignPosition.Bottom:
                        tMat.TransY = alignBox.Bottom - child.Bounds.Bottom;
                        break;
                }

                child.Transform(tMat);
            }
        }

        boundsStale = true;
    }

    /// <summary>
    /// Left, Centre and Right align along X; Top, Middle and Bottom align along Y.
    /// </summary>
    public enum SCAlignPosition
    {
        Left = 0,
        Centre,
        Right,
        Top,
        Middle,
        Bottom,
    }
}
