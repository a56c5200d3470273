using System.Threading;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Xunit;

namespace CaldeMex.Tests
{
    /// <summary>
    /// The error paths that the device jobs rest on, through a pad's config and state as the
    /// polling thread joins them.
    /// </summary>
    public class DeviceErrorTests : PadFixture
    {
        [Fact]
        public void RepliesThatDoNotFitAreDropped()
        {
            var pad = new P1Config();
            var state = new PadState();
            Assert.True(pad.TryOpen());
            WritePadFile(P1, "input", "01 01 00 00");
            state.SetSensorState(pad.GetInputState());
            Assert.True(state.BTN_1_SensorUp);

            // A reply with only its header, and a report of the wrong length, leave the state.
            WritePadFile(P1, "input", "");
            var empty = pad.GetInputState();
            Assert.Empty(empty);
            state.SetSensorState(empty);
            WritePadFile(P1, "input", "00 00 00");
            state.SetSensorState(pad.GetInputState());
            Assert.True(state.BTN_1_SensorUp);
            Assert.Equal(1, state.FirstPressedIndex);

            // A stale answer to another request is read first: its header names the wrong opcode.
            var other = UsbDevice.OpenUsbDevice(new UsbDeviceFinder(pad.DEV_VID, pad.DEV_PID));
            other.OpenEndpointWriter(WriteEndpointID.Ep04).Write(new byte[] { 0x1D, (byte)DeviceConfig.DevConfigCmd.CONFIG_GET_INFO }, 100, out int written);
            Assert.Null(pad.LoadSetting(2));
            Assert.True(pad.Connected);
        }

        [Fact]
        public void APadThatVanishesMidPollDisconnects()
        {
            var pad = new P1Config();
            int disconnects = 0;
            pad.DeviceDisconnected += (sender, e) => Interlocked.Increment(ref disconnects);
            Assert.True(pad.TryOpen());
            Assert.Equal("stand-in pad 1.0", pad.Version);
            var first = pad.UsbDevice;

            Unplug(P1);

            Assert.Null(pad.GetInputState());
            Assert.False(pad.Connected);
            Assert.Equal(1, disconnects);
            Assert.Equal("", pad.Version);
            Assert.False(pad.TryOpen());

            // Reopening gives up the handle it had, which a replugged pad would answer again.
            PlugIn(P1);
            Assert.True(pad.TryOpen());
            Assert.NotEqual(0, first.OpenEndpointWriter(WriteEndpointID.Ep04).Write(new byte[] { 0x1D, (byte)DeviceConfig.DevConfigCmd.CONFIG_GET_INFO }, 100, out int written));
        }

        [Fact]
        public void ClosingOnePadLeavesTheOtherOpen()
        {
            var player1 = new P1Config();
            var player2 = new P2Config();
            Assert.True(player1.TryOpen() && player2.TryOpen());

            player1.CloseDevice();

            Assert.NotNull(player2.GetInputState());
            Assert.True(player2.Connected);
        }
    }
}
