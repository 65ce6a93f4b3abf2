/*
 * Defines a XAML-compiled tutorial view on AnimationStage that exposes a bindable Toolbar layout,
 * so markup or callers can bind a layout of views to it.
 */
using BRADETO.XamarinFormsUtils.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryMoreTutorial : AnimationStage
    {
        /// <summary>
        /// No default value is given, so Toolbar reads null until it is set or bound.
        /// </summary>
        public static readonly BindableProperty ToolbarProperty =
            BindableProperty.Create
            (
                nameof(Toolbar),
                typeof(Layout<View>),
                typeof(LibraryTutorial)
            );

        public Layout<View> Toolbar
        {
            get => (Layout<View>)GetValue(ToolbarProperty);
            set => SetValue(ToolbarProperty, value);
        }

        public LibraryMoreTutorial()
        {
            // Loads the compiled XAML content.
            InitializeComponent();
        }
    }
}
