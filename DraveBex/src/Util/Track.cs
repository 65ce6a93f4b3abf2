using Microsoft.AppCenter.Analytics;

namespace DraveBex.Util
{
    // Usage events of the screens that ask for them (BrowserView).
    public static class Track
    {
        public static void Event(string name)
        {
            Analytics.TrackEvent(name);
        }
    }
}
