/*
 * Forwards lookups to a DmChuCaiAdapter, with no state besides the adapter itself. Six of the nine
 * methods take the same pair of strings, pMacc then pMaql, and return a string, a Hashtable or an
 * object exactly as the adapter gives it.
 */
using System.Data.SqlClient;
using System.Collections;
using DataAccess.Adapters;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_chucai.
    /// </summary>
    public class RegDmChuCai
    {
        protected DmChuCaiAdapter objDmChuCaiAdapter = new DmChuCaiAdapter();

        /// <summary>
        /// pMoi is the only input; the ArrayList comes back unchanged.
        /// </summary>
        public ArrayList GetMaCC(bool pMoi)
        {
            return (objDmChuCaiAdapter.GetMaCC(pMoi));
        }

        public ArrayList GetDMChuCai(string pMaCC, string pMaDt, bool pTheMoi)
        {
            return (objDmChuCaiAdapter.GetDMChuCai(pMaCC, pMaDt, pTheMoi));
        }

        /// <summary>
        /// pMacDinh is the bool that follows the two codes.
        /// </summary>
        public Hashtable GetQuyenLoi(string pMacc, string pMaDt, bool pMacDinh)
        {
            return (objDmChuCaiAdapter.GetQuyenLoi(pMacc, pMaDt, pMacDinh));
        }

        public string GetUuTien(string pMacc, string pMaql)
        {
            return objDmChuCaiAdapter.GetUuTien(pMacc, pMaql);
        }

        public string GetPTThu(string pMacc, string pMaql)
        {
            return objDmChuCaiAdapter.GetPTThu(pMacc, pMaql);
        }

        public Hashtable GetVanChuyen(string pMacc, string pMaql)
        {
            return (objDmChuCaiAdapter.GetVanChuyen(pMacc, pMaql));
        }
        public string GetSotltt(string pMacc, string pMaql)
        {
            return objDmChuCaiAdapter.GetSotltt(pMacc, pMaql);
        }
        public string GetPTNganSach(string pMacc, string pMaql)
        {
            return objDmChuCaiAdapter.GetPTNganSach(pMacc, pMaql);
        }
        /// <summary>
        /// Returns object, so the caller must check and cast the value itself.
        /// </summary>
        public object GetNgayGiaHan(string pMacc, string pMaql)
        {
            return (objDmChuCaiAdapter.GetNgayGiaHan(pMacc, pMaql));
        }
    }
}
