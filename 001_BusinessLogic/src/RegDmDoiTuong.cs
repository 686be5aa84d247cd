/*
 * Forwards lookups and one table update to a DmDoiTuongAdapter; the dmdoituong entity is exposed
 * but no method reads it.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using DataAccess.Adapters;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_doituong.
    /// </summary>
    public class RegDmDoiTuong
    {
        protected DmDoiTuongAdapter objDmDoiTuongAdapter = new DmDoiTuongAdapter();
        protected DataAccess.Entities.DmDoiTuong objDmDoiTuong = new DataAccess.Entities.DmDoiTuong();
        public DataAccess.Entities.DmDoiTuong dmdoituong
        {
            get { return objDmDoiTuong; }
            set { objDmDoiTuong = value; }
        }

        public Hashtable GetDoiTuong(string pMadt)
        {
            return (objDmDoiTuongAdapter.GetDoiTuong(pMadt));
        }

        public Hashtable GetXa(string pMaxa)
        {
            return (objDmDoiTuongAdapter.GetXa(pMaxa));
        }

        public Hashtable GetDoiTuongKSK(string pMadt)
        {
            return (objDmDoiTuongAdapter.GetDoiTuongKSK(pMadt));
        }

        /// <summary>
        /// This parameterless overload returns a DataTable, whereas the string overload above
        /// returns a Hashtable.
        /// </summary>
        public DataTable GetDoiTuong()
        {
            return (objDmDoiTuongAdapter.GetDoiTuong());
        }

        /// <summary>
        /// Takes a caller-supplied DataTable rather than the held entity and returns the adapter's
        /// bool.
        /// </summary>
        public bool Update(DataTable dt)
        {
            return objDmDoiTuongAdapter.Update(dt);
        }

    }
}
