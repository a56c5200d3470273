// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    /// <summary>
    /// A modal window with the program's name, version, description and copyright, which Eto's core
    /// takes from the assembly.
    /// </summary>
    public class AboutDialogHandler : WidgetHandler<swf.Form, AboutDialog>, AboutDialog.IHandler
    {
        public string Title { get; set; }
        public string ProgramName { get; set; }
        public string Version { get; set; }
        public string ProgramDescription { get; set; }
        public string Copyright { get; set; }

        public DialogResult ShowDialog(Window parent)
        {
            var text = new swf.Label
            {
                Text = string.Join(Environment.NewLine + Environment.NewLine, ProgramName, "Version " + Version, ProgramDescription, Copyright),
                Dock = swf.DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            var ok = new swf.Button { Text = "OK", Dock = swf.DockStyle.Bottom, DialogResult = swf.DialogResult.OK };
            using (Control = new swf.Form { Text = Title, ClientSize = new System.Drawing.Size(300, 200), AcceptButton = ok, StartPosition = swf.FormStartPosition.CenterParent })
            {
                Control.Controls.Add(text);
                Control.Controls.Add(ok);
                Control.ShowDialog(parent?.ControlObject as swf.IWin32Window);
            }
            return DialogResult.Ok;
        }

        // Not used by src/ or Eto's core here.
        public string[] Designers { get; set; }
        public string[] Developers { get; set; }
        public string[] Documenters { get; set; }
        public string License { get; set; }
        public Image Logo { get; set; }
        public Uri Website { get; set; }
        public string WebsiteLabel { get; set; }
    }
}
