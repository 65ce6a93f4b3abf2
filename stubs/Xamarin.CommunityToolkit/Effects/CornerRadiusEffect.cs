// Stand-in for Xamarin.CommunityToolkit.Effects.CornerRadiusEffect: the attached corner radius is
// kept on the view (there is no renderer to clip it).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject bindable) => (CornerRadius)bindable.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject bindable, CornerRadius value) => bindable.SetValue(CornerRadiusProperty, value);
    }
}
