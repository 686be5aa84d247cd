/*
 * Builds the transfer report for the patient adapter by assembling one of several PostgreSQL
 * SELECT statements over the transfer table, joining exam, hospital, patient, unit or reason,
 * registration, room and staff rows, and filling a DataTable with the result. pLydo picks whether
 * the first column is the unit name or a transfer-reason label. An empty or non-empty pMaPhong
 * picks whether a room filter is added, and pBcQui picks a month-range or a date-range filter. The
 * steps share the instance members dt, cmd, da and bsConn. cmd must be assigned before
 * AddMadtParameter runs, because that helper adds its array parameter to whatever cmd holds at
 * that moment.
 */
using System;
using System.Linq;
using System.Data;
using Npgsql;
using DataAccess;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        #region getLuotChuyenVien

        /// <summary>
        /// Returns the transfer rows as a table named luotchuyenvien. pThangKT is bound to thangkt
        /// in date mode but to namkt in month mode (pBcQui true). pThongTu14 only changes the query
        /// when pLydo is true. pMadt is a comma-separated code list, where an empty string turns
        /// the filter off; it must not be null, because a null passes the != "" checks and then
        /// fails in AddMadtParameter's Split.
        /// </summary>
        public DataTable GetLuotChuyenVien(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, string pMadt,
            bool pLydo, bool pThongTu14)
        {
            // A new table is made on each call, so a table returned by an earlier call is not
            // refilled. The field also keeps a reference to this one after return.
            dt = new DataTable();
            try
            {
                // With pLydo false, the first column is the unit name from tbl_dmdonvi, and the
                // result is ordered by it in both filter modes.
                if (!pLydo)
                {
                    // Only the exact empty string selects the all-rooms query; any other value,
                    // including whitespace, adds a room equality filter.
                    if (pMaPhong == "")
                    {
                        #region

                        string sql = "";

                        // DISTINCT collapses rows that match in every selected column, such as
                        // repeats that a one-to-many LEFT JOIN could produce for one transfer.
                        sql += " SELECT DISTINCT ";

                        // In PostgreSQL, || with a NULL operand yields NULL, so a missing holot or
                        // ten gives a NULL name rather than a partial one.
                        sql += "       dv.tendv, cv.socv, kb.mabn, kb.makb, (bn.holot|| ' '|| bn.ten) as hoten, bn.diachi,                ";

                        // Age text is the integer age plus a suffix chosen by dvttuoi. For
                        // example, tuoi 5 with dvttuoi 2 gives "5 Th", and with dvttuoi 1 gives "5
                        // " with a trailing space. A NULL tuoi makes the whole column NULL.
                        sql += " (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, ";
                        // gioitinh equal to 1 shows 'X'; every other value, including NULL, shows
                        // a single space.
                        sql += "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe, ps.madt,                ";
                        // kqcdoanp is appended after "/ " only when it is non-empty. For example,
                        // 'A' and 'B' give 'A/ B', while 'A' with NULL or '' gives 'A'.
                        sql += "       tenbv, cv.ngaycv, cv.maicd, (cv.kqcdoan || (case when cv.kqcdoanp is null then '' when cv.kqcdoanp = '' then '' else '/ ' || cv.kqcdoanp end)) as kqcdoan, tenphong as phongkham,    ";
                        sql += "       (nv.holot|| ' '|| nv.ten) as hotenbs";

                        // The transfer table drives the query. Every other table is LEFT JOINed,
                        // so the WHERE clause decides which transfers survive.
                        sql += " FROM " + ClsTableName.tbl_c_chuyenvien + " as cv                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb                               ";
                        // COALESCE makes a NULL maba and an empty maba match each other. For
                        // example, cv.maba NULL joins kb.maba ''. The reason-label branches join
                        // on mabn and makb only.
                        sql += "       ON  (cv.mabn = kb.mabn and cv.makb = kb.makb and COALESCE(cv.maba, '') = COALESCE(kb.maba, '') )                               ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " as bv                               ";
                        sql += "       ON  kb.mabv = bv.mabv                                                       ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn                               ";
                        sql += "       ON kb.mabn = bn.mabn                                                        ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv                                  ";
                        sql += "       ON kb.madv = dv.madv                                                        ";

                        // Here the registration rows are matched on the transfer's keys. The
                        // reason branches use the exam's keys, which give the same pairs once the
                        // kb filters require an exam row with those same keys.
                        sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps                               ";
                        sql += "       ON (cv.mabn = ps.mabn and cv.makb = ps.makb)                                ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph                                  ";
                        sql += "       ON kb.maphong = ph.maphong                                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " as nv                               ";
                        sql += "       ON cv.manv = nv.manv                                                        ";

                        // Month mode compares month numbers taken from the two dates and ignores
                        // their day and year.
                        if (pBcQui)
                        {
                            // For example, 1 April to 30 June gives tuthang 4 and denthang 6. A
                            // range that starts in a later month than it ends, such as November to
                            // February, gives 11 and 2, which no month satisfies, so the table
                            // comes back empty.
                            int tuthang = pTuNgay.Month;
                            int denthang = pDenNgay.Month;
                            // Testing a kb column in WHERE drops transfers with no matching exam
                            // row, because their kb columns are NULL. The LEFT JOIN to kb
                            // therefore acts like an inner join.
                            sql += " WHERE kb.dakham = 6                                                       ";
                            // thangkt is cast to int so the bounds compare numerically. Compared
                            // as text, a month such as '10' would sort before '4'.
                            sql += "       AND(kb.thangkt :: int) >=:tuthang                                   ";
                            sql += "       AND(kb.thangkt :: int) <=:denthang                                  ";
                            // The year filter is bound from pThangKT, so in this mode the caller
                            // must pass a year value in that argument.
                            sql += "       AND kb.namkt=:namkt                                                 ";
                            // COALESCE keeps rows whose xoa is NULL as well as those with 0.
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            // The SQL fragment and AddMadtParameter both test for the empty
                            // string, so the :madt placeholder and its parameter appear together
                            // or not at all.
                            if (pMadt != "")
                            {
                                // madt is cast to text to match the text[] parameter. Transfers
                                // with no registration row have a NULL madt and are excluded once
                                // this filter is on.
                                sql += "   AND ps.madt::text = ANY(:madt)                                      ";
                            }
                            sql += " ORDER BY dv.tendv, ngaycv                                                 ";

                            // cmd has to be set before AddMadtParameter, which adds its parameter
                            // to the current cmd.
                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }
                        else
                        {
                            // Date mode needs the exam date to fall in the range and thangkt to
                            // equal pThangKT exactly, so both must agree for a row to appear.
                            sql += " WHERE kb.dakham = 6                                                               ";
                            // Casting ngaykcb to date drops the time, so both bounds are inclusive
                            // by whole day. An exam late on the end day is kept.
                            sql += "       AND(kb.ngaykcb :: date) >=:tungay                                           ";
                            sql += "       AND(kb.ngaykcb :: date) <=:denngay                                          ";
                            sql += "       AND kb.thangkt =:thangkt                                                    ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                                 ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                                ";
                            }
                            sql += " ORDER BY dv.tendv, ngaycv                                                         ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            // The parameters are typed Date to match the ::date casts in the SQL.
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }

                        // Fill runs the select command on bsConn, creates the columns from the
                        // result set and appends the rows to the new table.
                        da = new NpgsqlDataAdapter();
                        da.SelectCommand = cmd;
                        dt.TableName = "luotchuyenvien";
                        da.Fill(dt);

                        #endregion
                    }
                    else
                    {
                        #region
                        // Same query as the all-rooms case, plus an equality filter on the exam's
                        // room code.
                        string sql = "";

                        sql += " SELECT DISTINCT ";

                        sql += "       dv.tendv, cv.socv, kb.mabn, kb.makb, (bn.holot|| ' '|| bn.ten) as hoten, bn.diachi,                ";

                        sql += " (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, ";
                        sql += "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe, ps.madt,                ";
                        sql += "       tenbv, cv.ngaycv, cv.maicd, (cv.kqcdoan || (case when cv.kqcdoanp is null then '' when cv.kqcdoanp = '' then '' else '/ ' || cv.kqcdoanp end)) as kqcdoan, tenphong as phongkham,    ";
                        sql += "       (nv.holot|| ' '|| nv.ten) as hotenbs";

                        sql += " FROM " + ClsTableName.tbl_c_chuyenvien + " as cv                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb                               ";
                        sql += "       ON  (cv.mabn = kb.mabn and cv.makb = kb.makb and COALESCE(cv.maba, '') = COALESCE(kb.maba, '') )                               ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " as bv                               ";
                        sql += "       ON  kb.mabv = bv.mabv                                                       ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn                               ";
                        sql += "       ON kb.mabn = bn.mabn                                                        ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv                                  ";
                        sql += "       ON kb.madv = dv.madv                                                        ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps                               ";
                        sql += "       ON (cv.mabn = ps.mabn and cv.makb = ps.makb)                                ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph                                  ";
                        sql += "       ON kb.maphong = ph.maphong                                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " as nv                               ";
                        sql += "       ON cv.manv = nv.manv                                                        ";

                        if (pBcQui)
                        {
                            int tuthang = pTuNgay.Month;
                            int denthang = pDenNgay.Month;
                            sql += " WHERE kb.dakham = 6                                                       ";
                            sql += "       AND(kb.thangkt :: int) >=:tuthang                                   ";
                            sql += "       AND(kb.thangkt :: int) <=:denthang                                  ";
                            sql += "       AND kb.namkt=:namkt                                                 ";
                            // The room filter is on the exam row's maphong, the same column that
                            // supplies phongkham through the room join.
                            sql += "       AND kb.maphong =:maphong                                            ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                       ";
                            }
                            sql += " ORDER BY dv.tendv, ngaycv                                                 ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            // The room code is bound as Varchar and compared exactly, with no
                            // trimming or case folding.
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                            AddMadtParameter(pMadt);
                        }
                        else
                        {
                            // Date mode with a room: date range, exact thangkt and exact room must
                            // all match.
                            sql += " WHERE kb.dakham = 6                                                       ";
                            sql += "       AND(kb.ngaykcb :: date) >=:tungay                                   ";
                            sql += "       AND(kb.ngaykcb :: date) <=:denngay                                  ";
                            sql += "       AND kb.thangkt =:thangkt                                            ";
                            sql += "       AND kb.maphong =:maphong                                            ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                       ";
                            }
                            sql += " ORDER BY dv.tendv, ngaycv                                                 ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter(":tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter(":denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter(":maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }

                        da = new NpgsqlDataAdapter();
                        da.SelectCommand = cmd;
                        dt.TableName = "luotchuyenvien";
                        da.Fill(dt);

                        #endregion
                    }
                }
                else
                {
                    // With pLydo true, the first column becomes a reason label. Its source depends
                    // on pThongTu14, and tbl_dmdonvi is not joined at all.
                    if (pMaPhong == "")
                    {
                        #region

                        string sql = "";
                        // pThongTu14 chooses between a label computed from cv.lydoct and the
                        // reason description from tbl_dmlydocv.
                        if (pThongTu14)
                        {
                            sql += " SELECT DISTINCT ";
                            // NULL and 0 in lydoct both give the first fixed label; any other
                            // value gives the second. The result is aliased tendv so the ORDER BY
                            // and the column name stay the same as in the unit-name queries.
                            sql += "       (case when COALESCE(cv.lydoct, 0) = 0 then 'Đủ điều kiện chuyển tuyến.' else 'Theo yêu cầu của người bệnh hoặc người đại diện hợp pháp của người bệnh.' end) tendv,";
                        }
                        else
                        {
                            sql += " SELECT DISTINCT ";
                            // A reason with a NULL or empty description, or no matching reason
                            // row, is labelled 'Khác', so such rows are grouped together rather
                            // than left blank.
                            sql += "       (case when COALESCE(dv.diengiai,'') = '' then 'Khác' else dv.diengiai end) tendv,";
                        }
                        
                        // Every column after the label matches the non-reason queries, so callers
                        // can read either result with the same column names.
                        sql += "  cv.socv, kb.mabn, kb.makb, (bn.holot|| ' '|| bn.ten) as hoten, bn.diachi,                ";

                        sql += " (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, ";
                        sql += "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe, ps.madt,                ";
                        sql += "       tenbv, cv.ngaycv, cv.maicd, (cv.kqcdoan || (case when cv.kqcdoanp is null then '' when cv.kqcdoanp = '' then '' else '/ ' || cv.kqcdoanp end)) as kqcdoan, tenphong as phongkham,    ";
                        sql += "       (nv.holot|| ' '|| nv.ten) as hotenbs";

                        sql += " FROM " + ClsTableName.tbl_c_chuyenvien + " as cv                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb                               ";
                        // This join uses only mabn and makb, without the maba match used when
                        // pLydo is false.
                        sql += "       ON  (cv.mabn = kb.mabn and cv.makb = kb.makb)                               ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " as bv                               ";
                        sql += "       ON  kb.mabv = bv.mabv                                                       ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn                               ";
                        sql += "       ON kb.mabn = bn.mabn                                                        ";

                        // The reason table is joined as dv only when its description is the label.
                        // The lydoct label does not refer to dv, so that query needs no such join.
                        if (!pThongTu14)
                        {
                            sql += " LEFT JOIN " + ClsTableName.tbl_dmlydocv + " as dv                             ";
                            sql += "       ON cv.malydocv = dv.malydocv                                            ";
                        }

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps                               ";
                        // Registration rows are matched on the exam's keys here.
                        sql += "       ON (kb.mabn = ps.mabn and kb.makb = ps.makb)                                ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph                                  ";
                        sql += "       ON kb.maphong = ph.maphong                                                  ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " as nv                               ";
                        sql += "       ON cv.manv = nv.manv                                                        ";

                        if (pBcQui)
                        {
                            int tuthang = pTuNgay.Month;
                            int denthang = pDenNgay.Month;
                            // Month mode for the reason report: month bounds from the two dates
                            // and year from pThangKT, with the same rules as the unit-name month
                            // query.
                            sql += " WHERE kb.dakham = 6                                                       ";
                            sql += "       AND(kb.thangkt :: int) >=:tuthang                                   ";
                            sql += "       AND(kb.thangkt :: int) <=:denthang                                  ";
                            sql += "       AND kb.namkt=:namkt                                                 ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                      ";
                            }
                            // Sorts by the reason text first so rows of one reason stay together.
                            sql += " ORDER BY tendv, ngaycv                                                     ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }
                        else
                        {
                            // Date mode for the reason report, with the same date, thangkt and xoa
                            // rules as the unit-name queries.
                            sql += " WHERE kb.dakham = 6                                                               ";
                            sql += "       AND(kb.ngaykcb :: date) >=:tungay                                           ";
                            sql += "       AND(kb.ngaykcb :: date) <=:denngay                                          ";
                            sql += "       AND kb.thangkt =:thangkt                                                    ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                                 ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                                ";
                            }
                            // Date mode orders by transfer date alone, so rows with different
                            // reason labels can be interleaved. Month mode orders by the label
                            // first.
                            sql += " ORDER BY ngaycv                                                         ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }

                        da = new NpgsqlDataAdapter();
                        da.SelectCommand = cmd;
                        dt.TableName = "luotchuyenvien";
                        // If the query matches nothing, the table is still returned, with its
                        // columns and no rows.
                        da.Fill(dt);
                        #endregion
                    }
                    else
                    {
                        #region
                        // Reason report for one room: the same label choice as the all-rooms
                        // reason query, plus the exam room filter in both modes.
                        string sql = "";
                        if (pThongTu14)
                        {
                            sql += " SELECT DISTINCT ";
                            sql += "       (case when COALESCE(cv.lydoct, 0) = 0 then 'Đủ điều kiện chuyển tuyến.' else 'Theo yêu cầu của người bệnh hoặc người đại diện hợp pháp của người bệnh.' end) tendv,";
                        }
                        else
                        {
                            sql += " SELECT DISTINCT ";
                            // The 'Khác' fallback covers transfers whose malydocv has no row in
                            // the reason table, because the LEFT JOIN leaves diengiai NULL.
                            sql += "       (case when COALESCE(dv.diengiai,'') = '' then 'Khác' else dv.diengiai end) tendv,";
                        }

                        sql += "  cv.socv, kb.mabn, kb.makb, (bn.holot|| ' '|| bn.ten) as hoten, bn.diachi,                 ";

                        sql += " (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, ";
                        sql += "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe, ps.madt,                ";
                        sql += "       tenbv, cv.ngaycv, cv.maicd, (cv.kqcdoan || (case when cv.kqcdoanp is null then '' when cv.kqcdoanp = '' then '' else '/ ' || cv.kqcdoanp end)) as kqcdoan, tenphong as phongkham,    ";
                        sql += "       (nv.holot|| ' '|| nv.ten) as hotenbs";

                        sql += " FROM " + ClsTableName.tbl_c_chuyenvien + " as cv                          ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb                       ";
                        // The exam join again omits the maba match, as in the other reason
                        // branches.
                        sql += "       ON  (cv.mabn = kb.mabn and cv.makb = kb.makb )                      ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " as bv                       ";
                        sql += "       ON  kb.mabv = bv.mabv                                               ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn                       ";
                        sql += "       ON kb.mabn = bn.mabn                                                ";

                        if (!pThongTu14)
                        {
                            sql += " LEFT JOIN " + ClsTableName.tbl_dmlydocv + " as dv                         ";
                            sql += "       ON cv.malydocv = dv.malydocv                                        ";
                        }

                        sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps                       ";
                        sql += "       ON (kb.mabn = ps.mabn and kb.makb = ps.makb)                        ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph                          ";
                        sql += "       ON kb.maphong = ph.maphong                                          ";

                        sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " as nv                               ";
                        sql += "       ON cv.manv = nv.manv                                                        ";

                        if (pBcQui)
                        {
                            int tuthang = pTuNgay.Month;
                            int denthang = pDenNgay.Month;
                            // Month mode with a room filter. The start month must not be later
                            // than the end month, or nothing matches.
                            sql += " WHERE kb.dakham = 6                                                       ";
                            sql += "       AND(kb.thangkt :: int) >=:tuthang                                   ";
                            sql += "       AND(kb.thangkt :: int) <=:denthang                                  ";
                            sql += "       AND kb.namkt=:namkt                                                 ";
                            sql += "       AND kb.maphong =:maphong                                            ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                       ";
                            }
                            // Sorts by the reason text first so rows of one reason stay together.
                            sql += " ORDER BY tendv, ngaycv                                                        ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                            AddMadtParameter(pMadt);
                        }
                        else
                        {
                            // Date mode with a room filter, ordered by transfer date only.
                            sql += " WHERE kb.dakham = 6                                                       ";
                            sql += "       AND(kb.ngaykcb :: date) >=:tungay                                   ";
                            sql += "       AND(kb.ngaykcb :: date) <=:denngay                                  ";
                            sql += "       AND kb.thangkt =:thangkt                                            ";
                            sql += "       AND kb.maphong =:maphong                                            ";
                            sql += "       AND COALESCE(cv.xoa, 0) = 0                                         ";
                            if (pMadt != "")
                            {
                                sql += "   AND ps.madt::text = ANY(:madt)                                       ";
                            }
                            sql += " ORDER BY ngaycv                                                 ";

                            cmd = new NpgsqlCommand(sql, bsConn);
                            // These three values are bound here, and the optional code list is
                            // added last through AddMadtParameter.
                            cmd.Parameters.Add(new NpgsqlParameter(":tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter(":denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter(":maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            AddMadtParameter(pMadt);
                        }

                        da = new NpgsqlDataAdapter();
                        da.SelectCommand = cmd;
                        dt.TableName = "luotchuyenvien";
                        da.Fill(dt);
                        #endregion
                    }
                }
            }
            catch (NpgsqlException ex)
            {
                // Database errors are passed up to the caller, so a failed query never returns a
                // partly filled table from this method.
                throw ex;
            }
            // Returns the same table object that the dt field now references.
            return dt;
        }

        /// <summary>
        /// Turns the comma-separated code list into a text array bound as :madt on the current cmd.
        /// It must run after cmd is built and only for the queries that contain ANY(:madt).
        /// </summary>
        private void AddMadtParameter(string pMadt)
        {
            // The empty string adds no parameter, matching the SQL branches that leave out the
            // madt filter for the same test.
            if (pMadt == "")
            {
                return;
            }
            // Each piece is trimmed of spaces, then of single quotes, then of spaces again, and
            // empty pieces are dropped. For example, "'01', '02' ,03" becomes ["01", "02", "03"].
            // A string with no codes, such as ",", yields an empty array, and ANY over an empty
            // array matches no row.
            string[] dsMadt = pMadt.Split(',')
                .Select(s => s.Trim().Trim('\'').Trim())
                .Where(s => s != "")
                .ToArray();
            // The parameter is typed as a text array so that madt::text = ANY(:madt) compares each
            // code as text. The codes travel as a bound value rather than being pasted into the
            // SQL.
            cmd.Parameters.Add(new NpgsqlParameter("madt", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = dsMadt;
        }

        #endregion

    }
}
