/*
 * Draws the shared scene in `App.mainscene` on a SkiaSharp canvas, over a cutting mat and media
 * sheet, and turns touches into edits on that scene. Painting sets a scale-and-translate matrix
 * built from `scale` and `pixelOrigin`, then draws shapes through a media-offset matrix that can
 * also mirror them. Touch handling runs the same steps in reverse: it removes the media offset in
 * pixels, converts to vector units and mirrors if needed. One finger drives the edit-box handles
 * (move, rotate, scale, copy, delete) or a rubber-band selection rectangle, with transforms
 * wrapped in undo, and two fingers pan and zoom. Text editing runs separately through
 * `HandleTextTouch`, which keeps `TextHit` (the caret in a scene text shape) in step with the
 * hidden `TextDummy` editor that holds the keyboard text, cursor and selection.
 */
using TalnoZo.Path;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SkiaSharp;
using SceneElements;

using Xamarin.Forms.Internals;
using SkiaSharp.Views.Forms;
using DraveBex.ViewModels;
using DraveBex.ArrangeWidgets;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BRADETO.XamarinFormsUtils.AppState;
using DraveBex.Models;
using DraveBex.ViewModels.Controls;
using TalnoZo.Text.FontManager;
using System.Numerics;
using Xamarin.Essentials;
using Color = SkiaSharp.SKColor;
using DraveBex.Views.Controls;
using TalnoZo.Text;

namespace DraveBex.Views.Controls
{
    public partial class SceneView : SKCanvasView, IDisposable
    {
        /// <summary>
        /// Arrange works the edit-box handles and runs the tap actions on release; ActionPreview
        /// cycles through the shapes under the finger with TouchCycle, and starts a selection
        /// rectangle when nothing is hit.
        /// </summary>
        public enum TouchType { Arrange, ActionPreview }
        /// <summary>
        /// Highlight paths for the selected letters, built in OnTouchTextMoved already in canvas
        /// units with the media offset applied; this list owns them, and ClearTextSelections
        /// disposes them.
        /// </summary>
        List<SKPath> selectedTextRects = new List<SKPath>();
        /// <summary>
        /// Caret index recorded when a press lands in the text being edited; it anchors a drag
        /// selection, and only a release made outside editing clears it.
        /// </summary>
        int? pressCaretIndex;
        /// <summary>
        /// Selected letters form the half-open range [textSelectStart, textSelectEnd), clamped to
        /// the letter count of the edited shape.
        /// </summary>
        int textSelectStart;
        int textSelectEnd;
        /// <summary>
        /// Result of HandleTextTouch for the caller: Continue means text handling did not use the
        /// touch, and the other values report entering or leaving editing, a single tap, a caret
        /// move, a new selection, or (Abort) a release while editing.
        /// </summary>
        public enum TextTouchBehaviour
        {
            Continue, TextTapped, TextEntered, TextExited, Handled, Abort,
            TextCursorMoved
        }
        /// <summary>
        /// Canvas matrix last set by SetupCanvas; it is also handed to the edit box so it can draw
        /// in pixels.
        /// </summary>
        SKMatrix matrix;
        /// <summary>
        /// Linear interpolation: t = 0 gives v0 and t = 1 gives v1; for example my(2, 6, 0.25) =
        /// 0.75·2 + 0.25·6 = 3.
        /// </summary>
        internal static float my(float v0, float v1, float t)
        {
            return (1f - t) * v0 + t * v1;
        }
        /// <summary>
        /// -1 means no first finger is recorded for a pinch; MultiTouchMove stores the id of the
        /// first finger that moves, and ResetTouch clears it.
        /// </summary>
        long firstTouchID = -1;
        /// <summary>
        /// Pixel point of the previous move event, used as the "from" point of each incremental
        /// move, rotate or scale step; firstMove keeps the press point for the tap test on release.
        /// </summary>
        SKPoint lastMove = new SKPoint(0, 0);
        SKPoint firstMove = new SKPoint(0, 0);
        /// <summary>
        /// Y of the horizontal line drawn in AutoCrossCut mode, in canvas units after SetupCanvas
        /// and without the media offset.
        /// </summary>
        public float FeedLength { get; set; }

        /// <summary>
        /// Pixels per vector unit; the constructor replaces it with the display density, and pinch
        /// zoom keeps it within 0.8 to 50.
        /// </summary>
        float scale = 3.0f;

        /// <summary>
        /// True until the first two-finger step of a gesture has run, so that first step only
        /// records reference points and does not pan or zoom.
        /// </summary>
        bool newpress = true;

        /// <summary>
        /// Edit-box handle caught by the current press; it selects what SingleTouchMove and
        /// SingleTouchRelease do.
        /// </summary>
        TouchHandle edhandle = TouchHandle.None;
        RegMarkSettings regMarks;
        /// <summary>
        /// Cursor that TouchCycle advances between shapes under the finger; ClearSelections resets
        /// it to -1.
        /// </summary>
        int lastSelection = -1;

        SKPaint selRectStyle = new SKPaint() { Color = SKColors.Azure, Style = SKPaintStyle.Stroke };

        SKPaint MatMediaStyle = new SKPaint()
        {
            Color = new Color(255, 255, 255),
            Style = SKPaintStyle.StrokeAndFill,
            TextSize = 10
        };

        SKPaint gridLineStyle = new SKPaint() { Color = new Color(80, 80, 80), Style = SKPaintStyle.Stroke };

        public bool IsCameoProMk2 { get; set; }

        public float GetMediaLength => MediaSpec.MediaSize.Height;

        /// <summary>
        /// Spacing of the lines drawn by DrawGrid, in vector units; MoveSelections snaps to the
        /// same 6.35 step scaled to pixels.
        /// </summary>
        float gridDivs = 6.35f;

        /// <summary>
        /// The two finger pixel points from the previous pinch step: index 0 is the first finger,
        /// index 1 the other.
        /// </summary>
        SKPoint[] prevPoints = new SKPoint[2];

        /// <summary>
        /// Screen pixel where scene point (0,0) lands; panning, zooming and the centring helpers
        /// move it.
        /// </summary>
        SKPoint pixelOrigin = new SKPoint(80, 100);
        /// <summary>
        /// Vector-unit point fixed at the start of a pinch; each zoom step shifts pixelOrigin so
        /// this point stays on the same pixel.
        /// </summary>
        SKPoint scaleCentre = new SKPoint(0.0f, 0.0f);

        SelectionRect selectRect = new SelectionRect();

        EditBox editbox = new EditBox();

        /// <summary>
        /// Rotation pivot: rotcentre in vector units for the scene rotation, rotcentresc in pixels
        /// for measuring the finger angle.
        /// </summary>
        SKPoint rotcentre = new SKPoint(0, 0);
        SKPoint rotcentresc = new SKPoint(0, 0);
        /// <summary>
        /// Top-left of the selection in vector units, the pivot for dragging the scale handle.
        /// </summary>
        SKPoint scalePoint = new SKPoint(0, 0);
        /// <summary>
        /// Pixel rectangle of the mat, recomputed from pixelOrigin and scale in ResetTouch.
        /// </summary>
        SKRect cuttingMatRect;

        public SceneStateViewModel ViewModel { get; set; }

        public TalnoZo.Text.FontManager.FontManager FontManager => ViewModel.FontManager;

