/*
 * Forwards two table queries to an adapter created with each instance and returns its tables
 * unchanged.
 */
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public  class RegDmLoaiCLS
    {
        protected DmLoaiCLSAdapter objDmLoaiCLSAdapter = new DmLoaiCLSAdapter();
        protected DmLoaiCLS objDmLoaiCLS = new DmLoaiCLS();
        /// <summary>
        /// Exposes the held entity for callers to read or replace; neither query method here reads
        /// it.
        /// </summary>
        public DmLoaiCLS dmloaicls
        {
            get { return objDmLoaiCLS; }
            set { objDmLoaiCLS = value; }
        }
        public DataTable GetLoaiCLS()
        {
            return objDmLoaiCLSAdapter.GetLoaiCLS();
        }

        public DataTable GetLoaiCLSComBo()
        {
            return objDmLoaiCLSAdapter.GetLoaiCLSComBo();
        }
    }
}
