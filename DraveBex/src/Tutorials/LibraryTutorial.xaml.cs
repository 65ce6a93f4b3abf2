/*
 * Tutorial view compiled from XAML that hands parts of itself outward: the page sets Toolbar and
 * Design, and ContinueButton exposes an element from its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Animations;

namespace DraveBex.Tutorials; 
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LibraryTutorial : AnimationStage, IChainedTutorial {

    /// <summary>
    /// OneWayToSource pushes the value set here back to the bound source, so binders read it rather
    /// than supply it. The default is null.
    /// </summary>
    public static readonly BindableProperty ToolbarProperty = BindableProperty.Create(
        nameof(Toolbar),
        typeof(Layout<View>),
        typeof(LibraryTutorial),
        null,
        BindingMode.OneWayToSource);
    public Layout<View> Toolbar {
        get => GetValue(ToolbarProperty) as Layout<View>;
        set => SetValue(ToolbarProperty, value);
    }

    public static readonly BindableProperty DesignProperty = BindableProperty.Create(
        nameof(Design),
        typeof(VisualElement),
        typeof(LibraryTutorial),
        null, 
        BindingMode.OneWayToSource);
    public VisualElement Design {
        get => GetValue(DesignProperty) as VisualElement;
        set => SetValue(DesignProperty, value);
    }

    /// <summary>
    /// textBubbleMore is a named element from the XAML, assigned only once InitializeComponent has
    /// run.
    /// </summary>
    public TweenView ContinueButton => textBubbleMore;

    public LibraryTutorial() => InitializeComponent();

}
