/*
 * A Button subclass that adds no members, so it behaves like a plain Button.
 */
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    public class MultiLineTextButton : Button
    {
        public MultiLineTextButton()
        {
        }
    }
}
