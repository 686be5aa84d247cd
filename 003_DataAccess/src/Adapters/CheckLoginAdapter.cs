using System;
using Npgsql;
using LibraryApp;

namespace DataAccess.Adapters
{
    /// <summary>
    /// Locks of the statistics period: pThang is the month key of current.thangkt and
    /// current.ngaylv, "m/yyyy" as HeThongAdapter.GetNgayThongKe takes it.
    /// </summary>
    public class CheckLoginAdapter : PgFunctions
    {
        public CheckLoginAdapter()
        {
            bsConn = ClsConnection.conn;
        }

        private bool Exists(string sql, string pThang, DateTime? pNgay)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.AddWithValue("thang", pThang);
            if (pNgay != null)
                cmd.Parameters.AddWithValue("ngay", NpgsqlTypes.NpgsqlDbType.Date, pNgay.Value.Date);
            return cmd.ExecuteScalar() != null;
        }

        /// <summary>
        /// True when the working day pNgay of the month is locked.
        /// </summary>
        public bool CheckKhoaNgay(string pThang, DateTime pNgay)
        {
            return Exists("SELECT 1 FROM " + ClsTableName.tbl_c_ngaylv + " WHERE thang = :thang AND ngay = :ngay AND COALESCE(khoa, 0) = 1", pThang, pNgay);
        }

        /// <summary>
        /// True when the month is locked.
        /// </summary>
        public bool CheckKhoaThang(string pThang)
        {
            return Exists("SELECT 1 FROM " + ClsTableName.tbl_thangkt + " WHERE thang = :thang AND COALESCE(khoa, 0) = 1", pThang, null);
        }

        /// <summary>
        /// True when pNgay lies inside the month's period (ngaybd to ngaykt).
        /// </summary>
        public bool CheckDungNgayThang(string pThang, DateTime pNgay)
        {
            return Exists("SELECT 1 FROM " + ClsTableName.tbl_thangkt + " WHERE thang = :thang AND :ngay BETWEEN ngaybd AND ngaykt", pThang, pNgay);
        }
    }
}
