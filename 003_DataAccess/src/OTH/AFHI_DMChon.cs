using System;
using Npgsql;

namespace OTH.FHI.Adapter
{
    /// <summary>
    /// HIV-care catalogue writes.
    /// </summary>
    public static class AFHI_DMChon
    {
        /// <summary>
        /// Records the insurance card used for an HIV-care record on the shared connection, so it
        /// runs inside the caller's open transaction.
        /// </summary>
        public static void InsertSothebhyt(string pMabenhan, string pMabn, string pMathe, DateTime pNgaybd, DateTime pNgaykt, DateTime pNgaydk)
        {
            string sql = "";
            sql += " INSERT INTO fhi.fhi_sothebhyt (mabenhan, mabn, mathe, ngaybd, ngaykt, ngaydk)";
            sql += " VALUES (:mabenhan, :mabn, :mathe, :ngaybd, :ngaykt, :ngaydk)";
            NpgsqlCommand cmd = new NpgsqlCommand(sql, LibraryApp.ClsConnection.conn);
            cmd.Parameters.AddWithValue("mabenhan", pMabenhan);
            cmd.Parameters.AddWithValue("mabn", pMabn);
            cmd.Parameters.AddWithValue("mathe", pMathe);
            cmd.Parameters.AddWithValue("ngaybd", pNgaybd);
            cmd.Parameters.AddWithValue("ngaykt", pNgaykt);
            cmd.Parameters.AddWithValue("ngaydk", pNgaydk);
            cmd.ExecuteNonQuery();
        }
    }
}
