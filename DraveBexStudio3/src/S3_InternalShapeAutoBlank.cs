/*
 * Keeps an auto blank shape block as raw bytes. Read copies the whole block, and Write puts the
 * same bytes back through WriteStore, so the contents pass through unchanged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TalnoZo.File;
using SkiaSharp;

namespace DraveBex.Studio3 {
	public class S3_InternalShapeAutoBlank : S3_InternalShape {
		#region Data

		private bool changed;
		private byte[] store;
		#endregion

		#region Load /save

		public override async Task Read(Stream reader) {
			store = await reader.CopyBlock();
			Print();
		}

		public override async Task Write(Stream writer) {

			await WriteStore(writer, store);

		}

		/// <summary>
		/// The fast cache path reuses Write and Read with the inherited internalShapePtr.
		/// </summary>
		public override async Task FastWriteInternalShape(Stream writer) {
			await writer.FastWrite(changed,internalShapePtr,Write,'A','B');
		}
		public override async Task FastReadInternalShape(Stream fastfile, Stream cachefile) {
			await fastfile.FastRead(cachefile,internalShapePtr,Read);
		}
		#endregion

		#region Debug / Show

		private void Print() {
			S3_Debug.Group("InternalShapeAutoBlank - not implemented");
			S3_Debug.GroupEnd();
		}
		#endregion
	}
}
