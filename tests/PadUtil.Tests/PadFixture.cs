using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Eto;
using Eto.Forms;
using Xunit;

// The tests share one Eto application, the pads and the working folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldeMex.Tests
{
    /// <summary>
    /// Each test runs in a fresh working folder, where the program keeps settings.xml and the pad
    /// stand-in (on LD_LIBRARY_PATH) keeps both pads' files. The Eto application runs on a UI
    /// thread of its own for the whole run.
    /// </summary>
    public abstract class PadFixture : IDisposable
    {
        public const string P1 = "ea4b";
        public const string P2 = "ea4a";
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        readonly string folder = Path.Combine(Path.GetTempPath(), "padutil-" + Guid.NewGuid().ToString("N"));
        MainForm form;

        static PadFixture()
        {
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                var app = new Application(Platforms.WinForms);
                ready.Set();
                app.Run();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
        }

        protected PadFixture()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public virtual void Dispose()
        {
            if (form != null)
                OnUi(() => form.Close());
            Directory.Delete(folder, true);
        }

        protected static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            Application.Instance.Invoke(() => result = func());
            return result;
        }

        protected static void OnUi(Action action) => Application.Instance.Invoke(action);

        /// <summary>
        /// Waits, checking on the UI thread, until the condition holds.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!OnUi(condition))
            {
                Assert.True(clock.Elapsed < Timeout, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        protected MainForm ShowMainForm()
        {
            form = OnUi(() => new MainForm());
            OnUi(() => form.Show());
            return form;
        }

        protected static PlayerDataPair Player(MainForm form, int number) =>
            (PlayerDataPair)typeof(MainForm).GetField("p" + number, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        protected static string[] StateTexts(MainForm form) =>
            form.Children.OfType<GroupBox>().Where(box => box.Text.StartsWith("Player")).Select(box => box.Children.OfType<Label>().First().Text).ToArray();

        protected static string[] SelectedKeys(MainForm form) => form.Children.OfType<DropDown>().Select(dropDown => dropDown.SelectedKey).ToArray();

        protected static Button FindButton(MainForm form, string text) => form.Children.OfType<Button>().First(button => button.Text == text);

        protected static MenuItem FindMenuItem(MainForm form, string menu, string item) =>
            form.Menu.Items.OfType<ButtonMenuItem>().First(m => m.Text == menu).Items.First(i => i.Text == item);

        protected static void WritePadFile(string pad, string kind, string text) => File.WriteAllText(pad + "." + kind, text);

        protected static void Unplug(string pad) => WritePadFile(pad, "unplugged", "");

        protected static void PlugIn(string pad) => File.Delete(pad + ".unplugged");

        /// <summary>
        /// Writes the pad's EEPROM with these values at addresses 2 to 5, 0 elsewhere.
        /// </summary>
        protected static void WriteEeprom(string pad, params byte[] settings)
        {
            var eeprom = new byte[256];
            settings.CopyTo(eeprom, 2);
            File.WriteAllBytes(pad + ".eeprom", eeprom);
        }

        protected static byte[] ReadSettings(string pad) => File.ReadAllBytes(pad + ".eeprom").Skip(2).Take(4).ToArray();

        protected static void MapPlayer1()
        {
            new ProgramSettings { isPlayer1Mapped = true, player1PadMapping = PlayerDataPair.defaultPadMappingFourPanel }.SaveSettings();
        }
    }
}