        /// <summary>
        /// Hidden editor that owns keyboard focus, text, cursor and selection; it must be set
        /// before AddTextField or any text editing, since those dereference it.
        /// </summary>
        public ExtendedEditor TextDummy { get; set; }

        public  BRADETO.XamarinFormsUtils.AppState.IPersistentViewModel State
        {
            get => (BRADETO.XamarinFormsUtils.AppState.IPersistentViewModel)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public  DraveBex.Models.CuttingMat CuttingMat
        {
            get => (DraveBex.Models.CuttingMat)GetValue(CuttingMatProperty);
            set => SetValue(CuttingMatProperty, value);
        }
        public  DraveBex.Models.MediaSpec MediaSpec
        {
            get => (DraveBex.Models.MediaSpec)GetValue(MediaSpecProperty);
            set => SetValue(MediaSpecProperty, value);
        }
        public  string IsEditor
        {
            get => (string)GetValue(IsEditorProperty);
            set => SetValue(IsEditorProperty, value);
        }
        public  bool SelectionIsVisible
        {
            get => (bool)GetValue(IsSelectionEnabledProperty);
            set => SetValue(IsSelectionEnabledProperty, value);
        }

        public  bool IsMatMoving
        {
            get => (bool)GetValue(IsMatMovingProperty);
            set => SetValue(IsMatMovingProperty, value);
        }
        public  bool IsTapScale
        {
            get => (bool)GetValue(IsTapScaleProperty);
            set => SetValue(IsTapScaleProperty, value);
        }
        public  float IsSelWidth
        {
            get => (float)GetValue(IsSelWidthProperty);
            set => SetValue(IsSelWidthProperty, value);
        }

        public  float IsSelHeight
        {
            get => (float)GetValue(IsSelHeightProperty);
            set => SetValue(IsSelHeightProperty, value);
        }
        public  bool GridSnap
        {
            get => (bool)GetValue(GridSnapProperty);
            set => SetValue(GridSnapProperty, value);
        }

        /// <summary>
        /// Display size in physical pixels from Xamarin.Essentials, used by the zoom and centring
        /// helpers.
        /// </summary>
        private float ScreenWidth => (float)DeviceDisplay.MainDisplayInfo.Width;
        private float ScreenHeight => (float)DeviceDisplay.MainDisplayInfo.Height;

        bool _isTextEditing = false;
        /// <summary>
        /// Redraws only when the value changes; `changed` holds the old value.
        /// </summary>
        public bool IsTextEditing { get => _isTextEditing; set { var changed = _isTextEditing; _isTextEditing = value; if (changed != value) InvalidateSurface(); } }
        /// <summary>
        /// Reports the flag set on the last press; the setter ignores its value.
        /// </summary>
        public bool IsSomethingSelected { get => somethingSelected; set { } }

        /// <summary>
        /// OneWayToSource: the view pushes its own view model out to the bound property, set in the
        /// constructor.
        /// </summary>
        public  static readonly BindableProperty StateProperty = BindableProperty.Create(
          nameof(State),
          typeof(IPersistentViewModel),
          typeof(SceneView),
          default(IPersistentViewModel),
          BindingMode.OneWayToSource);

        public  static readonly BindableProperty MediaSpecProperty = BindableProperty.Create(
          nameof(MediaSpec),
          typeof(MediaSpec),
          typeof(SceneView),
          default(MediaSpec),
          BindingMode.OneWay);

        /// <summary>
        /// Whenever a non-null mat is bound the canvas is recentred, and CentreCanvas also reads
        /// MediaSpec for the mat size.
        /// </summary>
        public  static readonly BindableProperty CuttingMatProperty = BindableProperty.Create(
          nameof(CuttingMat),
          typeof(CuttingMat),
          typeof(SceneView),
          default(CuttingMat),
          propertyChanged: (bindable, oldValue, newValue) =>
          {
              if (newValue != null)
              {
                  var sceneview = ((SceneView)bindable);
                  sceneview.CentreCanvas();
              }
          });

        /// <summary>
        /// The default "Edit" is one of the mode strings OnPaintSurface compares against ("Edit",
        /// "Send", "AutoCrossCut").
        /// </summary>
        public  static readonly BindableProperty IsEditorProperty = BindableProperty.Create(
          nameof(IsEditor),
          typeof(string),
          typeof(SceneView),
          "Edit",
          BindingMode.OneWay);

        public  static readonly BindableProperty IsSelectionEnabledProperty = BindableProperty.Create(
          nameof(SelectionIsVisible),
          typeof(bool),
          typeof(SceneView),
          false,
          BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource: reported true during each pinch step after the first, and false again in
        /// ResetTouch.
        /// </summary>
        public  static readonly BindableProperty IsMatMovingProperty = BindableProperty.Create(
          nameof(IsMatMoving),
          typeof(bool),
          typeof(SceneView),
          false,
          BindingMode.OneWayToSource);
 
        /// <summary>
        /// TwoWay: a tap on the scale handle sets it true to ask the bound side for a new size, and
        /// ResizeSelection sets it back to false.
        /// </summary>
        public  static readonly BindableProperty IsTapScaleProperty = BindableProperty.Create(
            nameof(IsTapScale),
            typeof(bool),
            typeof(SceneView),
            false,
            BindingMode.TwoWay);

        /// <summary>
        /// Selection width published by a tap on the scale handle, in scene units; IsSelHeight
        /// works the same way.
        /// </summary>
        public  static readonly BindableProperty IsSelWidthProperty = BindableProperty.Create(
          nameof(IsSelWidth),
          typeof(float),
          typeof(SceneView),
          0.0f,
          BindingMode.OneWay);

        public  static readonly BindableProperty IsSelHeightProperty = BindableProperty.Create(
          nameof(IsSelHeight),
          typeof(float),
          typeof(SceneView),
          0.0f,
          BindingMode.OneWay);

        public  static readonly BindableProperty GridSnapProperty = BindableProperty.Create(
            nameof(GridSnap),
            typeof(bool),
            typeof(SceneView),
            false,
            BindingMode.OneWay);
        /// <summary>
        /// Set once a single-finger move has happened since the press; with the distance check in
        /// SingleTouchRelease it decides whether a release counts as a tap.
        /// </summary>
        bool moved = false;

        /// <summary>
        /// Resolves the shared scene view model, publishes it through State, gives its undo stack
        /// to the global scene, and starts with one vector unit mapped to as many pixels as the
        /// display density.
        /// </summary>
        public SceneView()
        {
            var st = ViewModelLocator.Resolve<SceneStateViewModel>();
            State = ViewModel = st;
            DraveBex.App.mainscene.UndoRedo = st.UndoRedo;
            scale = (float)DeviceDisplay.MainDisplayInfo.Density;

            editbox.Init(typeof(SceneView), "DraveBex.Resources.Images");
        }

        public float SceneScale => scale;

        /// <summary>
        /// Maps a vector point v to v·scale + pixelOrigin, the same mapping as
        /// ConvertVectorUnitsToPixels, so everything drawn afterwards is given in vector units.
        /// </summary>
        public void SetupCanvas(SKCanvas canvas)
        {
            matrix = SKMatrix.CreateScaleTranslation(scale, scale, pixelOrigin.X, pixelOrigin.Y);
            canvas.SetMatrix(matrix);
        }

        /// <summary>
        /// Does not redraw; the new scale takes effect at the next paint.
        /// </summary>
        public void SetScale(float sc)
        {
            scale = sc;
        }

        public void SetMirror(bool val)
        {
            DraveBex.App.mainscene.IsMirrored = val;
        }

        /// <summary>
        /// Offset in vector units from the canvas origin to the media origin; with no mat, or a mat
        /// that is none, the cut area is the media rectangle itself, and it is zero when no
        /// MediaSpec is set.
        /// </summary>
        SKPoint GetMediaOffset()
        {
            if (MediaSpec is null) return new SKPoint(0, 0);
            var cutArea = CuttingMat is null || CuttingMat.IsNone ?
                    new SKRect(0, 0, MediaSpec.MediaSize.Width, MediaSpec.MediaSize.Height) : CuttingMat.cutArea;
            return MediaSpec.GetMediaOffset(cutArea, CuttingMat == null ? "" : CuttingMat.name);
        }

        /// <summary>
        /// Mirroring maps x to width − x (297 when there is no MediaSpec), and the media offset is
        /// then added; for example width 210, offset (10,20) and x = 50 gives −50 + 210 + 10 = 170.
        /// </summary>
        SKMatrix GetMediaOffsetMatrix()
        {
            var offset = GetMediaOffset();
            var m = SKMatrix.CreateIdentity();
            if (DraveBex.App.mainscene.IsMirrored)
                m = SKMatrix.CreateScaleTranslation(-1, 1, MediaSpec?.MediaSize.Width ?? 297, 0);
            m.TransX += offset.X;
            m.TransY += offset.Y;
            return m;
        }
   
        /// <summary>
        /// Drawing order: clear, set the view matrix, then mat, media, registration marks, the
        /// mode-specific shapes, the text caret and highlights, and the selection rectangle last so
        /// it sits on top.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKCanvas canvas = e.Surface.Canvas;

            var sceneColour = base.BackgroundColor.ToSKColor();

            canvas.Clear(sceneColour);

            SetupCanvas(canvas);

            CuttingMat.Draw(canvas, MediaSpec);

            if(MediaSpec!=null)
                MediaSpec.Draw(canvas, CuttingMat, DraveBex.App.mainscene.ShowRegMarks);

            var offset = GetMediaOffset();
            // The same offset in pixels, needed by the edit box, which draws in pixels.
            var pixelOffset = new SKPoint(offset.X * scale, offset.Y * scale);
            if (MediaSpec != null)
                DraveBex.App.mainscene.DrawRegMarks(canvas, MediaSpec.MediaRect,
                    regMarks.GetOffsets(CuttingMat.IsNoneAndNotProtector), offset ,IsCameoProMk2);
            var offsetMatrix = GetMediaOffsetMatrix();

            // While text editing, Edit mode falls through to the last branch, which draws only the
            // shapes, so grid, selection frames and edit box are hidden.
            if (IsEditor == "Edit" && !IsTextEditing)
            {
                if (GridSnap)
                    DrawGrid(canvas);
                //Draw actual shape
                DraveBex.App.mainscene.DrawShapes(canvas, offsetMatrix);
                //Draw order of selected shapes with permanence
                DraveBex.App.mainscene.DrawSelectRectangles(canvas, offsetMatrix);
                //Draw Edit Box
                DrawEditBox(canvas, pixelOffset);
            }
            else if (IsEditor == "Send" && SelectionIsVisible)
            {
                DraveBex.App.mainscene.DrawShapes(canvas, offsetMatrix);
                canvas.GetLocalClipBounds(out SKRect cliprect);
                // A fill with alpha 129 and the cut colour's RGB covers the whole visible area
                // over the shapes, and the cut lines are drawn above it.
                using var cutFill = new SKPaint() { Color = new Color(129u << 24 | ((uint)App.mainscene.CutColour & 0x00ffffffu)), Style = SKPaintStyle.Fill };
                canvas.DrawRect(cliprect, cutFill);
                DraveBex.App.mainscene.DrawCutlines(canvas, offsetMatrix);
                if (selectionCount > 0)
                    DraveBex.App.mainscene.DrawSelectRectangles(canvas, offsetMatrix);
            }
            else if (IsEditor == "AutoCrossCut")
            {
                DraveBex.App.mainscene.DrawShapes(canvas, offsetMatrix);
                canvas.GetLocalClipBounds(out SKRect cliprect);
                // A half-transparent line in the text colour spans the visible width at y =
                // FeedLength.
                using var feedLine = new SKPaint() { Color = new Color(128u << 24 | ((uint)App.mainscene.TextColour & 0x00ffffffu)), Style = SKPaintStyle.Stroke, StrokeWidth = 3f };
                canvas.DrawLine(cliprect.Left, FeedLength, cliprect.Right, FeedLength, feedLine);
            } else
                //Draws all shapes with no additional information
                DraveBex.App.mainscene.DrawShapes(canvas, offsetMatrix);

            // The caret and highlight paths already carry the media offset, so they are drawn with
            // the plain view matrix.
            if (IsTextEditing && TextHit != null && TextHit.Caret != null)
            {
                using SKPaint caretPaint = new() { StrokeWidth = 0.5f, Color = SKColors.Blue, Style = SKPaintStyle.Fill };
                using SKPaint selPaint = new() { Color = new(128u << 24 | 0x0077b5feu), StrokeWidth = 1f, IsStroke = false };
                canvas.DrawPath(TextHit.Caret, caretPaint);
                selectedTextRects.ForEach(path => canvas.DrawPath(path, selPaint));
            }
            // Edit mode always draws the rubber band; the other modes draw it only when
            // SelectionIsVisible is set.
            if (SelectionIsVisible || IsEditor == "Edit")
                DrawSelectRect(canvas, offset);
        }

        /// <summary>
        /// Lines run every gridDivs from 0, and a closing line goes on each far edge so the border
        /// meets the media edge even when the size is not a whole number of steps: width 20 gives x
        /// = 0, 6.35, 12.7, 19.05 and then 20. MediaSpec must be set.
        /// </summary>
        private void DrawGrid(SKCanvas canvas)
        {
            SKSize mediasize = new SKSize(MediaSpec.MediaSize.Width, MediaSpec.MediaSize.Height);
            for (float x = 0; x < mediasize.Width; x += gridDivs)
                canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x, MediaSpec.MediaSize.Height), gridLineStyle);
            canvas.DrawLine(new SKPoint(mediasize.Width, 0), new SKPoint(mediasize.Width, mediasize.Height), gridLineStyle);
            for (float y = 0; y < mediasize.Height; y += gridDivs)
                canvas.DrawLine(new SKPoint(0, y), new SKPoint(mediasize.Width, y), gridLineStyle);
            canvas.DrawLine(new SKPoint(0, mediasize.Height), new SKPoint(mediasize.Width, mediasize.Height), gridLineStyle);
        }

