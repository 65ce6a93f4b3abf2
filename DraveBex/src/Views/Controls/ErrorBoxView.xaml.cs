using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
    /// <summary>
    /// UI error box observable.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorBoxView : ContentView
    {
        /// <summary>                   
        /// Initializes a new instance of the <see cref="ErrorBoxView"/> class. 
        /// </summary>
        public ErrorBoxView()
        {
            // Builds the frame and link label; their bindings resolve against whatever binding
            // context the parent supplies.
            InitializeComponent();
        }
    }
}
