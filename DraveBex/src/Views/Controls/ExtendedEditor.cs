using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    /// <summary>
    /// Editor with extended capabilities.
    /// </summary>
    public class ExtendedEditor : Editor
    {
        /// <summary>
        /// Identifies the CursorPosition bindable property.
        /// </summary>
        public static readonly BindableProperty CursorPositionProperty =
            BindableProperty.Create(
                propertyName: nameof(CursorPosition),
                returnType: typeof(int),
                declaringType: typeof(ExtendedEditor),
                defaultValue: 0,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the SelectionLength bindable property.
        /// </summary>
        public static readonly BindableProperty SelectionLengthProperty =
            BindableProperty.Create(
                propertyName: nameof(SelectionLength),
                returnType: typeof(int),
                declaringType: typeof(ExtendedEditor),
                defaultValue: 0,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Identifies the ShouldKeyboardPersist bindable property.
        /// </summary>
        public static readonly BindableProperty ShouldKeyboardPersistProperty =
            BindableProperty.Create(
                propertyName: nameof(ShouldKeyboardPersist),
                returnType: typeof(bool),
                declaringType: typeof(ExtendedEditor),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// Gets the cursor position.
        /// </summary>
        public int CursorPosition
        {
            // The value is stored as given and is not clamped to the text length; an unset editor
            // reports 0.
            get => (int)GetValue(CursorPositionProperty);
            set => SetValue(CursorPositionProperty, value);
        }

        /// <summary>
        /// Gets the selection length.
        /// </summary>
        public int SelectionLength
        {
            // Defaults to 0, so no characters count as selected until a value is set.
            get => (int)GetValue(SelectionLengthProperty);
            set => SetValue(SelectionLengthProperty, value);
        }

        /// <summary>
        /// Gets whether the soft input should stay visible.
        /// </summary>
        public bool ShouldKeyboardPersist
        {
            // Defaults to false. With OneWay binding, a source value flows in here, but changes
            // made on this control do not flow back to the source.
            get => (bool)GetValue(ShouldKeyboardPersistProperty);
            set => SetValue(ShouldKeyboardPersistProperty, value);
        }
    }
}
