/*
 * Reads and writes patient registration records in a PostgreSQL database through Npgsql, using the
 * helpers inherited from PgFunctions. Most public methods are one-shot checks (Kt...) or lookups
 * (Get...). Each builds SQL over ClsTableName tables, binds values as named parameters or writes
 * them into the text, and turns the first cell, a row count or a filled DataTable into its result.
 * UpdateBenhNhan, fixSuCo, HuyThe, chuyenMaBa, chuyenMaIcd, UpdateLuongTT and moveUpDownNoiCap
 * open a transaction on the shared connection and run their statements; all but moveUpDownNoiCap
 * also add a tbl_c_nhatky row. Each of them commits at the end, or rolls back and rethrows on an
 * exception. Every method uses the connection set by the constructor and overwrites the shared
 * cmd, da, dt and trans fields, so calls on one instance must not overlap.
 */
using System;
using System.Collections;
using System.Data;
using LibraryApp;
using DataAccess;

using Npgsql;
using NpgsqlTypes;

namespace HosReg.Plus
{
    /// <summary>
    /// Inherits bsConn, TableName, arrField, arrType and the PgUpdate, PgInsert, PgDelete,
    /// GetOneRowH, GetOneRow, GetMultValues, GetTable and Find helpers from PgFunctions. Every
    /// query in the class runs on the inherited bsConn.
    /// </summary>
    public class ClsDDmBenhNhan : PgFunctions
    {
        /// <summary>
        /// Transaction begun at the top of whichever write method is running. The PgUpdate and
        /// PgInsert calls that receive this.trans rely on it being the transaction that method just
        /// began.
        /// </summary>
        private NpgsqlTransaction trans;
        /// <summary>
        /// Adapter rebuilt around the current cmd whenever a method loads query rows into a
        /// DataTable.
        /// </summary>
        private NpgsqlDataAdapter da;
        /// <summary>
        /// Rebuilt for every query. No method relies on what the previous call left here.
        /// </summary>
        private NpgsqlCommand cmd;
        /// <summary>
        /// Most DataTable methods assign a fresh table here and return it, so a table already
        /// handed to a caller is not cleared by later calls. The private Check helpers also
        /// overwrite this field.
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// Entity being saved. It is set at the start of UpdateBenhNhan and UpdateLuongTT so that
        /// every value expression in those methods reads the caller's object.
        /// </summary>
        private ClsEDmBenhNhan benhnhan;

    
        public ClsDDmBenhNhan(): base()
        {
            
                // Takes the connection held in ClsConnection.conn. The shown code never opens or
                // closes it, so callers must hand the class a connection that is ready for
                // commands.
                bsConn = ClsConnection.conn;
                // TableName is only assigned here. The queries below always name their tables
                // explicitly through ClsTableName.
                TableName = ClsTableName.tbl_dmbenhnhan;
        }


