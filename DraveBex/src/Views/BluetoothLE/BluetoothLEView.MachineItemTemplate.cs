/*
 * Builds in code the row templates for the Bluetooth page's two lists. One row shows a machine
 * with a connection icon, its name and a signal icon; the other row shows only a name. Each
 * template looks up its style and text colour by key through FindStaticResource. When a key is
 * missing or holds a value of another type, the row keeps the default look.
 */
using System.Runtime.CompilerServices;
using DraveBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace DraveBex.Views.BluetoothLE
{
    public partial class BluetoothLEView : ContentPage
    {
        private DataTemplate CreateMachineItemTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own grid
            // and its own bindings to that row's item.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(0) };
                if (FindStaticResource("ListItemStyle") is Style itemStyle)
                    grid.Style = itemStyle;
                // The two fixed 60-unit columns hold the icons, and the star column between them
                // takes the remaining width for the name.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                var connectionImage = new Image
                {
                    IsVisible = true,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(10)
                };
                Grid.SetColumn(connectionImage, 0);
                connectionImage.SetBinding(Image.SourceProperty, "BluetoothConnectionImage");
                grid.Children.Add(connectionImage);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                if (FindStaticResource("GreyText") is Color greyText)
                    nameLabel.TextColor = greyText;
                grid.Children.Add(nameLabel);

                var signalImage = new Image
                {
                    IsVisible = true,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(10)
                };
                Grid.SetColumn(signalImage, 2);
                signalImage.SetBinding(Image.SourceProperty, "SignalStrengthImage");
                grid.Children.Add(signalImage);

                return grid;
            });
        }

        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label();
                if (FindStaticResource("ListItemStyle") is Style itemStyle)
                    nameLabel.Style = itemStyle;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                // The 60-unit left padding puts the name where the middle column of a machine row
                // begins, right after its 60-unit icon column.
                nameLabel.Padding = new Thickness(60, 0, 5, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                if (FindStaticResource("GreyText") is Color greyText)
                    nameLabel.TextColor = greyText;
                return nameLabel;
            });
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's. It returns null when
        /// neither has the key, so callers check the type with "is" before they use the value.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