        private void DrawNoPrintAreas(SKCanvas canvas, MediaSpec media)
        {
        }

        //Draw edit circles around button on drag
        public void DrawEditBox(SKCanvas canvas, SKPoint offset)
        {
            // The box follows the bounds of the current selection; it shows only when the
            // selection has a width or height, and it is hidden while the rotate handle is
            // dragged.
            SKRect rect1 = DraveBex.App.mainscene.Shapes.GetRectFromSelections(false);

            editbox.visible = rect1.Width > 0 || rect1.Height > 0;
            if(editbox.visible && edhandle != TouchHandle.Rotate)
                editbox.Draw(canvas, rect1, matrix, offset);
        }

        /// <summary>
        /// The rubber band is kept in unmirrored vector units; it is shifted by the media offset
        /// and, when mirrored, reflected across the media width.
        /// </summary>
        public void DrawSelectRect(SKCanvas canvas, SKPoint offset)
        {
            if (selectRect.Visible)
            {
                SKRect rect = selectRect.Rect;
                rect.Offset(offset);
                if (DraveBex.App.mainscene.IsMirrored)
                {
                    var inverseX = MediaSpec.MediaSize.Width;
                    rect = new SKRect(inverseX - rect.Right, rect.Top, inverseX - rect.Left, rect.Bottom);
                }
                canvas.DrawRect(rect, new() { Color = SKColors.DarkCyan, Style = SKPaintStyle.Stroke });
            }
        }

