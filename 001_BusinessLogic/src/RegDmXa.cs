/*
 * Passes each lookup's arguments unchanged to one adapter held per instance and returns its
 * result, so any filtering or matching happens in the adapter; the held entity is only exposed,
 * never read here.
 */
using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public class RegDmXa
    {
        protected DmXaAdapter objXaAdapter = new DmXaAdapter();
        protected DmXa objDmXa = new DmXa();
        public DmXa Dmxa
        {
            get { return objDmXa; }
            set { objDmXa = value; }
        }
        /// <summary>
        /// The two GetVietTat overloads differ in inputs and result shape: this one takes a code
        /// plus a flag and returns a list, the other takes one code and returns a hash table.
        /// </summary>
        public ArrayList GetVietTat(string pMaTinh, bool pNgoaiTinh)
        {
            return objXaAdapter.GetVietTat(pMaTinh, pNgoaiTinh);
        }
        public Hashtable GetDiaPhuong(string pViettat, string pMaxa, string pMaTinh)
        {
            return objXaAdapter.GetDiaPhuong(pViettat, pMaxa, pMaTinh);
        }
        public Hashtable GetVietTat(string pMaxa)
        {
            return objXaAdapter.GetVietTat(pMaxa);
        }
        public Hashtable GetVietTat4750(string pMaxa)
        {
            return objXaAdapter.GetVietTat4750(pMaxa);
        }
        public DataTable GetTinh()
        {
            return objXaAdapter.GetTinh();
        }
        public DataTable GetHuyen(string pMaTinh)
        {
            return objXaAdapter.GetHuyen(pMaTinh);
        }
        public Hashtable GetDiaChiDvHd(string pMadvhd)
        {
            return objXaAdapter.GetDiaChiDvHd(pMadvhd);
        }
    }
}
