/*
 * Reads and writes an auto arc shape block: the type byte, the shared shape properties, then its
 * auto parameters, which the AutoParams property exposes as a dictionary. Read records the block
 * start in internalShapePtr, and the fast cache read and write then use that pointer together with
 * Read and Write.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalnoZo.File;
using SkiaSharp;

namespace DraveBex.Studio3 {

	public class S3_InternalShapeAutoArc : S3_InternalShape {

		#region Data

		private bool changed;
		private S3_AutoParams autoparams = new S3_AutoParams();
		#endregion

		#region Load / Save

		public override async Task Read(Stream reader) {
			S3_Debug.Group("InternalShapeAutoArc");
			internalShapePtr = await reader.StartBlockRead();
			byte t = await reader.ReadByteAsync();
			// Read keeps whatever type byte the file holds, while Write always writes 11.
			internalType = (S3_InternalTypes) t;
			await ReadProps(reader);
			await autoparams.Read(reader);
			S3_Debug.GroupEnd();

			reader.EndBlock();
		}

		public override async Task Write(Stream writer) {
			long startpos = await writer.StartBlockWrite();
			await writer.WriteByteAsync(11); // type

			await WriteProps(writer, S3_ShapeType.vector);
			await autoparams.Write(writer);

			await writer.EndBlock(startpos);
		}

		public override async Task FastWriteInternalShape(Stream writer) {
			await writer.FastWrite(changed,internalShapePtr,Write,'A','A');
		}
		public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
			await fastfile.FastRead(cachefile,internalShapePtr,Read);
		}

		#endregion

		#region Debug / Show
		public override bool canDraw { get { return true; } }

		private void Print() {
			S3_Debug.Group("InternalShapeAutoArc");
			S3_Debug.GroupEnd();
		}

		/// <summary>
		/// Gets and sets the dictionary on the held S3_AutoParams, which is what Write saves.
		/// </summary>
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
