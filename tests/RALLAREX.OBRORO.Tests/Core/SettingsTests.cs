using System;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Models.Packets;
using SymeFen;
using SymeFen.Platform;
using Xunit;

namespace RALLAREX.OBRORO.Tests.Core
{
    public class SettingsTests
    {
        [Fact]
        public void DefaultsAreWrittenToTheFileAndChangesReadBack()
        {
            CoreTestApp.Start();
            var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            Assert.Equal(StateChangeType.SignedOut, settings.ObroroState);
            Assert.Equal(6, settings.MinPinLength);
            Assert.Equal(Initializer.BASE_URL, settings.ApiUrl);
            Assert.False(settings.IsApiUrlFromServer);

            var reloaded = new RallarexAppSettingsManager(settings.SettingsPath, s => throw new InvalidOperationException("defaults taken again"));
            Assert.Equal(10, reloaded.PostPacketTimeoutSeconds);
            Assert.Null(reloaded.CurrentVehicleRunId);
            reloaded.ObroroState = StateChangeType.Posted;
            reloaded.CurrentVehicleRunId = 4001;
            reloaded.LastCovidCheck = new DateTime(2024, 9, 3, 7, 30, 0, DateTimeKind.Utc);
            reloaded.SetApiUrl("https://dispatch.example", true);

            var again = new RallarexAppSettingsManager(settings.SettingsPath, s => throw new InvalidOperationException("defaults taken again"));
            Assert.Equal(StateChangeType.Posted, again.ObroroState);
            Assert.Equal(4001, again.CurrentVehicleRunId);
            Assert.Equal(reloaded.LastCovidCheck, again.LastCovidCheck);
            Assert.Equal("https://dispatch.example", again.ApiUrl);
            Assert.True(again.IsApiUrlFromServer);
        }

        [Fact]
        public void CorruptFileTakesTheDefaults()
        {
            CoreTestApp.Start();
            var path = "RALLAREX/OBRORO/corrupt-settings.db";
            new FileStore().WriteFile(path, "{ \"ApiUrl\": ");

            var calls = 0;
            var settings = new RallarexAppSettingsManager(path, s => { calls++; s.SetApiUrl("https://defaults.example"); });

            Assert.Equal(1, calls);
            Assert.Equal("https://defaults.example", settings.ApiUrl);
        }
    }
}
