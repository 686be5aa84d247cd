/*
 * Builds and runs one PostgreSQL query that lists registration rows joined with patient
 * demographics, lookup names, examination status and card details, and returns them as a
 * DataTable. GetBenhNhanDK picks one of two query shapes from pKSK. The first is filtered either
 * by registration date and period or by a list of codes. The second is filtered by date and period
 * and can be unioned with rows flagged for follow-up. When a code list is used, ParseMadvhdList
 * turns the caller's comma-separated text into an array that is bound as a single array parameter
 * on a command built over bsConn.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// pTaiKham is read only when pKSK is false, and pMadvhd only when pKSK is true. The two
        /// shapes return different column sets: only the non-pKSK shape has mstnoict, the TN
        /// columns, hb and fio2. Callers reading the table must know which shape they asked for.
        /// </summary>
        public DataTable GetBenhNhanDK(DateTime pNgay, string pThangkt, string pNamkt, int pTaiKham, bool pKSK, string pMadvhd)
        {
            // A new table is created on each call, so rows from an earlier call never appear in
            // this result.
            dt = new DataTable();
            try
            {
                string Sql = "";
                // Stays null unless the code-list filter is chosen. At the parameter step, that
                // null decides whether @madvhd is bound at all.
                string[] madvhdList = null;
                if (pKSK == true)
                {
                    // This branch joins only the plain commune table for address names and has no
                    // joins to the TN or hb data.
                    Sql += "  SELECT DISTINCT PS.mabn, PS.makb, BN.holot, BN.ten, BN.hinh, BN.ngaysinh, BN.diachi, BN.nhom_mau, BN.noicap, BN.ngaycap, ";
                    Sql += "          CAST(BN.gioitinh AS INT), CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt,";
                    Sql += "          BN.dienthoai, BN.cmnd,  BN.email, BN.giayks, BN.noict, BN.diachinoict, BN.macv, tencv, BN.maqg,";
                    Sql += "          BN.manghe, tennghe, BN.madt, DT.tendt,BN.matg, tentg,";
                    Sql += "          BN.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa, BN.thamgiabh, BN.maloaicb, COALESCE(BN.opc, 0) as opc, BN.bhxh,";
                    Sql += "          PS.maba, PS.ngaydk, PS.maphong, PHONG.tenphong, KB.maphong as maphongkham, PK.tenphong as tenphongkham, ";
                    Sql += "          KB.sott, KB.tinhtrang, manoigt, noigt, cdoantd, PS.madt AS madtuong, DTG.tendt AS tendtuong, DTG.bhyt,";
                    Sql += "          PS.tienck, PS.khamdv, tuoi, CAST(dvttuoi AS INT) as id,";
                    Sql += "          (CASE WHEN dvttuoi = 1 THEN 'Tuổi' ";
                    Sql += "                WHEN dvttuoi = 2 THEN 'Tháng' ELSE 'Ngày' END) AS dvttuoi,";
                    Sql += "          PS.mathe, PS.ngaybd, PS.ngaykt,";
                    Sql += "          PS.mabvdk, BVDK.tenbv AS tenbvdk, ";
                    Sql += "          PS.mabvkb, BVKB.tenbv AS tenbvkb, ";
                    Sql += "          PS.manoicap, NC.tennoicap, PS.tuyen, PS.luubenh,";
                    Sql += "          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh, PS.cmndqh, ";
                    Sql += "          PS.chieucao, PS.cannang, PS.vongnguc, PS.vongdau, PS.huyetap, PS.nhietdo, PS.mach, PS.nhiptho,";
                    Sql += "          PS.ttkham, dakham, PS.uutien, PS.tngt, PS.cbsv, PS.madvhd, PS.bacluong, COALESCE(PS.namsinh, 0) as namsinh,";
                    Sql += "          COALESCE(PS.dtss, '') as dtss,  COALESCE(PS.mienchitra, 0) as mienchitra, PS.mahongheo, PS.giayxacnhan, PS.giaychungsinh, PS.bntaikham, PS.maicdtd, PS.maphonghd,";
                    Sql += "          COALESCE(PS.dieutriopc, 0) as dieutriopc, ps.ngaymienct, COALESCE(PS.loaibn, 0) as loaibn,";
                    Sql += "          PS.ngay5nam, PS.socttd, PS.tungaytd, PS.denngaytd, PS.thetam, COALESCE(PS.tuyenxml, 0) as tuyenxml, ";
                    Sql += "          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao, PS.nguycotenga, PS.sangloctenga, PS.quetcccd, ";
                    Sql += "          PS.trangthaichuyentuyen, PS.giayxacnhancutru,";
                    // Postfix ISNULL is a PostgreSQL boolean test. These two columns come back as
                    // true when the stored value is null, not as the stored values.
                    Sql += "          PS.giayluu ISNULL as giayluu, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen";
                    Sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                    // Matches on mabn and makb only. If several examination rows share that pair,
                    // each one yields its own output row, and DISTINCT collapses them only when
                    // every selected column is equal.
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn AND PS.makb = KB.makb) ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PK ON PS.maphong = PK.maphong ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PHONG ON PS.maphong = PHONG.maphong ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON PS.madt = DTG.madt ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVDK ON PS.mabvdk = BVDK.mabv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVKB ON PS.mabvkb = BVKB.mabv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap ";
                    // Keeps a registration when themoi is non-zero or cothe is zero, in both the
                    // date path and the code-list path.
                    Sql += " WHERE  (PS.themoi != 0 OR PS.cothe = 0) ";
                    // The test is for an exact empty string. A null pMadvhd is not equal to "", so
                    // it goes to the list branch, parses to an empty array, and ANY over an empty
                    // array matches no row.
                    if (pMadvhd == "")
                    { 
                        Sql += "        AND   PS.thangkt = @thangkt";
                        Sql += "        AND   PS.namkt   = @namkt";
                        // The date parts are put into the SQL as integer text, and the time of day
                        // in pNgay is ignored. For a day of 5, the clause reads date_part('day',
                        // PS.ngaydk) = 5.
                        Sql += "        AND   date_part('day', PS.ngaydk) = " + pNgay.Day.ToString();
                        Sql += "        AND   date_part('month',PS.ngaydk) = " + pNgay.Month.ToString();
                        Sql += "        AND   date_part('year',PS.ngaydk)  = " + pNgay.Year.ToString();
                    }
                    else {
                        madvhdList = ParseMadvhdList(pMadvhd ?? "");
                        // COALESCE turns a null madvhd into '', so a list holding an empty quoted
                        // item '' selects registrations that have no code. Npgsql sends the string
                        // array as one array parameter.
                        Sql += "        AND   COALESCE(PS.madvhd, '') = ANY(@madvhd)";
                    }
                    Sql += " ORDER BY PS.mabn ASC";
                }
                else
                {
                    // The outer DISTINCT over the derived table NV lets the final ORDER BY apply
                    // to the combined result when the UNION half is added.
                    Sql += " SELECT  DISTINCT NV.*   FROM ";
                    Sql += " ( SELECT DISTINCT PS.mabn, PS.makb, BN.holot, BN.ten, BN.hinh, BN.ngaysinh, BN.diachi, BN.nhom_mau, BN.noicap, BN.ngaycap, ";
                    Sql += "          CAST(BN.gioitinh AS INT), CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt,";
                    Sql += "          BN.dienthoai, BN.cmnd, BN.email, BN.giayks, BN.noict, BN.diachinoict, BN.mstnoict, BN.macv, tencv, BN.maqg,";
                    Sql += "          BN.manghe, tennghe, BN.madt, DT.tendt,BN.matg, tentg,";
                    // The XA4750 names win when that join matches. In PostgreSQL, || with any null
                    // part gives null, so if any of its three name parts is null, the whole XA4750
                    // string falls back to the XA, huyen and tinh names.
                    Sql += "          BN.maxa, COALESCE(XA4750.viettat, XA.viettat) as viettat, COALESCE((XA4750.tenxa || '-' || XA4750.tenhuyen || '-' || XA4750.tentinh),(XA.tenxa || '-' || huyen.tenhuyen || '-' || tinh.tentinh)) as phuongxa, BN.thamgiabh, BN.maloaicb, COALESCE(BN.opc, 0) as opc, BN.bhxh,";
                    Sql += "          PS.maba, PS.ngaydk, PS.maphong, PHONG.tenphong, KB.maphong as maphongkham, PK.tenphong as tenphongkham, ";
                    Sql += "          KB.sott, KB.tinhtrang, manoigt, noigt, cdoantd, PS.madt AS madtuong, DTG.tendt AS tendtuong, DTG.bhyt,";
                    Sql += "          PS.tienck, PS.khamdv, tuoi, CAST(dvttuoi AS INT) as id,";
                    Sql += "          (CASE WHEN dvttuoi = 1 THEN 'Tuổi' ";
                    Sql += "                WHEN dvttuoi = 2 THEN 'Tháng' ELSE 'Ngày' END) AS dvttuoi,";
                    Sql += "          PS.mathe, PS.ngaybd, PS.ngaykt,";
                    Sql += "          PS.mabvdk, BVDK.tenbv AS tenbvdk, ";
                    Sql += "          PS.mabvkb, BVKB.tenbv AS tenbvkb, ";
                    Sql += "          PS.manoicap, NC.tennoicap, PS.tuyen, PS.luubenh,";
                    Sql += "          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh, PS.cmndqh, ";
                    Sql += "          PS.chieucao, PS.cannang, PS.vongnguc, PS.vongdau, PS.huyetap, PS.nhietdo, PS.mach, PS.nhiptho,";
                    Sql += "          PS.ttkham, KB.dakham, PS.uutien, PS.tngt, PS.cbsv, PS.madvhd, PS.bacluong, COALESCE(PS.namsinh, 0) as namsinh,";
                    Sql += "          COALESCE(PS.dtss, '') as dtss,  COALESCE(PS.mienchitra, 0) as mienchitra, PS.mahongheo, PS.giayxacnhan, PS.giaychungsinh, PS.bntaikham, PS.maicdtd, PS.maphonghd,";
                    Sql += "          COALESCE(PS.dieutriopc, 0) as dieutriopc, ps.ngaymienct, COALESCE(PS.loaibn, 0) as loaibn,";
                    Sql += "          PS.ngay5nam, PS.socttd, PS.tungaytd, PS.denngaytd, PS.thetam, COALESCE(PS.tuyenxml, 0) as tuyenxml, ";
                    Sql += "          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao, PS.nguycotenga, PS.sangloctenga, PS.quetcccd,";
                    Sql += "          PS.trangthaichuyentuyen, PS.giayxacnhancutru,";
                    Sql += "          PS.giayluu ISNULL as giayluu, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen,";
                    Sql += "          TN.loai, TN.nguycocao, TN.nguycotrungbinh, TN.diem, TN.capcuunang, TN.chidinhchamsoc, TN.tsdiung, TN.nhiem, TN.khongnguoinha, TN.khuyentat, TN.uutienhotro, TN.ycdichvu, TN.thuocdiung, ";
                    Sql += "          KB.hb, KB.fio2 ";
                    Sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    // Matched on XA4750.id, not on a maxa column, and using the same BN.maxa value
                    // as the XA join.
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmxa4750 + " AS XA4750 ON BN.maxa = XA4750.id ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                    // Unlike the other two joins to this table, this one also requires the room to
                    // match. A registration therefore pairs only with examination rows in its own
                    // room.
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn AND PS.makb = KB.makb AND PS.maphong = KB.maphong)";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PK ON PS.maphong = PK.maphong ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PHONG ON PS.maphong = PHONG.maphong ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON PS.madt = DTG.madt ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVDK ON PS.mabvdk = BVDK.mabv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVKB ON PS.mabvkb = BVKB.mabv ";
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap ";
                    // Adds the TN columns by mabn and makb. When no TN row exists, those columns
                    // are null.
                    Sql += "     LEFT JOIN " + ClsTableName.tbl_c_pstenga + " AS TN ON PS.mabn = TN.mabn AND PS.makb = TN.makb";
                    // The same inlined date filter as the other branch, combined here with the
                    // period parameters in both paths.
                    Sql += " WHERE        date_part('day',PS.ngaydk)   = " + pNgay.Day.ToString();
                    Sql += "        AND   date_part('month',PS.ngaydk) = " + pNgay.Month.ToString();
                    Sql += "        AND   date_part('year',PS.ngaydk)  = " + pNgay.Year.ToString();
                    Sql += "        AND   PS.thangkt   = @thangkt";
                    Sql += "        AND   PS.namkt   = @namkt";
                    // The UNION half must select the same number of columns, in the same order and
                    // with compatible types, as the first half. Any column added to one half has
                    // to be added to the other or the query fails.
                    if (pTaiKham == 1)// the them benh nhan tai kham trong ngay hien tai, benh nhan tai kham hom truoc
                    {
                        Sql += " UNION ";
                        // This half has no date or period filter. Every row with taikham = 1 and
                        // cotk = 1 that passes the themoi/cothe test is added whatever its
                        // registration date.
                        Sql += " SELECT DISTINCT PS.mabn, PS.makb, BN.holot, BN.ten, BN.hinh, BN.ngaysinh, BN.diachi,  BN.nhom_mau, BN.noicap, BN.ngaycap,";
                        Sql += "          CAST(BN.gioitinh AS INT), CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt,";
                        Sql += "          BN.dienthoai, BN.cmnd, BN.email, BN.giayks, BN.noict, BN.diachinoict, BN.mstnoict, BN.macv, tencv, BN.maqg,";
                        Sql += "          BN.manghe, tennghe, BN.madt, DT.tendt,BN.matg, tentg,";
                        // Address names here come only from XA, huyen and tinh, with no XA4750
                        // fallback, so the same patient can show a different phuongxa in the two
                        // halves.
                        Sql += "          BN.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa, BN.thamgiabh, BN.maloaicb, COALESCE(BN.opc, 0) as opc, BN.bhxh,";
                        Sql += "          PS.maba, PS.ngaydk, PS.maphong, PHONG.tenphong, KB.maphong as maphongkham, PK.tenphong as tenphongkham, ";
                        Sql += "          KB.sott, KB.tinhtrang, manoigt, noigt, cdoantd, PS.madt AS madtuong, DTG.tendt AS tendtuong, DTG.bhyt,";
                        Sql += "          PS.tienck, PS.khamdv, tuoi, CAST(dvttuoi AS INT) as id,";
                        Sql += "          (CASE WHEN dvttuoi = 1 THEN 'Tuổi' ";
                        Sql += "                WHEN dvttuoi = 2 THEN 'Tháng' ELSE 'Ngày' END) AS dvttuoi,";
                        Sql += "          PS.mathe, PS.ngaybd, PS.ngaykt,";
                        Sql += "          PS.mabvdk, BVDK.tenbv AS tenbvdk, ";
                        Sql += "          PS.mabvkb, BVKB.tenbv AS tenbvkb, ";
                        Sql += "          PS.manoicap, NC.tennoicap, PS.tuyen, PS.luubenh,";
                        Sql += "          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh, PS.cmndqh,";
                        Sql += "          PS.chieucao, PS.cannang, PS.vongnguc, PS.vongdau, PS.huyetap, PS.nhietdo, PS.mach, PS.nhiptho,";
                        Sql += "          PS.ttkham, dakham, PS.uutien, PS.tngt, PS.cbsv, PS.madvhd, PS.bacluong, COALESCE(PS.namsinh, 0) as namsinh,";
                        Sql += "          COALESCE(PS.dtss, '') as dtss,  COALESCE(PS.mienchitra, 0) as mienchitra, PS.mahongheo, PS.giayxacnhan, PS.giaychungsinh, PS.bntaikham, PS.maicdtd, PS.maphonghd,";
                        Sql += "         COALESCE(PS.dieutriopc, 0) as dieutriopc, ps.ngaymienct, COALESCE(PS.loaibn, 0) as loaibn,";
                        Sql += "          PS.ngay5nam, PS.socttd, PS.tungaytd, PS.denngaytd, PS.thetam,  COALESCE(PS.tuyenxml, 0) as tuyenxml, ";
                        Sql += "          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao, PS.nguycotenga, PS.sangloctenga, PS.quetcccd,";
                        Sql += "          PS.trangthaichuyentuyen, PS.giayxacnhancutru,";
                        Sql += "          PS.giayluu ISNULL as giayluu, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen,";
                        Sql += "          TN.loai, TN.nguycocao, TN.nguycotrungbinh, TN.diem, TN.capcuunang, TN.chidinhchamsoc, TN.tsdiung, TN.nhiem, TN.khongnguoinha, TN.khuyentat, TN.uutienhotro, TN.ycdichvu, TN.thuocdiung, KB.hb, KB.fio2";

                        Sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn AND PS.makb = KB.makb) ";
                        // Here the examination-room name is looked up through KB.maphong, while
                        // the first half uses PS.maphong for the same tenphongkham column.
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PK ON KB.maphong = PK.maphong ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PHONG ON PS.maphong = PHONG.maphong ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON PS.madt = DTG.madt ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVDK ON PS.mabvdk = BVDK.mabv ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVKB ON PS.mabvkb = BVKB.mabv ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap ";
                        Sql += "     LEFT JOIN " + ClsTableName.tbl_c_pstenga + " AS TN ON PS.mabn = TN.mabn AND PS.makb = TN.makb";
                        Sql += " WHERE  PS.taikham = 1 and PS.cotk = 1 ";
                        Sql += " AND (PS.themoi != 0 OR PS.cothe = 0) ";
                    }
                    // PostgreSQL requires an alias on a subquery in FROM. NV is also the name the
                    // outer SELECT and ORDER BY refer to.
                    Sql += " ) NV  ";
                    Sql += " ORDER BY NV.mabn ASC";
                }
                cmd = new NpgsqlCommand(Sql, bsConn);
                // Both period values are bound in every path, with null replaced by "" before
                // binding.
                cmd.Parameters.AddWithValue("@thangkt", pThangkt ?? "");
                cmd.Parameters.AddWithValue("@namkt", pNamkt ?? "");
                // Bound only when the code-list path ran, because only that SQL text contains
                // @madvhd.
                if (madvhdList != null)
                    cmd.Parameters.AddWithValue("@madvhd", madvhdList);
                da = new NpgsqlDataAdapter(cmd);
                // Fills the new table with every row the query returns, and that table is the
                // return value.
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                // Only NpgsqlException is caught here, and it is thrown again. Every other
                // exception goes straight to the caller.
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Splits a comma-separated list into items. Quoted items may contain commas and use '' for
        /// a literal quote; unquoted items run to the next comma and are trimmed. For example,
        /// 'A','B''C', D gives A, B'C and D. Commas and whitespace between items are skipped, so
        /// empty unquoted entries such as A,,B give no item.
        /// </summary>
        private static string[] ParseMadvhdList(string pList)
        {
            List<string> items = new List<string>();
            int i = 0;
            while (i < pList.Length)
            {
                char c = pList[i];
                // The opening quote starts a quoted item. Its characters, including commas and
                // spaces, are copied until a closing quote.
                if (c == '\'')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < pList.Length)
                    {
                        if (pList[i] == '\'')
                        {
                            // Two quotes in a row stand for one literal quote and do not end the
                            // item. In B''C the pair at the middle becomes one quote and scanning
                            // goes on to C.
                            if (i + 1 < pList.Length && pList[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(pList[i]);
                        i++;
                    }
                    // Added even when the closing quote never came and the loop stopped at the end
                    // of the input. An empty pair '' adds an empty item.
                    items.Add(sb.ToString());
                }
                else if (c == ',' || char.IsWhiteSpace(c))
                {
                    // Separators and whitespace between items are dropped, which also skips
                    // leading spaces before a quoted item.
                    i++;
                }
                else
                {
                    // An unquoted item ends only at a comma, so inner spaces and any quote
                    // characters stay in it. For example, A B,C gives A B and C after trimming the
                    // ends.
                    int start = i;
                    while (i < pList.Length && pList[i] != ',') i++;
                    items.Add(pList.Substring(start, i - start).Trim());
                }
            }
            // An empty or separator-only input gives an empty array.
            return items.ToArray();
        }
    }
}
