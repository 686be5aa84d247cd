namespace OTH.Adapter.Common
{
    /// <summary>
    /// Settings of current.system; the same as LibraryApp.ClsThamSo.GetThamSo.
    /// </summary>
    public static class HisSystemObj
    {
        public static string FindGiaTriSYSSring(string pTen)
        {
            return LibraryApp.ClsThamSo.GetThamSo(pTen);
        }

        public static bool IsNotEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }
    }
}
