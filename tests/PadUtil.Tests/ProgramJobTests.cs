/*
 * Tests pad mapping, program settings, Quit and About. Jobs that end the process start PadUtil.exe
 * under mono in the test's working folder, find its window with xdotool by the title text "stac
 * util", and drive it with clicks and keys. The other jobs use the in-process MainForm. Dispose
 * kills every process whose command line names the executable, which also catches a copy started
 * by a restart, before the base class deletes the folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Xunit;
using swf = System.Windows.Forms;

namespace CaldeMex.Tests
{
    /// <summary>
    /// Pad mapping, program settings, Quit and About. Jobs that end in a restart or an exit run the
    /// program itself in a child process, driven with xdotool on the same display.
    /// </summary>
    public class ProgramJobTests : PadFixture
    {
        // The test host runs shadow copies; the program stands in the tests' own folder.
        static readonly string Executable = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PadUtil.exe");
        /// <summary>
        /// The process that StartProgram launched; a restart replaces it with a process that this
        /// field does not track.
        /// </summary>
        Process program;

        public override void Dispose()
        {
            // A program that restarted itself is a new process, found by its executable.
            foreach (var pid in Run("pgrep", "-f " + Executable).Split('\n').Where(line => line.Length > 0))
            {
                // Run trims pgrep's output, and splitting an empty string gives one empty entry,
                // so the filter above is what lets zero matches kill nothing.
                var process = Process.GetProcessById(int.Parse(pid));
                process.Kill();
                // Waiting for the exit ensures the program is gone before the folder it works in
                // is deleted.
                process.WaitForExit();
            }
            base.Dispose();
        }

        static string Run(string command, string arguments)
        {
            // Output is read to the end before WaitForExit, so a child that fills its output pipe
            // cannot block.
            var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// timeout caps xdotool's --sync wait at 20 seconds. If no window appears, the output is
        /// empty and the first line is "", which callers assert against.
        /// </summary>
        static string FindWindow() => Run("timeout", "20 xdotool search --sync --onlyvisible --name \"stac util\"").Split('\n')[0];

        /// <summary>
        /// Starts the program in the working folder, as a user would, and returns its window.
        /// </summary>
        string StartProgram()
        {
            // Running in the test folder makes the program use the same settings.xml and pad files
            // as the test.
            program = Process.Start(new ProcessStartInfo("mono", "\"" + Executable + "\"") { UseShellExecute = false, WorkingDirectory = Directory.GetCurrentDirectory() });
            var window = FindWindow();
            Assert.NotEqual("", window);
            return window;
        }

        [Fact]
        public void PickingAPadTypeStoresItsMappingAndRestarts()
        {
            var window = StartProgram();

            // Player 1's "4 Panel" button shows once its pad connects, and fills most of the box
            // below the two state lines: the click is repeated until the program goes.
            for (int i = 0; i < 40 && !program.WaitForExit(500); i++)
                Run("xdotool", "mousemove --window " + window + " 50 160 click 1");

            // The loop stops after 40 tries of half a second, about 20 seconds. Exit code 1 is
            // expected here, as it is for Quit.
            Assert.True(program.HasExited);
            Assert.Equal(1, program.ExitCode);
            var settings = ProgramSettings.LoadSettings();
            Assert.True(settings.isPlayer1Mapped);
            Assert.Equal(PlayerDataPair.defaultPadMappingFourPanel, settings.player1PadMapping);
            Assert.False(settings.isPlayer2Mapped);
            // A window and a matching process found after the exit show that the program started
            // again.
            Assert.NotEqual("", FindWindow());
            Assert.NotEqual("", Run("pgrep", "-f " + Executable));
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            var window = StartProgram();

            // The window is focused first so that ctrl+q, the Quit shortcut, reaches it.
            Run("xdotool", "windowfocus --sync " + window + " key ctrl+q");

            Assert.True(program.WaitForExit(20000));
            Assert.Equal(1, program.ExitCode);
        }

        [Fact]
        public void SettingsAreLoadedAtStartAndWrittenBack()
        {
            new ProgramSettings { isPlayer1Mapped = true, player1PadMapping = PlayerDataPair.defaultPadMappingFourPanel }.SaveSettings();
            // Removing the element leaves one field missing from the file; loading must fill in
            // its default and write it back, as the next assert checks.
            File.WriteAllText("settings.xml", File.ReadAllText("settings.xml").Replace("<showButtonNumbers>false</showButtonNumbers>", ""));
            int grey = Colors.DarkGray.ToArgb();

            var form = ShowMainForm();

            Assert.Contains("<showButtonNumbers>false</showButtonNumbers>", File.ReadAllText("settings.xml"));
            var player1 = OnUi(() => form.Children.OfType<GroupBox>().First(box => box.Text == "Player 1 State"));
            // Sixteen grey cells are four mapped panels with four sensor cells each.
            WaitFor(() => player1.Children.OfType<Label>().Count(label => label.BackgroundColor.ToArgb() == grey) == 16, "player 1's four panels");
        }

        [Fact]
        public void ResetProgramSettingsWritesTheDefaults()
        {
            MapPlayer1();
            var form = ShowMainForm();

            OnUi(() => FindMenuItem(form, "&File", "Reset Program Settings").PerformClick());

            // The reset is checked in the file, so the job must save it, not only change the
            // form's copy.
            Assert.False(ProgramSettings.LoadSettings().isPlayer1Mapped);
        }

        [Fact]
        public void MapMenuShowsThePadMapperOnlyForAConnectedPad()
        {
            Unplug(P2);
            var form = ShowMainForm();
            WaitFor(() => Player(form, 1).config.Connected, "player 1 to connect");
            // Player 2 is unplugged, so this click must not open a visible mapper.
            OnUi(() => FindMenuItem(form, "Map &4 Panel", "Player 2").PerformClick());
            Assert.DoesNotContain(OnUi(() => Application.Instance.Windows.ToList()), window => window.Title == "Pad Mapper" && window.Visible);

            OnUi(() => FindMenuItem(form, "Map &4 Panel", "Player 1").PerformClick());

            var mapper = OnUi(() => Application.Instance.Windows.Single(window => window.Title == "Pad Mapper" && window.Visible));
            // Only visible labels are read, as the mapper shows one prompt at a time.
            string[] Prompts() => mapper.Children.OfType<Label>().Where(label => label.Visible).Select(label => label.Text).ToArray();
            Assert.Equal(new[] { "Press: Up" }, OnUi(Prompts));
            // 01 00 00 00 presses panel 1's up sensor, which answers Up and moves the mapper on to
            // Down.
            WritePadFile(P1, "input", "01 00 00 00");
            WaitFor(() => Prompts().SequenceEqual(new[] { "Press: Down" }), "the next prompt");
            OnUi(() => mapper.Close());
        }

        [Fact]
        public void AboutShowsTheAboutWindow()
        {
            var form = ShowMainForm();

            // AsyncInvoke is used because the about window is modal, and a blocking Invoke would
            // not return until the window closed.
            Application.Instance.AsyncInvoke(() => form.Menu.AboutItem.PerformClick());

            // The window is found among Windows Forms' open forms by the start of its title and
            // its Modal flag.
            WaitFor(() => swf.Application.OpenForms.Cast<swf.Form>().Any(window => window.Text.StartsWith("About") && window.Modal), "the about window");
            OnUi(() => swf.Application.OpenForms.Cast<swf.Form>().First(window => window.Text.StartsWith("About")).Close());
        }
    }
}
