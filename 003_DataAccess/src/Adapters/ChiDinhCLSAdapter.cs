/*
 * Reads and writes service-order rows (the tbl_c_chidinhcls table) for a patient visit identified
 * by mabn and makb, together with related rows in the psdangky, khambenh, chungtu, pssinhthiet and
 * room tables, over the one Npgsql connection taken from ClsConnection.conn. Insert, Update,
 * Delete and UpdSinhThiet each open a transaction on that connection and pass it to the statements
 * they issue. They commit at the end, or on an exception roll back and rethrow. The other methods
 * are single-statement checks, reads or writes with no transaction argument, and Delete uses
 * several of them to decide follow-up status updates. The fields cmd, da, dt, trans and chidinhcls
 * are overwritten by each call, so one instance serves one call at a time. Many statements pick a
 * calendar day by comparing date_part day, month and year of ngaykcb with a DateTime's parts, so
 * the time of day is ignored.
 */
using System;
using System.Collections;
using System.Data;
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class ChiDinhCLSAdapter : PgFunctions, IAdapter
    {
        /// <summary>
        /// Transaction opened by Insert, Update, Delete and UpdSinhThiet and disposed in each one's
        /// finally block; being a field, it belongs to whichever of those calls is running.
        /// </summary>
        NpgsqlTransaction trans;
        /// <summary>
        /// Data adapter rebuilt by each query method to fill dt.
        /// </summary>
        NpgsqlDataAdapter da;
        /// <summary>
        /// Result table, replaced on each query call; Insert and Update also declare a foreach
        /// variable named dt, which is a DataRow and hides this field inside those loops.
        /// </summary>
        DataTable dt;
        /// <summary>
        /// Holds the most recent command; every statement builds a new one here, and nothing reads
        /// a command again after it has run.
        /// </summary>
        NpgsqlCommand cmd;
        /// <summary>
        /// Entity cast from the IEntity argument by Insert, Update and Delete; those methods take
        /// every visit-level value they write from it.
        /// </summary>
        ChiDinhCLS chidinhcls;

        /// <summary>
        /// The connection reference is copied into bsConn once, so an instance keeps using that
        /// connection even if ClsConnection.conn is later replaced.
        /// </summary>
        public ChiDinhCLSAdapter()
        {
            bsConn = ClsConnection.conn;
        }

        /// <summary>
        /// Returns true when the top dain value, in descending order, among the non-deleted
        /// psdangky rows for this mabn, makb, thangkt and namkt is nonzero. PostgreSQL sorts NULL
        /// first in a descending order, so a single matching row with a null dain makes the result
        /// false. NpgsqlException is rethrown.
        /// </summary>
        public bool KtIn01BV(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            bool s = false;
            try
            {
                string sql = " SELECT  dain";
                sql = sql + " FROM " + ClsTableName.tbl_c_psdangky;
                sql += " WHERE mabn =:mabn ";
                sql += "   and makb =:makb ";
                sql += "   and thangkt =:thangkt ";
                sql += "   and namkt =:namkt ";
                sql += "   and xoa = 0 ";
                sql += " ORDER BY dain desc ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
                cmd.Parameters.Add("thangkt", NpgsqlDbType.Varchar).Value = pThangkt;
                cmd.Parameters.Add("namkt", NpgsqlDbType.Varchar).Value = pNamkt;

                // ExecuteScalar gives the first column of the first row, and prefixing "0" turns
                // null or DBNull into "0" while leaving digits intact. For example, no row gives
                // "0", then 0 and false, while a dain of 1 gives "01", then 1 and true. Text that
                // is not an integer makes Convert.ToInt32 throw FormatException, which passes
                // through the NpgsqlException catch.
                s = Convert.ToInt32("0" + cmd.ExecuteScalar()) == 0 ? false : true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Returns true only when the first matching row's dathu prints as "1". No row, a null
        /// dathu, any other value, or any exception during the query all give false. The mabn, makb
        /// and macls comparisons use lower() on both sides, so letter case is ignored, while
        /// thangkt and namkt must match exactly. Rows with a nonzero xoa are skipped. With several
        /// matches only the first returned row counts, and there is no ORDER BY to decide which one
        /// that is.
        /// </summary>
        public bool KtClsDaThu(string pMabn, string pMakb, string pMaCls, DateTime pNgayKCB, string pThangkt, string pNamkt)
        {
            bool s = false;
            try
            {
                string sql = " select dathu from " + ClsTableName.tbl_c_chidinhcls + " as cd " +
                             "  where lower(cd.mabn) = lower(:mabn)   " +
                             "    and lower(cd.makb) = lower(:makb)   " +
                             "    and lower(cd.macls) = lower(:macls)   " +
                             "    and date_part('day',ngaykcb)   = " + pNgayKCB.Day.ToString() +
                             "    and date_part('month',ngaykcb) = " + pNgayKCB.Month.ToString() +
                             "    and date_part('year',ngaykcb)  = " + pNgayKCB.Year.ToString() +
                             "    and thangkt = :thangkt " +
                             "    and namkt = :namkt " +
                             "    and cd.xoa = 0 ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMaCls;
                // A null month or year is sent as an empty string, so it matches only rows whose
                // thangkt or namkt is '' and never rows where they are NULL.
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangkt ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamkt ?? "";
                return (cmd.ExecuteScalar()?.ToString() ?? "") == "1";
            }
            catch
            {
                return s;
            }
        }

        /// <summary>
        /// Returns the dath value of a matching row with nonzero dath, as text, or "" when there is
        /// no such row or any exception occurs. A non-empty result therefore means such a row
        /// exists. Matching follows KtClsDaThu: case-insensitive codes, exact thangkt and namkt,
        /// the same calendar day and xoa = 0. A NULL dath fails dath &lt;&gt; 0 and so counts as no
        /// row.
        /// </summary>
        public string KtClsDangThucHien(string pMabn, string pMakb, string pMaCls, DateTime pNgayKCB, string pThangkt, string pNamkt)
        {
            string s = "";
            try
            {
                string sql = " select dath from " + ClsTableName.tbl_c_chidinhcls + " as cd " +
                                         "  where lower(cd.mabn) = lower(:mabn)   " +
                                         "    and lower(cd.makb) = lower(:makb)   " +
                                         "    and lower(cd.macls) = lower(:macls)   " +
                                         "    and date_part('day',ngaykcb)   = " + pNgayKCB.Day.ToString() +
                                         "    and date_part('month',ngaykcb) = " + pNgayKCB.Month.ToString() +
                                         "    and date_part('year',ngaykcb)  = " + pNgayKCB.Year.ToString() +
                                         "    and thangkt = :thangkt " +
                                         "    and namkt = :namkt " +
                                         "    and cd.xoa = 0 " +
                                         "    and cd.dath <> 0 ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMakb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMaCls;
                cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = pThangkt ?? "";
                cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = pNamkt ?? "";
                s = cmd.ExecuteScalar()?.ToString() ?? "";
                return s;
            }
            catch { return s; }
        }

        /// <summary>
        /// Returns the service rows of one visit on the calendar day of pNgayKCB, joined with the
        /// service catalogue, service type, staff, referral place and unit lookups. Prices come
        /// from one catalogue price set scaled by pTile, and the method returns null when Npgsql
        /// raises NpgsqlException. Each row carries trangthai = 0 and chonin = false as starting
        /// values. Insert acts on rows whose trangthai was set to 1 and Update on rows set to 2, so
        /// a row read here is written back only after the caller changes that column. Rows come
        /// back in id order.
        /// </summary>
        public DataTable GetChiDinhCLS(string pMaBN, string pMaKB, DateTime pNgayKCB, double pTile, string pTT37)
        {
            dt = new DataTable();
            try
            {
                string sql = "";
                // A null manv becomes ''. bacsi gets the fixed 'Chỉ định tự do' label for a null
                // or empty manv, and otherwise joins manv, '-', holot, a space and ten; e.g. manv
                // NV01 with holot A and ten B gives "NV01-A B". Because || with NULL yields NULL,
                // a missing staff row or a null holot or ten makes bacsi NULL.
                sql += " SELECT CD.mabn, CD.makb, CD.madt, CD.madv, CD.maphong, (case when CD.manv ISNULL then '' else CD.manv end) as manv, ";
                sql += "        (case when CD.manv ISNULL then 'Chỉ định tự do' when CD.manv = '' then 'Chỉ định tự do' else (CD.manv || '-' || holot || ' ' || ten) end) as bacsi,";
                sql += "        CD.macls, tencls, soluong, CD.taikhoan,";
                // Casting the 0/1 integer columns through int to boolean gives bool DataTable
                // columns, which Insert and Update unbox with (bool) before writing 1 or 0 back. A
                // NULL stays DBNull here, and unboxing DBNull as bool throws InvalidCastException
                // in those methods.
                sql += "       (CD.dichvu :: int :: boolean) as dichvu, (miengiam :: int :: boolean) as miengiam, CD.ptmiengiam, CD.thanhtienmg, CD.chenhlech,";
                sql += "       CD.tenclsphu, ";
                // pTT37 chooses the price columns. "1" reads the ...03 columns, "2" reads the
                // ...07 columns, and anything else, including null, reads the base giabh, giadan
                // and giadv. Each is multiplied by :tile; e.g. giabh03 = 100000 with pTile 0.8
                // gives giabh 80000.
                if (pTT37 == "1")
                {
                    sql += " (CLS.giabh03 * :tile ) as giabh,";
                    sql += " (CLS.giadan03 * :tile) as giadan, ";
                    sql += " (CLS.giadv03 * :tile) as giadv, ";
                }
                else if(pTT37 == "2")
                {
                    sql += " (CLS.giabh07 * :tile ) as giabh,";
                    sql += " (CLS.giadan07 * :tile) as giadan, ";
                    sql += " (CLS.giadv07 * :tile) as giadv, ";
                }
                else
                {
                    sql += " (CLS.giabh * :tile ) as giabh,";
                    sql += " (CLS.giadan * :tile) as giadan, ";
                    sql += " (CLS.giadv * :tile) as giadv, ";
                }

                sql += "       dongia, thanhtien, macha, laybo, CD.stt, 0 as trangthai, ngaykcb, dath, dathu, CLS.kho, CLS.maloai, LOAI.phieuyc,";
                sql += "       CD.tygia, CD.dongiausd, CD.thanhtienusd, CD.bhyt, CD.ktcao, CD.ldanh, CD.pttraituyen,  (false) as chonin, CLS.mienphi, CD.chiphint,";
                // COALESCE turns null text into '' and null counters into 0, so callers reading
                // tenyhct, sophong, stt_led, idpacs and dalappttt get no DBNull.
                sql += "       CD.tile, CD.giabhdm, CD.manoigt, GT.noigt, CD.maicd, CD.kqcdoan, CD.maicdp, CD.kqcdoanp, COALESCE(CD.tenyhct, '') as tenyhct,";
                sql += "       COALESCE(CD.sophong, '') as sophong, COALESCE(CD.stt_led, 0) as stt_led, ";
                sql += "       COALESCE(CD.idpacs,'') AS idpacs, DV.tendv, ";
                sql += "       COALESCE(CD.dath,0) AS dath, COALESCE(CD.dalappttt,0) AS dalappttt ";
                sql = sql + " FROM " + ClsTableName.tbl_c_chidinhcls + " AS CD ";
                // Every join is a LEFT JOIN, so an order with a missing catalogue, staff or lookup
                // row stays in the result with those columns null; the CLS.maloai filter below can
                // still remove it.
                sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS CLS ON CD.macls =  CLS.macls";
                sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmloaicls + " AS LOAI ON CLS.maloai =  LOAI.maloai";
                sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS NV ON CD.manv =  NV.manv";
                sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmnoigt + " AS GT ON CD.manoigt =  GT.manoigt";
                sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS DV ON CD.madv =  DV.madv";

                // xoa is compared with the text '0' here, and PostgreSQL reads the untyped literal
                // as the column's type.
                sql += " WHERE mabn=:mabn and makb=:makb and CD.xoa ='0' ";
                // Unless the mabvbh setting equals 92127, rows whose catalogue maloai is 'KB' are
                // left out. Because NULL <> 'KB' is not true in SQL, this also drops orders that
                // have no matching catalogue row.
                if (ClsThamSo.GetThamSo("mabvbh") != "92127")
                {
                    sql += " and   CLS.maloai <> 'KB' ";
                }

                // The day parts are written into the SQL text as numbers. For example, a pNgayKCB
                // on the 5th of month 3 adds date_part('day',ngaykcb) = 5 and
                // date_part('month',ngaykcb) = 3, so an order at any time on that day matches.
                sql = sql + " and   date_part('day',ngaykcb)   = " + pNgayKCB.Day.ToString();
                sql = sql + " and   date_part('month',ngaykcb) = " + pNgayKCB.Month.ToString();
                sql = sql + " and   date_part('year',ngaykcb)  = " + pNgayKCB.Year.ToString();
                sql += " order by id";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKB;
                cmd.Parameters.Add(new NpgsqlParameter("tile", NpgsqlDbType.Double)).Value = pTile;

                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException) { return null; }
            // Only NpgsqlException turns into null; other exception types propagate, and an empty
            // result gives an empty table rather than null.
            return dt;
        }

        /// <summary>
        /// Reads LOCALTIMESTAMP from the database, so Insert stamps idchidinh with the server's
        /// time rather than this machine's clock; Insert casts the boxed result straight to
        /// DateTime.
        /// </summary>
        private object GetTimeSystem()
        {
            cmd = new NpgsqlCommand("select LOCALTIMESTAMP", bsConn);
            return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Saves the service orders in chidinhcls.Chidinh for one visit in a single transaction.
        /// Rows with trangthai 1 are inserted as new. Other rows are deleted and reinserted only
        /// when the stored copy for the same day, macls, manv and manoigt is still unpaid, not
        /// performed, has no dalappttt mark and has no maicd. The visit's psdangky and khambenh
        /// rows are then updated. For two mabvbh settings, each new order also gets a room and a
        /// queue number, with pMaphongdp narrowing the room choice. The method returns true or
        /// throws.
        /// </summary>
        public bool Insert(IEntity entity, string pMaphongdp)
        {
            bool s = false;
            try
            {
                // The cast comes after BeginTransaction and inside the try, so an entity that is
                // not a ChiDinhCLS also goes through rollback and is rethrown as
                // InvalidCastException.
                trans = bsConn.BeginTransaction();
                chidinhcls = (ChiDinhCLS)entity;
                TableName = ClsTableName.tbl_c_chidinhcls;
                // Field list for rows whose tygia is "0". Each name lines up by position with the
                // value array passed to PgInsert, so adding a column means adding its value at the
                // same index in the matching insert calls.
                arrField = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "soctvp", "manv", "macls", "soluong", "dongia", "giabh",
                                         "chenhlech", "dichvu", "miengiam", "ptmiengiam", "thanhtienmg", "thanhtien", "taikhoan", "tenmay", "thangkt",
                                         "namkt", "stt", "tinhtrang", "bhyt",
                                         "ktcao","ldanh","pttraituyen","maicd","kqcdoan", "mathe", "chiphint",
                                         "tile","giabhdm","manoigt","maicdp","kqcdoanp", "dinhsuat", "idchidinh" };

                // Same list with tygia, dongiausd and thanhtienusd added after tinhtrang, used for
                // rows with any other tygia; the value arrays of the second and fourth PgInsert
                // calls follow this order.
                string[] vArrField1 = { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "soctvp", "manv", "macls", "soluong", "dongia", "giabh",
                                        "chenhlech", "dichvu", "miengiam", "ptmiengiam", "thanhtienmg", "thanhtien", "taikhoan", "tenmay", "thangkt",
                                        "namkt", "stt", "tinhtrang",
                                        "tygia", "dongiausd", "thanhtienusd", "bhyt",
                                        "ktcao","ldanh","pttraituyen","maicd","kqcdoan", "mathe", "chiphint",
                                        "tile","giabhdm","manoigt","maicdp","kqcdoanp", "dinhsuat", "idchidinh" };
                // One idchidinh value is shared by every row inserted in this call: Mabn, an
                // underscore, and the server time to the second as 14 digits. Calls for the same
                // Mabn within the same second therefore produce the same value.
                string idc = chidinhcls.Mabn + "_" + ((DateTime)GetTimeSystem()).ToString("yyyyMMddHHmmss");
                // With no rows, both the loop and the psdangky update after it are skipped, but
                // the khambenh update and the commit still run. When there are rows, the update
                // after the loop sets dathu 0 and psphaitra 1 on the visit's psdangky row,
                // whichever branches the rows took.
                if (chidinhcls.Chidinh.Rows.Count > 0)
                {
                    foreach (DataRow dt in chidinhcls.Chidinh.Rows)
                    {
                        // Equals(1) compares boxed values, so it is true only when the cell holds
                        // an Int32 1; a long, decimal or double 1 goes to the delete-and-reinsert
                        // branch. GetChiDinhCLS returns trangthai as an integer 0.
                        if (dt["trangthai"].Equals(1))
                        {
                            // tygia is compared as text. A cell printing "0" uses arrField,
                            // without the currency columns. DBNull prints "" and, like every
                            // nonzero rate, sends the row to vArrField1.
                            if ((dt["tygia"]?.ToString() ?? "") == "0")
                            {
                                // Visit-level values come from the entity and per-order values
                                // from the row. soctvp is written as "", dichvu and miengiam are
                                // turned from bool into 1 or 0, and dinhsuat is whatever
                                // DH2.Xml.CheckDinhSuat returns for the row's macls and 0.
                                PgInsert(TableName, arrField, new object[]
                                {
                                    chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong,
                                    chidinhcls.Ngaykcb,"",chidinhcls.Manv, dt["macls"], dt["soluong"], dt["dongia"],
                                    dt["giabh"], dt["chenhlech"], (bool)dt["dichvu"] ? 1 : 0, (bool)dt["miengiam"] ? 1 : 0,
                                    dt["ptmiengiam"], dt["thanhtienmg"], dt["thanhtien"],
                                    chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt,
                                    dt["stt"], chidinhcls.Tinhtrang, dt["bhyt"], dt["ktcao"],dt["ldanh"],dt["pttraituyen"],chidinhcls.Maicd,chidinhcls.Kqcdoan,chidinhcls.Mathe, dt["chiphint"],
                                    dt["tile"],dt["giabh"],chidinhcls.Manoigt,chidinhcls.Maicdp,chidinhcls.Kqcdoanp, DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0), idc
                                }, trans);
                            }
                            else
                            {
                                PgInsert(TableName, vArrField1, new object[]
                                {
                                    chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong,
                                    chidinhcls.Ngaykcb,"",chidinhcls.Manv, dt["macls"], dt["soluong"], dt["dongia"],
                                    dt["giabh"], dt["chenhlech"], (bool)dt["dichvu"] ? 1 : 0, (bool)dt["miengiam"] ? 1 : 0,
                                    dt["ptmiengiam"], dt["thanhtienmg"], dt["thanhtien"],
                                    chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt,
                                    dt["stt"], chidinhcls.Tinhtrang,dt["tygia"],dt["dongiausd"],dt["thanhtienusd"], dt["bhyt"], dt["ktcao"],dt["ldanh"],dt["pttraituyen"],chidinhcls.Maicd,chidinhcls.Kqcdoan,chidinhcls.Mathe, dt["chiphint"],
                                    dt["tile"],dt["giabh"],chidinhcls.Manoigt,chidinhcls.Maicdp,chidinhcls.Kqcdoanp, DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0), idc
                                }, trans);
                            }
                        }
                        else
                        {
                            // A child row, one with a non-empty macha and laybo "1", is skipped
                            // and its stored row is left as is. The ngaykcb update further down,
                            // run for a parent row with laybo "1", is what moves such rows.
                            if ((dt["macha"]?.ToString() ?? "") != "" && (dt["laybo"]?.ToString() ?? "") == "1")
                            {
                                continue;
                            }
                            // Xoá cls hiện tại nếu chưa thu, chưa thực hiện,  và chưa lập phiếu dự trù
                            string sqlDel = " delete from " + ClsTableName.tbl_c_chidinhcls +
                                            " where mabn =:mabn and makb =:makb " +
                                            " and   date_part('day',ngaykcb)   = " + chidinhcls.Ngaykcb.Value.Day.ToString() +
                                            " and   date_part('month',ngaykcb) = " + chidinhcls.Ngaykcb.Value.Month.ToString() +
                                            " and   date_part('year',ngaykcb)  = " + chidinhcls.Ngaykcb.Value.Year.ToString() +
                                            " and   COALESCE(dathu, 0) = 0 " +
                                            " and   COALESCE(dath, 0) = 0 " +
                                            " and   COALESCE(dalappttt, 0) = 0 " +
                                            " and   xoa = 0 and COALESCE(maicd, '') = '' " +
                                            " and   macls = :macls and manv = :manv and manoigt = :manoigt";
                            // The delete binds mabn, makb, macls, manv and manoigt with
                            // AddWithValue, so parameter types follow the .NET values. SQL
                            // equality means a stored row with NULL manv or manoigt is never
                            // matched, and so is never deleted or reinserted here.
                            cmd = new NpgsqlCommand(sqlDel, bsConn);
                            cmd.Parameters.AddWithValue("mabn", chidinhcls.Mabn);
                            cmd.Parameters.AddWithValue("makb", chidinhcls.Makb);
                            cmd.Parameters.AddWithValue("macls", dt["macls"]);
                            cmd.Parameters.AddWithValue("manv", chidinhcls.Manv);
                            cmd.Parameters.AddWithValue("manoigt", chidinhcls.Manoigt);
                            cmd.Transaction = trans;
                            // n counts the deleted rows and gates the reinsert. An order that is
                            // already paid, performed, marked dalappttt or carrying a maicd is not
                            // deleted, so n is 0 and the stored row stays unchanged. If two stored
                            // copies matched, n is 2 and one row is inserted in their place.
                            int n = cmd.ExecuteNonQuery();

                            if (n > 0)
                            {
                                // The reinserted copy takes the entity's current maphong,
                                // taikhoan, tenmay, thangkt and namkt and the row's current prices
                                // and quantity, so this path is how edits to an unpaid order reach
                                // the table.
                                if ((dt["tygia"]?.ToString() ?? "") == "0")
                                {
                                    PgInsert(TableName, arrField, new object[] {
                                chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong, chidinhcls.Ngaykcb,"",
                                chidinhcls.Manv,dt["macls"], dt["soluong"], dt["dongia"], dt["giabh"],dt["chenhlech"], (bool) dt["dichvu"] ? 1 : 0, (bool) dt["miengiam"] ? 1 :0, dt["ptmiengiam"],
                                dt["thanhtienmg"], dt["thanhtien"], chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt, dt["stt"],
                                chidinhcls.Tinhtrang, dt["bhyt"], dt["ktcao"],dt["ldanh"],dt["pttraituyen"],chidinhcls.Maicd,chidinhcls.Kqcdoan,chidinhcls.Mathe, dt["chiphint"],
                                     dt["tile"],dt["giabhdm"],chidinhcls.Manoigt,chidinhcls.Maicdp,chidinhcls.Kqcdoanp, DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0), idc
                                        },
                                                    trans);
                                }
                                else
                                {
                                    PgInsert(TableName, vArrField1, new object[] {
                                chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong, chidinhcls.Ngaykcb,"",
                                chidinhcls.Manv,dt["macls"], dt["soluong"], dt["dongia"], dt["giabh"],dt["chenhlech"], (bool) dt["dichvu"] ? 1 : 0, (bool) dt["miengiam"] ? 1 :0, dt["ptmiengiam"],
                                dt["thanhtienmg"], dt["thanhtien"], chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt, dt["stt"],
                                chidinhcls.Tinhtrang,dt["tygia"],dt["dongiausd"],dt["thanhtienusd"], dt["bhyt"], dt["ktcao"],dt["ldanh"],dt["pttraituyen"],chidinhcls.Maicd,chidinhcls.Kqcdoan,chidinhcls.Mathe, dt["chiphint"],
                                     dt["tile"],dt["giabhdm"],chidinhcls.Manoigt,chidinhcls.Maicdp,chidinhcls.Kqcdoanp, DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0), idc
                                        },
                                                    trans);
                                }

                                // For a parent order with laybo "1", every stored row of this
                                // visit whose macls is listed in the catalogue with macha equal to
                                // this order's macls gets the entity's ngaykcb. This update has no
                                // day, xoa or payment filter.
                                if ((dt["laybo"]?.ToString() ?? "") == "1")
                                {
                                    sqlDel = " update " + ClsTableName.tbl_c_chidinhcls +
                                             " set ngaykcb =:ngaykcb " +
                                             " where  mabn =:mabn and makb =:makb " +
                                             " and macls in (select macls from " + ClsTableName.tbl_dmcls + " where macha = :macha)";
                                    cmd = new NpgsqlCommand(sqlDel, bsConn, trans);
                                    cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = chidinhcls.Mabn;
                                    cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = chidinhcls.Makb;
                                    cmd.Parameters.Add(new NpgsqlParameter("ngaykcb", NpgsqlDbType.Timestamp)).Value = chidinhcls.Ngaykcb;
                                    cmd.Parameters.Add(new NpgsqlParameter("macha", NpgsqlDbType.Varchar)).Value = dt["macls"]?.ToString() ?? "";
                                    cmd.ExecuteNonQuery();
                                }
                            } // end if (n > 0)
                        } // end if (trangthai != 1/0)
                    }// endo foreach dt
                    // Cập nhật thanh toán = 0
                    PgUpdate(ClsTableName.tbl_c_psdangky, new string[] { "mabn", "makb" }, new string[] { "mabn", "makb", "dathu", "psphaitra" },
                            new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double, NpgsqlDbType.Double },
                            new object[] { chidinhcls.Mabn, chidinhcls.Makb, 0, 1 }, trans);
                }

                // TableName is read by the PgUpdate call in the else branch below.
                TableName = ClsTableName.tbl_c_khambenh;
                // A dakham of "2" on the entity's Khambenh takes the custom update. Any other
                // value only refreshes taikhoan, tenmay, thangkt and namkt through PgUpdate and
                // leaves the stored dakham as it is.
                if ((chidinhcls.Khambenh["dakham"]?.ToString() ?? "") == "2")
                {
                    // Chỉ định vào phòng khám -> đã khám ( 2: đang khám)
                    string sqlUpd = "";
                    sqlUpd = sqlUpd + " update " + ClsTableName.tbl_c_khambenh;
                    sqlUpd += " set dakham=:dakham,";
                    sqlUpd += "     taikhoan=:taikhoan,";
                    sqlUpd += "     tenmay=:tenmay,";
                    // Each optional assignment ends with a comma, and thangkt and namkt come last
                    // without one, so the SET list is valid for every mix of optional clauses. A
                    // null Maicd or Manv is not equal to "" and so still adds its clause and
                    // parameter.
                    if (chidinhcls.Maicd != "") { sqlUpd += "     maicd=:maicd,"; sqlUpd += "     kqcdoan=:kqcdoan,"; }
                    if (chidinhcls.Manv != "") { sqlUpd += "     manv=:manv, "; }
                    sqlUpd += "     thangkt=:thangkt,";
                    sqlUpd += "     namkt=:namkt";
                    sqlUpd += " where mabn=:mabn and makb =:makb " +
                             " and COALESCE (dakham, 0) = 0 ";
                    if (chidinhcls.Maicd != "")
                    {
                        sqlUpd += " and COALESCE(maicd, '') = ''";
                    }
                    cmd = new NpgsqlCommand(sqlUpd, bsConn, trans);
                    // dakham is bound as Double from the same entity value that was tested above.
                    cmd.Parameters.Add(new NpgsqlParameter("dakham", NpgsqlDbType.Double)).Value = chidinhcls.Khambenh["dakham"];
                    cmd.Parameters.Add(new NpgsqlParameter("taikhoan", NpgsqlDbType.Varchar)).Value = chidinhcls.Taikhoan;
                    cmd.Parameters.Add(new NpgsqlParameter("tenmay", NpgsqlDbType.Varchar)).Value = chidinhcls.Tenmay;
                    cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlDbType.Varchar)).Value = chidinhcls.Thangkt;
                    cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlDbType.Varchar)).Value = chidinhcls.Namkt;
                    if (chidinhcls.Maicd != "")
                    {
                        cmd.Parameters.Add(new NpgsqlParameter("maicd", NpgsqlDbType.Varchar)).Value = chidinhcls.Maicd;
                        cmd.Parameters.Add(new NpgsqlParameter("kqcdoan", NpgsqlDbType.Varchar)).Value = chidinhcls.Kqcdoan;
                    }
                    if (chidinhcls.Manv != "") { cmd.Parameters.Add(new NpgsqlParameter("manv", NpgsqlDbType.Varchar)).Value = chidinhcls.Manv; }

                    cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = chidinhcls.Mabn;
                    cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = chidinhcls.Makb;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Keys are mabn and makb, and the value array repeats them first, in the order
                    // of the field list.
                    PgUpdate(TableName, new string[] { "mabn", "makb" },
                            new string[] { "mabn", "makb", "taikhoan", "tenmay", "thangkt", "namkt" },
                            new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar },
                            new object[] { chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt }, trans);
                }
                //Cap nhat ledphongkham
                //Cap nhat nhieu phong
                string id = LibraryApp.ClsThamSo.GetThamSo("mabvbh");
                // Room and queue-number assignment runs only when the mabvbh setting is 79029 or
                // 87044, and only for rows with trangthai = 1.
                if (id == "79029" || id == "87044")
                {
                    // CopyToDataTable throws on an empty row array, so an empty Clone is used
                    // instead. Working on a copy means the sophong and stt_led set below do not
                    // change chidinhcls.Chidinh.
                    DataRow[] rowsChiDinhMoi = chidinhcls.Chidinh.Select("trangthai = 1");
                    DataTable dtChiDinhMoi = rowsChiDinhMoi.Length > 0 ? rowsChiDinhMoi.CopyToDataTable() : chidinhcls.Chidinh.Clone();
                    if (dtChiDinhMoi.Rows.Count > 0)
                    {
                        // Per-room tally for this call: maphong, sophong and the last queue number
                        // handed out, written back to the room table afterwards.
                        DataTable dphong = new DataTable();
                        dphong.Columns.Add("maphong", typeof(string));
                        dphong.Columns.Add("sophong", typeof(string));
                        dphong.Columns.Add("stt", typeof(int));
                        dphong.AcceptChanges();

                        string sqlin = "";
                        // Both write-back loops below sit inside this loop. After each order is
                        // processed, every copied order and every room seen so far is written
                        // again, and the values left by the last pass are the final ones.
                        foreach (DataRow rol in dtChiDinhMoi.Rows)
                        {
                            if (id == "79029" || id == "87044" || (id == "92118" && ((rol["maloai"] ?.ToString() ?? "") != "SA" && (rol["maloai"]?.ToString() ?? "") != "DT")))
                            {
                                sqlin = "";
                                // Looks up the rooms configured for this macls, narrowed to
                                // pMaphongdp when one is given. Results are ordered by the room's
                                // stt, COALESCEd to 0, so the room with the lowest counter comes
                                // first.
                                sqlin = @" select  phong.maphong, phong.sophong, COALESCE(phong.stt, 0) as stt, phong.ngay " +
                                                      " from current.cauhinh_phong_cls as cls" +
                                                      " inner join current.dmphong_cls as phong on cls.maphong = phong.maphong" +
                                                      " where cls.macls ='" + (rol["macls"]?.ToString() ?? "").Replace("'", "''") + "'";
                                // A null pMaphongdp is not equal to "", so it adds a filter on
                                // maphong = ''. That matches only a room whose maphong is '', and
                                // otherwise falls through to the unfiltered lookup below.
                                if (pMaphongdp != "")
                                {
                                    sqlin += " and phong.maphong = '" + (pMaphongdp ?? "").Replace("'", "''") +"'";
                                }

                                sqlin +=           " order by COALESCE(phong.stt, 0) asc";
                                Hashtable htin = GetOneRowH(sqlin, trans);
                                // When no room matches the requested pMaphongdp, the lookup is
                                // repeated for any room configured for this macls.
                                if (htin == null)
                                {
                                    sqlin = "";
                                    sqlin = @"select  phong.maphong, phong.sophong, COALESCE(phong.stt, 0) as stt, phong.ngay " +
                                                          " from current.cauhinh_phong_cls as cls" +
                                                          " inner join current.dmphong_cls as phong on cls.maphong = phong.maphong" +
                                                          " where cls.macls ='" + (rol["macls"]?.ToString() ?? "").Replace("'", "''") + "'" +
                                                         " order by COALESCE(phong.stt, 0) asc";
                                    htin = GetOneRowH(sqlin, trans);
                                }

                                // With no room configured at all, the order keeps the sophong and
                                // stt_led it was loaded with, and no tally entry is made.
                                if (htin != null)
                                {
                                    // A room whose stored ngay is empty or falls on another day
                                    // than Ngaykcb starts a new count, so the first order sent
                                    // there in this call gets 1. The cast assumes a non-empty ngay
                                    // holds a DateTime.
                                    if ((htin["ngay"]?.ToString() ?? "") == "" || ((DateTime)htin["ngay"]).Date != chidinhcls.Ngaykcb.Value.Date)
                                    {
                                        rol["sophong"] = htin["sophong"];
                                        rol["stt_led"] = 1;
                                        dtChiDinhMoi.AcceptChanges();

                                        var updphong = false;
                                        // dphong holds one row per room. Later orders for the
                                        // same room in this call take the next number and
                                        // advance the room's stored counter.
                                        for (var i = 0; i < dphong.Rows.Count; i++)
                                        {
                                            if ((dphong.Rows[i]["maphong"]?.ToString() ?? "") == (htin["maphong"]?.ToString() ?? ""))
                                            {
                                                // Example: three orders for the same room on a new
                                                // day get 1, then 2, then 3.
                                                dphong.Rows[i]["stt"] = Convert.ToInt32(dphong.Rows[i]["stt"]) + 1;
                                                rol["stt_led"] = dphong.Rows[i]["stt"];
                                                updphong = true;
                                                break;
                                            }
                                        }

                                        if (!updphong)
                                        {
                                            DataRow psp = dphong.NewRow();
                                            psp["maphong"] = htin["maphong"]?.ToString() ?? "";
                                            psp["sophong"] = htin["sophong"]?.ToString() ?? "";
                                            psp["stt"] = 1;
                                            dphong.Rows.Add(psp);
                                            dphong.AcceptChanges();
                                        }
                                    } else
                                    {
                                        rol["sophong"] = htin["sophong"];
                                        // The room was already used on this day, so numbering
                                        // continues from its stored stt: "0" + "7" is "07", giving
                                        // 8. A later order for the same room in this call finds
                                        // the tally entry below and gets 9.
                                        rol["stt_led"] = Convert.ToInt32("0" + htin["stt"]?.ToString()) + 1;
                                        dtChiDinhMoi.AcceptChanges();

                                        var updphong = false;
                                        for (var i = 0; i < dphong.Rows.Count; i++)
                                        {
                                            if ((dphong.Rows[i]["maphong"]?.ToString() ?? "") == (htin["maphong"]?.ToString() ?? ""))
                                            {
                                                dphong.Rows[i]["stt"] = Convert.ToInt32(dphong.Rows[i]["stt"]) + 1;
                                                rol["stt_led"] = dphong.Rows[i]["stt"];
                                                updphong = true;
                                                break;
                                            }
                                        }

                                        if (!updphong)
                                        {
                                            DataRow psp = dphong.NewRow();
                                            psp["maphong"] = htin["maphong"]?.ToString() ?? "";
                                            psp["sophong"] = htin["sophong"]?.ToString() ?? "";
                                            // The new tally entry starts at the number this order
                                            // just received, so the next order for the room
                                            // continues from it.
                                            psp["stt"] = Convert.ToInt32("0" + htin["stt"]?.ToString()) + 1;
                                            dphong.Rows.Add(psp);
                                            dphong.AcceptChanges();
                                        }
                                    }
                                    
                                }
                            }

                            // Writes each copied order's sophong and stt_led to every stored row
                            // of this visit with that macls that is not deleted and has dath = 0.
                            // There is no day filter, and a NULL dath does not match dath = 0.
                            foreach (DataRow rol1 in dtChiDinhMoi.Rows)
                            {
                                sqlin = "";
                                sqlin = sqlin + " update " + ClsTableName.tbl_c_chidinhcls;
                                sqlin += " set sophong = :sophong, stt_led = :stt_led";
                                sqlin += " where mabn = :mabn and makb = :makb and macls = :macls";
                                sqlin += " and xoa = 0 and dath = 0";
                                cmd = new NpgsqlCommand(sqlin, bsConn, trans);
                                cmd.Parameters.AddWithValue("mabn", chidinhcls.Mabn);
                                cmd.Parameters.AddWithValue("makb", chidinhcls.Makb);
                                cmd.Parameters.AddWithValue("macls", rol1["macls"]);
                                cmd.Parameters.AddWithValue("sophong", rol1["sophong"]);
                                cmd.Parameters.AddWithValue("stt_led", rol1["stt_led"]);
                                cmd.ExecuteNonQuery();
                            }


                            // Saves each room's last number and stamps ngay with Ngaykcb. A later
                            // call on the same day then continues the count, and a call on another
                            // day restarts at 1.
                            foreach (DataRow rol2 in dphong.Rows)
                            {
                                sqlin = "";
                                sqlin = sqlin + " update " + ClsTableName.tbl_c_dmphong_cls;
                                sqlin += " set  stt = :stt, ngay = :ngay";
                                sqlin += " where maphong = :maphong ";
                                cmd = new NpgsqlCommand(sqlin, bsConn, trans);
                                cmd.Parameters.AddWithValue("maphong", rol2["maphong"]);
                                cmd.Parameters.AddWithValue("stt", rol2["stt"]);
                                cmd.Parameters.AddWithValue("ngay", chidinhcls.Ngaykcb.Value);
                                cmd.ExecuteNonQuery();
                            }

                        } //endo rol
                    } //endo if count
                } // end if 79029
                // Reached only after every statement succeeded, and s becomes true only after the
                // commit.
                trans.Commit();
                s = true;
            }
            catch (Exception e)
            {
                // Rollback undoes the inserts, deletes and updates issued with trans in this call,
                // then the exception is rethrown; the finally block disposes the transaction on
                // both paths.
                trans.Rollback();
                throw e;
            }
            finally { trans.Dispose(); }
            return s;
        }

        /// <summary>
        /// Writes back orders whose trangthai is 2 in one transaction. Rows with any other
        /// trangthai are ignored, and the visit's psdangky and khambenh rows are not touched. The
        /// key list given to PgUpdate is mabn, makb and macls, without ngaykcb.
        /// </summary>
        public bool Update(IEntity entity)
        {
            bool s = false;
            try
            {
                trans = bsConn.BeginTransaction();
                chidinhcls = (ChiDinhCLS)entity;
                TableName = ClsTableName.tbl_c_chidinhcls;
                // arrField, arrType and each value array are matched by index, 24 entries each.
                // Positions 1–7 are Varchar, 8–16 Double, 17–20 Varchar and 21–24 Double.
                arrField = new string[] { "mabn", "makb", "macls", "madt", "madv", "maphong", "soctvp", "soluong", "dongia", "giabh",
                                       "chenhlech", "dichvu", "miengiam", "ptmiengiam", "thanhtienmg", "thanhtien", "taikhoan", "tenmay", "thangkt",
                                       "namkt", "stt", "tinhtrang", "tile", "dinhsuat" };
                arrType = new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                    NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double,
                    NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Varchar,
                    NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double,NpgsqlDbType.Double };

                // Variant for rows whose tygia does not print as "0": thanhtienusd is added before
                // tile, giving 25 names and 25 types, the extra one Double.
                string[] vArrField1 = { "mabn", "makb", "macls", "madt", "madv", "maphong", "soctvp", "soluong", "dongia", "giabh",
                                         "chenhlech", "dichvu", "miengiam", "ptmiengiam", "thanhtienmg", "thanhtien", "taikhoan", "tenmay", "thangkt",
                                         "namkt", "stt", "tinhtrang", "thanhtienusd", "tile", "dinhsuat" };
                NpgsqlDbType[] vArrType1 = { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                    NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double,
                    NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Varchar,
                    NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double, NpgsqlDbType.Double };
                if (chidinhcls.Chidinh.Rows.Count > 0)
                {
                    foreach (DataRow dt in chidinhcls.Chidinh.Rows)
                    {
                        if (dt["trangthai"].Equals(2))
                        {
                            if ((dt["tygia"]?.ToString() ?? "") == "0")
                            {
                                // The giabh column takes the row's giabh when the entity's Bhyt is
                                // 1 or 2, and the row's giadan otherwise; e.g. Bhyt 0 with giadan
                                // 150000 stores 150000 as giabh.
                                PgUpdate(TableName, new string[] { "mabn", "makb", "macls" }, arrField,
                                        arrType, new object[] { chidinhcls.Mabn, chidinhcls.Makb, dt["macls"],
                                        chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong, "",
                                        dt["soluong"], dt["dongia"], (chidinhcls.Bhyt == 1 || chidinhcls.Bhyt == 2 ) ?dt["giabh"] : dt["giadan"], dt["chenhlech"], (bool)dt["dichvu"] ? 1 : 0, (bool)dt["miengiam"] ? 1 : 0,
                                        dt["ptmiengiam"],dt["thanhtienmg"], dt["thanhtien"],chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt,
                                        dt["stt"], chidinhcls.Tinhtrang,
                                        dt["tile"],  DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0)
                                        }, trans);
                            }
                            else 
                            {
                                PgUpdate(TableName, new string[] { "mabn", "makb", "macls" }, vArrField1,
                                        vArrType1, new object[] { chidinhcls.Mabn, chidinhcls.Makb, dt["macls"],
                                        chidinhcls.Madt, chidinhcls.Madv, chidinhcls.Maphong, "",
                                        dt["soluong"], dt["dongia"], (chidinhcls.Bhyt == 1 || chidinhcls.Bhyt == 2) ? dt["giabh"] : dt["giadan"], dt["chenhlech"], (bool)dt["dichvu"] ? 1 : 0, (bool)dt["miengiam"] ? 1 : 0,
                                        dt["ptmiengiam"],dt["thanhtienmg"], dt["thanhtien"],chidinhcls.Taikhoan, chidinhcls.Tenmay, chidinhcls.Thangkt, chidinhcls.Namkt,
                                        dt["stt"], chidinhcls.Tinhtrang,
                                       dt["thanhtienusd"],dt["tile"],  DH2.Xml.CheckDinhSuat(dt["macls"]?.ToString() ?? "", 0)       }, trans);
                            }
                        }
                    }
                }
                trans.Commit();
                s = true;
            }
            catch (Exception e)
            {
                // Same rollback, rethrow and dispose handling as Insert.
                trans.Rollback();
                throw e;
            }
            finally { trans.Dispose(); }
            return s;
        }

        /// <summary>
        /// Marks one service order of a visit as deleted, then recomputes the visit's status. The
        /// soft delete sets xoa 1 and ngayxoa to now for rows with this macls that are unpaid
        /// (dathu = 0) on the calendar day of the entity's Ngayxoa. A paid order is left as it is
        /// and no error is raised. dakham on this room's khambenh row and the psdangky payment
        /// flags are then set from CheckRaToa, CheckCls, CheckChanDoan and CheckClsChuaThu.
        /// </summary>
        public bool Delete(IEntity entity)
        {
            bool s = false;
            try
            {
                trans = bsConn.BeginTransaction();
                chidinhcls = (ChiDinhCLS)entity;
                TableName = ClsTableName.tbl_c_chidinhcls;
                string sqlDel = "";
                sqlDel = sqlDel + " update " + ClsTableName.tbl_c_chidinhcls;
                sqlDel += " set xoa = 1, ngayxoa = CURRENT_TIMESTAMP ";
                sqlDel += " where dathu = 0 ";
                sqlDel += " and mabn =:mabn ";
                sqlDel += " and makb =:makb ";
                sqlDel += " and macls =:macls ";
                // The day comes from Ngayxoa, not Ngaykcb, so the caller must put the order's date
                // in Ngayxoa. A null Ngayxoa makes .Value throw InvalidOperationException, which
                // rolls the transaction back.
                sqlDel = sqlDel + " and   date_part('day',ngaykcb)   = " + chidinhcls.Ngayxoa.Value.Day.ToString();
                sqlDel = sqlDel + " and   date_part('month',ngaykcb) = " + chidinhcls.Ngayxoa.Value.Month.ToString();
                sqlDel = sqlDel + " and   date_part('year',ngaykcb)  = " + chidinhcls.Ngayxoa.Value.Year.ToString();
                cmd = new NpgsqlCommand(sqlDel, bsConn, trans);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = chidinhcls.Mabn;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = chidinhcls.Makb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = chidinhcls.Macls;
                cmd.ExecuteNonQuery();

                // A matching chungtu row gives dakham 3. Otherwise, if no order outside kho 'KB'
                // remains for this room, CheckChanDoan decides: true sets dakham 0 and psdangky
                // ttkham 0, false sets dakham 1. If such orders remain, dakham is left unchanged.
                if (CheckRaToa(chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong))
                {
                    PgUpdate(ClsTableName.tbl_c_khambenh,
                             new string[] { "mabn", "makb", "maphong" },
                             new string[] { "mabn", "makb", "maphong", "dakham" },
                             new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double },
                             new object[] { chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong, 3 }, trans);

                }
                else if
                    (!CheckCls(chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong))
                {
                    if (CheckChanDoan(chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong))
                    {
                        PgUpdate(ClsTableName.tbl_c_khambenh,
                                new string[] { "mabn", "makb", "maphong" },
                                new string[] { "mabn", "makb", "maphong", "dakham" },
                                new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double },
                                new object[] { chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong, 0 }, trans);

                       PgUpdate(ClsTableName.tbl_c_psdangky,
                                 new string[] { "mabn", "makb", "maphong" },
                                 new string[] { "mabn", "makb", "maphong", "ttkham" },
                                 new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double },
                                 new object[] { chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong, 0 }, trans);
                    }
                    else
                    {
                        PgUpdate(ClsTableName.tbl_c_khambenh,
                                 new string[] { "mabn", "makb", "maphong" },
                                 new string[] { "mabn", "makb", "maphong", "dakham" },
                                 new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double },
                                 new object[] { chidinhcls.Mabn, chidinhcls.Makb, chidinhcls.Maphong, (1) }, trans);
                    }
                }

                // With true, CheckClsChuaThu ignores kho 'KB' orders. When none of the others is
                // unpaid, psdangky gets dathu 1 and psphaitra 0, the reverse of the 0 and 1 that
                // Insert writes.
                if (!CheckClsChuaThu(chidinhcls.Mabn, chidinhcls.Makb, true))
                {
                    PgUpdate(ClsTableName.tbl_c_psdangky, new string[] { "mabn", "makb" }, new string[] { "mabn", "makb", "dathu", "psphaitra" },
                              new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Double, NpgsqlDbType.Double },
                              new object[] { chidinhcls.Mabn, chidinhcls.Makb, 1, 0 }, trans);
                }

                trans.Commit();
                s = true;
            }
            catch (Exception e)
            {
                trans.Rollback();
                throw e;
            }
            finally { trans.Dispose(); }
            return s;
        }

        /// <summary>
        /// True when the visit has at least one non-deleted order in room pMaphong whose catalogue
        /// kho is not 'KB'. An order with no catalogue row has kho NULL after the LEFT JOIN and is
        /// not counted.
        /// </summary>
        public bool CheckCls(string pMaBN, string pMaKb, string pMaphong)
        {
            bool s = false;
            dt = new DataTable();
            string sql = " SELECT cd.macls" +
                         " FROM " + ClsTableName.tbl_c_chidinhcls + " AS cd " +
                         " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls" +
                         " WHERE cd.mabn =:mabn " +
                         "    and cd.makb =:makb " +
                         "    and cd.maphong =:maphong " +
                         "    and cd.xoa = '0' " +
                         "    and cls.kho <> 'KB' ";
            cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaphong;
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) s = true;
            else s = false;
            return s;
        }

        /// <summary>
        /// True when tbl_c_chungtu holds a non-deleted row for this patient, with makh equal to
        /// pMakb and the same room, a kyhieu other than 'TVT' (a null kyhieu counts as '') and
        /// muangoai 0. ExecuteScalar returns null only when no row matches, because the selected
        /// mabn equals the bound value.
        /// </summary>
        private bool CheckRaToa(string pMabn, string pMakb, string pMaphong)
        {
            bool s = false;
            try
            {
                string sql = " SELECT  mabn";
                sql = sql + " FROM " + ClsTableName.tbl_c_chungtu;
                sql += " WHERE mabn =:mabn ";
                sql += "   and makh =:makb ";
                sql += "   and maphong =:maphong ";
                sql += "   and xoa = 0 ";
                sql += "   and COALESCE(kyhieu,'') != 'TVT'";
                sql += "   and muangoai = 0 ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
                cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = pMaphong;
                s = cmd.ExecuteScalar() == null ? false : true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Returns the macls of an unpaid, non-deleted order of the visit with catalogue kho 'KB',
        /// thanhtien equal to pThanhTien and a matching period, or "" when none matches; with
        /// several matches the first returned row is used. AddWithValue takes the parameter type
        /// from pThanhTien's .NET type, and the comparison is exact, so 100000 does not match
        /// 100000.5.
        /// </summary>
        public string GetCKChuaThu(string pMaBN, string pMaKb, object pThanhTien, string pThangkt, string pNamkt)
        {
            string s = "";
            dt = new DataTable();
            string sql = "";
            sql = sql + " SELECT cd.macls";
            sql = sql + " FROM " + ClsTableName.tbl_c_chidinhcls + " AS cd ";
            sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
            sql += " WHERE cd.mabn =:mabn ";
            sql += "   and cd.makb =:makb ";
            sql += "   and cd.thanhtien =:thanhtien ";
            sql += "   and cd.thangkt =:thangkt ";
            sql += "   and cd.namkt =:namkt ";
            sql += "   and cd.xoa = 0 ";
            sql += "   and cd.dathu = 0 ";
            sql += "   and cls.kho = 'KB' ";
            cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.AddWithValue("mabn", pMaBN);
            cmd.Parameters.AddWithValue("makb", pMaKb);
            cmd.Parameters.AddWithValue("thanhtien", pThanhTien);
            cmd.Parameters.AddWithValue("thangkt", pThangkt);
            cmd.Parameters.AddWithValue("namkt", pNamkt);
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) s = dt.Rows[0]["macls"]?.ToString() ?? "";
            else s = "";
            return s;
        }

        /// <summary>
        /// True when the visit has any order that is not deleted and has dathu = 0. With
        /// pTruCongKham, orders with catalogue kho 'KB' are ignored, and so are orders without a
        /// catalogue row, since NULL &lt;&gt; 'KB' is not true. A NULL dathu does not equal 0 and
        /// does not count as unpaid.
        /// </summary>
        public bool CheckClsChuaThu(string pMaBN, string pMaKb, bool pTruCongKham)
        {
            bool s = false;
            dt = new DataTable();
            string sql = "";
            sql = sql + " SELECT cd.macls FROM " + ClsTableName.tbl_c_chidinhcls + " AS cd ";
            sql = sql + " LEFT JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls ";
            sql += " WHERE cd.mabn =:mabn  ";
            sql += "   and cd.makb =:makb  ";
            sql += "   and cd.xoa = 0      ";
            sql += "   and cd.dathu = 0    ";
            if (pTruCongKham)
            {
                sql += "   and cls.kho <> 'KB' ";
            }
            cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) s = true;
            else s = false;
            return s;
        }

        /// <summary>
        /// True when the visit's khambenh row for pMaphong is not deleted and its maicd passes the
        /// database test current.isnull(maicd, '') = ''. Delete uses true to reset dakham and
        /// ttkham to 0, and false to set dakham 1.
        /// </summary>
        public bool CheckChanDoan(string pMaBN, string pMaKb, string pMaphong)
        {
            bool s = false;
            dt = new DataTable();
            string sql = " SELECT kb.makb" +
                         " FROM " + ClsTableName.tbl_c_khambenh + " AS kb " +
                         " WHERE kb.mabn =:mabn " +
                         "    and kb.makb =:makb " +
                         "    and kb.maphong =:maphong " +
                         "    and kb.xoa = '0' " +
                         "    and current.isnull(kb.maicd, '') = ''";
            cmd = new NpgsqlCommand(sql, bsConn);
            cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
            cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
            cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlDbType.Varchar)).Value = pMaphong;
            da = new NpgsqlDataAdapter(cmd);
            da.Fill(dt);

            if (dt != null && dt.Rows.Count > 0) s = true;
            else s = false;
            return s;
        }

        /// <summary>
        /// Returns true when the visit has at least one non-deleted order in the chosen group.
        /// pDaThu keeps only orders with dathu = 1. pTienCK false keeps orders whose macls is not a
        /// catalogue entry with maloai 'KB' and kho 'KB'. pTienCK true keeps only those entries,
        /// and only with thanhtien above 0, so a zero-priced one does not count.
        /// </summary>
        public bool KtCLSTuDo(string pMaBN, string pMaKB, bool pDaThu, bool pTienCK)
        {
            bool s = false;
            try
            {
                // Chỉ định khác tiền công khám và kho <> "KB"
                string sql = " select macls from " + ClsTableName.tbl_c_chidinhcls +
                             " where mabn = :mabn and makb = :makb and xoa = 0";
                if (pDaThu)
                {
                    sql += "    and dathu = 1";
                }
               
                if (!pTienCK)
                {
                    // With NOT IN, a NULL macls among the catalogue rows with maloai and kho 'KB'
                    // makes the test unknown for every order, and the result is false.
                    sql = sql + " and macls NOT IN (select macls from " + ClsTableName.tbl_dmcls;
                    sql += "                   where maloai = 'KB' and kho = 'KB')";
                }
                else {
                    sql = sql + " and macls IN (select macls from " + ClsTableName.tbl_dmcls;
                    sql += "                   where maloai = 'KB' and kho = 'KB')";
                    sql += "    and thanhtien > 0";
                }
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKB;
                dt = new DataTable();
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt != null && dt.Rows.Count > 0) s = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// True when any row of the visit has this macls, deleted or not, since xoa is not
        /// filtered.
        /// </summary>
        public bool KtChangeTCK(string pMaBN, string pMaKB, string pMaCls)
        {
            bool s = false;
            try
            {
                TableName = ClsTableName.tbl_c_chidinhcls;
                string sql = " select macls from " + ClsTableName.tbl_c_chidinhcls +
                            " where mabn = :mabn " +
                            " and makb = :makb " +
                            " and macls = :macls ";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKB;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMaCls;
                dt = new DataTable();
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt != null && dt.Rows.Count > 0) s = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Physically deletes every order of the visit except those whose macls is a catalogue
        /// entry with maloai 'KB' and kho 'KB', whatever the day, payment, performed state or xoa.
        /// It runs with no transaction and returns true even when nothing was deleted; only an
        /// exception changes the outcome.
        /// </summary>
        public bool DelCLSTuDo(string pMaBN, string pMaKB)
        {
            bool s = false;
            try {
                 TableName = ClsTableName.tbl_c_chidinhcls;
                string sql = " delete from " + ClsTableName.tbl_c_chidinhcls +
                            " where mabn = :mabn and makb = :makb ";
                sql += " and macls not in (select macls from " + ClsTableName.tbl_dmcls + " where maloai='KB' and kho = 'KB')";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKB;
                cmd.ExecuteNonQuery();
                s = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Looks up one ICD row through the inherited GetOneRow, matching maicd against pMaICD in
        /// upper case and adding the condition that xoa is null or 0. A null pMaICD throws
        /// NullReferenceException at ToUpper before any query runs.
        /// </summary>
        public ArrayList FindICD(string pMaICD)
        {
            return GetOneRow(@"SELECT maicd, tenviet, tenrieng "
                                 + " FROM " + ClsTableName.tbl_dmicd,
                                 "maicd", pMaICD.ToUpper(), " COALESCE(xoa, 0) = 0 ");
        }

        /// <summary>
        /// Returns the latest ngaykcb of any bhyt = 1 order with this macls for the patient, across
        /// all visits and including deleted rows, as text in the current culture's format. max()
        /// yields one NULL row when nothing matches, which prints as "". So "" means no such order
        /// and null means the query threw.
        /// </summary>
        public object GetNgayCdCuoi(string pMaBN, string pMaCls)
        {
            try
            {
                string sql = " select max(ngaykcb) as ngaykcb " +
                             " from " + ClsTableName.tbl_c_chidinhcls + " as cd " +
                             "where cd.mabn = :mabn " +
                             "   and cd.macls = :macls " +
                             "  and cd.bhyt = 1";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMaCls;
                return cmd.ExecuteScalar()?.ToString() ?? "";
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sets divat on every non-deleted order of the visit with this macls, on any day. Returns
        /// true even when no row matched, and rethrows NpgsqlException.
        /// </summary>
        public bool UpdDiVat(string pMaBN, string pMaKb, string pMacls, string pDivat)
        {
            bool s = false;
            try
            {
                string sql = " UPDATE " + ClsTableName.tbl_c_chidinhcls;
                sql += " SET  divat =:divat  ";
                sql += " WHERE mabn =:mabn " +
                       "  and  makb =:makb" +
                       " and macls =:macls " +
                       " and xoa = 0 ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMacls;
                cmd.Parameters.Add(new NpgsqlParameter("divat", NpgsqlDbType.Varchar)).Value = pDivat;
                cmd.ExecuteNonQuery();
                s = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Reads divat from the first matching non-deleted order, giving "" when no row matches or
        /// the value is NULL.
        /// </summary>
        public string SelDiVat(string pMaBN, string pMaKb, string pMacls)
        {
            string s = "";
            try
            {
                string sql = " SELECT divat FROM " + ClsTableName.tbl_c_chidinhcls;
                sql += " WHERE mabn =:mabn " +
                       "  and  makb =:makb" +
                       " and macls =:macls " +
                       " and xoa = 0 ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMacls;
                s = cmd.ExecuteScalar()?.ToString() ?? "";
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// Returns the first tbl_c_pssinhthiet row for this patient, visit and macls, with no maba
        /// or xoa filter, or null when there is none. The row's table is held in field dt, which
        /// the next query on this instance replaces, but the returned row still refers to its own
        /// table.
        /// </summary>
        public DataRow SelSinhThiet(string pMaBN, string pMaKb, string pMacls)
        {
            dt = new DataTable();
            try
            {
                string sql = " SELECT * FROM " + ClsTableName.tbl_c_pssinhthiet;
                sql += " WHERE mabn =:mabn " +
                       "  and  makb =:makb" +
                       " and macls =:macls ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add(new NpgsqlParameter("mabn", NpgsqlDbType.Varchar)).Value = pMaBN;
                cmd.Parameters.Add(new NpgsqlParameter("makb", NpgsqlDbType.Varchar)).Value = pMaKb;
                cmd.Parameters.Add(new NpgsqlParameter("macls", NpgsqlDbType.Varchar)).Value = pMacls;
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt.Rows.Count > 0) return dt.Rows[0];
                return null;
            } catch (NpgsqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves one record from the hashtable into tbl_c_pssinhthiet. ktSinhThiet checks for a row
        /// keyed by mabn, makb, maba and macls, then PgUpdate changes it or PgInsert adds it. A
        /// missing hashtable key reads as null, which becomes "" for the text fields, while ngaykcb
        /// and ngaycodinh are passed as they are. Only NpgsqlException triggers the rollback before
        /// rethrow, and the finally disposes the transaction.
        /// </summary>
        public bool UpdSinhThiet(System.Collections.Hashtable pSinhThiet)
        {
            bool s = false;
            // BeginTransaction runs before the try, so if it throws there is nothing to roll back
            // and the exception goes straight to the caller.
            trans = bsConn.BeginTransaction();
            try
            {
                if (ktSinhThiet(pSinhThiet["mabn"]?.ToString() ?? "", pSinhThiet["makb"]?.ToString() ?? "", pSinhThiet["maba"]?.ToString() ?? "", pSinhThiet["macls"]?.ToString() ?? ""))
                {
                    // The 16 field names, 16 types and 16 values line up by index. Positions 5
                    // (ngaykcb) and 8 (ngaycodinh) are Timestamp and the rest are Varchar. The
                    // PgInsert below uses the same three lists in the same order.
                    PgUpdate(ClsTableName.tbl_c_pssinhthiet, new string[] { "mabn", "makb", "maba", "macls" },
                      new string[] { "mabn", "makb", "maba", "macls", "ngaykcb", "duoclaytu", "dungdichcodinh", "ngaycodinh", "tomtat", "quatrinhdieutri", "nhanxetdaithelaysinhthiet", "ketqualantruoc", "chandoanlamsang", "manvchidinh", "thangkt", "namkt" },
                      new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar },
                      new object[] { pSinhThiet["mabn"]?.ToString() ?? "", pSinhThiet["makb"]?.ToString() ?? "", pSinhThiet["maba"]?.ToString() ?? "", pSinhThiet["macls"]?.ToString() ?? "",
                            pSinhThiet["ngaykcb"], pSinhThiet["duoclaytu"]?.ToString() ?? "", pSinhThiet["dungdichcodinh"]?.ToString() ?? "", pSinhThiet["ngaycodinh"],
                            pSinhThiet["tomtat"]?.ToString() ?? "", pSinhThiet["quatrinhdieutri"]?.ToString() ?? "", pSinhThiet["nhanxetdaithelaysinhthiet"]?.ToString() ?? "", pSinhThiet["ketqualantruoc"]?.ToString() ?? "",
                            pSinhThiet["chandoanlamsang"]?.ToString() ?? "", pSinhThiet["manvchidinh"]?.ToString() ?? "", pSinhThiet["thangkt"]?.ToString() ?? "", pSinhThiet["namkt"]?.ToString() ?? ""}, trans);
                } else
                {
                    PgInsert(ClsTableName.tbl_c_pssinhthiet,
                      new string[] { "mabn", "makb", "maba", "macls", "ngaykcb", "duoclaytu", "dungdichcodinh", "ngaycodinh", "tomtat", "quatrinhdieutri", "nhanxetdaithelaysinhthiet", "ketqualantruoc", "chandoanlamsang", "manvchidinh", "thangkt", "namkt" },
                      new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar,
                        NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar },
                      new object[] { pSinhThiet["mabn"]?.ToString() ?? "", pSinhThiet["makb"]?.ToString() ?? "", pSinhThiet["maba"]?.ToString() ?? "", pSinhThiet["macls"]?.ToString() ?? "",
                            pSinhThiet["ngaykcb"], pSinhThiet["duoclaytu"]?.ToString() ?? "", pSinhThiet["dungdichcodinh"]?.ToString() ?? "", pSinhThiet["ngaycodinh"],
                            pSinhThiet["tomtat"]?.ToString() ?? "", pSinhThiet["quatrinhdieutri"]?.ToString() ?? "", pSinhThiet["nhanxetdaithelaysinhthiet"]?.ToString() ?? "", pSinhThiet["ketqualantruoc"]?.ToString() ?? "",
                            pSinhThiet["chandoanlamsang"]?.ToString() ?? "", pSinhThiet["manvchidinh"]?.ToString() ?? "", pSinhThiet["thangkt"]?.ToString() ?? "", pSinhThiet["namkt"]?.ToString() ?? ""}, trans);
                }
                trans.Commit();
                s = true;
            } catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally { trans.Dispose(); }
            return s;
        }

        /// <summary>
        /// True when a tbl_c_pssinhthiet row exists for all four keys. The selected mabn equals the
        /// bound value, so ExecuteScalar returns null only when no row exists.
        /// </summary>
        private bool ktSinhThiet(string pMabn, string pMakb, string pMaba, string pMacls)
        {
            bool s = false;
            try
            {
                string sql = " SELECT  mabn";
                sql = sql + " FROM " + ClsTableName.tbl_c_pssinhthiet;
                sql += " WHERE mabn =:mabn ";
                sql += "   and makb =:makb ";
                sql += "   and maba =:maba ";
                sql += "   and macls =:macls ";

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
                cmd.Parameters.Add("maba", NpgsqlDbType.Varchar).Value = pMaba;
                cmd.Parameters.Add("macls", NpgsqlDbType.Varchar).Value = pMacls;
                s = cmd.ExecuteScalar() == null ? false : true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }

        /// <summary>
        /// For the visit's orders on pNgayKCB's calendar day that are not deleted, have noitru 0
        /// and have a positive chenhlech, dongia becomes giabh and thanhtien becomes giabh ×
        /// soluong. chenhlech is also copied to thatthuchenhlech and set to 0. PostgreSQL evaluates
        /// every SET expression on the old row, so thatthuchenhlech receives the previous
        /// chenhlech. For example, giabh 80000, soluong 2 and chenhlech 20000 give dongia 80000,
        /// thanhtien 160000, thatthuchenhlech 20000 and chenhlech 0. A second call finds chenhlech
        /// 0 and changes nothing.
        /// </summary>
        public bool UpdThatThu(string pMaBN, string pMaKb, DateTime pNgayKCB)
        {
            bool s = false;
            try
            {
                string sql = " UPDATE " + ClsTableName.tbl_c_chidinhcls;
                sql += " SET  dongia = giabh, thanhtien = giabh * soluong, thatthuchenhlech = chenhlech, chenhlech = 0  ";
                sql += " WHERE mabn =:mabn " +
                       "  and  makb =:makb" +
                       "  and chenhlech>0" +
                       "  and xoa = 0 and noitru = 0";
                sql += "  and   date_part('day', ngaykcb)   = " + pNgayKCB.Day.ToString();
                sql += "  and   date_part('month', ngaykcb) = " + pNgayKCB.Month.ToString();
                sql += "  and   date_part('year', ngaykcb)  = " + pNgayKCB.Year.ToString();

                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.AddWithValue("mabn", pMaBN);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                cmd.ExecuteNonQuery();
                s = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return s;
        }
    }
}
