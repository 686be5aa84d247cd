// Stands in for Janus.Windows.CalendarCombo.CalendarCombo (the Janus suite's date box): a DateTimePicker
// showing dd/MM/yyyy that can also hold no date (IsNullDate, shown blank).
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Janus.Windows.CalendarCombo
{
    public class CalendarCombo : DateTimePicker
    {
        private bool isNullDate;

        public CalendarCombo()
        {
            Format = DateTimePickerFormat.Custom;
            IsNullDate = false;
        }

        public bool IsNullDate
        {
            get { return isNullDate; }
            set { isNullDate = value; CustomFormat = value ? " " : "dd/MM/yyyy"; }
        }

        public bool ReadOnly
        {
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        // Setting a date clears IsNullDate.
        public new DateTime Value
        {
            get { return base.Value; }
            set { base.Value = value; IsNullDate = false; }
        }

        // The date as dd/MM/yyyy; "" when there is none. Setting "" clears the date.
        public override string Text
        {
            get { return isNullDate ? "" : base.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture); }
            set
            {
                if (string.IsNullOrEmpty(value)) IsNullDate = true;
                else Value = DateTime.ParseExact(value.Trim(), "d/M/yyyy", CultureInfo.InvariantCulture);
            }
        }

        // A date picked by the user clears IsNullDate.
        protected override void OnValueChanged(EventArgs e)
        {
            IsNullDate = false;
            base.OnValueChanged(e);
        }
    }
}
