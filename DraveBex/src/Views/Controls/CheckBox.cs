/*
 * An image button that works as a toggle: each click flips IsChecked, and every change to that
 * bindable property, whether from a click or a binding, refreshes the visual state so styles can
 * target the IsChecked state.
 */
using System;
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    public class CheckBox : ImageButton
    {
        public CheckBox()
        {
            this.Clicked += CheckBox_Clicked;   
        }

        private void CheckBox_Clicked(object sender, EventArgs e)
        {
            // Setting through the property goes through SetValue, which runs OnIsCheckedChanged,
            // so the visual state updates.
            IsChecked = !IsChecked; 
        }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            nameof(IsChecked),
            typeof(bool),
            typeof(CheckBox),
            false,
            propertyChanged: OnIsCheckedChanged);

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var box = (CheckBox)bindable;
            var value = (bool)newValue;

            box.ChangeVisualState();
        }

        public const string IsCheckedVisualState = "IsChecked";

        protected override void ChangeVisualState()
        {
            // When unchecked, the base class picks its usual state, which replaces the IsChecked
            // state.
            if (IsChecked)
                VisualStateManager.GoToState(this, IsCheckedVisualState);
            else
                base.ChangeVisualState();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }
}
