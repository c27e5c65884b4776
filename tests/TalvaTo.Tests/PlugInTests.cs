using System;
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
        /// <summary>
        /// Builds one controller holding one sensor, both at index 0. The default firmware id is
        /// empty, which gives no ADC marker.
        /// </summary>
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
            // ABS is on but not active and Mute is off but active. The asserts show that Enabled
            // follows the active state and IsChecked follows the state.
            sensor.Abs = true; sensor.AbsActive = false; sensor.Mute = false; sensor.MuteActive = true;
            var plugIn = new ABSPlugin();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());

            var items = plugIn.GetSensorActionMenuItems(0, 0).Single().SubMenuItems;
            Assert.False(items[0].Enabled);
            Assert.True(items[0].IsChecked);
            Assert.True(items[1].Enabled);
            Assert.False(items[1].IsChecked);

            // Item 2 flips ABS and item 3 flips Mute; ids 1 and 99 below change neither.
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
        [InlineData("board;adc=ads1256;v1", 7, 0)]
        [InlineData("board;adc=ads1262;v1", 6, 3)]
        [InlineData("board;adc=hx711;v1", 2, 1)]
        [InlineData("board;adc=nau7802;v1", 8, 2)]
        public void PgaMenuTicksTheGainTheControllerHas(string firmwareId, int count, int code)
        {
            var host = HostWithOneSensor(out var sensor, firmwareId);
            sensor.Pga = code;
            var plugIn = new PGAPlugIn();
            plugIn.OnTarmacInitialize(host, TestHost.NewTempDirectory());

            var menu = plugIn.GetSensorActionMenuItems(0, 0).Single();
            Assert.Equal(1, menu.Id);
            Assert.Equal(count, menu.SubMenuItems.Count);
            Assert.All(menu.SubMenuItems, item => Assert.True(item.IsRadio));
            // The ticked item is the one whose click sends the code the controller has.
            Assert.Equal(code, menu.SubMenuItems.Single(item => item.IsChecked).Id);
            // Each label is the gain the host reads for the code that item sends.
            Assert.All(menu.SubMenuItems, item =>
            {
                // Leaves sensor.Pga at the last item's id; nothing reads it afterwards.
                sensor.Pga = item.Id;
                Assert.Equal(host.GetSensorPGA(0, 0).ToString(), item.Name);
            });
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
            // The item id goes out unchanged as the gain byte.
            plugIn.HandleSensorActionMenuClick(0, 0, 7);
            Assert.Equal((0, 0, (byte)7), host.PgaWrites.Single());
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
                // TestHost.ValidateLicense always answers false.
                Assert.False(plugIn.GetIsAuthorized());
            }

            var statistics = (StatisticsPlugIn)plugIns[2];
            statistics.SetIsEnabled(true);
            statistics.UpdatePlugIn();
            // Even when enabled and updated, Statistics shows nothing without authorisation.
            Assert.Equal(string.Empty, statistics.GetControllerExtraTextLine2(0));
        }
    }
}
