/*
 * Reads and writes PostgreSQL rows through the connection bsConn: system parameters keyed by
 * tents, the daily tuso/denso counters per phankhu, machine and ban, machine port settings, a file
 * kept as a large object, and several lookup lists. Every method builds its NpgsqlCommand in the
 * shared cmd field, so one instance holds only the command of its latest call. ExecuteScalar and
 * ExecuteNonQuery do not open a connection, so bsConn must already be open. Daily counter rows are
 * matched by the calendar day of ngaykcb, and the write paths take that day from GetTimeSystem, so
 * every machine uses the database server's clock.
 */
using System;
using System.Data;
using System.Collections;
using Npgsql;
using NpgsqlTypes;
using LibraryApp;
using System.IO;

namespace DataAccess.Adapters
{
    /// <summary>
    /// Shares one connection and a set of reusable command, adapter, table and transaction fields
    /// across all its methods, so an instance should not run two calls at the same time.
    /// </summary>
    public class HeThongAdapter : PgFunctions, IEntity
    {
        /// <summary>
        /// Set only by SetFILE, GetFILE and moveUpDownNoiCap, each of which commits or rolls back
        /// the transaction it began.
        /// </summary>
        NpgsqlTransaction trans;
        NpgsqlDataAdapter da;
        NpgsqlCommand cmd;
        System.Data.DataTable dt;
        public HeThongAdapter()
        {
            // Takes the connection object held statically by ClsConnection, so every adapter built
            // this way shares that one connection.
            bsConn = LibraryApp.ClsConnection.conn;
        }
        #region Methods

        #region Get Methods

        /// <summary>
        /// The result plus one becomes the id of a new system row in InsThamSo; for example, a
        /// current maximum of 7 gives the new row id 8.
        /// </summary>
        private double GetMaxId()
        {
            return PgMax("id", ClsTableName.tbl_system);
        }

        /// <summary>
        /// Doubles each single quote so that a value spliced between quotes stays one SQL literal;
        /// for example, a'b becomes a''b. A null input becomes an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        public Hashtable GetSystem()
        {
            string s = " select distinct tents, giatri, anh from " + ClsTableName.tbl_system;
            return GetColToH(s);
        }

        public Hashtable GetSystem(string pThamSo)
        {
            // Filters on one tents value, while the overload above reads every distinct row.
            string s = " select distinct tents, giatri, anh from " + ClsTableName.tbl_system + " where tents = '" + EscapeSql(pThamSo) + "'";
            return GetColToH(s);
        }

        public object GetTimeSystem()
        {
            // LOCALTIMESTAMP is the server's current time without a time zone, which Npgsql
            // returns as a boxed DateTime; UpdateDocSo and UpdateDocSoTheoBan cast it directly.
            cmd = new NpgsqlCommand("select LOCALTIMESTAMP", bsConn);
            return cmd.ExecuteScalar();
        }

        public string GetMaxPhienBan(string pTenModule)
        {
            cmd = new NpgsqlCommand("select max(phienban) as phienban from current.cauhinhmay where module = :module", bsConn);
            cmd.Parameters.AddWithValue("module", pTenModule);
            // max() always returns one row, and over no matching rows its value is DBNull, whose
            // ToString is empty, so a missing module yields "".
            return cmd.ExecuteScalar()?.ToString() ?? "";
        }
        public Hashtable GetNgayThongKe(string pThangNam)
        {
            // Reads ngaybd and ngaykt under the keys tungay and denngay for the row whose thang
            // equals pThangNam.
            string s = " select ngaybd as tungay, ngaykt as denngay from " + ClsTableName.tbl_thangkt + " where thang ='" + EscapeSql(pThangNam) + "'";
            return GetOneRowH(s);
        }
        #endregion

        #region Insert Methods

