/*
 * Looks up a position name or row by macv, and a referral place row by manoigt, using the shared
 * connection and the inherited lookup helpers.
 */
using System;
using System.Linq;
using LibraryApp;
using System.Collections;

namespace DataAccess.Adapters
{
    public class DmChucVuAdapter : PgFunctions,IEntity
    {
        public DmChucVuAdapter():base(){
		     bsConn = LibraryApp.ClsConnection.conn;
        }
        public string FindTenCV(string pMacv)
        {
            // Returns "" when Find yields null, and quotes in pMacv are doubled.
            return Find("tencv", ClsTableName.tbl_dmchucvu, "macv = '" + pMacv?.Replace("'", "''") + "'")?.ToString() ?? "";
        }
        public ArrayList GetChucVu(string pMacv)
        {
            return GetOneRow(
                "select macv, tencv"
                + " from " + ClsTableName.tbl_dmchucvu
                , "macv", pMacv);
        }

        public Hashtable GetNoiGT(string pMaNoiGT)
        {
            return GetOneRowH("select manoigt, noigt from " + ClsTableName.tbl_dmnoigt, "manoigt", pMaNoiGT);
        }

    }
}
