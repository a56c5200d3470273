// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    /// <summary>
    /// The window's menu strip. The quit item goes at the end of the File menu and the about item
    /// into a Help menu, each made when the bar has none.
    /// </summary>
    public class MenuBarHandler : WidgetHandler<swf.MenuStrip, MenuBar>, MenuBar.IHandler
    {
        protected override swf.MenuStrip CreateControl() => new swf.MenuStrip();

        public void AddMenu(int index, MenuItem item) => Control.Items.Insert(index, (swf.ToolStripItem)item.ControlObject);

        public void RemoveMenu(MenuItem item) => Control.Items.Remove((swf.ToolStripItem)item.ControlObject);

        public void Clear() => Control.Items.Clear();

        swf.ToolStripMenuItem TopMenu(string text)
        {
            var menu = Control.Items.OfType<swf.ToolStripMenuItem>().FirstOrDefault(item => item.Text.Replace("&", "") == text.Replace("&", ""));
            if (menu == null)
            {
                menu = new swf.ToolStripMenuItem(text);
                Control.Items.Add(menu);
            }
            return menu;
        }

        public void SetQuitItem(MenuItem item) => TopMenu("&File").DropDownItems.Add((swf.ToolStripItem)item.ControlObject);

        public void SetAboutItem(MenuItem item) => TopMenu("&Help").DropDownItems.Add((swf.ToolStripItem)item.ControlObject);

        public void CreateSystemMenu()
        {
        }

        public void CreateLegacySystemMenu()
        {
        }

        public IEnumerable<Command> GetSystemCommands() => Enumerable.Empty<Command>();

        // Not used by src/ or Eto's core here.
        public ButtonMenuItem ApplicationMenu => null;
        public ButtonMenuItem HelpMenu => null;
    }

    public class ButtonMenuItemHandler : WidgetHandler<swf.ToolStripMenuItem, ButtonMenuItem, MenuItem.ICallback>, ButtonMenuItem.IHandler
    {
        Keys shortcut;

        protected override swf.ToolStripMenuItem CreateControl() => new swf.ToolStripMenuItem();

        protected override void Initialize()
        {
            base.Initialize();
            Control.Click += (sender, e) => Callback.OnClick(Widget, EventArgs.Empty);
        }

        public void AddMenu(int index, MenuItem item) => Control.DropDownItems.Insert(index, (swf.ToolStripItem)item.ControlObject);

        public void RemoveMenu(MenuItem item) => Control.DropDownItems.Remove((swf.ToolStripItem)item.ControlObject);

        public void Clear() => Control.DropDownItems.Clear();

        public void CreateFromCommand(Command command)
        {
        }

        public Keys Shortcut
        {
            get => shortcut;
            set
            {
                shortcut = value;
                Control.ShortcutKeys = value.ToSWF();
            }
        }

        public string Text
        {
            get => Control.Text;
            set => Control.Text = value;
        }

        public string ToolTip
        {
            get => Control.ToolTipText;
            set => Control.ToolTipText = value;
        }

        public bool Enabled
        {
            get => Control.Enabled;
            set => Control.Enabled = value;
        }

        public bool Visible
        {
            get => Control.Visible;
            set => Control.Visible = value;
        }

        // Not used by src/ or Eto's core here.
        public Image Image { get; set; }
    }
}
