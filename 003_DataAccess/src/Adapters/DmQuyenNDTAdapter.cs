/*
 * Reads and writes two PostgreSQL tables through Npgsql: range rows in tbl_dmquyenndt, each keyed
 * by kyhieu and quyen with a tuso..denso number range and a current number sohientai, and numbered
 * rows in tbl_c_nghiduongthai, keyed by quyen, kyhieu and sophieu and soft-deleted through a xoa
 * flag. The range-row methods list active ranges, test whether a key or number exists or falls
 * outside its range, and add, edit, retire or delete ranges. The numbered-row methods find,
 * insert, update, soft-delete and revive rows and suggest the next number, and inserting a row
 * also moves the range row's sohientai. Each write runs in its own transaction on the shared
 * connection and is rolled back on a database error before the exception is rethrown. Every call
 * overwrites the instance's sql, cmd, da, dt and trans fields, so calls on one instance must not
 * overlap.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using DataAccess.Entities;
using LibraryApp;

namespace DataAccess.Adapters
{
    /// <summary>
    /// The write methods take an IEntity that must be a DmQuyenNDT, while the methods in the BHTT
    /// region take plain values.
    /// </summary>
    public class DmQuyenNDTAdapter:PgFunctions
    {
        /// <summary>
        /// Holds the reference ClsConnection.conn had when this instance was created.
        /// BeginTransaction does not open the connection, so it must already be open before any
        /// write method is called.
        /// </summary>
        private NpgsqlConnection conn = ClsConnection.conn;
        /// <summary>
        /// These fields are scratch state shared by all methods: each call rebuilds sql and
        /// replaces cmd, da, dt and trans, so a DataTable left in dt is only current until the next
        /// call.
        /// </summary>
        private NpgsqlCommand cmd;
        private NpgsqlDataAdapter da;
        private DataTable dt;
        private NpgsqlTransaction trans;
        private string sql;
        /// <summary>
        /// Set from the IEntity argument of each entity-based method. The cast throws
        /// InvalidCastException for any other entity type.
        /// </summary>
        private DmQuyenNDT dmquyenndt;
        /// <summary>
        /// bsConn, inherited from PgFunctions, gets the same shared connection as conn. The read
        /// methods in the BHTT region use bsConn, and all other methods use conn.
        /// </summary>
        public DmQuyenNDTAdapter()
        {
            bsConn = ClsConnection.conn;
        }
		
        /// <summary>
        /// Lists range rows not retired by NgungSuDung (ngungsd NULL or 0), together with derived
        /// counts. Rows that are identical in all five grouped columns collapse into one.
        /// </summary>
        public DataTable GetQuyenNDT()
        {
            dt = new DataTable();
            sql = "";
			// tong counts the numbers in the inclusive range: tuso '000001' and denso '000050'
			// give 50 - 1 + 1 = 50. The NUMERIC casts make the text columns subtract as numbers,
			// and a non-numeric value makes the whole query fail.
			sql += " SELECT bl.kyhieu, bl.quyen, bl.tuso, bl.denso, (bl.denso::NUMERIC - bl.tuso::NUMERIC + 1) as tong, ";
            // soluongton is the count left after sohientai, which counts as already used: denso 50
            // with sohientai '000010' gives 40.
            sql += "        bl.sohientai as sohientai, (bl.denso::NUMERIC - bl.sohientai::NUMERIC) as soluongton, ";
            // Joins the two key parts, so 'AB' and '01' give 'AB_01'. In PostgreSQL a NULL in
            // either part makes the result NULL.
            sql += "        (bl.kyhieu ||'_'|| bl.quyen) as kyhieu_quyen";
            sql = sql + "  FROM " + ClsTableName.tbl_dmquyenndt + " as bl ";
			sql += "  WHERE COALESCE(bl.ngungsd, 0) = 0";
			sql += "  GROUP BY bl.kyhieu, bl.quyen, bl.tuso, bl.denso, bl.sohientai ";
			sql += "  ORDER BY kyhieu, quyen ";
            cmd = new NpgsqlCommand(sql, conn);
            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;

            try
            {
                // Fill opens the connection itself when it is closed and closes it again
                // afterwards.
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return dt;
        }
        /// <summary>
        /// Returns true when a live (xoa = 0) numbered row has this quyen, kyhieu and sophieu.
        /// Soft-deleted rows are ignored here, and SoPhieuXoaExists handles them. LIMIT 1 is enough
        /// because only presence matters.
        /// </summary>
        public bool SoPhieuExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            dt = new DataTable();
            bool f = false;

            sql = "";
            sql += " SELECT    om.sophieu ";
            sql = sql + " FROM      " + ClsTableName.tbl_c_nghiduongthai + " as om ";
            sql += " WHERE     om.quyen = :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql += "   AND     om.sophieu = :sophieu ";
            sql += "   AND     om.xoa = 0 ";
            sql += " LIMIT 1 ";
            cmd = new NpgsqlCommand(sql, conn);
            // A null argument is sent as an empty string, so it only matches rows stored with ''.
            cmd.Parameters.AddWithValue("quyen", pQuyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", pKyHieu ?? "");
            cmd.Parameters.AddWithValue("sophieu", pSoPhieu ?? "");
            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;

            try
            {
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    f = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return f;
        }
        /// <summary>
        /// Returns true when the number lies outside the range of a range row with this quyen and
        /// kyhieu and sudung = 1, so true means out of range. For example, with tuso 1 and denso
        /// 50, a sophieu of 51 or 0 gives true and 25 gives false. An unknown key, or a row whose
        /// sudung is not 1, also gives false.
        /// </summary>
        public bool KtSoPhieu(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            dt = new DataTable();
            bool f = false;

            sql = "";
            sql += " SELECT    quyen ";
            sql = sql + " FROM      " + ClsTableName.tbl_dmquyenndt;
            sql += " WHERE     quyen = :quyen";
            sql += "   AND     kyhieu = :kyhieu ";
            // The comparison is numeric, so '000025' and '25' are treated the same. A sophieu that
            // is not a number makes PostgreSQL reject the cast, and the exception is rethrown.
            sql += "   AND     ( (tuso::NUMERIC) > (:sophieu::NUMERIC) OR (denso::NUMERIC) < (:sophieu::NUMERIC)) ";
            sql += "   AND     sudung = 1";
            cmd = new NpgsqlCommand(sql, conn);
            // Unlike the other lookups, these arguments are not replaced with '' when they are
            // null.
            cmd.Parameters.AddWithValue("quyen", pQuyen);
            cmd.Parameters.AddWithValue("kyhieu", pKyHieu);
            cmd.Parameters.AddWithValue("sophieu", pSoPhieu);
            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;

            try
            {
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    f = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return f;
        }
        /// <summary>
        /// Returns true when any range row has this quyen and kyhieu, whether or not it is retired
        /// and whatever sudung holds. The comparison is case-sensitive, so a lowercase argument
        /// does not match a row that LuuThem stored in upper case.
        /// </summary>
        public bool QuyenNDTExists(string pQuyen, string pKyHieu)
        {
            dt = new DataTable();
            bool f = false;

            sql = "";
            sql += " SELECT    om.quyen, om.kyhieu ";
            sql = sql + " FROM      " + ClsTableName.tbl_dmquyenndt + "  as om ";
            sql += " WHERE     om.quyen = :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql += " LIMIT 1 ";
            cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("quyen", pQuyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", pKyHieu ?? "");
            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;

            try
            {
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    f = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return f;
        }
		/// <summary>
		/// Counterpart of SoPhieuExists for soft-deleted rows (xoa = 1), as left by DelPhieuNghiDt.
		/// SuDungLai can bring such a number back under the same quyen, kyhieu and sophieu. There
		/// is no LIMIT, but only whether any row came back matters.
		/// </summary>
		public bool SoPhieuXoaExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            dt = new DataTable();
            bool f = false;

            sql = "";
            sql += " SELECT    no.sophieu ";
            sql = sql + " FROM      " + ClsTableName.tbl_c_nghiduongthai + " as no ";
            sql += " WHERE     no.quyen = :quyen ";
            sql += "   AND     no.kyhieu = :kyhieu ";
            sql += "   AND     no.sophieu = :sophieu ";
            sql += "   AND     no.xoa = 1";
            cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("quyen", pQuyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", pKyHieu ?? "");
            cmd.Parameters.AddWithValue("sophieu", pSoPhieu ?? "");
            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;

            try
            {
                da.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    f = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return f;
        }
        /// <summary>
        /// Hard-deletes the range rows with the entity's kyhieu and quyen, and leaves any numbered
        /// rows that carry that key untouched. NgungSuDung, by contrast, only hides the row from
        /// GetQuyenNDT.
        /// </summary>
        public void Xoa(IEntity entity)
        {
            dmquyenndt = (DmQuyenNDT)entity;
            try
            {
                // The transaction wraps a single statement, so the commit is the only point at
                // which the delete takes effect.
                trans = conn.BeginTransaction();

                sql = "";
                sql = sql + " DELETE FROM   " + ClsTableName.tbl_dmquyenndt + " ";
                sql += " WHERE     kyhieu = :kyhieu ";
                sql += "      AND  quyen = :quyen ";

                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("kyhieu", dmquyenndt.Kyhieu);
                cmd.Parameters.AddWithValue("quyen", dmquyenndt.Quyen);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Adds a range row with sudung = 1. In the database, kyhieu and quyen are stored
        /// upper-cased by UPPER, whatever case the entity holds.
        /// </summary>
        public void LuuThem(IEntity entity)
        {
            dmquyenndt = (DmQuyenNDT)entity;
            try
            {
                trans = conn.BeginTransaction();

                sql = "";
                sql = sql + " INSERT INTO " + ClsTableName.tbl_dmquyenndt + "(kyhieu, quyen, tuso, denso, sohientai, sudung) ";
                sql += " VALUES(UPPER(:kyhieu), UPPER(:quyen), :tuso, :denso, :sohientai, 1) ";

                cmd = new NpgsqlCommand(sql, conn);

                // All numbers are bound as varchar, matching the NUMERIC casts the queries apply
                // when they compare or subtract them.
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlDbType.Varchar)).Value = dmquyenndt.Kyhieu;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlDbType.Varchar)).Value = dmquyenndt.Quyen;
                cmd.Parameters.Add(new NpgsqlParameter("tuso", NpgsqlDbType.Varchar)).Value = dmquyenndt.Tuso;
                cmd.Parameters.Add(new NpgsqlParameter("denso", NpgsqlDbType.Varchar)).Value = dmquyenndt.Denso;
                // sohientai takes Tuso, not the entity's Sohientai, so a new range starts at its
                // first number. For example, tuso '000001' and denso '000050' show soluongton 49
                // in GetQuyenNDT, and GetSoBLHienTai returns tuso until a numbered row exists.
                cmd.Parameters.Add(new NpgsqlParameter("sohientai", NpgsqlDbType.Varchar)).Value = dmquyenndt.Tuso;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Changes the range and key of the range row found by Kyhieu_old and Quyen_old. sohientai
        /// and the numbered rows that carry the old key are not changed. Unlike LuuThem, the new
        /// kyhieu and quyen are stored as given, without UPPER. If the old key matches no row,
        /// nothing is updated and no error is raised.
        /// </summary>
        public void LuuChinh(IEntity entity)
        {
            dmquyenndt = (DmQuyenNDT)entity;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " UPDATE    " + ClsTableName.tbl_dmquyenndt + " ";
                sql += " SET       tuso = :tuso, ";
                sql += "           denso = :denso, ";
                sql += "           kyhieu = :kyhieu, ";
                sql += "           quyen = :quyen ";
                sql += " WHERE     kyhieu = :kyhieu_old ";
                sql += "      AND  quyen = :quyen_old ";

                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlDbType.Varchar)).Value = dmquyenndt.Kyhieu;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlDbType.Varchar)).Value = dmquyenndt.Quyen;
                // The old key must be the values the row was loaded with. If the key itself
                // changed, passing the new values here matches no row.
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu_old", NpgsqlDbType.Varchar)).Value = dmquyenndt.Kyhieu_old;
                cmd.Parameters.Add(new NpgsqlParameter("quyen_old", NpgsqlDbType.Varchar)).Value = dmquyenndt.Quyen_old;
                cmd.Parameters.Add(new NpgsqlParameter("tuso", NpgsqlDbType.Varchar)).Value = dmquyenndt.Tuso;
                cmd.Parameters.Add(new NpgsqlParameter("denso", NpgsqlDbType.Varchar)).Value = dmquyenndt.Denso;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Retires a range row by setting ngungsd = 1, which removes it from GetQuyenNDT. sudung is
        /// left as it is, so KtSoPhieu and GetPhieuNghiDtDefault still see the row.
        /// </summary>
        public void NgungSuDung(IEntity entity)
        {
            dmquyenndt = (DmQuyenNDT)entity;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " UPDATE " + ClsTableName.tbl_dmquyenndt + " ";
                sql += " SET  ngungsd = 1";
                sql += " WHERE kyhieu = :kyhieu ";
                sql += "  AND  quyen = :quyen ";

                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("kyhieu", dmquyenndt.Kyhieu);
                cmd.Parameters.AddWithValue("quyen", dmquyenndt.Quyen);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        #region"MODULE BHTT"
        /// <summary>
        /// Brings back a number in place. It rewrites the numbered row's dates, reason and
        /// identifying fields, and clears its deletion with xoa = 0, ngayxoa NULL and ghichu ''.
        /// Unlike InsPhieuNghiDt, it leaves madv and tenmay alone and does not touch the range
        /// row's sudung or sohientai.
        /// </summary>
        public void SuDungLai(string pMabn, string pMakb, string pQuyen,
                string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict,
                string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
                string pMaThe, int pNamSinh, string pSoBhxh,string pManv,
                string pMadd,string pMaba, string pIdDienBien, int pTuanThai)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " UPDATE " + ClsTableName.tbl_c_nghiduongthai;
                // ngaylap takes the database server's current local time rather than a value from
                // the caller, unlike InsPhieuNghiDt and UpdPhieuNghiDt.
                sql += " SET ngaylap = LOCALTIMESTAMP,";
                sql += "     thangkt = :thangkt,";
                sql += "     namkt = :namkt,";
                sql += "     noict = :noict,";
                sql += "     lydo = :lydo,";
                sql += "     songay = :songay,";
                sql += "     tungay = :tungay,";
                sql += "     denngay = :denngay,";
                sql += "     xoa = 0,";
                sql += "     ngayxoa = null,";
                sql += "     ghichu = '',";
                sql += "     mathe = :mathe,";
                sql += "     namsinh = :namsinh,";
                sql += "     sobhxh = :sobhxh,";
                sql += "     manv = :manv,";
                sql += "     mabn = :mabn,";
                sql += "     makb = :makb,";
                sql += "     maba = :maba,";
                sql += "     iddienbien = :iddienbien,";
                sql += "     tuanthai = :tuanthai,";
                sql += "     madd = :madd";
                // The row is matched by number alone, whatever its xoa value. mabn, makb, maba and
                // iddienbien are written from the arguments rather than used as keys.
                sql += " WHERE quyen = :quyen and kyhieu = :kyhieu and sophieu = :sophieu;";

                cmd = new NpgsqlCommand(sql, conn);
                // AddWithValue leaves Npgsql to infer each parameter type from the CLR value,
                // whereas InsPhieuNghiDt sets each type explicitly.
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("quyen", pQuyen);
                cmd.Parameters.AddWithValue("kyhieu", pKyHieu);
                cmd.Parameters.AddWithValue("thangkt", pThangkt);
                cmd.Parameters.AddWithValue("namkt", pNamkt);
                cmd.Parameters.AddWithValue("sophieu", pSoPhieu);
                cmd.Parameters.AddWithValue("noict", pNoict);
                cmd.Parameters.AddWithValue("lydo", pLydo);
                cmd.Parameters.AddWithValue("songay", pSoNgay);
                cmd.Parameters.AddWithValue("tungay", pTungay);
                cmd.Parameters.AddWithValue("denngay", pDenngay);
                cmd.Parameters.AddWithValue("mathe", pMaThe);
                cmd.Parameters.AddWithValue("namsinh", pNamSinh);
                cmd.Parameters.AddWithValue("sobhxh", pSoBhxh);
                cmd.Parameters.AddWithValue("manv", pManv);
                cmd.Parameters.AddWithValue("maba", pMaba);
                cmd.Parameters.AddWithValue("iddienbien", pIdDienBien);
                cmd.Parameters.AddWithValue("tuanthai", pTuanThai);
                cmd.Parameters.AddWithValue("madd", pMadd);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Returns the numbered row with the latest ngaylap whose quyen appears in a range row with
        /// sudung = 1, or null when none matches. Soft-deleted rows are not excluded, and the
        /// subquery compares quyen only, not kyhieu.
        /// </summary>
        public DataRow GetPhieuNghiDtDefault(string pMadv)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql = sql + " select quyen, kyhieu, sophieu from " + ClsTableName.tbl_c_nghiduongthai;
                sql = sql + " where ";
                sql = sql + " quyen in (select quyen from "+ ClsTableName.tbl_dmquyenndt + " where sudung = 1 )";

                // An empty pMadv drops the madv filter, so the latest row across all madv values
                // is returned. The parameter below is added under the same test so the SQL and the
                // parameter list stay in step.
                if (pMadv != "")
                {
                    sql += " and madv = :madv ";
                }

                sql += " order by ngaylap desc";
                sql += " limit 1";

                cmd = new NpgsqlCommand(sql, bsConn);
                if (pMadv != "")
                {
                    cmd.Parameters.AddWithValue("madv", pMadv);
                }
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) return dt.Rows[0];
                return null;
            }
            catch (NpgsqlException ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Suggests the next number for the entity's quyen and kyhieu. The maximum includes
        /// soft-deleted rows, so a number deleted through DelPhieuNghiDt is not suggested again by
        /// this method.
        /// </summary>
        public string GetSoBLHienTai(IEntity entity)
        {
            int siNumberPad;
            string sPhieuIn;
            dmquyenndt = (DmQuyenNDT)entity;
            dt = new DataTable();

            sPhieuIn = "";
            sql = "";
            // sophieu is cast to NUMERIC so that '10' ranks above '9'. A non-numeric sophieu in
            // the matched rows makes the query fail.
            sql += " SELECT    MAX(om.sophieu::NUMERIC) ";
            sql = sql + " FROM      " + ClsTableName.tbl_c_nghiduongthai + " as om ";
            sql += " WHERE     om.quyen =  :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql = sql ?? "";
            cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("quyen", dmquyenndt.Quyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", dmquyenndt.Kyhieu ?? "");
            // With no matching rows, MAX yields NULL. That arrives as DBNull, which ToString turns
            // into ''.
            sPhieuIn = cmd.ExecuteScalar()?.ToString() ?? "";

            // When no numbered row exists yet, the entity's Sohientai is returned as it is,
            // without adding one. When Sohientai is '', Tuso is returned instead. After LuuThem,
            // both hold the first number.
            if (sPhieuIn == "")
            {
                sPhieuIn = (dmquyenndt.Sohientai != "") ? dmquyenndt.Sohientai : dmquyenndt.Tuso;
            }
            else
            {
                // The pad width comes from the setting nghiom.sophieu and is clamped to the range
                // 6 to 10. A setting that is not an integer makes Convert.ToInt32 throw.
                siNumberPad = Convert.ToInt32(ClsThamSo.GetThamSo("nghiom.sophieu"));
                if (siNumberPad > 10) siNumberPad = 10;
                else if (siNumberPad < 6) siNumberPad = 6;
                // For example, a maximum of 41 with width 8 gives '00000042', and a setting of 4
                // is raised to 6, giving '000042'. PadLeft never truncates, so 12345678901 plus
                // one stays at 11 digits.
                sPhieuIn = (Convert.ToInt64(sPhieuIn) + 1).ToString().PadLeft(siNumberPad, '0');
            }
            return sPhieuIn;
        }
        /// <summary>
        /// Returns every column of a live numbered row for this mabn, makb, maba and iddienbien, or
        /// null. With several matches the first returned row is used, and since there is no ORDER
        /// BY, which row that is can vary.
        /// </summary>
        public DataRow GetPhieuNghiDt(string pMaBn, string pMaKb, string pMaba, string pIdDienBien)
        {
            dt = new DataTable();
            try
            {
                sql= "";
                sql = sql + " select * from " + ClsTableName.tbl_c_nghiduongthai;
                sql += " where mabn = :mabn ";
                sql += " and makb = :makb ";
                // COALESCE lets an empty-string argument match rows where maba or iddienbien is
                // NULL.
                sql += " and COALESCE(maba, '') = :maba ";
                sql += " and COALESCE(iddienbien, '') = :iddienbien ";
                sql += " and xoa = 0 ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                cmd.Parameters.AddWithValue("maba", pMaba);
                cmd.Parameters.AddWithValue("iddienbien", pIdDienBien);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) return dt.Rows[0];
                return  null;
            }
            catch (NpgsqlException ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Returns ngaylap of a live numbered row for this mabn and makb as a raw object: null when
        /// no row matches, DBNull when the column is NULL, and otherwise the first row's value.
        /// maba and iddienbien are not considered.
        /// </summary>
        public object GetNgayLap(string pMaBn, string pMaKb)
        {
            try
            {
                sql = "";
                sql = sql + " select ngaylap from " + ClsTableName.tbl_c_nghiduongthai;
                sql += " where mabn = :mabn and makb = :makb and xoa = 0 ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                return  cmd.ExecuteScalar();
            }
            catch (NpgsqlException ex)
            {
                throw (ex);
            }
        }
        /// <summary>
        /// Issues a number. It inserts a live numbered row (xoa = 0) and, in the same command and
        /// transaction, marks the range row as in use and records the number as its sohientai, so
        /// either both statements take effect or neither does.
        /// </summary>
        public void InsPhieuNghiDt(DateTime pNgaylv, string pMabn, string pMakb, string pQuyen,
                string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict,
                string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
                string pMaThe, int pNamSinh, string pMaDv, string pTenMay,
                string pSoBhxh, string pManv, string pMadd ,string pMaba, string pIdDienBien, int pTuanThai)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " INSERT INTO " + ClsTableName.tbl_c_nghiduongthai + " (mabn, makb, quyen, kyhieu, ngaylap, thangkt, namkt,";
                sql += "                             sophieu, noict, lydo, songay, tungay, denngay, xoa, mathe, namsinh, madv, tenmay,";
                sql += "                             sobhxh, manv, madd, maba, iddienbien, tuanthai) ";
                sql += " VALUES(:mabn, :makb, :quyen, :kyhieu, :ngaylap, :thangkt, :namkt,";
                sql += "                             :sophieu, :noict, :lydo, :songay, :tungay, :denngay, 0, :mathe, :namsinh, :madv, :tenmay,";
                sql += "                             :sobhxh, :manv, :madd, :maba, :iddienbien, :tuanthai); ";
                // sohientai is overwritten with this number whatever it held before. Issuing 5
                // after 12 therefore moves it back, and with denso 50 soluongton in GetQuyenNDT
                // rises from 38 to 45.
                sql = sql + " update " + ClsTableName.tbl_dmquyenndt;
                sql += " set sudung = 1, sohientai = :sophieu";
                sql += " where quyen=:quyen and kyhieu=:kyhieu;";

                cmd = new NpgsqlCommand(sql, conn);
                // Both statements use the same quyen, kyhieu and sophieu parameters, so each of
                // those values is bound only once.
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlDbType.Varchar)).Value = pKyHieu;
                cmd.Parameters.Add(new NpgsqlParameter("ngaylap", NpgsqlDbType.Timestamp)).Value = pNgaylv;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangkt;
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamkt;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlDbType.Varchar)).Value = pSoPhieu;
                cmd.Parameters.Add(new NpgsqlParameter("noict", NpgsqlDbType.Varchar)).Value = pNoict;
                cmd.Parameters.Add(new NpgsqlParameter("lydo", NpgsqlDbType.Varchar)).Value = pLydo;
                cmd.Parameters.Add(new NpgsqlParameter("songay", NpgsqlDbType.Integer)).Value = pSoNgay;
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTungay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenngay;
                cmd.Parameters.Add(new NpgsqlParameter("mathe", NpgsqlDbType.Varchar)).Value = pMaThe;
                cmd.Parameters.Add(new NpgsqlParameter("namsinh", NpgsqlDbType.Integer)).Value = pNamSinh;
                cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlDbType.Varchar)).Value = pMaDv;
                cmd.Parameters.Add(new NpgsqlParameter("tenmay", NpgsqlDbType.Varchar)).Value = pTenMay;
                cmd.Parameters.Add(new NpgsqlParameter("sobhxh", NpgsqlDbType.Varchar)).Value = pSoBhxh;
                cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlDbType.Varchar)).Value = pManv;
                cmd.Parameters.Add(new NpgsqlParameter("madd", NpgsqlDbType.Varchar)).Value = pMadd;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("iddienbien", NpgsqlDbType.Varchar)).Value = pIdDienBien;
                cmd.Parameters.Add(new NpgsqlParameter("tuanthai", NpgsqlDbType.Integer)).Value = pTuanThai;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Rewrites the live numbered row for this mabn, makb, maba and iddienbien with the given
        /// values. Unlike InsPhieuNghiDt, it leaves the range row's sudung and sohientai alone,
        /// even when quyen, kyhieu or sophieu change. If several live rows match, all of them are
        /// updated.
        /// </summary>
        public void UpdPhieuNghiDt(DateTime pNgaylv, string pMabn, string pMakb, string pQuyen,
                string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict,
                string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
                string pMaThe, int pNamSinh, string pMaDv, string pTenMay,
                string pSoBhxh, string pManv, string pMadd ,string pMaba, string pIdDienBien, int pTuanThai)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " UPDATE " + ClsTableName.tbl_c_nghiduongthai;
                // ngaylap comes from the caller here, whereas SuDungLai uses the server clock.
                sql += " SET ngaylap = :ngaylap,";
                sql += "     thangkt = :thangkt,";
                sql += "     namkt = :namkt,";
                sql += "     noict = :noict,";
                sql += "     lydo = :lydo,";
                sql += "     songay = :songay,";
                sql += "     tungay = :tungay,";
                sql += "     denngay = :denngay,";
                sql += "     mathe = :mathe,";
                sql += "     namsinh = :namsinh,";
                sql += "     sobhxh = :sobhxh,";
                sql += "     manv = :manv,";
                sql += "     tenmay = :tenmay,";
                sql += "     madv = :madv,";
                sql += "     quyen = :quyen,";
                sql += "     kyhieu = :kyhieu,";
                sql += "     sophieu = :sophieu,";
                sql += "     tuanthai = :tuanthai,";
                sql += "     madd = :madd";
                // COALESCE makes a NULL maba or iddienbien match an empty-string argument, as in
                // the lookup in GetPhieuNghiDt, and only the live certificate is updated. The
                // certificate number and book can be changed by this update.
                sql += " WHERE mabn = :mabn and makb = :makb and COALESCE(maba, '') = :maba and COALESCE(iddienbien, '') = :iddienbien and xoa = 0";

                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlDbType.Varchar)).Value = pKyHieu;
                cmd.Parameters.Add(new NpgsqlParameter("ngaylap", NpgsqlDbType.Timestamp)).Value = pNgaylv;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangkt;
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamkt;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlDbType.Varchar)).Value = pSoPhieu;
                cmd.Parameters.Add(new NpgsqlParameter("noict", NpgsqlDbType.Varchar)).Value = pNoict;
                cmd.Parameters.Add(new NpgsqlParameter("lydo", NpgsqlDbType.Varchar)).Value = pLydo;
                cmd.Parameters.Add(new NpgsqlParameter("songay", NpgsqlDbType.Integer)).Value = pSoNgay;
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlDbType.Date)).Value = pTungay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlDbType.Date)).Value = pDenngay;
                cmd.Parameters.Add(new NpgsqlParameter("mathe", NpgsqlDbType.Varchar)).Value = pMaThe;
                cmd.Parameters.Add(new NpgsqlParameter("namsinh", NpgsqlDbType.Integer)).Value = pNamSinh;
                cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlDbType.Varchar)).Value = pMaDv;
                cmd.Parameters.Add(new NpgsqlParameter("tenmay", NpgsqlDbType.Varchar)).Value = pTenMay;
                cmd.Parameters.Add(new NpgsqlParameter("sobhxh", NpgsqlDbType.Varchar)).Value = pSoBhxh;
                cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlDbType.Varchar)).Value = pManv;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("iddienbien", NpgsqlDbType.Varchar)).Value = pIdDienBien;
                cmd.Parameters.Add(new NpgsqlParameter("madd", NpgsqlDbType.Varchar)).Value = pMadd;
                cmd.Parameters.Add(new NpgsqlParameter("tuanthai", NpgsqlDbType.Integer)).Value = pTuanThai;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        /// <summary>
        /// Soft-deletes by setting xoa = 1 and stamping ngayxoa with the server's local time. The
        /// row stays, so SoPhieuXoaExists finds it, SuDungLai can revive it and GetSoBLHienTai
        /// still counts it. Unlike UpdPhieuNghiDt, iddienbien is not part of the match, and a row
        /// with this key that is already deleted gets a fresh ngayxoa.
        /// </summary>
        public void DelPhieuNghiDt(string pMabn, string pMakb, string pMaba, string pQuyen,
            string pKyHieu, string pSoPhieu)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql = sql + " UPDATE " + ClsTableName.tbl_c_nghiduongthai;
                sql += " SET xoa = 1, ngayxoa  = LOCALTIMESTAMP";
                sql += " WHERE mabn = :mabn and makb = :makb and COALESCE(maba, '') = :maba and quyen = :quyen and kyhieu = :kyhieu and sophieu = :sophieu";

                // Every value is bound as varchar, so maba must be passed as '' rather than null
                // to match rows where it is NULL through the COALESCE.
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlDbType.Varchar)).Value = pKyHieu;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlDbType.Varchar)).Value = pSoPhieu;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw (ex);
            }
        }
        #endregion

    }
}
