/*
 * Reads patient lists, one day's registration record, SMS queue rows, online bookings and their
 * ordered service lines from PostgreSQL, each into a fresh DataTable. Every public method follows
 * the same path: it builds a SELECT string (table names from ClsTableName), binds the variable
 * values as Npgsql parameters, and fills a new DataTable through an NpgsqlDataAdapter on the
 * shared connection bsConn. Each one reassigns the inherited dt, cmd and da fields before use.
 * Most day filters are inlined as integer day, month and year parts of a DateTime. Parameters for
 * the online booking list use :ngaykham instead. QuoteTenCot, TachDanhSachMa, GetThoiGianDatLich
 * and GetWhereNgayKham are the private helpers that shape those strings and parameters.
 */
using System;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Lists patients whose chosen field starts with pValue, case-insensitively, newest code
        /// first. It leaves out patients that already have a registration with tiepnhan set and
        /// those with ttbenhnhan 2. When bVanTay is true, it also returns the fingerprint columns
        /// trai and phai.
        /// </summary>
        public System.Data.DataTable FilterDSBenhNhan(string pField, string pValue, bool bVanTay)
        {
            dt = new System.Data.DataTable();
            string tk = "";
            string holot_tk = ""; string ten_tk = "";
            try
            {
                String s;
                // For "hoten" the value is split on spaces. All words but the last form the
                // family-and-middle part, matched exactly in lower case, and the last word is a
                // prefix of ten. Example: "A B C" gives holot_tk "a b" and ten_tk "C". A single
                // word leaves holot_tk empty, so only rows whose holot is empty in lower case can
                // match.
                if (pField == "hoten")
                {
                    int len_hoten = pValue.Split(' ').Length;
                    for (int i = 0; i < (len_hoten - 1); i++)
                    {
                        holot_tk += pValue.Split(' ')[i] + " ";
                    }
                    holot_tk = holot_tk.Trim().ToLower();
                    ten_tk = pValue.Split(' ')[len_hoten - 1];
                    tk = " WHERE lower(holot) = :holot AND lower(ten) LIKE lower(:ten || '%')";
                }
                else if (pField == "mathe")
                    pField = "bh." + QuoteTenCot(pField);
                else
                    pField = "bn." + QuoteTenCot(pField);

                s = "SELECT bn.mabn, holot, ten, (holot || ' ' || ten) as hoten, hinh, ngaysinh,";
                s += " cast(bn.gioitinh as int), (case when bn.gioitinh = 0 then 'Nữ' else 'Nam' end) as gt,";
                // Age is derived from the day count CURRENT_DATE - ngaysinh using integer
                // division. 0 days gives 1. Under 30 days gives the day count. 30 to 2160 days
                // gives months as days/30, for example 45 gives 1. Anything above gives years as
                // days/365, for example 2161 gives 5.
                s += " (CASE WHEN (CURRENT_DATE - ngaysinh)= 0 THEN 1";
                s += " WHEN (CURRENT_DATE - ngaysinh)<30 THEN (CURRENT_DATE - ngaysinh)";
                s += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN (CURRENT_DATE - ngaysinh)/30";
                s += " ELSE (CURRENT_DATE - ngaysinh)/365 END) as tuoi,";
                // id and dvttuoi label the unit of tuoi with the same thresholds: 3 and 'Ngày'
                // under 30 days (including day 0, where tuoi is 1), 2 and 'Tháng' up to 2160 days,
                // and otherwise 1 and 'Tuổi'.
                s += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 3";
                s += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 2";
                s += " ELSE 1 END) as id,";
                s += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 'Ngày'";
                s += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 'Tháng'";
                s += " ELSE 'Tuổi' END) as dvttuoi,";
                s += " bn.diachi, bn.dienthoai, cmnd, giayks, noict,";
                s += " bn.macv, tencv, maqg, bn.manghe, tennghe,";
                s += " bn.madt, dt.tendt, bn.matg, tentg, ";
                s += " bn.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa,";
                s += " bh.mathe, bh.ngaybd, bh.ngaykt, bh.mabvdk, bv.tenbv as tenbvdk, bh.mabvkb, bvk.tenbv as tenbvkb,";
                s += " bn.madtuong , doituong.tendt as tendtuong, bh.manoicap, nc.tennoicap, bh.themoi, case when bh.themoi = 0 then 'Thẻ BH cũ' when bh.themoi = 1 then 'Thẻ BH mới' else '' end as tenthe,";
                s += " cast(bn.ttbenhnhan as int) as ttbenhnhan ";
                // The fingerprint columns are added only together with the fig join below. Both
                // checks must stay in step or the query names an unknown alias.
                if (bVanTay)
                {
                    s += " , fig.trai, fig.phai";
                }
                s += " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dt ON bn.madt = dt.madt";
                s += " LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS tg ON bn.matg = tg.matg";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
                s += " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
                s += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS doituong ON bn.madtuong = doituong.madt ";
                s += " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa";
                s += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen";
                s += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                // These are LEFT JOINs, so patients without a card, address or catalog match still
                // appear with nulls. A patient with several card rows appears once per card row.
                s += " LEFT JOIN " + ClsTableName.tbl_dmthebhyt + " AS bh ON bn.mabn = bh.mabn";
                s += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bv ON bh.mabvdk = bv.mabv";
                s += " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvk ON bh.mabvkb = bvk.mabv";
                s += " LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS nc ON bh.manoicap = nc.manoicap";
                if (bVanTay)
                {
                    s += " LEFT JOIN " + ClsTableName.tbl_dmfinger + " AS fig ON bn.mabn = fig.mabn";
                }
                // pField was not rewritten in the "hoten" branch, so this test still sees the
                // original value.
                if (pField == "hoten")
                {
                    s += tk;
                }
                else
                {
                    s += " WHERE lower(" + pField + ") LIKE lower(:giatri || '%')";
                }
                // This line begins with AND, which relies on both branches above having already
                // opened a WHERE clause.
                s += "   AND bn.mabn not in ( select mabn from " + ClsTableName.tbl_c_psdangky + " where tiepnhan is not null ) and bn.ttbenhnhan != 2";
                s += " ORDER BY bn.mabn DESC";
                cmd = new NpgsqlCommand(s, bsConn);
                if (pField == "hoten")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("holot", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = holot_tk;
                    cmd.Parameters.Add(new NpgsqlParameter("ten", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = ten_tk;
                }
                else
                {
                    // A null pValue is bound as an empty string. The pattern then becomes '%',
                    // which matches every non-null value of the column.
                    cmd.Parameters.Add(new NpgsqlParameter("giatri", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pValue ?? "";
                }
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns the registration of patient pMabn under visit code pMakb made on the calendar
        /// day of pNgay. The result joins patient details, address, rooms, the examination row with
        /// the same mabn and makb, and card and hospital names. DISTINCT collapses identical rows
        /// that the joins may repeat.
        /// </summary>
        public System.Data.DataTable GetBenhNhan(String pMabn, String pMakb, DateTime pNgay)
        {
            dt = new System.Data.DataTable();
            try
            {
                // dvttuoi is read as a stored code: 1 means 'Tuổi', 2 means 'Tháng', anything else
                // 'Ngày', and id is that code as int. "giayluu ISNULL" returns a boolean that is
                // true when the column is null, not the column value. The day is matched by
                // comparing date_part results with the integer parts of pNgay, so its time of day
                // does not matter.
                String s = "  SELECT DISTINCT PS.mabn, PS.makb, BN.holot, BN.ten, BN.hinh, BN.ngaysinh, BN.diachi, BN.nhom_mau, \r\n          CAST(BN.gioitinh AS INT), CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt,\r\n          BN.dienthoai, BN.cmnd, BN.email, BN.giayks, BN.noict, BN.diachinoict, BN.mstnoict, BN.macv, tencv, BN.maqg,\r\n          BN.manghe, tennghe, BN.madt, DT.tendt,BN.matg, tentg, \r\n          BN.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa, BN.thamgiabh, BN.bhxh,\r\n          PS.maba, PS.ngaydk, PS.maphong, PHONG.tenphong, KB.maphong as maphongkham, PK.tenphong as tenphongkham, \r\n          KB.sott, KB.tinhtrang, manoigt, noigt, cdoantd, PS.madt AS madtuong, DTG.tendt AS tendtuong,\r\n          PS.tienck, PS.khamdv, tuoi, CAST(dvttuoi AS INT) as id,\r\n          (CASE WHEN dvttuoi = 1 THEN 'Tuổi' \r\n                WHEN dvttuoi = 2 THEN 'Tháng' ELSE 'Ngày' END) AS dvttuoi,\r\n          PS.mathe, PS.ngaybd, PS.ngaykt,\r\n          PS.mabvdk, BVDK.tenbv AS tenbvdk, \r\n          PS.mabvkb, BVKB.tenbv AS tenbvkb, \r\n          PS.manoicap, NC.tennoicap, PS.tuyen, PS.luubenh,\r\n          loaiqh, hotenqh, diachiqh, dienthoaiqh, cmndqh,\r\n          PS.chieucao, PS.cannang, PS.vongnguc, PS.vongdau, PS.huyetap, PS.nhietdo, PS.mach, PS.nhiptho,\r\n          ttkham, dakham, PS.namsinh, COALESCE(PS.dtss, '') as dtss,  COALESCE(PS.mienchitra, 0) as mienchitra, PS.mahongheo, PS.maicdtd, PS.loaibn,\r\n          PS.ngay5nam, PS.socttd, PS.tungaytd, PS.denngaytd, PS.thetam, KB.hb, KB.fio2, \r\n          PS.trangthaichuyentuyen, PS.giayxacnhancutru, \r\n          PS.giayluu ISNULL as giayluu, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen FROM " + ClsTableName.tbl_c_psdangky + " AS PS \r\n\r\n      LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn \r\n      LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt\r\n      LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg\r\n      LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe\r\n      LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv\r\n      LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa\r\n      LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen\r\n     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh\r\n     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn AND PS.makb = KB.makb) \r\n      LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PK ON KB.maphong = PK.maphong \r\n      LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PHONG ON PS.maphong = PHONG.maphong \r\n      LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON PS.madt = DTG.madt \r\n      LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVDK ON PS.mabvdk = BVDK.mabv \r\n      LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVKB ON PS.mabvkb = BVKB.mabv \r\n      LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap \r\n  WHERE  PS.mabn = :mabn and PS.makb = :makb\r\n        AND date_part('day',PS.ngaydk)   = " + pNgay.Day.ToString() + "\r\n        AND date_part('month',PS.ngaydk) = " + pNgay.Month.ToString() + "\r\n        AND date_part('year',PS.ngaydk)  = " + pNgay.Year.ToString();
                cmd = new NpgsqlCommand(s, bsConn);
                // Only the patient and visit codes are bound parameters; the date parts are
                // literal integers in the text.
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns the SMS rows of the sms.sms table for the day of pNgay with error = 0, with the
        /// room name joined in, in ascending giocapstt order.
        /// </summary>
        public System.Data.DataTable GetBenhNhanSms(DateTime pNgay)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                s += " select sms.sdt, sms.tenbn, sms.phong, phong.tenphong, sms.stt ";
                s += " from sms.sms as sms";
                s += " left join " + ClsTableName.tbl_dmphong + " as phong";
                s += " on sms.phong = phong.maphong";
                s += " where  error = 0";
                // The day, month and year of pNgay are inlined as integers, so only the calendar
                // day matters and the time of day is ignored.
                s += "    and date_part('day', ngay)   = " + pNgay.Day.ToString();
                s += "    and date_part('month', ngay) = " + pNgay.Month.ToString();
                s += "    and date_part('year', ngay)  = " + pNgay.Year.ToString();
                s += " order by giocapstt asc";
                cmd = new NpgsqlCommand(s, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns not-yet-handled online bookings for the day of pNgay. The query shape depends
        /// first on the "mabvbh" setting, then on pNhaCC. Every branch ends its select list with
        /// GetThoiGianDatLich and the constant chuan_sql column and its WHERE clause with
        /// GetWhereNgayKham, so the :ngaykham parameter bound below is always referenced. The nhacc
        /// column tags which booking table a row came from.
        /// </summary>
        public System.Data.DataTable GetBenhNhanWeb(DateTime pNgay, Int32 pNhaCC)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                // The setting is read once here and compared against fixed codes. The first two
                // matches take precedence over pNhaCC.
                var mabv = LibraryApp.ClsThamSo.GetThamSo("mabvbh");

                // For these two setting values, rows from datlichkham_dangkydatlich (nhacc 0,
                // trangthai 0) and from dangkykol (nhacc 2, dadangky null or 0) are merged. The
                // two selects must keep the same column count, order and compatible types for
                // UNION ALL to run. This is why the first side fills id, maluotkham, madt and
                // mathe with constants, and ngaysinh is cast to date on both sides.
                if (mabv == "92118" || mabv == "79029")
                {
                    s += "    select a.msbn, a.maphong, a.tenphong, a.manv, a.hotennv, a.slotgio_tuden, 0 as id,";
                    s += "           b.hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh::date , b.sdt, b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                    s += "           '' as maluotkham, '' as madt, '' as mathe, ";
                    s += "           0 as nhacc, ";
                    s += GetThoiGianDatLich("a", false);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.datlichkham_dangkydatlich  as a ";
                    s += "    left join datlichkham.datlichkham_benhnhan as b on a.msbn = b.msbn";                                                                           
                    s += " where a.trangthai = 0";
                    s += GetWhereNgayKham(ref pNgay, "a.ngaykham");
                    // UNION ALL keeps duplicates, and this branch has no ORDER BY, so row order is
                    // whatever the database returns.
                    s += " UNION ALL ";
                    s += "    select a.hisid as msbn,  a.roomid as maphong, '' as tenphong, '' as manv, '' as hotennv, a.timeslot as slotgio_tuden, a.number as id,";
                    s += "           (b.holot || ' ' || b.ten) as hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh::date , b.dienthoai as sdt, b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                    s += "           a.orderid as maluotkham, a.patienttype as madt, a.hiqrcode as mathe,  ";
                    s += "           2 as nhacc,  ";
                    s += GetThoiGianDatLich("a", false);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.dangkykol  as a";
                    s += "    left join current.dmbenhnhan as b on a.hisid = b.mabn";
                    s += "  where COALESCE(a.dadangky, 0) = 0";
                    s += GetWhereNgayKham(ref pNgay, "a.date");
                }
                else if (mabv == "92013")
                {
                    s += "    select a.hisid as msbn,  a.roomid as maphong, '' as tenphong, '' as manv, '' as hotennv, a.timeslot as slotgio_tuden, ";
                    s += "           a.number as id, (b.holot || ' ' || b.ten) as hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh, b.dienthoai as sdt, ";
                    s += "           b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt, a.orderid as maluotkham, ";
                    s += "           a.patienttype as madt, a.hiqrcode as mathe, a.hospitalid, a.expireddate, a.startdate, a.fiveyeardate, 2 as nhacc, ";
                    s += GetThoiGianDatLich("a", true);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.dangkykol  as a";
                    s += "    left join current.dmbenhnhan as b on a.hisid = b.mabn";
                    s += "    where COALESCE(a.dadangky, 0) = 0";
                    s += GetWhereNgayKham(ref pNgay, "a.date");
                    s += " order by a.number asc";
                }
                else if (pNhaCC == 0)
                {
                    s += "    select a.msbn, a.maphong, a.tenphong, a.manv, a.hotennv, a.slotgio_tuden, 0 as id,";
                    s += "           b.hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh, b.sdt, b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                    s += "           '' as maluotkham, '' as madt, '' as mathe, ";
                    s += GetThoiGianDatLich("a", false);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.datlichkham_dangkydatlich  as a";
                    s += "    left join datlichkham.datlichkham_benhnhan as b on a.msbn = b.msbn";
                    s += "    where a.trangthai = 0";
                    s += GetWhereNgayKham(ref pNgay, "a.ngaykham");
                    if (LibraryApp.ClsThamSo.GetThamSo("mabvbh") == "79029")
                    {
                        s += "    and COALESCE(a.mathe, '') = ''";
                    }
                    s += " order by a.dangkydatlichid asc";
                }
                else if (pNhaCC == 1)
                {
                    s += "    select a.hisid as msbn,  a.roomid as maphong, '' as tenphong, '' as manv, '' as hotennv, a.timeslot as slotgio_tuden, a.number as id,";
                    s += "           (b.holot || ' ' || b.ten) as hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh, b.dienthoai as sdt, b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                    s += "           a.orderid as maluotkham, a.patienttype as madt, a.hiqrcode as mathe,  ";
                    s += "           1 as nhacc,  ";
                    s += GetThoiGianDatLich("a", true);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.dangkykol  as a";
                    s += "    left join current.dmbenhnhan as b on a.hisid = b.mabn";
                    s += "    where COALESCE(a.dadangky, 0) = 0";
                    s += GetWhereNgayKham(ref pNgay, "a.date");
                    s += " order by a.number asc";
                }
                else if (pNhaCC == 2) // Tiếp nhận all
                {
                    s += "    select a.hisid as msbn,  a.roomid as maphong, '' as tenphong, '' as manv, '' as hotennv, a.timeslot as slotgio_tuden, a.number as id,";
                    s += "           (b.holot || ' ' || b.ten) as hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh, b.dienthoai as sdt, b.email, COALESCE(b.gioitinh, 0) as gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                    s += "           a.orderid as maluotkham, a.patienttype as madt,dt.tendt , a.hiqrcode as mathe, a.hospitalid, a.expireddate, a.mgnthisid,COALESCE(a.dadangky, 0) as dadangky, ";
                    s += "           2 as nhacc, ";
                    s += GetThoiGianDatLich("a", true);
                    s += "           '' AS chuan_sql";                   
                    s += "    from datlichkham.dangkykol  as a";
                    s += "    left join current.dmbenhnhan as b on a.hisid = b.mabn";
                    s += "    left join current.dmdoituong as dt on a.patienttype = dt.madt";
                    s += "    where  1 = 1 ";
                    s += GetWhereNgayKham(ref pNgay, "a.date");
                    s += "    order by a.number asc";
                }
                cmd = new NpgsqlCommand(s, bsConn);
                // pNgay.Date drops the time of day so the Date parameter carries only the calendar
                // day.
                cmd.Parameters.Add("ngaykham", NpgsqlTypes.NpgsqlDbType.Date).Value = pNgay.Date;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                return dt;
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The booking-time column that GetBenhNhanWeb puts before chuan_sql: the booked time slot
        /// of datlichkham.dangkykol when pKol, else ''. Both forms end with a comma.
        /// </summary>
        private string GetThoiGianDatLich(string pAlias, bool pKol)
        {
            return pKol ? " COALESCE(" + pAlias + ".timeslot::text, '') AS thoigiandatlich, " : " '' AS thoigiandatlich, ";
        }

        /// <summary>
        /// " AND" the column's date equals the parameter :ngaykham, which the caller binds to the
        /// day of pNgay.
        /// </summary>
        private string GetWhereNgayKham(ref DateTime pNgay, string pColumn)
        {
            // Casting the column to date drops any time of day, so every booking stamped on that
            // day compares equal to :ngaykham.
            return " AND " + pColumn + "::date = :ngaykham ";
        }

        /// <summary>
        /// Returns paid (thanhtoan = 1), not-yet-handled health-check bookings from the online
        /// booking tables. It skips any patient code that already has a psdangky registration on
        /// the day of pNgay. Rows are limited to the given unit codes, or to every unlocked unit
        /// when pMadvhd is empty. Codes and names are trimmed, and chon starts false on every row.
        /// </summary>
        public System.Data.DataTable GetBenhNhanKSKWeb(String pMadvhd, DateTime pNgay)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                s += "    select trim (from a.msbn) as mabn, a.ngaykham, a.ngaylaymau, a.sotiendangky, a.sotienvuot, a.sotiendinhmuc,";
                s += "           trim (from b.hoten) as hoten, trim (from b.holot) as holot, trim (from b.ten) as ten, b.cmnd, b.diachi, b.ngaysinh, b.sdt, b.email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                s += "           trim (from b.congty_ma) as madvhd, '' as madt, '' as tendt, '' as maphong, '' as tenphong,";
                // Days and months follow the same thresholds as FilterDSBenhNhan, but years here
                // are the difference of calendar years. A person whose birthday has not yet come
                // this year therefore counts one year more than days/365 would give. dvttuoi is
                // the unit code: 3 days, 2 months, 1 years.
                s += "           (CASE WHEN (CURRENT_DATE - b.ngaysinh:: date)= 0 THEN 1 ";
                s += "           WHEN (CURRENT_DATE - b.ngaysinh:: date)<30 THEN (CURRENT_DATE - b.ngaysinh:: date)";
                s += "           WHEN ((CURRENT_DATE - b.ngaysinh:: date)>=30 AND (CURRENT_DATE - b.ngaysinh:: date)<= 2160) THEN (CURRENT_DATE - b.ngaysinh:: date)/30";
                s += "           ELSE (date_part('year', CURRENT_DATE) - date_part('year', b.ngaysinh)) END) as tuoi,";
                s += "           (CASE WHEN (CURRENT_DATE - b.ngaysinh:: date)<30 THEN 3";
                s += "           WHEN ((CURRENT_DATE - b.ngaysinh:: date)>=30 AND (CURRENT_DATE - b.ngaysinh:: date)<= 2160) THEN 2";
                s += "           ELSE 1 END) as dvttuoi,";
                s += "           false as chon";
                s += "    from datlichkham.dangkykhamsuckhoe  as a";
                s += "    left join datlichkham.datlichkham_benhnhan as b on a.msbn = b.msbn";
                s += "    where a.thanhtoan = 1";
                s += "    and COALESCE(a.dadangky, 0) = 0";
                // msbn is trimmed before comparison because it may carry padding that the mabn
                // values in psdangky do not.
                s += "    and trim (from a.msbn) not in (";
                s += "                         select mabn from current.psdangky";
                s += "                         where date_part('day', ngaydk)   = " + pNgay.Day.ToString();
                s += "                         and date_part('month', ngaydk) = " + pNgay.Month.ToString();
                s += "                         and date_part('year',ngaydk)  = " + pNgay.Year.ToString() + ")";
                // A non-empty pMadvhd is a comma-separated list that becomes an array parameter
                // for ANY. An empty string selects every unit whose khoa is false. A null pMadvhd
                // is not equal to "", so it takes the array path and TachDanhSachMa turns it into
                // a one-element array holding an empty string.
                if (pMadvhd != "")
                {
                    s += "  and b.congty_ma = ANY(:madvhd)";
                }
                else
                {
                    s += "  and b.congty_ma in (select madvhd from " + ClsTableName.tbl_dmdonvihd + " where khoa = false)";
                }
                s += " order by a.msbn asc";
                cmd = new NpgsqlCommand(s, bsConn);
                if (pMadvhd != "")
                {
                    // The array type flag (Array | Varchar) makes Npgsql send a text[] value,
                    // which is what "= ANY(:madvhd)" compares against.
                    cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Varchar)).Value = TachDanhSachMa(pMadvhd);
                }
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns the service lines of one online health-check booking. Each line's trimmed code
        /// is looked up in the service catalog and its type table for kho, maloai, laybo (0 when
        /// missing) and phieuyc. dongia and thanhtien both come from sotien, so each line counts as
        /// quantity one.
        /// </summary>
        public System.Data.DataTable GetCLSKSKWeb(String pMabn)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                s += " select trim (from a.mabenhly) as macls, a.tenbenhly as tencls, a.sotien as dongia,";
                s += "        b.kho, b.maloai, a.sotien as thanhtien, COALESCE(b.laybo, 0) as laybo, c.phieuyc";
                s += " from datlichkham.dangkykhamsuckhoechitiet as a";
                s += " left join " + ClsTableName.tbl_dmcls + " as b on trim (from a.mabenhly) = b.macls";
                s += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS c ON b.maloai =  c.maloai";
                s += " where a.msbn = :mabn";
                s += " order by trim (from a.mabenhly) asc";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn ?? "";
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns health-check entries stored in the hospital's own table that are not yet handled
        /// and have no psdangky row on the day of pNgay, filtered by unit codes the same way as
        /// GetBenhNhanKSKWeb. The select list has the same column names in the same order as that
        /// method. Money columns are 0, email is empty, and both dates come from ngaydk, so one
        /// grid can show either source.
        /// </summary>
        public System.Data.DataTable GetBenhNhanKSK(String pMadvhd, DateTime pNgay)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                // Age columns use the same calendar-year rule for years as GetBenhNhanKSKWeb.
                s += "    select a.mabn, a.ngaydk as ngaykham, a.ngaydk as ngaylaymau, 0 as sotiendangky, 0 as sotienvuot, 0 as sotiendinhmuc,";
                s += "           (b.holot || ' ' || b.ten) as hoten, b.holot, b.ten, b.cmnd, b.diachi, b.ngaysinh, b.dienthoai as sdt, '' as email, b.gioitinh, b.maxa, (case when b.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt,";
                s += "           a.madvhd, a.madt, dt.tendt, a.maphong, ph.tenphong,";
                s += "           (CASE WHEN (CURRENT_DATE - b.ngaysinh:: date)= 0 THEN 1 ";
                s += "           WHEN (CURRENT_DATE - b.ngaysinh:: date)<30 THEN (CURRENT_DATE - b.ngaysinh:: date)";
                s += "           WHEN ((CURRENT_DATE - b.ngaysinh:: date)>=30 AND (CURRENT_DATE - b.ngaysinh:: date)<= 2160) THEN (CURRENT_DATE - b.ngaysinh:: date)/30";
                s += "           ELSE (date_part('year', CURRENT_DATE) - date_part('year', b.ngaysinh)) END) as tuoi,";
                s += "           (CASE WHEN (CURRENT_DATE - b.ngaysinh:: date)<30 THEN 3";
                s += "           WHEN ((CURRENT_DATE - b.ngaysinh:: date)>=30 AND (CURRENT_DATE - b.ngaysinh:: date)<= 2160) THEN 2";
                s += "           ELSE 1 END) as dvttuoi,";
                s += "           false as chon";
                s += "    from " + ClsTableName.tbl_c_psdangkyksk + "  as a";
                s += "    left join " + ClsTableName.tbl_dmbenhnhan + " as b on a.mabn = b.mabn";
                s += "    left join " + ClsTableName.tbl_dmdoituong + " as dt on a.madt = dt.madt";
                s += "    left join " + ClsTableName.tbl_dmphong + " as ph on a.maphong = ph.maphong";
                s += "    where COALESCE(a.dadangky, 0) = 0";
                s += "    and a.mabn not in (";
                s += "                         select mabn from " + ClsTableName.tbl_c_psdangky;
                s += "                         where date_part('day', ngaydk)   = " + pNgay.Day.ToString();
                s += "                           and date_part('month', ngaydk) = " + pNgay.Month.ToString();
                s += "                           and date_part('year',ngaydk)  = " + pNgay.Year.ToString() + ")";
                if (pMadvhd != "")
                {
                    s += "  and a.madvhd = ANY(:madvhd)";
                }
                else
                {
                    s += "  and a.madvhd in (select madvhd from " + ClsTableName.tbl_dmdonvihd + " where khoa = false)";
                }
                s += " order by a.mabn asc";
                cmd = new NpgsqlCommand(s, bsConn);
                if (pMadvhd != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Varchar)).Value = TachDanhSachMa(pMadvhd);
                }
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Returns the ordered services of patient pMabn for unit pMadvhd from the hospital's
        /// health-check order table. It has the same column names and order as GetCLSKSKWeb, with
        /// thanhtien equal to dongia. Null arguments are bound as empty strings.
        /// </summary>
        public System.Data.DataTable GetCLSKSK(String pMabn, String pMadvhd)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                s += " select a.macls, b.tencls, a.dongia,";
                s += "    b.kho, b.maloai, a.dongia as thanhtien, COALESCE(b.laybo, 0) as laybo, c.phieuyc";
                s += " from " + ClsTableName.tbl_c_chidinhclsksk + " as a";
                s += " left join " + ClsTableName.tbl_dmcls + " as b on a.macls = b.macls";
                s += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS c ON b.maloai =  c.maloai";
                s += " where a.mabn = :mabn";
                s += "    and   a.madvhd = :madvhd";
                s += " order by a.macls asc";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadvhd ?? "";
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }

        /// <summary>
        /// Makes a PostgreSQL quoted identifier from a column name. It lower-cases the name,
        /// doubles any embedded double quote and wraps the result in double quotes. Example: Mathe
        /// becomes "mathe", and a"b becomes "a""b". A null name gives "", an empty quoted
        /// identifier.
        /// </summary>
        private static string QuoteTenCot(string pTen)
        {
            return "\"" + (pTen ?? "").ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits a comma-separated code list into an array for an ANY parameter. Each piece is
        /// trimmed, and if it is wrapped in single quotes they are removed and doubled quotes are
        /// unescaped. Example: "'A01', B02 ,'O''K'" gives A01, B02 and O'K. A lone quote character
        /// is kept as is because it is shorter than two. Null or empty input gives one empty
        /// element, and ",," gives three empty elements.
        /// </summary>
        private static string[] TachDanhSachMa(string pDanhSach)
        {
            string[] parts = (pDanhSach ?? "").Split(',');
            string[] result = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string v = parts[i].Trim();
                if (v.Length >= 2 && v[0] == '\'' && v[v.Length - 1] == '\'')
                {
                    v = v.Substring(1, v.Length - 2).Replace("''", "'");
                }
                result[i] = v;
            }
            return result;
        }

        /// <summary>
        /// Returns the services of one online examination booking, identified by patient code and
        /// booking id. lk_id is cast to text in SQL, so the id is passed and compared as a string,
        /// and null arguments become empty strings. Codes are trimmed and rows are ordered by the
        /// untrimmed code.
        /// </summary>
        public System.Data.DataTable GetCLSOnLine(String pMabn, String pId)
        {
            dt = new System.Data.DataTable();
            try
            {
                String s = "";
                s += "    select trim (from a.mabenhly) as macls, a.tenbenhly as tencls, a.sotien as dongia";
                s += "    from datlichkham.dangkykhambenhchitiet as a";
                s += "    where a.msbn = :mabn";
                s += "    and   a.lk_id::text = :lk_id";
                s += " order by a.mabenhly asc";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("lk_id", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pId ?? "";
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException e)
            {
                throw e;
            }
            return dt;
        }
    }
}
