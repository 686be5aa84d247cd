/*
 * Builds PostgreSQL report and lookup queries over registration, follow-up appointment, surgery
 * log and reception queue data, runs them through Npgsql, and returns the rows as DataTables. Most
 * methods build the SQL text piece by piece. Optional clauses are added according to the arguments
 * or to settings read through ClsThamSo, and the matching named parameters are bound before a
 * table is filled through the adapter's cmd and da members. The surgery log takes two passes:
 * GetSoPTTT loads procedures with empty bsphauthuat and bsgayme columns, GetEkipPT loads team
 * members, and GetSoPhauThuatThuThuat merges them in memory. The queue lookups match
 * current.pstiepnhan rows by queue number and calendar day. GetBenhNhanDKPhanKhu also updates the
 * rows it finds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;
using Npgsql;
using NpgsqlTypes;
using LibraryApp;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
               
        #region "---Luot dang ky theo noi gioi thieu---"
        /// <summary>
        /// Thong ke tai tiep nhan
        /// </summary>
        public DataTable GetLuotDangKyTheoNoiGT(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT)
        {
            // Replaces the shared dt member, so a table returned by an earlier call is not
            // refilled by this one.
            dt = new DataTable();
            try
            {
                // An empty room code counts registrations from every room. Any other value, null
                // included, takes the second branch, which filters on dk.maphong and also joins
                // exam rows by room.
                if (pMaPhong == "")
                {
                    // Registrations with no referral code are grouped under a single fixed label,
                    // so null and empty manoigt end up in one row.
                    string sql = " SELECT DISTINCT COALESCE(dk.manoigt, '') as manoigt, (case when COALESCE(dk.manoigt, '')='' then 'Không xác định' else dk.noigt end) as noigt,";
                    sql += " count(dk.makb) as dangky,";
                    // The six bhyt buckets use a LEFT JOIN to dmdoituong. A registration whose
                    // madt has no match gets a NULL bhyt and lands in no bucket, so the buckets
                    // can add up to less than dangky.
                    sql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    sql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";
                    sql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    sql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";
                    sql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    sql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";
                    // Age buckets keyed on dvttuoi and tuoi. For example dvttuoi 2 with tuoi 40 is
                    // loai1 and dvttuoi 1 with tuoi 30 is loai3. dvttuoi 1 with tuoi below 6, or
                    // dvttuoi 2 with tuoi above 72, falls into no bucket.
                    sql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    sql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    sql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                    sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    // The exam subquery collapses exam rows to one per (mabn, makb), so the join
                    // cannot multiply registration rows and inflate count(dk.makb).
                    sql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                    sql += "            from " + ClsTableName.tbl_c_khambenh;
                    sql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    // Only rows with a null or empty tiepnhan are counted. Both date bounds
                    // compare the date part of ngaydk, so the range is inclusive of whole days
                    // whatever the time of day.
                    sql += " WHERE (COALESCE(tiepnhan,'') = ''";
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    sql += "   AND dk.thangkt=:thangkt";
                    sql += " GROUP BY COALESCE(dk.manoigt, ''), (case when COALESCE(dk.manoigt, '')='' then 'Không xác định' else dk.noigt end)";
                    // tungay, denngay and thangkt are bound by name to the placeholders in the
                    // text above.
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }
                else
                {
                    string sql = " SELECT DISTINCT COALESCE(dk.manoigt, '') as manoigt, (case when COALESCE(dk.manoigt, '')='' then 'Không xác định' else dk.noigt end) as noigt,";
                    sql += " count(dk.makb) as dangky,";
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
                    // This variant also groups exams by maphong and joins on it, so an exam only
                    // attaches to the registration for the same room.
                    sql += " LEFT JOIN (select distinct mabn, makb, maphong, max(dakham) as dakham ";
                    sql += "            from " + ClsTableName.tbl_c_khambenh;
                    sql += "            group by mabn, makb, maphong) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb and dk.maphong = kb.maphong)";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
                    sql += " WHERE (COALESCE(tiepnhan,'') = ''";
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    sql += "   AND  dk.maphong =:maphong";
                    sql += "   AND  dk.thangkt=:thangkt";
                    sql += " GROUP BY COALESCE(dk.manoigt, ''), (case when COALESCE(dk.manoigt, '')='' then 'Không xác định' else dk.noigt end)";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }

                // The table name is set before the fill and is the name the result is handed back
                // under.
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotdangkytheonoigt";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        #region "---Luot dang ky theo Hop dong---"
        /// <summary>
        /// Thong ke tai tiep nhan
        /// </summary>
        public DataTable GetLuotDangKyTheoHD(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, bool pBcQui)
        {
            dt = new DataTable();
            // The mabvbh setting selects how the kham column is counted and which extra filter the
            // cost subquery applies.
            string pModule6110 = ClsThamSo.GetThamSo("mabvbh");
            try
            {
                string sql = " SELECT dk.madvhd, dv.tendvhd,";
                sql += "  count(dk.makb) as dangky,";
                // With 92118 kham sums trangthai_ketluan_ksk, and with 92127 or 77127 it sums
                // dain. Any other value counts registrations whose collapsed exam row has dakham
                // above zero.
                if (pModule6110 == "92118")
                    sql += " sum (COALESCE(dk.trangthai_ketluan_ksk, 0)) as kham,";
                else if (pModule6110 == "92127" || pModule6110 == "77127")
                    sql += " sum (COALESCE(dk.dain, 0)) as kham,";
                else
                    sql += " sum (case when kb.dakham > 0 then 1 else 0 end) as kham,";
                // These three columns come from the cd subquery. A contract registration with no
                // matching order row contributes NULL, and sum skips NULL.
                sql += "  sum(cd.ttchuath) as ttchuath,";
                sql += "  sum(cd.ttdath) as ttdath,";
                sql += "  sum(cd.thanhtien) as thanhtien,";
                sql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                sql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                sql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                sql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                sql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";
                sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                sql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                sql += "            from " + ClsTableName.tbl_c_khambenh;
                sql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvihd + " AS dv ON dk.madvhd = dv.madvhd ";
                sql += " LEFT JOIN ";
                sql += " (select cd.mabn, cd.makb, ";
                // Items whose kho is KB, DV, PT or TT are settled by the registration's dain (0
                // unpaid, 1 paid). All other items are settled by cd.dath. An item with no dmcls
                // match has a NULL kho and falls in neither column, but it still counts in
                // thanhtien.
                sql += "  sum(case when ((COALESCE(cd.dath, 0) =  0 and cls.kho not in ('KB', 'DV', 'PT', 'TT')) or (cls.kho in ('KB', 'DV', 'PT', 'TT') and dk.dain = 0)) then cd.thanhtien else 0 end) as ttchuath,";
                sql += "  sum(case when ((COALESCE(cd.dath, 0) != 0 and cls.kho not in ('KB', 'DV', 'PT', 'TT')) or (cls.kho in ('KB', 'DV', 'PT', 'TT') and dk.dain = 1)) then cd.thanhtien else 0 end) as ttdath,";
                sql += "  sum(cd.thanhtien) as thanhtien ";
                sql += "  from " + ClsTableName.tbl_c_chidinhcls + " as cd";
                sql += "  LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
                // The subquery joins psdangky again under the alias dk, so its filters below apply
                // to the registration behind each order, separately from the outer dk.
                sql += "  LEFT JOIN " + ClsTableName.tbl_c_psdangky + " dk on cd.mabn = dk.mabn and cd.makb = dk.makb ";
                sql += "  where cd.xoa = 0 ";
                sql += " and  COALESCE(dk.madvhd, '') != '' ";
                // 92118 keeps only orders whose registration has trangthai_ketluan_ksk = 1, and
                // 92127 keeps only those with dain = 1. 77127 adds no filter here, although it
                // changes how kham is counted.
                if (pModule6110 == "92118")
                    sql += "  and COALESCE(trangthai_ketluan_ksk, 0) = 1 ";
                else if (pModule6110 == "92127")
                    sql += "  and COALESCE(dk.dain, 0) = 1 ";
                // In the period mode the subquery filters by a month-number range and year.
                // Otherwise it uses the date range plus thangkt and namkt, mirroring the outer
                // WHERE so that both parts of the query cover the same registrations.
                if (pBcQui == true)
                {
                    sql += " and (dk.thangkt :: int) >=:tuthang";
                    sql += " and (dk.thangkt :: int) <=:denthang";
                    sql += " and dk.namkt =:namkt";
                }
                else
                {
                    sql += " and (dk.ngaydk :: date) >=:tungay";
                    sql += " and (dk.ngaydk :: date) <=:denngay";
                    sql += " and dk.thangkt=:thangkt";
                    sql += " and dk.namkt =:namkt";
                }
                sql += "  and cd.namkt =:namkt";
                sql += " group by cd.mabn, cd.makb ";
                sql += " ) as cd ON (dk.mabn = cd.mabn and dk.makb = cd.makb)";
                if (pBcQui == true)
                {
                    // In the period mode only the months of the two dates are used. Given April 1
                    // and June 30 it becomes tuthang 4 and denthang 6, and the days and pThangKT
                    // are ignored. A from-month greater than the to-month, such as 11 and 2,
                    // matches no month.
                    int tudot = pTuNgay.Month;
                    int dendot = pDenNgay.Month;
                    sql += " WHERE COALESCE(dk.tiepnhan,'') = ''";
                    sql += "   AND (dk.thangkt :: int) >=:tuthang";
                    sql += "   AND (dk.thangkt :: int) <=:denthang";
                    sql += "   AND dk.namkt =:namkt";
                    sql += "   AND COALESCE(dk.madvhd, '') != ''";
                    sql += " GROUP BY dk.madvhd, dv.tendvhd";
                    sql += " ORDER BY dv.tendvhd ASC";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    // Each parameter serves both the subquery and the outer WHERE, because Npgsql
                    // binds every occurrence of a name to the same value.
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Integer)).Value = tudot;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Integer)).Value = dendot;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamKT;
                }
                else
                {
                    sql += " WHERE COALESCE(dk.tiepnhan,'') = ''";
                    sql += "   AND (dk.ngaydk :: date) >=:tungay";
                    sql += "   AND (dk.ngaydk :: date) <=:denngay";
                    sql += "   AND dk.thangkt=:thangkt";
                    sql += "   AND dk.namkt =:namkt";
                    sql += "   AND COALESCE(dk.madvhd, '') != ''";
                    sql += " GROUP BY dk.madvhd, dv.tendvhd";
                    sql += " ORDER BY dv.tendvhd ASC";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamKT;
                }

                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotdangkytheohd";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        #region "---Danh sách bệnh nhân BSGĐ---"
        /// <summary>
        /// Lists each distinct patient found in current.gdpsthoiquen, with name and contact fields,
        /// and takes no filter arguments. A mabn that has no dmbenhnhan row still appears, with
        /// NULL fields. Any gioitinh other than 1, NULL included, is shown with the second label.
        /// </summary>
        public DataTable GetLuotBenhNhanBSGD()
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " select DISTINCT a.mabn, (bn.holot || ' ' || bn.ten) as hotenbn, ";
                sql += " (case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh,";
                sql += " bn.ngaysinh, bn.diachi, bn.dienthoai, bn.cmnd";
                sql += " from current.gdpsthoiquen as a";
                sql += " left join " + ClsTableName.tbl_dmbenhnhan + " as bn on a.mabn = bn.mabn";

                cmd = new NpgsqlCommand(sql, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "bsgd";

                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        #region "---Danh sách bệnh nhân hẹn Tái khám---"
        /// <summary>
        ///  Ds hen tai kham
        /// </summary>
        /// <param name="pGioiHan"> true: gioi han trong ky hien tai</param>
        public DataTable GetLuotHenTaiKham(string pMaPhong, DateTime pTuNgay, DateTime pDenNgay, string pThangKT, bool pGioiHan)
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                // DISTINCT only removes identical rows. Exam rows are not collapsed, so one
                // registration examined by two doctors yields two rows that differ in hotenbs.
                sql += "     SELECT  DISTINCT PS.mabn, (BN.holot|| ' '|| BN.ten) as hoten, BN.ngaysinh, BN.diachi, CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gioitinh,";
                sql += "             BN.dienthoai, PS.ngaytaikham, PH.tenphong, (NV.holot|| ' '|| NV.ten) as hotenbs";
                sql += "     FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn and PS.makb = KB.makb)";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN  ON PS.mabn = BN.mabn";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV  ON KB.manv = NV.manv";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " AS PH  ON PS.maphong = PH.maphong";
                // The date range applies to the follow-up date ngaytaikham, not to the
                // registration date, and includes both end days.
                sql += "     WHERE (PS.ngaytaikham :: date) >=:tungay";
                sql += "            and (PS.ngaytaikham :: date) <=:denngay";
                // When pGioiHan is true the list is limited to registrations whose thangkt equals
                // pThangKT.
                if (pGioiHan == true)
                {
                    sql += "            and PS.thangkt=:thangkt";
                }
                // An empty room code lists every room.
                if (pMaPhong != "")
                {
                    sql += "       and PS.maphong =:maphong";
                }
                sql += " ORDER BY PS.ngaytaikham ASC";

                cmd = new NpgsqlCommand(sql, bsConn);
                // maphong is bound on every call, but the SQL only uses it when a room code was
                // given.
                cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                if (pGioiHan == true)
                {
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }

                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "taikham";

                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        #region "---Xem Sổ PTTT---"
        /// <summary>
        /// Get Ekip PT.
        /// </summary>
        private DataTable GetEkipPT()
        {
            try
            {
                // Every team member row from current.ekippt is loaded, with no filter. Matching to
                // procedures by id happens in GetSoPhauThuatThuThuat. chinh is '1' when phauthuat
                // is 1 and '2' otherwise, NULL included. Both WHEN branches yield the full name,
                // so every row carries one.
                string strsql = " SELECT id, CASE WHEN ek.phauthuat = 1 THEN '1' ELSE '2' END as chinh, " +
                    "       case when COALESCE(phauthuat,0)  = 1 THEN nv.holot || ' ' || nv.ten " +
                    "            when COALESCE(phauthuat,0) != 1 THEN nv.holot || ' ' || nv.ten ELSe '' END as hoten " +
                    "   FROM current.ekippt ek " +
                    "   LEFT JOIN current.dmnhanvien nv ON ek.manv = nv.manv ";
                // GetTable returns a DataSet here, and only its first table is used.
                DataTable dtekip = GetTable("ekip", strsql).Tables[0];
                return dtekip;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the procedure log for one madv and accounting month. pTuNgay and pDenNgay are
        /// yyyyMMdd integers compared against ngaygiobd, so the first of a month is written as
        /// yyyyMM01. pSo picks the kho, and pMaPhong optionally limits rooms.
        /// </summary>
        private DataTable GetSoPTTT(int pTuNgay, int pDenNgay, string pThangKT, string pNamKT, string pMadv, string pMaPhong, bool pLoaiClsKhongThanh, string pSo)
        {
            try
            {
                string sql = "";
                sql += " SELECT pt.id, pt.mabn, pt.makb, pt.maba, bn.holot ||' '|| bn.ten as hoten, bn.diachi, ";
                // Age text goes into nam when gioitinh is 1 and into nu when it is 0, so any other
                // value leaves both NULL. The suffix follows dvttuoi 1, 2 or 3, and any other unit
                // leaves only the number and a trailing space.
                sql += " CASE WHEN bn.gioitinh = 1 THEN  ";
                sql += "         CAST (dk.tuoi as varchar) ||' ' || CASE WHEN dk.dvttuoi = 1 THEN 'T' ";
                sql += "                                                 WHEN dk.dvttuoi = 2 THEN 'Th' ";
                sql += "                                                 WHEN dk.dvttuoi = 3 THEN 'Ng' ";
                sql += "         ELSE '' END ";
                sql += " END as nam, ";
                sql += " CASE WHEN bn.gioitinh = 0 THEN  ";
                sql += "         CAST (dk.tuoi as varchar) ||' ' || CASE WHEN dk.dvttuoi = 1 THEN 'T' ";
                sql += "                                                 WHEN dk.dvttuoi = 2 THEN 'Th' ";
                sql += "                                                 WHEN dk.dvttuoi = 3 THEN 'Ng' ";
                sql += "         ELSE '' END ";
                sql += " END as nu, dk.mathe, cls.tencls, cls.kho, pt.ngaygiobd, lpt.tenloai as loaipt, pt.maicdt, pt.maicds,";
                // When a secondary diagnosis text exists, it is appended after the pcchandoan
                // setting, which is inserted into the SQL as a string literal.
                sql += " (case when COALESCE(pt.kqcdoanpt, '') = '' then pt.kqcdoant else (pt.kqcdoant ||'" + ClsThamSo.GetThamSo("pcchandoan") + "'|| pt.kqcdoanpt) end ) as kqcdoant, ";
                sql += " (case when COALESCE(pt.kqcdoanps, '') = '' then pt.kqcdoans else (pt.kqcdoans ||'" + ClsThamSo.GetThamSo("pcchandoan") + "'|| pt.kqcdoanps) end ) as kqcdoans, ";
                // bsphauthuat and bsgayme start empty. GetSoPhauThuatThuThuat fills them after the
                // query returns.
                sql += " vc.diengiai as tenppvc, '' as bsphauthuat, ''  as bsgayme, pt.ghichu, ";
                sql += " to_char(pt.ngaygiobd, 'dd/MM/yyyy') as ngay ";
                sql += " FROM " + ClsTableName.tbl_c_phauthuat + " pt ";
                // These inner joins drop any procedure that lacks a matching order row (same id
                // and macls), registration, patient, dmcls entry or dmppvc entry.
                sql += " INNER JOIN " + ClsTableName.tbl_c_chidinhcls + " cd on pt.mabn = cd.mabn and pt.makb = cd.makb and pt.macls = cd.macls and pt.id = cd.id";
                sql += " INNER JOIN " + ClsTableName.tbl_c_psdangky + " dk on pt.makb = dk.makb and pt.mabn = dk.mabn ";
                sql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " bn on pt.mabn = bn.mabn ";
                sql += " INNER JOIN " + ClsTableName.tbl_dmcls + " cls on pt.macls = cls.macls ";

                string phanloaipt = ClsThamSo.GetThamSo("phanloaipt.baocao");
                // With phanloaipt.baocao = "0", procedures that have no dmloaipt match are
                // dropped. Any other value keeps them, with a NULL loaipt.
                if (phanloaipt == "0")
                {
                    sql += " INNER JOIN " + ClsTableName.tbl_dmloaipt + " lpt on pt.maloai = lpt.maloai ";
                }
                else
                {
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmloaipt + " lpt on pt.maloai = lpt.maloai ";
                }

                sql += " INNER JOIN " + ClsTableName.tbl_dmppvc + " vc on pt.mappvc = vc.mappvc ";
                sql += " WHERE pt.madv =:madv";
                if (pMaPhong != "")
                {
                    // The room list is compared with ANY against a varchar array produced by
                    // TachDanhSachMa.
                    sql += "   AND cd.maphong = ANY(:maphong)";
                }
                sql += "       AND pt.thangkt =:thangkt";
                sql += "       AND pt.namkt =:namkt";
                // An empty pSo takes both PT and TT items. Any other value must equal cls.kho
                // exactly.
                if (pSo == "")
                    sql += "       AND (cls.kho = 'PT' or cls.kho = 'TT') ";
                else
                    sql += "    AND cls.kho =:kho";
                // The integer bounds are concatenated into the SQL rather than bound. Both ends
                // are inclusive because each row's timestamp is reduced to its yyyyMMdd number
                // first.
                sql += "       AND cast(to_char(pt.ngaygiobd, 'yyyyMMdd') as numeric) >= " + pTuNgay.ToString();
                sql += "       AND cast(to_char(pt.ngaygiobd, 'yyyyMMdd') as numeric) <= " + pDenNgay.ToString();
                if (pLoaiClsKhongThanh)
                {
                    sql += "       AND cls.bhyt = 1 ";
                }
                // Only procedures with no maba, or one that starts with N, are kept.
                sql += " AND (COALESCE(pt.maba, '') = '' OR pt.maba like 'N%')";
                // Rows are sorted by start time, with ties broken by id.
                sql += " ORDER BY pt.ngaygiobd,pt.id ";

                cmd = new NpgsqlCommand(sql, bsConn);
                // Null arguments are bound as empty strings, which match only rows holding empty
                // values.
                cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlDbType.Varchar)).Value = pMadv ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamKT ?? "";
                if (pMaPhong != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Array | NpgsqlDbType.Varchar)).Value = TachDanhSachMa(pMaPhong);
                }
                if (pSo != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("kho", NpgsqlDbType.Varchar)).Value = pSo ?? "";
                }

                da = new NpgsqlDataAdapter(cmd);
                // A local table is filled here, leaving the shared dt member as it was.
                DataTable dt = new DataTable("sopttt");
                da.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the procedure log and fills in the team names. For each procedure row it scans
        /// every team row with an equal id. Names with chinh '1' are appended to bsphauthuat and
        /// those with '2' to bsgayme, joined with ", " in team-table order, so surgeons A then B
        /// give "A, B". Equals on boxed values also compares types, so both id columns must come
        /// back with the same type.
        /// </summary>
        public DataTable GetSoPhauThuatThuThuat(int pTuNgay, int pDenNgay, string pThangKT, string pNamKT, string pMadv, string pMaPhong, bool pLoaiClsKhongThanh, string pSo)
        {
            DataTable dtPT = new DataTable();
            DataTable dtEkip = new DataTable();
            dtPT = GetSoPTTT(pTuNgay, pDenNgay, pThangKT, pNamKT, pMadv, pMaPhong, pLoaiClsKhongThanh, pSo);
            dtEkip = GetEkipPT();
            // When the team table is empty the procedure rows are returned with both name columns
            // still empty.
            if (dtEkip.Rows.Count > 0)
            {
                foreach (DataRow r in dtPT.Rows)
                {
                    foreach (DataRow r1 in dtEkip.Rows)
                    {
                        if (r1["id"].Equals(r["id"]))
                        {
                            if (r1["chinh"].Equals("1"))
                            {
                                r["bsphauthuat"] = r["bsphauthuat"].ToString() == "" ? r1["hoten"].ToString() : r["bsphauthuat"].ToString() + ", " + r1["hoten"].ToString();
                            }
                            if (r1["chinh"].Equals("2"))
                            {
                                r["bsgayme"] = r["bsgayme"].ToString() == "" ? r1["hoten"].ToString() : r["bsgayme"].ToString() + ", " + r1["hoten"].ToString();
                            }
                        }
                    }
                }
            }
            // Accepting changes marks the filled-in names as the rows' current state, so the table
            // reports no pending edits.
            dtPT.AcceptChanges();
            return dtPT;
        }
        #endregion
        
        #region "---Danh sách kiểm tra trùng bệnh nhân đăng ký---"
        /// <summary>
        /// Reads the queue rows with number pSoDk registered on the calendar day of dNgayLv,
        /// ignoring its time. hoten is split at the last space: for "A B C", ten is "C", and substr
        /// from 0 with length 5 - 1 = 4 yields "A B" as holot. A one-word name gives an empty
        /// holot.
        /// </summary>
        public DataTable GetBenhNhanDK(string pSoDk, DateTime dNgayLv)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "SELECT  *, ";
                sql += "  rtrim(substr(hoten, 0, length(hoten) - length(split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)))), ' ') as holot,";
                sql += "  split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)) as ten";
                sql += " FROM current.pstiepnhan";
                sql += " WHERE sott =:sott";
                // Day, month and year are compared separately, so a row matches at any time on
                // that day.
                sql += " and date_part('day', ngaydk)   = " + dNgayLv.Day.ToString();
                sql += " and date_part('month', ngaydk) = " + dNgayLv.Month.ToString();
                sql += " and date_part('year', ngaydk)  = " + dNgayLv.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("sott", pSoDk);
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Returns the highest queue number issued in pPhanKhu on the day of dNgayLv. max returns
        /// NULL when there are no rows, and the DBNull turns into an empty string, so "0" + ""
        /// gives 0. A maximum of 12 gives "012", which converts to 12.
        /// </summary>
        public Int32 GetSottMax(DateTime dNgayLv, string pPhanKhu)
        {
            Int32 sott = 0;
            try
            {
                string sql = "";
                sql += " select max(sott) as sott from current.pstiepnhan";
                sql += " where phankhu =:phankhu";
                sql += " and date_part('day', ngaydk)   = " + dNgayLv.Day.ToString();
                sql += " and date_part('month', ngaydk) = " + dNgayLv.Month.ToString();
                sql += " and date_part('year', ngaydk)  = " + dNgayLv.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("phankhu", pPhanKhu);
                sott = Convert.ToInt32("0" + cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return sott;
        }

        /// <summary>
        /// Same lookup as GetBenhNhanDK with an added phankhu match. When any row is found, the
        /// same rows are updated to dadk 3 under the setting 84006 and to dadk 2 otherwise. The
        /// table returned holds the values read before that update.
        /// </summary>
        public DataTable GetBenhNhanDKPhanKhu(string pSoDk, DateTime dNgayLv, string pPhanKhu)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT  *, ";
                sql += "  rtrim(substr(hoten, 0, length(hoten) - length(split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)))), ' ') as holot,";
                sql += "  split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)) as ten";
                sql += " FROM current.pstiepnhan";
                sql += " WHERE sott =:sott";
                sql += " and phankhu =:phankhu";
                sql += " and date_part('day', ngaydk)   = " + dNgayLv.Day.ToString();
                sql += " and date_part('month', ngaydk) = " + dNgayLv.Month.ToString();
                sql += " and date_part('year', ngaydk)  = " + dNgayLv.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("sott", pSoDk);
                cmd.Parameters.AddWithValue("phankhu", pPhanKhu);

                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);

                string pModule6110 = ClsThamSo.GetThamSo("mabvbh");
                // The update runs only when the select found rows, and it uses the same number,
                // area and day conditions so that it touches exactly those rows.
                if (dt != null && dt.Rows.Count > 0)
                {
                    sql = "";
                    sql += " update current.pstiepnhan set ";
                    if(pModule6110 == "84006")
                    {
                        sql += "dadk = 3";
                    }
                    else
                    {
                        sql += "dadk = 2";
                    }
                    sql += " WHERE sott =:sott";
                    sql += " and phankhu =:phankhu";
                    sql += " and date_part('day', ngaydk)   = " + dNgayLv.Day.ToString();
                    sql += " and date_part('month', ngaydk) = " + dNgayLv.Month.ToString();
                    sql += " and date_part('year', ngaydk)  = " + dNgayLv.Year.ToString();

                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("sott", pSoDk);
                    cmd.Parameters.AddWithValue("phankhu", pPhanKhu);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Same lookup as GetBenhNhanDK, limited to the priority or the non-priority queue. pUuTien
        /// is bound as 1 or 0 to match uutien.
        /// </summary>
        public DataTable GetBenhNhanDKTheoLoai(string pSoDk, DateTime dNgayLv, bool pUuTien)
        {
            DataTable dt = new DataTable();
            try
            {
                string sql = "SELECT  *, ";
                sql += "  rtrim(substr(hoten, 0, length(hoten) - length(split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)))), ' ') as holot,";
                sql += "  split_part(hoten, ' ', array_length(string_to_array(hoten, ' '), 1)) as ten";
                sql += " FROM current.pstiepnhan";
                sql += " WHERE sott =:sott";
                sql += " and uutien =:uutien";
                sql += " and date_part('day', ngaydk)   = " + dNgayLv.Day.ToString();
                sql += " and date_part('month', ngaydk) = " + dNgayLv.Month.ToString();
                sql += " and date_part('year', ngaydk)  = " + dNgayLv.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("sott", pSoDk);
                cmd.Parameters.AddWithValue("uutien", pUuTien ? 1 : 0);
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        /// <summary>
        /// Looks up one non-deleted dmdoituong row by madt through GetOneRowH, passing the key
        /// column, its value and the extra condition separately. bhyt and cothe are cast to int in
        /// the select.
        /// </summary>
        public Hashtable GetDoiTuong(string pMadt)
        {
            Hashtable hs = new Hashtable();
            hs = GetOneRowH("select madt, tendt, tienck, tienckdv, cast(bhyt as int), cast(cothe as int), macls from " + ClsTableName.tbl_dmdoituong, "madt", pMadt, "COALESCE(xoa, 0) = 0");
            return hs;
        }
    }
}
