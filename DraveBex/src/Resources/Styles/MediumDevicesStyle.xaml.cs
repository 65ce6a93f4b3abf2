/*
 * Loads a XAML-compiled resource dictionary of styles; SharedInstance holds a single instance,
 * built when the class is initialized.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DraveBex.Resources.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediumDevicesStyle : ResourceDictionary
    {
        public static MediumDevicesStyle SharedInstance { get; } = new MediumDevicesStyle();

        public MediumDevicesStyle ()
        {
            InitializeComponent ();
        }
    }
}
