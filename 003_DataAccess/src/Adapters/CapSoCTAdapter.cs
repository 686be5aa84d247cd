/*
 * Maps a RegCapSoCT entity onto the five key columns plus stt, reads the current stt of one
 * counter, and writes the row through the PgFunctions helpers. Each write runs in its own
 * transaction on the shared connection and is rolled back and rethrown on a database error.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using DataAccess.Entities;
using LibraryApp;

namespace DataAccess.Adapters
{
    /// <summary>
    /// Document-number counters of current.capsoct: one row per month, year, document type
    /// (loaixn), machine and maloai, holding the last number given (stt).
    /// </summary>
    public class CapSoCTAdapter : PgFunctions
    {
        private NpgsqlTransaction trans;
        private RegCapSoCT capsoct;
        /// <summary>
        /// The key is the first five columns of arrField in the same order, which lets Write take
        /// the key values as v[0] to v[4].
        /// </summary>
        private static readonly string[] arrKey = new string[] { "thangkt", "namkt", "loaixn", "tenmay", "maloai" };

        public CapSoCTAdapter()
        {
            bsConn = ClsConnection.conn;
            TableName = ClsTableName.tbl_c_capsoct;
            arrField = new string[] { "thangkt", "namkt", "loaixn", "tenmay", "maloai", "stt" };
            arrType = new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Integer };
        }

        /// <summary>
        /// The order matches arrField and arrType position for position; GetSott and the delete key
        /// rely on it too.
        /// </summary>
        private object[] Values(IEntity entity)
        {
            capsoct = (RegCapSoCT)entity;
            return new object[] { capsoct.Thangkt, capsoct.Namkt, capsoct.Loaixn, capsoct.Tenmay, capsoct.Maloai, capsoct.Stt };
        }

        /// <summary>
        /// The last number given for the entity's counter, or null when it has no row.
        /// </summary>
        public object GetSott(IEntity entity)
        {
            object[] v = Values(entity);
            NpgsqlCommand cmd = new NpgsqlCommand("SELECT stt FROM " + TableName
                + " WHERE thangkt = :p0 AND namkt = :p1 AND loaixn = :p2 AND tenmay = :p3 AND maloai = :p4", bsConn);
            // p0 to p4 bind thangkt, namkt, loaixn, tenmay and maloai from v[0] to v[4]; stt is
            // not used here.
            for (int i = 0; i < 5; i++)
                cmd.Parameters.AddWithValue("p" + i, v[i]);
            return cmd.ExecuteScalar();
        }

        public bool Insert(IEntity entity)
        {
            return Write(entity, 0);
        }

        public bool Update(IEntity entity)
        {
            return Write(entity, 1);
        }

        public bool Delete(IEntity entity)
        {
            return Write(entity, 2);
        }

        /// <summary>
        /// pLoai 0 inserts, 1 updates by arrKey, and any other value deletes by the key values
        /// alone.
        /// </summary>
        private bool Write(IEntity entity, int pLoai)
        {
            object[] v = Values(entity);
            trans = bsConn.BeginTransaction();
            try
            {
                if (pLoai == 0)
                    PgInsert(TableName, arrField, arrType, v, trans);
                else if (pLoai == 1)
                    PgUpdate(TableName, arrKey, arrField, arrType, v, trans);
                else
                    PgDelete(TableName, arrKey, new object[] { v[0], v[1], v[2], v[3], v[4] }, trans);
                trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                trans.Rollback();
                throw ex;
            }
            // False is never returned: a failed write leaves as the rethrown exception, so a
            // caller learns of failure only by catching it.
            return true;
        }
    }
}
