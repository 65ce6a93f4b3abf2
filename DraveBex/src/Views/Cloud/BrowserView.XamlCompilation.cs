using Acr.UserDialogs;
using DraveBex.Helpers;
using DraveBex.Views.Cloud;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using BRADETO;
using BRADETO.UltraForms;
using BRADETO.Pickers;
using SysDraw = System.Drawing;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static BRADETO.StaticFunctions;
using static BRADETO.Forms;

using XFormsPlatform = Xamarin.Forms.PlatformConfiguration;
using WindowsConfig = Xamarin.Forms.PlatformConfiguration.Windows;
using Windows = Xamarin.Forms.PlatformConfiguration.WindowsSpecific.WindowsApplication;

namespace DraveBex.Views.Cloud
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserView : ContentPage
    {

    }
}
