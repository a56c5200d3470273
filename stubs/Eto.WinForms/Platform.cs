// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    /// <summary>
    /// The platform that Platforms.WinForms names: one handler for each widget in use.
    /// </summary>
    public class Platform : Eto.Platform
    {
        public override string ID => Platforms.WinForms;

        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Form.IHandler>(() => new FormHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
            Add<GroupBox.IHandler>(() => new GroupBoxHandler());
            Add<Scrollable.IHandler>(() => new ScrollableHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<CheckBox.IHandler>(() => new CheckBoxHandler());
            Add<DropDown.IHandler>(() => new DropDownHandler());
            Add<MenuBar.IHandler>(() => new MenuBarHandler());
            Add<ButtonMenuItem.IHandler>(() => new ButtonMenuItemHandler());
            Add<AboutDialog.IHandler>(() => new AboutDialogHandler());
            Add<Font.IHandler>(() => new FontHandler());
            Add<FontFamily.IHandler>(() => new FontFamilyHandler());
            Add<SystemColors.IHandler>(() => new SystemColorsHandler());
        }
    }

    /// <summary>
    /// Conversions between Eto's values and those of Windows Forms.
    /// </summary>
    static class Conversions
    {
        public static sd.Color ToSD(this Color color) => sd.Color.FromArgb(color.ToArgb());

        public static Color ToEto(this sd.Color color) => Color.FromArgb(color.ToArgb());

        public static sd.Size ToSD(this Size size) => new sd.Size(size.Width, size.Height);

        public static Size ToEto(this sd.Size size) => new Size(size.Width, size.Height);

        public static swf.Padding ToSWF(this Padding padding) => new swf.Padding(padding.Left, padding.Top, padding.Right, padding.Bottom);

        public static Padding ToEto(this swf.Padding padding) => new Padding(padding.Left, padding.Top, padding.Right, padding.Bottom);

        public static swf.Control Native(this Control control) => control?.ControlObject as swf.Control;

        public static swf.Keys ToSWF(this Keys keys)
        {
            Enum.TryParse((keys & Keys.KeyMask).ToString(), out swf.Keys result);
            if (keys.HasFlag(Keys.Control))
                result |= swf.Keys.Control;
            if (keys.HasFlag(Keys.Shift))
                result |= swf.Keys.Shift;
            if (keys.HasFlag(Keys.Alt))
                result |= swf.Keys.Alt;
            return result;
        }
    }
}
