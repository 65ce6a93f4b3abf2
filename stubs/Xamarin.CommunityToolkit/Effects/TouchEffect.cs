// Stand-in for Xamarin.CommunityToolkit.Effects.TouchEffect: the native touch-feedback settings
// the app makes are kept on the view as attached properties (no renderer draws the ripple).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Only setters exist here. The toolkit's TouchEffect also has getters and many more touch
    /// properties, and setting one there attaches the effect to the view, which this stub never
    /// does.
    /// </summary>
    public static class TouchEffect
    {
        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty NativeAnimationBorderlessProperty =
            BindableProperty.CreateAttached("NativeAnimationBorderless", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty NativeAnimationColorProperty =
            BindableProperty.CreateAttached("NativeAnimationColor", typeof(Color), typeof(TouchEffect), Color.Default);

        public static readonly BindableProperty NativeAnimationRadiusProperty =
            BindableProperty.CreateAttached("NativeAnimationRadius", typeof(int), typeof(TouchEffect), -1);

        public static void SetNativeAnimation(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationProperty, value);

        public static void SetNativeAnimationBorderless(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationBorderlessProperty, value);

        public static void SetNativeAnimationColor(BindableObject bindable, Color value) => bindable.SetValue(NativeAnimationColorProperty, value);

        public static void SetNativeAnimationRadius(BindableObject bindable, int value) => bindable.SetValue(NativeAnimationRadiusProperty, value);
    }
}
