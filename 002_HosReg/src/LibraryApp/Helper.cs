// Input rules for phone numbers and ID card / citizen ID / passport numbers.
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX.EditControls;

namespace LibraryApp
{
    public static class Helper
    {
        // A Vietnamese phone number has at most 11 digits (landlines with area code).
        public static void SetMaxLengthControlSoDienThoai(EditBox pText)
        {
            pText.MaxLength = 11;
        }

        // Empty, 9 or 12 digits (ID card / citizen ID), or a letter and 7 digits (passport);
        // otherwise tells the user and returns false.
        public static bool ValidateCMND(string pSo, Form pForm, string pTen)
        {
            if (pSo == "" || ((pSo.Length == 9 || pSo.Length == 12) && pSo.All(char.IsDigit))
                || (pSo.Length == 8 && char.IsLetter(pSo[0]) && pSo.Substring(1).All(char.IsDigit))) return true;
            MsgBoxAdv.Warning(pTen + " không hợp lệ!");
            return false;
        }
    }
}
