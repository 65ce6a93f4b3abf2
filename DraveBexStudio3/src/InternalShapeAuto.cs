/*
 * Defines a 2D float vector with arithmetic and stream I/O, and an internal shape that stores a
 * set of auto parameters as key=value text. S3_InternalShapeAuto reads and writes one block: a
 * type byte, the base shape properties, then its S3_AutoParams. S3_AutoParams keeps a separate
 * sub_class string in memory as a "sub_class=X;" prefix on the parameter string. Before writing,
 * it strips that prefix off. It then writes the parameters and the sub_class string as separate
 * fields, and reading joins them back together.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalnoZo.File;

namespace DraveBex.Studio3 {

	public class S3_Vertex {
		public float x;
		public float y;

		public S3_Vertex() { }
		public S3_Vertex(float x, float y) { this.x = x; this.y = y; }
		public S3_Vertex(SkiaSharp.SKPoint p) {
			x = p.X;
			y = p.Y;
		}

		public SkiaSharp.SKPoint AsSKPoint() {
			return new SkiaSharp.SKPoint(x, y);
		}

		public static S3_Vertex operator +(S3_Vertex a, S3_Vertex b) {
			return new S3_Vertex(a.x + b.x, a.y + b.y);
		}

		public static S3_Vertex operator -(S3_Vertex a, S3_Vertex b) {
			return new S3_Vertex(a.x - b.x, a.y - b.y);
		}

		/// <summary>
		/// Multiplies each component separately; this is neither a dot nor a cross product.
		/// </summary>
		public static S3_Vertex operator *(S3_Vertex a, S3_Vertex b) {
			return new S3_Vertex(a.x * b.x, a.y * b.y);
		}

		public static S3_Vertex operator *(float a, S3_Vertex b) {
			return new S3_Vertex(a * b.x, a * b.y);
		}

		public static S3_Vertex operator /(S3_Vertex a, float b) {
			// Only an exact zero throws; float division would otherwise give infinity or NaN.
			if (b == 0) throw new System.DivideByZeroException();
			return new S3_Vertex(a.x / b, a.y / b);
		}

		public static bool operator ==(S3_Vertex a, S3_Vertex b) {
			// Two nulls are equal; one null is unequal; otherwise the floats are compared exactly.
			if (a is null || b is null) return a is null && b is null;
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(S3_Vertex a, S3_Vertex b) {
			return !(a == b);
		}

		/// <summary>
		/// Gives the z component of the 3D cross product, whose sign shows turn direction, e.g.
		/// (1,0)×(0,1) = 1.
		/// </summary>
		public static float Cross(S3_Vertex a, S3_Vertex b) {
			return a.x * b.y - a.y * b.x;
		}

		public static float DistanceTo(S3_Vertex a, S3_Vertex b) {
			return (float)Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
		}

		public static float Dot(S3_Vertex a, S3_Vertex b) {
			return a.x * b.x + a.y * b.y;
		}

		public float Length() {
			return (float)Math.Sqrt(x*x + y*y);
		}

		public float LengthSquared() {
			return x * x + y * y;
		}

		public float Theta() {
			// Angle in radians from the +x axis, in the range -π to π.
			return (float)Math.Atan2(y, x);
		}

		/// <summary>
		/// Reads x then y, overwriting this instance, and returns it so calls can be chained.
		/// </summary>
		public async Task<S3_Vertex> Read(Stream reader) {
			x = await reader.ReadSingle();
			y = await reader.ReadSingle();
			return this;
		}

		public async Task Write(Stream writer) {
			await writer.WriteSingle(x);
			await writer.WriteSingle(y);
		}

		public override string ToString() {
			return x+","+y;
		}

		public void Reset() {
			this.x = 0;
			this.y = 0;
		}
		
	}

	public class S3_AutoParams {

		#region Data

		private S3_InternalShapeAutoParams autoparams = new S3_InternalShapeAutoParams();
		private string subclass = "";

		#endregion

		#region Load/Save

		public async Task Read(Stream reader) {
			// The flag says whether parameters follow; when false, the current parameters are
			// kept.
			if (await reader.S3Bool()) await autoparams.Read(reader);
			Sub_class = await reader.S3String();
			// Puts the sub_class prefix back onto the parameter string.
			CombineSubClass(subclass);
		}

		public async Task Write(Stream writer) {
			await writer.S3Bool(true);
			// Strips the prefix so the file stores the parameters and sub_class apart. The prefix
			// is restored afterwards because Write leaves the object as it was.
			this.subclass = ExtractSubClass(autoparams.AutoParams);
			await autoparams.Write(writer);
			CombineSubClass(subclass);
			await writer.S3String(Sub_class);
		}
		/// <summary>
		/// Uses the first '=' and first ';'. For "sub_class=A;k=v", i1=9 and i2=11, so it returns
		/// "A" and the parameters become "k=v". Without the key, the stored subclass is returned.
		/// </summary>
		private string ExtractSubClass(string ap) {
			if (ap.Contains("sub_class=")) {
				int i1 = ap.IndexOf('=');
				int i2 = ap.IndexOf(';');
				autoparams.AutoParams = ap.Substring(i2 + 1);
				return ap.Substring(i1 + 1, i2 - i1 - 1);
			}
			return subclass;
		}
			   

		private void CombineSubClass(string subclass)
		{
			// An empty subclass adds no prefix.
			if(subclass != "")
				autoparams.AutoParams = "sub_class=" + subclass + ";" + autoparams.AutoParams;
		}

		#endregion

		#region Debug / Show

		public void Print() {
			S3_Debug.Property("autoparams",autoparams.ToString());
			S3_Debug.Property("sub_class",Sub_class);
		}
		#endregion

		#region Properties

		public Dictionary<string,string> AutoParams {
			get {
				// Splits the parameters' string form on ';' and each entry on '='. A sub_class
				// prefix therefore appears as an entry.
				return autoparams
					.ToString()
					.Split(";", StringSplitOptions.RemoveEmptyEntries)
					.ToDictionary(
						s => s.Split('=')[0], 
						s => s.Split('=')[1]);
			}
			set {
				// Joins the pairs as "k=v" separated by ';' and drops the trailing ';'. This
				// replaces the whole string, including any sub_class prefix.
				string apstr = "";
				foreach(KeyValuePair<string, string> kvp in value) apstr += kvp.Key+"="+kvp.Value+";";
				if (apstr.Length > 0) apstr = apstr.Substring(0,apstr.Length - 1);
				autoparams.AutoParams = apstr;
			} 
		}

		public string Sub_class {
			get {
				return subclass;
			}
			set {
				subclass = value;
			}
		}
		
		#endregion

	}

	public class S3_InternalShapeAuto : S3_InternalShape {
		
		# region Data 

		/// <summary>
		/// Keeps the block start position so fast read and write can find this shape's block.
		/// </summary>
		private long ptr;
		private S3_AutoParams autoparams = new S3_AutoParams();

		#endregion

		#region Load / save

		public override async Task Read(Stream reader) {
		
			internalShapePtr = await reader.StartBlockRead();
			ptr = internalShapePtr;
			byte t = await reader.ReadByteAsync();  
			// The read type byte is kept, although Write always emits 13.
			internalType = (S3_InternalTypes) t;
			await base.ReadProps(reader);

			await autoparams.Read(reader);

			Print();

			reader.EndBlock();	
		}

		public override async Task Write(Stream writer) {
		
			long startpos = await writer.StartBlockWrite();
			await writer.WriteByteAsync(13); // type
			
			await base.WriteProps(writer, S3_ShapeType.vector);
			await autoparams.Write(writer);
			
			await writer.EndBlock(startpos);
		}

		public override async Task FastWriteInternalShape(Stream writer) {
			// Passes Write as the callback that FastWrite uses to produce the block.
			await writer.FastWrite(afm,ptr,Write,'A','u');
		}
		public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
			await fastfile.FastRead(cachefile, ptr, Read);
		}

		#endregion

		#region Debug / Show

		public void Print() {
			S3_Debug.Group("InternalShapeAuto");
			autoparams.Print();
			S3_Debug.GroupEnd();
		}

		public Dictionary<string, string> AutoParams {
			get {
				return autoparams.AutoParams;
			}
			set {
				autoparams.AutoParams = value;
			}
		}

		#endregion
	}
}
