/*
 * Loads and saves a studio document. Open checks the ASCII header and takes the version from its
 * character at index 11. For version 5 it follows the binary file header to the tiled pictures and
 * then to a section holding scene, textures and patterns. For 4 and below it reads scene and
 * textures inline and turns the textures into tiled pictures. Opening at a nonzero offset merges
 * into what an earlier Open loaded. WriteToBinaryStream writes the header, the studio section,
 * tiles and two thumbnails, storing each length in FileHeader before writing the header again.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using System;
using System.Text;
using System.IO;
using System.Linq;

using SkiaSharp;
using TalnoZo.File;
using Newtonsoft.Json;

namespace DraveBex.Studio3 {
	public class S3_StudioFile {
		public enum studioFileError {
			OK = 0,
			notUnderstood = -1,
			graphtecFile = -2,
			fileSizeIncorrect = -3,
			fileNotFound = -4,
		}

		/// <summary>
		/// Set from the header by GetStudioFileVersion; it decides which layout ParseStudioFile
		/// follows.
		/// </summary>
		public int file_version;

		private bool parsed = false;	// already parsed

		private long file_size_calculated = 0;

		/// <summary>
		/// Null until a parse reads a scene. The pass-through properties below test for this, while
		/// FastWrite, FastRead and a merging parse need it set.
		/// </summary>
		protected S3_Scene? SceneFile;
		protected S3_TiledPictureA tiledPics;
		protected S3_TexturePicA textures;
		protected S3_PatternA patterns;

		/// <summary>
		/// Becomes OK only when a parse runs to its end; an early return leaves the error code that
		/// caused it.
		/// </summary>
		public S3_StudioFile.studioFileError FileError { get; set; }
		private bool HasPatterns { get { return patterns != null && patterns.Count > 0; } }

		/// <summary>
		/// Null when no tiled pictures are held, for example after DeleteTextures.
		/// </summary>
		public Dictionary<string, SKImage> GetTextures() {
			return tiledPics?.AsSKImageArray();
		}
		public void DeleteTextures() {
			tiledPics = null;
		}

		/// <summary>
		/// Without a scene these getters return null, false or auto, and the setters do nothing.
		/// </summary>
		public string MediaInfo { 
			get{ return SceneFile?.MediaInfo; } 
			set{ if( SceneFile != null ) SceneFile.MediaInfo = value; }
		}
		public string MediaSize { 
			get { return SceneFile?.MediaSize; } 
			set { if( SceneFile != null ) SceneFile.MediaSize = value; }
		}
			public string MatInfo { 
			get{ return SceneFile?.MatID; } 
			set{ if( SceneFile != null ) SceneFile.MatID = value; }
		}
		public string MatSize { 
			get { return SceneFile?.MatSize; } 
			set { if( SceneFile != null ) SceneFile.MatSize = value; }
		}
		public bool RegMarks {
			get { return SceneFile != null ? SceneFile.RegMarksOn : false; } 
			set { if( SceneFile != null ) SceneFile.RegMarksOn = value; }
		}
		public string TrayID {
			get { 
				if( SceneFile == null )
					return "auto";
				return SceneFile.TrayID; 
			} 
			set { if( SceneFile != null ) SceneFile.TrayID = value; }
		}

		/// <summary>
		/// Packs the low 16 bits of ver1, ver2 and ver3 into bits 0-15, 16-31 and 32-47. For
		/// example, ver1 = 3, ver2 = 2 and ver3 = 1 give 2^32 + 2*2^16 + 3 = 4295098371.
		/// </summary>
		public long GetVersion()
		{
			return (FileHeader.ver1 & 0xffffL)
				+ ((FileHeader.ver2 & 0xffffL) << 16)
				+ ((FileHeader.ver3 & 0xffffL) << 32);
		}

		public string GetFileLog() {
			return S3_Debug.AsString();
		}

		/// <summary>
		/// An offsetPtr above zero makes the parse a merge. When the stream holds a scene, that
		/// path needs SceneFile from an earlier Open.
		/// </summary>
		public async Task Open( Stream stream, long offsetPtr = 0 ) {
			stream.setOffsetPtr( offsetPtr );
			await ParseStudioFile( stream, offsetPtr > 0 );
		}

		/// <summary>
		/// Reads only the header bytes, validates them and seeks back to the starting position, so
		/// the stream needs Seek and Length support.
		/// </summary>
		public async Task<bool> IsStudioFile(Stream reader) {
			// Verify this is a studio file
			Int64 curpos = reader.Position;
			S3_FileHeader verifyHeader = new S3_FileHeader();
			Int64 length = reader.Length;

			byte[] buffer = await reader.ReadBytesAsync( verifyHeader.headerId.Length );
			string headerId = System.Text.Encoding.ASCII.GetString(buffer);
			studioFileError verifyResult = validateHeader( headerId );

			reader.Seek( curpos, SeekOrigin.Begin );
			return verifyResult == studioFileError.OK;
		}

		private async Task ParseStudioFile( Stream reader, bool merge = false ) {
			S3_FileHeader fileHeader = new S3_FileHeader();

			Int64 length = reader.Length;

			byte[] buffer = await reader.ReadBytesAsync( fileHeader.headerId.Length );
			string headerId = System.Text.Encoding.ASCII.GetString(buffer);

			// A bad header returns before the debug group opens, with FileError set to
			// notUnderstood even for a Graphtec header.
			if( validateHeader( headerId ) != studioFileError.OK ) {
				S3_Debug.Property( "ERROR! Header not understood", headerId );
				FileError = studioFileError.notUnderstood;
				return;
			}

			S3_Debug.Group( "StudioFile" );
			S3_Debug.Property( "Header:", headerId );
			file_version = GetStudioFileVersion( headerId );

			if( file_version > 4 )
			{
				await fileHeader.ReadFileHeader( reader );

				// The stream must be at least as long as the size the header declares; a longer
				// stream passes.
				file_size_calculated = fileHeader.CalcFileSize();
				if( length < file_size_calculated ) { 
					S3_Debug.Property( "ERROR! File length mismatch", "(" + file_size_calculated.ToString() + " != " + length.ToString() + ")" );
					FileError = studioFileError.fileSizeIncorrect;
					return;
				}

				// The reader is repositioned from the parsed header before each of the two parts
				// read below.
				fileHeader.PointToTiledPictures( reader ); 

				bool p1Exists = await reader.S3Bool();
				if( p1Exists ) {
					// A merge reads into the existing tiled pictures; otherwise a fresh set
					// replaces them.
					if( !merge || tiledPics == null )
						tiledPics = new S3_TiledPictureA();
					await tiledPics.Read( reader );
				}

				fileHeader.PointToStudio5Section( reader ); 
				await ReadStudio5section( reader, merge );

			} else {

				bool p1Exists = await reader.S3Bool();
				if( p1Exists ) {
					if( !merge ) {
						SceneFile = await new S3_Scene().Read( reader, file_version );
					} else {
						// Merging moves only shapes across, and SceneFile must already exist from
						// an earlier non-merging parse.
						S3_Scene? new_scene = await new S3_Scene().Read( reader, file_version );
						if( new_scene != null )
							SceneFile.Merge( new_scene );
					}
				}

				bool p2Exists = await reader.S3Bool();
				if( p2Exists )
				{
					if( !merge || textures == null ) {
						textures = await new S3_TexturePicA().Read( reader );	// first pass for v3 file
					} else {
						await textures.Merge( reader );		// merge into v5 file
					}

					// Non-empty textures are converted into tiled pictures, extending the existing
					// set when merging, and are then dropped. An empty texture list is kept as is.
					if( textures.Count > 0 ) {
						tiledPics = textures.AsTiledPictures( merge ? tiledPics : null );
						textures = null;
					}
				}
			}

			S3_Debug.GroupEnd();
			parsed = true;
			FileError = studioFileError.OK;

			// A merge keeps the first file's header, so GetVersion and later writes still use it.
			if( !merge )
				this.FileHeader = fileHeader;
		}
		/// <summary>
		/// Three flagged parts in fixed order: scene, textures and patterns. Unlike the older
		/// layout, textures stay as textures here. In merge mode textures and patterns are merged
		/// into existing lists, or created when absent.
		/// </summary>
		private async Task ReadStudio5section( Stream reader, bool merge ) {
			bool p1Exists = await reader.S3Bool();
			if( p1Exists )
			{
				if( !merge ) { 
					SceneFile = await new S3_Scene().Read( reader, file_version );
				} else {
					S3_Scene? new_scene = await new S3_Scene().Read( reader, file_version );	// merge into v5 file
					if( new_scene != null)
						SceneFile.Merge( new_scene );
				}
			}

			bool p2Exists = await reader.S3Bool();
			if( p2Exists ) { 
				if( !merge || textures == null )
					textures = await new S3_TexturePicA().Read( reader );	// first pass for v3 file
				else
					await textures.Merge( reader );		// merge into v5 file
			}

			bool p3Exists = await reader.S3Bool();
			if( p3Exists ) { 
				if( !merge || patterns == null )
					patterns = await new S3_PatternA().Read( reader );
				else				
					await patterns.Merge( reader );
			}
		}

		private void WaterMarkUnapply( ref byte[] filebytes, Int32 pos, Int32 length ) {
			if( length < 14 )
				return;
			string str = System.Text.Encoding.ASCII.GetString( filebytes, pos, length );

		}

		/// <summary>
		/// Character code minus 48, the code of '0'. A '5' at index 11 gives 5, while 'A' gives 17,
		/// which validateHeader rejects as above 5.
		/// </summary>
		private int GetStudioFileVersion( string header ) {
			return header[ 11 ] - 48;
		}

		/// <summary>
		/// Checks in order: the exact Graphtec header, a version above 5, the silhouette prefix in
		/// the first ten characters, then ';' at index 12. The version test comes first, so the
		/// header needs at least 12 characters.
		/// </summary>
		private studioFileError validateHeader( string header ) {
			if ( header == "GRAPHTEC PRT&" )
				return studioFileError.graphtecFile;
			if( GetStudioFileVersion( header ) > 5 )
				return studioFileError.notUnderstood;

			if ( header.Substring( 0, 10 ) != "silhouette" )
				return studioFileError.notUnderstood;

			if ( header.Substring( 12, 1 ) != ";" )
				return studioFileError.notUnderstood;

			return studioFileError.OK;
		}

		/// <summary>
		/// Keeps the existing scene's properties but replaces its shapes, then wraps them in a new
		/// S3_Scene that shares that props object. The header is written before the sections and
		/// again once the four section lengths are filled in.
		/// </summary>
		public async Task WriteToBinaryStream( Stream writer, S3_ShapeA shapes, Dictionary<string, SKImage> images, SKBitmap thumbnail ) {

			S3_SceneProps props = SceneFile == null ? new S3_SceneProps() : SceneFile.props;
			props.shapes = shapes;
			SceneFile = new S3_Scene( props );

			await FileHeader.WriteFileHeaderInit( writer ); 

			FileHeader.length_of_studio_section = await WriteStudioSection( writer );
			FileHeader.length_of_tiles = await WriteTiledTextures( writer, images );
			FileHeader.length_of_thumb = await WriteThumb( writer, thumbnail );
			FileHeader.length_of_raw_thumb = await WriteRawThumb( writer, thumbnail );

			await FileHeader.WriteFileHeader( writer ); 
		}
		/// <summary>
		/// Returns its length as the change in writer.Position. Textures are always flagged absent
		/// because images go out as tiles instead.
		/// </summary>
		private async Task<long> WriteStudioSection( Stream writer ) {
			long startpos = writer.Position;

			await writer.WriteString( FileHeader.headerId );

			await writer.S3Bool(true);	// Scene
			await SceneFile.Write( writer );

			await writer.S3Bool( false ); // No p2 textures 

			await writer.S3Bool( HasPatterns );	// 0=NULL
			if( HasPatterns )
				await patterns.Write( writer ); 

			// Finish off
			await writer.S3Bool( false );
			await writer.S3Bool( false );
			await writer.S3Bool( false );
			await writer.S3Bool( false );
			await writer.S3Bool( false );

			return writer.Position - startpos;
		}

		/// <summary>
		/// Replaces tiledPics with tiles built from images, so GetTextures then reflects what was
		/// written. images must not be null; an empty dictionary writes only a false flag.
		/// </summary>
		private async Task<long> WriteTiledTextures( Stream writer, Dictionary<string, SKImage> images ) {
			long startpos = writer.Position;

			await writer.S3Bool( images.Count > 0 );
			if( images.Count > 0 ) {
				tiledPics = new S3_TiledPictureA();
				tiledPics.SetTiledPictures( images );
				await tiledPics.Write( writer );
			}

			return writer.Position - startpos;
		}

		/// <summary>
		/// The PNG is encoded into memory first so its byte count can be written as a ulong before
		/// the data.
		/// </summary>
		private async Task<long> WriteThumb( Stream writer, SKBitmap thumbnail ) {
			long startpos = writer.Position;

			using (MemoryStream memStream = new MemoryStream())
			{
				using (SKManagedWStream wstream = new SKManagedWStream(memStream))
				{
					thumbnail.Encode(wstream, SKEncodedImageFormat.Png, 90);
					byte[] data = memStream.ToArray();
					await writer.WriteULong( (ulong)data.Length );
					await writer.WriteBytesAsync( data );
				}
			}

			return writer.Position - startpos;
		}

		private async Task<long> WriteRawThumb( Stream writer, SKBitmap thumbnail ) {
			long startpos = writer.Position;

			// Fixed size; the scale factors below stretch the thumbnail to fill it without keeping
			// aspect ratio. A 248 x 344 thumbnail scales by 0.5 both ways, a 200 x 200 one by 0.62
			// and 0.86.
			int iw = 124;
			int ih = 172;
			using (var bitmap = new SKBitmap(iw, ih, SKColorType.Rgb565, SKAlphaType.Opaque))
			{
				using (var canvas = new SKCanvas(bitmap))
				{
					canvas.Clear(SKColors.Transparent);
					using (SKPaint paint = new SKPaint())
					{
						// Src copies source pixels over the cleared bitmap without blending.
						paint.BlendMode = SKBlendMode.Src;
						paint.IsAntialias = true;
						paint.FilterQuality = SKFilterQuality.High;

						float bw = thumbnail.Width;
						float bh = thumbnail.Height;
						float sx = iw / bw;
						float sy = ih / bh;
						canvas.Scale( sx, sy );
						canvas.DrawBitmap(thumbnail, 0, 0, paint);
					}

					// Length-prefixed pixel buffer; with two bytes per RGB565 pixel and unpadded
					// rows it is 124 x 172 x 2 = 42656 bytes.
					using( SKPixmap pixmap = bitmap.PeekPixels() ) {
						byte[] data = pixmap.GetPixelSpan().ToArray();
						await writer.WriteULong( (ulong)data.Length );
						await writer.WriteBytesAsync( data );
					}
				}
			}

			return writer.Position - startpos;
		}

		private void WaterMarkApply( Int64 from, Int64 too ) {

		}

		private async Task writeFooter( Stream writer ) {
			await writer.WriteInt( 2 ); await writer.WriteInt( 5 ); await writer.WriteInt( 0 ); await writer.WriteInt( 3 ); 
			await writer.WriteInt( 32 );
			await writer.WriteString( "studio" );
			await writer.WriteInt( 0x28e185f3 );
			await writer.WriteByteAsync(0xa5);
			await writer.WriteByteAsync(0x21);
		}

		/// <summary>
		/// Clears the debug log first so it holds only this write's entries; SceneFile must be set.
		/// </summary>
		public async Task FastWrite( Stream writer ) {
			S3_Debug.Clear();
			await SceneFile.FastWriteScene( writer );
			S3_Debug.AsString();
		}
		/// <summary>
		/// SceneFile must hold the same sections that were present when the fast data was written.
		/// </summary>
		public async Task FastRead( Stream fastfile, Stream cachefile ) {
			await SceneFile.FastReadScene( fastfile, cachefile );
		}

		protected S3_FontManager fontManager = new S3_FontManager();
		protected SKColor selectColor = new SKColor( 255, 0, 0 );
		protected Dictionary<string, SKPath> clipPaths = new Dictionary<string, SKPath>();
		protected Dictionary<string, SKBitmap> bitmaps = new Dictionary<string, SKBitmap>();

		protected static Assembly callerAssembly;

		private const int EXTENSION_1_MAGIC_NUMBER = 0;
		private const int EXTENSION_2_MAGIC_NUMBER = 0;

		/// <summary>
		/// Used by WriteToBinaryStream; a non-merging parse replaces it with the file's own header,
		/// so saving an opened document builds on that header.
		/// </summary>
		private S3_FileHeader FileHeader = new S3_FileHeader();


		/// <summary>
		/// Null when there is no scene or it has no shapes.
		/// </summary>
		public S3_ShapeA? GetScene() {
			return SceneFile?.GetShapes();
		}
	}
}
