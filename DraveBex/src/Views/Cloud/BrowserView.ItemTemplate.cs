/*
 * Builds, in code, the visual tree for one non-folder cloud item cell. The cell is a stack holding
 * a framed 76x76 thumbnail area and a name label under it. The thumbnail area layers a fallback
 * image, the bound thumbnail, sync and favourite badges, and a loading spinner. Most bindings
 * resolve against the cell's item, but the fallback image reads the page's binding context. The
 * cell's size changes feed the page's item-height tracking, and its tap and long-press gestures
 * route to the page's handlers.
 */
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Cloud {
	public partial class BrowserView : ContentPage {
		/// <summary>
		/// Each call builds a fresh control tree, so no two cells share controls, triggers or
		/// handlers.
		/// </summary>
		private object LoadItemDataTemplate() {
			var item = new StackLayout();
			var thumbnail = new Frame();
			var thumbnailLayout = new AbsoluteLayout();
			var brokenThumbImage = new Image();
			var thumbImage = new Image();
			var syncImage = new Image();
			var favouriteImage = new Image();
			var loadingIndicator = new ActivityIndicator();
			var nameLabel = new Label();

			// A name scope per cell keeps the registered names from clashing between cells.
			var nameScope = new NameScope();
			NameScope.SetNameScope(item, nameScope);
			((INameScope)nameScope).RegisterName("item", item);
			if (item.StyleId == null)
				item.StyleId = "item";
			((INameScope)nameScope).RegisterName("Thumbnail", thumbnail);
			if (thumbnail.StyleId == null)
				thumbnail.StyleId = "Thumbnail";
			((INameScope)nameScope).RegisterName("thumbImage", thumbImage);
			if (thumbImage.StyleId == null)
				thumbImage.StyleId = "thumbImage";

			item.Style = (Style)FindStaticResource("LibraryItem");
			item.Padding = new Thickness(2d);
			// Every cell reports its height to the page, which stores it as itemHeight for the iOS
			// auto-load count.
			item.SizeChanged += DataTemplate_StackLayout_SizeChanged;
			item.BackgroundColor = Color.White;
			// The gesture effect sits on the stack itself, so the handlers get this stack as
			// sender and read the CloudItem from its BindingContext.
			var gestures = new MultiGestureEffect();
			gestures.Tapped += OnItemTapped;
			gestures.LongPressed += OnItemLongPressed;
			item.Effects.Add(gestures);

			thumbnail.HeightRequest = 76d;
			thumbnail.WidthRequest = 76d;
			thumbnail.HorizontalOptions = LayoutOptions.Center;
			thumbnail.VerticalOptions = LayoutOptions.Center;
			thumbnail.Padding = new Thickness(5d);
			thumbnail.HasShadow = false;
			thumbnail.BackgroundColor = Color.White;

			thumbnailLayout.HorizontalOptions = LayoutOptions.Center;
			thumbnailLayout.VerticalOptions = LayoutOptions.Center;

			// With source set to the page, the image comes from the page's binding context, while
			// its visibility follows the item's LoadingStarted.
			brokenThumbImage.SetBinding(Image.SourceProperty, new Binding("BindingContext.BrokenThumb", source: this));
			brokenThumbImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoadingStarted"));
			brokenThumbImage.Aspect = Aspect.AspectFit;
			AbsoluteLayout.SetLayoutFlags(brokenThumbImage, AbsoluteLayoutFlags.All);
			// The All flags with bounds 0,0,1,1 make the image fill the layout; thumbImage is
			// added after it and so draws on top.
			AbsoluteLayout.SetLayoutBounds(brokenThumbImage, new Rectangle(0d, 0d, 1d, 1d));
			thumbnailLayout.Children.Add(brokenThumbImage);

			thumbImage.SetBinding(Image.SourceProperty, new Binding("Thumbnail"));
			thumbImage.Aspect = Aspect.AspectFit;
			AbsoluteLayout.SetLayoutFlags(thumbImage, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(thumbImage, new Rectangle(0d, 0d, 1d, 1d));
			thumbnailLayout.Children.Add(thumbImage);

			// The converter gets the sync status together with the file-name pattern as its
			// parameter.
			syncImage.SetBinding(Image.SourceProperty, new Binding("SyncStatus",
				converter: (IValueConverter)FindStaticResource("ImageResource"),
				converterParameter: "sync_{0}.png"));
			syncImage.Aspect = Aspect.AspectFit;
			AbsoluteLayout.SetLayoutFlags(syncImage, AbsoluteLayoutFlags.PositionProportional);
			// With PositionProportional the 0,0 position means the top-left corner, while the
			// 20x20 size stays absolute.
			AbsoluteLayout.SetLayoutBounds(syncImage, new Rectangle(0d, 0d, 20d, 20d));
			syncImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncStatus",
				converter: (IValueConverter)FindStaticResource("isNullToBool"),
				converterParameter: "not"));
			thumbnailLayout.Children.Add(syncImage);

			// The favourite icon is resolved once when the cell is built; only its visibility is
			// bound.
			favouriteImage.Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "lib_favourite.png" }).ProvideValue(null);
			favouriteImage.Aspect = Aspect.AspectFit;
			AbsoluteLayout.SetLayoutFlags(favouriteImage, AbsoluteLayoutFlags.PositionProportional);
			// A proportional position of 1,1 puts the 20x20 badge in the bottom-right corner.
			AbsoluteLayout.SetLayoutBounds(favouriteImage, new Rectangle(1d, 1d, 20d, 20d));
			favouriteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFavourite"));
			thumbnailLayout.Children.Add(favouriteImage);

			// Being input-transparent, the spinner covering the thumbnail does not receive taps.
			loadingIndicator.InputTransparent = true;
			loadingIndicator.IsVisible = true;
			loadingIndicator.IsRunning = true;
			AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0d, 0d, 1d, 1d));
			loadingIndicator.Margin = new Thickness(8d);
			loadingIndicator.Color = (Color)FindStaticResource("SilhouetteBlue");
			// The spinner starts visible and running, and it is hidden and stopped only when both
			// conditions hold: thumbImage is not loading and the null-check converter gives False
			// for Thumbnail. Example: if a thumbnail is set but thumbImage is still loading, the
			// spinner stays.
			var loadedTrigger = new MultiTrigger(typeof(ActivityIndicator));
			loadedTrigger.Conditions.Add(new BindingCondition {
				Binding = new Binding("IsLoading", source: thumbImage),
				Value = "False"
			});
			loadedTrigger.Conditions.Add(new BindingCondition {
				Binding = new Binding("Thumbnail", converter: (IValueConverter)FindStaticResource("isNullToBool")),
				Value = "False"
			});
			loadedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			loadedTrigger.Setters.Add(new Setter { Property = ActivityIndicator.IsRunningProperty, Value = false });
			loadingIndicator.Triggers.Add(loadedTrigger);
			thumbnailLayout.Children.Add(loadingIndicator);

			thumbnail.Content = thumbnailLayout;
			item.Children.Add(thumbnail);

			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			nameLabel.HorizontalTextAlignment = TextAlignment.Center;
			nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
			// At most two lines with tail truncation in a fixed 36-unit height keep cells of equal
			// height.
			nameLabel.MaxLines = 2;
			nameLabel.HeightRequest = 36d;
			nameLabel.TextColor = (Color)FindStaticResource("SilhouetteBlue");
			// When IsNew stops being true, the trigger reverts the label to its normal font.
			var newTrigger = new DataTrigger(typeof(Label)) {
				Binding = new Binding("IsNew"),
				Value = "True"
			};
			newTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
			nameLabel.Triggers.Add(newTrigger);
			item.Children.Add(nameLabel);

			return item;
		}
	}
}
