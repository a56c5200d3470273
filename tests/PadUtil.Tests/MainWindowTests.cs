/*
 * Checks the main window's layout and menus with both pads unplugged, so its parts are seen before
 * any pad connects.
 */
using System.Linq;
using Eto.Forms;
using Xunit;
using swf = System.Windows.Forms;

namespace CaldeMex.Tests
{
    public class MainWindowTests : PadFixture
    {
        [Fact]
        public void MainWindowOpensWithItsParts()
        {
            Unplug(P1);
            Unplug(P2);

            var form = ShowMainForm();

            OnUi(() =>
            {
                Assert.True(form.Visible);
                Assert.Equal(new[] { "Disconnected", "Disconnected" }, StateTexts(form));
                var settings = form.Children.OfType<GroupBox>().Single(box => box.Text == "Settings");
                Assert.Equal(new[] { "Startup Animation", "Light Behavior", "Idle Animation", "Idle Time" }, settings.Children.OfType<Label>().Select(label => label.Text));
                Assert.Equal(4, settings.Children.OfType<DropDown>().Count());
                Assert.NotNull(FindButton(form, "Restart Device"));
                Assert.NotNull(FindButton(form, "Save Settings"));

                // The menus are read from the Windows Forms MenuStrip behind Eto's menu, so the
                // Quit shortcut is checked after its conversion to Windows Forms keys.
                var menus = ((swf.MenuStrip)form.Menu.ControlObject).Items.Cast<swf.ToolStripMenuItem>().ToList();
                Assert.Equal(new[] { "&File", "Map &4 Panel", "Map &5 Panel", "&Help" }, menus.Select(menu => menu.Text));
                // Quit is expected as the last item of the File menu.
                var quit = (swf.ToolStripMenuItem)menus[0].DropDownItems[menus[0].DropDownItems.Count - 1];
                Assert.Equal("Quit", quit.Text);
                Assert.Equal(swf.Keys.Control | swf.Keys.Q, quit.ShortcutKeys);
                Assert.Equal("About...", menus[3].DropDownItems[0].Text);
            });
        }
    }
}
