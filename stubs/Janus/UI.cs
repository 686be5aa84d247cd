// Stands in for the Janus suite's plain controls and style enums: Janus.Windows.EditControls
// (UIButton: a Button that also takes an Icon; UIGroupBox: a GroupBox), Janus.Windows.UI.VisualStyle,
// Janus.Windows.UI.Dock.PanelVisualStyle and Janus.Windows.Common.VisualStyle. The visual styles are
// only kept; the controls draw as standard WinForms controls.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.Common
{
    public enum VisualStyle { Standard, Office2003, Office2007, Office2010 }
}

namespace Janus.Windows.UI
{
    public enum VisualStyle { Standard, Office2003, Office2007, Office2010 }
}

namespace Janus.Windows.UI.Dock
{
    public enum PanelVisualStyle { Standard, Office2003, Office2007, Office2010 }
}

namespace Janus.Windows.EditControls
{
    public class UIButton : Button
    {
        private Icon icon;

        public UIButton()
        {
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public Icon Icon
        {
            get { return icon; }
            set { icon = value; Image = value == null ? null : value.ToBitmap(); }
        }

        public Janus.Windows.UI.VisualStyle VisualStyle { get; set; }
    }

    public class UIGroupBox : GroupBox, ISupportInitialize
    {
        public Janus.Windows.UI.Dock.PanelVisualStyle VisualStyle { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
