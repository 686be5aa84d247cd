/*
 * Builds and runs one PostgreSQL aggregate query that counts rows per tendv and gioitinh label,
 * split into payment-group columns (thuphi to khac) and five age bands (loai1 to loai5). Two
 * sub-queries with identical select lists are assembled as strings: one over tbl_c_psdangky, and
 * one over tbl_c_qtdieutri joined back to tbl_c_psdangky. pThongKe picks one of them or sums both
 * through UNION ALL. pBcQui switches the filter between an accounting-month range and a day range,
 * and a non-empty pMaPhong adds a room condition to both parts. The command is kept in cmd, the
 * adapter in da and the filled table in dt, which is returned.
 */
using System;
using System.Data;
using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Hàm lấy số lượt đăng ký khám bệnh theo giới tính.
        /// </summary>
        /// <param name="pTuNgay">Từ ngày</param>
        /// <param name="pDenNgay">Đến ngày</param>
        /// <param name="pMaPhong">Mã phòng</param>
        /// <param name="pThangKT">Tháng kế toán</param>
        /// <param name="pBcQui">Giá trị boolean xác định báo cáo quí</param>
        /// <param name="pThongKe">0-Toàn viện, 1-Ngoại trú, 2-Nội trú</param>
        /// <returns>Data table</returns>
        public DataTable GetLuotDangKyTheoGioiTinh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, Boolean pBcQui, String pThongKe)
        {
            // A new table is created on every call, so a table returned by an earlier call is not
            // refilled. Only the member dt is pointed at the new one.
            dt = new DataTable();
            try
            {                
                // Only the exact empty string skips the room filter. A null pMaPhong is not equal
                // to "" and so takes the room-filtered branch below.
                if (pMaPhong == "")
                {
                    String csql = "", ctmpngoai = "", ctmpnoi = "";
                    // Only gioitinh 0 is labelled 'Nữ'. Every other value, including 1 and a null
                    // from an unmatched patient join, is labelled 'Nam'. Grouping is still on the
                    // raw gioitinh, though, so 1 and null come out as two separate 'Nam' rows for
                    // the same tendv.
                    ctmpngoai += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    // khambenh counts only rows whose gioitinh is 0 or 1. A row with null or any
                    // other gioitinh still appears in its group but adds 0 here.
                    ctmpngoai += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    // Each payment column tests dt.bhyt against one value: 0, 3, 1, 2 and 4, with
                    // khac taking every value above 4. A row whose bhyt is null, for example
                    // because no dmdoituong row matched, falls into none of them.
                    ctmpngoai += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    ctmpngoai += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    ctmpngoai += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    ctmpngoai += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    ctmpngoai += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    ctmpngoai += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    // The age bands depend on the dvttuoi and tuoi pair. With dvttuoi 1 and tuoi
                    // 30 a row counts in loai3, and with tuoi 95 it counts in loai5. With dvttuoi
                    // 2 and tuoi 72 it counts in loai2. With dvttuoi 1 and tuoi 0 to 5, or dvttuoi
                    // 2 and tuoi above 72, it counts in no band.
                    ctmpngoai += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    ctmpngoai += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    ctmpngoai += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    ctmpngoai += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    ctmpngoai += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // All joins are LEFT JOINs, so a registration with no matching patient, object
                    // or unit row is kept with nulls in those columns. The WHERE clause below then
                    // drops the ones with no patient.
                    ctmpngoai += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    ctmpngoai += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    ctmpngoai += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    ctmpngoai += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        // Keeps only rows whose tiepnhan is null or empty and that have a matching
                        // patient row.
                        ctmpngoai += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        // thangkt is stored as text and cast to int for the range test. For
                        // example, tuthang 4 and denthang 6 keep months 4, 5 and 6. A value that
                        // cannot be cast makes the whole query fail.
                        ctmpngoai += "   AND (dk.thangkt :: int) >=:tuthang";
                        ctmpngoai += "   AND (dk.thangkt :: int) <=:denthang)";
                        ctmpngoai += "   AND dk.namkt =:namkt";
                        // The ORDER BY here only orders this part when it runs on its own. When
                        // both parts are combined, the outer query sets no order.
                        ctmpngoai += " GROUP BY dv.tendv, bn.gioitinh";
                        ctmpngoai += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        ctmpngoai += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        // Casting to date makes both ends inclusive whole days. With 2 and 5 as
                        // the day bounds, a registration at any time on day 5 is kept.
                        ctmpngoai += "   AND (dk.ngaydk :: date) >=:tungay";
                        ctmpngoai += "   AND (dk.ngaydk :: date) <=:denngay)";
                        // Besides the day range, the row must also carry exactly the accounting
                        // month passed in pThangKT.
                        ctmpngoai += "   AND dk.thangkt =:thangkt";
                        ctmpngoai += " GROUP BY dv.tendv, bn.gioitinh";
                        ctmpngoai += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }

                    // This select list must stay column-for-column identical to the registration
                    // part, because UNION ALL pairs the columns by position.
                    ctmpnoi += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    ctmpnoi += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    ctmpnoi += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    ctmpnoi += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    ctmpnoi += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    ctmpnoi += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    ctmpnoi += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    ctmpnoi += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    ctmpnoi += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    ctmpnoi += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    ctmpnoi += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    ctmpnoi += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    ctmpnoi += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // Counting starts from tbl_c_qtdieutri rows. Each one is matched to its
                    // registration on both mabn and makb, and the registration then supplies the
                    // unit, object and patient joins.
                    ctmpnoi += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";
                    ctmpnoi += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    ctmpnoi += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    ctmpnoi += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    ctmpnoi += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        // Unlike the registration part, there is no tiepnhan or patient-existence
                        // filter here. The month and year tests use kb's own thangkt and namkt.
                        ctmpnoi += " WHERE (kb.thangkt :: int) >=:tuthang";
                        ctmpnoi += "   AND (kb.thangkt :: int) <=:denthang";
                        ctmpnoi += "   AND kb.namkt =:namkt";
                        ctmpnoi += " GROUP BY dv.tendv, bn.gioitinh";
                        ctmpnoi += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        ctmpnoi += " WHERE (kb.ngaygio :: date) >=:tungay";
                        ctmpnoi += "   AND (kb.ngaygio :: date) <=:denngay";
                        ctmpnoi += "   AND kb.thangkt =:thangkt";
                        ctmpnoi += " GROUP BY dv.tendv, bn.gioitinh";
                        ctmpnoi += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    // pThongKe "0" sums both parts. "1" uses only the registration part, and any
                    // other value, including "2" or null, uses only the tbl_c_qtdieutri part.
                    if (pThongKe == "0")
                    {
                        csql += " SELECT tendv, gioitinh,";
                        csql += " sum(khambenh) as khambenh,";
                        csql += " sum(thuphi) as thuphi,";
                        csql += " sum(mienphi) as mienphi,";
                        csql += " sum(bhyt) as bhyt,";
                        csql += " sum(treem) as treem,";
                        csql += " sum(ksk) as ksk,";
                        csql += " sum(khac) as khac,";
                        csql += " sum(loai1) as loai1,";
                        csql += " sum(loai2) as loai2,";
                        csql += " sum(loai3) as loai3,";
                        csql += " sum(loai4) as loai4,";
                        csql += " sum(loai5) as loai5";
                        // UNION ALL keeps every row from both parts, and the outer GROUP BY merges
                        // them by tendv and label. For example, 3 'Nữ' rows in one part and 2 in
                        // the other give khambenh 5. Grouping on the label also folds the separate
                        // 'Nam' groups into one.
                        csql += " FROM ((" + ctmpngoai + ") union all (" + ctmpnoi + ")) as a ";
                        csql += " GROUP BY tendv, gioitinh";
                    }
                    else
                        csql = pThongKe == "1" ? ctmpngoai : ctmpnoi;
                    if (pBcQui)
                    {
                        // Only the month numbers of the two dates are used, so their years and
                        // days are ignored. April 1 to June 30 becomes months 4 to 6.
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        cmd = new NpgsqlCommand(csql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        // The namkt placeholder receives pThangKT, so in quarterly mode the caller
                        // passes the year value in that argument.
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        // The day-range form binds tungay, denngay and thangkt, which are exactly
                        // the three placeholders the non-quarterly strings contain.
                        cmd = new NpgsqlCommand(csql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else
                {
                    // This branch builds the same queries as above, adding a maphong equality to
                    // every WHERE clause.
                    String csql = "", csqlngoai = "", csqlnoi = "";
                    csqlngoai += " SELECT dv.tendv,(case when bn.gioitinh = 0 then 'Nữ' else 'Nam' end) as gioitinh,";
                    csqlngoai += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    csqlngoai += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    csqlngoai += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    csqlngoai += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    csqlngoai += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    csqlngoai += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    csqlngoai += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    csqlngoai += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    csqlngoai += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    csqlngoai += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    csqlngoai += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    csqlngoai += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    csqlngoai += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    csqlngoai += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    csqlngoai += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    csqlngoai += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        csqlngoai += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        csqlngoai += "   AND (dk.thangkt :: int) >=:tuthang";
                        csqlngoai += "   AND (dk.thangkt :: int) <=:denthang)";
                        csqlngoai += "   AND dk.namkt =:namkt";
                        // In the registration part the room is matched on dk.maphong.
                        csqlngoai += "   AND dk.maphong =:maphong";
                        csqlngoai += " GROUP BY dv.tendv, bn.gioitinh";
                        csqlngoai += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        csqlngoai += " WHERE (COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        csqlngoai += "   AND (dk.ngaydk :: date) >=:tungay";
                        csqlngoai += "   AND (dk.ngaydk :: date) <=:denngay)";
                        csqlngoai += "   AND dk.thangkt =:thangkt";
                        csqlngoai += "   AND dk.maphong =:maphong";
                        csqlngoai += " GROUP BY dv.tendv, bn.gioitinh";
                        csqlngoai += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }

                    csqlnoi += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    csqlnoi += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    csqlnoi += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    csqlnoi += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    csqlnoi += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    csqlnoi += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    csqlnoi += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    csqlnoi += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    csqlnoi += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    csqlnoi += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    csqlnoi += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    csqlnoi += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    csqlnoi += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    csqlnoi += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";
                    csqlnoi += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    csqlnoi += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    csqlnoi += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    csqlnoi += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        csqlnoi += " WHERE (kb.thangkt :: int) >=:tuthang";
                        csqlnoi += "   AND (kb.thangkt :: int) <=:denthang";
                        csqlnoi += "   AND kb.namkt =:namkt";
                        // In the tbl_c_qtdieutri part the room is matched on kb.maphong, not on
                        // the joined registration's room.
                        csqlnoi += "   AND kb.maphong =:maphong";
                        csqlnoi += " GROUP BY dv.tendv, bn.gioitinh";
                        csqlnoi += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        csqlnoi += " WHERE (kb.ngaygio :: date) >=:tungay";
                        csqlnoi += "   AND (kb.ngaygio :: date) <=:denngay";
                        csqlnoi += "   AND kb.thangkt =:thangkt";
                        csqlnoi += "   AND kb.maphong =:maphong";
                        csqlnoi += " GROUP BY dv.tendv, bn.gioitinh";
                        csqlnoi += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    if (pThongKe == "0")
                    {
                        csql += " SELECT tendv, gioitinh,";
                        csql += " sum(khambenh) as khambenh,";
                        csql += " sum(thuphi) as thuphi,";
                        csql += " sum(mienphi) as mienphi,";
                        csql += " sum(bhyt) as bhyt,";
                        csql += " sum(treem) as treem,";
                        csql += " sum(ksk) as ksk,";
                        csql += " sum(khac) as khac,";
                        csql += " sum(loai1) as loai1,";
                        csql += " sum(loai2) as loai2,";
                        csql += " sum(loai3) as loai3,";
                        csql += " sum(loai4) as loai4,";
                        csql += " sum(loai5) as loai5";
                        // The combined form works the same as in the unfiltered branch, with the
                        // room condition already inside each part.
                        csql += " FROM ((" + csqlngoai + ") union all (" + csqlnoi + ")) as a ";
                        csql += " GROUP BY tendv, gioitinh";
                    }
                    else csql = pThongKe == "1" ? csqlngoai : csqlnoi;

                    if (pBcQui)
                    {
                        int tuthang = pTuNgay.Month;
                        int denthang = pDenNgay.Month;
                        cmd = new NpgsqlCommand(csql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                        // maphong is added on top of the three quarterly parameters because both
                        // sub-queries reference it.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else
                    {
                        cmd = new NpgsqlCommand(csql, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
                        // Parameters are bound by name, so the order in which maphong and thangkt
                        // are added here does not matter.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                // The adapter wraps whichever command the branches above left in cmd, using the
                // connection bsConn.
                da = new NpgsqlDataAdapter(cmd);
                // The table name is set before filling, and Fill then creates the columns from the
                // query's column aliases.
                dt.TableName = "luotkhambenhtheogioitinh";
                // Fill runs the query and loads every result row into dt. If bsConn is closed,
                // Fill opens it for the call and closes it afterwards.
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                // Only NpgsqlException is caught here, and it is thrown again. Other exception
                // types propagate directly, and in either case no table is returned.
                throw ex;
            }
            // The returned table is the same object now held by the member dt.
            return dt;
        }
    }
}
