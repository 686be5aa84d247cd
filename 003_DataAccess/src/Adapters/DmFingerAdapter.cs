/*
 * Checks, deletes and lists stored fingerprint rows keyed by patient code and finger index,
 * binding both as parameters on the shared connection. The command, adapter and table live in
 * instance fields that each call replaces.
 */
using System;
using System.Data;
using System.Linq;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class DmFingerAdapter : PgFunctions
    {
        private NpgsqlDataAdapter da;
        private NpgsqlCommand cmd;
        DataTable dt;

        public DmFingerAdapter()
            : base()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }

        public bool KtExistVanTay(string pMabn, Decimal pIndex)
        {
            bool result = false;
            try
            {
                string strSQL = "SELECT  mabn";
                strSQL += " FROM " + ClsTableName.tbl_dmfinger;
                strSQL += " WHERE mabn=:mabn AND fingerindex=:fingerindex";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("fingerindex", NpgsqlDbType.Numeric).Value = pIndex;
                // ExecuteScalar returns null when no row matches, which gives false, and a stored
                // row gives true.
                result = cmd.ExecuteScalar() != null ? true : false;
            }
            catch (NpgsqlException err)
            {
                throw (err);
            }
            return result;
        }

        public bool DeleteVanTay(string pMabn, Decimal pIndex)
        {
            bool result = false;
            try
            {
                string strSQL = " delete from " + ClsTableName.tbl_dmfinger + " where mabn=:mabn AND fingerindex=:fingerindex";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("fingerindex", NpgsqlDbType.Numeric).Value = pIndex;
                cmd.ExecuteNonQuery();
                // True means the statement ran, even when no row matched and nothing was deleted.
                result = true;
            }
            catch (Exception err)
            {
                throw (err);
            }
            return result;
        }
        public DataTable getVanTay(string pMabn)
        {
            dt = new DataTable();
            try
            {
                string strSQL = "";
                strSQL += "SELECT * FROM " + ClsTableName.tbl_dmfinger;
                // An empty pMabn lists every patient's rows, ordered by mabn. The mabn parameter
                // is still added, but the SQL then has no placeholder for it.
                if (pMabn != "")
                {
                    strSQL += " WHERE mabn = :mabn";
                }
                strSQL += " ORDER BY mabn";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                // Any failure returns null rather than an empty table.
                return null;
            }
            return dt;
        }
    }
}
