/*
 * Handles user interaction for the browser page and forwards it to its view model. Scrolling
 * reports the visible index range. A tap opens an item, or toggles it while multiple selection is
 * on. A long press selects the item and builds a context menu; the chosen text is then dispatched
 * in OnContexMenuItemSelected. ContextMenuShown blocks a second menu until a choice or a tap
 * clears it. Size changes recompute the column span and, on iOS, how many thumbnails load
 * automatically.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using DraveBex.Models;
using DraveBex.ViewModels.Cloud;
using System.Collections.Generic;
using BRADETO.XamarinFormsUtils;
using Xamarin.Essentials;
using System;

namespace DraveBex.Views.Cloud
{
    // This is a page with a collectionview on it, that will load items as long as their visible
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserView : ContentPage
    {
        readonly BrowserViewModel viewModel;
        private bool ContextMenuShown { get; set; }

        /// <summary>
        /// Holds the height of the last resized cell; while it is 0, UpdateVisibleItemsCount does
        /// nothing.
        /// </summary>
        double itemHeight;
        /// <summary>
        /// Holds the favourite menu text last offered, which is either "add" or "remove", so the
        /// choice can be matched later.
        /// </summary>
        string toggleFavMenuItem = string.Empty;
        int span = 3;
        
        public BrowserView()
        {
            DraveBex.Util.Track.Event(ID);

            InitializeComponent();
            // The cast runs after InitializeComponent, which turns on view-model auto-wiring; a
            // context of another type makes the cast throw.
            viewModel = (BrowserViewModel)BindingContext;
        }

        private void OnCollectionViewScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            viewModel.UpdateVisibleItems(e.FirstVisibleItemIndex, e.LastVisibleItemIndex);
        }

        /// <summary>
        /// Matches the chosen text against localized menu strings. A null choice counts only
        /// outside multiple selection, and a choice matching none of the branches, such as
        /// WaitingUpload, does nothing.
        /// </summary>
        private void OnContexMenuItemSelected(string item)
        {
            ContextMenuShown = false;

            if (item == DraveBex.Resources.Lang.RetryUpload)
            {
                viewModel.RetryUploadAsync();
            }
            else if (item == DraveBex.Resources.Lang.MultipleSelect)
            {
                viewModel.IsFiltersLibrary_ButtonsVisible = false;
                viewModel.CanCreateFolder = false;
                // The current selection is captured before MultipleSelection flips, because a
                // trigger on that property switches the view to Multiple mode. The long-pressed
                // item is then added to the cleared SelectedItems as its first entry.
                object selected = folderView.SelectedItem;
                viewModel.MultipleSelection = true;
                folderView.SelectedItems.Clear();
                folderView.SelectedItems.Add(selected);
            }
            else if (item == DraveBex.Resources.Lang.Delete)
            {
                viewModel.Delete();
            }
            else if (item == DraveBex.Resources.Lang.Move)
            {
                viewModel.Move();
            }
            else if (item == DraveBex.Resources.Lang.Rename)
            {
                viewModel.Rename();
            }
            else if (item == null && !viewModel.MultipleSelection)
            {
                folderView.SelectedItem = null;

                if (viewModel.IsLibraryFilePicker)
                {
                    viewModel.IsFiltersLibrary_ButtonsVisible = true;
                }
            }
            else if (item == toggleFavMenuItem)
            {
                viewModel.ToggleFavouriteCommand.Execute(folderView.SelectedItem);
                folderView.SelectedItem = null;
            }
        }

        private void OnItemTapped(object sender, EventArgs e)
        {
            ContextMenuShown = false;
            // Only taps on cells bound to a CloudItem are handled.
            if (((BindableObject)sender).BindingContext is CloudItem item)
            {
                if (folderView.SelectionMode == SelectionMode.Multiple)
                {
                    // Tapping an item toggles its membership. Example: with A and B selected,
                    // tapping B leaves only A.
                    var index = folderView.SelectedItems.IndexOf(item);
                    if (index >= 0)
                    {
                        folderView.SelectedItems.RemoveAt(index);
                    }
                    else
                    {
                        folderView.SelectedItems.Add(item);
                    }

                    // Removing the last item ends multiple selection. The bottom bar comes back
                    // only in library-file-picker mode, and only there is folder creation
                    // recomputed.
                    if (folderView.SelectedItems.Count == 0)
                    {
                        viewModel.MultipleSelection = false;
                        viewModel.IsFiltersLibrary_ButtonsVisible = viewModel.IsLibraryFilePicker;

                        if (viewModel.IsLibraryFilePicker)
                        {
                            viewModel.CanCreateFolder = viewModel.GetCanCreateFolder();
                        }
                    }
                }
                else
                {
                    viewModel.Open(item);
                }
            }

        }

        private void OnItemLongPressed(object sender, EventArgs e)
        {
            if (ContextMenuShown)
                return;

            object bindingContext = (sender as BindableObject)?.BindingContext;
            if (bindingContext is CloudItem item)
            {
                if (viewModel.MultipleSelection)
                {
                    if (!folderView.SelectedItems.Contains(item))
                    {
                        folderView.SelectedItems.Add(item);
                    }
                }
                else
                {
                    folderView.SelectedItem = item;

                    // If selecting the tapped instance leaves SelectedItem null, the matching item
                    // is looked up in Items by Id and selected instead.
                    if (folderView.SelectedItem == null)
                    {
                        bindingContext = folderView.SelectedItem = viewModel.Items.FirstOrDefault(i => i.Id == item.Id);
                    }
                }

                var items = new List<string>();

                if (item.IsFolder)
                {
                    // This return comes before ContextMenuShown is set, so no menu is shown and
                    // the next long press is not blocked.
                    if (item.Entry.Type == ValdaNex.CloudEntryType.Temp || viewModel.MultipleSelection)
                        return;

                    items.Add(DraveBex.Resources.Lang.Delete);
                    items.Add(DraveBex.Resources.Lang.Move);
                    items.Add(DraveBex.Resources.Lang.Rename);
                }
                else
                {
                    // Example: a non-shared file with a sync error, in folder view with single
                    // selection, created and not a favourite, gets RetryUpload, MultipleSelect,
                    // AddToFavorites, Delete, Move and Rename.
                    if (item.SyncStatus == ValdaNex.CloudEntrySyncStatus.Waiting)
                    {
                        items.Add(DraveBex.Resources.Lang.WaitingUpload);
                    }
                    else if (item.SyncStatus == ValdaNex.CloudEntrySyncStatus.Error)
                    {
                        items.Add(DraveBex.Resources.Lang.RetryUpload);
                    }

                    if (!viewModel.MultipleSelection)
                    {
                        items.Add(DraveBex.Resources.Lang.MultipleSelect);

                        if (!item.NotCreated)
                        {
                            items.Add(toggleFavMenuItem = item.IsFavourite ? DraveBex.Resources.Lang.RemoveFromFavorites : DraveBex.Resources.Lang.AddToFavorites);
                        }
                    }

                    // Shared entries get Delete and Move only during multiple selection; Move is
                    // left out in filter view.
                    if (item.Entry.Type != ValdaNex.CloudEntryType.Shared || viewModel.MultipleSelection)
                    {
                        items.Add(DraveBex.Resources.Lang.Delete);

                        if (!viewModel.FilterView)
                        {
                            items.Add(DraveBex.Resources.Lang.Move);
                        }
                    }

                    if (item.Entry.Type != ValdaNex.CloudEntryType.Shared && !viewModel.MultipleSelection)
                    {
                        items.Add(DraveBex.Resources.Lang.Rename);
                    }

                }
                // The flag is set before the popup opens, so further long presses are ignored
                // until a choice or a tap clears it.
                ContextMenuShown = true;

                var popup = new BRADETO.XamarinFormsUtils.Forks.Xam.Plugin.PopupMenu() { ItemsSource = items };
                popup.OnItemSelected += OnContexMenuItemSelected;
                popup?.ShowPopup((Xamarin.Forms.View)sender);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var screenWitdh = displayInfo.Width;
            // The span is the display width divided by 500, with a floor of 3. Example: a width of
            // 1080 gives 2, so the span is 3; 2048 gives 4. The items layout is replaced only when
            // the span changes.
            span = Math.Max(3, (int)(screenWitdh / 500)); 

            if (((GridItemsLayout)folderView.ItemsLayout).Span != span)
            {
                folderView.ItemsLayout = new GridItemsLayout(span, ItemsLayoutOrientation.Vertical);
            }

            UpdateVisibleItemsCount();
        }

        private void UpdateVisibleItemsCount()
        {
            if (itemHeight != 0 && Device.RuntimePlatform == Device.iOS && folderView.Height > 0)
            {
                // Fills the visible rows plus one extra row. Example: a view height of 700 and an
                // item height of 130 give ceil 6, so (1 + 6) × 3 = 21 thumbnails with span 3.
                viewModel.AutoLoadMaxThumbs = (1 + (int)Math.Ceiling(folderView.Height / itemHeight)) * ((GridItemsLayout)folderView.ItemsLayout).Span;
            }
        }

        private void DataTemplate_StackLayout_SizeChanged(object sender, EventArgs e)
        {
            var view = (VisualElement)sender;

            itemHeight = view.Height;
            UpdateVisibleItemsCount();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // The platform receives GoToParentFolder's result, so true marks the back press as
            // handled.
            return viewModel.GoToParentFolder();
        }

        async void RefreshViewRefreshing(object sender, EventArgs e)
        {
            await viewModel.SyncCommand.ExecuteAsync();
        }
    }
}
