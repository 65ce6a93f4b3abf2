/*
 * Wraps a font family for display in a list, giving it a source label and a thumbnail that loads
 * in the background after construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using TalnoZo.Text.FontManager;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveBex.ViewModels.Arrange
{
    public partial class FontFamilyItem : ObservableObject
    {
        [ObservableProperty]
        string sourceName;

        Xamarin.Forms.ImageSource thumbnail;

        public Xamarin.Forms.ImageSource Thumbnail
        {
            // Until a thumbnail loads, or if loading yields null, the getter returns a warning
            // image instead of null.
            get => thumbnail ?? Xamarin.Forms.ImageSource.FromFile("Resources/Images/warning.png");
            set => SetProperty(ref thumbnail, value);
        }

        public IFontFamily FontFamily { get; }

        public FontFamilyItem(IFontFamily family)
        {
            FontFamily = family;

            // Known source keys map to fixed label keys; any other key is shown unchanged.
            SourceName = family.SourceKey switch
            {
                "google" => "GoogleFontSource",
                "system" => "SystemFontSource",
                "cloud" => "CloudFontSource",
                _ => family.SourceKey
            };

            // Runs fire-and-forget on the thread pool. Assigning Thumbnail raises a change
            // notification, so bound views pick up the image when it arrives.
            Task.Run(async () =>
            {
                var thumb = await family.Thumbnail.Value;
                if (thumb is not null)
                {
                    Thumbnail = thumb.ToImageSource();
                }
            });
        }
    }
}
