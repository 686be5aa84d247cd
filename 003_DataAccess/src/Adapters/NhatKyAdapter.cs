/*
 * Writes one log entry per call into tbl_c_nhatky inside its own transaction on the shared
 * connection. The entry is stamped with the database server's current time. insNKNhapVien casts
 * the entity to NhatKy, reads the time through GetTimeSystem, and passes parallel field, type and
 * value arrays to PgInsert.
 */
using System;
using Npgsql;
using LibraryApp;
using NpgsqlTypes;
using DataAccess.Entities;

namespace DataAccess.Adapters
{
    public class NhatKyAdapter : PgFunctions
    {
        private NpgsqlCommand cmd;
        private NpgsqlTransaction trans;
        private NhatKy nhatky;

        public NhatKyAdapter()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }

        public bool insNKNhapVien(IEntity entity)
        {
            bool luResult = false;

            try
            {
                trans = bsConn.BeginTransaction();

                nhatky = (NhatKy)entity;

                // The three arrays line up by position, so the field, type and value at each index
                // must match.
                string[] lsaField = new string[]{"taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio"};
                NpgsqlDbType[] lsaType = new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, 
                    NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Timestamp};
                object[] loaValue = new object[]{nhatky.Taikhoan, nhatky.Tenmay, 
                    nhatky.Module, nhatky.Tacvu, nhatky.Noidung, GetTimeSystem()};

                PgInsert(ClsTableName.tbl_c_nhatky, lsaField, lsaType, loaValue, trans);
                // Commits only after the insert succeeds. On any exception the transaction is
                // rolled back and the error rethrown, so the method either returns true or throws.
                trans.Commit();
                luResult = true;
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
            return luResult;
        }

        public object GetTimeSystem()
        {
             // The timestamp comes from the database server rather than the local clock.
             cmd = new NpgsqlCommand("select CURRENT_TIMESTAMP", bsConn);
             object lkq = cmd.ExecuteScalar();

            return lkq;
        }
    }
}
