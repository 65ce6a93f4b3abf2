using System;
using System.Reflection;
using SkiaSharp;

namespace DraveBex
{
	public static class BitmapExtensions
	{
		/// <summary>
		/// Decodes an image embedded in the assembly of the type given.
		/// </summary>
		public static SKBitmap LoadBitmapResource(this Type type, string resourceId)
		{
			using (var stream = type.GetTypeInfo().Assembly.GetManifestResourceStream(resourceId))
			{
				return SKBitmap.Decode(stream);
			}
		}
	}
}
