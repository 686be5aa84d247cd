// Message boxes of the program: information, warning, error and yes/no questions.
using System.Windows.Forms;

namespace LibraryApp
{
    public static class MsgBoxAdv
    {
        // Shows the box and gives the button pressed; a test puts its own answer here.
        public static System.Func<string, string, MessageBoxButtons, MessageBoxIcon, MessageBoxDefaultButton, DialogResult> Show = MessageBox.Show;

        public static void Information(string pText)
        {
            Show(pText, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

        public static void Warning(string pText)
        {
            Show(pText, "Cảnh báo", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        public static void Error(string pText)
        {
            Show(pText, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }

        public static bool Confirm(string pText)
        {
            return Confirm(pText, true);
        }

        // pYes: "Yes" is the default button; otherwise "No" is.
        public static bool Confirm(string pText, bool pYes)
        {
            return Show(pText, "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                pYes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }
    }
}