        #region Kiểm tra
        /// <summary>
        /// True when tbl_c_chidinhcls has a row for the mabn and makb that is not deleted, is paid
        /// (dathu 1), has a positive thanhtien and has an empty or null manv. Its macls must also
        /// be a tbl_dmcls entry with maloai 'KB' and kho 'KB'.
        /// </summary>
        public bool KtCkDaThu(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select macls from " + ClsTableName.tbl_c_chidinhcls + " where mabn =:mabn and makb =:makb" +
                          " and COALESCE(manv, '') ='' and xoa = 0 and dathu = 1 and thanhtien > 0" +
                          " and macls in(select macls from " + ClsTableName.tbl_dmcls + @" 
                                         where maloai='KB' and kho = 'KB');";
            // Both values are bound as Varchar named parameters; only the table names are joined
            // into the text.
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            // ExecuteScalar gives the first column of the first row, or null when nothing matches.
            // The null becomes "", so no match returns false and any non-empty macls returns true.
            // The same pattern recurs in the checks below.
            if ((cmd.ExecuteScalar() ?? "").ToString() != "")
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// Same paid-item test as KtCkDaThu but without the manv and catalogue filters, so an item
        /// of any kind counts.
        /// </summary>
        public bool KtClsDaThu(string pMabn, string pMakb, bool bBANT)
        {
            bool bOK = false;
            string sSQL = "";
            sSQL = sSQL + " select macls from " + ClsTableName.tbl_c_chidinhcls;
            sSQL = sSQL + " where mabn =:mabn ";
            // With bBANT the pMakb value is compared with maba instead of makb. The parameter
            // keeps the name makb in both cases, so the binding below serves either text.
            if (bBANT)
                sSQL = sSQL + "   and maba =:makb ";
            else
                sSQL = sSQL + "   and makb =:makb ";
            sSQL = sSQL + "   and xoa = 0 and dathu = 1 and thanhtien > 0";

            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            if ((cmd.ExecuteScalar() ?? "").ToString() != "")
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// True when any not-deleted item of the mabn and makb pair has dath other than 0. Paid
        /// state and price are not looked at.
        /// </summary>
        public bool KtClsDaThucHien(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select macls from " + ClsTableName.tbl_c_chidinhcls +
                          " where mabn =:mabn and makb =:makb and xoa = 0 and dath <> 0";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            if ((cmd.ExecuteScalar() ?? "").ToString() != "")
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// Sorting dain descending brings the largest value to the first row. Only that value is
        /// read, and the result is true only when it equals 1 exactly.
        /// </summary>
        public bool KtInCls(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select dain from " + ClsTableName.tbl_c_chidinhcls
                          + " where mabn =:mabn and makb =:makb order by dain desc";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            // Prefixing "0" turns a null scalar into "0" and leaves digits intact. A null gives 0,
            // a value of 1 gives "01" = 1, and 2 gives "02" = 2. So a visit whose items carry dain
            // 1 and 2 returns false here.
            if (Convert.ToInt32("0" + cmd.ExecuteScalar()) == 1)
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// Looks in tbl_c_chungtu, whose visit column is makh, and binds pMakb to it. Deleted rows
        /// and rows with toatutruc other than 0 do not count.
        /// </summary>
        public bool KtToa(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = "";
            sSQL = sSQL + " select sohd from " + ClsTableName.tbl_c_chungtu;
            sSQL = sSQL + " where mabn =:mabn ";
            sSQL = sSQL + "   and makh =:makh ";
            sSQL = sSQL + "   and xoa = 0 and toatutruc = 0";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makh", NpgsqlDbType.Varchar).Value = pMakb;
            if ((cmd.ExecuteScalar() ?? "").ToString() != "")
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// Applies KtInCls's largest-dain-equals-1 rule to tbl_c_chungtu rows matched by mabn and
        /// makh.
        /// </summary>
        public bool KtInToa(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select dain from " + ClsTableName.tbl_c_chungtu + " where mabn =:mabn and makh =:makh order by dain desc";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makh", NpgsqlDbType.Varchar).Value = pMakb;
            if (Convert.ToInt32("0" + cmd.ExecuteScalar()) == 1)
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// True when tbl_c_thuchi holds at least one not-deleted row for mabn with noitru 0 and a
        /// loai other than 'tu'.
        /// </summary>
        public bool KtThuNgoaiTru(string pMabn, string pMakb, bool isCheckHDDT_ThayThe)
        {
            bool bOK = false;
            string sSQL = "";
            try
            {
                sSQL = sSQL + " SELECT mabn";
                sSQL = sSQL + " FROM " + ClsTableName.tbl_c_thuchi;
                sSQL = sSQL + " WHERE mabn=:mabn  and noitru = 0 and xoa = 0";
                sSQL = sSQL + " AND loai != 'tu'";
                // With isCheckHDDT_ThayThe set, rows whose hddt_thaythe is non-zero are left out;
                // a null hddt_thaythe counts as 0 and stays in.
                if (isCheckHDDT_ThayThe)
                    sSQL = sSQL + " AND COALESCE(hddt_thaythe,0) = 0";

                // An empty pMakb drops the makb condition, so any qualifying row of the patient
                // counts. The makb parameter is then not bound either, which keeps the text and
                // the parameter list in step.
                if (pMakb != "")
                {
                    sSQL = sSQL + " AND makb=:makb ";
                }
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;

                if (pMakb != "")
                {
                    cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                }
              
                // Loads every matching row and tests the row count, instead of reading one scalar.
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                    bOK = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOK;
        }

        /// <summary>
        /// Looks only at tbl_c_khambenh rows with dakham 5. It is true only when the largest dain
        /// among them is exactly 1.
        /// </summary>
        public bool KtInNhapVien(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select dain from " + ClsTableName.tbl_c_khambenh +
                          " where mabn =:mabn and makb =:makb and dakham = 5  order by dain desc";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            if (Convert.ToInt32("0" + cmd.ExecuteScalar()) == 1)
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// Same as KtInNhapVien, but looks at rows with dakham 6.
        /// </summary>
        public bool KtInChuyenVien(string pMabn, string pMakb)
        {
            bool bOK = false;
            string sSQL = " select dain from " + ClsTableName.tbl_c_khambenh +
                          " where mabn =:mabn and makb =:makb and dakham = 6  order by dain desc";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
            if (Convert.ToInt32("0" + cmd.ExecuteScalar()) == 1)
                bOK = true;
            return bOK;
        }

        /// <summary>
        /// True when any not-deleted tbl_c_khambenh row of the pair has dain above 0. A dain of 2
        /// counts here, while the largest-equals-1 checks above would return false for it.
        /// </summary>
        public bool KtInPhieu(string pMaBn, string pMaKb)
        {
            bool bOK = false;
            try
            {
                dt = new DataTable();
                string sSQL = " SELECT mabn FROM " + ClsTableName.tbl_c_khambenh + @" where mabn=:mabn and makb=:makb
                             and xoa = 0
                             and dain > 0";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOK = true;
                else bOK = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bOK;
        }

        /// <summary>
        /// Builds one display string per row of current.dmxa4750 in the shape viettat:
        /// tenxa-tenhuyen-tentinh: maxa. An empty or null xa or huyen name is left out together
        /// with its dash. Example: viettat 'AB', tenxa '', tenhuyen 'H', tentinh 'T' and maxa '01'
        /// give 'AB: H-T: 01'.
        /// </summary>
        public ArrayList GetVietTat(string pMaTinh, bool pNgoaiTinh)
        {
            try
            {
                const string sql = " SELECT (viettat || ': ' ||  (case when (tenxa ISNULL or tenxa = '') then '' else (tenxa || '-') end)  || (case when (tenhuyen ISNULL or tenhuyen = '') then '' else (tenhuyen || '-') end) || tentinh || ': ' ||maxa) as viettat FROM current.dmxa4750 AS xa ";
                const string sql1 = " WHERE matinh ='{0}'";
                // With pNgoaiTinh false the province code pMaTinh is written into the WHERE text.
                // With true there is no WHERE, so every row of the table is listed.
                var sql2 = !pNgoaiTinh ? sql + String.Format(sql1, pMaTinh) : sql;
                // GetMultValues receives the alias viettat as the column to collect from each row.
                return GetMultValues(sql2, "viettat");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Joins each xa row to its huyen and that huyen to its tinh, so one lookup returns the
        /// codes and names of all three levels. GetOneRowH picks the row by its viettat value.
        /// </summary>
        public Hashtable GetDiaPhuong(string pViettat)
        {
            string sSQL = " select maxa, tenxa, huyen.mahuyen, tenhuyen, tinh.matinh, tentinh";
            sSQL = sSQL + " from " + ClsTableName.tbl_dmxa4750 + " AS xa ";
            sSQL = sSQL + " left join " + ClsTableName.tbl_dmhuyen + " AS huyen ";
            sSQL = sSQL + " on xa.mahuyen = huyen.mahuyen";
            sSQL = sSQL + " left join " + ClsTableName.tbl_dmtinh + " AS tinh ";
            sSQL = sSQL + " on huyen.matinh = tinh.matinh";
            return GetOneRowH(sSQL, "viettat",  pViettat);
        }
        /// <summary>
        /// Reads current.dmxa4750 directly, since its rows already carry mahuyen, tenhuyen, matinh
        /// and tentinh, and adds the id column.
        /// </summary>
        public Hashtable GetDiaPhuong(string pViettat, string pMaxa, string pMaTinh)
        {
            string sSQL = " select id, maxa, tenxa, mahuyen, tenhuyen, matinh, tentinh";
            sSQL = sSQL + " from current.dmxa4750 AS xa ";
         
            // Without pMaxa the extra condition narrows by province. pMaTinh 'X' gives matinh =
            // 'X', while an empty pMaTinh gives matinh != '', which lets through any row with a
            // non-empty matinh. With pMaxa the condition is maxa = pMaxa, and pMaTinh plays no
            // part.
            if (pMaxa == "")
            {
                return GetOneRowH(sSQL, "viettat" , pViettat, pMaTinh != "" ? " matinh = '" + pMaTinh + "'" : " matinh != '" + pMaTinh + "'");
            }
            else
            {
               return GetOneRowH(sSQL, "viettat",  pViettat, "maxa = '" + pMaxa + "'");
            }
        }

        /// <summary>
        /// Returns every maqg and tenqg row, ordered by maqg ascending.
        /// </summary>
        public DataTable GetQuocGia()
        {
            dt = new DataTable();
            try
            {
                string sSQL = " SELECT maqg, tenqg ";
                sSQL = sSQL + " FROM " + ClsTableName.tbl_dmquocgia;
                sSQL = sSQL + " ORDER BY maqg ASC";
                // The adapter gets the command through SelectCommand. The result is the same as
                // passing cmd to the constructor, as the other methods do.
                cmd = new NpgsqlCommand(sSQL, bsConn);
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
        /// Each of the single-row lookups below passes a short SELECT, the key column and the key
        /// value to GetOneRowH. The caller gets back whatever that helper returns.
        /// </summary>
        public Hashtable GetDanToc(string pMadt)
        {
            return GetOneRowH("select madt, tendt from " + ClsTableName.tbl_dmdantoc, "madt", pMadt);
        }
        public Hashtable GetTonGiao(string pMatg)
        {
            return GetOneRowH("select matg, tentg from " + ClsTableName.tbl_dmtongiao, "matg", pMatg);
        }

        public Hashtable GetNghe(string pManghe)
        {
            return GetOneRowH("select manghe, tennghe from " + ClsTableName.tbl_dmnghe, "manghe", pManghe);
        }
        public Hashtable GetChucVu(string pMacv)
        {
            return GetOneRowH("select macv, tencv from " + ClsTableName.tbl_dmchucvu, "macv", pMacv);
        }
        public Hashtable GetBenhVien(string pMabv)
        {
            return GetOneRowH("select mabv, tenbv from " + ClsTableName.tbl_dmbenhvien, "mabv", pMabv);
        }
        /// <summary>
        /// Only rows with bhyt = 1 qualify. With pTheTam the xoa test is != 1, so a row with xoa 2
        /// passes; otherwise only xoa 0 or null passes. tuyencmkt and cungtuyen are coalesced to 0,
        /// so callers never read null from them.
        /// </summary>
        public Hashtable GetBenhVienBH(string pMabv, bool pTheTam)
        {
            string condition = "";
            if (pTheTam)
            {
                condition = "bhyt = 1 and COALESCE(xoa, 0) != 1";
            }
            else
            {
                condition = "bhyt = 1 and COALESCE(xoa, 0) = 0";
            }
            return GetOneRowH("select mabv, tenbv, matinh, COALESCE(tuyencmkt, 0) as tuyencmkt, COALESCE(cungtuyen, 0) as cungtuyen from " + ClsTableName.tbl_dmbenhvien, "mabv", pMabv, condition);
        }
        public Hashtable GetNoiCap(string pMaNoiCap)
        {
            return GetOneRowH("select manoicap, tennoicap from " + ClsTableName.tbl_dmnoicapthe, "manoicap", pMaNoiCap);
        }

        /// <summary>
        /// bhyt and cothe are cast to int in the SELECT and sdnguonkhac is coalesced to 0. Rows
        /// whose xoa is non-zero are excluded.
        /// </summary>
        public Hashtable GetDoiTuong(string pMadt)
        {
            return GetOneRowH("select madt, tendt, tienck, tienckdv, cast(bhyt as int), cast(cothe as int), macls, COALESCE(sdnguonkhac, 0) as sdnguonkhac, cccd_required from "
                + ClsTableName.tbl_dmdoituong , "madt", pMadt, "COALESCE(xoa, 0) = 0");
        }

        /// <summary>
        /// pTT37 picks the price columns and the tt37 rows that qualify. '1' reads the 03 columns
        /// and '2' the 07 columns, both limited to tt37 = 1. Any other value reads giabh, giadan
        /// and giadv and requires tt37 = 0.
        /// </summary>
        public Hashtable GetCls(string pMaCls, string pTT37)
        {
            string changeTT37 = "";
            if (pTT37 == "1" || pTT37 == "2")
                changeTT37 = " and tt37 = 1 ";
            else
                changeTT37 = " and tt37 = 0 ";

           
            string sSQL = "";
            sSQL = sSQL + @" select macls, tencls, dvt, ";
            // Every branch aliases its columns back to giabh, giadan and giadv, so callers read
            // the same keys whatever pTT37 was.
            if (pTT37 == "1")
            {
                sSQL = sSQL + @" giabh03 as giabh, giadan03 as giadan, giadv03 as giadv, ";
            }
            else if (pTT37 == "2")
            {
                sSQL = sSQL + @" giabh07 as giabh, giadan07 as giadan, giadv07 as giadv,";
            }
            else
            {
                sSQL = sSQL + @" giabh, giadan, giadv, ";
            }
            sSQL = sSQL + @" giausd, bhyt ";
            sSQL = sSQL + " from " + ClsTableName.tbl_dmcls;

            // sudung = 1 is always required, and the tt37 clause chosen above is appended to it.
            return GetOneRowH(sSQL, "macls", pMaCls, "sudung = 1" + changeTT37);
        }


        /// <summary>
        /// Looks up macc among rows whose moi flag matches pTheMoi (1 for true, 0 for false) and
        /// whose madt equals pMaDt. The madt value is written into the condition text.
        /// </summary>
        public ArrayList GetDMChuCai(string pMaCC, string pMaDt, bool pTheMoi)
        {
            string sql = "SELECT macc, madt, uutien FROM " + ClsTableName.tbl_dmchucai;
            if (pTheMoi)
                return GetOneRow(sql, "macc", pMaCC, " moi = 1 and madt = '" + pMaDt + "'");
            else
                return GetOneRow(sql, "macc", pMaCC, " moi = 0 and madt = '" + pMaDt + "'");
        }


        /// <summary>
        /// Lists every macc for the chosen moi flag. Unlike the single-row lookups, it returns all
        /// matches.
        /// </summary>
        public ArrayList GetMaCC(bool pMoi)
        {
            string condition = "";
            if (pMoi)
                condition = " where moi = 1 ";
            else
                condition = " where moi = 0 ";

            return GetMultValues(" SELECT macc FROM " + ClsTableName.tbl_dmchucai + condition, "macc");
        }


        /// <summary>
        /// Renames ngaybd and ngaykt to tungay and denngay for the row whose thang equals pThang.
        /// The full query goes to the one-argument GetOneRowH.
        /// </summary>
        public Hashtable GetNgayThongKe(string pThang)
        {
            string sql = " select ngaybd as tungay, ngaykt as denngay from " + ClsTableName.tbl_thangkt +
                         " where thang ='" + pThang + "'";
            return GetOneRowH(sql);
        }
        #endregion

        /// <summary>
        /// Reads vanchuyen for a macc, restricted to moi = 1 rows of the given maql.
        /// </summary>
        public Hashtable GetVanChuyen(string pMacc, string pMaql)
        {
            return GetOneRowH("select macc, maql, vanchuyen from " + ClsTableName.tbl_dmchucai
                              , "macc", pMacc, " moi = 1 and maql = '" + pMaql + "'");
        }

        /// <summary>
        /// ds đơn vị để combo lọc H.Trợ
        /// </summary>
        /// <returns></returns>
        public DataTable GetDonViHdComBoHT()
        {
            // Lists units whose khoa is false or null, ordered by madvhd. GetTable returns a
            // DataSet, and its first table is handed back.
            return GetTable(ClsTableName.tbl_dmdonvihd,
                "select madvhd, tendvhd from " + ClsTableName.tbl_dmdonvihd + " where COALESCE(khoa, false) = false order by madvhd ASC").Tables[0];
        }


        /// <summary>
        /// Lists the visits of one accounting month within a date range, each joined with patient,
        /// age, ethnicity, religion, job, position and place names. Only rows whose PS.tiepnhan is
        /// empty or null are taken.
        /// </summary>
        public DataTable GetBenhNhanSuCo(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pMadvdh)
        {
            dt = new DataTable();
            try
            {
                // A visit qualifies in one of three cases: dakham is 4; or it has a maicd, dakham
                // 0 and dain 1; or it has a maba that does not start with 'N' and dakham is not 5.
                // ngaykcb is cast to date, so both ends of the range include their whole day.
                string sSQL = @" SELECT DISTINCT KB.mabn, KB.makb, KB.maba, KB.maphong, BN.holot, BN.ten, BN.ngaysinh,
                          PS.tuoi, CAST(PS.dvttuoi AS INT), CAST(BN.gioitinh AS INT), BN.maqg,  BN.diachi,
                          BN.maxa, XA.viettat, (XA.tenxa || '-' || huyen.tenhuyen || '-' || tinh.tentinh) as phuongxa,
                          BN.giayks, BN.dienthoai, BN.cmnd, 
                          BN.madt, DT.tendt,BN.matg, tentg, BN.manghe, tennghe, BN.macv, tencv, BN.noict, 
                          loaiqh, hotenqh, diachiqh, dienthoaiqh FROM " + ClsTableName.tbl_c_khambenh + @" AS KB
                                LEFT JOIN " + ClsTableName.tbl_c_psdangky + @" AS PS ON (KB.mabn = PS.mabn AND KB.makb = PS.makb)
                                LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + @" AS BN ON PS.mabn = BN.mabn 
                                LEFT JOIN " + ClsTableName.tbl_dmdantoc + @" AS DT ON BN.madt = DT.madt 
                                LEFT JOIN " + ClsTableName.tbl_dmtongiao + @" AS TG ON BN.matg = TG.matg 
                                LEFT JOIN " + ClsTableName.tbl_dmnghe + @" AS N ON BN.manghe = N.manghe 
                                LEFT JOIN " + ClsTableName.tbl_dmchucvu + @" AS CV ON BN.macv = CV.macv 
                                LEFT JOIN " + ClsTableName.tbl_dmxa + @" AS XA ON BN.maxa = XA.maxa 
                                LEFT JOIN " + ClsTableName.tbl_dmhuyen + @" AS huyen ON XA.mahuyen = huyen.mahuyen
             LEFT JOIN " + ClsTableName.tbl_dmtinh + @" AS tinh ON huyen.matinh = tinh.matinh
WHERE COALESCE(PS.tiepnhan, '') =''
    AND   (KB.dakham = 4 or (COALESCE (KB.maicd, '') != '' and KB.dakham = 0 and KB.dain = 1) or (COALESCE(KB.maba, '') != '' and SUBSTRING(KB.maba, 1, 1) != 'N' and KB.dakham != 5))
    AND KB.thangkt =:thangkt
   AND (KB.ngaykcb :: date) >=:tungay
   AND (KB.ngaykcb :: date) <=:denngay";

 

                // pMadvdh is appended as it stands inside an IN (...) list, so it must already be
                // written as the inside of an SQL list. An empty value drops the filter.
                if (pMadvdh != "")
                {
                    sSQL += @"  AND PS.madvhd in (" + pMadvdh + ")";
                }  
                // The date and month values are bound as named parameters of types Date and
                // Varchar.
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTuNgay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenNgay;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangKT;

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Lists card rows joined with their patient. pNam, pHetHan and pTrung narrow the list
        /// independently of each other.
        /// </summary>
        public DataTable GetBenhNhanBHYT(bool pTrung, bool pHetHan, string pNam)
        {
            dt = new DataTable();
            string sWhere = "";
            // pNam is placed inside an IN list on the year of ngaykt, so several years can be
            // given comma-separated. Empty means no year filter.
            if (pNam != "")
            {
                sWhere += @" WHERE date_part('year',ngaykt) in ( " + pNam + ")";
            }
            // The expiry test is joined with AND when a year filter already began the WHERE
            // clause; otherwise it begins the clause itself. LOCALTIMESTAMP is the database
            // server's current time.
            if (pHetHan)
            {
                if (sWhere != "") sWhere += " AND BH.ngaykt < LOCALTIMESTAMP ";
                else sWhere = " WHERE BH.ngaykt < LOCALTIMESTAMP ";
            }
            try {
                string sSQL = "";
                // pTrung keeps only cards whose mathe occurs more than once in tbl_dmthebhyt. The
                // inner query counts rows per mathe, and the join brings back every row of those
                // cards, so a card held by two rows shows both.
                if (pTrung)
                {
                    // gioitinh 1 is shown as 'Nam'; any other value, null included, is shown as
                    // 'Nữ'.
                    sSQL = @" SELECT BH.mathe, BH.ngaybd, BH.ngaykt, BN.mabn, BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, BH.ngaycuoi, COALESCE(BH.songay, 0) as songay";
                    sSQL = sSQL + " FROM (select mabn, A.mathe, A.ngaybd, A.ngaykt, A.ngaycuoi, A.songay from " + ClsTableName.tbl_dmthebhyt + " AS A, ";
                    sSQL += "        (select mathe, count(mathe) as sl";
                    sSQL = sSQL + "         from " + ClsTableName.tbl_dmthebhyt;
                    sSQL += "         group by mathe";
                    sSQL += "         having count(mathe)>1) as B where A.mathe = B.mathe) AS BH ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON BH.mabn = BN.mabn ";
                    sSQL += sWhere;
                    sSQL += " ORDER BY BH.mathe ";
                }
                else
                {
                    sSQL = @" SELECT BH.mathe, BH.ngaybd, BH.ngaykt, BN.mabn, BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, BH.ngaycuoi, COALESCE(BH.songay, 0) as songay";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_dmthebhyt + " AS BH ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON BH.mabn = BN.mabn ";
                    sSQL += sWhere;
                    sSQL += " ORDER BY BH.mathe ";
                }

                // No parameters are bound; every filter value is already part of the text.
                cmd = new NpgsqlCommand(sSQL, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);

            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Finds records whose maicd equals pMaicd or whose maicdp contains it, within a date
        /// range.
        /// </summary>
        public DataTable GetBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaicd, string pLoai)
        {

            try
            {
                dt = new DataTable();
                string sSQL = "";
                // pLoai '1' searches tbl_c_bnnoitru by ngaykcb and returns maba and ravien. Any
                // other value searches tbl_c_psdangky by ngaydk, returns an empty maba and puts
                // dain in the ravien column, so both shapes share their column names.
                if (pLoai == "1")
                {
                    sSQL += @" SELECT NT.mabn, NT.makb, NT.maba, NT.maicd, NT.maicdp, NT.ravien, ";

                    sSQL += @" BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh";
                    sSQL = sSQL + " FROM  " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL += " WHERE (NT.ngaykcb :: date) >=:tungay";
                    sSQL += "   AND (NT.ngaykcb :: date) <=:denngay";
                    // The LIKE pattern is built in SQL around the bound value, so pMaicd 'A1' also
                    // matches a maicdp such as 'B2;A10'.
                    sSQL = sSQL + "   AND  (NT.maicd =:maicd or NT.maicdp like '%' || :maicd || '%')";
                    sSQL += " ORDER BY NT.maba asc ";


                }
                else
                {
                    sSQL += @" SELECT NT.mabn, NT.makb, '' as maba, NT.maicd, NT.maicdp, NT.dain as ravien, ";

                    sSQL += @" BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh";
                    sSQL = sSQL + " FROM  " + ClsTableName.tbl_c_psdangky + " AS NT ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL += " WHERE (NT.ngaydk :: date) >=:tungay";
                    sSQL += "   AND (NT.ngaydk :: date) <=:denngay";
                    sSQL = sSQL + "   AND (NT.maicd =:maicd or NT.maicdp like '%' || :maicd || '%')";
                    sSQL += " ORDER BY NT.makb asc ";

                }
                cmd = new NpgsqlCommand(sSQL, bsConn);
                // AddWithValue lets Npgsql infer the parameter types from the DateTime and string
                // values.
                cmd.Parameters.AddWithValue("tungay", pTuNgay);
                cmd.Parameters.AddWithValue("denngay", pDenNgay);
                cmd.Parameters.AddWithValue("maicd", pMaicd);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        public DataTable GetBenhAn(bool pTrung, string pNam, string pLoai)
        {
            dt = new DataTable();
            string sWhere = "";
            // When pNam is empty the clause starts with WHERE 1 = 1, so the namvien condition can
            // always be appended with AND.
            if (pNam != "")
            {
                sWhere = sWhere + " WHERE namkt = :namkt";
            }
            else
            {
                sWhere = " WHERE 1 = 1";
            }
            // pLoai '1' keeps rows with namvien 1; any other value keeps namvien 0.
            if (pLoai == "1")
            {
                sWhere += " AND namvien = 1 ";
            }
            else
            {
                sWhere += " AND namvien = 0 ";
            }
            try
            {
                string sSQL = "";
                // pTrung keeps only maba values that occur in more than one tbl_c_bnnoitru row,
                // and shows each of those rows.
                if (pTrung)
                {
                    sSQL = @" SELECT NT.mabn, NT.makb, NT.maba, NT.ravien, BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, NT.bant";
                    sSQL = sSQL + " FROM (select A.mabn, A.makb, A.maba, A.namkt, A.namvien, A.ravien, A.bant from " + ClsTableName.tbl_c_bnnoitru + " AS A, ";
                    sSQL += "        (select maba, count(maba) as sl";
                    sSQL = sSQL + "         from " + ClsTableName.tbl_c_bnnoitru;
                    sSQL += "         group by maba";
                    sSQL += "         having count(maba)>1) as B where A.maba = B.maba) AS NT ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL += sWhere;
                    sSQL += " ORDER BY NT.maba asc ";
                }
                else
                {

                    sSQL = @" SELECT NT.mabn, NT.makb, NT.maba, NT.ravien, BN.holot, BN.ten, BN.diachi, BN.ngaysinh, (case when BN.gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, NT.bant";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    sSQL = sSQL + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL += sWhere;
                    sSQL += " ORDER BY NT.maba asc ";
                }

                cmd = new NpgsqlCommand(sSQL, bsConn);
                // namkt is always bound, even when the text has no :namkt, and a null pNam is
                // replaced by "".
                cmd.Parameters.Add("namkt", NpgsqlDbType.Varchar).Value = pNam ?? "";

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Loads everything the edit form shows for one visit. With pBANT false it is found by mabn
        /// and makb in tbl_c_psdangky; with pBANT true by mabn and maba in tbl_c_bnnoitru.
        /// </summary>
        public DataTable GetBenhNhanID(string pMaBn, string pMakb, bool pTaiKham, bool pBANT,
                                    string pMaKhoa, string pThangkt, string pNamkt)
        {
            dt = new DataTable();
            try
            {
                string sSQL = "";

                // NULLIF turns blank names into null and ARRAY_TO_STRING skips nulls, so only the
                // parts present are joined with '-'. Example: xa '', huyen 'H' and tinh 'T' give
                // 'H-T'. Names from tbl_dmxa4750 are preferred, and the dmxa, dmhuyen, dmtinh
                // chain fills in when that join finds nothing.
                string phuongxa = @"ARRAY_TO_STRING(
                                    ARRAY[
                                        NULLIF(TRIM(COALESCE(xa4750.tenxa, XA.tenxa)), ''),
                                        NULLIF(TRIM(COALESCE(xa4750.tenhuyen, huyen.tenhuyen)), ''),
                                        NULLIF(TRIM(COALESCE(xa4750.tentinh, tinh.tentinh)), '')
                                    ],
                                    '-'
                                ) as phuongxa";

                if (!pBANT)
                {
                    #region Mã BN và mã khám
                    //--------------------------
                    // Tìm theo số phiếu
                    //--------------------------
                    sSQL += @" SELECT DISTINCT PS.mabn, PS.makb, COALESCE(PS.maba,'') as maba, BN.holot, BN.ten, BN.ngaysinh, BN.nhom_mau, BN.noicap, BN.ngaycap, ";
                    sSQL += @"          PS.tuoi, CAST(PS.dvttuoi AS INT), CAST(BN.gioitinh AS INT), BN.maqg,  BN.diachi,";
                    // xa4750 is joined on its id against BN.maxa, while XA is joined on its maxa
                    // column. The same BN.maxa value is therefore looked up under two different
                    // keys.
                    sSQL += @"          BN.maxa, COALESCE(xa4750.viettat, XA.viettat) as viettat, " + phuongxa + @",";
                    sSQL += @"          BN.giayks, BN.dienthoai, BN.cmnd, BN.email, BN.bhxh,";
                    sSQL += @"          BN.madt, DT.tendt,BN.matg, tentg, BN.manghe, tennghe, BN.macv, tencv, BN.noict, BN.diachinoict, ";
                    sSQL += @"          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh, PS.cmndqh,";
                    sSQL += @"          PS.themoi, PS.mathe, PS.ngaybd, PS.ngaykt, PS.tuyen, PS.tienck, KB.tinhtrang, ";
                    // giayluuchuyentuyen ISNULL returns a boolean that tells whether the stored
                    // column is null, not its content. giayluu is read the same way further down.
                    sSQL += @"          PS.mabvdk, bvdk.tenbv as tenbvdk, PS.mabvkb, bvkb.tenbv as tenbvkb, PS.manoicap, tennoicap, PS.taikhoan, PS.noigt, PS.manoigt, PS.madt as madtuong, DTUONG.tendt as tendtuong, PS.socttd, PS.tungaytd, PS.denngaytd, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen, PS.trangthaichuyentuyen, ";
                    sSQL += @"          PS.maphong, PS.bacluong, PS.namsinh, COALESCE(PS.tuyenbv, 0) as tuyenbv,";
                    sSQL += @"          COALESCE(PS.dtss, '') as dtss, COALESCE(PS.mienchitra, 0) as mienchitra, PS.mahongheo, PS.cdoantd,";
                    sSQL += @"          KB.chieucao, KB.cannang, KB.vongnguc, KB.vongdau, KB.huyetap, KB.nhietdo, KB.mach, KB.nhiptho, PS.dain, PS.ngaymienct, PS.ngay5nam, PS.thetam, COALESCE(PS.tuyenxml, 0) as tuyenxml,";
                    sSQL += @"          KB.hb, KB.fio2, ";
                    sSQL += @"          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao, PS.giayxacnhancutru, PS.giayluu ISNULL as giayluu, ";
                    sSQL += @"          PS.makb as id, COALESCE(PS.bant,0) as bant ";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmxa4750 + " AS xa4750 ON BN.maxa = xa4750.id";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn = KB.mabn AND PS.makb = KB.makb) ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON PS.mabvdk = bvdk.mabv ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvkb ON PS.mabvkb = bvkb.mabv ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTUONG ON PS.madt = DTUONG.madt ";
                    // This join keeps, per mabn and makb of the requested month and year, only the
                    // tbl_c_khambenh rows with the largest dakham. A visit with rows at dakham 1
                    // and 3 returns the vital signs of the dakham 3 row. Because the join compares
                    // KB columns, a visit without a tbl_c_khambenh row in that month returns
                    // nothing.
                    sSQL += @"     INNER JOIN (SELECT mabn, makb, max(dakham) as dakham ";
                    sSQL = sSQL + "                 FROM " + ClsTableName.tbl_c_khambenh + " as KB ";
                    sSQL = sSQL + "                    where thangkt = :thangkt";
                    sSQL = sSQL + "                    and namkt = :namkt";
                    sSQL = sSQL + "                    and mabn = :mabn";
                    sSQL = sSQL + "                    and makb = :makb";
                    sSQL += @"                 GROUP BY mabn, makb) AS A ON (KB.mabn = A.mabn AND KB.makb = A.makb AND KB.dakham = A.dakham)";
                    // The outer filter repeats the month, year, mabn and makb values used inside
                    // the join, so both sides describe the same visit.
                    sSQL += @" WHERE COALESCE(PS.tiepnhan, '') ='' ";
                    sSQL = sSQL + " AND   PS.thangkt = :thangkt";
                    sSQL = sSQL + " AND   PS.namkt = :namkt";
                    sSQL = sSQL + " AND   PS.mabn = :mabn";
                    sSQL = sSQL + " AND   PS.makb = :makb";
                    sSQL += " ORDER BY PS.makb";

                    #endregion
                }
                else
                {
                    #region Mã BN và mã ba
                    //--------------------------
                    // Tìm theo số bệnh án
                    //--------------------------
                    sSQL += @" SELECT DISTINCT NT.mabn, NT.maba as makb, NT.maba, BN.holot, BN.ten, BN.ngaysinh, BN.nhom_mau, BN.noicap, BN.ngaycap, ";
                    sSQL += @"          PS.tuoi, CAST(PS.dvttuoi AS INT), CAST(BN.gioitinh AS INT), BN.maqg,  BN.diachi,";
                    sSQL += @"         BN.maxa, COALESCE(xa4750.viettat, XA.viettat) as viettat, " + phuongxa + @",";
                    sSQL += @"          BN.giayks, BN.dienthoai, BN.cmnd, BN.email, BN.bhxh,";
                    sSQL += @"          BN.madt, DT.tendt, BN.matg, tentg, BN.manghe, tennghe, BN.macv, tencv, BN.noict, BN.diachinoict,";
                    sSQL += @"          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh, PS.cmndqh,";
                    sSQL += @"          NT.themoi, NT.mathe, NT.ngaybd, NT.ngaykt, NT.tuyen, PS.tienck, NT.tinhtrangvv as tinhtrang, ";
                    sSQL += @"          NT.mabvdk, bvdk.tenbv as tenbvdk, NT.mabvkb, bvkb.tenbv as tenbvkb, NT.manoicap, tennoicap, PS.taikhoan, NT.noigt, NT.manoigt, NT.madt as madtuong, DTUONG.tendt as tendtuong,PS.socttd, PS.tungaytd, PS.denngaytd, PS.giayluuchuyentuyen ISNULL as giayluuchuyentuyen, PS.trangthaichuyentuyen,";
                    sSQL += @"          NT.maphong, PS.bacluong, NT.namsinh, COALESCE(NT.tuyenbv, 0) as tuyenbv, ";
                    sSQL += @"          COALESCE(NT.dtss, '') as dtss, COALESCE(NT.mienchitra, 0) as mienchitra, NT.mahongheo, NT.cdoantd, ";
                    sSQL += @"          NT.chieucao, NT.cannang, NT.vongnguc, NT.vongdau, NT.huyetap, NT.nhietdo, NT.mach, NT.nhiptho, PS.dain, NT.ngaymienct, NT.ngay5nam, NT.thetam, COALESCE(NT.tuyenxml, 0) as tuyenxml,";
                    // hb and fio2 are read from tbl_c_khambenh only in the other branch; here they
                    // are the constant 0.
                    sSQL += @"          0 as hb, 0 as fio2,";
                    sSQL += @"          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao, PS.giayxacnhancutru, PS.giayluu ISNULL as giayluu, ";
                    sSQL += @"          NT.makb as id, COALESCE(NT.bant,0) as bant ";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    // tbl_c_psdangky must match on mabn, makb and maba together, so its columns
                    // come back null when the registration row carries a different maba.
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON NT.mabn = PS.mabn AND NT.makb = PS.makb AND NT.maba = PS.maba ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmxa4750 + " AS xa4750 ON BN.maxa = xa4750.id ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON NT.mabvdk = bvdk.mabv ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvkb ON NT.mabvkb = bvkb.mabv ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON NT.manoicap = NC.manoicap ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmnoigt + " AS GT ON NT.manoigt = GT.manoigt ";
                    sSQL += @"     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTUONG ON NT.madt = DTUONG.madt ";
                    // Only rows with namvien 0 are searched, and the bound pMakb is compared with
                    // maba.
                    sSQL += @" WHERE NT.namvien = 0 ";
                    sSQL = sSQL + " AND   NT.mabn = :mabn";
                    sSQL = sSQL + " AND   NT.maba = :makb";
                    sSQL += " ORDER BY NT.maba";
                    #endregion
                }

              
                cmd = new NpgsqlCommand(sSQL, bsConn);
                // All four parameters are bound in both branches, and null inputs become "". The
                // maba branch simply leaves thangkt and namkt unreferenced.
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn ?? "";
                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb ?? "";
                cmd.Parameters.Add("thangkt", NpgsqlDbType.Varchar).Value = pThangkt ?? "";
                cmd.Parameters.Add("namkt", NpgsqlDbType.Varchar).Value = pNamkt ?? "";

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Lists registrations for a pick list. Each row ends with a constant false chon column.
        /// </summary>
        public DataTable GetBenhNhan(DateTime pTuNgay, DateTime pDenNgay, string pMaBn, bool pBANT,
                                     string pMaKhoa, int pCC48gio, string pThangkt, string pNamkt)
        {
            dt = new DataTable();
            try
            {
                string sSQL = "";
                // Without pBANT the list covers tbl_c_psdangky rows whose tiepnhan is empty, whose
                // ngaydk date lies in the range and whose thangkt and namkt match.
                if (!pBANT)
                {

                    #region Mã BN và mã khám
                    //--------------------------
                    // Tìm theo số phiếu
                    //--------------------------
                    sSQL += @" SELECT DISTINCT PS.mabn, PS.makb, PS.makb as id, COALESCE(PS.maba,'') as maba, PS.taikhoan, PS.maphong, BN.holot, BN.ten, PS.mathe, PS.tuyen, BN.nhom_mau, PS.dain, PS.ngaybd, PS.ngaykt, PS.mabvdk, bvdk.tenbv as tenbvdk, PS.bant, PS.ngaymienct, ";
                    sSQL += @"          false as chon";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                    sSQL = sSQL + @" LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                    sSQL = sSQL + @" LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON PS.mabvdk = bvdk.mabv ";
                    sSQL += @" WHERE COALESCE(PS.tiepnhan, '') = '' ";
                    sSQL += @" AND   (PS.ngaydk::date)  >= :tungay";
                    sSQL += @" AND   (PS.ngaydk::date) <= :denngay";
                    sSQL = sSQL + " AND   PS.thangkt = :thangkt";
                    sSQL = sSQL + " AND   PS.namkt = :namkt";
                    // An empty pMaBn leaves out the mabn condition, but the mabn parameter is
                    // still bound below.
                    if (pMaBn != "")
                    {
                        sSQL = sSQL + " AND   PS.mabn = :mabn";
                    }
                    sSQL += " ORDER BY PS.makb";

                    cmd = new NpgsqlCommand(sSQL, bsConn);
                    cmd.Parameters.AddWithValue("tungay", pTuNgay);
                    cmd.Parameters.AddWithValue("denngay", pDenNgay);
                    cmd.Parameters.Add("thangkt", NpgsqlDbType.Varchar).Value = pThangkt ?? "";
                    cmd.Parameters.Add("namkt", NpgsqlDbType.Varchar).Value = pNamkt ?? "";
                    cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn ?? "";

                    #endregion
                }
                else
                {

                    #region Mã BN, mã ba
                    //--------------------------
                    // Tìm theo số bệnh án
                    //--------------------------
                    sSQL += @" SELECT DISTINCT NT.mabn, NT.maba as makb, NT.makb as id,NT.maba, BN.holot, BN.ten, BN.ngaysinh, BN.nhom_mau, NT.ravien, PS.dain,";
                    sSQL += @"          PS.tuoi, CAST(PS.dvttuoi AS INT), CAST(BN.gioitinh AS INT), BN.maqg,  BN.diachi,";
                    sSQL += @"          BN.maxa, XA.viettat, (XA.tenxa || '-' || huyen.tenhuyen || '-' || tinh.tentinh) as phuongxa,";
                    sSQL += @"          BN.giayks, BN.dienthoai, BN.cmnd, BN.email, BN.bhxh, ";
                    sSQL += @"          BN.madt, DT.tendt,BN.matg, tentg, BN.manghe, tennghe, BN.macv, tencv, BN.noict, BN.diachinoict,";
                    sSQL += @"          loaiqh, hotenqh, diachiqh, dienthoaiqh,";
                    sSQL += @"          NT.themoi, NT.mathe, NT.ngaybd, NT.ngaykt, NT.tuyen, PS.tienck, NT.tinhtrangvv as tinhtrang, ";
                    sSQL += @"          NT.mabvdk, bvdk.tenbv as tenbvdk, NT.mabvkb, bvkb.tenbv as tenbvkb, NT.manoicap, tennoicap, PS.taikhoan, NT.noigt, NT.manoigt, NT.cdoantd, NT.madt as madtuong, DTUONG.tendt as tendtuong,";
                    sSQL += @"          PS.maphong, PS.bacluong, NT.namsinh, COALESCE(NT.tuyenbv, 0) as tuyenbv, ";
                    sSQL += @"          COALESCE(NT.dtss, '') as dtss, COALESCE(NT.mienchitra, 0) as mienchitra, NT.mahongheo,  NT.ngaymienct, ";
                    sSQL += @"          COALESCE(NT.bant,0) as bant, ";
                    sSQL += @"          false as chon";
                    sSQL = sSQL + " FROM " + ClsTableName.tbl_c_bnnoitru + " AS NT ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON NT.mabn = PS.mabn AND NT.makb = PS.makb AND NT.maba = PS.maba ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON NT.mabn = BN.mabn ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON NT.mabvdk = bvdk.mabv ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvkb ON NT.mabvkb = bvkb.mabv ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON NT.manoicap = NC.manoicap ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmnoigt + " AS GT ON NT.manoigt = GT.manoigt ";
                    sSQL = sSQL + @"     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTUONG ON PS.madt = DTUONG.madt ";
                    sSQL += @" WHERE NT.namvien = 0 ";
                    sSQL = sSQL + "   AND NT.madv = :makhoa";
                    if (pMaBn != "")
                    {
                        sSQL = sSQL + " AND   NT.maba = :mabn";
                    }
                    sSQL += " ORDER BY NT.maba";
                    // Only makhoa and mabn are bound in this branch, which are the only names its
                    // text uses.
                    cmd = new NpgsqlCommand(sSQL, bsConn);
                    cmd.Parameters.Add("makhoa", NpgsqlDbType.Varchar).Value = pMaKhoa ?? "";
                    cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn ?? "";
                    #endregion
                }

               

                // One adapter fill serves whichever command the branch built.
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Saves an edited registration in one transaction: patient data, card, registration,
        /// examination and inpatient rows, a log row, then the follow-up work for a changed madt or
        /// tienck. bOpc and Bant choose which tables are written, bBANT chooses maba or makb as the
        /// visit key in the follow-up SQL, and pTT37 chooses the price columns. Returns true only
        /// after commit; any exception rolls back and is rethrown.
        /// </summary>
        public bool UpdateBenhNhan(ClsEDmBenhNhan objBenhNhan, bool bBANT, string pTT37, bool  bOpc)
        {
            bool result = false;
            try
            {
                // Begun on the shared connection and kept in the field, so every PgUpdate and
                // PgInsert below that receives this.trans joins it.
                trans = bsConn.BeginTransaction();
                benhnhan = objBenhNhan;

                #region Update Benhnhan, Thebhyt, Psdangky

                //--------------------
                //Update thong tin benh nhan
                //--------------------
                arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv"
                    , "maqg", "manghe", "madt", "matg", "maxa", "diachinoict", "email", "bhxh", "nhom_mau", "noicap", "ngaycap"
                };
                // The patient row is keyed by mabn. Each value in the object array sits at the
                // same index as its field name in arrField, so the two lists must be changed
                // together.
                PgUpdate(ClsTableName.tbl_dmbenhnhan, new[] { "mabn" }, arrField
                    , new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi, benhnhan.Dienthoai, benhnhan.Cmnd
                        , benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Diachinoict, benhnhan.Email, benhnhan.Bhxh, benhnhan.NhomMau, benhnhan.Noicap, benhnhan.Ngaycap }, this.trans);
                // The card row keyed by mabn is only updated when Mathe is not empty. arrType
                // gives Date to ngaybd and ngaykt and Varchar to the rest.
                if (benhnhan.Mathe != "")
                {
                    arrField = new string[] { "mabn", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap" };
                    arrType = new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Date, NpgsqlDbType.Date, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar };
                    PgUpdate(ClsTableName.tbl_dmthebhyt, new[] { "mabn" }, arrField, arrType,
                        new object[] { benhnhan.Mabn, benhnhan.Mathe, benhnhan.Ngaybd, benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, benhnhan.Manoicap }, this.trans);
                }

                //---------------------
                //Update thong tin psdangky
                //---------------------
                string sxttd = (benhnhan.Mathe ?? "") == "" ? "" : benhnhan.Mathe.Substring(0, 2);
                // With bOpc, the registration, examination and inpatient rows are all keyed by
                // mabn and makb. Otherwise the entity's Bant value chooses between the maba-keyed
                // path and the plain registration path.
                if(bOpc)
                {
                    arrField = new[] 
                    { 
                        "mabn", "makb", //Khóa
                        "tuoi", "dvttuoi", "loaiqh", "hotenqh", "diachiqh", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "macc", "manoicap", "tuyen", "manoigt", "noigt"
                        , "hangbv", "ptthu", "vanchuyen", "tienthu_ktc", "bacluong", "namsinh", "dtss", "mienchitra", "mahongheo", "ptngansach"
                        , "tienck", "cdoantd", "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "ngaymienct"
                        , "cmndqh", "dienthoaiqh", "ngay5nam", "sdnguonkhac", "thetam", "tuyenxml", "socttd", "trangthaichuyentuyen", "tungaytd", "denngaytd", "giayxacnhancutru"
                    };
                    // The registration update takes the vital signs and the card, referral and
                    // payment fields in the same order as arrField, with sxttd in the macc slot.
                    PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb" }, arrField,
                        new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Tuoi, benhnhan.Dvttuoi, benhnhan.Loaiqh, benhnhan.Hotenqh, benhnhan.Diachiqh, benhnhan.Mathe, benhnhan.Ngaybd, benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, sxttd, benhnhan.Manoicap
                        ,benhnhan.Tuyen, benhnhan.Manoigt, benhnhan.Noigt, benhnhan.Hangbv, benhnhan.Ptthu, benhnhan.Vanchuyen, benhnhan.Tienthu_ktc
                        , benhnhan.Bacluong, benhnhan.Namsinh, benhnhan.Dtss, benhnhan.Mienchitra, benhnhan.Mahongheo, benhnhan.Ptngansach
                        , benhnhan.Tienck, benhnhan.Cdoantd, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc, benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Ngaymienct
                        ,benhnhan.Cmndqh, benhnhan.Dienthoaiqh, benhnhan.Ngay5nam, benhnhan.Sdnguonkhac, benhnhan.Thetam, benhnhan.Tuyenxml, benhnhan.Socttd, benhnhan.Trangthaichuyentuyen, benhnhan.Tungaytd, benhnhan.Denngaytd, benhnhan.Giayxacnhancutru
                        }, this.trans);
                    // giayluu and giayluuchuyentuyen go in separate updates, only when the entity
                    // holds a value, so a null on the entity leaves the stored value untouched.
                    if (benhnhan.Giayluu != null)
                    {
                        PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb" }, new[] { "mabn", "makb", "giayluu" },
                        new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Giayluu }, this.trans);
                    }
                    if (benhnhan.Giayluuchuyentuyen != null)
                        PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb" }, new[] { "mabn", "makb", "giayluuchuyentuyen" },
                        new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Giayluuchuyentuyen }, this.trans);

                    //---------------------
                    //Update thong tin khambenh
                    //---------------------
                    PgUpdate(ClsTableName.tbl_c_khambenh, new[] { "mabn", "makb" }
                       , new[] { "mabn", "makb", "tinhtrang", "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "hb", "fio2" }
                       , new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Tinhtrang, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc, benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Hb, benhnhan.Fio2 }, this.trans);

                    arrField = new[]
                    {
                        "mabn", "makb", "madt", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "macc", "manoicap", "tuyen", "manoigt", "noigt",
                        "hangbv", "ptthu",  "tinhtrangvv", "vanchuyen", "tienthu_ktc", "dtss", "mienchitra", "mahongheo", "ptngansach",
                        "namsinh", "cdoantd", "ngaymienct", "ngay5nam", "sdnguonkhac", "thetam", "tuyenxml"
                    };
                    //--------------------
                    // update ngoai tru
                    //-------------------
                    PgUpdate(ClsTableName.tbl_c_bnnoitru, new[] {"mabn", "makb"}, arrField,
                        new object[]
                            {
                                benhnhan.Mabn, benhnhan.Makb, benhnhan.Madtuong, benhnhan.Mathe, benhnhan.Ngaybd,
                                benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, sxttd, benhnhan.Manoicap,
                                benhnhan.Tuyen, benhnhan.Manoigt, benhnhan.Noigt,
                                benhnhan.Hangbv, benhnhan.Ptthu, benhnhan.Tinhtrang, benhnhan.Vanchuyen,
                                benhnhan.Tienthu_ktc, benhnhan.Dtss, benhnhan.Mienchitra, benhnhan.Mahongheo,
                                benhnhan.Ptngansach, benhnhan.Namsinh, benhnhan.Cdoantd, benhnhan.Ngaymienct, benhnhan.Ngay5nam,
                                benhnhan.Sdnguonkhac, benhnhan.Thetam, benhnhan.Tuyenxml
                            }, this.trans);
                }
                else
                {
                    #region update ds khám
                    // When Bant is 1 the entity's Makb holds the maba, so tbl_c_bnnoitru is keyed
                    // by mabn and maba = Makb.
                    if (benhnhan.Bant == 1)
                    {
                        //--------------------
                        // update noi tru
                        //-------------------
                        arrField = new[]
                        {
                            "mabn", "maba", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "macc", "manoicap", "tuyen", "manoigt", "noigt",
                            "hangbv", "ptthu",  "tinhtrangvv", "vanchuyen", "tienthu_ktc", "namsinh", "dtss", "mienchitra", "mahongheo", "ptngansach", "cdoantd",
                            "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "ngaymienct", "ngay5nam", "sdnguonkhac", "thetam", "tuyenxml"
                        };
                        // The vital signs are written to the inpatient row in this path, since
                        // there is no tbl_c_khambenh update here.
                        PgUpdate(ClsTableName.tbl_c_bnnoitru, new[] { "mabn", "maba" }, arrField,
                            new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Mathe, benhnhan.Ngaybd, benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, sxttd, benhnhan.Manoicap
                                 ,benhnhan.Tuyen, benhnhan.Manoigt, benhnhan.Noigt, benhnhan.Hangbv, benhnhan.Ptthu, benhnhan.Tinhtrang, benhnhan.Vanchuyen, benhnhan.Tienthu_ktc
                            , benhnhan.Namsinh, benhnhan.Dtss, benhnhan.Mienchitra, benhnhan.Mahongheo, benhnhan.Ptngansach, benhnhan.Cdoantd, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc
                            ,benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Ngaymienct, benhnhan.Ngay5nam, benhnhan.Sdnguonkhac, benhnhan.Thetam, benhnhan.Tuyenxml}, this.trans);
                        //---------------------
                        //Update thong tin psdangky bằng ma ba
                        //---------------------
                        arrField = new[] 
                        { 
                            "mabn", "makb", "maba", "tuoi", "dvttuoi", "loaiqh", "hotenqh", "diachiqh", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "macc", "manoicap", "tuyen", "manoigt", "noigt"
                        , "hangbv", "ptthu", "tinhtrang", "vanchuyen", "tienthu_ktc", "bacluong", "namsinh", "dtss", "mienchitra", "mahongheo", "ptngansach"
                        , "tienck", "cdoantd", "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "ngaymienct", "ngay5nam", "sdnguonkhac", "thetam", "tuyenxml"
                        , "dienthoaiqh", "cmndqh"
                        };
                        // The registration row is found by mabn, makb = Id and maba = Makb, the
                        // pairing that GetBenhNhanID's maba branch returns.
                        PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb", "maba" }, arrField,
                            new object[] { benhnhan.Mabn, benhnhan.Id, benhnhan.Makb, benhnhan.Tuoi, benhnhan.Dvttuoi, benhnhan.Loaiqh, benhnhan.Hotenqh, benhnhan.Diachiqh, benhnhan.Mathe, benhnhan.Ngaybd, benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, sxttd, benhnhan.Manoicap
                        ,benhnhan.Tuyen, benhnhan.Manoigt, benhnhan.Noigt, benhnhan.Hangbv, benhnhan.Ptthu, benhnhan.Tinhtrang, benhnhan.Vanchuyen, benhnhan.Tienthu_ktc
                        , benhnhan.Bacluong, benhnhan.Namsinh, benhnhan.Dtss, benhnhan.Mienchitra, benhnhan.Mahongheo, benhnhan.Ptngansach
                        , benhnhan.Tienck, benhnhan.Cdoantd, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc, benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Ngaymienct, benhnhan.Ngay5nam
                        , benhnhan.Sdnguonkhac, benhnhan.Thetam, benhnhan.Tuyenxml
                        , benhnhan.Dienthoaiqh, benhnhan.Cmndqh
                        }, this.trans);
                    }
                    else
                    {
                        //---------------------
                        //Update thong tin psdangky
                        //---------------------
                        PgUpdate(
                            ClsTableName.tbl_c_psdangky,
                            new[] { "mabn", "makb" },
                            new[]
                        { 
                            "mabn", "makb", "tuoi", "dvttuoi", "loaiqh", "hotenqh", "diachiqh", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "macc", "manoicap", "tuyen", "manoigt", "noigt"
                        , "hangbv", "ptthu", "tinhtrang", "vanchuyen", "tienthu_ktc", "bacluong", "namsinh", "dtss", "mienchitra", "mahongheo", "ptngansach"
                        , "tienck", "cdoantd", "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "ngaymienct", "ngay5nam"
                        , "sdnguonkhac", "thetam", "tuyenxml", "benhnhan_lao", "mabv_dieutri_lao", "ngaychungnhan_lao", "socttd", "trangthaichuyentuyen", "tungaytd", "denngaytd", "giayxacnhancutru", "dienthoaiqh", "cmndqh"
                        },
                            new object[]
                            {
                                benhnhan.Mabn, benhnhan.Makb, benhnhan.Tuoi, benhnhan.Dvttuoi, benhnhan.Loaiqh, benhnhan.Hotenqh, benhnhan.Diachiqh,
                                benhnhan.Mathe, benhnhan.Ngaybd, benhnhan.Ngaykt, benhnhan.Mabvdk, benhnhan.Mabvkb, sxttd, benhnhan.Manoicap, benhnhan.Tuyen,
                                benhnhan.Manoigt, benhnhan.Noigt, benhnhan.Hangbv, benhnhan.Ptthu, benhnhan.Tinhtrang == 0 ? 1 : 0, benhnhan.Vanchuyen,
                                benhnhan.Tienthu_ktc, benhnhan.Bacluong, benhnhan.Namsinh, benhnhan.Dtss, benhnhan.Mienchitra, benhnhan.Mahongheo, benhnhan.Ptngansach, benhnhan.Tienck,
                                benhnhan.Cdoantd, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc, benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Ngaymienct, benhnhan.Ngay5nam,
                                benhnhan.Sdnguonkhac, benhnhan.Thetam, benhnhan.Tuyenxml, benhnhan.Benhnhan_lao, benhnhan.Mabv_dieutri_lao, benhnhan.Ngaychungnhan_lao, 
                                benhnhan.Socttd, benhnhan.Trangthaichuyentuyen, benhnhan.Tungaytd, benhnhan.Denngaytd, benhnhan.Giayxacnhancutru, benhnhan.Dienthoaiqh, benhnhan.Cmndqh
                            }, this.trans);
                        // In the registration update just above, tinhtrang is stored as 1 when
                        // Tinhtrang is 0 and as 0 for any other value. The tbl_c_khambenh update
                        // below receives Tinhtrang as it is.
                        if (benhnhan.Giayluu != null)
                        {
                            PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb" }, new[] { "mabn", "makb", "giayluu" },
                            new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Giayluu }, this.trans);
                        }
                        if (benhnhan.Giayluuchuyentuyen != null)
                            PgUpdate(ClsTableName.tbl_c_psdangky, new[] { "mabn", "makb" }, new[] { "mabn", "makb", "giayluuchuyentuyen" },
                            new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Giayluuchuyentuyen }, this.trans);
                        //---------------------
                        //Update thong tin khambenh
                        //---------------------
                        PgUpdate(ClsTableName.tbl_c_khambenh, new[] { "mabn", "makb" }
                            , new[] { "mabn", "makb", "tinhtrang", "huyetap", "mach", "nhiptho", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "hb", "fio2" }
                            , new object[] { benhnhan.Mabn, benhnhan.Makb, benhnhan.Tinhtrang, benhnhan.Huyetap, benhnhan.Mach, benhnhan.Nhiptho, benhnhan.Chieucao, benhnhan.Vongdau, benhnhan.Vongnguc, benhnhan.Cannang, benhnhan.Nhietdo, benhnhan.Hb, benhnhan.Fio2 }, this.trans);
                    }

                    #endregion
                }

                // One log row per save is written in the same transaction, so it vanishes on
                // rollback. ngaygio comes from the database clock through GetTimeSystem.
                PgInsert(ClsTableName.tbl_c_nhatky,
                    new string[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { benhnhan.Nhatky["taikhoan"], benhnhan.Nhatky["tenmay"], benhnhan.Nhatky["module"], benhnhan.Nhatky["tacvu"], benhnhan.Nhatky["noidung"], GetTimeSystem() }, this.trans);

                #endregion

                // sql collects the follow-up statements of the madt change so they run as one
                // multi-statement command near the end of that block.
                string sql = "";
                #region Update thay đổi đổi tượng
                //---------------------
                // Update thay đổi đổi tượng
                //---------------------
                if (benhnhan.Thaydoidt)
                {
                    // Runs only when the entity reports a changed madt. It first reads a
                    // not-deleted KB-kind item of the visit in its room; the columns of that row
                    // are reused for the replacement item.
                    Hashtable cls;
                    //Nếu có thay đổi loại đối tượng
                    //01-> xóa CD KB nếu chưa thu tiền và chưa kết
                    if (benhnhan.Bant == 1)
                        cls = GetOneRowH(" select * from current.chidinhcls where mabn='" + benhnhan.Mabn + "' and maba='" + benhnhan.Maba + "' " +
                                                     " and macls in (select macls from current.dmcls where kho = 'KB') and xoa = 0 and maphong = '" + benhnhan.Maphong + "'");
                    else
                        cls = GetOneRowH(" select * from current.chidinhcls where mabn='" + benhnhan.Mabn + "' and makb='" + benhnhan.Makb + "' " +
                                                     " and macls in (select macls from current.dmcls where kho = 'KB') and xoa = 0 and maphong = '" + benhnhan.Maphong + "'");
                    // When such an item exists, every unpaid and unprinted KB item of the old madt
                    // (Madtuongcu) in that room is marked deleted.
                    if (cls != null)
                    {
                        sql = "";
                        sql = sql + " update " + ClsTableName.tbl_c_chidinhcls + " set xoa = 1, ngayxoa = LOCALTIMESTAMP";
                        sql = sql + " where mabn=:mabn ";
                        // With bBANT the bound Makb is compared with maba instead of makb.
                        if (bBANT)
                            sql = sql + "   and maba=:makb ";
                        else
                            sql = sql + "   and makb=:makb ";
                        sql = sql + "   and madt=:madtcu and dathu = 0 and dain = 0 ";
                        sql = sql + "   and macls in (select macls from current.dmcls where kho = 'KB') and maphong = :maphong ;";
                        cmd = new NpgsqlCommand(sql, bsConn);

                        cmd.Parameters.AddWithValue("mabn", benhnhan.Mabn);
                        cmd.Parameters.AddWithValue("makb", benhnhan.Makb);
                        cmd.Parameters.AddWithValue("madtcu", benhnhan.Madtuongcu);
                        cmd.Parameters.AddWithValue("maphong", benhnhan.Maphong);
                        cmd.Transaction = trans;
                        // The replacement is inserted only when that update touched at least one
                        // row, so a paid or printed item is never replaced.
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            arrField = new[] {   "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech", "dichvu", "dathu", "taikhoan",
                                             "tenmay", "thangkt", "namkt", "tinhtrang", "mathe", "maba", "manv", "tile", "giabhdm", "maicdp", "kqcdoanp", "giolaymau",
                                             "mayhct", "tenyhct", "maicd", "kqcdoan", "bant"    };
                            arrType = new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric,
                                         NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Varchar,
                                         NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric,
                                         NpgsqlDbType.Numeric, NpgsqlDbType.Varchar,NpgsqlDbType.Varchar,NpgsqlDbType.Timestamp,NpgsqlDbType.Varchar,NpgsqlDbType.Varchar,NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric
                                     };
                            // The replacement keeps the old item's visit, room, date and doctor
                            // fields and takes the new madt and the macls from Chidinhcls. Tienck
                            // is both dongia and thanhtien, with soluong 1 and tile 100. chenhlech
                            // is Tienck minus giabh when Tienck is larger, otherwise 0: Tienck
                            // 150000 with giabh 100000 gives 50000, and Tienck 80000 gives 0.
                            // dichvu and dathu start at 0.
                            PgInsert(ClsTableName.tbl_c_chidinhcls, arrField, arrType,
                                new object[] {
                                benhnhan.Mabn, cls["makb"], benhnhan.Madtuong, cls["madv"], cls["maphong"], cls["ngaykcb"], benhnhan.Chidinhcls["macls"]
                                , 1, benhnhan.Tienck, benhnhan.Chidinhcls["giabh"], benhnhan.Tienck
                                , Convert.ToDouble("0" + benhnhan.Tienck) > Convert.ToDouble("0" + benhnhan.Chidinhcls["giabh"]) ? Convert.ToDouble("0" + benhnhan.Tienck) - Convert.ToDouble("0" + benhnhan.Chidinhcls["giabh"]) : 0
                                , 0,0, cls["taikhoan"], cls["tenmay"], cls["thangkt"], cls["namkt"], cls["tinhtrang"], benhnhan.Mathe, cls["maba"], cls["manv"], 100, benhnhan.Chidinhcls["giabh"], cls["maicdp"], cls["kqcdoanp"],
                                cls["giolaymau"],cls["mayhct"], cls["tenyhct"], cls["maicd"], cls["kqcdoan"] , benhnhan.Bant
                            }, trans);
                        }
                    }
                    //-------------------
                    //Update thong tin the bhyt
                    //-------------------
                    if (benhnhan.Mathe != "")
                    {
                        // The card row is inserted or updated from the Dmthebhyt array, laid out
                        // in arrField order.
                        arrField = new[] { "mabn", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap", "macc", "namkt", "themoi","khoa" };
                        arrType = new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Date, NpgsqlDbType.Date,NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Integer, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric
                                    };

                        // The existence check uses Dmthebhyt[0], which is the mabn value because
                        // mabn comes first in arrField.
                        if (GetOneRow("select mabn from " + ClsTableName.tbl_dmthebhyt
                           , "mabn", benhnhan.Dmthebhyt[0] + "") == null)
                            PgInsert(ClsTableName.tbl_dmthebhyt, arrField, arrType, benhnhan.Dmthebhyt, trans);
                        else
                            PgUpdate(ClsTableName.tbl_dmthebhyt, new[] { "mabn" }, arrField, arrType, benhnhan.Dmthebhyt, trans);
                    }


                    //-------------------
                    // Update thong tin CD CLS
                    //-------------------
                    sql = "";
                    // Recomputes the prices of the non-KB items for the new madt. For any madt
                    // other than '06', the laygiadan system value chooses between per-item prices
                    // from tbl_dmcls and the insured price giabh.
                    if (benhnhan.Madtuong != "06")
                    {
                        // GetSystem returns a Hashtable, and a missing laygiadan key reads as
                        // null. null + "" gives "", which falls through to the giabh branch.
                        string laygiadan = GetSystem()["laygiadan"] + "";
                        if (laygiadan == "1")
                        {

                            string sql1 = "";
                            sql1 = sql1 + " select macls from " + ClsTableName.tbl_c_chidinhcls;
                            sql1 = sql1 + " where mabn ='" + benhnhan.Mabn + "'";
                            if (bBANT)
                                sql1 = sql1 + "   and maba ='" + benhnhan.Makb + "'";
                            else
                                sql1 = sql1 + "   and makb ='" + benhnhan.Makb + "'";
                            sql1 = sql1 + "   and xoa = 0 and dain = 0 ";
                            sql1 = sql1 + "   and macls in (select macls from " + ClsTableName.tbl_dmcls + " where kho <> 'KB')";
                            DataTable dtGia = GetTable("cls", sql1).Tables[0];
                            // One UPDATE per item is appended. The price is found by macls in the
                            // column chosen by pTT37 ('1' giadan03, '2' giadan07, otherwise
                            // giadan). It is written into the text as a number, and the "0" prefix
                            // turns a null price into 0.
                            foreach (DataRow r in dtGia.Rows)
                            {
                                object objGia = Find(pTT37 == "1" ? "giadan03" : (pTT37 == "2" ? "giadan07" : "giadan"), ClsTableName.tbl_dmcls, " macls ='" + r["macls"] + "'");
                                objGia = Convert.ToDouble("0" + objGia);
                                sql = sql + " update " + ClsTableName.tbl_c_chidinhcls;
                                sql = sql + " set dongia = " + objGia + ",";
                                sql = sql + " thanhtien = (" + objGia + " * soluong),";
                                sql = sql + " chenhlech = (dongia - giabh), ";
                                sql = sql + " mathe = :mathe";
                                sql = sql + " where macls = '" + r["macls"] + "'";
                                sql = sql + "   and mabn=:mabn ";
                                if (bBANT)
                                    sql = sql + "   and maba=:makb ";
                                else
                                    sql = sql + "   and makb=:makb ";
                                sql = sql + "   and xoa = 0 and dain = 0 ;";
                            }
                        }
                        else
                        {
                            // Without laygiadan '1', one statement sets every open item of the
                            // visit to its giabh: thanhtien becomes giabh × soluong and chenhlech
                            // becomes 0.
                            sql = sql + " update " + ClsTableName.tbl_c_chidinhcls;
                            sql = sql + " set dongia = giabh, ";
                            sql = sql + " thanhtien = (giabh * soluong), ";
                            sql = sql + " chenhlech = 0, ";
                            sql = sql + " mathe = :mathe";
                            sql = sql + " where mabn=:mabn";
                            if (bBANT)
                                sql = sql + "   and maba=:makb ";
                            else
                                sql = sql + "   and makb=:makb ";
                            sql = sql + "   and xoa = 0 and dain = 0 ;";
                        }
                    }
                    else
                    {
                        // For madt '06', every not-deleted non-KB item of the mabn and makb gets
                        // its catalogue price, and mathe is cleared on the rows updated.
                        string sql1 = " select macls from " + ClsTableName.tbl_c_chidinhcls
                            + " where mabn ='" + benhnhan.Mabn + "' and makb ='" + benhnhan.Makb + "'" +
                                          " and xoa = 0 and macls in (select macls from current.dmcls where kho <> 'KB')";
                        DataTable dtGia = GetTable("cls", sql1).Tables[0];
                        foreach (DataRow r in dtGia.Rows)
                        {
                            object objGia = Find(pTT37 == "1" ? "giadan03" : (pTT37 == "2" ? "giadan07" : "giadan"), ClsTableName.tbl_dmcls, " macls ='" + r["macls"] + "'");
                            objGia = Convert.ToDouble("0" + objGia);
                            sql = sql + " update " + ClsTableName.tbl_c_chidinhcls;
                            sql = sql + " set dongia = " + objGia + ",";
                            sql = sql + " thanhtien = (" + objGia + " * soluong),";
                            sql = sql + " chenhlech = (dongia - giabh), ";
                            sql = sql + " mathe = ''";
                            sql = sql + " where macls = '" + r["macls"] + "'";
                            sql = sql + "   and mabn=:mabn ";
                            if (bBANT)
                                sql = sql + "   and maba=:makb ";
                            else
                                sql = sql + "   and makb=:makb ";
                            sql = sql + "   and xoa = 0 and dain = 0;";
                        }
                    }

                    // With bBANT the new madt goes to the registration (only when Bant is not 0,
                    // matched by mabn, makb = Id and maba) and to the inpatient row while ravien
                    // is 0. tbl_c_qtdieutri also receives the macls in sogiuong and Tienck in
                    // buong. Without bBANT only the registration keyed by mabn and makb changes.
                    if (bBANT)
                    {
                        if (benhnhan.Bant != 0)
                        {
                            sql = sql + " update " + ClsTableName.tbl_c_psdangky + " set madt=:madt";
                            sql = sql + @" where mabn=:mabn
                                        and makb=:id
                                        and maba=:makb
                                        and madt=:madtcu and dain = 0;";
                        }
                        sql = sql + " update " + ClsTableName.tbl_c_bnnoitru + " set madt=:madt";
                        sql = sql + " where mabn=:mabn ";
                        sql = sql + "   and maba=:makb ";
                        sql = sql + "   and madt=:madtcu and ravien = 0;";
                        sql = sql + " update " + ClsTableName.tbl_c_qtdieutri + " set sogiuong='" + benhnhan.Chidinhcls["macls"] + "', buong = " + benhnhan.Tienck.ToString();
                        sql = sql + " where mabn=:mabn ";
                        sql = sql + "   and maba=:makb; ";
                    }
                    else
                    {
                        sql = sql + " update " + ClsTableName.tbl_c_psdangky + " set madt=:madt";
                        sql = sql + " where mabn=:mabn ";
                        sql = sql + "   and makb=:makb ";
                        sql = sql + "   and madt=:madtcu and dain = 0;";
                    }

                    //-------------------
                    // Update thong tin CD CLS
                    //-------------------
                    sql = sql + " update " + ClsTableName.tbl_c_chidinhcls + " set madt=:madt";
                    sql = sql + " where mabn=:mabn ";
                    if (bBANT)
                        sql = sql + "   and maba=:makb ";
                    else
                        sql = sql + "   and makb=:makb ";
                    sql = sql + "   and madt=:madtcu and xoa = 0 and dain = 0;";

                    //-------------------
                    // Update thong tin CD toa thuoc
                    //-------------------
                    sql = sql + " update " + ClsTableName.tbl_c_chungtu + " set madt=:madt";
                    sql = sql + " where mabn=:mabn ";
                    sql = sql + "   and makh=:makb ";
                    sql = sql + "   and madt=:madtcu and xoa = 0 and noitru = 0 and dain = 0;";
                    sql = sql + " update " + ClsTableName.tbl_c_pshdxn + " set madt=:madt ";
                    sql = sql + " where mabn=:mabn ";
                    sql = sql + "   and makh=:makb ";
                    sql = sql + "   and madt=:madtcu and xoa = 0 and noitru = 0 and dain = 0;";

                    // The whole batch runs as one command inside the transaction. id is referenced
                    // only by the Bant registration update and mathe only by the price updates,
                    // but all six parameters are bound every time.
                    cmd = new NpgsqlCommand(sql, bsConn, trans);
                    cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = benhnhan.Mabn;
                    cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = benhnhan.Makb;
                    cmd.Parameters.Add("id", NpgsqlDbType.Varchar).Value = benhnhan.Id;
                    cmd.Parameters.Add("madt", NpgsqlDbType.Varchar).Value = benhnhan.Madtuong;
                    cmd.Parameters.Add("madtcu", NpgsqlDbType.Varchar).Value = benhnhan.Madtuongcu;
                    cmd.Parameters.Add("mathe", NpgsqlDbType.Varchar).Value = benhnhan.Mathe ?? "";
                    cmd.ExecuteNonQuery();
                }

                #endregion

                #region Update thay đổi tiền công khám

                // The tienck change runs only when madt did not change, because the madt block
                // already replaced the KB item.
                if (benhnhan.Thaydoitienck && !benhnhan.Thaydoidt)
                {
                    Hashtable cls;
                    //01-> xóa CD KB nếu chưa thu tiền và chưa kết
                    if (benhnhan.Bant == 1)
                        cls = GetOneRowH(" select * from current.chidinhcls where mabn='" + benhnhan.Mabn + "' and maba='" + benhnhan.Maba + "' and macls in (select macls from current.dmcls where kho = 'KB') and maphong = '" + benhnhan.Maphong + "' and xoa = 0");
                    else
                        cls = GetOneRowH(" select * from current.chidinhcls where mabn='" + benhnhan.Mabn + "' and makb='" + benhnhan.Makb + "' and macls in (select macls from current.dmcls where kho = 'KB') and maphong = '" + benhnhan.Maphong + "' and xoa = 0");

                    // The earliest (MIN ngaykcb) unpaid and unprinted KB item of the visit in this
                    // room is cancelled. mabn and makb are compared case-insensitively, and makb
                    // is taken from Id.
                    if (cls != null)
                    {
                        sql = "";
                        sql = sql + " update " + ClsTableName.tbl_c_chidinhcls;
                        sql = sql + " set xoa = 1, ngayxoa = LOCALTIMESTAMP ";
                        sql = sql + " where lower(mabn)=lower(:mabn) and lower(makb)=lower(:makb) ";
                        sql = sql + "   and dathu = 0 and dain = 0";
                        sql = sql + "   and macls in (select macls from " + ClsTableName.tbl_dmcls;
                        sql = sql + "                 where maloai='KB' and kho = 'KB')";
                        sql = sql + "   and ngaykcb = (SELECT MIN(ngaykcb) FROM current.chidinhcls WHERE lower(mabn) = lower(:mabn) AND lower(makb) = lower(:makb) AND xoa = 0 AND dathu = 0 AND dain = 0) and maphong = :maphong ; ";
                        // The registration's tienck is updated too, but only when khamdv and dain
                        // are both 0. The value is cast to float8 in SQL.
                        sql = sql + " update " + ClsTableName.tbl_c_psdangky + " set tienck=CAST(:tienck AS float8) where lower(mabn)=lower(:mabn) and lower(makb)=lower(:makb) and  khamdv = 0 and dain = 0 ;";

                        cmd = new NpgsqlCommand(sql, bsConn);

                        cmd.Parameters.AddWithValue("mabn", benhnhan.Mabn);
                        cmd.Parameters.AddWithValue("makb", benhnhan.Id);
                        cmd.Parameters.AddWithValue("tienck", benhnhan.Tienck);
                        cmd.Parameters.AddWithValue("maphong", benhnhan.Maphong);
                        cmd.Transaction = trans;
                        // A replacement is added only when some row changed and the looked-up item
                        // itself was unpaid and unprinted. Its dongia and thanhtien are giadan for
                        // madt '06' and giabh otherwise. dathu is 1 when that price is 0, so a
                        // zero-priced item starts as paid. maba is Makb only with bBANT.
                        if (cmd.ExecuteNonQuery() > 0 && (cls["dathu"] + "" == "0" && cls["dain"] + "" == "0"))
                        {
                            arrField = new[] {   "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech", "dichvu", "dathu", "taikhoan",
                                             "tenmay", "thangkt", "namkt", "tinhtrang", "mathe", "maba", "manv", "tile", "giabhdm", "maicd", "kqcdoan", "maicdp", "kqcdoanp", "giolaymau", 
                                             "mayhct", "tenyhct", "bant", "bhyt"    };
                            arrType = new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric,
                                         NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric, NpgsqlDbType.Varchar,
                                         NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric,
                                         NpgsqlDbType.Numeric, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric, NpgsqlDbType.Numeric
                                     };
                            PgInsert(ClsTableName.tbl_c_chidinhcls, arrField, arrType,
                                new object[] {
                                benhnhan.Mabn, cls["makb"], benhnhan.Madtuong, cls["madv"], cls["maphong"], cls["ngaykcb"], benhnhan.Chidinhcls["macls"]
                                , 1, (benhnhan.Madtuong ?? "")=="06"? benhnhan.Chidinhcls["giadan"]:benhnhan.Chidinhcls["giabh"], benhnhan.Chidinhcls["giabh"], (benhnhan.Madtuong ?? "")=="06"? benhnhan.Chidinhcls["giadan"]:benhnhan.Chidinhcls["giabh"]
                                ,0,0
                                , Convert.ToDouble("0" + ((benhnhan.Madtuong ?? "")=="06"? benhnhan.Chidinhcls["giadan"]:benhnhan.Chidinhcls["giabh"])) == 0 ? 1 : 0
                                , cls["taikhoan"], cls["tenmay"], cls["thangkt"], cls["namkt"], cls["tinhtrang"], cls["mathe"]
                                , bBANT? benhnhan.Makb:"", cls["manv"], 100, benhnhan.Chidinhcls["giabh"], cls["maicd"], cls["kqcdoan"], cls["maicdp"], cls["kqcdoanp"]
                                ,cls["giolaymau"],cls["mayhct"], cls["tenyhct"], benhnhan.Bant, benhnhan.Chidinhcls["bhyt"]
                            }, trans);
                        }
                    }
                }
                #endregion

                // Commit comes after every step, so the patient, card, registration, log and
                // follow-up changes succeed or fail together.
                trans.Commit();
                result = true;
            }
            catch (Exception ex)
            {
                // Rollback runs before the rethrow, and the finally block disposes the transaction
                // on both paths.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                trans.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Kiem tra co toa thuoc cua mabn, makb, maphong^
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        private bool CheckRaToa(string pMaBN, string pMaKb, string pMaPhong)
        {
            // True when a not-deleted tbl_c_chungtu row exists for the patient, visit (makh) and
            // room. xoa is compared with the text '0', which PostgreSQL casts to the column's
            // type.
            bool bOk = false;
            dt = new DataTable();
            string sSQL = " SELECT sohd FROM " + ClsTableName.tbl_c_chungtu + @" WHERE mabn =:mabn
                    and makh =:makh
                    and maphong =:maphong
                    and xoa = '0' ";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makh", NpgsqlDbType.Varchar)).Value = pMaKb;
            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) bOk = true;
            else bOk = false;
            return bOk;
        }

        /// <summary>
        /// Kiem tra co cls thuoc cua mabn, makb, maphong^
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        private bool CheckCls(string pMaBN, string pMaKb, string pMaPhong)
        {
            // True when the visit has not-deleted items in the room whose catalogue kho is not
            // 'KB'. An item with no catalogue row has a null kho and fails the <> test, so it is
            // left out.
            bool bOk = false;
            dt = new DataTable();
            string sSQL = " SELECT cd.macls FROM " + ClsTableName.tbl_c_chidinhcls + @" AS cd 
                                    LEFT JOIN " + ClsTableName.tbl_dmcls + @" AS cls ON cd.macls = cls.macls
                            WHERE cd.mabn =:mabn
                    and cd.makb =:makb
                    and cd.maphong =:maphong
                    and cd.xoa = 0  
                    and cls.kho <> 'KB' ";
            
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) bOk = true;
            else bOk = false;
            return bOk;
        }

        /// <summary>
        /// Kiem tra ket qua chan doan thuoc cua mabn, makb, maphong^
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        private bool CheckCD(string pMaBN, string pMaKb, string pMaPhong)
        {
            // Reads maicd from the first not-deleted examination row of the room that the query
            // returns. True when that value is neither null nor empty; other rows are not looked
            // at.
            bool bOk = false;
            dt = new DataTable();
            string sSQL = " SELECT maicd FROM " + ClsTableName.tbl_c_khambenh + @" AS kb 
                            WHERE kb.mabn =:mabn
                    and kb.makb =:makb
                    and kb.maphong =:maphong
                    and kb.xoa = 0  
                    ";

            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaPhong;
            if ((cmd.ExecuteScalar() ?? "").ToString() != "")
            { bOk = true; }
            else bOk = false;
            return bOk;
        }

        /// <summary>
        /// Kiem tra ket qua nhap vien
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <returns></returns>
        private string CheckNhapVien(string pMaBN, string pMaKb)
        {
            // Returns the maba of a tbl_c_bnnoitru row with namvien 1 for the visit, or "" when
            // there is none. fixSuCo treats a non-empty result as admitted.
            dt = new DataTable();
            string sSQL = " SELECT maba FROM " + ClsTableName.tbl_c_bnnoitru + @" AS nt 
                            WHERE nt.mabn =:mabn
                    and nt.makb =:makb
                    and nt.namvien = 1  ";
            cmd = new NpgsqlCommand(sSQL, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            return (cmd.ExecuteScalar() ?? "").ToString();
        }

        public bool fixSuCo(string pMaBn, string pMaKb, string pMaPhong, Hashtable pNhatKy)
        {
            // Recomputes dakham of a visit's examination rows from what the visit already has,
            // then logs and commits. The checks run in a fixed order: admitted gives 5, a
            // prescription gives 3, non-KB items give 2, a diagnosis gives 1, and otherwise 0.
            bool bOK = false;
            try
            {
                trans = bsConn.BeginTransaction();
                string sql = "";
                string kiemtranhapvien = CheckNhapVien(pMaBn, pMaKb);
                // In the admitted case the examination rows are matched by the returned maba
                // instead of the room.
                if (kiemtranhapvien != "")
                {
                    #region kiemtranhapvien
                    sql = "";
                    sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                    sql = sql + " set dakham = :dakham";
                    sql = sql + " where mabn=:mabn and makb=:makb and maba=:maba; ";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                    cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                    cmd.Parameters.Add("maba", NpgsqlDbType.Varchar).Value = kiemtranhapvien;
                    cmd.Parameters.Add("dakham", NpgsqlDbType.Numeric).Value = 5;
                    cmd.ExecuteNonQuery();
                    cmd.Transaction = trans;
                    #endregion
                }
                else
                {
                    // A prescription outranks items and diagnosis: once one exists the visit gets
                    // dakham 3 whatever else it has.
                    if (!CheckRaToa(pMaBn, pMaKb, pMaPhong))
                    {
                        if (CheckCls(pMaBn, pMaKb, pMaPhong))
                        {
                            #region kiemtracls
                            sql = "";
                            sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                            sql = sql + " set dakham = :dakham";
                            sql = sql + " where mabn=:mabn and makb=:makb and maphong=:maphong; ";
                            cmd = new NpgsqlCommand(sql, bsConn);
                            cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                            cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                            cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaPhong;
                            cmd.Parameters.Add("dakham", NpgsqlDbType.Numeric).Value = 2;
                            cmd.ExecuteNonQuery();
                            cmd.Transaction = trans;
                            #endregion
                        }
                        else
                        {
                            #region check Chan doan
                            if (CheckCD(pMaBn, pMaKb, pMaPhong))
                            {
                                #region kiemtraCD
                                sql = "";
                                sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                                sql = sql + " set dakham = :dakham";
                                sql = sql + " where mabn=:mabn and makb=:makb and maphong=:maphong; ";
                                cmd = new NpgsqlCommand(sql, bsConn);
                                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                                cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaPhong;
                                cmd.Parameters.Add("dakham", NpgsqlDbType.Numeric).Value = 1;
                                cmd.ExecuteNonQuery();
                                cmd.Transaction = trans;
                                #endregion
                            }
                            else
                            {
                                #region khongCLSKhongCD
                                sql = "";
                                sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                                sql = sql + " set dakham = :dakham";
                                sql = sql + " where mabn=:mabn and makb=:makb and maphong=:maphong; ";
                                cmd = new NpgsqlCommand(sql, bsConn);
                                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                                cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaPhong;
                                cmd.Parameters.Add("dakham", NpgsqlDbType.Numeric).Value = 0;
                                cmd.ExecuteNonQuery();
                                cmd.Transaction = trans;
                                #endregion
                            }
                            #endregion
                        }

                    }
                    else
                    {
                        #region CORaToa
                        sql = "";
                        sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                        sql = sql + " set dakham = :dakham";
                        sql = sql + " where mabn=:mabn and makb=:makb and maphong=:maphong; ";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                        cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                        cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaPhong;
                        cmd.Parameters.Add("dakham", NpgsqlDbType.Numeric).Value = 3;
                        cmd.ExecuteNonQuery();
                        cmd.Transaction = trans;
                        // After dakham 3 is set, maicd, kqcdoan, maicdp and kqcdoanp are copied
                        // from the visit's not-deleted prescriptions in the room. Each subquery
                        // takes the first value in its own sort order, so the four fields may come
                        // from different prescriptions.
                        sql = "";
                        sql = sql + " update " + ClsTableName.tbl_c_khambenh;
                        sql = sql + " set maicd = (select maicd from " + ClsTableName.tbl_c_chungtu
                            + " where mabn=:mabn and makh=:makb and maphong=:maphong and xoa = 0 order by maicd limit 1), ";
                        sql = sql + " kqcdoan = (select kqcdoan from " + ClsTableName.tbl_c_chungtu
                            + " where mabn=:mabn and makh=:makb and maphong=:maphong and xoa = 0 order by kqcdoan limit 1), ";
                        sql = sql + " maicdp = (select maicdp from " + ClsTableName.tbl_c_chungtu
                            + " where mabn=:mabn and makh=:makb and maphong=:maphong and xoa = 0 order by maicdp limit 1), ";
                        sql = sql + " kqcdoanp = (select kqcdoanp from " + ClsTableName.tbl_c_chungtu
                            + " where mabn=:mabn and makh=:makb and maphong=:maphong and xoa = 0 order by kqcdoanp limit 1) ";
                        sql = sql + " where mabn=:mabn and makb=:makb and maphong=:maphong; ";
                        cmd = new NpgsqlCommand(sql, bsConn);
                        cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMaBn;
                        cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMaKb;
                        cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaPhong;
                        cmd.ExecuteNonQuery();
                        cmd.Transaction = trans;
                        #endregion
                    }
                }
                // The log row uses the caller's pNhatKy entries and the database time, inside the
                // same transaction.
                PgInsert(ClsTableName.tbl_c_nhatky,
                    new[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { pNhatKy["taikhoan"], pNhatKy["tenmay"], pNhatKy["module"], pNhatKy["tacvu"], pNhatKy["noidung"], GetTimeSystem() }, trans);
                trans.Commit();
                bOK = true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                trans.Dispose();
            }
            return bOK;
        }

        /// <summary>
        /// Deletes the card row that matches both mabn and mathe and logs the action, all in one
        /// transaction.
        /// </summary>
        public bool HuyThe(string pMaBn, string pMaThe, Hashtable pNhatKy)
        {
            bool bOK = false;
            try
            {
                trans = bsConn.BeginTransaction();

                PgDelete(ClsTableName.tbl_dmthebhyt, new[] { "mabn", "mathe" }, new object[] { pMaBn, pMaThe }, trans);
                PgInsert(ClsTableName.tbl_c_nhatky,
                    new[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { pNhatKy["taikhoan"], pNhatKy["tenmay"], pNhatKy["module"], pNhatKy["tacvu"], pNhatKy["noidung"], GetTimeSystem() }, trans);
                trans.Commit();
                bOK = true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                trans.Dispose();
            }
            return bOK;
        }

        /// <summary>
        /// True when the same card number, compared case-insensitively, belongs to another mabn and
        /// its ngaykt is today or later. An expired duplicate does not count.
        /// </summary>
        public bool KtExistBHYT(string pMabn, string pMathe)
        {
            bool bOK = false;

            try
            {
                string sSQL = " SELECT * FROM " + ClsTableName.tbl_dmthebhyt;
                sSQL = sSQL + " WHERE  lower(mabn) !=lower(:mabn) ";
                sSQL = sSQL + " AND lower(mathe) =lower(:mathe) ";
                sSQL = sSQL + " AND ngaykt >= CURRENT_DATE";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("mathe", NpgsqlDbType.Varchar).Value = pMathe;
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOK = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOK;
        }

        /// <summary>
        /// True when a not-deleted examination row with dakham 4 exists for the pair on the
        /// calendar day of pNgayLv; the time of day plays no part.
        /// </summary>
        public bool KtDangKham(string pMabn, string pMakb, DateTime pNgayLv)
        {
            bool bOK = false;
            try
            {
                string sSQL = " SELECT  mabn";
                sSQL = sSQL + " FROM " + ClsTableName.tbl_c_khambenh;
                sSQL = sSQL + " WHERE lower(mabn) =lower(:mabn) ";
                sSQL = sSQL + "   and lower(makb) =lower(:makb) ";
                sSQL = sSQL + "   and xoa = 0 and dakham = 4 ";
                // Day, month and year are written into the text as numbers and compared with
                // date_part one by one.
                sSQL = sSQL + "   and date_part('day',ngaykcb)   = " + pNgayLv.Day;
                sSQL = sSQL + "   and date_part('month',ngaykcb) = " + pNgayLv.Month;
                sSQL = sSQL + "   and date_part('year',ngaykcb)  = " + pNgayLv.Year;
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOK = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOK;
        }

        /// <summary>
        /// Looks up macc and madt by the moi flag only, with no madt condition, unlike the
        /// three-argument overload.
        /// </summary>
        public ArrayList GetDMChuCai(string pMaCC, bool pTheMoi)
        {
            string sql = "SELECT macc, madt FROM " + ClsTableName.tbl_dmchucai;
            if (pTheMoi)
                return GetOneRow(sql, "macc", pMaCC, " moi = 1 ");
            else
                return GetOneRow(sql, "macc", pMaCC, " moi = 0 ");
        }

        /// <summary>
        /// Reads LOCALTIMESTAMP from the server, so log times follow the database clock. chuyenMaBa
        /// casts the result to DateTime.
        /// </summary>
        public object GetTimeSystem()
        {
            cmd = new NpgsqlCommand("select LOCALTIMESTAMP", bsConn);
            return cmd.ExecuteScalar();
        }


        /// <summary>
        /// Limited to rows with moi = 1. The overload below also requires a madt.
        /// </summary>
        public Hashtable GetQuyenLoi(string pMacc)
        {
            return GetOneRowH("select macc, maql, madt from " + ClsTableName.tbl_dmchucai, "macc", pMacc, " moi = 1 ");
        }

        /// <summary>
        /// When no row is found the ?. operator yields null, and null + "" gives "". ptthu is
        /// coalesced to 0, so a row with a null ptthu gives "0".
        /// </summary>
        public string GetPTThu(string pMacc, string pMaql)
        {
            return GetOneRowH("SELECT COALESCE(ptthu, 0) as ptthu  FROM " + ClsTableName.tbl_dmchucai,
                                "macc", pMacc, "moi = 1 and maql = '" + pMaql + "'")?["ptthu"] + "";
        }

        /// <summary>
        /// Same null handling as GetPTThu, but sotltt_ktc is not coalesced, so a null column also
        /// gives "".
        /// </summary>
        public string GetSotltt(string pMacc, string pMaql)
        {
            return GetOneRowH("SELECT sotltt_ktc FROM " + ClsTableName.tbl_dmchucai,
                                "macc", pMacc, "moi = 1 and maql = '" + pMaql + "'")?["sotltt_ktc"] + "";
        }

        /// <summary>
        /// Reads ptthu from the registration row for mabn and makb, with a null ptthu coalesced to
        /// 0.
        /// </summary>
        public string GetPTThuHienTai(string pMabn, string pMakb)
        {

            return GetOneRowH("SELECT COALESCE(ptthu, 0) as ptthu  FROM " + ClsTableName.tbl_c_psdangky,
                                "mabn", pMabn, "makb = '" + pMakb + "'")["ptthu"] + "";
        }

        public string GetPTNganSach(string pMacc, string pMaql)
        {
            Hashtable info = GetOneRowH("SELECT COALESCE(ptngansach, 0) as ptngansach  FROM " + ClsTableName.tbl_dmchucai,
                                "macc", pMacc, "moi = 1 and maql = '" + pMaql + "'");
            // An explicit null check gives "" when no row is found.
            return info == null ? "" : info["ptngansach"] + "";
        }

        public Hashtable GetNoiGT(string pMaNoiGT)
        {
            return GetOneRowH("select manoigt, noigt from " + ClsTableName.tbl_dmnoigt, "manoigt", pMaNoiGT);
        }

        public Hashtable GetBenhVienTT(string pMabv)
        {
            return GetOneRowH("select mabv, tenbv, tuyencmkt, cskcb from " + ClsTableName.tbl_dmbenhvien, "mabv", pMabv);
        }

        public Hashtable GetQuyenLoi(string pMacc, string pMaDt)
        {
            return GetOneRowH("select macc, maql, madt from " + ClsTableName.tbl_dmchucai, "macc", pMacc, " moi = 1 and madt = '" + pMaDt + "'");
        }

        /// <summary>
        /// Collects every tents and giatri pair of the system table through GetColToH.
        /// UpdateBenhNhan reads laygiadan from the result.
        /// </summary>
        public Hashtable GetSystem()
        {
            string sSQL = " select distinct tents, giatri, anh from " + ClsTableName.tbl_system;
            return GetColToH(sSQL);
        }

        public object GetSystem(string pTenThamSo)
        {
            // Returns giatri of the parameter whose tents equals pTenThamSo; the name is written
            // into the text.
            string sSQL = " select distinct tents, giatri, anh from " + ClsTableName.tbl_system + " where tents ='" + pTenThamSo + "'";
            return GetOneValue(sSQL, "giatri");
        }

        public int GetNamMaxThe()
        {
            string sSQL = " SELECT max(date_part('year',ngaykt)) as namkt from current.dmthebhyt;";
            // Latest year of any card's ngaykt. An empty table gives a null max, which the "0"
            // prefix turns into 0.
            return Convert.ToInt32("0" + GetOneValue(sSQL, "namkt"));
        }

        public int GetNamMinThe()
        {
            string sSQL = " SELECT min(date_part('year',ngaykt)) as namkt from current.dmthebhyt;";
            // Earliest year, with the same 0 fallback on an empty table.
            return Convert.ToInt32("0" + GetOneValue(sSQL, "namkt"));
        }

        public object GetNgayGiaHan(string pMacc, string pMaql)
        {
            Hashtable info = GetOneRowH("SELECT ngaygiahan  FROM " + ClsTableName.tbl_dmchucai,
                                "macc", pMacc, "moi = 1 and maql = '" + pMaql + "'");

            // Returns "" when no moi = 1 row matches, otherwise the ngaygiahan cell as read.
            return info == null ? "" : info["ngaygiahan"];
        }

        /// <summary>
        /// chuyển mã bệnh án
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pMabaCu"></param>
        /// <param name="pMabaMoi"></param>
        /// <param name="pTheoDot"></param>
        /// <param name="pNhatKy"></param>
        /// <returns></returns>
        public bool chuyenMaBa(string pMabn, string pMakb, string pMabaCu, string pMabaMoi, bool pTheoDot, Hashtable pNhatKy)
        {
            // Moves every record of one patient from maba pMabaCu to pMabaMoi in a single
            // transaction. With pTheoDot false all visits under that maba move; with true only
            // rows of visit pMakb move.
            bool bOk = false;
            trans = bsConn.BeginTransaction();
            try
            {
                string sql = "";
                // Marks the new maba in current.soba with tam and dacap set. It then re-points
                // qtdieutri, the makh of chungtu and pshdxn, thuchi's makb, congno, and ttcon's
                // mother link, which is limited to makbme = pMakb.
                sql += " update current.soba";
                sql +=  " set tam = TRUE, dacap = TRUE";
                sql +=   " where maba = :maba_moi;";
                sql += " update current.qtdieutri";
                sql += " set maba = :maba_moi";
                sql += " where mabn = :mabn " ;
                sql += "  and maba = :maba_cu;";

                sql += " update current.chungtu";
                sql += " set makh = :maba_moi";
                sql += " where mabn = :mabn and makh = :maba_cu;";

                sql += " update current.pshdxn";
                sql += " set makh = :maba_moi";
                sql += " where mabn = :mabn and makh = :maba_cu;";

                sql += " update current.thuchi";
                sql += " set makb = :maba_moi";
                sql += " where mabn = :mabn and makb = :maba_cu;";
                sql += " update current.congno";
                sql += " set maba = :maba_moi";
                sql += " where mabn = :mabn and maba = :maba_cu;";
                
                sql += " update current.ttcon";
                sql += " set mabame = :maba_moi";
                sql += " where mabnme = :mabn and makbme = :makb";
                sql += " and mabame = :maba_cu;";

                // set_config with true keeps each value for the current transaction only. The DO
                // blocks below cannot take bind parameters, so they read these values back through
                // current_setting.
                sql += " SELECT set_config('app.mabn', :mabn, true), set_config('app.makb', :makb, true),"
                     + " set_config('app.maba_cu', :maba_cu, true), set_config('app.maba_moi', :maba_moi, true);";

                if (!pTheoDot)
                {
                    // The server time is read here and written as a yyyy-MM-dd HH:mm:ss literal
                    // into the DO block's log insert.
                    DateTime dt = (DateTime)GetTimeSystem();
                    string time = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // In the full move, the maba columns of chungtu and pshdxn are also changed,
                    // in addition to their makh set above.
                    sql += " update current.chungtu";
                    sql += " set maba = :maba_moi";
                    sql += " where mabn = :mabn and maba = :maba_cu;";

                    sql += " update current.pshdxn";
                    sql += " set maba = :maba_moi";
                    sql += " where mabn = :mabn and maba = :maba_cu;";

                    // The caller's account, machine, module and action go into settings because
                    // the log row is written inside the DO block.
                    sql += " SELECT set_config('app.taikhoan', :taikhoan, true), set_config('app.tenmay', :tenmay, true),"
                         + " set_config('app.module', :module, true), set_config('app.tacvu', :tacvu, true);";

                    // Visits every table in schema current that has all three columns mabn, maba
                    // and makb. For each distinct makb of the patient under the old maba, it
                    // rewrites those rows to the new maba. makb_count counts the hits over all
                    // tables and makb_text lists them, so one makb found in two tables gives 2 and
                    // '; K1; K1'. The log message is built inside the block, so pNhatKy noidung is
                    // not used on this path.
                    sql += " DO $$ "
                          + " DECLARE "
                          + "     tbl RECORD;"
                          + "     result RECORD;"
                          + "     sql_query TEXT;"
                          + "     makb_count INT := 0;"
                          + "     makb_text TEXT := '';"
                          + " BEGIN "
                          + "     FOR tbl IN"
                          + "         SELECT table_name"
                          + "         FROM information_schema.columns "
                          + "         WHERE table_schema = 'current'"
                          + "         AND column_name IN ('mabn', 'maba', 'makb')"
                          + "         GROUP BY table_name"
                          + "         HAVING COUNT(DISTINCT column_name) = 3"
                          + "     LOOP"
                          + "         sql_query := format('"
                          + "             SELECT DISTINCT makb, mabn, maba"
                          + "             FROM current.%I"
                          + "             WHERE mabn = $1 AND maba = $2', tbl.table_name);"
                          + "         FOR result IN EXECUTE sql_query USING current_setting('app.mabn'), current_setting('app.maba_cu')"
                          + "         LOOP"
                          + "             makb_count := makb_count + 1;"
                          + "             makb_text := makb_text || '; ' || result.makb;"
                          + "             EXECUTE format('"
                          + "                 UPDATE current.%I"
                          + "                 SET maba = $1"
                          + "                 WHERE makb = $2 AND mabn = $3 AND maba = $4', tbl.table_name)"
                          + "             USING current_setting('app.maba_moi'), result.makb, result.mabn, result.maba;"
                          + "         END LOOP;"
                          + "     END LOOP;"
                          + "     INSERT INTO current.nhatky(taikhoan, tenmay, module, tacvu, noidung, ngaygio)"
                          + "       VALUES (current_setting('app.taikhoan'), current_setting('app.tenmay'), current_setting('app.module'), current_setting('app.tacvu'), format('Bệnh nhân[%s] chuyển mã bệnh án từ [%s] sang [%s]. Đã chuyển mã bệnh án: %s hồ sơ, Các hồ sơ có makb : %s', current_setting('app.mabn'), current_setting('app.maba_cu'), current_setting('app.maba_moi'), makb_count, makb_text), TIMESTAMP '" + time + "');"
                          + " END $$;";
                }
                else
                {
                    // Per-visit variant: the same table scan, leaving out pshdxn and chungtu,
                    // updates only the rows that also match pMakb, with one statement per table.
                    sql += " DO $$ "
                          + " DECLARE "
                          + "   tbl RECORD; "
                          + " BEGIN "
                          + "   FOR tbl IN "
                          + "       SELECT table_name "
                          + "       FROM information_schema.columns "
                          + "       WHERE table_schema = 'current' "
                          + "         AND column_name IN ('mabn', 'maba', 'makb') "
                          + "         AND table_name NOT IN ('pshdxn', 'chungtu') "
                          + "       GROUP BY table_name "
                          + "       HAVING COUNT(DISTINCT column_name) = 3 "
                          + "   LOOP "
                          + "       RAISE NOTICE 'Đang cập nhật bảng: %', tbl.table_name; "
                          + "    EXECUTE format(' "
                          + "       UPDATE current.%I "
                          + "       SET maba = $1 "
                          + "       WHERE mabn = $2 AND makb = $3 AND maba = $4 ', tbl.table_name)"
                          + "       USING current_setting('app.maba_moi'), current_setting('app.mabn'), current_setting('app.makb'), current_setting('app.maba_cu'); "
                          + "    END LOOP; "
                          + " END $$; ";
                    // On this path the log row goes in through PgInsert before the batch runs, in
                    // the same transaction, and it uses pNhatKy noidung.
                    PgInsert(ClsTableName.tbl_c_nhatky,
                    new[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { pNhatKy["taikhoan"], pNhatKy["tenmay"], pNhatKy["module"], pNhatKy["tacvu"], pNhatKy["noidung"], GetTimeSystem() }, trans);
                }
                // The whole batch is one command inside the transaction. Every parameter is bound
                // whether or not the chosen path refers to it.
                cmd = new NpgsqlCommand(sql, bsConn, trans);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("maba_cu", pMabaCu);
                cmd.Parameters.AddWithValue("maba_moi", pMabaMoi);
                cmd.Parameters.AddWithValue("taikhoan", pNhatKy["taikhoan"] + "");
                cmd.Parameters.AddWithValue("tenmay", pNhatKy["tenmay"] + "");
                cmd.Parameters.AddWithValue("module", pNhatKy["module"] + "");
                cmd.Parameters.AddWithValue("tacvu", pNhatKy["tacvu"] + "");
                cmd.ExecuteNonQuery();
               
                // Committing ends the transaction, and with it the settings stored by set_config.
                trans.Commit();
                bOk = true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return bOk;
        }

        /// <summary>
        /// chuyen ma icd
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pMaIcdCu"></param>
        /// <param name="pMaIcdMoi"></param>
        /// <param name="pNoiTru"></param>
        /// <param name="pNhatKy"></param>
        /// <returns></returns>
        public bool chuyenMaIcd(string pMabn, string pMakb, string pMaIcdCu, string pMaIcdMoi, bool pNoiTru, Hashtable pNhatKy)
        {
            // Replaces pMaIcdCu with pMaIcdMoi inside maicd and maicdp of the visit's records, and
            // inside maicd of its items, then logs. replace works on substrings: with old 'A1' and
            // new 'B2', a maicdp of 'C3;A1' becomes 'C3;B2', and any longer code containing 'A1'
            // changes too.
            bool bOk = false;
            trans = bsConn.BeginTransaction();
            try
            {
                string sql = "";

                // The inpatient row is changed only when pNoiTru is set, and it is matched by makb
                // like the other tables.
                if (pNoiTru)
                {
                    sql += " update current.bnnoitru";
                    sql += " set maicd = replace (maicd, :maicd_cu, :maicd_moi), maicdp = replace (maicdp, :maicd_cu, :maicd_moi)";
                    sql += " where mabn = :mabn";
                    sql += " and makb = :makb;";
                }

                sql += " update current.psdangky";
                sql += " set maicd = replace (maicd, :maicd_cu, :maicd_moi), maicdp = replace (maicdp, :maicd_cu, :maicd_moi)";
                sql += " where mabn = :mabn";
                sql += " and makb = :makb;";

                sql += " update current.khambenh";
                sql += " set maicd = replace (maicd, :maicd_cu, :maicd_moi), maicdp = replace (maicdp, :maicd_cu, :maicd_moi)";
                sql += " where mabn = :mabn";
                sql += " and makb = :makb;";

                sql += " update current.chungtu";
                sql += " set maicd = replace (maicd, :maicd_cu, :maicd_moi), maicdp = replace (maicdp, :maicd_cu, :maicd_moi)";
                sql += " where mabn = :mabn";
                // Prescriptions are matched by makh, their visit column, and items update only
                // maicd.
                sql += " and makh = :makb;";

                sql += " update current.chidinhcls";
                sql += " set maicd = replace (maicd, :maicd_cu, :maicd_moi)";
                sql += " where mabn = :mabn";
                sql += " and makb = :makb;";

                cmd = new NpgsqlCommand(sql, bsConn, trans);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("maicd_cu", pMaIcdCu);
                cmd.Parameters.AddWithValue("maicd_moi", pMaIcdMoi);
                cmd.ExecuteNonQuery();

                // The log row is written after the batch, in the same transaction, so a failure in
                // either undoes both.
                PgInsert(ClsTableName.tbl_c_nhatky,
                    new[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { pNhatKy["taikhoan"], pNhatKy["tenmay"], pNhatKy["module"], pNhatKy["tacvu"], pNhatKy["noidung"], GetTimeSystem() }, trans);
                trans.Commit();
                bOk = true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return bOk;
        }

        /// <summary>
        /// kiểm tra mã bệnh án
        /// </summary>
        /// <param name="pMaBa"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public bool KtMaBa(string pMaBa, string pNamkt)
        {
            // True when tbl_c_bnnoitru already holds the maba in accounting year pNamkt.
            bool bOk = false;
            try
            {
                string sSQL = "";
                sSQL += " SELECT  maba";
                sSQL += " FROM " + ClsTableName.tbl_c_bnnoitru;
                sSQL += " WHERE maba=:maba and namkt=:namkt";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.AddWithValue("maba", pMaBa);
                cmd.Parameters.AddWithValue("namkt", pNamkt);
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOk = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOk;
        }

        /// <summary>
        /// Kiểm tra tính hợp lệ của BANT
        /// </summary>
        /// <param name="pMaBa"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public bool KtBANTTTNgay(string pMaBa, string pNamkt)
        {
            // Same as KtMaBa, but only rows with bant 1 count.
            bool bOk = false;
            try
            {
                string sSQL = "";
                sSQL += " SELECT  maba";
                sSQL += " FROM " + ClsTableName.tbl_c_bnnoitru;
                sSQL += " WHERE maba=:maba and namkt=:namkt and bant = 1 ";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.AddWithValue("maba", pMaBa);
                cmd.Parameters.AddWithValue("namkt", pNamkt);
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOk = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOk;
        }

        /// <summary>
        /// kiểm tra mã icd
        /// </summary>
        /// <param name="pMaIcd"></param>
        /// <returns></returns>
        public bool KtMaIcd(string pMaIcd)
        {
            // True when the code exists in tbl_dmicd and is not marked deleted (xoa null or 0).
            bool bOk = false;
            try
            {
                string sSQL = "";
                sSQL += " SELECT  maicd";
                sSQL += " FROM " + ClsTableName.tbl_dmicd;
                sSQL += " WHERE maicd=:maicd and COALESCE(xoa, 0) = 0 ";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                cmd.Parameters.AddWithValue("maicd", pMaIcd);
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) bOk = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return bOk;
        }

        /// <summary>
        /// Cập nhật lượng thương tật
        /// </summary>
        /// <param name="objBenhNhan"></param>
        /// <param name="pBant"></param>
        /// <returns></returns>
        public bool UpdateLuongTT(ClsEDmBenhNhan objBenhNhan, bool pBant)
        {
            // Writes luongtt, tienthu and tienthu_ktc to the registration for mabn and makb, then
            // logs, all in one transaction.
            bool bOk = false;
            trans = bsConn.BeginTransaction();
            benhnhan = objBenhNhan;
            try
            {
                string sql = "";

                sql += " update current.psdangky";
                sql += " set luongtt = :luongtt, tienthu = :tienthu, tienthu_ktc = :tienthu_ktc";
                sql += " where mabn = :mabn";
                sql += " and makb = :makb;";

                // With pBant the inpatient row whose maba equals the entity's Makb gets the same
                // three values.
                if (pBant)
                {
                    sql += " update current.bnnoitru";
                    sql += " set luongtt = :luongtt, tienthu = :tienthu, tienthu_ktc = :tienthu_ktc";
                    sql += " where mabn = :mabn";
                    sql += " and maba = :makb;";
                }

                cmd = new NpgsqlCommand(sql, bsConn, trans);
                cmd.Parameters.AddWithValue("mabn", benhnhan.Mabn);
                cmd.Parameters.AddWithValue("makb", benhnhan.Makb);
                cmd.Parameters.AddWithValue("luongtt", benhnhan.Luongtt);
                cmd.Parameters.AddWithValue("tienthu", benhnhan.Tienthu);
                cmd.Parameters.AddWithValue("tienthu_ktc", benhnhan.Tienthu_ktc);
                cmd.ExecuteNonQuery();

                PgInsert(ClsTableName.tbl_c_nhatky,
                    new[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                    new[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp },
                    new object[] { benhnhan.Nhatky["taikhoan"], benhnhan.Nhatky["tenmay"], benhnhan.Nhatky["module"], benhnhan.Nhatky["tacvu"], benhnhan.Nhatky["noidung"], GetTimeSystem() }, trans);
                trans.Commit();
                bOk = true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return bOk;
        }

        public DataTable moveUpDownNoiCap(string pIdUp, int pSttUp, string pIdDown, int pSttDown)
        {
            // Swaps the stt values of two current.dmnoicapcccd rows and returns the reordered
            // list. Example: pIdUp '5', pSttUp 2, pIdDown '7', pSttDown 3 leave id 5 at stt 3 and
            // id 7 at stt 2.
            dt = new DataTable();
            try
            {
                trans = bsConn.BeginTransaction();

                string sSQL = " UPDATE current.dmnoicapcccd SET stt=:stt_up "
                    + "     WHERE id =:id_up;   "
                    + " UPDATE current.dmnoicapcccd SET stt=:stt_down "
                    + "    WHERE id =:id_down; ";

                cmd = new NpgsqlCommand(sSQL, bsConn);
                // The "0" prefix makes an empty id string parse as 0, while '12' parses as 12.
                cmd.Parameters.Add(new NpgsqlParameter("id_up", NpgsqlDbType.Numeric)).Value = int.Parse("0" + pIdUp);
                // Each row receives the other row's stt, which is what swaps the two positions.
                cmd.Parameters.Add(new NpgsqlParameter("stt_up", NpgsqlDbType.Numeric)).Value = pSttDown;
                cmd.Parameters.Add(new NpgsqlParameter("id_down", NpgsqlDbType.Numeric)).Value = int.Parse("0" + pIdDown);
                cmd.Parameters.Add(new NpgsqlParameter("stt_down", NpgsqlDbType.Numeric)).Value = pSttUp;
                cmd.ExecuteNonQuery();

                trans.Commit();


                // The list is reloaded after commit, ordered by stt, so the caller sees the new
                // order.
                sSQL = " select id, noicap, stt from current.dmnoicapcccd order by stt";
                cmd = new NpgsqlCommand(sSQL, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);

                // The returned table is named DanhMuc for the caller.
                dt.TableName = "DanhMuc";
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return dt;
        }
    }
}
