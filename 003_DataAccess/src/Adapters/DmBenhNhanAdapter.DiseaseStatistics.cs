/*
 * Builds and runs disease statistics against PostgreSQL through Npgsql and returns one DataTable
 * of counts grouped by diagnosis code. GetThongKeBenh first picks a layout from pMaPhong,
 * pTheoPhong and pTreEm. For that layout it assembles two aggregate SELECTs: one over deduplicated
 * ClsTableName.tbl_c_khambenh rows joined to tbl_c_psdangky, and one over tbl_c_qtdieutri rows.
 * pThongKe decides whether the result is the first SELECT, the second, or a UNION ALL of both
 * summed again per group. pBcQui switches every WHERE clause between a month-range filter and a
 * date-range filter, and the command, adapter and result live in the shared cmd, da and dt members
 * with bsConn as the connection.
 */
using Npgsql;

using System;


using System.Data;

using System.Linq;









namespace DataAccess.Adapters

{
    public partial class DmBenhNhanAdapter : PgFunctions

    {

        /// <summary>
        /// Routes on pMaPhong first. An empty string selects the all-rooms layouts: pTheoPhong
        /// picks per-room output, otherwise pTreEm picks the restricted-age layout, otherwise rows
        /// are grouped by madv. Any other value, null included because null is not equal to "",
        /// filters by that room and consults only pTreEm, so pTheoPhong is ignored there. With a
        /// null room the maphong parameter is null, kb.maphong = :maphong never holds, and the
        /// table comes back with no rows. pThangKT is read only when pBcQui is false, while pNamKT
        /// is bound in both modes.
        /// </summary>
        public DataTable GetThongKeBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, bool pTheoPhong,

