// Stands in for Janus.Windows.UI.Tab (the Janus suite's tab control): UITab is a TabControl of
// UITabPages that raises SelectedTabChanged with the newly selected page.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Janus.Windows.UI.Tab
{
    public class UITabPage : TabPage
    {
        public string Key { get; set; }
    }

    public class TabEventArgs : EventArgs
    {
        public TabEventArgs(UITabPage pPage)
        {
            Page = pPage;
        }

        public UITabPage Page { get; private set; }
    }

    public delegate void TabEventHandler(object sender, TabEventArgs e);

    public class UITab : TabControl, ISupportInitialize
    {
        public event TabEventHandler SelectedTabChanged;

        public UITabPage InputFocusTab { get; set; }

        public new UITabPage SelectedTab
        {
            get { return (UITabPage)base.SelectedTab; }
            set { base.SelectedTab = value; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedTabChanged != null) SelectedTabChanged(this, new TabEventArgs(SelectedTab));
        }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
