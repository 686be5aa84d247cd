/*
 * Reads and writes PostgreSQL data through Npgsql for dmquyenno books, the nghiom rows numbered
 * from them, and khaibaoyte rows, all on one shared connection taken from ClsConnection. Book
 * methods list the active books, check whether a book or a sophieu exists, test a number against a
 * book's range, and work out the current or next number, padded to a width read from ClsThamSo.
 * Each write runs in its own transaction, and nghiom and khaibaoyte deletes are soft: they set xoa
 * = 1 and stamp ngayxoa, while SuDungLai turns a deleted nghiom row back into a live one. The
 * command, adapter, table, SQL and transaction fields are overwritten by every call, so they only
 * describe the latest call.
 */
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using System;
using System.Data;
using System.Linq;

namespace DataAccess.Adapters
{
    public class DmQuyenNOAdapter : PgFunctions
    {
        /// <summary>
        /// conn and bsConn (set in the constructor) are both read from ClsConnection.conn when the
        /// adapter is built. Writes and book queries use conn, and the nghiom and khaibaoyte
        /// lookups use bsConn. Nothing in this class opens or closes the connection, so
        /// BeginTransaction and ExecuteScalar need it already open; DataAdapter.Fill opens and
        /// closes a closed connection by itself.
        /// </summary>
        private NpgsqlConnection conn = ClsConnection.conn;
        /// <summary>
        /// Scratch fields shared by all methods: each call replaces cmd, da, dt and sql, so after a
        /// call they hold that call's objects only.
        /// </summary>
        private NpgsqlCommand cmd;
        private NpgsqlDataAdapter da;
        private DataTable dt;
        /// <summary>
        /// Assigned by BeginTransaction at the start of each write; the catch blocks roll back this
        /// same transaction before rethrowing, so the statement and its commit must stay inside the
        /// try that assigned it.
        /// </summary>
        private NpgsqlTransaction trans;
        private String sql;
        /// <summary>
        /// Holds the entity last cast from IEntity; an argument of any other type makes the cast
        /// throw InvalidCastException before any SQL runs.
        /// </summary>
        private DmQuyenNO dmquyenno;

        public DmQuyenNOAdapter()
        {
            // bsConn is inherited from PgFunctions; pointing it at the shared connection lets the
            // bsConn-based queries below run on the same session as conn.
            this.bsConn = ClsConnection.conn;
        }

