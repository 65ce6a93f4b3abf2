/*
 * Represents a parallelogram by an origin po and two vectors px and py, read and written as three
 * vertices in that order. Its rectangle view treats the lengths of px and py as half-width and
 * half-height around po. FromSKRect rebuilds axis-aligned vectors from a rectangle, and Update
 * uses both to grow the shape to the union of two bounds.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.IO;
using SkiaSharp;
using TalnoZo.File;
using Newtonsoft.Json;

namespace DraveBex.Studio3 {
	public class S3_Parallelogram {
		// Mechanism to read 3 points that describe a parallelogram

		private S3_Vertex po = new S3_Vertex();   // Origin
		private S3_Vertex px = new S3_Vertex();   // X
		private S3_Vertex py = new S3_Vertex();   // Y
		public S3_Parallelogram() { }

		public S3_Parallelogram( S3_Parallelogram p ) {
			po = p.po;
			px = p.px;
			py = p.py;
		}

		public S3_Parallelogram( SKPoint origin, SKPoint vecX, SKPoint vecY ) {
			po = new S3_Vertex( origin );
			px = new S3_Vertex( vecX );
			py = new S3_Vertex( vecY );
		}
		public async Task<S3_Parallelogram> Read( Stream reader ) {
			po = await (new S3_Vertex()).Read(reader);
			px = await (new S3_Vertex()).Read(reader);
			py = await (new S3_Vertex()).Read(reader);

			return this;
		}

		/// <summary>
		/// An empty rectangle here takes the other one, and a non-empty other is then unioned in.
		/// The result always goes back through FromSKRect, so even with an empty other any tilt in
		/// px or py becomes axis-aligned.
		/// </summary>
		public void Update( S3_Parallelogram p ) {
			SKRect thisR = AsSKRect();
			SKRect otherR = p.AsSKRect();

			if( thisR.IsEmpty && !otherR.IsEmpty )
				thisR = otherR;
			if(!otherR.IsEmpty)
				thisR.Union( otherR );
			FromSKRect( thisR );
		}

		public async Task Write( Stream writer ) {
			await po.Write( writer );
			await px.Write( writer );
			await py.Write( writer );
		}

		public string AsString() {
			return "po[" + po.x.ToString() + "," + po.y.ToString() + "]," +
				"px[" + px.x.ToString() + "," + px.y.ToString() + "]," +
				"py[" + py.x.ToString() + "," + py.y.ToString() + "]";
		}

		/// <summary>
		/// Only po is checked; px and py are not examined.
		/// </summary>
		public bool isValid {
			get { return po != null; }
		}

		public float getWidth {
			get { return (float)Math.Sqrt( px.x * px.x + px.y * px.y ); }
		}

		public float getHeight {
			get { return (float)Math.Sqrt( py.x * py.x + py.y * py.y ); }
		}

		/// <summary>
		/// Example: po (10, 10), px (3, 4) and py (0, 2) give w = 5, h = 2 and the rectangle from
		/// (5, 8) to (15, 12). Vector direction is ignored, so a rotated shape yields a box sized
		/// by its vector lengths.
		/// </summary>
		public SKRect AsSKRect() {
			float w = getWidth;
			float h = getHeight;
			return new SKRect( po.x - w, po.y - h, po.x + w, po.y + h );
		}

		/// <summary>
		/// Inverse of AsSKRect for axis-aligned shapes: the rectangle from (5, 8) to (15, 12) gives
		/// px (5, 0), py (0, 2) and po (10, 10).
		/// </summary>
		public void FromSKRect( SKRect rect ) {
			px = new S3_Vertex( rect.Width / 2f, 0f );
			py = new S3_Vertex( 0f, rect.Height / 2f );
			po = new S3_Vertex( rect.MidX, rect.MidY );
		}

		public void Print() {
			S3_Debug.Group( "Parallelogram" );
			S3_Debug.Property( "po", po.x.ToString() + "," + po.y.ToString() );
			S3_Debug.Property( "px", px.x.ToString() + "," + px.y.ToString() );
			S3_Debug.Property( "py", py.x.ToString() + "," + py.y.ToString() );
			S3_Debug.GroupEnd();
		}

		public S3_Vertex Origin {
			get { return po; }
			set { po = value; }
		}
		public SKPoint SKOrigin {
			get { return new SKPoint( po.x, po.y ); }
			set { po = new S3_Vertex( value.X, value.Y ); }
		}
		public S3_Vertex PX {
			get { return px; }
			set { px = value; }
		}
		public SKPoint SKPX {
			get { return new SKPoint( px.x, px.y ); }
			set { px = new S3_Vertex( value.X, value.Y ); }
		}
		public S3_Vertex PY {
			get { return py; }
			set { py = value; }
		}
		public SKPoint SKPY {
			get { return new SKPoint( py.x, py.y ); }
			set { py = new S3_Vertex( value.X, value.Y ); }
		}
	}

	public class S3_PointAction {
		public S3_PointAction() { }
	}
}
