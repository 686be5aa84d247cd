/*
 * Reads rows of the dmdoituong table by madt, including a variant limited to bhyt = 4, lists them
 * all, and writes edited fee columns back row by row. It also resolves commune names. Lookups go
 * through the inherited GetOneRowH and GetTable, and updates go through PgUpdate.
 */
using System.Collections;
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using System.Data;

namespace DataAccess.Adapters
{
    public class DmDoiTuongAdapter : PgFunctions,IEntity
    {
        public DmDoiTuongAdapter():base(){
		     bsConn = LibraryApp.ClsConnection.conn;
        }

        public Hashtable GetDoiTuong(string pMadt)
        {
            string strSQL = "";
            strSQL += " select madt, tendt, tienck, tienckdv, cast(bhyt as int), cast(cothe as int), macls, cast(sdnguonkhac as int), cccd_required ";
            strSQL += " from " + ClsTableName.tbl_dmdoituong;
            // Only rows whose xoa is null or 0 are returned, and the cast columns come back as
            // integers.
            return GetOneRowH(strSQL, "madt", pMadt, "COALESCE(xoa, 0) = 0");
        }

        public Hashtable GetXa(string pMaxa)
        {
            Hashtable tbl = GetOneRowH(
                "select maxa, tenxa"
                + " from " + ClsTableName.tbl_dmxa
                , "maxa", pMaxa);
            // When the code is not in the main commune table, the same lookup is retried on
            // current.dmxa4750. A null result means neither table has it.
            if (tbl == null)
            {
                tbl = GetOneRowH(
                "select maxa, tenxa"
                + " from current.dmxa4750"
                , "maxa", pMaxa);
            }
            return tbl;
        }
        public Hashtable GetDoiTuongKSK(string pMadt)
        {
            // This is the same lookup limited to bhyt = 4, without sdnguonkhac and cccd_required.
            return GetOneRowH("select madt, tendt, tienck, tienckdv, cast(bhyt as int), cast(cothe as int), macls from " + ClsTableName.tbl_dmdoituong, "madt", pMadt, "bhyt = 4 and COALESCE(xoa, 0) = 0");
        }

        public DataTable GetDoiTuong()
        {
            // Unlike the single-row lookup, this list keeps rows of any xoa value.
            return GetTable(ClsTableName.tbl_dmdoituong,
                    "select madt, tendt, cast(bhyt as int), macls, tienck, tienckdv" +
                     " from " + ClsTableName.tbl_dmdoituong + " order by madt").Tables[0];
        }

        public bool Update(DataTable dt)
        {
            TableName = ClsTableName.tbl_dmdoituong;
            arrField = new string[] { "madt", "tienck", "macls", "tienckdv" };
            arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
            bool result = false;
            try
            {
                // Each row must carry madt, tienck, macls and tienckdv columns. Rows are updated
                // one by one, keyed on madt, with no transaction passed, so an error stops the
                // loop after earlier rows were already sent.
                foreach (DataRow row in dt.Rows)
                {
                    PgUpdate(TableName, new string[] { "madt" }, arrField, arrType, new object[] { row["madt"], row["tienck"], row["macls"], row["tienckdv"] });
                }
                result = true;
            }
            catch (NpgsqlException err)
            {
                throw (err);
            }
            return result;
        }
    }
}
