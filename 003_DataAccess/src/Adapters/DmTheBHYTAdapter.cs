/*
 * Reads and writes the ClsTableName.tbl_dmthebhyt card table on the shared ClsConnection.conn
 * connection, and also reads joined registration, inpatient and hospital rows. The check methods
 * bind mabn and mathe from a DmTheBHYT passed as IEntity and turn the row count of a filled
 * DataTable into a bool. Insert, Update, Delete and UpdateHanDung each begin a transaction, give
 * the inherited PgFunctions write helpers their table, fields and values, and commit; on an
 * NpgsqlException they roll back and rethrow. Each call replaces the trans, cmd, da, dt and
 * thebhyt fields, so these hold only the state of the last call.
 */
#region Using System

using System;
using System.Data;
using System.Collections;

using DataAccess.Entities;
using LibraryApp;
using Npgsql;

#endregion


namespace DataAccess.Adapters
{
    public class DmTheBHYTAdapter : PgFunctions,IAdapter
    {

        #region Define
        private NpgsqlTransaction trans;
        private NpgsqlDataAdapter da;
        private NpgsqlCommand cmd;
        private DataTable dt;

        /// <summary>
        /// Set by casting the IEntity argument, so an entity of another type throws
        /// InvalidCastException at that cast.
        /// </summary>
        DmTheBHYT thebhyt;
        #endregion

        #region Initial
        public DmTheBHYTAdapter()
        {
            bsConn = ClsConnection.conn;
        }
        #endregion
        #region Function

