/*
 * Converts shape trees between the editor's SCShape model and Studio 3 S3_Shape lists.
 * ExportStudio3 walks one level of SCShape children and builds an S3_Shape for each kept child. It
 * recurses for groups, text, warp generators and advanced rhinestones with the accumulated matrix,
 * runs ReformatText on text children and maps paint and effects through CreateS3ShapeProperties.
 * ImportStudio3 goes the other way, recursing into the same container kinds:
 * CreateSCShapeProperties, CreateFill and CreateShapeEffect rebuild paint, and the CreateAuto*
 * helpers rebuild some auto-shape paths from string parameters parsed by GetSKPoint and GetFloat.
 * No static state is kept.
 */
using DraveBex.Studio3;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using static TalnoZo.Path.SCShapeEffect;

namespace TalnoZo.File.Studio3
{
    public static class ConverterSF2SC
    {
        /// <summary>
        /// Returns a new list in the order of scshapes.Children. With selection true only selected
        /// children are kept, and children failing NotDeletedAndVisible are dropped in either mode.
        /// parentMatrix is the transform of every level above; it is used for letter outlines and
        /// handed down to recursive calls.
        /// </summary>
        public static S3_ShapeA ExportStudio3(TalnoZo.Path.SCShape scshapes, bool selection, SKMatrix parentMatrix)
        {
            S3_ShapeA shapes = new S3_ShapeA();

            S3_Debug.Group($"Export");
            foreach (TalnoZo.Path.SCShape item in scshapes.Children)
            {
                if (item.Selected == false && selection)
                    continue;

                if (item.NotDeletedAndVisible == false)
                    continue;

                // PreConcat makes parentMatrix2 = parentMatrix × item.Matrix, so the item's own
                // transform applies first: with a parent translate of (10,0) and an item scale of
                // 2, the point (1,0) goes to (2,0) and then to (12,0).
                SKMatrix parentMatrix2 = parentMatrix.PreConcat(item.Matrix);

                S3_Shape shape = new S3_Shape();
                // Both enums are cast through int, so the editor's numbering must match
                // S3_InternalTypes.
                S3_InternalTypes internalShapeType = (S3_InternalTypes)(int)item.InternalShapeType;

                // A general polygon with children is exported as a group, so its children are
                // recursed into below.
                if (item.Children.Count > 0 && internalShapeType == S3_InternalTypes.it_polygonGeneral)
                {
                    internalShapeType = S3_InternalTypes.it_group;
                }

                S3_InternalShape internalShape = new S3_InternalShape();
                // The cases below cast InternalShape to a specific subclass, which relies on
                // GetInstance returning that subclass for the type. The shape type stays vector
                // unless the letter or text case changes it.
                shape.InternalShape = internalShape.GetInstance(internalShapeType);
                shape.ShapeType = S3_ShapeType.vector;
                // copy marks the cases whose path and properties are filled in by the shared block
                // after the switch.
                bool copy = false;

                switch (internalShapeType)
                {
                    case S3_InternalTypes.it_polygonRect:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_polygonGeneral:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_polygonLine:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_polygonFreehand:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_group:
                        {
                            S3_InternalShapeGroup shapeSubType = (S3_InternalShapeGroup)shape.InternalShape;

                            // The recursion exports the item's own children under parentMatrix2,
                            // using the same selection filter.
                            shapeSubType.Group = ExportStudio3(item, selection, parentMatrix2);
                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_letter:
                        {
                            // Properties are created first because the letter properties are hung
                            // on them further down.
                            shape.InternalShape.ShapeProperties = CreateS3ShapeProperties(item);

                            S3_InternalShapePolyLetter shapeSubType = (S3_InternalShapePolyLetter)shape.InternalShape;
                            S3_ShapePropertiesLetter letterProperties = new S3_ShapePropertiesLetter();

                            shapeSubType.Character = item.LetterStyle.Character;
                            shapeSubType.Name = item.Name;

                            // Whitespace characters get no outline, so their tempPath is not set
                            // here.
                            if (Char.IsWhiteSpace((char)shapeSubType.Character) == false)
                            {
                                // The path is copied before Transform, so the item's own path
                                // stays unchanged. The transformed copy in tempPath is what
                                // ReformatText later puts on the shape, while the shared copy
                                // block sets the internal bezier path again from the untransformed
                                // item path.
                                SKPath path = new SKPath(item.Path.Path);
                                path.Transform(parentMatrix2);
                                shapeSubType.tempPath = path;
                                shapeSubType.SetBezierPath(path);
                                shapeSubType.BezExists = true;
                            }

                            letterProperties.Family = item.LetterStyle.Family;
                            letterProperties.Style = item.LetterStyle.Style;
                            letterProperties.TextScale = item.LetterStyle.TextScale;
                            letterProperties.TextSize = item.LetterStyle.TextSize;

                            shapeSubType.ShapeProperties.ShapePropertiesLetter = letterProperties;
                            shape.InternalShape = shapeSubType;
                            shape.ShapeType = S3_ShapeType.letter;
                            // With ShapeType set to letter, the shared block after the switch
                            // copies path and flags but keeps these letter properties instead of
                            // rebuilding them.
                            copy = true;
                            break;
                        }
                    case S3_InternalTypes.it_text:
                        {
                            S3_InternalShapeText shapeSubType = (S3_InternalShapeText)shape.InternalShape;
                            // For a placeholder, the matrix already on the new internal shape is
                            // combined with PlaceHolderMatrix; otherwise the item's matrix is used
                            // as is.
                            shapeSubType.Matrix = item.PlaceHolder ? shapeSubType.Matrix.PreConcat(item.PlaceHolderMatrix) : item.Matrix;

                            shapeSubType.Group = ExportStudio3(item, selection, parentMatrix2);

                            //Reformat
                            shapeSubType.Group = ReformatText(shapeSubType.Group);

                            shapeSubType.ShapeProperties = CreateS3ShapeProperties(item);

                            // Properties are set after the group is reformatted, and the text
                            // sub-properties are created when CreateS3ShapeProperties leaves them
                            // null.
                            if (shapeSubType.ShapeProperties.ShapePropertiesText == null)
                            {
                                shapeSubType.ShapeProperties.ShapePropertiesText = new S3_ShapePropertiesText();
                            }

                            // The origin is the translation of the item's first child; with no
                            // children the origin keeps its prior value.
                            if (item.Children.Count > 0)
                                shapeSubType.Origin = new S3_Vertex(item.Children[0].Matrix.TransX, item.Children[0].Matrix.TransY);

                            shape.InternalShape = shapeSubType;
                            shape.ShapeType = S3_ShapeType.text;
                            // Text leaves copy false, so the shared path and property block does
                            // not run for it.
                            break;
                        }
                    case S3_InternalTypes.it_autoRoundRect:
                        {
                            copy = true;
                            S3_InternalShapeAutoRoundRect shapeSubType = (S3_InternalShapeAutoRoundRect)shape.InternalShape;
                            // Auto shapes keep their parameter dictionary; copy true also brings
                            // over the path and the rebuilt properties.
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_autoPolygon:
                        {
                            copy = true;
                            S3_InternalShapeAutoPolygon shapeSubType = (S3_InternalShapeAutoPolygon)shape.InternalShape;
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_autoRing:
                        {
                            copy = true;
                            S3_InternalShapeAutoRing shapeSubType = (S3_InternalShapeAutoRing)shape.InternalShape;
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_autoArc:
                        {
                            copy = true;
                            S3_InternalShapeAutoArc shapeSubType = (S3_InternalShapeAutoArc)shape.InternalShape;
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_autoGrow:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_autoShape:
                        {
                            copy = true;
                            S3_InternalShapeAuto shapeSubType = (S3_InternalShapeAuto)shape.InternalShape;
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_autoDimension:
                        {
                            copy = true;
                            S3_InternalShapeAutoDimension shapeSubType = (S3_InternalShapeAutoDimension)shape.InternalShape;
                            shapeSubType.AutoParams = item.AutoParams;

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    // it_autoBlank sets neither copy nor anything else, so only the common fields
                    // below reach the exported shape.
                    case S3_InternalTypes.it_autoBlank:
                        break;
                    case S3_InternalTypes.it_polygonLinearFreehand:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_rhinestone:
                        copy = true;
                        break;
                    case S3_InternalTypes.it_warp:
                        // Replaces the instance from GetInstance with a fresh warp shape; no group
                        // or path is exported for it.
                        shape.InternalShape = new S3_InternalShapeWarp();
                        break;
                    case S3_InternalTypes.it_warpGen:
                        {
                            S3_InternalShapeWarpGen shapeSubType = (S3_InternalShapeWarpGen)shape.InternalShape;
                            shapeSubType.Group = ExportStudio3(item, selection, parentMatrix2);

                            // Without a patch the warp generator keeps its defaults.
                            if (item.BezPatch != null)
                            {
                                shapeSubType.Points = item.BezPatch;
                                // Each patch spans Degree + 1 = 4 points per side, so a BezPatch
                                // of size [8,4] gives Columns = 8 / 4 = 2 and Rows = 4 / 4 = 1.
                                // Dimension 0 gives columns and dimension 1 gives rows.
                                shapeSubType.Degree = 3;
                                shapeSubType.Rows = shapeSubType.Points.GetLength(1) / (shapeSubType.Degree + 1);
                                shapeSubType.Columns = shapeSubType.Points.GetLength(0) / (shapeSubType.Degree + 1);
                            }

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                    case S3_InternalTypes.it_advancedRhinestone:
                        {
                            S3_InternalShapeAdvancedRhinestone shapeSubType = (S3_InternalShapeAdvancedRhinestone)shape.InternalShape;
                            shapeSubType.Group = ExportStudio3(item, selection, parentMatrix2);
                            shapeSubType.ShapeProperties = CreateS3ShapeProperties(item);
                            // The remaining settings come from the item's AutoParams strings
                            // through FromDictionary.
                            shapeSubType.FromDictionary(item.AutoParams);

                            shape.InternalShape = shapeSubType;
                            break;
                        }
                }

                // Assigned after the switch so that the remapped group type is the one stored.
                shape.InternalShapeType = internalShapeType;

                // A placeholder's stored matrix is item.Matrix combined with PlaceHolderMatrix,
                // with PlaceHolderMatrix applying first.
                shape.Matrix = item.PlaceHolder ? item.Matrix.PreConcat(item.PlaceHolderMatrix) : item.Matrix;
                S3_Debug.Property("Matrix:", S3_Debug.matrixToString(shape.Matrix));

                shape.Selected = item.Selected;
                shape.Deleted = item.Deleted;
                shape.Visible = item.Visible;
                shape.Name = item.Name;
                shape.IsNote = item.Note;
                shape.Parallelogram = new S3_Parallelogram(item.Parallelogram.Origin, item.Parallelogram.VecX, item.Parallelogram.VecY);
                S3_Debug.Property("Parallelogram:", item.Parallelogram.Origin.ToString() + ", " + item.Parallelogram.VecX.ToString() + ", " + item.Parallelogram.VecY.ToString());

                // Copies store0, store1, … in order and stops at the first missing index, so with
                // store0, store1 and store3 present only the first two are exported.
                for (int i = 0; item.AutoParams.ContainsKey("store" + i); i++)
                {
                    item.AutoParams.TryGetValue("store" + i, out string? stored);
                    shape.Storage.Add("store" + i, stored);
                }

                if (copy)
                {
                    // Path and flags are set on whatever properties the case left in place.
                    shape.InternalShape.SetBezierPath(item.Path.Path);
                    shape.InternalShape.ShapeProperties.Flags = item.s3flags;

                    // For vector shapes the properties are rebuilt from the item's paint, which
                    // replaces the object the flags were just written to. The flags are written
                    // again only when non-zero.
                    if (shape.ShapeType == S3_ShapeType.vector)
                    {
                        shape.InternalShape.ShapeType = shape.ShapeType;
                        shape.InternalShape.ShapeProperties = CreateS3ShapeProperties(item);
                        if (item.s3flags != 0)
                            shape.InternalShape.ShapeProperties.Flags = item.s3flags;
                    }

                    // BezExists follows the item's point count, overriding any value set in the
                    // switch, and BezPath is set only when there are points.
                    shape.InternalShape.ShapeProperties.BezExists = item.Path.Path.PointCount > 0;

                    if (shape.InternalShape.ShapeProperties.BezExists)
                    {
                        shape.BezPath = item.Path.Path;
                    }
                }

                // Shapes with copy false, such as groups, text and warps, are added without this
                // path step.
                shapes.Shapes.Add(shape);
            }
            S3_Debug.GroupEnd();
            return shapes;
        }

        /// <summary>
        /// Builds a new list from the letters of a text group. Unless the first letter already has
        /// character 0, a copy of it with character 0, no name and an empty path is put in front.
        /// Each letter then gets either its transformed outline and bounds or an empty path and its
        /// letter parallelogram. Every child must be an S3_InternalShapePolyLetter, or the casts
        /// throw.
        /// </summary>
        static S3_ShapeA ReformatText(S3_ShapeA text)
        {
            S3_ShapeA shapes = new S3_ShapeA();

            // An empty group is returned as given, not as the new list.
            if (text.Count == 0)
                return text;

            // The first letter is copied through the copy constructor, so setting its character to
            // 0 below works on the new object, not on the first letter.
            S3_InternalShapePolyLetter letter0sub = new S3_InternalShapePolyLetter((S3_InternalShapePolyLetter)text.Shapes[0].InternalShape);

            //Add Space
            if (letter0sub.Character != 0)
            {
                letter0sub.Character = 0;
                letter0sub.SetBezierPath(new SKPath());
                letter0sub.BezExists = false;

                // The shape wrapper is also built from the first shape, then given an empty name,
                // an empty path and the zeroed letter.
                S3_Shape space = new S3_Shape(text.Shapes[0])
                {
                    Name = "",
                    BezPath = new SKPath(),
                    InternalShape = letter0sub
                };

                shapes.Shapes.Add(space);
            }

            //Reformat Shapes
            foreach (var shape in text.Shapes)
            {
                // The input shapes themselves are changed and reused, not copied.
                S3_InternalShapePolyLetter lettersub = (S3_InternalShapePolyLetter)shape.InternalShape;

                if (lettersub.Character == 10) //switch to CR
                {
                    lettersub.Character = 13;
                }

                // tempPath is read only for non-whitespace characters, which ExportStudio3 gave a
                // transformed path. Whitespace characters and empty outlines get a copy of the
                // letter's parallelogram instead.
                if (Char.IsWhiteSpace((char)lettersub.Character) == false && lettersub.tempPath.PointCount > 0)
                {
                    shape.BezPath = lettersub.tempPath;
                    shape.Bounds = lettersub.tempPath.Bounds;
                }
                else
                {
                    shape.BezPath = new SKPath();
                    shape.Parallelogram = new S3_Parallelogram(lettersub.Parallelogram);
                }

                // Set for every letter, including those left with an empty path.
                lettersub.BezExists = true;
                shapes.Shapes.Add(shape);
            }

            return shapes;
        }

        /// <summary>
        /// Builds Studio 3 properties from the editor paint. Transparency is (255 − alpha) / 255,
        /// so alpha 255 gives 0 and alpha 51 gives 204 / 255 = 0.8. The fill class picks filltype
        /// 1, 2 or 5; any other fill leaves fillType and filltype unset. Effects and dashes are
        /// added only when present.
        /// </summary>
        static S3_ShapeProperties CreateS3ShapeProperties(TalnoZo.Path.SCShape scshape)
        {
            S3_ShapePropertiesProps props = new S3_ShapePropertiesProps
            {
                type = (byte)scshape.ShapeType,
                fillColor = new S3_Color(scshape.Paint.FillColor),
                fill_transparency = (255 - scshape.Paint.FillColor.Alpha) / 255.0f,
                lineColor = new S3_Color(scshape.Paint.StrokeColor),
                line_transparency = (255 - scshape.Paint.StrokeColor.Alpha) / 255.0f,
                line_thickness = scshape.Paint.StrokeWidth
            };

            if (scshape.Paint.Fill is TalnoZo.Path.SCFillSolid)
            {
                props.fillType = new S3_FillColor(new S3_Color(scshape.Paint.FillColor));
                props.filltype = 1;
            }
            else if (scshape.Paint.Fill is TalnoZo.Path.SCFillGradient)
            {
                var fill = (TalnoZo.Path.SCFillGradient)scshape.Paint.Fill;
                props.fillType = new S3_GradientColourA(fill.GradientColors);
                props.filltype = 2;
            }
            else if (scshape.Paint.Fill is TalnoZo.Path.SCFillImage)
            {
                var fill = (TalnoZo.Path.SCFillImage)scshape.Paint.Fill;
                props.fillType = new S3_TiledPictureRef(fill.BitmapRef);
                props.filltype = 5;

                // Only the image's UV matrix goes into the pre matrix; the main and post matrices
                // start as identity.
                props.uvprematrix = new S3_Matrix3x3(fill.UVMatrix);


                props.uvmatrix = new S3_Matrix3x3(SKMatrix.Identity);
                props.uvpostmatrix = new S3_Matrix3x3(SKMatrix.Identity);

            }

            if (scshape.ShapeEffects.Count > 0)
            {
                props.effects = new S3_ShapePropertiesEffectsA(scshape.ShapeEffects);
            }

            // Both the stroke and its dash pattern must be non-null for a dash style to be
            // written.
            if (scshape.Paint.Stroke != null)
            {
                if (scshape.Paint.Stroke.DashPattern != null)
                {
                    props.dash = new S3_DashStyle(scshape.Paint.Stroke.DashPattern.pattern, scshape.Paint.Stroke.DashPattern.dashOffset);
                }
            }

            return new S3_ShapeProperties(props);
        }

        /// <summary>
        /// Returns the editor shapes for one level of the list, recursing for groups, text, warp
        /// generators and advanced rhinestones; a null list gives an empty one. letterparent keeps
        /// a copy of the previous letter so that a change of vertical position can mark a line
        /// break; each recursive call has its own. A shape is added only when it ends with points,
        /// children or a letter.
        /// </summary>
        public static List<TalnoZo.Path.SCShape> ImportStudio3(S3_ShapeA shapeA, Dictionary<string, SKImage> ImageDict)
        {
            S3_Debug.Group("Import");

            List<TalnoZo.Path.SCShape> scshapes = new List<TalnoZo.Path.SCShape>();
            if (shapeA == null)
                return scshapes;
            TalnoZo.Path.SCShape letterparent = null;
            for (int i = 0; i < shapeA.Count; i++)
            {
                S3_Shape shape = shapeA.Shapes[i];
                TalnoZo.Path.SCShape scshape = new TalnoZo.Path.SCShape();

                scshape.ShapeType = (TalnoZo.Path.SCShapeType)shape.ShapeType;
                S3_InternalTypes shapeType = (S3_InternalTypes)shape.InternalShapeType;
                scshape.InternalShapeType = (uint)shapeType;

                scshape.Matrix = shape.Matrix;

                S3_Debug.Property("Matrix:", S3_Debug.matrixToString(shape.Matrix));

                scshape.Selected = shape.Selected;
                scshape.Deleted = shape.Deleted;
                scshape.Visible = shape.Visible;
                scshape.Name = shape.Name;
                // Reads the flags through InternalShape, so every shape in the list needs a
                // non-null internal shape at this point.
                scshape.s3flags = shape.InternalShape.ShapeProperties.Flags;

                scshape.Parallelogram = new TalnoZo.Path.SCParallelogram(shape.Parallelogram.SKOrigin, shape.Parallelogram.SKPX, shape.Parallelogram.SKPY);
                scshape.Note = shape.IsNote;
                // PayForLevel starts at 0; warp generators set 1, and auto shapes, advanced
                // rhinestones and conical warps set 2.
                scshape.PayForLevel = 0;
                scshape.IsAdvRhinestone = shape.IsAdvRhinestone;
                bool copy = false;
                switch (shapeType)
                {
                    case S3_InternalTypes.it_group:
                        {
                            // copy true keeps the general path-building block below from running
                            // for this container.
                            copy = true;
                            S3_InternalShapeGroup shapesub = (S3_InternalShapeGroup)shape.InternalShape;
                            CreateSCShapeProperties(scshape, shapesub.ShapeProperties, shape.Matrix);

                            //Recursive
                            List<TalnoZo.Path.SCShape> children = ImportStudio3(shapesub.Group, ImageDict);
                            foreach (var child in children)
                            {
                                scshape.Children.Add(child);
                            }
                            break;
                        }
                    case S3_InternalTypes.it_letter:
                        {
                            S3_InternalShapePolyLetter shapesub = (S3_InternalShapePolyLetter)shape.InternalShape;
                            CreateSCShapeProperties(scshape, shapesub.ShapeProperties, shape.Matrix);

                            S3_ShapePropertiesLetter letterprops = shapesub.ShapeProperties.ShapePropertiesLetter;
                            // Only an empty style is rebuilt from the flags: Bold and Italic
                            // together give "bold Italic " with a trailing space.
                            if (letterprops.Style == "")
                            {
                                if (letterprops.Bold)
                                    letterprops.Style += "bold ";
                                if (letterprops.Italic)
                                    letterprops.Style += "Italic ";
                            }

                            scshape.LetterStyle = new TalnoZo.Path.SCShapeLetterStyle(Convert.ToChar(shapesub.Character), letterprops.Family, letterprops.Style);

                            scshape.LetterStyle.TextScale = letterprops.TextScale;
                            scshape.LetterStyle.TextSize = letterprops.TextSize;

                            // A letter whose y translation differs from the previous letter's is
                            // flagged as a fake line feed; the test is exact float inequality.
                            if (null != letterparent)
                            {
                                if (letterparent.Matrix.TransY != scshape.Matrix.TransY)
                                {
                                    scshape.LetterStyle.IsFakeLF = true;
                                }
                            }

                            // The copy is taken before the translation is stripped, so the next
                            // letter is compared against this letter's original TransY.
                            letterparent = new TalnoZo.Path.SCShape(scshape);

                            // Post-concatenating the negated translation cancels it while keeping
                            // scale and rotation: a matrix translated by (30,12) ends with
                            // translation (0,0).
                            scshape.Matrix = scshape.Matrix.PostConcat(SKMatrix.CreateTranslation(-scshape.Matrix.TransX, -scshape.Matrix.TransY));

                            // copy stays false for letters, so the general block below also runs
                            // and sets their path and paint again from the shape.
                            TalnoZo.Path.SCShapeCreate.CreateLetterShape(scshape);
                            break;
                        }
                    case S3_InternalTypes.it_text:
                        {
                            copy = true;
                            S3_InternalShapeText shapesub = (S3_InternalShapeText)shape.InternalShape;
                            CreateSCShapeProperties(scshape, shapesub.ShapeProperties, shape.Matrix);

                            scshape.TextStyle = new TalnoZo.Path.SCShapeTextStyle();
                            scshape.TextStyle.Origin = shapesub.Origin.AsSKPoint();

                            List<TalnoZo.Path.SCShape> children = ImportStudio3(shapesub.Group, ImageDict);

                            scshape.AddChildren(children);

                            // The text's matrix moves into PlaceHolderMatrix and the shape itself
                            // gets identity, the same pattern the advanced rhinestone and general
                            // placeholder branches use.
                            scshape.IsTextShape = true;
                            scshape.PlaceHolder = true;
                            scshape.PlaceHolderMatrix = shape.Matrix;
                            scshape.Matrix = SKMatrix.Identity;

                            break;
                        }
                    case S3_InternalTypes.it_autoRoundRect:
                        {
                            S3_InternalShapeAutoRoundRect shapesub = (S3_InternalShapeAutoRoundRect)shape.InternalShape;

                            // A null internal shape casts to null without throwing, so this check
                            // skips it; a shape of another class would still make the cast throw.
                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            break;
                        }
                    case S3_InternalTypes.it_autoPolygon:
                        {
                            S3_InternalShapeAutoPolygon shapesub = (S3_InternalShapeAutoPolygon)shape.InternalShape;

                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            break;
                        }
                    case S3_InternalTypes.it_autoRing:
                        {
                            S3_InternalShapeAutoRing shapesub = (S3_InternalShapeAutoRing)shape.InternalShape;

                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            break;
                        }
                    case S3_InternalTypes.it_autoArc:
                        {
                            S3_InternalShapeAutoArc shapesub = (S3_InternalShapeAutoArc)shape.InternalShape;

                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            break;
                        }
                    case S3_InternalTypes.it_autoShape:
                        {
                            S3_InternalShapeAuto shapesub = (S3_InternalShapeAuto)shape.InternalShape;

                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            scshape.PayForLevel = 2;
                            break;
                        }
                    case S3_InternalTypes.it_autoDimension:
                        {
                            S3_InternalShapeAutoDimension shapesub = (S3_InternalShapeAutoDimension)shape.InternalShape;

                            if (shapesub != null)
                            {
                                scshape.AutoParams = shapesub.AutoParams;
                            }
                            break;
                        }
                    // Only the cast is done; with copy false the general block builds the path and
                    // paint.
                    case S3_InternalTypes.it_warp:
                        {
                            var shapesub = (S3_InternalShapeWarp)shape.InternalShape;
                            break;
                        }
                    case S3_InternalTypes.it_warpGen:
                        {
                            // The warp generator is read through the S3_InternalShapeWarp type for
                            // its properties, group and points.
                            S3_InternalShapeWarp shapesub = (S3_InternalShapeWarp)shape.InternalShape;
                            CreateSCShapeProperties(scshape, shapesub.ShapeProperties, shape.Matrix);

                            copy = true;
                            List<TalnoZo.Path.SCShape> children = ImportStudio3(shapesub.Group, ImageDict);
                            scshape.AddChildren(children);

                            scshape.BezPatch = shapesub.Points;
                            scshape.PayForLevel = 1;
                            break;
                        }
                    case S3_InternalTypes.it_advancedRhinestone:
                        {
                            S3_InternalShapeAdvancedRhinestone shapesub = (S3_InternalShapeAdvancedRhinestone)shape.InternalShape;
                            CreateSCShapeProperties(scshape, shapesub.ShapeProperties, shape.Matrix);

                            copy = true;
                            // Settings travel to the editor as a string dictionary through
                            // ToDictionary, the reverse of FromDictionary in export.
                            scshape.AutoParams = shapesub.ToDictionary();

                            List<TalnoZo.Path.SCShape> children = ImportStudio3(shapesub.Group, ImageDict);
                            scshape.AddChildren(children);

                            scshape.IsScaleLocked = true;
                            scshape.PlaceHolder = true;
                            scshape.PlaceHolderMatrix = shape.Matrix;
                            scshape.Matrix = SKMatrix.Identity;
                            scshape.PayForLevel = 2;
                            break;
                        }
                    case S3_InternalTypes.it_warpConical:
                        {
                            scshape.PayForLevel = 2;
                            break;
                        }
                }

                // Shapes not handled as containers get their path and paint from the S3 shape;
                // template shapes get neither.
                if (copy == false)
                {
                    if (shape.InternalShape != null)
                    {
                        if (shapeType != S3_InternalTypes.it_template)
                        {
                            scshape.Path = new TalnoZo.Path.SCPath(shape.GetSKPath());

                            // Path is set before the properties so that CreateFill can size a
                            // gradient from the path bounds.
                            CreateSCShapeProperties(scshape, shape.GetShapeProperties(), shape.Matrix);

                            if (shape.IsPlaceHolder)
                            {
                                scshape.PlaceHolder = true;
                                scshape.PlaceHolderMatrix = shape.Matrix;
                                scshape.Matrix = SKMatrix.Identity;
                            }

                            // Some auto shapes have their path rebuilt from parameters: subtype
                            // selects roundrect or arc, and sub_class selects nativity or
                            // lightning. When both keys match a case, the sub_class result is kept
                            // because it runs second.
                            if (scshape.AutoParams.Count > 0)
                            {
                                string subtype = "";
                                if (scshape.AutoParams.TryGetValue("subtype", out subtype))
                                {
                                    switch (subtype)
                                    {
                                        case "roundrect":
                                            scshape.Path = CreateAutoRoundRect(scshape.AutoParams);
                                            break;
                                        case "arc":
                                            scshape.Path = CreateAutoArc(scshape.AutoParams);
                                            break;
                                    }
                                }

                                if (scshape.AutoParams.TryGetValue("sub_class", out subtype))
                                {
                                    switch (subtype)
                                    {
                                        case "nativity":
                                            scshape.Path = CreateAutoNativity(scshape.AutoParams);
                                            break;
                                        case "lightning":
                                            scshape.Path = CreateAutoLightning(scshape.AutoParams);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Dictionary.Add needs each storage key to be absent from AutoParams at this
                // point, or it throws.
                foreach (var storage in shape.Storage)
                {
                    scshape.AutoParams.Add(storage.Key, storage.Value);
                }

                // Empty shapes without children or a letter are dropped; BoundsRefresh runs only
                // for the shapes that are kept.
                if (scshape.Path.Points.Count > 0 || scshape.Children.Count > 0 || scshape.IsLetterShape)
                {
                    scshape.BoundsRefresh();
                    S3_Debug.Property("Parallelogram:", scshape.Parallelogram.Origin.ToString() + ", " + scshape.Parallelogram.VecX.ToString() + ", " + scshape.Parallelogram.VecY.ToString());

                    scshapes.Add(scshape);
                }
            }
            S3_Debug.GroupEnd();

            return scshapes;
        }

        static TalnoZo.Path.SCPath CreateAutoRoundRect(Dictionary<string, string> dict)
        {
            // p1 gives left and top and p2 gives right and bottom, each stored as "x,y": p1 "0,0"
            // and p2 "100,50" give a 100 × 50 rectangle with corner radii x and y.
            SKPoint p1 = GetSKPoint(dict, "p1");
            SKPoint p2 = GetSKPoint(dict, "p2");
            float x = GetFloat(dict, "x");
            float y = GetFloat(dict, "y");
            return new TalnoZo.Path.SCPath(TalnoZo.Path.SCPathCreate.RoundRect(new SKRect(p1.X, p1.Y, p2.X, p2.Y), x, y));
        }
        static TalnoZo.Path.SCPath CreateAutoNativity(Dictionary<string, string> dict)
        {
            var p1 = GetSKPoint(dict, "p1");
            var p2 = GetSKPoint(dict, "p2");
            var r = GetFloat(dict, "r");
            var r2 = GetFloat(dict, "r2");
            return new TalnoZo.Path.SCPath();
        }
        static TalnoZo.Path.SCPath CreateAutoLightning(Dictionary<string, string> dict)
        {
            var p1 = GetSKPoint(dict, "p1");
            var p2 = GetSKPoint(dict, "p2");
            var div = GetFloat(dict, "div");
            var t = GetFloat(dict, "thickness");
            var h = GetFloat(dict, "h");
            return new TalnoZo.Path.SCPath();
        }

        /// <summary>
        /// Studio 3 arc
        /// </summary>
        static TalnoZo.Path.SCPath CreateAutoArc(Dictionary<string, string> dict)
        {
            // p1, theta, angle, r1 and r2 are passed to SCPathCreate.Arc in that order.
            var p1 = GetSKPoint(dict, "p1");
            var a = GetFloat(dict, "theta");
            var sw = GetFloat(dict, "angle");
            var r1 = GetFloat(dict, "r1");
            var r2 = GetFloat(dict, "r2");
            var t = GetFloat(dict, "auto_type");
            // r2 survives only for auto_type 3 or 7; any other type, or a missing key that reads
            // as 0, sets it to 0.
            if (t != 3 && t != 7)
                r2 = 0;

            return new TalnoZo.Path.SCPath(TalnoZo.Path.SCPathCreate.Arc(p1, a, sw, r1, r2));
        }

        /// <summary>
        /// Replaces the shape's paint with one built from the Studio 3 properties; null properties
        /// leave the shape untouched. Dash, fill and effects are layered on in that order.
        /// </summary>
        static void CreateSCShapeProperties(TalnoZo.Path.SCShape scshape, S3_ShapeProperties shapeProperties, SKMatrix matrix)
        {
            if (shapeProperties != null)
            {
                scshape.Paint = new TalnoZo.Path.SCPaint();

                scshape.Paint.FillPaint = shapeProperties.FillAsSKPaint;
                scshape.Paint.StrokePaint = shapeProperties.LineAsSKPaint;

                scshape.ShapeEffects = shapeProperties.ShapePropertyEffects;

                if (shapeProperties.hasDashes)
                {
                    S3_DashStyle dash = shapeProperties.GetDashStyle;
                    // Dash width is the line thickness clamped to at least 1, so 0.3 becomes 1 and
                    // 2.5 stays 2.5.
                    scshape.Paint.Stroke.DashPattern = new TalnoZo.Path.SCDashPattern(dash.dashes, shapeProperties.GetDashOffset, shapeProperties.LineThickness < 1 ? 1 : shapeProperties.LineThickness);
                }

                // CreateFill runs only when setting FillPaint left a fill on the paint.
                if (scshape.Paint.Fill != null)
                {
                    CreateFill(scshape, shapeProperties, matrix);
                }

                if (scshape.ShapeEffects.Count > 0)
                    CreateShapeEffect(scshape);
            }
        }

        /// <summary>
        /// Image fills are placed with the shape matrix and the UV pre matrix. Gradient fills run
        /// vertically at x 0, from the top to the bottom of the current path bounds, through the UV
        /// matrix, with one colour per gradient entry. Other fill types leave the paint as it is.
        /// </summary>
        static void CreateFill(TalnoZo.Path.SCShape scshape, S3_ShapeProperties shapeProperties, SKMatrix matrix)
        {
            S3_FillType fillType = shapeProperties.FillType;

            if (fillType is S3_TiledPictureRef)
            {
                S3_TiledPictureRef? pictureref = fillType as S3_TiledPictureRef;
                if (pictureref != null)
                {
                    SKMatrix uvPost = shapeProperties.UVPostMatrix;
                    SKMatrix uvPre = shapeProperties.UVPreMatrix;
                    SKMatrix uvAll = shapeProperties.UVMatrix;

                    scshape.Paint.SetFillImage(pictureref.ToString(), matrix, uvPre);
                }
            }
            else if (fillType is S3_GradientColourA)
            {
                S3_GradientColourA gradient = (S3_GradientColourA)fillType;
                if (gradient != null)
                {
                    List<SKColor> colors = new List<SKColor>();
                    foreach (var c in gradient.GradientColours)
                    {
                        colors.Add(c.colour.AsSKColor());
                    }
                    // The gradient spans whatever path the shape holds when this runs, so Path
                    // must be set first for the gradient to cover the shape.
                    scshape.Paint.SetFillGradient(colors, new SKPoint(0, scshape.Path.Path.Bounds.Top), new SKPoint(0, scshape.Path.Path.Bounds.Bottom), shapeProperties.UVMatrix);
                }
            }
        }

        /// <summary>
        /// Maps the last effect to a stroke fill. theta is multiplied by 57.2958 (180/π) to turn
        /// radians into degrees, so 0.5 gives about 28.65. Hatch uses vertical lines when sweep is
        /// 0 and cross hatch otherwise, Merge uses horizontal lines and Concentric a spiral;
        /// Sketch, ZigZag and unknown types change nothing.
        /// </summary>
        static void CreateShapeEffect(TalnoZo.Path.SCShape scshape)
        {
            string effectType = GetEffectParamString(scshape, "Type");

            if (effectType != null)
            {
                float theta = GetEffectParamFloat(scshape, "theta", 0) * 57.2958f;
                float spacing = GetEffectParamFloat(scshape, "spacing", 0);
                float sweep = GetEffectParamFloat(scshape, "sweep", 0);

                switch (effectType)
                {
                    case "Hatch":
                        {
                            if (sweep == 0)
                            {
                                scshape.Paint.SetStrokeFill(TalnoZo.Path.SCFillType.VerticalLineMask, spacing, theta);
                            }
                            else
                            {
                                scshape.Paint.SetStrokeFill(TalnoZo.Path.SCFillType.CrossHatchMask, spacing, theta);
                            }
                            break;
                        }
                    case "Merge":
                        {
                            scshape.Paint.SetStrokeFill(TalnoZo.Path.SCFillType.HorizontalLineMask, spacing, theta);
                            break;
                        }
                    case "Concentric":
                        {
                            scshape.Paint.SetStrokeFill(TalnoZo.Path.SCFillType.Spiral, spacing, theta);
                            break;
                        }
                    case "Sketch":
                    case "ZigZag":
                        {
                            break;
                        }
                    case "Rhinestones":
                        {
                            // Only the lfill style is applied. The fill takes gap and radius × 2
                            // as its two values, so the defaults give 1 and 10, and the stroke
                            // edge is removed.
                            float radius = GetEffectParamFloat(scshape, "rhinestone_radius", 5f);
                            float gap = GetEffectParamFloat(scshape, "rhinestone_gap", 1f);
                            var style = GetEffectParamString(scshape, "rhinestone_style");
                            var type = GetEffectParamString(scshape, "rhinestone_typeid");

                            if (style == "lfill")
                            {
                                scshape.Paint.SetStrokeFill(TalnoZo.Path.SCFillType.Rhinestones, gap, radius * 2, null, null);
                                scshape.Paint.Stroke.StrokeEdge = null;
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Reads from the last effect only. Last throws on an empty list, which the Count check in
        /// CreateSCShapeProperties rules out on this path. A missing key gives "".
        /// </summary>
        static string GetEffectParamString(TalnoZo.Path.SCShape scshape, string key)
        {
            scshape.ShapeEffects.Last().TryGetValue(key, out string? value);
            return value != null ? value : "";
        }

        static float GetEffectParamFloat(TalnoZo.Path.SCShape scshape, string key, float defval)
        {
            var result = GetEffectParamString(scshape, key);
            // An empty string gives the default; anything else is parsed with the invariant
            // culture, so "0.5" reads the same in every locale and text that is not a number
            // throws FormatException.
            return result == "" ? defval : Convert.ToSingle(result, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses an "x,y" value: "10.5,20" gives (10.5, 20). A missing key, or a value that does
        /// not split into exactly two parts such as "1,2,3", gives (0, 0). Parts are parsed with
        /// the invariant culture and throw on non-numbers.
        /// </summary>
        static SKPoint GetSKPoint(Dictionary<string, string> dict, string key)
        {
            if (dict.TryGetValue(key, out string? value))
            {
                string[] points = value.Split(',');
                if (points.Length == 2)
                {
                    return new SKPoint(Convert.ToSingle(points[0], CultureInfo.InvariantCulture), Convert.ToSingle(points[1], CultureInfo.InvariantCulture));
                }
            }
            return new SKPoint();
        }

        /// <summary>
        /// An empty value gives defval, while a missing key gives 0 whatever defval is; every
        /// caller here leaves defval at 0, so both cases give 0.
        /// </summary>
        static float GetFloat(Dictionary<string, string> dict, string key, float defval = 0)
        {
            if (dict.TryGetValue(key, out string? value))
            {
                return value == "" ? defval : Convert.ToSingle(value, CultureInfo.InvariantCulture);
            }
            return 0;
        }
    }
}
