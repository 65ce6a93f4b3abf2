/*
 * Bitmap placement enums; AspectFit and AspectFill alias Uniform and UniformToFill.
 */
namespace DraveBex
{
	public enum BitmapAlignment
	{
		Start,
		Center,
		End
    }

	public enum BitmapStretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill,

		AspectFit = Uniform,
		AspectFill = UniformToFill
	}
}
