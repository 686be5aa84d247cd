/*
 * Reads the ClsTableName.tbl_dmdantoc table over the shared ClsConnection.conn connection. It can
 * return one tendt by madt, the whole table ordered by madt, or the madt and tendt of one row
 * through the inherited GetOneRow helper.
 */
#region Using

using DataAccess.Entities;
using LibraryApp;
using System.Data;

#endregion
namespace DataAccess.Adapters
{
    public class DmDanTocAdapter : PgFunctions, IEntity
    {
        #region Initial

        public DmDanTocAdapter()
        {
            bsConn = ClsConnection.conn;
        }
        #endregion

        #region Function

        /// <summary>
        /// Find
        /// </summary>
        /// <param name="pMadt"></param>
        /// <returns></returns>
        public string FindTenDanToc(string pMadt)
        {
            //Find
            object vDanToc = this.Find("tendt", ClsTableName.tbl_dmdantoc, "madt = '" + (pMadt ?? "").Replace("'", "''") + "'");
            // A missing row comes back as an empty string instead of null, so callers can use the
            // result directly.
            return vDanToc != null ? vDanToc.ToString() : "";
        }
        public DataTable GetTable()
        {
            DataSet vDataSet = this.GetTable(ClsTableName.tbl_dmdantoc, "select * from " + ClsTableName.tbl_dmdantoc + " order by madt ASC");
            return vDataSet.Tables[0];
        }
        public System.Collections.ArrayList GetDanToc(string pMadt)
        {
            return this.GetOneRow("select madt, tendt from " + ClsTableName.tbl_dmdantoc, "madt", pMadt);
        }
        #endregion
    }
}
