/*
 * Reads and updates ClsTableName.tbl_dmnhanvien rows and lists related chungtu and line-item rows,
 * all over the connection taken from LibraryApp.ClsConnection.conn in the constructor. Lookups by
 * manv or taikhoan go through the inherited GetOneRowH, while list queries build SQL text, bind
 * :manv or date parameters and fill a new DataTable. The fields cmd, ad, dt, trans and dmnhanvien
 * are shared by every method and reassigned before each use, so no method reads a value left by an
 * earlier call. Only UpdatePass opens a transaction; GetThuoc turns any error into null, while the
 * other query methods let Npgsql exceptions reach the caller.
 */
using System;
using System.Linq;

using System.Data;
using System.Collections;
using DataAccess.Entities;
using Npgsql;
using System.Windows;


namespace DataAccess.Adapters
{
    public class DmNhanVienAdapter : PgFunctions
    {
        /// <summary>
        /// Set only by UpdatePass, which commits or rolls it back before returning.
        /// </summary>
        NpgsqlTransaction trans;
        NpgsqlDataAdapter ad;
        DataTable dt;
        NpgsqlCommand cmd;
        private DataAccess.Entities.DmNhanVien dmnhanvien;

        public DmNhanVienAdapter()
        {
            // Every instance points at the same static connection object; no connection is created
            // or opened here.
            bsConn = LibraryApp.ClsConnection.conn;
        }

