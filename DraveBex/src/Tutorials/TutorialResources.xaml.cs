/*
 * When a text bubble finishes fading in and its scrolling content overflows, waits two seconds and
 * then scrolls it to the bottom unless the reader has already scrolled; scrolling back up cancels
 * that auto-scroll.
 */
using BRADETO.XamarinFormsUtils;
using BRADETO.XamarinFormsUtils.Animations;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimationsResources : ResourceDictionary
    {
        ScrollTween scrollTween = new ScrollTween();
        /// <summary>
        /// Furthest ScrollY seen since the last fade-in; zero means the bubble has not been
        /// scrolled.
        /// </summary>
        double maxTextBubbleScrollY;

        public AnimationsResources()
        {
            InitializeComponent();
        }

        async void TextBubbleFadeInEndedAsync(object sender, System.EventArgs e)
        {
            // Reset so the check after the delay sees only scrolling that happens during this
            // bubble's wait.
            maxTextBubbleScrollY = 0;
            var textBubble = (sender as Tween).CurrentAnimationTarget as Frame;
            if (textBubble?.Content is ScrollView scrollView &&
                scrollView.ContentSize.Height > scrollView.Height)
            {
                scrollTween = new ScrollTween {
                    EndValue = new Point(0,
                        scrollView.ContentSize.Height - scrollView.Height),
                    Target = scrollView,
                    Length = (uint)((scrollView.ContentSize.Height
                        - scrollView.Height) * 50)
                };
                await Task.Delay(2000);
                if (maxTextBubbleScrollY == 0)
                    scrollTween.Play();
            }
        }

        void ScrollViewScrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            // A ScrollY below the furthest reached means scrolling back up, so the auto-scroll
            // stops.
            if (maxTextBubbleScrollY > 0 && e.ScrollY < maxTextBubbleScrollY)
                scrollTween.Cancel();
            if (e.ScrollY > maxTextBubbleScrollY)
                maxTextBubbleScrollY = e.ScrollY;
        }
    }
}
