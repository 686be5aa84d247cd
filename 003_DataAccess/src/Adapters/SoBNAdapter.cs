/*
 * Takes mabn values from the ClsTableName.tbl_c_sobn pool and sets their tam and dacap flags. The
 * constructor sets the inherited TableName, arrField and arrType that GetMaBN passes to PgUpdate;
 * Update builds its own arrays with the same columns. Both methods run in their own transaction on
 * the shared connection.
 */
using System;
using Npgsql;

using DataAccess.Entities;

using LibraryApp;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class SoBNAdapter : PgFunctions
    {
        #region Define

        private NpgsqlTransaction trans;

        private SoBN sobn;

        #endregion

        #region Initial

        public SoBNAdapter()
        {
            bsConn = ClsConnection.conn;
            TableName = ClsTableName.tbl_c_sobn;
            arrField = new string[]{"mabn","tam","dacap"};
            arrType = new NpgsqlDbType[]{NpgsqlDbType.Varchar, NpgsqlDbType.Boolean, NpgsqlDbType.Boolean};
        }

        #endregion

        #region Function

        public string GetMaBN()
        {
            string vMaBN = "";

            //Define Blocks
            try
            {
                //Begin transaction
                this.trans = bsConn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                // FOR UPDATE SKIP LOCKED locks the lowest free mabn and passes over rows that
                // another open transaction has locked, so two concurrent callers get different
                // rows. For example, with 002 and 003 free and 002 already locked, this call gets
                // 003. With no free row the result is "".
                vMaBN = this.GetOneValue("SELECT mabn FROM " + ClsTableName.tbl_c_sobn + " WHERE tam = FALSE and dacap = FALSE "
                    + " ORDER BY mabn ASC LIMIT 1 FOR UPDATE SKIP LOCKED","mabn",this.trans)?.ToString() ?? "";

                // The taken mabn is marked tam = true and dacap = false in the same transaction,
                // so after commit it no longer matches the free filter.
                this.PgUpdate(this.TableName, new string[] { "mabn" }, this.arrField, this.arrType, new object[] { vMaBN, true, false }, this.trans);

                //Commit
                this.trans.Commit();
            }
            catch (NpgsqlException ex)
            {
                this.trans.Rollback();
                throw ex;
            }

            return vMaBN;
        }

        public bool Update(IEntity entity)
        {
            bool vReturn = false;
            try
            {
                // Serializable isolation makes this update fail with a database error if a
                // concurrent transaction conflicts with it.
                this.trans = bsConn.BeginTransaction(System.Data.IsolationLevel.Serializable);

                sobn = (SoBN)entity;

                // A null Mabn skips the update, but the transaction still commits and true is
                // returned.
                if (sobn.Mabn != null)
                {
                    //Fill Data
                    string[] vTableColumn = new string[] { "mabn", "tam", "dacap" };

                    NpgsqlDbType[] vTableType = new NpgsqlDbType[] { NpgsqlDbType.Varchar, NpgsqlDbType.Boolean, NpgsqlDbType.Boolean };
                    //Action
                    this.PgUpdate(this.TableName, new string[] { "mabn" }, vTableColumn, vTableType, new object[] { sobn.Mabn, sobn.Tam, sobn.Dacap }, this.trans);
                }

                //Commit
                this.trans.Commit();

                vReturn = true;
            }
            catch (System.Exception ex)
            {
                // Roll back an open transaction so it is not left on the shared connection.
                if (this.trans != null && this.trans.Connection != null) this.trans.Rollback();
                throw ex;
            }
            
            return vReturn;
        }
        #endregion

    }
}
