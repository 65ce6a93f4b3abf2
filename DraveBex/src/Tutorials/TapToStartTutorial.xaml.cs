/*
 * Defines a tutorial overlay stage, built from compiled XAML, that carries a bindable AnchorView
 * element and lets taps pass through its own surface to the page beneath while its child views can
 * still receive input.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace DraveBex.Tutorials {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TapToStartTutorial : global::BRADETO.XamarinFormsUtils.Animations.AnimationStage {
        
        /// <summary>
        /// Defaults to null and binds one way, so a bound source element flows in but is never
        /// written back.
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty AnchorViewProperty = global::Xamarin.Forms.BindableProperty.Create("AnchorView", typeof(global::Xamarin.Forms.VisualElement), typeof(global::DraveBex.Tutorials.TapToStartTutorial), null, global::Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        public global::Xamarin.Forms.VisualElement AnchorView {
            get {
                return (global::Xamarin.Forms.VisualElement)base.GetValue(global::DraveBex.Tutorials.TapToStartTutorial.AnchorViewProperty);
            }
            set {
                base.SetValue(global::DraveBex.Tutorials.TapToStartTutorial.AnchorViewProperty, value);
            }
        }

        public TapToStartTutorial() {
            this.InitializeComponent();
            // The overlay's own area ignores touches, so taps reach whatever lies underneath it.
            this.InputTransparent = true;
            // With cascading turned off, child views do not inherit the transparency, so controls
            // placed inside the tutorial still respond to taps.
            this.CascadeInputTransparent = false;
        }
    }
}
