// Stands in for Janus.Windows.GridEX.EditControls (the Janus suite's edit boxes): EditBox is a TextBox
// with an embedded button (ButtonClick), MultiColumnCombo a ComboBox with Value, CheckedComboBox an
// EditBox whose button drops a list of check boxes (CheckedValues), IntegerUpDown a NumericUpDown with
// an int Value, NumericEditBox a TextBox with a number-or-null Value.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.GridEX.EditControls
{
    public enum EditButtonStyle { NoButton, Ellipsis, DropDown }

    public class EditBox : TextBox
    {
        private readonly Button button = new Button { Dock = DockStyle.Right, Width = 22, Text = "...", Visible = false, TabStop = false, Cursor = Cursors.Default };
        private EditButtonStyle buttonStyle;
        private bool buttonEnabled = true;

        public EditBox()
        {
            Controls.Add(button);
            button.Click += delegate { OnButtonClick(EventArgs.Empty); };
        }

        public event EventHandler ButtonClick;

        /// <summary>
        /// In this stub, Ellipsis and DropDown both show the same "..." button, while Janus draws a
        /// drop-down arrow for DropDown.
        /// </summary>
        public EditButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set
            {
                buttonStyle = value;
                button.Visible = value != EditButtonStyle.NoButton;
            }
        }

        public bool ButtonEnabled
        {
            get { return buttonEnabled; }
            set { buttonEnabled = value; button.Enabled = value; }
        }

        protected virtual void OnButtonClick(EventArgs e)
        {
            if (ButtonClick != null) ButtonClick(this, e);
        }
    }

    public class MultiColumnCombo : ComboBox, ISupportInitialize
    {
        public event EventHandler ValueChanged;

        // Only the DisplayMember column is shown in the list.
        public GridEXLayout DesignTimeLayout { get; set; }

        // The ValueMember of the selected item; set to a value the list lacks, nothing is selected.
        public object Value
        {
            get { return SelectedIndex < 0 ? null : SelectedValue; }
            set
            {
                int i = Items.Count - 1;
                while (i >= 0 && Convert.ToString(FilterItemOnProperty(Items[i], ValueMember)) != Convert.ToString(value)) i--;
                if (value == null) i = -1;
                SelectedIndex = i;
                // A bound combo moves back to its list position on the first -1; the second clears it.
                if (i < 0) SelectedIndex = -1;
            }
        }

        public bool ReadOnly
        {
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        public ComboStyle ComboStyle
        {
            set { DropDownStyle = ComboBoxStyle.DropDownList; }
        }

        protected override void OnSelectedValueChanged(EventArgs e)
        {
            base.OnSelectedValueChanged(e);
            if (ValueChanged != null) ValueChanged(this, e);
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }

    public class CheckedComboBox : EditBox
    {
        private object[] checkedValues;

        public CheckedComboBox()
        {
            ReadOnly = true;
            ButtonStyle = EditButtonStyle.DropDown;
            ButtonOKText = "OK";
            ButtonCancelText = "Cancel";
        }

        public event EventHandler ValueChanged;

        public object DropDownDataSource { get; set; }
        // A data member names a table of a DataSet; with any other source the list is the source itself.
        public string DropDownDataMember { get; set; }
        public string DropDownValueMember { get; set; }
        public string ValuesDataMember { get; set; }
        public string ButtonOKText { get; set; }
        public string ButtonCancelText { get; set; }
        public bool SaveSettings { get; set; }
        public ComboStyle ComboStyle { get; set; }
        public VisualStyle VisualStyle { get; set; }
        // Only the DropDownValueMember column is shown in the list.
        public GridEXLayout DesignTimeLayout { get; set; }

        public TextAlignment TextAlignment
        {
            set { TextAlign = value == TextAlignment.Center ? HorizontalAlignment.Center : value == TextAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left; }
        }

        // The checked values; null when none is checked.
        public object[] CheckedValues
        {
            get { return checkedValues; }
            set
            {
                checkedValues = value == null || value.Length == 0 ? null : value;
                Text = checkedValues == null ? "" : string.Join(", ", checkedValues);
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnButtonClick(EventArgs e)
        {
            base.OnButtonClick(e);
            CheckedListBox list = new CheckedListBox { CheckOnClick = true, Dock = DockStyle.Fill, IntegralHeight = false };
            DataSet ds = DropDownDataSource as DataSet;
            object src = ds != null ? ds.Tables[DropDownDataMember] : DropDownDataSource;
            IList items = src is IListSource ? ((IListSource)src).GetList() : (IList)src;
            if (items != null)
                foreach (object item in items)
                {
                    object v = item is DataRowView ? ((DataRowView)item)[DropDownValueMember] : item;
                    list.Items.Add(v, checkedValues != null && Array.IndexOf(checkedValues, v) >= 0);
                }
            ToolStripDropDown drop = new ToolStripDropDown { Padding = Padding.Empty };
            Button ok = new Button { Text = ButtonOKText, Dock = DockStyle.Right };
            Button cancel = new Button { Text = ButtonCancelText, Dock = DockStyle.Right };
            ok.Click += delegate { CheckedValues = list.CheckedItems.Cast<object>().ToArray(); drop.Close(); };
            cancel.Click += delegate { drop.Close(); };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Panel panel = new Panel { Width = Math.Max(Width, 160), Height = 200 };
            panel.Controls.Add(list);
            panel.Controls.Add(buttons);
            drop.Items.Add(new ToolStripControlHost(panel) { AutoSize = false, Size = panel.Size, Margin = Padding.Empty, Padding = Padding.Empty });
            drop.Show(this, 0, Height);
        }
    }

    public class IntegerUpDown : NumericUpDown
    {
        public IntegerUpDown()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
        }

        public new int Value
        {
            get { return (int)base.Value; }
            set { base.Value = value; }
        }
    }

    public class NumericEditBox : TextBox
    {
        // The number typed, or null when the box is empty.
        public object Value
        {
            // In this stub Value can only be read, unlike the Janus box, where it can also be set.
            // The text is parsed in the current culture and returned as a decimal. Text that is
            // not a number, such as "1-2", which the key filter lets through, gives null.
            get { decimal d; return decimal.TryParse(Text.Trim(), out d) ? (object)d : null; }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar.ToString() != sep && e.KeyChar != '-') e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
