/*
 * Builds and runs PostgreSQL report queries that count examination visits, either per unit and sex
 * or per occupation, and returns them as a DataTable. Each public method picks one of two nearly
 * identical SQL texts, depending on whether a room code was given. It then binds named parameters
 * on cmd against bsConn and fills dt through da. The sex report can read the deduplicated khambenh
 * side, the qtdieutri side, or both merged with UNION ALL and summed again, and it can filter by a
 * month range or a date range. The occupation report can limit registrations to a comma-separated
 * list of madt codes, which BuildInFilter turns into numbered placeholders bound after the SQL is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter:PgFunctions
    {
        /// <summary>
        /// Returns one row per tendv and gioitinh label, with visit counts split by dt.bhyt code
        /// and by five age conditions. An empty pMaPhong means all rooms. pBcQui switches from date
        /// filtering to month filtering, using the months of pTuNgay and pDenNgay. pThongKe chooses
        /// the source: "0" merges both sides, "1" uses only the khambenh side, and any other value
        /// uses only the qtdieutri side.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoGioiTinh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui,string pThongKe)
        {
            
            // dt, cmd and da are not locals, so each call replaces what an earlier call on this
            // adapter left in them; the table returned is the one held in dt.
            dt = new DataTable();
            try
            {
                // Only the exact empty string selects the all-rooms branch. A null pMaPhong takes
                // the else branch and is bound as the maphong value.
                if(pMaPhong=="")
                {
                    string sqlKb = "";
                    string sqlCls = "";
                    string sql = "";
                    // gioitinh 0 is labelled 'Nữ' and every other value, null included, is
                    // labelled 'Nam'. The GROUP BY uses the raw bn.gioitinh, so each value other
                    // than 0 and 1, and null, forms its own extra 'Nam' row. On such a row
                    // khambenh is 0, because khambenh counts only 0 and 1.
                    sqlKb += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    sqlKb += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    // Each bhyt column counts one code: 0 goes to thuphi, 3 to mienphi, 1 to bhyt,
                    // 2 to treem, 4 to ksk, and anything above 4 to khac. A null bhyt matches none
                    // of them, as does a negative one. A null comes from a madt with no dmdoituong
                    // row. In either case the columns can sum to less than khambenh.
                    sqlKb += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sqlKb += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sqlKb += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sqlKb += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sqlKb += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sqlKb += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    // The age columns test dvttuoi and tuoi together. For example, dvttuoi 2 with
                    // tuoi 71 counts in loai1 and tuoi 72 in loai2. dvttuoi 1 with tuoi below 6,
                    // dvttuoi 2 above 72, and any other dvttuoi value match no column.
                    sqlKb += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sqlKb += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // The subquery keeps one row per mabn, makb and maphong that has dakham above
                    // 0. So a visit seen in two rooms counts once per room, and repeated rows for
                    // the same room count once.
                    sqlKb += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                    sqlKb += "            from " + ClsTableName.tbl_c_khambenh;
                    sqlKb += "            where dakham >0 ";
                    sqlKb += "            group by mabn, makb, maphong) AS kb ";
                    // These are LEFT JOINs, but the WHERE clause tests dk and bn columns, so kb
                    // rows with no matching registration or patient drop out.
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    // Month mode compares the integer value of dk.thangkt with the two bound
                    // months and matches namkt separately.
                    if (pBcQui)
                    {
                        // ttkham and tiepnhan are unqualified, so each must exist in only one
                        // joined table for PostgreSQL to resolve it. A null tiepnhan counts as
                        // empty.
                        sqlKb += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sqlKb += "   AND (dk.thangkt :: int) >=:tuthang";
                        sqlKb += "   AND (dk.thangkt :: int) <=:denthang)";
                        sqlKb += "   AND dk.namkt =:namkt";
                        sqlKb += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlKb += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        // Date mode casts dk.ngaydk to date, so both bounds are whole days and
                        // inclusive: a registration at any time on the pDenNgay day is counted.
                        // dk.thangkt must also equal pThangKT exactly.
                        sqlKb += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sqlKb += "   AND (dk.ngaydk :: date) >=:tungay";
                        sqlKb += "   AND (dk.ngaydk :: date) <=:denngay)";
                        sqlKb += "   AND dk.thangkt =:thangkt";
                        sqlKb += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlKb += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    // This column list matches the khambenh side column by column, which the UNION
                    // ALL below relies on. A column change must be made on both sides and in the
                    // outer sum.
                    sqlCls += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    sqlCls += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    sqlCls += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sqlCls += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sqlCls += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sqlCls += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sqlCls += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sqlCls += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    sqlCls += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sqlCls += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // Every qtdieutri row counts here, with no deduplication, unlike the khambenh
                    // side.
                    sqlCls += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        // This side filters on qtdieutri's own thangkt, namkt and ngaygio rather
                        // than on the registration. It has no ttkham, tiepnhan or bn.mabn test, so
                        // a row whose registration or patient is missing still counts, with a null
                        // tendv.
                        sqlCls += " WHERE (kb.thangkt :: int) >=:tuthang";
                        sqlCls += "   AND (kb.thangkt :: int) <=:denthang";
                        sqlCls += "   AND kb.namkt =:namkt";
                        // Only rows whose iddienbien is null or empty are counted.
                        sqlCls += "   AND COALESCE(kb.iddienbien, '')=''                                      ";
                        sqlCls += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlCls += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        // Date mode compares the calendar day of kb.ngaygio, inclusive at both
                        // ends.
                        sqlCls += " WHERE (kb.ngaygio :: date) >=:tungay";
                        sqlCls += "   AND (kb.ngaygio :: date) <=:denngay";
                        sqlCls += "   AND kb.thangkt =:thangkt";
                        sqlCls += "   AND COALESCE(kb.iddienbien, '')=''                                      ";
                        sqlCls += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlCls += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    // pThongKe is compared as an exact string, so null or any unlisted value falls
                    // through to the qtdieutri-only query.
                    if (pThongKe == "0")
                    {
                       sql += " SELECT tendv, gioitinh,";
                       sql += " sum(khambenh) as khambenh,";
                       sql += " sum(thuphi) as thuphi,";
                       sql += " sum(mienphi) as mienphi,";
                       sql += " sum(bhyt) as bhyt,";
                       sql += " sum(treem) as treem,";
                       sql += " sum(ksk) as ksk,";
                       sql += " sum(khac) as khac,";
                       sql += " sum(loai1) as loai1,";
                       sql += " sum(loai2) as loai2,";
                       sql += " sum(loai3) as loai3,";
                       sql += " sum(loai4) as loai4,";
                       sql += " sum(loai5) as loai5";
                       // UNION ALL keeps every row from both sides, and the outer GROUP BY adds
                       // them per label. For example, if one unit has 5 'Nữ' visits on the
                       // khambenh side and 3 on the qtdieutri side, the merged row shows khambenh
                       // 8. Grouping by the label merges all 'Nam'-labelled groups into one row.
                       // The outer query has no ORDER BY, so row order in this mode is not set by
                       // the query.
                       sql += " FROM ((" + sqlKb + ") union all (" + sqlCls + ")) as a ";
                       sql += " GROUP BY tendv, gioitinh";
                    }
                    else if(pThongKe=="1")
                    {
                        // The single-source modes run the inner text as it is, keeping its ORDER
                        // BY by tendv and sex.
                        sql = sqlKb;
                    }
                    else
                    {
                        sql = sqlCls;
                    }
                    
                    if (pBcQui)
                    {
                        // Only the months are passed, so the years are ignored. A start in month 1
                        // and an end in month 3 give tuthang 1 and denthang 3. A start month
                        // greater than the end month, as in 11 to 2, matches no row.
                        int p_tungay = pTuNgay.Month;
                        int p_denngay = pDenNgay.Month;
                        
                        cmd = new NpgsqlCommand(sql, bsConn);
                        
                        // These values are compared with thangkt cast to int, so every candidate
                        // thangkt must hold digits for the cast to succeed in the database.
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang",NpgsqlDbType.Numeric)).Value = p_tungay;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang",NpgsqlDbType.Numeric)).Value =p_denngay;
                        // The namkt placeholder is bound to pThangKT, so in month mode that
                        // argument carries the value compared with namkt.
                        cmd.Parameters.Add(new NpgsqlParameter("namkt",NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                    else
                    {
                        cmd = new NpgsqlCommand(sql, bsConn);
                       
                        // Both sides use the same placeholder names, so one set of parameters
                        // serves both the single and the merged query.
                        cmd.Parameters.Add(new NpgsqlParameter("tungay",NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay",NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt",NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                else
                {

                    // Room-specific branch: the same queries plus a maphong condition. On the
                    // khambenh side it tests the room kept by the deduplicating subquery; on the
                    // qtdieutri side it tests qtdieutri's own maphong.
                    string sql = "";
                    string sqlKb = "";
                    string sqlCls = "";
                    sqlKb += " SELECT dv.tendv, (case when bn.gioitinh = 0 then 'Nữ' else 'Nam' end) as gioitinh,";
                    sqlKb += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    sqlKb += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sqlKb += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sqlKb += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sqlKb += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sqlKb += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sqlKb += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    sqlKb += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sqlKb += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sqlKb += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    // Grouping by maphong here lets the kb.maphong filter below see each room's
                    // rows separately.
                    sqlKb += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                    sqlKb += "            from " + ClsTableName.tbl_c_khambenh;
                    sqlKb += "            where dakham >0 ";
                    sqlKb += "            group by mabn, makb, maphong) AS kb ";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sqlKb += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        sqlKb += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sqlKb += "   AND (dk.thangkt :: int) >=:tuthang";
                        sqlKb += "   AND (dk.thangkt :: int) <=:denthang)";
                        sqlKb += "   AND dk.namkt =:namkt";
                        sqlKb += "   AND kb.maphong =:maphong";
                        sqlKb += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlKb += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        sqlKb += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = '' AND bn.mabn is not null";
                        sqlKb += "   AND (dk.ngaydk :: date) >=:tungay";
                        sqlKb += "   AND (dk.ngaydk :: date) <=:denngay)";
                        sqlKb += "   AND dk.thangkt =:thangkt";
                        sqlKb += "   AND kb.maphong =:maphong";
                        sqlKb += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlKb += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    sqlCls += " SELECT dv.tendv, (case when bn.gioitinh = 0  then 'Nữ' else 'Nam' end) as gioitinh,";
                    sqlCls += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    sqlCls += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sqlCls += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sqlCls += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sqlCls += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sqlCls += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sqlCls += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    sqlCls += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sqlCls += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sqlCls += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    sqlCls += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sqlCls += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv ";
                    if (pBcQui)
                    {
                        sqlCls += " WHERE (kb.thangkt :: int) >=:tuthang";
                        sqlCls += "   AND (kb.thangkt :: int) <=:denthang";
                        sqlCls += "   AND kb.namkt =:namkt";
                        sqlCls += "   AND COALESCE(kb.iddienbien, '')=''                                      ";
                        sqlCls += "   AND kb.maphong =:maphong";
                        sqlCls += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlCls += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    else
                    {
                        sqlCls += " WHERE (kb.ngaygio :: date) >=:tungay";
                        sqlCls += "   AND (kb.ngaygio :: date) <=:denngay";
                        sqlCls += "   AND kb.thangkt =:thangkt";
                        sqlCls += "   AND COALESCE(kb.iddienbien, '')=''                                      ";
                        sqlCls += "   AND kb.maphong =:maphong";
                        sqlCls += " GROUP BY dv.tendv, bn.gioitinh";
                        sqlCls += " ORDER BY dv.tendv, bn.gioitinh ASC";
                    }
                    
                    // Merged mode works as in the all-rooms branch, with both sides already
                    // limited to the room.
                    if (pThongKe == "0")
                    {
                        sql += " SELECT tendv, gioitinh,";
                        sql += " sum(khambenh) as khambenh,";
                        sql += " sum(thuphi) as thuphi,";
                        sql += " sum(mienphi) as mienphi,";
                        sql += " sum(bhyt) as bhyt,";
                        sql += " sum(treem) as treem,";
                        sql += " sum(ksk) as ksk,";
                        sql += " sum(khac) as khac,";
                        sql += " sum(loai1) as loai1,";
                        sql += " sum(loai2) as loai2,";
                        sql += " sum(loai3) as loai3,";
                        sql += " sum(loai4) as loai4,";
                        sql += " sum(loai5) as loai5";
                        sql += " FROM ((" + sqlKb + ") union all (" + sqlCls + ")) as a ";
                        sql += " GROUP BY tendv, gioitinh";
                    }
                    else if (pThongKe == "1")
                    {
                        sql = sqlKb;
                    }
                    else
                    {
                        sql = sqlCls;
                    }
                    
                    if (pBcQui)
                    {
                        int p_tungay = pTuNgay.Month;
                        int p_denngay = pDenNgay.Month;
                         
                        cmd = new NpgsqlCommand(sql, bsConn);
                       
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang",NpgsqlDbType.Numeric)).Value = p_tungay;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang",NpgsqlDbType.Numeric)).Value = p_denngay;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt",NpgsqlDbType.Varchar)).Value = pThangKT;
                        // maphong is bound only in this branch because only these SQL texts
                        // contain :maphong.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong",NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else
                    {
                        cmd = new NpgsqlCommand(sql, bsConn);
                        
                        cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                        cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                    }
                }
                    // Fill opens bsConn if it is closed and closes it again afterwards, as
                    // DbDataAdapter does.
                    da = new NpgsqlDataAdapter(cmd);
                    dt.TableName = "luotkhambenhtheogioitinh";
                    da.Fill(dt);
            }
            catch(NpgsqlException ex)
            {
                // Only NpgsqlException is caught, and it is thrown again. Any exception leaves the
                // method, so dt is returned only after a successful Fill.
                throw ex;
            }
            return dt;
        }
       

        /// <summary>
        /// Returns one row per occupation, with the same bhyt and age counts, taken from
        /// registrations in an inclusive date range whose thangkt equals pThangKT. An empty
        /// pMaPhong means all rooms, and a non-empty pDoiTuong limits dk.madt to its listed codes.
        /// Unlike the sex report, there is no month mode and no choice of source.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoNghe(DateTime pTuNgay, DateTime pDenNgay,string pMaPhong,string pThangKT,string pDoiTuong)
        {
            dt = new DataTable();
            try
            {
                // BuildInFilter fills this list with one value per placeholder it writes. It stays
                // empty when pDoiTuong is empty, so the binding loop below then adds nothing.
                List<string> doiTuong = new List<string>();
                if(pMaPhong=="")
                {
                    // Patients with no dmnghe match get a null manghe and tennghe and share one
                    // row. With ASC ordering, PostgreSQL sorts that row last.
                    string sql = " SELECT nghe.manghe, nghe.tennghe,";
                    sql += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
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
                    // Here dk drives the query and kb is joined to it, the reverse of the sex
                    // report. The kb subquery groups by mabn and makb only, so each registration
                    // matches at most one kb row and is counted once.
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    sql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                    sql += "            from " + ClsTableName.tbl_c_khambenh;
                    sql += "            where dakham > 0 ";
                    sql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    sql += "   AND dk.thangkt =:thangkt";
                    // The test is also true for a null pDoiTuong. BuildInFilter then yields one
                    // empty value bound to :madt0.
                    if (pDoiTuong != "")
                    {
                        // dk.madt is cast to text because the codes are bound as varchar. The
                        // placeholder text comes back as ":madt0, :madt1, …", with the values
                        // added to doiTuong in the same order.
                        sql += "   AND dk.madt :: text in (" + BuildInFilter(pDoiTuong, "madt", doiTuong) + ")";
                    }
                    sql += " GROUP BY nghe.manghe, nghe.tennghe";
                    sql += " ORDER BY nghe.manghe ASC";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }
                else
                {
                    string sql = " SELECT nghe.manghe, nghe.tennghe,";
                    sql += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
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
                    sql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                    sql += "            from " + ClsTableName.tbl_c_khambenh;
                    sql += "            where dakham > 0 ";
                    sql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    // The room is checked on the registration's own maphong here, not on a
                    // khambenh room.
                    sql += "   AND  dk.maphong =:maphong";
                    sql += "   AND dk.thangkt =:thangkt";
                    if (pDoiTuong != "")
                    {
                        sql += "   AND dk.madt :: text in (" + BuildInFilter(pDoiTuong, "madt", doiTuong) + ")";
                    }
                    sql += " GROUP BY nghe.manghe, nghe.tennghe";
                    sql += " ORDER BY nghe.manghe ASC";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }
                // This loop must run after BuildInFilter has filled doiTuong and after cmd exists.
                // It binds doiTuong[i] under the name "madt" + i, the same name BuildInFilter
                // wrote into the SQL.
                for (int i = 0; i < doiTuong.Count; i++)
                {
                    cmd.Parameters.Add(new NpgsqlParameter("madt" + i, NpgsqlDbType.Varchar)).Value = doiTuong[i];
                }
                da = new NpgsqlDataAdapter(cmd);
                // The table name is set before Fill, so the returned table carries it whatever
                // rows come back.
                dt.TableName = "luotkhambenhtheonghe";
                da.Fill(dt);
            }
            catch(NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Splits pList on commas. For each piece it appends a trimmed value to pValues and a
        /// matching placeholder to the returned text, with index i tying the two together. For "1,
        /// '2'" and prefix madt, it adds "1" and "2" and returns ":madt0, :madt1". Only placeholder
        /// names enter the SQL text, never the values.
        /// </summary>
        private static string BuildInFilter(string pList, string pPrefix, List<string> pValues)
        {
            // A null or empty list still yields one empty item, so one placeholder and one empty
            // value result. Empty pieces, as in "1,,2", also give empty values.
            string[] items = (pList ?? "").Split(',');
            string filter = "";
            for (int i = 0; i < items.Length; i++)
            {
                // Whitespace is trimmed before quotes, so "' 2'" keeps its inner space and becomes
                // " 2".
                pValues.Add(items[i].Trim().Trim('\''));
                // Placeholder numbers start at 0 for each call. Because pValues is only appended
                // to, its indexes line up with these numbers only when it starts empty.
                filter += (i > 0 ? ", " : "") + ":" + pPrefix + i;
            }
            return filter;
        }
    }
}
