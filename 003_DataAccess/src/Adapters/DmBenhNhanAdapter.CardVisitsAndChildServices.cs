/*
 * Counts health-insurance registrations for a card on a day and lists child service codes, both
 * through PostgreSQL on bsConn; each method reassigns the inherited dt, cmd and da fields.
 */
using System;
using System.Data;

using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Returns how many registrations of card pMathe fall on pNgay's calendar day under an
        /// object type whose bhyt is 1 or 2, or 0 when none match.
        /// </summary>
        public int KTBenhNhan(string pMathe, DateTime pNgay)
        {
            int s = 0;
            dt = new DataTable();
            try
            {

                string sSQL = "";
                sSQL += " SELECT  ps.mathe, ps.ngaydk";
                sSQL += " FROM " + ClsTableName.tbl_c_psdangky + " AS ps";
                sSQL += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON ps.madt = dt.madt";
                // Because bhyt is tested in WHERE, registrations without a matching object-type
                // row are dropped despite the LEFT JOIN.
                sSQL += " WHERE ps.mathe =:mathe and (dt.bhyt = 1 or dt.bhyt = 2) ";
                // Comparing day, month and year separately ignores ngaydk's time of day.
                sSQL += " and  date_part('day',ngaydk) = " + pNgay.Day.ToString();
                sSQL += " and  date_part('month',ngaydk) = " + pNgay.Month.ToString();
                sSQL += " and  date_part('year',ngaydk)  = " + pNgay.Year.ToString();
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.AddWithValue("mathe", pMathe);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                    s = dt.Rows.Count;

            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }
        /// <summary>
        /// Lists macls of services whose macha equals pMacls and whose laybo, sudung and tt37 are
        /// all 1.
        /// </summary>
        public DataTable GetCLSCon(string pMacls)
        {
            dt = new DataTable();
            try
            {
                string sSQL = "";
                sSQL += " select macls ";
                sSQL += " from " + ClsTableName.tbl_dmcls;
                sSQL += " where macha = :macha and laybo = 1 and sudung = 1 and tt37 = 1";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                // A null code is sent as an empty string.
                cmd.Parameters.AddWithValue("macha", (object)pMacls ?? "");
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
    }
}
