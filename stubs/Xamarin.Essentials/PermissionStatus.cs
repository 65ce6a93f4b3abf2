// Stand-in for Xamarin.Essentials.PermissionStatus (the values the app tests for).
namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }
}
