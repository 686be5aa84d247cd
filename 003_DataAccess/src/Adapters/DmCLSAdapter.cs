/*
 * Reads the service catalogue: full priced lists filtered by gender and price scheme,
 * single-service lookups, examination-fee rows, child services of a parent code, and small checks
 * such as name, gender fit and the thuchien flag. Most methods build SQL by concatenation and bind
 * the user values as Npgsql parameters, filling or executing through the instance's own da, dt and
 * cmd fields, which each call overwrites. Methods that wrap their query in try/catch return null,
 * "", false or 0 on any exception rather than throwing, while the Hashtable lookups go through the
 * inherited GetOneRowH.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class DmCLSAdapter : PgFunctions
    {
        /// <summary>
        /// These fields are shared by every query method of the instance and replaced on each call,
        /// so a returned DataTable is the one just filled.
        /// </summary>
        NpgsqlDataAdapter da;
        DataTable dt;
        NpgsqlCommand cmd;

        public DmCLSAdapter()
            : base()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }
        /// <summary>
        /// Returns the services usable for the given gender, with prices scaled by pTile, or null
        /// if anything in the query or fill fails.
        /// </summary>
        public DataTable GetCls(int pGioiTinh, double pTile, string pTT37, bool pKhongLayCongKham)
        {
            dt = new DataTable();
            try
            {
                string strSQL = " SELECT CLS.macls, CLS.tencls, CLS.dvt, ";
                // "1" selects the 03 price columns, "2" the 07 ones and any other value the base
                // columns, and all three are multiplied by the bound :tile. For example, pTile 0.8
                // on a giadan03 of 50000 yields giadan 40000.
                if (pTT37 == "1")
                {
                    strSQL += " (CLS.giabh03 * :tile ) as giabh,";
                    strSQL += " (CLS.giadan03 * :tile) as giadan, ";
                    strSQL += " (CLS.giadv03 * :tile) as giadv, ";
                }
                else if (pTT37 == "2")
                {
                    strSQL += " (CLS.giabh07 * :tile ) as giabh,";
                    strSQL += " (CLS.giadan07 * :tile) as giadan, ";
                    strSQL += " (CLS.giadv07 * :tile) as giadv, ";
                }
                else
                {
                    strSQL += " (CLS.giabh * :tile ) as giabh,";
                    strSQL += " (CLS.giadan * :tile) as giadan, ";
                    strSQL += " (CLS.giadv * :tile) as giadv, ";
                }
                strSQL += " CLS.maloai, CLS.kho, COALESCE(CLS.macha,' ')as macha, CLS.laybo, LOAI.phieuyc, CLS.slmau, CLS.giausd,";
                strSQL += " CLS.bhyt, CLS.ktcao, COALESCE(CLS.ldanh, 0) as ldanh, CLS.pttraituyen, LOAI.tenloai, CLS.mienphi, CLS.songay, CLS.chiphint, COALESCE(CLS.dichvu, 0) as dichvu, CK.tenck, CLS.diengiaicls, ";
                strSQL += " COALESCE(CLS.ptmiengiam, 0) as ptmiengiam,";
                strSQL += " COALESCE(CLS.tyle_tt, 0) as tyle_tt, ";
                strSQL += " COALESCE(CLS.nguonkhac, 0) as nguonkhac";
                strSQL += " FROM " + ClsTableName.tbl_dmcls + " AS CLS ";
                strSQL += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS LOAI ON CLS.maloai = LOAI.maloai";
                strSQL += " LEFT JOIN " + ClsTableName.tbl_mahoack917 + " AS CK ON CLS.mack = CK.mack";
                // Rows with gioitinh 2 apply to either gender, so pGioiTinh 1 keeps rows whose
                // gioitinh is 1 or 2.
                strSQL += " WHERE CLS.gioitinh IN (:gioitinh,2) ";
                if (pKhongLayCongKham)
                {
                    // Rows stored under kho 'KB' are dropped when the caller does not want them,
                    // and GetTienCK reads that same group.
                    strSQL += "  and  CLS.kho <> 'KB' ";
                }
                strSQL += "  and  CLS.sudung = 1";
                // Both "1" and "2" keep rows with tt37 = 1 and any other value keeps tt37 = 0,
                // matching the price columns chosen above.
                if (pTT37 == "1" || pTT37 == "2")
                {
                    strSQL += " and CLS.tt37 = 1 ";
                }
                else
                {
                    strSQL += " and CLS.tt37 = 0 ";
                }
                strSQL += " ORDER BY CLS.stt, CLS.sttxn";// stt: sap xep mac dinh
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("gioitinh", NpgsqlDbType.Integer).Value = pGioiTinh;
                cmd.Parameters.Add("tile", NpgsqlDbType.Numeric).Value = pTile;

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                // Any exception, not only a database error, ends in null, so callers must test the
                // result before use.
                return null;
            }
            return dt;
        }

        public DataTable GetMaLoai(string pKho)
        {
            dt = new DataTable();
            try
            {
                // Lists the categories of one kho, and on failure the method returns null, not an
                // empty table.
                string strSQL = " select maloai, tenloai from " + ClsTableName.tbl_dmloaicls + " where kho =:kho";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("kho", NpgsqlDbType.Varchar).Value = pKho;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                return null;
            }
            return dt;
        }
        public DataTable GetPhieuYC(string pKho)
        {
            dt = new DataTable();
            try
            {
                // DISTINCT yields each phieuyc value once, even when several categories of the kho
                // share it.
                string strSQL = " select DISTINCT phieuyc from " + ClsTableName.tbl_dmloaicls + " where kho =:kho";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("kho", NpgsqlDbType.Varchar).Value = pKho;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                return null;
            }
            return dt;
        }
        public Hashtable GetCls(string pMaCls, string pTT37)
        {

            // The same rule applies here: "1" or "2" means tt37 = 1 and everything else means tt37
            // = 0. The condition is appended to sudung = 1 and passed to GetOneRowH.
            string strWherett37 = "";
            if (pTT37 == "1" || pTT37 == "2")
                strWherett37 = " and tt37 = 1 ";
            else
                strWherett37 = " and tt37 = 0 ";
            string strSQL = "";
            strSQL += " select macls, tencls, dvt, ";
            if (pTT37 == "1")
            {
                strSQL += " giabh03 as giabh, giadan03 as giadan, giadv03 as giadv, giabh03 as giabhdm, "; 
            }
            else if (pTT37 == "2")
            {
                // For "2" the insured price is cut by tyle_tt as a percentage, while giabhdm keeps
                // the catalogue price. For example, tyle_tt 80 and giabh07 50000 give giabh 40000
                // and giabhdm 50000, and a null tyle_tt makes giabh null.
                strSQL += "  (tyle_tt / 100 * giabh07) as giabh, giadan07 as giadan, giadv07 as giadv, giabh07 as giabhdm, ";
            }
            else
            {
                strSQL += " giabh, giadan, giadv, giabh as giabhdm, ";
            }
            strSQL += " giausd, bhyt, chiphint, tyle_tt ";
            strSQL += " from " + ClsTableName.tbl_dmcls;
            return GetOneRowH(strSQL, "macls", pMaCls, "sudung = 1" + strWherett37);
        }
        /// <summary>
        /// Returns every active service under kho 'KB' for the chosen price scheme, sorted by macls
        /// and not scaled by any rate.
        /// </summary>
        public DataTable GetTienCK(string pTT37)
        {
            string strSQL = " select macls, tencls, ";
            if (pTT37 == "1")
            {
                strSQL += " giadan03 as giadan, giabh03 as giabh, giadv03 as giadv ";
            }
            else if (pTT37 == "2")
            {
                strSQL += " giadan07 as giadan, giabh07 as giabh, giadv07 as giadv ";
            }
            else
            {
                strSQL += " giadan, giabh, giadv ";
            }
            strSQL += " from " + ClsTableName.tbl_dmcls;
            strSQL += " where kho ='KB' and sudung = 1";
            if (pTT37 == "1" || pTT37 == "2")
            {
                strSQL += "  and tt37 = 1 ";
            }
            else
            {
                strSQL += "  and tt37 = 0 ";
            }
            strSQL += " order by macls";
            return GetTable(ClsTableName.tbl_dmcls,strSQL).Tables[0];
        }

        public Hashtable GetTienCK(string pMabn, string pMakb, string pTT37)
        {
            string strSQL = " select  cls.macls,  cls.tencls,  cls.bhyt, ";
            if (pTT37 == "1")
            {
                strSQL += "  cls.giadan03 as giadan,  cls.giabh03 as giabh,  cls.giadv03 as giadv ";
            }
            else if (pTT37 == "2")
            {
                strSQL += "  cls.giadan07 as giadan,  cls.giabh07 as giabh,  cls.giadv07 as giadv ";
            }
            else
            {
                strSQL += "  cls.giadan,  cls.giabh,  cls.giadv ";
            }
            
            // Joins the services recorded for this patient and visit with the catalogue, keeping
            // only kho 'KB' entries whose record is not marked deleted (xoa = 0).
            strSQL += " from " + ClsTableName.tbl_c_chidinhcls + " as cd";
            strSQL += " inner join " + ClsTableName.tbl_dmcls + " as cls";
            strSQL += " on cd.macls = cls.macls ";
            strSQL += " where kho ='KB'";
            // Patient and visit codes are placed inside quotes with each single quote doubled, so
            // a quote in a code stays part of the literal.
            strSQL += " and cd.mabn ='" + pMabn?.Replace("'", "''") + "'";
            strSQL += " and cd.makb ='" + pMakb?.Replace("'", "''") + "'";
            strSQL += " and cd.xoa = 0";
            if (pTT37 == "1" || pTT37 == "2")
            {
                strSQL += "  and cls.tt37 = 1 ";
            }
            else
            {
                strSQL += "  and cls.tt37 = 0 ";
            }
            strSQL += " order by macls";
            // The complete statement is handed to GetOneRowH, which returns a single Hashtable
            // rather than a table.
            return GetOneRowH(strSQL);
        }

        public string GetTenCls(string pMaCls)
        {
            try
            {
                string strSQL = " SELECT tencls FROM " + ClsTableName.tbl_dmcls + " WHERE macls =:macls ";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("macls", NpgsqlDbType.Varchar).Value = pMaCls;
                // A missing row (null from ExecuteScalar) and a null tencls (DBNull, whose
                // ToString is empty) both give "", and errors also give "".
                return cmd.ExecuteScalar()?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        public DataTable GetCLSCon(string pMaCls, int pGioiTinh, string pTT37)
        {
            dt = new DataTable();
            try
            {
                string strSQL = "";
                strSQL += " SELECT b.macls, tencls, dvt, ";
                if (pTT37 == "1")
                {
                    strSQL += "  b.giadan03 as giadan,  b.giabh03 as giabh,  b.giadv03 as giadv, ";
                }
                else if (pTT37 == "2")
                {
                    strSQL += "  b.giadan07 as giadan,  b.giabh07 as giabh,  b.giadv07 as giadv, ";
                }
                else
                {
                    strSQL += "  b.giadan, b.giabh, b.giadv, ";
                }
                // These columns share their names with the detail table of GetDmBo in DmBoAdapter.
                // thutu is fixed at 1 and mabo at '' since these rows are picked by parent code
                // rather than from a bundle, and prices here are not multiplied by any rate.
                strSQL += " b.maloai, b.kho, COALESCE(macha,' ')as macha, laybo, 1 as thutu, '' as mabo, loai.phieuyc, b.slmau, b.giausd, ";
                strSQL += "        b.bhyt, b.ktcao,  COALESCE(b.ldanh, 0) as ldanh, b.pttraituyen, b.chiphint, b.dichvu, b.mienphi, b.ptmiengiam";
                strSQL += " FROM " + ClsTableName.tbl_dmcls + " AS b ";
                strSQL += " INNER JOIN " + ClsTableName.tbl_dmloaicls + " AS loai ON b.maloai = loai.maloai";
                // Children are rows whose macha equals pMaCls, limited to the given gender or
                // gioitinh 2, outside kho 'KB' and in use.
                strSQL += " WHERE b.macha = :macls and b.gioitinh IN (:gioitinh,2) and b.kho <> 'KB' and b.sudung = 1";
                if (pTT37 == "1" || pTT37 == "2")
                {
                    strSQL += "  and b.tt37 = 1 ";
                }
                else
                {
                    strSQL += "  and b.tt37 = 0 ";
                }
                strSQL += " ORDER BY b.sttxn";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("macls", NpgsqlDbType.Varchar).Value = pMaCls;
                cmd.Parameters.Add("gioitinh", NpgsqlDbType.Integer).Value = pGioiTinh;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                return null;
            }
            return dt;
        }
        public bool KtGioiTinh(string pMaCls, int pGioiTinh)
        {
            bool result = false;
            try
            {
                string strSQL = " SELECT macls FROM " + ClsTableName.tbl_dmcls + " WHERE macls = :macls and gioitinh IN (:gioitinh,2) ";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("macls", NpgsqlDbType.Varchar).Value = pMaCls;
                cmd.Parameters.Add("gioitinh", NpgsqlDbType.Integer).Value = pGioiTinh;
                // Returns true only when a row with this code exists for pGioiTinh or for gioitinh
                // 2. For example, pGioiTinh 0 against a service stored with gioitinh 1 gives
                // false, and any exception also gives false.
                result = (cmd.ExecuteScalar()?.ToString() ?? "") != "";
            }
            catch
            {
                return false;
            }
            return result;
        }

        public Hashtable GetTCK(string pMaCls)
        {
            string strSQL = "select macls, giadan, giabh, bhyt from " + ClsTableName.tbl_dmcls;
            // Reads base prices only, not the 03 or 07 columns, for a row that is both maloai 'KB'
            // and kho 'KB' and in use.
            return GetOneRowH(strSQL, "macls", pMaCls, "maloai = 'KB' and kho ='KB' and sudung = 1");
        }
        public int GetThucHien(string pMaCls)
        {
            try
            {
                string strSQL = " SELECT COALESCE(thuchien, 0) as thuchien FROM " + ClsTableName.tbl_dmcls + " WHERE macls = :macls";
                cmd = new NpgsqlCommand(strSQL, bsConn);
                cmd.Parameters.Add("macls", NpgsqlDbType.Varchar).Value = pMaCls;
                // Prefixing "0" turns a missing row into "0" and so 0, while a stored 3 becomes
                // "03" and still parses as 3. A value that does not parse is caught and also
                // returns 0.
                return Convert.ToInt32("0" + cmd.ExecuteScalar()?.ToString());
            }
            catch
            {
                return 0;
            }

        }
    }
}