        /// <summary>
        /// Fits the mat width plus a margin of 1% of the screen width: on a 1080 px screen with a
        /// 300-unit mat, cutW = 310.8 and scale ≈ 3.47.
        /// </summary>
        public void ZoomFitMatWidth()
        {
            float cutW = CuttingMat.GetMatRect(MediaSpec).Width + ScreenWidth / 100f;
            scale = ScreenWidth / cutW;

            CentreCanvas();
        }

        /// <summary>
        /// Fits the media height plus 500 units into the screen height, centres the media across
        /// the width with 20 px held back, and puts the top at 40·scale pixels.
        /// </summary>
        public void ZoomFitMediaLength()
        {
            float medL = MediaSpec.MediaSize.Height + 500f;
            scale = ScreenHeight / medL;
            pixelOrigin = new SKPoint((ScreenWidth - 20f - MediaSpec.MediaSize.Width * scale) / 2f, 40f * scale);
        }

        /// <summary>
        /// Keeps the current scale and centres the mat across the screen: a 1080 px screen, a
        /// 300-unit mat and scale 3 give 900 px, so the origin is (90, 150).
        /// </summary>
        public void CentreCanvas()
        {
            float cutW = CuttingMat.GetSize(MediaSpec).Width * scale;
            pixelOrigin = new SKPoint((ScreenWidth - cutW) / 2f, 50f * scale);
        }

        /// <summary>
        /// The pivot is the centre of the selection bounds; the pixel copy leaves out the media
        /// offset, which matches touch points after Touch removes it.
        /// </summary>
        private void SetRotateCentre()
        {
            SKRect rectsel = DraveBex.App.mainscene.Shapes.GetRectFromSelections(false);
            rotcentre = new SKPoint(rectsel.MidX, rectsel.MidY);
            rotcentresc = new SKPoint(rotcentre.X * scale + pixelOrigin.X, rotcentre.Y * scale + pixelOrigin.Y);
        }

        /// <summary>
        /// The pivot is in vector units while ScaleDragSelections receives the finger points in
        /// pixels.
        /// </summary>
        private void SetTopLeftScalePivot()
        {
            SKRect rectsel = DraveBex.App.mainscene.Shapes.GetRectFromSelections(false);
            scalePoint = new SKPoint(rectsel.Left, rectsel.Top);
        }

        /// <summary>
        /// Inverse of ConvertVectorUnitsToPixels: with scale 3 and origin (80,100), pixel (110,130)
        /// becomes (10,10).
        /// </summary>
        SKPoint ConvertPixelsToVectorUnits(SKPoint pixelpoint)
        {
            return new SKPoint((pixelpoint.X - pixelOrigin.X) / scale, (pixelpoint.Y - pixelOrigin.Y) / scale);
        }

        SKPoint ConvertVectorUnitsToPixels(SKPoint vectorpoint)
        {
            return new SKPoint(vectorpoint.X * scale + pixelOrigin.X, vectorpoint.Y * scale + pixelOrigin.Y);
        }

        /// <summary>
        /// Active touch id mapped to its latest pixel point with the media offset removed; the
        /// number of entries decides between the single-finger and pinch paths.
        /// </summary>
        Dictionary<long, SKPoint> partialStrokes = new Dictionary<long, SKPoint>();
        /// <summary>
        /// Clears the selection and places a new text shape at the screen point converted to vector
        /// units, with no media offset removed. It adds the shape to the scene, puts the caret at
        /// its end and loads the text into TextDummy.
        /// </summary>
        public void AddTextField(string text, SKPoint screenPoint, SKColor strokeColor, SKColor fillColor)
        {
            ClearSelections();
            var pt = ConvertPixelsToVectorUnits(screenPoint);
            TextHit = null;
            var shape = SCShapeCreate.CreateTextShape(text, null);
            shape.SetTextStrokeColor(strokeColor);
            shape.SetTextFillColor(fillColor);
            shape.Transform(SKMatrix.CreateTranslation(pt.X, pt.Y));
            shape.BoundsRefresh();
            App.mainscene.Shapes.AddChild(shape);
            App.mainscene.Shapes.BoundsRefresh();
            shape.BoundsRefresh();
            // The caret is built with the media-offset matrix so it is drawn where the shape
            // appears.
            TextHit = SCTextHit.CreateAtEnd(shape, GetMediaOffsetMatrix());
            TextDummy.Text = text;
            InvalidateSurface();
        }


        //Touch Functions
        int selectionCount;
        public int TouchActPreview(SKTouchEventArgs e, out SKPoint position)
        {
            Touch(e, out position, TouchType.ActionPreview);
            return selectionCount;
        }