                                          bool pTreEm, string pThangKT, string pNamKT, bool pBcQui, string pThongKe)
        {
            #region "bảng hồ sơ"

            // dt is a class member, not a local, so each call replaces what the previous call left
            // there. The per-room and age branches fill this instance, while the madv branch
            // builds its own table further down.
            dt = new DataTable();

            try
            {
                // C# string equality is ordinal, so a value made only of spaces is not empty here
                // and takes the room-filtered path, matching only a stored room code equal to that
                // exact string.
                if (pMaPhong == "")

                {

                    // Per-room layout with no room filter: each output row is one pair of room and
                    // diagnosis code, taken across all rooms.
                    if (pTheoPhong == true)

                    {

                        #region thongke benh theo phong noi tru

                        // tsql holds the final text and tsql1 and tsql2 the two halves. All three
                        // start empty because the code appends with +=. At the end tsql is either
                        // built from both halves or replaced by one of them.
                        string tsql = "";

                        string tsql1 = "";

                        string tsql2 = "";



                        //1: BỆNH NHÂN DO BS KHOA PHÒNG KHÁM

                        tsql1 += " SELECT DISTINCT kb.maphong, tenphong, kb.maicd, icd.tenviet as kqcdoan, ";

                        // soluot counts only rows whose patient has gioitinh 0 or 1. A row whose
                        // registration or patient match is missing leaves bn.gioitinh null, so it
                        // adds to none of soluot, nam or nu. As a result nam plus nu always equals
                        // soluot.
                        tsql1 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql1 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql1 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        // The six payment columns split rows by dt.bhyt. Values 0, 3, 1, 2 and 4
                        // each get their own column, and khac takes anything below 0 or above 4. A
                        // null bhyt, as when the madt lookup finds no row, falls into none of
                        // them, so their total can be below the row count.
                        tsql1 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql1 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql1 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql1 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql1 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql1 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        // Age buckets read dvttuoi and tuoi together. loai1 takes dvttuoi 2 below
                        // 72 or any dvttuoi 3. loai2 takes dvttuoi 2 at exactly 72 or dvttuoi 1
                        // from 6 to 15, and loai3 to loai5 cover dvttuoi 1 from 16 upward. Traced:
                        // dvttuoi 1 with tuoi 4 matches no bucket, and neither does dvttuoi 2 with
                        // tuoi 80, so the five buckets need not add up to soluot.
                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi < 72) or dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59)  then 1 else 0 end) as loai3,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89)  then 1 else 0 end) as loai4,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";

                        // The inner subquery collapses tbl_c_khambenh to one row per mabn, makb,
                        // maicd, madv and maphong, keeping max(dakham). Three rows with the same
                        // five values therefore count once in every sum below. Two rows that
                        // differ only in maphong count twice, once under each room.
                        tsql1 += " FROM (select distinct mabn, makb, maicd, madv, maphong,  max(dakham) as dakham" +

                                       "       from " + ClsTableName.tbl_c_khambenh;

                        // COALESCE turns a null maicd into '', so this test drops both null and
                        // empty codes. xoa = 0 keeps only rows with that flag at zero.
                        tsql1 += "       where COALESCE(maicd,'') != '' and  xoa = 0";

                        tsql1 += "       group by mabn, makb, maicd, madv, maphong) AS kb ";

                        // Every join is LEFT, but the WHERE below compares dk.thangkt and
                        // dk.namkt. Those are null when no registration matches, so such rows drop
                        // out just as they would with an inner join.
                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        // phong supplies tenphong. Because tenphong is selected without
                        // aggregation, it has to appear in the GROUP BY beside kb.maphong.
                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong ON kb.maphong = phong.maphong ";



                        // With pBcQui the filter ignores dates. It takes the stored thangkt cast
                        // to int between the from and to months, plus an exact namkt match. The
                        // cast makes '04' and '4' both compare as 4, while a thangkt that is not
                        // numeric makes PostgreSQL raise an error when it is cast.
                        if (pBcQui)

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''                           " +

                                    "       AND(dk.thangkt :: int) >=:tuthang                                   " +

                                    "       AND(dk.thangkt :: int) <=:denthang                                  " +

                                    "       AND dk.namkt=:namkt                                                 "

                                    ;



                            // GROUP BY must list every non-aggregated select column. Adding a
                            // column to the SELECT list requires adding it here, in the other
                            // pBcQui branch and in the second half too.
                            tsql1 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maphong";

                        }

                        else

                        {

                            // Here both a date window and a month/year match must hold. ngaydk
                            // cast to date must fall between the two days inclusive, and thangkt
                            // and namkt must equal the strings passed. A window spanning several
                            // months still returns only rows whose thangkt equals pThangKT, and
                            // the ::date cast drops the time so the last day counts whole.
                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''" +
                                    "   AND (dk.ngaydk :: date) >=:tungay" +

                                     "   AND (dk.ngaydk :: date) <=:denngay" +

                                     "   AND  dk.thangkt=:thangkt" +

                                     "   AND  dk.namkt=:namkt";



                            tsql1 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            // This ordering only decides the output when the first half is
                            // returned alone. In mode "0" the outer query has no ORDER BY of its
                            // own.
                            tsql1 += " ORDER BY kb.maphong";

                        }





                        //2: BỆNH NHÂN DO BS KHOA KHÁC KHÁM

                        tsql2 += " SELECT kb.maphong, tenphong, kb.maicd, icd.tenviet as kqcdoan, ";

                        // The second half reads tbl_c_qtdieutri directly with no deduplicating
                        // subquery, so each of its rows adds one to the counts. Its column list
                        // matches the first half in name, order and count, which the UNION ALL in
                        // mode "0" requires.
                        tsql2 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql2 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql2 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql2 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql2 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql2 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql2 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql2 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql2 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi < 72) or dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59)  then 1 else 0 end) as loai3,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89)  then 1 else 0 end) as loai4,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";

                        // kb now names tbl_c_qtdieutri, so kb.maphong, kb.maicd and kb.thangkt
                        // below come from that table's own rows rather than from examination rows.
                        tsql2 += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong ON kb.maphong = phong.maphong ";



                        if (pBcQui)

                        {

                            // The month and year filters here use the row's own thangkt and namkt,
                            // not the registration's. COALESCE(kb.iddienbien,'') = '' keeps only
                            // rows whose iddienbien is null or empty.
                            tsql2 += " WHERE (kb.thangkt :: int) >=:tuthang                                      " +

                                     "       AND(kb.thangkt :: int) <=:denthang                                  " +

                                     "       AND kb.namkt=:namkt                                                 " +

                                     "       AND COALESCE(kb.iddienbien, '')=''                                  "

                                     ;



                            tsql2 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maphong";

                        }

                        else

                        {

                            // The non-quarterly filter tests kb.ngaygio instead of the
                            // registration date. This branch folds the GROUP BY into the same
                            // concatenation, so the resulting SQL has the same shape as the
                            // quarterly branch.
                            tsql2 += " WHERE (kb.ngaygio :: date) >=:tungay" +

                                     "   AND (kb.ngaygio :: date) <=:denngay" +

                                     "   AND  kb.thangkt=:thangkt" +

                                     "   AND  kb.namkt=:namkt" +

                                     "   AND COALESCE(kb.iddienbien, '')=''                                      " +

                                     " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maphong";

                        }





                        // In mode "0" the two result sets are merged and then summed per room and
                        // diagnosis. UNION ALL keeps every row of both sides. If both queries
                        // yield an identical row, such as the same room, code and counts, each
                        // copy is summed.
                        if (pThongKe == "0")

                        {

                            // The outer query merges the two halves per room and code. For
                            // example, a pair with soluot 3 in the first half and 2 in the second
                            // yields one row with soluot 5, and every other column adds the same
                            // way.
                            tsql += " SELECT maphong, tenphong, maicd, kqcdoan,";

                            tsql += " sum(soluot) as soluot,";

                            tsql += " sum(nam) as nam,";

                            tsql += " sum(nu) as nu,";

                            tsql += " sum(thuphi) as thuphi,";

                            tsql += " sum(mienphi) as mienphi,";

                            tsql += " sum(bhyt) as bhyt,";

                            tsql += " sum(treem) as treem,";

                            tsql += " sum(ksk) as ksk,";

                            tsql += " sum(khac) as khac,";

                            tsql += " sum(loai1) as loai1,";

                            tsql += " sum(loai2) as loai2,";

                            tsql += " sum(loai3) as loai3,";

                            tsql += " sum(loai4) as loai4,";

                            tsql += " sum(loai5) as loai5";

                            // Each half sits in its own parentheses, so its ORDER BY stays local
                            // to it. With no outer ORDER BY, row order in mode "0" is whatever
                            // PostgreSQL returns.
                            tsql += " FROM ((" + tsql1 + ") union all (" + tsql2 + ")) as a ";

                            // The names are grouped along with the codes because they are selected
                            // without aggregation. Both halves fetch them through the same lookup
                            // joins, so a code keeps one name across halves.
                            tsql += " GROUP BY maphong, tenphong, maicd, kqcdoan";

                        }

                        else if (pThongKe == "1")

                        {

                            // Mode "1" returns only the first half, with its own ORDER BY intact.
                            tsql = tsql1;

                        }

                        else

                        {

                            // Any other pThongKe value, null included, returns only the second
                            // half.
                            tsql = tsql2;

                        }







                        // Parameters must match the placeholders of whichever text was chosen. In
                        // the quarterly branch the date and thangkt placeholders do not occur, so
                        // only tuthang, denthang and namkt are added.
                        if (pBcQui)

                        {
                            int tuthang;
                            int denthang;

                            // Only the month numbers of the two dates are used; their days and
                            // years are ignored and the year comes from pNamKT. A from-date in
                            // April and a to-date in June give tuthang 4 and denthang 6, so
                            // thangkt 4, 5 and 6 pass. A from-date in November with a to-date in
                            // February gives 11 and 2, and no row satisfies both bounds.
                            tuthang = pTuNgay.Month;
                            denthang = pDenNgay.Month;

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            // The Numeric parameters compare against the int-cast thangkt, and
                            // PostgreSQL compares int with numeric. namkt is bound as varchar and
                            // compared as text, so it must equal the stored string exactly, with
                            // no trimming or padding.
                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }

                        else

                        {

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            // pTuNgay and pDenNgay are bound as Date, so only their date part
                            // takes part in the comparison. Both bounds are inclusive against the
                            // date-cast column.
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;

                            // In union mode both halves contain :thangkt and :namkt, and a single
                            // parameter of each name serves every occurrence in the text.
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }



                        // The adapter runs the command just built. Under the usual ADO.NET
                        // contract, Fill opens bsConn if it is closed and closes it again
                        // afterwards, leaving an already open connection open.
                        da = new NpgsqlDataAdapter();

                        da.SelectCommand = cmd;

                        // The table name is set before Fill and is how callers tell layouts apart.
                        // Both per-room branches use this name, so the all-rooms and single-room
                        // per-room results look alike by name.
                        dt.TableName = "thongkebenhtheophong";

                        // dt was created fresh at the start of this call, so rows from earlier
                        // calls are not mixed in. Fill adds columns named as in the SELECT list.
                        da.Fill(dt);



                        #endregion

                    }

                    else if (pTreEm == true)

                    {

                        #region thongke benh tre em noi tru

                        // Restricted-age layout over all rooms: rows keep only dvttuoi 2 below 60
                        // or dvttuoi 3. They are grouped by diagnosis code alone, with three age
                        // buckets and no payment columns.
                        string tsql = "";

                        string tsql1 = "";

                        string tsql2 = "";



                        tsql1 += " SELECT kb.maicd, icd.tenviet as kqcdoan,";

                        tsql1 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql1 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql1 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        // The three buckets partition the rows the WHERE keeps. dvttuoi 3, or
                        // dvttuoi 2 below 2, go to loai1; dvttuoi 2 from 2 to 11 go to loai2; and
                        // 12 to 59 go to loai3. Traced: dvttuoi 2 with tuoi 11 lands in loai2 and
                        // with tuoi 12 in loai3. Buckets ignore gender, so their sum can exceed
                        // soluot when gioitinh is null.
                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi < 2)  or (dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi >= 2  and tuoi < 12)  then 1 else 0 end) as loai2,";

                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi >= 12 and tuoi < 60)  then 1 else 0 end) as loai3";

                        // This subquery groups by mabn, makb and maicd only. Rows for the same
                        // patient, visit and code collapse into one even when they differ in room
                        // or madv.
                        tsql1 += " FROM (select distinct mabn, makb, maicd,  max(dakham) as dakham " +

                                       "       from " + ClsTableName.tbl_c_khambenh;

                        // Unlike the all-rooms per-room layout, only null codes are excluded here,
                        // so an empty-string maicd still forms its own group.
                        tsql1 += "       where maicd is not null and  xoa = 0";

                        tsql1 += "       group by mabn, makb, maicd) AS kb ";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        // Only the patient table is joined, for gender and age. No dmdoituong join
                        // is needed because this layout has no payment columns.
                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";



                        if (pBcQui)

                        {

                            // The age condition appears in the WHERE as well as in the buckets.
                            // Rows outside the range are dropped before grouping, so a diagnosis
                            // seen only in older patients yields no row at all.
                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''                                                     " +

                                     "       AND(dk.thangkt :: int) >=:tuthang                                   " +

                                     "       AND(dk.thangkt :: int) <=:denthang                                  " +

                                     "       AND dk.namkt=:namkt                                                 "

                                     + "       AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";



                            tsql1 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maicd";

                        }

                        else

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''" +

                                     "   AND (dk.ngaydk :: date) >=:tungay" +

                                     "   AND (dk.ngaydk :: date) <=:denngay" +

                                     "   AND  dk.thangkt=:thangkt" +

                                     "   AND  dk.namkt=:namkt" +

                                     "   AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";



                            tsql1 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maicd";

                        }





                        //2: BỆNH NHÂN DO BS KHOA KHÁC KHÁM

                        tsql2 += " SELECT kb.maicd, icd.tenviet as kqcdoan,";

                        // Same columns in the same order as the first half, so the UNION ALL in
                        // mode "0" lines up column by column.
                        tsql2 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql2 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql2 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi < 2)  or (dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi >= 2  and tuoi < 12)  then 1 else 0 end) as loai2,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi >= 12 and tuoi < 60)  then 1 else 0 end) as loai3";

                        tsql2 += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";



                        if (pBcQui)

                        {

                            // The quarterly filter uses the tbl_c_qtdieutri rows' own month and
                            // year. It applies the same age restriction as the first half, so both
                            // halves cover the same age range.
                            tsql2 += " WHERE (kb.thangkt :: int) >=:tuthang                                      " +

                                     "       AND(kb.thangkt :: int) <=:denthang                                  " +

                                     "       AND kb.namkt=:namkt                                                 " +

                                     "       AND COALESCE(kb.iddienbien, '')=''                                  "

                                     + "       AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))                 ";

                            tsql2 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maicd";

                        }

                        else

                        {

                            tsql2 += " WHERE (kb.ngaygio :: date) >=:tungay                                      " +

                                     "   AND (kb.ngaygio :: date) <=:denngay                                     " +

                                     "   AND  kb.thangkt=:thangkt                                                " +

                                     "   AND  kb.namkt=:namkt                                                    " +

                                     "   AND COALESCE(kb.iddienbien, '')=''                                      " +

                                     "   AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))                     ";

                            tsql2 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maicd";

                        }







                        // Mode "0" again sums a UNION ALL of both sides, so identical rows from
                        // the two sides are each counted.
                        if (pThongKe == "0")

                        {

                            // Summing again merges the halves per maicd and kqcdoan. For example,
                            // loai2 of 1 in the first half and 4 in the second gives 5.
                            tsql += " SELECT maicd, kqcdoan,";

                            tsql += " sum(soluot) as soluot,";

                            tsql += " sum(nam) as nam,";

                            tsql += " sum(nu) as nu,";

                            tsql += " sum(loai1) as loai1,";

                            tsql += " sum(loai2) as loai2,";

                            tsql += " sum(loai3) as loai3";

                            tsql += " FROM ((" + tsql1 + ") union all (" + tsql2 + ")) as a ";

                            tsql += " GROUP BY maicd, kqcdoan";

                        }

                        else if (pThongKe == "1")

                        {

                            tsql = tsql1;

                        }

                        else

                        {

                            tsql = tsql2;

                        }



                        // The parameter sets match the all-rooms per-room branch because the
                        // placeholders are the same. This branch has no room filter and so no
                        // maphong parameter.
                        if (pBcQui)

                        {

                            int tuthang;
                            int denthang;

                            tuthang = pTuNgay.Month;
                            denthang = pDenNgay.Month;

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }

                        else

                        {

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }



                        da = new NpgsqlDataAdapter();

                        da.SelectCommand = cmd;

                        // The same name is used by the room-filtered age layout, so callers cannot
                        // tell the two apart by table name.
                        dt.TableName = "thongkebenhtheotreem";

                        da.Fill(dt);

                        #endregion

                    }

                    else

                    {

                        #region thongke benh noi tru

                        // Default all-rooms layout: rows are grouped by madv, with tendv from
                        // dmdonvi, and the age buckets are split by gender into ten columns.
                        string tsql = "";

                        string tsql1 = "";

                        string tsql2 = "";



                        tsql1 += " SELECT kb.madv, dv.tendv, kb.maicd, icd.tenviet as kqcdoan,";

                        tsql1 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql1 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql1 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql1 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql1 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql1 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql1 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql1 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql1 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        // The gender-split buckets follow the same age rules as loai1 to loai5 in
                        // the per-room layout. gioitinh 1 feeds the nam columns and gioitinh 0
                        // feeds the nu columns, so a row with null gioitinh enters none of the
                        // ten.
                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi < 72 and bn.gioitinh = 1) or (dvttuoi = 3 and bn.gioitinh = 1))  then 1 else 0 end) as loai1nam,";

                        // SQL binds and tighter than or, so this reads as (dvttuoi 2, tuoi 72,
                        // gioitinh 1) or (dvttuoi 1, tuoi 6 to 15, gioitinh 1). Both alternatives
                        // require gioitinh 1, so a gioitinh 0 row with dvttuoi 1 and tuoi 10
                        // counts only in loai2nu.
                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi = 72 and bn.gioitinh = 1) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15) and bn.gioitinh = 1)  then 1 else 0 end) as loai2nam,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 and bn.gioitinh = 1)  then 1 else 0 end) as loai3nam,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 and bn.gioitinh = 1)  then 1 else 0 end) as loai4nam,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 90 and bn.gioitinh = 1)  then 1 else 0 end) as loai5nam,";

                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi < 72 and bn.gioitinh = 0) or (dvttuoi = 3 and bn.gioitinh = 0))  then 1 else 0 end) as loai1nu,";

                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi = 72 and bn.gioitinh = 0) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15) and bn.gioitinh = 0)  then 1 else 0 end) as loai2nu,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 and bn.gioitinh = 0)  then 1 else 0 end) as loai3nu,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 and bn.gioitinh = 0)  then 1 else 0 end) as loai4nu,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 90 and bn.gioitinh = 0)  then 1 else 0 end) as loai5nu";

                        // The subquery keeps madv and maphong in its grouping, so kb.madv is
                        // available for the dmdonvi join and for the outer GROUP BY.
                        tsql1 += " FROM (select distinct mabn, makb, maicd, madv, maphong,  max(dakham) as dakham " +

                                       "       from " + ClsTableName.tbl_c_khambenh;

                        tsql1 += "       where maicd is not null and  xoa = 0 ";

                        tsql1 += "       group by mabn, makb, maicd, madv, maphong) AS kb ";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        // dv supplies tendv for each madv. A madv with no dmdonvi row gets a null
                        // tendv and still forms its own group.
                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON kb.madv = dv.madv ";



                        if (pBcQui)

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''                                                     " +

                                    "       AND(dk.thangkt :: int) >=:tuthang                                   " +

                                    "       AND(dk.thangkt :: int) <=:denthang                                  " +

                                    "       AND dk.namkt=:namkt                                                 "

                                    ;



                            // Ordering by madv and then by code keeps each unit's rows together
                            // when one half is returned alone.
                            tsql1 += " GROUP BY kb.madv, dv.tendv, kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.madv, dv.tendv, kb.maicd";

                        }

                        else

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''" +

                                     "   AND (dk.ngaydk :: date) >=:tungay" +

                                     "   AND (dk.ngaydk :: date) <=:denngay" +

                                     "   AND  dk.thangkt=:thangkt" +

                                     "   AND  dk.namkt=:namkt";

                            tsql1 += " GROUP BY kb.madv, dv.tendv, kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.madv, dv.tendv, kb.maicd";

                        }





                        //2

                        tsql2 += " SELECT kb.madv, dv.tendv, kb.maicd, icd.tenviet as kqcdoan,";

                        tsql2 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql2 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql2 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql2 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql2 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql2 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql2 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql2 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql2 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi < 72 and bn.gioitinh = 1) or (dvttuoi = 3 and bn.gioitinh = 1))  then 1 else 0 end) as loai1nam,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi = 72 and bn.gioitinh = 1) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15) and bn.gioitinh = 1)  then 1 else 0 end) as loai2nam,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 and bn.gioitinh = 1)  then 1 else 0 end) as loai3nam,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 and bn.gioitinh = 1)  then 1 else 0 end) as loai4nam,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 90 and bn.gioitinh = 1)  then 1 else 0 end) as loai5nam,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi < 72 and bn.gioitinh = 0) or (dvttuoi = 3 and bn.gioitinh = 0))  then 1 else 0 end) as loai1nu,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi = 72 and bn.gioitinh = 0) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15) and bn.gioitinh = 0)  then 1 else 0 end) as loai2nu,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 and bn.gioitinh = 0)  then 1 else 0 end) as loai3nu,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 and bn.gioitinh = 0)  then 1 else 0 end) as loai4nu,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 90 and bn.gioitinh = 0)  then 1 else 0 end) as loai5nu";

                        // Here kb.madv is the tbl_c_qtdieutri row's own madv, so a row counts
                        // under the unit recorded on it.
                        tsql2 += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON kb.madv = dv.madv ";



                        if (pBcQui)

                        {

                            // The same iddienbien rule as the other layouts keeps only rows with
                            // that field null or empty.
                            tsql2 += " WHERE (kb.thangkt :: int) >=:tuthang                                      " +

                                     "       AND(kb.thangkt :: int) <=:denthang                                  " +

                                     "       AND kb.namkt=:namkt                                                 " +

                                     "       AND COALESCE(kb.iddienbien, '')=''                                  "

                                     ;



                            tsql2 += " GROUP BY kb.madv, dv.tendv, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.madv, dv.tendv, kb.maicd";

                        }

                        else

                        {

                            // The date window uses kb.ngaygio inclusive at both ends, together
                            // with an exact match on the row's thangkt and namkt.
                            tsql2 += " WHERE (kb.ngaygio :: date) >=:tungay                                      " +

                                    "   AND (kb.ngaygio :: date) <=:denngay                                     " +

                                    "   AND  kb.thangkt=:thangkt                                                " +

                                    "   AND  kb.namkt=:namkt                                                    " +

                                    "   AND COALESCE(kb.iddienbien, '')=''                                      ";

                            tsql2 += " GROUP BY kb.madv, dv.tendv, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.madv, dv.tendv, kb.maicd";

                        }





                        // The outer SELECT must list all twenty grouped and summed columns. A
                        // column added to only one half would break the UNION ALL, which needs
                        // equal column counts.
                        if (pThongKe == "0")

                        {

                            tsql += " SELECT madv, tendv, maicd, kqcdoan,";

                            tsql += " sum(soluot) as soluot,";

                            tsql += " sum(nam) as nam,";

                            tsql += " sum(nu) as nu,";

                            tsql += " sum(thuphi) as thuphi,";

                            tsql += " sum(mienphi) as mienphi,";

                            tsql += " sum(bhyt) as bhyt,";

                            tsql += " sum(treem) as treem,";

                            tsql += " sum(ksk) as ksk,";

                            tsql += " sum(khac) as khac,";

                            tsql += " sum(loai1nam) as loai1nam,";

                            tsql += " sum(loai2nam) as loai2nam,";

                            tsql += " sum(loai3nam) as loai3nam,";

                            tsql += " sum(loai4nam) as loai4nam,";

                            tsql += " sum(loai5nam) as loai5nam,";

                            tsql += " sum(loai1nu) as loai1nu,";

                            tsql += " sum(loai2nu) as loai2nu,";

                            tsql += " sum(loai3nu) as loai3nu,";

                            tsql += " sum(loai4nu) as loai4nu,";

                            tsql += " sum(loai5nu) as loai5nu";

                            tsql += " FROM ((" + tsql1 + ") union all (" + tsql2 + ")) as a ";

                            tsql += " GROUP BY madv, tendv, maicd, kqcdoan";

                        }

                        else if (pThongKe == "1")

                        {

                            tsql = tsql1;

                        }

                        else

                        {

                            tsql = tsql2;

                        }







                        // The parameters are the same as in the other all-rooms branches, since
                        // this text has the same placeholders and no room filter.
                        if (pBcQui)

                        {

                            int tuthang;
                            int denthang;

                            tuthang = pTuNgay.Month;
                            denthang = pDenNgay.Month;

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }

                        else

                        {

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }



                        // This branch builds the adapter from the command directly and replaces dt
                        // with a new table. The instance made at the start of the call is dropped,
                        // and the returned table is this new one.
                        da = new NpgsqlDataAdapter(cmd);

                        dt = new DataTable();

                        // thongkebenh is the only name used for the madv layout, unlike the
                        // per-room and age names.
                        dt.TableName = "thongkebenh";

                        da.Fill(dt);



                        #endregion noitru

                    }

                }



                else

                {

                    // Room-filtered branch: only pTreEm is consulted here, and every query adds
                    // kb.maphong = :maphong to its WHERE.
                    if (pTreEm == true)

                    {

                        #region thongke benh tre em noi tru

                        string tsql = "";

                        string tsql1 = "";

                        string tsql2 = "";



                        tsql1 += " SELECT kb.maicd, icd.tenviet as kqcdoan,";

                        tsql1 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql1 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql1 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi < 2)  or (dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi >= 2  and tuoi < 12)  then 1 else 0 end) as loai2,";

                        tsql1 += " sum(case when (dvttuoi = 2 and tuoi >= 12 and tuoi < 60)  then 1 else 0 end) as loai3";

                        // maphong is kept in the deduplicating grouping so the room filter below
                        // can test kb.maphong. Rows for the same patient, visit and code in two
                        // rooms stay separate, and only the chosen room's row passes.
                        tsql1 += " FROM (select distinct mabn, makb, maicd, maphong, max(dakham) as dakham " +

                                       "       from " + ClsTableName.tbl_c_khambenh;

                        tsql1 += "       where maicd is not null and  xoa = 0";

                        tsql1 += "       group by mabn, makb, maicd, maphong) AS kb ";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";



                        if (pBcQui)

                        {

                            // The room test applies to the deduplicated examination row's maphong,
                            // not to the registration. A visit registered elsewhere still counts
                            // if it was examined in this room.
                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''                            " +

                                    "       AND (dk.thangkt :: int) >=:tuthang                                   " +

                                    "       AND (dk.thangkt :: int) <=:denthang                                  " +

                                    "       AND  dk.namkt=:namkt                                                  "

                                    + "       AND  kb.maphong =:maphong"

                                    + "       AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";



                            tsql1 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maicd";

                        }

                        else

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''" +

                                     "   AND (dk.ngaydk :: date) >=:tungay" +

                                     "   AND (dk.ngaydk :: date) <=:denngay" +

                                     "   AND  dk.thangkt=:thangkt" +

                                     "   AND  dk.namkt=:namkt"

                                     + "   AND  kb.maphong =:maphong"

                                     + "   AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";



                            tsql1 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maicd";

                        }





                        //2: BỆNH NHÂN DO BS KHOA KHÁC KHÁM

                        tsql2 += " SELECT kb.maicd, icd.tenviet as kqcdoan,";

                        tsql2 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql2 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql2 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi < 2)  or (dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi >= 2  and tuoi < 12)  then 1 else 0 end) as loai2,";

                        tsql2 += " sum(case when (dvttuoi = 2 and tuoi >= 12 and tuoi < 60)  then 1 else 0 end) as loai3";

                        tsql2 += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";



                        if (pBcQui)

                        {

                            // On the second half the room test is on the tbl_c_qtdieutri row's own
                            // maphong.
                            tsql2 += " WHERE (kb.thangkt :: int) >=:tuthang                                       " +

                                     "       AND (kb.thangkt :: int) <=:denthang                                  " +

                                     "       AND  kb.namkt=:namkt                                                 " +

                                     "       AND COALESCE(kb.iddienbien, '')=''                                      "

                                     + "       AND  kb.maphong =:maphong"

                                     + "       AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";

                            tsql2 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maicd";

                        }

                        else

                        {

                            tsql2 += " WHERE(kb.ngaygio :: date) >=:tungay" +

                                     "   AND (kb.ngaygio :: date) <=:denngay" +

                                     "   AND  kb.thangkt=:thangkt" +

                                     "   AND  kb.namkt=:namkt" +

                                     "   AND COALESCE(kb.iddienbien, '')=''                                      "

                                     + "   AND  kb.maphong =:maphong"

                                     + "   AND  ((dvttuoi = 2 and tuoi < 60) or (dvttuoi = 3))";



                            tsql2 += " GROUP BY kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maicd";

                        }



                        // Mode "0" merges the two room-limited halves per maicd and kqcdoan,
                        // adding each column across the halves.
                        if (pThongKe == "0")

                        {

                            tsql += " SELECT maicd, kqcdoan,";

                            tsql += " sum(soluot) as soluot,";

                            tsql += " sum(nam) as nam,";

                            tsql += " sum(nu) as nu,";

                            tsql += " sum(loai1) as loai1,";

                            tsql += " sum(loai2) as loai2,";

                            tsql += " sum(loai3) as loai3";

                            tsql += " FROM ((" + tsql1 + ") union all (" + tsql2 + ")) as a ";

                            tsql += " GROUP BY maicd, kqcdoan";

                        }

                        else if (pThongKe == "1")

                        {

                            tsql = tsql1;

                        }

                        else

                        {

                            tsql = tsql2;

                        }



                        // Both parameter sets gain maphong, bound as varchar to pMaPhong. The
                        // placeholder appears in both halves, and one parameter serves every
                        // occurrence.
                        if (pBcQui)

                        {

                            int tuthang;
                            int denthang;

                            tuthang = pTuNgay.Month;
                            denthang = pDenNgay.Month;

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;

                        }

                        else

                        {

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;

                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }



                        da = new NpgsqlDataAdapter();

                        da.SelectCommand = cmd;

                        // The name matches the all-rooms age branch, so the output shape is the
                        // same whether or not a room was chosen.
                        dt.TableName = "thongkebenhtheotreem";

                        da.Fill(dt);

                        #endregion

                    }

                    else

                    {

                        #region thongke benh theo phong

                        // Per-room layout limited to pMaPhong. It has the same columns as the
                        // all-rooms per-room layout, and every output row has maphong equal to
                        // pMaPhong.
                        string tsql = "";

                        string tsql1 = "";

                        string tsql2 = "";



                        //1: BỆNH NHÂN DO BS KHOA PHÒNG KHÁM

                        tsql1 += " SELECT DISTINCT kb.maphong, tenphong, kb.maicd, icd.tenviet as kqcdoan, ";

                        tsql1 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql1 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql1 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql1 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql1 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql1 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql1 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql1 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql1 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi < 72) or dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql1 += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6 and tuoi <= 15) )  then 1 else 0 end) as loai2,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";

                        tsql1 += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";

                        // Unlike the all-rooms per-room subquery, madv is left out of the
                        // grouping. Rows for one patient, visit, code and room that differ only in
                        // madv therefore collapse into one.
                        tsql1 += " FROM (select distinct mabn, makb, maicd, maphong, max(dakham) as dakham " +

                                       "       from " + ClsTableName.tbl_c_khambenh;

                        // Only null codes are excluded here. An empty maicd still forms a group,
                        // whereas the all-rooms per-room branch drops it.
                        tsql1 += "       where maicd is not null and  xoa = 0";

                        tsql1 += "       group by mabn, makb, maicd, maphong) AS kb ";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        tsql1 += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong ON kb.maphong = phong.maphong ";



                        if (pBcQui)

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''                           " +

                                    "       AND(dk.thangkt :: int) >=:tuthang                                   " +

                                    "       AND(dk.thangkt :: int) <=:denthang                                  " +

                                    "       AND dk.namkt=:namkt                                                 "

                                    + "       AND kb.maphong =:maphong";

                            tsql1 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            // maicd follows maphong in the ordering. With a single room, rows come
                            // out ordered by diagnosis code.
                            tsql1 += " ORDER BY kb.maphong, kb.maicd";

                        }

                        else

                        {

                            tsql1 += " WHERE ttkham > 0 and COALESCE(tiepnhan,'') = ''" +

                                     "   AND (dk.ngaydk :: date) >=:tungay" +

                                     "   AND (dk.ngaydk :: date) <=:denngay" +

                                     "   AND  dk.thangkt=:thangkt" +

                                     "   AND  dk.namkt=:namkt"

                                     + "   AND  kb.maphong =:maphong";

                            tsql1 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql1 += " ORDER BY kb.maphong, kb.maicd";

                        }





                        //2: BỆNH NHÂN DO BS KHOA KHÁC KHÁM

                        tsql2 += " SELECT DISTINCT kb.maphong, tenphong, kb.maicd, icd.tenviet as kqcdoan, ";

                        tsql2 += " sum(case when (bn.gioitinh = 0 or bn.gioitinh = 1) then 1 else 0 end) as soluot,";

                        tsql2 += " sum(case when (bn.gioitinh = 1) then 1 else 0 end) as nam,";

                        tsql2 += " sum(case when (bn.gioitinh = 0) then 1 else 0 end) as nu,";

                        tsql2 += " sum(case when (dt.bhyt = 0) then 1 else 0 end) as thuphi,";

                        tsql2 += " sum(case when (dt.bhyt = 3) then 1 else 0 end) as mienphi,";

                        tsql2 += " sum(case when (dt.bhyt = 1) then 1 else 0 end) as bhyt,";

                        tsql2 += " sum(case when (dt.bhyt = 2) then 1 else 0 end) as treem,";

                        tsql2 += " sum(case when (dt.bhyt = 4) then 1 else 0 end) as ksk,";

                        tsql2 += " sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then 1 else 0 end) as khac,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi < 72) or dvttuoi = 3)  then 1 else 0 end) as loai1,";

                        tsql2 += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6 and tuoi <= 15) )  then 1 else 0 end) as loai2,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";

                        tsql2 += " sum(case when (dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5";

                        // The second half matches the first half's column list exactly and reads
                        // tbl_c_qtdieutri rows without deduplication.
                        tsql2 += " FROM " + ClsTableName.tbl_c_qtdieutri + " as kb ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn and kb.makb = dk.makb)";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmicd + " AS icd ON kb.maicd = icd.maicd";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";

                        tsql2 += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS phong ON kb.maphong = phong.maphong ";



                        if (pBcQui)

                        {

                            // The quarterly filter combines the row's own month range and year
                            // with the iddienbien rule and the room match.
                            tsql2 += " WHERE (kb.thangkt :: int) >=:tuthang                                   " +

                                     "       AND(kb.thangkt :: int) <=:denthang                                  " +

                                     "       AND kb.namkt=:namkt                                                 " +

                                     "       AND COALESCE(kb.iddienbien, '')=''                                      "

                                     + "       AND kb.maphong =:maphong";

                            tsql2 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maphong, kb.maicd";

                        }

                        else

                        {

                            tsql2 += " WHERE (kb.ngaygio :: date) >=:tungay" +

                                     "   AND (kb.ngaygio :: date) <=:denngay" +

                                     "   AND  kb.thangkt=:thangkt" +

                                     "   AND  kb.namkt=:namkt" +

                                     "   AND COALESCE(kb.iddienbien, '')=''                                      "

                                     + "   AND  kb.maphong =:maphong";

                            tsql2 += " GROUP BY kb.maphong, tenphong, kb.maicd, icd.tenviet";

                            tsql2 += " ORDER BY kb.maphong, kb.maicd";

                        }





                        // Mode "0" sums both halves per room and code, as in the all-rooms
                        // per-room branch. Since only one room passes, this groups in effect by
                        // code.
                        if (pThongKe == "0")

                        {

                            tsql += " SELECT maphong, tenphong, maicd, kqcdoan,";

                            tsql += " sum(soluot) as soluot,";

                            tsql += " sum(nam) as nam,";

                            tsql += " sum(nu) as nu,";

                            tsql += " sum(thuphi) as thuphi,";

                            tsql += " sum(mienphi) as mienphi,";

                            tsql += " sum(bhyt) as bhyt,";

                            tsql += " sum(treem) as treem,";

                            tsql += " sum(ksk) as ksk,";

                            tsql += " sum(khac) as khac,";

                            tsql += " sum(loai1) as loai1,";

                            tsql += " sum(loai2) as loai2,";

                            tsql += " sum(loai3) as loai3,";

                            tsql += " sum(loai4) as loai4,";

                            tsql += " sum(loai5) as loai5";

                            tsql += " FROM ((" + tsql1 + ") union all (" + tsql2 + ")) as a ";

                            tsql += " GROUP BY maphong, tenphong, maicd, kqcdoan";

                        }

                        else if (pThongKe == "1")

                        {

                            tsql = tsql1;

                        }

                        else

                        {

                            tsql = tsql2;

                        }



                        // maphong is added in both modes because the room placeholder appears in
                        // every variant of this text.
                        if (pBcQui)

                        {

                            int tuthang;
                            int denthang;

                            tuthang = pTuNgay.Month;
                            denthang = pDenNgay.Month;

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
                            cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;

                        }

                        else

                        {

                            cmd = new NpgsqlCommand(tsql, bsConn);

                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;

                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;

                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;

                            cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamKT;

                        }



                        da = new NpgsqlDataAdapter();

                        da.SelectCommand = cmd;

                        dt.TableName = "thongkebenhtheophong";

                        // Fill runs the chosen SQL into the dt created at the start of the call.
                        da.Fill(dt);



                        #endregion

                    }

                }				

            }

            catch (NpgsqlException ex)
            {
                // Only NpgsqlException is caught, and it is thrown again, so database errors reach
                // the caller. Other exceptions propagate as well, and in either case no table is
                // returned.
                throw ex;
            }

            // Returns dt as left by the branch taken. When no error occurred it holds the rows
            // Fill produced, possibly none.
            return dt;

            #endregion

        }
    }
}
