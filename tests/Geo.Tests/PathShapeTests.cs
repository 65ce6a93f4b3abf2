/*
 * Checks shape trees of the path library: a group saved and read back, selected shapes transformed
 * with bounds that follow, shapes moved into a layer, grouping and ungrouping, reordering, and
 * undo and redo. Rect builds a filled rectangle shape, and Scene puts shapes under a new root on
 * which the selection operations act. AssertRect compares to three decimal places because
 * transforms leave floating-point error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using TalnoZo.Path;
using Xunit;

namespace Geo.Tests
{
    public class PathShapeTests
    {
        private static SCShape Rect(float l, float t, float r, float b) =>
            new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(l, t, r, b))), SKColors.Red, SKColors.Black);

        private static SCShape Scene(params SCShape[] shapes)
        {
            var root = new SCShape();
            foreach (var s in shapes)
                root.AddChild(s);
            return root;
        }

        private static void AssertRect(SKRect expected, SKRect actual)
        {
            Assert.Equal(expected.Left, actual.Left, 3);
            Assert.Equal(expected.Top, actual.Top, 3);
            Assert.Equal(expected.Right, actual.Right, 3);
            Assert.Equal(expected.Bottom, actual.Bottom, 3);
        }

        // Saved in the path library's own format, a group comes back whole: each child with its
        // path and fill (a gradient with its ends and colours), bend patch, matrix and centre.
        [Fact]
        public async Task ShapeSavesAndReadsBack()
        {
            var gradient = new SCPaint { Fill = new SCFillGradient(new SKPoint(1, 2), new SKPoint(30, 40), SKMatrix.Identity, new List<SKColor> { SKColors.Red, SKColors.Blue }) };
            // A one-by-one bend patch is enough to check that a patch, when present, is written
            // and read back.
            var bent = new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(0, 0, 20, 10))), gradient) { BezPatch = new SKPoint[,] { { new SKPoint(1, 2) } } };
            var root = Scene(Rect(5, 5, 15, 15), bent);
            root.Matrix = SKMatrix.CreateTranslation(7, 8);
            root.Centre = new SKPoint(3, 4);
            // Points are written to a stream that can't be read, as their codec tells the two apart.
            var file = System.IO.Path.GetTempFileName();
            using (var w = new FileStream(file, FileMode.Create, FileAccess.Write))
                await root.Write(w);

            var back = new SCShape();
            using var r = File.OpenRead(file);
            await back.Read(r);

            Assert.Equal(r.Length, r.Position);
            Assert.Equal(2, back.Children.Count);
            Assert.Equal(SKColors.Red, back.Children[0].Paint.FillColor);
            AssertRect(new SKRect(5, 5, 15, 15), back.Children[0].Path.ToSKPath().Bounds);
            // The first child had no bend patch, and it comes back as null rather than as an empty
            // array.
            Assert.Null(back.Children[0].BezPatch);
            var fill = Assert.IsType<SCFillGradient>(back.Children[1].Paint.Fill);
            Assert.Equal(new SKPoint(30, 40), fill.End);
            Assert.Equal(new[] { SKColors.Red, SKColors.Blue }, fill.GradientColors);
            Assert.Equal(new SKPoint(1, 2), back.Children[1].BezPatch![0, 0]);
            Assert.Equal(7, back.Matrix.TransX);
            Assert.Equal(new SKPoint(3, 4), back.Centre);
        }

        // Select by rectangle, then move, scale, rotate, flip and align the selection; bounds follow.
        [Fact]
        public void SelectionTransformsMoveTheBounds()
        {
            var a = Rect(0, 0, 20, 10);
            var root = Scene(a, Rect(100, 100, 110, 110));

            Assert.Equal(1, root.SelectWithRect(new SKRect(-1, -1, 5, 5)));
            root.MoveSelections(new SKPoint(5, 0));
            AssertRect(new SKRect(5, 0, 25, 10), root.GetRectFromSelections());

            // Scaling by 2 about (5, 0) keeps the left and top edges in place: the 20 by 10
            // rectangle at (5, 0) becomes 40 by 20 and ends at (45, 20).
            root.ScaleSelections(2, 2, new SKPoint(5, 0));
            AssertRect(new SKRect(5, 0, 45, 20), root.GetRectFromSelections());

            // A quarter turn about the rectangle's centre (25, 10) makes it 20 wide and 40 high
            // around the same centre, giving (15, -10, 35, 30).
            root.RotateSelections(MathF.PI / 2, new SKPoint(25, 10));
            AssertRect(new SKRect(15, -10, 35, 30), root.GetRectFromSelections());
            Assert.Equal(MathF.PI / 2, root.GetSelectionRotationAngle(), 3);

            // A triangle flipped about its middle: the corner on the left moves to the right.
            var tri = new SCPath();
            tri.FromSVG("M0 0 L10 0 L0 10 Z");
            var t = new SCShape(tri, SKColors.Red, SKColors.Black) { Selected = true };
            var flipScene = Scene(t);
            // With no arguments the flip mirrors across x = 5, the middle of the triangle, taking
            // its corners (0,0), (10,0), (0,10) to (10,0), (0,0), (10,10).
            flipScene.FlipSelections();
            var flipped = t.GetTransformedPath(t.Matrix);
            Assert.True(flipped.Contains(9, 9));
            Assert.False(flipped.Contains(1, 9));
            // Passing (false, true) mirrors across y = 5 instead, giving corners (10,10), (0,10),
            // (10,0), which hold (8, 8) but not (2, 2).
            flipScene.FlipSelections(false, true);
            flipped = t.GetTransformedPath(t.Matrix);
            Assert.True(flipped.Contains(8, 8));
            Assert.False(flipped.Contains(2, 2));

            root.SetSelections(false);
            a.Selected = true;
            // Only a stays selected, and aligning it left puts its left edge on the target
            // rectangle's left edge, 50.
            root.AlignSelection(new SKRect(50, 50, 200, 200), SCShape.SCAlignPosition.Left);
            Assert.Equal(50, root.GetRectFromSelections().Left, 3);

            // Dragging a handle straight down from the pivot stretches only the height.
            var r = root.GetRectFromSelections();
            // The bottom-left handle is dragged straight down by the selection's height with the
            // top-left corner as pivot, so the height doubles and the width stays the same.
            root.ScaleDragSelections(new SKPoint(r.Left, r.Bottom), new SKPoint(r.Left, r.Bottom + r.Height), new SKPoint(r.Left, r.Top), false);
            AssertRect(new SKRect(r.Left, r.Top, r.Right, r.Bottom + r.Height), root.GetRectFromSelections());

            var box = new SKRect(0, 0, 1, 1);
            // Update grows the rectangle to include the point: (0,0,1,1) with (5,-2) becomes
            // (0,-2,5,1).
            box.Update(new SKPoint(5, -2));
            Assert.Equal(new SKRect(0, -2, 5, 1), box);
        }

        // Selected shapes move, once, to the shape of their layer: the one that matches both ids.
        [Fact]
        public void SelectedShapesMoveIntoTheirLayer()
        {
            // The shape named other shares layer id 2 but has parent layer 9, so only the shape
            // named layer matches both ids (0, 2) passed below.
            SCShape other = Rect(0, 0, 1, 1), layer = Rect(0, 0, 2, 2), moved = Rect(0, 0, 3, 3);
            other.LayerID = 2; other.ParentLayerID = 9;
            layer.LayerID = 2; layer.ParentLayerID = 0;
            moved.Selected = true;
            var root = Scene(other, moved, layer);

            root.InsertShapesIntoLayer(0, 2);
            // The child order does not change; moving into the layer only sets the moved shape's
            // ids and clears its selection.
            Assert.Equal(new[] { other, moved, layer }, root.Children);
            Assert.Equal((2, 0, false), (moved.LayerID, moved.ParentLayerID, moved.Selected));
        }

        // Grouping makes one selected group of copies; ungrouping puts them back where the group was moved.
        [Fact]
        public void GroupAndUngroupKeepGeometry()
        {
            var root = Scene(Rect(0, 0, 10, 10), Rect(20, 0, 30, 10));
            root.SetSelections(true);
            // After Group only one child is visible and not deleted, so the shapes that were
            // grouped no longer count as visible children of root.
            root.Group();

            var group = root.Children.Single(c => c.NotDeletedAndVisible);
            Assert.Equal((uint)SCInternalTypes.Group, group.InternalShapeType);
            Assert.Equal(2, group.Children.Count);
            AssertRect(new SKRect(0, 0, 30, 10), root.GetRectFromSelections());
            Assert.False(root.NoUngroups());

            root.MoveSelections(new SKPoint(5, 5));
            root.Ungroup();
            var parts = root.Children.Where(c => c.NotDeletedAndVisible).ToList();
            Assert.Equal(2, parts.Count);
            Assert.All(parts, p => Assert.True(p.Selected));
            // Ungrouping carries the group's move of (5, 5) into both parts, shifting the joint
            // bounds from (0,0,30,10) to (5,5,35,15), and both parts stay selected.
            AssertRect(new SKRect(5, 5, 35, 15), root.GetRectFromSelections());
            Assert.True(root.NoUngroups());
        }

        // Reorder under the app's names (Front/Back/Forward/Backward).
        [Fact]
        public void ReorderMovesTheSelectedShape()
        {
            SCShape a = Rect(0, 0, 1, 1), b = Rect(0, 0, 2, 2), c = Rect(0, 0, 3, 3);
            var root = Scene(a, b, c);
            string Order() => string.Concat(root.Children.Select(s => s == a ? "a" : s == b ? "b" : "c"));

            a.Selected = true;
            // The last child is frontmost. Front sends a to the end (bca), Backward steps it one
            // place toward the start (bac), Back puts it first (abc), and Forward steps it one
            // place toward the end (bac).
            root.ReorderShapes(SCShapeOrder.Front);
            Assert.Equal("bca", Order());
            root.ReorderShapes(SCShapeOrder.Backward);
            Assert.Equal("bac", Order());
            root.ReorderShapes(SCShapeOrder.Back);
            Assert.Equal("abc", Order());
            root.ReorderShapes(SCShapeOrder.Forward);
            Assert.Equal("bac", Order());
        }

        // Undo and redo swap whole snapshots of the tree; a new change drops what was undone.
        [Fact]
        public void UndoRedoRestoresSnapshots()
        {
            var history = new SCUndoRedoManager();
            var text = SCShapeCreate.CreateTextShape("Ab");
            var scene = Scene(Rect(0, 0, 10, 10), text);
            Assert.Null(history.Undo(scene));

            // Push records the tree as it stands before each change, so the two pushes hold the
            // original state and the moved state.
            history.Push(scene);
            scene.Children[0].Selected = true;
            scene.MoveSelections(new SKPoint(10, 0));
            history.Push(scene);
            scene.DeleteSelections();
            Assert.Equal(2, history.GetRemainingUndoCount());

            // Undo takes the current tree and returns the latest snapshot: first the moved but not
            // yet deleted scene, then the original one.
            var undone = history.Undo(scene);
            Assert.False(undone.Children[0].Deleted);
            AssertRect(new SKRect(10, 0, 20, 10), undone.Children[0].GetBounds);
            undone = history.Undo(undone);
            AssertRect(new SKRect(0, 0, 10, 10), undone.Children[0].GetBounds);
            Assert.Equal("Ab", undone.Children[1].TextStyle?.Text);
            Assert.Null(history.Undo(undone));
            Assert.Equal(0, history.GetRemainingUndoCount());

            // Redo after two undos returns the moved state again, leaving one step that can be
            // undone.
            var redone = history.Redo(undone);
            AssertRect(new SKRect(10, 0, 20, 10), redone.Children[0].GetBounds);
            Assert.Equal(1, history.GetRemainingUndoCount());
            Assert.Equal(2, history.Count());

            history.Push(redone);
            Assert.Equal(2, history.Count());
            Assert.Null(history.Redo(redone));
        }
    }
}