        /// <summary>
        /// Hàm lấy danh sách quyển nghỉ ốm
        /// </summary>
        public DataTable GetQuyenNO()
        {
            // Lists books not stopped by NgungSuDung, one row per book with counts derived from
            // its text number fields.
            dt = new DataTable();
            sql = "";
            //Lấy danh sách trong bảng dmquyenno
            sql += " SELECT bl.kyhieu, bl.quyen, bl.tuso, bl.denso, (bl.denso::NUMERIC - bl.tuso::NUMERIC + 1) as tong, ";
            // All numbers are cast to NUMERIC so zero-padded text is computed by value: tong =
            // denso - tuso + 1 and soluongton = denso - sohientai, so tuso 1, denso 50, sohientai
            // 12 give tong 50 and soluongton 38. kyhieu_quyen joins the two keys with '_', so AB
            // and 01 give AB_01.
            sql += "        bl.sohientai as sohientai, (bl.denso::NUMERIC - bl.sohientai::NUMERIC) as soluongton, ";
            sql += "        (bl.kyhieu ||'_'|| bl.quyen) as kyhieu_quyen";
            sql += "  FROM " + ClsTableName.tbl_dmquyenno + " as bl ";
            //Chỉ lấy các quyển chưa ngưng sử dụng
            sql += "  WHERE COALESCE(bl.ngungsd, 0) = 0";
            // The WHERE's COALESCE treats a null ngungsd as 0, so books never stopped are listed.
            // The GROUP BY covers every selected column, so identical book rows collapse into one.
            sql += "  GROUP BY bl.kyhieu, bl.quyen, bl.tuso, bl.denso, bl.sohientai ";
            // kyhieu and quyen are ordered as text, so a quyen of 10 sorts before 9.
            sql += "  ORDER BY kyhieu, quyen ";

            cmd = new NpgsqlCommand(sql, conn);

            da = new NpgsqlDataAdapter();
            da.SelectCommand = cmd;
            try
            {
                // A query error propagates through the rethrow; no matching books gives an empty
                // DataTable, not null.
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Kiểm tra số phiếu thỏa mãn kí hiệu quyển và quyển đã tồn tại hay chưa
        /// </summary>
        public bool SoPhieuExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            // Returns true when a live (xoa = 0) nghiom row already uses this quyen, kyhieu and
            // sophieu; LIMIT 1 is enough since only presence matters.
            dt = new DataTable();
            Boolean bln = false;
            sql = "";
            sql += " SELECT    om.sophieu ";
            sql += " FROM      " + ClsTableName.tbl_c_nghiom + " as om ";
            sql += " WHERE     om.quyen = :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql += "   AND     om.sophieu = :sophieu ";
            sql += "   AND     om.xoa = 0 ";
            sql += " LIMIT 1 ";
            cmd = new NpgsqlCommand(sql, conn);
            // Null arguments become empty strings, so they compare against '' and never match a
            // NULL column.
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
                    bln = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bln;
        }

        /// <summary>
        /// Kiểm tra số phiếu có thỏa mãn kí hiệu và quyển hay không
        /// </summary>
        public bool KtSoPhieu(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            // Returns true when some book in use (sudung = 1) with this quyen and kyhieu has the
            // number outside its tuso..denso range. Example: tuso 000001, denso 000050 and sophieu
            // 000060 give 60 > 50, a row comes back and the result is true; sophieu 000025 gives
            // false. A missing book also gives false, so false alone does not show the book
            // exists.
            dt = new DataTable();
            Boolean bln = false;
            sql = "";
            //Lấy danh sách trong bảng dmquyenno
            sql += " SELECT    quyen ";
            sql += " FROM      " + ClsTableName.tbl_dmquyenno;
            sql += " WHERE     quyen = :quyen";
            sql += "   AND     kyhieu = :kyhieu ";
            // Both bounds and the number are cast to NUMERIC so padded strings compare by value; a
            // sophieu that is not numeric makes PostgreSQL raise a cast error, which is rethrown
            // to the caller.
            sql += "   AND     ( (tuso::NUMERIC) > (:sophieu::NUMERIC) OR (denso::NUMERIC) < (:sophieu::NUMERIC)) ";
            sql += "   AND     sudung = 1";
            cmd = new NpgsqlCommand(sql, conn);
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
                    bln = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bln;
        }

        /// <summary>
        /// Kiểm tra quyển nghỉ ốm có tồn tại theo thuộc tính hay không
        /// </summary>
        public bool QuyenNOExists(string pQuyen, string pKyHieu)
        {
            // Checks only the quyen and kyhieu pair and ignores ngungsd and sudung, so a stopped
            // or unused book still counts as existing.
            dt = new DataTable();
            Boolean bln = false;
            sql = "";
            //Lấy danh sách trong bảng dmquyenno
            sql += " SELECT    om.quyen, om.kyhieu ";
            sql += " FROM      " + ClsTableName.tbl_dmquyenno + "  as om ";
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
                    bln = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bln;
        }

        /// <summary>
        /// Counterpart of SoPhieuExists for soft-deleted rows (xoa = 1, as set by DelPhieuNghiOm):
        /// true means at least one deleted row holds this number, the kind of row SuDungLai brings
        /// back. Without LIMIT every deleted copy is read, but only whether any came back affects
        /// the result.
        /// </summary>
        public bool SoPhieuXoaExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            dt = new DataTable();
            Boolean bln = false;
            sql = "";
            sql += " SELECT    no.sophieu ";
            sql += " FROM      " + ClsTableName.tbl_c_nghiom + " as no ";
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
                    bln = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bln;
        }

        #region Insert, Update, Delete

