/*
 * Reads and updates ClsTableName.tbl_dmphong and a few related tables over the shared
 * LibraryApp.ClsConnection.conn connection. Single-value lookups keyed by maphong go through the
 * inherited Find and return an empty string when nothing comes back, row lookups use GetOneRow or
 * GetOneRowH, and list queries fill a DataTable from SQL text. GetMaxStt ties several methods
 * together: it reads the highest succhua with PgMax and, under one ThamSo setting, uses
 * KtSottDaCap, GetTimeSystem and UpdateSucChua to move succhua past numbers already present today.
 * The fields cmd, da and dt are reassigned by each method before use.
 */
using System;
using System.Linq;

using System.Windows;
using System.Data;
using DataAccess.Entities;
using Npgsql;
using LibraryApp;
using System.Collections;
using OTH;

namespace DataAccess.Adapters
{
    public class DmPhongAdapter : PgFunctions, IEntity
    {
        NpgsqlCommand cmd;
        NpgsqlDataAdapter da;
        DataTable dt;

        public DmPhongAdapter()
        {
            // Every instance shares the static connection object; nothing is opened here.
            bsConn = LibraryApp.ClsConnection.conn;
        }

        /// <summary>
        /// Doubles single quotes so maphong or madv values can be pasted inside quoted WHERE
        /// literals; null is treated as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Passes the column, table and a maphong filter to the inherited Find; a null result
        /// becomes an empty string and any other value is converted with ToString.
        /// </summary>
        public string FindMaDv(string maphong)
        {
            object obj = Find("madv", ClsTableName.tbl_dmphong, "maphong = '" + SqlText(maphong) + "'");
            return obj != null ? obj.ToString() : "";
        }
        /// <summary>
        /// Same Find pattern for sophong; a numeric column comes back in its text form.
        /// </summary>
        public string GetSoPhong(string maphong)
        {
            object obj = Find("sophong", ClsTableName.tbl_dmphong, "maphong = '" + SqlText(maphong) + "'");
            return obj != null ? obj.ToString() : "";
        }
        /// <summary>
        /// Same Find pattern for makv.
        /// </summary>
        public string GetMakv(string maphong)
        {
            object obj = Find("makv", ClsTableName.tbl_dmphong, "maphong = '" + SqlText(maphong) + "'");
            return obj != null ? obj.ToString() : "";
        }
        /// <summary>
        /// Same Find pattern for dichvu.
        /// </summary>
        public string dichVu(string pMaphong)
        {
            object obj = Find("dichvu", ClsTableName.tbl_dmphong, "maphong = '" + SqlText(pMaphong) + "'");
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// Sets ttkham from 1 to 2 in ClsTableName.tbl_c_psdangky rows whose makb has a
        /// current.khambenh row with dakham 3, 5 or 6 on the calendar day of pNgay; the day parts
        /// are written into the SQL text. It returns true once the statement runs, even when no row
        /// changed, and lets Npgsql exceptions through.
        /// </summary>
        public bool UpdateTTKham(DateTime pNgay)
        {
            bool resval = false;
            try
            {
                string s = "";
                s = " update " + ClsTableName.tbl_c_psdangky + " set ttkham = 2 where ttkham = 1 and makb in " +
                    "(select makb from current.khambenh as kb where dakham in (3,5,6) AND " +
                    "   date_part('day',kb.ngaykcb)   =" + pNgay.Day.ToString() +
                    "   AND   date_part('month',kb.ngaykcb) = " + pNgay.Month.ToString() +
                    " AND   date_part('year',kb.ngaykcb)  = " + pNgay.Year.ToString() + ")";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.ExecuteNonQuery();
                resval = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return resval;
        }

        /// <summary>
        /// Sets bankham on ClsTableName.tbl_cauhinhmay rows with module = 'Register' and the given
        /// tenmay and tenmayw. AddWithValue infers parameter types from the arguments, so pBan goes
        /// out as numeric; true means the update ran, not that a row matched.
        /// </summary>
        public bool UpdateBan(string pTenMay, string pTenMayW, decimal pBan)
        {
            bool resval = false;
            try
            {
                string s = "";
                s += " update " + ClsTableName.tbl_cauhinhmay;
                s += " set bankham = :bankham";
                s += " where module = 'Register'";
                s += " and tenmay = :tenmay";
                s += " and tenmayw = :tenmayw";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.AddWithValue("bankham", pBan);
                cmd.Parameters.AddWithValue("tenmay", pTenMay);
                cmd.Parameters.AddWithValue("tenmayw", pTenMayW);
                cmd.ExecuteNonQuery();
                resval = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return resval;
        }

        /// <summary>
        /// Builds one row per maphong with noingoai = 0 and xoa = 0, plus four counts for the day
        /// of pNgay from ClsTableName.tbl_c_khambenh. Each count uses the same derived table, which
        /// collapses the day's rows to one per mabn, makb and maphong with the highest dakham, then
        /// left joins ClsTableName.tbl_c_psdangky rows whose tiepnhan is null or empty. The counts
        /// differ only in their ttkham and dakham filters; a maphong with no matching rows gets
        /// null rather than 0 because the outer joins are LEFT.
        /// </summary>
        public DataTable GetBNPhong(DateTime pNgay)
        {
            dt = new DataTable();
            try
            {
                string s = "SELECT DISTINCT ph.maphong, ph.tenphong, ph.succhua, ph.sophong, ph.madv, ph.noingoai,";
                s += "        dangky.tong  AS dangky,";
                s += "        dangcho.tong  AS dangcho,";
                s += "        dangkham.tong  AS dangkham,";
                s += "        dakham.tong AS dakham";
                s += " FROM " + ClsTableName.tbl_dmphong + " AS ph ";
                // count(ttkham) skips nulls, so derived rows with no matching tbl_c_psdangky row
                // add nothing to dangky.
                s += " LEFT JOIN (SELECT kb.maphong, count(ttkham) as tong  ";
                // Example: one mabn with two rows for the same makb and maphong, dakham 1 and 3,
                // becomes a single row with dakham 3.
                s += "           FROM (select distinct mabn, makb, maphong, max(dakham) as dakham" +
                    "                 from " + ClsTableName.tbl_c_khambenh + 
                    "                 where   date_part('day',ngaykcb)   = " + pNgay.Day.ToString() +
                    "                   and   date_part('month',ngaykcb) = " + pNgay.Month.ToString() +
                    "                   and   date_part('year',ngaykcb)  = " + pNgay.Year.ToString() +
                    "                  group by mabn, makb, maphong" +
                    "                   ) as kb";
                s += "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb AND COALESCE(dk.tiepnhan, '') = '')";
                s += "             GROUP BY kb.maphong) AS dangky ON ph.maphong = dangky.maphong";
                s += " LEFT JOIN (SELECT kb.maphong, count(ttkham) as tong  ";
                s += "           FROM (select distinct mabn, makb, maphong, max(dakham) as dakham" +
                    "                 from " + ClsTableName.tbl_c_khambenh +
                    "                 where   date_part('day',ngaykcb)   = " + pNgay.Day.ToString() +
                    "                   and   date_part('month',ngaykcb) = " + pNgay.Month.ToString() +
                    "                   and   date_part('year',ngaykcb)  = " + pNgay.Year.ToString() +
                    "                  group by mabn, makb, maphong" +
                    "                   ) as kb";
                s += "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb AND COALESCE(dk.tiepnhan, '') = '')";
                // dangcho counts ttkham = 0 with no dakham condition.
                s += "             WHERE ttkham = 0 ";
                s += "             GROUP BY kb.maphong) AS dangcho ON ph.maphong = dangcho.maphong";
                s += " LEFT JOIN (SELECT kb.maphong, count(ttkham) as tong  ";
                s += "           FROM (select distinct mabn, makb, maphong, max(dakham) as dakham" +
                    "                 from " + ClsTableName.tbl_c_khambenh +
                    "                 where   date_part('day',ngaykcb)   = " + pNgay.Day.ToString() +
                    "                   and   date_part('month',ngaykcb) = " + pNgay.Month.ToString() +
                    "                   and   date_part('year',ngaykcb)  = " + pNgay.Year.ToString() +
                    "                  group by mabn, makb, maphong" +
                    "                   ) as kb";
                s += "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb AND COALESCE(dk.tiepnhan, '') = '')";
                // dangkham needs ttkham = 1 and a grouped dakham above 0.
                s += "             WHERE ttkham = 1 and dakham >0 ";
                s += "             GROUP BY kb.maphong) AS dangkham ON ph.maphong = dangkham.maphong";
                s += " LEFT JOIN (SELECT kb.maphong, count(ttkham) as tong  ";
                s += "           FROM (select distinct mabn, makb, maphong, max(dakham) as dakham" +
                    "                 from " + ClsTableName.tbl_c_khambenh +
                    "                 where   date_part('day',ngaykcb)   = " + pNgay.Day.ToString() +
                    "                   and   date_part('month',ngaykcb) = " + pNgay.Month.ToString() +
                    "                   and   date_part('year',ngaykcb)  = " + pNgay.Year.ToString() +
                    "                  group by mabn, makb, maphong" +
                    "                   ) as kb";
                s += "             LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb AND COALESCE(dk.tiepnhan, '') = '')";
                // dakham counts ttkham = 2 with a grouped dakham above 0, so UpdateTTKham's change
                // from 1 to 2 shifts such a row from the dangkham count to this one.
                s += "             WHERE ttkham = 2 and dakham >0 ";
                s += "             GROUP BY kb.maphong) AS dakham ON ph.maphong = dakham.maphong";

                s += " WHERE ph.noingoai = 0  and ph.xoa = 0";
                s += " ORDER BY ph.maphong ASC";

                cmd = new NpgsqlCommand(s, bsConn);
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
        /// Returns maphong, tenphong, madv and loaiphong for pMaphong with no noingoai or xoa
        /// filter.
        /// </summary>
        public ArrayList GetTenPhong(string pMaphong)
        {
            return GetOneRow("select maphong, tenphong, madv, loaiphong  from " + ClsTableName.tbl_dmphong, "maphong", pMaphong);
        }

        /// <summary>
        /// Gives an empty string when no map comes back or the map has no tenphong value.
        /// </summary>
        public string GetTenPhongStr(string pMaphong)
        {
            Hashtable htb = GetOneRowH("select tenphong  from " + ClsTableName.tbl_dmphong, "maphong", pMaphong);
            return htb != null ? (htb["tenphong"] != null ? htb["tenphong"].ToString() : "") : "";
        }

        /// <summary>
        /// Restricts to noingoai 0 or 5 and xoa = 0, the same set GetPhong lists.
        /// </summary>
        public ArrayList GetTenPhongKham(string pMaphong)
        {
            return GetOneRow("select maphong, tenphong, madv, dichvu from " + ClsTableName.tbl_dmphong, "maphong", pMaphong, " (noingoai = 0 or noingoai = 5) and xoa = 0 ");
        }

        /// <summary>
        /// Adds a madv match on top of the other overload, so a maphong under a different madv
        /// yields no row.
        /// </summary>
        public ArrayList GetTenPhongKham(string pMaphong, string pMadv)
        {
            return GetOneRow("select maphong, tenphong, madv, dichvu from " + ClsTableName.tbl_dmphong, "maphong", pMaphong, " (noingoai = 0 or noingoai = 5) and xoa = 0 " +
                " and madv = '" + SqlText(pMadv) + "'");
        }

        /// <summary>
        /// GetTable returns a DataSet named dmphong; only its first table is handed back.
        /// </summary>
        public DataTable GetPhong()
        {
            string s = "";
            s = "select maphong, tenphong from " + ClsTableName.tbl_dmphong + " where (noingoai = 0 or noingoai = 5) and xoa = 0 order by maphong";
            return (GetTable("dmphong", s).Tables[0]);
        }

        /// <summary>
        /// Same list as GetPhong() narrowed to one madv.
        /// </summary>
        public DataTable GetPhong(string pMadv)
        {
            string s = "";
            s = "select maphong, tenphong from " + ClsTableName.tbl_dmphong + " where (noingoai = 0 or noingoai = 5) and xoa = 0 and madv = '" + SqlText(pMadv) + "' order by maphong";
            return (GetTable("dmphong", s).Tables[0]);
        }

        /// <summary>
        /// Lists madv and tendv from ClsTableName.tbl_dmdonvi with khoaduoc 3 or 4 and xoa = 0,
        /// ordered by madv.
        /// </summary>
        public DataTable GetKhoa()
        {
            string s = "";
            s = "select madv, tendv from " + ClsTableName.tbl_dmdonvi + " where (khoaduoc = 3 or khoaduoc = 4) and xoa = 0 order by madv";
            return (GetTable("dmdonvi", s).Tables[0]);
        }

        /// <summary>
        /// Uses the one-argument GetOneRow and treats only a null result as no maphong with
        /// noingoai = 5; any non-null result, even an empty list, gives true.
        /// </summary>
        public bool KtPhongTuDo(string pMaphong)
        {
            ArrayList arr = new ArrayList();
            arr = GetOneRow(" select maphong from " + ClsTableName.tbl_dmphong + " where maphong ='" + SqlText(pMaphong) + "' and noingoai = 5");
            if (arr == null)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the highest succhua for pMaphong. When ClsThamSo.GetThamSo("mabvbh") equals the
        /// compared value, it first advances succhua while the next number is already present today
        /// in datlichkham.dangkykol. Example: max 10 with 11 and 12 taken writes 11, re-reads 11,
        /// finds 12 taken, writes 12, re-reads 12, finds 13 free and returns 12. Each pass re-reads
        /// through PgMax, so the loop ends once the next number is free.
        /// </summary>
        public double GetMaxStt(string pMaphong)
        {
            string strWhere = " maphong ='" + SqlText(pMaphong) + "'";
            if (ClsThamSo.GetThamSo("mabvbh") == "79035")
            {
                double vMaxSo = PgMax("succhua", ClsTableName.tbl_dmphong, strWhere);
                while (KtSottDaCap(pMaphong, vMaxSo + 1))
                {
                    UpdateSucChua(pMaphong, (float)(vMaxSo + 1));
                    vMaxSo = PgMax("succhua", ClsTableName.tbl_dmphong, strWhere);
                }

                return vMaxSo;
            }
            else
                return PgMax("succhua", ClsTableName.tbl_dmphong, strWhere);
        }

        /// <summary>
        /// LOCALTIMESTAMP comes from the database server clock without a time zone; KtSottDaCap
        /// casts the returned object to DateTime.
        /// </summary>
        public object GetTimeSystem()
        {
            cmd = new NpgsqlCommand("select LOCALTIMESTAMP", bsConn);
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Returns true when datlichkham.dangkykol has at least one row for roomid pMaPhong whose
        /// number, cast to int, equals pSott and whose date falls on the server's current day. The
        /// day parts are written into the SQL text while roomid and number are bound; a number that
        /// cannot be cast to int makes PostgreSQL raise an error.
        /// </summary>
        public bool KtSottDaCap(string pMaPhong, double pSott)
        {
            bool resval = false;
            try
            {
                string s = "";
                DateTime pTgian = (DateTime)GetTimeSystem();
                string d = " date_part('day', date)   = " + pTgian.Day.ToString();
                d += " and date_part('month', date) = " + pTgian.Month.ToString();
                d += " and date_part('year', date)  = " + pTgian.Year.ToString();
                s += " select roomid from datlichkham.dangkykol";
                s += "       where " + d;
                s += "       and roomid = :roomid";
                s += "       and (number::int) = :number";
                
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.AddWithValue("roomid", pMaPhong);
                // AddWithValue with a double sends pSott as double precision, so the int on the
                // left compares numerically and 11.0 matches 11.
                cmd.Parameters.AddWithValue("number", pSott);
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                if (dt == null || dt.Rows.Count == 0)
                    resval = false;
                else
                    resval = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return resval;
        }

        /// <summary>
        /// Writes succhua as a real value for the given maphong; it returns true whenever the
        /// statement runs, including when no maphong matches.
        /// </summary>
        public bool UpdateSucChua(string pMaPhong, float pSucChua)
        {
            bool resval = false;
            try
            {
                string s = "";
                s = " update " + ClsTableName.tbl_dmphong + " set succhua = :succhua where maphong = :maphong";
                cmd = new NpgsqlCommand(s, bsConn);
                cmd.Parameters.Add("maphong", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaPhong;
                cmd.Parameters.Add("succhua", NpgsqlTypes.NpgsqlDbType.Real).Value = pSucChua;
                cmd.ExecuteNonQuery();
                resval = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return resval;
        }

        public string GetThanNhanTao(string pMaphong)
        {
            object obj = Find("thannhantao", ClsTableName.tbl_dmphong, "maphong = '" + SqlText(pMaphong) + "'");
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// A missing row or null tendv both give an empty string.
        /// </summary>
        public string GetTenDonVi(string pMadv)
        {
            string s = " SELECT tendv FROM " + ClsTableName.tbl_dmdonvi + " WHERE madv = :madv";
            cmd = new NpgsqlCommand(s, bsConn);
            cmd.Parameters.Add("madv", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMadv;

            object obj = cmd.ExecuteScalar();
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// Collects the macls values of ClsTableName.tbl_dmcls rows sharing the maphong's mack,
        /// with kho = 'KB' and sudung = 1, joined by semicolons in the order the database returns
        /// them. Example: rows A and B give A;B, no row gives an empty string, and a null macls
        /// adds an empty item because DBNull prints as empty.
        /// </summary>
        public string GetKBChuyenKhoa(string maphong)
        {
            string s = "";
            string result = "";
            s += " select b.macls from " + ClsTableName.tbl_dmphong + " as a";
            s += " inner join " + ClsTableName.tbl_dmcls + " as b on a.mack = b.mack ";
            s += " where a.maphong = :maphong";
            s += " and b.kho = 'KB'";
            s += " and b.sudung = 1";
            dt = new DataTable();
            cmd = new NpgsqlCommand(s, bsConn);
            // A null maphong is bound as an empty string rather than null.
            cmd.Parameters.Add("maphong", NpgsqlTypes.NpgsqlDbType.Varchar).Value = maphong ?? "";
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt == null || dt.Rows.Count == 0)
                result = "";
            else if (dt.Rows.Count == 1)
                result = dt.Rows[0]["macls"] != null? dt.Rows[0]["macls"].ToString() : "";
            else{
                // The separator is added only once result is non-empty, so no leading semicolon
                // appears; if the first macls is null, the next value is placed without a
                // separator.
                foreach (DataRow row in dt.Rows){
                    if (result == "")
                        result = row["macls"] != null ? row["macls"].ToString() : "";
                    else
                        result = result + ";" + (row["macls"] != null ? row["macls"].ToString() : "");
                }
            }

            return result;
        }

        /// <summary>
        /// With several matches ExecuteScalar keeps the first row's tenck; no row gives an empty
        /// string.
        /// </summary>
        public string GetChuyenKhoa(string pMaPhong)
        {
            string s = " SELECT tenck FROM " + ClsTableName.tbl_dmphong + " as a ";
            s += " inner join " + ClsTableName.tbl_mahoack917 + " as b on a.mack = b.mack ";
            s += " where a.maphong = :maphong";

            cmd = new NpgsqlCommand(s, bsConn);
            cmd.Parameters.Add("maphong", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaPhong ?? "";
            object obj = cmd.ExecuteScalar();
            return obj != null ? obj.ToString() : "";
        }

        /// <summary>
        /// Returns whatever GetOneRow builds from the maphongdc query on
        /// ClsTableName.tbl_c_psdieuchuyen for pMaphong.
        /// </summary>
        public ArrayList GetPhongDieuChuyen(string pMaphong)
        {
            string s = "";
            s = "select maphongdc from " + ClsTableName.tbl_c_psdieuchuyen + " where maphong ='" + SqlText(pMaphong) + "'";
            return GetOneRow(s);
        }

        /// <summary>
        /// COALESCE turns a null maclsloaitru into '' in SQL, and a missing row or key also gives
        /// an empty string.
        /// </summary>
        public string GetMaclsLoaiTru(string pMadvhd)
        {
            Hashtable htb = GetOneRowH("SELECT COALESCE(maclsloaitru, '') as maclsloaitru " +
                                      " FROM " + ClsTableName.tbl_dmdonvihd
                                      , "madvhd", pMadvhd);

            return htb != null ? (htb["maclsloaitru"] != null ? htb["maclsloaitru"].ToString() : "") : ""; 
        }

        /// <summary>
        /// Finds tenphong for a sophong among maphong whose madv has khoaduoc = 5 in
        /// ClsTableName.tbl_dmdonvi; ExecuteScalar keeps only the first row, which the ORDER BY
        /// makes the lowest maphong.
        /// </summary>
        public string GetDmPhongBySoPhong(string pSoPhong)
        {
            string result = "";
            try
            {
                string s = "";
                s += " SELECT tenphong";
                s += " FROM " + ClsTableName.tbl_dmphong;
                s += " WHERE sophong = '" + SqlText(pSoPhong) + "'";
                s += " AND madv in (select madv from " + ClsTableName.tbl_dmdonvi + " where khoaduoc = 5)";
                s += " ORDER BY maphong asc";

                cmd = new NpgsqlCommand(s, bsConn);          
                object obj = cmd.ExecuteScalar();
                result = obj != null ? obj.ToString() : "";
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return result;
        }
    }
}
