// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using System.Collections.Generic;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    /// <summary>
    /// The Control.IHandler members every handler shares, with the text, colour and font that every
    /// Windows Forms control has.
    /// </summary>
    public abstract class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TControl : swf.Control
        where TWidget : Control
        where TCallback : Control.ICallback
    {
        static readonly swf.ToolTip toolTips = new swf.ToolTip();
        string toolTip;
        Font font;

        public string Text
        {
            get => Control.Text;
            set => Control.Text = value;
        }

        public Color TextColor
        {
            get => Control.ForeColor.ToEto();
            set => Control.ForeColor = value.ToSD();
        }

        public Font Font
        {
            get => font;
            set
            {
                font = value;
                Control.Font = value?.ControlObject as sd.Font;
            }
        }

        public Color BackgroundColor
        {
            get => Control.BackColor.ToEto();
            set => Control.BackColor = value.ToSD();
        }

        public Size Size
        {
            get => Control.Size.ToEto();
            set => Control.Size = value.ToSD();
        }

        public int Width
        {
            get => Control.Width;
            set => Control.Width = value;
        }

        public int Height
        {
            get => Control.Height;
            set => Control.Height = value;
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

        public string ToolTip
        {
            get => toolTip;
            set
            {
                toolTip = value;
                toolTips.SetToolTip(Control, value);
            }
        }

        public bool HasFocus => Control.Focused;

        public void Focus() => Control.Focus();

        public void SuspendLayout() => Control.SuspendLayout();

        public void ResumeLayout() => Control.ResumeLayout();

        public void UpdateLayout() => Control.PerformLayout();

        public void Invalidate(bool invalidateChildren) => Control.Invalidate(invalidateChildren);

        /// <summary>
        /// The rectangle is ignored and the whole control is repainted, whereas Eto's Windows Forms
        /// handler invalidates only the given rectangle.
        /// </summary>
        public void Invalidate(Rectangle rect, bool invalidateChildren) => Control.Invalidate(invalidateChildren);

        public SizeF GetPreferredSize(SizeF availableSize)
        {
            var size = Control.GetPreferredSize(new sd.Size((int)availableSize.Width, (int)availableSize.Height));
            return new SizeF(size.Width, size.Height);
        }

        /// <summary>
        /// Eto's core loads a container's children through these.
        /// </summary>
        public IEnumerable<Control> VisualControls => (Widget as Container)?.Controls ?? Enumerable.Empty<Control>();

        public void OnPreLoad(EventArgs e)
        {
        }

        public void OnLoad(EventArgs e)
        {
        }

        public void OnLoadComplete(EventArgs e)
        {
        }

        public void OnUnLoad(EventArgs e)
        {
        }

        public void SetParent(Container oldParent, Container newParent)
        {
        }

        /// <summary>
        /// Events that nothing here raises are left unattached.
        /// </summary>
        public override void AttachEvent(string id)
        {
        }

        // Not used by src/ or Eto's core here.
        public Point Location { get; set; }
        /// <summary>
        /// Cursor, TabIndex, TabStop, AllowDrop, ContextMenu and the mnemonic flags only store what
        /// is set and leave the native control unchanged, unlike Eto's Windows Forms platform,
        /// which applies them to it.
        /// </summary>
        public Cursor Cursor { get; set; }
        public int TabIndex { get; set; }
        public bool TabStop { get; set; }
        public bool AllowDrop { get; set; }
        public ContextMenu ContextMenu { get; set; }
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public bool IsMouseCaptured => false;
        /// <summary>
        /// These throw NotSupportedException, whereas Eto's Windows Forms platform converts points,
        /// captures the mouse, starts drag and drop and handles gestures.
        /// </summary>
        public void MapPlatformCommand(string systemCommand, Command command) => throw new NotSupportedException();
        public PointF PointFromScreen(PointF point) => throw new NotSupportedException();
        public PointF PointToScreen(PointF point) => throw new NotSupportedException();
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw new NotSupportedException();
        public Window GetNativeParentWindow() => throw new NotSupportedException();
        public bool CaptureMouse() => throw new NotSupportedException();
        public void ReleaseMouseCapture() => throw new NotSupportedException();
        public void AddGesture(Gesture gesture) => throw new NotSupportedException();
        public void RemoveGesture(Gesture gesture) => throw new NotSupportedException();
        public void ClearGestures() => throw new NotSupportedException();
    }

    /// <summary>
    /// A control that holds others.
    /// </summary>
    public abstract class ContainerHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>, Container.IHandler
        where TControl : swf.Control
        where TWidget : Container
        where TCallback : Container.ICallback
    {
        public Padding Padding
        {
            get => Control.Padding.ToEto();
            set => Control.Padding = value.ToSWF();
        }

        public Size ClientSize
        {
            get => Control.ClientSize.ToEto();
            set => Control.ClientSize = value.ToSD();
        }

        public bool RecurseToChildren => true;
    }

    /// <summary>
    /// A control with one content control, which fills it.
    /// </summary>
    public abstract class PanelHandler<TControl, TWidget, TCallback> : ContainerHandler<TControl, TWidget, TCallback>, Panel.IHandler
        where TControl : swf.Control
        where TWidget : Panel
        where TCallback : Panel.ICallback
    {
        Control content;

        protected virtual swf.DockStyle ContentDock => swf.DockStyle.Fill;

        public Control Content
        {
            get => content;
            set
            {
                if (content.Native() != null)
                    Control.Controls.Remove(content.Native());
                content = value;
                var child = value.Native();
                if (child != null)
                {
                    child.Dock = ContentDock;
                    Control.Controls.Add(child);
                    // Docked last, so it fills what a menu strip leaves.
                    child.BringToFront();
                }
            }
        }

        public Size MinimumSize
        {
            get => Control.MinimumSize.ToEto();
            set => Control.MinimumSize = value.ToSD();
        }
    }

    public class FormHandler : PanelHandler<swf.Form, Form, Window.ICallback>, Form.IHandler
    {
        MenuBar menu;

        protected override swf.Form CreateControl() => new swf.Form { StartPosition = swf.FormStartPosition.CenterScreen };

        public string Title
        {
            get => Control.Text;
            set => Control.Text = value;
        }

        public bool Resizable
        {
            get => Control.FormBorderStyle == swf.FormBorderStyle.Sizable;
            set => Control.FormBorderStyle = value ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedSingle;
        }

        public MenuBar Menu
        {
            get => menu;
            set
            {
                menu = value;
                var strip = (swf.MenuStrip)value.ControlObject;
                Control.MainMenuStrip = strip;
                Control.Controls.Add(strip);
                // Docked first, so it takes the top edge.
                strip.SendToBack();
            }
        }

        public void Show() => Control.Show();

        public void Close() => Control.Close();

        public override void AttachEvent(string id)
        {
            // Only Closing and Closed are hooked, so other window events such as SizeChanged or
            // LocationChanged are never raised by this stub, unlike Eto's Windows Forms form.
            switch (id)
            {
                case Window.ClosingEvent:
                    Control.FormClosing += (sender, e) =>
                    {
                        var args = new CancelEventArgs(e.Cancel);
                        Callback.OnClosing(Widget, args);
                        e.Cancel = args.Cancel;
                    };
                    break;
                case Window.ClosedEvent:
                    Control.FormClosed += (sender, e) => Callback.OnClosed(Widget, EventArgs.Empty);
                    break;
            }
        }

        // Not used by src/ or Eto's core here.
        public ToolBar ToolBar { get; set; }
        /// <summary>
        /// Bounds, Opacity, Icon, Topmost, WindowState and the other settable members below only
        /// store values and do not reach the native form, unlike Eto's platform, where, for
        /// example, setting WindowState to Maximized maximizes the window.
        /// </summary>
        public Rectangle Bounds { get; set; }
        public double Opacity { get; set; }
        /// <summary>
        /// Screen is always null here and LogicalPixelSize is a fixed 1 whatever the display
        /// scaling, whereas Eto's platform reports the window's screen and its scale.
        /// </summary>
        public Screen Screen => null;
        public Icon Icon { get; set; }
        public bool Maximizable { get; set; }
        public bool Minimizable { get; set; }
        public bool Closeable { get; set; }
        public bool ShowInTaskbar { get; set; }
        public bool Topmost { get; set; }
        public WindowState WindowState { get; set; }
        /// <summary>
        /// RestoreBounds only echoes the stored Bounds rather than giving the form's normal-state
        /// bounds.
        /// </summary>
        public Rectangle RestoreBounds => Bounds;
        public WindowStyle WindowStyle { get; set; }
        public float LogicalPixelSize => 1;
        public bool MovableByWindowBackground { get; set; }
        public bool AutoSize { get; set; }
        public bool ShowActivated { get; set; }
        public bool CanFocus { get; set; }
        /// <summary>
        /// These throw NotSupportedException, where Eto's platform brings, sends and assigns an
        /// owner to the window.
        /// </summary>
        public void BringToFront() => throw new NotSupportedException();
        public void SendToBack() => throw new NotSupportedException();
        public void SetOwner(Window owner) => throw new NotSupportedException();
    }

    /// <summary>
    /// A group box as large as its content wants, with its caption and border.
    /// </summary>
    class Box : swf.GroupBox
    {
        public override sd.Size GetPreferredSize(sd.Size proposedSize)
        {
            var content = Controls.Count > 0 ? Controls[0].GetPreferredSize(sd.Size.Empty) : sd.Size.Empty;
            return content + (Size - DisplayRectangle.Size);
        }
    }

    public class GroupBoxHandler : PanelHandler<swf.GroupBox, GroupBox, GroupBox.ICallback>, GroupBox.IHandler
    {
        protected override swf.GroupBox CreateControl() => new Box { AutoSize = true };
    }

    /// <summary>
    /// A panel that scrolls its content, which keeps its own height.
    /// </summary>
    public class ScrollableHandler : PanelHandler<swf.Panel, Scrollable, Scrollable.ICallback>, Scrollable.IHandler
    {
        BorderType border = BorderType.Bezel;

        protected override swf.Panel CreateControl() => new swf.Panel { AutoScroll = true, BorderStyle = swf.BorderStyle.Fixed3D };

        protected override swf.DockStyle ContentDock => swf.DockStyle.Top;

        public BorderType Border
        {
            get => border;
            set
            {
                border = value;
                Control.BorderStyle = value == BorderType.None ? swf.BorderStyle.None : value == BorderType.Line ? swf.BorderStyle.FixedSingle : swf.BorderStyle.Fixed3D;
            }
        }

        // Not used by src/ or Eto's core here.
        public Point ScrollPosition { get; set; }
        /// <summary>
        /// ScrollSize, zoom and the expand flags only store values, and VisibleRect always starts
        /// at the origin whatever the scroll offset, unlike Eto's Scrollable handler, which scrolls
        /// and sizes the native panel.
        /// </summary>
        public Size ScrollSize { get; set; }
        public Rectangle VisibleRect => new Rectangle(Size);
        public bool ExpandContentWidth { get; set; }
        public bool ExpandContentHeight { get; set; }
        public float MinimumZoom { get; set; }
        public float MaximumZoom { get; set; }
        public float Zoom { get; set; }
        /// <summary>
        /// Does nothing here, whereas Eto's platform updates the scroll sizes.
        /// </summary>
        public void UpdateScrollSizes()
        {
        }
    }

    /// <summary>
    /// A table as large as its cells want, each row as high and each column as wide as its largest
    /// visible cell, with margins and padding.
    /// </summary>
    class Table : swf.TableLayoutPanel
    {
        public override sd.Size GetPreferredSize(sd.Size proposedSize)
        {
            var widths = new int[ColumnCount];
            var heights = new int[RowCount];
            foreach (swf.Control control in Controls)
            {
                if (Visible && !control.Visible)
                    continue;
                var position = GetPositionFromControl(control);
                var size = control.GetPreferredSize(sd.Size.Empty) + control.Margin.Size;
                widths[position.Column] = Math.Max(widths[position.Column], size.Width);
                heights[position.Row] = Math.Max(heights[position.Row], size.Height);
            }
            return new sd.Size(widths.Sum(), heights.Sum()) + Padding.Size;
        }
    }

    /// <summary>
    /// A grid whose scaled rows and columns share the room left over, the others taking their
    /// content's size; with none scaled, the last one is. Spacing is kept as each cell's right and
    /// bottom margin.
    /// </summary>
    public class TableLayoutHandler : ContainerHandler<swf.TableLayoutPanel, TableLayout, TableLayout.ICallback>, TableLayout.IHandler
    {
        bool[] columnScale = new bool[0];
        bool[] rowScale = new bool[0];
        Size spacing;

        protected override swf.TableLayoutPanel CreateControl() => new Table { AutoSize = true };

        public void CreateControl(int columns, int rows)
        {
            columnScale = new bool[columns];
            rowScale = new bool[rows];
            Control.ColumnCount = columns;
            Control.RowCount = rows;
            UpdateStyles();
        }

        public bool GetColumnScale(int column) => columnScale[column];

        public void SetColumnScale(int column, bool scale)
        {
            columnScale[column] = scale;
            UpdateStyles();
        }

        public bool GetRowScale(int row) => rowScale[row];

        public void SetRowScale(int row, bool scale)
        {
            rowScale[row] = scale;
            UpdateStyles();
        }

        static bool Scaled(bool[] scales, int index) => scales[index] || (index == scales.Length - 1 && !scales.Contains(true));

        void UpdateStyles()
        {
            Control.ColumnStyles.Clear();
            for (int i = 0; i < columnScale.Length; i++)
                Control.ColumnStyles.Add(Scaled(columnScale, i) ? new swf.ColumnStyle(swf.SizeType.Percent, 100) : new swf.ColumnStyle(swf.SizeType.AutoSize));
            Control.RowStyles.Clear();
            for (int i = 0; i < rowScale.Length; i++)
                Control.RowStyles.Add(Scaled(rowScale, i) ? new swf.RowStyle(swf.SizeType.Percent, 100) : new swf.RowStyle(swf.SizeType.AutoSize));
        }

        swf.Padding MarginAt(int column, int row) => new swf.Padding(0, 0, column < columnScale.Length - 1 ? spacing.Width : 0, row < rowScale.Length - 1 ? spacing.Height : 0);

        /// <summary>
        /// Puts the child in that cell in place of what was there; a null child leaves it empty.
        /// </summary>
        public void Add(Control child, int x, int y)
        {
            var old = Control.GetControlFromPosition(x, y);
            if (old != null)
                Control.Controls.Remove(old);
            var control = child.Native();
            if (control == null)
                return;
            control.Dock = swf.DockStyle.Fill;
            control.Margin = MarginAt(x, y);
            Control.Controls.Add(control, x, y);
        }

        public void Move(Control child, int x, int y)
        {
            var control = child.Native();
            control.Margin = MarginAt(x, y);
            Control.SetCellPosition(control, new swf.TableLayoutPanelCellPosition(x, y));
        }

        public void Remove(Control child) => Control.Controls.Remove(child.Native());

        public Size Spacing
        {
            get => spacing;
            set
            {
                spacing = value;
                foreach (swf.Control control in Control.Controls)
                {
                    var position = Control.GetPositionFromControl(control);
                    control.Margin = MarginAt(position.Column, position.Row);
                }
            }
        }

        public void Update() => Control.PerformLayout();
    }
}
