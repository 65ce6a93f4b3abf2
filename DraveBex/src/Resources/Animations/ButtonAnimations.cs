/*
 * Static handlers in event-handler shape that animate the ImageButton or Button passed as sender.
 * They provide a quick scale pulse, native touch-feedback setup, an upward hop and a damped
 * sideways shake. Each method tests for ImageButton first, then Button, and does nothing for any
 * other sender. The class keeps no shared state. The bounce and the shake are named animations
 * committed on the view itself, so the view owns their timing.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.CommunityToolkit.Effects;

namespace DraveBex.Resources.Animations
{
    public class ButtonAnimations
    {
        public static async Task PulseAnimation(object sender, EventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                // Two awaited 100 ms steps run in order, shrinking the view to 75% size and then
                // restoring it to full size, so the returned task completes after about 200 ms.
                await imageButton.ScaleTo(0.75, 100);
                await imageButton.ScaleTo(1, 100);
            }
            else if (sender is Button button)
            {
                await button.ScaleTo(0.75, 100);
                await button.ScaleTo(1, 100);
            }
        }

        public static void NativeAnimation(object sender, EventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                // This sets TouchEffect attached properties for borderless native feedback rather
                // than running an animation in this call.
                TouchEffect.SetNativeAnimation(imageButton, true);
                TouchEffect.SetNativeAnimationBorderless(imageButton, true);

                // Only Android gets the WhiteSmoke color and the radius of 22; other platforms
                // receive just the two flags above.
                if (Device.RuntimePlatform == Device.Android)
                {
                    TouchEffect.SetNativeAnimationColor(imageButton, Color.WhiteSmoke);
                    TouchEffect.SetNativeAnimationRadius(imageButton, 22);
                }
            }
            else if (sender is Button button)
            {
                TouchEffect.SetNativeAnimation(button, true);
                TouchEffect.SetNativeAnimationBorderless(button, true);

                if (Device.RuntimePlatform == Device.Android)
                {
                    TouchEffect.SetNativeAnimationColor(button, Color.WhiteSmoke);
                    TouchEffect.SetNativeAnimationRadius(button, 22);
                }
            }
        }

        public static void BounceAnimation(object sender, EventArgs e)
        {
            if (sender is ImageButton imageButton)
            {
                // Child ranges are fractions of the 1000 ms run. From 0 to 0.25 the view lifts 10
                // units in 250 ms, and from 0.25 to 0.5 it drops back with BounceOut in another
                // 250 ms. No child covers the last half, so the view rests at 0 until the run
                // ends. The rate of 16 is milliseconds per frame.
                var bounceAnimation = new Animation();
                bounceAnimation.Add(0, 0.25, new Animation(v => imageButton.TranslationY = v, 0, -10));
                bounceAnimation.Add(0.25, 0.5, new Animation(v => imageButton.TranslationY = v, -10, 0, Easing.BounceOut));
                bounceAnimation.Commit(imageButton, "AppleIconBounceAnimations", 16, 1000);
            }
            else if (sender is Button button)
            {
                // Same timeline and animation name as the ImageButton branch.
                var bounceAnimation = new Animation();
                bounceAnimation.Add(0, 0.25, new Animation(v => button.TranslationY = v, 0, -10));
                bounceAnimation.Add(0.25, 0.5, new Animation(v => button.TranslationY = v, -10, 0, Easing.BounceOut));
                bounceAnimation.Commit(button, "AppleIconBounceAnimations", 16, 1000);
            }
        }

        public static void ShakeAnimation(object sender, EventArgs e)
        {
            bool _isAnimating = false;
            if (sender is ImageButton image)
            {
                // The AnimationIsRunning check on the name skips a call that arrives while a shake
                // is still playing on this view, so a new shake does not start over a running one.
                if (!_isAnimating && !image.AnimationIsRunning("AppleShakeAnimations"))
                {
                    _isAnimating = true;
                    var shakeAnimation = new Animation();
                    // Eight equal segments of the 500 ms run, 62.5 ms each, swing the view through
                    // -6, 6, -5, 5, -3, 3 and -2 before ending at 0, which gives a shake that dies
                    // down. Linear easing on the whole run keeps the segment timing even.
                    shakeAnimation.Add(0, 0.125, new Animation(v => image.TranslationX = v, 0, -6));
                    shakeAnimation.Add(0.125, 0.25, new Animation(v => image.TranslationX = v, -6, 6));
                    shakeAnimation.Add(0.25, 0.375, new Animation(v => image.TranslationX = v, 6, -5));
                    shakeAnimation.Add(0.375, 0.5, new Animation(v => image.TranslationX = v, -5, 5));
                    shakeAnimation.Add(0.5, 0.625, new Animation(v => image.TranslationX = v, 5, -3));
                    shakeAnimation.Add(0.625, 0.75, new Animation(v => image.TranslationX = v, -3, 3));
                    shakeAnimation.Add(0.75, 0.875, new Animation(v => image.TranslationX = v, 3, -2));
                    shakeAnimation.Add(0.875, 1, new Animation(v => image.TranslationX = v, -2, 0));
                    shakeAnimation.Commit(image, "AppleShakeAnimations", 16, 500, Easing.Linear, (x, y) =>
                    {
                        _isAnimating = false;
                    });
                }
                    
            }
            else if (sender is Button button)
            {
                // This mirrors the ImageButton branch for a plain Button.
                if (!_isAnimating && !button.AnimationIsRunning("AppleShakeAnimations"))
                {
                    _isAnimating = true;
                    var shakeAnimation = new Animation();
                    shakeAnimation.Add(0, 0.125, new Animation(v => button.TranslationX = v, 0, -6));
                    shakeAnimation.Add(0.125, 0.25, new Animation(v => button.TranslationX = v, -6, 6));
                    shakeAnimation.Add(0.25, 0.375, new Animation(v => button.TranslationX = v, 6, -5));
                    shakeAnimation.Add(0.375, 0.5, new Animation(v => button.TranslationX = v, -5, 5));
                    shakeAnimation.Add(0.5, 0.625, new Animation(v => button.TranslationX = v, 5, -3));
                    shakeAnimation.Add(0.625, 0.75, new Animation(v => button.TranslationX = v, -3, 3));
                    shakeAnimation.Add(0.75, 0.875, new Animation(v => button.TranslationX = v, 3, -2));
                    shakeAnimation.Add(0.875, 1, new Animation(v => button.TranslationX = v, -2, 0));
                    shakeAnimation.Commit(button, "AppleShakeAnimations", 16, 500, Easing.Linear, (x, y) =>
                    {
                        _isAnimating = false;
                    });
                }
            }
        }
    }
}
