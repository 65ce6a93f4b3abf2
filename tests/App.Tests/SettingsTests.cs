/*
 * Checks that instances of a SettingsBase subclass built on one file path see each other's writes.
 * A value set through one instance is read by another instance made earlier and by a new one. A
 * key never written reads as the default passed to GetValueOrDefault.
 */
using System.IO;
using BRADETO.XamarinFormsUtils.Settings;
using Xunit;

namespace App.Tests
{
    public class SettingsTests
    {
        private class CutterSettings : SettingsBase
        {
            public CutterSettings(string filePath) : base(filePath) { }

            public string MachineType { get => GetValueOrDefault(nameof(MachineType), default(string)); set => SetValue(value, nameof(MachineType)); }
            public bool AutoConnect { get => GetValueOrDefault(nameof(AutoConnect), true); set => SetValue(value, nameof(AutoConnect)); }
            /// <summary>
            /// Successes writes through AddOrUpdateValue where the other two use SetValue, so the
            /// test covers both write paths.
            /// </summary>
            public int Successes { get => GetValueOrDefault(nameof(Successes), 0); set => AddOrUpdateValue(nameof(Successes), value); }
        }

        [Fact]
        public void SettingsAreKeptAcrossInstances()
        {
            // The random directory name gives each run a file that no earlier run wrote, so
            // AutoConnect must first read its default, true.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "settings.json");
            var first = new CutterSettings(path);
            var second = new CutterSettings(path);
            Assert.True(second.AutoConnect);

            first.MachineType = "cutter-cameo4";
            first.AutoConnect = false;
            first.Successes = 3;
            Assert.Equal("cutter-cameo4", second.MachineType);
            Assert.False(second.AutoConnect);
            Assert.Equal(3, new CutterSettings(path).Successes);

            second.MachineType = null;
            Assert.Null(new CutterSettings(path).MachineType);
            Assert.False(first.AutoConnect);
        }
    }
}
