/*
 * Registers, under string keys, the value converters and the slide data templates that slideshow
 * views look up by key, building each template through AddTemplate so it gets its own loader.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using BRADETO.XamarinFormsUtils;

using DraveBex.Models;
using DraveBex.Views.Intro;

namespace DraveBex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendSlideshowResorces : ResourceDictionary
    {
        public SendSlideshowResorces()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These keys are the names that XAML lookups use for these resources, so renaming one
        /// means changing every lookup of it.
        /// </summary>
        private void InitializeComponent()
        {
            Add("circledNumber", new NegativeCircledNumberConverter());
            Add("realSlideNumber", new RealSlideNumberConverter());
            Add("ImageResource", new ImageResourceConverter());
            Add("isEqualTo", new IsEqualToConverter());
            Add("nameContains", new NameContainsConverter());

            AddTemplate("slideTemplate", values => new DefaultSlideTemplate { parentValues = values, root = this }.LoadDataTemplate);
            AddTemplate("slideTemplateCurio2", values => new Curio2SlideTemplate { parentValues = values, root = this }.LoadDataTemplate);
            AddTemplate("slideTemplateCameo", values => new CameoSlideTemplate { parentValues = values, root = this }.LoadDataTemplate);
            AddTemplate("slideTemplatePortrait4", values => new Portrait4SlideTemplate { parentValues = values, root = this }.LoadDataTemplate);
            AddTemplate("slideTemplateCameo5", values => new Cameo5SlideTemplate { parentValues = values, root = this }.LoadDataTemplate);
            AddTemplate("slideTemplateCameoProMk2", values => new bi { parentValues = values, root = this }.LoadDataTemplate);
        }

        private void AddTemplate(string key, Func<object[], Func<object>> createLoader)
        {
            // Created before its loader so the loader's values can hold this template itself,
            // followed by the owning dictionary.
            var template = new DataTemplate();
            ((IDataTemplate)template).LoadTemplate = createLoader(new object[] { template, this });
            Add(key, template);
        }
        
		/// <summary>
		/// Tap handler that opens a fixed web page in the system's preferred browser. The call is
		/// awaited so that a failure to open is caught here.
		/// </summary>
		private async void Curio2HyperlinkTapped(object sender, EventArgs e)
		{
            try { await Browser.OpenAsync("https://cutter-guide.example", BrowserLaunchMode.SystemPreferred); }
            catch { throw new Exception("Something went wrong with the clicked link!"); }
		}

        private sealed partial class DefaultSlideTemplate
        {
            /// <summary>
            /// Holds the template and dictionary passed in by AddTemplate, so index 1 is the same
            /// dictionary as root.
            /// </summary>
            internal object[] parentValues;
            internal SendSlideshowResorces root;
        }
    }
}
