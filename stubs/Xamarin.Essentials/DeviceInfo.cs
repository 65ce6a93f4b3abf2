// Stand-in for Xamarin.Essentials.DeviceInfo, DeviceIdiom and DevicePlatform: off the device the app
// runs as on an Android phone (the platform the host stands in for).
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Each value here is fixed. Xamarin.Essentials reports the idiom, platform and version of the
    /// device the app actually runs on.
    /// </summary>
    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => new Version(13, 0);
    }

    /// <summary>
    /// Only Phone and Tablet exist here. Xamarin.Essentials also has Desktop, TV, Watch, Unknown
    /// and a Create method.
    /// </summary>
    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;

        DeviceIdiom(string name) => this.name = name;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => name == other.name;

        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>
    /// Only Android and iOS exist here. Xamarin.Essentials also has macOS, tvOS, watchOS, UWP,
    /// Tizen, Unknown and a Create method.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
