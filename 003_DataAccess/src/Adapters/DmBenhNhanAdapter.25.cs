/*
 * Looks up the inpatient records tied to one card number, for patients still admitted, and returns
 * them as a DataTable with the patient's full name, department name and admission time as text.
 * The query runs on the shared connection and reuses the instance's dt, cmd and da, so each call
 * replaces the previous table.
 */
using System.Data;
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        public DataTable GetBenhNhanDieuTriTheoMaThe(string pMathe)
        {
            dt = new DataTable();
            try
            {
                // The left joins keep an inpatient row even when no patient or department row
                // matches, and hoten or tendv is then null.
                string strSQL = @"SELECT nt.mabn, nt.makb, nt.maba, bn.holot ||' '|| bn.ten AS hoten, 
                                    nt.madv, dv.tendv, to_char(nt.ngayvv,'DD/MM/YYYY HH24:MI') AS ngayvv
                                FROM current.bnnoitru nt
                                    LEFT JOIN current.dmbenhnhan bn ON bn.mabn = nt.mabn
                                    LEFT JOIN current.dmdonvi dv ON dv.madv = nt.madv
                                WHERE
                                    nt.mathe = :mathe
                                    AND nt.namvien = 1
                                    AND nt.ravien = 0
                                    AND nt.bant = 0";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.AddWithValue("mathe", pMathe);

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException err)
            {
                throw (err);
            }
            return dt;
        }
    }
}
