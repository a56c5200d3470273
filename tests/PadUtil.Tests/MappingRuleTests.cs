using System;
using Xunit;

namespace CaldeMex.Tests
{
    /// <summary>
    /// The rules that pad mapping rests on.
    /// </summary>
    public class MappingRuleTests : PadFixture
    {
        [Fact]
        public void WizardSkipsARepeatAndTwoPanelsAtOnce()
        {
            var player = new PlayerDataPair(new P1Config(), new PadState());
            var wizard = OnUi(() => new LightMappingWizard(player));
            bool done = false;
            wizard.DoneMapping += (sender, e) => done = true;
            OnUi(() =>
            {
                wizard.SetupFourPanel();
                wizard.Show();
            });

            // Up 1, then 1 again (a repeat) and 1 and 2 at once, neither recorded; then Down 2,
            // Left 3, Right 4. Each press is let go before the next, as on a pad.
            foreach (byte buttons in new byte[] { 1, 0, 1, 0, 3, 0, 2, 0, 4, 0, 8 })
            {
                player.state.SetSensorState(new byte[] { buttons, 0, 0, 0 });
                OnUi(() => { });
            }

            WaitFor(() => done, "the mapping to finish");
            Assert.Equal(new[] { new[] { 0, 1, 0 }, new[] { 3, 0, 4 }, new[] { 0, 2, 0 } }, player.padMappingInt);
            OnUi(() => wizard.Close());
        }

        [Fact]
        public void AMappingThatIsNotThreeByThreeIsIgnored()
        {
            var player = new PlayerDataPair(new P1Config(), new PadState());
            player.setPadMapping(PlayerDataPair.defaultPadMappingFivePanel);

            player.setPadMapping(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 0 } });
            player.setPadMapping(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5, 0 } });
            player.setPadMapping(null);

            Assert.Same(PlayerDataPair.defaultPadMappingFivePanel, player.padMappingInt);
            Assert.True(player.IsMapped);
        }
    }
}
