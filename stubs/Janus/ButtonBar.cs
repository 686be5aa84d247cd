// Stands in for Janus.Windows.ButtonBar (the Janus suite's side bar of big buttons): a Panel holding
// one Button per item of Groups[...].Items[...], top to bottom; a click sets SelectedItem and raises
// ItemClick.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.ButtonBar
{
    public enum SelectionArea { SelectedItemWithIcon }
    public enum VisualStyle { Standard, Office2003, Office2007, Office2010 }

    public class ButtonBarItem
    {
        private bool enabled = true;
        internal Button button;

        public string Key { get; set; }
        public string Text { get; set; }
        public Icon Icon { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; if (button != null) button.Enabled = value; }
        }
    }

    public class ButtonBarItemCollection : Collection<ButtonBarItem>
    {
        public ButtonBarItem this[string key] { get { return this.FirstOrDefault(i => i.Key == key); } }

        public void AddRange(ButtonBarItem[] items)
        {
            foreach (ButtonBarItem i in items) Add(i);
        }
    }

    public class ButtonBarGroup
    {
        public ButtonBarGroup()
        {
            Items = new ButtonBarItemCollection();
        }

        public string Key { get; set; }
        public string Text { get; set; }
        public ButtonBarItemCollection Items { get; private set; }
    }

    public class ButtonBarGroupCollection : Collection<ButtonBarGroup>
    {
        public ButtonBarGroup this[string key] { get { return this.FirstOrDefault(g => g.Key == key); } }

        public void AddRange(ButtonBarGroup[] groups)
        {
            foreach (ButtonBarGroup g in groups) Add(g);
        }
    }

    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(ButtonBarItem pItem)
        {
            Item = pItem;
        }

        public ButtonBarItem Item { get; private set; }
    }

    public delegate void ItemEventHandler(object sender, ItemEventArgs e);

    public class ButtonBar : Panel, ISupportInitialize
    {
        public ButtonBar()
        {
            Groups = new ButtonBarGroupCollection();
            AutoScroll = true;
        }

        public event ItemEventHandler ItemClick;

        public ButtonBarGroupCollection Groups { get; private set; }
        public ButtonBarItem SelectedItem { get; private set; }
        /// <summary>
        /// These four are only stored: this stub lays every group's items out as one flat column of
        /// buttons with no group header, unlike the Janus bar, which shows items under their
        /// groups' headers.
        /// </summary>
        public bool HeaderGroupVisible { get; set; }
        public bool ShadowOnHover { get; set; }
        public SelectionArea SelectionArea { get; set; }
        public VisualStyle VisualStyle { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        // Builds the buttons once the designer has filled Groups. Docked controls stack from the last
        // added, so the buttons are added bottom item first.
        void ISupportInitialize.EndInit()
        {
            // Buttons are made only here, so in this stub an item added to Groups after EndInit
            // gets no button, while the Janus bar shows it.
            Controls.Clear();
            foreach (ButtonBarItem item in Groups.SelectMany(g => g.Items).Reverse())
            {
                ButtonBarItem it = item;
                it.button = new Button { Text = it.Text, Image = it.Icon == null ? null : it.Icon.ToBitmap(), Enabled = it.Enabled, Dock = DockStyle.Top, Height = 64, TextImageRelation = TextImageRelation.ImageAboveText };
                it.button.Click += delegate
                {
                    SelectedItem = it;
                    if (ItemClick != null) ItemClick(this, new ItemEventArgs(it));
                };
                Controls.Add(it.button);
            }
        }
    }
}
