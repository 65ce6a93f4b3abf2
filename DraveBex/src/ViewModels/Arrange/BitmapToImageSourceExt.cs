/*
 * Turns SkiaSharp bitmaps into Xamarin.Forms image sources, encoding the image again on each
 * stream request. The converter awaits a lazily created bitmap task and substitutes an embedded
 * placeholder when no bitmap arrives.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Arrange {
  public static class BitmapToImageSourceExt {
    public static ImageSource ToImageSource(this SKBitmap bmap) {
      SKImage image = SKImage.FromBitmap(bmap);
      return ImageSource.FromStream(() => image.Encode().AsStream());
    }
  }

  class LazyThumbnailToImageConverter : BaseConverter<Lazy<Task<SKBitmap>>, ImageSource> {
    public override Lazy<Task<SKBitmap>> ConvertBackTo(ImageSource value) => throw new System.NotSupportedException();

    public override ImageSource ConvertFrom(Lazy<Task<SKBitmap>> value) {
      var tcs = new TaskCompletionSource<ImageSource>();
      Task.Run(async () => {
        try {
          // Reading Value starts the bitmap load on first use, and later conversions of the same
          // Lazy reuse that task.
          var bmap = await value.Value;
          if (bmap != null) {
            SKImage image = SKImage.FromBitmap(bmap);
            tcs.TrySetResult(ImageSource.FromStream(() => image.Encode().AsStream()));
          } else {
            tcs.TrySetResult(null);
          }
        } catch (Exception) {
          tcs.TrySetResult(null);
        }
      });
      // Blocks until the background work sets a result; a null bitmap or any exception leaves
      // null, so the embedded portrait image is returned instead.
      return tcs.Task.Result ?? ImageSource.FromResource("DraveBex.Resources.portrait.png", typeof(BitmapToImageSourceExt).Assembly);
    }
  }
}
