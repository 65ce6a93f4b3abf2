// Stand-in for Xamarin.CommunityToolkit.UI.Views.Popup: a view shown over the page. With no
// renderer it is only an element: NavigationExtensions.ShowPopup lists it as open, Dismiss
// closes it and hands its result to ShowPopupAsync.
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue is View view)
                {
                    view.Parent = (Popup)bindable;
                    SetInheritedBindingContext(view, ((Popup)bindable).BindingContext);
                }
            });

        readonly TaskCompletionSource<object> result = new TaskCompletionSource<object>();

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Color Color { get; set; } = Color.White;

        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        /// <summary>Completes with the value given to Dismiss.</summary>
        public Task<object> Result => result.Task;

        public void Dismiss(object result)
        {
            NavigationExtensions.Close(this);
            this.result.TrySetResult(result);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                SetInheritedBindingContext(Content, BindingContext);
        }
    }
}