        /// <summary>
        /// Rebuilds a comma-separated list as quoted SQL literals: each item is trimmed, one
        /// surrounding pair of quotes is removed and its doubled quotes undone, then it is quoted
        /// again with inner quotes doubled. Example: a, 'b', O'Brien gives 'a','b','O''Brien'; null
        /// or an empty string gives a single '' item.
        /// </summary>
        private static string SqlTextList(string values)
        {
            return string.Join(",", (values ?? "").Split(',')
                .Select(v => v.Trim())
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2).Replace("''", "'") : v)
                .Select(v => "'" + v.Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Returns manv and hoten for pManv only when the row has trangthai = '1' and duockham =
        /// '1'; hoten joins holot and ten with a space, and in PostgreSQL it is null if either part
        /// is null.
        /// </summary>
        public Hashtable GetTenBacSi(string pManv)
        {
            return (GetOneRowH("select manv, (holot || ' ' || ten) as hoten from " + ClsTableName.tbl_dmnhanvien, "manv", pManv, "trangthai = '1' AND duockham = '1'"));
        }

        /// <summary>
        /// The cast throws InvalidCastException for any IEntity that is not a DmNhanVien. The row
        /// is fetched by taikhoan with trangthai = '1' and includes the stored matkhau; no
        /// comparison with an entered value happens here.
        /// </summary>
        public Hashtable TtLogin(IEntity entity)
        {
            dmnhanvien = (DataAccess.Entities.DmNhanVien)entity;
            return (GetOneRowH("select manv, holot, ten, taikhoan, matkhau from " + ClsTableName.tbl_dmnhanvien, "taikhoan", dmnhanvien.Taikhoan, "trangthai = '1'"));
        }

        /// <summary>
        /// Lists rows with loai = '1' and trangthai = '1' whose manv is absent from every
        /// ClsTableName.tbl_lichtruc row with trangthai = 1; if that subquery yields a null manv,
        /// NOT IN matches nothing and the table comes back empty.
        /// </summary>
        public DataTable GetDsBacSiKhongTruc()
        {
            dt = new DataTable();            
            try
            {
                string s = " SELECT * FROM " + ClsTableName.tbl_dmnhanvien;
                s = s + " WHERE loai = '1' AND trangthai = '1' AND manv not in (SELECT manv from " + ClsTableName.tbl_lichtruc + " where trangthai = 1)";
                cmd = new NpgsqlCommand(s, bsConn);
                ad = new NpgsqlDataAdapter(cmd);
                ad.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Lists manv and hoten for rows with duockham = '1' and trangthai = '1', in whatever order
        /// the database returns them.
        /// </summary>
        public DataTable GetDsBacSi()
        {
            dt = new DataTable();
            try
            {
                string s = " SELECT manv, (holot || ' ' || ten) as hoten FROM " + ClsTableName.tbl_dmnhanvien;
                s += " WHERE duockham = '1' AND trangthai = '1' ";
                cmd = new NpgsqlCommand(s, bsConn);
                ad = new NpgsqlDataAdapter(cmd);
                ad.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Returns the raw chuky value, so the caller gets whatever type the column holds;
        /// ExecuteScalar gives null when no row matches pMaNv and DBNull.Value when the column is
        /// null.
        /// </summary>
        public object GetChuKy(string pMaNv)
        {
            string s = " SELECT chuky FROM " + ClsTableName.tbl_dmnhanvien + " WHERE manv =:manv";
            cmd = new NpgsqlCommand(s, bsConn);
            cmd.Parameters.Add("manv", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaNv;

            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// A missing row (null) and a null hoten (DBNull, whose ToString is empty) both end up as
        /// an empty string.
        /// </summary>
        public string getHoTenBs(string pManv)
        {
            string s = " SELECT (holot || ' ' || ten) as hoten FROM " + ClsTableName.tbl_dmnhanvien + " WHERE manv =:manv";
            cmd = new NpgsqlCommand(s, bsConn);
            cmd.Parameters.Add("manv", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pManv;

            object obj = cmd.ExecuteScalar();
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// Writes dmnhanvien.Matkhau for the row keyed by manv inside its own transaction on
        /// bsConn. The method either returns true after Commit or rolls back and rethrows, so
        /// callers never receive false.
        /// </summary>
        public bool UpdatePass(IEntity entity)
        {
            bool resval = false;
            try
            {
                trans = bsConn.BeginTransaction();
                dmnhanvien = (DataAccess.Entities.DmNhanVien)entity;

                // arrField, arrType and the value array are matched by position, so manv and
                // matkhau must keep the same order in all three; manv is also passed as the key
                // column, and the table is named by the literal dmnhanvien.
                arrField = new string[] { "manv", "matkhau"};
                arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                PgUpdate("dmnhanvien", new string[] { "manv"}, arrField, arrType, new object[] { dmnhanvien.Manv, dmnhanvien.Matkhau }, trans);

                trans.Commit();
                resval = true;
            }
            catch (Exception ex)
            {
                // Rollback runs for any exception, not only Npgsql ones, and the exception is then
                // passed on.
                trans.Rollback();
                throw ex;
            }

            return resval;
        }

        /// <summary>
        /// Returns the chungtu rows of one manv whose ngaylap lies between pTuNgay and pDenNgay,
        /// with columns from the BN, NV, DK, NGH and CV joins. The query is a UNION of two SELECTs
        /// that differ in which rows they take and how ClsTableName.tbl_c_psdangky is matched: rows
        /// with an empty iddienbien or bant = 1 join on DK.makb, rows with a non-empty iddienbien
        /// and bant = 0 join on DK.maba. No row satisfies both WHERE clauses, and UNION also drops
        /// rows identical in every column.
        /// </summary>
        public DataTable GetChungTu(string pMadt, string pManv, DateTime pTuNgay, DateTime pDenNgay)
        {
            dt = new DataTable();
            try
            {
                string s = "";

                s += " SELECT sohd, ngayhd, ngaylap, CT.madt, CT.makh, CT.kho, tutruc, (case when CT.toatutruc = 1 then true else false end) as toatutruc, ";
                // gioitinh 0 maps to the first label and any other value, including null, to the
                // second.
                s += "          CT.mabn, BN.holot || ' ' || BN.ten as hotenbn,  (case when BN.gioitinh = 0 then 'Nữ' else 'Nam' end) as gioitinh, BN.diachi, ";
                s += "          CT.manv, NV.holot || ' ' || NV.ten as hotennv,   ";
                s += "          CT.madv, CT.maphong, CT.maicd, CT.kqcdoan, CT.maicdp, CT.kqcdoanp, CT.noitru, khole, thanhtien, ngayuong, ";
                s += "          CT.taikham, CT.dain, CT.chedoan, CT.sinhhoat, CT.ghichu, CT.boan, CT.benhnang, CT.tresot, CT.thobt, CT.phancm, CT.trekhat, CT.taikhoan, (case when CT.muangoai = 1 then true else false end) as muangoai,  ";
                // dvttuoi 1 and 2 map to the first two labels; every other value, including null,
                // gets the third.
                s += "          DK.tuoi, (case when dvttuoi =1 then 'Tuổi' when dvttuoi = 2 then 'Tháng' else 'Ngày' end) as dvttuoi,";
                // chon is a constant false column, not stored data.
                s += "          DK.hotenqh, DK.mathe, false as chon, NGH.tennghe, CV.tencv";

                s += " FROM " + ClsTableName.tbl_c_chungtu + " AS CT            ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON CT.mabn = BN.mabn     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV ON CT.manv = NV.manv     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS ICD ON CT.maicd = ICD.maicd      ";
                // This branch matches DK by makb; the second branch uses maba for the same join.
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS DK ON CT.mabn = DK.mabn and CT.makh = DK.makb ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS NGH ON BN.manghe = NGH.manghe     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv     ";
                // COALESCE makes a null kyhieu count as '' so such rows are kept instead of being
                // dropped by the != comparison.
                s += " WHERE COALESCE(CT.kyhieu,'') != 'TVT' ";
                s += " AND CT.xoa = 0";
                s += " AND CT.noitru = 0 ";
                s += " AND (COALESCE(CT.iddienbien, '') = '' OR CT.bant = 1)";
                // The madt filter is added only when pMadt is not an empty string; a null pMadt
                // also passes this test and becomes madt in ('') through SqlTextList.
                if (pMadt != "")
                {
                    s += "   AND CT.madt in (" +  SqlTextList(pMadt) + ")";
                }
                // :manv, :tungay and :denngay appear in both branches and are bound once below;
                // the bounds are inclusive timestamps, so a pDenNgay at midnight leaves out later
                // times on that day.
                s += " AND CT.manv = :manv";
                s += " AND CT.ngaylap >= :tungay";
                s += " AND CT.ngaylap <= :denngay";


                s += " UNION ";
                // UNION pairs columns by position, so this list must keep the same columns in the
                // same order as the first branch.
                s += " SELECT sohd, ngayhd, ngaylap, CT.madt, CT.makh, CT.kho, tutruc, (case when CT.toatutruc = 1 then true else false end) as toatutruc, ";
                s += "          CT.mabn, BN.holot || ' ' || BN.ten as hotenbn,  (case when BN.gioitinh = 0 then 'Nữ' else 'Nam' end) as gioitinh, BN.diachi, ";
                s += "          CT.manv, NV.holot || ' ' || NV.ten as hotennv,   ";
                s += "          CT.madv, CT.maphong, CT.maicd, CT.kqcdoan, CT.maicdp, CT.kqcdoanp, CT.noitru, khole, thanhtien, ngayuong, ";
                s += "          CT.taikham, CT.dain, CT.chedoan, CT.sinhhoat, CT.ghichu, CT.boan, CT.benhnang, CT.tresot, CT.thobt, CT.phancm, CT.trekhat, CT.taikhoan, (case when CT.muangoai = 1 then true else false end) as muangoai,  ";
                s += "          DK.tuoi, (case when dvttuoi =1 then 'Tuổi' when dvttuoi = 2 then 'Tháng' else 'Ngày' end) as dvttuoi,";
                s += "          DK.hotenqh, DK.mathe, false as chon, NGH.tennghe, CV.tencv";

                s += " FROM " + ClsTableName.tbl_c_chungtu + " AS CT            ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON CT.mabn = BN.mabn     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV ON CT.manv = NV.manv     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS ICD ON CT.maicd = ICD.maicd      ";
                s += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS DK ON CT.mabn = DK.mabn and CT.makh = DK.maba ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS NGH ON BN.manghe = NGH.manghe     ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv     ";
                s += " WHERE COALESCE(CT.kyhieu,'') != 'TVT'  ";
                s += " AND CT.xoa = 0 ";
                s += " AND CT.noitru = 0";
                // These take the non-empty iddienbien rows the first branch skips, provided bant =
                // 0; a non-empty iddienbien with bant null or any value other than 0 and 1 appears
                // in neither branch.
                s += " AND COALESCE(CT.iddienbien, '') != ''";
                s += " AND CT.bant = 0";
                // Same optional madt filter as the first branch, so both halves restrict the same
                // madt set.
                if (pMadt != "")
                {
                    s += "   AND CT.madt in (" + SqlTextList(pMadt) + ")";
                }
                s += " AND CT.manv = :manv";
                s += " AND CT.ngaylap >= :tungay";
                s += " AND CT.ngaylap <= :denngay";

                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add("manv", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pManv;
                cmd.Parameters.Add("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp).Value = pTuNgay;
                cmd.Parameters.Add("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp).Value = pDenNgay;
                ad = new NpgsqlDataAdapter(cmd);
                ad.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Returns the PS rows with sohd = pSoHD, xoa = 0 and loaixn = 'xbb' whose ngaylap falls on
        /// the calendar day of pNgayLap, ordered by stt. Any exception, not only Npgsql ones, makes
        /// it return null instead of a table, so callers must check for null.
        /// </summary>
        public DataTable GetThuoc(string pSoHD, DateTime pNgayLap)
        {
            dt = new DataTable();
            dt.TableName = "toathuoc";

            try
            {
                // thanhtien falls back to theodon times giaban when the stored value is null or 0;
                // theodon 3 and giaban 12000 give 36000. The alias soluong carries PS.theodon,
                // while the unqualified soluong column comes back as slcu.
                string s = " SELECT PS.mahh, TH.tenhh, TH.tenhc, TH.hamluong, TH.theodon, dvt, giavat, giaban, handung, PS.theodon as soluong, (case when COALESCE(PS.thanhtien, 0) = 0 then (PS.theodon * PS.giaban) else PS.thanhtien end) as thanhtien,";
                // tienvat uses the same fallback with giavat in place of giaban.
                s += "        (case when COALESCE(PS.tienvat, 0) = 0 then (PS.theodon * PS.giavat)else PS.tienvat end) as tienvat,";
                // trangthai and change start as a single space and sltanggiam as 0; they are
                // constants, not stored columns.
                s += "        cachuong, ' ' as trangthai, ' ' as change, solo, visa, ";
                s += "        soluong as slcu, 0 as sltanggiam, stt, PS.taikhoan, PS.giakc, PS.giabhyt, PS.thanhtienbhyt, PS.bhyt, PS.thuock, TH.dachat, COALESCE(TH.maloai, '') as maloai";

                s += " FROM " + ClsTableName.tbl_c_pshdxn + " AS PS ";
                // INNER JOIN leaves out PS rows whose mahh has no match in
                // ClsTableName.tbl_dmthuoc.
                s += " INNER JOIN " + ClsTableName.tbl_dmthuoc + " AS TH ";
                s += "      ON PS.mahh = TH.mahh ";
                s += " WHERE PS.sohd =:sohd AND PS.xoa = 0 AND PS.loaixn = 'xbb'";
                // Day, month and year come from pNgayLap and are written into the SQL text, so its
                // time part is ignored.
                s += " and   date_part('day', PS.ngaylap)   = " + pNgayLap.Day.ToString();
                s += " and   date_part('month', PS.ngaylap) = " + pNgayLap.Month.ToString();
                s += " and   date_part('year', PS.ngaylap)  = " + pNgayLap.Year.ToString();
                s += " ORDER BY stt ";

                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("sohd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoHD;
                ad = new NpgsqlDataAdapter(cmd);
                ad.Fill(dt);
            }
            catch
            {
                return null;
            }
            return dt;
        }
    }
}