        /// <summary>
        /// Cập nhật thêm vào bảng system.
        /// </summary>
        /// <param name="pTents"></param>
        /// <param name="pDienGiai"></param>
        /// <param name="pGiaTri"></param>
        /// <param name="pLoai"></param>
        /// <param name="pModule"></param>
        /// <returns></returns>
        public bool InsThamSo(string pTents, string pDienGiai, int pGiaTri, int pLoai, int pModule)
        {
            bool result = false;
            try
            {
                // The id is read in one statement and used in the next, so the new id depends on
                // the table's state between the two calls.
                double _Id = GetMaxId() + 1;
                // The numeric arguments are spliced in as text while tents and diengiai are
                // parameters; tents is used twice, once as the value and once in the existence
                // check.
                string sql  = " INSERT INTO current.system(id,tents,diengiai,giatri,loai,module) " +
                              " SELECT " + _Id.ToString() + ", :tents, :diengiai," + pGiaTri.ToString() + "," + pLoai.ToString() + "," + pModule.ToString() +
                              " WHERE NOT EXISTS (SELECT * FROM current.system WHERE tents = :tents); ";
                cmd  = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("tents", pTents);
                cmd.Parameters.AddWithValue("diengiai", pDienGiai);
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Same insert-if-absent as the int overload, but giatri is sent as a text parameter.
        /// </summary>
        public bool InsThamSo(string pTents, string pDienGiai, string pGiaTri, int pLoai, int pModule)
        {
            bool result = false;
            try
            {
                double _Id = GetMaxId() + 1;
                string sql = " INSERT INTO current.system(id,tents,diengiai,giatri,loai,module) " +
                             " SELECT " + _Id.ToString() + ", :tents, :diengiai, :giatri," + pLoai.ToString() + "," + pModule.ToString() +
                             " WHERE NOT EXISTS (SELECT * FROM current.system WHERE tents = :tents); ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("tents", pTents);
                cmd.Parameters.AddWithValue("diengiai", pDienGiai);
                cmd.Parameters.AddWithValue("giatri", pGiaTri);
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Cập nhật cấu trúc csdl lên phiên bản mới
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool UpdTructure(string sql)
        {
            bool result = false;
            try
            {
                // Runs caller-supplied SQL as is; callers get true on success, and any
                // NpgsqlException is rethrown, while other exceptions pass through uncaught.
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// kiểm tra cấu trúc csdl đã tồn tại hay chưa?
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool CheckTructure(string sql)
        {
            bool result = false;
            try
            {
                cmd = new NpgsqlCommand(sql, bsConn);
                result = (bool)cmd.ExecuteScalar();
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Cập nhật tham số vân tay
        /// </summary>
        /// <returns></returns>
        public bool UpdThamSoVanTay()
        {
            bool result = false;
            try
            {
                // Rows are read in id order so that the nth serial and the nth key in the two
                // joined strings come from the same row.
                string _sql = " SELECT serial, key " + 
                              " FROM " + ClsTableName.tbl_dmmayvantay + " order by id";
                cmd = new NpgsqlCommand(_sql, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                dt = new System.Data.DataTable();
                da.Fill(dt);
                string _serial = "";
                string _key = "";
                foreach (DataRow row in dt.Rows)
                {
                    // Each value is followed by ';', so serials A1 and B2 give "A1;B2;". A NULL
                    // value adds only ";", and an empty table leaves both strings empty.
                    _serial += row["serial"]?.ToString() + ";";
                    _key    += row["key"]?.ToString() + ";";
                }
                // Both updates are sent as one command and change only the rows whose tents are
                // fingerserial and fingerkey; if either row is missing, nothing is inserted for
                // it.
                _sql = " UPDATE " + ClsTableName.tbl_system + " SET giatri=:serial WHERE tents = 'fingerserial'; " +
                       " UPDATE " + ClsTableName.tbl_system + " SET giatri=:key WHERE tents = 'fingerkey';";
                cmd = new NpgsqlCommand(_sql, bsConn);
                cmd.Parameters.Add("serial", NpgsqlTypes.NpgsqlDbType.Varchar).Value = _serial;
                cmd.Parameters.Add("key", NpgsqlTypes.NpgsqlDbType.Varchar).Value = _key;
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Lấy ra nhật ký thao tác.
        /// </summary>
        /// <returns></returns>
        public DataTable GetNhatKy(DateTime pTuNgay, DateTime pDenNgay, string pModule)
        {
            DataTable dtb = new DataTable();
            try
            {
                string sql = " select * from " + ClsTableName.tbl_c_nhatky;
                sql = sql + " where module =:module                        ";
                // Casting ngaygio to date makes both bounds inclusive whole days; pTuNgay equal to
                // pDenNgay returns every entry of that single day.
                sql = sql + "       and (ngaygio :: date) >=:tungay        ";
                sql = sql + "       and (ngaygio :: date) <=:denngay       ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("module",  NpgsqlTypes.NpgsqlDbType.Varchar).Value = pModule;
                // The Date parameter type sends only the date part, so any time of day in pTuNgay
                // or pDenNgay does not narrow the range.
                cmd.Parameters.Add("tungay",  NpgsqlTypes.NpgsqlDbType.Date   ).Value = pTuNgay;
                cmd.Parameters.Add("denngay", NpgsqlTypes.NpgsqlDbType.Date   ).Value = pDenNgay;
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dtb);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dtb;
        }
        /// <summary>
        /// Lấy ra ngày làm việc cao nhất trong tháng.
        /// </summary>
        /// <param name="pThangKT"></param>
        /// <returns></returns>
        public object GetNgayLVMax(string pThangKT)
        {
            string s = " select max(ngay) as ngay from " + ClsTableName.tbl_c_ngaylv + " where thang ='" + EscapeSql(pThangKT) + "'";
            return GetOneValue(s, "ngay");
        }

        #endregion

        #region Số thứ tự khám
        /// <summary>
        /// Lấy ra phân khu cao nhất.
        /// </summary>
        /// <returns></returns>
        public object GetPhanKhuMax()
        {
            string s = " select max(phankhu) as phankhu from " + ClsTableName.tbl_c_ordinal;
            return GetOneValue(s, "phankhu");
        }
        /// <summary>
        /// Lấy ra số khám cao nhất.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetSoMax(decimal pPhanKhu, DateTime pNgay)
        {
            // pPhanKhu is formatted with decimal.ToString and compared as a quoted literal.
            string s = " select max(so) as so from " + ClsTableName.tbl_c_ordinal + " where phankhu = '" + pPhanKhu.ToString() + "'";
            // Matching day, month and year separately equals matching the calendar date of
            // ngaykcb, whatever its time part.
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "so");
        }
        /// <summary>
        /// Lấy ra số phục vụ cao nhất
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetSoMaxPhucVu(string pPhanKhu, DateTime pNgay)
        {
            // Aliases max(denso) as so so that the value is read under the key so.
            string s = " select max(denso) as so from " + ClsTableName.tbl_c_ordinal;
            s = s + " where phankhu = '" + EscapeSql(pPhanKhu) + "'";
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "so");
        }
        
        /// <summary>
        /// Lấy ra phân khu của máy kéo số.
        /// </summary>
        /// <param name="pTenMayW"></param>
        /// <returns></returns>
        public string GetPhanKhu(string pTenMayW)
        {
            cmd  = new NpgsqlCommand("select phankhu from current.ordinal where tenmayw = :tenmayw", bsConn);
            cmd.Parameters.AddWithValue("tenmayw", pTenMayW);
            // Returns "" when no row matches or the phankhu value is NULL.
            return cmd.ExecuteScalar()?.ToString() ?? "";
        }
		
		/// <summary>
        /// Lấy ra số tiếp đón
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetTuSo(string pTenMayW, decimal pPhanKhu, DateTime pNgay)
        {
            // Unlike GetSoMax, this also filters by tenmayw, so it reads the row of one machine in
            // the zone for that day.
            string s = " select tuso from " + ClsTableName.tbl_c_ordinal + " where phankhu = '" + pPhanKhu.ToString() + "'";
            s = s + " and tenmayw = '" + EscapeSql(pTenMayW) + "'";
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "tuso");
        }
        /// <summary>
        /// Lấy ra số phục vụ
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetDenSo(string pTenMayW, decimal pPhanKhu, DateTime pNgay)
        {
            string s = " select denso from " + ClsTableName.tbl_c_ordinal + " where phankhu = '" + pPhanKhu.ToString() + "'";
            s = s + " and tenmayw = '" + EscapeSql(pTenMayW) + "'";
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "denso");
        }

        /// <summary>
        /// Lấy ra số tiếp đón và số phục vụ.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public Hashtable GetTuSoDenSo(decimal pPhanKhu, DateTime pNgay)
        {
            // There is no tenmayw filter, so several machine rows of the same zone and day can
            // match; GetOneRowH is given the whole result.
            string sql = " select tuso, denso from " + ClsTableName.tbl_c_ordinal + " where phankhu = '" + pPhanKhu.ToString() + "'";
            sql = sql + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            sql = sql + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            sql = sql + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneRowH(sql);
        }

        /// <summary>
        /// Cập nhật số tiếp đón.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pTuSo"></param>
        /// <param name="pDenSo"></param>
        /// <returns></returns>
        public bool UpdateDocSo(string pTenMayW, string pPhanKhu, decimal pTuSo, decimal pDenSo)
        {
            try
            {
                string sql = "";

                // The date comes from the database server rather than the local clock, so every
                // machine writes under the same day.
                DateTime _ngay = (DateTime)GetTimeSystem();

                string _dk = " and date_part('day',ngaykcb)   = " + _ngay.Day.ToString();
                _dk        = _dk + " and date_part('month',ngaykcb) = " + _ngay.Month.ToString();
                _dk        = _dk + " and date_part('year',ngaykcb)  = " + _ngay.Year.ToString();

                // The update matches only tenmayw and the day, not phankhu, so a machine's row for
                // today is updated even if pPhanKhu differs from the stored zone.
                sql = "update current.ordinal set tuso =:tuso, denso =:denso where tenmayw =:tenmayw " + _dk;
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("tuso",     pTuSo);
                cmd.Parameters.AddWithValue("denso",    pDenSo);
                cmd.Parameters.AddWithValue("tenmayw",  pTenMayW);

                // Zero rows updated means this machine has no row for today yet; the insert then
                // creates it with the server date and the given zone.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sql = "";
                    sql = " insert into current.ordinal (tenmayw, phankhu, ngaykcb, tuso, denso) ";
                    sql = sql + " values(:tenmayw, :phankhu, :ngaykcb, :tuso, :denso)";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("tenmayw",  pTenMayW);
                    cmd.Parameters.AddWithValue("phankhu",  pPhanKhu);
                    cmd.Parameters.AddWithValue("ngaykcb",  _ngay.Date);
                    cmd.Parameters.AddWithValue("tuso",     pTuSo);
                    cmd.Parameters.AddWithValue("denso",    pDenSo);
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, database or cast, is rethrown, so this method never returns
                // false.
                throw ex;
            }
        }
        /// <summary>
        /// Lấy ra số tiếp đón theo bàn.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetTuSoTheoBan(decimal pPhanKhu, decimal pBan, DateTime pNgay)
        {
            // Reads from the tbl_c_led table, keyed by phankhu, ban and day rather than by
            // machine.
            string s = " select tuso from " + ClsTableName.tbl_c_led + " where phankhu = '" + pPhanKhu.ToString() + "'";
            s = s + " and ban = '" + pBan.ToString() + "'";
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "tuso");
        }
        /// <summary>
        /// Lấy ra số phục vụ theo bàn.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetDenSoTheoBan(decimal pPhanKhu, decimal pBan, DateTime pNgay)
        {
            string s = " select denso from " + ClsTableName.tbl_c_led + " where phankhu = '" + pPhanKhu.ToString() + "'";
            s = s + " and ban = '" + pBan.ToString() + "'";
            s = s + " and date_part('day',ngaykcb)   = " + pNgay.Day.ToString();
            s = s + " and date_part('month',ngaykcb) = " + pNgay.Month.ToString();
            s = s + " and date_part('year',ngaykcb)  = " + pNgay.Year.ToString();
            return GetOneValue(s, "denso");
        }

        /// <summary>
        /// Cập nhật số tiếp đón.
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pBan"></param>
        /// <param name="pTuSo"></param>
        /// <param name="pDenSo"></param>
        /// <returns></returns>
        public bool UpdateDocSoTheoBan(string pPhanKhu, decimal pBan, decimal pTuSo, decimal pDenSo)
        {
            try
            {
                string sql = "";

                DateTime _ngay = (DateTime)GetTimeSystem();

                string _dk = " and date_part('day',ngaykcb)   = " + _ngay.Day.ToString();
                _dk        = _dk + " and date_part('month',ngaykcb) = " + _ngay.Month.ToString();
                _dk        = _dk + " and date_part('year',ngaykcb)  = " + _ngay.Year.ToString();

                // Updates the zone-level row, which is the one with an empty tenmayw, kept apart
                // from the per-machine rows that UpdateDocSo maintains.
                sql = " update " + ClsTableName.tbl_c_ordinal + "  set tuso =:tuso, denso =:denso";
                sql = sql + " where phankhu =:phankhu and tenmayw = '' " + _dk;
                // The denso < :denso guard stops the zone counter from moving backwards. When the
                // stored value is already equal or higher, zero rows change, and the insert below
                // only adds a row when the zone has none for that day.
                sql = sql + " and denso < :denso ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("tuso",     pTuSo);
                cmd.Parameters.AddWithValue("denso",    pDenSo);
                cmd.Parameters.AddWithValue("phankhu",  pPhanKhu);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sql = "";
                    // so is set to 0 on a newly created zone-level row.
                    sql = " insert into " + ClsTableName.tbl_c_ordinal + " (tenmayw, phankhu, ngaykcb, so, tuso, denso) ";
                    sql = sql + " select '', :phankhu, :ngaykcb, :so, :tuso, :denso";
                    sql = sql + " where not exists (select 1 from " + ClsTableName.tbl_c_ordinal + " where phankhu =:phankhu and tenmayw = '' " + _dk + ")";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("phankhu",  pPhanKhu);
                    cmd.Parameters.AddWithValue("ngaykcb",  _ngay.Date);
                    cmd.Parameters.AddWithValue("so",       0);
                    cmd.Parameters.AddWithValue("tuso",     pTuSo);
                    cmd.Parameters.AddWithValue("denso",    pDenSo);
                    cmd.ExecuteNonQuery();
                }
                // The per-ban row in tbl_c_led is written after the zone row, using the same
                // update-else-insert pattern as UpdateDocSo.
                sql = " update " + ClsTableName.tbl_c_led + " set tuso =:tuso, denso =:denso";
                sql = sql + " where phankhu =:phankhu";
                sql = sql + " and ban = :ban " + _dk + ";";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("tuso",     pTuSo);
                cmd.Parameters.AddWithValue("denso",    pDenSo);
                cmd.Parameters.AddWithValue("phankhu",  pPhanKhu);
                cmd.Parameters.AddWithValue("ban",      pBan);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sql = "";
                    sql = " insert into " + ClsTableName.tbl_c_led + " (phankhu, ban, ngaykcb, tuso, denso) ";
                    sql = sql + " values(:phankhu, :ban, :ngaykcb, :tuso, :denso)";
                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.AddWithValue("phankhu",  pPhanKhu);
                    cmd.Parameters.AddWithValue("ban",      pBan);
                    cmd.Parameters.AddWithValue("ngaykcb",  _ngay.Date);
                    cmd.Parameters.AddWithValue("tuso",     pTuSo);
                    cmd.Parameters.AddWithValue("denso",    pDenSo);
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lấy ra com máy in hóa đơn
        /// </summary>
        /// <param name="pTenMay"></param>
        /// <returns></returns>
        public string GetCom(string pTenMay, string pTenMayW)
        {
            // The row is found by both tenmay and tenmayw; "" is returned when GetOneValue gives
            // null.
            string sqlStr = " select com from " + ClsTableName.tbl_cauhinhmay + " WHERE tenmay = '" + EscapeSql(pTenMay) + "' and tenmayw = '" + EscapeSql(pTenMayW) + "';";
            return GetOneValue(sqlStr, "com")?.ToString() ?? "";
        }

        /// <summary>
        /// Lấy ra số bàn
        /// </summary>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        public int GetSoBan(string pMaPhong)
        {
            string sqlStr = " select count(*) as soban from " + ClsTableName.tbl_cauhinhmay + " WHERE maphong = '" + EscapeSql(pMaPhong) + "'" +
                            "   and COALESCE(bankham, 0) > 0 ";
            // Prefixing "0" turns a null result into "0", giving 0, while a count such as 3
            // becomes "03", which parses as 3.
            return Convert.ToInt32("0" + GetOneValue(sqlStr, "soban")?.ToString());
        }

        /// <summary>
        /// Lấy ra mã led
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <returns></returns>
        public string GetLed(string pPhanKhu)
        {
            // COALESCE makes a NULL led come back as "0", whereas a missing zone row gives "" when
            // GetOneValue returns null.
            string sqlStr = " select COALESCE(led, 0) as led from " + ClsTableName.tbl_dmphankhu + " WHERE phankhu = '" + EscapeSql(pPhanKhu) + "';";
            return GetOneValue(sqlStr, "led")?.ToString() ?? "";
        }


        /// <summary>
        /// Cập nhật com máy in hóa đơn
        /// </summary>
        /// <param name="pTenMay"></param>
        /// <param name="pCom"></param>
        /// <returns></returns>
        public bool UpdateCom(string pTenMay,string pTenMayW, string pCom)
        {
            bool result = false;
            try
            {
                string sql = " UPDATE " + ClsTableName.tbl_cauhinhmay + " SET com = :com WHERE tenmay = :tenmay and tenmayw = :tenmayw;";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("com", pCom);
                cmd.Parameters.AddWithValue("tenmay", pTenMay);
                cmd.Parameters.AddWithValue("tenmayw", pTenMayW);
                // Matching no row is not an error; the method still returns true.
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch(NpgsqlException ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Lưu ảnh.
        /// </summary>
        /// <param name="path"></param>
        public void SetFILE(string path)
        {
            // Npgsql large-object calls have to run inside a transaction, so the create, write and
            // row update share one transaction and are rolled back together on failure.
            LargeObjectManager lobjMgr = new LargeObjectManager(bsConn);
            trans = bsConn.BeginTransaction();
            try
            {
                int oid         = lobjMgr.Create(LargeObjectManager.READWRITE);
                LargeObject blog= lobjMgr.Open(oid, LargeObjectManager.READWRITE);
                // The whole file is read into one buffer and written to the new large object in a
                // single Write call.
                FileStream stream  = File.OpenRead(path);
                byte[] buf      = new byte[stream.Length];
                stream.Read(buf, 0, (int)stream.Length);
                stream.Close();
                blog.Write(buf);
                blog.Close();
                string sql = "";
                // Stores the new object's oid in the anh column of the row whose tents is
                // insttkham; GetFILE and GetReport read it back from there.
                sql += " UPDATE    current.system set anh=:anh ";
                sql += " WHERE     tents = 'insttkham' ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("anh", oid);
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
        /// Lấy ảnh.
        /// </summary>
        /// <param name="path"></param>
        public void GetFILE(string path)
        {
            LargeObjectManager lobjMgr = new LargeObjectManager(bsConn);
            trans = bsConn.BeginTransaction();
            try
            {
                string sql = "";
                sql += " SELECT    anh ";
                sql += " FROM      current.system";
                sql += " WHERE     tents = 'insttkham' ";
                cmd = new NpgsqlCommand(sql, bsConn);
                // A NULL anh comes back as DBNull, whose ToString is empty, so nothing is written
                // and any existing file at path is left in place.
                string _oid = cmd.ExecuteScalar()?.ToString() ?? "";
                if (_oid != "")
                {
                    if (File.Exists(path))
                    {
                        // Deleting first means the output never keeps trailing bytes from an
                        // older, longer file.
                        File.Delete(path);//delete the file if it exists
                    }
                    LargeObject blog    = lobjMgr.Open(Convert.ToInt32(_oid), LargeObjectManager.READWRITE);
                    FileStream stream   = File.OpenWrite(path);
                    // Reads the whole object into memory in one call, sized by blog.Size().
                    byte[] buf          = blog.Read(blog.Size());
                    stream.Write(buf, 0, blog.Size());
                    stream.Flush();
                    stream.Close();
                    blog.Close();
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Lấy ra ảnh.
        /// </summary>
        /// <returns></returns>
        public Object GetReport()
        {
            // Returns the raw anh value: the stored oid, DBNull when it is NULL, or null when no
            // insttkham row exists.
            cmd = new NpgsqlCommand("select anh from current.system where tents = 'insttkham'", bsConn);
            return cmd.ExecuteScalar();
        }


        /// <summary>
        /// Lấy ra đơn vị hành chính
        /// </summary>
        /// <returns></returns>
        public DataTable GetDonViHd()
        {
            DataTable dtb = new DataTable();
            try
            {
                string sql = " select madvhd, tendvhd from " + ClsTableName.tbl_dmdonvihd;
                cmd = new NpgsqlCommand(sql, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dtb);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dtb;
        }

        /// <summary>
        /// Lấy ra bn xác nhận chuyển khoản
        /// </summary>
        /// <returns></returns>
        public DataTable GetXacNhanChuyenKhoan()
        {
            DataTable dtb = new DataTable();
            try
            {
                string sql = "";
                // Removes every '<br />' and '&nbsp;' from noidung before the text reaches the
                // caller.
                sql += " SELECT lichsugiaodichid, msbn, REPLACE(REPLACE(noidung, '<br />', ''), '&nbsp;','') as noidung, sotien ";
                sql += " FROM datlichkham.lichsugiaodich";
                // Only rows with loaigiaodich 1 and trangthai 0 are returned.
                sql += " WHERE loaigiaodich = 1 and trangthai = 0";
                cmd = new NpgsqlCommand(sql, bsConn);
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dtb);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dtb;
        }

        /// <summary>
        /// Tìm ICD
        /// </summary>
        /// <param name="pMaICD"></param>
        /// <returns></returns>
        public ArrayList FindICD(string pMaICD)
        {
            // The code is upper-cased before lookup, so a null pMaICD throws; the key column, the
            // code and the COALESCE(xoa,0) = 0 condition are passed on to GetOneRow.
            return GetOneRow("SELECT maicd, tenviet, tenrieng FROM " + ClsTableName.tbl_dmicd,
                "maicd", pMaICD.ToUpper(),
                "COALESCE(xoa,0) = 0");
        }

        /// <summary>
        /// Di chuyển lên xuống
        /// </summary>
        /// <returns></returns>
        public DataTable moveUpDownNoiCap(string pIdUp, int pSttUp, string pIdDown, int pSttDown)
        {
            DataTable dtb = new DataTable();
            try
            {
                trans = bsConn.BeginTransaction();
                // Swaps two stt values in one command inside a transaction: the id_up row gets
                // pSttDown and the id_down row gets pSttUp, so rows 5 (stt 2) and 9 (stt 3) end up
                // with 5 at stt 3 and 9 at stt 2.
                string sqlStr = " UPDATE current.dmnoicapcccd SET stt=:stt_up      WHERE id =:id_up;   " +
                                " UPDATE current.dmnoicapcccd SET stt=:stt_down    WHERE id =:id_down; " ;
                cmd = new NpgsqlCommand(sqlStr, bsConn);
                // Prefixing "0" makes an empty id parse as 0 and "12" parse as 12; any non-digit
                // text makes int.Parse throw.
                cmd.Parameters.Add(new NpgsqlParameter("id_up", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = int.Parse("0" + pIdUp);
                cmd.Parameters.Add(new NpgsqlParameter("stt_up", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = pSttDown;
                cmd.Parameters.Add(new NpgsqlParameter("id_down", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = int.Parse("0" + pIdDown);
                cmd.Parameters.Add(new NpgsqlParameter("stt_down", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = pSttUp;
                cmd.ExecuteNonQuery();
                trans.Commit();
                // The list is reloaded after the commit and ordered by stt, so the caller receives
                // the new order in a table named DanhMuc.
                sqlStr = " select id, noicap, stt from current.dmnoicapcccd order by stt";
                cmd = new NpgsqlCommand(sqlStr, bsConn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dtb);
                dtb.TableName = "DanhMuc";
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return dtb;
        }
        #endregion

        #endregion
    }
}
