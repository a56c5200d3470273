// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    /// <summary>
    /// Runs the Windows Forms message loop. Its control is a hidden one made on the thread that
    /// creates the application, so that Invoke and AsyncInvoke reach that thread from any other,
    /// also before Run.
    /// </summary>
    public class ApplicationHandler : WidgetHandler<swf.Control, Application, Application.ICallback>, Application.IHandler
    {
        public ApplicationHandler()
        {
            Control = new swf.Control();
            Control.CreateControl();
        }

        public void Run()
        {
            Callback.OnInitialized(Widget, EventArgs.Empty);
            if (Widget.MainForm?.ControlObject is swf.Form mainForm)
                swf.Application.Run(mainForm);
            else
                swf.Application.Run();
        }

        public void Quit() => swf.Application.Exit();

        public void Invoke(Action action)
        {
            if (Control.InvokeRequired)
                Control.Invoke(action);
            else
                action();
        }

        public void AsyncInvoke(Action action) => Control.BeginInvoke(action);

        public Keys CommonModifier => Keys.Control;

        public Keys AlternateModifier => Keys.Alt;

        public bool QuitIsSupported => true;

        public void RunIteration() => swf.Application.DoEvents();

        public void Attach(object context)
        {
        }

        public void OnMainFormChanged()
        {
        }

        public void Open(string url) => throw new NotSupportedException();

        public void Restart() => throw new NotSupportedException();

        public string BadgeLabel { get; set; }

        public bool IsActive => true;

        public Theme Theme { get; set; }
    }
}
