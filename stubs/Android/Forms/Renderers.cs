// Stand-in for the renderer side of Xamarin.Forms.Platform.Android that 003 builds on: the
// ExportRenderer attribute, EditorRenderer and the native EditText it drives. The renderer keeps
// the EditText's text in step with the Editor in both directions, as on the phone. CarouselView's
// renderer shows the item at its position: a view made from its item template, kept while it lives.
// CollectionView's renderer shows every item: a view made from its item template when the item comes
// into the items source, kept while the item stays there.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.Content;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.CarouselView), typeof(Xamarin.Forms.Platform.Android.CarouselViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.CollectionView), typeof(Xamarin.Forms.Platform.Android.CollectionViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Android.Widget
{
    public class EditText : Java.Lang.Object
    {
        string text = "";

        /// <summary>
        /// The context is ignored in this stub, unlike Android's EditText, which takes its
        /// resources and theme from the context it is given.
        /// </summary>
        public EditText(Context context) { }

        internal event EventHandler TextChanged;

        /// <summary>Setting the text puts the cursor at its start.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                SelectionStart = SelectionEnd = 0;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            // An index past the text or below zero throws .NET's IndexOutOfRangeException here,
            // whereas Android's setSelection throws Java's IndexOutOfBoundsException.
            if (start < 0 || stop < 0 || start > text.Length || stop > text.Length)
                throw new IndexOutOfRangeException($"setSelection({start}, {stop}) out of range for length {text.Length}");
            SelectionStart = Math.Min(start, stop);
            SelectionEnd = Math.Max(start, stop);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : class
    {
        protected ViewRenderer(Context context) { Context = context; }

        protected Context Context { get; }
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        /// <summary>
        /// This stub only stores the control, whereas Xamarin.Forms' ViewRenderer also adds the
        /// native control to the renderer's Android view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        bool updating;

        public EditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                SetNativeControl(new global::Android.Widget.EditText(Context));
                Control.TextChanged += (s, a) =>
                {
                    if (!updating && Element != null)
                        ((IElementController)Element).SetValueFromRenderer(Editor.TextProperty, Control.Text);
                };
            }
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            var newText = Element.Text ?? "";
            if (Control.Text == newText)
                return;
            updating = true;
            Control.Text = newText;
            updating = false;
            Control.SetSelection(newText.Length);
        }
    }

    public class CarouselViewRenderer : IVisualElementRenderer
    {
        readonly Dictionary<object, View> views = new Dictionary<object, View>();
        CarouselView carousel;

        public CarouselViewRenderer(Context context) { }

        public VisualElement Element => carousel;

        public void SetElement(VisualElement element)
        {
            if (carousel != null)
                carousel.PropertyChanged -= OnElementPropertyChanged;
            carousel = (CarouselView)element;
            if (carousel != null)
            {
                carousel.PropertyChanged += OnElementPropertyChanged;
                ShowCurrent();
            }
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CarouselView.PositionProperty.PropertyName || e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName
                || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                ShowCurrent();
        }

        void ShowCurrent()
        {
            var items = carousel.ItemsSource?.Cast<object>().ToList();
            if (items == null || carousel.ItemTemplate == null || carousel.Position < 0 || carousel.Position >= items.Count)
                return;
            var item = items[carousel.Position];
            ((IElementController)carousel).SetValueFromRenderer(CarouselView.CurrentItemProperty, item);
            if (views.ContainsKey(item))
                return;
            views[item] = ItemView(carousel, item);
        }

        // The view of an item, made from the item template (or the one its selector picks) and shown in the items view.
        internal static View ItemView(ItemsView itemsView, object item)
        {
            var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            return view;
        }
    }

    public class CollectionViewRenderer : IVisualElementRenderer
    {
        readonly List<(object Item, View View)> views = new List<(object Item, View View)>();
        CollectionView collection;
        INotifyCollectionChanged observed;

        public CollectionViewRenderer(Context context) { }

        public VisualElement Element => collection;

        public void SetElement(VisualElement element)
        {
            if (collection != null)
            {
                collection.PropertyChanged -= OnElementPropertyChanged;
                Observe(null);
                RemoveViews();
            }
            collection = (CollectionView)element;
            if (collection != null)
            {
                collection.PropertyChanged += OnElementPropertyChanged;
                ShowItems();
            }
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                RemoveViews();
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                ShowItems();
        }

        // A change made off the main thread is shown from it.
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(ShowItems);
            else
                ShowItems();
        }

        void Observe(INotifyCollectionChanged source)
        {
            if (observed == source)
                return;
            if (observed != null)
                observed.CollectionChanged -= OnCollectionChanged;
            observed = source;
            if (observed != null)
                observed.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// This stub builds a view for every item in the source. Xamarin.Forms' Android
        /// CollectionView renderer is built on RecyclerView, so it makes views only for the items
        /// on screen and reuses them.
        /// </summary>
        void ShowItems()
        {
            if (collection == null)
                return;
            Observe(collection.ItemsSource as INotifyCollectionChanged);
            var items = collection.ItemTemplate == null ? new List<object>() : collection.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var old = views.ToList();
            views.Clear();
            foreach (var item in items)
            {
                var kept = old.FindIndex(v => Equals(v.Item, item));
                View view;
                if (kept >= 0)
                {
                    view = old[kept].View;
                    old.RemoveAt(kept);
                }
                else
                    view = CarouselViewRenderer.ItemView(collection, item);
                views.Add((item, view));
            }
            foreach (var gone in old)
                collection.RemoveLogicalChild(gone.View);
        }

        void RemoveViews()
        {
            foreach (var shown in views)
                collection.RemoveLogicalChild(shown.View);
            views.Clear();
        }
    }
}