        /// <summary>
        /// Returns true when a patient other than mabn holds the card number mathe (compared
        /// lower-cased), the row is still valid today, and that row has the latest ngaycuoi among
        /// all still-valid rows for the card. For example, if patients A and B both hold card X,
        /// checking for A gives true only if B's row has the greatest ngaycuoi or ties with it. It
        /// gives false if A's own row is the latest.
        /// </summary>
        public bool ktExistBHYT(IEntity entity)
        {
            //Init
            bool vReturn = false;

            //Assign value
            thebhyt = (DmTheBHYT)entity;

            try
            {
                //Query
                string sql = " SELECT * FROM " + ClsTableName.tbl_dmthebhyt;

                //Dieu kien
                sql += " WHERE  lower(mabn) !=lower(:mabn) ";
                sql += " AND lower(mathe) =lower(:mathe) ";
                sql += " AND ngaykt >= CURRENT_DATE ";
                // The subquery covers every patient's still-valid rows for the card, including the
                // checked patient's own rows, so the outer row must match the overall latest
                // ngaycuoi.
                sql += " AND ngaycuoi = ( ";
                sql += "     SELECT MAX(ngaycuoi) FROM " + ClsTableName.tbl_dmthebhyt;
                sql += "     WHERE lower(mathe) = lower(:mathe) ";
                sql += "     AND ngaykt >= CURRENT_DATE ) LIMIT 1 ";

                //Command
                cmd = new NpgsqlCommand(sql,bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mabn;
                cmd.Parameters.Add("mathe", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mathe;

                //SQL Data Adapter
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
                
                if (dt.Rows.Count > 0) vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                // Only an NpgsqlException is caught, and it is rethrown, so false means no
                // matching row was found.
                throw ex;
            }

            return vReturn;
        }

        /// <summary>
        /// Returns true when this patient's row for the card has khoa = 1. Any other khoa value, or
        /// no row at all, gives false.
        /// </summary>
        public bool ktKhoaBHYT(IEntity entity)
        {
            //Init
            bool vReturn = false;

            //Assign value
            thebhyt = (DmTheBHYT)entity;

            try
            {
                //Query
                string sql = " SELECT * FROM "+ClsTableName.tbl_dmthebhyt;
                                                             
                //Dieu kien
                sql += " WHERE  lower(mabn) =lower(:mabn) ";
                sql += " AND lower(mathe) =lower(:mathe) ";
                sql += " AND khoa = 1";

                //Command
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mabn;
                cmd.Parameters.Add("mathe", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mathe;

                //SQL Data Adapter
                da = new NpgsqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);

                if (dt.Rows.Count > 0) vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return vReturn;
        }
        /// <summary>
        /// Finds the patient's newest registration (by ngaydk) that links to an inpatient record of
        /// year pNamVien with ravien = 0 and an empty or null mabenhan. It returns that
        /// registration's mabn, makb, maba, madv and tendv, keyed by column name.
        /// </summary>
        public Hashtable ktBNNoiNgoaiTru(string pMabn, int pNamVien)
        {
            //Init
            Hashtable vReturn = new Hashtable();
            try
            {
                string sql = "";
                
                //Query
                sql = " select ps.mabn, ps.makb, ps.maba, dv.madv, dv.tendv "
                     + " from " + ClsTableName.tbl_c_psdangky + " as ps "
                     + "inner join  " + ClsTableName.tbl_c_bnnoitru + " as nt "
                         + " on (ps.mabn = nt.mabn and ps.maba = nt.maba) "
                     + "inner join  " + ClsTableName.tbl_dmdonvi + " as dv "
                         + " on (nt.madv = dv.madv) " 
                     + "where ps.mabn=:mabn and nt.ravien = 0 and nt.namvien = :namvien "
                     +" and COALESCE(mabenhan, '') = '' "
                     + " order by ngaydk desc";

                //Command
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMabn;
                cmd.Parameters.Add("namvien", NpgsqlTypes.NpgsqlDbType.Integer).Value = pNamVien;
                dt = new DataTable();

                //SQL Data Adapter
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);

                //Fill data to object
                if (dt.Rows.Count > 0)
                {
                    // Only the first row, which is the newest registration, is copied: one
                    // Hashtable entry per selected column.
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        vReturn.Add(dt.Columns[i].ColumnName, dt.Rows[0][i]);
                    }

                }
                else vReturn = null;
            }
            catch
            {
                // Every exception is swallowed here, not only database errors, so null means
                // either no matching record or a failed query.
                vReturn = null;
            }
            return vReturn;
        }

        /// <summary>
        /// Compares mabn and mathe with upper() on both sides, so case does not matter. Returns the
        /// first matching row, or null when none matches.
        /// </summary>
        public DataRow getTTThe(IEntity entity)
        {
            dt = new DataTable();
            thebhyt = (DmTheBHYT)entity;
            try
            {
                // Hospital names are looked up twice: alias A through mabvdk and alias B through
                // mabvkb, with the issuing place through C. The LEFT JOINs keep the card row when
                // a lookup misses and leave that name null.
                string sql = "SELECT mathe, ngaybd, ngaykt, mabvdk, A.tenbv as tenbvdk, mabvkb, B.tenbv as tenbvkb, ";
                sql += " ngaycuoi, songay, the.manoicap, C.tennoicap";
                sql += " FROM "+ClsTableName.tbl_dmthebhyt + " AS the ";
                sql += " LEFT JOIN "+ClsTableName.tbl_dmbenhvien +" as A ON the.mabvdk = A.mabv";
                sql += " LEFT JOIN "+ClsTableName.tbl_dmbenhvien +" as B ON the.mabvkb = B.mabv";
                sql += " LEFT JOIN "+ClsTableName.tbl_dmnoicapthe+" as C ON the.manoicap = C.manoicap";
                sql += " WHERE  upper(the.mabn) =upper(:mabn)";
                sql += " AND  upper(the.mathe) =upper(:mathe);";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mabn;
                cmd.Parameters.Add("mathe", NpgsqlTypes.NpgsqlDbType.Varchar).Value = thebhyt.Mathe;
                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;

                da.Fill(dt);
                if (dt.Rows.Count > 0)
                    return dt.Rows[0];
                else
                    return null;
            }
            catch (NpgsqlException ex)
            {
                throw ex;               
            }
        }
        
        /// <summary>
        /// Returns true after commit. A failure surfaces as an exception, so false is never
        /// returned.
        /// </summary>
        public bool Insert(IEntity entity)
        {
            //Init
            bool vReturn = false;

            try
            {
                //Init
                trans = bsConn.BeginTransaction();

                //Assign Value
                thebhyt = (DmTheBHYT)entity;
                // TableName, arrField and arrType are inherited fields that the PgFunctions
                // helpers read, so each write sets them again before calling PgInsert or PgUpdate.
                this.TableName = "dmthebhyt";
                this.arrField = new string[]{"mathe","ngaybd","ngaykt","mabvdk","mabvkb","macc", 
                    "mabn","ngaycuoi","songay", "namkt"};

                this.arrType = new NpgsqlTypes.NpgsqlDbType[]{ NpgsqlTypes.NpgsqlDbType.Varchar,
                    NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Date,
                    NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,
                    NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Integer,
                    NpgsqlTypes.NpgsqlDbType.Integer};
                this.PgInsert(
                    TableName,this.arrField,this.arrType,
                    new object[] { thebhyt.Mathe, thebhyt.Ngaybd, thebhyt.Ngaykt, thebhyt.Mabvdk, thebhyt.Mabvkb, thebhyt.Macc, 
                                     thebhyt.Mabn, thebhyt.Ngaycuoi, thebhyt.Songay,thebhyt.Namkt},trans);

                trans.Commit();
                vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
               
                throw ex;
                
            }

            return vReturn;
        }

        /// <summary>
        /// Overwrites the listed card columns with the entity's values in a separate transaction
        /// and returns true after commit.
        /// </summary>
        public bool Update(IEntity entity)
        {
            //Init
            bool vReturn = false;

            try
            {
                //Init
                trans = bsConn.BeginTransaction();

                //Assign Value
                thebhyt = (DmTheBHYT)entity;
                this.TableName = "dmthebhyt";
                this.arrField = new string[]{"mathe","ngaybd","ngaykt","mabvdk","mabvkb","macc", 
                    "mabn","ngaycuoi","songay", "namkt"};

                this.arrType = new NpgsqlTypes.NpgsqlDbType[]{ NpgsqlTypes.NpgsqlDbType.Varchar,
                    NpgsqlTypes.NpgsqlDbType.Date, NpgsqlTypes.NpgsqlDbType.Date,
                    NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar,
                    NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Integer,
                    NpgsqlTypes.NpgsqlDbType.Integer};
                // The card is matched by mathe and mabn, so only this patient's row for the card
                // number is overwritten.
                this.PgUpdate(
                    TableName, new string[] { "mathe", "mabn" }, this.arrField, this.arrType,
                    new object[] { thebhyt.Mathe, thebhyt.Ngaybd, thebhyt.Ngaykt, thebhyt.Mabvdk, thebhyt.Mabvkb, thebhyt.Macc, 
                                     thebhyt.Mabn, thebhyt.Ngaycuoi, thebhyt.Songay,thebhyt.Namkt }, trans);

                trans.Commit();
                vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
               
                throw ex;
                
            }

            return vReturn;
        }

        /// <summary>
        /// Unlike Update, only mathe is given to PgDelete as the key; mabn is not used.
        /// </summary>
        public bool Delete(IEntity entity)
        {
            //Init
            bool vReturn = false;
            
            try
            {
                //Init
                trans = bsConn.BeginTransaction();

                thebhyt = (DmTheBHYT)entity;
                //Command
                this.TableName = "dmthebhyt";
                //Action
                this.PgDelete(TableName,"mathe",thebhyt.Mathe,trans);

                trans.Commit();
                vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
               
                throw ex;
                
            }

            return vReturn;
        
        }

        /// <summary>
        /// Clears chuaky and ngaykcb on every card row of the patient in one statement, outside any
        /// transaction. A null pMaBn is sent as an empty string.
        /// </summary>
        public bool UpdateChuaKy(string pMaBn)
        {
            //Init
            bool vReturn = false;

            try
            {
                string sql = "";
                sql = " update " + ClsTableName.tbl_dmthebhyt + " set chuaky = null, ngaykcb = null "
                    + " where mabn = :mabn";
                cmd = new NpgsqlCommand(sql, bsConn);
                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaBn ?? "";
                cmd.ExecuteNonQuery();

                vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return vReturn;
        }

        /// <summary>
        /// Sets the same validity dates on every card row of the patient and on the inpatient
        /// record for pMaba. It can also write a log row. All of this runs in one transaction, so
        /// the changes commit together.
        /// </summary>
        public bool UpdateHanDung(string pMaBn, string pMaba, DateTime pNgayBD, DateTime pNgayKT, Hashtable pNhatKy)
        {
            //Init
            bool vReturn = false;

            try
            {
                trans = bsConn.BeginTransaction();

                string sql = "";
                sql += " update " + ClsTableName.tbl_dmthebhyt;
                sql += " set ngaybd = :ngaybd, ngaykt = :ngaykt ";
                sql += " where mabn = :mabn;";

                sql += " update " + ClsTableName.tbl_c_bnnoitru;
                sql += " set ngaybd = :ngaybd, ngaykt = :ngaykt ";
                sql += " where mabn = :mabn ";
                sql += "   and maba = :maba;";

                // Both UPDATE statements share this one command and its parameters, so ngaybd and
                // ngaykt are bound once and used for both tables.
                cmd = new NpgsqlCommand(sql, bsConn, trans);

                cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaBn;
                cmd.Parameters.Add("maba", NpgsqlTypes.NpgsqlDbType.Varchar).Value = pMaba;
                cmd.Parameters.Add("ngaybd", NpgsqlTypes.NpgsqlDbType.Date).Value = pNgayBD;
                cmd.Parameters.Add("ngaykt", NpgsqlTypes.NpgsqlDbType.Date).Value = pNgayKT;

                cmd.ExecuteNonQuery();

                //Update entering information
                if (pNhatKy != null)
                {
                    // The log row is written only when pNhatKy is given. A key missing from the
                    // Hashtable yields null for its column, and ngaygio comes from GetTimeSystem.
                    this.PgInsert(ClsTableName.tbl_c_nhatky,
                        new string[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                        new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.TimestampTz },
                        new object[] { pNhatKy["taikhoan"], pNhatKy["tenmay"], pNhatKy["module"], pNhatKy["tacvu"], pNhatKy["noidung"], this.GetTimeSystem() }, trans);

                }

                // On failure the transaction is rolled back before the rethrow.
                trans.Commit();

                vReturn = true;
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            return vReturn;
        }
        #endregion

     
        #region Other
        /// <summary>
        /// Lay thoi gian
        /// </summary>
        /// <returns></returns>
        private object GetTimeSystem()
        {
            // Takes the time from the database server, not the client clock. This command is not
            // given the open transaction.
            cmd = new NpgsqlCommand("select LOCALTIMESTAMP", bsConn);
            return cmd.ExecuteScalar();
        }
        #endregion
    }
}
