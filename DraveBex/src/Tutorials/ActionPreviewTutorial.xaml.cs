/*
 * Defines a tutorial screen built on AnimationStage, with its layout loaded from compiled XAML. It
 * exposes two bindable VisualElement properties, TopButton and BottomButton, which XAML or
 * bindings can set.
 */
using BRADETO.XamarinFormsUtils.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Tutorials {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionPreviewTutorial : AnimationStage {
        #region Properties
        /// <summary>
        /// No default value is given, so TopButton reads null until something sets it.
        /// </summary>
        public static readonly BindableProperty TopButtonProperty = BindableProperty.Create(
            propertyName: nameof(TopButton),
            returnType: typeof(VisualElement),
            declaringType: typeof(LibraryTutorial));

        public VisualElement TopButton
        {
            // Values go through the bindable-property store, so bindings and XAML setters reach
            // the same value.
            get => (VisualElement)GetValue(TopButtonProperty);
            set => SetValue(TopButtonProperty, value);
        }

        public static readonly BindableProperty BottomButtonProperty = BindableProperty.Create(
            propertyName: nameof(BottomButton),
            returnType: typeof(VisualElement),
            declaringType: typeof(LibraryTutorial));

        public VisualElement BottomButton
        {
            get => (VisualElement)GetValue(BottomButtonProperty);
            set => SetValue(BottomButtonProperty, value);
        }
        #endregion

        /// <summary>
        /// InitializeComponent builds the element tree declared in the XAML.
        /// </summary>
        public ActionPreviewTutorial() => InitializeComponent();
    }
}
