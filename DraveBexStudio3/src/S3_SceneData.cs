/*
 * Models one scene block of a studio file. S3_SceneProps holds each section as a nullable
 * reference, with a has_ flag derived from null, and S3_Scene reads, writes and merges those
 * sections. In the block format every section is preceded by a boolean presence flag, so Read and
 * Write must step through the sections in matching slot order. A second, flagless fast path writes
 * and reads only the sections that are present, so both sides must hold the same set. The page and
 * tray accessors on S3_Scene pass straight through to props.page and props.properties.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.IO;

using SkiaSharp;
using TalnoZo.File;
using Newtonsoft.Json;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace DraveBex.Studio3 {
	public class S3_SceneProps {
		public float print_bleed;
		public bool selbox_on;
		public S3_SceneGrid grid;
		public S3_SceneTransform transform;
		public S3_SceneProperties properties;
		public S3_ShapeA shapes;
		public S3_SceneWeed weed;
		public S3_SceneLayers layers;
		public S3_SceneLayerInfo layer_info;
		public S3_SceneNesting nesting;
		public S3_SceneSpelling spelling;
		public S3_ScenePhotoScan photoscan;
		public S3_Shape autopanel;
		public S3_SceneOffsetter offsetter;
		public S3_SceneFilter filter;
		public S3_ScenePunchDots punchdots;
		public S3_SceneSnaps snaps;
		/// <summary>
		/// page alone starts filled, so has_page is true for a new scene and Write emits a default
		/// page. If the file's page flag is false, Read leaves this default in place.
		/// </summary>
		public S3_ScenePage page = new S3_ScenePage();

		public S3_SceneProps() { }

		public bool has_grid { get { return grid != null; } }
		public bool has_page { get { return page != null; } }
		public bool has_transform { get { return transform != null; } }
		public bool has_properties { get { return properties != null; } }
		public bool has_shapes { get { return shapes != null; } }
		public bool has_weed { get { return weed != null; } }
		public bool has_layers { get { return layers != null; } }
		public bool has_layer_info { get { return layer_info != null; } }
		public bool has_autopanel { get { return autopanel != null; } }
		public bool has_spelling { get { return spelling != null; } }
		public bool has_photoscan { get { return photoscan != null; } }
		public bool has_offsetter { get { return offsetter != null; } }
		public bool has_filter { get { return filter != null; } }
		public bool has_punchdots { get { return punchdots != null; } }
		public bool has_nesting { get { return nesting != null; } }
		public bool has_snaps { get { return snaps != null; } }
	}

// A scene is a container for all instances of an operation
	public class S3_Scene {
		/// <summary>
		/// The second constructor keeps the caller's props object rather than copying it, so
		/// changes made through either reference show in both.
		/// </summary>
		public S3_SceneProps props = new S3_SceneProps();

		public S3_Scene() { }

		public S3_Scene( S3_SceneProps props ) {
			this.props = props;
		}

		/// <summary>
		/// Holds the value returned by StartBlockRead at the start of the last Read.
		/// </summary>
		public long filePointer { get; set; }

		/// <summary>
		/// Reads grid, page, transform and properties, each only when its flag is true; a section
		/// whose flag is false keeps its current value.
		/// </summary>
		public async Task<S3_Scene> Read( Stream reader, int version ) {
			filePointer = await reader.StartBlockRead();
			S3_Debug.Group( "Scene" );

			if( await reader.S3Bool() )
				props.grid = await new S3_SceneGrid().Read( reader );
			if( await reader.S3Bool() )
				props.page = await new S3_ScenePage().Read( reader );
			if( await reader.S3Bool() )
				props.transform = await new S3_SceneTransform().Read( reader );
			if( await reader.S3Bool() )
				props.properties = await new S3_SceneProperties().Read( reader );

			// Every section after the fourth is read here, and each later field is guarded by
			// CheckLimits.
			await readOptionalParams( reader );

			S3_Debug.GroupEnd();
			reader.EndBlock();
			return this;
		}

		/// <summary>
		/// These five accessors go to props.page with no null check, so page must be set; a fresh
		/// S3_SceneProps satisfies this.
		/// </summary>
		public string MediaInfo {
			get { return props.page.MediaSource; }
			set { props.page.MediaSource = value; }
		}
		public string MediaSize {
			get { return props.page.MediaSize; }
			set { props.page.MediaSize = value; }
		}
		public string MatID {
			get { return props.page.MatID; }
			set { props.page.MatID = value; }
		}
		public string MatSize {
			get { return props.page.MatSize; }
			set { props.page.MatSize = value; }
		}
		public bool RegMarksOn {
			get { return props.page.RegMarksOn; }
			set { props.page.RegMarksOn = value; }
		}
		/// <summary>
		/// Falls back to auto when the properties section is absent. The setter creates that
		/// section on demand, which makes has_properties true, so Write then emits a properties
		/// section.
		/// </summary>
		public string TrayID {
			get {
				if( props.properties != null )
					return props.properties.TrayID;
				return "auto";
			}
			set {
				if( props.properties == null )
					props.properties = new S3_SceneProperties();
				props.properties.TrayID = value;
			}
		}

		/// <summary>
		/// Read order is shapes, weed, layers, layer_info, nesting, spelling, photoscan, offsetter,
		/// filter, then an Int32 and an optional print_bleed. Only the shapes flag is read without
		/// a CheckLimits guard; a failing check leaves that section as it was.
		/// </summary>
		private async Task readOptionalParams( Stream reader ) {
			if( await reader.S3Bool() )
				props.shapes = await new S3_ShapeA().Read( reader );

			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.weed = await new S3_SceneWeed().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.layers = await new S3_SceneLayers().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.layer_info = await new S3_SceneLayerInfo().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.nesting = await new S3_SceneNesting().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.spelling = await new S3_SceneSpelling().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.photoscan = await new S3_ScenePhotoScan().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.offsetter = await new S3_SceneOffsetter().Read( reader );
			if( reader.CheckLimits( 1 ) && await reader.S3Bool() )
				props.filter = await new S3_SceneFilter().Read( reader );

			// When CheckLimits(4) fails, the Int32 and print_bleed are skipped, and print_bleed
			// keeps its current value (0 for a new scene).
			if( !reader.CheckLimits( 4 ) )
				return;
			// Read and discarded; Write puts 0 in this position.
			await reader.ReadInt32();

			// print_bleed has its own flag; Write always sets that flag to true and follows it
			// with the float.
			if( reader.CheckLimits( 4 ) && await reader.S3Bool() )
				props.print_bleed = await reader.ReadSingle();
		}

		/// <summary>
		/// Writes the flag-then-section layout in the slot order Read uses. The slots Read knows as
		/// spelling, offsetter and filter always get false flags, so those sections are never
		/// written here even when present.
		/// </summary>
		public async Task Write( Stream writer ) {
			long startpos = await writer.StartBlockWrite();

			await writer.S3Bool( props.has_grid );
			if( props.has_grid )
				await props.grid.Write( writer );

			await writer.S3Bool( props.has_page );
			if( props.has_page )
				await props.page.Write( writer );

			await writer.S3Bool( props.has_transform );
			if( props.has_transform )
				await props.transform.Write( writer );

			await writer.S3Bool( props.has_properties );
			if( props.has_properties )
				await props.properties.Write( writer );

			await writer.S3Bool( props.has_shapes );
			if( props.has_shapes )
				await props.shapes.Write( writer );

			await writer.S3Bool( props.has_weed );
			if( props.has_weed )
				await props.weed.Write( writer );

			await writer.S3Bool( props.has_layers );
			if( props.has_layers )
				await props.layers.Write( writer );

			await writer.S3Bool( props.has_layer_info );
			if( props.has_layer_info )
				await props.layer_info.Write( writer );

			await writer.S3Bool( props.has_nesting );
			if( props.has_nesting )
				await props.nesting.Write( writer );

			// False in the spelling slot, regardless of has_spelling.
			await writer.S3Bool( false );

			await writer.S3Bool( props.has_photoscan );
			if( props.has_photoscan )
				await props.photoscan.Write( writer );

			// These fill the offsetter and filter slots that Read checks after photoscan.
			await writer.S3Bool( false );
			await writer.S3Bool( false );

			// A zero Int32 for the value Read discards, then an always-true flag, so print_bleed
			// is always stored.
			await writer.WriteInt( 0 );
			await writer.S3Bool( true );
			await writer.WriteSingle( props.print_bleed );

			// punchdots and snaps follow print_bleed, each with its own presence flag.
			await writer.S3Bool( props.has_punchdots );
			if( props.has_punchdots )
				await props.punchdots.Write( writer );

			await writer.S3Bool( props.has_snaps );
			if( props.has_snaps )
				await props.snaps.Write( writer );

			await writer.EndBlock( startpos );
		}

		/// <summary>
		/// Flagless output: sections go out in a fixed order with no presence markers.
		/// FastReadScene lines up with this data only when the reading scene has exactly the same
		/// sections present. punchdots, snaps and print_bleed are not part of this path.
		/// </summary>
		public async Task FastWriteScene( Stream writer ) {
			if( props.has_grid ) await props.grid.FastWrite( writer );
			if( props.has_page ) await props.page.FastWrite( writer );
			if( props.has_transform ) await props.transform.FastWrite( writer );
			if( props.has_properties ) await props.properties.FastWrite( writer );
			if( props.has_shapes ) await props.shapes.FastWrite( writer );
			if( props.has_weed ) await props.weed.FastWrite( writer );
			if( props.has_layers ) await props.layers.FastWrite( writer );
			if( props.has_layer_info ) await props.layer_info.FastWrite( writer );
			if( props.has_nesting ) await props.nesting.FastWrite( writer );
			if( props.has_spelling ) await props.spelling.FastWrite( writer );
			if( props.has_photoscan ) await props.photoscan.FastWrite( writer );
			if( props.has_offsetter ) await props.offsetter.FastWrite( writer );
			if( props.has_filter ) await props.filter.FastWrite( writer );
		}

		/// <summary>
		/// Fills only sections that already exist in props, for example after Read created them.
		/// Absent sections are skipped rather than created, in the same order as FastWriteScene.
		/// </summary>
		public async Task FastReadScene( Stream fastfile, Stream cachefile ) {
			if( props.has_grid ) await props.grid.FastRead( fastfile, cachefile );
			if( props.has_page ) await props.page.FastRead( fastfile, cachefile );
			if( props.has_transform ) await props.transform.FastRead( fastfile, cachefile );
			if( props.has_properties ) await props.properties.FastRead( fastfile, cachefile );
			if( props.has_shapes ) await props.shapes.FastRead( fastfile, cachefile );
			if( props.has_weed ) await props.weed.FastRead( fastfile, cachefile );
			if( props.has_layers ) await props.layers.FastRead( fastfile, cachefile );
			if( props.has_layer_info ) await props.layer_info.FastRead( fastfile, cachefile );
			if( props.has_nesting ) await props.nesting.FastRead( fastfile, cachefile );
			if( props.has_spelling ) await props.spelling.FastRead( fastfile, cachefile );
			if( props.has_photoscan ) await props.photoscan.FastRead( fastfile, cachefile );
			if( props.has_offsetter ) await props.offsetter.FastRead( fastfile, cachefile );
			if( props.has_filter ) await props.filter.FastRead( fastfile, cachefile );
		}

		/// <summary>
		/// True only when a shapes section exists and holds at least one entry; an empty shapes
		/// list counts as no objects.
		/// </summary>
		public bool ContainsObjects() {
			return props.has_shapes && props.shapes.Count > 0;
		}

		/// <summary>
		/// Only shapes are merged; every other section of new_scene is ignored. If this scene has
		/// no shapes yet, an empty S3_ShapeA is created first so Merge has a target.
		/// </summary>
		public void Merge( S3_Scene new_scene ) {
			if( new_scene.props.has_shapes ) {
				if( !props.has_shapes )
					props.shapes = new S3_ShapeA();
				props.shapes.Merge( new_scene.props.shapes );
			}
		}

		/// <summary>
		/// Null when the scene has no shapes section.
		/// </summary>
		public S3_ShapeA GetShapes() {
			return props.shapes;
		}
	}
}
