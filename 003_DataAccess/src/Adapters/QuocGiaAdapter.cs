/*
 * Reads reference lists over the shared ClsConnection.conn connection: maqg and tenqg from
 * tbl_dmquocgia, maloaicb and tenloaicb from tbl_dmloaicb, and rows of tbl_dmdonvihd and
 * tbl_dmphonghd. GetData and GetLoaiCB fill a new DataTable into the dt field on each call and
 * rethrow database errors. The other methods pass a select and a key column to inherited
 * PgFunctions helpers.
 */
using System.Data;
using Npgsql;

using LibraryApp;

namespace DataAccess.Adapters
{
    public class QuocGiaAdapter : PgFunctions,IEntity
    {
        #region Define
        private NpgsqlCommand cmd;
        private NpgsqlDataAdapter da;
        private DataTable dt;
        #endregion

        #region Initial
        public QuocGiaAdapter()
        {
            bsConn = ClsConnection.conn;
        }
        #endregion

        #region Function
        /// <summary>
        /// Get Quốc Gia
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
            //Init
            dt = new DataTable();
            
            //Define Blocks
            try
            {
                string sql = " SELECT maqg, tenqg ";
                sql += " FROM " + ClsTableName.tbl_dmquocgia;
                // Sorted by the name, tenqg, while GetLoaiCB sorts by its code, maloaicb.
                sql += " ORDER BY tenqg ASC";
                cmd = new NpgsqlCommand(sql, bsConn);
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// lay ds loai cb
        /// </summary>
        /// <returns></returns>
        public DataTable GetLoaiCB()
        {
            //Init
            dt = new DataTable();
            
            //Define Blocks
            try
            {
                string sql = " SELECT maloaicb, tenloaicb ";
                sql += " FROM " + ClsTableName.tbl_dmloaicb;
                sql += " ORDER BY maloaicb ASC";
                cmd = new NpgsqlCommand(sql, bsConn);
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Get thong tin bệnh viện
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public System.Collections.ArrayList GetDonViHd(string pMaDonViHd)
        {
            // GetOneRow gets a select with no WHERE, plus the key column madvhd and the value.
            // GetDonViHdH does the same through GetOneRowH to get a Hashtable instead of an
            // ArrayList.
            return this.GetOneRow("select madvhd, tendvhd, diachi from " + ClsTableName.tbl_dmdonvihd, "madvhd", pMaDonViHd);
        }
        /// <summary>
        /// Get thong tin bệnh viện
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public System.Collections.Hashtable GetDonViHdH(string pMaDonViHd)
        {
            return this.GetOneRowH("select  madvhd, tendvhd, diachi from " + ClsTableName.tbl_dmdonvihd, "madvhd", pMaDonViHd);
        }
        /// <summary>
        /// Lay thong tin phòng ban đơn vị
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public System.Collections.ArrayList GetPhongBanHd(string pMaDonViHd)
        {
            // The key column is madvhd of tbl_dmphonghd, so pMaDonViHd is a unit code, not a
            // maphonghd.
            return this.GetOneRow("select maphonghd, tenphonghd from " + ClsTableName.tbl_dmphonghd, "madvhd", pMaDonViHd);
        }
        public DataTable GetDonViHdComBo()
        {
            // COALESCE treats a null xoa as 0 and a null khoa as FALSE, so rows with those columns
            // unset stay in the list. Rows are dropped only when xoa is nonzero or khoa is true.
            DataSet vDataSet = this.GetTable(ClsTableName.tbl_dmdonvihd, "select madvhd, tendvhd from " + ClsTableName.tbl_dmdonvihd + " where COALESCE (xoa, 0) = 0 and COALESCE(khoa, FALSE) = FALSE order by madvhd ASC");
            return vDataSet.Tables[0];
        }
        #endregion
    }
}
