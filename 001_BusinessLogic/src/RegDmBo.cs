/*
 * Forwards queries to a DmBoAdapter: GetDmBo returns a DataSet built from a code, a double and a
 * string, and the other two return DataTables for a single code.
 */
using System.Data;
using System.Data.SqlClient;
using DataAccess.Adapters;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_bo.
    /// </summary>
    public class RegDmBo
    {
        protected DmBoAdapter objDmBoAdapter = new DmBoAdapter();
        protected DataAccess.Entities.DmBo objDmBo = new DataAccess.Entities.DmBo();
        public DataAccess.Entities.DmBo dmbo
        {
            get { return objDmBo; }
            set { objDmBo = value; }
        }

        /// <summary>
        /// pTile is a double passed unchanged; the dmbo entity is exposed but no method here reads
        /// it.
        /// </summary>
        public DataSet GetDmBo(string pMaDvHd, double pTile, string pTT37)
        {
            return objDmBoAdapter.GetDmBo(pMaDvHd, pTile, pTT37);
        }

        public DataTable GetBoClsComBo(string pMaDvHd)
        {
            return objDmBoAdapter.GetBoClsComBo(pMaDvHd);
        }

        public DataTable GetClsBo(string pMabo)
        {
            return (objDmBoAdapter.GetClsBo(pMabo));
        }
    }
}
