/*
 * Reads and writes outpatient registration data in PostgreSQL through Npgsql. It covers existence
 * checks and counts on registrations, exams, discharges and receipts, history queries for drugs,
 * tests and diagnoses, and the multi-table writes that register a return visit or a contract
 * health check. The commands built here run on the bsConn connection taken from
 * LibraryApp.ClsConnection when the adapter is created, and each call reassigns the shared
 * command, adapter and table fields. The writing methods open a transaction on bsConn, hand it to
 * the inherited PgInsert and PgUpdate helpers, and commit or roll back before returning. A room's
 * queue number is GetMaxStt plus one and is written back to the room's succhua column, and exam
 * codes are marked in tbl_c_sokb as they are used.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Npgsql;
using LibraryApp;
namespace DataAccess.Adapters
{
    /// <summary>
    /// Extends PgFunctions and uses its bsConn connection, its helpers (PgMax, PgInsert, PgUpdate,
    /// GetOneRowH, GetOneRow, GetOneValue) and its arrField and arrType arrays. Beyond the four
    /// fields below, the instance keeps nothing between calls.
    /// </summary>
    public class PsDangKyAdapter : PgFunctions
    {
        /// <summary>
        /// Holds the current transaction of a writing method. Each such method replaces it with a
        /// new BeginTransaction on bsConn, and only that method commits or rolls it back. Two catch
        /// blocks use trans?. so that a null field does not throw a second exception.
        /// </summary>
        private NpgsqlTransaction trans;
        /// <summary>
        /// Each method assigns a new command here before running it, so the field only ever holds
        /// the latest query built on this instance.
        /// </summary>
        private NpgsqlCommand cmd;
        /// <summary>
        /// Like cmd, this is overwritten by every reading method. It only lives long enough to fill
        /// the table of the current call.
        /// </summary>
        private NpgsqlDataAdapter da;
        /// <summary>
        /// Each reading method assigns a fresh DataTable here, fills it and returns that same
        /// object. A table handed out earlier therefore keeps its rows when a later call replaces
        /// the field.
        /// </summary>
        private DataTable dt;
        /// <summary>
        /// Tạo đối tượng của PsDangKyAdapter
        /// </summary>
        public PsDangKyAdapter()
        {
         // The connection comes from LibraryApp.ClsConnection and is not opened anywhere in this
         // class. BeginTransaction and ExecuteScalar need it to be open before any method here
         // runs.
         bsConn = LibraryApp.ClsConnection.conn;
        }

        private static string EscapeSql(string pValue)
        {
            // Doubles every single quote so the value can sit between quotes in a SQL literal,
            // e.g. ab'c becomes ab''c. A null value turns into an empty string, so the built
            // clause then matches an empty column.
            return (pValue ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Lấy số thứ tự
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public double GetMaxStt(string pMaphong)
        {
            // Reads the highest succhua of the room with this maphong through the inherited PgMax.
            // Callers treat succhua as the room's last queue number: they add 1 and write the sum
            // back. For example, succhua 14 gives stt 15, and 15 becomes the new succhua.
            string pWhere = " maphong ='" + EscapeSql(pMaphong) + "'";
            return this.PgMax("succhua", ClsTableName.tbl_dmphong, pWhere);
        }

        /// <summary>
        /// Kiểm tra số lần khám trong tháng có > 2 lần hay không
        /// </summary>        
        /// <param name="pMabn"></param>
        /// <param name="pLoai">1-Khám bảo hiểm</param>
        /// <param name="pThangKt"></param>
        /// <param name="pNamKt"></param>
        /// <returns></returns>
        public int SoLanKhamTrongThang(string pMabn, string pLoai, string pThangKt, string pNamKt)
        {
            // Counts the patient's registrations in the accounting month and year given as thangkt
            // and namkt. The result is the number of rows found, 0 when nothing matches, and the
            // caller compares that number itself.
            int n = 0;
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT  ps.mathe, ps.ngaydk";
                sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS ps";
                sql += " WHERE ps.mabn =:mabn ";
                sql += " and  ps.thangkt =:thangkt ";
                sql += " and  ps.namkt =:namkt ";
                // With pLoai "1" only rows carrying a card number count. COALESCE turns a null
                // mathe into '', so rows with a null or an empty card number are both left out.
                if (pLoai == "1")
                {
                    sql += " and COALESCE(ps.mathe, '') != ''";
                }
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("thangkt", pThangKt);
                cmd.Parameters.AddWithValue("namkt", pNamKt);

                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = dt.Rows.Count;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }

        /// <summary>
        /// Kiểm tra bệnh nhân đã khám trong ngày hay chưa
        /// </summary>
        /// <param name="pMathe"></param>
        /// <param name="pNgay"></param>
        /// <param name="pLoaiTruPhongTNT"></param>
        /// <returns></returns>
        public int KTBenhNhan(string pMathe, DateTime pNgay, bool pLoaiTruPhongTNT)
        {
            // Counts the card holder's registrations on the calendar day of pNgay whose object
            // type has bhyt 1 or 2. The result is the row count, 0 when none match.
            int n = 0;
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT  ps.mathe, ps.ngaydk";
                sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS ps";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON ps.madt = dt.madt";
                // The LEFT JOIN to tbl_dmdoituong acts as an inner join here. A registration whose
                // madt has no type row gets a null bhyt and fails the bhyt test.
                sql += " WHERE ps.mathe =:mathe and (dt.bhyt = 1 or dt.bhyt = 2) ";
                // Day, month and year are compared one by one with the integer parts of pNgay,
                // which together match the whole calendar date whatever the time. For example,
                // pNgay 5 March at 14:00 matches a registration made at 08:30 that day.
                sql += " and  date_part('day',ngaydk) = " + pNgay.Day.ToString();
                sql += " and  date_part('month',ngaydk) = " + pNgay.Month.ToString();
                sql += " and  date_part('year',ngaydk)  = " + pNgay.Year.ToString();
                // When set, registrations made in rooms marked thannhantao = 1 are left out of the
                // count.
                if (pLoaiTruPhongTNT)
                {
                    sql += " and maphong not in (select maphong from " + ClsTableName.tbl_dmphong + " where thannhantao = 1)";
                }

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mathe", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMathe;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = dt.Rows.Count;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }

     
        /// <summary>
        /// Kiểm tra bệnh nhân đến tái khám. Nếu trong ngày đã tái khám rồi thì thông báo.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public int KTBenhNhanTaiKham(string pMabn, string pMadt,string pMaba, DateTime pNgay)
        {
            int n = 0;
            dt = new DataTable();
            try
            {
                // Counts registrations that match the patient code, object type and record code
                // exactly, on the calendar day of pNgay. Unlike the lower() checks further down,
                // letter case matters here.
                string sql = " SELECT  mabn, ngaydk FROM " + ClsTableName.tbl_c_psdangky + " WHERE mabn = :mabn "
                        + " and  madt = :madt " + " and  maba = :maba "
                        + " and  date_part('day',ngaydk) = " + pNgay.Day.ToString()
                        + " and  date_part('month',ngaydk) = " + pNgay.Month.ToString()
                        + " and  date_part('year',ngaydk)  = " + pNgay.Year.ToString();

               cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("madt", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMadt;
                cmd.Parameters.Add("maba", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaba;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = dt.Rows.Count;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }

        /// <summary>
        /// Kiểm tra bệnh nhân đã được xuất viện trong ngày hay chưa. Nếu đúng thì khong cho phép lìn hình treo.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public bool KTBenhNhanXuatVien(string pMabn, string pMadt, DateTime pNgay)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // Looks in the inpatient table for a discharge (ravien = 1) of this patient and
                // object type on the day of pNgay. mabn and madt are compared through lower(), so
                // 'bn01' finds 'BN01'. The result is true when at least one such row exists.
                string sql1 = " SELECT  mabn, ngayrv FROM " + ClsTableName.tbl_c_bnnoitru + " WHERE lower(mabn) =lower(:mabn) and lower(madt)=lower(:madt) "
                        + " and  ravien = 1 "
                        + " and  date_part('day',ngayrv) = " + pNgay.Day.ToString()
                        + " and  date_part('month',ngayrv) = " + pNgay.Month.ToString()
                        + " and  date_part('year',ngayrv)  = " + pNgay.Year.ToString();

               
                cmd = new NpgsqlCommand(sql1, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("madt", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMadt;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Kiểm tra bệnh nhân có nợ hay không
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public Hashtable KTBenhNhanNo(string pMabn)
        {
            Hashtable ht = new Hashtable();
            try
            {
                // Selects the outstanding total and the registration date, cut to a date by
                // ::date. GetOneRowH gets mabn as the key and the extra condition dathu = 0 and
                // xoa = 0. Its Hashtable is returned as it comes, keyed by the column names tongno
                // and ngaydk.
                string sql = " SELECT  tongno, (ngaydk::date) as ngaydk FROM " + ClsTableName.tbl_c_benhnhanno;
                ht = GetOneRowH(sql, "mabn", pMabn, " dathu = 0 and xoa = 0 ");
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return ht;
        }

        /// <summary>
        /// Kiểm tra bệnh nhân có nên tái khám hay chưa. Nếu chưa thì bỏ qua.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public bool KTBNHenTaiKham(string pMabn)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // True when any registration of the patient, in any period, carries taikham = 1.
                // The patient code is compared without regard to letter case.
                string sql = " SELECT mabn FROM " + ClsTableName.tbl_c_psdangky + " WHERE lower(mabn) =lower(:mabn) and taikham = 1 ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Kiểm tra bệnh nhân đã xác nhận tái khám lần 2 hay chưa.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public bool KTXacNhanLan2(string pMabn)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // Same lookup as KTBNHenTaiKham with the extra condition cotk = 1, which
                // XacNhanTaiKham writes when it confirms a return visit. A true result needs both
                // flags on one row.
                string sql = " SELECT mabn FROM " + ClsTableName.tbl_c_psdangky + " WHERE lower(mabn) =lower(:mabn) and taikham = 1 and cotk = 1";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }

        /// <summary>
        /// Kiểm tra ngày trên lịch hẹn tái khám đã đề ngày này của bệnh nhân ở phòng này hay chưa. Nếu có rồi thì bỏ qua.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgaylv"></param>
        /// <returns></returns>
        public bool KTNgayTaiKham(string pMabn, DateTime pNgaylv)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // True when any registration of the patient already has a ngaytaikham on the
                // calendar day of pNgaylv. Only the patient and the day are filtered, so a date
                // set in any room counts.
                string sql = " SELECT  mabn FROM " + ClsTableName.tbl_c_psdangky + " WHERE lower(mabn) =lower(:mabn) "
                        + " and  date_part('day',ngaytaikham) = " + pNgaylv.Day.ToString()
                        + " and  date_part('month',ngaytaikham) = " + pNgaylv.Month.ToString()
                        + " and  date_part('year',ngaytaikham)  = " + pNgaylv.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Lấy tên bác sĩ hẹn ngày tái khám
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public string GetBacSiHen(string pMabn, string pMakb)
        {
            string s = "";
            dt = new DataTable();
            try
            {
                // Builds the staff member's full name from holot and ten for this patient's exam
                // with the given exam code and maxt '13'. ExecuteScalar reads the first column of
                // the first row, so several such exams still give one name. No row gives '', and
                // so does a null part, since || with null yields null in PostgreSQL.
                string sql = " SELECT  (nv.holot || ' ' || nv.ten) as bacsi  FROM " + ClsTableName.tbl_c_khambenh
                        + " as kb INNER JOIN " + ClsTableName.tbl_dmnhanvien + " as nv ON kb.manv = nv.manv"
                        + " WHERE lower(mabn) =lower(:mabn) "
                        + " and  lower(makb) =lower(:makb) and maxt = '13'";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("makb", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMakb;
                s = cmd.ExecuteScalar()?.ToString()??"";
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Lấy tên chuẩn đoán cuối cùng của bệnh nhân
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgaykcb"></param>
        /// <returns></returns>
        public string GetBenhCuoi(string pMabn, DateTime pNgaykcb)
        {
            string s = "";
            dt = new DataTable();
            try
            {
                // Returns 'diagnosis (ICD code)' for an exam of the patient on the day of
                // pNgaykcb; kqcdoan 'X' and maicd 'J20' give 'X (J20)'. The query has no ORDER BY,
                // so with two exams that day the server decides which row ExecuteScalar sees. A
                // null part makes the whole string null, which comes back as ''.
                string sql = " SELECT  (kb.kqcdoan || ' (' || kb.maicd || ')') as benh  FROM " + ClsTableName.tbl_c_khambenh
                        + " as kb WHERE kb.mabn =:mabn "
                        + "   and date_part('day',kb.ngaykcb) = " + pNgaykcb.Day.ToString()
                        + "   and  date_part('month',kb.ngaykcb) = " + pNgaykcb.Month.ToString()
                        + "   and  date_part('year',kb.ngaykcb)  = " + pNgaykcb.Year.ToString();

         
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                s = cmd.ExecuteScalar()?.ToString()??"";
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Xác nhận tái khám
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgaylv"></param>
        /// <returns></returns>
        public bool XacNhanTaiKham(
                                    string pMabn,string pMaPhong,DateTime pNgaylv,string pThangkt,string pNamkt,bool PDungHen
                                   )
        {
            bool n = false;
            // One transaction covers both flag updates, the copied exam row and the room counter.
            // Every PgUpdate and PgInsert below receives trans.
            trans = bsConn.BeginTransaction();
            try
            {
                Hashtable ht = new Hashtable();
                // Loads the patient's most recent exam, newest ngaykcb first. Its makb, maba,
                // staff, diagnoses and vital signs are copied into the new exam row below. When
                // the lookup gives null nothing is written, yet the transaction still commits and
                // the method returns true.
                ht = GetOneRowH("select * from " + ClsTableName.tbl_c_khambenh + " where mabn='" + EscapeSql(pMabn)+"' order by ngaykcb desc");
                if (ht != null)
                {
                    //Đặt xác nhận tái khám lần 2
                    if (PDungHen)
                    {
                        // Both branches update the registration matched by the copied exam's mabn
                        // and makb. Each writes cotk = 1 and ttkham = 0, and only the else branch
                        // also stores pNgaylv as ngaytaikham.
                        PgUpdate(ClsTableName.tbl_c_psdangky, new string[] { "mabn", "makb" }
                                    , new string[] { "mabn", "makb", "cotk", "ttkham" }
                                    , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric },
                                    new object[] { ht["mabn"]?.ToString()??"", ht["makb"]?.ToString() ?? "", 1, 0 },
                                    trans);
                    }
                    else
                    {
                        //Đặt xác nhận tái khám lần 1
                        PgUpdate(ClsTableName.tbl_c_psdangky, new string[] { "mabn", "makb" }
                                    , new string[] { "mabn", "makb", "cotk", "ngaytaikham", "ttkham" }
                                    , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Numeric },
                                    new object[] { ht["mabn"]?.ToString() ?? "", ht["makb"]?.ToString() ?? "", 1, pNgaylv, 0 },
                                    trans);
                    }
                    //Lấy số Thứ tự lúc nhập phòng
                    double stt = GetMaxStt(pMaPhong) + 1;


                    //Cập nhật bảng Khám bệnh
                    string[] arrFieldK = { "mabn", "makb", "maba", "sott", "ngaykcb", "madv", "maphong", "manv", "maxt", "maicd"
                                        , "kqcdoan", "maicdp", "kqcdoanp", "mapl", "ngaybenh", "lydo", "huyetap", "nhietdo", "mach", "nhiptho", "chieucao"
                                        , "cannang", "vongdau", "vongnguc", "tinhtrang", "thangkt", "namkt" };
                    // The type array lines up slot by slot with arrFieldK: 27 names and 27 types,
                    // e.g. sott is Numeric and ngaykcb is Timestamp. A new column has to go into
                    // the field, type and value arrays at the same position.
                    NpgsqlTypes.NpgsqlDbType[] arrTypeK = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric
                                        , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                    // The new exam keeps the old exam's makb and maba, takes room pMaPhong and
                    // queue number stt, and is dated pNgaylv in period pThangkt/pNamkt. huyetap is
                    // turned into a string, and the other copied values are passed as they were
                    // read.
                    PgInsert(ClsTableName.tbl_c_khambenh, arrFieldK, arrTypeK,
                        new object[]{ht["mabn"]?.ToString()??"",ht["makb"]?.ToString() ?? "",ht["maba"]?.ToString() ?? "", stt, pNgaylv, ht["madv"]?.ToString() ?? "", pMaPhong, ht["manv"],ht["maxt"],ht["maicd"],ht["kqcdoan"]
                                        ,ht["maicdp"],ht["kqcdoanp"],ht["mapl"],ht["ngaybenh"],ht["lydo"],ht["huyetap"]?.ToString() ?? "",ht["nhietdo"], ht["mach"],ht["nhiptho"], ht["chieucao"]
                                        ,ht["cannang"],ht["vongdau"],ht["vongnguc"],ht["tinhtrang"],pThangkt,pNamkt}
                                        , trans);

                    string[] arrFieldP = { "maphong", "succhua" };
                    NpgsqlTypes.NpgsqlDbType[] arrTypeP = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric};
                    // Stores stt as the room's new succhua. The next GetMaxStt for this room then
                    // returns it, and the next patient gets stt + 1.
                    PgUpdate(ClsTableName.tbl_dmphong, new string[] { "maphong" }, arrFieldP, arrTypeP,
                             new object[] { pMaPhong, stt }, trans);
                }
                // The transaction is only committed on success. The catch rolls it back before
                // rethrowing.
                trans.Commit();
                n = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Kiểm tra trùng mã bệnh nhân
        /// </summary>
        /// <param name="pMaBn"></param>
        /// <returns></returns>
        public bool KTTrungMaBn(string pMaBn)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // True when any registration already uses this patient code, compared without
                // regard to case, so 'bn001' finds 'BN001'.
                string sql1 = " SELECT  mabn FROM "+ClsTableName.tbl_c_psdangky + " WHERE lower(mabn)=lower(:mabn) ";
                cmd = new NpgsqlCommand(sql1, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaBn;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Kiểm tra trùng mã khám bệnh
        /// </summary>
        /// <param name="pMaKb"></param>
        /// <returns></returns>
        public bool KTTrungMaKb(string pMaKb)
        {
            bool n = false;
            dt = new DataTable();
            try
            {
                // Same test as KTTrungMaBn for the exam code makb, across all registrations.
                string sql1 = " SELECT  makb FROM " + ClsTableName.tbl_c_psdangky + " WHERE lower(makb)=lower(:makb) ";
                cmd = new NpgsqlCommand(sql1, bsConn);
                cmd.Parameters.Add("makb", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaKb;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Kiểm tra có thu ngoại trú hay chưa để chỉ phép sửa
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public bool KtThuNgoaiTru(string pMabn, string pMakb)
        {
            bool n = false;
            try
            {
                // True when a receipt row exists for this patient and exam that is outpatient
                // (noitru = 0), not deleted (xoa = 0) and of kind 'pt' or 'ttu'. Rows of any other
                // loai do not count.
                string sql = " SELECT mabn, makb FROM " + ClsTableName.tbl_c_thuchi + " as a WHERE a.mabn=:mabn and a.makb=:makb" 
                           +"   and a.noitru = 0 and a.xoa = 0 AND (loai = 'pt' or loai = 'ttu')";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;

                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                if (dt.Rows.Count > 0) n = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return n;
        }
        /// <summary>
        /// Lists the drugs prescribed at the patient's exams on the calendar day of pNgay, one row
        /// per distinct set of the selected values, ordered by stt. Each row carries the label
        /// 'Thuốc :' in thuoc. The columns dvt, soluong, hoten, bacsi, stt and thuoc share their
        /// names with GetLSCLS's result.
        /// </summary>
        public DataTable GetLSThuoc(string pMaBN,DateTime pNgay)
        {
            dt = new DataTable();
            dt.TableName = "lichsubenh";
            try
            {
                // A prescription line belongs to an exam when its makh equals the exam's makb,
                // patient and room match, and xoa = 0. bacsi reads 'name (Chuẩn đoán: main/
                // secondary)', and '/ secondary' is left out when kqcdoanp is empty. A null
                // kqcdoan or name part makes bacsi null, because || with null yields null.
                string sql = " SELECT distinct PS.mahh, TH.tenhh, TH.dvt, PS.theodon as soluong, KB.manv, KB.kqcdoan, KB.kqcdoanp, (NV.holot || ' ' || NV.ten) as hoten, (NV.holot || ' ' || NV.ten ||' (Chuẩn đoán: '|| KB.kqcdoan || (case when COALESCE(KB.kqcdoanp,'') = '' then '' else ('/ ' || KB.kqcdoanp) end)||')') as bacsi, PS.stt, 'Thuốc :' as thuoc, KB.maicd " 
                           + " FROM " + ClsTableName.tbl_c_khambenh + " AS KB "
                           + " INNER JOIN " + ClsTableName.tbl_c_pshdxn + " AS PS "
                           + "      ON (KB.mabn = PS.mabn and KB.makb = PS.makh and KB.maphong = PS.maphong and PS.xoa = 0) "
                           + " INNER JOIN " + ClsTableName.tbl_dmthuoc + " AS TH "
                           + "      ON PS.mahh = TH.mahh "
                           + " INNER JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV "
                           + "      ON KB.manv = NV.manv "
                           + " WHERE KB.mabn=:mabn "
                           + "    and date_part('day', KB.ngaykcb)   = " + pNgay.Day.ToString()
                           + "    and date_part('month', KB.ngaykcb) = " + pNgay.Month.ToString()
                           + "    and date_part('year', KB.ngaykcb)  = " + pNgay.Year.ToString()
                           + " ORDER BY stt";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaBN;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Load lịch sử bệnh án
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pThangTruoc"></param>
        /// <param name="pNamTruoc"></param>
        /// <param name="pThang"></param>
        /// <param name="pNam"></param>
        /// <returns></returns>
        public DataTable GetLichSuBenh(string pMabn, string pThangTruoc, string pNamTruoc, string pThang, string pNam, string pMathe, bool pTK)
        {

            dt = new DataTable();
            try
            {
                string sql = "";
                string dk = "";
                // A card number, when given, takes priority over the patient code: the filter then
                // uses PS.mathe and ignores pMabn. Both parameters are still bound below.
                if (!string.IsNullOrEmpty(pMathe))
                    dk = " and PS.mathe = :mathe ";
                else
                    dk = " and KB.mabn =:mabn ";
                // Without pTK the history covers exactly two periods: month pThangTruoc of year
                // pNamTruoc and month pThang of year pNam, e.g. 12/2023 and 1/2024. Only
                // registrations whose exam has dakham > 0 show up, because that WHERE test drops
                // rows the LEFT JOIN left without an exam.
                if (!pTK)
                {
                    // tuoifull joins the age and its unit, using the same dvttuoi codes
                    // DangKyTaiKhamBANT writes. Code 2 turns 8 into '8 Tháng' and code 3 into '8
                    // Ngày'. Code 1 gives '8 ' with no unit word, since the CASE falls to ''.
                    sql = " SELECT DISTINCT PS.mabn, PS.makb, PS.ngaydk, (holot || ' ' || ten ) as hoten, ngaysinh, BN.diachi, " +
                    "     CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt, PS.mathe, KB.thangkt, KB.namkt,  " +
                    "     (tuoi || ' ' || (case when dvttuoi = 2 then 'Tháng' when dvttuoi = 3 then 'Ngày' else '' end)) as tuoifull, " +
                    " tuoi, (case when dvttuoi = 2 then 'Tháng' when dvttuoi = 3 then 'Ngày' else '' end) as dvttuoi, PS.huyetap, PS.mach, PS.nhiptho, PS.chieucao, PS.vongdau, PS.vongnguc, PS.cannang, PS.nhietdo, PS.hotenqh" +
                    " FROM " + ClsTableName.tbl_c_psdangky + " as PS " +
                    "     LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON (PS.mabn=KB.mabn and PS.makb = KB.makb)" +
                    "     INNER JOIN " + ClsTableName.tbl_dmbenhnhan + "  as BN ON PS.mabn= BN.mabn " +
                    "     WHERE KB.dakham > 0  " +
                        dk +
                    "     and (((KB.thangkt::int)=:thangkt::int and KB.namkt=:namkttruoc ) " +
                    "     or ((KB.thangkt::int)=:thanght::int and KB.namkt =:namkt)) " +
                    "     ORDER BY PS.ngaydk DESC";
                }
                else
                {
                    // With pTK the window has no end: it runs from month pThangTruoc of year
                    // pNamTruoc through the rest of that year, plus every later year. For example,
                    // 11 and 2023 give Nov and Dec 2023 and all years after. pThang and pNam are
                    // bound but do not appear in this text. This branch also returns kqcdoan and
                    // has no DISTINCT.
                    sql = " SELECT KB.mabn, KB.makb, PS.ngaydk, (holot || ' ' || ten ) as hoten, ngaysinh, " +
                        "   BN.diachi,      " +
                        "     CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt, KB.kqcdoan, PS.mathe, KB.thangkt, KB.namkt, " +
                        "     (tuoi || ' ' || (case when dvttuoi = 2 then 'Tháng' when dvttuoi = 3 then 'Ngày' else '' end)) as tuoifull, " +
                        " tuoi, (case when dvttuoi = 2 then 'Tháng' when dvttuoi = 3 then 'Ngày' else '' end) as dvttuoi, PS.huyetap, PS.mach, PS.nhiptho, PS.chieucao, PS.vongdau, PS.vongnguc, PS.cannang, PS.nhietdo, PS.hotenqh" +
                        " FROM " + ClsTableName.tbl_c_khambenh + " as KB" +
                        "     INNER JOIN " + ClsTableName.tbl_c_psdangky + " AS PS " +
                        "     ON (KB.mabn = PS.mabn AND KB.makb = PS.makb)" +
                        " INNER JOIN " + ClsTableName.tbl_dmbenhnhan + "  as BN " +
                        "    ON KB.mabn= BN.mabn " +
                        "     WHERE dakham > 0 " +
                            dk +
                        "     AND (((KB.thangkt::int) >=:thangkt::int and (KB.namkt =:namkttruoc)) " +
                        "      OR  ((KB.namkt::int) >:namkttruoc::int))  " +
                        "     ORDER BY PS.ngaydk DESC ";
                }

                cmd = new NpgsqlCommand(sql, bsConn);
                // These parameters carry no NpgsqlDbType, so Npgsql sends them as the CLR type of
                // each value (text here); the SQL casts them to int where they meet an int.
                cmd.Parameters.Add(new NpgsqlParameter("mabn", pMabn));
                // A null card number is bound as '' instead. The :mathe filter is only in the text
                // when pMathe is non-empty.
                cmd.Parameters.Add(new NpgsqlParameter("mathe", (object)pMathe ?? ""));
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", pThangTruoc));
                cmd.Parameters.Add(new NpgsqlParameter("namkttruoc", pNamTruoc));
                cmd.Parameters.Add(new NpgsqlParameter("thanght", pThang));
                cmd.Parameters.Add(new NpgsqlParameter("namkt", pNam));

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
        /// Load lịch sử cls
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pNgayKCB"></param>
        /// <returns></returns>
        public DataTable GetLSCLS(string pMaBN, DateTime pNgayKCB)
        {
            dt = new DataTable();
            try
            {
                // Lists paid test orders (thanhtien > 0, xoa = 0) of the patient's exams, matched
                // by patient, exam code and room, on the day of the order's ngaykcb. Tests whose
                // catalogue kho is 'KB' are left out. The WHERE tests on CLS.kho and CD.ngaykcb
                // fail on null, so exams with no matching order or catalogue row drop out despite
                // the LEFT JOINs. bacsi uses the order's own kqcdoan here.
                string sql = " SELECT CD.macls, tencls, CLS.dvt, soluong, KB.manv, KB.kqcdoan, KB.kqcdoanp, (NV.holot || ' ' || NV.ten) as hoten, (NV.holot || ' ' || NV.ten ||' (Chuẩn đoán: '|| CD.kqcdoan ||')') as bacsi, CD.stt, 'Cận lâm sàng :' as thuoc,  CD.ngaykcb "
                            + " FROM " + ClsTableName.tbl_c_khambenh + " AS KB "
                            + " LEFT JOIN " + ClsTableName.tbl_c_chidinhcls + " AS CD "
                            + "      ON (KB.mabn = CD.mabn and KB.makb = CD.makb and KB.maphong = CD.maphong and CD.xoa = 0 and CD.thanhtien > 0) "
                            + " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS CLS "
                            + "      ON CD.macls =  CLS.macls"
                            + " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV "
                            + "      ON KB.manv = NV.manv "
                            + " WHERE KB.mabn=:mabn "
                            + "  and   CLS.kho <> 'KB' "
                            + "  and   date_part('day', CD.ngaykcb)   = " + pNgayKCB.Day.ToString()
                            + "  and   date_part('month', CD.ngaykcb) = " + pNgayKCB.Month.ToString()
                            + "  and   date_part('year', CD.ngaykcb)  = " + pNgayKCB.Year.ToString()
                            + " ORDER BY CD.stt";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaBN;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }

        /// <summary>
        /// Trả về thông tin chứng từ: Số ngày ủ, Chẩn đoán thêm, Dặn dò, ăn kiêng,...
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pManv"></param>
        /// <param name="pNgayLap"></param>
        /// <returns></returns>
        public DataTable GetChungTu(string pMabn, string pMakb, string pManv, DateTime pNgayLap)
        {
            dt = new DataTable();
            try
            {
                // Returns the patient's outpatient documents (noitru = 0, xoa = 0, kyhieu not
                // 'TVT') for exam makh = pMakb, written by staff pManv on the day of pNgayLap, in
                // sohd order. The inner join on taikhoan drops documents whose account has no
                // staff row.
                string sql = " SELECT sohd, kho, ngayuong, taikham, chedoan, sinhhoat, ghichu, boan, benhnang, tresot, thobt, phancm, trekhat, ct.taikhoan  FROM " + ClsTableName.tbl_c_chungtu
                                + " AS ct "
                                + "       INNER JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON ct.taikhoan = nv.taikhoan "
                                + " WHERE ct.mabn =:mabn AND ct.makh =:makh AND ct.manv =:manv AND xoa = 0 and ct.noitru = 0 and kyhieu != 'TVT' "
                                + "   AND date_part('day',ngaylap)   = " + pNgayLap.Day.ToString()
                                + "   AND date_part('month',ngaylap) = " + pNgayLap.Month.ToString()
                                + "   AND date_part('year',ngaylap)  = " + pNgayLap.Year.ToString()
                                + " ORDER BY sohd ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makh", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pManv;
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
        /// Lấy về các thành phần trong toa thuốc được xuất trên giấy
        /// </summary>
        /// <param name="pSoHD"></param>
        /// <param name="pMabn"></param>
        /// <param name="pNgayLap"></param>
        /// <returns></returns>
        public DataTable GetToaThuoc(string pSoHD, string pMabn, DateTime pNgayLap)
        {
            dt = new DataTable();
            dt.TableName = "toathuoc";
            try
            {
                string sql = "";
                // thanhtien and tienvat fall back to quantity times price when the stored amount
                // is 0 or null; theodon 10 and giaban 2000 with no thanhtien give 20000. slcu
                // reads the tables' soluong column, not the soluong output alias, which is
                // PS.theodon. sltanggiam starts at 0, and trangthai and change are one-space
                // placeholders.
                sql += " SELECT PS.mahh, TH.tenhh, TH.tenhc, TH.hamluong, COALESCE(TH.theodon, '0') as theodon, dvt, giavat, giaban, handung, PS.theodon as soluong, (case when COALESCE(PS.thanhtien, 0) = 0 then (PS.theodon * PS.giaban) else PS.thanhtien end) as thanhtien,"
                        + "        (case when COALESCE(PS.tienvat, 0) = 0 then (PS.theodon * PS.giavat)else PS.tienvat end) as tienvat,"
                        + "        cachuong, ' ' as trangthai, ' ' as change, solo, visa, "
                        + "        soluong as slcu, 0 as sltanggiam, stt, PS.taikhoan, PS.giakc, PS.giabhyt, PS.thanhtienbhyt, PS.bhyt, PS.thuock, COALESCE(TH.dachat, 0) as dachat, COALESCE(TH.maloai, '') as maloai,"
                        + "        COALESCE(PS.sdnguonkhac, 0) as sdnguonkhac";
                sql += " FROM " + ClsTableName.tbl_c_pshdxn + " AS PS ";
                sql += " INNER JOIN " + ClsTableName.tbl_dmthuoc + " AS TH ";
                sql += "      ON PS.mahh = TH.mahh ";

                // An empty pSoHD selects lines not yet tied to a document number (sohd = '') with
                // a positive quantity, across all patients and dates. pMabn and pNgayLap are
                // ignored in this branch.
                if (pSoHD == "")
                {
                    sql += " WHERE PS.sohd = ''" + " AND PS.theodon >0 AND PS.xoa = 0 AND PS.loaixn = 'xbb'";
                    sql += " ORDER BY stt ";
                    cmd = new NpgsqlCommand(sql, bsConn);
                }
                else
                {
                    // A given document number narrows the rows to that number, this patient and
                    // the day of pNgayLap. Here lines with zero quantity are kept.
                    sql += " WHERE PS.sohd =:sohd AND PS.xoa = 0 AND PS.loaixn = 'xbb'";
                    sql += "   AND PS.mabn = :mabn";
                    sql += "   AND date_part('day', PS.ngaylap)   = " + pNgayLap.Day.ToString();
                    sql += "   AND date_part('month', PS.ngaylap) = " + pNgayLap.Month.ToString();
                    sql += "   AND date_part('year', PS.ngaylap)  = " + pNgayLap.Year.ToString();
                    sql += " ORDER BY stt ";

                    cmd = new NpgsqlCommand(sql, bsConn);
                    cmd.Parameters.Add(new NpgsqlParameter("sohd", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pSoHD;
                    cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMabn;
                }
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch
            {
                // Any failure, not only a database error, makes the method return null instead of
                // a table, so callers have to test for null.
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Lấy % thu bệnh nhân
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public string GetPTThuHienTai(string pMabn, string pMakb)
        {
            // Reads ptthu of the registration with this patient and exam code, with null stored as
            // 0, and returns it as text. A missing value gives ''.
            return GetOneRowH("SELECT COALESCE(ptthu, 0) as ptthu " +
                              " FROM " + ClsTableName.tbl_c_psdangky
                             , "mabn", pMabn, "makb = '" + EscapeSql(pMakb) + "'")["ptthu"]?.ToString() ?? "";
        }
        /// <summary>
        /// Lấy mã đơn vị hành chính của bệnh nhân
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public string GetMaDvHd(string pMabn, string pMakb)
        {
            // Reads madvhd of the registration with this patient and exam code, with null turned
            // into '', and returns it as text.
            return GetOneRowH("SELECT COALESCE(madvhd, '') as madvhd " +
                              " FROM " + ClsTableName.tbl_c_psdangky
                             , "mabn", pMabn, "makb = '" + EscapeSql(pMakb) + "'")["madvhd"]?.ToString()??"";
        }

        public string GetMaDv(string pMaphong)
        {
            // Returns the room's unit code madv. The registration methods call it once per
            // inserted row to fill their madv columns.
            return GetOneRowH("SELECT madv " +
                              " FROM " + ClsTableName.tbl_dmphong
                             , "maphong", pMaphong)["madv"]?.ToString()??"";

        }

        /// <summary>
        /// Lấy tỉ lệ hành chính
        /// </summary>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public double GetTiLeHd(string pMadvhd)
        {
            // A null tile counts as 1. The '0' prefix lets an empty result parse as 0: '1.5'
            // becomes '01.5', which is 1.5, and '' becomes '0', which is 0.
            return Convert.ToDouble("0"+ GetOneRowH("SELECT COALESCE(tile, 1) as tile " +
                              " FROM " + ClsTableName.tbl_dmdonvihd
                             , "madvhd", pMadvhd)["tile"]?.ToString());
        }

        /// <summary>
        /// Lấy % thu
        /// </summary>
        /// <param name="pMacc"></param>
        /// <returns></returns>
        public string GetPTThu(string pMacc, string pMaql)
        {
            // Looks up ptthu in tbl_dmchucai by macc and maql among rows with moi = 1.
            // DangKyTaiKhamBANT passes the first two characters of a card number as macc and the
            // third as maql.
            Hashtable ht = GetOneRowH("SELECT COALESCE(ptthu, 0) as ptthu " +
                              " FROM " + ClsTableName.tbl_dmchucai
                             , "macc", pMacc, "moi = 1 and maql = '"+EscapeSql(pMaql)+"'");
            // A missing row gives ''. Callers turn that into 0 through their '0' + value
            // conversions.
            string s = ht != null ? ht["ptthu"]?.ToString() ?? "" : "";
            return s;
        }
        /// <summary>
        /// Lấy số tltt song song kỹ thuật cao
        /// </summary>
        /// <param name="pMacc"></param>
        /// <returns></returns>
        public string GetSotltt(string pMacc, string pMaql)
        {
            // Reads sotltt_ktc by the same macc, maql and moi = 1 lookup as GetPTThu, and returns
            // '' when no row is found.
            Hashtable ht = GetOneRowH("SELECT sotltt_ktc FROM " + ClsTableName.tbl_dmchucai, "macc", pMacc
                                      , "moi = 1 and maql = '" + EscapeSql(pMaql) + "'");
            string s = ht != null ? ht["sotltt_ktc"]?.ToString() ?? "" : "";
            return s;
        }
        /// <summary>
        /// Lists patients with an open outpatient record who have not yet been registered again on
        /// pNgayLv, one row per registration. Each row has every column that DangKyTaiKhamBANT
        /// reads, plus a chon column that is false in every row. DangKyTaiKhamBANT checks chon
        /// before it processes a row.
        /// </summary>
        public DataTable GetBNBenhAnNgoaiTru(DateTime pNgayLv,bool pOpc)
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += "  SELECT DISTINCT PS.mabn, PS.makb, BN.holot, BN.ten, BN.holot || ' ' || BN.ten AS hoten, BN.diachi, BN.ngaysinh,";
                sql += "          CAST(BN.gioitinh AS INT), CASE WHEN BN.gioitinh = 1 THEN 'Nam' ELSE 'Nữ' END AS gt,";
                sql += "          BN.dienthoai, BN.cmnd, BN.noict, BN.macv, tencv, BN.maqg,";
                sql += "          BN.manghe, tennghe, BN.madt, DT.tendt,BN.matg, tentg,";
                sql += "          BN.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa, BN.thamgiabh, BN.maloaicb,";
                sql += "          PS.maba, PS.ngaydk,  NT.maphong, PS.trangthaichuyentuyen, ";
                sql += "          NT.madv, DV.tendv, COALESCE(NT.mabenhan, '') as mabenhan, ";
                sql += "          PS.manoigt, PS.noigt, PS.cdoantd, PS.madt AS madtuong, DTG.tendt AS tendtuong,";
                // The diagnosis columns take the current inpatient diagnosis when NT.maicd is set
                // and otherwise the admission columns ending in vv. All four columns switch on the
                // same maicd test.
                sql += "          (case when COALESCE(NT.maicd, '') = '' then NT.maicdvv else NT.maicd end) as maicd, ";
                sql += "          (case when COALESCE(NT.maicd, '') = '' then NT.kqcdoanvv else NT.kqcdoan end) as kqcdoan, ";
                sql += "          (case when COALESCE(NT.maicd, '') = '' then NT.maicdpvv else NT.maicdp end) as maicdp, ";
                sql += "          (case when COALESCE(NT.maicd, '') = '' then NT.kqcdoanpvv else NT.kqcdoanp end) as kqcdoanp,";
                sql += "          NT.manv,";
                sql += "          PS.tienck, PS.khamdv, PS.tuoi, CAST(PS.dvttuoi AS INT) as id,";
                // dvttuoi is spelled out here: 1 becomes 'Tuổi', 2 'Tháng', and anything else
                // 'Ngày'. The numeric code stays in id.
                sql += "          (CASE WHEN PS.dvttuoi = 1 THEN 'Tuổi' WHEN PS.dvttuoi = 2 THEN 'Tháng' ELSE 'Ngày' END) AS dvttuoi,";
                sql += "          PS.mathe, PS.ngaybd, PS.ngaykt,";
                sql += "          PS.mabvdk, BVDK.tenbv AS tenbvdk, ";
                sql += "          PS.mabvkb, BVKB.tenbv AS tenbvkb, ";
                sql += "          PS.manoicap, NC.tennoicap, PS.tuyen, PS.namsinh,";
                sql += "          PS.loaiqh, PS.hotenqh, PS.diachiqh, PS.dienthoaiqh,";
                sql += "          PS.benhnhan_lao, PS.mabv_dieutri_lao, PS.ngaychungnhan_lao,";
                sql += "          false as chon";
                sql += " FROM " + ClsTableName.tbl_c_psdangky + " AS PS ";
                // Only inpatient rows still open (namvien = 0, ravien = 0) for the same record
                // maba join. The later PS.makb = NT.makb test ties each registration to the exam
                // code that the inpatient row points at. DangKyTaiKhamBANT moves that pointer to
                // the new code.
                sql += "     INNER JOIN " + ClsTableName.tbl_c_bnnoitru + " AS NT ON (PS.mabn = NT.mabn AND PS.maba = NT.maba AND NT.namvien = 0 AND NT.ravien = 0) ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS DV ON NT.madv = DV.madv ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON PS.mabn = BN.mabn ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS DT ON BN.madt = DT.madt ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS TG ON BN.matg = TG.matg ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS N ON BN.manghe = N.manghe ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS CV ON BN.macv = CV.macv ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmxa + " AS XA ON BN.maxa = XA.maxa ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON XA.mahuyen = huyen.mahuyen";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS DTG ON PS.madt = DTG.madt ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVDK ON PS.mabvdk = BVDK.mabv ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS BVKB ON PS.mabvkb = BVKB.mabv ";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS NC ON PS.manoicap = NC.manoicap ";
                sql += " WHERE (PS.themoi != 0 OR PS.cothe = 0) ";
                sql += " AND    PS.bant = 1";
                sql += " AND    PS.luubenh = 3";
                sql += " AND    PS.makb = NT.makb";
                // With pOpc only registrations with a non-zero dieutriopc are listed.
                if (pOpc)
                {
                    sql += " AND    PS.dieutriopc != 0";
                }
                // Patients who already have a registration with luubenh = 3 and bant = 1 dated on
                // pNgayLv are left out. DangKyTaiKhamBANT writes its new rows with those values,
                // so a patient registered that day is gone from the list on the next load.
                sql += " AND    PS.mabn not in (select mabn from " + ClsTableName.tbl_c_psdangky;
                sql += "                        where luubenh = 3 and bant = 1 ";
                sql += "                         and  date_part('day',ngaydk) = " + pNgayLv.Day.ToString();
                sql += "                         and  date_part('month',ngaydk) = " + pNgayLv.Month.ToString();
                sql += "                         and  date_part('year',ngaydk)  = " + pNgayLv.Year.ToString() + ")";
                cmd = new NpgsqlCommand(sql, bsConn);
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
        /// Đăng ký cho bệnh nhân tái khám
        /// </summary>
        /// <param name="pDanhSach"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="htCls"></param>
        /// <param name="pMaicd"></param>
        /// <param name="pKqcdoan"></param>
        /// <param name="pMaicdp"></param>
        /// <param name="pKqcdoanp"></param>
        /// <param name="pDavisoft"></param>
        /// <param name="pTenPhong"></param>
        /// <param name="pLoaiPhong"></param>
        /// <param name="pBH"></param>
        /// <param name="pTienCk"></param>
        /// <param name="pKhamDv"></param>
        /// <param name="pPsPhaiTra"></param>
        /// <param name="pMaNoiGt"></param>
        /// <param name="pNoiGt"></param>
        /// <returns></returns>
        public string DangKyTaiKhamBANT(DataTable pDanhSach,string pMaPhong,DateTime pNgayDk,
            string pTaikhoan, string pTenmay, string pThangkt, string pNamkt, Hashtable htCls,
            string pMaicd, string pKqcdoan, string pMaicdp, string pKqcdoanp, bool pDavisoft,
            string pTenPhong,string pLoaiPhong, bool pBH, double pTienCk, int pKhamDv, int pPsPhaiTra
            ,string pMaNoiGt, string pNoiGt,int pOpc, int pMienChiTra, DateTime pNgayMienCt, int pTuyenXml
            ,int pBenhnhan_lao, string pMabv_dieutri_lao, DateTime? pNgaychungnhan_lao
            ,bool LaoLanhThuoc, string Socttd, string TrangThaiChuyenTuyen, DateTime? Tungaytd, DateTime? Denngaytd, string GiayLuuChuyenTuyen)
        {
            string s = "";
            string sokb = "";
            // An empty or null TrangThaiChuyenTuyen becomes '0' and so 0, which the first insert
            // branch reads as "keep the previous registration's value". This conversion runs
            // before the try, so a non-numeric value throws before any transaction opens.
            int iTrangThaiChuyenTuyen =Convert.ToInt16("0" + TrangThaiChuyenTuyen);
            try
            {

                // Each ticked row (chon equal to a boxed true) gets its own serializable
                // transaction, committed at the end of that row. When a later row fails, the
                // earlier ones stay committed and only the current row is rolled back.
                foreach (DataRow dr in pDanhSach.Rows)
                {
                    if (dr["chon"].Equals(true))
                    {
                        trans = bsConn.BeginTransaction(IsolationLevel.Serializable);
                        // Takes the lowest makb that is still free (tam and dacap both false) and
                        // marks it tam = true, dacap = false in the same transaction. When no free
                        // code exists, sokb is '' and the row gets no writes, but its empty
                        // transaction still commits.
                        sokb = GetOneValue("SELECT makb FROM " + ClsTableName.tbl_c_sokb +
                                            " WHERE tam = FALSE and dacap = FALSE ORDER BY makb ASC", "makb", trans)?.ToString() ?? "";
                        if (sokb != "")
                        {
                            PgUpdate(ClsTableName.tbl_c_sokb, new string[] { "makb" }
                                , new string[] { "makb", "tam", "dacap" }
                                , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, 
                                    NpgsqlTypes.NpgsqlDbType.Boolean, NpgsqlTypes.NpgsqlDbType.Boolean }
                                , new object[] { sokb, true, false }
                                , trans);
                            //Thông tin bệnh án gần đây

                            string sql = "";

                            // Copies the patient's latest registration for this record maba,
                            // newest ngaydk first, and adds the object type's sdnguonkhac as
                            // sdnguonkhacdm. Most values of the new registration come from this
                            // Hashtable ht1.
                            sql += " select a.*, COALESCE(b.sdnguonkhac, 0) as sdnguonkhacdm from " + ClsTableName.tbl_c_psdangky + " as a";
                            sql += " left join " + ClsTableName.tbl_dmdoituong + " as b on a.madt = b.madt";
                            sql += " where mabn = '" + EscapeSql(dr["mabn"]?.ToString()) + "' and maba = '" + EscapeSql(dr["maba"]?.ToString()) + "'";
                            sql += " order by ngaydk desc ";
                            sql += " limit 1";
                            Hashtable ht1 = GetOneRowH(sql);

                            // ngaysinh is cast directly to DateTime, so each ticked row needs a
                            // birth date that is not null.
                            DateTime dNgaysinh = (DateTime)dr["ngaysinh"];
                            // monthsApart counts steps between calendar months, not full months.
                            // Born 20 Dec 2023 and registering 5 Jan 2024 gives 1 - 12 + 12 × 1 =
                            // 1.
                            int monthsApart = pNgayDk.Month - dNgaysinh.Month + 12 * (pNgayDk.Year - dNgaysinh.Year );
                            // Up to 72 months the age is kept in months, or in days when under 30
                            // days; beyond that it is the difference in years only. Born 15 Mar
                            // 2020 and registering 10 Jan 2024 gives 1 - 3 + 48 = 46, so tuoi 46
                            // with dvttuoi 2. Born 1 Jun 2010 gives 163 months, so tuoi 14 with
                            // dvttuoi 1. A 10-day-old baby gets tuoi 10 with dvttuoi 3.
                            if (monthsApart <= 72)
                            {
                                if ((pNgayDk - dNgaysinh).TotalDays < 30)
                                {
                                    ht1["tuoi"] = (int)(pNgayDk - dNgaysinh).TotalDays;
                                    ht1["dvttuoi"] = 3;
                                }
                                else
                                {
                                    ht1["tuoi"] = monthsApart;
                                    ht1["dvttuoi"] = 2;
                                }

                            }
                            else
                            {
                                ht1["tuoi"] = pNgayDk.Year - dNgaysinh.Year;
                                ht1["dvttuoi"] = 1;
                            }
                            // Fees are worked out only for rows with a card number. Without one,
                            // ptthu and tienthu_ktc are set to 0, while luongtt and tienthu keep
                            // the copied values.
                            if ((dr["mathe"]?.ToString()??"") != "")
                            {
                                //Lấy và tính tiền thu tại các phòng khám
                                double dLuongTT = Convert.ToDouble("0" + ClsThamSo.GetThamSo("luongtt"));
                                // tuyen "0" takes the percentage straight from GetPTThu, using the
                                // copied card number's first two characters as macc and its third
                                // as maql. A card starting 'AB3' gives 'AB' and '3'.
                                if ((ht1["tuyen"]?.ToString() ?? "") == "0" )
                                {
                                    ht1["ptthu"] = Convert.ToDecimal("0" + GetPTThu(ht1["mathe"].ToString().Substring(0, 2), ht1["mathe"].ToString().Substring(2, 1)));
                                }
                                else
                                {
                                    string pPp = ClsThamSo.GetThamSo("luat46qh13");
                                    decimal pPtthu = Convert.ToDecimal("0" + GetPTThu(ht1["mathe"].ToString().Substring(0, 2), ht1["mathe"].ToString().Substring(2, 1)));
                                    decimal pPtThuTraiTuyen = Convert.ToDecimal("0" + ClsThamSo.GetThamSo("pttraituyenngoai"));

                                    // luat46qh13 "1" uses the flat rate pttraituyenngoai. Any
                                    // other non-zero value blends that rate t with the card's rate
                                    // as (1 - t/100) × ptthu + t, so t = 40 and ptthu 80 give 0.6
                                    // × 80 + 40 = 88.
                                    if (pPp != "0")
                                    {
                                        ht1["ptthu"] = pPp=="1"? pPtThuTraiTuyen : ((1 - pPtThuTraiTuyen / 100)*pPtthu + pPtThuTraiTuyen);
                                    }
                                    else
                                    {
                                        // With luat46qh13 "0" the rate follows hangbv: 3 gives 30,
                                        // 2 gives 50 and 1 gives 70. Any other value leaves ptthu
                                        // as copied from the previous registration.
                                        switch (Convert.ToInt32("0" + ClsThamSo.GetThamSo("hangbv")))
                                        {
                                            case 3:
                                                {
                                                    ht1["ptthu"] = 30;
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    ht1["ptthu"] = 50;
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    ht1["ptthu"] = 70;
                                                    break;
                                                }
                                        }
                                    }
                                }

                                ht1["luongtt"] = dLuongTT;
                                // tienthu is the percentage ptramthu of luongtt, so 1000 and 15
                                // give 150. tienthu_ktc multiplies luongtt by the whole number
                                // sotltt_ktc for the card's macc and maql, which is 0 when none is
                                // found.
                                ht1["tienthu"] = dLuongTT * (Convert.ToDouble("0" + ClsThamSo.GetThamSo("ptramthu")) / 100);
                                ht1["tienthu_ktc"] = dLuongTT * Convert.ToInt32("0" + GetSotltt(ht1["mathe"].ToString().Substring(0, 2), ht1["mathe"].ToString().Substring(2, 1)));
                            }
                            else
                            {
                                ht1["ptthu"] = 0;
                                ht1["tienthu_ktc"] = 0;
                            }
                            //Lấy số Thứ tự lúc nhập phòng
                            double stt = GetMaxStt(pMaPhong) + 1;

                            // The referral document is read from disk when a path is given that is
                            // not the default name "giayluucv_" plus the new code. Otherwise null
                            // is stored. A missing file throws IOException, which the catch below
                            // rolls back and rethrows.
                            byte[] bGiayLuuChuyenTuyen = GiayLuuChuyenTuyen != "" && GiayLuuChuyenTuyen != "giayluucv_" + sokb ? File.ReadAllBytes(GiayLuuChuyenTuyen) : null;
                            //Cập nhật bảng Đăng ký
                            if (pMienChiTra == 0)
                            {
                                // With pMienChiTra 0 the card number comes from the ticked row and
                                // ptthu from the fee logic above. socttd, trangthaichuyentuyen,
                                // tungaytd and denngaytd take the arguments when given (non-empty,
                                // non-zero, non-null) and otherwise keep the previous
                                // registration's values.
                                string[] arrFieldD = {"mabn", "makb", "maba", "sott", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap"
                                            , "macc", "madt", "tuoi", "dvttuoi", "noigt", "cdoantd", "maicdtd", "socttd", "trangthaichuyentuyen", "tungaytd", "denngaytd", "loaiqh", "hotenqh", "diachiqh", "dienthoaiqh", "tienck", "khamdv", "ngaydk", "madv", "maphong", "taikhoan"
                                            , "tenmay", "thangkt", "namkt", "tuyen", "themoi", "cothe", "luongtt", "tienthu", "manoigt", "tienthu_ktc", "psphaitra", "hangbv"
                                            , "ptthu", "uutien", "ttkham", "luubenh", "bant", "namsinh", "tuyenbv", "dieutriopc",  "mienchitra", "sdnguonkhac", "tuyenxml"
                                            , "benhnhan_lao", "mabv_dieutri_lao", "ngaychungnhan_lao", "giayluuchuyentuyen"};
                                // The value array matches arrFieldD slot by slot. The fixed values
                                // 1, 3 and 1 set ttkham, luubenh and bant, the same luubenh and
                                // bant values GetBNBenhAnNgoaiTru filters on.
                                PgInsert(ClsTableName.tbl_c_psdangky, arrFieldD
                                    , new object[]{ ht1["mabn"], sokb, ht1["maba"],stt, dr["mathe"], dr["ngaybd"]
                                        , dr["ngaykt"], ht1["mabvdk"], ht1["mabvkb"],ht1["manoicap"], ht1["macc"],ht1["madt"] , ht1["tuoi"], ht1["dvttuoi"], pNoiGt, ht1["cdoantd"],ht1["maicdtd"],
                                        Socttd == "" ? ht1["socttd"] : Socttd, iTrangThaiChuyenTuyen == 0 ? ht1["trangthaichuyentuyen"] : iTrangThaiChuyenTuyen,
                                        Tungaytd == null ? ht1["tungaytd"] : Tungaytd, Denngaytd == null ? ht1["denngaytd"] : Denngaytd,
                                        ht1["loaiqh"], ht1["hotenqh"], ht1["diachiqh"], ht1["dienthoaiqh"],
                                        pTienCk, pKhamDv, pNgayDk, GetMaDv(pMaPhong),pMaPhong, pTaikhoan, pTenmay, pThangkt, pNamkt, ht1["tuyen"],ht1["themoi"]
                                        , ht1["cothe"], ht1["luongtt"],ht1["tienthu"], pMaNoiGt, ht1["tienthu_ktc"], pPsPhaiTra, ht1["hangbv"]
                                        , ht1["ptthu"], ht1["uutien"], 1, 3, 1, ht1["namsinh"], ht1["tuyenbv"], pOpc
                                        , pMienChiTra, ht1["sdnguonkhacdm"],pTuyenXml
                                        , pBenhnhan_lao, pMabv_dieutri_lao, pNgaychungnhan_lao, bGiayLuuChuyenTuyen
                                    },trans);
                            }
                            else
                            {
                                // Otherwise the card number is the previous registration's, ptthu
                                // is 0 and pNgayMienCt is stored as ngaymienct. The transfer
                                // fields are written as passed, with no fallback to the previous
                                // row, and maicdtd and socttd are not written.
                                string[] arrFieldD = {"mabn", "makb", "maba", "sott", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap"
                                            , "macc", "madt", "tuoi", "dvttuoi", "noigt", "cdoantd", "loaiqh", "hotenqh", "diachiqh", "dienthoaiqh", "tienck", "khamdv", "ngaydk", "madv", "maphong", "taikhoan"
                                            , "tenmay", "thangkt", "namkt", "tuyen", "themoi", "cothe", "luongtt", "tienthu", "manoigt", "tienthu_ktc", "psphaitra", "hangbv"
                                            , "ptthu", "uutien", "ttkham", "luubenh", "bant", "namsinh", "tuyenbv", "dieutriopc",  "mienchitra", "ngaymienct", "sdnguonkhac", "tuyenxml"
                                            , "benhnhan_lao", "mabv_dieutri_lao", "ngaychungnhan_lao", "trangthaichuyentuyen", "tungaytd", "denngaytd", "giayluuchuyentuyen"};
                                PgInsert(ClsTableName.tbl_c_psdangky, arrFieldD
                                    , new object[]{ ht1["mabn"], sokb, ht1["maba"],stt, ht1["mathe"], dr["ngaybd"]
                                        , dr["ngaykt"], ht1["mabvdk"], ht1["mabvkb"],ht1["manoicap"], ht1["macc"],ht1["madt"] , ht1["tuoi"], ht1["dvttuoi"], pNoiGt, ht1["cdoantd"],ht1["loaiqh"], ht1["hotenqh"], ht1["diachiqh"], ht1["dienthoaiqh"],
                                        pTienCk, pKhamDv, pNgayDk, GetMaDv(pMaPhong),pMaPhong, pTaikhoan, pTenmay, pThangkt, pNamkt, ht1["tuyen"],ht1["themoi"]
                                        , ht1["cothe"], ht1["luongtt"],ht1["tienthu"], pMaNoiGt, ht1["tienthu_ktc"], pPsPhaiTra, ht1["hangbv"]
                                        , 0, ht1["uutien"], 1, 3, 1, ht1["namsinh"], ht1["tuyenbv"], pOpc
                                        , pMienChiTra,pNgayMienCt, ht1["sdnguonkhacdm"], pTuyenXml
                                        , pBenhnhan_lao, pMabv_dieutri_lao, pNgaychungnhan_lao, iTrangThaiChuyenTuyen
                                        , Tungaytd, Denngaytd, bGiayLuuChuyenTuyen
                                    }, trans);
                            }
                            //Nhập thông tin Davisoft
                            if (pDavisoft && pLoaiPhong != "")
                            {
                                // When the pDavisoft flag is set and a room type is given, a queue
                                // entry goes into tbl_c_order. It uses the room code as id, the
                                // same stt, the name built from holot and ten, and the age text
                                // with ' th' added for months or ' ng' for days, e.g. '8 th'.
                                string[] arrFieldDS = {"id" , "tenphongkham", "loai", "stt", "mabn", "tenbn",
                                             "diachi", "cmnd", "gioitinh", "tuoi", "sobhyt",
                                             "uutien", "capnhat", "ghichu"};
                                NpgsqlTypes.NpgsqlDbType[] arrTypeDS = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,
                                            NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,
                                            NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,
                                            NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Boolean, NpgsqlTypes.NpgsqlDbType.Boolean,
                                            NpgsqlTypes.NpgsqlDbType.Varchar
                                };
                                PgInsert(ClsTableName.tbl_c_order, arrFieldDS, arrTypeDS, new object[]{
                                        pMaPhong, pTenPhong, pLoaiPhong, stt, ht1["mabn"], dr["holot"]?.ToString()+" "+ dr["ten"]?.ToString(),dr["diachi"]?.ToString()??"", dr["cmnd"]?.ToString()??"", dr["gt"], dr["tuoi"]?.ToString()+ ((ht1["dvttuoi"]?.ToString()??"")=="2"? " th": (ht1["dvttuoi"]?.ToString() ?? "") == "3" ? " ng":"") , ht1["mathe"],false,false,""
                                    }, trans);
                            }
                            //Cập nhật bảng khám bệnh
                            string[] arrFieldK = {"mabn", "makb", "maba", "sott", "ngaykcb", "madv", "maphong", "dakham", "tinhtrang", "thangkt", "namkt", "taikhoan", "tenmay", "ngaybenh", "bant"};
                            // The new exam row is written under the new code sokb with dakham 0
                            // and tinhtrang 1, dated pNgayDk in period pThangkt/pNamkt.
                            PgInsert(ClsTableName.tbl_c_khambenh, arrFieldK, new object[]{ht1["mabn"], sokb, ht1["maba"],stt, pNgayDk, GetMaDv(pMaPhong),
                                        pMaPhong, 0, 1,pThangkt,pNamkt, pTaikhoan, pTenmay,1, 1}, trans);

                            string[] arrFieldP = { "maphong", "succhua" };
                            NpgsqlTypes.NpgsqlDbType[] arrTypeP = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
                            // Stores stt as the room's succhua, so the next registration in this
                            // room gets stt + 1.
                            PgUpdate(ClsTableName.tbl_dmphong, new string[] { "maphong" }, arrFieldP, arrTypeP, new object[] { pMaPhong, stt }, trans);
                            
                            //Đăng ký CLS chỉ đinh về luôn phòng tái khám
                            if (htCls != null)
                            {
                               
                                // With pBH the test's insurance price giabh is used, otherwise the
                                // general price giadan. dongia and thanhtien take pTienCk.
                                // chenhlech is the amount by which pTienCk exceeds that price,
                                // else 0: pTienCk 120 against giabh 100 gives 20.
                                object dGia = pBH ? htCls["giabh"] : htCls["giadan"];
                                string[] arrFieldCll = {"mabn", "makb", "maba", "madt", "madv", "maphong", "ngaykcb", "soctvp"
                                            ,"macls","soluong","dongia", "giabh","chenhlech", "dichvu","thanhtien"
                                            , "taikhoan", "tenmay", "thangkt", "namkt","stt","tinhtrang","bhyt","bant","tile","giabhdm"};
                                PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldCll
                                    , new object[]{ ht1["mabn"],sokb, ht1["maba"],ht1["madt"]?.ToString()??"",GetMaDv(pMaPhong),pMaPhong,
                                        pNgayDk,"",htCls["macls"],1,pTienCk,dGia,
                                        Convert.ToDouble("0"+ pTienCk.ToString())>Convert.ToDouble("0" + dGia?.ToString())?Convert.ToDouble("0" + pTienCk.ToString())- Convert.ToDouble("0" + dGia?.ToString()):0,
                                        pKhamDv, pTienCk, pTaikhoan,pTenmay, pThangkt, pNamkt,1,ht1["tinhtrang"],htCls["bhyt"],1, 100,dGia}
                                        , trans);
                            }
                            // Only now, after every row for this patient has been written, is the
                            // reserved code marked dacap = true.
                            PgUpdate(ClsTableName.tbl_c_sokb, new string[] {"makb" }
                                , new string[] { "makb", "tam", "dacap" }
                                , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,
                                    NpgsqlTypes.NpgsqlDbType.Boolean,NpgsqlTypes.NpgsqlDbType.Boolean }
                                , new object[] { sokb, true, true }
                                , trans);
                            //Cập nhật thu thái THÊM MỚI
                            PgUpdate(ClsTableName.tbl_c_psdangky, new string[] { "mabn", "makb" }
                                    , new string[] { "mabn", "makb", "luubenh" }
                                    , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric },
                                    new object[] { dr["mabn"], dr["makb"], 0 },
                                    trans);

                            //Cập nhật bảng qtdieutri
                            arrField = new string[] { "mabn", "makb", "maba", "ngaygio", "madv", "maphong", "thangkt", "namkt", "sogiuong", "buong", "maxt" };
                            // The treatment log reuses sogiuong and buong to store the test code
                            // and its price. The price is the general price for object type "06"
                            // and the insurance price otherwise. When htCls is null the test code
                            // is null and the price is 0.
                            PgInsert(ClsTableName.tbl_c_qtdieutri, arrField, new object[]
                                                { ht1["mabn"], sokb, ht1["maba"], pNgayDk, GetMaDv(pMaPhong), pMaPhong, pThangkt, pNamkt, htCls?["macls"],ht1["madt"]?.ToString()=="06"? Convert.ToDouble(htCls?["giadan"]):Convert.ToDouble(htCls?["giabh"]), "07" }
                                                , trans);

                            //Cập nhật nhập viện
                            arrField = new string[] { "mabn", "maba", "makb", "maphong" };
                            arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                            // The previous registration, matched by the ticked row's mabn and
                            // makb, has just been set to luubenh 0. Here the record's inpatient
                            // row is pointed at the new exam code and room, which moves it off the
                            // old code that GetBNBenhAnNgoaiTru joined on.
                            PgUpdate(ClsTableName.tbl_c_bnnoitru, new string[] { "mabn", "maba" }
                                                , arrField, arrType, new object[] { ht1["mabn"], ht1["maba"], sokb, pMaPhong }, trans);

                            //Lưu thong tin doi tuong tra trc
                            if (pOpc == 2)
                            {
                                // For pOpc 2 a row with the new code goes into tbl_fhi_qtdieutri
                                // with dakham 0 and the card validity dates from the ticked row.
                                // Those dates are sent as Date, so their time part is dropped.
                                PgInsert(ClsTableName.tbl_fhi_qtdieutri, new string[] { "mabn", "mabenhan", "makb", "ngaydt", "dakham", "madt", "mathe", "hanbd", "hankt", "mabvdk" }
                                        , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Varchar }
                                        , new object[] { ht1["mabn"], dr["mabenhan"], sokb, pNgayDk, 0, ht1["madt"], ht1["mathe"]?.ToString() ?? "", dr["ngaybd"], dr["ngaykt"], ht1["mabvdk"] }
                                        , trans);
                                if ((ht1["mathe"]?.ToString() ?? "") != "")
                                {
                                    // With a card number, AFHI_DMChon.InsertSothebhyt also
                                    // receives the record code, patient, card, validity dates and
                                    // pNgayDk. No transaction is passed to this call.
                                    OTH.FHI.Adapter.AFHI_DMChon.InsertSothebhyt(dr["mabenhan"]?.ToString() ?? "", ht1["mabn"]?.ToString() ?? "",
                                        ht1["mathe"]?.ToString() ?? "", (DateTime)dr["ngaybd"], (DateTime)dr["ngaykt"], pNgayDk);
                                }
                            }

                        }
                        // Commits each ticked row on its own, including a row that found no free
                        // code.
                        trans.Commit();
                    }
                }
                // Returns the code of the last ticked row. It is '' when nothing was ticked or
                // when that last row found no free code.
                s = sokb;
            }
            catch (NpgsqlException ex)
            {
                // Any error rolls back the current patient's transaction before it is rethrown.
                trans.Rollback();
                throw ex;
            }
            catch (Exception)
            {
                // Other exceptions, such as an IOException from reading the referral document, are
                // rolled back the same way and rethrown with throw.
                trans?.Rollback();
                throw;
            }

            return s;
        }


        /// <summary>
        /// Đăng ký khám sức khỏe theo hợp đồng
        /// </summary>
        /// <param name="pBenhNhan"></param>
        /// <param name="pMakb"></param>
        /// <param name="pMadt"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="pCls"></param>
        /// <param name="pMaDanToc"></param>
        /// <param name="pMaTonGiao"></param>
        /// <param name="pMaNghe"></param>
        /// <param name="pMaChucVu"></param>
        /// <param name="pNoiCt"></param>
        /// <param name="pDiaChiNoiCt"></param>
        /// <param name="pDaThu"></param>
        /// <returns></returns>
        public bool DangKyKSKHopDong_HoaHao(DataRow pBenhNhan, string pMakb, string pMadt, string pMaPhong, DateTime pNgayDk, 
            string pTaikhoan, string pTenmay, string pThangkt, string pNamkt, DataTable pCls,
            string pMaDanToc, string pMaTonGiao, string pMaNghe, string pMaChucVu, string pNoiCt, string pDiaChiNoiCt, bool pDaThu)
        {
            bool n = false;
            try
            {
                // One serializable transaction covers the patient upsert, the code marking, the
                // registration, the exam, the room counter and every test order. Any failure
                // therefore rolls back all of them.
                trans = bsConn.BeginTransaction(IsolationLevel.Serializable);
                // The patient master row is inserted when no row has this mabn and overwritten
                // otherwise. Both branches write the same 17 columns, with holot and ten trimmed
                // and maqg fixed to 'VN'. pMadt fills madtuong and pMaDanToc fills madt.
                if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmbenhnhan,"mabn",pBenhNhan["mabn"]?.ToString()??"")==null)
                {
                    arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "maxa", "madtuong", "madt"
                                                , "matg", "manghe", "macv", "maqg", "noict", "diachinoict" };
                    arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Numeric
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                    // gioitinh is parsed from '0' plus the row's text, so an empty value stores 0.
                    // The phone number is read from the DataRow column sdt and written to the
                    // table column dienthoai.
                    PgInsert(ClsTableName.tbl_dmbenhnhan, arrField, arrType
                                        , new object[] {pBenhNhan["mabn"]?.ToString()??"",pBenhNhan["holot"].ToString().Trim(),pBenhNhan["ten"].ToString().Trim(),
                                                    (DateTime)pBenhNhan["ngaysinh"],Convert.ToInt32("0"+pBenhNhan["gioitinh"]?.ToString()),pBenhNhan["diachi"]?.ToString()??"",
                                                    pBenhNhan["sdt"]?.ToString()??"",pBenhNhan["cmnd"]?.ToString()??"",pBenhNhan["maxa"]?.ToString()??"",
                                                    pMadt,pMaDanToc,pMaTonGiao,pMaNghe,pMaChucVu,"VN",pNoiCt,pDiaChiNoiCt
                                                    }, trans);
                }
                else
                {
                    arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "maxa", "madtuong", "madt"
                                                , "matg", "manghe", "macv", "maqg", "noict", "diachinoict" };
                    arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Numeric
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                    PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, arrType
                                        , new object[] {pBenhNhan["mabn"]?.ToString()??"",pBenhNhan["holot"].ToString().Trim(),pBenhNhan["ten"].ToString().Trim(),
                                                    (DateTime)pBenhNhan["ngaysinh"],Convert.ToInt32("0"+pBenhNhan["gioitinh"]?.ToString()),pBenhNhan["diachi"]?.ToString()??"",
                                                    pBenhNhan["sdt"]?.ToString()??"",pBenhNhan["cmnd"]?.ToString()??"",pBenhNhan["maxa"]?.ToString()??"",
                                                    pMadt,pMaDanToc,pMaTonGiao,pMaNghe,pMaChucVu,"VN",pNoiCt,pDiaChiNoiCt
                                                    }, trans);
                }
                // The caller supplies the exam code pMakb. Here it is marked tam = true and dacap
                // = false, with no lookup for a free code.
                PgUpdate(ClsTableName.tbl_c_sokb, new string[] { "makb" }
                                    , new string[] { "makb", "tam", "dacap" }
                                    , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Boolean, NpgsqlTypes.NpgsqlDbType.Boolean }
                                    , new object[] { pMakb, true, false }
                                    , trans);
                //Lấy số Thứ tự lúc nhập phòng
                double stt = GetMaxStt(pMaPhong)+1;

               //Cập nhật bảng Đăng ký
               string[] arrFieldD = {"mabn", "makb", "sott", "madvhd", "mabvkb", "madt", "tuoi", "dvttuoi", "ngaydk", "madv", "maphong", "taikhoan"
                                            , "tenmay", "thangkt", "namkt", "ttkham", "nhietdo"};
               // The registration values line up with arrFieldD and arrTypeD by position, 17 each.
               // mabvkb takes the mabvbh setting, ttkham is fixed at 1 and nhietdo at 37, and the
               // age comes from the row's tuoi and dvttuoi instead of being computed.
               NpgsqlTypes.NpgsqlDbType[] arrTypeD = {NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Numeric};
               PgInsert(ClsTableName.tbl_c_psdangky, arrFieldD, arrTypeD
                    , new object[]{ pBenhNhan["mabn"],pMakb, stt, pBenhNhan["madvhd"]
                                    ,LibraryApp.ClsThamSo.GetThamSo("mabvbh"), pMadt, pBenhNhan["tuoi"], pBenhNhan["dvttuoi"]
                                    , pNgayDk, GetMaDv(pMaPhong),pMaPhong, pTaikhoan, pTenmay, pThangkt, pNamkt, 1,37
                    },trans);

               //Cập nhật bảng khám bệnh
               string[] arrFieldK = {"mabn", "makb", "sott", "ngaykcb", "madv", "maphong", "dakham", "tinhtrang", "thangkt", "namkt", "taikhoan", "tenmay", "ngaybenh", "bant"};
               NpgsqlTypes.NpgsqlDbType[] arrTypeK = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric};
               
                // Exam rows start with dakham 0 here, while the PhuSanCT variant writes 1.
                PgInsert(ClsTableName.tbl_c_khambenh, arrFieldK, arrTypeK,
                        new object[]{pBenhNhan["mabn"], pMakb, stt, pNgayDk, GetMaDv(pMaPhong),
                                        pMaPhong, 0, 1,pThangkt,pNamkt, pTaikhoan, pTenmay,1, 1}, trans);
                string[] arrFieldP = { "maphong", "succhua" };
                NpgsqlTypes.NpgsqlDbType[] arrTypeP = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
                // Stores stt as the room's succhua so the next registration in this room gets stt
                // + 1.
                PgUpdate(ClsTableName.tbl_dmphong, new string[] { "maphong" }, arrFieldP, arrTypeP, new object[] { pMaPhong, stt }, trans);
                //Đăng ký CLS 
                if (pCls!=null && pCls.Rows.Count>0)
                {
                    // Test orders reuse arrFieldK and arrTypeK with 16 new columns. Each chosen
                    // test puts its dongia in both dongia and thanhtien. Each child of a package
                    // from GetCLSCon is added with price 0, so the amount sits only on the parent
                    // row. dathu is 1 when pDaThu is set.
                    arrFieldK = new string[] {"mabn", "makb", "madt", "madv", "maphong", "ngaykcb","macls","soluong"
                                                , "dongia", "thanhtien", "dathu","taikhoan", "tenmay", "thangkt", "namkt","stt"};
                    arrTypeK = new NpgsqlTypes.NpgsqlDbType[] {NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Timestamp
                                                ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric
                                                , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
                    foreach (DataRow dr in pCls.Rows)
                    {
                        PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldK, arrTypeK
                                , new object[] { pBenhNhan["mabn"], pMakb, pMadt, GetMaDv(pMaPhong), pMaPhong, pNgayDk,dr["macls"],1,dr["dongia"],dr["dongia"],
                                        pDaThu?1:0, pTaikhoan, pTenmay, pThangkt, pNamkt, 1}, trans);
                        // GetCLSCon replaces the shared dt field, but dCon holds the returned
                        // table, so the inner loop reads its own rows.
                        DataTable dCon = GetCLSCon(dr["macls"]?.ToString() ?? "");
                        if (dCon != null && dCon.Rows.Count > 0)
                        {
                            foreach (DataRow dra in dCon.Rows)
                            {
                                PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldK, arrTypeK
                                    , new object[] { pBenhNhan["mabn"], pMakb, pMadt, GetMaDv(pMaPhong), pMaPhong, pNgayDk,dra["macls"],1,0,0,
                                        pDaThu?1:0, pTaikhoan, pTenmay, pThangkt, pNamkt, 1}, trans);
                            }
                        }
                    }
                }
                trans.Commit();
                n = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            catch (Exception)
            {
                trans?.Rollback();
                throw;
            }
            return n;
        }


        /// <summary>
        /// Đăng ký khám sức khỏe theo hợp đồng
        /// </summary>
        /// <param name="pBenhNhan"></param>
        /// <param name="pMadt"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="pCls"></param>
        /// <param name="pMaDanToc"></param>
        /// <param name="pMaTonGiao"></param>
        /// <param name="pMaNghe"></param>
        /// <param name="pMaChucVu"></param>
        /// <param name="pNoiCt"></param>
        /// <param name="pDiaChiNoiCt"></param>
        /// <param name="pDaThu"></param>
        /// <returns></returns>
        public string DangKyKSKHopDong_PhuSanCT(DataRow pBenhNhan, string pMadt, string pMaPhong, DateTime pNgayDk,
            string pTaikhoan, string pTenmay, string pThangkt, string pNamkt, DataTable pCls,
            string pMaDanToc, string pMaTonGiao, string pMaNghe, string pMaChucVu, string pNoiCt, string pDiaChiNoiCt, bool pDaThu)
        {
            string s = "";
            string sokb = "";
            try
            {
                // Same flow as DangKyKSKHopDong_HoaHao, except that the exam code is drawn here
                // from tbl_c_sokb and returned as text instead of a flag.
                trans = bsConn.BeginTransaction(IsolationLevel.Serializable);
                if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmbenhnhan, "mabn", pBenhNhan["mabn"]?.ToString() ?? "") == null)
                {
                    arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "maxa", "madtuong", "madt"
                                                , "matg", "manghe", "macv", "maqg", "noict", "diachinoict" };
                    arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Numeric
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                    PgInsert(ClsTableName.tbl_dmbenhnhan, arrField, arrType
                                        , new object[] {pBenhNhan["mabn"]?.ToString()??"",pBenhNhan["holot"].ToString().Trim(),pBenhNhan["ten"].ToString().Trim(),
                                                    (DateTime)pBenhNhan["ngaysinh"],Convert.ToInt32("0"+pBenhNhan["gioitinh"]?.ToString()),pBenhNhan["diachi"]?.ToString()??"",
                                                    pBenhNhan["sdt"]?.ToString()??"",pBenhNhan["cmnd"]?.ToString()??"",pBenhNhan["maxa"]?.ToString()??"",
                                                    pMadt,pMaDanToc,pMaTonGiao,pMaNghe,pMaChucVu,"VN",pNoiCt,pDiaChiNoiCt
                                                    }, trans);
                }
                else
                {
                    arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "maxa", "madtuong", "madt"
                                                , "matg", "manghe", "macv", "maqg", "noict", "diachinoict" };
                    arrType = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Numeric
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                        , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar };
                    PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, arrType
                                        , new object[] {pBenhNhan["mabn"]?.ToString()??"",pBenhNhan["holot"].ToString().Trim(),pBenhNhan["ten"].ToString().Trim(),
                                                    (DateTime)pBenhNhan["ngaysinh"],Convert.ToInt32("0"+pBenhNhan["gioitinh"]?.ToString()),pBenhNhan["diachi"]?.ToString()??"",
                                                    pBenhNhan["sdt"]?.ToString()??"",pBenhNhan["cmnd"]?.ToString()??"",pBenhNhan["maxa"]?.ToString()??"",
                                                    pMadt,pMaDanToc,pMaTonGiao,pMaNghe,pMaChucVu,"VN",pNoiCt,pDiaChiNoiCt
                                                    }, trans); 
                }
                    // Takes the lowest free code (tam and dacap false) and reserves it with tam =
                    // true inside the serializable transaction. When none is free, the patient
                    // upsert above is rolled back and '' is returned.
                    sokb = GetOneValue("SELECT makb FROM " + ClsTableName.tbl_c_sokb +
                                            " WHERE tam = FALSE and dacap = FALSE ORDER BY makb ASC", "makb", trans)?.ToString() ?? "";
                if (sokb != "")
                {
                    PgUpdate(ClsTableName.tbl_c_sokb, new string[] { "makb" }
                                    , new string[] { "makb", "tam", "dacap" }
                                    , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Boolean, NpgsqlTypes.NpgsqlDbType.Boolean }
                                    , new object[] { sokb, true, false }
                                    , trans);
                }
                else
                {
                    trans.Rollback();
                    return s;
                }
                //Lấy số Thứ tự lúc nhập phòng
                double stt = GetMaxStt(pMaPhong) + 1;

                //Cập nhật bảng Đăng ký
                string[] arrFieldD = {"mabn", "makb", "sott", "madvhd", "mabvkb", "madt", "tuoi", "dvttuoi", "ngaydk", "madv", "maphong", "taikhoan"
                                            , "tenmay", "thangkt", "namkt", "ttkham", "nhietdo"};
                NpgsqlTypes.NpgsqlDbType[] arrTypeD = {NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Numeric};
                PgInsert(ClsTableName.tbl_c_psdangky, arrFieldD, arrTypeD
                     , new object[]{ pBenhNhan["mabn"],sokb, stt, pBenhNhan["madvhd"]
                                    ,LibraryApp.ClsThamSo.GetThamSo("mabvbh"), pMadt, pBenhNhan["tuoi"], pBenhNhan["dvttuoi"]
                                    , pNgayDk, GetMaDv(pMaPhong),pMaPhong, pTaikhoan, pTenmay, pThangkt, pNamkt, 1,37
                     }, trans);

                //Cập nhật bảng khám bệnh
                string[] arrFieldK = {"mabn", "makb", "sott", "ngaykcb", "madv", "maphong", "dakham", "tinhtrang", "thangkt", "namkt", "taikhoan", "tenmay", "ngaybenh", "bant"};
                NpgsqlTypes.NpgsqlDbType[] arrTypeK = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric
                                            , NpgsqlTypes.NpgsqlDbType.Timestamp, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                            , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric};

                PgInsert(ClsTableName.tbl_c_khambenh, arrFieldK, arrTypeK,
                        new object[]{pBenhNhan["mabn"],sokb, stt, pNgayDk, GetMaDv(pMaPhong),
                                        pMaPhong, 1, 1,pThangkt,pNamkt, pTaikhoan, pTenmay,1, 1}, trans);
                string[] arrFieldP = { "maphong", "succhua" };
                NpgsqlTypes.NpgsqlDbType[] arrTypeP = { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
                PgUpdate(ClsTableName.tbl_dmphong, new string[] { "maphong" }, arrFieldP, arrTypeP, new object[] { pMaPhong, stt }, trans);
                //Đăng ký CLS 
                if (pCls != null && pCls.Rows.Count > 0)
                {
                    arrFieldK = new string[] {"mabn", "makb", "madt", "madv", "maphong", "ngaykcb","macls","soluong"
                                                , "dongia", "thanhtien", "dathu","taikhoan", "tenmay", "thangkt", "namkt","stt"};
                    arrTypeK = new NpgsqlTypes.NpgsqlDbType[] {NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Timestamp
                                                ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Numeric
                                                , NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar
                                                , NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
                    foreach (DataRow dr in pCls.Rows)
                    {
                        PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldK, arrTypeK
                                , new object[] { pBenhNhan["mabn"], sokb, pMadt, GetMaDv(pMaPhong), pMaPhong, pNgayDk, dr["macls"],1,dr["dongia"],dr["dongia"],
                                        pDaThu?1:0, pTaikhoan, pTenmay, pThangkt, pNamkt, 1}, trans);
                        DataTable dCon = GetCLSCon(dr["macls"]?.ToString() ?? "");
                        if (dCon != null && dCon.Rows.Count > 0)
                        {
                            foreach (DataRow dra in dCon.Rows)
                            {
                                PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldK, arrTypeK
                                    , new object[] { pBenhNhan["mabn"], sokb, pMadt, GetMaDv(pMaPhong), pMaPhong, pNgayDk, dra["macls"],1,0,0,
                                        pDaThu?1:0, pTaikhoan, pTenmay, pThangkt, pNamkt, 1}, trans);
                            }
                        }
                    }
                }
                trans.Commit();
                s = sokb;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            return s;
        }

        /// <summary>
        ///  Lấy về các CLS con cho CLS gói
        /// </summary>
        /// <param name="pMacls"></param>
        /// <returns></returns>
        public DataTable GetCLSCon(string pMacls)
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " select macls ";
                sql += " from " + ClsTableName.tbl_dmcls;
                // Returns the child tests of package pMacls: rows whose macha is the package code
                // and whose laybo, sudung and tt37 are all 1. An empty table means the test has no
                // children, and a null code is bound as ''.
                sql += " where macha = :macha and laybo = 1 and sudung = 1 and tt37 = 1";
            
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("macha", pMacls ?? "");
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Lấy về chuẩn đoán lúc nhập viện/kham bệnh cuar bệnh nhân
        /// để gán vào tốm tắt quá trình khám bệnh
        /// </summary>
        /// <param name="pNgayLv"></param>
        /// <param name="pMakb"></param>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public string GetChuanDoan(string pMaBN, string pMaKB, DateTime pNgayLv)
        {
            string temp = "";
            dt = new DataTable();

            // Takes at most one exam, the earliest of the day that has an ICD code and is not
            // deleted, for these exam and patient codes. The loop below therefore runs zero times
            // or once.
            string sql = "";
            sql += " select distinct maicd, kqcdoan, maicdp, kqcdoanp, ngaykcb";
            sql += " from " + ClsTableName.tbl_c_khambenh;
            sql += " where date_part('day',ngaykcb) = " + pNgayLv.Day.ToString();
            sql += "   and  date_part('month',ngaykcb) = " + pNgayLv.Month.ToString();
            sql += "   and  date_part('year',ngaykcb)  = " + pNgayLv.Year.ToString();
            sql += "   and xoa     = 0 ";
            sql += "   and COALESCE(maicd, '') != ''";
            sql += "   and makb    = :makb";
            sql += "   and mabn    = :mabn";
            sql += " order by ngaykcb asc";
            sql += " limit 1";
            try
            {
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("makb", pMaKB ?? "");
                cmd.Parameters.AddWithValue("mabn", pMaBN ?? "");
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Builds 'diagnosis(ICD)' followed by the pcchandoan setting, the
                        // secondary diagnosis and ';', skipping each empty part. kqcdoan 'X',
                        // maicd 'J20' and kqcdoanp 'Y' give 'X(J20)', then the setting, then 'Y;'.
                        // DBNull prints as '', so null columns count as empty.
                        temp += (dr["kqcdoan"]?.ToString() ?? "") == "" ? "" : dr["kqcdoan"]?.ToString() ?? "";
                        temp += (dr["maicd"]?.ToString() ?? "") == "" ? "" : "(" + dr["maicd"]?.ToString() + ")";
                        temp += (dr["kqcdoanp"]?.ToString() ?? "") == "" ? "" : LibraryApp.ClsThamSo.GetThamSo("pcchandoan") + dr["kqcdoanp"]?.ToString() + ";";
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            //
            return temp;
        }
        /// <summary>
        /// Trạng thái đã khóa trả kq
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pKhoa"></param>
        /// <returns></returns>
        public bool UpdateDaIn(string pMabn, string pMakb,bool pKhoa)
        {
            bool n = false;
            try
            {
                string sql = "";         
                // Sets dain to 1 when pKhoa is set and to 0 otherwise. It only touches this
                // patient's registration for the exam code that has a contract unit code madvhd,
                // and leaves other registrations as they are.
                sql += " update " + ClsTableName.tbl_c_psdangky;
                sql += " set dain=:dain";
                sql += " WHERE COALESCE(madvhd, '') !=''";
                sql += " and mabn =:mabn and makb=:makb; ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("dain", pKhoa ? 1 : 0);
                cmd.ExecuteNonQuery();
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return n;
        }

        /// <summary>
        /// Cập nhật địa chỉ (mã xã và địa chỉ) của bệnh nhân
        /// </summary>
        public bool UpdateDiaChi(string pMabn, string pMaXa, string pDiaChi)
        {
            // Overwrites the commune code and the address in the patient master row and returns
            // true when at least one row changed. There is no try here, so database errors reach
            // the caller as thrown.
            string sql = "";
            sql += " update " + ClsTableName.tbl_dmbenhnhan;
            sql += " set maxa = :maxa, diachi = :diachi";
            sql += " WHERE mabn = :mabn";
            cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.AddWithValue("mabn", pMabn);
            cmd.Parameters.AddWithValue("maxa", pMaXa);
            cmd.Parameters.AddWithValue("diachi", pDiaChi);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Cập nhật trạng thái hình thức đăng ký
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public bool UpdateDaDangKy(string pMabn, string pMadvhd)
        {
            bool n = false;
            try
            {
                string sql = "";
                // Sets dadangky = 1 on the rows of tbl_c_psdangkyksk for this patient and madvhd.
                sql += " update " + ClsTableName.tbl_c_psdangkyksk;
                sql += " set dadangky = 1";
                sql += " WHERE mabn=:mabn and madvhd=:madvhd ";
               
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("madvhd", pMadvhd);
                cmd.ExecuteNonQuery();
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return n;
        }

        /// <summary>
        /// Lấy ngày đăng ký của bệnh nhân
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public Object GetNgayDk(string pMabn, string pMakb)
        {
            try
            {
                string sql = "";
                // Returns the raw scalar: null when no registration matches, DBNull when ngaydk is
                // null, and otherwise the value as Npgsql reads it. With several matches the first
                // row returned wins.
                sql += " select ngaydk from " + ClsTableName.tbl_c_psdangky;
                sql += " WHERE mabn=:mabn and makb=:makb ";
               

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
               
                return cmd.ExecuteScalar();
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Cấp số lưu trữ
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public string CapSoLuuTru(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            int n;
            string sn = "";
            // Reading the max, building the number and storing it all run in one transaction, so
            // the table lock taken below is held until the commit.
            trans = bsConn.BeginTransaction();
            try
            {
                string sql1 = "";
                // The lock makes another desk wait until this number is stored, so two desks never
                // read the same max.
                sql1 += " lock table " + ClsTableName.tbl_c_psdangky + " in share row exclusive mode;";
                sql1 += " select max(soluutru) as soluutru from " + ClsTableName.tbl_c_psdangky;
                sql1 += " WHERE namkt=:namkt ";

                cmd = new NpgsqlCommand(sql1, bsConn, trans);
                cmd.Parameters.AddWithValue("namkt", pNamkt);

                // soluutru is text, since it is compared with '', and the max is taken over the
                // accounting year namkt. Text values of the same length compare like numbers. The
                // '0' prefix turns a missing max into 0, so the first number of a year comes out
                // as 1.
                n = Convert.ToInt32("0" + cmd.ExecuteScalar()?.ToString());
                n++;
                // The first number of a year is the year followed by six digits, so namkt '2024'
                // gives '2024000001'. Later numbers are the max plus one: '2024000001' becomes
                // 2024000002.
                if (n == 1)
                    sn = pNamkt + n.ToString().PadLeft(6,'0');
                else
                    sn = n.ToString() ?? "";

                // The number is stored only on a registration that has none yet and no record code
                // maba. Types with bhyt 1 or 2 also need dain > 0. Types with bhyt 0 do not check
                // dain and also get ngayinphieu set to the current local time.
                sql1 = "";
                sql1 += " update " + ClsTableName.tbl_c_psdangky + " set soluutru=:soluutru ";
                sql1 += " WHERE mabn=:mabn and makb=:makb and thangkt=:thangkt and namkt=:namkt ";
                sql1 += "   and madt in (select madt from " + ClsTableName.tbl_dmdoituong + " where (bhyt = 1 or bhyt = 2))";
                sql1 += "   and COALESCE(dain, 0) > 0 ";
                sql1 += "   and COALESCE(soluutru, '') =''";
                sql1 += "   and COALESCE(maba, '') ='';";


                sql1 += " update " + ClsTableName.tbl_c_psdangky + " set soluutru=:soluutru, ngayinphieu = LOCALTIMESTAMP ";
                sql1 += " WHERE mabn=:mabn and makb=:makb and thangkt=:thangkt and namkt=:namkt ";
                sql1 += "   and madt in (select madt from " + ClsTableName.tbl_dmdoituong + " where bhyt = 0 )";
                sql1 += "   and COALESCE(soluutru, '') =''";
                sql1 += "   and COALESCE(maba, '') ='';";

                cmd = new NpgsqlCommand(sql1, bsConn, trans);
                cmd.Parameters.AddWithValue("soluutru", sn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("thangkt", pThangkt);
                cmd.Parameters.AddWithValue("namkt", pNamkt);

                // ExecuteNonQuery adds up the rows of both updates. When neither matched, the
                // computed number is dropped and '' is returned, and the commit then only releases
                // the lock.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sn = "";
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            return sn;
        }

        /// <summary>
        /// Xóa số luu trữ
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public bool XoaSoLuuTru(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            bool n = false;
            try
            {
                string sqlz = "";

                sqlz = "";
                // Clears the storage number with the same bhyt split as CapSoLuuTru, but only
                // where a number is set and keluu is empty. For bhyt 0 types ngayinphieu is reset
                // to null too. The result is true when either update changed a row. Other numbers
                // are not renumbered, so only a cleared year maximum is handed out again by
                // CapSoLuuTru.
                sqlz += " update " + ClsTableName.tbl_c_psdangky + " set soluutru='' ";
                sqlz += " WHERE mabn=:mabn and makb=:makb and thangkt=:thangkt and namkt=:namkt ";
                sqlz += "   and madt in (select madt from " + ClsTableName.tbl_dmdoituong + " where (bhyt = 1 or bhyt = 2))";
                sqlz += "   and COALESCE(soluutru, '') != ''";
                sqlz += "   and COALESCE(keluu, '') = '';";


                sqlz += " update " + ClsTableName.tbl_c_psdangky + " set soluutru='', ngayinphieu = null ";
                sqlz += " WHERE mabn=:mabn and makb=:makb and thangkt=:thangkt and namkt=:namkt ";
                sqlz += "   and madt in (select madt from " + ClsTableName.tbl_dmdoituong + " where bhyt = 0 )";
                sqlz += "   and COALESCE(soluutru, '') != ''";
                sqlz += "   and COALESCE(keluu, '') = '';";

                cmd = new NpgsqlCommand(sqlz, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("thangkt", pThangkt);
                cmd.Parameters.AddWithValue("namkt", pNamkt);

                n = cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return n;
        }
        /// <summary>
        /// Lấy về danh sách sms từ ngày hiện tại và phòng khóa
        /// </summary>
        /// <param name="pNgay"></param>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        public DataTable GetDanhSachSms(DateTime pNgay, string pMaPhong, string pThangkt, string pNamkt, int pDagoi, bool pVip)
        {

            dt = new DataTable();
            try
            {
                string sql = "";
                sql += "  SELECT  DISTINCT kb.mabn, kb.makb, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, bn.dienthoai, ps.ngaydk,  ";
                // When the mabvbh setting equals this literal, ngaytaikham is computed as ngaydk
                // plus ngayuong days. For any other setting the stored ps.ngaytaikham is returned.
                if (LibraryApp.ClsThamSo.GetThamSo("mabvbh") == "96133")
                {
                    sql += "  (ps.ngaydk + (ct.ngayuong * interval '1 day')) as ngaytaikham,";
                }
                else
                {
                    sql += "  ps.ngaytaikham, ";
                }
                // ngaydukien is ngaydk plus the largest ngayuong among the patient's non-deleted
                // documents for that exam in the period, so ngaydk 10 Jan with ngayuong 7 gives 17
                // Jan. Without documents it is null, because the LEFT JOIN leaves ngayuong null.
                sql += "  ct.ngayuong, (ps.ngaydk + (ct.ngayuong * interval '1 day')) as ngaydukien, COALESCE(sms, 0) as sms, false as chon,";
                sql += "  dv.tendv as tenkhoa, ph.tenphong";
                sql += "     FROM " + ClsTableName.tbl_c_khambenh + " as kb";
                sql += "     LEFT JOIN " + ClsTableName.tbl_c_psdangky + " as ps ON kb.mabn = ps.mabn and kb.makb = ps.makb";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn ON ps.mabn = bn.mabn";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv ON ps.madv = dv.madv";
                sql += "     LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph ON ps.maphong = ph.maphong";
                sql += "     LEFT JOIN ";
                sql += " (";
                sql += " select mabn, makh, max(COALESCE(ngayuong, 0)) as ngayuong from " + ClsTableName.tbl_c_chungtu;
                sql += " where COALESCE (xoa, 0) = 0 and thangkt = :thangkt and namkt = :namkt";
                sql += " group by  mabn, makh ";
                sql += " ) as ct ON kb.mabn = ct.mabn and kb.makb = ct.makh";
                sql += " where date_part('day', kb.ngaykcb) = " + pNgay.Day.ToString();
                sql += "   and date_part('month', kb.ngaykcb) = " + pNgay.Month.ToString();
                sql += "   and date_part('year', kb.ngaykcb)  = " + pNgay.Year.ToString();
                sql += "   and kb.thangkt  = :thangkt";
                sql += "   and kb.namkt  = :namkt";
                // An empty room code lists all rooms. maphong is still bound below but only used
                // when this filter is added.
                if (pMaPhong != "")
                {
                    sql += " and kb.maphong = :maphong";
                }
                // pDagoi 0 keeps rows not yet sent (sms null or 0), 1 keeps rows already sent, and
                // any other value applies no sms filter.
                if (pDagoi == 0)
                {
                    sql += " and COALESCE(sms, 0) = 0";
                }else if (pDagoi == 1)
                {
                    sql += " and COALESCE(sms, 0) = 1";
                }
                // Rows are split by whether mabn || makb appears in tbl_c_vippssuckhoe: pVip lists
                // only those, otherwise only the rest.
                if (pVip)
                {
                    sql += " and (kb.mabn || kb.makb) in (select (mabn || makb) from " + ClsTableName.tbl_c_vippssuckhoe + ") ";
                }
                else
                {
                    sql += " and (kb.mabn || kb.makb) not in (select (mabn || makb) from " + ClsTableName.tbl_c_vippssuckhoe + ") ";
                }
                sql += " ORDER BY kb.makb ASC";
               
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("thangkt", pThangkt ?? "");
                cmd.Parameters.AddWithValue("namkt", pNamkt ?? "");
                cmd.Parameters.AddWithValue("maphong", pMaPhong ?? "");
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return dt;
        }


        /// <summary>
        /// Lấy về danh sách sms từ ngày đến ngày
        /// </summary>
        /// <param name="pTuNgay"></param>
        /// <param name="pDenNgay"></param>
        /// <returns></returns>
        public DataTable GetThongBaoSms(DateTime pTuNgay, DateTime pDenNgay)
        {

            dt = new DataTable();
            try
            {
                string sql = "";
                sql += " SELECT  DISTINCT ps.mabn, ps.makb, (bn.holot || ' ' || bn.ten) as hoten, bn.ngaysinh, bn.dienthoai, ps.ngaydk,   ";
                sql += "                  false as chon,";
                sql += "                  dv.tendv as tenkhoa, ph.tenphong";
                sql += " FROM " + ClsTableName.tbl_c_psdangky + " as ps";
                sql += " INNER JOIN ";
                // For each patient the subquery keeps the highest makb registered between the two
                // dates, both ends included once ::date drops the time. One row per patient comes
                // back: registrations 100 on 1 Jan and 105 on 3 Jan give only 105 for a 1–3 Jan
                // range.
                sql += "    (select mabn, max(makb) as makb";
                sql += "     from current.psdangky";
                sql += "     where ngaydk::date >=:tungay";
                sql += "       and ngaydk::date <=:denngay";
                sql += "     group by mabn) as ps1 on ps.mabn = ps1.mabn and ps.makb = ps1.makb ";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " as bn ON ps.mabn = bn.mabn";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " as dv ON ps.madv = dv.madv";
                sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " as ph ON ps.maphong = ph.maphong";
                sql += " WHERE ps.ngaydk::date >=:tungay";
                sql += "   AND ps.ngaydk::date <=:denngay";
                sql += " ORDER BY ps.makb ASC";

                cmd = new NpgsqlCommand(sql, bsConn);
                // .Date drops the time from both bounds before they are bound, so they compare
                // with ngaydk::date as whole days.
                cmd.Parameters.AddWithValue("tungay", pTuNgay.Date);
                cmd.Parameters.AddWithValue("denngay", pDenNgay.Date);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return dt;
        }
        /// <summary>
        /// Dđanh dấu sms đã gửi
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pNgaydk"></param>
        /// <returns></returns>
        public bool UpdateSMS(string pMabn, string pMakb, DateTime pNgaydk, DateTime pNgayTaiKham)
        {
            bool n = false;
            try
            {
                string sql = "";
                // Marks the registration as sent (sms = 1) and stores the return date. It matches
                // ngaydk exactly, time included, and returns true once the command has run, even
                // when no row matched.
                sql += " update " + ClsTableName.tbl_c_psdangky + " set sms = 1, ngaytaikham=:ngaytaikham ";
                sql += " where mabn = :mabn and makb = :makb and ngaydk = :ngaydk;";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                cmd.Parameters.AddWithValue("makb", pMakb);
                cmd.Parameters.AddWithValue("ngaydk", pNgaydk);
                cmd.Parameters.AddWithValue("ngaytaikham", pNgayTaiKham);
                cmd.ExecuteNonQuery();
                n = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            //
            return n;
        }

        /// <summary>
        /// Lấy mã chuyên môn của mã bệnh
        /// </summary>
        /// <param name="pMaicd"></param>
        /// <returns></returns>
        public string getCapChuyenMon(string pMaicd)
        {
            string s = "";
            dt = new DataTable();
            try
            {
                // Returns capchuyenmon for the ICD code, or '' when the code is unknown or the
                // value is null. The match is exact, so letter case matters.
                string sql = " SELECT  capchuyenmon  FROM " + ClsTableName.tbl_dmicd + " WHERE maicd = :maicd ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("maicd", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaicd;
                s = cmd.ExecuteScalar()?.ToString()??"";
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            //
            return s;
        }
    }
}
