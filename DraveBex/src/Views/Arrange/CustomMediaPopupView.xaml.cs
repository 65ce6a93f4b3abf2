/*
 * Shows a popup where the user enters a custom media width and height in inches or millimetres,
 * checks the values against size limits, and writes the accepted size back to the shared
 * ArrangeViewModel. The constructor fills both entries from the current media, sets the limits
 * from the cutting mat or the machine type, and runs a first validation. The two TextChanged
 * handlers keep the entry text, the parsed real values and the OK button state in step. The unit
 * toggle converts the stored values, and the OK handler passes them to the view model in
 * millimetres and inches.
 */
namespace DraveBex.Views.Arrange
{
    using global::System;
    using global::DraveBex.Models;
    using global::DraveBex.Resources;
    using global::DraveBex.ViewModels.Arrange;
    using global::SkiaSharp;
    using global::Xamarin.CommunityToolkit.UI.Views;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;


    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CustomMediaPopupView : global::Xamarin.CommunityToolkit.UI.Views.Popup
    {
        /// <summary>
        /// Shared view model; it supplies the current media, mat and machine, and receives the
        /// chosen size and unit when OK is pressed.
        /// </summary>
        private readonly ArrangeViewModel arrangeViewModel;
        /// <summary>
        /// Millimetres per inch. It also serves as the lower limit in millimetre mode, since 25.4
        /// mm equals the 1 inch MIN_VALUE.
        /// </summary>
        private const double INCH_TO_MM = 25.4;
        private const double MIN_VALUE = 1d;
        private bool isValidWidth;
        private bool isValidHeight;
        private string newWidth;
        /// <summary>
        /// Text of the first entry that went over the maximum width; while it is set, longer text
        /// is reverted to it. Empty means no over-limit value is held.
        /// </summary>
        private string firstInvalidWidth;
        /// <summary>
        /// Set only while ToggleCustomUnitClicked rewrites the entries, so the text handlers skip
        /// truncation and clamping for text produced by the unit conversion.
        /// </summary>
        private bool isToggled;
        /// <summary>
        /// Limits are always kept in inches; millimetre checks multiply them by INCH_TO_MM.
        /// </summary>
        private double max_value_width = 24d;
        private double max_value_height = 720d;
        /// <summary>
        /// Last parsed value in the current unit, at full precision; it stays NaN until a text
        /// handler assigns it, and it is what OK submits.
        /// </summary>
        private double realWidth = double.NaN;
        private double realHeight = double.NaN;
        private bool isMediaInches = true;
        private string newHeight = string.Empty;
        private string firstInvalidHeight = string.Empty;

        internal CustomMediaPopupView(ArrangeViewModel arrangeViewModel)
        {
            InitializeComponent();
            BindingContext = this;
            this.arrangeViewModel = arrangeViewModel;

            // The width and height are shown in the unit last chosen; stored custom sizes are in
            // inches, so millimetre mode multiplies them by 25.4.
            if (arrangeViewModel.IsCustomMediaInch)
            {
                isMediaInches = true;
                ToggleCustomUnit.Text = Lang.unit_inch;

                if (arrangeViewModel.MediaSpec.MediaType != MediaType.Custom)
                {
                    SKSize size = arrangeViewModel.CuttingMat.GetSize(arrangeViewModel.MediaSpec);
                    // Mat-derived sizes are in millimetres, e.g. 304.8 * 1000 / 25.4 / 1000 = 12
                    // inches.
                    MediaWidth.Text = (size.Width * 1000f / INCH_TO_MM / 1000d).ToString();
                }
                else
                {
                    MediaWidth.Text = (arrangeViewModel.CustomMediaWidth * 1000d / 1000d).ToString();
                }

                if (arrangeViewModel.MediaSpec.MediaType != MediaType.Custom)
                {
                    SKSize size = arrangeViewModel.CuttingMat.GetSize(arrangeViewModel.MediaSpec);
                    MediaHeight.Text = (size.Height * 1000f / INCH_TO_MM / 1000d).ToString();
                }
                else
                {
                    MediaHeight.Text = (arrangeViewModel.CustomMediaHeight * 1000d / 1000d).ToString();
                }
            }
            else
            {
                isMediaInches = false;
                ToggleCustomUnit.Text = Lang.unit_mm;

                if (arrangeViewModel.MediaSpec.MediaType != MediaType.Custom)
                {
                    MediaWidth.Text = arrangeViewModel.MediaSpec.MediaSize.Width.ToString();
                }
                else
                {
                    MediaWidth.Text = (arrangeViewModel.CustomMediaWidth * INCH_TO_MM).ToString();
                }

                if (arrangeViewModel.MediaSpec.MediaType != MediaType.Custom)
                {
                    MediaHeight.Text = arrangeViewModel.MediaSpec.MediaSize.Height.ToString();
                }
                else
                {
                    MediaHeight.Text = (arrangeViewModel.CustomMediaHeight * INCH_TO_MM).ToString();
                }
            }

            // A real cutting mat sets both limits, converted from millimetres to inches, and the
            // machine-type table below is skipped.
            if (arrangeViewModel.CuttingMat.MatType != MatType.None && arrangeViewModel.CuttingMat.MatType != MatType.Protector)
            {
                max_value_width = arrangeViewModel.CuttingMat.GetMaxMediaWidth() * 1000f / INCH_TO_MM / 1000d;
                max_value_height = arrangeViewModel.CuttingMat.GetMaxMediaHeight() * 1000f / INCH_TO_MM / 1000d;
                ValidateInitialSize();
                return;
            }

            // Without a mat, only the width limit depends on the machine type string, in inches;
            // any unlisted type falls to the default, and the height limit is 720 in every case.
            double maxWidth;
            switch (arrangeViewModel.MachineType)
            {
                case "cutter-portrait2":
                    maxWidth = 8.5;
                    break;
                case "cutter-portrait3":
                    maxWidth = 8.5;
                    break;
                case "cutter-portrait4":
                    maxWidth = 9d;
                    break;
                case "cutter-cameo3":
                    maxWidth = 12d;
                    break;
                case "cutter-cameo4":
                    maxWidth = 12d;
                    break;
                case "cutter-cameo4plus":
                    maxWidth = 14.606;
                    break;
                case "cutter-cameo4pro":
                    maxWidth = 24d;
                    break;
                case "cutter-cameoProMk2":
                    maxWidth = 24d;
                    break;
                case "cutter-cameo5":
                    maxWidth = 12d;
                    break;
                case "cutter-cameo5plus":
                    maxWidth = 14.606;
                    break;
                case "cutter-curio2":
                    maxWidth = 12d;
                    break;
                default:
                    maxWidth = 196d;
                    break;
            }
            max_value_width = maxWidth;
            max_value_height = 720d;
            ValidateInitialSize();
        }

        /// <summary>
        /// Validates the new width text, then either accepts it, trims a fourth decimal, or holds
        /// an over-limit value. Assigning MediaWidth.Text raises this handler again, so each
        /// rewrite is validated in turn. If parsing fails, value is 0, so realWidth becomes 0 and
        /// the width counts as invalid.
        /// </summary>
        private void OnWidthChanged(object sender, TextChangedEventArgs e)
        {
            newWidth = e.NewTextValue;
            double value;
            // Validity is judged on the raw new text, before any trimming below.
            isValidWidth = double.TryParse(newWidth, out value) && CheckIfValidValue(value, true);
            SetErrorText();

            double maxValue = isMediaInches ? max_value_width : max_value_width * INCH_TO_MM;
            string decimals;
            if (!newWidth.Contains('.'))
            {
                decimals = string.Empty;
            }
            else
            {
                int start = newWidth.IndexOf('.') + 1;
                decimals = newWidth.Substring(start, newWidth.Length - start);
            }

            if (!isToggled)
            {
                // More than three decimals: the last typed character is dropped, e.g. "1.2345"
                // becomes "1.234", and the re-raised event finishes the work.
                if (decimals.Length > 3)
                {
                    MediaWidth.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
                    return;
                }

                realWidth = value;
                bool isTooLarge = value > maxValue;
                // Only the first over-limit text is recorded; with a 12 inch limit, typing "13"
                // records "13", and then typing "130" is reset to "13".
                if (string.IsNullOrEmpty(firstInvalidWidth) & isTooLarge)
                {
                    firstInvalidWidth = newWidth;
                }

                if (isTooLarge && !string.IsNullOrEmpty(firstInvalidWidth))
                {
                    // Deleting characters is always allowed, so the user can shrink an over-limit
                    // value back below the limit.
                    if (e.OldTextValue != null && newWidth.Length < e.OldTextValue.Length)
                    {
                        MediaWidth.Text = newWidth;
                        return;
                    }
                    MediaWidth.Text = firstInvalidWidth;
                }
                else if (!isTooLarge)
                {
                    MediaWidth.Text = newWidth;
                    firstInvalidWidth = string.Empty;
                }
            }
            else
            {
                firstInvalidWidth = string.Empty;
                // During a unit toggle, long conversions are shown rounded, e.g. 200 mm becomes
                // "7.874" inches, while realWidth keeps full precision.
                if (decimals.Length > 3)
                {
                    MediaWidth.Text = value.ToString("0.000");
                }
            }

            // Runs again because the text may have changed above; the OK button needs both
            // dimensions valid.
            SetErrorText();
            OKMediaSizeButton.IsEnabled = isValidWidth && isValidHeight;
        }

        /// <summary>
        /// Mirrors OnWidthChanged for the height entry, using the height limit, realHeight and
        /// firstInvalidHeight.
        /// </summary>
        private void OnHeightChanged(object sender, TextChangedEventArgs e)
        {
            newHeight = e.NewTextValue;
            double value;
            isValidHeight = double.TryParse(newHeight, out value) && CheckIfValidValue(value, false);
            SetErrorText();

            double maxValue = isMediaInches ? max_value_height : max_value_height * INCH_TO_MM;
            string decimals;
            if (!newHeight.Contains('.'))
            {
                decimals = string.Empty;
            }
            else
            {
                int start = newHeight.IndexOf('.') + 1;
                decimals = newHeight.Substring(start, newHeight.Length - start);
            }

            if (!isToggled)
            {
                if (decimals.Length > 3)
                {
                    MediaHeight.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
                    return;
                }

                realHeight = value;
                bool isTooLarge = value > maxValue;
                if (string.IsNullOrEmpty(firstInvalidHeight) & isTooLarge)
                {
                    firstInvalidHeight = newHeight;
                }

                if (isTooLarge && !string.IsNullOrEmpty(firstInvalidHeight))
                {
                    if (e.OldTextValue != null && newHeight.Length < e.OldTextValue.Length)
                    {
                        MediaHeight.Text = newHeight;
                        return;
                    }
                    MediaHeight.Text = firstInvalidHeight;
                }
                else if (!isTooLarge)
                {
                    MediaHeight.Text = newHeight;
                    firstInvalidHeight = string.Empty;
                }
            }
            else
            {
                firstInvalidHeight = string.Empty;
                if (decimals.Length > 3)
                {
                    MediaHeight.Text = value.ToString("0.000");
                }
            }

            SetErrorText();
            OKMediaSizeButton.IsEnabled = isValidWidth && isValidHeight;
        }

        /// <summary>
        /// Switches the unit, stores it in the view model, and converts realWidth and realHeight in
        /// place, e.g. 12 inches becomes 304.8 mm. A dimension is converted only if its text was
        /// edited, since newWidth and newHeight are set by the handlers. The Text assignments run
        /// the handlers with isToggled set, so validity and error text follow the new unit.
        /// </summary>
        private void ToggleCustomUnitClicked(object sender, EventArgs e)
        {
            isMediaInches = !isMediaInches;
            arrangeViewModel.IsCustomMediaInch = isMediaInches;
            bool hasWidth = !string.IsNullOrEmpty(newWidth);
            bool hasHeight = !string.IsNullOrEmpty(newHeight);
            isToggled = true;

            if (isMediaInches)
            {
                if (hasWidth)
                {
                    realWidth /= INCH_TO_MM;
                    MediaWidth.Text = realWidth.ToString();
                }
                if (hasHeight)
                {
                    realHeight /= INCH_TO_MM;
                    MediaHeight.Text = realHeight.ToString();
                }
                ToggleCustomUnit.Text = Lang.unit_inch;
            }
            else
            {
                if (hasWidth)
                {
                    realWidth *= INCH_TO_MM;
                    MediaWidth.Text = realWidth.ToString();
                }
                if (hasHeight)
                {
                    realHeight *= INCH_TO_MM;
                    MediaHeight.Text = realHeight.ToString();
                }
                ToggleCustomUnit.Text = Lang.unit_mm;
            }

            isToggled = false;
        }

        /// <summary>
        /// Checks the texts set by the constructor against the limits, which must be set first, and
        /// updates the error text and OK button.
        /// </summary>
        private void ValidateInitialSize()
        {
            double value;
            isValidWidth = double.TryParse(MediaWidth.Text, out value) && CheckIfValidValue(value, true);
            isValidHeight = double.TryParse(MediaHeight.Text, out value) && CheckIfValidValue(value, false);
            SetErrorText();
            OKMediaSizeButton.IsEnabled = isValidWidth && isValidHeight;
        }

        /// <summary>
        /// Checks that a value lies within the minimum and the unit's maximum, inclusive. In
        /// millimetres the range is 25.4 up to the inch limit times 25.4.
        /// </summary>
        private bool CheckIfValidValue(double boxValue, bool isWidth)
        {
            // Counts values within 0.0001 of the limit as inside, so converted values such as
            // 12.00005 against a 12 limit pass.
            bool DoubleCheck(double value, double limit, bool smallerThan)
            {
                double difference = Math.Abs(value - limit);
                return (smallerThan ? value < limit : limit < value) || difference <= 0.0001;
            }

            if (isMediaInches)
            {
                if (isWidth)
                {
                    return DoubleCheck(boxValue, MIN_VALUE, false) && DoubleCheck(boxValue, max_value_width, true);
                }
                return DoubleCheck(boxValue, MIN_VALUE, false) && DoubleCheck(boxValue, max_value_height, true);
            }

            if (isWidth)
            {
                return DoubleCheck(boxValue, INCH_TO_MM, false) && DoubleCheck(boxValue, max_value_width * INCH_TO_MM, true);
            }
            return DoubleCheck(boxValue, INCH_TO_MM, false) && DoubleCheck(boxValue, max_value_height * INCH_TO_MM, true);
        }

        /// <summary>
        /// Resets both entries to white, then sets the message and pink background for each
        /// invalid, non-empty dimension. A height error overwrites a width message, since it is set
        /// later.
        /// </summary>
        private void SetErrorText()
        {
            CustomMediaErrorDialogue.Text = "";
            MediaWidth.BackgroundColor = Color.White;
            MediaHeight.BackgroundColor = Color.White;

            double width;
            // Text that fails to parse leaves 0, so it shows the below-minimum message.
            double.TryParse(MediaWidth.Text, out width);
            double height;
            double.TryParse(MediaHeight.Text, out height);

            if (!isValidWidth && !string.IsNullOrEmpty(newWidth))
            {
                if (isMediaInches)
                {
                    if (width < MIN_VALUE)
                    {
                        CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMinInch, MIN_VALUE, max_value_width);
                    }
                    else
                    {
                        CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMaxWidthInch, MIN_VALUE, max_value_width);
                    }
                }
                else if (width < INCH_TO_MM)
                {
                    CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMinMM, INCH_TO_MM, (max_value_width * INCH_TO_MM).ToString("0.###"));
                }
                else
                {
                    CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMaxWidthMM, INCH_TO_MM, (max_value_width * INCH_TO_MM).ToString("0.###"));
                }
                MediaWidth.BackgroundColor = Color.Pink;
            }

            if (!isValidHeight && !string.IsNullOrEmpty(newHeight))
            {
                if (isMediaInches)
                {
                    if (height < MIN_VALUE)
                    {
                        CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMinInch, MIN_VALUE, max_value_height);
                    }
                    else
                    {
                        CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMaxHeightInch, MIN_VALUE, max_value_height);
                    }
                }
                else if (height < INCH_TO_MM)
                {
                    CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMinMM, INCH_TO_MM, (max_value_height * INCH_TO_MM).ToString("0.###"));
                }
                else
                {
                    CustomMediaErrorDialogue.Text = string.Format(Lang.InvalidMaxHeightMM, INCH_TO_MM, (max_value_height * INCH_TO_MM).ToString("0.###"));
                }
                MediaHeight.BackgroundColor = Color.Pink;
            }
        }

        /// <summary>
        /// Submits the size in millimetres to SetMediaSpecCustomSize and stores the custom size in
        /// inches. It then hides the mat/media tray, shows the selector button, sends
        /// "MediaChanged" and closes the popup.
        /// </summary>
        private void OKMediaSizeButtonClicked(object sender, EventArgs e)
        {
            if (isMediaInches)
            {
                arrangeViewModel.SetMediaSpecCustomSize((float)(realWidth * INCH_TO_MM), (float)(realHeight * INCH_TO_MM));
                arrangeViewModel.CustomMediaWidth = realWidth;
                arrangeViewModel.CustomMediaHeight = realHeight;
            }
            else
            {
                arrangeViewModel.SetMediaSpecCustomSize((float)realWidth, (float)realHeight);
                arrangeViewModel.CustomMediaWidth = realWidth / INCH_TO_MM;
                arrangeViewModel.CustomMediaHeight = realHeight / INCH_TO_MM;
            }

            arrangeViewModel.IsMatMediaTrayVisible = false;
            arrangeViewModel.ShowMediaMatSelectorButton = true;
            MessagingCenter.Send(this, "MediaChanged");
            Dismiss(null);
        }
    }
}
