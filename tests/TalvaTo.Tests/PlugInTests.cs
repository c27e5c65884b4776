using System;
using System.Globalization;
using System.Linq;
using TalvaTo.Tarmac.ABS.PlugIn;
using TalvaTo.Tarmac.PGA.PlugIn;
using TalvaTo.Tarmac.PlugIns;
using TalvaTo.Tarmac.Statistics.PlugIn;
using Xunit;

namespace TalvaTo.Tests
{
    public class PlugInTests
    {
        private static TestHost HostWithOneSensor(out TestHost.Sensor sensor, string firmwareId = "")
        {
            var host = new TestHost();
            sensor = new TestHost.Sensor();
            host.Controllers.Add(new TestHost.Controller { FirmwareId = firmwareId });
            host.Controllers[0].Sensors.Add(sensor);
            return host;
        }

        [Fact]
        public void AbsMenuFollowsTheHostAndClicksFlipTheLiveState()
        {
            var host = HostWithOneSensor(out var sensor);
            sensor.Abs = true; sensor.AbsActive = false; sensor.Mute = false; sensor.MuteActive = true;
            var plugIn = new ABSPlugin();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());

            var items = plugIn.GetSensorActionMenuItems(0, 0).Single().SubMenuItems;
            Assert.False(items[0].Enabled);
            Assert.True(items[0].IsChecked);
            Assert.True(items[1].Enabled);
            Assert.False(items[1].IsChecked);

            plugIn.HandleSensorActionMenuClick(0, 0, 2);
            plugIn.HandleSensorActionMenuClick(0, 0, 3);
            Assert.False(sensor.Abs);
            Assert.True(sensor.Mute);

            plugIn.HandleSensorActionMenuClick(0, 0, 1);
            plugIn.HandleSensorActionMenuClick(0, 0, 99);
            Assert.False(sensor.Abs);
            Assert.True(sensor.Mute);
        }

        [Theory]
        [InlineData("board;adc=ads1256;v1", 7, 1)]
        [InlineData("board;adc=ads1262;v1", 6, 0)]
        [InlineData("board;adc=hx711;v1", 2, 0)]
        [InlineData("board;adc=nau7802;v1", 8, 0)]
        public void PgaMenuFollowsTheAdcMarker(string firmwareId, int count, int firstId)
        {
            var host = HostWithOneSensor(out var sensor, firmwareId);
            sensor.Pga = 2;
            var plugIn = new PGAPlugIn();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());

            var menu = plugIn.GetSensorActionMenuItems(0, 0).Single();
            Assert.Equal(1, menu.Id);
            Assert.Equal(count, menu.SubMenuItems.Count);
            Assert.Equal(firstId, menu.SubMenuItems[0].Id);
            Assert.All(menu.SubMenuItems, item => Assert.True(item.IsRadio));
            // hx711 checks against the gain value itself, the others against the item id.
            Assert.Equal(firmwareId.Contains("hx711") ? 0 : 1, menu.SubMenuItems.Count(item => item.IsChecked));
        }

        [Theory]
        [InlineData("board;v1")]
        [InlineData(";adc=ads1256;v1")]
        public void PgaMenuIsEmptyWithoutAMarkerAfterTheStart(string firmwareId)
        {
            var host = HostWithOneSensor(out _, firmwareId);
            var plugIn = new PGAPlugIn();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());
            Assert.Empty(plugIn.GetSensorActionMenuItems(0, 0));
        }

        [Fact]
        public void PgaClickSendsTheItemIdAsGain()
        {
            var host = HostWithOneSensor(out _, "board;adc=nau7802;v1");
            var plugIn = new PGAPlugIn();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());
            plugIn.HandleSensorActionMenuClick(0, 0, 7);
            Assert.Equal((0, 0, (byte)7), host.PgaWrites.Single());
        }

        [Fact]
        public void StatisticsLinesCarryWhatTheHostReports()
        {
            var host = new TestHost();
            host.Controllers.Add(new TestHost.Controller { UpTime = new TimeSpan(1, 2, 3, 4), InBits = 24, OutBits = 16 });
            host.Controllers[0].Sensors.Add(new TestHost.Sensor { Min = 1000, Max = 5096, Value = 12345, Pga = 3, Rate = 1000, HidRate = 500 });
            host.Controllers[0].Sensors.Add(new TestHost.Sensor { Min = 0, Max = 3000 });
            host.Controllers[0].Sensors.Add(new TestHost.Sensor { Min = 0, Max = 1 << 20 });
            var plugIn = new StatisticsPlugIn();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());
            TestHost.Authorize(plugIn);

            plugIn.UpdatePlugIn();

            string group = new CultureInfo("nb-NO").NumberFormat.NumberGroupSeparator;
            Assert.Equal("Up Time: 1 day 2 hours 03:04", plugIn.GetControllerExtraTextLine1(0));
            Assert.Equal("Resolution: IN: 24-bit, OUT: 16-bit", plugIn.GetControllerExtraTextLine2(0));
            Assert.Equal($"Calibrated [1{group}000, 5{group}096] | 12{group}345", plugIn.GetSensorExtraTextLine1(0, 0));
            Assert.Equal("PGA: 3 | Rate: S:1000Hz, H:500Hz", plugIn.GetSensorExtraTextLine2(0, 0));
            Assert.Equal("Effective Resolution: 12-bit", plugIn.GetSensorExtraTextLine3(0, 0));
            Assert.Equal("Efficiency: 75%", plugIn.GetSensorExtraTextLine4(0, 0));
            Assert.Equal("Effective Resolution: 11.55-bit", plugIn.GetSensorExtraTextLine3(0, 1));
            Assert.Equal("Efficiency: 72.19%", plugIn.GetSensorExtraTextLine4(0, 1));
            Assert.Equal("Efficiency: 100%", plugIn.GetSensorExtraTextLine4(0, 2));

            Assert.Equal(string.Empty, plugIn.GetControllerExtraTextLine1(1));
            Assert.Equal(string.Empty, plugIn.GetSensorExtraTextLine1(0, 3));
        }

        [Fact]
        public void WithoutALicenceKeyNoPlugInIsAuthorizedAndStatisticsStaysEmpty()
        {
            var host = new TestHost();
            host.Controllers.Add(new TestHost.Controller());
            string path = TestHost.NewTempDirectory();
            ITarmacPlugInInterface[] plugIns = { new ABSPlugin(), new PGAPlugIn(), new StatisticsPlugIn() };
            foreach (var plugIn in plugIns)
            {
                plugIn.OnTarmacInitialize(host, path);
                Assert.False(plugIn.GetIsAuthorized());
            }

            var statistics = (StatisticsPlugIn)plugIns[2];
            statistics.SetIsEnabled(true);
            statistics.UpdatePlugIn();
            Assert.Equal(string.Empty, statistics.GetControllerExtraTextLine2(0));

            // A key the host refuses is kept on disk but unlocks nothing.
            statistics.SetLicense("refused");
            Assert.False(statistics.GetIsAuthorized());
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(path, "Statistics", "license.key")));
        }
    }
}
