/*
 * Builds and runs one of five detail reports over rows of ClsTableName.tbl_c_chidinhcls joined to
 * tbl_dmbenhnhan and tbl_dmcls, and returns the rows as a DataTable named "chidinhclsct".
 * GetChiDinhCLSCt first passes each caller-built value list through CheckInList. pGroup then picks
 * the label column and sort order, and pBcQui picks between a month range within namkt and a date
 * range within thangkt. Value lists are pasted into IN clauses as text, while the dates, month
 * numbers and the period string go to the server as Npgsql parameters. The finished query is
 * placed in the inherited cmd field and run by a new adapter in da against bsConn, filling the dt
 * field that is returned.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using LibraryApp;
using DataAccess.Entities;
namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {

        /// <summary>
        /// Accepts one or more comma-separated items, each either a single-quoted string or an
        /// optionally negative decimal number, with whitespace allowed around items. Inside quotes
        /// a quote must be doubled and a backslash is refused. For example, "'A01', 'B''2', -3,
        /// 4.5" matches, while "'A01' 'B02'" (no comma), "'a\b'" and "1." do not. The ^ and $
        /// anchors make the whole string match, not just a prefix.
        /// </summary>
        private static readonly Regex InListPattern = new Regex(
            @"^\s*(?:'(?:[^'\\]|'')*'|-?\d+(?:\.\d+)?)\s*(?:,\s*(?:'(?:[^'\\]|'')*'|-?\d+(?:\.\d+)?)\s*)*$");

        /// <summary>
        /// Guards a list that is later concatenated into an IN (...) clause. Null or "" skips the
        /// check, in line with the "" tests in GetChiDinhCLSCt that drop the filter.
        /// Whitespace-only text such as "  " is not empty and fails the pattern, so it throws.
        /// pName becomes the exception's ParamName, so the caller can tell which argument was
        /// refused.
        /// </summary>
        private static void CheckInList(string pList, string pName)
        {
            if (!string.IsNullOrEmpty(pList) && !InListPattern.IsMatch(pList))
            {
                throw new ArgumentException("Invalid value list.", pName);
            }
        }

        /// <summary>
        /// pTuNgay and pDenNgay bound the window. pThangKT is bound as :namkt when pBcQui is true
        /// and as :thangkt otherwise. The four list arguments are ready-made IN lists such as
        /// "'P1','P2'", or "" for no filter. Layouts 1 to 5 return the same column names, but
        /// layout 1 puts soluong before dongia while the others put dongia first, so read columns
        /// by name rather than by position.
        /// </summary>
        public DataTable GetChiDinhCLSCt(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, int pGroup, string pLoaiClsTru, string pDonViHd, string pDoiTuong)
        {
            // All four lists are checked before any SQL is assembled, so a malformed list throws
            // ArgumentException outside the try below and no query runs. The dates and pThangKT
            // need no check because they travel as parameters.
            CheckInList(pMaPhong, "pMaPhong");
            CheckInList(pDoiTuong, "pDoiTuong");
            CheckInList(pLoaiClsTru, "pLoaiClsTru");
            CheckInList(pDonViHd, "pDonViHd");
            // A new DataTable replaces the dt field on each call, so rows from an earlier call
            // never mix into this result.
            dt = new DataTable();
            try
            {
                // strSql grows in a fixed order: SELECT list, joins, WHERE, optional list filters,
                // ORDER BY. Every fragment carries its own leading space, so any fragment added
                // later needs one too.
                string strSql = "";
                if (pGroup == 1)
                {
                    // Layout 1 labels each row with cd.mabn plus bn.holot and bn.ten, and sorts by
                    // cd.mabn, so rows sharing a label come out adjacent.
                    strSql = " SELECT ('Bệnh nhân: '|| cd.mabn || '-'||bn.holot || ' ' || bn.ten) as benhnhan, cd.mabn, cd.makb, (bn.holot || ' ' || bn.ten) as hotenbn,  ";
                    // tencls gets the suffix ' (Nữ)' when cls.gioitinh is '0' and ' (Nam)' when it
                    // is '1'; any other value, including NULL, leaves the name bare.
                    strSql += "   cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls, ";
                    strSql += "   cls.dvt, cd.soluong, cd.dongia, cd.thanhtien, cd.mienphi, cd.ngaykcb,";
                    // COALESCE turns a NULL dath into 0; dain is returned as stored.
                    strSql += "   COALESCE(cd.dath, 0) as dath, cd.dain,";
                    strSql += "   cd.maphong,";

                    // This setting decides how cd.thanhtien is split between the chuathu and dathu
                    // columns. Example: for thanhtien 100, dathu 0 and dain 1, this branch gives
                    // chuathu 0 and dathu 100, because dain = 1 alone counts as collected; the
                    // else branch gives chuathu 100 and dathu 0.
                    if (ClsThamSo.GetThamSo("mabvbh") == "77025")
                    {
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 0 and COALESCE(cd.dain, 0) = 0) then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 1 or COALESCE(cd.dain, 0) = 1) then cd.thanhtien else 0 end) as dathu";
                    }
                    else
                    {
                        // Only dathu decides here. A row whose dathu is neither 0 nor 1 after
                        // COALESCE lands in neither column, so chuathu + dathu can be less than
                        // thanhtien in either branch.
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 0 then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 1 then cd.thanhtien else 0 end) as dathu";
                    }
                    // The two INNER JOINs drop any cd row whose mabn has no match in
                    // tbl_dmbenhnhan or whose macls has no match in tbl_dmcls.
                    strSql = strSql + " FROM " + ClsTableName.tbl_c_chidinhcls + " as cd";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on cd.mabn = bn.mabn";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on cd.macls = cls.macls";
                    // Period mode uses only the month numbers of pTuNgay and pDenNgay as bounds on
                    // cd.thangkt, and compares pThangKT with cd.namkt; the days and years of both
                    // dates are ignored. Example: a From month of 4 and a To month of 6 keep
                    // thangkt values 4 through 6. A From month of 11 with a To month of 2 matches
                    // no row, since no value is both at least 11 and at most 2.
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;

                        strSql += " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
                        strSql += "       AND cd.namkt =:namkt";
                        // Every layout keeps only rows with xoa = 0, noitru = 0 and thanhtien > 0,
                        // so rows with zero or negative thanhtien never appear.
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        // Each list filter is added only when its string is not "". The text goes
                        // verbatim between the parentheses, which is why CheckInList runs first.
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            // pLoaiClsTru works as an exclusion list. Under SQL NOT IN, a row
                            // whose cls.maloai is NULL also fails the test and is dropped whenever
                            // this filter is present.
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            // pDonViHd keeps only makb values registered in tbl_c_psdangky for the
                            // listed madvhd within the same months and namkt. The subquery reuses
                            // :tuthang, :denthang and :namkt, so the single binding below serves
                            // both places.
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                            strSql += "                         and  namkt =:namkt )";
                        }
                        strSql += " ORDER BY  cd.mabn";

                        // The command is created only after strSql is final. tuthang and denthang
                        // are sent as Numeric and compared with the ::int cast of thangkt, and
                        // pThangKT is bound to :namkt in this mode.
                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // Date mode casts cd.ngaykcb to date, so both ends are whole inclusive
                        // days and a row stamped late on the day of pDenNgay is still kept.
                        // cd.thangkt must also equal pThangKT exactly.
                        strSql += " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
                        strSql += "       AND cd.thangkt =:thangkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            // In date mode the registration filter bounds ngaydk by the same dates
                            // and matches thangkt, instead of using month numbers and namkt.
                            strSql += "                         and (ngaydk::date) >=:tungay  AND (ngaydk::date) <=:denngay";
                            strSql += "                         and  thangkt =:thangkt )";
                        }
                        strSql += " ORDER BY  cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        // Binding as NpgsqlDbType.Date sends only the date part, so any time of
                        // day in pTuNgay or pDenNgay has no effect; pThangKT binds to :thangkt
                        // here.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else if (pGroup == 2)
                {
                    // Layout 2 labels rows with cd.manv plus nv.holot and nv.ten. An empty or NULL
                    // manv gets the fixed label 'Chỉ định tự do' instead.
                    strSql = " SELECT (case when COALESCE (cd.manv, '') = '' then 'Chỉ định tự do' else ('Nhân viên: '||cd.manv || '-'|| nv.holot || ' ' || nv.ten) end) as benhnhan, cd.mabn, cd.makb, (bn.holot || ' ' || bn.ten) as hotenbn,";
                    strSql += "   cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls,";
                    strSql += "   cls.dvt, cd.dongia, cd.soluong, cd.thanhtien, cd.mienphi, cd.ngaykcb,";
                    strSql += "   COALESCE(cd.dath, 0) as dath, cd.dain,";
                    strSql += "   cd.maphong,";

                    // Same two-way split of thanhtien as in layout 1, driven by the same setting.
                    if (ClsThamSo.GetThamSo("mabvbh") == "77025")
                    {
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 0 and COALESCE(cd.dain, 0) = 0) then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 1 or COALESCE(cd.dain, 0) = 1) then cd.thanhtien else 0 end) as dathu";
                    }
                    else
                    {
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 0 then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 1 then cd.thanhtien else 0 end) as dathu";
                    }
                    strSql = strSql + " FROM " + ClsTableName.tbl_c_chidinhcls + " as cd";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on cd.mabn = bn.mabn";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on cd.macls = cls.macls";
                    // The LEFT JOIN keeps cd rows whose manv has no match in tbl_dmnhanvien; only
                    // the label depends on nv.
                    strSql = strSql + " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " nv on cd.manv = nv.manv";
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;

                        // The period filters and list filters from here down match layout 1; only
                        // the joins, label and sort differ.
                        strSql += " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
                        strSql += "       AND cd.namkt =:namkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                            strSql += "                         and  namkt =:namkt )";
                        }
                        // Sorting by cd.manv and then cd.mabn keeps each staff label's rows
                        // together, with patients ordered inside each label.
                        strSql += " ORDER BY  cd.manv, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // Date-mode filters are the same as in layout 1, including the
                        // ngaydk-based registration subquery.
                        strSql += " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
                        strSql += "       AND cd.thangkt =:thangkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (ngaydk::date) >=:tungay  AND (ngaydk::date) <=:denngay";
                            strSql += "                         and  thangkt =:thangkt )";
                        }
                        strSql += " ORDER BY  cd.manv, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else if (pGroup == 3)
                {
                    // Layout 3 labels rows with the service's cls.kho plus kho.diengiai, so
                    // grouping follows a column of tbl_dmcls rather than of the order row.
                    strSql = " SELECT ('Kho: '||cls.kho || '-'|| kho.diengiai) as benhnhan, cd.mabn, cd.makb,(bn.holot || ' ' || bn.ten) as hotenbn,";
                    strSql += "    cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls,";
                    strSql += "    cls.dvt, cd.dongia, cd.soluong, cd.thanhtien, cd.mienphi, cd.ngaykcb,";
                    strSql += "   COALESCE(cd.dath, 0) as dath, cd.dain,";
                    strSql += "   cd.maphong,";
                    // The thanhtien split follows the same setting as the other layouts.
                    if (ClsThamSo.GetThamSo("mabvbh") == "77025")
                    {
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 0 and COALESCE(cd.dain, 0) = 0) then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 1 or COALESCE(cd.dain, 0) = 1) then cd.thanhtien else 0 end) as dathu";
                    }
                    else
                    {
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 0 then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 1 then cd.thanhtien else 0 end) as dathu";
                    }
                    strSql = strSql + " FROM " + ClsTableName.tbl_c_chidinhcls + " as cd";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on cd.mabn = bn.mabn";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on cd.macls = cls.macls";
                    // The LEFT JOIN keeps services whose kho has no row in tbl_dmkhocls.
                    strSql = strSql + " LEFT JOIN " + ClsTableName.tbl_dmkhocls + " kho on cls.kho = kho.kho";
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;

                        // The filters match the earlier layouts; only the ORDER BY below differs.
                        strSql += " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
                        strSql += "       AND cd.namkt =:namkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                            strSql += "                         and  namkt =:namkt )";
                        }
                        // The sort key cls.kho matches the label, so rows from one kho stay
                        // contiguous.
                        strSql += " ORDER BY cls.kho, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // Date mode here uses the same conditions and parameter names as the other
                        // layouts.
                        strSql += " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
                        strSql += "       AND cd.thangkt =:thangkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (ngaydk::date) >=:tungay  AND (ngaydk::date) <=:denngay";
                            strSql += "                         and  thangkt =:thangkt )";
                        }
                        strSql += " ORDER BY cls.kho, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else if (pGroup == 4)
                {
                    // Layout 4 groups by cd.taikhoan, which is matched to tbl_dmnhanvien on
                    // taikhoan rather than manv. The label also appends luot.sobn, the count
                    // produced by the derived table built below.
                    strSql = " SELECT (case when COALESCE (cd.taikhoan, '') = '' then 'Chỉ định tự do' else ('Nhân viên: '||cd.taikhoan || '-'|| nv.holot || ' ' || nv.ten || ' (Số lượt: ' ||luot.sobn ||')') end) as benhnhan, cd.mabn, cd.makb, (bn.holot || ' ' || bn.ten) as hotenbn,";
                    strSql += "     cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls, ";
                    strSql += "     cls.dvt, cd.dongia, cd.soluong, cd.thanhtien, cd.mienphi, cd.ngaykcb,";
                    strSql += "     COALESCE(cd.dath, 0) as dath, cd.dain,";
                    strSql += "     cd.maphong,";
                    // The thanhtien split is unchanged from the other layouts.
                    if (ClsThamSo.GetThamSo("mabvbh") == "77025")
                    {
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 0 and COALESCE(cd.dain, 0) = 0) then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 1 or COALESCE(cd.dain, 0) = 1) then cd.thanhtien else 0 end) as dathu";
                    }
                    else
                    {
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 0 then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 1 then cd.thanhtien else 0 end) as dathu";
                    }
                    strSql = strSql + " FROM " + ClsTableName.tbl_c_chidinhcls + " as cd";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on cd.mabn = bn.mabn";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on cd.macls = cls.macls";
                    strSql = strSql + " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " nv on cd.taikhoan = nv.taikhoan";
                    // The derived table luot counts, for each taikhoan, the distinct
                    // taikhoan||makb strings, which amounts to the distinct makb values under that
                    // account. Example: rows (T1, K1), (T1, K1) and (T1, K2) give sobn 2 for T1.
                    strSql = strSql + " left join (select taikhoan, count(distinct taikhoan||makb) as sobn from " + ClsTableName.tbl_c_chidinhcls;

                    // The subquery repeats the window, the xoa, noitru and thanhtien conditions,
                    // and the madt and maphong lists, but not the pLoaiClsTru or pDonViHd filters.
                    // So sobn can count makb values whose rows the outer query later removes.
                    if (pBcQui)
                    {
                        // These placeholders are the same named parameters bound after the outer
                        // WHERE is built, so the subquery and the outer query see identical
                        // values.
                        strSql += " WHERE (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                        strSql += "       AND namkt =:namkt";
                        strSql += "       AND xoa = 0 AND noitru = 0 and thanhtien > 0 ";
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND madt in (" + pDoiTuong + ")";
                        }
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND maphong in (" + pMaPhong + ")";
                        }
                    }
                    else
                    {
                        strSql += " WHERE (ngaykcb :: date) >=:tungay  AND (ngaykcb :: date) <=:denngay";
                        strSql += "       AND thangkt =:thangkt";
                        strSql += "       AND xoa = 0 AND noitru = 0 and thanhtien > 0 ";
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND madt in (" + pDoiTuong + ")";
                        }
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND maphong in (" + pMaPhong + ")";
                        }
                    }
                    // GROUP BY taikhoan gives one row per account, and the join on taikhoan
                    // attaches that count to every outer row of the account.
                    strSql += " group by taikhoan) as luot";
                    strSql += " on cd.taikhoan = luot.taikhoan ";
                    // The outer filter below is built after the derived table, with the same
                    // names, so one set of parameters covers the whole statement.
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;

                        strSql += " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
                        strSql += "       AND cd.namkt =:namkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                            strSql += "                         and  namkt =:namkt )";
                        }
                        // Sorting by cd.taikhoan matches the label key of this layout.
                        strSql += " ORDER BY  cd.taikhoan, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // In date mode both the derived table and the outer query rely on :tungay,
                        // :denngay and :thangkt.
                        strSql += " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
                        strSql += "       AND cd.thangkt =:thangkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (ngaydk::date) >=:tungay  AND (ngaydk::date) <=:denngay";
                            strSql += "                         and  thangkt =:thangkt )";
                        }
                        strSql += " ORDER BY  cd.taikhoan, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else if (pGroup == 5)
                {
                    // Layout 5 picks the label in priority order: a non-empty cd.manoigt with
                    // gt.noigt, then a non-empty cd.manv with the staff name, then the fixed text
                    // 'Tự đến'. Example: a row with manoigt '' and manv set is labelled by that
                    // manv.
                    strSql = " SELECT (case when COALESCE (cd.manoigt, '') = '' then (case when COALESCE(cd.manv, '') = '' then 'Tự đến' else ('Nhân viên: '||cd.manv || '-'|| nv.holot || ' ' || nv.ten) end) else ('Giới thiệu: '||cd.manoigt || '-'|| gt.noigt) end) as benhnhan, cd.mabn, cd.makb, (bn.holot || ' ' || bn.ten) as hotenbn,";
                    strSql += "     cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls, ";
                    strSql += "     cls.dvt, cd.dongia, cd.soluong, cd.thanhtien, cd.mienphi, cd.ngaykcb,";
                    strSql += "     COALESCE(cd.dath, 0) as dath, cd.dain,";
                    strSql += "     cd.maphong,";
                    // The thanhtien split follows the same setting.
                    if (ClsThamSo.GetThamSo("mabvbh") == "77025")
                    {
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 0 and COALESCE(cd.dain, 0) = 0) then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when (COALESCE(cd.dathu, 0) = 1 or COALESCE(cd.dain, 0) = 1) then cd.thanhtien else 0 end) as dathu";
                    }
                    else
                    {
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 0 then cd.thanhtien else 0 end) as chuathu,";
                        strSql += "   (case when COALESCE(cd.dathu, 0) = 1 then cd.thanhtien else 0 end) as dathu";
                    }
                    strSql = strSql + " FROM " + ClsTableName.tbl_c_chidinhcls + " as cd";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on cd.mabn = bn.mabn";
                    strSql = strSql + " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on cd.macls = cls.macls";
                    strSql = strSql + " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " nv on cd.manv = nv.manv";
                    // The LEFT JOIN keeps rows whose manoigt has no match in tbl_dmnoigt.
                    strSql = strSql + " LEFT JOIN " + ClsTableName.tbl_dmnoigt + " gt on cd.manoigt = gt.manoigt";
                    // Period-mode filters are identical to the other layouts.
                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;

                        strSql += " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
                        strSql += "       AND cd.namkt =:namkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (thangkt::int) >=:tuthang  AND (thangkt::int) <=:denthang";
                            strSql += "                         and  namkt =:namkt )";
                        }
                        // Sorting is by cd.manoigt and then cd.mabn only. Within the block of rows
                        // with an empty manoigt, rows labelled by manv are therefore ordered by
                        // mabn, not grouped by manv.
                        strSql += " ORDER BY  cd.manoigt, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // Date-mode filters are identical to the other layouts.
                        strSql += " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
                        strSql += "       AND cd.thangkt =:thangkt";
                        strSql += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
                        if (pMaPhong != "")
                        {
                            strSql = strSql + "       AND cd.maphong in (" + pMaPhong + ")";
                        }
                        if (pDoiTuong != "")
                        {
                            strSql = strSql + "   AND cd.madt in (" + pDoiTuong + ")";
                        }
                        if (pLoaiClsTru != "")
                        {
                            strSql = strSql + " AND cls.maloai not in (" + pLoaiClsTru + ")";
                        }
                        if (pDonViHd != "")
                        {
                            strSql += " AND cd.makb  in (";
                            strSql = strSql + "                        select makb from " + ClsTableName.tbl_c_psdangky;
                            strSql = strSql + "                        where madvhd in (" + pDonViHd + ")";
                            strSql += "                         and (ngaydk::date) >=:tungay  AND (ngaydk::date) <=:denngay";
                            strSql += "                         and  thangkt =:thangkt )";
                        }
                        strSql += " ORDER BY  cd.manoigt, cd.mabn";

                        cmd = new NpgsqlCommand(strSql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                // The chosen branch has left its command in cmd. Fill opens bsConn if it is closed
                // and closes it again afterwards, and leaves an already open connection open.
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                // The table name is set before Fill, so the returned table always carries
                // "chidinhclsct", even when no rows match.
                dt.TableName = "chidinhclsct";
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                // Only NpgsqlException is caught, and it is thrown again, so database errors still
                // reach the caller. The ArgumentException from CheckInList is raised before the
                // try and never passes through here.
                throw e;
            }
            // On success dt holds every matching row, possibly none, and the same instance stays
            // in the dt field until the next call replaces it.
            return dt;
        }
    }
}
