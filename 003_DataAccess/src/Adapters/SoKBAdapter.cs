/*
 * Takes makb values from the ClsTableName.tbl_c_sokb pool the same way SoBNAdapter takes mabn. The
 * lowest row with tam and dacap both false is locked, rows held by other transactions are skipped,
 * and the row is marked tam = true in the same transaction.
 */
using System;
using Npgsql;

using DataAccess.Entities;

using LibraryApp;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class SoKBAdapter : PgFunctions
    {
        #region Define

        private NpgsqlTransaction trans;
              
        #endregion

        #region Initial

        public SoKBAdapter()
        {
            bsConn = ClsConnection.conn;
            TableName = ClsTableName.tbl_c_sokb;
            arrField = new string[]{"makb","tam","dacap"};
            arrType = new NpgsqlDbType[]{NpgsqlDbType.Varchar, NpgsqlDbType.Boolean, NpgsqlDbType.Boolean};
        }

        #endregion
        #region Function
        public string GetMaKB()
        {
            string vMaKB = "";

            //Define Blocks
            try
            {
                //Begin transaction
                this.trans = bsConn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                // When no row is free the value is "", and PgUpdate is still called with that
                // empty key before commit.
                vMaKB = this.GetOneValue("SELECT makb FROM " + ClsTableName.tbl_c_sokb + " WHERE tam = FALSE and dacap = FALSE "
                    + " ORDER BY makb ASC LIMIT 1 FOR UPDATE SKIP LOCKED", "makb",trans)?.ToString() ?? "";

                this.PgUpdate(this.TableName, new string[] { "makb" }, this.arrField, this.arrType, new object[] { vMaKB, true, false }, this.trans);

                //Commit
                this.trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                this.trans.Rollback();
                throw ex;
            }

            return vMaKB;
        }

        #endregion
    }
}
