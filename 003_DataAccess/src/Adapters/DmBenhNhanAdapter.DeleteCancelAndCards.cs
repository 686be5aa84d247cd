/*
 * Runs the PostgreSQL statements behind issuing patient cards, cancelling a reserved patient and
 * visit number, and two registration reports, all over the connection bsConn. CapThe adds one card
 * row per call, stamped with the server's LOCALTIMESTAMP, and GetNgayCapThe reads the newest of
 * those rows back. Cancel resets the reservation flags of one patient number and one visit number
 * inside a single transaction. GetLoaiTienCK and GetLuotDangKyBanDau build their SELECT text by
 * appending strings, bind dates, months and codes as parameters, inline the category list through
 * SafeInList, and fill a new DataTable. Every method reassigns the members cmd, da, dt, trans and
 * benhnhan instead of using locals, so calls on one instance overwrite each other's command and
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Npgsql;
using DataAccess.Entities;
namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter: PgFunctions
    {
        #region IAdapter Members
        public bool Delete(IEntity entity)
        {
            bool s = false;
            return s;
        }
        #endregion

        /// <summary>
        /// Inserts one row for pMabn into the card table, with ngaycap set by the database server's
        /// local clock. Calling it twice for the same patient leaves two rows, which is why
        /// GetNgayCapThe sorts by ngaycap descending. It returns true once ExecuteNonQuery
        /// completes, and any database error is rethrown, so false is never actually returned.
        /// </summary>
        public bool CapThe(string pMabn)
        {
            bool s = false;
            try
            {
                string sql = "";
                sql += " insert into " + ClsTableName.tbl_c_capthe + " (mabn, ngaycap)";
                sql += " values(:mabn, LOCALTIMESTAMP)";
                
                cmd = new NpgsqlCommand(sql, bsConn);
                // AddWithValue lets Npgsql infer the parameter type from the .NET string.
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.ExecuteNonQuery();
                s = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return s;
        }
        /// <summary>
        /// Laylay ngay cấp thẻ
        /// </summary>
        public object GetNgayCapThe(string pMabn)
        {
            object s = "";
            try
            {
                string sql = "";
                sql += " SELECT  ngaycap";
                sql += " FROM " + ClsTableName.tbl_c_capthe;
                sql += " WHERE mabn =:mabn order by ngaycap desc ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                // ExecuteScalar returns the first column of the first row, and with the descending
                // order that is the latest issue date. When the patient has no card row it returns
                // null, so the initial empty string never reaches the caller after a successful
                // run.
                s = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return s;
        }
        /// <summary>
        /// huy bệnh nhân đã khám bằng mabn
        /// </summary>
        public bool Cancel(IEntity entity)
        {
            // Both updates are sent as one command inside one transaction, so both flag resets are
            // committed together. On any exception both are rolled back and the error is rethrown.
            bool s = false;
            try
            {
                trans = bsConn.BeginTransaction();
                // The cast throws InvalidCastException if entity is not a DmBenhNhan. The
                // transaction is already open at that point, so the catch rolls it back.
                benhnhan = (DmBenhNhan)entity;

                // The patient number is released only while dacap is still false and no row in the
                // patient table uses that mabn. Example: a number X with dacap false and no
                // patient row gets tam and dacap false, but once a patient row with X exists the
                // statement matches zero rows and X stays reserved.
                string sql = " update  " + ClsTableName.tbl_c_sobn;
                sql += " set tam = false , dacap = false";
                sql += " where mabn =:mabn and dacap = false ";
                sql += " and mabn not in (select mabn from " + ClsTableName.tbl_dmbenhnhan + ");";
                // The visit number has no such existence check: any row with this makb whose dacap
                // is false is reset. Zero matched rows in either statement is not an error, and
                // the method still commits and returns true.
                sql += " update  " + ClsTableName.tbl_c_sokb;
                sql += " set tam = false , dacap = false";
                sql += " where makb =:makb and dacap = false; ";
                cmd = new NpgsqlCommand(sql, bsConn, trans);
                // Only the first element of Sobn and of Sokb is bound. Both must have at least one
                // element, otherwise indexing throws inside the try and the transaction is rolled
                // back.
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = benhnhan.Sobn[0];
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = benhnhan.Sokb[0];
                cmd.ExecuteNonQuery();
                trans.Commit();
                s = true;
            }
            catch (Exception ex)
            { trans.Rollback(); throw ex; }
            finally {
                // The transaction is disposed after either commit or rollback, and each call
                // begins a fresh one through BeginTransaction.
                trans.Dispose();
            }
            return s;
        }

        /// <summary>
        /// Turns a comma-separated code list into the body of a SQL IN (...) list. A null list
        /// gives an empty string. Each trimmed item that parses as a long is written as its
        /// canonical number. Any other item loses one pair of surrounding single quotes, has its
        /// inner quotes doubled, and is wrapped in quotes. Example: "01, x, 'y', o'k" becomes
        /// 1,'x','y','o''k', so "01" is compared as the number 1, not as the text '01'.
        /// </summary>
        private static string SafeInList(string pList)
        {
            if (pList == null)
                return "";
            List<string> items = new List<string>();
            foreach (string item in pList.Split(','))
            {
                string v = item.Trim();
                long n;
                // long.TryParse with default styles accepts a leading sign and surrounding
                // whitespace but no decimal point, so "-3" stays numeric while "1.5" is quoted as
                // '1.5'.
                if (long.TryParse(v, out n))
                {
                    items.Add(n.ToString());
                }
                else
                {
                    // The length check keeps a lone quote from being stripped to nothing: "'" is
                    // not stripped, is doubled, and comes out as ''''.
                    if (v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'"))
                        v = v.Substring(1, v.Length - 2);
                    // An empty item, such as the one after the trailing comma in "1,", becomes ''
                    // and stays in the list.
                    items.Add("'" + v.Replace("'", "''") + "'");
                }
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// lay tong chi phí
        /// </summary>
        public DataTable GetLoaiTienCK(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, String pThangKT, string pDoiTuong, bool pDakham)
        {
            // dt is replaced on every call, so a table returned by an earlier call is not
            // refilled. The result has one row per macls and dichvu pair, with a row count and a
            // summed charge.
            dt = new DataTable();
            try
            {
                // Both branches build the same query; the branch for a non-empty pMaPhong only
                // adds the dk.maphong filter and its parameter. Only an exact empty string skips
                // the room filter.
                if (pMaPhong == "")
                {
                    // When dichvu is 0, thanhtien is summed and the name is plain; any other
                    // dichvu sums chenhlech and appends ' (làm dịch vụ)' to the name. Because
                    // dichvu is in the GROUP BY, the two kinds stay on separate rows.
                    // count(dk.makb) counts joined rows, so one visit that ordered the same macls
                    // twice counts 2.
                    string sql = " select a.macls, (CASE when a.dichvu = 0 then b.tencls else b.tencls || ' (làm dịch vụ)' end) as tencls, count(dk.makb) as soluong, sum(CASE when a.dichvu = 0 then a.thanhtien else a.chenhlech end) as thanhtien, a.dichvu";
                    sql += " from " + ClsTableName.tbl_c_psdangky + " as dk ";
                    sql += " left join " + ClsTableName.tbl_c_chidinhcls + " as a on (dk.mabn = a.mabn and dk.makb =a.makb)";
                    sql += " left join " + ClsTableName.tbl_dmcls + " as b on a.macls = b.macls  ";
                    // Although a and b are left-joined, the WHERE conditions on b.kho and a.xoa
                    // drop registrations with no matching order or catalogue row. Only 'KB' items
                    // with xoa 0 on registrations whose tiepnhan is null or empty are counted.
                    sql += " WHERE COALESCE(tiepnhan,'') = '' AND b.kho = 'KB' and a.xoa = 0";
                    sql += "   AND dk.thangkt =:thangkt";
                    // Casting ngaydk to date drops the time of day, and both bounds are inclusive.
                    // Passing the same day for pTuNgay and pDenNgay therefore returns that whole
                    // day; the Date parameter type also discards the time part of the DateTime
                    // values.
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay";
                    // A non-empty pDoiTuong is inlined as an IN list through SafeInList rather
                    // than bound as a parameter. An empty string skips the filter, so every madt
                    // is included.
                    if (pDoiTuong != "")
                    {
                        sql += "   AND dk.madt in (" + SafeInList(pDoiTuong) + ")";
                    }
                    // When pDakham is true, only registrations with ttkham above 0 are counted;
                    // when false, no ttkham filter is applied.
                    if (pDakham == true) {
                        sql += "   AND dk.ttkham >0";
                    }
                    sql += " group by  a.macls, b.tencls, a.dichvu";

                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value =  pThangKT;

                    da = new NpgsqlDataAdapter(cmd);
                    da.Fill(dt);
                }
                else
                {
                    string sql = " select a.macls, (CASE when a.dichvu = 0 then b.tencls else b.tencls || ' (làm dịch vụ)' end) as tencls, count(dk.makb) as soluong, sum(CASE when a.dichvu = 0 then a.thanhtien else a.chenhlech end) as thanhtien, a.dichvu";
                    sql += " from " + ClsTableName.tbl_c_psdangky + " as dk ";
                    sql += " left join " + ClsTableName.tbl_c_chidinhcls + "  as a on (dk.mabn = a.mabn and dk.makb =a.makb)";
                    sql += " left join " + ClsTableName.tbl_dmcls + " as b on a.macls = b.macls  ";
                    sql += " WHERE (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay";
                    sql += "   AND COALESCE(tiepnhan,'') = '' AND b.kho = 'KB' and a.xoa = 0";
                    sql += "   AND dk.thangkt =:thangkt";
                    sql += "   AND dk.maphong =:maphong";
                    if (pDoiTuong != "")
                    {
                        sql += "   AND dk.madt in (" + SafeInList(pDoiTuong) + ")";
                    }
                    if (pDakham == true)
                    {
                        sql += "   AND dk.ttkham >0";
                    }
                    sql += " group by  a.macls, b.tencls, a.dichvu";

                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                    da = new NpgsqlDataAdapter(cmd);
                    da.Fill(dt);
                }
            }
            catch (NpgsqlException ex)
            { throw ex; }
            // The table name is set after Fill, whichever branch ran. An NpgsqlException rethrown
            // by the catch skips this line.
            dt.TableName = "tiencongkham";
            return dt;
        }
        /// <summary>
        /// Hàm lấy luot dang ky dau
        /// </summary>
        public DataTable GetLuotDangKyBanDau(string pMabv, DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, String pThangKT, string pNamKT,bool pBcQui)
        {
            // There are four query variants: an empty pMaPhong versus a given room, crossed with
            // pBcQui month-range mode versus day-range mode. Each variant returns the same
            // columns, one row per group of registration, patient, room, unit and category values,
            // in a table named luotdangky.
            dt = new DataTable();
            try
            {
                if (pMaPhong == "")
                {
                    // giaycv is 1 when the registration's mabvdk differs from pMabv, tuyen is 0,
                    // and the category's bhyt is 1 or 2. A null mabvdk makes the comparison
                    // unknown and yields 0.
                    string sql = " SELECT dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.tuyen, (case when (dk.mabvdk != :mabv and dk.tuyen = 0 and (dt.bhyt=1 or dt.bhyt =2)) then 1 else 0 end) as giaycv,";
                    // The tuoi output column is text: the number followed by 'Th' for dvttuoi 2,
                    // 'Ng' for 3, and nothing otherwise, so 8 with dvttuoi 2 gives '8 Th'. The
                    // sums below still compare the numeric source column tuoi.
                    sql += "        (holot || ' ' || ten) as hoten, bn.diachi, COALESCE(bn.noict,'') AS noict ,((tuoi::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) as tuoi,";
                    sql += "         dvttuoi, case when dvttuoi = 1 then 'Năm' when dvttuoi = 2 then 'Tháng' else 'Ngày' end as dvt,";
                    sql += "         bn.gioitinh, bn.dienthoai, bn.cmnd,  ";
                    // ngayhetthuoc adds ngayuong days to the registration date and formats the
                    // result as dd/mm/yyyy. With no matching ct row ngayuong is 0, so the result
                    // equals the registration day; day 10 plus 5 gives day 15.
                    sql += "         case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end as gt, case when ttkham > 0 then 1 else 0 end as ttkham, COALESCE(ct.ngayuong, 0) as ngayuong, to_char((dk.ngaydk::date + COALESCE(ct.ngayuong, 0)::integer),'dd/mm/yyyy') as ngayhetthuoc, ";
                    sql += "         dk.bntaikham, dk.taikhoan, dk.mathe, dk.quetcccd, dk.dain, ol.hisid, ";
                    // Each loaibn_n flag is 1 only for that loaibn value. A null loaibn is read as
                    // 0 and sets none of the three.
                    sql += " (case when COALESCE(dk.loaibn, 0) = 1  then 1 else 0 end) as loaibn_1,";
                    sql += " (case when COALESCE(dk.loaibn, 0) = 2  then 1 else 0 end) as loaibn_2,";
                    sql += " (case when COALESCE(dk.loaibn, 0) = 3  then 1 else 0 end) as loaibn_3,";
                    // The sums come in pairs per bhyt code: the plain column counts rows with
                    // ttkham of 0 or more, and the _dk column counts only rows with ttkham above
                    // 0. Code 0 feeds thuphi, 3 feeds mienphi, 1 feeds bhyt, 2 feeds treem, 4
                    // feeds ksk, and anything above 4 feeds khac. A null bhyt from the left join,
                    // or a negative ttkham, counts in none of them.
                    sql += " sum(case when (dt.bhyt = 0 and ttkham >= 0)  then 1 else 0 end) as thuphi,";
                    sql += " sum(case when (dt.bhyt = 0 and ttkham > 0)  then 1 else 0 end) as thuphi_dk,";
                    sql += " sum(case when (dt.bhyt = 3 and ttkham >= 0)  then 1 else 0 end) as mienphi,";
                    sql += " sum(case when (dt.bhyt = 3 and ttkham > 0)  then 1 else 0 end) as mienphi_dk,";
                    sql += " sum(case when (dt.bhyt = 1 and ttkham >= 0)  then 1 else 0 end) as bhyt,";
                    sql += " sum(case when (dt.bhyt = 1 and ttkham > 0)  then 1 else 0 end) as bhyt_dk,";
                    sql += " sum(case when (dt.bhyt = 2 and ttkham >= 0)  then 1 else 0 end) as treem,";
                    sql += " sum(case when (dt.bhyt = 2 and ttkham > 0)  then 1 else 0 end) as treem_dk,";
                    sql += " sum(case when (dt.bhyt = 4 and ttkham >= 0)  then 1 else 0 end) as ksk,";
                    sql += " sum(case when (dt.bhyt = 4 and ttkham > 0)  then 1 else 0 end) as ksk_dk,";
                    sql += " sum(case when (dt.bhyt > 4 and ttkham >= 0)  then 1 else 0 end) as khac,";
                    sql += " sum(case when (dt.bhyt > 4 and ttkham > 0)  then 1 else 0 end) as khac_dk,";
                    // loai1 takes every dvttuoi 3 row and dvttuoi 2 rows under 72. loai2 takes
                    // dvttuoi 2 at exactly 72, or dvttuoi 1 from 6 to 15. loai3 (16–59), loai4
                    // (60–89) and loai5 (90 and up) all require dvttuoi 1. Rows such as dvttuoi 1
                    // with tuoi 4, or dvttuoi 2 with tuoi 80, add to no band.
                    sql += " sum(case when (ttkham >= 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    sql += " sum(case when (ttkham > 0  and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1_dk,";
                    sql += " sum(case when (ttkham >= 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
                    sql += " sum(case when (ttkham > 0  and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5_dk";
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    sql += " LEFT JOIN  " + ClsTableName.tbl_dmbenhnhan + " AS bn    ON dk.mabn = bn.mabn ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + "  AS dt    ON dk.madt = dt.madt ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + "     AS phong ON dk.maphong = phong.maphong ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + "     AS dv    ON phong.madv = dv.madv ";
                    // ol.hisid is null unless the table has a row whose hisid is this mabn and
                    // whose specialityid is the registration's madv.
                    sql += " LEFT JOIN " + ClsTableName.tbl_dlk_dangkykol + "  AS ol ON dk.mabn = ol.hisid and dk.madv = ol.specialityid ";
                    // Month-range mode uses only the months of pTuNgay and pDenNgay, compared with
                    // thangkt cast to int, and takes the year from pNamKT; days are ignored. Dates
                    // in January and March give months 1 to 3. An end month below the start month,
                    // such as 11 to 2, matches nothing.
                    if (pBcQui == true) {
                        int _tuthang = pTuNgay.Month;
                        int _denthang = pDenNgay.Month;
                        // ct holds the largest ngayuong among 'xbb' rows for each mabn and makh in
                        // the same months and year, and is matched to the registration through its
                        // makb.
                        sql += " LEFT JOIN (select mabn, makh, max(ngayuong) as ngayuong  from " + ClsTableName.tbl_c_chungtu + " as a where loaixn = 'xbb'    and (thangkt :: int) >=:tuthang and (thangkt :: int) <=:denthang   and namkt=:namkt group by mabn, makh) as ct ON dk.mabn = ct.mabn and dk.makb = ct.makh";
                        sql += " WHERE  COALESCE(tiepnhan,'') = ''";
                        sql += "    AND (dk.thangkt :: int) >=:tuthang AND (dk.thangkt :: int) <=:denthang";
                        sql += "    AND dk.namkt =:namkt";
                        // The GROUP BY lists every non-aggregated output column, so groups split
                        // whenever any of them differs, including ngaydk and ct.ngayuong.
                        sql += " GROUP BY dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.mabvdk, dk.tuyen, dt.bhyt, hoten, bn.diachi, tuoi, dvttuoi, dvt, bn.noict,";
                        sql += "          bn.gioitinh, bn.dienthoai, bn.cmnd, gt, ttkham, ct.ngayuong, dk.ngaydk, dk.bntaikham, dk.taikhoan, dk.loaibn, dk.mathe, dk.quetcccd, dk.dain, ol.hisid ";
                        sql += " ORDER BY dk.mabn ";

                        cmd = new NpgsqlCommand(sql, bsConn);
                        // Months are bound as Numeric and compared with thangkt::int. A thangkt
                        // value that is not an integer string makes the cast fail, and the whole
                        // query raises an error.
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = _tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = _denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                        cmd.Parameters.Add(new NpgsqlParameter("mabv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabv;
                    }
                    else {
                        // Day-range mode filters both the registrations (by ngaydk) and the ct
                        // rows (by ngayhd) with inclusive date ranges, and also requires an exact
                        // thangkt and namkt. A day range outside pThangKT and pNamKT therefore
                        // returns no rows.
                        sql += " LEFT JOIN (select mabn, makh, max(ngayuong) as ngayuong  from " + ClsTableName.tbl_c_chungtu + " as a where loaixn = 'xbb'    and (a.ngayhd :: date) >=:tungay and (a.ngayhd :: date) <=:denngay   and thangkt=:thangkt and namkt=:namkt group by mabn, makh) as ct ON dk.mabn = ct.mabn and dk.makb = ct.makh";
                        sql += " WHERE COALESCE(tiepnhan,'') = ''";
                        sql += "   AND (dk.ngaydk :: date) >=:tungay AND (dk.ngaydk :: date) <=:denngay";
                        sql += "   AND dk.thangkt=:thangkt AND dk.namkt=:namkt";
                        sql += " GROUP BY dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.mabvdk, dk.tuyen, dt.bhyt, hoten, bn.diachi, tuoi, dvttuoi, dvt, bn.noict,";
                        sql += "          bn.gioitinh, bn.dienthoai, bn.cmnd, gt, ttkham, ct.ngayuong, dk.ngaydk, dk.bntaikham, dk.taikhoan, dk.loaibn, dk.mathe, dk.quetcccd, dk.dain , ol.hisid ";
                        sql += " ORDER BY dk.mabn ";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                        cmd.Parameters.Add(new NpgsqlParameter("mabv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabv;
                    }
                    // The table is named before Fill, so the name is set even when the query
                    // returns no rows.
                    da = new NpgsqlDataAdapter();
                    da.SelectCommand = cmd;
                    dt.TableName = "luotdangky";
                    da.Fill(dt);
                }
                else
                {
                    // This branch produces the same columns and counts as the one above. The room
                    // code narrows the registrations and also the ct subquery.
                    string sql = " SELECT dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.tuyen, (case when (dk.mabvdk != :mabv and dk.tuyen = 0 and (dt.bhyt=1 or dt.bhyt =2)) then 1 else 0 end) as giaycv, ";
                    sql += "         (holot || ' ' || ten) as hoten,";
                    sql += "         bn.diachi, COALESCE(bn.noict,'') AS noict , ((tuoi::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end)) as tuoi,";
                    sql += "         dvttuoi, case when dvttuoi = 1 then 'Năm' when dvttuoi = 2 then 'Tháng' else 'Ngày' end as dvt,";
                    sql += "         bn.gioitinh, bn.dienthoai, bn.cmnd,  ";
                    sql += "         case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end as gt,  case when ttkham > 0 then 1 else 0 end as ttkham, COALESCE(ct.ngayuong, 0) as ngayuong, to_char((dk.ngaydk::date + COALESCE(ct.ngayuong, 0)::integer),'dd/mm/yyyy') as ngayhetthuoc, ";
                    sql += "         dk.bntaikham, dk.taikhoan, dk.mathe, dk.quetcccd, dk.dain, ol.hisid,";
                    sql += " (case when COALESCE(dk.loaibn, 0) = 1  then 1 else 0 end) as loaibn_1,";
                    sql += " (case when COALESCE(dk.loaibn, 0) = 2  then 1 else 0 end) as loaibn_2,";
                    sql += " (case when COALESCE(dk.loaibn, 0) = 3  then 1 else 0 end) as loaibn_3,";
                    sql += " sum(case when (dt.bhyt = 0 and ttkham >= 0)  then 1 else 0 end) as thuphi,";
                    sql += " sum(case when (dt.bhyt = 0 and ttkham > 0)  then 1 else 0 end) as thuphi_dk,";
                    sql += " sum(case when (dt.bhyt = 3 and ttkham >= 0)  then 1 else 0 end) as mienphi,";
                    sql += " sum(case when (dt.bhyt = 3 and ttkham > 0)  then 1 else 0 end) as mienphi_dk,";
                    sql += " sum(case when (dt.bhyt = 1 and ttkham >= 0)  then 1 else 0 end) as bhyt,";
                    sql += " sum(case when (dt.bhyt = 1 and ttkham > 0)  then 1 else 0 end) as bhyt_dk,";
                    sql += " sum(case when (dt.bhyt = 2 and ttkham >= 0)  then 1 else 0 end) as treem,";
                    sql += " sum(case when (dt.bhyt = 2 and ttkham > 0)  then 1 else 0 end) as treem_dk,";
                    sql += " sum(case when (dt.bhyt = 4 and ttkham >= 0)  then 1 else 0 end) as ksk,";
                    sql += " sum(case when (dt.bhyt = 4 and ttkham > 0)  then 1 else 0 end) as ksk_dk,";
                    sql += " sum(case when (dt.bhyt > 4 and ttkham >= 0)  then 1 else 0 end) as khac,";
                    sql += " sum(case when (dt.bhyt > 4 and ttkham > 0)  then 1 else 0 end) as khac_dk,";
                    sql += " sum(case when (ttkham >= 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
                    sql += " sum(case when (ttkham > 0  and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1_dk,";
                    sql += " sum(case when (ttkham >= 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
                    sql += " sum(case when (ttkham > 0  and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4_dk,";
                    sql += " sum(case when (ttkham >= 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5,";
                    sql += " sum(case when (ttkham > 0  and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5_dk";
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    sql += " LEFT JOIN  " + ClsTableName.tbl_dmbenhnhan + " AS bn    ON dk.mabn = bn.mabn";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + "  AS dt    ON dk.madt = dt.madt ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + "     AS phong ON dk.maphong = phong.maphong";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + "     AS dv    ON phong.madv = dv.madv";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dlk_dangkykol + "  AS ol ON dk.mabn = ol.hisid and dk.madv = ol.specialityid ";
                    if (pBcQui == true)
                    {
                        int _tuthang = pTuNgay.Month;
                        int _denthang = pDenNgay.Month;
                        // Here ct also requires maphong to equal pMaPhong, so ngayuong comes only
                        // from that room's records in the month range.
                        sql += " LEFT JOIN (select mabn, makh, max(ngayuong) as ngayuong  from " + ClsTableName.tbl_c_chungtu + " as a where loaixn = 'xbb'    and (thangkt :: int) >=:tuthang and (thangkt :: int) <=:denthang   and namkt=:namkt   and maphong=:maphong group by mabn, makh) as ct ON dk.mabn = ct.mabn and dk.makb = ct.makh";
                        sql += " WHERE  (dk.thangkt :: int) >=:tuthang and (dk.thangkt :: int) <=:denthang";
                        sql += "    AND dk.namkt =:namkt";
                        sql += "    AND COALESCE(tiepnhan,'') = ''";
                        sql += "    AND dk.maphong =:maphong";
                        sql += " GROUP BY dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.mabvdk, dk.tuyen, dt.bhyt, hoten, bn.diachi, tuoi, dvttuoi, dvt, bn.noict,";
                        sql += "          bn.gioitinh, bn.dienthoai, bn.cmnd, gt, ttkham, ct.ngayuong, dk.ngaydk, dk.bntaikham, dk.taikhoan, dk.loaibn, dk.mathe, dk.quetcccd, dk.dain, ol.hisid";
                        sql += " ORDER BY dk.mabn ";

                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = _tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = _denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                        cmd.Parameters.Add(new NpgsqlParameter("mabv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabv;
                    }
                    else
                    {
                        // In day-range mode, too, the ct rows are limited to pMaPhong as well as
                        // the ngayhd range, thangkt and namkt.
                        sql += " LEFT JOIN (select mabn, makh, max(ngayuong) as ngayuong  from " + ClsTableName.tbl_c_chungtu + " as a where loaixn = 'xbb'    and (a.ngayhd :: date) >=:tungay and (a.ngayhd :: date) <=:denngay   and thangkt=:thangkt and namkt=:namkt   and maphong=:maphong group by mabn, makh) as ct ON dk.mabn = ct.mabn and dk.makb = ct.makh";
                        sql += " WHERE (dk.ngaydk :: date) >=:tungay and (dk.ngaydk :: date) <=:denngay";
                        sql += "   AND dk.thangkt=:thangkt and dk.namkt=:namkt";
                        sql += "   AND COALESCE(tiepnhan,'') = ''";
                        sql += "   AND dk.maphong =:maphong";
                        sql += " GROUP BY dk.maphong, tenphong, dv.madv, dv.tendv, dk.mabn, dk.makb, dk.mabvdk, dk.tuyen, dt.bhyt, hoten, bn.diachi, tuoi, dvttuoi, dvt, bn.noict,";
                        sql += "          bn.gioitinh, bn.dienthoai, bn.cmnd, gt, ttkham, ct.ngayuong, dk.ngaydk, dk.bntaikham, dk.taikhoan, dk.loaibn, dk.mathe, dk.quetcccd, dk.dain , ol.hisid";
                        sql += " ORDER BY dk.mabn ";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                        cmd.Parameters.Add(new NpgsqlParameter("mabv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabv;
                    }
                    da = new NpgsqlDataAdapter();
                    da.SelectCommand = cmd;
                    dt.TableName = "luotdangky";
                    da.Fill(dt);
                }
                
            }
            catch (NpgsqlException ex)
            { throw ex; }
            // The returned table is the dt member, which the next call to either report method
            // replaces with a new table.
            return dt;
        }
    }
}
