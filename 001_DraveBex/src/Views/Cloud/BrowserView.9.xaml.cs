using DraveBex.Models;
using DraveBex.ViewModels;
using BRADETO.XamarinFormsUtils.Localization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace DraveBex.Views.Cloud
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserView : ContentPage
    {
        public BrowserView()
        {
            InitializeComponent();
        }

        private View CreateEmptyView()
        {
            var rootLayout = new StackLayout();

            var noDesignsLabel = new Label
            {
                Text = Translate("NoDesignsFound"),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 20d
            };
            noDesignsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
            noDesignsLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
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
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("LoadingSuggestions"));
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("LoadingSuggestions"));
            rootLayout.Children.Add(loadingIndicator);

            var suggestionsLayout = new StackLayout();
            suggestionsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("SuggestionsAreVisible"));
            if (Device.Idiom == TargetIdiom.Phone)
                suggestionsLayout.Padding = new Thickness(16d);
            else if (Device.Idiom == TargetIdiom.Tablet)
                suggestionsLayout.Padding = new Thickness(50d, 15d);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Text = Translate("StoreSuggestionsHeaderTitle")
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, GetColorResource("GreyText"), GetColorResource("LightGrey"));
            suggestionsLayout.Children.Add(titleLabel);

            var messageLabel = new Label
            {
                Text = Translate("StoreSuggestionsHeaderMessage")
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
            suggestionsFlex.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Suggestions", BindingMode.OneWay));
            BindableLayout.SetItemTemplate(suggestionsFlex, new DataTemplate(CreateSuggestionItemView));
            suggestionsLayout.Children.Add(suggestionsFlex);

            rootLayout.Children.Add(suggestionsLayout);
            return rootLayout;
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private Color GetColorResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}
