using OTH.Adapter.Common;

namespace DH.XML4750.Adapters
{
    /// <summary>
    /// The commune catalogue current.dmxa4750 with its two-level (province, commune) rows: the
    /// filters DmXaAdapter uses. The pickers over it stand in HosReg's class of the same name.
    /// </summary>
    internal static class DmDiaphuong4750_2Cap
    {
        /// <summary>
        /// The filter on the administrative level that the dmdiaphuong setting picks: "1" keeps the
        /// rows with loai = 1, anything else the other rows; a null loai counts as 0.
        /// </summary>
        public static string SQLDmxa4750ByLoai(string asSQL)
        {
            if (asSQL.IsNotEmpty()) asSQL += ".";
            if (HisSystemObj.FindGiaTriSYSSring("dmdiaphuong") == "1")
                return " COALESCE(" + asSQL + "loai,0) = 1 ";
            return " COALESCE(" + asSQL + "loai,0) <> 1 ";
        }

        /// <summary>
        /// Limits the rows to province pMaTinh when pTrongTinh is true, else keeps all.
        /// </summary>
        public static string SQLWHEREByOnlyTrongTinh(string asSQL, bool pTrongTinh, string pMaTinh)
        {
            if (asSQL.IsNotEmpty()) asSQL += ".";
            return pTrongTinh ? " " + asSQL + "matinh = '" + (pMaTinh ?? "").Replace("'", "''") + "' " : " 1 = 1 ";
        }
    }
}
