/*
 * Reads, checks, deletes and writes rows of the table named by ClsTableName.tbl_dinhkem, keyed by
 * mabn, with four hinh columns and two pdf columns. The constructor takes the connection from
 * CmdOver.dinhkem.connOver into the inherited bsConn, and every method runs its commands on it.
 * Each call replaces the shared cmd, da and dt fields. Insert and Update pass their column and
 * value arrays to the inherited PgInsert or PgUpdate inside a transaction that is committed on
 * success or rolled back and rethrown on failure.
 */
using DataAccess.Entities;
using Npgsql;
using OTH.ClsPostgres;
using System;
using System.Data;

namespace DataAccess.Adapters
{
	public class DinhKemAdapter : PgFunctions
    {
        /// <summary>
        /// Created by Insert and Update for one call and disposed in their finally blocks.
        /// </summary>
        private NpgsqlTransaction trans;
        private NpgsqlDataAdapter da;
        private NpgsqlCommand cmd;
        private DataTable dt;
        private DinhKem dinhkem;

        public DinhKemAdapter()
        {
            // Only Update opens this connection if it is closed; the other methods use it in
            // whatever state they find it.
            this.bsConn = CmdOver.dinhkem.connOver;
        }

        public bool KtExistDinhKem(string pMabn)
        {
            bool ret = false;
            try
            {
                var strSql = "SELECT  mabn";
                strSql += " FROM " + ClsTableName.tbl_dinhkem;
                strSql += " WHERE mabn=:mabn";
                cmd = new NpgsqlCommand(strSql, this.bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                // ExecuteScalar returns null when no row matches, so any matching row, however
                // many, gives true.
                ret = cmd.ExecuteScalar() != null ? true : false;
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return ret;
        }

        public bool DeleteDinhKem(string pMabn)
        {
            bool ret = false;
            try
            {
                var strSql = " delete from " + ClsTableName.tbl_dinhkem + " where mabn=:mabn ";
                cmd = new NpgsqlCommand(strSql, this.bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                // Every row with this mabn is removed, and a call that matches no rows still
                // returns true.
                cmd.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        public DataTable getDinhKem(string pMabn)
        {
            dt = new DataTable();
            try
            {
                var strSql = "";
                strSql += "SELECT * FROM " + ClsTableName.tbl_dinhkem;
                // An empty pMabn drops the filter and returns the whole table ordered by mabn,
                // while a null pMabn still adds the filter.
                if (pMabn != "")
                {
                    strSql += " WHERE mabn = :mabn";               
                }
                strSql += " ORDER BY mabn";
                cmd = new NpgsqlCommand(strSql, this.bsConn);
                cmd.Parameters.AddWithValue("mabn", pMabn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);               
            }
            catch
            {
                // Any failure reaches the caller as null rather than as an empty table.
                return null;
            }
            return dt;
        }

        public bool Insert(IEntity entity)
        {
            bool ret = false;
            try
            {
                dinhkem = (DinhKem)entity;
                trans = this.bsConn.BeginTransaction();
                // Names and values are matched by position, so both arrays must stay in the same
                // order.
                this.PgInsert(ClsTableName.tbl_dinhkem,
                       new string[] { "mabn","hinh1", "hinh2","hinh3", "hinh4","pdf1","pdf2" },
                       new object[] { dinhkem.Mabn , dinhkem.Hinh1, dinhkem.Hinh2,dinhkem.Hinh3, dinhkem.Hinh4,dinhkem.Pdf1,dinhkem.Pdf2 }, trans);
                trans.Commit();
                ret = true;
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
            return ret;
        }

        public bool Update(IEntity entity)
        {
            bool ret = false;
            try
            {
                dinhkem = (DinhKem)entity;
                if (this.bsConn.State != ConnectionState.Open)
                {
                    this.bsConn.Open();
                }
                trans = this.bsConn.BeginTransaction();
                // A found row is updated and a missing one inserted, so calling Update twice with
                // the same mabn leaves one row.
                if (KtExistDinhKem(dinhkem.Mabn))
                {
                    // The first array names the key column that selects the row; mabn is also
                    // written back with its own value.
                    this.PgUpdate(ClsTableName.tbl_dinhkem, new string[] { "mabn" },
                        new string[] { "mabn", "hinh1", "hinh2", "hinh3", "hinh4", "pdf1", "pdf2" },
                        new object[] { dinhkem.Mabn, dinhkem.Hinh1, dinhkem.Hinh2, dinhkem.Hinh3, dinhkem.Hinh4, dinhkem.Pdf1, dinhkem.Pdf2 }, trans);
                }
                else
                {
                    this.PgInsert(ClsTableName.tbl_dinhkem,
                       new string[] { "mabn", "hinh1", "hinh2", "hinh3", "hinh4", "pdf1", "pdf2" },
                       new object[] { dinhkem.Mabn, dinhkem.Hinh1, dinhkem.Hinh2, dinhkem.Hinh3, dinhkem.Hinh4, dinhkem.Pdf1, dinhkem.Pdf2 }, trans);
                }
                trans.Commit();
                ret = true;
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
            return ret;
        }
    }
}
