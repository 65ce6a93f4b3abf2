/*
 * Checks that app settings written through one Settings instance are read back by fresh instances:
 * the machine type, the known Bluetooth device names and a material favorite. It then checks that
 * clearing the favorite also reaches a new instance. Random GUID values keep values from earlier
 * runs from satisfying the asserts.
 */
using System;
using Xunit;

namespace App.Tests
{
    public class SettingsPersistenceTests
    {
        [Fact]
        public void AppSettingsSurviveANewInstance()
        {
            var machine = "cutter-" + Guid.NewGuid().ToString("N");
            var material = "v4_media_" + Guid.NewGuid().ToString("N");
            DraveBex.Settings.ISettings settings = new DraveBex.Settings.Settings();
            settings.MachineType = machine;
            settings.KnownBTDevices = new[] { "CAMEO 4", "Portrait 3" };
            settings.SetMaterialFavorite(material, true);

            DraveBex.Settings.ISettings again = new DraveBex.Settings.Settings();
            Assert.Equal(machine, again.MachineType);
            Assert.Equal(new[] { "CAMEO 4", "Portrait 3" }, again.KnownBTDevices);
            Assert.True(again.IsMaterialFavorite(material));

            again.SetMaterialFavorite(material, false);
            Assert.False(new DraveBex.Settings.Settings().IsMaterialFavorite(material));
        }
    }
}
