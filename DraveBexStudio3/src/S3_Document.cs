/*
 * Declares the numeric codes for shape kinds, shape behaviour bits, shape property bits and a
 * basic shape category, with no logic of its own. Two of the four enums hold bit values that are
 * meant to be combined and masked; the other two hold plain identifiers. In both bit enums several
 * names share one value, so comparisons treat those names as the same value.
 */
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

namespace DraveBex.Studio3
{
	/// <summary>
	/// Values run 1 to 15, then 33 to 43, then 255; an integer cast from 16 to 32 gives a value
	/// with no name here.
	/// </summary>
	public enum S3_InternalTypes
	{
		it_polygonRect = 1,
		it_polygonGeneral = 2,
		it_polygonLine = 3,
		it_polygonFreehand = 4,
		it_group = 5,
		it_letter = 6,
		it_text = 7,
		it_autoRoundRect = 8,
		it_autoPolygon = 9,
		it_autoRing = 10,
		it_autoArc = 11,
		it_autoGrow = 12,
		it_autoShape = 13,
		it_autoBlank = 14,
		it_autoDimension = 15,
		it_polygonLinearFreehand = 33,
		it_dimension = 34,
		it_rhinestone = 35,
		it_template = 36,
		it_panel = 37,
		it_popupInternalShape = 38,
		it_warp = 39,
		it_warpGen = 40,
		it_warpConical = 41,
		it_popup = 42,
		it_advancedRhinestone = 43,
		it_trace = 255,
	};

	/// <summary>
	/// Lacks the Flags attribute, and its groups reuse values, for example
	/// NOTIFICATION_ALL_RELATIVES, SELECTION_MODIFIER_REGULAR and SHAPE_FLAG_SHOW_ORIGIN_HANDLE are
	/// all 1, so ToString may print any of them.
	/// </summary>
	public enum S3_ShapeFlags
	{
		NOTIFICATION_ALL_RELATIVES       = 0x00000001,
		NOTIFICATION_ATTACHED_RELATIVES  = 0x00000002,
		/// <summary>
		/// 0x3 equals REGULAR (0x1) OR WARP (0x2), so a mask test for either bit alone also passes
		/// for this value.
		/// </summary>
		SELECTION_MODIFIER_EDIT_WARPED_TEXT         = 0x0003, // keeps the vertices unwarped, but warps the handles
		SELECTION_MODIFIER_REGULAR       = 0x0001, // warp the vertices and the handles
		SELECTION_MODIFIER_WARP          = 0x0002, // group of shapes, or text that can not be edited while warped
		SHAPE_FLAG_NOTE                  = 0x00000100,
		SHAPE_FLAG_POPUP                 = 0x00000002,
		SHAPE_FLAG_POPUP_MAIN_FOLD       = 0x00000004,
		SHAPE_FLAG_POPUP_SHAPE           = 0x00000008,
		SHAPE_FLAG_SHOW_ORIGIN_HANDLE    = 0x00000001,
	};

	/// <summary>
	/// The unsigned base type lets 0x80000000 fit, since it exceeds int.MaxValue.
	/// </summary>
	public enum S3_ShapePropertiesFlags : uint
	{
		BLEND_MODE_MULTIPLY									= 0x1, 
		/// <summary>
		/// A zero member: HasFlag with it is true for every value, so check it by equality instead.
		/// </summary>
		BLEND_MODE_NORMAL									= 0x0,
		PROPERTIES_FLAG_UNGROUP_PATH						= 0x1,
		PROPERTIES_FLAG_NO_PRINT							= 0x2,
		PROPERTIES_FLAG_CURVE_HOLDING_TEXT					= 0x10,
		PROPERTIES_FLAG_FILL_OPEN_PATHS						= 0x20,
		PROPERTIES_FLAG_TRANSFORM_DASH_ARRAY				= 0x40,
		PROPERTIES_FLAG_ERASER								= 0x80,
		PROPERTIES_FLAG_ANTIMATTER							= 0x100,
		PROPERTIES_FLAG_AUTO_APPLY							= 0x200,
		PROPERTIES_FLAG_AUTO_SELECT							= 0x400,
		PROPERTIES_FLAG_LINEAR_GRADIENT_TEXTURE				= 0x800,
		PROPERTIES_FLAG_INVISIBILITY_OVERRIDE				= 0x1000,
		PROPERTIES_FLAG_KNIFE								= 0x2000,
		PROPERTIES_FLAG_NESTING_SHAPE						= 0x4000,
		PROPERTIES_FLAG_LOCKED_DEPRECATED_DO_NOT_USE		= 0x10000,
		PROPERTIES_FLAG_SHADOW								= 0x20000,
		PROPERTIES_FLAG_SHADOW_OFFSET_WORLD					= 0x40000,
		PROPERTIES_FLAG_SHADOW_OFFSET_SHAPE					= 0x80000,
		PROPERTIES_FLAG_SHADOW_SUPPRESS_CUT_LINES			= 0x100000,
		PROPERTIES_FLAG_TEXT_COMPOSITION					= 0x200000,
		PROPERTIES_FLAG_BLEND0								= 0x400000,
		PROPERTIES_FLAG_BLEND1								= 0x800000,
		PROPERTIES_FLAG_BLEND2								= 0x1000000,
		PROPERTIES_FLAG_BLEND3								= 0x2000000,
		PROPERTIES_FLAG_KERN								= 0x4000000,
		PROPERTIES_FLAG_PHOTOSCAN1							= 0x8000000,
		PROPERTIES_FLAG_PHOTOSCAN2							= 0x10000000,
		PROPERTIES_FLAG_PHOTOSCAN3							= 0x20000000,
		PROPERTIES_FLAG_TEXT_SIZE_REFERENCE_GLYPH			= 0x80000000,
		/// <summary>
		/// The PARAM group restarts at 0x1, so POINT_FIELD equals UNGROUP_PATH and
		/// BLEND_MODE_MULTIPLY.
		/// </summary>
		PROPERTIES_PARAM_POINT_FIELD						= 0x1,
		PROPERTIES_PARAM_STIPPLE_FLAG						= 0x2,
		PROPERTIES_PARAM_TOOL_2								= 0x4,
		PROPERTIES_PARAM_CURVE_JUSTIFY_CENTRE				= 0x8,
		PROPERTIES_PARAM_CURVE_JUSTIFY_RIGHT				= 0x10,
		PROPERTIES_PARAM_RHINESTONE_6						= 0x20,
		PROPERTIES_PARAM_RHINESTONE_10						= 0x40,
		PROPERTIES_PARAM_RHINESTONE_16						= 0x80,
		PROPERTIES_PARAM_RHINESTONE_20						= 0x100,
		PROPERTIES_PARAM_RHINESTONE_OTHER					= 0x200,
		PROPERTIES_PARAM_MAGNET								= 0x400,
		PROPERTIES_PARAM_PHOTOSCAN4							= 0x800,
		PROPERTIES_PARAM_SECONDARY_HANDLES					= 0x1000,
		PROPERTIES_PARAM_LASSO								= 0x2000,
		/// <summary>
		/// Listed before LASSO_ENCLOSE; the explicit values, not the order, fix each bit.
		/// </summary>
		PROPERTIES_PARAM_TERTIARY_HANDLES					= 0x8000,
		PROPERTIES_PARAM_LASSO_ENCLOSE						= 0x4000
	};

	public enum S3_ShapeType
	{
		vector = 0,
		text = 1,
		letter = 2,
		None = 255		// no shape type: set by no code, kept apart from the three above
	}

}
