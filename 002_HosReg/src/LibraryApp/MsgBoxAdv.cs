// Message boxes of the program: information, warning, error and yes/no questions.
using System.Windows.Forms;

namespace LibraryApp
{
    public static class MsgBoxAdv
    {
        public static void Information(string pText)
        {
            MessageBox.Show(pText, "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Warning(string pText)
        {
            MessageBox.Show(pText, "Cảnh báo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void Error(string pText)
        {
            MessageBox.Show(pText, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool Confirm(string pText)
        {
            return Confirm(pText, true);
        }

        // pYes: "Yes" is the default button; otherwise "No" is.
        public static bool Confirm(string pText, bool pYes)
        {
            return MessageBox.Show(pText, "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                pYes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }
    }
}
