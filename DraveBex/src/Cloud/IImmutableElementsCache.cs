/*
 * Contract for a bitmap cache keyed by source and image id, with links encoding both.
 */
using System.Threading.Tasks;
using SkiaSharp;

namespace DraveBex.Cloud
{
	public interface IImmutableElementsCache
	{
		object CurrentSource { get; set; }
		Task ClearAsync();
		SKBitmap GetImage(string fileId, int imageId);
		void SetImage(int id, byte[] image);
		string GetLink(int bref);
		SKBitmap GetImage(string link);
	}
}
