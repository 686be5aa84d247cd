/*
 * Assembles one large PostgreSQL SELECT, runs it through Npgsql and returns the result as a
 * DataTable named sokhambenh, built from visits and qt entries dated within a range. GetSoKhamBenh
 * first rewrites the room and group lists with BuildSkbInList, builds a shared age filter and
 * several SQL fragments from settings read through ClsThamSo, then builds four parenthesised
 * sub-selects: two over kb rows split by whether sohd is set, and two over qt entries split by
 * kb.bant. Each sub-select left-joins aggregated text for procedures, other orders and drugs, and
 * pThongKe decides which sub-selects are joined with UNION ALL. A non-empty room list selects a
 * second, parallel set of four sub-selects that also limit every source table to those rooms. The
 * table, command and adapter are class members dt, cmd and da, so each call replaces the ones left
 * by the previous call.
 */
using LibraryApp;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;

namespace DataAccess.Adapters {
    public partial class DmBenhNhanAdapter : PgFunctions {

        /// <summary>
        /// get so kham benh theo cac tieu chi: ngay kham
        /// </summary>
        public DataTable GetSoKhamBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pNamKT, int pPtTtSkb, string pDoiTuong, int pKeySkb,
            bool pLoaiTruClsNoiTru, int pHdTheSkb, bool pLoaiTruClsKhongThanh, string pThongKe, bool pLoaiVT0Phi, bool pLoaiVTPhi, bool pLoaiBnNv, bool pLoaiToaMuaNgoai,
            bool pTheoDoTuoi, int pTuoiTu, int pTuoiDen, bool pLoaiTruThuocKhongThanh, bool pLoaiTruClsThanh) {
            // mabvbh is read once and compared by exact string equality throughout: 92017 enables
            // the tt05 drug-label switch, four codes print mathe bare, 96151 fills cdoantd from
            // kb.lydo, 92004 and 79029 always print order quantities, and 83300 narrows the qt
            // source in the all-rooms branch. Any other value takes the default fragment at each
            // of those points.
            string mabvbh = ClsThamSo.GetThamSo("mabvbh");
            // dt is not a local: it, cmd and da are members of the class, so each call starts a
            // fresh empty table here and overwrites whatever a previous call left. This same dt
            // object is what the method returns.
            dt = new DataTable();
            // Both lists are rewritten into quoted SQL literals before any test reads them,
            // because they are later spliced straight into IN (...) clauses. An empty string stays
            // empty, so the pMaPhong == "" test below still selects the all-rooms query; for
            // example "P01,P02" becomes E'P01',E'P02'.
            pMaPhong = BuildSkbInList(pMaPhong);
            pDoiTuong = BuildSkbInList(pDoiTuong);
            // sqlWhere collects the optional age filter once and is appended to the WHERE of all
            // four sub-selects in either branch. It names the alias dk, so every sub-select must
            // keep dk bound to the registration table; its :tuthang, :denthang, :tutuoi and
            // :dentuoi placeholders are bound only after the whole statement is built.
            string sqlWhere = "";
            #region TheoDoTuoi
            // The age range is split at 7 into three shapes. tuthang and denthang are later bound
            // to pTuoiTu * 12 and pTuoiDen * 12, tutuoi and dentuoi to the raw values; in every
            // shape the lower bound is inclusive and the upper bound exclusive, so a row whose
            // tuoi equals the upper bound is left out.
            if (pTheoDoTuoi == true) {
                // Both ends below 7: only dk.dvttuoi 2 and 3 rows can pass, and dk.tuoi for
                // dvttuoi 2 is compared with the times-twelve values. For pTuoiTu = 2 and pTuoiDen
                // = 5 the test becomes dvttuoi = 2 AND tuoi >= 24 AND tuoi < 60.
                if (pTuoiTu < 7 && pTuoiDen < 7) {
                    if (pTuoiTu == 0) {
                        // A zero lower bound admits every dvttuoi 3 row with no age check at all,
                        // plus dvttuoi 2 rows below denthang; with pTuoiDen = 1 that is tuoi < 12.
                        sqlWhere += "   AND (dk.dvttuoi = 3 OR (dk.dvttuoi = 2 AND tuoi < :denthang))";
                    } else {
                        sqlWhere += "   AND (dk.dvttuoi = 2 AND dk.tuoi >= :tuthang AND dk.tuoi < :denthang)";
                    }
                } else if (pTuoiTu < 7 && pTuoiDen >= 7) {
                    if (pTuoiTu == 0) {
                        // With a zero lower bound every dvttuoi 2 and 3 row passes unchecked and
                        // only dvttuoi 1 rows are bounded, by tuoi below dentuoi.
                        sqlWhere += "   AND (dk.dvttuoi = 3 OR dk.dvttuoi = 2 OR (dk.dvttuoi = 1 AND dk.tuoi < :dentuoi)) ";
                    } else {
                        sqlWhere += "   AND ((dk.dvttuoi = 2 AND dk.tuoi >= :tuthang) OR (dk.dvttuoi = 1 AND dk.tuoi <  :dentuoi)) ";
                    }
                } else {
                    // Every other combination lands here, including pTuoiTu >= 7 with pTuoiDen <
                    // 7, where tuoi >= tutuoi and tuoi < dentuoi can never both hold and nothing
                    // matches. Only dvttuoi 1 rows are considered; for 10 to 20 the filter is tuoi
                    // >= 10 AND tuoi < 20.
                    sqlWhere += "   AND dk.dvttuoi = 1 AND dk.tuoi >= :tutuoi AND dk.tuoi <  :dentuoi ";
                }
            }
            #endregion

            // keySkb is a SQL expression, not a value: it is concatenated onto the patient name in
            // every sub-select's tenbn. pKeySkb 1 appends bn.mabn in brackets, 2 appends dk.makb,
            // and any other value appends the empty literal ''. For holot H, ten T and mabn 123,
            // option 1 gives 'H T (123)'.
            string keySkb = "''";
            if (pKeySkb == 1) keySkb = "' (' || bn.mabn || ')'"; else if (pKeySkb == 2) keySkb = "' (' || dk.makb || ')'";
            // Prefixing "0" lets an empty or null setting parse as 0 instead of throwing: "" gives
            // "0", "1" gives "01" = 1, "12" gives 12. A setting such as "x" or "-1" still throws
            // FormatException, and does so before the try block below. Any non-zero value makes
            // every two-level aggregate in the all-rooms branch append 'Chỉ định: ' and the
            // ordering staff name to each group's text.
            int bacsiLayDonThuoc = Convert.ToInt32("0" + ClsThamSo.GetThamSo("skb.bacsi"));
            string hienThi = "";
            // hienThi is the drug-label select item spliced into every THUOC subquery; it always
            // ends in 'as thuoc', which the outer aggregate reads. Only when mabvbh is 92017 does
            // the tt05 setting choose among label layouts; every other site gets the layout set in
            // the else arm.
            if (mabvbh == "92017") {
                // The cases differ only in which of tenhh, tenhc and hamluong appear and how they
                // are bracketed; each ends with hd.theodon cast to int, the unit dvt and '; ' so
                // the aggregate can run labels together. A tt05 value outside 0 to 9 matches no
                // case and leaves hienThi as the empty string.
                switch (ClsThamSo.GetThamSo("tt05")) {
                    case "0":
                        // Cases 0 and 1 produce the same text as the default for other sites,
                        // tenhh followed by the bracketed quantity and unit: tenhh A, theodon 2
                        // and dvt v give 'A (2 v); '.
                        hienThi = " current.sumtext(thuoc.tenhh || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "1":
                        hienThi = " current.sumtext(thuoc.tenhh || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "2":
                        // Case 2 leads with tenhc and brackets tenhh after it, giving 'C (H) (2
                        // u); ' for tenhc C, tenhh H and two units of u.
                        hienThi = " current.sumtext(thuoc.tenhc || ' (' || thuoc.tenhh||')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "3":
                        // Case 3 puts hamluong after tenhh with a space between them, so tenhh H
                        // with hamluong 5 prints 'H 5 (2 u); '.
                        hienThi = " current.sumtext(thuoc.tenhh || ' ' || thuoc.hamluong || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "4":
                        hienThi = " current.sumtext(thuoc.tenhc || ' ' || thuoc.hamluong || ' (' || thuoc.tenhh || ')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "5":
                        hienThi = " current.sumtext(thuoc.tenhc ||  ' (' || thuoc.tenhh || ' ' || thuoc.hamluong || ')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "6":
                        hienThi = " current.sumtext(thuoc.tenhh ||  ' (' || thuoc.tenhc || ')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "7":
                        // Case 7 joins tenhh and hamluong with no separator, so H and 5 print as
                        // 'H5', followed by tenhc in brackets and then the quantity.
                        hienThi = " current.sumtext(thuoc.tenhh || thuoc.hamluong || ' (' || thuoc.tenhc || ')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "8":
                        hienThi = " current.sumtext(thuoc.tenhh ||  ' (' || thuoc.tenhc || ' ' || thuoc.hamluong || ')' || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                    case "9":
                        hienThi = " current.sumtext(thuoc.tenhc ||  ' (' || thuoc.tenhh || ')' || ' ' || thuoc.hamluong  || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
                        break;
                }
            } else {
                // Every site other than 92017 uses this layout, identical to tt05 cases 0 and 1.
                // Because it is decided once here, all THUOC subqueries in both branches share one
                // label format.
                hienThi = " current.sumtext(thuoc.tenhh || ' (' || (hd.theodon :: int) || ' ' || thuoc.dvt || ')'|| '; ') as thuoc ";
            }
            // Only NpgsqlException is caught, and it is rethrown at once; other exceptions raised
            // while the statement is built or filled pass straight out as well.
            try {
                // An empty room list selects the all-rooms query; a non-empty list selects the
                // parallel query below, which adds maphong IN (...) filters on kb, qt, hd and cd
                // and drops the per-staff aggregation level. Only the empty string counts as empty
                // here.
                if (pMaPhong == "") {


                    // The four parts are built independently and joined at the end. strsql holds
                    // the third part while it is built and is then reused for the final statement,
                    // so the assembly step reads it before overwriting it.
                    string strsql = "";
                    string strsql1 = "";
                    string strsql_kb_nt = "";
                    string strsql1_kb_nt = "";
                    // Part one lists kb visits that carry a sohd and whose maba does not start
                    // with N. Each part is wrapped in parentheses because PostgreSQL accepts an
                    // ORDER BY inside a UNION ALL branch only when the branch is parenthesised.
                    // ngaykcb is the date from dk.ngaydk, while ngaykcb_full keeps kb.ngaykcb with
                    // its time.
                    strsql1 += "(SELECT kb.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql1 += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    // tenbn joins holot and ten with a space and then the keySkb suffix; under
                    // PostgreSQL's || a NULL holot or ten makes tenbn NULL, while bn.holot and
                    // bn.ten are also returned as separate columns.
                    strsql1 += " bn.holot, bn.ten, (bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    // Age goes into exactly one of tuoinam or tuoinu, chosen by bn.gioitinh 1 or
                    // 0, with a single space in the other; any other gioitinh leaves both as a
                    // space. dk.tuoi is cast to int then text and followed by 'Th' for dvttuoi 2,
                    // 'Ng' for 3 or nothing, so tuoi 5 with dvttuoi 2 and gioitinh 0 gives tuoinu
                    // '5 Th' and tuoinam ' '.
                    strsql1 += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql1 += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu, bn.diachi,";
                    // pHdTheSkb 1 appends dk.mabvdk and an expiry from dk.ngaykt formatted
                    // dd/MM/yyyy to a non-empty mathe, giving 'M-B Hết hạn: ' followed by the
                    // date. An empty mathe is returned unchanged; a NULL mathe makes the
                    // comparison NULL, so the ELSE returns NULL.
                    if (pHdTheSkb == 1) {
                        strsql1 += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk || ' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe, ";
                    } else {
                        // For these four mabvbh codes, when pHdTheSkb is not 1, mathe is printed
                        // bare; every other site gets mathe joined to mabvdk with a hyphen when
                        // mathe is non-empty.
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql1 += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql1 += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe, ";
                        }
                    }
                    // Only site 96151 fills the cdoantd column from kb.lydo; elsewhere the
                    // unqualified cdoantd column is selected. The alias stays cdoantd either way,
                    // so the UNION ALL columns still line up.
                    if (mabvbh == "96151")
                        strsql1 += "  kb.lydo as cdoantd,";
                    else
                        strsql1 += "  cdoantd,";
                    // kqcdoan appends '/ ' and kb.kqcdoanp only when the latter is neither NULL
                    // nor empty: 'A' with 'B' gives 'A/ B', 'A' with '' gives 'A'. A NULL
                    // kb.kqcdoan still makes the whole value NULL.
                    strsql1 += "  noigt, (kb.kqcdoan || (case when kb.kqcdoanp is null then '' when kb.kqcdoanp = '' then '' else '/ ' || kb.kqcdoanp end)) as kqcdoan, kb.maicd, kb.maicdp,";
                    // The outcome columns hold 'X' or ''. nhapvien marks dakham 5 or maxt '07';
                    // chuyenvien and chuyentd both need dakham 6 and differ by maxt '03' versus
                    // '14'; ratoa needs dakham 1 to 3 with maxt not '07'. The four conditions
                    // exclude each other, so at most one is X on a row: dakham 6 with maxt '07'
                    // sets nhapvien alone.
                    strsql1 += " (case when (kb.dakham = 5 or kb.maxt = '07') then 'X' else '' end) as nhapvien,";
                    strsql1 += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql1 += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    // A NULL maxt makes the != '07' test NULL, so ratoa stays empty for it even
                    // when dakham is 1 to 3.
                    strsql1 += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql1 += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    // thuphi and mienphi come from the group table's bhyt values 0 and 3, while
                    // the column aliased bhyt is derived from kb.tinhtrang = 0, not from dt.
                    strsql1 += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql1 += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql1 += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    // The flag tests PTTT.thuthuat != ''. When the PTTT join finds no row the
                    // value is NULL, the comparison is NULL, and the CASE yields '' rather than
                    // 'X'.
                    strsql1 += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    // tenthuoc starts with the procedure text (pPtTtSkb 1), procedure plus
                    // other-order text (any other non-zero value) or nothing (0). The second arm
                    // reads CLS, which is joined below only when pPtTtSkb equals 2, so these two
                    // tests must change together.
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql1 += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql1 += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql1 += " ''";
                    }
                    // '\n' is a C# newline embedded in the SQL literal, so the drugs start on a
                    // new line of the cell. THUOC.thuoc is wrapped in COALESCE because in
                    // PostgreSQL, || with NULL yields NULL, so a visit with no matching drug row
                    // keeps the text before the newline.
                    strsql1 += " ||'\n' || COALESCE(THUOC.thuoc, '') ";
                    strsql1 += " as tenthuoc, ";
                    // These columns close the select list. All four parts must return the same
                    // number of columns in the same order with compatible types, because UNION ALL
                    // matches columns by position, not by name.
                    strsql1 += "  nghe.tennghe, dantoc.tendt as tendantoc, kb.lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    // The INNER joins drop any visit lacking a registration row, a kb row with xoa
                    // 0 (a NULL xoa counts as 0), a dt row or a ph row; the LEFT joins that follow
                    // keep the visit when the nv, nghe, dantoc or chucvu lookup finds nothing.
                    strsql1 += " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk  ON bn.mabn = dk.mabn ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON (dk.mabn =kb.mabn AND dk.makb = kb.makb)  and COALESCE(kb.xoa, 0) = 0";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON kb.maphong = ph.maphong ";
                    // When no nv row matches, nv.holot || ' ' || nv.ten is NULL, so bacsi is NULL
                    // for that visit rather than a blank string.
                    strsql1 += " LEFT JOIN  " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv ";
                    strsql1 += " LEFT JOIN  " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql1 += " LEFT JOIN  " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql1 += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    // PTTT aggregates cd orders per (mabn, makb, maphong) in two levels: the inner
                    // select builds one text per visit and ordering staff member, the outer select
                    // combines those per visit. With that split, the optional 'Chỉ định:' suffix
                    // names each staff member once, after that member's own items.
                    strsql1 += " LEFT JOIN ";
                    strsql1 += " ( ";
                    strsql1 += " select pt.mabn, pt.makb, pt.maphong,";
                    // With skb.bacsi at 0 the outer level only combines the inner texts; otherwise
                    // each inner text gets 'Chỉ định: ', the staff name and '; ' before combining.
                    // A NULL staff name makes that inner piece NULL under ||.
                    if (bacsiLayDonThuoc == 0) {
                        strsql1 += " current.sumtext(pt.thuthuat) as thuthuat";
                    } else {
                        strsql1 += " current.sumtext(pt.thuthuat || 'Chỉ định: ' || pt.bacsi || '; ') as thuthuat";
                    }
                    strsql1 += " from (";
                    // Sites 92004 and 79029 always print the quantity and unit; elsewhere they
                    // appear only when soluong exceeds 1. With tencls T and dvt u, soluong 2 gives
                    // 'T (2 u); ' everywhere, while soluong 1 gives 'T; ' here and 'T (1 u); ' at
                    // those two sites.
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql1 += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql1 += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    // The kho restriction sits in the LEFT JOIN's ON clause, so cd rows whose item
                    // lies outside kho PT or TT are still kept, with NULL cls columns; their text
                    // expression is then NULL under ||.
                    strsql1 += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql1 += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                    // Orders count only if xoa is 0, dongia is above zero and the date is within
                    // the inclusive range; casting ngaykcb to date drops the time, so an order
                    // late on the end day still qualifies.
                    strsql1 += "   WHERE cd.xoa = 0";
                    strsql1 += "   AND cd.dongia > 0 ";
                    strsql1 += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql1 += "   AND (cd.ngaykcb :: date) <=:denngay";
                    // COALESCE turns a NULL maba into '', which passes the not-like test, so
                    // orders with no maba are kept along with any maba not starting with N.
                    strsql1 += "   AND COALESCE(cd.maba,'') not like 'N%'";
                    // pLoaiBnNv narrows this to maba empty or NULL; the same flag is applied to
                    // cd, hd and kb in this part, so the joined texts and the visit rows follow
                    // one rule.
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(cd.maba,'') = ''";
                    }
                    if (pLoaiTruClsNoiTru) {
                        strsql1 += "   AND cd.noitru = 0";
                    }
                    // The two bhyt flags combine into one equality here: both set keeps bhyt 2,
                    // pLoaiTruClsKhongThanh alone keeps 1, pLoaiTruClsThanh alone keeps 0, neither
                    // adds no test. The single & evaluates both bools, which gives the same answer
                    // as && for these plain values.
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql1 += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql1 += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1 += "    AND cd.bhyt = 0";
                        }
                    }
                    // Grouping by staff name as well as by visit key gives one inner row per visit
                    // per ordering staff member; the outer group by then folds those into one row
                    // per visit.
                    strsql1 += "   group by cd.mabn, cd.makb, cd.maphong , nv.holot,  nv.ten";
                    strsql1 += "    ) as pt";
                    // Groups whose combined text is NULL or empty are discarded before the outer
                    // aggregation, so a visit whose orders produced no text gets no PTTT row and
                    // its flag stays empty.
                    strsql1 += "   where COALESCE(pt.thuthuat, '') != ''";
                    strsql1 += "   group by pt.mabn, pt.makb, pt.maphong ";
                    // The join needs mabn, makb and maphong to match, so an order placed under a
                    // room other than the visit's kb.maphong does not appear on that visit.
                    strsql1 += "  ) AS PTTT  ON kb.mabn = PTTT.mabn and kb.makb = PTTT.makb and kb.maphong = PTTT.maphong";
                    // CLS is built only for pPtTtSkb 2. It has the same two-level shape as PTTT
                    // but selects the other items: those outside kho KB, GB, DV, PT and TT.
                    if (pPtTtSkb == 2) {
                        strsql1 += " LEFT JOIN ";
                        strsql1 += " ( ";
                        strsql1 += " select cls.mabn, cls.makb, cls.maphong,";
                        if (bacsiLayDonThuoc == 0) {
                            strsql1 += " current.sumtext(cls.canlamsang) as canlamsang";
                        } else {
                            strsql1 += " current.sumtext(cls.canlamsang || 'Chỉ định: ' || cls.bacsi || '; ') as canlamsang";
                        }
                        strsql1 += " from (";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql1 += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                        strsql1 += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql1 += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        // Items with laybo 0 are kept; items with laybo 1 only when macha is empty
                        // or NULL. Like the kho list, these tests sit in the ON clause, so
                        // non-matching cd rows stay with NULL cls columns.
                        strsql1 += "                 and (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql1 += "                 and cls.kho <> 'KB' and cls.kho <> 'GB' and cls.kho <> 'DV' and cls.kho <> 'PT' and cls.kho <> 'TT'";
                        strsql1 += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                        strsql1 += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                        strsql1 += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql1 += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql1 += "   AND COALESCE(cd.maba,'') not like 'N%'";
                        if (pLoaiBnNv) {
                            strsql1 += "   AND COALESCE(cd.maba,'') = ''";
                        }
                        if (pLoaiTruClsNoiTru) {
                            strsql1 += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql1 += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1 += "    AND cd.bhyt = 0";
                        }
                        strsql1 += "   group by cd.mabn, cd.makb, cd.maphong, nv.holot,  nv.ten";
                        strsql1 += "    ) as cls";
                        strsql1 += "   where COALESCE(cls.canlamsang, '') != ''";
                        strsql1 += "   group by cls.mabn, cls.makb, cls.maphong ";
                        strsql1 += "  ) AS CLS  ON kb.mabn = CLS.mabn and kb.makb = CLS.makb and kb.maphong = CLS.maphong";
                    }
                    // THUOC aggregates hd lines per (mabn, makh, maphong), again in two levels so
                    // the optional staff suffix follows each staff member's lines; the staff is
                    // reached through the matching ct row, not through hd directly.
                    strsql1 += " LEFT JOIN ";
                    strsql1 += " ( ";
                    strsql1 += " select hd.mabn, hd.makh, hd.maphong,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql1 += " current.sumtext(hd.thuoc) as thuoc";
                    } else {
                        strsql1 += " current.sumtext(hd.thuoc || 'Chỉ định: ' || hd.bacsi || '; ') as thuoc";
                    }
                    strsql1 += " from (";
                    // hienThi supplies the per-line label aliased thuoc; the outer select reads it
                    // as hd.thuoc because this inner select is itself aliased hd.
                    strsql1 += "   select hd.mabn, hd.makh, hd.maphong, " + hienThi;
                    strsql1 += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql1 += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql1 += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    // ct.xoa = 0 sits in the ON clause, so an hd line whose ct row has another xoa
                    // value, or has no ct row at all, still counts, only without a staff name.
                    strsql1 += "   left join " + ClsTableName.tbl_c_chungtu + " AS ct ON hd.sohd = ct.sohd and hd.mabn = ct.mabn and hd.makh = ct.makh and ct.xoa = 0 ";
                    strsql1 += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON ct.manv = nv.manv";
                    strsql1 += "   where hd.xoa = 0 ";
                    strsql1 += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql1 += "       and (hd.ngaylap :: date) <=:denngay";
                    // Only lines with noitru 0 and a maba not starting with N are listed in this
                    // part; the dates and noitru are tested on hd itself.
                    strsql1 += "       and hd.noitru = 0 ";
                    strsql1 += "       and COALESCE(hd.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(hd.maba,'') = ''";
                    }
                    // pLoaiVT0Phi and pLoaiVTPhi each exclude one loaitoa, 1 or 2, of kyhieu 'TVT'
                    // lines; setting both excludes both kinds and leaves other kyhieu values
                    // untouched. pLoaiToaMuaNgoai keeps only muangoai 0 lines.
                    if (pLoaiVT0Phi) {
                        strsql1 += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql1 += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql1 += "   and hd.muangoai = 0    ";
                    }
                    // pLoaiTruThuocKhongThanh keeps only hd lines with bhyt 1; unlike the cd
                    // flags, no flag here keeps bhyt 0 lines.
                    if (pLoaiTruThuocKhongThanh) {
                        strsql1 += "   and hd.bhyt = 1    ";
                    }
                    // The inner select groups per visit, room and staff name; the outer select
                    // then groups per visit and room, leaving one THUOC row for each (mabn, makh,
                    // maphong).
                    strsql1 += "         group by hd.mabn, hd.makh, hd.maphong, nv.holot,  nv.ten";
                    strsql1 += "    ) as hd";
                    strsql1 += "   group by hd.mabn, hd.makh, hd.maphong ";
                    // hd holds the visit key in makh, so THUOC.makh is matched with dk.makb; the
                    // room must match kb.maphong as well.
                    strsql1 += "  ) AS THUOC ON dk.mabn = THUOC.mabn and dk.makb = THUOC.makh and kb.maphong = THUOC.maphong";
                    // Visit rows are filtered on kb.ngaykcb with the same inclusive range; each
                    // subquery filters its own dates, so a visit in range whose orders were dated
                    // outside it shows no order text.
                    strsql1 += " WHERE (kb.ngaykcb :: date) >=:tungay";
                    strsql1 += "   AND (kb.ngaykcb :: date) <=:denngay";
                    // pDoiTuong, already turned into quoted literals, limits dt.madt; an empty
                    // string adds no group filter.
                    if (pDoiTuong != "") {
                        strsql1 += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    // ttkham and dakham must be positive and sohd present. This sohd test
                    // separates part one from part two, which requires sohd empty, so a kb row
                    // falls into at most one of them.
                    strsql1 += "   AND (dk.ttkham > 0) ";
                    strsql1 += "   AND (kb.dakham > 0) ";
                    strsql1 += "   AND COALESCE(kb.sohd,'') <> ''";
                    strsql1 += "   AND COALESCE(kb.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(kb.maba,'') = ''";
                    }
                    // The shared age filter is appended last before the closing ORDER BY, so it
                    // must begin with AND like every fragment above.
                    strsql1 += sqlWhere;
                    strsql1 += " ORDER BY  bn.mabn) ";

                    // Part two repeats part one's columns and lookups for kb visits with no sohd,
                    // with the same flags and PTTT and CLS subqueries.
                    strsql1_kb_nt += " (SELECT kb.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql1_kb_nt += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    strsql1_kb_nt += "  bn.holot, bn.ten,(bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql1_kb_nt += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql1_kb_nt += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu,  bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql1_kb_nt += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk || ' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe,";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql1_kb_nt += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql1_kb_nt += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe, ";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql1_kb_nt += "  kb.lydo as cdoantd,";
                    else
                        strsql1_kb_nt += "  cdoantd,";
                    strsql1_kb_nt += "  noigt, (kb.kqcdoan || (case when kb.kqcdoanp is null then '' when kb.kqcdoanp = '' then '' else '/ ' || kb.kqcdoanp end)) as kqcdoan, kb.maicd, kb.maicdp,";
                    strsql1_kb_nt += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql1_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql1_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql1_kb_nt += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql1_kb_nt += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql1_kb_nt += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql1_kb_nt += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql1_kb_nt += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql1_kb_nt += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql1_kb_nt += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql1_kb_nt += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql1_kb_nt += " ''";
                    }
                    // tenthuoc closes here without the '\n' and THUOC text used in parts one,
                    // three and four, since this part has no THUOC join.
                    strsql1_kb_nt += " as tenthuoc, ";
                    strsql1_kb_nt += "  nghe.tennghe, dantoc.tendt as tendantoc, kb.lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    strsql1_kb_nt += " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn ";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk  ON bn.mabn = dk.mabn ";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON dk.mabn =kb.mabn AND dk.makb = kb.makb and COALESCE(kb.xoa, 0) = 0";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON kb.maphong = ph.maphong ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql1_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql1_kb_nt += " LEFT JOIN ";
                    strsql1_kb_nt += " ( ";
                    strsql1_kb_nt += " select pt.mabn, pt.makb, pt.maphong,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql1_kb_nt += " current.sumtext(pt.thuthuat) as thuthuat";
                    } else {
                        strsql1_kb_nt += " current.sumtext(pt.thuthuat || 'Chỉ định: ' || pt.bacsi || '; ') as thuthuat";
                    }
                    strsql1_kb_nt += " from (";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql1_kb_nt += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql1_kb_nt += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql1_kb_nt += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql1_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                    strsql1_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql1_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql1_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                    strsql1_kb_nt += "   AND COALESCE(cd.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1_kb_nt += "   AND COALESCE(cd.maba,'') = ''";
                    }
                    if (pLoaiTruClsNoiTru) {
                        strsql1_kb_nt += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql1_kb_nt += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql1_kb_nt += "   group by cd.mabn, cd.makb, cd.maphong , nv.holot,  nv.ten";
                    strsql1_kb_nt += "    ) as pt";
                    strsql1_kb_nt += "   where COALESCE(pt.thuthuat, '') != ''";
                    strsql1_kb_nt += "   group by pt.mabn, pt.makb, pt.maphong ";
                    strsql1_kb_nt += "  ) AS PTTT  ON kb.mabn = PTTT.mabn and kb.makb = PTTT.makb and kb.maphong = PTTT.maphong";
                    if (pPtTtSkb == 2) {
                        strsql1_kb_nt += " LEFT JOIN ";
                        strsql1_kb_nt += " ( ";
                        strsql1_kb_nt += " select cls.mabn, cls.makb, cls.maphong,";
                        if (bacsiLayDonThuoc == 0) {
                            strsql1_kb_nt += " current.sumtext(cls.canlamsang) as canlamsang";
                        } else {
                            strsql1_kb_nt += " current.sumtext(cls.canlamsang || 'Chỉ định: ' || cls.bacsi || '; ') as canlamsang";
                        }
                        strsql1_kb_nt += " from (";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql1_kb_nt += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql1_kb_nt += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql1_kb_nt += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                        strsql1_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql1_kb_nt += "                 and (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql1_kb_nt += "                 and cls.kho <> 'KB' and cls.kho <> 'GB' and cls.kho <> 'DV' and cls.kho <> 'PT' and cls.kho <> 'TT'";
                        strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                        strsql1_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                        strsql1_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql1_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql1_kb_nt += "   AND COALESCE(cd.maba,'') not like 'N%'";
                        if (pLoaiBnNv) {
                            strsql1_kb_nt += "   AND COALESCE(cd.maba,'') = ''";
                        }
                        if (pLoaiTruClsNoiTru) {
                            strsql1_kb_nt += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 0";
                        }
                        strsql1_kb_nt += "   group by cd.mabn, cd.makb, cd.maphong, nv.holot,  nv.ten";
                        strsql1_kb_nt += "    ) as cls";
                        strsql1_kb_nt += "   where COALESCE(cls.canlamsang, '') != ''";
                        strsql1_kb_nt += "   group by cls.mabn, cls.makb, cls.maphong ";
                        strsql1_kb_nt += "  ) AS CLS  ON kb.mabn = CLS.mabn and kb.makb = CLS.makb and kb.maphong = CLS.maphong";
                    }
                    // Same inclusive date range, maba rule, pLoaiBnNv rule and group list as part
                    // one; only the sohd test that follows is inverted.
                    strsql1_kb_nt += " WHERE (kb.ngaykcb :: date) >=:tungay";
                    strsql1_kb_nt += "   AND (kb.ngaykcb :: date) <=:denngay";
                    strsql1_kb_nt += "   AND COALESCE(kb.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1_kb_nt += "   AND COALESCE(kb.maba,'') = ''";
                    }
                    if (pDoiTuong != "") {
                        strsql1_kb_nt += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql1_kb_nt += "   AND (dk.ttkham > 0) ";
                    // Requiring sohd empty, with NULL counted as empty, makes this part the
                    // complement of part one within the same kb rows.
                    strsql1_kb_nt += "   AND (kb.dakham > 0) AND COALESCE(kb.sohd,'') = ''";

                    strsql1_kb_nt += sqlWhere;

                    strsql1_kb_nt += " ORDER BY  bn.mabn)";



                    // Part three lists qt entries instead of kb visits: ngaykcb and ngaykcb_full
                    // come from qt.ngaygio, and the room, kqcdoan, maicd, maicdp and staff come
                    // from qt, while the patient, registration and outcome flags still come from
                    // dk and kb.
                    strsql += "(SELECT qt.maphong, tenphong, bn.mabn, kb.makb, (qt.ngaygio :: date) as ngaykcb, ";
                    strsql += " qt.ngaygio as ngaykcb_full, bn.dienthoai, ";
                    strsql += "  bn.holot, bn.ten, (bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu, bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk || ' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe, ";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe, ";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql += "  kb.lydo as cdoantd,";
                    else
                        strsql += "  cdoantd,";
                    // kqcdoan is built from qt's own kqcdoan and kqcdoanp with the same '/ ' rule
                    // as the kb parts.
                    strsql += "  noigt, (qt.kqcdoan || (case when qt.kqcdoanp is null then '' when qt.kqcdoanp = '' then '' else '/ ' || qt.kqcdoanp end)) as kqcdoan, qt.maicd, qt.maicdp,";
                    strsql += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql += " ''";
                    }
                    strsql += " ||'\n' || COALESCE(THUOC.thuoc, '') ";
                    strsql += " as tenthuoc, ";
                    // lydo is filled from qt.dienbien under the same alias, keeping the column
                    // aligned with kb.lydo in parts one and two.
                    strsql += "  nghe.tennghe, dantoc.tendt as tendantoc, qt.dienbien as lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    // For site 83300, qt is first narrowed to the rows holding the latest ngaygio
                    // for each (mabn, makb, maba); rows tied on that timestamp all survive. With
                    // entries at three times for one key, only the last one is joined.
                    if (mabvbh == "83300") {
                        strsql += " FROM (select a.* from " + ClsTableName.tbl_c_qtdieutri + " as a";
                        strsql += "       inner join";
                        strsql += "       (select mabn, makb, maba, max(ngaygio) as ngaygio ";
                        strsql += "       from " + ClsTableName.tbl_c_qtdieutri;
                        strsql += "       group by mabn, makb, maba) as b on a.mabn = b.mabn and a.makb = b.makb and a.maba = b.maba and a.ngaygio = b.ngaygio";
                        strsql += "       ) AS qt";
                    } else {
                        strsql += " FROM " + ClsTableName.tbl_c_qtdieutri + " AS qt";
                    }
                    // qt reaches dk and kb through maba rather than makb; if several kb rows share
                    // a maba, each pairs with the qt entry and the entry appears once per pair.
                    strsql += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON qt.mabn = dk.mabn  AND qt.maba = dk.maba";
                    strsql += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON (dk.mabn = kb.mabn AND dk.maba = kb.maba)";
                    // bn, dt and ph are LEFT joins here, so a qt entry without those rows is kept
                    // with NULLs; when pDoiTuong is given, dt.madt IN (...) is not true for a NULL
                    // madt and such an entry is dropped by the WHERE.
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON dk.mabn = bn.mabn";
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS ph ON qt.maphong = ph.maphong ";
                    strsql += " LEFT JOIN  " + ClsTableName.tbl_dmnhanvien + " AS nv ON qt.manv = nv.manv ";
                    strsql += " LEFT JOIN  " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql += " LEFT JOIN  " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql += " LEFT JOIN ";
                    strsql += " ( ";
                    // PTTT here is keyed by (mabn, makb, maba, iddienbien), so procedure text
                    // attaches to the specific qt entry rather than to the whole visit.
                    strsql += " select pt.mabn, pt.makb, pt.maba, pt.iddienbien,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql += " current.sumtext(pt.thuthuat) as thuthuat";
                    } else {
                        strsql += " current.sumtext(pt.thuthuat || 'Chỉ định: ' || pt.bacsi || '; ') as thuthuat";
                    }
                    strsql += " from (";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql += "   select cd.mabn, cd.makb, cd.maba,  current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql += "   select cd.mabn, cd.makb, cd.maba,  current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql += "   , cd.iddienbien";
                    strsql += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                    strsql += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql += "   AND (cd.ngaykcb :: date) <=:denngay";
                    // This part takes cd orders whose maba starts with N and whose bant is 0 or
                    // NULL, the opposite maba rule from parts one and two; pLoaiBnNv adds no test
                    // here, since its maba = '' condition could never hold alongside like 'N%'.
                    strsql += "   AND COALESCE(cd.maba,'') like 'N%'";
                    strsql += "   AND COALESCE(cd.bant, 0) = 0";
                    if (pLoaiTruClsNoiTru) {
                        strsql += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien , nv.holot,  nv.ten";
                    strsql += "    ) as pt";
                    strsql += "   where COALESCE(pt.thuthuat, '') != ''";
                    strsql += "   group by pt.mabn, pt.makb, pt.maba, pt.iddienbien ";
                    // All four keys must match, so an order with a NULL iddienbien never attaches
                    // to a qt entry.
                    strsql += "  ) AS PTTT  ON qt.mabn = PTTT.mabn and qt.makb = PTTT.makb and qt.maba = PTTT.maba and qt.iddienbien = PTTT.iddienbien";
                    if (pPtTtSkb == 2) {
                        strsql += " LEFT JOIN ";
                        strsql += " ( ";
                        strsql += " select cls.mabn, cls.makb, cls.maba, cls.iddienbien,";
                        if (bacsiLayDonThuoc == 0) {
                            strsql += " current.sumtext(cls.canlamsang) as canlamsang";
                        } else {
                            strsql += " current.sumtext(cls.canlamsang || 'Chỉ định: ' || cls.bacsi || '; ') as canlamsang";
                        }
                        strsql += " from (";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql += "   select cd.mabn, cd.makb, cd.maba,  current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql += "   select cd.mabn, cd.makb, cd.maba,  current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql += "   , cd.iddienbien";
                        strsql += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                        strsql += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql += "                 and (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql += "                 and cls.kho <> 'KB' and cls.kho <> 'GB' and cls.kho <> 'DV' and cls.kho <> 'PT' and cls.kho <> 'TT'";
                        strsql += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                        strsql += "   WHERE cd.xoa = 0 and cd.dongia > 0";
                        strsql += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql += "   AND COALESCE(cd.maba,'') like 'N%'";
                        strsql += "   AND COALESCE(cd.bant, 0) = 0";
                        if (pLoaiTruClsNoiTru) {
                            strsql += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql += "    AND cd.bhyt = 0";
                        }
                        strsql += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien , nv.holot,  nv.ten";
                        strsql += "    ) as cls";
                        strsql += "   where COALESCE(cls.canlamsang, '') != ''";
                        strsql += "   group by cls.mabn, cls.makb, cls.maba, cls.iddienbien ";
                        strsql += "  ) AS CLS  ON qt.mabn = CLS.mabn and qt.makb = CLS.makb and qt.maba = CLS.maba and qt.iddienbien = CLS.iddienbien";
                    }
                    strsql += " LEFT JOIN ";
                    strsql += " ( ";
                    // THUOC in this part is keyed by (mabn, makh, iddienbien); the room plays no
                    // part in the match.
                    strsql += " select hd.mabn, hd.makh, hd.iddienbien,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql += " current.sumtext(hd.thuoc) as thuoc";
                    } else {
                        strsql += " current.sumtext(hd.thuoc || 'Chỉ định: ' || hd.bacsi || '; ') as thuoc";
                    }
                    strsql += " from (";
                    strsql += "   select hd.mabn, hd.makh, hd.iddienbien, " + hienThi;
                    strsql += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    strsql += "   left join " + ClsTableName.tbl_c_chungtu + " AS ct ON hd.sohd = ct.sohd and hd.mabn = ct.mabn and hd.makh = ct.makh and ct.xoa = 0";
                    strsql += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON ct.manv = nv.manv";
                    strsql += "   where hd.xoa = 0 ";
                    strsql += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql += "       and (hd.ngaylap :: date) <=:denngay";
                    strsql += "       and hd.noitru = 0 ";
                    strsql += "       AND COALESCE(hd.maba,'') like 'N%'";
                    // Drug lines must belong to a maba starting with N, have bant 0 or NULL and
                    // noitru 0, matching the cd filters above.
                    strsql += "       AND COALESCE(hd.bant, 0)  = 0";
                    if (pLoaiVT0Phi) {
                        strsql += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql += "   and hd.muangoai = 0    ";
                    }
                    if (pLoaiTruThuocKhongThanh) {
                        strsql += "   and hd.bhyt = 1    ";
                    }
                    strsql += "     group by hd.mabn, hd.makh, hd.iddienbien, nv.holot,  nv.ten";
                    strsql += "    ) as hd";
                    strsql += "   group by hd.mabn, hd.makh, hd.iddienbien ";
                    // Here THUOC.makh is matched with qt.maba, together with iddienbien.
                    strsql += "  ) AS THUOC ON qt.mabn = THUOC.mabn and qt.maba = THUOC.makh and qt.iddienbien = THUOC.iddienbien ";
                    // The qt entry itself must fall in the inclusive date range and have maxt
                    // '07'.
                    strsql += " WHERE (qt.ngaygio :: date) >=:tungay";
                    strsql += "   AND (qt.ngaygio :: date) <=:denngay";
                    strsql += "   AND qt.maxt = '07'";

                    if (pDoiTuong != "") {
                        strsql += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql += "   AND (dk.ttkham > 0) ";
                    strsql += "   AND (kb.dakham > 0) ";
                    // The kb row must also carry a maba starting with N and bant 0 or NULL, while
                    // qt must have khamcuoi 1 and a non-empty iddienbien. kb.bant 0 here against 1
                    // in part four splits the kb rows between the two qt parts.
                    strsql += "   AND COALESCE(kb.maba,'') like 'N%'";
                    strsql += "   AND COALESCE(qt.khamcuoi, 0)  = 1";
                    strsql += "   AND COALESCE(qt.iddienbien, '')  != ''";
                    strsql += "   AND COALESCE(kb.bant, 0)  = 0";
                    strsql += sqlWhere;
                    strsql += " ORDER BY  bn.mabn) ";

                    // Part four lists qt entries whose kb row has bant 1. Unlike part three,
                    // ngaykcb and ngaykcb_full come from dk.ngaydk and kb.ngaykcb, while kqcdoan,
                    // the ICD columns, room and staff still come from qt.
                    strsql_kb_nt += "(SELECT qt.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql_kb_nt += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    strsql_kb_nt += "  bn.holot, bn.ten,(bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql_kb_nt += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql_kb_nt += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu, bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql_kb_nt += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk || ' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe, ";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql_kb_nt += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql_kb_nt += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe, ";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql_kb_nt += "  kb.lydo as cdoantd,";
                    else
                        strsql_kb_nt += "  cdoantd,";
                    strsql_kb_nt += "  noigt, (qt.kqcdoan || (case when qt.kqcdoanp is null then '' when qt.kqcdoanp = '' then '' else '/ ' || qt.kqcdoanp end)) as kqcdoan, qt.maicd, qt.maicdp,";
                    strsql_kb_nt += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql_kb_nt += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql_kb_nt += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql_kb_nt += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql_kb_nt += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql_kb_nt += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql_kb_nt += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql_kb_nt += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql_kb_nt += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql_kb_nt += " ''";
                    }
                    strsql_kb_nt += " ||'\n' ||  COALESCE(THUOC.thuoc, '') ";
                    strsql_kb_nt += " as tenthuoc, ";
                    strsql_kb_nt += " nghe.tennghe, dantoc.tendt as tendantoc, qt.dienbien as lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu  ";
                    // qt joins kb by mabn, makb and maphong, and dk by mabn and makb, instead of
                    // by maba as in part three.
                    strsql_kb_nt += " FROM " + ClsTableName.tbl_c_qtdieutri + " AS qt";
                    strsql_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON qt.mabn = kb.mabn AND qt.makb = kb.makb and qt.maphong = kb.maphong";
                    strsql_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON qt.mabn = dk.mabn  AND qt.makb = dk.makb";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON dk.mabn = bn.mabn";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS ph ON qt.maphong = ph.maphong ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmnhanvien + " AS nv ON qt.manv = nv.manv ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql_kb_nt += " LEFT JOIN ";
                    strsql_kb_nt += " ( ";
                    // THUOC is joined before PTTT in this part; the order of these LEFT JOINs does
                    // not change the result, since each is matched only against qt.
                    strsql_kb_nt += " select hd.mabn, hd.makh, hd.iddienbien,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql_kb_nt += " current.sumtext(hd.thuoc) as thuoc";
                    } else {
                        strsql_kb_nt += " current.sumtext(hd.thuoc || 'Chỉ định: ' || hd.bacsi || '; ') as thuoc";
                    }
                    strsql_kb_nt += " from (";
                    strsql_kb_nt += "   select hd.mabn, hd.makh, hd.iddienbien, " + hienThi;
                    strsql_kb_nt += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql_kb_nt += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_c_chungtu + " AS ct ON hd.sohd = ct.sohd and hd.mabn = ct.mabn and hd.makh = ct.makh and ct.xoa = 0 ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON ct.manv = nv.manv";
                    strsql_kb_nt += "   where hd.xoa = 0 ";
                    strsql_kb_nt += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql_kb_nt += "       and (hd.ngaylap :: date) <=:denngay";
                    strsql_kb_nt += "       and hd.noitru = 0 ";
                    strsql_kb_nt += "       and COALESCE(hd.maba,'') like 'N%'";
                    // Drug lines here need bant 1, pairing with kb.bant = 1 in the WHERE below.
                    strsql_kb_nt += "       and COALESCE(hd.bant, 0) = 1";
                    if (pLoaiVT0Phi) {
                        strsql_kb_nt += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql_kb_nt += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql_kb_nt += "   and hd.muangoai = 0    ";
                    }
                    if (pLoaiTruThuocKhongThanh) {
                        strsql_kb_nt += "   and hd.bhyt = 1    ";
                    }
                    strsql_kb_nt += "     group by hd.mabn, hd.makh, hd.iddienbien, nv.holot,  nv.ten";
                    strsql_kb_nt += "    ) as hd";
                    strsql_kb_nt += "   group by hd.mabn, hd.makh, hd.iddienbien ";
                    // THUOC.makh is matched with qt.makb here, whereas part three matched it with
                    // qt.maba.
                    strsql_kb_nt += "  ) AS THUOC ON qt.mabn = THUOC.mabn and qt.makb = THUOC.makh  and qt.iddienbien = THUOC.iddienbien ";
                    strsql_kb_nt += " LEFT JOIN ";
                    strsql_kb_nt += " ( ";
                    strsql_kb_nt += " select pt.mabn, pt.makb, pt.maba, pt.iddienbien,";
                    if (bacsiLayDonThuoc == 0) {
                        strsql_kb_nt += " current.sumtext(pt.thuthuat) as thuthuat";
                    } else {
                        strsql_kb_nt += " current.sumtext(pt.thuthuat || 'Chỉ định: ' || pt.bacsi || '; ') as thuthuat";
                    }
                    strsql_kb_nt += " from (";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql_kb_nt += "   , cd.iddienbien";
                    strsql_kb_nt += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                    strsql_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                    strsql_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                    strsql_kb_nt += "   AND COALESCE(cd.maba,'') like 'N%'";
                    strsql_kb_nt += "   AND COALESCE(cd.bant, 0) = 1";
                    if (pLoaiTruClsNoiTru) {
                        strsql_kb_nt += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql_kb_nt += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql_kb_nt += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien , nv.holot,  nv.ten";
                    strsql_kb_nt += "    ) as pt";
                    strsql_kb_nt += "   where COALESCE(pt.thuthuat, '') != ''";
                    strsql_kb_nt += "   group by pt.mabn, pt.makb, pt.maba, pt.iddienbien ";
                    strsql_kb_nt += "  ) AS PTTT  ON qt.mabn = PTTT.mabn and qt.makb = PTTT.makb and qt.maba = PTTT.maba and qt.iddienbien = PTTT.iddienbien";
                    if (pPtTtSkb == 2) {
                        strsql_kb_nt += " LEFT JOIN ";
                        strsql_kb_nt += " ( ";
                        strsql_kb_nt += " select cls.mabn, cls.makb, cls.maba, cls.iddienbien,";
                        if (bacsiLayDonThuoc == 0) {
                            strsql_kb_nt += " current.sumtext(cls.canlamsang) as canlamsang";
                        } else {
                            strsql_kb_nt += " current.sumtext(cls.canlamsang || 'Chỉ định: ' || cls.bacsi || '; ') as canlamsang";
                        }
                        strsql_kb_nt += " from (";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql_kb_nt += "   , cd.iddienbien";
                        strsql_kb_nt += "   , (nv.holot ||' '|| nv.ten) as bacsi ";
                        strsql_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql_kb_nt += "                 and (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql_kb_nt += "                 and cls.kho <> 'KB' and cls.kho <> 'GB' and cls.kho <> 'DV' and cls.kho <> 'PT' and cls.kho <> 'TT'";
                        strsql_kb_nt += "   left join " + ClsTableName.tbl_dmnhanvien + " AS nv ON cd.manv = nv.manv";
                        strsql_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0";
                        strsql_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql_kb_nt += "   AND COALESCE(cd.maba,'') like 'N%'";
                        strsql_kb_nt += "   AND COALESCE(cd.bant, 0) = 1";
                        if (pLoaiTruClsNoiTru) {
                            strsql_kb_nt += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 0";
                        }
                        strsql_kb_nt += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien , nv.holot,  nv.ten";
                        strsql_kb_nt += "    ) as cls";
                        strsql_kb_nt += "   where COALESCE(cls.canlamsang, '') != ''";
                        strsql_kb_nt += "   group by cls.mabn, cls.makb, cls.maba, cls.iddienbien ";
                        strsql_kb_nt += "  ) AS CLS  ON qt.mabn = CLS.mabn and qt.makb = CLS.makb and qt.maba = CLS.maba and qt.iddienbien = CLS.iddienbien";
                    }
                    strsql_kb_nt += " WHERE (qt.ngaygio :: date) >=:tungay";
                    strsql_kb_nt += "   AND (qt.ngaygio :: date) <=:denngay";
                    strsql_kb_nt += "   AND qt.maxt = '07'";

                    if (pDoiTuong != "") {
                        strsql_kb_nt += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql_kb_nt += "   AND (dk.ttkham > 0) ";
                    strsql_kb_nt += "   AND (kb.dakham > 0) ";
                    strsql_kb_nt += "   AND COALESCE(kb.maba,'') like 'N%'";
                    strsql_kb_nt += "   AND COALESCE(kb.bant, 0)  = 1";
                    // Entries whose qt.manv is NULL or empty are excluded from this part.
                    strsql_kb_nt += "   AND COALESCE(qt.manv, '') <> ''";
                    strsql_kb_nt += sqlWhere;
                    strsql_kb_nt += " ORDER BY  bn.mabn) ";
                    // pThongKe chooses the parts: "0" joins all four, "1" only the kb parts, and
                    // any other value, null included, only the qt parts. strsql still holds part
                    // three when it is read on the right-hand side, and is then overwritten by the
                    // combined statement.
                    if (pThongKe == "0") {
                        strsql = strsql1 + " UNION ALL " + strsql1_kb_nt + " UNION ALL " + strsql + " UNION ALL " + strsql_kb_nt;
                    } else if (pThongKe == "1") {
                        strsql = strsql1 + " UNION ALL " + strsql1_kb_nt;
                    } else {
                        strsql = strsql + " UNION ALL " + strsql_kb_nt;
                    }
                    // cmd is built on bsConn, a connection held by the class; the statement text
                    // carries the lists and settings, while the dates and age bounds go in as
                    // parameters.
                    cmd = new NpgsqlCommand(strsql, bsConn);
                    // All six parameters are added on every call, even when pTheoDoTuoi is false
                    // and the age placeholders do not appear. tungay and denngay are typed Date,
                    // so only the date part of pTuNgay and pDenNgay is compared.
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    // tuthang and denthang receive the bounds multiplied by 12: pTuoiTu 3 and
                    // pTuoiDen 5 give 36 and 60, while tutuoi and dentuoi take 3 and 5 unchanged.
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Numeric)).Value = pTuoiTu * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Numeric)).Value = pTuoiDen * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("tutuoi", NpgsqlDbType.Numeric)).Value = pTuoiTu;
                    cmd.Parameters.Add(new NpgsqlParameter("dentuoi", NpgsqlDbType.Numeric)).Value = pTuoiDen;
                    // DbDataAdapter.Fill opens bsConn if it is closed and closes it again
                    // afterwards; a connection already open is left open.
                    da = new NpgsqlDataAdapter();
                    da.SelectCommand = cmd;
                    // The table is named sokhambenh before Fill; Fill then adds columns named
                    // after the select aliases, which in a UNION come from the first part.
                    dt.TableName = "sokhambenh";
                    da.Fill(dt);
                } else {
                    // Room-filtered branch: the same four parts, but every source table is limited
                    // to the rooms in pMaPhong, and the PTTT, CLS and THUOC subqueries group once
                    // per visit without the staff level, so the skb.bacsi setting has no effect
                    // here.
                    string strsql = "";
                    string strsql1 = "";
                    string strsql_kb_nt = "";
                    string strsql1_kb_nt = "";

                    // Part one of this branch keeps part one's column list, so the unions in both
                    // branches return the same table shape.
                    strsql1 += "(SELECT kb.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql1 += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    strsql1 += " bn.holot, bn.ten,(bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql1 += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql1 += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu,  bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql1 += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk ||' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe,";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql1 += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql1 += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe,";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql1 += "  kb.lydo as cdoantd,";
                    else
                        strsql1 += "  cdoantd,";
                    strsql1 += "  noigt, (kb.kqcdoan || (case when kb.kqcdoanp is null then '' when kb.kqcdoanp = '' then '' else '/ ' || kb.kqcdoanp end)) as kqcdoan, kb.maicd, kb.maicdp,";
                    strsql1 += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql1 += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql1 += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql1 += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql1 += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql1 += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql1 += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql1 += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql1 += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql1 += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql1 += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql1 += " ''";
                    }
                    strsql1 += " ||'\n' ||  COALESCE(THUOC.thuoc, '') ";
                    strsql1 += " as tenthuoc, ";
                    strsql1 += " nghe.tennghe, dantoc.tendt as tendantoc, kb.lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu  ";
                    strsql1 += " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk  ON bn.mabn = dk.mabn  ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON (dk.mabn =kb.mabn AND dk.makb = kb.makb)   and COALESCE(kb.xoa, 0) = 0 ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    strsql1 += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON kb.maphong = ph.maphong ";
                    strsql1 += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv ";
                    strsql1 += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql1 += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql1 += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    // THUOC here is a single grouped select whose label comes directly from
                    // hienThi; there is no ct or nv join and no staff suffix.
                    strsql1 += " LEFT JOIN ";
                    strsql1 += " ( ";
                    strsql1 += "   select hd.mabn, hd.makh, hd.maphong, " + hienThi;
                    strsql1 += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql1 += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    strsql1 += "   where hd.xoa = 0  ";
                    strsql1 += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql1 += "       and (hd.ngaylap :: date) <=:denngay";
                    // Drug lines are limited to the listed rooms as well as to the date range and
                    // noitru 0.
                    strsql1 += "       and hd.maphong in (" + pMaPhong + ")";
                    strsql1 += "       and hd.noitru = 0 ";
                    strsql1 += "       and COALESCE(hd.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(hd.maba,'') = ''";
                    }
                    if (pLoaiVT0Phi) {
                        strsql1 += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql1 += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql1 += "   and hd.muangoai = 0    ";
                    }
                    if (pLoaiTruThuocKhongThanh) {
                        strsql1 += "   and hd.bhyt = 1    ";
                    }
                    strsql1 += "   group by hd.mabn, hd.makh, hd.maphong";
                    // Joined on kb's mabn, makb and maphong; kb.makb equals dk.makb through the kb
                    // join condition above.
                    strsql1 += "  ) AS THUOC  ON kb.mabn = THUOC.mabn and kb.makb = THUOC.makh and kb.maphong = THUOC.maphong ";
                    // PTTT here groups cd orders by (mabn, makb, maphong) in a single step, with
                    // no WHERE on the combined text.
                    strsql1 += " LEFT JOIN ";
                    strsql1 += " ( ";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql1 += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql1 += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql1 += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql1 += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql1 += "   AND (cd.ngaykcb :: date) <=:denngay";
                    strsql1 += "   AND COALESCE(cd.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(cd.maba,'') = ''";
                    }
                    // cd rows are limited to the listed rooms; the list is spliced in as text, so
                    // it must already be the literal list produced by BuildSkbInList.
                    strsql1 += "   AND cd.maphong in (" + pMaPhong + ")";
                    if (pLoaiTruClsNoiTru) {
                        strsql1 += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql1 += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql1 += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1 += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql1 += "   group by cd.mabn, cd.makb, cd.maphong";
                    strsql1 += "  ) AS PTTT  ON kb.mabn = PTTT.mabn and kb.makb = PTTT.makb and kb.maphong = PTTT.maphong";
                    if (pPtTtSkb == 2) {
                        strsql1 += " LEFT JOIN ";
                        strsql1 += " ( ";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql1 += "   select cd.mabn, cd.makb, cd.maphong, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql1 += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql1 += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql1 += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                        // In this branch the laybo, macha and kho conditions sit in WHERE, not in
                        // the join, so cd rows without a matching cls row are dropped instead of
                        // kept with NULLs.
                        strsql1 += "   AND (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        // NOT IN lists the same five kho values that the all-rooms CLS excludes
                        // with <> tests; a NULL kho makes NOT IN NULL and the row is dropped.
                        strsql1 += "   AND cls.kho NOT IN ( 'KB','GB','DV','PT','TT')";
                        strsql1 += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql1 += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql1 += "   AND COALESCE(cd.maba,'') not like 'N%'";
                        if (pLoaiBnNv) {
                            strsql1 += "   AND COALESCE(cd.maba,'') = ''";
                        }
                        strsql1 += "   AND cd.maphong in (" + pMaPhong + ")";
                        if (pLoaiTruClsNoiTru) {
                            strsql1 += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql1 += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1 += "    AND cd.bhyt = 0";
                        }
                        strsql1 += "   group by cd.mabn, cd.makb, cd.maphong";
                        strsql1 += "  ) AS CLS  ON kb.mabn = CLS.mabn and kb.makb = CLS.makb and kb.maphong = CLS.maphong";
                    }
                    strsql1 += " WHERE (kb.ngaykcb :: date) >=:tungay";
                    strsql1 += "   AND (kb.ngaykcb :: date) <=:denngay";
                    if (pDoiTuong != "") {
                        strsql1 += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql1 += "   AND (dk.ttkham > 0) ";
                    strsql1 += "   AND (kb.dakham > 0) ";
                    strsql1 += "   AND COALESCE(kb.sohd,'') <> ''";
                    strsql1 += "   AND COALESCE(kb.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1 += "   AND COALESCE(kb.maba,'') = ''";
                    }
                    // The visit's own room must be in the list too, so a visit is listed only when
                    // it was held in one of the chosen rooms.
                    strsql1 += "   AND kb.maphong in (" + pMaPhong + ")";
                    strsql1 += sqlWhere;
                    strsql1 += " ORDER BY  bn.mabn)";

                    // Part two of this branch: kb visits without sohd, again with no THUOC join
                    // and no drug text in tenthuoc.
                    strsql1_kb_nt += " (SELECT kb.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql1_kb_nt += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    strsql1_kb_nt += "  bn.holot, bn.ten,(bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql1_kb_nt += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql1_kb_nt += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu, bn.diachi,  ";
                    if (pHdTheSkb == 1) {
                        strsql1_kb_nt += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk ||' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe,";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql1_kb_nt += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql1_kb_nt += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe,";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql1_kb_nt += "  kb.lydo as cdoantd,";
                    else
                        strsql1_kb_nt += "  cdoantd,";
                    strsql1_kb_nt += "  noigt, (kb.kqcdoan || (case when kb.kqcdoanp is null then '' when kb.kqcdoanp = '' then '' else '/ ' || kb.kqcdoanp end)) as kqcdoan, kb.maicd, kb.maicdp,";
                    strsql1_kb_nt += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql1_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql1_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql1_kb_nt += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql1_kb_nt += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql1_kb_nt += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql1_kb_nt += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql1_kb_nt += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql1_kb_nt += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql1_kb_nt += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql1_kb_nt += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql1_kb_nt += " ''";
                    }
                    strsql1_kb_nt += " as tenthuoc, ";
                    strsql1_kb_nt += " nghe.tennghe, dantoc.tendt as tendantoc, kb.lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    strsql1_kb_nt += " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn ";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk  ON bn.mabn = dk.mabn  ";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON (dk.mabn =kb.mabn AND dk.makb = kb.makb) and COALESCE(kb.xoa, 0) = 0";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    strsql1_kb_nt += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON kb.maphong = ph.maphong ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql1_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql1_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql1_kb_nt += " LEFT JOIN ";
                    strsql1_kb_nt += " ( ";
                    // This PTTT groups by mabn and makb only, so procedure text from every listed
                    // room is merged into one string per visit.
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql1_kb_nt += "   select cd.mabn, cd.makb, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql1_kb_nt += "   select cd.mabn, cd.makb, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql1_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql1_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql1_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql1_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                    strsql1_kb_nt += "   AND COALESCE(cd.maba, '') not like 'N%' ";
                    if (pLoaiBnNv) {
                        strsql1_kb_nt += "   AND COALESCE(cd.maba, '') = '' ";
                    }
                    strsql1_kb_nt += "   AND cd.maphong in (" + pMaPhong + ")";
                    if (pLoaiTruClsNoiTru) {
                        strsql1_kb_nt += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql1_kb_nt += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql1_kb_nt += "   group by cd.mabn, cd.makb";
                    // Without maphong in the key, a visit joins its procedures regardless of which
                    // listed room they were ordered in.
                    strsql1_kb_nt += "  ) AS PTTT  ON kb.mabn = PTTT.mabn and kb.makb = PTTT.makb";
                    if (pPtTtSkb == 2) {
                        strsql1_kb_nt += " LEFT JOIN ";
                        strsql1_kb_nt += " ( ";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql1_kb_nt += "   select cd.mabn, cd.makb, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql1_kb_nt += "   select cd.mabn, cd.makb, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql1_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql1_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql1_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                        strsql1_kb_nt += "   AND (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql1_kb_nt += "   AND cls.kho NOT IN ( 'KB','GB','DV','PT','TT')";
                        strsql1_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql1_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql1_kb_nt += "   AND COALESCE(cd.maba, '') not like 'N%'";
                        if (pLoaiBnNv) {
                            strsql1_kb_nt += "   AND COALESCE(cd.maba, '') = ''";
                        }
                        strsql1_kb_nt += "   AND cd.maphong in (" + pMaPhong + ")";
                        if (pLoaiTruClsNoiTru) {
                            strsql1_kb_nt += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql1_kb_nt += "    AND cd.bhyt = 0";
                        }
                        strsql1_kb_nt += "   group by cd.mabn, cd.makb";
                        strsql1_kb_nt += "  ) AS CLS  ON kb.mabn = CLS.mabn and kb.makb = CLS.makb";
                    }
                    strsql1_kb_nt += " WHERE (kb.ngaykcb :: date) >=:tungay";
                    strsql1_kb_nt += "   AND (kb.ngaykcb :: date) <=:denngay";
                    strsql1_kb_nt += "   AND COALESCE(kb.maba,'') not like 'N%'";
                    if (pLoaiBnNv) {
                        strsql1_kb_nt += "   AND COALESCE(kb.maba,'') = ''";
                    }

                    if (pDoiTuong != "") {
                        strsql1_kb_nt += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql1_kb_nt += "   AND (dk.ttkham > 0) ";
                    strsql1_kb_nt += "   AND (kb.dakham > 0) AND COALESCE(kb.sohd,'') = ''";
                    // This part also requires a non-empty kb.maicd, a test that part two of the
                    // all-rooms branch does not make.
                    strsql1_kb_nt += "   AND COALESCE(kb.maicd,'') != ''";
                    strsql1_kb_nt += "   AND  kb.maphong in (" + pMaPhong + ")";
                    strsql1_kb_nt += sqlWhere;
                    strsql1_kb_nt += " ORDER BY  bn.mabn)";


                    // Part three of this branch: qt entries with maxt '07' whose kb row has bant 0
                    // or NULL, limited to the listed rooms.
                    strsql += "(SELECT qt.maphong, tenphong, bn.mabn, kb.makb, (qt.ngaygio :: date) as ngaykcb, ";
                    strsql += " qt.ngaygio as ngaykcb_full, bn.dienthoai, ";
                    strsql += "  bn.holot, bn.ten,(bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu,  bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk ||' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe,";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql += "  (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe,";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql += "  kb.lydo as cdoantd,";
                    else
                        strsql += "  cdoantd,";
                    strsql += "  noigt, (qt.kqcdoan || (case when qt.kqcdoanp is null then '' when qt.kqcdoanp = '' then '' else '/ ' || qt.kqcdoanp end)) as kqcdoan, qt.maicd, qt.maicdp,";
                    strsql += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql += " ''";
                    }
                    strsql += " ||'\n' || COALESCE(THUOC.thuoc, '') ";
                    strsql += " as tenthuoc, ";
                    strsql += "  nghe.tennghe, dantoc.tendt as tendantoc, qt.dienbien as lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    // qt is read in full here; the latest-entry narrowing for site 83300 appears
                    // only in the all-rooms branch.
                    strsql += " FROM " + ClsTableName.tbl_c_qtdieutri + " AS qt";
                    strsql += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON qt.mabn = dk.mabn  AND qt.maba = dk.maba";
                    strsql += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON (dk.mabn = kb.mabn AND dk.maba = kb.maba)";
                    // bn, dt and ph are INNER joins here, so a qt entry lacking any of them is
                    // dropped outright.
                    strsql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON dk.mabn = bn.mabn";
                    strsql += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON qt.maphong = ph.maphong ";
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON qt.manv = nv.manv ";
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql += " LEFT JOIN ";
                    strsql += " ( ";
                    // THUOC is grouped by (mabn, makh, iddienbien) in one step and limited to the
                    // listed rooms.
                    strsql += "   select hd.mabn, hd.makh, hd.iddienbien, " + hienThi;
                    strsql += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    strsql += "   where hd.xoa = 0 ";
                    strsql += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql += "       and (hd.ngaylap :: date) <=:denngay";
                    strsql += "       and hd.maphong in (" + pMaPhong + ")";
                    strsql += "       and hd.noitru = 0 ";
                    strsql += "       and COALESCE(hd.maba,'') like 'N%'";
                    strsql += "       and COALESCE(hd.bant, 0) = 0";
                    if (pLoaiVT0Phi) {
                        strsql += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql += "   and hd.muangoai = 0    ";
                    }
                    if (pLoaiTruThuocKhongThanh) {
                        strsql += "   and hd.bhyt = 1    ";
                    }
                    strsql += "   group by hd.mabn, hd.makh, hd.iddienbien";
                    // Joined by qt.maba = THUOC.makh and iddienbien, as in part three of the
                    // all-rooms branch.
                    strsql += "  ) AS THUOC ON qt.mabn = THUOC.mabn and qt.maba = THUOC.makh and qt.iddienbien = THUOC.iddienbien";
                    strsql += " LEFT JOIN ";
                    strsql += " ( ";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql += "   ,cd.iddienbien";
                    strsql += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql += "   AND (cd.ngaykcb :: date) <=:denngay";
                    // Orders need a maba starting with N, bant 0 or NULL and a listed room.
                    strsql += "   AND COALESCE(cd.maba,'') like 'N%'";
                    strsql += "   AND COALESCE(cd.bant, 0) = 0 ";
                    strsql += "   AND cd.maphong in (" + pMaPhong + ")";
                    if (pLoaiTruClsNoiTru) {
                        strsql += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien";
                    strsql += "  ) AS PTTT  ON qt.mabn = PTTT.mabn and qt.makb = PTTT.makb and qt.maba = PTTT.maba and qt.iddienbien = PTTT.iddienbien";
                    if (pPtTtSkb == 2) {
                        strsql += " LEFT JOIN ";
                        strsql += " ( ";
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql += "   ,cd.iddienbien";
                        strsql += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                        strsql += "   AND (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql += "   AND cls.kho NOT IN ( 'KB','GB','DV','PT','TT')";
                        strsql += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql += "   AND (cd.ngaykcb :: date) <=:denngay";
                        strsql += "   AND COALESCE(cd.maba, '') like 'N%'";
                        strsql += "   AND COALESCE(cd.bant, 0) = 0";
                        strsql += "   AND cd.maphong in (" + pMaPhong + ")";
                        if (pLoaiTruClsNoiTru) {
                            strsql += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql += "    AND cd.bhyt = 0";
                        }
                        strsql += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien";
                        strsql += "  ) AS CLS  ON qt.mabn = CLS.mabn and qt.makb = CLS.makb and qt.maba = CLS.maba and qt.iddienbien = CLS.iddienbien";
                    }
                    strsql += " WHERE (qt.ngaygio :: date) >=:tungay";
                    strsql += "   AND (qt.ngaygio :: date) <=:denngay";
                    strsql += "   AND qt.maxt = '07'";

                    if (pDoiTuong != "") {
                        strsql += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql += "   AND (dk.ttkham > 0) ";
                    strsql += "   AND (kb.dakham > 0) ";
                    // kb here needs only a non-empty maba rather than one starting with N, plus
                    // bant 0 or NULL; qt must have khamcuoi 1.
                    strsql += "   AND COALESCE(kb.maba,'') <>''";
                    strsql += "   AND COALESCE(kb.bant, 0) = 0 ";
                    strsql += "   AND COALESCE(qt.khamcuoi, 0)  = 1";
                    // Limiting qt.maphong means the room in the first column is always one of the
                    // chosen rooms.
                    strsql += "   AND qt.maphong in (" + pMaPhong + ")";
                    strsql += sqlWhere;
                    strsql += " ORDER BY  bn.mabn)";

                    // Part four of this branch: qt entries tied to kb rows with bant 1, with
                    // ngaykcb taken from dk and ngaykcb_full from kb.
                    strsql_kb_nt += "(SELECT qt.maphong, tenphong, bn.mabn, kb.makb, (dk.ngaydk :: date) as ngaykcb, ";
                    strsql_kb_nt += " kb.ngaykcb as ngaykcb_full, bn.dienthoai, ";
                    strsql_kb_nt += " bn.holot, bn.ten, (bn.holot || ' '|| bn.ten || " + keySkb + ") as tenbn, ";
                    strsql_kb_nt += " (case when bn.gioitinh = 1 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end))  else ' ' end) as tuoinam, ";
                    strsql_kb_nt += " (case when bn.gioitinh = 0 then ((dk.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) else ' ' end) as tuoinu, bn.diachi,";
                    if (pHdTheSkb == 1) {
                        strsql_kb_nt += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk || ' Hết hạn: ' || to_char(dk.ngaykt,'dd/MM/yyyy')) else dk.mathe end) as mathe, ";
                    } else {
                        if (mabvbh == "77155" || mabvbh == "77114" || mabvbh == "77154" || mabvbh == "77134") {
                            strsql_kb_nt += "   (dk.mathe) as mathe, ";
                        } else {
                            strsql_kb_nt += "   (case when dk.mathe != '' then (dk.mathe || '-' || dk.mabvdk) else dk.mathe end) as mathe, ";
                        }
                    }
                    if (mabvbh == "96151")
                        strsql_kb_nt += "  kb.lydo as cdoantd,";
                    else
                        strsql_kb_nt += "  cdoantd,";
                    strsql_kb_nt += "  noigt, (qt.kqcdoan || (case when qt.kqcdoanp is null then '' when qt.kqcdoanp = '' then '' else '/ ' || qt.kqcdoanp end)) as kqcdoan, qt.maicd, qt.maicdp,";
                    strsql_kb_nt += " (case when (kb.dakham = 5 or kb.maxt = '07')  then 'X' else '' end) as nhapvien,";
                    strsql_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '03') then 'X' else '' end) as chuyenvien,";
                    strsql_kb_nt += " (case when (kb.dakham = 6 and kb.maxt = '14') then 'X' else '' end) as chuyentd,";
                    strsql_kb_nt += " (case when (kb.dakham >= 1 and kb.dakham <= 3 and kb.maxt != '07') then 'X' else '' end) as ratoa,";
                    strsql_kb_nt += " (nv.holot || ' ' || nv.ten) as bacsi,";
                    strsql_kb_nt += " (case when (dt.bhyt = 0) then 'X' else '' end) as thuphi,";
                    strsql_kb_nt += " (case when (dt.bhyt = 3) then 'X' else '' end) as mienphi,";
                    strsql_kb_nt += " (case when (kb.tinhtrang = 0) then 'X' else '' end) as bhyt,";
                    strsql_kb_nt += " (case when (PTTT.thuthuat != '') then 'X' else '' end) as thuthuat,";
                    if (pPtTtSkb != 0) {
                        if (pPtTtSkb == 1)
                            strsql_kb_nt += " COALESCE(PTTT.thuthuat, '')";
                        else
                            strsql_kb_nt += " COALESCE(PTTT.thuthuat, '') || COALESCE(CLS.canlamsang, '')";
                    } else {
                        strsql_kb_nt += " ''";
                    }
                    strsql_kb_nt += " ||'\n' || COALESCE(THUOC.thuoc, '') ";
                    strsql_kb_nt += " as tenthuoc, ";
                    strsql_kb_nt += "  nghe.tennghe, dantoc.tendt as tendantoc, qt.dienbien as lydo, chucvu.tencv, dk.bacluong, dk.soluutru, dk.keluu ";
                    strsql_kb_nt += " FROM " + ClsTableName.tbl_c_qtdieutri + " AS qt";
                    // Same qt-to-kb and qt-to-dk keys as part four of the all-rooms branch; bn, dt
                    // and ph are LEFT joins here.
                    strsql_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_khambenh + " AS kb ON qt.mabn = kb.mabn AND qt.makb = kb.makb and qt.maphong = kb.maphong";
                    strsql_kb_nt += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON qt.mabn = dk.mabn  AND qt.makb = dk.makb";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn  ON dk.mabn = bn.mabn";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";
                    strsql_kb_nt += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS ph ON qt.maphong = ph.maphong ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmnhanvien + " AS nv ON qt.manv = nv.manv ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmdantoc + " AS dantoc ON bn.madt = dantoc.madt ";
                    strsql_kb_nt += " LEFT JOIN  " + ClsTableName.tbl_dmchucvu + " AS chucvu ON bn.macv = chucvu.macv ";
                    strsql_kb_nt += " LEFT JOIN ";
                    strsql_kb_nt += " ( ";
                    strsql_kb_nt += "   select hd.mabn, hd.makh, hd.iddienbien, " + hienThi;
                    strsql_kb_nt += "   from  " + ClsTableName.tbl_c_pshdxn + "  as hd ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmthuoc + " AS thuoc ON hd.mahh = thuoc.mahh ";
                    strsql_kb_nt += "   where hd.xoa = 0 ";
                    strsql_kb_nt += "       and (hd.ngaylap :: date) >=:tungay";
                    strsql_kb_nt += "       and (hd.ngaylap :: date) <=:denngay";
                    strsql_kb_nt += "       and hd.maphong in (" + pMaPhong + ")";
                    strsql_kb_nt += "       and hd.noitru = 0 ";
                    strsql_kb_nt += "       and COALESCE(hd.maba,'') like 'N%'";
                    strsql_kb_nt += "       and COALESCE(hd.bant, 0) = 1";
                    if (pLoaiVT0Phi) {
                        strsql_kb_nt += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 1)    ";
                    }
                    if (pLoaiVTPhi) {
                        strsql_kb_nt += "   and not (hd.kyhieu = 'TVT' and hd.loaitoa = 2)    ";
                    }
                    if (pLoaiToaMuaNgoai) {
                        strsql_kb_nt += "   and hd.muangoai = 0    ";
                    }
                    if (pLoaiTruThuocKhongThanh) {
                        strsql_kb_nt += "   and hd.bhyt = 1    ";
                    }
                    strsql_kb_nt += "   group by hd.mabn, hd.makh, hd.iddienbien";
                    strsql_kb_nt += "  ) AS THUOC ON qt.mabn = THUOC.mabn and qt.makb = THUOC.makh and qt.iddienbien = THUOC.iddienbien";
                    strsql_kb_nt += " LEFT JOIN ";
                    strsql_kb_nt += " ( ";
                    if (mabvbh == "92004" || mabvbh == "79029")
                        strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as thuthuat ";
                    else
                        strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as thuthuat ";
                    strsql_kb_nt += "   ,cd.iddienbien";
                    strsql_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                    strsql_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls and (cls.kho = 'PT' or cls.kho = 'TT')";
                    strsql_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0 ";
                    strsql_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                    strsql_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                    strsql_kb_nt += "   AND COALESCE(cd.maba,'') like 'N%'";
                    strsql_kb_nt += "   AND COALESCE(cd.bant, 0) = 1";
                    strsql_kb_nt += "   AND cd.maphong in (" + pMaPhong + ")";
                    if (pLoaiTruClsNoiTru) {
                        strsql_kb_nt += "   AND cd.noitru = 0";
                    }
                    if (pLoaiTruClsKhongThanh & pLoaiTruClsThanh) {
                        strsql_kb_nt += "    AND cd.bhyt = 2";
                    } else {
                        if (pLoaiTruClsKhongThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 0";
                        }
                    }
                    strsql_kb_nt += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien";
                    strsql_kb_nt += "  ) AS PTTT  ON qt.mabn = PTTT.mabn and qt.makb = PTTT.makb and qt.maba = PTTT.maba and qt.iddienbien = PTTT.iddienbien";
                    if (pPtTtSkb == 2) {
                        strsql_kb_nt += " LEFT JOIN ";
                        strsql_kb_nt += " ( ";
                        // This CLS lists iddienbien early in its select; column position inside a
                        // joined subquery does not matter, because the outer query refers to it by
                        // name.
                        if (mabvbh == "92004" || mabvbh == "79029")
                            strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, cd.iddienbien, current.sumtext(cls.tencls || ' (' || (cd.soluong :: int) || ' ' || cls.dvt || ')'|| '; ') as canlamsang ";
                        else
                            strsql_kb_nt += "   select cd.mabn, cd.makb, cd.maba, cd.iddienbien, current.sumtext(cls.tencls || (case when cd.soluong > 1 then ' (' || (cd.soluong :: int) ||' ' || cls.dvt || ')' else '' end) || '; ') as canlamsang ";
                        strsql_kb_nt += "   from  " + ClsTableName.tbl_c_chidinhcls + "  as cd ";
                        strsql_kb_nt += "   left join " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                        strsql_kb_nt += "   WHERE cd.xoa = 0 and cd.dongia > 0";
                        strsql_kb_nt += "   AND (cls.laybo = 0 or (cls.laybo = 1 and COALESCE(cls.macha,'') = ''))";
                        strsql_kb_nt += "   AND cls.kho NOT IN ( 'KB','GB','DV','PT','TT')";
                        strsql_kb_nt += "   AND (cd.ngaykcb :: date) >=:tungay";
                        strsql_kb_nt += "   AND (cd.ngaykcb :: date) <=:denngay";
                        // Orders here need a non-empty maba and bant 1, with the kho and laybo
                        // conditions in WHERE as elsewhere in this branch.
                        strsql_kb_nt += "   AND COALESCE(cd.maba,'') <> ''";
                        strsql_kb_nt += "   AND COALESCE(cd.bant, 0) = 1";
                        strsql_kb_nt += "   AND cd.maphong in (" + pMaPhong + ")";
                        if (pLoaiTruClsNoiTru) {
                            strsql_kb_nt += "   AND cd.noitru = 0";
                        }
                        if (pLoaiTruClsKhongThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 1";
                        }
                        if (pLoaiTruClsThanh) {
                            strsql_kb_nt += "    AND cd.bhyt = 0";
                        }
                        strsql_kb_nt += "   group by cd.mabn, cd.makb, cd.maba, cd.iddienbien";
                        strsql_kb_nt += "  ) AS CLS  ON qt.mabn = CLS.mabn and qt.makb = CLS.makb and qt.maba = CLS.maba and qt.iddienbien = CLS.iddienbien";
                    }
                    strsql_kb_nt += " WHERE (qt.ngaygio :: date) >=:tungay";
                    strsql_kb_nt += "   AND (qt.ngaygio :: date) <=:denngay";
                    strsql_kb_nt += "   AND qt.maxt = '07'";
                    if (pDoiTuong != "") {
                        strsql_kb_nt += "   AND dt.madt in (" + pDoiTuong + ")";
                    }
                    strsql_kb_nt += "   AND (dk.ttkham > 0) ";
                    strsql_kb_nt += "   AND (kb.dakham > 0) ";
                    strsql_kb_nt += "   AND COALESCE(kb.maba,'') <> ''";
                    // Rows need kb.bant 1, a non-empty qt.manv and qt.khamcuoi 1, and must belong
                    // to a listed room.
                    strsql_kb_nt += "   AND COALESCE(kb.bant, 0)  = 1";
                    strsql_kb_nt += "   AND COALESCE(qt.manv, '') <> ''";
                    strsql_kb_nt += "   AND COALESCE(qt.khamcuoi, 0)  = 1";
                    strsql_kb_nt += "   AND qt.maphong in (" + pMaPhong + ")";
                    strsql_kb_nt += sqlWhere;
                    strsql_kb_nt += " ORDER BY  bn.mabn) ";
                    // Same part selection as the all-rooms branch: "0" for all four, "1" for the
                    // kb parts, anything else for the qt parts.
                    if (pThongKe == "0") {
                        strsql = strsql1 + " UNION ALL " + strsql1_kb_nt + " UNION ALL " + strsql + " UNION ALL " + strsql_kb_nt;
                    } else if (pThongKe == "1") {
                        strsql = strsql1 + " UNION ALL " + strsql1_kb_nt;
                    } else {
                        strsql = strsql + " UNION ALL " + strsql_kb_nt;
                    }
                    // From here the steps match the all-rooms branch: same parameters, adapter and
                    // table name, so the returned table has one shape whichever branch ran.
                    cmd = new NpgsqlCommand(strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Numeric)).Value = pTuoiTu * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Numeric)).Value = pTuoiDen * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("tutuoi", NpgsqlDbType.Numeric)).Value = pTuoiTu;
                    cmd.Parameters.Add(new NpgsqlParameter("dentuoi", NpgsqlDbType.Numeric)).Value = pTuoiDen;
                    da = new NpgsqlDataAdapter();
                    da.SelectCommand = cmd;
                    dt.TableName = "sokhambenh";
                    // Fill appends the rows to dt, which was created empty at the start of this
                    // call.
                    da.Fill(dt);
                }

            } catch (NpgsqlException ex) {
                // The caught exception is thrown again, so Npgsql errors reach the caller and no
                // table is returned.
                throw ex;
            }
            // Reached only after Fill completes; the returned object is the member dt, which the
            // next call replaces with a new table.
            return dt;
        }

        /// <summary>
        /// Turns a comma-separated list into PostgreSQL escape-string literals for an IN (...)
        /// clause. Each item may arrive bare or already wrapped in single quotes; both forms end up
        /// as the same literal, so "P01, 'P02'" gives E'P01',E'P02'.
        /// </summary>
        private static string BuildSkbInList(string list) {
            // Null and empty are returned untouched, so the caller's == "" and != "" tests still
            // see them as they were.
            if (string.IsNullOrEmpty(list)) return list;
            List<string> items = new List<string>();
            // Splitting is on every comma, quoted or not, and each piece is trimmed; "a,,b" yields
            // E'a',E'',E'b'.
            foreach (string part in list.Split(',')) {
                string v = part.Trim();
                // Only an item that starts and ends with a quote and has at least two characters
                // is unwrapped, with doubled quotes inside turned back into single ones: 'O''K'
                // becomes O'K. A lone quote character is left as it is.
                if (v.Length >= 2 && v[0] == '\'' && v[v.Length - 1] == '\'') {
                    v = v.Substring(1, v.Length - 2).Replace("''", "'");
                }
                // Backslashes are doubled because in an E'' literal a backslash starts an escape,
                // and quotes are doubled so they stay inside the literal: O'K becomes E'O''K', and
                // a\b becomes E'a\\b'.
                items.Add("E'" + v.Replace("\\", "\\\\").Replace("'", "''") + "'");
            }
            // Items are rejoined with commas and no spaces, ready to sit between the parentheses
            // of IN.
            return string.Join(",", items);
        }
    }
}
