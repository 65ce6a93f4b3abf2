/*
 * Reads and writes a binary shape-property block and turns its stroke, fill and dash settings into
 * SkiaSharp paints. Read peeks the block type and sends vector data straight to ReadProperties.
 * Text and letter data get an outer block that holds the shared property block followed by
 * S3_ShapePropertiesText or S3_ShapePropertiesLetter. Every parsed value lands in the single
 * pprops record, and WriteProperties emits the same fields in the same order, so the reader and
 * writer must be changed together. Optional trailing fields are read behind limit checks that
 * return early, so a short block leaves the later fields untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DraveBex.Studio3.ge;
using SkiaSharp;

using DraveBex.Studio3.Layers;
using TalnoZo.File;

namespace DraveBex.Studio3
{
////////
//
//	Shape Properties.
//
////////////
	public class S3_ShapeProperties : S3_Shape
	{
		/// <summary>
		/// Holds every parsed property. The field initializer gives the parameterless constructor a
		/// fresh record, and both paint builders and all the accessors read from it.
		/// </summary>
		private S3_ShapePropertiesProps 	pprops = new S3_ShapePropertiesProps();

		private S3_ShapePropertiesText 		shapePropertiesText;
		private S3_ShapePropertiesLetter 	shapePropertiesLetter;

		private bool changed;

		public S3_ShapeProperties()
			: base()
		{
		}

		/// <summary>
		/// Adopts the caller's property record as-is. Later reads and setters therefore act on that
		/// same record.
		/// </summary>
		public S3_ShapeProperties(S3_ShapePropertiesProps props)
			: base()
		{
			pprops = props;
		}

		/// <summary>
		/// Takes the other shape's property record and its text and letter parts by reference,
		/// without cloning them.
		/// </summary>
		public S3_ShapeProperties(S3_ShapeProperties shape)
			: base()
		{
			pprops = shape.pprops;
			shapePropertiesText = shape.shapePropertiesText;
			shapePropertiesLetter = shape.shapePropertiesLetter;
		}

		public S3_ShapePropertiesText ShapePropertiesText
		{
			get { return shapePropertiesText; }
			set { shapePropertiesText = value; }
		}

		public S3_ShapePropertiesLetter ShapePropertiesLetter
		{
			get { return shapePropertiesLetter; }
			set { shapePropertiesLetter = value; }
		}

		/// <summary>
		/// Picks the reader from the peeked type. Each branch starts its own block read, so the
		/// type is only peeked here and not consumed. An unknown type reads nothing and returns
		/// this with only pprops.type set.
		/// </summary>
		public async Task<S3_ShapeProperties> Read(Stream reader)
		{
			pprops.type    = await reader.PeekBlockType();
			switch (pprops.type)
			{
				case (byte)S3_ShapeType.vector :
					await ReadVector(reader);
					break;
				case (byte)S3_ShapeType.text :
					await ReadText(reader);
					break;
				case (byte)S3_ShapeType.letter :
					await ReadLetter(reader);
					break;					
				default :
					break;					
			}
			return this;
		}

		private async Task ReadVector(Stream reader)
		{
			S3_Debug.Group("ShapeProperties");
			await ReadProperties(reader);		// S3_shapeproperties
			S3_Debug.GroupEnd();			
		}

		private async Task ReadText(Stream reader)
		{
			S3_Debug.Group("ShapePropertiesText");
			await reader.StartBlockRead(); 	// 	size(4),checksum(4)

			// This outer type byte is overwritten by the type byte that ReadProperties reads next,
			// so the inner value is the one kept.
			pprops.type    = await reader.ReadByteAsync();		// should be 1,1 = text

			await ReadProperties(reader);							// S3_shapeproperties

			shapePropertiesText = new S3_ShapePropertiesText();
			await shapePropertiesText.Read(reader);				// S3_shapeproperties_text

			// Closes the outer block only after the trailing text part, because that part lies
			// inside the same outer block as the property block.
			reader.EndBlock(); 				//   include 0 padding

			S3_Debug.GroupEnd();			
		}

		private async Task ReadLetter(Stream reader)
		{
			S3_Debug.Group("ShapePropertiesLetter");
			await reader.StartBlockRead(); 	// 	size(4),checksum(4)

			pprops.type    = await reader.ReadByteAsync();		// should be 2,1 = letter

			await ReadProperties(reader);							// S3_shapeproperties

			shapePropertiesLetter = new S3_ShapePropertiesLetter();
			await shapePropertiesLetter.Read(reader);				// S3_shapeproperties_letter

			reader.EndBlock(); 				//   include 0 padding

			S3_Debug.GroupEnd();			
		}

		private async Task ReadProperties(Stream reader)
		{
			await reader.StartBlockRead(); 	// 	size(4),checksum(4)

			// This overwrites any type taken from Read or from the outer block, so the last type
			// byte read is the stored one.
			pprops.type    = await reader.ReadByteAsync();		// should be 0,2=vector, 1,1 = text, 2,1 = letter
			pprops.linetype = await reader.ReadByteAsync(); 	// = 0 or = 1 if a linecolor (only used by vector)
																// should be 0,255=none (1,1 and 2,1 ???)
			if (pprops.linetype == 1)
			{
				pprops.lineColor = await new S3_Color().Read(reader);	// only if ltype = 1
			}

			pprops.line_transparency = await reader.ReadSingle();
			pprops.line_thickness    = await reader.ReadSingle();

			if (await reader.S3Bool())						// optional parameter: cutterLineStyle
			{
				pprops.cutterLineStyle = await new S3_CutterLineStyle().Read(reader);	// writes out  0
			}
			else
			{
				// Clears any cutter style left from an earlier read, so that WriteProperties
				// writes false for it.
				pprops.cutterLineStyle = null;			}

			pprops.import_no_cut = await reader.S3Bool();
			pprops.joints        = await reader.S3String();	// sub-byte size, bevel, rounded, corner
			pprops.line_ontop    = await reader.S3Bool();
			pprops.endcaps       = await reader.S3String();		// rounded flat square

			// The raw byte is kept unchanged even when fillType is swapped below, so Write always
			// emits the byte as it was read.
			pprops.filltype = await reader.ReadByteAsync();		// 0 to 5, 3=TexturePicRef,5=T_TiledPicRef
			switch (pprops.filltype)
			{
				case 0 :
					pprops.fillType = null;
					break;
				case 1 :
					pprops.fillType = new  S3_FillColor();
					break;
				case 2 :
					pprops.fillType = new S3_GradientColourA();			// GradientColourA ??
					break;
				case 3 : 
					pprops.fillType = new S3_TexturePicRef();			// TexturePicRef
					break;
				case 4 :
					pprops.fillType = new S3_Pattern();
					break;
				case 5 :													// TiledPicRef
					pprops.fillType = new S3_TiledPictureRef();				//
					// seems to be white in Studio, regardless of fill colour
					// use this to override.
					pprops.fillColor = new S3_Color(1.0f,1.0f,1.0f,1.0f);
					break;
				default :
					break;
			}

			// Type 0 and unknown bytes leave fillType null, so no fill payload is consumed and
			// reading goes on at the transparency value.
			if (pprops.fillType != null)
			{
				await pprops.fillType.Read(reader);							// fill_type

				if (pprops.fillType is S3_TexturePicRef )
				{
					// A texture fill is read with its own layout, then replaced by a tiled
					// reference built from its string form, so the renderer handles one picture
					// type. The stored filltype byte stays 3.
					pprops.fillType = new S3_TiledPictureRef(pprops.fillType.ToString());
				}
				if  (pprops.fillType is S3_FillColor )
				{
					// Only a solid fill copies its colour into fillColor. Gradient and pattern
					// fills leave fillColor as it was.
					pprops.fillColor = pprops.fillType.GetColor();
				}
			}

			pprops.fill_transparency = await reader.ReadSingle();
			pprops.theta             = await reader.ReadSingle();
			pprops.inverth           = await reader.S3Bool();
			pprops.invertv           = await reader.S3Bool();
			pprops.lockaspect        = await reader.S3Bool();		// flag (on/off persists) ???

			pprops.flag              = await reader.ReadInt32();

			await readOptionalParams(reader);								// T type, and U type

			pprops.Print();

			reader.EndBlock(); 				//   include 0 padding
		}

		private async Task readOptionalParams(Stream reader)
		{
			// Each CheckLimits call tests whether enough bytes remain before a fixed-size read. If
			// fewer than 8 bytes remain, every optional field after this point keeps its earlier
			// value.
			if (!reader.CheckLimits(8)) return;
			pprops.tscale            = await new S3_Vertex().Read(reader);	// default opt

			pprops.print_lines       = await reader.GetS3Bool(false);
			pprops.offset            = await reader.GetSingle();		// default opt

			pprops.offset_round      = await reader.GetS3Bool(false);

			if (await reader.GetS3Bool(false) && reader.CheckLimits(17))	// bbox, default optional
			{
				// The rectangle is parsed only to advance the stream. It is discarded, and
				// WriteProperties always writes false in its place.
				await new DraveBex.Studio3.ge.S3_geRect().Read(reader);		// 9+8
			}

			// Each matrix is read only when its flag is true and enough bytes remain. Otherwise
			// the field keeps its previous value, which may be null.
			if (await reader.GetS3Bool(false) && reader.CheckLimits(36))	// UV matrix, default opt
			{
				pprops.uvmatrix = await new S3_Matrix3x3().Read(reader);		// opt
			}

			if (await reader.GetS3Bool(false) && reader.CheckLimits(36))	// UV pre matrix, default opt
			{
				pprops.uvprematrix = await new S3_Matrix3x3().Read(reader);	// opt
			}

			if (await reader.GetS3Bool(false) && reader.CheckLimits(36))	// UV post matrix, default opt
			{
				pprops.uvpostmatrix = await new S3_Matrix3x3().Read(reader);	// opt
			}

			pprops.offset_internal = await reader.GetS3Bool(false);			// default opt

			pprops.fill_type       = await reader.GetInt32();				// fill_type field, default opt

			if (!reader.CheckLimits(8)) return;
			pprops.fill_focus   = await new S3_Vertex().Read(reader);		// fill_focus

			// *** MASK -> clipping shape ***
			//		avoid white mask (will disable fill)
			if (!reader.CheckLimits(6)) return;

			string which_case = "d";
			// Peeks at the next six bytes without consuming them, so the bytes stay in the stream
			// for the mask or dash reads that follow. The tests run in order: a first byte of 3 or
			// 4 gives a picture or pattern mask, and a first byte of 1 gives case f. Otherwise
			// byte 5 equal to 1 gives c, then byte 1 equal to 1 gives e, and anything else gives
			// d.
			byte[] mask_peek = await reader.PeekBytes(6);
			if (mask_peek[0] == 3)
			{
				which_case = "a";
			}
			else
			if (mask_peek[0] == 4)
			{
				which_case = "b";
			}
			else
			if (mask_peek[0] == 1)				// saturation
			{
				which_case = "f";
			}
			else
			if (mask_peek[5] == 1)				// fill_type
			{
				which_case = "c";
			}
			else
			if (mask_peek[1] == 1)				// transparency
			{
				which_case = "e";
			}

			// In cases c and f no mask type byte is read at all. The mask is cleared and the
			// peeked bytes are left for the dash flag.
			if (which_case == "c" || which_case == "f")
			{
				pprops.mask = null;
			}
			else
			{
				// Cases a, b, d and e consume the mask type byte. Unknown values leave the mask as
				// it was and read no payload.
				pprops.masktype = await reader.ReadByteAsync();			// mask type

				switch (pprops.masktype)
				{
					case 0 :												// none
						pprops.mask = null;
						break;
					case 3 :												// picture
						pprops.mask = await new S3_TexturePicRef().ReadInit(reader);
						break;
					case 4 :												// pattern
						pprops.mask = await new S3_Pattern().ReadInit(reader);
						break;
					default :
						break;
				}
			}

			// *** Dash ****
			if (await reader.GetS3Bool(false))							// dash, default opt
			{
				pprops.dash = await new S3_DashStyle().Read(reader);
			}

			pprops.dash_offset = await reader.GetSingle();				// dash_offset

			// *** Effects ***
			if (await reader.GetS3Bool(false))							// effects, default opt
			{
				pprops.effects = await new S3_ShapePropertiesEffectsA().Read(reader);		// effects_list
			}

			pprops.layer = await reader.GetS3String();							// layer

			// One check covers the whole shadow group, which is a colour, a float and a vertex. If
			// it fails, the shadow and every later field are skipped.
			if (!reader.CheckLimits(24)) return;
			pprops.shadow      = await new S3_Color().Read(reader);						// shadow
			pprops.shadow_transparency = await reader.ReadSingle();
			pprops.shadow_offset = await new S3_Vertex().Read(reader);

			// *** Blending Modes ***
			if (!reader.CheckLimits(16)) return;
			pprops.blend_stroke    = await reader.ReadUInt64();							// blend_stroke
			pprops.blend_fill      = await reader.ReadUInt64();							// blend_fill
			pprops.sharp_corners_threshold = await reader.GetSingle();								// sharp_corners_threshold

			pprops.param           = await reader.GetUInt64();						// param

			pprops.filter_id       = await reader.GetInt32();

			if (await reader.GetS3Bool(false))
			{
				pprops.ink = await new S3_Color().Read(reader);						// ink default opt
			}
			else
			{
				pprops.ink = null;
			}

			// The file stores the upper bound, so the element count is one more. For example, a
			// stored 2 gives 3 floats, and a stored -1 gives 0 floats and an empty array.
			// WriteProperties writes Length - 1, or -1 when the array is null.
			int filters_arr_count = await reader.GetInt32() + 1;						// filter_param ubound
			// A negative count is rejected, and the division bound keeps count * 4 from
			// overflowing int. If the test fails, filter_param keeps its earlier value and no
			// floats are consumed.
			if (filters_arr_count>=0 && filters_arr_count <= int.MaxValue / 4 && reader.CheckLimits(filters_arr_count * 4))
			{
				pprops.filter_param = new float[filters_arr_count];
				for (int i=0; i<filters_arr_count; i++)
				{
					pprops.filter_param[i] = await reader.GetSingle();
				}
			}


			pprops.depth = await reader.GetSingle();									// depth
			pprops.derived = await reader.GetSingle();								// derived

			if (await reader.GetS3Bool(false))
			{
				pprops.line_effect = await new S3_LinePatternSpecToken().Read(reader);// default opt
			}

			pprops.pattern_length = await reader.GetSingle();
			pprops.line_effect_repeats = await reader.GetSingle();
			pprops.line_effect_mode = await reader.GetInt32();
			pprops.compression_amount = await reader.GetSingle();
		}

		/// <summary>
		/// Writes the layout that matches ptype. Any other value writes nothing.
		/// </summary>
		public async Task Write(Stream writer, S3_ShapeType ptype)
		{
			switch (ptype)
			{
				case S3_ShapeType.vector :
					await WriteProperties(writer);
					break;
				case S3_ShapeType.text :
					await WriteText(writer);
					break;
				case S3_ShapeType.letter :
					await WriteLetter(writer);
					break;
			}
			return;
		}


		private async Task WriteText(Stream writer)
		{
			long startpos = await writer.StartBlockWrite(); 	// 	size(4),checksum(4)

			// Matches the outer type byte that ReadText reads after its block header. WriteLetter
			// uses 0x02 for the same purpose.
			await writer.WriteByteAsync(0x01);		// block type

			await WriteProperties(writer);							// S3_shapeproperties

			// shapePropertiesText must have been set, by ReadText or through the property, before
			// a text shape is written.
			await shapePropertiesText.Write(writer);				// S3_shapeproperties_text

			await writer.EndBlock(startpos); 				//   include 0 padding		
		}

		private async Task WriteLetter(Stream writer)
		{
			long startpos = await writer.StartBlockWrite(); 	// 	size(4),checksum(4)

			await writer.WriteByteAsync(0x02);		// block type

			await WriteProperties(writer);							// S3_shapeproperties

			await shapePropertiesLetter.Write(writer);				// S3_shapeproperties_letter

			await writer.EndBlock(startpos); 				//   include 0 padding		
		}

		/// <summary>
		/// Writes fields in exactly the order ReadProperties and readOptionalParams read them.
		/// lineColor (when linetype is 1), tscale, fill_focus, shadow and shadow_offset are
		/// dereferenced without a null check, so they must be set before writing.
		/// </summary>
		private async Task WriteProperties(Stream writer)
		{
			long startpos = await writer.StartBlockWrite(); 	// 	size(4),checksum(4)

			await writer.WriteByteAsync(pprops.type);		// 0 for vector, 1 for text, 2 for letter

			await writer.WriteByteAsync(pprops.linetype); 	// 0=none, 1= has a line colour				
			if (pprops.linetype == 1)
			{
				await pprops.lineColor.Write(writer);
			}

			await writer.WriteSingle(pprops.line_transparency);
			await writer.WriteSingle(pprops.line_thickness);

			await writer.S3Bool(pprops.cutterLineStyle != null);					
			if (pprops.cutterLineStyle != null)
			{
				await pprops.cutterLineStyle.Write(writer);
			}

			await writer.S3Bool(pprops.import_no_cut);
			await writer.S3String(pprops.joints);
			await writer.S3Bool(pprops.line_ontop);
			await writer.S3String(pprops.endcaps);

			// Fill
			await writer.WriteByteAsync(pprops.filltype);		// 0 to 5, fill type
			// The fill payload follows the raw filltype byte. A texture fill that was replaced by
			// a tiled reference on reading is therefore written by the tiled type's Write, behind
			// the original byte 3.
			if (pprops.fillType != null)
			{
				await pprops.fillType.Write(writer);
			}

			await writer.WriteSingle(pprops.fill_transparency);
			await writer.WriteSingle(pprops.theta);
			await writer.S3Bool(pprops.inverth);
			await writer.S3Bool(pprops.invertv);
			await writer.S3Bool(pprops.lockaspect);
			await writer.WriteInt(pprops.flag);

			await pprops.tscale.Write(writer);
			await writer.S3Bool(pprops.print_lines);
			await writer.WriteSingle(pprops.offset);

			await writer.S3Bool(pprops.offset_round);

			await writer.S3Bool(false);									// bbox writes out 0 (false)

			await writer.S3Bool(pprops.uvmatrix != null);					// uv
			if (pprops.uvmatrix != null)
			{
				await pprops.uvmatrix.Write(writer);
			}

			await writer.S3Bool(pprops.uvprematrix != null);					// uv pre
			if (pprops.uvprematrix != null)
			{
				await pprops.uvprematrix.Write(writer);
			}

			await writer.S3Bool(pprops.uvpostmatrix != null);					// uv post
			if (pprops.uvpostmatrix != null)
			{
				await pprops.uvpostmatrix.Write(writer);
			}
			await writer.S3Bool(pprops.offset_internal);

			await writer.WriteInt(pprops.fill_type);

			await pprops.fill_focus.Write(writer);
			// The mask type byte is always written here, although the reader skips it in peek
			// cases c and f.
			await writer.WriteByteAsync(pprops.masktype);				// mask
			if (pprops.mask != null)
			{
				await pprops.mask.Write(writer);
			}

			await writer.S3Bool(pprops.dash != null);					// dash
			if (pprops.dash != null)
			{
				await pprops.dash.Write(writer);
			}
			await writer.WriteSingle(pprops.dash_offset);

			await writer.S3Bool(pprops.effects != null);					// effects
			if (pprops.effects != null)
			{
				await pprops.effects.Write(writer);
			}

			await writer.S3String(pprops.layer);					// layer
			await pprops.shadow.Write(writer);						// shadow
			await writer.WriteSingle(pprops.shadow_transparency);				// shadow_transparency
			await pprops.shadow_offset.Write(writer);				// shadow offset

			await writer.WriteULong(pprops.blend_stroke);						// blend_stroke
			await writer.WriteULong(pprops.blend_fill);							// blend_fill
			await writer.WriteSingle(pprops.sharp_corners_threshold);					// sharp_corners_threshold

			await writer.WriteULong(pprops.param);								// param
			await writer.WriteInt(pprops.filter_id);

			await writer.S3Bool(pprops.ink != null);					// ink
			if (pprops.ink != null)
			{
				await pprops.ink.Write(writer);
			}

			// A null array is written as -1, which reads back as an empty array, not as null.
			if (pprops.filter_param != null)						// filter_param
			{
				await writer.WriteInt(pprops.filter_param.Length -1);
				foreach (float f in pprops.filter_param)
				{
					await writer.WriteSingle(f);
				}
			}
			else
			{
				await writer.WriteInt(-1);
			}

			await writer.WriteSingle(pprops.depth);
			await writer.WriteSingle(pprops.derived);

			await writer.S3Bool(pprops.line_effect != null);					// line_effect
			if (pprops.line_effect != null)
			{
				await pprops.line_effect.Write(writer);
			}

			await writer.WriteSingle(pprops.pattern_length);
			await writer.WriteSingle(pprops.line_effect_repeats);
			await writer.WriteInt(pprops.line_effect_mode);
			await writer.WriteSingle(pprops.compression_amount);

			await writer.EndBlock(startpos); 				//   include 0 padding
		}

		// Useful access members
		public int Flags
		{
			get { return pprops.flag; }
			set { pprops.flag = value; }
		}

		public string Layer
		{
			get { return pprops.layer; }
			set { pprops.layer = value; }
		}

		public S3_Color LineColour
		{
			get { return pprops.lineColor; }
			set { pprops.lineColor = value; }
		}

		public S3_Color FillColour
		{
			get { return pprops.fillColor; }
			set { pprops.fillColor = value; }
		}

		public float LineThickness
		{
			get { return pprops.line_thickness; }
			set { pprops.line_thickness = value; }
		}

		/// <summary>
		/// Returns a new empty list when no effects were read, so callers can iterate without a
		/// null check.
		/// </summary>
		public List<Dictionary<string,string>> ShapePropertyEffects 
		{
			get
			{ 
				if (pprops.effects==null)
				{
					return new List<Dictionary<string,string>>();
				}
				else
				{
					return pprops.effects.ShapePropertyEffects;
				}
			}
		}

		
		/// <summary>
		/// Builds a new paint on each call from fillColor, which must be non-null. Each returned
		/// SKPaint is disposable and belongs to the caller.
		/// </summary>
		public SKPaint FillAsSKPaint
		{
			get
			{ 
				SKPaint paint= new SKPaint
				{
					Color = pprops.fillColor.AsSKColor(),
					IsAntialias = true,
					IsStroke = false,
				};
				return paint;
			}
		}

		public SKPaint LineAsSKPaint
		{
			get
			{ 

				// The defaults are miter joins with limit 4 and butt caps. The endcaps and joints
				// strings below override them only for exact lowercase matches, so any other
				// string keeps the defaults.
				SKPaint paint= new SKPaint
				{
					StrokeWidth = pprops.line_thickness,
					StrokeMiter = 4.0f,
					StrokeJoin = SKStrokeJoin.Miter,
					StrokeCap = SKStrokeCap.Butt,
					IsAntialias = true,
					IsStroke = true,
					Color = pprops.lineColor.AsSKColor(),				
				};
				switch (pprops.endcaps)
				{
					case "rounded" :
						paint.StrokeCap = SKStrokeCap.Round;
						break;
					case "flat" :
						paint.StrokeCap = SKStrokeCap.Butt;
						break;
					case "square" :
						paint.StrokeCap = SKStrokeCap.Square;
						break;
					default: 
						break;
				}

				//  SKStrokeJoin  Bevel Miter Round 
				switch (pprops.joints)		// Corner (still called Miter in sk library)
				{
					case "rounded" :
						paint.StrokeJoin = SKStrokeJoin.Round;
						break;
					case "bevel" :
						paint.StrokeJoin = SKStrokeJoin.Bevel;
						break;
					case "corner" :
						paint.StrokeJoin = SKStrokeJoin.Miter;
						break;
					default: 
						break;
				}

				// Dash lengths are stored relative to line width and scaled by thickness here. For
				// example, dashes {2, 1} at thickness 0.5 become {1, 0.5}. A thickness of 0 or
				// below uses width 1, and the phase is always 0, so dash_offset is not applied.
				if ((pprops.dash != null)&&(pprops.dash.dashes.Length != 0)) 
				{
					float[] ondash= new float[pprops.dash.dashes.Length];
					float  width = 1.0f;
					if (pprops.line_thickness>0.0f)  width = pprops.line_thickness;	
					for (int i=0;i<pprops.dash.dashes.Length;i++)
					{
						ondash[i] = pprops.dash.dashes[i]*width;
					}
					paint.PathEffect = SKPathEffect.CreateDash(ondash,0.0f);
				}

				return paint;

			}
		}


		/// <summary>
		/// Uses the same scaling as LineAsSKPaint, for callers that need only the path effect. It
		/// returns null when there is no dash style or the dash style has no entries.
		/// </summary>
		public SKPathEffect GetDashes 
		{
			get 
			{ 	
				SKPathEffect path_effect =  null;
				if ((pprops.dash != null)&&(pprops.dash.dashes.Length != 0)) 
				{
					float[] ondash= new float[pprops.dash.dashes.Length];
					float  width = 1.0f;
					if (pprops.line_thickness>0.0f)  width = pprops.line_thickness;	
					for (int i=0;i<pprops.dash.dashes.Length;i++)
					{
						ondash[i] = pprops.dash.dashes[i]*width;
					}
					path_effect = SKPathEffect.CreateDash(ondash,0.0f);
				}
				return path_effect;
			}
		}

		public S3_DashStyle DashStyle
		{
			get {return pprops.dash;}
			set {pprops.dash = value;}
		}

		public SKMatrix UVPreMatrix 
		{
			// Dereferences the stored matrix directly, so the getter needs a matrix that was read
			// with its flag set or assigned through the setter. The same holds for UVMatrix and
			// UVPostMatrix.
			get { return  pprops.uvprematrix.AsSKMatrix(); }
			set { pprops.uvprematrix = new S3_Matrix3x3(value) ; }
		}

		public SKMatrix UVMatrix 
		{
			get { return  pprops.uvmatrix.AsSKMatrix(); }
			set { pprops.uvmatrix = new S3_Matrix3x3(value) ; }
		}

		public SKMatrix UVPostMatrix 
		{
			get { return  pprops.uvpostmatrix.AsSKMatrix(); }
			set { pprops.uvpostmatrix = new S3_Matrix3x3(value) ; }
		}

		public S3_FillType FillType
		{
			get { return pprops.fillType; }
			set { pprops.fillType = value; }
		}

		/// <summary>
		/// Uses the same test that both dash builders use, so a true value means they return a dash
		/// effect.
		/// </summary>
		public bool hasDashes
		{
			get
			{
				return ((pprops.dash != null)&&(pprops.dash.dashes.Length != 0));
			}
		}

		public S3_DashStyle GetDashStyle 
		{
			get 
			{ 	
				return pprops.dash;
			}
		}

		public float GetDashOffset
		{
			get 
			{ 	
				return pprops.dash_offset;
			}
		}
	}

////////
//
//	Shape Properties Text.
//
////////
	public class S3_ShapePropertiesText
	{
		/// <summary>
		/// These defaults stand until Read replaces all three values. Write emits them in the order
		/// Read consumes them.
		/// </summary>
		private   string justify = "Left";

		private float  spacing = 1.0f;
		private float  vspacing = 1.0f;

		public S3_ShapePropertiesText()
		{
		}

		public async Task Read(Stream reader)
		{
			// These three values have no length guard before them, so they are read directly after
			// the shared property block inside the outer text block.
			justify  = await reader.GetS3String();				// right, left
			spacing  = await reader.GetSingle();		// def 1.0
			vspacing = await reader.GetSingle();		// def 1.0
			Print();
		}


		public async Task Write(Stream writer)
		{
			await writer.S3String(justify);
			await writer.WriteSingle(spacing);
			await writer.WriteSingle(vspacing);
			
			return;
		}


		private void Print()
		{
			S3_Debug.Group("ShapePropertyText params");
			S3_Debug.Property("justify", justify);
			S3_Debug.Property("spacing", spacing.ToString());
			S3_Debug.Property("vspacing", vspacing.ToString());
			S3_Debug.GroupEnd();

		}
	}	//	


////////
//
//	Shape Properties Letter.
//
////////
	public class S3_ShapePropertiesLetter
	{
		private string family = "";
		private string style = "";

		private bool bold;
		private bool italic;
		private bool underline;

		private float textscale = 1.0f;
		private float textsize = 1.0f;

		/// <summary>
		/// Starts as Arial, so a failed lookup during Read leaves a usable face or the last one
		/// resolved.
		/// </summary>
		SKTypeface typeface = SKTypeface.FromFamilyName("Arial");
		SKFontStyleWeight weight = SKFontStyleWeight.Normal;

		public S3_ShapePropertiesLetter()
		{
		}

		public string Family
		{
			get { return family; }
 			set	{ family = value; }
		}

		public string Style			// eg Arial normal, Arial narrow
		{
			get { return style; }
 			set	{ style = value; }
		}

		public bool Bold
		{
			get { return bold; }
 			set	{ bold = value; }
		}

		public bool Italic
		{
			get { return italic; }
 			set	{ italic = value; }
		}

		public bool Underline
		{
			get { return underline; }
 			set	{ underline = value; }
		}

		public float TextScale
		{
			get { return textscale; }
 			set	{ textscale = value; }
		}

		public float TextSize
		{
			get { return textsize; }
 			set	{ textsize = value; }
		}

		public async Task Read(Stream reader)
		{
			// The first five values are strings and flags. The two sizes that follow use
			// ReadSingle, in the order Write emits them.
			family =  await reader.GetS3String();			// string
			style =  await reader.GetS3String();			// string
			bold = await reader.GetS3Bool();					// s3bool
			italic = await reader.GetS3Bool();					// s3bool
			underline = await reader.GetS3Bool();				// s3bool
			textscale = await reader.ReadSingle();			// def 1.0
			textsize = await reader.ReadSingle();			// def 1.0

			// An empty family is replaced before lookup. The replacement is also what Write later
			// stores.
			if (family == "")
			{
				family = "Arial";
			}
			try
			{ 
				var test = SKTypeface.FromFamilyName(family);
				// If the family lookup returns null, the embedded font is tried. If that also
				// fails, typeface keeps its previous value.
				if (test!=null)
				{
					typeface = test;
				}
				else
				{
					S3_Debug.Property("Font Error!",family + " not found");
					test = GetTypeface("gentium_plus.ttf");
					if (test != null)
					{
						typeface = test;
					}
				}
			}
			catch (Exception err)
			{
				S3_Debug.Property("Font Exception!",err.ToString());
			}

			Print();
		}

		/// <summary>
		/// Loads a font that is embedded in the running assembly under a fixed resource prefix. It
		/// returns null when the assembly or the named resource is not found.
		/// </summary>
		public SKTypeface GetTypeface(string fullFontName) 
		{
			SKTypeface sKTypeface = null;
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			if (assembly == null){
				return(sKTypeface);
			}
			// The resource stream is disposed when the using block ends, after FromStream has been
			// given it.
			using (Stream stream = assembly.GetManifestResourceStream("DraveBex.Resources.Font." + fullFontName)) {
				if (stream != null) 
				{
					sKTypeface = SKTypeface.FromStream(stream);
				}
			}
			return (sKTypeface);
		}

		/// <summary>
		/// Writes only the seven serialised fields. The resolved typeface is not stored, and Read
		/// rebuilds it from the family name.
		/// </summary>
		public async Task Write(Stream writer)
		{

			await writer.S3String(family);			// string
			await writer.S3String(style);			// string
			await writer.S3Bool(bold);					// s3bool
			await writer.S3Bool(italic);					// s3bool
			await writer.S3Bool(underline);				// s3bool
			await writer.WriteSingle(textscale);			// def 1.0
			await writer.WriteSingle(textsize);			// def 1.0
		}

		private void Print()
		{
			S3_Debug.Group("ShapePropertyLetter params");
			S3_Debug.Property("family", family);
			S3_Debug.Property("style", style);
			S3_Debug.Property("bold", bold.ToString());
			S3_Debug.Property("italic", italic.ToString());
			S3_Debug.Property("underline", underline.ToString());
			S3_Debug.Property("textscale", textscale.ToString());
			S3_Debug.Property("textsize", textsize.ToString());
			S3_Debug.GroupEnd();
		}
	}	//	
}
