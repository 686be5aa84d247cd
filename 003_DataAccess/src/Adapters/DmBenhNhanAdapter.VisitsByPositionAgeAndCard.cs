/*
 * Builds three PostgreSQL aggregate reports over registration rows filtered by a date range and a
 * thangkt value, each returned as a named DataTable. GetLuotKhamBenhTheoChucVu groups by macv,
 * GetLuotKhamBenhTheoDoTuoi groups by dv.tendv within an age window, and GetLuotKhamBenhTheoThe
 * groups by macc. Every method picks one of two SQL texts depending on whether pMaPhong is empty;
 * the second adds a maphong filter. The SQL is assembled by string concatenation around named
 * parameters, then run through the inherited bsConn, cmd, da and dt members, which each call
 * replaces. GetLuotKhamBenhTheoChucVu uses GetSafeInList to turn a comma-separated pDoiTuong into
 * SQL literals.
 */
#region
using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;
#endregion

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {

        #region Methods
        /// <summary>
        /// Counts registrations per macv, split by the bhyt value of the linked doituong row and by
        /// five age buckets; pDoiTuong, when not empty, limits rows to the listed madt codes.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoChucVu(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pDoiTuong)
        {
            // dt is an inherited member rather than a local, so the table returned is the one
            // created here and filled below.
            dt = new DataTable();
            try
            {
                // An empty pMaPhong means all rooms; the else branch runs the same query with an
                // extra dk.maphong filter and one more parameter.
                if (pMaPhong == "")
                {
                    string p_strsql = " SELECT cv.macv, cv.tencv,";
                    // khambenh counts only rows whose patient has gioitinh 0 or 1, so rows whose
                    // LEFT JOIN found no patient add nothing to it.
                    p_strsql += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    // Each bhyt column counts one value: 0 thuphi, 3 mienphi, 1 bhyt, 2 treem, 4
                    // ksk, and anything above 4 khac; a negative or null bhyt is counted in none
                    // of them.
                    p_strsql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    p_strsql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";

                    p_strsql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    p_strsql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";

                    p_strsql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    p_strsql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";

                    // The buckets split on dvttuoi and tuoi: dvttuoi 3, or dvttuoi 2 under 72, is
                    // loai1; dvttuoi 2 at exactly 72, or dvttuoi 1 from 6 to 15, is loai2; dvttuoi
                    // 1 runs 16–59, 60–89 and 90+ for loai3–loai5. A row such as dvttuoi 1 with
                    // tuoi 4 falls in no bucket.
                    p_strsql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    p_strsql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";

                    p_strsql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    // The subquery groups khambenh by mabn and makb, so it yields at most one row
                    // per pair and the join cannot multiply a registration row.
                    p_strsql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                    p_strsql += "            from " + ClsTableName.tbl_c_khambenh;
                    p_strsql += "            where dakham > 0";
                    p_strsql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                    // All lookups are LEFT JOINs, so a registration without a patient, macv or
                    // doituong still counts in the WHERE but groups under a null macv.
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";

                    // The ttkham test and both date bounds share one parenthesised group, which is
                    // then ANDed with thangkt; ngaydk is cast to date so the time of day does not
                    // affect the inclusive bounds.
                    p_strsql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                    p_strsql += "   AND (dk.ngaydk :: date) >=:tungay";
                    p_strsql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    p_strsql += "   AND dk.thangkt =:thangkt";
                    // The madt list is spliced into the text rather than bound as a parameter; an
                    // empty pDoiTuong leaves the filter out.
                    if (pDoiTuong != "")
                    {
                        p_strsql += "   AND dk.madt in (" + GetSafeInList(pDoiTuong) + ")";
                    }

                    // Groups with equal macv but different tencv would appear as separate rows,
                    // since both columns are grouped.
                    p_strsql += " GROUP BY cv.macv, cv.tencv";
                    p_strsql += " ORDER BY cv.macv ASC";

                    // Parameter names match the :tungay, :denngay and :thangkt placeholders in the
                    // text above.
                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }
                else
                {
                    // Same SELECT, joins and grouping as the branch above; only the WHERE adds
                    // dk.maphong.
                    string p_strsql = " SELECT cv.macv, cv.tencv,";
                    p_strsql += " sum(case when (bn.gioitinh = 0 or  bn.gioitinh = 1) then 1 else 0 end) as khambenh,";
                    p_strsql += " sum(case when (dt.bhyt = 0)  then 1 else 0 end) as thuphi,";
                    p_strsql += " sum(case when (dt.bhyt = 3)  then 1 else 0 end) as mienphi,";

                    p_strsql += " sum(case when (dt.bhyt = 1)  then 1 else 0 end) as bhyt,";
                    p_strsql += " sum(case when (dt.bhyt = 2)  then 1 else 0 end) as treem,";

                    p_strsql += " sum(case when (dt.bhyt = 4)  then 1 else 0 end) as ksk,";
                    p_strsql += " sum(case when (dt.bhyt > 4)  then 1 else 0 end) as khac,";

                    p_strsql += " sum(case when (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72))  then 1 else 0 end) as loai1,";
                    p_strsql += " sum(case when ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))  then 1 else 0 end) as loai2,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 ) then 1 else 0 end) as loai3,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 ) then 1 else 0 end) as loai4,";
                    p_strsql += " sum(case when (dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5";

                    p_strsql += " FROM " + ClsTableName.tbl_c_psdangky + " AS dk ";
                    p_strsql += " LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham ";
                    p_strsql += "            from " + ClsTableName.tbl_c_khambenh;
                    p_strsql += "            where dakham > 0";
                    p_strsql += "            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb)";
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn";
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
                    p_strsql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt";

                    p_strsql += " WHERE (ttkham > 0 and current.isnull(tiepnhan,'') = ''";
                    p_strsql += "   AND (dk.ngaydk :: date) >=:tungay";
                    p_strsql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    p_strsql += "   AND  dk.maphong =:maphong";
                    p_strsql += "   AND dk.thangkt =:thangkt";
                    if (pDoiTuong != "")
                    {
                        p_strsql += "   AND dk.madt in (" + GetSafeInList(pDoiTuong) + ")";
                    }

                    p_strsql += " GROUP BY cv.macv, cv.tencv";
                    p_strsql += " ORDER BY cv.macv ASC";

                    // maphong is bound here in addition to the three parameters of the all-rooms
                    // branch.
                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }

                // Fill opens and closes bsConn itself when it is closed, and appends one row per
                // macv group to dt.
                da = new NpgsqlDataAdapter(cmd);

                // The table name is set before filling so callers can look the result up by this
                // name.
                dt.TableName = "luotkhambenhtheochucvu";
                da.Fill(dt);
            }
            catch (NpgsqlException nex)
            {
                // Only NpgsqlException is caught, and it is thrown again, so callers receive
                // database errors and any other exception alike.
                throw nex;
            }

            // With no matching registrations the table still has its columns but no rows.
            return dt;
        }

        /// <summary>
        /// Counts registrations per dv.tendv, split by gioitinh and bhyt, limited to an age window
        /// from pTuoiTu up to but not including pTuoiDen in years; pLoai can also require a
        /// particular kb.dakham value.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoDoTuoi(DateTime pTuNgay, DateTime pDenNgay, int pTuoiTu, int pTuoiDen, string pMaPhong, string pThangKT, int pLoai)
        {
            dt = new DataTable();
            try
            {
                // pLoai 2 requires kb.dakham = 5 and pLoai 3 requires kb.dakham = 6; any other
                // value adds no condition. Because kb is LEFT JOINed, either condition drops
                // registrations with no matching khambenh row.
                string str = "";
                if (pLoai == 2)
                {
                    str = " AND kb.dakham = 5 ";
                }
                else
                    if (pLoai == 3)
                    {
                        str = " AND kb.dakham = 6 ";
                    }

                // As in the other reports, an empty pMaPhong selects the query without the maphong
                // filter.
                if (pMaPhong == "")
                {
                    string p_strsql = "";
                    // ttkham > 0 sits inside every sum rather than in the WHERE, so a dv group
                    // whose rows all have ttkham of 0 or less still appears, with zeros. khac here
                    // counts bhyt below 0 or above 4.
                    p_strsql = " SELECT  dv.tendv, sum(case when (ttkham > 0 and bn.gioitinh = 0)  then 1 else 0 end) as tong_nu, sum(case when (ttkham > 0 and bn.gioitinh = 1)  then 1 else 0 end) as tong_nam, sum(case when (ttkham > 0 and dt.bhyt = 0 and bn.gioitinh = 0)  then 1 else 0 end) as thuphi_nu, sum(case when (ttkham > 0 and dt.bhyt = 0 and bn.gioitinh = 1)  then 1 else 0 end) as thuphi_nam, sum(case when (ttkham > 0 and dt.bhyt = 3 and bn.gioitinh = 0)  then 1 else 0 end) as mienphi_nu, sum(case when (ttkham > 0 and dt.bhyt = 3 and bn.gioitinh = 1)  then 1 else 0 end) as mienphi_nam, sum(case when (ttkham > 0 and dt.bhyt = 1 and bn.gioitinh = 0)  then 1 else 0 end) as bhyt_nu, sum(case when (ttkham > 0 and dt.bhyt = 1 and bn.gioitinh = 1)  then 1 else 0 end) as bhyt_nam, sum(case when (ttkham > 0 and dt.bhyt = 2 and bn.gioitinh = 0)  then 1 else 0 end) as treem_nu, sum(case when (ttkham > 0 and dt.bhyt = 2 and bn.gioitinh = 1)  then 1 else 0 end) as treem_nam, sum(case when (ttkham > 0 and dt.bhyt = 4 and bn.gioitinh = 0)  then 1 else 0 end) as ksk_nu, sum(case when (ttkham > 0 and dt.bhyt = 4 and bn.gioitinh = 1)  then 1 else 0 end) as ksk_nam, sum(case when (ttkham > 0 and (dt.bhyt < 0 or dt.bhyt > 4) and bn.gioitinh = 0)  then 1 else 0 end) as khac_nu, sum(case when (ttkham > 0 and (dt.bhyt < 0 or dt.bhyt > 4) and bn.gioitinh = 1)  then 1 else 0 end) as khac_nam FROM " + ClsTableName.tbl_c_psdangky + " AS dk  LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham            from " + ClsTableName.tbl_c_khambenh + "            where dakham > 0            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb) LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv WHERE current.isnull(dk.tiepnhan, '') = ''   AND (dk.ngaydk :: date) >=:tungay   AND (dk.ngaydk :: date) <=:denngay    AND dk.thangkt =:thangkt " + str + "";
                    // The window is in years, but dvttuoi 2 rows are compared in months through
                    // tuthang and denthang (years × 12). With pTuoiTu 2 and pTuoiDen 5 the first
                    // branch keeps dvttuoi 2 with tuoi in [24, 60).
                    if (pTuoiTu < 7 && pTuoiDen < 7)
                    {
                        // A lower bound of 0 also admits every dvttuoi 3 row, with no tuoi check
                        // on them.
                        if (pTuoiTu == 0)
                        {
                            p_strsql += "   AND (dvttuoi = 3 OR (dvttuoi = 2 AND tuoi < :denthang))";
                        }
                        else
                        {
                            p_strsql += "   AND (dvttuoi = 2 AND tuoi >= :tuthang AND tuoi < :denthang)";
                        }
                    }
                    else
                        if (pTuoiTu < 7 && pTuoiDen >= 7)
                        {
                            if (pTuoiTu == 0)
                        {
                            // Starting from 0, every dvttuoi 3 and dvttuoi 2 row is included, plus
                            // dvttuoi 1 below pTuoiDen.
                            p_strsql += "   AND (dvttuoi = 3 OR dvttuoi = 2 OR (dvttuoi = 1 AND tuoi < :dentuoi)) ";
                        }
                        else
                        {
                            p_strsql += "   AND ((dvttuoi = 2 AND tuoi >= :tuthang) OR (dvttuoi = 1 AND tuoi <  :dentuoi)) ";
                        }
                    }
                    else
                    {
                        // Any pTuoiTu of 7 or more lands here, whatever pTuoiDen is, and only
                        // dvttuoi 1 rows in [pTuoiTu, pTuoiDen) pass.
                        p_strsql += "   AND dvttuoi = 1 AND tuoi >= :tutuoi AND tuoi <  :dentuoi ";
                    }

                    // Rows whose madv found no dv row group together under a null tendv.
                    p_strsql += " GROUP BY dv.tendv ";
                    p_strsql += " ORDER BY dv.tendv ASC";

                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                    // All four age parameters are bound whichever branch built the filter; the
                    // text refers only to the names its fragment contains. For pTuoiTu 2, tuthang
                    // is 24.
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Integer)).Value = pTuoiTu * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Integer)).Value = pTuoiDen * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("tutuoi", NpgsqlDbType.Integer)).Value = pTuoiTu;
                    cmd.Parameters.Add(new NpgsqlParameter("dentuoi", NpgsqlDbType.Integer)).Value = pTuoiDen;
                }
                else
                {
                    string p_strsql = "";
                    // Same query as the all-rooms branch, with dk.maphong appended after thangkt
                    // and before the pLoai condition.
                    p_strsql = " SELECT  dv.tendv,  sum(case when (ttkham > 0 and bn.gioitinh = 0)  then 1 else 0 end) as tong_nu, sum(case when (ttkham > 0 and bn.gioitinh = 1)  then 1 else 0 end) as tong_nam, sum(case when (ttkham > 0 and dt.bhyt = 0 and bn.gioitinh = 0)  then 1 else 0 end) as thuphi_nu, sum(case when (ttkham > 0 and dt.bhyt = 0 and bn.gioitinh = 1)  then 1 else 0 end) as thuphi_nam, sum(case when (ttkham > 0 and dt.bhyt = 3 and bn.gioitinh = 0)  then 1 else 0 end) as mienphi_nu, sum(case when (ttkham > 0 and dt.bhyt = 3 and bn.gioitinh = 1)  then 1 else 0 end) as mienphi_nam, sum(case when (ttkham > 0 and dt.bhyt = 1 and bn.gioitinh = 0)  then 1 else 0 end) as bhyt_nu, sum(case when (ttkham > 0 and dt.bhyt = 1 and bn.gioitinh = 1)  then 1 else 0 end) as bhyt_nam, sum(case when (ttkham > 0 and dt.bhyt = 2 and bn.gioitinh = 0)  then 1 else 0 end) as treem_nu, sum(case when (ttkham > 0 and dt.bhyt = 2 and bn.gioitinh = 1)  then 1 else 0 end) as treem_nam, sum(case when (ttkham > 0 and dt.bhyt = 4 and bn.gioitinh = 0)  then 1 else 0 end) as ksk_nu, sum(case when (ttkham > 0 and dt.bhyt = 4 and bn.gioitinh = 1)  then 1 else 0 end) as ksk_nam, sum(case when (ttkham > 0 and (dt.bhyt < 0 or dt.bhyt > 4) and bn.gioitinh = 0)  then 1 else 0 end) as khac_nu, sum(case when (ttkham > 0 and (dt.bhyt < 0 or dt.bhyt > 4) and bn.gioitinh = 1)  then 1 else 0 end) as khac_nam FROM " + ClsTableName.tbl_c_psdangky + " AS dk  LEFT JOIN (select distinct mabn, makb, max(dakham) as dakham            from " + ClsTableName.tbl_c_khambenh + "            where dakham > 0            group by mabn, makb) AS kb ON (dk.mabn = kb.mabn and dk.makb = kb.makb) LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON dk.mabn = bn.mabn LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON dk.madv = dv.madv WHERE current.isnull(dk.tiepnhan, '') = ''   AND (dk.ngaydk :: date) >=:tungay   AND (dk.ngaydk :: date) <=:denngay    AND  dk.thangkt =:thangkt    AND  dk.maphong =:maphong " + str + "";

                    if (pTuoiTu < 7 && pTuoiDen < 7)
                    {
                        if (pTuoiTu == 0)
                        {
                            // The fragments below repeat the all-rooms age logic; only their
                            // spacing differs.
                            p_strsql += "   AND (dvttuoi = 3 OR (dvttuoi = 2                         AND tuoi < :denthang))";
                        }
                        else
                        {
                            p_strsql += "   AND (dvttuoi = 2   AND tuoi >= :tuthang   AND tuoi < :denthang)";
                        }
                    }
                    else if (pTuoiTu < 7 && pTuoiDen >= 7)
                    {
                        if (pTuoiTu == 0)
                        {
                            p_strsql += "   AND (dvttuoi = 3 OR dvttuoi = 2      OR (dvttuoi = 1 AND tuoi < :dentuoi)) ";
                        }
                        else
                        {
                            p_strsql += "   AND ((dvttuoi = 2 AND tuoi >= :tuthang)      OR (dvttuoi = 1 AND tuoi <  :dentuoi)) ";
                        }
                    }
                    else
                    {
                        p_strsql += "   AND dvttuoi = 1   AND tuoi >= :tutuoi   AND tuoi <  :dentuoi";
                    }

                    p_strsql += " GROUP BY dv.tendv ";
                    p_strsql += " ORDER BY dv.tendv ASC";

                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                    cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlDbType.Integer)).Value = pTuoiTu * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlDbType.Integer)).Value = pTuoiDen * 12;
                    cmd.Parameters.Add(new NpgsqlParameter("tutuoi", NpgsqlDbType.Integer)).Value = pTuoiTu;
                    cmd.Parameters.Add(new NpgsqlParameter("dentuoi", NpgsqlDbType.Integer)).Value = pTuoiDen;
                    // maphong is the extra parameter for this branch.
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                }

                da = new NpgsqlDataAdapter(cmd);

                // The result table is named here before Fill adds one row per tendv group.
                dt.TableName = "luotkhambenhtheotuoi";
                da.Fill(dt);
            }
            catch (NpgsqlException nex)
            {
                throw nex;
            }

            return dt;
        }

        /// <summary>
        /// Counts visits per macc, split into the same five age buckets as
        /// GetLuotKhamBenhTheoChucVu plus a total, starting from khambenh rows rather than
        /// registrations.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoThe(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT)
        {
            dt = new DataTable();
            try
            {

                if (pMaPhong == "")
                {
                    // Rows with a null or empty macc are merged under one fixed code and label
                    // instead of a null group; other codes take tencc from the cc lookup.
                    string p_strsql = " SELECT (case when COALESCE(dk.macc,'') = '' then 'KXĐ' else dk.macc end) as macc, (case when COALESCE(dk.macc,'') = '' then 'Không thẻ BHYT' else cc.tencc end) as tencc, ";
                    // Each bucket also requires dakham > 0; the bucket ranges match loai1–loai5 in
                    // GetLuotKhamBenhTheoChucVu.
                    p_strsql += "   sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1, ";
                    p_strsql += "   sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5, ";
                    // tong counts every joined row with ttkham > 0, so a row outside all five
                    // buckets still adds to tong, and the buckets need not sum to it.
                    p_strsql += "   sum(case when (ttkham > 0) then 1 else 0 end)  as tong ";
                    // Grouping also by maphong means a mabn/makb pair seen in two rooms gives two
                    // kb rows, each joined to the same registration and counted twice.
                    p_strsql += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham     ";
                    p_strsql += "        from  " + ClsTableName.tbl_c_khambenh;
                    p_strsql += "        where dakham >0      ";
                    p_strsql += "        group by mabn, makb, maphong) AS kb ";
                    // The WHERE tests dk columns, so kb rows with no matching registration are
                    // filtered out despite the LEFT JOIN.
                    p_strsql += "  LEFT JOIN " + ClsTableName.tbl_c_psdangky + "  AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb) ";
                    // The lookup keeps, for each macc, the moi = 1 row with the smallest maql, so
                    // the join adds one name per code unless two rows share that maql.
                    p_strsql += "  LEFT JOIN  (select macc, tencc from " + ClsTableName.tbl_dmchucai + " as a where  moi = 1 and maql = (select min(maql) from " + ClsTableName.tbl_dmchucai + " as b where  moi = 1 and a.macc = b.macc)) AS cc ON dk.macc = cc.macc";
                    // This report tests tiepnhan with COALESCE; the date bounds are again cast to
                    // date and inclusive.
                    p_strsql += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = ''   ";
                    p_strsql += "   AND (dk.ngaydk :: date) >=:tungay";
                    p_strsql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    p_strsql += "   AND dk.thangkt =:thangkt";
                    // The GROUP BY repeats the CASE expressions so grouping matches the selected
                    // code and label; there is no ORDER BY, so row order is left to the database.
                    p_strsql += "  GROUP BY (case when COALESCE(dk.macc,'') = '' then 'KXĐ' else dk.macc end), (case when COALESCE(dk.macc,'') = '' then 'Không thẻ BHYT' else cc.tencc end) ";

                    // Only the three placeholders in the all-rooms text are bound.
                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }
                else
                {
                    // Same query as the all-rooms branch plus a dk.maphong filter.
                    string p_strsql = " SELECT (case when COALESCE(dk.macc,'') = '' then 'KXĐ' else dk.macc end) as macc, (case when COALESCE(dk.macc,'') = '' then 'Không thẻ BHYT' else cc.tencc end) as tencc, ";
                    p_strsql += "   sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1, ";
                    p_strsql += "   sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15)))  then 1 else 0 end) as loai2, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4, ";
                    p_strsql += "   sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90) then 1 else 0 end) as loai5, ";
                    p_strsql += "   sum(case when (ttkham > 0) then 1 else 0 end)  as tong ";
                    p_strsql += " FROM (select distinct mabn, makb, maphong, max(dakham) as dakham     ";
                    p_strsql += "        from  " + ClsTableName.tbl_c_khambenh;
                    p_strsql += "        where dakham >0      ";
                    p_strsql += "        group by mabn, makb, maphong) AS kb ";
                    p_strsql += "  LEFT JOIN " + ClsTableName.tbl_c_psdangky + "  AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb) ";
                    p_strsql += "  LEFT JOIN  (select macc, tencc from " + ClsTableName.tbl_dmchucai + " as a where  moi = 1 and maql = (select min(maql) from " + ClsTableName.tbl_dmchucai + " as b where  moi = 1 and a.macc = b.macc)) AS cc ON dk.macc = cc.macc";
                    p_strsql += " WHERE (ttkham > 0 and COALESCE(tiepnhan,'') = ''   ";
                    p_strsql += "   AND (dk.ngaydk :: date) >=:tungay";
                    p_strsql += "   AND (dk.ngaydk :: date) <=:denngay)";
                    p_strsql += "   AND dk.thangkt =:thangkt";
                    p_strsql += "   AND dk.maphong =:maphong";
                    p_strsql += "  GROUP BY (case when COALESCE(dk.macc,'') = '' then 'KXĐ' else dk.macc end), (case when COALESCE(dk.macc,'') = '' then 'Không thẻ BHYT' else cc.tencc end) ";

                    // maphong is added to the parameters of the all-rooms branch.
                    cmd = new NpgsqlCommand(p_strsql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                    cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;
                }

                // Fill appends one row per macc group to the new dt.
                da = new NpgsqlDataAdapter(cmd);

                // The name set here identifies the result by report.
                dt.TableName = "luotkhambenhtheothe";
                da.Fill(dt);
            }
            catch (NpgsqlException nex)
            {
                throw nex;
            }

            return dt;
        }

        /// <summary>
        /// Turns a comma-separated list into SQL literals for an IN clause. "01, 'A', 2.5, x'y"
        /// becomes 01,'A',2.5,'x''y'.
        /// </summary>
        private static string GetSafeInList(string pList)
        {
            // Null or empty input yields an empty string; the caller only invokes this when
            // pDoiTuong is not empty.
            if (string.IsNullOrEmpty(pList))
            {
                return "";
            }

            // Split keeps empty pieces, so "a,,b" has a middle item of "" that becomes ''.
            string[] items = pList.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Trim();
                // An item already wrapped in single quotes loses the outer pair and is re-quoted
                // below, so '5' stays a string literal rather than becoming a number.
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    item = item.Substring(1, item.Length - 2);
                }
                else if (Regex.IsMatch(item, @"^-?\d+(\.\d+)?$"))
                {
                    // An optional minus, digits and an optional fraction pass through unquoted;
                    // forms such as 1e5 or +3 do not match and are quoted as strings.
                    items[i] = item;
                    continue;
                }

                // Any single quote inside the item is doubled before wrapping, so x'y becomes
                // 'x''y'.
                items[i] = "'" + item.Replace("'", "''") + "'";
            }

            // Items are rejoined with commas and no spaces, in their input order, with duplicates
            // kept.
            return string.Join(",", items);
        }
        #endregion
    }
}
