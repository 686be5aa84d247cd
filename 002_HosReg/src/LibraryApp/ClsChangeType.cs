// Lenient conversions of database and box values: numbers, dates and person names.
using System;
using System.Globalization;

namespace LibraryApp
{
    public static class ClsChangeType
    {
        // 0 when the value is not a number.
        public static int change_int(object pValue)
        {
            decimal d;
            return decimal.TryParse(pValue + "", NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        public static DateTime Ngay_Chuyen_Ngay(object pValue)
        {
            return pValue is DateTime ? (DateTime)pValue : DateTime.ParseExact(pValue + "", new[] { "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        // "nGUYỄN  văn a" -> "Nguyễn Văn A"
        public static string toProper(string pText)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(string.Join(" ", pText.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        // Family and middle names: every word but the last.
        public static string GetHoLot(string pHoTen)
        {
            string s = pHoTen.Trim();
            return s.LastIndexOf(' ') < 0 ? "" : s.Substring(0, s.LastIndexOf(' ')).Trim();
        }

        // Given name: the last word.
        public static string GetTen(string pHoTen)
        {
            string s = pHoTen.Trim();
            return s.Substring(s.LastIndexOf(' ') + 1);
        }
    }
}
