/*
 * Runs PostgreSQL queries over the tables named in ClsTableName and returns the results as
 * DataTable objects or single DataRow objects. Each method builds SQL text by concatenation, binds
 * named parameters on a new NpgsqlCommand over bsConn, fills the shared dt field through a new
 * NpgsqlDataAdapter, and returns either the whole table or its first row. GetDangKy24h and
 * GetLuotNhapVien return every matching row. GetBNNhapVien and GetBNNoiTru return one row, or null
 * when nothing matches. Every call reassigns the instance fields dt, cmd and da, so calls on one
 * instance must not overlap.
 */
using System;
using System.Data;
using NpgsqlTypes;
using Npgsql;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Returns distinct (mabn, makb) pairs from tbl_c_psdangky for patients with two
        /// registrations on consecutive calendar days inside the date range and the given thangkt
        /// and namkt. For example, rows on day 3 and day 4 for one mabn return both makb values.
        /// Rows on day 3 and day 5, or two rows on day 3 only, return nothing.
        /// </summary>
        public DataTable GetDangKy24h(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT)
        {
            // The shared dt gets a new table on each call, so a table returned by an earlier call
            // is not refilled.
            dt = new DataTable();
            string sqlInsert = "";

            try
            {
                // The outer query joins two identical derived tables, tb_1 and tb_2, on mabn.
                // DISTINCT removes the repeated rows that appear when one patient has several
                // qualifying pairs.
                sqlInsert += " select distinct tb_1.mabn, tb_1.makb";
                sqlInsert += " from";
                sqlInsert += " (select ps.mabn, ps.makb, ps.ngaydk";
                sqlInsert += "   from " + ClsTableName.tbl_c_psdangky + " as ps";
                sqlInsert += "   inner join";
                // The grouped subquery keeps only mabn values with more than one registration in
                // the filter window, so a patient registered once never reaches the pairwise
                // comparison.
                sqlInsert += " (select mabn, count(mabn) as lan";
                sqlInsert += "         from " + ClsTableName.tbl_c_psdangky;
                // Casting ngaydk to date drops the time of day, so the inclusive range covers
                // whole days from pTuNgay through pDenNgay.
                sqlInsert += "         where (ngaydk :: date) >=:tungay";
                sqlInsert += "         and   (ngaydk :: date) <=:denngay";
                sqlInsert += "         and    thangkt = :thangkt";
                sqlInsert += "         and    namkt = :namkt";
                sqlInsert += "         group by mabn";
                sqlInsert += "         HAVING count(mabn) > 1) as gr on ps.mabn = gr.mabn";
                sqlInsert += "   where (ps.ngaydk :: date) >=:tungay";
                sqlInsert += "   and   (ps.ngaydk :: date) <=:denngay";
                sqlInsert += "   and ps.thangkt = :thangkt";
                sqlInsert += "   and ps.namkt = :namkt) as tb_1";
                // The join is written as LEFT JOIN, but the final WHERE compares tb_2 dates. An
                // unmatched row gives NULL, the comparison is then not true, and only matched
                // pairs remain.
                sqlInsert += " left join";
                sqlInsert += " (select ps.mabn, ps.makb, ps.ngaydk";
                sqlInsert += " from " + ClsTableName.tbl_c_psdangky + " as ps";
                sqlInsert += " inner join";
                sqlInsert += " (select mabn, count(mabn) as lan";
                sqlInsert += "         from " + ClsTableName.tbl_c_psdangky;
                sqlInsert += "         where (ngaydk :: date) >=:tungay";
                sqlInsert += "         and   (ngaydk :: date) <=:denngay";
                sqlInsert += "         and    thangkt = :thangkt";
                sqlInsert += "         and    namkt = :namkt";
                sqlInsert += "         group by mabn";
                sqlInsert += "         HAVING count(mabn) > 1) as gr on ps.mabn = gr.mabn";
                sqlInsert += "   where (ps.ngaydk :: date) >=:tungay";
                sqlInsert += "   and   (ps.ngaydk :: date) <=:denngay";
                sqlInsert += "   and ps.thangkt = :thangkt";
                sqlInsert += "   and ps.namkt = :namkt) as tb_2 on tb_1.mabn = tb_2.mabn";
                // In PostgreSQL, date minus date gives a whole number of days. Testing both
                // directions keeps each side of a pair: for days 3 and 4, the day-4 row passes the
                // first test and the day-3 row passes the second. A row paired with itself gives 0
                // and fails. Times of 23:50 and 00:10 on the next day count as one day apart.
                sqlInsert += " where ((tb_1.ngaydk::date - tb_2.ngaydk::date) = 1  or(tb_2.ngaydk::date - tb_1.ngaydk::date) = 1)";

                // Each named parameter is added once and binds to every place it appears in the
                // text, including both subqueries and both outer filters.
                cmd = new NpgsqlCommand(sqlInsert, bsConn);
                // As NpgsqlDbType.Date, only the date part of pTuNgay and pDenNgay is sent.
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                // thangkt and namkt are compared as text, so "3" and "03" are different values.
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamKT;

                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;

                // The table is named before Fill, so the result carries the name "dangky24h".
                dt.TableName = "dangky24h";
                // Fill opens bsConn if it is closed and closes it again afterwards.
                da.Fill(dt);
            }
            catch (NpgsqlException exc)
            {
                // Only NpgsqlException is caught, and it is thrown on to the caller. No failure
                // returns a table.
                throw exc;
            }

            return dt;
        }

        /// <summary>
        /// Lists tbl_c_bnnoitru rows with namvien = 1, joined to the examination, patient,
        /// registration, unit, room and object lookups, and sorted by dvn.tendv and then kb.maba.
        /// pMaPhong chooses between all rooms and one kb.maphong. pBcQui and pTheoGio choose one of
        /// three period filters, and pBcQui is checked first.
        /// </summary>
        public DataTable GetLuotNhapVien(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong,
                                        string pThangKT, bool pBcQui, bool pTheoGio)
        {
            dt = new DataTable();

            try
            {
                // Only an exact "" takes the all-rooms branch. A null pMaPhong goes to the other
                // branch, where kb.maphong = NULL matches no row, so the table comes back empty.
                if (pMaPhong == "")
                {
                    // tuoi joins the integer age to a suffix: ps.tuoi 5 with dvttuoi 2 gives "5
                    // Th", and with dvttuoi 1 it gives "5 " with a trailing space. gioitinh gives
                    // 'X' for 1 and a single space otherwise, while the raw value is also returned
                    // as gt. hoten is NULL if holot or ten is NULL.
                    string sqlSelectDataCmd = " SELECT dvn.tendv as tendvn, kb.mabn, kb.makb, kb.maba, (holot|| ' '|| ten) as hoten, bn.diachi, dt.tendt, " +
                        "      (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, " +
                        "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe,  " +
                        "             dv.tendv, ph1.tenphong as phongkham, ph2.tenphong, nt.sogiuong, ngayvv, kqcdoanvv,  " +
                        "         bn.ngaysinh, ps.namsinh, bn.gioitinh as gt, bn.diachi FROM " + ClsTableName.tbl_c_bnnoitru + " as nt " +
                        "                            LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb " +
                        "                             ON (nt.mabn = kb.mabn and nt.makb = kb.makb and nt.maba = kb.maba)   LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn" +
                        "                              ON kb.mabn = bn.mabn                                                 LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps" +
                        "                              ON (kb.mabn = ps.mabn and kb.makb = ps.makb and kb.maba = ps.maba)  " +
                        "                       LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv" +
                        "                                 ON nt.madvvv = dv.madv                                               LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dvn" +
                        "                                ON kb.madv = dvn.madv                                                LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph1" +
                        "                                ON kb.maphong = ph1.maphong                                          LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph2" +
                        "                                ON nt.maphong = ph2.maphong                                          INNER JOIN " + ClsTableName.tbl_dmdoituong + " as dt" +
                        "                             ON ps.madt= dt.madt                                                 ";
                    // This filter compares only month numbers against kb.thangkt cast to int; days
                    // and years are ignored. A range from some day in January to some day in March
                    // gives tuthang 1 and denthang 3. A range from November to February gives 11
                    // to 2 and matches nothing. A non-numeric thangkt in an evaluated row raises a
                    // database error.
                    if (pBcQui)
                    {
                        int pTuThang = pTuNgay.Month;
                        int pDenThang = pDenNgay.Month;
                        sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                        sqlSelectDataCmd += "       AND (kb.thangkt :: int) >=:tuthang                               ";
                        sqlSelectDataCmd += "       AND (kb.thangkt :: int) <=:denthang                              ";
                        sqlSelectDataCmd += "       AND kb.namkt=:namkt                                              ";
                        sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                        cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Integer)).Value = pTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Integer)).Value = pDenThang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                    }

                    else {
                        // The timestamp filter keeps the time of day. If pDenNgay is midnight of
                        // day 10, an examination at 09:30 on day 10 is left out here but included
                        // by the date filter below, which covers the whole end day.
                        if (pTheoGio) {
                            sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: timestamp) >=:tungay                              ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: timestamp) <=:denngay                          ";
                            // kb.thangkt must also equal pThangKT as text, so a row must satisfy
                            // both the date range and the month text.
                            sqlSelectDataCmd += "       AND kb.thangkt=:thangkt                                          ";
                            sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                            cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Timestamp)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Timestamp)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                        } else {
                            sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: date) >=:tungay                               ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: date) <=:denngay                              ";
                            sqlSelectDataCmd += "       AND kb.thangkt=:thangkt                                          ";
                            sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                            cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                        }
                    }

                    // The adapter takes cmd as its SelectCommand. Fill then opens and closes
                    // bsConn as needed.
                    da = new NpgsqlDataAdapter(cmd);

                    // Both room branches give the table the same name, "luotnhapvien".
                    dt.TableName = "luotnhapvien";

                    da.Fill(dt);
                }
                else {
                    // This SELECT and its joins repeat the all-rooms text. Changes to columns or
                    // joins must be made in both copies to keep the two result shapes the same.
                    string sqlSelectDataCmd = " SELECT dvn.tendv as tendvn, kb.mabn, kb.makb, kb.maba, (holot|| ' '|| ten) as hoten, bn.diachi, dt.tendt, " +
                        "           (ps.tuoi::int::varchar) || ' ' ||(case when dvttuoi = 2 then 'Th' when dvttuoi = 3 then 'Ng' else '' end) as tuoi, " +
                        "       (case when bn.gioitinh = 1 THEN 'X' else ' ' end) as gioitinh , ps.mathe,  " +
                        "            dv.tendv, ph1.tenphong as phongkham, ph2.tenphong, nt.sogiuong, ngayvv, kqcdoanvv,  " +
                        "        bn.ngaysinh, ps.namsinh, bn.gioitinh as gt, bn.diachi FROM " + ClsTableName.tbl_c_bnnoitru + " as nt " +
                        "                            LEFT JOIN " + ClsTableName.tbl_c_khambenh + " as kb " +
                        "                             ON (nt.mabn = kb.mabn and nt.makb = kb.makb and nt.maba = kb.maba)   LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn" +
                        "                              ON kb.mabn = bn.mabn                                                 LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps" +
                        "                              ON (kb.mabn = ps.mabn and kb.makb = ps.makb and kb.maba = ps.maba)  " +
                        "                       LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv" +
                        "                                 ON nt.madvvv = dv.madv                                               LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dvn" +
                        "                                ON kb.madv = dvn.madv                                                LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph1" +
                        "                                ON kb.maphong = ph1.maphong                                          LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph2" +
                        "                                ON nt.maphong = ph2.maphong                                          INNER JOIN " + ClsTableName.tbl_dmdoituong + " as dt" +
                        "                             ON ps.madt= dt.madt                                                 ";

                    // The three period filters work as in the all-rooms branch, and each adds
                    // kb.maphong = :maphong.
                    if (pBcQui)
                    {
                        int pTuThang = pTuNgay.Month;
                        int pDenThang = pDenNgay.Month;
                        sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                        sqlSelectDataCmd += "       AND (kb.thangkt :: int) >=:tuthang                               ";
                        sqlSelectDataCmd += "       AND (kb.thangkt :: int) <=:denthang                              ";
                        sqlSelectDataCmd += "       AND kb.namkt=:namkt                                              ";
                        sqlSelectDataCmd += "       AND kb.maphong =:maphong                                         ";
                        sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                        cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                        cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Integer)).Value = pTuThang;
                        cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Integer)).Value = pDenThang;
                        cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                        // maphong is bound as varchar and compared by exact text.
                        cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                    }
                    else {
                        if (pTheoGio) {
                            sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: timestamp) >=:tungay                          ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: timestamp) <=:denngay                         ";
                            sqlSelectDataCmd += "       AND kb.thangkt=:thangkt                                          ";
                            sqlSelectDataCmd += "       AND kb.maphong =:maphong                                         ";
                            sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                            cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Timestamp)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Timestamp)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                        } else {
                            sqlSelectDataCmd += " WHERE nt.namvien = 1                                                   ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: date) >=:tungay                               ";
                            sqlSelectDataCmd += "       AND (kb.ngaykcb :: date) <=:denngay                              ";
                            sqlSelectDataCmd += "       AND kb.thangkt=:thangkt                                          ";
                            sqlSelectDataCmd += "       AND kb.maphong =:maphong                                         ";
                            sqlSelectDataCmd += " ORDER BY dvn.tendv, kb.maba                                            ";

                            cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);
                            cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                            cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                        }
                    }

                    // The adapter and Fill work as in the all-rooms branch.
                    da = new NpgsqlDataAdapter(cmd);

                    dt.TableName = "luotnhapvien";

                    da.Fill(dt);
                }
            }
            catch (NpgsqlException exc)
            {
                throw exc;
            }

            return dt;
        }

        /// <summary>
        /// Loads one tbl_c_bnnoitru record for pMaBn with many joined lookup columns and returns
        /// its first row, or null when nothing matches. pMakb is used only in the
        /// KtExistChinhNhapVien check and is never bound into the query.
        /// </summary>
        public DataRow GetBNNhapVien(string pMaBn, string pMakb, string pMaBa, bool pBant, bool pNvNgoaiTru)
        {
            dt = new DataTable();
            // Catching and rethrowing work as in the other methods.
            try {
                string sqlSelectDataCmd = "";

                // When KtExistChinhNhapVien returns true, madtuong, mathe, mabvdk, ngaybd and
                // ngaykt come from tbl_c_chinhdoituong (CDT), and DTG joins on CDT.madt. Otherwise
                // they come from NT, and DTG joins on NT.madt. The output column names are the
                // same either way, so callers read the same fields.
                if (KtExistChinhNhapVien(pMaBn, pMakb, pMaBa)) {
                    // DISTINCT removes only rows that are equal in every selected column. Extra
                    // matches in a one-to-many join that differ in any column still produce extra
                    // rows.
                    sqlSelectDataCmd += " SELECT distinct NT.mabn, NT.makb, NT.maba, NT.ngayvv, NT.madvvv, tendv, NT.buong, NT.sogiuong, NT.noigt, NT.cdoantd, PH.tenphong,";
                    // dvttuoi 1 gives '', 2 gives 'Tháng', and any other value, including NULL,
                    // gives 'Ngày'. gioitinh 1 gives 'Nam', and anything else, including NULL,
                    // gives 'Nữ'.
                    sqlSelectDataCmd += " (BN.holot || ' ' ||  BN.ten ) as hoten, hinh, tuoi, (case when dvttuoi = 1 then '' when dvttuoi = 2 then 'Tháng' else 'Ngày' end) as dvttuoi,  ";
                    // Unqualified columns such as loaiqh or hinh resolve to whichever joined table
                    // has them. If a same-named column is added to another joined table, the
                    // reference becomes ambiguous and the query fails.
                    sqlSelectDataCmd += " (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, loaiqh, hotenqh, diachiqh, dienthoaiqh,          ";
                    sqlSelectDataCmd += "  NT.manvvv, (NV.holot || ' '|| NV.ten) as hotenbs, NT.loidan, ";
                    sqlSelectDataCmd += "  NT.lydovv, maicdvv, kqcdoanvv, maicdpvv, kqcdoanpvv,  NT.mahsba, HS.tenhsba, tinhtrangvv, NT.ghichu, COALESCE(NT.namsinh, 0) as namsinh,   ";
                    // phuongxa is built with ||, so it is NULL if tenxa, tenhuyen or tentinh is
                    // missing, for example when BN.maxa has no tbl_dmxa match.
                    sqlSelectDataCmd += " BN.ngaysinh, DT.tendt, BN.maqg, TG.tenqg, BN.noict, NGH.tennghe, CDT.madt as madtuong, DTG.tendt as tendtuong, BN.diachi, BN.maxa, XA.viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa,";
                    sqlSelectDataCmd += " PS.ngaydk, CDT.mathe, CDT.mabvdk, CDT.ngaybd, CDT.ngaykt, ";
                    sqlSelectDataCmd += " KB.ngaykcb, NT.mach, NT.huyetap, NT.nhietdo, NT.nhiptho, NT.cannang, NT.chieucao,";
                    sqlSelectDataCmd += " TQ.toanthan, TQ.bophan, TQ.kqcls, TQ.daxutri, TQ.tmh,";
                    sqlSelectDataCmd += " TS.qtbenhly, TS.tsbanthan, TS.tsgiadinh";
                    sqlSelectDataCmd += " FROM " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    // COALESCE on the joined table's maba lets a row with NULL maba match an NT
                    // row whose maba is ''. NT.maba is not wrapped here, so an NT row with NULL
                    // maba matches no CDT or KB row.
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_chinhdoituong + " AS CDT ON (NT.mabn = CDT.mabn and NT.makb = CDT.makb and NT.maba = COALESCE(CDT.maba, '')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (NT.mabn = KB.mabn and NT.makb = KB.makb and NT.maba = COALESCE(KB.maba,'')) ";
                    // PS is matched on KB's maba, not NT's. When KB has no match,
                    // COALESCE(KB.maba,'') is '', so PS rows with empty or NULL maba for the same
                    // mabn and makb still join.
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON (NT.mabn = PS.mabn and NT.makb = PS.makb and COALESCE(KB.maba,'') = COALESCE(PS.maba,'')) ";
                    // TQ and TS wrap both sides in COALESCE, so a NULL maba on either side counts
                    // as ''.
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_kbtongquat + " AS TQ ON (NT.mabn = TQ.mabn and NT.makb = TQ.makb and COALESCE(NT.maba,'') =  COALESCE(TQ.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_hbtsbenh + " AS TS ON (NT.mabn = TS.mabn and NT.makb = TS.makb and COALESCE(NT.maba,'') =  COALESCE(TS.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV ON NT.manvvv = NV.manv ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS DV ON NT.madvvv = DV.madv  ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmhsba + " AS HS ON NT.mahsba = HS.mahsba  ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmquocgia + " AS TG ON BN.maqg = TG.maqg";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS NGH ON BN.manghe = NGH.manghe";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON CDT.madt = DTG.madt";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PH ON KB.maphong = PH.maphong";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS HUYEN ON XA.mahuyen = HUYEN.mahuyen";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS TINH ON HUYEN.matinh = TINH.matinh";
                }
                else {
                    sqlSelectDataCmd += " SELECT distinct NT.mabn, NT.makb, NT.maba, NT.ngayvv, NT.madvvv, tendv, NT.buong, NT.sogiuong, NT.noigt, NT.cdoantd, PH.tenphong, ";
                    sqlSelectDataCmd += " (BN.holot || ' ' ||  BN.ten ) as hoten, hinh, tuoi, (case when dvttuoi = 1 then '' when dvttuoi = 2 then 'Tháng' else 'Ngày' end) as dvttuoi,  ";
                    sqlSelectDataCmd += " (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, loaiqh, hotenqh, diachiqh, dienthoaiqh,          ";
                    sqlSelectDataCmd += "  NT.manvvv, (NV.holot || ' '|| NV.ten) as hotenbs, NT.loidan, ";
                    sqlSelectDataCmd += "  NT.lydovv, maicdvv, kqcdoanvv, maicdpvv, kqcdoanpvv,  NT.mahsba, HS.tenhsba, tinhtrangvv, NT.ghichu, COALESCE(NT.namsinh, 0) as namsinh,   ";
                    sqlSelectDataCmd += " BN.ngaysinh, DT.tendt, BN.maqg, TG.tenqg, BN.noict, NGH.tennghe, NT.madt as madtuong, DTG.tendt as tendtuong, BN.diachi, BN.maxa, XA.viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa,";
                    sqlSelectDataCmd += " PS.ngaydk, NT.mathe, NT.mabvdk, NT.ngaybd, NT.ngaykt, ";
                    sqlSelectDataCmd += " KB.ngaykcb, NT.mach, NT.huyetap, NT.nhietdo, NT.nhiptho, NT.cannang, NT.chieucao,";
                    sqlSelectDataCmd += " TQ.toanthan, TQ.bophan, TQ.kqcls, TQ.daxutri, TQ.tmh,";
                    sqlSelectDataCmd += " TS.qtbenhly, TS.tsbanthan, TS.tsgiadinh";
                    sqlSelectDataCmd += " FROM " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (NT.mabn = KB.mabn and NT.makb = KB.makb and NT.maba = COALESCE(KB.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON (NT.mabn = PS.mabn and NT.makb = PS.makb and COALESCE(KB.maba,'') = COALESCE(PS.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_kbtongquat + " AS TQ ON (NT.mabn = TQ.mabn and NT.makb = TQ.makb and COALESCE(NT.maba,'') =  COALESCE(TQ.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_c_hbtsbenh + " AS TS ON (NT.mabn = TS.mabn and NT.makb = TS.makb and COALESCE(NT.maba,'') =  COALESCE(TS.maba,'')) ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV ON NT.manvvv = NV.manv ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS DV ON NT.madvvv = DV.madv  ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmhsba + " AS HS ON NT.mahsba = HS.mahsba  ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmquocgia + " AS TG ON BN.maqg = TG.maqg";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS NGH ON BN.manghe = NGH.manghe";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON NT.madt = DTG.madt";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PH ON KB.maphong = PH.maphong";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS HUYEN ON XA.mahuyen = HUYEN.mahuyen";
                    sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS TINH ON HUYEN.matinh = TINH.matinh";
                }

                // With pBant, the record is found by patient alone, requiring ravien = 0 and
                // namvien = 1, and pMaBa is ignored. Otherwise maba must also match, and
                // pNvNgoaiTru chooses between namvien 1 with a KB.dakham check and namvien 2 with
                // none.
                if (pBant) {
                    sqlSelectDataCmd += " WHERE NT.mabn =:mabn ";
                    sqlSelectDataCmd += " and NT.ravien = 0 and NT.namvien = 1 ";
                }
                else {
                    sqlSelectDataCmd += " WHERE NT.mabn =:mabn ";
                    sqlSelectDataCmd += " and NT.maba =:maba  ";
                    if (!pNvNgoaiTru) {
                        // Testing KB.dakham in WHERE drops rows whose KB join found no match,
                        // because NULL = 5 is not true.
                        sqlSelectDataCmd += " and KB.dakham = 5";
                        sqlSelectDataCmd += " and NT.namvien = 1 ";
                    } else {
                        sqlSelectDataCmd += " and NT.namvien = 2";
                    }
                }

                cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);

                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBn;
                // maba is bound only when the text contains :maba, which is never the case in
                // pBant mode.
                if (!pBant) {
                    cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlDbType.Varchar)).Value = pMaBa;
                }

                da = new NpgsqlDataAdapter(cmd);

                da.Fill(dt);

                // The query has no ORDER BY, so when several rows match, the first row is not
                // fixed by the query. For example, pBant mode with more than one row where ravien
                // = 0 for the patient. Callers must handle the null returned when no row matches.
                if (dt.Rows.Count > 0) return dt.Rows[0];

                return null;
            }
            catch (NpgsqlException exc) {
                throw exc;
            }
        }

        /// <summary>
        /// Reads the tbl_c_bnnoitru row matching all three keys, adds dt.tendt from tbl_dmdoituong,
        /// and returns the first row or null. thetam is returned as 0 when it is NULL.
        /// </summary>
        public DataRow GetBNNoiTru(string pMaBn, string pMakb, string pMaBa)
        {
            dt = new DataTable();
            try
            {
                string sqlSelectDataCmd = "";
                sqlSelectDataCmd += " select nt.mabn, nt.makb, nt.maba, nt.tuyen, nt.manoicap, ";
                sqlSelectDataCmd += " nt.madt, dt.tendt, nt.mathe, COALESCE(nt.thetam, 0) as thetam, nt.ngaybd, nt.ngaykt, nt.mabvdk, nt.mabvkb, nt.dtss, nt.mienchitra,";
                sqlSelectDataCmd += " nt.mach, nt.huyetap, nt.nhietdo, nt.nhiptho, nt.cannang, nt.chieucao, nt.ngay5nam, nt.tuyenxml";
                sqlSelectDataCmd += " FROM " + ClsTableName.tbl_c_bnnoitru + " AS nt ";
                sqlSelectDataCmd += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON nt.madt = dt.madt";
                // The keys are compared by plain equality, so a row whose mabn, makb or maba is
                // NULL never matches.
                sqlSelectDataCmd += " WHERE nt.mabn=:mabn and nt.makb=:makb and nt.maba=:maba ";

                cmd = new NpgsqlCommand(sqlSelectDataCmd, bsConn);

                // AddWithValue takes the parameter type from the .NET value, so the string keys
                // are sent as text.
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("maba", pMaBa);

                da = new NpgsqlDataAdapter(cmd);

                da.Fill(dt);

                // No ORDER BY is needed when the three keys identify one row. Otherwise the first
                // of several matches is returned.
                if (dt.Rows.Count > 0) return dt.Rows[0];

                return null;
            }
            catch (NpgsqlException exc)
            {
                // Database errors are thrown on to the caller, so no partial result is returned.
                throw exc;
            }
        }
    }
}
