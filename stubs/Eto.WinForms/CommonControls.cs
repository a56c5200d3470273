// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class LabelHandler : ControlHandler<swf.Label, Label, Label.ICallback>, Label.IHandler
    {
        TextAlignment textAlignment;

        protected override swf.Label CreateControl() => new swf.Label { AutoSize = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };

        public TextAlignment TextAlignment
        {
            get => textAlignment;
            set
            {
                textAlignment = value;
                Control.TextAlign = value == TextAlignment.Center ? System.Drawing.ContentAlignment.MiddleCenter
                    : value == TextAlignment.Right ? System.Drawing.ContentAlignment.MiddleRight
                    : System.Drawing.ContentAlignment.MiddleLeft;
            }
        }

        // Not used by src/ or Eto's core here.
        public VerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// Wrap and Trimming only store their values and do not change the native label, whereas
        /// Eto's Windows Forms label wraps text at word boundaries by default.
        /// </summary>
        public WrapMode Wrap { get; set; }
        public TextTrimming Trimming { get; set; }
    }

    public class ButtonHandler : ControlHandler<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        protected override swf.Button CreateControl() => new swf.Button { AutoSize = true };

        protected override void Initialize()
        {
            base.Initialize();
            Control.Click += (sender, e) => Callback.OnClick(Widget, EventArgs.Empty);
        }

        public Size MinimumSize
        {
            get => Control.MinimumSize.ToEto();
            set => Control.MinimumSize = value.ToSD();
        }

        // Not used by src/ or Eto's core here.
        public Image Image { get; set; }
        public ButtonImagePosition ImagePosition { get; set; }
        public bool ImageNextToText { get; set; }
    }

    public class CheckBoxHandler : ControlHandler<swf.CheckBox, CheckBox, CheckBox.ICallback>, CheckBox.IHandler
    {
        protected override swf.CheckBox CreateControl() => new swf.CheckBox { AutoSize = true };

        public bool? Checked
        {
            get => Control.CheckState == swf.CheckState.Indeterminate ? (bool?)null : Control.Checked;
            set => Control.CheckState = value == null ? swf.CheckState.Indeterminate : value.Value ? swf.CheckState.Checked : swf.CheckState.Unchecked;
        }

        public bool ThreeState
        {
            get => Control.ThreeState;
            set => Control.ThreeState = value;
        }
    }

    /// <summary>
    /// A drop-down list showing each item of the data store by its text binding, kept in step with
    /// the store as items are added or removed.
    /// </summary>
    public class DropDownHandler : ControlHandler<swf.ComboBox, DropDown, DropDown.ICallback>, DropDown.IHandler
    {
        IEnumerable<object> dataStore;

        protected override swf.ComboBox CreateControl() => new swf.ComboBox { DropDownStyle = swf.ComboBoxStyle.DropDownList };

        public IEnumerable<object> DataStore
        {
            get => dataStore;
            set
            {
                if (dataStore is INotifyCollectionChanged oldStore)
                    oldStore.CollectionChanged -= DataStoreChanged;
                dataStore = value;
                if (dataStore is INotifyCollectionChanged newStore)
                    newStore.CollectionChanged += DataStoreChanged;
                DataStoreChanged(null, null);
            }
        }

        void DataStoreChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Control.Items.Clear();
            if (dataStore != null)
                Control.Items.AddRange(dataStore.Select(item => (object)(ItemTextBinding?.GetValue(item) ?? item?.ToString())).ToArray());
        }

        /// <summary>
        /// Changing the selection raises no SelectedIndexChanged event, because AttachEvent ignores
        /// every id in this stub, while Eto's Windows Forms platform raises it.
        /// </summary>
        public int SelectedIndex
        {
            get => Control.SelectedIndex;
            set => Control.SelectedIndex = value;
        }

        public IIndirectBinding<string> ItemTextBinding { get; set; }

        public IIndirectBinding<string> ItemKeyBinding { get; set; }

        // Not used by src/ or Eto's core here.
        public bool ShowBorder { get; set; }
    }
}
