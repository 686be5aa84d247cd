/*
 * Reads and corrects patient visit data in PostgreSQL through Npgsql. One method corrects an
 * admission's coverage and vital signs across three tables and writes a before-and-after record in
 * one transaction. Two checks test for existing rows, one lists card issuances by date or month
 * range, and two build three-table health-check summaries for a contract code. All methods reuse
 * the class's shared cmd, da, dt, trans and bsConn members, so each call replaces the command and
 * adapter left by the previous one. UpdateChinhNhapVien calls KtExistChinhNhapVien after its
 * updates to choose between PgUpdate and PgInsert.
 */
using DataAccess.Entities;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Data;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Reports whether tbl_c_chinhdoituong already holds a row for these patient, visit and
        /// record codes with noitru = 0. ExecuteScalar returns null when no row matches, so any
        /// matching row yields true. UpdateChinhNhapVien relies on this result to pick PgUpdate or
        /// PgInsert, so this filter has to stay in step with the key columns passed to PgUpdate
        /// there.
        /// </summary>
        public bool KtExistChinhNhapVien(string pMabn, string pMakb, string pMaba)
        {
            bool result = false;
            try
            {
                string sql = "SELECT  maba";
                sql += " FROM " + ClsTableName.tbl_c_chinhdoituong;
                sql += " WHERE mabn =:mabn and makb=:makb and maba=:maba and noitru = 0 ";
                // No transaction is given to this command. When UpdateChinhNhapVien calls it, it
                // runs on the same connection while that method's transaction is still open, after
                // the batch command has already executed.
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("maba", pMaba);
                result = cmd.ExecuteScalar() != null;
            }
            catch (NpgsqlException ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Corrects an admission in one transaction. drOld supplies the key (mabn, makb, maba) and
        /// the values before the change, and htNew supplies the corrected values, where a missing
        /// Hashtable key reads as null. The method either commits and returns true or rolls back
        /// and rethrows, so a caller never receives false.
        /// </summary>
        public bool UpdateChinhNhapVien(DataRow drOld, Hashtable htNew)
        {
            try
            {
                // The transaction is kept in the shared trans field so the three updates and the
                // correction record commit or roll back together.
                trans = bsConn.BeginTransaction();
                string sql = "";
                // The three statements are joined with semicolons into one command text and share
                // named parameters, so each :name is bound once below and serves every statement
                // that uses it. bnnoitru receives both coverage fields and vitals.
                sql += " update " + ClsTableName.tbl_c_bnnoitru;
                sql += " set madt =:madt, ";
                sql += "     mathe =:mathe, ";
                sql += "     macc =:macc, ";
                sql += "     ngaybd =:ngaybd, ";
                sql += "     ngaykt =:ngaykt, ";
                sql += "     mabvdk =:mabvdk, ";
                sql += "     mabvkb =:mabvkb, ";
                sql += "     manoicap =:manoicap, ";
                sql += "     dtss =:dtss, ";
                sql += "     tuyen =:tuyen, ";
                sql += "     ptthu =:ptthu, ";
                sql += "     mienchitra =:mienchitra, ";
                sql += "     vanchuyen =:vanchuyen, ";
                sql += "     mach =:mach, ";
                sql += "     huyetap =:huyetap, ";
                sql += "     nhietdo =:nhietdo, ";
                sql += "     nhiptho =:nhiptho, ";
                sql += "     cannang =:cannang, ";
                sql += "     chieucao =:chieucao, ";
                sql += "     ngay5nam =:ngay5nam, ";
                sql += "     thetam =:thetam, ";
                sql += "     tuyenxml =:tuyenxml ";
                sql += " where mabn=:mabn";
                sql += "   and makb=:makb";
                sql += "   and maba=:maba";
                sql += ";";

                // psdangky receives only the vitals plus ngay5nam, and its coverage fields are
                // left unchanged.
                sql += " update " + ClsTableName.tbl_c_psdangky;
                sql += " set mach =:mach, ";
                sql += "     huyetap =:huyetap, ";
                sql += "     nhietdo =:nhietdo, ";
                sql += "     nhiptho =:nhiptho, ";
                sql += "     cannang =:cannang, ";
                sql += "     chieucao =:chieucao, ";
                sql += "     ngay5nam =:ngay5nam ";
                sql += " where mabn=:mabn";
                sql += "   and makb=:makb";
                sql += "   and maba=:maba";
                sql += ";";


                // khambenh receives only the six vital-sign columns.
                sql += " update " + ClsTableName.tbl_c_khambenh;
                sql += " set mach =:mach, ";
                sql += "     huyetap =:huyetap, ";
                sql += "     nhietdo =:nhietdo, ";
                sql += "     nhiptho =:nhiptho, ";
                sql += "     cannang =:cannang, ";
                sql += "     chieucao =:chieucao ";
                sql += " where mabn=:mabn";
                sql += "   and makb=:makb";
                sql += "   and maba=:maba";
                sql += ";";

                
                cmd = new NpgsqlCommand(sql, bsConn, trans);
                // The keys come from drOld. An update that matches no row is not an error, so a
                // key that exists in only some of the three tables changes only those tables.
                cmd.Parameters.AddWithValue("mabn", drOld["mabn"]);
                cmd.Parameters.AddWithValue("makb", drOld["makb"]);
                cmd.Parameters.AddWithValue("maba", drOld["maba"]);
                cmd.Parameters.AddWithValue("madt", htNew["madt"]);
                cmd.Parameters.AddWithValue("mathe", htNew["mathe"]);
                // macc is the first two characters of mathe, so a card number "AB1234" gives "AB".
                // A null or empty mathe gives "".
                cmd.Parameters.AddWithValue("macc", (htNew["mathe"]?.ToString() ?? "") == "" ? "" : htNew["mathe"].ToString().Substring(0,2));
                // A null or blank ngaybd or ngaykt is sent as DBNull so the column becomes NULL
                // rather than an empty string. Other htNew values are passed exactly as stored.
                cmd.Parameters.AddWithValue("ngaybd", (htNew["ngaybd"]?.ToString() ?? "") == "" ? (object)DBNull.Value : htNew["ngaybd"]);
                cmd.Parameters.AddWithValue("ngaykt", (htNew["ngaykt"]?.ToString() ?? "") == "" ? (object)DBNull.Value : htNew["ngaykt"]);
                cmd.Parameters.AddWithValue("mabvdk", htNew["mabvdk"]);
                cmd.Parameters.AddWithValue("mabvkb", htNew["mabvkb"]);
                cmd.Parameters.AddWithValue("manoicap", htNew["manoicap"]);
                cmd.Parameters.AddWithValue("dtss", htNew["dtss"]);
                cmd.Parameters.AddWithValue("tuyen", htNew["tuyen"]);
                cmd.Parameters.AddWithValue("ptthu", htNew["ptthu"]);
                cmd.Parameters.AddWithValue("mienchitra", htNew["mienchitra"]);
                cmd.Parameters.AddWithValue("vanchuyen", htNew["vanchuyen"]);
                cmd.Parameters.AddWithValue("mach", htNew["mach"]);
                cmd.Parameters.AddWithValue("huyetap", htNew["huyetap"]);
                cmd.Parameters.AddWithValue("nhietdo", htNew["nhietdo"]);
                cmd.Parameters.AddWithValue("nhiptho", htNew["nhiptho"]);
                cmd.Parameters.AddWithValue("cannang", htNew["cannang"]);
                cmd.Parameters.AddWithValue("chieucao", htNew["chieucao"]);
                cmd.Parameters.AddWithValue("ngay5nam", htNew["ngay5nam"]);
                cmd.Parameters.AddWithValue("thetam", htNew["thetam"]);
                cmd.Parameters.AddWithValue("tuyenxml", htNew["tuyenxml"]);
                // All three updates run in one round trip inside trans. The affected-row count is
                // discarded.
                cmd.ExecuteNonQuery();

                

                // Keys are turned into strings before the check, and a DBNull key becomes ""
                // because DBNull.ToString returns an empty string.
                if (KtExistChinhNhapVien(drOld["mabn"]?.ToString()??"", drOld["makb"]?.ToString()??"", drOld["maba"]?.ToString()??""))
                {

                    // When a record exists, PgUpdate gets the key names mabn, makb, maba and
                    // noitru, which mirror KtExistChinhNhapVien's filter. The next three arrays
                    // are parallel with 19 entries each, so name, Npgsql type and value must stay
                    // aligned by position; for example, the tenth entry is noitru, Numeric, 0.
                    // Columns ending in _bd take drOld values, their plain counterparts take htNew
                    // values, and ngaychinh takes GetTimeSystem().
                    PgUpdate(ClsTableName.tbl_c_chinhdoituong,
                        new string[] { "mabn", "makb", "maba", "noitru" },

                        new string[] {"mabn", "makb", "maba",
                        "madt_bd","mathe_bd", "mabvdk_bd",
                        "madt", "mathe", "mabvdk",
                        "noitru", "ngaybd_bd", "ngaykt_bd",
                        "ngaybd", "ngaykt",
                        "taikhoan", "tenmay", "thangkt", "namkt", "ngaychinh"   },

                        new NpgsqlDbType[] {NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Numeric, NpgsqlDbType.Date, NpgsqlDbType.Date,
                        NpgsqlDbType.Date, NpgsqlDbType.Date ,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp},


                        new object[] {drOld["mabn"], drOld["makb"], drOld["maba"],
                        drOld["madt"], drOld["mathe"], drOld["mabvdk"],
                        htNew["madt"], htNew["mathe"], htNew["mabvdk"],
                        0, (drOld["ngaybd"]?.ToString()??"") == "" ? (object)DBNull.Value : drOld["ngaybd"], (drOld["ngaykt"]?.ToString()??"") == "" ? (object)DBNull.Value : drOld["ngaykt"],
                        (htNew["ngaybd"]?.ToString()??"") == "" ? (object)DBNull.Value : htNew["ngaybd"], (htNew["ngaykt"]?.ToString()??"") == "" ? (object)DBNull.Value : htNew["ngaykt"], 
                        htNew["taikhoan"],htNew["tenmay"],htNew["thangkt"],htNew["namkt"], GetTimeSystem()
                        },
                        trans);
                }
                else
                {
                    // With no record yet, PgInsert gets the same 19 columns in the same order.
                    // Blank dates are passed here as null instead of DBNull.Value, and a change to
                    // the arrays has to be made in both branches.
                    PgInsert(ClsTableName.tbl_c_chinhdoituong,

                        new string[] {"mabn", "makb", "maba",
                        "madt_bd","mathe_bd", "mabvdk_bd",
                        "madt", "mathe", "mabvdk",
                        "noitru", "ngaybd_bd", "ngaykt_bd",
                        "ngaybd", "ngaykt",
                        "taikhoan", "tenmay", "thangkt", "namkt", "ngaychinh"   },

                        new NpgsqlDbType[] {NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Numeric, NpgsqlDbType.Date, NpgsqlDbType.Date,
                        NpgsqlDbType.Date, NpgsqlDbType.Date ,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp},

                        new object[] {drOld["mabn"], drOld["makb"], drOld["maba"],
                        drOld["madt"], drOld["mathe"], drOld["mabvdk"],
                        htNew["madt"], htNew["mathe"], htNew["mabvdk"],
                        0, (drOld["ngaybd"]?.ToString() ?? "") == "" ? null : drOld["ngaybd"], (drOld["ngaykt"]?.ToString() ?? "") == "" ? null : drOld["ngaykt"],
                        (htNew["ngaybd"]?.ToString()??"") == "" ? null : htNew["ngaybd"], (htNew["ngaykt"]?.ToString() ?? "") == "" ? null : htNew["ngaykt"],
                        htNew["taikhoan"],htNew["tenmay"],htNew["thangkt"],htNew["namkt"], GetTimeSystem()
                        },
                        trans);
                }

                // The commit comes after the correction record is written, so a failure there also
                // undoes the three updates.
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // Rollback runs only while trans still reports a connection. An ADO.NET
                // transaction drops its connection once it is committed or rolled back, so a
                // finished transaction is not rolled back a second time.
                if (trans?.Connection != null) trans.Rollback();
                trans?.Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when the bnnoitru row for the three codes has a non-empty maicd. No
        /// row gives null and a NULL column gives DBNull, whose ToString is "", so both cases
        /// return false. If several rows match, only the first value read is tested.
        /// </summary>
        public bool KtDienBienNoiTru(string pMabn, string pMakb, string pMaba)
        {
            bool result = false;
            try
            {
                string sql = " SELECT maicd FROM " + ClsTableName.tbl_c_bnnoitru + " as a WHERE a.mabn=:mabn and a.makb=:makb and maba=:maba";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("maba", pMaba);
                result = (cmd.ExecuteScalar()?.ToString() ?? "") != "";
            }
            catch (NpgsqlException ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Lists card issuances with each patient's name, birth date and address in a table named
        /// "luotcapthe". pBcQui chooses a month-range filter over a date-range filter. The inner
        /// join drops issuances whose mabn has no patient row, and the shared dt field is replaced
        /// and returned on each call.
        /// </summary>
        public DataTable GetLuotCapThe(DateTime pTuNgay, DateTime pDenNgay, bool pBcQui)
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT bn.mabn, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, bn.diachi, ct.ngaycap";
                sql += " FROM " + ClsTableName.tbl_c_capthe + " AS ct ";
                sql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn ON ct.mabn = bn.mabn";

                if (pBcQui)
                {
                    // Only the months of both dates and the year of pDenNgay are used, and
                    // pTuNgay's year and day are ignored. For example, 2 April to 30 June gives
                    // months 4 to 6 of pDenNgay's year. A start month after the end month, such as
                    // November to February, matches nothing.
                    int tuthang = pTuNgay.Month;
                    int denthang = pDenNgay.Month;
                    int nam = pDenNgay.Year;
                    sql += " WHERE  date_part('month', ct.ngaycap)  >=:tuthang AND date_part('month', ct.ngaycap) <=:denthang";
                    sql += "    AND date_part('year', ct.ngaycap) =:nam";

                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("tuthang", tuthang);
                    cmd.Parameters.AddWithValue("denthang", denthang);
                    cmd.Parameters.AddWithValue("nam", nam);
                }
                else
                {
                    // ngaycap is cast to date so only its calendar day is compared, and both
                    // bounds are inclusive.
                    sql += " WHERE  (ct.ngaycap :: date) >=:tungay AND (ct.ngaycap :: date) <=:denngay";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("tungay", pTuNgay);
                    cmd.Parameters.AddWithValue("denngay", pDenNgay);
                }

                da = new NpgsqlDataAdapter(cmd);
                dt.TableName = "luotcapthe";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {

                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Turns a comma-separated list of excluded codes into the text array bound to
        /// :maclsloaitru. Each piece loses surrounding spaces, then single quotes, then any spaces
        /// that were inside the quotes, so "'XN01', ' XN02 '" becomes ["XN01", "XN02"]. Null or
        /// empty input gives one element that is an empty string.
        /// </summary>
        private static string[] SplitMaclsLoaiTru(string pMaclsLoaiTru)
        {
            string[] parts = (pMaclsLoaiTru ?? "").Split(',');
            for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim().Trim('\'').Trim();
            return parts;
        }


        /// <summary>
        /// Builds the health-check summary for registrations whose madvhd equals pMadvhd. COALESCE
        /// maps a NULL madvhd to '', so an empty pMadvhd selects registrations without a code,
        /// while a null pMadvhd matches nothing. The DataSet holds "benhnhan" (one row per
        /// registration), "cls" (one row per test) and "ketqua" (one row per result), which are
        /// linked through mabn and makb. Codes in pMaclsLoaiTru are left out of the last two
        /// tables.
        /// </summary>
        public DataSet GetTongHopKSK_HoaHoa(string pMadvhd, string pMaclsLoaiTru)
        {
            DataSet ds = new DataSet();
            try
            {
                string sql = "";
                sql += " SELECT ps.mabn, ps.makb, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, ";
                // When ngaysinh is a date, the subtraction gives whole days, which map to mixed
                // units. 0 days gives 1, under 30 days gives days, 30 to 2160 days (72 thirty-day
                // months) gives days/30, and otherwise days/365. Integer division truncates, so 45
                // days gives 1, 400 gives 13 and 3000 gives 8.
                sql += "   (CASE WHEN(CURRENT_DATE - ngaysinh) = 0 THEN 1";
                sql += "   WHEN(CURRENT_DATE - ngaysinh) < 30 THEN(CURRENT_DATE - ngaysinh)";
                sql += "   WHEN((CURRENT_DATE - ngaysinh) >= 30 AND(CURRENT_DATE - ngaysinh) <= 2160) THEN(CURRENT_DATE - ngaysinh) / 30";
                sql += "   ELSE(CURRENT_DATE - ngaysinh) / 365 END) as tuoi,";
                // Any gioitinh other than 1, NULL included, is labelled 'Nữ'.
                sql += "   CASE WHEN bn.gioitinh = 1 then 'Nam' ELSE 'Nữ' end as gioitinh,";
                sql += "   ps.chieucao,  ps.cannang,  ps.mach, ps.huyetap,  ";
                // BMI is cannang divided by chieucao squared, rounded to a whole number, and 0
                // when chieucao is NULL or 0 so there is no division by zero. With cannang 60 and
                // chieucao 1.7 the result is 20.76, which rounds to 21. The figure depends on the
                // units stored in these columns.
                sql += "   round((case when COALESCE(ps.chieucao, 0) != 0 then ps.cannang / (ps.chieucao * ps.chieucao) else 0 end), 0) as bmi,";
                // Eight internal-exam fields are joined with '$', and NULLs become '', so the
                // string always has seven separators and splits into eight positions in this fixed
                // order.
                sql += " (";
                sql += "          COALESCE(ps.tuanhoan_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.hohap_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.tieuhoa_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.than_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.noitiet_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.co_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.thankinh_ksk, '')";
                sql += "  ||'$'|| COALESCE(ps.tamthan_ksk, '')";
                sql += " ) as noikhoa, ";
                sql += " COALESCE(ps.ngoaikhoa_ksk, '') as ngoaikhoa,";
                sql += " COALESCE(ps.sanphukhoa_ksk, '')  as sanphukhoa,";
                sql += " COALESCE(ps.matbenh_ksk, '')  as mat,";
                sql += " COALESCE(ps.tmhbenh_ksk, '')  as tmh,";
                sql += " COALESCE(ps.rhmbenh_ksk, '')  as rhm,";
                sql += " COALESCE(ps.dalieu_ksk, '')  as dalieu,";
                // A non-empty ghichu_ksk is appended in parentheses. Because || yields NULL when
                // any operand is NULL, a NULL plsuckhoe_ksk makes the whole ketluan NULL.
                sql += " ps.plsuckhoe_ksk || case when COALESCE(ps.ghichu_ksk, '') != '' then (' ('|| COALESCE(ps.ghichu_ksk, '') ||')')  else '' end as ketluan,";
                sql += " ps.cacbenh_ksk as quantam, ps.cangiaiquyet_ksk as giaiquyet";
                // These two tables are named literally with the current schema instead of through
                // ClsTableName. The unqualified ngaysinh and madvhd must stay unambiguous between
                // them, or PostgreSQL rejects the query.
                sql += " FROM current.psdangky as ps";
                sql += " INNER JOIN current.dmbenhnhan as bn ON ps.mabn = bn.mabn";
                sql += "  where COALESCE(madvhd, '') = :madvhd";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;

                da = new NpgsqlDataAdapter(cmd);
                DataTable tableKham = new DataTable("benhnhan");
                da.Fill(tableKham);
                ds.Tables.Add(tableKham);


                sql = "";
                // The inner DISTINCT keeps one row per test name, order and range, so a range
                // repeated across 50 patients appears once. The outer GROUP BY then passes each
                // remaining trisobt, followed by a newline, to current.sumtext, which gives one
                // row per tencls, sttloai and stt.
                sql += " SELECT tencls, sttloai, stt, current.sumtext(trisobt || '\n') as trisobt";
                sql += " FROM";
                sql += " (";
                sql += " SELECT distinct tencls, sttloai, macha, stt, trisobt FROM ";
                sql += " (";
                // Lab rows from psmotaxn use their own trisobt and find their category through
                // xn.maloai. The pskhamha branch takes trisobt and category from dmcls and fixes
                // batthuong at 0. Both branches must keep the same column count and order for
                // UNION ALL.
                sql += " SELECT cls.macha, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                // A result belongs to the contract when its mabn||makb string equals the same
                // concatenation from a matching psdangky row.
                sql += " WHERE (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                // The exclusion is added only when pMaclsLoaiTru is non-empty, but :maclsloaitru
                // is bound either way. While it is active, rows whose LEFT JOIN found no dmcls
                // entry have a NULL macls, the comparison yields NULL, and those rows are dropped
                // too.
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";

                sql += " UNION ALL";
                sql += " SELECT cls.macha, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                sql += " ORDER BY sttloai, macha, stt ASC";

                sql += ") AS BT  GROUP BY tencls, sttloai, stt";
                sql += "  ORDER BY sttloai, stt asc";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;
                // Binding a text array lets <> ALL test each macls::text against every excluded
                // code. A row passes only if it differs from all of them.
                cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlDbType.Array | NpgsqlDbType.Text)).Value = SplitMaclsLoaiTru(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable tableCls = new DataTable("cls");
                da.Fill(tableCls);
                ds.Tables.Add(tableCls);



                sql = "";
                // The "ketqua" table draws on the same two sources, links and exclusions as "cls"
                // but has no DISTINCT or grouping, so every result row is kept with its mabn and
                // makb. pskhamha rows supply ketluan_plaintext as ketqua.
                sql += " SELECT mabn, makb, tencls, ketqua FROM ";
                sql += " (";
                sql += " SELECT cls.macha, xn.mabn, xn.makb, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                sql += " where (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";

                sql += " UNION ALL";
                sql += " SELECT cls.macha, cd.mabn, cd.makb, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                // Rows come out in category order and then test order. Rows for different patients
                // are interleaved, so the caller has to match them to "benhnhan" by mabn and makb.
                sql += " ORDER BY sttloai, stt ASC";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;
                cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlDbType.Array | NpgsqlDbType.Text)).Value = SplitMaclsLoaiTru(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable tableCtCls = new DataTable("ketqua");
                da.Fill(tableCtCls);
                ds.Tables.Add(tableCtCls);
            }
            catch (NpgsqlException ex)
            {
                throw ex;

            }
            return ds;
        }


        /// <summary>
        /// Same three tables as GetTongHopKSK_HoaHoa, with the same exclusion rules. Only the
        /// first table differs: it returns the individual check-up fields as stored, without
        /// joining or renaming them.
        /// </summary>
        public DataSet GetTongHopKSK_PhuSanCT(string pMadvhd, string pMaclsLoaiTru)
        {
            DataSet ds = new DataSet();
            try
            {
                string sql = "";
                sql += " SELECT ps.mabn, ps.makb, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, ";
                sql += "   (CASE WHEN(CURRENT_DATE - ngaysinh) = 0 THEN 1";
                sql += "   WHEN(CURRENT_DATE - ngaysinh) < 30 THEN(CURRENT_DATE - ngaysinh)";
                sql += "   WHEN((CURRENT_DATE - ngaysinh) >= 30 AND(CURRENT_DATE - ngaysinh) <= 2160) THEN(CURRENT_DATE - ngaysinh) / 30";
                sql += "   ELSE(CURRENT_DATE - ngaysinh) / 365 END) as tuoi,";
                sql += "   CASE WHEN bn.gioitinh = 1 then 'Nam' ELSE 'Nữ' end as gioitinh,";
                sql += "   ps.chieucao,  ps.cannang,  ps.mach, ps.huyetap,  ";
                sql += "   round((case when COALESCE(ps.chieucao, 0) != 0 then ps.cannang / (ps.chieucao * ps.chieucao) else 0 end), 0) as bmi,";
                // These columns are selected by bare name and without COALESCE, so a NULL field
                // comes back as DBNull in "benhnhan" instead of as ''. Each name must exist in
                // only one of the two joined tables.
                sql += "   sanphukhoa_ksk ,";
                sql += "   noingoaikhoa_ksk ,";
                sql += "   diung_ksk ,";
                sql += "   tsgiadinh_ksk ,";
                sql += "   tuyenvu_ksk ,";
                sql += "   amdao_ksk ,";
                sql += "   tucung_ksk ,";
                sql += "   kqcls_ksk,";
                sql += "   ketluan_ksk,";
                sql += "   denghi_ksk";
                sql += " FROM current.psdangky as ps";
                sql += " INNER JOIN current.dmbenhnhan as bn ON ps.mabn = bn.mabn";
                sql += "  where COALESCE(madvhd, '') = :madvhd";



                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;
                da = new NpgsqlDataAdapter(cmd);
                DataTable tableKham = new DataTable("benhnhan");
                da.Fill(tableKham);
                ds.Tables.Add(tableKham);


                sql = "";
                // This query and the "ketqua" query repeat those in GetTongHopKSK_HoaHoa word for
                // word, so a change made to one method does not carry over to the other.
                sql += " SELECT tencls, sttloai, stt, current.sumtext(trisobt || '\n') as trisobt";
                sql += " FROM";
                sql += " (";
                sql += " SELECT distinct tencls, sttloai, macha, stt, trisobt FROM ";
                sql += " (";
                sql += " SELECT cls.macha, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                sql += " WHERE (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";

                sql += " UNION ALL";
                sql += " SELECT cls.macha, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                sql += " ORDER BY sttloai, macha, stt ASC";

                sql += ") AS BT  GROUP BY tencls, sttloai, stt";
                sql += "  ORDER BY sttloai, stt asc";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;
                // SplitMaclsLoaiTru supplies the array here as well. An empty pMaclsLoaiTru leaves
                // the clause out, and the bound parameter then goes unused.
                cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlDbType.Array | NpgsqlDbType.Text)).Value = SplitMaclsLoaiTru(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable tableCls = new DataTable("cls");
                da.Fill(tableCls);
                ds.Tables.Add(tableCls);



                sql = "";
                sql += " SELECT mabn, makb, tencls, ketqua FROM ";
                sql += " (";
                sql += " SELECT cls.macha, xn.mabn, xn.makb, xn.macls, cls.tencls, cls.dvt, xn.trisobt, cls.maloai, xn.batthuong, xn.ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_psmotaxn + " AS xn ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON xn.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS lcls ON xn.maloai = lcls.maloai ";
                sql += " where (xn.mabn||xn.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";

                sql += " UNION ALL";
                sql += " SELECT cls.macha, cd.mabn, cd.makb, cd.macls, cls.tencls, cls.dvt, cls.trisobt, cls.maloai, 0 as batthuong, cd.ketluan_plaintext as ketqua, ";
                sql += "        lcls.tenloai, cls.stt, lcls.stt as sttloai";
                sql += " FROM " + ClsTableName.tbl_c_pskhamha + " as cd ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmcls + " as cls ON cd.macls = cls.macls ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " as lcls ON cls.maloai = lcls.maloai ";
                sql += " where (cd.mabn||cd.makb) in (select mabn || makb from current.psdangky";
                sql += "                              where COALESCE(madvhd, '') = :madvhd)";
                if (pMaclsLoaiTru != "") sql += "   AND cls.macls::text <> ALL(:maclsloaitru)";
                sql += " ) as CLS";
                sql += " ORDER BY sttloai, stt ASC";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("madvhd", NpgsqlDbType.Varchar)).Value = pMadvhd;
                cmd.Parameters.Add(new NpgsqlParameter("maclsloaitru", NpgsqlDbType.Array | NpgsqlDbType.Text)).Value = SplitMaclsLoaiTru(pMaclsLoaiTru);
                da = new NpgsqlDataAdapter(cmd);
                DataTable tableCtCls = new DataTable("ketqua");
                da.Fill(tableCtCls);
                ds.Tables.Add(tableCtCls);
            }
            catch (NpgsqlException ex)
            {
                throw ex;

            }
            return ds;
        }
    }
}
