/*
 * Builds the whole page in code. It puts converters and the item/folder template selector into
 * page resources, then lays out four rows: a search header, filters or folder path, a refreshable
 * grid of items with overlay buttons, and a bottom bar. FindStaticResource checks page resources
 * before application resources.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraveBex.Views.Controls;
using DraveBex.ViewModels;
using Microsoft.AppCenter.Analytics;

using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Localization;

namespace DraveBex.Views.Cloud
{
    public partial class BrowserView : ContentPage
    {
        private const string ID = "Library";

        private BrowserView page;
        private Grid mainGrid;
        private CollectionView folderView;
        private Button mergeButton;
        private ImageTextButton Filters;
        private ImageTextButton Library;

        private void InitializeComponent()
        {
            page = this;

            // Page resources
            var resources = new ResourceDictionary();
            Resources = resources;

            var imageTextTemplate = new ControlTemplate(LoadImageTextTemplate);
            var isNullToBool = new IsNullConverter();
            resources.Add("ImageTextTemplate", imageTextTemplate);
            resources.Add("InitialNumberOfItems", 60);
            resources.Add("isNullToBool", isNullToBool);
            resources.Add("IsEqualTo", new IsEqualToConverter());
            resources.Add("Translate", new TranslateConverter());
            resources.Add("ImageResource", new ImageResourceConverter());

            var itemDataTemplate = new DataTemplate(LoadItemDataTemplate);
            resources.Add("itemDataTemplate", itemDataTemplate);
            var folderDataTemplate = new DataTemplate(LoadFolderDataTemplate);
            resources.Add("folderDataTemplate", folderDataTemplate);

            var cloudItemDataTemplateSelector = new CloudItemDataTemplateSelector
            {
                ItemTemplate = itemDataTemplate,
                FolderTemplate = folderDataTemplate
            };
            resources.Add("cloudItemDataTemplateSelector", cloudItemDataTemplateSelector);

            var emptyViewOnIOS = new Label
            {
                Text = TranslateText("NoDesignsFound"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            emptyViewOnIOS.SetBinding(IsVisibleProperty, "IsReady");
            resources.Add("emptyViewOnIOS", emptyViewOnIOS);

            // Page properties
            SetBinding(TitleProperty, new Binding("Title") { TargetNullValue = TranslateText("Library") });
            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);
            BackgroundColor = Color.White;

            mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // Row 0: search bar and create folder button
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            Grid.SetRow(headerGrid, 0);

            var searchBar = new SearchBarEx
            {
                VerticalOptions = LayoutOptions.Center,
                Placeholder = TranslateText("Search"),
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(0), Tablet = new Thickness(10, 0) }
            };
            Grid.SetColumn(searchBar, 0);
            searchBar.SetBinding(IsVisibleProperty, new Binding("IsFolderPicker", converter: (IValueConverter)FindStaticResource("not")));
            searchBar.SetBinding(SearchBar.TextProperty, "SearchText");
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "PerformSearchCommand");
            headerGrid.Children.Add(searchBar);

            var createFolderButton = new ImageButton
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile("createFolder.png"),
                Margin = new OnIdiom<Thickness> { Phone = new Thickness(0, 0, 10, 0), Tablet = new Thickness(7, 7, 25, 7) },
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(createFolderButton, 1);
            createFolderButton.SetBinding(IsVisibleProperty, "CanCreateFolder");
            createFolderButton.SetBinding(ImageButton.CommandProperty, "CreateFolderCommand");
            headerGrid.Children.Add(createFolderButton);

            var headerTopLine = new BoxView
            {
                Color = (Color)FindStaticResource("UltraLightGrey"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumnSpan(headerTopLine, 2);
            headerTopLine.SetBinding(IsVisibleProperty, "IsFiltersLibrary_ButtonsVisible");
            headerGrid.Children.Add(headerTopLine);

            var headerBottomLine = new BoxView
            {
                Color = (Color)FindStaticResource("UltraLightGrey"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumnSpan(headerBottomLine, 2);
            headerBottomLine.SetBinding(IsVisibleProperty, "CanCreateFolder");
            headerGrid.Children.Add(headerBottomLine);

            mainGrid.Children.Add(headerGrid);

            // Row 1: filters or folder path
            var filtersPathGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                Margin = new Thickness(0, 1, 0, 0)
            };
            Grid.SetRow(filtersPathGrid, 1);
            filtersPathGrid.SetBinding(IsVisibleProperty, "IsFiltersPath_Visible");

            var filterGrid = new Grid { HeightRequest = 100 };
            filterGrid.SetBinding(IsVisibleProperty, "FilterView");
            if (Device.Idiom == TargetIdiom.Phone)
                filterGrid.WidthRequest = 300;

            var filterList = new FlexSelectionList
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Center,
                AlignItems = FlexAlignItems.Center,
                AlignContent = FlexAlignContent.Center,
                BackgroundColor = Color.White,
                Wrap = new OnIdiom<FlexWrap> { Phone = FlexWrap.Wrap, Tablet = FlexWrap.NoWrap }
            };
            filterList.SetBinding(FlexSelectionList.ItemsSourceProperty, "Filters");
            filterList.SetBinding(FlexSelectionList.SelectedItemProperty, new Binding("SelectedFilter", BindingMode.TwoWay));
            filterList.SetBinding(FlexSelectionList.SelectionChangedCommandProperty, new Binding("SelectedFilterChangedCommand", BindingMode.OneTime));
            filterList.SetValue(FlexSelectionList.ItemTemplateProperty, new DataTemplate(LoadFilterItemTemplate));
            filterGrid.Children.Add(filterList);
            filtersPathGrid.Children.Add(filterGrid);

            var folderPathGrid = new Grid();
            folderPathGrid.SetBinding(IsVisibleProperty, new Binding("FilterView", converter: (IValueConverter)FindStaticResource("not")));
            if (Device.Idiom == TargetIdiom.Phone)
                folderPathGrid.HeightRequest = 40;
            else if (Device.Idiom == TargetIdiom.Tablet)
                folderPathGrid.HeightRequest = 50;

            var folderPathScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(15, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var folderStackList = new FlexSelectionList();
            folderStackList.SetBinding(BindableLayout.ItemsSourceProperty, "FolderStack");
            BindableLayout.SetItemTemplate(folderStackList, new DataTemplate(LoadFolderStackItemTemplate));
            folderPathScroll.Content = folderStackList;
            folderPathGrid.Children.Add(folderPathScroll);

            var folderPathLine = new BoxView
            {
                Color = (Color)FindStaticResource("UltraLightGrey"),
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End
            };
            folderPathGrid.Children.Add(folderPathLine);
            filtersPathGrid.Children.Add(folderPathGrid);

            mainGrid.Children.Add(filtersPathGrid);

            // Row 2: items, action buttons and error box
            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 2);

            var refreshView = new RefreshView { Padding = new Thickness(0) };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsSyncing");
            refreshView.SetBinding(RefreshView.CommandProperty, "SyncCommand");

            folderView = new CollectionView
            {
                RemainingItemsThreshold = 6,
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = cloudItemDataTemplateSelector,
                RemainingItemsThresholdReachedCommandParameter = 102,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 3 },
                FooterTemplate = new DataTemplate(LoadFooterTemplate)
            };
            folderView.SetBinding(ItemsView.ItemsSourceProperty, "Items");
            folderView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItem");
            folderView.SetBinding(SelectableItemsView.SelectedItemsProperty, "SelectedItems");
            folderView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "UserShowMoreItemsCommand");
            folderView.SetBinding(StructuredItemsView.FooterProperty, "SuggestionsContext");
            folderView.Scrolled += OnCollectionViewScrolled;

            var suggestionsTrigger = new DataTrigger(typeof(CollectionView))
            {
                Binding = new Binding("SuggestionsEnabled"),
                Value = "False"
            };
            suggestionsTrigger.Setters.Add(new Setter { Property = StructuredItemsView.ItemSizingStrategyProperty, Value = ItemSizingStrategy.MeasureFirstItem });
            folderView.Triggers.Add(suggestionsTrigger);

            var multipleSelectionTrigger = new DataTrigger(typeof(CollectionView))
            {
                Binding = new Binding("MultipleSelection"),
                Value = "True"
            };
            multipleSelectionTrigger.Setters.Add(new Setter { Property = SelectableItemsView.SelectionModeProperty, Value = SelectionMode.Multiple });
            folderView.Triggers.Add(multipleSelectionTrigger);

            var singleSelectionTrigger = new DataTrigger(typeof(CollectionView))
            {
                Binding = new Binding("MultipleSelection"),
                Value = "False"
            };
            singleSelectionTrigger.Setters.Add(new Setter { Property = SelectableItemsView.SelectedItemProperty, Value = null });
            folderView.Triggers.Add(singleSelectionTrigger);

            refreshView.Content = folderView;
            contentGrid.Children.Add(refreshView);

            mergeButton = new Button
            {
                Style = (Style)FindStaticResource("RoundedButtonStyle"),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 40)
            };
            mergeButton.SetBinding(IsVisibleProperty, "MultipleSelection");
            mergeButton.SetBinding(Button.CommandProperty, "MergeCommand");
            mergeButton.SetBinding(Button.CommandParameterProperty, new Binding("SelectedItems", source: folderView));
            var mergeText = new MultiBinding
            {
                Converter = (IMultiValueConverter)FindStaticResource("TranslateFormat"),
                ConverterParameter = "Merge_n_Files"
            };
            mergeText.Bindings.Add(new Binding("SelectedItems.Count", source: folderView));
            mergeButton.SetBinding(Button.TextProperty, mergeText);
            contentGrid.Children.Add(mergeButton);

            var pickFolderButton = new Button
            {
                Style = (Style)FindStaticResource("RoundedButtonStyle"),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 40)
            };
            pickFolderButton.SetBinding(IsVisibleProperty, "IsFolderPicker");
            pickFolderButton.SetBinding(IsEnabledProperty, "CanPickFolder");
            pickFolderButton.SetBinding(Button.CommandProperty, "PickFolderCommand");
            pickFolderButton.SetBinding(Button.TextProperty, "FolderPickerText");
            contentGrid.Children.Add(pickFolderButton);

            var errorBox = new ErrorBoxView
            {
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.Center
            };
            errorBox.SetBinding(IsVisibleProperty, new Binding("SyncFailedMessageFormat", converter: isNullToBool, converterParameter: "not"));
            contentGrid.Children.Add(errorBox);

            mainGrid.Children.Add(contentGrid);

            // Row 3: filters / library buttons
            var bottomBar = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HeightRequest = 75
            };
            Grid.SetRow(bottomBar, 3);
            bottomBar.SetBinding(IsVisibleProperty, "IsFiltersLibrary_ButtonsVisible");
            bottomBar.SetAppThemeColor(BackgroundColorProperty, (Color)FindStaticResource("UltraLightGrey"), (Color)FindStaticResource("HeaderGrey"));
            if (Device.RuntimePlatform == Device.Android)
                bottomBar.Padding = new Thickness(0, 5, 0, 10);
            else if (Device.RuntimePlatform == Device.iOS)
                bottomBar.Padding = new Thickness(0, 5, 0, 25);

            Filters = new ImageTextButton
            {
                StyleId = "filter",
                ControlTemplate = imageTextTemplate,
                Text = TranslateText("Filters")
            };
            Grid.SetColumn(Filters, 0);
            Filters.SetBinding(ImageTextButton.CommandProperty, "SetFilterViewCommand");
            Filters.SetValue(ImageTextButton.ImageProperty, ImageSource.FromFile("filter_button.png"));
            Filters.SetValue(ImageTextButton.SelectedImageProperty, ImageSource.FromFile("filter_button_selected.png"));
            Filters.SetBinding(ImageTextButton.IsSelectedProperty, "FilterView");
            bottomBar.Children.Add(Filters);

            Library = new ImageTextButton
            {
                StyleId = "folder",
                ControlTemplate = imageTextTemplate,
                Text = TranslateText("Library")
            };
            Grid.SetColumn(Library, 1);
            Library.SetBinding(ImageTextButton.CommandProperty, "SetFolderViewCommand");
            Library.SetValue(ImageTextButton.ImageProperty, ImageSource.FromFile("folder_button.png"));
            Library.SetValue(ImageTextButton.SelectedImageProperty, ImageSource.FromFile("folder_button_selected.png"));
            Library.SetBinding(ImageTextButton.IsSelectedProperty, new Binding("FilterView", converter: (IValueConverter)FindStaticResource("not")));
            bottomBar.Children.Add(Library);

            mainGrid.Children.Add(bottomBar);

            Content = mainGrid;
        }

        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static string TranslateText(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
