/*
 * Builds two PostgreSQL visit-count reports and returns each as a filled DataTable. One groups by
 * room and ethnic group, the other by room and country. Each method assembles SQL text from table
 * names held in ClsTableName and binds the same three parameters: start date, end date and the
 * thangkt value. It then fills the result through an NpgsqlDataAdapter on bsConn. Both methods
 * assign the class-level dt, cmd and da rather than locals, so overlapping calls on one instance
 * overwrite each other's command and table.
 */
using OTH.Adapter;
using System;
using System.Data;
using System.Data.Common;

using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter  : PgFunctions
    {
        /// <summary>
        /// Returns one row per room, unit, ethnic code and ethnic name. Each row holds counts split
        /// by dt.bhyt code (0, 3, 1, 2, 4, above 4) and by five age bands. When pDangKy is true,
        /// registration rows are counted directly. When it is false, grouped examination records
        /// are counted, and only those whose dakham is positive.
        /// </summary>
        public DataTable GetLuotKhamTheoDanToc(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, bool pDangKy)
        {
            // A new table is created on every call, so a table returned earlier to a caller is not
            // refilled by this call.
            dt = new DataTable();
            try
            {
                var strSql = "";
                if (pDangKy)
                {
                    // In this branch khambenh counts only rows with ttkham > 0, while the bhyt
                    // columns count every matching row. Rows whose dk.madt has no match in the
                    // left-joined table get a null bhyt and fall into none of the fee columns.
                    strSql += " SELECT phong.maphong, tenphong, dv.tendv, bn.madt, dantoc.tendt,";
                    strSql += " sum(case when (dk.ttkham > 0) then 1 else 0 end) as khambenh,";
                    strSql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    strSql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    strSql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    strSql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    strSql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    strSql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    // The age bands are tested only for the listed combinations. For example,
                    // dvttuoi = 1 with tuoi = 3, or dvttuoi = 2 with tuoi = 80, lands in none of
                    // loai1 to loai5.
                    strSql += " sum(case when ((dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    strSql += " sum(case when (((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                    strSql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    strSql += " FROM  " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    strSql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON dk.mabn = bn.mabn ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc  ON bn.madt = dantoc.madt ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong  ON dk.maphong = phong.maphong ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                    // Keeps rows whose tiepnhan is null or empty. Casting ngaydk to date ignores
                    // the time of day, and both bounds are inclusive, so tungay = denngay selects
                    // that whole day.
                    strSql += " WHERE current.isnull(tiepnhan,'') = ''";
                    strSql += "   AND (dk.ngaydk :: date) >=:tungay";
                    strSql += "   AND (dk.ngaydk :: date) <=:denngay";
                    strSql += "   AND dk.thangkt =:thangkt";
                    // Sorting is by maphong only, so the order of ethnic groups within one room is
                    // not fixed.
                    strSql += " GROUP BY phong.maphong, tenphong, dv.tendv, bn.madt, dantoc.tendt";
                    strSql += " ORDER BY phong.maphong ASC";

                }
                else
                {
                    strSql += " SELECT phong.maphong, tenphong, dv.tendv, bn.madt, dantoc.tendt,";
                    strSql += " sum(case when (dakham > 0) then 1 else 0 end) as khambenh,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    strSql += " sum(case when (dakham > 0 and dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    strSql += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    strSql += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                    strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // Collapses examination rows to one per mabn, makb and maphong, keeping the
                    // largest dakham. For example, three rows for the same patient, makb and room
                    // with dakham 0, 1, 0 become one row with dakham 1 and count once.
                    strSql += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                    strSql += "       from " + ClsTableName.tbl_c_khambenh;
                    strSql += "       group by mabn, makb, maphong) AS kb";
                    // Although this is a left join, the WHERE clause tests dk.ngaydk and
                    // dk.thangkt. An examination group with no matching registration therefore has
                    // null values there and is filtered out.
                    strSql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                    strSql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON kb.mabn = bn.mabn ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc  ON bn.madt = dantoc.madt ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong  ON kb.maphong = phong.maphong ";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strSql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                    // Every condition here is joined by AND, so the parenthesis closing after the
                    // denngay test does not change which rows are kept.
                    strSql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                    strSql += "   AND (dk.ngaydk :: date) >=:tungay";
                    strSql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    strSql += "   AND dk.thangkt =:thangkt";
                    strSql += " GROUP BY phong.maphong, tenphong, dv.tendv, bn.madt, dantoc.tendt";
                    // Drops any group where no examination record has a positive dakham, so no row
                    // with khambenh = 0 is returned.
                    strSql += " HAVING sum(case when (dakham > 0) then 1 else 0 end) >0";
                    strSql += " ORDER BY phong.maphong ASC";
                }
                // When bsConn is closed, the data adapter's Fill opens it for the query and closes
                // it afterwards.
                cmd = new NpgsqlCommand(strSql, bsConn);

                // The parameter names match the :tungay, :denngay and :thangkt placeholders.
                // Because the type is Date, any time part of pTuNgay or pDenNgay is not used.
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                da = new NpgsqlDataAdapter(cmd);
                // The table name is set before Fill so that it is already in place on the returned
                // table.
                dt.TableName = "luotkhambenhtheodantoc";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                // Only Npgsql errors pass through this handler, and any exception leaves the
                // method without a return value.
                throw ex;
            }
            // Returns the object also held in the dt field, so a later call replaces the field but
            // leaves this caller's table as it is.
            return dt;
        }

        /// <summary>
        /// Computes the same counts as the examination branch of GetLuotKhamTheoDanToc, with
        /// identical filters and HAVING, but groups by the patient's country code and name instead
        /// of ethnic group. There is no registration-only mode.
        /// </summary>
        public DataTable GetLuotKhamTheoQuocGia(DateTime pTuNgay, DateTime pDenNgay, string pThangKT)
        {
            dt = new DataTable();
            try
            {
                var strSql = " SELECT phong.maphong, tenphong, dv.tendv, bn.maqg, qg.tenqg,";
                strSql += " sum(case when (dakham > 0) then 1 else 0 end) as khambenh,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt = 2)  then 1 else 0 end) as treem,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                strSql += " sum(case when (dakham > 0 and dt.bhyt > 4)  then 1 else 0 end) as khac,";
                // Same age bands as in the ethnic report. A row outside every listed dvttuoi and
                // tuoi combination is counted in khambenh but in none of loai1 to loai5.
                strSql += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                strSql += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                strSql += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                strSql += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                strSql += "       from " + ClsTableName.tbl_c_khambenh;
                strSql += "       group by mabn, makb, maphong) AS kb";
                strSql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                strSql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON kb.mabn = bn.mabn ";
                // A left join, so patients whose maqg has no match are still counted, under a null
                // tenqg.
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmquocgia + " AS qg  ON bn.maqg = qg.maqg ";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong  ON kb.maphong = phong.maphong ";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                strSql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                strSql += "   AND (dk.ngaydk :: date) >=:tungay";
                strSql += "   AND (dk.ngaydk :: date) <=:denngay)";
                strSql += "   AND dk.thangkt =:thangkt";
                // Rooms with patients from several countries produce one row per country, and
                // their order within a room is not fixed.
                strSql += " GROUP BY phong.maphong, tenphong, dv.tendv, bn.maqg, qg.tenqg";
                strSql += " HAVING sum(case when (dakham > 0) then 1 else 0 end) >0";
                strSql += " ORDER BY phong.maphong ASC";

                cmd = new NpgsqlCommand(strSql, bsConn);

                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                da = new NpgsqlDataAdapter(cmd);
                // Distinct from the ethnic report's table name, so the two results can be told
                // apart by name.
                dt.TableName = "luotkhambenhtheoquocgia";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
   
    }
}
