using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    // Lets a form be sent from elsewhere (the Completed of its last entry) as a click of its button
    // would, while the button is enabled.
    public class SubmitBehavior : Behavior<Button>
    {
        Button button;

        public void Submit()
        {
            if (button != null && button.IsEnabled)
                ((IButtonController)button).SendClicked();
        }

        protected override void OnAttachedTo(Button bindable)
        {
            base.OnAttachedTo(bindable);
            button = bindable;
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            button = null;
            base.OnDetachingFrom(bindable);
        }
    }
}
