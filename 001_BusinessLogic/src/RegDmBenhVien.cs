/*
 * Wraps a DmBenhVienAdapter so callers can look up records by code and insert the held DmBenhVien
 * entity. Lookups take their key only from the argument, while Insert uses whatever entity
 * dmbenhvien holds at the time of the call.
 */
using System.Data.SqlClient;
using System.Collections;
using DataAccess.Adapters;
using DataAccess.Entities;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_benhvien.
    /// </summary>
    public class RegDmBenhVien
    {
        protected DmBenhVienAdapter objDmBenhVienAdapter = new DmBenhVienAdapter();
        protected DmBenhVien objDmBenhVien = new DmBenhVien();
        public DmBenhVien dmbenhvien
        {
            get { return objDmBenhVien; }
            set { objDmBenhVien = value; }
        }

        /// <summary>
        /// GetBenhVien, GetNoiCapThe and GetTinh return the adapter's ArrayList unchanged, while
        /// GetBenhVienBH returns a Hashtable.
        /// </summary>
        public ArrayList GetBenhVien(string pMabv)
        {
            return (objDmBenhVienAdapter.GetBenhVien(pMabv));
        }

        public Hashtable GetBenhVienBH(string pMabv)
        {
            return (objDmBenhVienAdapter.GetBenhVienBH(pMabv));
        }

        public ArrayList GetNoiCapThe(string pManoicap)
        {
            return (objDmBenhVienAdapter.GetNoiCapThe(pManoicap));
        }

        public ArrayList GetTinh(string pMatinh)
        {
            return (objDmBenhVienAdapter.GetTinh(pMatinh));
        }

        /// <summary>
        /// Sends the held entity, so dmbenhvien must be assigned or filled before calling.
        /// </summary>
        public bool Insert()
        {
            return objDmBenhVienAdapter.Insert(objDmBenhVien);
        }
    }
}
