/*
 * Builds and runs two PostgreSQL counting reports over examination records and returns each as a
 * DataTable. GetLuotKhamTheoNhomBenh counts examined visits per mapl category, and can also split
 * them per madv unit. GetLuotKhamBenhTheoNhomICD counts visits per ICD group reached through
 * maicd. Each method picks one of four SQL texts from two switches: an empty pMaPhong covers all
 * rooms while any other value keeps one room, and pBcQui chooses a month-number-plus-year filter
 * on dk.thangkt/dk.namkt over a date-range filter on dk.ngaydk. Both assign the class members dt,
 * cmd and da and run on bsConn, so each call replaces the table left in dt.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Npgsql;
using System.Linq;
using OTH;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {

        /// <summary>
        /// Returns one row per mapl category, or per madv unit and category when pTheoKhoa is true
        /// and pMaPhong is empty, with visit counts split by gender, by dt.bhyt code and by five
        /// age bands. Only the pMaPhong == "" branch honours pTheoKhoa; the per-room branch always
        /// groups by category alone.
        /// </summary>
        public DataTable GetLuotKhamTheoNhomBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, Boolean pBcQui, Boolean pTheoKhoa)
        {
            // A fresh table is assigned on every call, so a table returned earlier is not refilled
            // by a later call.
            dt = new DataTable();
            try
            {
                // Only the exact empty string selects the all-rooms query; a null pMaPhong is not
                // equal to "" and takes the per-room branch.
                if (pMaPhong == "")
                {
                    string strSQL = "SELECT";

                    // The madv, tendv columns added here must be matched by the dv join below and
                    // by madv, tendv in GROUP BY, otherwise PostgreSQL rejects the ungrouped
                    // columns.
                    if (pTheoKhoa)
                        strSQL += "  kb.madv, dv.tendv, ";

                    // Rows with a null mapl are shown as code 'TD' with a fixed label; they still
                    // group on kb.mapl, so all null-category rows fold into one 'TD' row.
                    strSQL += " (case when kb.mapl isnull then 'TD' else kb.mapl end) as mapl, (case when kb.mapl isnull then 'Chỉ định tự do' else pl.tenpl end) as tenpl, ";
                    // Every sum counts a row only when dakham > 0; gender 1 goes to nam and 0 to
                    // nu, and any other or missing gender lands in neither column but still in
                    // tong.
                    strSQL += " sum(case when (dakham > 0 and bn.gioitinh = 1) then 1 else 0 end) as nam,";
                    strSQL += " sum(case when (dakham > 0 and bn.gioitinh = 0) then 1 else 0 end) as nu,";
                    // The dt.bhyt codes map 0 to thuphi, 3 to mienphi, 1 to bhyt, 2 to treem, 4 to
                    // ksk and anything above 4 to khac; a negative or null code is counted in none
                    // of them.
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt = 0) then 1 else 0 end) as thuphi,";
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt = 3) then 1 else 0 end) as mienphi,";
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt = 1) then 1 else 0 end) as bhyt,";
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt = 2) then 1 else 0 end) as treem,";
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt = 4) then 1 else 0 end) as ksk,";
                    strSQL += " sum(case when (dakham > 0 and dt.bhyt > 4) then 1 else 0 end) as khac,";
                    // Age bands depend on the dvttuoi unit value: dvttuoi 3, or 2 with tuoi under
                    // 72, is loai1; dvttuoi 2 with tuoi exactly 72 moves to loai2. For example
                    // dvttuoi 2 and tuoi 40 counts in loai1, while dvttuoi 1 and tuoi 4 matches no
                    // band at all.
                    strSQL += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    strSQL += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
                    strSQL += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSQL += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSQL += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5,";
                    // tong counts every examined row regardless of gender, bhyt code or age, so
                    // the other columns need not add up to it.
                    strSQL += " sum(case when (dakham > 0) then 1 else 0 end) as tong";
                    // The subquery collapses duplicate khambenh rows to one per mabn, makb, madv,
                    // maphong and mapl, keeping the highest dakham. Two rows for the same visit
                    // and category with dakham 0 and 1 become one row with dakham 1 and are
                    // counted once.
                    strSQL += " FROM (select distinct mabn, makb, madv, maphong, max(dakham) as dakham, mapl";
                    strSQL += "            from " + ClsTableName.tbl_c_khambenh;
                    strSQL += "            group by mabn, makb, madv, maphong, mapl) AS kb";
                    // Although the joins are LEFT JOINs, the WHERE clause compares dk columns to
                    // parameters, so rows with no matching registration row have null dk values
                    // and are filtered out.
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmplbenh + " AS pl ON kb.mapl = pl.mapl";
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
                    // The SQL alias dt names the joined object table and is unrelated to the C# dt
                    // field that receives the result.
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                    if (pTheoKhoa)
                        strSQL += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON kb.madv = dv.madv ";

                    // The quarterly/period mode matches on the stored month and year columns of
                    // the registration instead of its date.
                    if (pBcQui)
                    {
                        // Only the month numbers are taken, and the years of pTuNgay and pDenNgay
                        // are ignored. A range starting in month 10 and ending in month 12 yields
                        // tuthang 10 and denthang 12, so thangkt '11' passes; if the start month
                        // is greater than the end month, no row can match.
                        var vTuThang = pTuNgay.Month;
                        var vDenThang = pDenNgay.Month;

                        // COALESCE makes a null tiepnhan and an empty one both pass; any non-empty
                        // tiepnhan excludes the row.
                        strSQL += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''";
                        // thangkt is cast to int before comparing, so a non-numeric thangkt value
                        // in a scanned row raises a database error instead of being skipped.
                        strSQL += "   AND (dk.thangkt :: int) >=:tuthang";
                        strSQL += "   AND (dk.thangkt :: int) <=:denthang";
                        // The namkt parameter is filled from pThangKT, so the caller passes the
                        // year value in that argument for this mode.
                        strSQL += "   AND dk.namkt =:namkt";

                        if (pTheoKhoa)
                            strSQL += " GROUP BY  kb.madv, dv.tendv, kb.mapl, tenpl";
                        else
                            strSQL += " GROUP BY kb.mapl, tenpl";

                        // HAVING drops groups with no examined rows, so categories whose rows all
                        // have dakham 0 do not appear.
                        strSQL += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0 ";
                        strSQL += " ORDER BY kb.mapl";


                        // Npgsql binds the :name placeholders by the parameter names added below,
                        // so each placeholder in the text needs a parameter of the same name.
                        cmd = new NpgsqlCommand(strSQL,
                                                bsConn);
                        // Month numbers are sent as Numeric and compared with the int-cast
                        // thangkt.
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vDenThang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // The date mode casts ngaydk to date, so the time of day is dropped and
                        // both ends are inclusive: a registration late in the day on pDenNgay's
                        // date is still counted.
                        strSQL += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''";
                        strSQL += "   AND (dk.ngaydk :: date) >=:tungay";
                        strSQL += "   AND (dk.ngaydk :: date) <=:denngay";
                        // Besides the date range, dk.thangkt must equal pThangKT exactly as text.
                        strSQL += "   AND dk.thangkt =:thangkt";

                        if (pTheoKhoa)
                            strSQL += " GROUP BY kb.madv, dv.tendv, kb.mapl, tenpl";
                        else
                            strSQL += " GROUP BY kb.mapl, tenpl";

                        strSQL += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0 ";
                        strSQL += " ORDER BY kb.mapl";

                        cmd = new NpgsqlCommand(strSQL,
                                                bsConn);

                        // The Date type sends only the date part of pTuNgay and pDenNgay, so their
                        // time components have no effect.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    // Fill runs the prepared command on bsConn and adds one row per group; when
                    // nothing matches, the named table is returned with its columns and no rows.
                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotkhamtheonhombenh";
                    da.Fill(dt);
                }
                else
                {
                    // The per-room query has no unit columns and no madv in its subquery, so
                    // pTheoKhoa has no effect here.
                    var strSQLByMaPhong = "";
                    strSQLByMaPhong = " SELECT (case when kb.mapl isnull then 'TD' else kb.mapl end) as mapl, (case when kb.mapl isnull then 'Chỉ định tự do' else pl.tenpl end) as tenpl, ";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and bn.gioitinh = 1) then 1 else 0 end) as nam,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and bn.gioitinh = 0) then 1 else 0 end) as nu,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt = 0) then 1 else 0 end) as thuphi,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt = 3) then 1 else 0 end) as mienphi,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt = 1) then 1 else 0 end) as bhyt,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt = 2) then 1 else 0 end) as treem,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt = 4) then 1 else 0 end) as ksk,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dt.bhyt > 4) then 1 else 0 end) as khac,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSQLByMaPhong += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5,";
                    strSQLByMaPhong += " sum(case when (dakham > 0) then 1 else 0 end) as tong";
                    // Without madv, visits to the same category in different units of the same
                    // room collapse into one row per mabn, makb, maphong and mapl.
                    strSQLByMaPhong += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham, mapl";
                    strSQLByMaPhong += "            from " + ClsTableName.tbl_c_khambenh;
                    strSQLByMaPhong += "            group by mabn, makb, maphong, mapl) AS kb";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmplbenh + " AS pl ON kb.mapl = pl.mapl";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                    if (pBcQui)
                    {
                        var vTuThang = pTuNgay.Month;
                        var vDenThang = pDenNgay.Month;

                        strSQLByMaPhong += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''";
                        strSQLByMaPhong += "   AND (dk.thangkt :: int) >=:tuthang";
                        strSQLByMaPhong += "   AND (dk.thangkt :: int) <=:denthang";
                        strSQLByMaPhong += "   AND dk.namkt =:namkt";
                        // The room filter is applied to the examination row's maphong, not to the
                        // registration's.
                        strSQLByMaPhong += "   AND kb.maphong =:maphong";
                        // This branch has no HAVING, so a category whose rows all have dakham 0
                        // can appear with every count at zero.
                        strSQLByMaPhong += " GROUP BY kb.mapl, tenpl";
                        strSQLByMaPhong += " ORDER BY kb.mapl";

                        cmd = new NpgsqlCommand(strSQLByMaPhong,
                                                bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vDenThang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        // The room code is bound as Varchar and compared exactly; a code with a
                        // different case or extra spaces matches nothing.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else
                    {
                        strSQLByMaPhong += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''";
                        strSQLByMaPhong += "   AND (dk.ngaydk :: date) >=:tungay";
                        strSQLByMaPhong += "   AND (dk.ngaydk :: date) <=:denngay";
                        strSQLByMaPhong += "   AND dk.thangkt =:thangkt";
                        strSQLByMaPhong += "   AND kb.maphong =:maphong";
                        strSQLByMaPhong += " GROUP BY kb.mapl, tenpl";
                        strSQLByMaPhong += " ORDER BY kb.mapl";

                        cmd = new NpgsqlCommand(strSQLByMaPhong,
                                                bsConn);

                        // Same date-mode binding as the all-rooms branch plus the room code.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotkhamtheonhombenh";
                    da.Fill(dt);
                }
               
            }
            catch (NpgsqlException ex)
            {
                // Database errors are passed on to the caller unchanged in kind; other exceptions
                // are not caught here and propagate as well.
                throw ex;
            }

            // dt is also left in the shared field, where it stays until the next report call
            // replaces it.
            return dt;
        }
        /// <summary>
        /// Returns one row per ICD group, reached through kb.maicd, the ICD table and the group
        /// table, with counts by gender, dt.bhyt code and age band. Unlike the category report, no
        /// sum here checks dakham, so every matching visit row counts.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoNhomICD(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, Boolean pBcQui)
        {
            // As in the category report, a new table replaces the shared field at the start of
            // each call.
            dt = new DataTable();
            try
            {
                // An empty pMaPhong selects the all-rooms query; null or any other value filters
                // by dk.maphong.
                if (pMaPhong == "")
                {
                    string strSQL = " SELECT icd.manhom, tennhom,";
                    // tong counts only rows whose patient gender is 0 or 1, so rows with another
                    // gender value or no patient match are left out of every total here.
                    strSQL += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as tong,";
                    strSQL += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";
                    strSQL += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";
                    strSQL += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";
                    strSQL += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";
                    strSQL += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";
                    strSQL += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";
                    strSQL += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";
                    // khac here also takes negative bhyt codes, unlike the category report; a null
                    // code still counts nowhere.
                    strSQL += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";
                    // Any dvttuoi above 1 falls into loai1 without the tuoi 72 split used in the
                    // category report; dvttuoi 1 with tuoi 0 to 5 matches no band.
                    strSQL += " sum(case when (dvttuoi > 1)  then 1 else 0 end) as loai1,";
                    strSQL += " sum(case when (dvttuoi = 1 and tuoi >= 6 and tuoi <= 15 )  then 1 else 0 end) as loai2,";
                    strSQL += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSQL += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSQL += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";
                    // Rows without an ICD code are dropped before grouping, and each mabn, makb
                    // and maicd combination is kept once. A visit carrying two different codes
                    // from the same group is therefore counted twice in that group.
                    strSQL += " FROM (select distinct mabn, makb, maicd, max(dakham) as dakham ";
                    strSQL += "       from " + ClsTableName.tbl_c_khambenh;
                    strSQL += "       where maicd is not null ";
                    strSQL += "       group by mabn, makb, maicd) AS kb ";

                    strSQL += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    // A maicd missing from the ICD table gives a null manhom; such rows form one
                    // group, which PostgreSQL sorts after the others in ascending order.
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmnhomicd + " AS nhom ON icd.manhom = nhom.manhom";
                    // The patient is joined through the registration's mabn; since the WHERE
                    // clause already requires a registration row, this matches the visit's own
                    // patient.
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    strSQL += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    if (pBcQui)
                    {
                        var vTuThang = pTuNgay.Month;
                        var vDenThang = pDenNgay.Month;

                        // Same filter as the category report: a non-empty tiepnhan excludes the
                        // row, and thangkt must be numeric for the int cast.
                        strSQL += " WHERE ttkham > 0 AND COALESCE(tiepnhan,'') = ''             ";
                        strSQL += "       AND(dk.thangkt :: int) >=:tuthang                            ";
                        strSQL += "       AND(dk.thangkt :: int) <=:denthang                           ";
                        strSQL += "       AND dk.namkt=:namkt                                          ";
                        // No HAVING here, so a group can appear even when its tong is zero because
                        // no row has gender 0 or 1.
                        strSQL += " GROUP BY icd.manhom, tennhom";
                        strSQL += " ORDER BY icd.manhom";

                        cmd = new NpgsqlCommand(strSQL,
                                                bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vDenThang;
                        // pThangKT is sent as the year for namkt, as in the category report's
                        // period mode.
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        strSQL += " WHERE ttkham > 0 AND COALESCE(tiepnhan,'') = ''";
                        strSQL += "   AND (dk.ngaydk :: date) >=:tungay";
                        strSQL += "   AND (dk.ngaydk :: date) <=:denngay";
                        strSQL += "   AND dk.thangkt=:thangkt";
                        strSQL += " GROUP BY icd.manhom, tennhom";
                        strSQL += " ORDER BY icd.manhom";

                        cmd = new NpgsqlCommand(strSQL,
                                                bsConn);

                        // Date parameters carry only the date part; ngaydk is cast to date on the
                        // server side too.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    // Filled table carries the name luotkhamtheonhomicd whether or not any rows
                    // matched.
                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotkhamtheonhomicd";
                    da.Fill(dt);
                }
                else
                {
                    var strSQLByMaPhong = "";
                    // Same ICD query text as above, extended with a room condition in both modes.
                    strSQLByMaPhong = " SELECT icd.manhom, tennhom,";
                    strSQLByMaPhong += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as tong,";
                    strSQLByMaPhong += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";
                    strSQLByMaPhong += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";
                    strSQLByMaPhong += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";
                    strSQLByMaPhong += " sum(case when (dvttuoi > 1)  then 1 else 0 end) as loai1,";
                    strSQLByMaPhong += " sum(case when (dvttuoi = 1 and tuoi >= 6 and tuoi <= 15 )  then 1 else 0 end) as loai2,";
                    strSQLByMaPhong += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    strSQLByMaPhong += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    strSQLByMaPhong += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";
                    strSQLByMaPhong += " FROM (select distinct mabn, makb, maicd, max(dakham) as dakham ";
                    strSQLByMaPhong += "       from " + ClsTableName.tbl_c_khambenh;
                    strSQLByMaPhong += "       where maicd is not null ";
                    strSQLByMaPhong += "       group by mabn, makb, maicd) AS kb ";

                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmnhomicd + " AS nhom ON icd.manhom = nhom.manhom";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    strSQLByMaPhong += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    if (pBcQui)
                    {
                        var vTuThang = pTuNgay.Month;
                        var vDenThang = pDenNgay.Month;

                        strSQLByMaPhong += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''             ";
                        strSQLByMaPhong += "       AND(dk.thangkt :: int) >=:tuthang                            ";
                        strSQLByMaPhong += "       AND(dk.thangkt :: int) <=:denthang                           ";
                        strSQLByMaPhong += "       AND dk.namkt=:namkt                                          ";
                        // This report filters the room on the registration row (dk.maphong), while
                        // the category report filters on the examination row (kb.maphong).
                        strSQLByMaPhong += "       AND dk.maphong =:maphong";
                        strSQLByMaPhong += " GROUP BY icd.manhom, tennhom";
                        strSQLByMaPhong += " ORDER BY icd.manhom";

                        cmd = new NpgsqlCommand(strSQLByMaPhong,
                                                bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = vDenThang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else
                    {
                        strSQLByMaPhong += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''";
                        strSQLByMaPhong += "   AND (dk.ngaydk :: date) >=:tungay";
                        strSQLByMaPhong += "   AND (dk.ngaydk :: date) <=:denngay";
                        strSQLByMaPhong += "   AND dk.thangkt=:thangkt";
                        // Room filter for the date mode, again against the registration's maphong.
                        strSQLByMaPhong += "   AND dk.maphong =:maphong";
                        strSQLByMaPhong += " GROUP BY icd.manhom, tennhom";
                        strSQLByMaPhong += " ORDER BY icd.manhom";

                        cmd = new NpgsqlCommand(strSQLByMaPhong,
                                                bsConn);

                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        // Parameter names must match the :tungay, :denngay, :thangkt and :maphong
                        // placeholders in the text above.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    // Fill executes the command and appends the grouped rows to the fresh table.
                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotkhamtheonhomicd";
                    da.Fill(dt);
                }
                
            }
            catch (NpgsqlException ex)
            {
                // Database errors are rethrown to the caller; nothing is returned in that case.
                throw ex;
            }
            // Returns the same object now held in the shared dt field.
            return dt;
        }
    }
}
