/*
 * Reads rows of the dmchucai table: lists of macc codes by the moi flag, one row by code and madt,
 * and single values such as priority, rates and dates for a macc and maql pair. Values for madt
 * and maql are inserted as quoted literals with doubled quotes, while macc goes to the inherited
 * GetOneRow or GetOneRowH as the key. Each string getter returns "" when no row is found.
 */
using System.Collections;
using LibraryApp;

namespace DataAccess.Adapters
{
    public class DmChuCaiAdapter : PgFunctions
    {
        public DmChuCaiAdapter():base(){
		     bsConn = LibraryApp.ClsConnection.conn;
        }
        public ArrayList GetMaCC(bool pMoi)
        {
            string strSQL = "";
            // pMoi picks which of the two code sets is listed: true gives moi = 1 and false gives
            // moi = 0.
            if (pMoi)
                strSQL = " where moi = 1 ";
            else
                strSQL = " where moi = 0 ";

            return GetMultValues(" SELECT macc FROM " + ClsTableName.tbl_dmchucai + strSQL, "macc");
        }
        public ArrayList GetDMChuCai(string pMaCC, string pMaDt, bool pTheMoi)
        {
            string strSQL = "SELECT macc, madt, uutien FROM " + ClsTableName.tbl_dmchucai;
            if (pTheMoi)
                return GetOneRow(strSQL, "macc", pMaCC, " moi = 1 and madt = '" + pMaDt?.Replace("'", "''") + "'");
            else
                return GetOneRow(strSQL, "macc", pMaCC, " moi = 0 and madt = '" + pMaDt?.Replace("'", "''") + "'");
        }

        public Hashtable GetQuyenLoi(string pMacc, string pMaDt, bool pMacDinh)
        {
            // pMacDinh adds macdinh = 1 to the condition, and both forms keep moi = 1. The text '
            // order by maql desc' is passed as an additional argument.
            return GetOneRowH("select macc, maql, madt from " + ClsTableName.tbl_dmchucai, 
                "macc", pMacc, pMacDinh ? " moi = 1 and macdinh = 1 and madt = '" + pMaDt?.Replace("'", "''") + "'" : " moi = 1 and madt = '" + pMaDt?.Replace("'", "''") + "'" , " order by maql desc");
        }

        public string GetUuTien(string pMacc, string pMaql)
        {
            // COALESCE makes a null uutien read as 0, so a found row gives at least "0" while a
            // missing row gives "".
            Hashtable tbl = GetOneRowH("SELECT COALESCE(uutien, 0) as uutien  FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc, "moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");

            return tbl != null ? tbl["uutien"]?.ToString() ?? "" : "";
        }
        public string GetPTThu(string pMacc, string pMaql)
        {
            Hashtable tbl = GetOneRowH("SELECT COALESCE(ptthu, 0) as ptthu  FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc, "moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");

            return tbl != null ? tbl["ptthu"]?.ToString() ?? "" : "";
        }
        public Hashtable GetVanChuyen(string pMacc, string pMaql)
        {
            return GetOneRowH("select macc, maql, vanchuyen from " + ClsTableName.tbl_dmchucai, "macc", pMacc, " moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");
        }

        public string GetSotltt(string pMacc, string pMaql)
        {
            // sotltt_ktc has no COALESCE, so a null value comes back as "", the same as a missing
            // row.
            Hashtable tbl = GetOneRowH("SELECT sotltt_ktc FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc, "moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");

            return tbl != null ? tbl["sotltt_ktc"]?.ToString() ?? "" : "";
        }
        public string GetPTNganSach(string pMacc, string pMaql)
        {
            Hashtable tbl = GetOneRowH("SELECT COALESCE(ptngansach, 0) as ptngansach  FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc, "moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");

            return tbl != null ? tbl["ptngansach"]?.ToString() ?? "" : "";
        }

        public object GetNgayGiaHan(string pMacc, string pMaql)
        {
            Hashtable tbl  = GetOneRowH("SELECT ngaygiahan  FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc, "moi = 1 and maql = '" + pMaql?.Replace("'", "''") + "'");
            // Returns "" when no row is found and otherwise the raw ngaygiahan value, so callers
            // can receive either a string or the stored value.
            return tbl == null ? "" : tbl["ngaygiahan"]; 
        }
    }
}
