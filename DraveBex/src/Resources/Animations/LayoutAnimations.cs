/*
 * Gives any Layout passed as sender the same damped sideways shake that ButtonAnimations applies
 * to buttons. It is a static method with an event-handler signature, and it ignores other senders.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace DraveBex.Resources.Animations
{
    public class LayoutAnimations
    {
        public static void ShakeAnimation(object sender, EventArgs e)
        {
            bool _isAnimating = false;
            if (sender is Layout layout)
            {
                // The named AnimationIsRunning check stops a second shake from starting while one
                // is still playing on this layout.
                if (!_isAnimating && !layout.AnimationIsRunning("AppleShakeAnimations"))
                {
                    _isAnimating = true;
                    var shakeAnimation = new Animation();
                    // Eight 62.5 ms slices of the 500 ms run move TranslationX through -6, 6, -5,
                    // 5, -3, 3 and -2, then back to 0, so the motion shrinks toward rest.
                    shakeAnimation.Add(0, 0.125, new Animation(v => layout.TranslationX = v, 0, -6));
                    shakeAnimation.Add(0.125, 0.25, new Animation(v => layout.TranslationX = v, -6, 6));
                    shakeAnimation.Add(0.25, 0.375, new Animation(v => layout.TranslationX = v, 6, -5));
                    shakeAnimation.Add(0.375, 0.5, new Animation(v => layout.TranslationX = v, -5, 5));
                    shakeAnimation.Add(0.5, 0.625, new Animation(v => layout.TranslationX = v, 5, -3));
                    shakeAnimation.Add(0.625, 0.75, new Animation(v => layout.TranslationX = v, -3, 3));
                    shakeAnimation.Add(0.75, 0.875, new Animation(v => layout.TranslationX = v, 3, -2));
                    shakeAnimation.Add(0.875, 1, new Animation(v => layout.TranslationX = v, -2, 0));
                    shakeAnimation.Commit(layout, "AppleShakeAnimations", 16, 500, Easing.Linear, (x, y) =>
                    {
                        _isAnimating = false;
                    });
                }

            }
        }
    }
}
