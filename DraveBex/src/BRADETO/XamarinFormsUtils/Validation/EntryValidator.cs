using System.Collections.Generic;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils.Validation
{
    /// <summary>
    /// Checks an entry's text against Rules as it changes. IsValid tells whether all rules pass; ErrorLabel
    /// shows the message of the first rule that fails and is hidden while the text is valid.
    /// </summary>
    public class EntryValidator : Behavior<Entry>
    {
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(
            nameof(IsValid), typeof(bool), typeof(EntryValidator), false);

        public Label ErrorLabel { get; set; }

        public IList<IValidationRule<string>> Rules { get; } = new List<IValidationRule<string>>();

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
            IsValid = Validate(entry.Text) == null;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var failed = Validate(e.NewTextValue);
            IsValid = failed == null;
            if (ErrorLabel != null)
            {
                ErrorLabel.Text = failed?.ValidationMessage;
                ErrorLabel.IsVisible = failed != null && !string.IsNullOrEmpty(failed.ValidationMessage);
            }
        }

        private IValidationRule<string> Validate(string text)
        {
            foreach (var rule in Rules)
            {
                if (!rule.Check(text))
                    return rule;
            }
            return null;
        }
    }
}