        /// <summary>
        /// Removes the media offset in pixels so the point matches pixelOrigin-based conversion;
        /// `position` gets the vector point before any mirroring, unless a rubber band is released.
        /// </summary>
        public void Touch(SKTouchEventArgs e, out SKPoint position, TouchType touchtype = TouchType.Arrange)
        {
            var offset = GetMediaOffset();
            var pixelOffset = new SKPoint(offset.X * scale, offset.Y * scale);
            SKPoint touchPointPixel = e.Location - pixelOffset;
            var touchPointVector = ConvertPixelsToVectorUnits(touchPointPixel);
            position = touchPointVector;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    // TryAdd keeps the first point if an id is already present.
                    partialStrokes.TryAdd(e.Id, touchPointPixel);
                    if (DraveBex.App.mainscene.IsMirrored)
                        MirrorTouch(ref touchPointPixel, ref touchPointVector);
                    // Only the first finger of a gesture starts single-touch handling; a second
                    // finger only joins partialStrokes so the next moves become a pinch.
                    if (partialStrokes.Count == 1)
                    {
                        SingleTouchPressed(touchPointPixel, touchPointVector, touchtype);
                    }
                    lastMove = touchPointPixel;
                    firstMove = lastMove;
                    break;

                case SKTouchAction.Moved:
                    {
                        // Moves for ids not being tracked, for example after ResetTouch, are
                        // ignored.
                        if (partialStrokes.ContainsKey(e.Id))
                        {
                            partialStrokes[e.Id] = touchPointPixel;
                            if (partialStrokes.Count == 1)
                            {
                                if (DraveBex.App.mainscene.IsMirrored)
                                    MirrorTouch(ref touchPointPixel, ref touchPointVector);
                                SingleTouchMove(touchPointPixel, touchPointVector);
                            }
                            else if (partialStrokes.Count == 2)
                                MultiTouchMove(e);
                        }
                    }
                    break;
                case SKTouchAction.Released:

                    // Releasing a rubber band selects the shapes in its normalised rectangle and
                    // reports its position instead of the touch point.
                    if (selectRect.Visible)
                    {
                        selectionCount = DraveBex.App.mainscene.Shapes.SelectWithRect(selectRect.ValidRect(), true);
                        position = selectRect.GetPosition();
                        selectRect.Finish();
                    }
                    else
                    {
                        // The tap actions run only in Arrange mode, but every release that does
                        // not end a rubber band closes a transform undo.
                        if(touchtype == TouchType.Arrange)
                            SingleTouchRelease();
                        FinishTransformUndo();
                    }

                    ResetTouch(e);
                    break;
                case SKTouchAction.Cancelled:
                    ResetTouch(e);
                    break;
            }
            e.Handled = true;
            InvalidateSurface();
        }

        /// <summary>
        /// Reflects x across the media width and rebuilds the pixel point from the result: with
        /// width 200, vector x 30 becomes 170.
        /// </summary>
        private void MirrorTouch(ref SKPoint touchPointPixel, ref SKPoint touchPointVector)
        {
            var w = MediaSpec.MediaSize.Width;
            touchPointVector = new SKPoint(w - touchPointVector.X, touchPointVector.Y);
            touchPointPixel = ConvertVectorUnitsToPixels(touchPointVector);
        }
        bool somethingSelected = false;
        /// <summary>
        /// Removes the media offset the same way Touch does, but does not mirror; it is always
        /// false while text is being edited.
        /// </summary>
        public bool IsTouchingEditbox(SKPoint touchPoint)
        {
            var offset = GetMediaOffset();
            var pixelOffset = new SKPoint(offset.X * scale, offset.Y * scale);
            SKPoint touchPointPixel = touchPoint - pixelOffset;
            if (IsTextEditing) return false;
            return editbox.TouchRect(touchPointPixel);
        }

        /// <summary>
        /// Hit-tests the top level shapes, topmost first. A hit on a selected shape keeps the selection
        /// (so it moves together); with select, a hit on another shape selects only that one and a miss
        /// clears the selection.
        /// </summary>
        private bool TouchedSomething(SKPoint touchPointVector, bool select)
        {
            var shapes = DraveBex.App.mainscene.Shapes;
            var hit = shapes.Children.LastOrDefault(s => s.NotDeletedAndVisible && s.Touched(touchPointVector));
            if (select && (hit == null || !hit.Selected))
            {
                shapes.SetSelections(false);
                if (hit != null)
                    hit.Selected = true;
            }
            return hit != null;
        }

        private void SingleTouchPressed(SKPoint touchPointPixel, SKPoint touchPointVector, TouchType touchtype)
        {
            switch (touchtype)
            {
                case TouchType.Arrange:
                    if (IsTextEditing) return;
                    // Edit Box
                    edhandle = editbox.Touch(touchPointPixel);
                    // Main Scene
                    somethingSelected = edhandle==TouchHandle.None && TouchedSomething(touchPointVector, true);
                    TouchEditBoxHandles(touchPointVector);
                    break;
                case TouchType.ActionPreview:
                    // TouchCycle advances lastSelection through the shapes under the point; a
                    // count of zero clears the selection and starts a rubber band.
                    selectionCount = DraveBex.App.mainscene.Shapes.TouchCycle(touchPointVector, ref lastSelection);
                    if (selectionCount == 0)
                    {
                        ClearSelections();
                        selectRect.Start(touchPointVector);
                    }
                    break;
            }
        }

        /// <summary>
        /// A press with no handle either starts moving the hit selection or starts a rubber band on
        /// a miss. Copy duplicates and then moves the result, while delete leaves no handle active.
        /// The stretch handles do nothing here. `moved` is reset so the release sees a fresh
        /// gesture.
        /// </summary>
        void TouchEditBoxHandles(SKPoint touchPointVector)
        {
            switch (edhandle)
            {
                case TouchHandle.None:
                    if (somethingSelected)
                    {
                        edhandle = TouchHandle.Move;
                        StartMoveSelections();
                    }
                    else
                    {
                        selectRect.Start(touchPointVector);
                    }
                    break;
                case TouchHandle.Delete:
                    DeleteSelections();
                    break;
                case TouchHandle.Copy:
                    CopySelections();
                    edhandle = TouchHandle.Move;
                    StartMoveSelections();
                    break;
                case TouchHandle.Rotate:
                    StartRotateSelections();
                    break;
                case TouchHandle.Scale:
                    StartScaleSelections();
                    break;
                case TouchHandle.StretchUp:
                    break;
                case TouchHandle.StretchRight:
                    break;
                case TouchHandle.StretchDown:
                    break;
                case TouchHandle.StretchLeft:
                    break;
                case TouchHandle.Move:
                    break;
                default:
                    break;
            }
            moved = false;
        }

        /// <summary>
        /// Each step applies only the change since lastMove, which is updated after the step, so
        /// transforms build up step by step.
        /// </summary>
        private void SingleTouchMove(SKPoint touchPointPixel, SKPoint touchPointVector)
        {
            if (selectRect.Visible)
            {
                selectRect.SetDragPoint(touchPointVector);
                
            }
            else
            {
                switch (edhandle)
                {
                    case TouchHandle.Move:
                        MoveSelections(lastMove, touchPointPixel, scale);
                        break;
                    case TouchHandle.Rotate:
                        RotateSelections(lastMove, touchPointPixel, rotcentresc);
                        break;
                    case TouchHandle.Scale:
                        ScaleDragSelections(lastMove, touchPointPixel, scalePoint);
                        break;
                    default:
                        break;
                }
            }
            moved = true;
            lastMove = touchPointPixel;
        }

        private void SingleTouchRelease()
        {
            // A release counts as a tap unless the finger moved more than 7 px on either axis from
            // the press.
            if (moved)
                if (Math.Abs(lastMove.X-firstMove.X) > 7.0f || Math.Abs(lastMove.Y - firstMove.Y) > 7.0f)
                    return;
            switch (edhandle)
            {
                case TouchHandle.Rotate:
                    // Tapping the rotate handle turns the selection by π/2 (90°) about its centre;
                    // the undo opened on the press is closed in Touch.
                    float angle = (float)(Math.PI / 2.0);
                    DraveBex.App.mainscene.Shapes.RotateSelections(angle, rotcentre);
                    break;
                case TouchHandle.Scale:
                    // Tapping the scale handle publishes the selection size and raises IsTapScale
                    // so the bound side can ask for an exact size, which ResizeSelection then
                    // applies.
                    if (DraveBex.App.mainscene.Shapes.SelectionCount() > 0)
                    {
                        var selsize = DraveBex.App.mainscene.Shapes.GetRectFromSelections(false);
                        IsSelWidth = selsize.Width;
                        IsSelHeight = selsize.Height;
                        IsTapScale = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The first move event records its finger as firstTouchID; after that, moves of the other
        /// finger do the pan and zoom work, while moves of the first finger only update lastMove.
        /// </summary>
        private void MultiTouchMove(SKTouchEventArgs e)
        {
            if (e.Id != firstTouchID && firstTouchID != -1)
            {
                // p becomes the midpoint of the current two fingers and q the midpoint from the
                // previous step.
                SKPoint p = partialStrokes[firstTouchID] + partialStrokes[e.Id];

                SKPoint q = prevPoints[1] + prevPoints[0];
                p = new SKPoint(p.X / 2.0f, p.Y / 2.0f);
                q = new SKPoint(q.X / 2.0f, q.Y / 2.0f);
                // On the first step q = p, so nothing pans, and the midpoint converted to vector
                // units becomes the fixed zoom centre.
                if (newpress)
                {
                    q = p;
                    scaleCentre = p + q;
                    scaleCentre = ConvertPixelsToVectorUnits(new SKPoint(scaleCentre.X / 2.0f, scaleCentre.Y / 2.0f));
                }
                else
                {
                    // zoomFactor is old over new finger distance, so scale becomes scale·(2 −
                    // old/new): with the distance growing from 100 to 110 px, scale 3 becomes
                    // about 3.27. When both distances are zero the factor is NaN and the step is
                    // skipped.
                    var A = partialStrokes[firstTouchID] - partialStrokes[e.Id];
                    var B = prevPoints[1] - prevPoints[0];

                    var l0 = A.Length;
                    var l1 = B.Length;
                    var prevscale = scale;
                    var zoomFactor = l1 / l0;
                    if (!float.IsNaN(zoomFactor))
                    {
                        scale += (1 - zoomFactor) * scale;
                        // A result outside 0.8 to 50 (including the infinity from a zero current
                        // distance) is dropped, and the previous scale is kept.
                        scale = scale < 0.8f || scale > 50 ? prevscale : scale;
                    }

                    // Shifts the origin so the zoom centre keeps its pixel: with centre x = 100
                    // and scale going from 3 to 3.27, origin x drops by 27.
                    pixelOrigin.X += scaleCentre.X * prevscale - scaleCentre.X * scale;
                    pixelOrigin.Y += scaleCentre.Y * prevscale - scaleCentre.Y * scale;

                    // Then pans by how far the finger midpoint moved.
                    pixelOrigin.X += p.X - q.X;
                    pixelOrigin.Y += p.Y - q.Y;
                    IsMatMoving = true;
                }
                prevPoints[0] = partialStrokes[firstTouchID];
                prevPoints[1] = partialStrokes[e.Id];

                newpress = false;
            }
            else
                firstTouchID = e.Id;
            // Uses the raw event location, without the media offset that the single-finger path
            // removes.
            lastMove = e.Location;
        }

        private void ClearSelections()
        {
            lastSelection = -1;
            edhandle = TouchHandle.None;
            DraveBex.App.mainscene.Shapes.SetSelections(false);
        }

        /// <summary>
        /// True when the undo/redo stack holds any entry.
        /// </summary>
        public bool UndosChanged()
        {
            return App.mainscene.UndoRedo.Count() > 0;
        }

        public int GetUndoRedoCount()
        {
            return App.mainscene.UndoRedo.Count();
        }

        public int GetRemainingUndoCount()
        {
            return App.mainscene.UndoRedo.GetRemainingUndoCount();
        }

        private void DeleteSelections()
        {
            App.mainscene.DeleteSelections();
            edhandle = TouchHandle.None;
        }

        private void CopySelections()
        {
            App.mainscene.CopySelections();
            edhandle = TouchHandle.None;
        }

        private void StartMoveSelections()
        {
            StartTransformUndo();
        }

        private void StartRotateSelections()
        {
            SetRotateCentre();
            StartTransformUndo();
        }

        private void StartScaleSelections()
        {
            SetTopLeftScalePivot();
            StartTransformUndo();
        }

        private void StartTransformUndo()
        {
            DraveBex.App.mainscene.StartTransformUndo();
        }

        private void FinishTransformUndo()
        {
            DraveBex.App.mainscene.FinishTransformUndo();
        }

        /// <summary>
        /// With snapping, both endpoints are rounded in pixels to steps of 6.35·scale, so the delta
        /// is a whole number of steps; with scale 2, moving from 10 to 20 px snaps to 12.7 and
        /// 25.4, which is 6.35 units. The delta is then divided back into vector units.
        /// </summary>
        private void MoveSelections(SKPoint fromPoint, SKPoint tooPoint, float scale)
        {
            float gridStep = 6.35f * scale;
            if (GridSnap)
            {
                tooPoint = new SKPoint((float)Math.Round(tooPoint.X / gridStep) * gridStep, (float)Math.Round(tooPoint.Y / gridStep) * gridStep);
                fromPoint = new SKPoint((float)Math.Round(fromPoint.X / gridStep) * gridStep, (float)Math.Round(fromPoint.Y / gridStep) * gridStep);
            }
            DraveBex.App.mainscene.Shapes.MoveSelections(new SKPoint((tooPoint.X - fromPoint.X) / scale, (tooPoint.Y - fromPoint.Y) / scale));
            
        }

        /// <summary>
        /// Works in degrees (57.2958 per radian), with 360 added to keep the sum positive. When the
        /// new total is within 2° of a multiple of snapAngle, it returns the change that lands
        /// exactly on it: from 0 with a change of 0.78 rad (44.69°), a = 404.69 and mod = 44,
        /// giving 360 + 45 = 405°, the same turn as 45°.
        /// </summary>
        float SnapAngle(float currentAngle, float changeAngle, float snapAngle)
        {
            var degTorad = 57.2958f;
            currentAngle *= degTorad;
            float a = (360 + currentAngle + changeAngle * degTorad);
            int mod = ((int)a) % (int)(snapAngle);
            if (mod < 2 || mod > (snapAngle - 2))
                changeAngle = ((float)Math.Floor(a / snapAngle) * snapAngle + (mod < 3 ? 0 : snapAngle) - currentAngle) / degTorad;
            return changeAngle;
        }
        private void RotateSelections(SKPoint fromPoint, SKPoint tooPoint, SKPoint pivot)
        {
            float iniangle = DraveBex.App.mainscene.Shapes.GetSelectionRotationAngle();

            // The step angle is measured in pixels around the pixel pivot, then snapped against
            // the selection's current angle and applied about the vector-unit centre.
            float deltaAngle = MathFuncs.GetAngle(tooPoint - pivot, fromPoint - pivot);
            deltaAngle = SnapAngle(iniangle, deltaAngle, 45f);


            DraveBex.App.mainscene.Shapes.RotateSelections(deltaAngle, rotcentre);
        }

        private void ScaleDragSelections(SKPoint fromPoint, SKPoint tooPoint, SKPoint pivot)
        {
            DraveBex.App.mainscene.Shapes.ScaleDragSelections(fromPoint, tooPoint, pivot, true);
        }

        /// <summary>
        /// Clears per-gesture state for every finger that ends, recomputes the mat's pixel
        /// rectangle from the current origin and scale, and reports that the mat has stopped
        /// moving.
        /// </summary>
        public void ResetTouch(SKTouchEventArgs e)
        {
            if (partialStrokes.ContainsKey(e.Id))
                partialStrokes.Remove(e.Id);
            newpress = true;
            edhandle = TouchHandle.None;
            firstTouchID = -1;
            var cutSize = CuttingMat.GetRect();
            cuttingMatRect.Location = pixelOrigin;
            cuttingMatRect.Right = pixelOrigin.X + cutSize.Width * scale;
            cuttingMatRect.Bottom = pixelOrigin.Y + cutSize.Height * scale;
            IsMatMoving = false;
            somethingSelected = false;
        }

        public void NewScene()
        {
            DraveBex.App.mainscene.Reset();
        }

        public void Undo()
        {
            // Bounds are refreshed after undo or redo so hit tests and the edit box match the
            // restored shapes.
            DraveBex.App.mainscene.Undo();
            DraveBex.App.mainscene.Shapes.BoundsRefresh();
            InvalidateSurface();
        }

        public void Redo()
        {
            DraveBex.App.mainscene.Redo();
            DraveBex.App.mainscene.Shapes.BoundsRefresh();
            InvalidateSurface();
        }

        public void Ungroup()
        {
            // Returns without changes or redraw when there is nothing to ungroup.
            if (DraveBex.App.mainscene.Shapes.NoUngroups())
                return;
            DraveBex.App.mainscene.Ungroup();
            edhandle = TouchHandle.None;
            InvalidateSurface();
        }

        public bool Group()
        {
            // Needs at least two selected shapes; otherwise it returns false and adds no undo
            // step.
            if (DraveBex.App.mainscene.Shapes.SelectionCount() < 2)
                return false;
            DraveBex.App.mainscene.Group();
            edhandle = TouchHandle.None;
            InvalidateSurface();
            return true;

        }

        public void FlipVertically()
        {
            // The flip is bracketed by start and finish of a transform undo so it undoes as one
            // step.
            StartTransformUndo();
            DraveBex.App.mainscene.Shapes.FlipSelections(true, false, false);
            FinishTransformUndo();
            InvalidateSurface();
        }


        /// <summary>
        /// Scales by target over current size about the selection centre, using 1 for an axis whose
        /// size is zero; resizing 50×20 to 100×20 gives factors 2 and 1.
        /// </summary>
        public void ResizeSelection(float TapWidth, float TapHeight, bool lockAspect, string unit)
        {

            IsTapScale = false;
            StartTransformUndo();
            var sel = DraveBex.App.mainscene.Shapes.GetRectFromSelections(false);
            var scalex = sel.Width > 0 ? TapWidth / sel.Width : 1f;
            var scaley = sel.Height > 0 ? TapHeight / sel.Height : 1f;
            DraveBex.App.mainscene.Shapes.ScaleSelections(scalex, scaley, new SKPoint(sel.MidX, sel.MidY));
            FinishTransformUndo();
            InvalidateSurface();
        }

        public void SetCustomMedia(float width, float length)
        {
            // MediaSpec must be set; the surface is redrawn at the new size.
            MediaSpec.SetCustomSize(width, length);
            InvalidateSurface();
        }

        public void Dispose()
        {
            editbox.Dispose();
            MatMediaStyle.Dispose();
            selRectStyle.Dispose();
            gridLineStyle.Dispose();
        }

        // Text Editing
        public SCTextHit TextHit { get; set; }

        /// <summary>
        /// Touches the text.
        /// </summary>
        /// <param name="ptScreen">Coordinates touched on the screen, in pixels.</param>
        /// <returns>True if a text shape was touched, False otherwise.</returns>
        public bool TouchText(SKPoint ptScreen)
        {
            SKPoint ptVector = ConvertPixelsToVectorUnits(ptScreen);
            // Unlike IsTouchingText, this replaces TextHit, and a miss leaves it null.
            TextHit = App.mainscene.Shapes.TouchText(ptVector, GetMediaOffsetMatrix(), 0);

            if (TextHit is null) return false; // No text

            InvalidateSurface();

            return true;
        }
        
        /// <summary>
        /// Checks if the touched point would hit a text shape, <b>without</b> modifying the <see cref="TextHit"/> object.
        /// </summary>
        /// <param name="ptScreen">Coordinates clicked on the screen, in pixels.</param>
        /// <returns><c>true</c> if the point is over the text, or <c>false</c> otherwise.</returns>
        public bool IsTouchingText(SKPoint ptScreen)
        {
            SKPoint ptVector = ConvertPixelsToVectorUnits(ptScreen);
            return App.mainscene.Shapes.IsTouchingText(ptVector, GetMediaOffsetMatrix(), 0);
        }

        /// <summary>
        /// Awaits the rebuild of the shape's letters from the new text, then puts the caret on the
        /// left of newCursorPos and drops highlights, since the old letter indices no longer hold.
        /// </summary>
        public async void TextChanged(string text, int newCursorPos, int delta)
        {
            if (TextHit is null) return;
            var textShape = TextHit.TextShape;

            await textShape.RecreateTextAsync(text, FontManager);

            SetTextCursor(newCursorPos, true);
            ClearTextSelections();
            textShape.BoundsRefresh();
            InvalidateSurface();
        }

        public void CentreSceneOnShape(SCShape shape)
        {
            // Puts the shape's horizontal bounds centre at the screen middle and its y translation
            // a quarter of the way down.
            pixelOrigin = new SKPoint(-shape.Bounds.MidX * scale + ScreenWidth / 2, -shape.Matrix.TransY * scale + ScreenHeight / 4);
            InvalidateSurface();
        }

        /// <summary>
        /// Sets the text position at which to insert content when using the keyboard.
        /// </summary>
        /// <param name="position">The character index at which the cursor should appear.</param>
        /// <param name="isLeft">Whether the cursor sits on the left side of the character.</param>
        public void SetTextCursor(int position, bool isLeft)
        {
            if (TextHit is null) return;
            TextHit.Index = position;
            TextHit.IsShapeLeft = isLeft;
            TextHit.UpdateCaret(GetMediaOffsetMatrix());
        }

        /// <summary>
        /// A second tap on text within 300 ms of the first enters editing.
        /// </summary>
        DateTime? lastTap;
        readonly TimeSpan textTapDuration = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Enter / Exit text edit mode.
        /// </summary>
        /// <param name="e">The touch event.</param>
        /// <returns>True if the touch was handled as a text event, false otherwise.</returns>
        bool OnTouchTextPressed(SKTouchEventArgs e, out TextTouchBehaviour behaviour)
        {
            if (IsTouchingText(e.Location))
            {
                if (!IsTextEditing)
                {
                    // The first tap only starts the timer and reports TextTapped.
                    if (!lastTap.HasValue) // First tap
                    {
                        lastTap = DateTime.Now;
                        behaviour = TextTouchBehaviour.TextTapped;
                        return true;
                    }

                    var diff = DateTime.Now - lastTap;

                    if (diff <= textTapDuration)
                    {
                        IsTextEditing = true;
                        lastTap = null;
                        OpenKeyboard();
                        ClearTextSelections();
                        InvalidateSurface();
                        behaviour = TextTouchBehaviour.TextEntered;
                        return true;
                    }
                    else
                    {
                        // A second tap that comes too late counts as a new first tap.
                        lastTap = DateTime.Now;
                        behaviour = TextTouchBehaviour.TextTapped;
                        return true;
                    }
                }
                else
                {
                    // Hash codes taken before and after the new hit tell whether the tap landed on
                    // a different text shape.
                    var oldhash = TextHit?.TextShape.GetHashCode(); // Must store old hashcode of the text hit
                    if (TouchText(e.Location))
                    {
                        if (TextHit?.TextShape.GetHashCode() != oldhash) // Exit if we click elsewhere
                        {
                            // Leaving editing keeps the new shape in TextHit; editing it needs
                            // another double tap.
                            lastTap = null;
                            IsTextEditing = false;
                            CloseKeyboard();
                            behaviour = TextTouchBehaviour.TextExited;
                            return true;
                        }
                        else
                        {
                            ClearTextSelections();
                            // A tap inside the same shape moves the caret and records it as the
                            // anchor for a drag selection, then copies text and cursor into
                            // TextDummy.
                            pressCaretIndex = TextHit?.Index;
                            SyncText();
                            SyncCursorPosition();
                            behaviour = TextTouchBehaviour.TextCursorMoved;
                            return true;
                        }
                    }
                    else
                        lastTap = null;
                }
            }
            else
            {
                // A press away from any text leaves editing if it was on, and otherwise passes the
                // touch on.
                lastTap = null;
                bool shouldClearText = IsTextEditing;
                IsTextEditing = false;
                if (shouldClearText)
                {
                    CloseKeyboard();
                    behaviour = TextTouchBehaviour.TextExited;
                    return true;
                }
            }
            behaviour = TextTouchBehaviour.Continue;
            return false;
        }

        /// <summary>
        /// Checks for text selections.
        /// </summary>
        /// <param name="e">The touch event.</param>
        /// <returns>True if a <i>new</i> selection has been generated; false if not a or if a selection was already in place.</returns>
        bool OnTouchTextMoved(SKTouchEventArgs e, out TextTouchBehaviour behaviour)
        {
            // Must be editing to perform a selection operation
            if (IsTextEditing)
            {
                // Ensure we have a valid index
                var editHit = TextHit;
                // A null pressCaretIndex compares false, so only an index below −1 blocks the
                // selection.
                bool contains = TouchText(e.Location) && !(pressCaretIndex < -1);
                // Dragging onto another text shape puts back the original hit and makes no
                // selection.
                if (!ReferenceEquals(TextHit?.TextShape, editHit?.TextShape))
                {
                    TextHit = editHit;
                    contains = false;
                }

                // Perform the selection
                if (contains && pressCaretIndex != TextHit?.Index && TextHit != null)
                {
                    ClearTextSelections();
                    int end = TextHit.TextShape.Children.Count;
                    // The anchor and current index are put in order, so anchor 5 and current 2 in
                    // a 10-letter shape select [2, 5).
                    int start = pressCaretIndex ?? TextHit.Index;
                    textSelectStart = Math.Clamp(start < TextHit.Index ? start : TextHit.Index, 0, end);
                    textSelectEnd = Math.Clamp(start < TextHit.Index ? TextHit.Index : start, 0, end);
                    // The selection is mirrored into TextDummy so keyboard input replaces the
                    // selected letters there.
                    TextDummy.CursorPosition = textSelectStart;
                    TextDummy.SelectionLength = textSelectEnd - textSelectStart;

                    // One rectangle path per selected letter, its local bounds mapped through the
                    // media offset and the shape matrix.
                    for (int i = textSelectStart; i < textSelectEnd; i++)
                    {
                        var l = SCShape.GetLocalLetterBounds(TextHit.TextShape.Children[i]);
                        var m = GetMediaOffsetMatrix().PreConcat(TextHit.TextShape.Matrix);
                        var path = SCPathCreate.Rect(l, m);
                        selectedTextRects.Add(path);
                    }
                    InvalidateSurface();
                    behaviour= TextTouchBehaviour.Handled;
                    return true;
                }
            }
            behaviour = TextTouchBehaviour.Continue;
            return false;
        }

        /// <summary>
        /// Gets rid of the <see cref="pressCaretIndex"/> value at the end of a single, non-selection tap.
        /// </summary>
        /// <param name="e">The touch event.</param>
        /// <returns>False, always.</returns>
        bool OnTouchTextReleased(SKTouchEventArgs e, out TextTouchBehaviour behaviour)
        {
            // While editing, the anchor is kept and Abort is returned; outside editing the anchor
            // is cleared.
            if (IsTextEditing)
            {
                behaviour = TextTouchBehaviour.Abort;
                return false;
            }
            pressCaretIndex = null;
            behaviour = TextTouchBehaviour.Continue;
            return false;
        }

        /// <summary>
        /// Event handler to manage text events coming from the main screen.
        /// </summary>
        /// <param name="e">The touch event.</param>
        /// <returns>see implementation</returns>
        public TextTouchBehaviour HandleTextTouch(SKTouchEventArgs e)
        {
           
            // The finally block runs for every event, including Cancelled, and puts the caret at
            // TextDummy's cursor; SetTextCursor does nothing when TextHit is null.
            try
            {
                TextTouchBehaviour behaviour = TextTouchBehaviour.Continue;
                switch (e.ActionType)
                {
                    case SKTouchAction.Pressed:
                        OnTouchTextPressed(e, out behaviour);
                        return behaviour;

                    case SKTouchAction.Moved:
                        OnTouchTextMoved(e, out behaviour);
                        return behaviour;

                    case SKTouchAction.Released:
                        OnTouchTextReleased(e, out behaviour);
                        return behaviour;

                    default:
                        return behaviour;
                }
            }

            // Ensure cursor position is kept up to date
            finally { SetTextCursor(TextDummy.CursorPosition, true); }
        }

        /// <summary>
        /// Clears the selections and highlights that were marked in the last text touch event.
        /// </summary>
        void ClearTextSelections()
        {
            // Clears the editor's selection as well as the drawn highlights, so both stay in step.
            TextDummy.SelectionLength = 0;
            selectedTextRects.ForEach(path => path.Dispose());
            selectedTextRects.Clear();
            textSelectEnd = 0;//selection index
            textSelectStart = 0;
        }

        #region Keyboard Support

        /// <summary>
        /// Opens the on-screen keyboard and synchronises all parameters between the internal <see cref="TextDummy"/> and the <see cref="TextHit"/> target.
        /// </summary>
        public void OpenKeyboard()
        {
            // The editor is enabled before Focus because CloseKeyboard leaves it disabled.
            TextDummy.IsEnabled = true;
            TextDummy.ShouldKeyboardPersist = true;
            TextDummy.Focus();
            SyncText();
            SyncCursorPosition();
        }

        /// <summary>
        /// Sync text & closes text editing keyboard.
        /// </summary>
        public void CloseKeyboard()
        {
            // Runs in the reverse order of OpenKeyboard: persistence off, focus removed, editor
            // disabled.
            TextDummy.ShouldKeyboardPersist = false;
            TextDummy.Unfocus();
            TextDummy.IsEnabled = false;
        }

        /// <summary>
        /// Ensures that the text inside <see cref="TextDummy"/> corresponds to the <see cref="TextHit"/> target.
        /// </summary>
        public void SyncText()
        {
            // With no TextHit the editor text becomes null.
            TextDummy.Text = TextHit?.ToString();
        }

        /// <summary>
        /// Ensures that the clicked text position in <see cref="TextHit"/> corresponds to the cursor position of <see cref="TextDummy"/>.
        /// </summary>
        public void SyncCursorPosition()
        {
            // Without a TextHit the editor keeps its current cursor position.
            TextDummy.CursorPosition = TextHit?.Index ?? TextDummy.CursorPosition;
        }

        #endregion Keyboard Support
    }
}
