/*
 * Defines a tutorial animation stage whose toolbar and two size buttons are supplied from outside
 * through bindable properties, and which exposes a continue control from its own XAML. Until a
 * caller sets them, these properties return null.
 */
using BRADETO.XamarinFormsUtils.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Tutorials {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrangeTutorial : AnimationStage, IChainedTutorial {
        /// <summary>
        /// Stored through the bindable property system, so the toolbar can be supplied by a binding
        /// or in XAML rather than only by code.
        /// </summary>
        public static readonly BindableProperty ToolbarProperty =
            BindableProperty.Create(
                nameof(Toolbar),
                typeof(Layout<View>),
                typeof(LibraryTutorial));
        public static readonly BindableProperty MatSizeButtonProperty =
            BindableProperty.Create(
                nameof(MatSizeButton),
                typeof(VisualElement),
                typeof(LibraryTutorial));
        public static readonly BindableProperty MediaSizeButtonProperty =
            BindableProperty.Create(
                nameof(MediaSizeButton),
                typeof(VisualElement),
                typeof(LibraryTutorial));

        public ArrangeTutorial() {
            // Loads the compiled XAML and creates textBubbleMore, so ContinueButton is null before
            // this runs.
            InitializeComponent();
        }
        public Layout<View> Toolbar {
            get => (Layout<View>)GetValue(ToolbarProperty);
            set => SetValue(ToolbarProperty, value);
        }
        public VisualElement MatSizeButton {
            get => (VisualElement)GetValue(MatSizeButtonProperty);
            set => SetValue(MatSizeButtonProperty, value);
        }
        public VisualElement MediaSizeButton {
            get => (VisualElement)GetValue(MediaSizeButtonProperty);
            set => SetValue(MediaSizeButtonProperty, value);
        }
        /// <summary>
        /// Returns the XAML-named text bubble on every read, without a setter or cached copy.
        /// </summary>
        public TweenView ContinueButton => textBubbleMore;
    }
}
