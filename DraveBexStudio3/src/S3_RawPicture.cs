/*
 * Holds a raw picture block as uninterpreted bytes. Read keeps whatever reader.CopyBlock returns
 * in store, and Write emits store as is, so Write needs a prior Read.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.IO;

using SkiaSharp;
using TalnoZo.File;
using Newtonsoft.Json;

namespace DraveBex.Studio3 {
	// --------------------------------------
	internal class S3_RawPicture {

		private byte[] store;

		int bits_per_pixel;
		byte[] data;
		int width;
		int height;
		int rowbytes;
		bool stored_bottom_to_top;

		public S3_RawPicture() { }

		public async Task Read( Stream reader ) {
			S3_Debug.Group( "RawPicture - not implemented" );
			store = await reader.CopyBlock();
			S3_Debug.GroupEnd();
		}
		public async Task Write( Stream writer ) {
			await writer.WriteBytesAsync( store );
		}
	}
}
