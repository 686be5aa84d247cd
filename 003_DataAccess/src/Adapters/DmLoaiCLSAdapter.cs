/*
 * Lists service categories as DataTables through the inherited GetTable on the shared connection.
 */
using LibraryApp;
using Npgsql;
using System.Data;

namespace DataAccess.Adapters
{
    public class DmLoaiCLSAdapter : PgFunctions
    {
        public DmLoaiCLSAdapter():base(){
		     bsConn = LibraryApp.ClsConnection.conn;
        }
        /// <summary>
        /// Lay du lieu loai cls 
        /// </summary>

        public DataTable GetLoaiCLS()
        {
            // Excludes kho 'KB' and sorts by name, while the combo list below keeps all rows and
            // sorts by maloai.
            return GetTable(ClsTableName.tbl_dmloaicls, "select * from "+ClsTableName.tbl_dmloaicls+" where kho <> 'KB' order by tenloai ASC").Tables[0];
        }

        /// <summary>
        /// dmloaicls for combo
        /// </summary>

        public DataTable GetLoaiCLSComBo()
        {
            return GetTable(ClsTableName.tbl_dmloaicls, "select maloai, tenloai from " + ClsTableName.tbl_dmloaicls + " order by maloai ASC").Tables[0];
        }
    }
}
