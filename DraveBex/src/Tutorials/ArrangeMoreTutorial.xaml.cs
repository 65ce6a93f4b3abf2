/*
 * Gives a tutorial animation stage, whose layout is compiled from its XAML, four one-way bindable
 * properties: a toolbar layout and three other elements. Each wrapper property reads and writes
 * the shared BindableProperty store, so bindings and code see the same value.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Animations;
using BRADETO.XamarinFormsUtils.Localization;

namespace DraveBex.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrangeMoreTutorial : AnimationStage
    {
        /// <summary>
        /// Defaults to null with OneWay mode, so values flow from the binding source into this
        /// stage and are not pushed back.
        /// </summary>
        public static readonly BindableProperty ToolbarProperty = BindableProperty.Create(
            nameof(Toolbar),
            typeof(Layout<View>),
            typeof(LibraryTutorial),
            default(Layout<View>),
            BindingMode.OneWay);

        /// <summary>
        /// Typed as VisualElement rather than a button type, so any element can be supplied.
        /// </summary>
        public static readonly BindableProperty MatSizeButtonProperty = BindableProperty.Create(
            nameof(MatSizeButton),
            typeof(VisualElement),
            typeof(LibraryTutorial),
            default(VisualElement),
            BindingMode.OneWay);

        public static readonly BindableProperty MediaSizeButtonProperty = BindableProperty.Create(
            nameof(MediaSizeButton),
            typeof(VisualElement),
            typeof(LibraryTutorial),
            default(VisualElement),
            BindingMode.OneWay);

        public static readonly BindableProperty ContinueButtonProperty = BindableProperty.Create(
            nameof(ContinueButton),
            typeof(VisualElement),
            typeof(LibraryTutorial),
            default(VisualElement),
            BindingMode.OneWay);

        public Layout<View> Toolbar
        {
            // The cast returns null until a binding or setter supplies an element.
            get { return (Layout<View>)GetValue(ToolbarProperty); }
            set { SetValue(ToolbarProperty, value); }
        }

        public VisualElement MatSizeButton
        {
            get { return (VisualElement)GetValue(MatSizeButtonProperty); }
            set { SetValue(MatSizeButtonProperty, value); }
        }

        public VisualElement MediaSizeButton
        {
            get { return (VisualElement)GetValue(MediaSizeButtonProperty); }
            set { SetValue(MediaSizeButtonProperty, value); }
        }

        public VisualElement ContinueButton
        {
            get { return (VisualElement)GetValue(ContinueButtonProperty); }
            set { SetValue(ContinueButtonProperty, value); }
        }

        /// <summary>
        /// Builds the children declared in the paired XAML file; all four properties stay null
        /// until a binding or an assignment sets them.
        /// </summary>
        public ArrangeMoreTutorial()
        {
            InitializeComponent();
        }
    }
}
