/*
 * Builds the footer under the design list, made of three stacked parts. A "no designs" message
 * shows when IsEmpty is true, a spinner while LoadingSuggestions is true, and a store-suggestions
 * panel when SuggestionsAreVisible is true. The panel lays out the Suggestions collection in a
 * wrapping row and creates each entry with CreateSuggestionItemView. Colours come from
 * GetColorResource, which checks the page's resources before the application's.
 */
using DraveBex.Models;
using DraveBex.ViewModels;
using BRADETO.XamarinFormsUtils;
using ValdaNex;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private View LoadFooterTemplate()
        {
            var rootLayout = new StackLayout();

            var noDesignsLabel = new Label
            {
                Text = TranslateText("NoDesignsFound"),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 20d
            };
            noDesignsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
            // Light theme uses GreyText and dark theme uses LightGrey; the other footer labels
            // follow the same rule.
            noDesignsLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
            // When SuggestionsEnabled matches "False", the message gets 60 padding on every side,
            // because no suggestion panel follows it.
            var paddingTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("SuggestionsEnabled"),
                Value = "False"
            };
            paddingTrigger.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(60d) });
            noDesignsLabel.Triggers.Add(paddingTrigger);
            rootLayout.Children.Add(noDesignsLabel);

            var loadingIndicator = new ActivityIndicator
            {
                HeightRequest = 40d,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = GetColorResource("SilhouetteBlue")
            };
            // One flag drives both the animation and the visibility, so the spinner takes no space
            // while idle.
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("LoadingSuggestions"));
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoadingSuggestions"));
            rootLayout.Children.Add(loadingIndicator);

            var suggestionsLayout = new StackLayout();
            suggestionsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SuggestionsAreVisible"));
            // Phones get 16 padding all round and tablets 50 left and right with 15 top and
            // bottom; any other idiom keeps the default padding.
            if (Device.Idiom == TargetIdiom.Phone)
                suggestionsLayout.Padding = new Thickness(16d);
            else if (Device.Idiom == TargetIdiom.Tablet)
                suggestionsLayout.Padding = new Thickness(50d, 15d);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Text = TranslateText("StoreSuggestionsHeaderTitle")
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
            suggestionsLayout.Children.Add(titleLabel);

            var messageLabel = new Label
            {
                Text = TranslateText("StoreSuggestionsHeaderMessage")
            };
            messageLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
            suggestionsLayout.Children.Add(messageLabel);

            var suggestionsFlex = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Center,
                AlignItems = FlexAlignItems.Center,
                AlignContent = FlexAlignContent.Start
            };
            // One-way binding: the panel follows changes in the view model's Suggestions, and
            // nothing is written back to it.
            suggestionsFlex.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Suggestions", BindingMode.OneWay));
            // The template is a factory delegate, so each suggestion gets its own freshly built
            // view.
            BindableLayout.SetItemTemplate(suggestionsFlex, new DataTemplate(CreateSuggestionItemView));
            suggestionsLayout.Children.Add(suggestionsFlex);

            rootLayout.Children.Add(suggestionsLayout);
            return rootLayout;
        }

        // A store design (StoreItem): thumbnail that buys or opens it, cart and cut-type icons, price.
        private View CreateSuggestionItemView()
        {
            var thumbnail = new Frame
            {
                Padding = new Thickness(10d),
                BorderColor = GetColorResource("LightGreyText"),
                HasShadow = false,
                Content = new Image { Aspect = Aspect.AspectFit, HeightRequest = 80d, WidthRequest = 80d }
            };
            thumbnail.Content.SetBinding(Image.SourceProperty, "Thumbnail");
            var tap = new TapGestureRecognizer();
            // The page is the source, so tapping runs the page view model's purchase command with
            // the design's Id instead of the whole item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BuyStoreDesignAsyncCommand", source: this));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");
            thumbnail.GestureRecognizers.Add(tap);

            var infoLayout = new StackLayout { Padding = new Thickness(1d), Orientation = StackOrientation.Horizontal };
            // The cart icon gets no cut type, so it is always visible; the two cut-type icons
            // appear only for designs of the matching type.
            infoLayout.Children.Add(CreateIcon("shopping-cart.png", null));
            infoLayout.Children.Add(CreateIcon("cuttype-3d.png", DesignCutType.Cut3D));
            infoLayout.Children.Add(CreateIcon("cuttype-sketch.png", DesignCutType.Sketch));
            var priceLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            priceLabel.SetBinding(Label.TextProperty, "Price");
            priceLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
            infoLayout.Children.Add(priceLabel);

            return new StackLayout { Padding = new Thickness(10d), Children = { thumbnail, infoLayout } };
        }

        // an icon shown always, or only for designs of the given cut type
        private Image CreateIcon(string source, DesignCutType? cutType)
        {
            var icon = new Image
            {
                Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null),
                Aspect = Aspect.AspectFit,
                WidthRequest = 20d
            };
            if (cutType != null)
                icon.SetBinding(VisualElement.IsVisibleProperty, new Binding("Type", converter: (IValueConverter)FindStaticResource("IsEqualTo"), converterParameter: cutType.Value));
            return icon;
        }

        private Color GetColorResource(string key)
        {
            // A key in the page's own dictionary overrides the application's; if the page has no
            // dictionary, the application one is used directly.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            // The ResourceDictionary indexer throws KeyNotFoundException when neither dictionary
            // has the key.
            return (Color)Application.Current.Resources[key];
        }
    }
}
