/*
 * Builds five per-room visit-count reports from tbl_c_khambenh, joined to registration, category,
 * room and unit tables, and returns each as a filled DataTable. Four methods share one shape: a
 * subquery collapses exam rows to one row per mabn, makb and maphong holding the highest dakham.
 * The outer query counts those rows by dt.bhyt and five age buckets, differing only in which
 * dakham values count. They filter by month range and year (pBcQui true) or by exam date plus
 * month and year, optionally by madt codes parsed in TachDanhSachMaDoiTuong. All reuse the
 * inherited dt, cmd, da and bsConn.
 */
using System;
using System.Data;
using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Thong ke luot dang ky theo the, noi lam viec
        /// </summary>
        public DataTable GetLuotDangKyTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            // The table goes into the shared dt field rather than a local, so the object returned
            // is the one each later report call on this instance replaces with a new one.
            dt = new DataTable();
            try
            {
                // Only the month numbers of the two dates are used, and only in quarterly mode;
                // day and year are ignored there. For 1 Apr to 30 Jun, tuthang is 4 and denthang
                // is 6, so thangkt 4, 5 and 6 of year pNamKT match. A range crossing the new year,
                // such as November to February, gives 11 and 2, and no month satisfies both
                // bounds.
                int tuthang = pTuNgay.Month;
                int denthang = pDenNgay.Month;
                
                // Each counted unit is one visit-room row from the subquery. dangky counts rows
                // with dakham of zero or more; the six payment columns split on dt.bhyt values 0,
                // 3, 1, 2, 4 and above 4, so a row with no registration or category (null bhyt) is
                // in dangky but in none of them.
                string s = " SELECT phong.maphong, tenphong, dv.tendv,";
                s += " sum(case when (dakham >= 0) then 1 else 0 end) as dangky,";
                s += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                s += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                s += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                s += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                s += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                s += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                // loai1 is dvttuoi 3, or dvttuoi 2 below 72; loai2 is dvttuoi 2 at exactly 72 or
                // dvttuoi 1 from 6 to 15; loai3 to loai5 are dvttuoi 1 at 16–59, 60–89 and 90 up.
                // Combinations outside these, such as dvttuoi 2 with tuoi 80 or dvttuoi 1 with
                // tuoi 3, fall in no bucket, so the five columns need not add up to dangky.
                s += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                s += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                s += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                s += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                s += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                s += " FROM " + ClsTableName.tbl_dmphong + " AS phong ";
                // Grouping exam rows by patient, visit and room with max(dakham) makes several
                // exam rows of one visit in one room count once, carrying the highest status. The
                // inner join leaves out rooms that have no such rows.
                s += " INNER JOIN (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                s += "            from " + ClsTableName.tbl_c_khambenh;
                // Quarterly mode compares thangkt cast to int with the month bounds; the other
                // mode needs ngaykcb inside the dates and thangkt and namkt equal to the given
                // strings, so dates and pThangKT must name the same month or nothing is returned.
                if (pBcQui == true)
                {
                    s += "            where (thangkt :: int) >=:tuthang ";
                    s += "            and   (thangkt :: int) <=:denthang";
                    s += "            and   namkt =:namkt";
                }
                else
                {
                    s += "            where (ngaykcb :: date) >=:tungay";
                    s += "            and   (ngaykcb :: date) <=:denngay";
                    s += "            and   thangkt =:thangkt";
                    s += "            and   namkt =:namkt";
                }
                s += "            group by mabn, makb, maphong) AS kb ON phong.maphong = kb.maphong";
                // Registration and category are left joined so visits without them still reach the
                // counts, while the WHERE below drops rooms with a non-zero xoa.
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                s += " WHERE COALESCE(phong.xoa, 0) = 0";
                // Because this test sits in WHERE, a registration with a non-empty tiepnhan
                // removes its visit from every column; GetLuotKhamBenhTheoPhong places the same
                // test in its join instead.
                s += " AND COALESCE(dk.tiepnhan,'') = '' ";
                // pDoiTuong == "" means no payment-category filter. A null pDoiTuong is not equal
                // to "", so it still adds the ANY clause, and TachDanhSachMaDoiTuong then binds an empty
                // array, which matches no row.
                if (pDoiTuong != "")
                {
                    // madt is cast to text to compare with the string array; a visit with no
                    // registration row has a null madt and is excluded while this filter is on.
                    s += "   AND (dk.madt :: text) = ANY(:dsmadt)";
                }
                s += " GROUP BY phong.maphong, tenphong, dv.tendv";
                // Keeps only rooms with at least one counted row, which drops groups whose rows
                // all have a null or negative dakham.
                s += " HAVING sum(case when (dakham >= 0) then 1 else 0 end) > 0";
                s += " ORDER BY phong.maphong ASC";
                
                // Table names are concatenated into the SQL, while every filter value is bound
                // below; the parameters added must follow the same pBcQui and pDoiTuong tests that
                // chose the placeholders, or the command refers to a name with no value.
                cmd = new NpgsqlCommand(s, bsConn);
                if (pBcQui == true)
                {
                    // tuthang and denthang are bound as Numeric against thangkt cast to int, while
                    // pNamKT is bound as text because namkt is compared without a cast.
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                else
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                if (pDoiTuong != "")
                {
                    // A list such as "'1','3'" becomes {"1","3"} for the ANY test.
                    cmd.Parameters.Add(new NpgsqlParameter("dsmadt", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMaDoiTuong(pDoiTuong);
                }
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotdangkytheophong";
                // Fill opens bsConn if it is closed and closes it again afterwards; the columns
                // take their names from the SELECT aliases.
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                // Only NpgsqlException is caught, and it is thrown again, so any failure reaches
                // the caller as an exception and no table is returned.
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Thong ke luot kham benh theo the, noi lam viec
        /// </summary>
        public DataTable GetLuotKhamBenhTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            dt = new DataTable();
            try
            {
                int tuthang = pTuNgay.Month;
                int denthang = pDenNgay.Month;

                // Every column here also requires dakham above zero, so a visit whose highest
                // dakham is 0 counts nowhere; category and age rules match the registration
                // report.
                string s = " SELECT phong.maphong, tenphong, dv.tendv,";
                s += " sum(case when (dakham > 0) then 1 else 0 end) as khambenh,";
                s += " sum(case when (dakham > 0 and dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                s += " sum(case when (dakham > 0 and dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                s += " sum(case when (dakham > 0 and dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                s += " sum(case when (dakham > 0 and dt.bhyt = 2)  then 1 else 0 end) as treem,";
                s += " sum(case when (dakham > 0 and dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                s += " sum(case when (dakham > 0 and dt.bhyt > 4)  then 1 else 0 end) as khac,";
                s += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                s += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                // Starts from the exam subquery and left joins rooms, so a visit whose maphong has
                // no room row passes COALESCE(phong.xoa, 0) and is grouped into a row with null
                // maphong, tenphong and tendv.
                s += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                s += "       from " + ClsTableName.tbl_c_khambenh;
                if (pBcQui == true)
                {
                    s += "            where (thangkt :: int) >=:tuthang ";
                    s += "            and   (thangkt :: int) <=:denthang";
                    s += "            and   namkt =:namkt";
                }
                else
                {
                    s += "            where (ngaykcb :: date) >=:tungay";
                    s += "            and   (ngaykcb :: date) <=:denngay";
                    s += "            and   thangkt =:thangkt";
                    s += "            and   namkt =:namkt";
                }
                s += "       group by mabn, makb, maphong) AS kb";
                // With tiepnhan tested in the join, a registration with a non-empty tiepnhan is
                // simply not joined: the visit still counts in khambenh, but its null category
                // puts it in no payment column and fails the madt filter when that is on.
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb and COALESCE(tiepnhan,'') = '')";
                s += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong  ON kb.maphong = phong.maphong ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                // ttkham > 0 also drops rows where ttkham is null.
                s += " WHERE ttkham > 0 ";
                s += " AND COALESCE(phong.xoa, 0) = 0";
                if (pDoiTuong != "")
                {
                    s += "   AND (dk.madt :: text) = ANY(:dsmadt)";
                }
                s += " GROUP BY phong.maphong, tenphong, dv.tendv";
                s += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
                s += " ORDER BY phong.maphong ASC";
                
                cmd = new NpgsqlCommand(s, bsConn);
                if (pBcQui == true)
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                else
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                if (pDoiTuong != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("dsmadt", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMaDoiTuong(pDoiTuong);
                }
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotkhambenhtheophong";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Thong ke luot nhap vien theo the, noi lam viec
        /// </summary>
        public DataTable GetLuotNhapVienTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            dt = new DataTable();
            try
            {
                int tuthang = pTuNgay.Month;
                int denthang = pDenNgay.Month;

                string s = " SELECT phong.maphong, tenphong, dv.tendv,";
                // Counts only visit-room rows whose highest dakham in the period is 5. A visit
                // with exam rows at 2 and 5 in one room counts here; one with rows at 5 and 6 has
                // maximum 6 and is counted by GetLuotChuyenVienTheoPhong instead.
                s += " sum(case when (dakham = 5) then 1 else 0 end) as nhapvien,";
                s += " sum(case when (dt.bhyt = 0 and dakham = 5)  then 1 else 0 end) as thuphi,";
                s += " sum(case when (dt.bhyt = 3 and dakham = 5)  then 1 else 0 end) as mienphi,";
                s += " sum(case when (dt.bhyt = 1 and dakham = 5)  then 1 else 0 end) as bhyt,";
                s += " sum(case when (dt.bhyt = 2 and dakham = 5)  then 1 else 0 end) as treem,";
                s += " sum(case when (dt.bhyt = 4 and dakham = 5)  then 1 else 0 end) as ksk,";
                s += " sum(case when (dt.bhyt > 4 and dakham = 5)  then 1 else 0 end) as khac,";
                s += " sum(case when (dakham = 5 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                s += " sum(case when (dakham = 5 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6 and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                s += " sum(case when (dakham = 5 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                s += " sum(case when (dakham = 5 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                s += " sum(case when (dakham = 5 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                s += " FROM " + ClsTableName.tbl_dmphong + " AS phong ";
                s += " INNER JOIN (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                s += "             from " + ClsTableName.tbl_c_khambenh;
                if (pBcQui == true)
                {
                    s += "            where (thangkt :: int) >=:tuthang ";
                    s += "            and   (thangkt :: int) <=:denthang";
                    s += "            and   namkt =:namkt";
                }
                else
                {
                    s += "            where (ngaykcb :: date) >=:tungay";
                    s += "            and   (ngaykcb :: date) <=:denngay";
                    s += "            and   thangkt =:thangkt";
                    s += "            and   namkt =:namkt";
                }
                // Appended after either filter branch, this applies to exam rows before grouping;
                // since xoa is compared without COALESCE, exam rows with a null xoa are left out
                // along with non-zero ones.
                s += "               and xoa = 0 ";
                s += "             group by mabn, makb, maphong) AS kb ON phong.maphong = kb.maphong";
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                // No tiepnhan test is applied in this report, so visits whose registration has a
                // non-empty tiepnhan are still counted.
                s += " WHERE COALESCE(phong.xoa, 0) = 0" ;
                if (pDoiTuong != "")
                {
                    s += "   AND (dk.madt :: text) = ANY(:dsmadt)";
                }
                s += " GROUP BY phong.maphong, tenphong, dv.tendv";
                s += " HAVING sum(case when (dakham = 5) then 1 else 0 end) > 0";
                s += " ORDER BY phong.maphong ASC";
                
                cmd = new NpgsqlCommand(s, bsConn);
                if (pBcQui == true)
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                else
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                if (pDoiTuong != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("dsmadt", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMaDoiTuong(pDoiTuong);
                }
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotnhapvientheophong";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Thong ke luot chuyen vien theo the, noi lam viec
        /// </summary>
        public DataTable GetLuotChuyenVienTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            dt = new DataTable();
            try
            {
                int tuthang = pTuNgay.Month;
                int denthang = pDenNgay.Month;

                string s = " SELECT phong.maphong, tenphong, dv.tendv,";
                // Same structure as the admission report, keyed on dakham 6 and likewise without a
                // tiepnhan condition.
                s += " sum(case when (dakham = 6) then 1 else 0 end) as chuyenvien,";
                s += " sum(case when (dt.bhyt = 0 and dakham = 6)  then 1 else 0 end) as thuphi,";
                s += " sum(case when (dt.bhyt = 3 and dakham = 6)  then 1 else 0 end) as mienphi,";
                s += " sum(case when (dt.bhyt = 1 and dakham = 6)  then 1 else 0 end) as bhyt,";
                s += " sum(case when (dt.bhyt = 2 and dakham = 6)  then 1 else 0 end) as treem,";
                s += " sum(case when (dt.bhyt = 4 and dakham = 6)  then 1 else 0 end) as ksk,";
                s += " sum(case when (dt.bhyt > 4 and dakham = 6)  then 1 else 0 end) as khac,";
                s += " sum(case when (dakham = 6 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                s += " sum(case when (dakham = 6 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                s += " sum(case when (dakham = 6 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                s += " sum(case when (dakham = 6 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                s += " sum(case when (dakham = 6 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                s += " FROM " + ClsTableName.tbl_dmphong + " AS phong ";
                s += " INNER JOIN (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                s += "             from " + ClsTableName.tbl_c_khambenh;
                if (pBcQui == true)
                {
                    s += "            where (thangkt :: int) >=:tuthang ";
                    s += "            and   (thangkt :: int) <=:denthang";
                    s += "            and   namkt =:namkt";
                }
                else
                {
                    s += "            where (ngaykcb :: date) >=:tungay";
                    s += "            and   (ngaykcb :: date) <=:denngay";
                    s += "            and   thangkt =:thangkt";
                    s += "            and   namkt =:namkt";
                }
                // No xoa condition is put on the exam rows here, unlike GetLuotNhapVienTheoPhong,
                // so rows with any xoa value take part in max(dakham).
                s += "             group by mabn, makb, maphong) AS kb ON phong.maphong = kb.maphong";
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv  ON phong.madv = dv.madv";
                s += " WHERE COALESCE(phong.xoa, 0) = 0";
                if (pDoiTuong != "")
                {
                    s += "   AND (dk.madt :: text) = ANY(:dsmadt)";
                }
                s += " GROUP BY phong.maphong, tenphong, dv.tendv";
                s += " HAVING sum(case when (dakham = 6) then 1 else 0 end) > 0";
                s += " ORDER BY phong.maphong ASC";
                
                cmd = new NpgsqlCommand(s, bsConn);
                if (pBcQui == true)
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                else
                {
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                if (pDoiTuong != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("dsmadt", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMaDoiTuong(pDoiTuong);
                }
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotchuyenvientheophong";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Thong ke luot kham benh dang ky theo phong cuoi cung
        /// </summary>
        public DataTable GetLuotKhamTheoPhongCuoi(DateTime pTuNgay, DateTime pDenNgay, string pThangKT)
        {
            dt = new DataTable();
            try
            {
                // Counts raw exam rows of each visit's latest exam date per room, not grouped
                // visit-room rows: chuakham is dakham 0, dakham is above 0, then 5 and 6, with
                // payment and age splits limited to dakham above 0. The age buckets follow the
                // same rules as the other reports.
                string s = " SELECT phong.maphong, tenphong,";
                s += " sum(case when (dakham = 0) then 1 else 0 end) as chuakham,";
                s += " sum(case when (dakham > 0) then 1 else 0 end) as dakham,";
                s += " sum(case when (dakham = 5) then 1 else 0 end) as nhapvien,";
                s += " sum(case when (dakham = 6) then 1 else 0 end) as chuyenvien,";
                s += " sum(case when (dt.bhyt = 0 and dakham > 0)  then 1 else 0 end) as thuphi_dk,";
                s += " sum(case when (dt.bhyt = 3 and dakham > 0)  then 1 else 0 end) as mienphi_dk,";
                s += " sum(case when (dt.bhyt = 1 and dakham > 0)  then 1 else 0 end) as bhyt_dk,";
                s += " sum(case when (dt.bhyt = 2 and dakham > 0)  then 1 else 0 end) as treem_dk,";
                s += " sum(case when (dt.bhyt = 4 and dakham > 0)  then 1 else 0 end) as ksk_dk,";
                s += " sum(case when (dt.bhyt > 4 and dakham > 0)  then 1 else 0 end) as khac,";
                s += " sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                s += " sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                s += " sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                s += " FROM " + ClsTableName.tbl_dmphong + " AS phong ";
                // The correlated subquery keeps exam rows whose ngaykcb equals the latest ngaykcb
                // of the same mabn and makb across all rooms, without a date filter of its own.
                // Rows sharing that exact latest value are all kept, so such a visit counts once
                // per row and per room.
                s += " INNER JOIN (select mabn, makb, maphong, dakham ";
                s += "            from " + ClsTableName.tbl_c_khambenh + " as k1";
                s += "            where ngaykcb = (select max(ngaykcb) from " + ClsTableName.tbl_c_khambenh + " as k2 where k1.mabn = k2.mabn and k1.makb = k2.makb)) AS kb ON phong.maphong = kb.maphong  ";
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                // The period comes from the registration (ngaydk and thangkt); these tests on dk
                // columns fail for visits with no registration row, dropping them despite the left
                // join. No year is bound, so thangkt alone picks the month.
                s += " WHERE COALESCE(dk.tiepnhan, '') = ''";
                s += "   AND (dk.ngaydk :: date) >=:tungay";
                s += "   AND (dk.ngaydk  :: date) <=:denngay";
                s += "   AND dk.thangkt =:thangkt";
                // Only rooms with noingoai 0 appear; room xoa is not checked and there is no
                // HAVING, though the inner join already limits output to rooms with matching rows.
                s += "   AND phong.noingoai = 0";
                s += " GROUP BY phong.maphong, tenphong";
                s += " ORDER BY phong.maphong ASC";
                // This report always binds exactly these three parameters, with no quarterly mode
                // and no madt filter.
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotkhamtheophong";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Tach danh sach ma doi tuong (phan cach bang dau phay) thanh mang
        /// </summary>
        private static string[] TachDanhSachMaDoiTuong(string pDanhSach)
        {
            // A null list yields an empty array instead of an exception.
            if (pDanhSach == null)
            {
                return new string[0];
            }
            // Each comma-separated item is trimmed of spaces, then of leading and trailing single
            // quotes, then of spaces again, so " '01' , 02" becomes {"01","02"}. Empty items stay:
            // "1,,2" gives {"1","","2"}, and "" only matches a madt whose text form is empty.
            string[] ds = pDanhSach.Split(',');
            for (int i = 0; i < ds.Length; i++)
            {
                ds[i] = ds[i].Trim().Trim('\'').Trim();
            }
            return ds;
        }
    }
}
