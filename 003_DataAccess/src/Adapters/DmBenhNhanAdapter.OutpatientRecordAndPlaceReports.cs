/*
 * Builds and runs parameterised PostgreSQL report queries through Npgsql and returns each result
 * as a DataTable. One query lists inpatient stays joined to their examination records; the other
 * counts registrations per unit and per province. Each public method picks one of several
 * near-identical SQL texts from its flags (unit or room filter present, quarter mode, time-of-day
 * mode), appends WHERE clauses, binds named parameters, and fills a new table through the shared
 * cmd, da and dt members on the bsConn connection. Because every call reassigns those members,
 * calls on one instance must run one at a time. The private splitter turns a comma-separated room
 * list into the string array bound to the ANY(...) filter.
 */
using System;

using System.Data;

using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Lấy dữ liệu luợt bệnh nhân ngoại trú
        /// </summary>
        /// <param name="pTuNgay">từ ngày</param>
        /// <param name="pDenNgay">đến ngày</param>
        /// <param name="pMadv">mã đơn vị</param>
        /// <param name="pThangKT">tháng kế toán</param>
        /// <param name="pBcQui">báo cáo quý</param>
        /// <param name="pTheoGio">lọc theo giờ</param>
        /// <returns>DataTable thông tin bệnh nhân</returns>
        public DataTable GetLuotBANgoaiTru(DateTime pTuNgay, DateTime pDenNgay, string pMadv, string pThangKT, bool pBcQui, bool pTheoGio, string pTinhTrang, string pArrPhong)
        {
            // Replaces the shared dt member with a fresh table, so the table returned at the end
            // is the one filled by this call and tables returned earlier are left untouched.
            dt = new DataTable();
            try
            {
                // An empty pMadv selects the query without a unit filter; any other value adds
                // kb.madv = :madv. The two SQL texts also differ in which inpatient column the dv
                // join uses: madvvv here, madv in the other branch, so tendv can name a different
                // unit.
                if (pMadv == "")
                {
                    // Starts from the inpatient table nt and left-joins the examination, patient,
                    // registration, unit and room tables; ph1 is the examination room and ph2 the
                    // inpatient room. The final INNER JOIN on ps.madt keeps only rows whose
                    // registration has a matching dmdoituong entry, so stays without a
                    // registration row are dropped despite the earlier LEFT JOINs. DISTINCT
                    // removes duplicates when a join matches more than once. tuoi is the integer
                    // age plus a suffix chosen by dvttuoi, and gioitinh becomes 'X' only when the
                    // stored value is 1.
                    var strSql = " SELECT DISTINCT dvn.tendv as tendvn, kb.mabn, kb.maba, (holot|| ' '|| ten) as hoten, bn.diachi, dt.tendt, " +
      "       (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, " +
      "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe, " +
      "              dv.tendv, ph1.tenphong as phongkham, ph2.tenphong, nt.sogiuong, nt.ngayvv, nt.ngayrv, kqcdoanvv " +
                    "    FROM " + ClsTableName.tbl_c_bnnoitru + " as nt " +
                    "            LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb " +
                    "             ON (nt.mabn = kb.mabn and nt.makb = kb.makb and nt.maba = kb.maba) " +
                    "  LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn " +
                    "             ON kb.mabn = bn.mabn " +
                    "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps " +
                    "             ON (kb.mabn = ps.mabn and kb.makb = ps.makb and kb.maba = ps.maba) " +
                    "        LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv " +
                    "                ON nt.madvvv = dv.madv " +
                    "                                              " +
                    "              LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dvn " +
                    "               ON kb.madv = dvn.madv " +
                    "                                               " +
                    "             LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph1 " +
                    "               ON kb.maphong = ph1.maphong " +
                    "                                         " +
                    "             LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph2 " +
                    "               ON nt.maphong = ph2.maphong " +
                    "                                         " +
                    "                  INNER JOIN " + ClsTableName.tbl_dmdoituong + " as dt " +
                    "            ON ps.madt= dt.madt " +
                    "                                                ";
                    // Three filter modes share the same SELECT: quarter mode compares accounting
                    // months, otherwise kb.ngaykcb is compared either as a full timestamp
                    // (pTheoGio) or as a date.
                    if (pBcQui)
                    {
                        // Only the month numbers of the two dates are used; the year comes from
                        // the namkt parameter. A start in month 4 and an end in month 6 give
                        // tuthang 4 and denthang 6, matching thangkt 4, 5 and 6; if the end month
                        // is smaller than the start month, no row can pass both bounds.
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        // Every variant starts with nt.namvien = 0, so each optional condition
                        // that follows can be appended as an AND clause.
                        strSql += " WHERE nt.namvien = 0                                                     ";
                        // A pTinhTrang of "2" leaves out the ravien filter entirely. Any other
                        // value must parse as a decimal, or decimal.Parse below throws a
                        // FormatException that the NpgsqlException handler does not catch; an
                        // empty string also throws.
                        if (pTinhTrang != "2")
                            strSql += "       AND nt.ravien=:ravien";
                        // kb.thangkt is cast to int in SQL, so a non-numeric thangkt reaching this
                        // comparison makes the query fail in the database.
                        strSql += "       AND(kb.thangkt :: int) >=:tuthang                                  ";
                        strSql += "       AND(kb.thangkt :: int) <=:denthang                                 ";
                        // In quarter mode the year is compared against pThangKT, bound below as
                        // namkt, not against the year of pTuNgay.
                        strSql += "       AND kb.namkt=:namkt                                                ";
                        // The room clause is appended here, but its parameter is bound once after
                        // all three branches under the same pArrPhong != "" test. The two tests
                        // must stay in step, or the command has an unbound or unused :arrphong.
                        if (pArrPhong != "")
                        {
                            strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                        }
                        strSql += " ORDER BY dvn.tendv, kb.maba                                              ";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        // Bound only when the ravien clause was appended above. ravien is passed
                        // as the number in pTinhTrang.
                        if (pTinhTrang != "2")
                            cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                        // Months are bound as Numeric to match the int comparison in the SQL.
                        // Values reach their placeholders by parameter name, not by the order of
                        // Add calls.
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // With pTheoGio the bounds keep their time of day, so a pDenNgay at
                        // midnight excludes examinations later that day. Without it, both sides
                        // are compared as dates and the whole end day is included.
                        if (pTheoGio)
                        {
                            strSql += " WHERE nt.namvien = 0                                                             ";
                            if (pTinhTrang != "2")
                                strSql += "       AND nt.ravien=:ravien";
                            strSql += "       AND(kb.ngaykcb :: timestamp) >=:tungay                                     ";
                            strSql += "       AND(kb.ngaykcb :: timestamp) <=:denngay                                    ";
                            strSql += "       AND kb.thangkt=:thangkt                                                    ";
                            if (pArrPhong != "")
                            {
                                strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                            }
                            strSql += " ORDER BY dvn.tendv, kb.maba                                                      ";

                            cmd = new NpgsqlCommand(strSql, bsConn);
                            if (pTinhTrang != "2")
                                cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                            // Timestamp binding keeps the hours and minutes of pTuNgay and
                            // pDenNgay.
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        }
                        else
                        {
                            strSql += " WHERE nt.namvien = 0                                                            ";
                            if (pTinhTrang != "2")
                                strSql += "       AND nt.ravien=:ravien";
                            // Casting ngaykcb to date drops its time part, so an examination at
                            // 15:30 on the end day still satisfies <= :denngay.
                            strSql += "       AND(kb.ngaykcb :: date) >=:tungay                                   ";
                            strSql += "       AND(kb.ngaykcb :: date) <=:denngay                                  ";
                            strSql += "       AND kb.thangkt=:thangkt                                             ";
                            if (pArrPhong != "")
                            {
                                strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                            }
                            strSql += " ORDER BY dvn.tendv, kb.maba                                                          ";

                            cmd = new NpgsqlCommand(strSql, bsConn);
                            if (pTinhTrang != "2")
                                cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                            // Date binding sends only the calendar day of each DateTime.
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        }
                    }

                    // Binds the split room codes as a varchar array. A list such as 'A1','B2'
                    // becomes {A1, B2}, and a row matches when kb.maphong equals any element.
                    if (pArrPhong != "")
                        cmd.Parameters.Add(new NpgsqlParameter("arrphong", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Varchar)).Value = TachDanhSachPhong(pArrPhong);

                    // Fill opens bsConn if it is closed, closes it again afterwards, and adds the
                    // SELECT-list columns to the empty table.
                    da = new NpgsqlDataAdapter(cmd);
                    // The table name is set so callers that look the table up by name find
                    // "luotnhapvien".
                    dt.TableName = "luotnhapvien";
                    da.Fill(dt);

                }
                else
                {
                    // Same SELECT as the unit-less branch, except that dv joins on nt.madv instead
                    // of nt.madvvv; the WHERE variants below add kb.madv = :madv.
                    var strSql = " SELECT DISTINCT dvn.tendv as tendvn, kb.mabn, kb.maba, (holot|| ' '|| ten) as hoten, bn.diachi, dt.tendt, " +
  "       (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, " +
  "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe,  " +
  "              dv.tendv, ph1.tenphong as phongkham, ph2.tenphong, nt.sogiuong, nt.ngayvv, nt.ngayrv, kqcdoanvv" +
                    "    FROM " + ClsTableName.tbl_c_bnnoitru + " as nt " +
                    "            LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb " +
                    "             ON (nt.mabn = kb.mabn and nt.makb = kb.makb and nt.maba = kb.maba) " +
                    "  LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn " +
                    "             ON kb.mabn = bn.mabn " +
                    "                                                 " +
                    "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps " +
                    "             ON (kb.mabn = ps.mabn and kb.makb = ps.makb and kb.maba = ps.maba) " +
                    "  LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv " +
                    "                ON nt.madv = dv.madv " +
                    "                                                 " +
                    "              LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dvn " +
                    "               ON kb.madv = dvn.madv " +
                    "                                               " +
                    "             LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph1 " +
                    "               ON kb.maphong = ph1.maphong " +
                    "                                         " +
                    "             LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph2 " +
                    "               ON nt.maphong = ph2.maphong " +
                    "                                         " +
                    "                  INNER JOIN " + ClsTableName.tbl_dmdoituong + " as dt " +
                    "            ON ps.madt= dt.madt " +
                    "                                                ";
                    // Quarter mode works as in the unit-less branch, with the unit condition
                    // appended before the optional room filter.
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        strSql += " WHERE nt.namvien = 0                                                   ";
                        if (pTinhTrang != "2")
                            strSql += "       AND nt.ravien=:ravien";
                        strSql += "       AND(kb.thangkt :: int) >=:tuthang                                  ";
                        strSql += "       AND(kb.thangkt :: int) <=:denthang                                 ";
                        strSql += "       AND kb.namkt=:namkt                                                ";
                        strSql += "       AND kb.madv =:madv                                           ";
                        if (pArrPhong != "")
                        {
                            strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                        }
                        strSql += " ORDER BY dvn.tendv, kb.maba                                                          ";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        if (pTinhTrang != "2")
                            cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        // pMadv is bound as varchar and compared with kb.madv.
                        cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadv;
                    }
                    else
                    {
                        // Time-of-day mode; the same timestamp rules apply as in the unit-less
                        // branch.
                        if (pTheoGio)
                        {
                            strSql += " WHERE nt.namvien = 0                                                              ";
                            if (pTinhTrang != "2")
                                strSql += "       AND nt.ravien=:ravien";
                            strSql += "       AND(kb.ngaykcb :: timestamp) >=:tungay                                   ";
                            strSql += "       AND(kb.ngaykcb :: timestamp) <=:denngay                                  ";
                            strSql += "       AND kb.thangkt=:thangkt                                                  ";
                            strSql += "       AND kb.madv =:madv                                                 ";
                            if (pArrPhong != "")
                            {
                                strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                            }
                            strSql += " ORDER BY dvn.tendv, kb.maba                                                                ";

                            cmd = new NpgsqlCommand(strSql, bsConn);
                            if (pTinhTrang != "2")
                                cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadv;
                        }
                        else
                        {
                            // Date mode with the unit filter; the end day is included in full.
                            strSql += " WHERE nt.namvien = 0                                                   ";
                            if (pTinhTrang != "2")
                                strSql += "       AND nt.ravien=:ravien";
                            strSql += "       AND(kb.ngaykcb :: date) >=:tungay                                  ";
                            strSql += "       AND(kb.ngaykcb :: date) <=:denngay                                 ";
                            strSql += "       AND kb.thangkt=:thangkt                                            ";
                            strSql += "       AND kb.madv =:madv                                           ";
                            if (pArrPhong != "")
                            {
                                strSql += "       AND kb.maphong = ANY(:arrphong)                    ";
                            }
                            strSql += " ORDER BY dvn.tendv, kb.maba                                                          ";

                            cmd = new NpgsqlCommand(strSql, bsConn);
                            if (pTinhTrang != "2")
                                cmd.Parameters.AddWithValue("ravien", decimal.Parse(pTinhTrang));
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                            cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadv;
                        }
                    }

                    // This one binding serves all three unit-filtered variants, each of which
                    // appended :arrphong under the same condition.
                    if (pArrPhong != "")
                        cmd.Parameters.Add(new NpgsqlParameter("arrphong", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Varchar)).Value = TachDanhSachPhong(pArrPhong);

                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotnhapvien";
                    da.Fill(dt);
                }
            }
            catch (NpgsqlException ex)
            {
                // Database errors propagate to the caller; exceptions of other types are not
                // caught here and propagate as well.
                throw ex;
            }

            // Returns the shared dt member, which the next call on this instance replaces with a
            // new table.
            return dt;
        }
        /// <summary>
        /// Lấy danh sách lượt đăng ký theo địa phương
        /// </summary>
        /// <param name="pTuNgay">Từ ngày</param>
        /// <param name="pDenNgay">Đến ngày</param>
        /// <param name="pMaPhong">Mã phòng</param>
        /// <param name="pThangKT">tháng kế toán</param>
        /// <param name="pBcQui">báo cáo quý</param>
        /// <param name="pLoai">hayloai == 1 =>lay duoc soluot dangky theo khoa, == 2 =>lay duoc soluot dk theo phong</param>
        public DataTable GetLuotDangKyTheoDiaPhuong(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, int pLoai)
        {
            // Fresh table per call, as in the method above.
            dt = new DataTable();
            string strWhere = "";
            // pLoai 1 keeps registrations whose maba starts with N; pLoai 2 keeps those with a
            // non-empty maba not starting with N; any other value adds no condition. A null maba
            // fails LIKE, so it is excluded in both filtering cases.
            if (pLoai == 1)// dua vao khoa kham thi chi lay khach mo phieu goi vao khoa
                strWhere = " and dk.maba like 'N%' ";
            else if (pLoai == 2)// lay duoc soluot dk theo phong
            {
                // COALESCE turns null into '', so both null and empty maba fail the != '' test.
                strWhere = " and COALESCE(dk.maba, '') != '' and dk.maba not like 'N%'";
            }

            try
            {
                // An empty pMaPhong selects the query over all rooms, which also returns the
                // dakham column. The room-filtered query below omits dakham, so the two result
                // tables differ in columns.
                if (pMaPhong == "")
                {
                    // Rows are grouped by unit and by the patient's province, reached through the
                    // commune (xa) and district (huyen) of the patient record.
                    string sql = " SELECT dv.tendv, dk.madv, tinh.tentinh, tinh.matinh, ";
                    // count(tinh.matinh) ignores nulls, so a group of patients with no resolvable
                    // province gets soluot 0 while the sum columns still count them. For example,
                    // three such registrations with bhyt = 1 give soluot 0 and bhyt 3.
                    sql += " count(tinh.matinh) as soluot,";
                    // dakham counts registrations with ttkham above zero; a null ttkham fails the
                    // test and counts as 0.
                    sql += " sum(case when ttkham > 0  then 1 else 0 end) as dakham, ";
                    // Each registration lands in at most one of the six dt.bhyt columns (0, 3, 1,
                    // 2, 4, or above 4). A null bhyt, or no matching dmdoituong row, lands in
                    // none.
                    sql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";

                    // Age buckets depend on dvttuoi. dvttuoi 3, or dvttuoi 2 with tuoi below 72,
                    // goes to loai1; dvttuoi 2 with tuoi exactly 72 goes to loai2. For example,
                    // dvttuoi 2 with tuoi 30 is loai1, and dvttuoi 2 with tuoi 72 is loai2.
                    sql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    // With dvttuoi 1 the bands are 6 to 15, 16 to 59, 60 to 89 and 90 upward. So
                    // tuoi 0 to 5 with dvttuoi 1, or dvttuoi 2 with tuoi over 72, falls into no
                    // bucket; tuoi 60 with dvttuoi 1 counts in loai4.
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    // xa, huyen and tinh are LEFT JOINs, so a patient without a commune still
                    // yields a row grouped under a null province.
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh ";
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        // tiepnhan must be null or empty, and bn.mabn is not null discards
                        // registrations with no matching patient, making that LEFT JOIN act as an
                        // inner one. The parentheses group only the first conditions; since every
                        // condition is joined by AND, the grouping does not change the result.
                        sql += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sql += "   AND (dk.thangkt :: int) >=:tuthang";
                        sql += "   AND (dk.thangkt :: int) <=:denthang)";
                        // strWhere starts with a space and its own "and", so it can be appended
                        // directly; an empty strWhere leaves the statement unchanged.
                        sql += "   AND dk.namkt =:namkt" + strWhere;
                        sql += " GROUP BY dv.tendv, dk.madv, tinh.tentinh, tinh.matinh ";
                        sql += " ORDER BY dv.tendv, dk.madv, tinh.tentinh ASC";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        // As in the inpatient report, pThangKT is bound to namkt in quarter mode
                        // and compared with dk.namkt.
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // Outside quarter mode, registrations are selected by the date part of
                        // ngaydk, both ends inclusive, and by the accounting month pThangKT.
                        sql += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sql += "   AND (dk.ngaydk :: date) >=:tungay";
                        sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                        sql += "   AND dk.thangkt =:thangkt" + strWhere;
                        sql += " GROUP BY dv.tendv, dk.madv, tinh.tentinh, tinh.matinh ";
                        sql += " ORDER BY dv.tendv, dk.madv, tinh.tentinh ASC";

                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }

                }
                else
                {
                    // Same joins and grouping as the all-room query but without the dakham column;
                    // the variants below add dk.maphong = :maphong.
                    string sql = " SELECT dv.tendv, dk.madv, tinh.tentinh, tinh.matinh,";
                    sql += " count(tinh.matinh) as soluot,";
                    sql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";

                    sql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh ";
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        sql += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sql += "   AND (dk.thangkt :: int) >=:tuthang";
                        sql += "   AND (dk.thangkt :: int) <=:denthang)";
                        sql += "   AND dk.namkt =:namkt";
                        // The room condition comes before strWhere, so the pLoai filter still
                        // closes the WHERE clause ahead of GROUP BY.
                        sql += "   AND dk.maphong =:maphong" + strWhere;
                        sql += " GROUP BY dv.tendv, dk.madv, tinh.tentinh, tinh.matinh ";
                        sql += " ORDER BY dv.tendv, dk.madv, tinh.tentinh ASC";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else
                    {
                        sql += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sql += "   AND (dk.ngaydk :: date) >=:tungay";
                        sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                        sql += "   AND dk.thangkt =:thangkt";
                        sql += "   AND dk.maphong =:maphong" + strWhere;
                        sql += " GROUP BY dv.tendv, dk.madv, tinh.tentinh, tinh.matinh";
                        sql += " ORDER BY dv.tendv, dk.madv, tinh.tentinh ASC";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        // The parameters are added in a different order than in the quarter
                        // branch; Npgsql matches them by name, so the order does not matter.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                // Both branches leave cmd set, so one adapter and one Fill serve all four query
                // variants.
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotdangkytheodiaphuong";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                // As above, database errors propagate; other exception types are not caught.
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Splits a comma-separated list of room codes, each optionally wrapped in single quotes as
        /// in a SQL literal, into plain strings for an array parameter.
        /// </summary>
        private static string[] TachDanhSachPhong(string pArrPhong)
        {
            // Splitting happens before unquoting, so a quoted code containing a comma is cut in
            // two and neither half is unquoted. A null list throws, and an empty one yields a
            // single empty string.
            string[] items = pArrPhong.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string s = items[i].Trim();
                // Quotes are removed only when a pair sits at both ends, and doubled quotes inside
                // become single ones. 'P''1' becomes P'1, while 'P1 without a closing quote stays
                // 'P1, and a lone quote (length 1) is kept.
                if (s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'')
                    s = s.Substring(1, s.Length - 2).Replace("''", "'");
                items[i] = s;
            }
            // The array from Split is changed in place and returned with one element per comma
            // plus one. Empty entries, such as the middle one in A,,B, stay as empty strings.
            return items;
        }
    }
}
