/*
 * Builds the read queries for health-check (KSK) reports and the fall-risk statistics report on
 * PostgreSQL through Npgsql, plus the one write that replaces the saved doctor assignment for
 * health-check sign-off. Each method concatenates its SQL text, binds values as named parameters,
 * and reuses the instance fields cmd and da for the command and adapter, so each call overwrites
 * what the previous call left there. Most queries select visits from current.psdangky whose madvhd
 * matches the contract code and join them to the health-check record in current.pskhamsk on both
 * mabn and makb. Database errors are rethrown to the caller after any local handling.
 */
using System;
using System.Data;
using Npgsql;
using DataAccess.Entities;
using System.Linq;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Returns a DataSet with three tables filled in order, which callers can reach by name:
        /// "benhnhan" (one row per examined visit), "cls" (one row per test name, with its normal
        /// ranges merged), and "ketqua" (one row per visit and test with its result). pMaclsLoaiTru
        /// is a comma-separated list of test codes to leave out of the last two tables. An empty
        /// string leaves the lists whole. A null value still adds the exclusion clause, but it is
        /// bound to an empty array, and "&lt;&gt; ALL" over an empty array is true, so nothing is
        /// excluded.
        /// </summary>
        public DataSet GetTongHopKSK(string pMadvhd, string pMaclsLoaiTru)
        {
            DataSet ds = new DataSet();
            try
            {
                //khám sức khỏe           
                string sql = "";
                // Patient table: demographics plus the examination findings, one row for each
                // visit whose registration and health-check record both exist, because both joins
                // are inner joins.
                sql += " SELECT ps.mabn, ps.makb, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, ";
                // Age is a bare number whose unit depends on its size, with integer division
                // throughout: 0 days gives 1, 20 days gives 20 (days), 90 days gives 3 (months),
                // 2160 days gives 72 (months), and 2161 days gives 5 (years, 2161/365).
                sql += "   (CASE WHEN(CURRENT_DATE - ngaysinh) = 0 THEN 1";
                sql += "   WHEN(CURRENT_DATE - ngaysinh) < 30 THEN(CURRENT_DATE - ngaysinh)";
                sql += "   WHEN((CURRENT_DATE - ngaysinh) >= 30 AND(CURRENT_DATE - ngaysinh) <= 2160) THEN(CURRENT_DATE - ngaysinh) / 30";
                sql += "   ELSE(CURRENT_DATE - ngaysinh) / 365 END) as tuoi,";
                sql += "   CASE WHEN bn.gioitinh = 1 then 'Nam' ELSE 'Nữ' end as gioitinh,";
                sql += "   bn.bophan_ksk, bn.chucdanh_ksk, bn.ghichu_ksk,";
                sql += "   sk.chieucao,  sk.cannang,  sk.mach, sk.huyetap,  ";
                // BMI is weight divided by the square of height, rounded to a whole number, and 0
                // when height is null or zero so the division cannot fail. For example, chieucao
                // 1.7 and cannang 65 give 65/2.89 ≈ 22.49, which rounds to 22.
                sql += "   round((case when COALESCE(sk.chieucao, 0) != 0 then sk.cannang / (sk.chieucao * sk.chieucao) else 0 end), 0) as bmi,";
                // Appends the free-text note in brackets after the fitness class only when the
                // note is non-empty. If pltheluc itself is null, PostgreSQL concatenation makes
                // the whole column null.
                sql += "   sk.pltheluc || case when COALESCE(sk.theluc, '') != '' then (' ('|| COALESCE(sk.theluc, '') ||')')  else '' end as theluc,";
                sql += " (";
                // Packs the eight internal-medicine subsystems into one string separated by '$',
                // with nulls turned into empty text, so there are always seven separators. For
                // example, only hohap = "X" yields "$X$$$$$$". A reader must split on '$' by
                // position.
                sql += "          COALESCE(sk.tuanhoan, '')";
                sql += "  ||'$'|| COALESCE(sk.hohap, '')";
                sql += "  ||'$'|| COALESCE(sk.tieuhoa, '')";
                sql += "  ||'$'|| COALESCE(sk.than, '')";
                sql += "  ||'$'|| COALESCE(sk.noitiet, '')";
                sql += "  ||'$'|| COALESCE(sk.co, '')";
                sql += "  ||'$'|| COALESCE(sk.thankinh, '')";
                sql += "  ||'$'|| COALESCE(sk.tamthan, '')";
                sql += " ) as noikhoa, ";
                sql += "   sk.ngoaikhoa,";
                sql += "   sk.sanphukhoa,";
                sql += "   sk.kmatphai, sk.kmattrai, sk.matphai, sk.mattrai, sk.matbenh as mat,";
                sql += "   sk.tnoithuong, sk.tnoitham, sk.noithuong, sk.noitham, sk.tmhbenh as tmh,";
                sql += "   sk.hamtren, sk.hamduoi, sk.rhmbenh as rhm,";
                sql += "   sk.dalieu,";
                // Conclusion is the overall health class followed by the bracketed note, using the
                // same null and empty rules as theluc above.
                sql += "   sk.plsuckhoe || case when COALESCE(sk.ghichu, '') != '' then (' ('|| COALESCE(sk.ghichu, '') ||')')  else '' end as ketluan,";
                sql += "   sk.cacbenh as quantam, sk.cangiaiquyet as giaiquyet";
                sql += " FROM current.psdangky as ps";
                sql += " INNER JOIN current.dmbenhnhan as bn ON ps.mabn = bn.mabn";
                sql += " INNER JOIN current.pskhamsk as sk ON ps.mabn = sk.mabn and ps.makb = sk.makb";
                // Rows match when the contract code, with null treated as empty, equals the
                // parameter. Passing "" therefore selects visits that have no contract code.
                sql += "  where COALESCE(madvhd, '') = :madvhd";

                cmd = new NpgsqlCommand(sql, this.bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadvhd;
                da = new NpgsqlDataAdapter(cmd);
                // The table names set here are the names the three result sets carry inside the
                // returned DataSet.
                DataTable dksk_benhnhan = new DataTable("benhnhan");
                da.Fill(dksk_benhnhan);
                ds.Tables.Add(dksk_benhnhan);


                //danh sách cận lâm sàng
                sql = "";
                // Outer level: one row per test name and its sort keys. Each trisobt value gets a
                // newline appended and the group's values are passed to the custom aggregate
                // current.sumtext.
                sql += " SELECT tencls, sttloai, stt, current.sumtext(trisobt || '\n') as trisobt";
                sql += " FROM";
                sql += " (";
                // DISTINCT collapses repeated identical range texts for the same test, which would
                // otherwise appear once per patient tested, before they are grouped and combined.
                sql += " SELECT distinct tencls, sttloai, macha, stt, trisobt FROM ";
                sql += " (";
                // First branch reads lab results, whose normal range comes from the result row
                // itself (xn.trisobt).
                sql += " SELECT cls.macha, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                // Limits results to visits of the selected contract by comparing the concatenated
                // mabn and makb against the same concatenation from psdangky.
                sql += " WHERE (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                // The same exclusion clause is added to both UNION branches so that no excluded
                // test comes back through either source.
                if (pMaclsLoaiTru != "")
                    sql += "   AND CAST(cls.macls AS text) <> ALL(:maclsloaitru)";
                sql += " UNION ALL";
                // Second branch reads the other result source, pskhamha. It has no per-row range,
                // so it takes trisobt from the test catalogue, sets batthuong to 0, and uses the
                // plain-text conclusion as the result.
                sql += " SELECT cls.macha, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "")
                    sql += "   AND CAST(cls.macls AS text) <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                sql += " ORDER BY sttloai, macha, stt ASC";
                sql += ") AS BT  GROUP BY tencls, sttloai, stt";
                sql += "  ORDER BY sttloai, stt asc";

                cmd = new NpgsqlCommand(sql, this.bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadvhd;
                // The array parameter is bound only when the clause that names it was added.
                // Adding the clause without the parameter, or the reverse, would make the command
                // fail.
                if (pMaclsLoaiTru != "")
                    cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMacls(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable dcls = new DataTable("cls");
                da.Fill(dcls);
                ds.Tables.Add(dcls);

                // Chi tiết kết quả CLĐộc
                sql = "";
                // Detail table: the same two result sources and filters as the "cls" query, but
                // keeping mabn and makb and the result per visit. This lets rows be matched both
                // to a patient in "benhnhan" and to a test name in "cls".
                sql += " SELECT mabn, makb, tencls, ketqua FROM ";
                sql += " (";
                sql += " SELECT cls.macha, xn.mabn, xn.makb, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                sql += " where (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "")
                    sql += "   AND CAST(cls.macls AS text) <> ALL(:maclsloaitru)";
                sql += " UNION ALL";
                sql += " SELECT cls.macha, cd.mabn, cd.makb, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "")
                    sql += "   AND CAST(cls.macls AS text) <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                sql += " ORDER BY sttloai, stt ASC";

                // A new command is built rather than reusing the previous one, because this SQL
                // text differs and its parameters must be bound again.
                cmd = new NpgsqlCommand(sql, this.bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadvhd;
                if (pMaclsLoaiTru != "")
                    cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachDanhSachMacls(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable dclsKq = new DataTable("ketqua");
                da.Fill(dclsKq);
                ds.Tables.Add(dclsKq);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            // The DataSet is returned only after all three fills succeed. A database error from
            // any query is rethrown before this point.
            return ds;
        }

        /// <summary>
        /// Turns a comma-separated list into an array for the "&lt;&gt; ALL" parameter. Each item
        /// is trimmed, and one pair of surrounding single quotes is stripped, with doubled quotes
        /// inside collapsed to one. For example, "'01', 'A''B',7" gives ["01", "A'B", "7"]. Null or
        /// empty input gives an empty array.
        /// </summary>
        private static string[] TachDanhSachMacls(string pDanhSach)
        {
            if (string.IsNullOrEmpty(pDanhSach))
                return new string[0];
            // The length check of at least 2 keeps a lone "'" unchanged, since stripping both ends
            // of a one-character string is impossible.
            return pDanhSach.Split(',')
                .Select(s => s.Trim())
                .Select(s => (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'")) ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .ToArray();
        }

        /// <summary>
        /// Danh sách nhân viên
        /// </summary>
        /// <returns></returns>
        public DataTable GetBacSiKsk()
        {
            // Returns every row of the doctor-assignment table. Each of the nine roles is LEFT
            // JOINed to its own alias of the staff table, so an unassigned or unknown staff code
            // still keeps the row, with a null name. The returned table is the object stored in
            // this.dt, and a later call on this adapter replaces the field, not the table already
            // returned.
            this.dt = new DataTable();
            try
            {
                string sql = "";
                // Name columns concatenate holot and ten. If either part is null, PostgreSQL makes
                // the whole name null.
                sql += " select bs.manv_noikhoa, (noi.holot || ' ' || noi.ten) as hoten_noikhoa, ";
                sql += "        bs.manv_ngoaikhoa, (ngoai.holot || ' ' || ngoai.ten) as hoten_ngoaikhoa, ";
                sql += "        bs.manv_sanphukhoa, (spk.holot || ' ' || spk.ten) as hoten_sanphukhoa, ";
                sql += "        bs.manv_mat, (mat.holot || ' ' || mat.ten) as hoten_mat, ";
                sql += "        bs.manv_tmh, (tmh.holot || ' ' || tmh.ten) as hoten_tmh, ";
                sql += "        bs.manv_rhm, (rhm.holot || ' ' || rhm.ten) as hoten_rhm, ";
                sql += "        bs.manv_dalieu, (dalieu.holot || ' ' || dalieu.ten) as hoten_dalieu, ";
                sql += "        bs.manv_cls, (cls.holot || ' ' || cls.ten) as hoten_cls, ";
                sql += "        bs.manv_ketluan, (ketluan.holot || ' ' || ketluan.ten) as hoten_ketluan ";
                sql += " from " + ClsTableName.tbl_cauhinhbacsiksk + " as bs";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS noi ON bs.manv_noikhoa = noi.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS ngoai ON bs.manv_ngoaikhoa = ngoai.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS spk ON bs.manv_sanphukhoa = spk.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS mat ON bs.manv_mat = mat.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS tmh ON bs.manv_tmh = tmh.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS rhm ON bs.manv_rhm = rhm.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS dalieu ON bs.manv_dalieu = dalieu.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS cls ON bs.manv_cls = cls.manv   ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS ketluan ON bs.manv_ketluan = ketluan.manv   ";


                cmd = new NpgsqlCommand(sql, this.bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(this.dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return this.dt;
        }

        /// <summary>
        /// Thêm cấu hình bác sĩ khám
        /// </summary>
        /// <returns></returns>
        public bool InsBacSiKsk(string pManv_Noi, string pManv_Ngoai, string pManv_San, string pManv_Mat, string pManv_Tmh, string pManv_Rhm, string pManv_DaLieu, string pManv_Cls, string pManv_KetLuan)
        {
            // Replaces the whole assignment configuration: one batch deletes every existing row
            // and then inserts a single row with the nine staff codes. This keeps the table at
            // exactly one row for GetBacSiKsk to read.
            bool result = false;
            try
            {
                string sql = "";
                // The delete and insert are sent as one command text of two statements. Separating
                // them or changing their order would change what the table holds afterwards.
                sql += " delete from " + ClsTableName.tbl_cauhinhbacsiksk + ";";
                sql += " insert into " + ClsTableName.tbl_cauhinhbacsiksk + "( manv_noikhoa, manv_ngoaikhoa, manv_sanphukhoa, manv_mat, manv_tmh, manv_rhm, manv_dalieu, manv_cls, manv_ketluan )";
                sql += " values (:manv_noikhoa, :manv_ngoaikhoa, :manv_sanphukhoa, :manv_mat, :manv_tmh, :manv_rhm, :manv_dalieu, :manv_cls, :manv_ketluan );";

                cmd = new NpgsqlCommand(sql, this.bsConn);
                // Values are bound with AddWithValue, so Npgsql infers each parameter type from
                // the string argument.
                cmd.Parameters.AddWithValue("manv_noikhoa", pManv_Noi);
                cmd.Parameters.AddWithValue("manv_ngoaikhoa", pManv_Ngoai);
                cmd.Parameters.AddWithValue("manv_sanphukhoa", pManv_San);
                cmd.Parameters.AddWithValue("manv_mat", pManv_Mat);
                cmd.Parameters.AddWithValue("manv_tmh", pManv_Tmh);
                cmd.Parameters.AddWithValue("manv_rhm", pManv_Rhm);
                cmd.Parameters.AddWithValue("manv_dalieu", pManv_DaLieu);
                cmd.Parameters.AddWithValue("manv_cls", pManv_Cls);
                cmd.Parameters.AddWithValue("manv_ketluan", pManv_KetLuan);

                cmd.ExecuteNonQuery();
                // Reached only when the batch ran without throwing. On any exception the method
                // rolls back this.trans and rethrows, so callers see either true or an exception,
                // never false.
                result = true;
            }
            catch (Exception ex)
            {
                this.trans.Rollback();
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Tổng hợp bệnh khám sức khỏe
        /// </summary>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public DataTable GetTongHopBenhKSK(string pMadvhd)
        {
            // Produces a flat table (muc, benh, soluong) for the contract summary: one section for
            // gender, one for health class, and one for each specialty. Each specialty section
            // counts how many visits share each finding text, using only visits whose matching pl*
            // class is set and is not 'I'. Thể lực instead counts every visit by fitness class.
            // count(column) skips nulls, so a group whose value is null reports 0.
            this.dt = new DataTable();
            try
            {
                string sql = "";
                // Gender section: groups on the stored gender value, with 1 labelled 'Nam' and any
                // other value 'Nữ'. A null gender forms its own group, also labelled 'Nữ', with a
                // count of 0.
                sql += " SELECT 'Giới tính' AS muc,";
                sql += "        (case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end)  AS benh,";
                sql += "        count(bn.gioitinh)AS soluong";
                sql += " FROM current.psdangky as ps";
                sql += " INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += " INNER JOIN current.dmbenhnhan as bn ON ksk.mabn = bn.mabn";
                sql += " WHERE COALESCE(ps.madvhd, '') = :madvhd";
                sql += " GROUP BY bn.gioitinh";
                sql += " UNION ALL";
                sql += " SELECT 'Phân loại' AS muc,";
                // Health-class label is 'Loại ' followed by the class. A null class yields a null
                // label through concatenation.
                sql += "        'Loại ' || ksk.plsuckhoe  AS benh,";
                sql += "        count(ksk.plsuckhoe)AS soluong";
                sql += " FROM current.psdangky as ps";
                sql += " INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += " WHERE COALESCE(ps.madvhd, '') = :madvhd";
                sql += " GROUP BY ksk.plsuckhoe";
                sql += " UNION ALL";
                // Internal medicine combines eight subsystems. Each inner query counts its own
                // findings, and the outer GROUP BY adds the counts for identical finding text
                // across subsystems. For example, "X" recorded twice under tuanhoan and once under
                // hohap becomes a single row "X" with 3.
                sql += " SELECT '1. Nội khoa' AS muc,";
                sql += "        benh,";
                sql += "        sum(soluong)AS soluong";
                sql += " FROM";
                sql += "   (SELECT tuanhoan AS benh,";
                sql += "           count(tuanhoan) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                // COALESCE makes a null class behave like an empty one, so both are excluded
                // together with class 'I'.
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(pltuanhoan, '') <> 'I' and COALESCE(pltuanhoan, '') <> ''";
                sql += "    GROUP BY tuanhoan";
                sql += "    UNION ALL SELECT hohap AS benh,";
                sql += "                     count(hohap) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plhohap, '') <> 'I' and COALESCE(plhohap, '') <> ''";
                sql += "    GROUP BY hohap";
                sql += "    UNION ALL SELECT tieuhoa AS benh,";
                sql += "                     count(tieuhoa) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(pltieuhoa, '') <> 'I' and COALESCE(pltieuhoa, '') <> ''";
                sql += "    GROUP BY tieuhoa";
                sql += "    UNION ALL SELECT THAN AS benh,";
                sql += "                             count(THAN) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plthan, '') <> 'I' and COALESCE(plthan, '') <> ''";
                sql += "    GROUP BY than";
                sql += "    UNION ALL SELECT noitiet AS benh,";
                sql += "                     count(noitiet) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plnoitiet, '') <> 'I' and COALESCE(plnoitiet, '') <> ''";
                sql += "    GROUP BY noitiet";
                sql += "    UNION ALL SELECT co AS benh,";
                sql += "                     count(co) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plco, '') <> 'I' and COALESCE(plco, '') <> ''";
                sql += "    GROUP BY co";
                sql += "    UNION ALL SELECT thankinh AS benh,";
                sql += "                     count(thankinh) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plthankinh, '') <> 'I' and COALESCE(plthankinh, '') <> ''";
                sql += "    GROUP BY thankinh";
                sql += "    UNION ALL SELECT tamthan AS benh,";
                sql += "                     count(tamthan) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(pltamthan, '') <> 'I' and COALESCE(pltamthan, '') <> ''";
                sql += "    GROUP BY tamthan) AS noikhoa";
                sql += " GROUP BY benh";
                sql += " UNION ALL";
                // The remaining sections repeat the same pattern on one column each. The numeric
                // prefix in muc is part of the label text.
                sql += " SELECT '2. Ngoại khoa' AS muc,";
                sql += "        ngoaikhoa AS benh,";
                sql += "        count(ngoaikhoa) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plngoaikhoa, '') <> 'I' and COALESCE(plngoaikhoa, '') <> ''";
                sql += " GROUP BY ngoaikhoa";
                sql += " UNION ALL";
                sql += " SELECT '3. Sản phụ khoa' AS muc,";
                sql += "        sanphukhoa AS benh,";
                sql += "        count(sanphukhoa) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plsanphukhoa, '') <> 'I' and COALESCE(plsanphukhoa, '') <> ''";
                sql += " GROUP BY sanphukhoa";
                sql += " UNION ALL";
                sql += " SELECT '4. Mắt' AS muc,";
                sql += "        matbenh AS benh,";
                sql += "       count(matbenh) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plmat, '') <> 'I' and COALESCE(plmat, '') <> ''";
                sql += " GROUP BY matbenh";
                sql += " UNION ALL";
                sql += " SELECT '5. Tai-Mũi-Họng' AS muc,";
                sql += "        tmhbenh AS benh,";
                sql += "        count(tmhbenh) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(pltmh, '') <> 'I' and COALESCE(pltmh, '') <> ''";
                sql += " GROUP BY tmhbenh";
                sql += " UNION ALL";
                sql += " SELECT '6. Răng-Hàm-Mặt' AS muc,";
                sql += "        rhmbenh AS benh,";
                sql += "        count(rhmbenh) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(plrhm, '') <> 'I' and COALESCE(plrhm, '') <> ''";
                sql += " GROUP BY rhmbenh";
                sql += " UNION ALL";
                sql += " SELECT '7. Da liễu' AS muc,";
                sql += "        dalieu AS benh,";
                sql += "        count(dalieu) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd and COALESCE(pldalieu, '') <> 'I' and COALESCE(pldalieu, '') <> ''";
                sql += " GROUP BY dalieu";
                sql += " UNION ALL";
                // Fitness section has no class filter, so it covers every examined visit of the
                // contract, grouped by fitness class.
                sql += " SELECT '8. Thể lực' AS muc,";
                sql += "        'Loại ' ||  ksk.pltheluc AS benh,";
                sql += "        count(ksk.pltheluc) AS soluong";
                sql += "    FROM current.psdangky as ps";
                sql += "    INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "    WHERE COALESCE(ps. madvhd, '') = :madvhd";
                sql += " GROUP BY ksk.pltheluc";

                cmd = new NpgsqlCommand(sql, this.bsConn);
                // One named parameter is bound once and used by every subquery that references
                // :madvhd.
                cmd.Parameters.AddWithValue("madvhd", pMadvhd);

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(this.dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return this.dt;
        }

        /// <summary>
        /// Tổng bệnh khám sức khỏe
        /// </summary>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public int GetTongBenhKSK(string pMadvhd)
        {
            // Counts examined visits for the contract: the same psdangky and pskhamsk join and
            // madvhd rule used by the summary above.
            int result = 0;
            this.dt = new DataTable();
            try
            {
                string sql = "";
                sql += "  SELECT count(*) as tong";
                sql += "  FROM current.psdangky as ps";
                sql += "  INNER JOIN current.pskhamsk as ksk ON ps.mabn = ksk.mabn and ps.makb = ksk.makb";
                sql += "  WHERE COALESCE(ps. madvhd, '') = :madvhd";

                cmd = new NpgsqlCommand(sql, this.bsConn);
                cmd.Parameters.AddWithValue("madvhd", pMadvhd);
                da = new NpgsqlDataAdapter(cmd);
                // Prefixing "0" turns the scalar into digit text that Convert can parse: a count
                // of 12 becomes "012", which parses to 12, and a null scalar becomes "0", which
                // parses to 0.
                result = Convert.ToInt32("0" + cmd.ExecuteScalar());
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }

        //Báo cáo
        /// <summary>
        /// Thống kê nguy cơ té ngã
        /// </summary>
        /// <param name="pTuNgay"></param>
        /// <param name="pDenNgay"></param>
        /// <param name="pThangKT"></param>
        /// <param name="pNamKt"></param>
        /// <param name="pBcQui"></param>
        /// <returns></returns>
        public DataTable GetThongKeNguyCoTeNga(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKt, bool pBcQui)
        {
            // Lists fall-risk assessments from two sources merged with UNION, which also drops
            // rows that are identical across the two. The first branch covers registrations
            // (psdangky) flagged with nguycotenga = 1 and an empty tiepnhan. The second covers
            // inpatient stays (bnnoitru) matched on mabn, makb and maba. pBcQui picks the filter:
            // a month range within namkt, or an exact date range plus thangkt and namkt.
            this.dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT tn.mabn, tn.makb, (bn.holot || ' ' || bn.ten) as hotenbn, bn.ngaysinh, bn.diachi, ";
                sql += " (case when bn.gioitinh = 0 then 'Nữ' when  bn.gioitinh = 1 then 'Nam' else '' end) as gioitinh, ";
                // For registrations, the department column is repeated as khoaxuatvien. The visit
                // period is the registration date and print date as dd/MM/yyyy joined by '-', with
                // the second part empty when there is no print date.
                sql += " dk.madv, dv.tendv, dv.tendv as khoaxuatvien, (TO_CHAR(dk.ngaydk, 'DD/MM/YYYY') || '-' || COALESCE(TO_CHAR(dk.ngayinphieu, 'DD/MM/YYYY'), '')) as ngaykcb, ";
                sql += " tn.nguycocao,  tn.nguycotrungbinh, tn.capcuunang,  tn.chidinhchamsoc,  tn.tsdiung,  tn.nhiem,  tn.khongnguoinha,  tn.khuyentat,  tn.uutienhotro,  tn.ycdichvu,  '' as loai,  tn.diem,  tn.thuocdiung,";
                sql += " kb.xutritenga, kb.tuvankhac ";
                sql += " FROM " + ClsTableName.tbl_c_pstenga + " AS tn  ";
                sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON tn.mabn = dk.mabn and tn.makb = dk.makb ";
                sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON kb.mabn = tn.mabn and tn.makb = kb.makb";
                // Patient details join through the examination row kb, so a missing kb row leaves
                // name, birth date, address and gender empty.
                sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv";
                sql += " WHERE COALESCE(dk.tiepnhan, '') = ''";
                sql += " AND COALESCE(dk.nguycotenga, 0) = 1 ";
                if (pBcQui)
                {
                    // Quarter mode compares only the month number of the registration date, not
                    // the full date, together with the accounting year.
                    sql += "    AND date_part('month', dk.ngaydk)  >=:tuthang AND date_part('month', dk.ngaydk) <=:denthang";
                    sql += "    AND dk.namkt =:namkt";
                }
                else
                {
                    // Casting to date drops the time of day, so every registration on the end date
                    // is included.
                    sql += "    AND  (dk.ngaydk :: date) >=:tungay AND (dk.ngaydk :: date) <=:denngay";
                    sql += "     AND dk.thangkt =:thangkt AND dk.namkt =:namkt";
                }
                sql += " UNION ";
                sql += " SELECT tn.mabn, tn.makb, (bn.holot || ' ' || bn.ten) as hotenbn, bn.ngaysinh, bn.diachi, ";
                sql += " (case when bn.gioitinh = 0 then 'Nữ' when  bn.gioitinh = 1 then 'Nam' else '' end) as gioitinh, ";
                // For inpatients, tendv is the admitting department (madvvv) and khoaxuatvien is
                // the department in dk.madv. The period is admission and discharge dates joined by
                // ' - ', with the discharge part empty when there is none.
                sql += " dk.madv, dv.tendv, dvrv.tendv as khoaxuatvien, (TO_CHAR(ngayvv, 'DD/MM/YYYY') || ' - ' || COALESCE(TO_CHAR(ngayrv, 'DD/MM/YYYY'), '')) as ngaykcb,";
                sql += " tn.nguycocao,  tn.nguycotrungbinh, tn.capcuunang,  tn.chidinhchamsoc,  tn.tsdiung,  tn.nhiem,  tn.khongnguoinha,  tn.khuyentat,  tn.uutienhotro,  tn.ycdichvu,  '' as loai,  tn.diem,    tn.thuocdiung,";
                sql += " kb.xutritenga, kb.tuvankhac ";
                sql += " FROM " + ClsTableName.tbl_c_pstenga + " AS tn  ";
                sql += " LEFT JOIN " + ClsTableName.tbl_c_bnnoitru + " AS dk ON tn.mabn = dk.mabn and tn.makb = dk.makb and tn.maba = dk.maba";
                sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON tn.mabn = kb.mabn and tn.makb = kb.makb and tn.maba = kb.maba";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madvvv = dv.madv";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dvrv ON dk.madv = dvrv.madv";
                if (pBcQui)
                {
                    // The inpatient branch takes its own WHERE clause here because its preceding
                    // join list has none. In quarter mode, the year is checked on the examination
                    // row kb.
                    sql += "    WHERE date_part('month', dk.ngayvv)  >=:tuthang AND date_part('month', dk.ngayvv) <=:denthang";
                    sql += "       AND kb.namkt =:namkt";
                }
                else
                {
                    sql += "    WHERE  (dk.ngayvv :: date) >=:tungay AND (dk.ngayvv :: date) <=:denngay";
                    sql += "       AND dk.thangkt =:thangkt AND dk.namkt =:namkt";
                }

                if (pBcQui) //Theo Quý tại khoa phòng
                {
                    // Quarter mode reduces the two dates to month numbers. For example, dates in
                    // April and June give tuthang 4 and denthang 6, so months 4 to 6 are kept.
                    int biTuThang = pTuNgay.Month;
                    int biDenThang = pDenNgay.Month;

                    // The parameters bound must match the placeholders written into the SQL for
                    // the same pBcQui value. Otherwise the command fails on a missing or unknown
                    // parameter.
                    cmd = new NpgsqlCommand(sql, this.bsConn);
                    cmd.Parameters.AddWithValue("tuthang", biTuThang);
                    cmd.Parameters.AddWithValue("denthang", biDenThang);
                    cmd.Parameters.AddWithValue("namkt", pNamKt);
                }
                else //Theo tháng tại khoa phòng
                {
                    cmd = new NpgsqlCommand(sql, this.bsConn);
                    cmd.Parameters.AddWithValue("tungay", pTuNgay);
                    cmd.Parameters.AddWithValue("denngay", pDenNgay);
                    cmd.Parameters.AddWithValue("thangkt", pThangKT);
                    cmd.Parameters.AddWithValue("namkt", pNamKt);
                }
                da = new NpgsqlDataAdapter(cmd);
                // The table name is set before Fill so the returned table carries the name
                // "thongketenga".
                dt.TableName = "thongketenga";
                da.Fill(this.dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return this.dt;
        }
    }
}
