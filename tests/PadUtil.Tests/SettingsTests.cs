using System.IO;
using Xunit;

namespace CaldeMex.Tests
{
    public class SettingsTests : PadFixture
    {
        [Fact]
        public void SavedMappingLoadsBack()
        {
            new ProgramSettings { isPlayer2Mapped = true, player2PadMapping = PlayerDataPair.defaultPadMappingFivePanel, showButtonNumbers = true }.SaveSettings();

            var loaded = ProgramSettings.LoadSettings();

            Assert.True(loaded.isPlayer2Mapped);
            Assert.Equal(PlayerDataPair.defaultPadMappingFivePanel, loaded.player2PadMapping);
            // Player 1 was never set, so its default must survive the round trip.
            Assert.False(loaded.isPlayer1Mapped);
            Assert.True(loaded.showButtonNumbers);
        }

        [Fact]
        public void MissingOrBrokenSettingsComeBackAsDefaults()
        {
            // Expects no settings.xml in the working directory yet.
            var missing = ProgramSettings.LoadSettings();
            Assert.False(missing.isPlayer1Mapped);
            Assert.Equal(PlayerDataPair.defaultPadMappingNone, missing.player1PadMapping);
            // Loading without a file also writes the defaults to disk.
            Assert.True(File.Exists("settings.xml"));

            // Truncated XML; loading must fall back to defaults instead of throwing.
            File.WriteAllText("settings.xml", "<ProgramSettings><isPlayer1Mapped>tru");
            var broken = ProgramSettings.LoadSettings();
            Assert.False(broken.isPlayer1Mapped);
            // The broken file is replaced by one that loads.
            Assert.Contains("</ProgramSettings>", File.ReadAllText("settings.xml"));
        }
    }
}
