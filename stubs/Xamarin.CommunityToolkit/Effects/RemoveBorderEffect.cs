// Stand-in for Xamarin.CommunityToolkit.Effects.RemoveBorderEffect: a routing effect with no
// platform effect behind it, as there is no native border off the device.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public class RemoveBorderEffect : RoutingEffect
    {
        public RemoveBorderEffect()
            : base("Xamarin.CommunityToolkit.Effects.RemoveBorderEffect")
        {
        }
    }
}
