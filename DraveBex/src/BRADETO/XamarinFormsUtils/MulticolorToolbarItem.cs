using Xamarin.Forms;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// A toolbar item whose icon keeps its own colours (the platform renderer does not tint it).
    /// </summary>
    public class MulticolorToolbarItem : ToolbarItem
    {
    }
}
