/*
 * Drives the main window against both pads and checks the jobs it runs on them: connecting and
 * reconnecting, showing EEPROM settings in the dropdowns, lighting sensor cells, sending lights,
 * saving, restarting, restoring defaults and entering the bootloader. Each test shows a fresh
 * MainForm, changes the pad files or clicks a button or menu item on the UI thread, then polls the
 * form with WaitFor until the pads' threads have caught up. Restart tests hook CountConnects
 * before clicking, so a reconnect too quick to show as Disconnected still counts.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Xunit;

namespace CaldeMex.Tests
{
    /// <summary>
    /// The device jobs, run through the main window against the pad stand-in.
    /// </summary>
    public class DeviceJobTests : PadFixture
    {
        // The dropdowns' order: startup animation (EEPROM address 3), light behaviour (2), idle
        // animation (4), idle time (5).
        static readonly string[] SavedKeys = { "3", "2", "4", "60" };

        /// <summary>
        /// Passes when the two player state labels read p1 and p2 in that order; the text only
        /// names what timed out.
        /// </summary>
        static void WaitForState(MainForm form, string p1, string p2) =>
            WaitFor(() => StateTexts(form).SequenceEqual(new[] { p1, p2 }), p1 + " and " + p2);

        /// <summary>
        /// Counts each player's connects, to see a restart that is over too soon to be seen. A pad
        /// that restarts at once can be reconnected by its polling thread before RestartDevice
        /// marks it disconnected, and then connects twice.
        /// </summary>
        static int[] CountConnects(MainForm form)
        {
            // Interlocked is used because DeviceConnected is raised off the test thread; the
            // returned array stays live, so callers see the counts keep rising.
            var connects = new int[2];
            // Player reads MainForm's private p1 and p2 fields by reflection, so renaming those
            // fields breaks these counts.
            Player(form, 1).config.DeviceConnected += (sender, e) => Interlocked.Increment(ref connects[0]);
            Player(form, 2).config.DeviceConnected += (sender, e) => Interlocked.Increment(ref connects[1]);
            return connects;
        }

        [Fact]
        public void PadsConnectShowTheirVersionAndReconnectAfterUnplugging()
        {
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");
            // The version label text starts with a space, and Contains matches the whole text,
            // space included.
            Assert.Contains(" Version: stand-in pad 1.0", OnUi(() => form.Children.OfType<Label>().Select(label => label.Text).ToList()));

            Unplug(P2);
            WaitForState(form, "Connected", "Disconnected");
            // The four settings dropdowns serve both pads, and losing player 2 alone is expected
            // to clear every one of them.
            WaitFor(() => SelectedKeys(form).All(key => key == null), "the dropdowns to clear");

            PlugIn(P2);
            WaitForState(form, "Connected", "Connected");
        }

        [Fact]
        public void DropdownsShowThePadsEeprom()
        {
            // Addresses 2 to 5 get 2, 3, 4 and 60, so startup animation (address 3) shows 3 and
            // light behaviour (address 2) shows 2, matching SavedKeys.
            WriteEeprom(P1, 2, 3, 4, 60);
            WriteEeprom(P2, 2, 3, 4, 60);

            var form = ShowMainForm();

            WaitFor(() => SelectedKeys(form).SequenceEqual(SavedKeys), "the EEPROM values");
        }

        [Fact]
        public void PressingAMappedPanelTurnsItsSensorCellsGreen()
        {
            MapPlayer1();
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");
            // Colours are compared by their ARGB value.
            int green = Colors.Green.ToArgb();

            // Bit 0 of the first byte is panel 1's up sensor, so with player 1 mapped as four
            // panels exactly one cell turns green.
            WritePadFile(P1, "input", "01 01 00 00");
            WaitFor(() => form.Children.OfType<Label>().Count(label => label.BackgroundColor.ToArgb() == green) == 1, "panel 1's up sensor to turn green");

            // Once the input file is gone, the test expects every cell to leave green.
            File.Delete(P1 + ".input");
            WaitFor(() => form.Children.OfType<Label>().All(label => label.BackgroundColor.ToArgb() != green), "the sensors to turn grey");
        }

        [Fact]
        public void NewLightStateIsSentToThePad()
        {
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");

            // Only the flag is set; the device job is expected to notice it and write the lights
            // file.
            Player(form, 1).state.NewLightState = true;

            WaitFor(() => File.Exists(P1 + ".lights"), "the lights to be sent");
            // Nothing has been lit, so the five bytes sent are all zero.
            Assert.Equal("00 00 00 00 00", File.ReadAllText(P1 + ".lights").Trim());
        }

        [Fact]
        public void SaveSettingsWritesBothPadsAndRestartsThem()
        {
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");
            // Waits for the pads' settings first, so that their arrival cannot replace the
            // selections made below.
            WaitFor(() => SelectedKeys(form).All(key => key != null), "the pads' settings");
            // Hooked after the first connects, so only reconnects after the save's restart are
            // counted.
            var connects = CountConnects(form);

            OnUi(() =>
            {
                var dropDowns = form.Children.OfType<DropDown>().ToList();
                // Dropdowns and SavedKeys share one order, so key i goes to dropdown i.
                for (int i = 0; i < dropDowns.Count; i++)
                    dropDowns[i].SelectedKey = SavedKeys[i];
                FindButton(form, "Save Settings").PerformClick();
            });

            // These asserts read the EEPROM files at once, so they rely on the save finishing
            // within the click's UI call. ReadSettings gives address order, light behaviour first.
            Assert.Equal(new byte[] { 2, 3, 4, 60 }, ReadSettings(P1));
            Assert.Equal(new byte[] { 2, 3, 4, 60 }, ReadSettings(P2));
            // Both counts above zero prove that each pad came back, even when its Disconnected
            // state was too brief to be seen.
            WaitFor(() => connects.All(count => count > 0) && SelectedKeys(form).SequenceEqual(SavedKeys), "the pads to reconnect with the saved values");
        }

        [Fact]
        public void RestartDeviceRestartsBothPads()
        {
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");
            var connects = CountConnects(form);

            OnUi(() => FindButton(form, "Restart Device").PerformClick());

            WaitFor(() => connects.All(count => count > 0), "both pads to reconnect");
            WaitForState(form, "Connected", "Connected");
        }

        [Fact]
        public void SetDeviceDefaultsRestoresTheDefaults()
        {
            WriteEeprom(P1, 2, 3, 4, 60);
            WriteEeprom(P2, 2, 3, 4, 60);
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");
            WaitFor(() => SelectedKeys(form).SequenceEqual(SavedKeys), "the EEPROM values");
            var connects = CountConnects(form);

            OnUi(() => FindMenuItem(form, "&File", "Set Device Defaults").PerformClick());

            var defaults = ReadSettings(P1);
            // The defaults must differ from the values written above, or a reset could not be told
            // from nothing happening.
            Assert.NotEqual(new byte[] { 2, 3, 4, 60 }, defaults);
            Assert.Equal(defaults, ReadSettings(P2));
            // Reorders address order (light, startup, idle animation, idle time) into dropdown
            // order: EEPROM values 2, 3, 4, 60 would show as 3, 2, 4, 60.
            var shown = new[] { defaults[1], defaults[0], defaults[2], defaults[3] }.Select(value => value.ToString());
            WaitFor(() => connects.All(count => count > 0) && SelectedKeys(form).SequenceEqual(shown), "the pads to reconnect with their defaults");
        }

        [Fact]
        public void SendToBootloaderDisconnectsUntilPluggedBackIn()
        {
            var form = ShowMainForm();
            WaitForState(form, "Connected", "Connected");

            OnUi(() => FindMenuItem(form, "&File", "Send to Bootloader").PerformClick());

            WaitForState(form, "Disconnected", "Disconnected");
            // Both pads' .unplugged files exist after the job, and they keep the pads Disconnected
            // until PlugIn deletes them.
            Assert.True(File.Exists(P1 + ".unplugged") && File.Exists(P2 + ".unplugged"));
            PlugIn(P1);
            PlugIn(P2);
            WaitForState(form, "Connected", "Connected");
        }
    }
}
