/*
 * Looks up religion catalogue entries in the table named by ClsTableName.tbl_dmtongiao on the
 * shared connection set in the constructor, through lookup helpers inherited from PgFunctions.
 */
using System;
using System.Collections;
using LibraryApp;
using Npgsql;
using System.Data.SqlClient;

namespace DataAccess.Adapters
{
    public class DmTonGiaoAdapter : PgFunctions, IEntity
    {
        public DmTonGiaoAdapter()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }

        private static string SqlLiteral(string pValue)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; null is
            // returned as null.
            return pValue == null ? null : pValue.Replace("'", "''");
        }

        public string FindTenTonGiao(string pMatg)
        {
            object loTen = Find("tentg", ClsTableName.tbl_dmtongiao, "matg = '" + SqlLiteral(pMatg) + "'");
            // When no row matches, Find returns null and the caller gets "" instead.
            return loTen == null ? "" : loTen.ToString();
        }

        /// <summary>
        /// Hàm trả về thông tin tôn giáo
        /// </summary>
        public ArrayList GetTonGiao(string pMatg)
        {           
            return GetOneRow("select matg, tentg from " + ClsTableName.tbl_dmtongiao, "matg", pMatg);
        }

    }
}
