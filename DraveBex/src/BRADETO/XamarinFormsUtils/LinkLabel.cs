/*
 * Builds the label's FormattedText from TextFormat, LinkText and LinkColor, rebuilding it whenever
 * one of them changes. The link span carries its own tap recognizer, which runs Command with
 * CommandParameter. Command and CommandParameter are read only at tap time, so they need no
 * rebuild.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// A label showing TextFormat with LinkText in place of "{0}"; tapping the link runs Command with CommandParameter.
    /// </summary>
    public class LinkLabel : Label
    {
        /// <summary>
        /// Changes to any of the three text properties rerun Update, so the spans always follow the
        /// latest values.
        /// </summary>
        public static readonly BindableProperty TextFormatProperty = BindableProperty.Create(
            nameof(TextFormat), typeof(string), typeof(LinkLabel), "{0}", propertyChanged: OnTextChanged);

        public static readonly BindableProperty LinkTextProperty = BindableProperty.Create(
            nameof(LinkText), typeof(string), typeof(LinkLabel), null, propertyChanged: OnTextChanged);

        public static readonly BindableProperty LinkColorProperty = BindableProperty.Create(
            nameof(LinkColor), typeof(Color), typeof(LinkLabel), Color.Blue, propertyChanged: OnTextChanged);

        /// <summary>
        /// Command has no change callback, because OnLinkTapped reads it afresh on each tap.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command), typeof(ICommand), typeof(LinkLabel));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter), typeof(object), typeof(LinkLabel));

        public LinkLabel()
        {
            // Builds the spans at once from the defaults: format "{0}" gives an empty span, a link
            // span with no text, and another empty span.
            Update();
        }

        public string TextFormat
        {
            get => (string)GetValue(TextFormatProperty);
            set => SetValue(TextFormatProperty, value);
        }

        public string LinkText
        {
            get => (string)GetValue(LinkTextProperty);
            set => SetValue(LinkTextProperty, value);
        }

        public Color LinkColor
        {
            get => (Color)GetValue(LinkColorProperty);
            set => SetValue(LinkColorProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((LinkLabel)bindable).Update();
        }

        private void OnLinkTapped(object sender, System.EventArgs e)
        {
            // CanExecute is checked at tap time, so a command that is disabled at that moment is
            // not run.
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }

        private void Update()
        {
            var format = TextFormat ?? "{0}";
            // Only the first "{0}" becomes the link; any later "{0}" stays as literal text.
            var at = format.IndexOf("{0}", System.StringComparison.Ordinal);
            var text = new FormattedString();
            // A format without "{0}" is shown as one plain span, with no link and no tap handling.
            if (at < 0)
            {
                text.Spans.Add(new Span { Text = format });
            }
            else
            {
                // E.g. "Read the {0} now" gives at = 9: "Read the " before the link and " now"
                // after it.
                text.Spans.Add(new Span { Text = format.Substring(0, at) });
                var link = new Span { Text = LinkText, TextColor = LinkColor, TextDecorations = TextDecorations.Underline };
                var tap = new TapGestureRecognizer();
                tap.Tapped += OnLinkTapped;
                link.GestureRecognizers.Add(tap);
                text.Spans.Add(link);
                // at + 3 skips the three characters of "{0}".
                text.Spans.Add(new Span { Text = format.Substring(at + 3) });
            }
            // Assigning a new FormattedString replaces the old spans, along with their tap
            // recognizers.
            FormattedText = text;
        }
    }
}