        /// <summary>
        /// Xóa quyển nghỉ ốm
        /// </summary>
        public void Xoa(IEntity entity)
        {
            // Hard-deletes the book row matching kyhieu and quyen, unlike the soft deletes used
            // for nghiom and khaibaoyte rows; nghiom rows that carry this book's keys are not
            // touched.
            dmquyenno = (DmQuyenNO)entity;
            try
            {
                // The single DELETE runs in a transaction so a failure is rolled back before the
                // exception is rethrown.
                trans = conn.BeginTransaction();
                sql = "";
                sql += " DELETE FROM   " + ClsTableName.tbl_dmquyenno + " ";
                sql += " WHERE     kyhieu = :kyhieu ";
                sql += "      AND  quyen = :quyen ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("kyhieu", dmquyenno.Kyhieu);
                cmd.Parameters.AddWithValue("quyen", dmquyenno.Quyen);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Lưu quyển nghỉ ốm khi thêm mới
        /// </summary>
        public void LuuThem(IEntity entity)
        {
            // Inserts a new book marked sudung = 1 whose sohientai starts at Tuso, so GetQuyenNO
            // shows soluongton = denso - tuso right after creation.
            dmquyenno = (DmQuyenNO)entity;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " INSERT INTO " + ClsTableName.tbl_dmquyenno + "(kyhieu, quyen, tuso, denso, sohientai, sudung) ";
                // UPPER stores kyhieu and quyen in upper case; PostgreSQL text equality is
                // case-sensitive, so later lookups must pass upper-case keys to find this row.
                sql += " VALUES(UPPER(:kyhieu), UPPER(:quyen), :tuso, :denso, :sohientai, 1) ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Kyhieu;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Quyen;
                cmd.Parameters.Add(new NpgsqlParameter("tuso", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Tuso;
                cmd.Parameters.Add(new NpgsqlParameter("denso", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Denso;
                // sohientai is bound from the entity's Tuso, not from its Sohientai.
                cmd.Parameters.Add(new NpgsqlParameter("sohientai", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Tuso;

                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                // Only NpgsqlException reaches this rollback; exceptions of other types leave the
                // method without it.
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Lưu quyển nghỉ ốm khi chỉnh sửa
        /// </summary>
        public void LuuChinh(IEntity entity)
        {
            // Rewrites tuso, denso and the key pair of the book found by Kyhieu_old and Quyen_old,
            // so the caller must fill both the old and new keys; with an unchanged key the two
            // pairs are simply equal. Values are stored as given, without the UPPER applied in
            // LuuThem, and sohientai keeps its value.
            dmquyenno = (DmQuyenNO)entity;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";

                sql += " UPDATE    " + ClsTableName.tbl_dmquyenno + " ";
                sql += " SET       tuso = :tuso, ";
                sql += "           denso = :denso, ";
                sql += "           kyhieu = :kyhieu, ";
                sql += "           quyen = :quyen ";
                // Matching on the old key is what allows renaming the book; nghiom rows still
                // carrying the old quyen and kyhieu are not updated by this statement.
                sql += " WHERE     kyhieu = :kyhieu_old ";
                sql += "      AND  quyen = :quyen_old ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Kyhieu;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Quyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu_old", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Kyhieu_old;
                cmd.Parameters.Add(new NpgsqlParameter("quyen_old", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Quyen_old;

                cmd.Parameters.Add(new NpgsqlParameter("tuso", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Tuso;
                cmd.Parameters.Add(new NpgsqlParameter("denso", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = dmquyenno.Denso;

                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Ngưng sử dụng loại quyển
        /// </summary>
        public void NgungSuDung(IEntity entity)
        {
            // Marks the book stopped with ngungsd = 1, which removes it from GetQuyenNO; sudung is
            // left as it was, so KtSoPhieu and GetPhieuNghiOmDefault still see the book.
            dmquyenno = (DmQuyenNO)entity;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE " + ClsTableName.tbl_dmquyenno + " ";
                sql += " SET  ngungsd = 1";
                sql += " WHERE kyhieu = :kyhieu ";
                sql += "  AND  quyen = :quyen ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("kyhieu", dmquyenno.Kyhieu);
                cmd.Parameters.AddWithValue("quyen", dmquyenno.Quyen);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();

                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Sử dụng lại phiếu nghỉ ốm đã xóa
        /// </summary>
        public void SuDungLai(string pMabn, string pMakb, string pQuyen, string pKyHieu, string pThangkt, string pNamkt,
        string pSoPhieu, string pNoict, string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
        string pMaThe, int pNamSinh, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien)
        {
            // Revives the nghiom row with this quyen, kyhieu and sophieu by clearing xoa and
            // ngayxoa and overwriting its patient and leave fields; ngaylap becomes the server's
            // LOCALTIMESTAMP rather than a caller value. hotencha, hotenme, madv and tenmay are
            // not in the SET list and keep their stored values, and no book's sohientai is
            // advanced here, unlike InsPhieuNghiOm.
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE current.nghiom";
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
                // ghichu is reset to an empty string rather than to null.
                sql += "     ghichu = '',";
                sql += "     mathe = :mathe,";
                sql += "     namsinh = :namsinh,";
                sql += "     sobhxh = :sobhxh,";
                sql += "     manv = :manv,";
                sql += "     mabn = :mabn,";
                sql += "     makb = :makb,";
                sql += "     maba = :maba,";
                sql += "     iddienbien = :iddienbien,";
                sql += "     madd = :madd";
                // The WHERE has no xoa test, so the row is rewritten whether or not it was
                // deleted; SoPhieuXoaExists tells whether a deleted row exists for these keys.
                sql += " WHERE quyen = :quyen and kyhieu = :kyhieu and sophieu = :sophieu;";
                cmd = new NpgsqlCommand(sql, conn);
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
                cmd.Parameters.AddWithValue("madd", pMadd);

                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        #endregion Insert, Update, Delete

        /// <summary>
        /// Returns the most recently created nghiom row by ngaylap, with only quyen, kyhieu and
        /// sophieu selected, or null when none qualifies. The subquery matches on quyen alone, so a
        /// row qualifies when any book with that quyen has sudung = 1, whatever its kyhieu, and
        /// deleted rows (xoa = 1) are not excluded.
        /// </summary>
        public DataRow GetPhieuNghiOmDefault(string pMadv)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql += " select quyen, kyhieu, sophieu from " + ClsTableName.tbl_c_nghiom;
                sql += " where ";
                sql += " quyen in (select quyen from " + ClsTableName.tbl_dmquyenno + " where sudung = 1 )";
                // An empty pMadv drops the madv filter and searches every madv; the clause and its
                // parameter are added under the same test so the command never carries an unbound
                // :madv.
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
                throw ex;
            }
        }

        /// <summary>
        /// Hàm lấy số hiện tại của quyển nghỉ ốm
        /// </summary>
        public string GetSoHienTai(IEntity entity)
        {
            // Reads the book's sohientai through MAX as NUMERIC and returns it zero-padded. When
            // no book matches, MAX yields NULL, ExecuteScalar gives DBNull whose ToString is
            // empty, and the method returns an empty string without reading the width setting.
            dmquyenno = (DmQuyenNO)entity;
            dt = new DataTable();
            string str = "";
            sql = "";
            sql += " SELECT    MAX(om.sohientai::NUMERIC) ";
            sql += " FROM      " + ClsTableName.tbl_dmquyenno + " as om ";
            sql += " WHERE     om.quyen =  :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql = sql ?? "";
            cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("quyen", dmquyenno.Quyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", dmquyenno.Kyhieu ?? "");
            str = cmd.ExecuteScalar()?.ToString() ?? "";
            if (string.IsNullOrEmpty(str) == false)
            {
                // The width comes from the nghiom.sophieu setting clamped to 6..10: a setting of 8
                // turns 42 into 00000042, 3 is raised to 6 giving 000042, and 12 is lowered to 10.
                // PadLeft never truncates, so a number longer than the width is returned whole.
                int intTrailingZero = Convert.ToInt32(ClsThamSo.GetThamSo("nghiom.sophieu"));
                if (intTrailingZero > 10) intTrailingZero = 10;
                else if (intTrailingZero < 6) intTrailingZero = 6;
                str = Convert.ToInt64(str).ToString().PadLeft(intTrailingZero, '0');
            }
            return str;
        }

        /// <summary>
        /// Proposes the next number for a book from the nghiom table: the highest sophieu stored
        /// for this quyen and kyhieu, plus one, padded like GetSoHienTai. Deleted rows are included
        /// in the MAX, so a number used by a deleted row is not proposed again.
        /// </summary>
        public string GetSoBLHienTai(IEntity entity)
        {
            dmquyenno = (DmQuyenNO)entity;
            dt = new DataTable();
            string str = "";
            sql = "";
            sql += " SELECT    MAX(om.sophieu::NUMERIC) ";
            sql += " FROM      " + ClsTableName.tbl_c_nghiom + " as om ";
            sql += " WHERE     om.quyen =  :quyen ";
            sql += "   AND     om.kyhieu = :kyhieu ";
            sql = sql ?? "";
            cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("quyen", dmquyenno.Quyen ?? "");
            cmd.Parameters.AddWithValue("kyhieu", dmquyenno.Kyhieu ?? "");
            str = cmd.ExecuteScalar()?.ToString() ?? "";
            // nếu str rỗng thì lấy theo sổ nghỉ ốm đã chọn
            if (string.IsNullOrEmpty(str))
            {
                // With no nghiom rows yet for the book, the entity's Sohientai is returned, or its
                // Tuso when Sohientai is an empty string; this value is neither incremented nor
                // padded.
                str = dmquyenno.Sohientai != ""
                    ? dmquyenno.Sohientai
                    : dmquyenno.Tuso;
            }
            else
            {
                int intTrailingZero = Convert.ToInt32(ClsThamSo.GetThamSo("nghiom.sophieu"));
                if (intTrailingZero > 10) intTrailingZero = 10;
                else if (intTrailingZero < 6) intTrailingZero = 6;
                // Example: a MAX of 41 with width 6 returns 000042; a MAX of 999999 returns
                // 1000000, seven digits, because PadLeft does not cut.
                str = (Convert.ToInt64(str) + 1).ToString().PadLeft(intTrailingZero, '0');
            }
            return str;
        }

        /// <summary>
        /// Looks up the live nghiom row for mabn and makb; COALESCE turns null maba and iddienbien
        /// into '', so passing '' for either matches rows where that column is null or empty. Only
        /// the first row is returned when several match, and null when none do.
        /// </summary>
        public DataRow GetPhieuNghiOm(string pMaBn, string pMaKb, string pMaba, string pIdDienBien)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql += " select * from current.nghiom";
                sql += " where mabn = :mabn ";
                sql += " and makb = :makb ";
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
                return null;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns ngaylap of the first live nghiom row for mabn and makb as an object;
        /// ExecuteScalar gives null when no row matches and DBNull when the column is null, so
        /// callers must test both. maba and iddienbien are not part of this filter.
        /// </summary>
        public object GetNgayLap(string pMaBn, string pMaKb)
        {
            try
            {
                sql = "";
                sql += " select ngaylap from current.nghiom";
                sql += " where mabn = :mabn and makb = :makb and xoa = 0 ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                return cmd.ExecuteScalar();
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends two statements in one command under one transaction: the INSERT of a live nghiom
        /// row (xoa fixed at 0) and an UPDATE setting sudung = 1 and sohientai on the book with the
        /// same quyen and kyhieu. They commit together or roll back together, which keeps the
        /// book's counter in step with the rows issued from it.
        /// </summary>
        public void InsPhieuNghiOm(DateTime pNgaylv, string pMabn, string pMakb, string pQuyen, string pKyHieu, string pThangkt, string pNamkt,
        string pSoPhieu, string pNoict, string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
        string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pHoTenCha, string pHoTenMe, string pSoBhxh,
        string pManv, string pMadd, string pMaba, string pIdDienBien, string pSoPhieuTrenQuyen)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " INSERT INTO current.nghiom (mabn, makb, quyen, kyhieu, ngaylap, thangkt, namkt,";
                sql += "                             sophieu, noict, lydo, songay, tungay, denngay, xoa, mathe, namsinh, madv, tenmay,";
                sql += "                             hotencha, hotenme, sobhxh, manv, madd, maba, iddienbien) ";
                sql += " VALUES(:mabn, :makb, :quyen, :kyhieu, :ngaylap, :thangkt, :namkt,";
                sql += "                             :sophieu, :noict, :lydo, :songay, :tungay, :denngay, 0, :mathe, :namsinh, :madv, :tenmay,";
                sql += "                             :hotencha, :hotenme, :sobhxh, :manv, :madd, :maba, :iddienbien); ";

                // :quyen and :kyhieu are bound once and used by both statements; if no book
                // matches, the UPDATE changes nothing and the INSERT still commits.
                sql += " update " + ClsTableName.tbl_dmquyenno;
                sql += " set sudung = 1, sohientai = :sophieutrenquyen";
                sql += " where quyen=:quyen and kyhieu=:kyhieu;";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pKyHieu;
                // ngaylap is the caller's pNgaylv as given, whereas SuDungLai uses the server
                // clock.
                cmd.Parameters.Add(new NpgsqlParameter("ngaylap", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pNgaylv;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangkt;
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamkt;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoPhieu;
                // The book's sohientai takes pSoPhieuTrenQuyen, a separate argument from the
                // pSoPhieu stored on the row, so the two values can differ.
                cmd.Parameters.Add(new NpgsqlParameter("sophieutrenquyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoPhieuTrenQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("noict", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNoict;
                cmd.Parameters.Add(new NpgsqlParameter("lydo", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pLydo;
                cmd.Parameters.Add(new NpgsqlParameter("songay", NpgsqlTypes.NpgsqlDbType.Integer)).Value = pSoNgay;
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTungay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenngay;
                cmd.Parameters.Add(new NpgsqlParameter("mathe", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaThe;
                cmd.Parameters.Add(new NpgsqlParameter("namsinh", NpgsqlTypes.NpgsqlDbType.Integer)).Value = pNamSinh;
                cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaDv;
                cmd.Parameters.Add(new NpgsqlParameter("tenmay", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pTenMay;
                cmd.Parameters.Add(new NpgsqlParameter("hotencha", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pHoTenCha;
                cmd.Parameters.Add(new NpgsqlParameter("hotenme", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pHoTenMe;
                cmd.Parameters.Add(new NpgsqlParameter("sobhxh", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoBhxh;
                cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pManv;
                cmd.Parameters.Add(new NpgsqlParameter("madd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadd;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("iddienbien", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pIdDienBien;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the live nghiom row found by mabn, makb, maba and iddienbien (null columns
        /// matching ''), including its quyen, kyhieu and sophieu, so a row can move to another book
        /// or number. No book's sohientai changes, and if several live rows share these keys all of
        /// them are updated.
        /// </summary>
        public void UpdPhieuNghiOm(DateTime pNgaylv, string pMabn, string pMakb, string pQuyen, string pKyHieu, string pThangkt, string pNamkt,
        string pSoPhieu, string pNoict, string pLydo, int pSoNgay, DateTime pTungay, DateTime pDenngay,
        string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pHoTenCha, string pHoTenMe, string pSoBhxh,
        string pManv, string pMadd, string pMaba, string pIdDienBien)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE current.nghiom";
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
                sql += "     hotencha = :hotencha,";
                sql += "     hotenme = :hotenme,";
                sql += "     sobhxh = :sobhxh,";
                sql += "     manv = :manv,";
                sql += "     tenmay = :tenmay,";
                sql += "     madv = :madv,";
                sql += "     quyen = :quyen,";
                sql += "     kyhieu = :kyhieu,";
                sql += "     sophieu = :sophieu,";
                sql += "     madd = :madd";
                // xoa = 0 keeps deleted rows out of the update, so a deleted row must first be
                // revived through SuDungLai.
                sql += " WHERE mabn = :mabn and makb = :makb and COALESCE(maba, '') = :maba and COALESCE(iddienbien, '') = :iddienbien and xoa = 0";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pKyHieu;
                cmd.Parameters.Add(new NpgsqlParameter("ngaylap", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pNgaylv;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangkt;
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNamkt;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoPhieu;
                cmd.Parameters.Add(new NpgsqlParameter("noict", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pNoict;
                cmd.Parameters.Add(new NpgsqlParameter("lydo", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pLydo;
                cmd.Parameters.Add(new NpgsqlParameter("songay", NpgsqlTypes.NpgsqlDbType.Integer)).Value = pSoNgay;
                cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTungay;
                cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenngay;
                cmd.Parameters.Add(new NpgsqlParameter("mathe", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaThe;
                cmd.Parameters.Add(new NpgsqlParameter("namsinh", NpgsqlTypes.NpgsqlDbType.Integer)).Value = pNamSinh;
                cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaDv;
                cmd.Parameters.Add(new NpgsqlParameter("tenmay", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pTenMay;
                cmd.Parameters.Add(new NpgsqlParameter("hotencha", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pHoTenCha;
                cmd.Parameters.Add(new NpgsqlParameter("hotenme", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pHoTenMe;
                cmd.Parameters.Add(new NpgsqlParameter("sobhxh", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoBhxh;
                cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pManv;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("iddienbien", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pIdDienBien;
                cmd.Parameters.Add(new NpgsqlParameter("madd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMadd;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes by setting xoa = 1 and ngayxoa to the server's LOCALTIMESTAMP; the row
        /// stays in the table, where SoPhieuXoaExists can find it and SuDungLai can revive it. The
        /// filter has no iddienbien or xoa term, so a matching row that is already deleted gets a
        /// new ngayxoa.
        /// </summary>
        public void DelPhieuNghiOm(string pMabn, string pMakb, string pMaba, string pQuyen, string pKyHieu, string pSoPhieu)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE current.nghiom";
                sql += " SET xoa = 1, ngayxoa  = LOCALTIMESTAMP";
                sql += " WHERE mabn = :mabn and makb = :makb and COALESCE(maba, '') = :maba and quyen = :quyen and kyhieu = :kyhieu and sophieu = :sophieu";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("maba", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaba;
                cmd.Parameters.Add(new NpgsqlParameter("quyen", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pQuyen;
                cmd.Parameters.Add(new NpgsqlParameter("kyhieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pKyHieu;
                cmd.Parameters.Add(new NpgsqlParameter("sophieu", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoPhieu;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        #region Khai bao y te

        /// <summary>
        /// Lists non-deleted khaibaoyte rows for a period joined with patient and place names; the
        /// INNER JOIN drops rows with no matching dmbenhnhan row, while the LEFT JOINs keep rows
        /// whose country, province or district is missing.
        /// </summary>
        public DataTable GetPhieuKhaiBaoYTe(DateTime pTuNgay, DateTime pDenNgay, bool pBcQui, bool pTheoGio)
        {
            dt = new DataTable();
            try
            {
                string strSql = "";
                strSql += " SELECT ct.mabn, ct.makb, ct.ngaylap, (bn.holot || ' ' || bn.ten) as hoten, ";
                // gioitinh 1 gives 'Nam' and any other value, null included, gives 'Nữ'; each flag
                // below equal to 1 becomes 'X' and anything else becomes ''.
                strSql += " (case when gioitinh = 1 then 'Nam' else 'Nữ' end) as gioitinh, qg.tenqg as quoctich,";
                strSql += " bn.ngaysinh as namsinh, bn.diachi, bn.dienthoai,";
                // PostgreSQL's || yields null when either side is null, so ngoaitinh and
                // ngoaitinhtx are null unless both the district and province names are found.
                strSql += " (case when ct.ngoaitinh_di = 1 then 'X' else '' end) as ngoaitinh_di, (huyendi.tenhuyen || ', '|| tinhdi.tentinh ) as ngoaitinh,";
                strSql += " (case when ct.ngoaitinh_tx = 1 then 'X' else '' end) as ngoaitinh_tx, ct.ngoaitinh_tx_ten, (huyentx.tenhuyen || ', '|| tinhtx.tentinh ) as ngoaitinhtx,";
                strSql += " (case when ct.sot = 1 then 'X' else '' end) as sot,";
                strSql += " (case when ct.ho = 1 then 'X' else '' end) as ho,";
                strSql += " (case when ct.khotho = 1 then 'X' else '' end) as khotho,";
                strSql += " (case when ct.dauhong = 1 then 'X' else '' end) as dauhong";
                strSql += " FROM " + ClsTableName.tbl_c_khaibaoyte + " AS ct ";
                strSql += " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn ON ct.mabn = bn.mabn";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmquocgia + " as qg ON bn.maqg = qg.maqg";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " as tinhdi ON ct.ngoaitinh_di_tinh = tinhdi.matinh";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " as huyendi ON ct.ngoaitinh_di_huyen = huyendi.mahuyen";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " as tinhtx ON ct.ngoaitinh_tx_tinh = tinhtx.matinh";
                strSql += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " as huyentx ON ct.ngoaitinh_tx_huyen = huyentx.mahuyen";
                // When pBcQui is true the filter uses month numbers within the year of pDenNgay
                // and ignores days: pTuNgay in month 4 and pDenNgay in month 6 keep months 4 to 6
                // of that year. The year of pTuNgay is not used, and a start month after the end
                // month matches nothing.
                if (pBcQui == true)
                {
                    int thang_tu = pTuNgay.Month;
                    int thang_den = pDenNgay.Month;
                    int nam = pDenNgay.Year;
                    strSql += " WHERE  date_part('month', ct.ngaylap)  >=:tuthang AND date_part('month', ct.ngaylap) <=:denthang";
                    strSql += "    AND date_part('year', ct.ngaylap) =:nam";
                    strSql += "    AND COALESCE(ct.xoa, 0) = 0";
                    cmd = new NpgsqlCommand(strSql, bsConn);
                    cmd.Parameters.AddWithValue("tuthang", thang_tu);
                    cmd.Parameters.AddWithValue("denthang", thang_den);
                    cmd.Parameters.AddWithValue("nam", nam);
                }
                else
                {
                    // With pTheoGio the full timestamps are compared, so the hours in pTuNgay and
                    // pDenNgay count; otherwise both sides are cast to date and every time on the
                    // end day is included. Both bounds are inclusive.
                    if (pTheoGio == true)
                        strSql += " WHERE  (ct.ngaylap :: timestamp) >=:tungay AND (ct.ngaylap :: timestamp) <=:denngay";
                    else
                        strSql += " WHERE  (ct.ngaylap :: date) >= (:tungay :: date) AND (ct.ngaylap :: date) <= (:denngay :: date)";
                    strSql += "    AND COALESCE(ct.xoa, 0) = 0";
                    cmd = new NpgsqlCommand(strSql, bsConn);
                    cmd.Parameters.AddWithValue("tungay", pTuNgay);
                    cmd.Parameters.AddWithValue("denngay", pDenNgay);
                }
                da = new NpgsqlDataAdapter(cmd);
                // Fill keeps this name, so callers receive a DataTable named luotkhaibaoyte.
                dt.TableName = "luotkhaibaoyte";
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Overload returning the first live khaibaoyte row for mabn and makb, or null when none
        /// exists; a null xoa counts as live through COALESCE.
        /// </summary>
        public DataRow GetPhieuKhaiBaoYTe(string pMaBn, string pMaKb)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql += " select * from " + ClsTableName.tbl_c_khaibaoyte;
                sql += " where mabn = :mabn ";
                sql += " and makb = :makb and COALESCE(xoa, 0) = 0";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) return dt.Rows[0];
                return null;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts one khaibaoyte row in its own transaction without setting xoa, so that column
        /// gets the table's default; the lookups above treat a null xoa as live. AddWithValue
        /// infers the PostgreSQL types from the .NET values here, unlike the explicit NpgsqlDbType
        /// bindings used for nghiom.
        /// </summary>
        public void InsPhieuKhaiBaoYTe(string pMabn, string pMakb, DateTime pNgayLap, string pThangkt, string pNamkt,
        int pNgoaiTinhDi, string pNgayTinhDi_Tinh, string pNgayTinhDi_Huyen, int pNgoaiTinhTx, string pNgoaiTinhTx_Ten,
        string pNgayTinhDiTx_Tinh, string pNgayTinhDiTx_Huyen, int pSot, int pHo, int pKhoTho, int pDauHong)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " INSERT INTO " + ClsTableName.tbl_c_khaibaoyte + " (mabn, makb, ngaylap, thangkt, namkt, ";
                sql += "                                 ngoaitinh_di, ngoaitinh_di_tinh, ngoaitinh_di_huyen, ";
                sql += "                                 ngoaitinh_tx, ngoaitinh_tx_ten, ngoaitinh_tx_tinh, ngoaitinh_tx_huyen,";
                sql += "                                 sot, ho, khotho, dauhong) ";
                sql += "                           VALUES(:mabn, :makb, :ngaylap, :thangkt, :namkt, ";
                sql += "                                 :ngoaitinh_di, :ngoaitinh_di_tinh, :ngoaitinh_di_huyen, ";
                sql += "                                 :ngoaitinh_tx, :ngoaitinh_tx_ten, :ngoaitinh_tx_tinh, :ngoaitinh_tx_huyen,";
                sql += "                                 :sot, :ho, :khotho, :dauhong); ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("ngaylap", pNgayLap);
                cmd.Parameters.AddWithValue("thangkt", pThangkt);
                cmd.Parameters.AddWithValue("namkt", pNamkt);
                cmd.Parameters.AddWithValue("ngoaitinh_di", pNgoaiTinhDi);
                // pNgayTinhDi_Tinh and pNgayTinhDi_Huyen fill ngoaitinh_di_tinh and
                // ngoaitinh_di_huyen, the columns GetPhieuKhaiBaoYTe joins to dmtinh and dmhuyen.
                cmd.Parameters.AddWithValue("ngoaitinh_di_tinh", pNgayTinhDi_Tinh);
                cmd.Parameters.AddWithValue("ngoaitinh_di_huyen", pNgayTinhDi_Huyen);
                cmd.Parameters.AddWithValue("ngoaitinh_tx", pNgoaiTinhTx);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_ten", pNgoaiTinhTx_Ten);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_tinh", pNgayTinhDiTx_Tinh);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_huyen", pNgayTinhDiTx_Huyen);
                cmd.Parameters.AddWithValue("sot", pSot);
                cmd.Parameters.AddWithValue("ho", pHo);
                cmd.Parameters.AddWithValue("khotho", pKhoTho);
                cmd.Parameters.AddWithValue("dauhong", pDauHong);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites every field except mabn and makb on all live rows for that pair; deleted rows
        /// are never changed, and when no live row exists nothing is written and no error is
        /// raised.
        /// </summary>
        public void UpdPhieuKhaiBaoYTe(string pMabn, string pMakb, DateTime pNgayLap, string pThangkt, string pNamkt,
        int pNgoaiTinhDi, string pNgayTinhDi_Tinh, string pNgayTinhDi_Huyen, int pNgoaiTinhTx, string pNgoaiTinhTx_Ten,
        string pNgayTinhDiTx_Tinh, string pNgayTinhDiTx_Huyen, int pSot, int pHo, int pKhoTho, int pDauHong)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE " + ClsTableName.tbl_c_khaibaoyte;
                sql += " SET ngaylap = :ngaylap,";
                sql += "     thangkt = :thangkt,";
                sql += "     namkt = :namkt,";
                sql += "     ngoaitinh_di = :ngoaitinh_di,";
                sql += "     ngoaitinh_di_tinh = :ngoaitinh_di_tinh,";
                sql += "     ngoaitinh_di_huyen = :ngoaitinh_di_huyen,";
                sql += "     ngoaitinh_tx = :ngoaitinh_tx,";
                sql += "     ngoaitinh_tx_ten = :ngoaitinh_tx_ten,";
                sql += "     ngoaitinh_tx_tinh = :ngoaitinh_tx_tinh,";
                sql += "     ngoaitinh_tx_huyen = :ngoaitinh_tx_huyen,";
                sql += "     sot = :sot,";
                sql += "     ho = :ho,";
                sql += "     khotho = :khotho,";
                sql += "     dauhong = :dauhong";
                sql += " WHERE mabn = :mabn and makb = :makb and COALESCE(xoa, 0) = 0 ";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("ngaylap", pNgayLap);
                cmd.Parameters.AddWithValue("thangkt", pThangkt);
                cmd.Parameters.AddWithValue("namkt", pNamkt);
                cmd.Parameters.AddWithValue("ngoaitinh_di", pNgoaiTinhDi);
                cmd.Parameters.AddWithValue("ngoaitinh_di_tinh", pNgayTinhDi_Tinh);
                cmd.Parameters.AddWithValue("ngoaitinh_di_huyen", pNgayTinhDi_Huyen);
                cmd.Parameters.AddWithValue("ngoaitinh_tx", pNgoaiTinhTx);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_ten", pNgoaiTinhTx_Ten);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_tinh", pNgayTinhDiTx_Tinh);
                cmd.Parameters.AddWithValue("ngoaitinh_tx_huyen", pNgayTinhDiTx_Huyen);
                cmd.Parameters.AddWithValue("sot", pSot);
                cmd.Parameters.AddWithValue("ho", pHo);
                cmd.Parameters.AddWithValue("khotho", pKhoTho);
                cmd.Parameters.AddWithValue("dauhong", pDauHong);
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Soft-deletes all khaibaoyte rows for mabn and makb by setting xoa = 1 and stamping
        /// ngayxoa; with no xoa test in the filter, already deleted rows get a fresh ngayxoa. Both
        /// GetPhieuKhaiBaoYTe overloads and UpdPhieuKhaiBaoYTe then skip these rows.
        /// </summary>
        public void DelKhaiBaoYTe(string pMabn, string pMakb)
        {
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " UPDATE " + ClsTableName.tbl_c_khaibaoyte;
                sql += " SET xoa = 1, ngayxoa  = LOCALTIMESTAMP";
                sql += " WHERE mabn = :mabn and makb = :makb";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Transaction = trans;
                cmd.ExecuteNonQuery();
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        #endregion Khai bao y te
    }
}
